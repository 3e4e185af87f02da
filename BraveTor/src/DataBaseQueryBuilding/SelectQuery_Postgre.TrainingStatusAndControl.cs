/*
 * Builds PostgreSQL SELECT statements as text and maps the returned rows into model objects for
 * several screens: maintenance logs, live and logged evacuation-training participants, paged
 * training history, dashboard device counts, device lists, tag location search and extinguisher
 * sensor settings. Every method follows the same path: assemble the SQL with a StringBuilder,
 * await SOLDERAQueryClient.Instance.TrySelectQuery, then read each row, a list of strings, by
 * fixed column index. Because values are read by position, the SELECT column order and the indexes
 * in the mapping loop must change together. Text inputs placed inside quoted literals have single
 * quotes doubled, while sort fragments are inserted as given.
 */
using System.Collections.ObjectModel;
using System.Security.Policy;
using System.Text;
using System.Windows;
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Models;

namespace BraveTor.DataBaseQueryBuilding
{
    partial class SelectQuery_Postgre
    {
        #region 안전시설물 현황 화면에서 사용하는 ds_maintenance_log 테이블 가져오는 쿼리입니다.
        /// <summary>
        /// Returns at most two maintenance log rows for one device MAC and device type, skipping
        /// rows whose delete_yn is not 'N'. ORDER BY log_id DESC makes these the two highest log
        /// ids, with the newest first.
        /// </summary>
        public async Task<ObservableCollection<MaintenanceDataObject>> GetRecentMaintenanceDataAsync(UInt32 mac, string device_type)
        {
            // mac is an unsigned number and goes in unquoted. device_type has each single quote
            // doubled, so a'b becomes 'a''b' and stays inside the literal. A null device_type
            // turns into an empty literal ''.
            string query = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   log_id, ")
                .AppendLine("   device_mac, ")
                .AppendLine("   device_type, ")
                .AppendLine("   worker_name, ")
                .AppendLine("   client_name, ")
                .AppendLine("   maintenance_date, ")
                .AppendLine("   maintenance_item, ")
                .AppendLine("   maintenance_result, ")
                .AppendLine("   maintenance_action, ")
                .AppendLine("   note, ")
                .AppendLine("   insert_date ")
                .AppendLine("FROM ds_log_maintenance ")
                .Append("WHERE device_mac = " + mac.ToString() + " ")
                .Append($"\tAND device_type = '{device_type?.Replace("'", "''")}' ")
                .Append($"\tAND delete_yn = 'N' ")
                .Append("ORDER BY log_id DESC ")
                .Append($"LIMIT 2;").ToString();
            // Each returned row is a list of strings whose positions follow the SELECT order
            // above: log_id at 0 through insert_date at 10.
            List<List<String>> QueryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            ObservableCollection<MaintenanceDataObject> dsList = new ObservableCollection<MaintenanceDataObject>();

            foreach (var row in QueryResult)
            {
                MaintenanceDataObject maintenancedata = new MaintenanceDataObject();
                // SequenceNum counts from 1 in arrival order, so the newest log gets 1 and the
                // older one gets 2.
                maintenancedata.SequenceNum = dsList.Count + 1;
                maintenancedata.LogID = Convert.ToInt32(row[0]);
                maintenancedata.DeviceMac = Convert.ToInt32(row[1]);
                maintenancedata.DeviceType = row[2];
                maintenancedata.WorkerName = row[3];
                maintenancedata.ClientName = row[4];
                // MaintenanceDate is parsed into a DateTime, while InsertDate below is kept as the
                // raw text.
                maintenancedata.MaintenanceDate = Convert.ToDateTime(row[5]);
                maintenancedata.MaintenanceItem = row[6];
                maintenancedata.MaintenanceResult = row[7];
                maintenancedata.MaintenanceAction = row[8];
                maintenancedata.Note = row[9];
                maintenancedata.InsertDate = row[10];
                dsList.Add(maintenancedata);
            }
            return dsList;
        }
        #endregion

        #region 훈련 동안 대상목록을 가져오는 쿼리 (실시간 상태)
        /// <summary>
        /// Lists mapped workers (mapping_yn 'Y') whose tag reported within the last ten minutes and
        /// whose current location is in the given site and has the given area_safe_zone value.
        /// Results are sorted by worker name.
        /// </summary>
        public async Task<ObservableCollection<TagUserListDataObject>> GetTagUserTrainingDataListAsync(int site_id, string safe_zone)
        {
            StringBuilder sql = new StringBuilder();
            // The WHERE clause keeps only tags whose recv_date falls inside the last ten minutes,
            // so for returned rows the first two CASE branches cannot match and inout takes the
            // third branch. The WHERE conditions on L and G also drop rows that the left joins
            // left without a match.
            sql.AppendLine("select ")
                .AppendLine("A.mac as tag_mac, ")
                .AppendLine("G.name as worker, ")
                .AppendLine("G.phone as phone, ")
                .AppendLine("G.worker_type, ")
                .AppendLine("A.accel, ")
                .AppendLine("CASE ")
                .AppendLine("    WHEN L.gate_yn = 'N' AND A.recv_date <= (now() - interval '10 minutes') THEN '점검필요' ")
                .AppendLine("    WHEN L.gate_yn = 'Y' AND A.recv_date <= (now() - interval '10 minutes') THEN '외부' ")
                .AppendLine("    WHEN A.recv_date > (now() - interval '10 minutes') THEN '재실' ")
                .AppendLine("    ELSE 'ERROR' ")
                .AppendLine("     END AS inout, ")
                .AppendLine(" \tL.site_id, ")
                .AppendLine("   L.site_name, ")
                .AppendLine(" \tL.building_id, ")
                .AppendLine(" \tL.building_name, ")
                .AppendLine(" \tL.floor_id, ")
                .AppendLine(" \tL.floor_name, ")
                .AppendLine(" \tL.floor_url_path, ")
                .AppendLine(" \tL.floor_file_name, ")
                .AppendLine(" \tL.area_id, ")
                .AppendLine(" \tL.area_name, ")
                .AppendLine(" \tL.area_safe_zone ")
                .AppendLine(" FROM ds_tag A ")
                .AppendLine("     LEFT OUTER JOIN vw_tag_location L ON A.mac = L.tag_id ")
                .AppendLine("     LEFT OUTER JOIN ds_view_workers G ON A.mac = G.mapping_tag ")
                .AppendLine(" WHERE L.site_id = " + site_id.ToString() + " AND G.mapping_yn = 'Y' and A.recv_date > (now() - interval '10 minutes') ")
                .AppendLine(" AND L.area_safe_zone = '" + safe_zone?.Replace("'", "''") + "' ")
                .AppendLine(" ORDER BY G.name asc; ");

            string query = sql.ToString();

            List<List<String>> QueryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            ObservableCollection<TagUserListDataObject> dsList = new ObservableCollection<TagUserListDataObject>();

            foreach (var row in QueryResult)
            {
                TagUserListDataObject ds = new TagUserListDataObject();
                ds.SequenceNum = dsList.Count + 1;
                // Indexes 0 to 16 follow the SELECT order: tag and worker fields first, then inout
                // at 5, then site, building, floor and area columns.
                ds.TagMac = Convert.ToInt32(row[0]);
                ds.MappingWorker = row[1];
                ds.MappingWorkerPhone = row[2];
                ds.MappingWorkerType = row[3];
                ds.Accel = Convert.ToInt32(row[4]);
                ds.InOut = row[5];
                ds.site_id = Convert.ToInt32(row[6]);
                ds.site_name = row[7];
                ds.building_id = Convert.ToInt32(row[8]);
                ds.building_name = row[9];
                ds.floor_id = Convert.ToInt32(row[10]);
                ds.floor_name = row[11];
                // The floor URL is floor_url_path and floor_file_name concatenated with no
                // separator, so any separator has to be part of the stored path value.
                ds.floor_url = row[12] + row[13];
                ds.area_id = Convert.ToInt32(row[14]);
                ds.area_name = row[15];
                // area_safe_zone is true only for the exact text "Y"; any other value, including
                // empty, gives false.
                ds.area_safe_zone = row[16] == "Y" ? true : false;

                dsList.Add(ds);
            }
            return dsList;
        }
        #endregion

        #region 훈련 이력 - 대상 목록 (로그)
        /// <summary>
        /// Reads the recorded participants of one training log from ds_log_emer_training_unit,
        /// optionally narrowed by safe-zone flag, and orders them by tag_mac.
        /// </summary>
        public async Task<ObservableCollection<TagUserListDataObject>> GetTagUserTrainingLogDataListAsync(int log_id, string type)
        {
            string safe_zone = "";
            // "Safety" keeps rows with area_safe_zone 'Y' and "NotSafety" keeps rows with 'N'. Any
            // other type, including null, adds no condition, so every participant of the log is
            // returned.
            if(type == "Safety")
            {
                safe_zone = "and area_safe_zone = 'Y'";
            }
            else if(type == "NotSafety") {
                safe_zone = "and area_safe_zone = 'N'";
            }
            else
            {
                safe_zone = "";
            }

                StringBuilder sql = new StringBuilder();
            // The two scalar subqueries look up url_path and file_name in ds_floor by the logged
            // floor_id, so the floor image path comes from the current ds_floor row rather than
            // from the log row.
            sql.AppendLine("select ")
                .AppendLine("   training_id, ")
                .AppendLine("   tag_mac, ")
                .AppendLine("   worker_name, ")
                .AppendLine("   worker_phone, ")
                .AppendLine("   worker_type, ")
                .AppendLine("   accel, ")
                .AppendLine("   inout, ")
                .AppendLine("   site_id, ")
                .AppendLine("   site_name, ")
                .AppendLine("   building_id, ")
                .AppendLine("   building_name, ")
                .AppendLine("   floor_id, ")
                .AppendLine("   floor_name, ")
                .AppendLine("   (select url_path from ds_floor where floor_id = t.floor_id), ")
                .AppendLine("   (select file_name from ds_floor where floor_id = t.floor_id), ")
                .AppendLine("   area_id, ")
                .AppendLine("   area_name, ")
                .AppendLine("   area_safe_zone ")
                .AppendLine(" FROM ds_log_emer_training_unit t ")
                .AppendLine(" WHERE training_id = " + log_id.ToString() + " ")
                .AppendLine(safe_zone + " ")
                .AppendLine(" ORDER BY tag_mac; ");

            string query = sql.ToString();

            List<List<String>> QueryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            ObservableCollection<TagUserListDataObject> dsList = new ObservableCollection<TagUserListDataObject>();

            foreach (var row in QueryResult)
            {
                TagUserListDataObject ds = new TagUserListDataObject();
                ds.SequenceNum = dsList.Count + 1;
                // Mapping starts at row[1] because training_id in column 0 is selected but not
                // read. As a result, every index here is one higher than the matching field in
                // GetTagUserTrainingDataListAsync.
                ds.TagMac = Convert.ToInt32(row[1]);
                ds.MappingWorker = row[2];
                ds.MappingWorkerPhone = row[3];
                ds.MappingWorkerType = row[4];
                ds.Accel = Convert.ToInt32(row[5]);
                ds.InOut = row[6];
                ds.site_id = Convert.ToInt32(row[7]);
                ds.site_name = row[8];
                ds.building_id = Convert.ToInt32(row[9]);
                ds.building_name = row[10];
                ds.floor_id = Convert.ToInt32(row[11]);
                ds.floor_name = row[12];
                ds.floor_url = row[13] + row[14];
                ds.area_id = Convert.ToInt32(row[15]);
                ds.area_name = row[16];
                // As in the live list, only the exact text "Y" sets area_safe_zone to true.
                ds.area_safe_zone = row[17] == "Y" ? true : false;

                dsList.Add(ds);
            }
            return dsList;
        }
        #endregion

        #region EvacuationTrainingLogTotalPage
        /// <summary>
        /// Counts training log rows using the same name search, start-date window and user-level
        /// scope as GetEvacuationTrainingLogDataListAsync, so the two filters must stay identical
        /// for page counts to match the pages returned. currentPage, pageLow and strDateNow are not
        /// used here.
        /// </summary>
        public async Task<int> GetEvacuationTrainingLogCountDataListAsync(int currentPage, int pageLow, string searchMsg, string startDate, String endDate, string strDateNow, UserDataObject user)
        {
            string floor = "";
            // Level 1 adds no scope. Level 2 limits rows to the site of the log's creator
            // (B.site_id), and any other level limits them to B.building_id. B is left joined on
            // insert_user, so under levels 2 and above, logs whose creator has no ds_user row are
            // excluded.
            if(user.level == 1)
            {
                floor = floor + " ";
            }
            else if(user.level == 2)
            {
                floor = floor + " and B.site_id = " + user.site.ToString() + " ";
            }
            else
            {
                floor = floor + " and B.building_id = " + user.building.ToString() + " ";
            }
            // The window runs from startDate at 00:00:00 inclusive to the day after endDate at
            // 00:00:00 exclusive, so a training that starts at 23:59 on endDate is still counted.
            // endDate must parse with Convert.ToDateTime under the current culture; startDate is
            // inserted as text.
            string datestart = startDate?.Replace("'", "''") + " 00:00:00";
            DateTime dates = Convert.ToDateTime(endDate);
            dates = dates.AddDays(1);
            // The format string writes literal zeros for the time, so the end bound is always
            // midnight of the following day.
            string dateend = dates.ToString("yyyy-MM-dd 00:00:00");

            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT ")
                .AppendLine("count(*) as total ")
                .AppendLine("FROM ds_log_emer_training A")
                .AppendLine("  LEFT JOIN ds_user B on A.insert_user = B.login_id ")
                .Append("WHERE (training_name ILIKE '%" + searchMsg?.Replace("'", "''") + "%') ")
                .Append("AND start_time >= '" + datestart + "' AND start_time < '" + dateend + "' ")
                .Append(floor);
            string query = sql.ToString();

            List<List<string>> queryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            // The single COUNT row carries the total in its first column; the value is a row count
            // despite the variable's name.
            int currentTotalPages = Convert.ToInt32(queryResult[0][0]);


            return currentTotalPages;
        }
        #endregion

        #region EvacuationTrainingLog
        /// <summary>
        /// Returns either one page of training logs (type 1) or every matching log (any other
        /// type), using the same filters as the count method. Rows are ordered by sortQuery and
        /// then log_id.
        /// </summary>
        public async Task<ObservableCollection<Models.EvacuationTrainingDataObject>> GetEvacuationTrainingLogDataListAsync(int currentPage, int pageLow, string searchMsg, string startDate, String endDate, string strDateNow, int type, string sortQuery, UserDataObject user)
        {
            StringBuilder sql = new StringBuilder();

            string floor = "";
            if (user.level == 1)
            {
                floor = floor + " ";
            }
            else if (user.level == 2)
            {
                floor = floor + " and B.site_id = " + user.site.ToString() + " ";
            }
            else
            {
                floor = floor + " and B.building_id = " + user.building.ToString() + " ";
            }
            string datestart = startDate?.Replace("'", "''") + " 00:00:00";
            DateTime dates = Convert.ToDateTime(endDate);
            dates = dates.AddDays(1);
            string dateend = dates.ToString("yyyy-MM-dd 00:00:00");
            // temp is the row offset. For example, page 3 with pageLow 10 gives (3-1)*10 = 20, and
            // OFFSET 20 LIMIT 10 returns rows 21 to 30.
            int temp = (currentPage - 1) * pageLow;
            // sortQuery is written directly before "log_id asc", so it has to be empty or end with
            // a comma, for example "start_time desc, ".
            sql.AppendLine("  SELECT ")
                .AppendLine("    log_id, ")
                .AppendLine("    training_name, ")
                .AppendLine("    note, ")
                .AppendLine("    start_time, ")
                .AppendLine("    end_time, ")
                .AppendLine("    end_yn, ")
                .AppendLine("    insert_date, ")
                .AppendLine("    insert_user, ")
                .AppendLine("    safety_cnt, ")
                .AppendLine("    not_safety_cnt, ")
                .AppendLine("    safety_percent ")
                .AppendLine("  FROM ds_log_emer_training A")
                .AppendLine("  LEFT JOIN ds_user B on A.insert_user = B.login_id ")
                .Append("  WHERE (training_name ILIKE '%" + searchMsg?.Replace("'", "''") + "%') ")
                .Append("    AND start_time >= '" + datestart + "' AND start_time < '" + dateend + "' ")
                .Append(floor)
                .Append("ORDER BY ")
                .Append(sortQuery)
                .Append("log_id asc ");
            // Without type 1, no OFFSET or LIMIT is appended and every matching row is returned.
            if (type == 1)
            {
                sql.Append("OFFSET " + temp.ToString() + " LIMIT " + pageLow.ToString() + "; ");
            }
            string query = sql.ToString();

            List<List<String>> QueryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            ObservableCollection<Models.EvacuationTrainingDataObject> dsList = new ObservableCollection<Models.EvacuationTrainingDataObject>();

            foreach (var row in QueryResult)
            {
                Models.EvacuationTrainingDataObject ds = new EvacuationTrainingDataObject();
                // currentPage*pageLow - pageLow equals the offset, so numbering continues across
                // pages. With page 3 and pageLow 10, the first row gets 20+0+1 = 21. This formula
                // applies even when type is not 1.
                ds.SequenceNum = currentPage * pageLow - pageLow + dsList.Count + 1;
                ds.Log_id = Convert.ToInt32(row[0]);
                ds.TrainingName = row[1];
                ds.Note = row[2];
                // StartDate keeps only the date part of start_time, while StartTime keeps the full
                // timestamp.
                ds.StartDate = Convert.ToDateTime(row[3]).ToString("yyyy-MM-dd");
                ds.StartTime = row[3] != "" ? Convert.ToDateTime(row[3]).ToString("yyyy-MM-dd HH:mm:ss") : "";
                ds.EndTime = row[4] != "" ? Convert.ToDateTime(row[4]).ToString("yyyy-MM-dd HH:mm:ss") : "";
                // EndYN is true only for the exact text "Y".
                ds.EndYN = row[5] == "Y" ? true : false;
                ds.InsertDate = row[6] != "" ? Convert.ToDateTime(row[6]).ToString("yyyy-MM-dd HH:mm:ss") : "";
                ds.InsertUser = row[7];
                // Safety, NotSafety and SafetyPercent come from columns stored on the log row;
                // nothing is recomputed from participants here.
                ds.Safety = Convert.ToInt32(row[8]);
                ds.NotSafety = Convert.ToInt32(row[9]);
                ds.SafetyPercent = Convert.ToInt32(row[10]);
                // Duration stays empty while end_time is empty. Otherwise the hours are whole
                // total hours and can exceed 23: a start of 09:00:00 and an end of 10:30:15 the
                // next day give 25:30:15.
                if (row[4] == "")
                {
                    ds.Duration = "";
                }
                else
                {
                    TimeSpan timeSpan = Convert.ToDateTime(row[4]) - Convert.ToDateTime(row[3]);
                    int totalHours = (int)timeSpan.TotalHours;
                    ds.Duration = $"{totalHours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
                }
                dsList.Add(ds);
            }
            return dsList;
        }
        #endregion

        #region MainWindow Status Check
        /// <summary>
        /// Returns the dashboard counts as a list holding one row. The counts cover sensors in
        /// ds_sensor, devices in ds_asn403 and tags. user_level 2 limits them to site_id, level 3
        /// to building_id, and any other level counts everything. Tags are always limited to mapped
        /// workers.
        /// </summary>
        public async Task<List<DeviceStatusDataObject>> GetStatusMainWindowDevice(int user_level, int site_id, int building_id)
        {
            string join = "";
            // join is placed after FROM in both device subqueries and supplies their WHERE. floor
            // is placed after the tag subquery's joins and holds its whole WHERE clause. The
            // default floor keeps only the mapped-worker condition, and the default join adds
            // nothing.
            string floor = " where w.mapping_yn = 'Y' ";

            if (user_level == 2)
            {
                // The same join text fits both ds_sensor and ds_asn403 because both subqueries
                // alias their table as sen.
                join = "JOIN ds_view_floor vf ON sen.mac = vf.mac WHERE vf.site_id = " + site_id.ToString();
                floor = "JOIN vw_tag_location tl ON tag.mac = tl.tag_id WHERE tl.site_id = " + site_id.ToString() + " and w.mapping_yn = 'Y'";

            }
            else if (user_level == 3)
            {
                join = "JOIN ds_view_floor vf ON sen.mac = vf.mac WHERE vf.building_id = " + building_id.ToString();
                floor = "JOIN vw_tag_location tl ON tag.mac = tl.tag_id WHERE tl.building_id = " + building_id.ToString() + " and w.mapping_yn = 'Y'";
            }

            // Each subquery aggregates to exactly one row, so the CROSS JOINs yield one row of 17
            // columns: s supplies 9 (indexes 0 to 8), a supplies 4 (9 to 12) and t supplies 4 (13
            // to 16). The aliases map status 0, 1 and 99 to the normal, alarm and drop counts.
            // alarm_tag counts distinct tags with any alarm whose confirm_date is null. drop_tag
            // counts tags with status 99 at a gateway whose gate_yn is 'N', plus tags with a null
            // status.
            string query = new StringBuilder()
                     .Append("SELECT * ")
                     .Append("FROM( ")
                     .Append("    SELECT ")
                     .Append("        COUNT(*) FILTER(WHERE sen.type = 'ASN-400M') AS total_4in1, ")
                     .Append("        COUNT(*) FILTER(WHERE sen.type = 'ASN-400M' AND status = 0) AS normal_4in1, ")
                     .Append("        COUNT(*) FILTER(WHERE sen.type = 'ASN-400M' AND status = 1) AS alarm_4in1, ")
                     .Append("        COUNT(*) FILTER(WHERE sen.type = 'ASN-400M' AND status = 99) AS drop_4in1, ")
                     .Append("        COUNT(*) FILTER(WHERE sen.type = 'ASN-400M' AND (control_status in (1,2,4))) AS control_4in1, ")

                     .Append("        COUNT(*) FILTER(WHERE sen.type IN('LSN-404L', 'LSN-405L', 'LSN-406L')) AS total_hybrid, ")
                     .Append("        COUNT(*) FILTER(WHERE sen.type IN('LSN-404L', 'LSN-405L', 'LSN-406L') AND status = 0) AS normal_hybrid, ")
                     .Append("        COUNT(*) FILTER(WHERE sen.type IN('LSN-404L', 'LSN-405L', 'LSN-406L') AND status = 1) AS alarm_hybrid, ")
                     .Append("        COUNT(*) FILTER(WHERE sen.type IN('LSN-404L', 'LSN-405L', 'LSN-406L') AND status = 99) AS drop_hybrid ")

                     .Append("    FROM ds_sensor sen ")
                     .Append(join + " ")
                     .Append("            ) s ")
                     .Append("            CROSS JOIN( ")
                     .Append("    SELECT ")
                     .Append("        COUNT(*) AS total_asn403, ")
                     .Append("        COUNT(*) FILTER(WHERE status = 0) AS normal_asn403, ")
                     .Append("        COUNT(*) FILTER(WHERE status = 1) AS alarm_asn403, ")
                     .Append("        COUNT(*) FILTER(WHERE status = 99) AS drop_asn403 ")
                     .Append("    FROM ds_asn403 sen ")
                     .Append(join + " ")
                     .Append(") a ")
                     .Append("CROSS JOIN( ")
                     .Append("    SELECT ")
                     .Append("        COUNT(*) AS total_tag, ")
                     .Append("        COUNT(1) filter(WHERE tag.status = 0) AS normal_tag, ")
                     .Append("        COUNT(DISTINCT tag.mac) FILTER( ")
                     .Append("           WHERE EXISTS( ")
                     .Append("               SELECT 1 ")
                     .Append("               FROM ds_tag_alarm a ")
                     .Append("               WHERE a.mac = tag.mac ")
                     .Append("                   AND a.confirm_date IS NULL ")
                     .Append("           ) ")
                     .Append("        ) AS alarm_tag, ")
                     .Append("        count(1) filter(where (g.gate_yn = 'N' and tag.status = 99) or (tag.status is null)) AS drop_tag ")
                     .Append("    FROM ds_tag tag ")
                     .Append("    LEFT OUTER JOIN ds_tag_gateway g ON tag.location_mac = g.mac ")
                     .Append("    LEFT OUTER JOIN ds_area c ON g.mapping_area_id = c.area_id ")
                     .Append("    LEFT OUTER JOIN ds_view_workers w on tag.mac = w.mapping_tag ")
                     .Append(floor + " ")
                     .Append(") t; ").ToString();
            List<List<String>> QueryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            List<DeviceStatusDataObject> dsList = new List<DeviceStatusDataObject>();

            foreach (var row in QueryResult)
            {
                // Fields are assigned by the alias layout: the tag block is read from 13 to 16 and
                // the asn403 block from 9 to 12, even though tags are assigned first. Alarm counts
                // go into the emer_ fields.
                DeviceStatusDataObject ds = new DeviceStatusDataObject();
                ds.total_4in1 = Convert.ToInt32(row[0]);
                ds.normal_4in1 = Convert.ToInt32(row[1]);
                ds.emer_4in1 = Convert.ToInt32(row[2]);
                ds.drop_4in1 = Convert.ToInt32(row[3]);
                ds.control_4in1 = Convert.ToInt32(row[4]);
                ds.total_hybrid = Convert.ToInt32(row[5]);
                ds.normal_hybrid = Convert.ToInt32(row[6]);
                ds.emer_hybrid = Convert.ToInt32(row[7]);
                ds.drop_hybrid = Convert.ToInt32(row[8]);
                ds.total_tag = Convert.ToInt32(row[13]);
                ds.normal_tag = Convert.ToInt32(row[14]);
                ds.emer_tag = Convert.ToInt32(row[15]);
                ds.drop_tag = Convert.ToInt32(row[16]);
                ds.total_asn403 = Convert.ToInt32(row[9]);
                ds.normal_asn403 = Convert.ToInt32(row[10]);
                ds.emer_asn403 = Convert.ToInt32(row[11]);
                ds.drop_asn403 = Convert.ToInt32(row[12]);

                dsList.Add(ds);
            }
            return dsList;
        }
        #endregion

        #region 장비관리 - 장비목록 쿼리

        /// <summary>
        /// Lists devices from one table chosen by device, filtered by a status type and by scope.
        /// root_level, compared against AreaLevel, decides whether index is a site, building or
        /// floor id; Admin applies no scope. Any other root_level treats index as a floor id. Rows
        /// are ordered by sortQuery and then by newest recv_date.
        /// </summary>
        public async Task<ObservableCollection<DeviceListDataObject>> GetDeviceDataListAsync(int index, int root_level, string device, string type, string sortQuery)
        {
            string device_type = "";

            // Total adds no status filter, Normal filters on status 0, Drop on 99 and Alarm on 1.
            // An unrecognized type also leaves device_type empty, so no status filter is applied.
            if (type == "Total")
            {
                device_type = " ";
            }
            else if (type == "Normal")
            {
                device_type = "and sen.status = 0 ";
            }
            else if (type == "Drop")
            {
                device_type = "and sen.status = 99 ";
            }
            else if (type == "Alarm")
            {
                device_type = "and sen.status = 1 ";
            }

            string select_device = "";
            string select_type = "";

            // The two sensor labels read DS_SENSOR and restrict it to their own type list. The
            // third label reads DS_ASN403 with no type filter. Both tables are aliased sen, so the
            // shared column list and floor, building and site joins apply to either.
            if (device == "Oblalix 4-in-1")
            {
                select_device = "DS_SENSOR ";
                select_type = "and sen.type in ('ASN-400M') ";
            }
            else if (device == "Oblalix Hybrid")
            {
                select_device = "DS_SENSOR ";
                select_type = "and sen.type in ('LSN-404L', 'LSN-405L', 'LSN-406L') ";
            }
            else if (device == "소방 열선/압력")
            {
                select_device = "DS_ASN403 ";
                select_type = " ";
            }

            StringBuilder sql = new StringBuilder();
            // "where 1 = 1" lets every condition added below begin with "and".
            sql.Append("select S.site_name, B.building_name, F.floor_NAME, sen.mac, sen.name, sen.type, sen.recv_date, sen.status, sen.bat, sen.gwmac ")
                .Append("FROM " + select_device + " sen ")
                .Append("LEFT OUTER JOIN DS_FLOOR f ON sen.floor_id = f.floor_id ")
                .Append("LEFT OUTER JOIN DS_BUILDING b ON f.building_id = b.building_id ")
                .Append("LEFT OUTER JOIN DS_SITE s ON b.site_id = s.site_id ")
                .Append("where 1 = 1 ");
            // In every branch, sortQuery sits directly before "sen.recv_date desc", so it must be
            // empty or end with a comma.
            if (root_level == AreaLevel.Admin)
            {
                sql.Append(device_type)
                    .Append(select_type)
                    .Append(" ORDER BY " + sortQuery + " sen.recv_date desc; ");
            }
            else if (root_level == AreaLevel.Site)
            {
                sql.Append("and s.site_id = " + index.ToString() + " ")
                    .Append(device_type)
                    .Append(select_type)
                    .Append("ORDER BY " + sortQuery + " sen.recv_date desc; ");
            }
            else if (root_level == AreaLevel.Building)
            {
                sql.Append("and b.building_id = " + index.ToString() + " ")
                    .Append(device_type)
                    .Append(select_type)
                    .Append("ORDER BY " + sortQuery + " sen.recv_date desc; ");
            }
            else
            {
                sql.Append("and F.floor_id = " + index.ToString() + " ")
                    .Append(device_type)
                    .Append(select_type)
                    .Append(" ORDER BY " + sortQuery + " sen.recv_date desc; ");
            }

            string query = sql.ToString();

            List<List<String>> QueryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            ObservableCollection<DeviceListDataObject> dsList = new ObservableCollection<DeviceListDataObject>();

            foreach (var row in QueryResult)
            {
                DeviceListDataObject ds = new DeviceListDataObject();
                ds.SequenceNum = dsList.Count + 1; //순번
                // Column positions follow the select list: 0 site name, 1 building name, 2 floor
                // name, 3 mac, 4 name, 5 type, 6 recv_date, 7 status, 8 bat, 9 gwmac.
                ds.DeviceName = row[4]; //단말명
                ds.DeviceMac = Convert.ToInt32(row[3]); //맥주소
                ds.DeviceType = row[5]; //장치타입
                ds.Recv_date = row[6] != "" ? Convert.ToDateTime(row[6]).ToString("yyyy-MM-dd HH:mm:ss") : ""; //최근통신일시
                // Empty bat text becomes battery 0; otherwise the value is parsed as an integer.
                ds.Battery = row[8] == "" ? 0 : Convert.ToInt32(row[8]);
                ds.Status = Convert.ToInt32(row[7]); //정상여부
                // Location joins the site, building and floor names with " 〉 " in that order.
                ds.Location = row[0] + " 〉 " + row[1] + " 〉 " + row[2]; //설치위치
                // Empty gwmac text becomes 0; otherwise GatewayMac holds the value parsed as a
                // double.
                ds.GatewayMac = row[9] == "" ? 0 : Convert.ToDouble(row[9]); //gateway
                dsList.Add(ds);
            }
            return dsList;
        }
        #endregion

        #region 작업자관리 - 작업자 장소 검색 SELECT 쿼리

        /// <summary>
        /// Finds the location of mapped workers' tags by exact tag id or exact tag name. The
        /// condition on b.mapping_yn also drops tags that have no worker row.
        /// </summary>
        public async Task<ObservableCollection<TagUserListDataObject>> GetTagLocationSearchDataListAsync(string searchText)
        {
            // Only text that parses as a long is placed unquoted as a tag id; anything else
            // becomes the literal NULL. Because a comparison with NULL is never true in SQL,
            // "1234" is checked against both id and name, while "abc" can only match tag_name.
            string tagIdText = long.TryParse(searchText, out _) ? searchText : "NULL";
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select ")
                .AppendLine("     tag_id, ")
                .AppendLine("     tag_name, ")
                .AppendLine("     floor_id, ")
                .AppendLine("     area_id, ")
                .AppendLine("     ap_id, ")
                .AppendLine("     lf_id ")
                .AppendLine("from vw_tag_location a ")
                .AppendLine("left outer join ds_view_workers b on a.tag_id = b.mapping_tag ")
                .AppendLine("where (a.tag_id = " + tagIdText + " or a.tag_name = '" + searchText?.Replace("'", "''") + "') and b.mapping_yn = 'Y' ")
                .AppendLine("; ");

            string query = sql.ToString();

            // ap_id and lf_id are selected but not read; the mapping uses only indexes 0 to 3 and
            // sets no SequenceNum.
            List<List<String>> QueryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            ObservableCollection<TagUserListDataObject> dsList = new ObservableCollection<TagUserListDataObject>();

            foreach (var row in QueryResult)
            {
                TagUserListDataObject ds = new TagUserListDataObject();
                ds.TagMac = Convert.ToInt32(row[0]);
                ds.TagName = row[1];
                ds.floor_id = Convert.ToInt32(row[2]);
                ds.area_id = Convert.ToInt32(row[3]);

                dsList.Add(ds);
            }
            return dsList;
        }
        #endregion

        #region 익스팅구셔 데이터 가져오기 

        /// <summary>
        /// Lists sensors whose vf.type is in the single-entry type list, together with their
        /// threshold settings and their site, building and floor placement. Thresholds come either
        /// from the sensor row itself or from a joined control request.
        /// </summary>
        public async Task<ObservableCollection<SOLDERASensorDataObject>> GetControlSensorDataListAsync(string listOrderColumn, string listOrderState,
               SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor, UInt32 selectedMac)
        {
            string andSubSQL = "";
            // A nonzero selectedMac replaces the site, building and floor filters with a single
            // MAC condition. With 0, each non-null search object adds its id as a quoted literal,
            // and when all three are null every sensor of that type is returned.
            if (selectedMac == 0)
            {
                if (searchSite != null)
                {
                    andSubSQL += "AND vf.site_id = '" + searchSite.id.ToString() + "' ";
                }
                if (searchBuilding != null)
                {
                    andSubSQL += "AND vf.building_id = '" + searchBuilding.id.ToString() + "' ";
                }
                if (searchFloor != null)
                {
                    andSubSQL += "AND vf.floor_id = '" + searchFloor.id.ToString() + "' ";
                }
            }
            else
            {
                andSubSQL += " AND sen.mac = " + selectedMac.ToString() + " ";
            }

            // ds_control rows are joined only when their control_status is 1, 2 or 4. Each such
            // row produces its own output row for the sensor. COALESCE turns missing values into
            // 0. Positions: sensor values 4 to 11, request_date 12, control values 13 to 18,
            // vf.name 19, vf.type 20, placement 21 to 27. listOrderColumn and listOrderState are
            // spliced into ORDER BY as given.
            string query = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   sen.mac, ")
                .AppendLine("   sen.name, ")
                .AppendLine("   sen.type, ")
                .AppendLine("   sen.create_date, ")
                .AppendLine("   COALESCE(sen.status, 0) AS sen_status, ")
                .AppendLine("   COALESCE(sen.control_status, 0) AS sen_control_status, ")
                .AppendLine("   COALESCE(sen.sensor_use, 0) AS sen_sensor_use, ")
                .AppendLine("   COALESCE(sen.flame_thresh, 0) AS sen_flame_thresh, ")
                .AppendLine("   COALESCE(sen.flame_keep_thresh, 0) AS sen_flame_keep_thresh, ")
                .AppendLine("   COALESCE(sen.smoke_thresh, 0) AS sen_smoke_thresh, ")
                .AppendLine("   COALESCE(sen.temper_thresh, 0) AS sen_temper_thresh, ")
                .AppendLine("   COALESCE(sen.difftemper_thresh, 0) AS sen_difftemper_thresh, ")
                .AppendLine("   con.request_date, ")
                .AppendLine("   COALESCE(con.sensor_use, 0) AS con_sensor_use, ")
                .AppendLine("   COALESCE(con.flame_value, 0) AS con_flame_thresh, ")
                .AppendLine("   COALESCE(con.flame_keep_time, 0) AS con_flame_keep_thresh, ")
                .AppendLine("   COALESCE(con.smoke_value, 0) AS con_smoke_thresh, ")
                .AppendLine("   COALESCE(con.temper_value, 0) AS con_temper_thresh, ")
                .AppendLine("   COALESCE(con.diff_temper_value, 0) AS con_difftemper_thresh, ")
                .AppendLine("   vf.name, ")
                .AppendLine("   vf.type, ")
                .AppendLine("   vf.site_id, ")
                .AppendLine("   vf.site_name, ")
                .AppendLine("   vf.building_id, ")
                .AppendLine("   vf.building_name, ")
                .AppendLine("   vf.floor_id, ")
                .AppendLine("   vf.floor_no, ")
                .AppendLine("   vf.floor_name ")
                .AppendLine("FROM ds_sensor sen ")
                .AppendLine("JOIN ds_view_floor vf ON sen.mac = vf.mac ")
                .AppendLine("left join ds_control con on sen.mac = con.mac and (con.control_status = 1 or con.control_status = 2 or con.control_status = 4) ")
                .AppendLine("WHERE 1=1 AND vf.type IN ('ASN-400M') " + andSubSQL)
                .AppendLine("ORDER BY " + listOrderColumn + " " + listOrderState)
                .Append(";")
                .ToString();

            List<List<String>> QueryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            ObservableCollection<SOLDERASensorDataObject> dsList = new ObservableCollection<SOLDERASensorDataObject>();

            //DB에서 받아오는 데이터가 null이 될 때 에러 메세지 출력을 피하기 위함
            string rowMac;
            string rowType;
            string rowMacAddr;
            byte control_status;

            foreach (var row in QueryResult)
            {
                // rowMacAddr receives row[3], the create_date column, and is passed as the
                // constructor's third argument.
                rowMac = row[0];
                rowType = row[2];
                rowMacAddr = row[3];
                // Rows with a null mac are skipped. A non-null mac must parse as UInt32.
                if (rowMac != null)
                {
                    SOLDERASensorDataObject ds = new SOLDERASensorDataObject(UInt32.Parse(rowMac), rowType, rowMacAddr);
                    ds.SequenceNum = dsList.Count + 1;
                    ds.name = row[1];    //단말명
                    // status and control_status are parsed as bytes, so each must be text for a
                    // number from 0 to 255.
                    ds.status = Convert.ToByte(row[4]);
                    ds.control_status = Convert.ToByte(row[5]);

                    // 익스팅쉬셔 값이 비어져 있을 때
                    if (row[6] == "0" && row[7] == "0" && row[8] == "0" && row[9] == "0" && row[10] == "0" && row[11] == "0")
                    {
                        ds.control_status = 6;
                    }

                    // 센서로부터 받아온 값이면 sensor 값 가져오기
                    if (ds.control_status == 0)
                    {
                        ds.sensor_use = Convert.ToByte(row[6]);
                        ds.flame_thresh = Convert.ToByte(row[7]);
                        ds.flame_keep_thresh = Convert.ToByte(row[8]);
                        ds.smoke_thresh = Convert.ToByte(row[9]);
                        ds.temper_thresh = Convert.ToByte(row[10]);
                        ds.difftemper_thresh = Convert.ToByte(row[11]);
                    }
                    else // 익스팅구셔에서 받아온 값이면 control 명렬 까지 값 가져오기
                    {
                        ds.sensor_use = Convert.ToByte(row[13]);
                        ds.flame_thresh = Convert.ToByte(row[14]);
                        ds.flame_keep_thresh = Convert.ToByte(row[15]);
                        ds.smoke_thresh = Convert.ToByte(row[16]);
                        ds.temper_thresh = Convert.ToByte(row[17]);
                        ds.difftemper_thresh = Convert.ToByte(row[18]);
                    }

                    //DB에서 받아오는 데이터가 null이 될 때 에러 메세지 출력을 피하기 위함
                    string rowSiteID = row[21];
                    if (rowSiteID != null)
                    {
                        if (!rowSiteID.Trim().Equals(""))
                        {
                            ds.site_id = int.Parse(rowSiteID);  //site_id
                        }
                    }
                    ds.site_name = row[22];  //site_name

                    string rowBuildingID = row[23];
                    if (rowBuildingID != null)
                    {
                        if (!rowBuildingID.Trim().Equals(""))
                        {
                            ds.building_id = int.Parse(rowBuildingID);  //building_id
                        }
                    }
                    ds.building_name = row[24];  //building_name

                    string rowFloorId = row[25];
                    if (rowFloorId != null)
                    {
                        if (!rowFloorId.Trim().Equals(""))
                        {
                            ds.floor_id = int.Parse(rowFloorId);  //floor_id
                        }
                    }

                    string rowFloorNo = row[26];
                    if (rowFloorNo != null)
                    {
                        if (!rowFloorNo.Trim().Equals(""))
                        {
                            ds.floor_no = int.Parse(rowFloorNo);  //floor_no
                        }
                    }
                    ds.floor_name = row[27];  //floor_name
                    dsList.Add(ds);
                }
            }
            return dsList;
        }

    }
}
#endregion
