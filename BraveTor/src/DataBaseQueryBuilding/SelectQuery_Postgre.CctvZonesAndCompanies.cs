/*
 * Reads PostgreSQL tables and turns each returned row into the app's data objects: cameras,
 * visitor logs, tag-to-worker mappings, areas, device counts, zone levels, companies, alarm
 * filters and gateways. Every method builds its SQL with StringBuilder and puts caller values
 * straight into the text as literals. It then awaits TrySelectQuery on the query client's shared
 * Instance and reads each row's columns by position. Because of this, the column order in each
 * SELECT must match the indexes used in the loop below it. The methods keep no state of their own
 * and need no call order; the visitor count and list methods belong together only because they
 * share the same filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

using BraveTor.Connections;
using BraveTor.Models;

namespace BraveTor.DataBaseQueryBuilding
{
    #region Postgre Select
    internal partial class SelectQuery_Postgre
    {

        #region CCTV Info
        /// <summary>
        /// Loads one camera by floor and id. Both filters apply, so an id that sits on another
        /// floor gives no row. With no row, the result is a fresh CCTVDataObject holding only its
        /// default values. If several rows match, each one overwrites the same fields and the last
        /// one wins.
        /// </summary>
        public async Task<CCTVDataObject> GetCCTVDataAsync(int index, uint selectedID)
        {
            // The int and uint are appended as plain numbers, and the final AppendLine puts a line
            // break before the closing semicolon. For floor 2 and id 15 the query ends with " and
            // floor_id = 2 and A.id = 15" followed by ";" on its own line.
            string strQuery = new StringBuilder()
                                .AppendLine("SELECT ")
                                .AppendLine("A.id, ")
                                .AppendLine("A.name, ")
                                .AppendLine("A.floor_id, ")
                                .AppendLine("A.x_pos, ")
                                .AppendLine("A.y_pos, ")
                                .AppendLine("A.account, ")
                                .AppendLine("A.password, ")
                                .AppendLine("A.ip, ")
                                .AppendLine("A.port, ")
                                .AppendLine("A.channel, ")
                                .AppendLine("A.position, ")
                                .AppendLine("A.company ")
                                .AppendLine("FROM ds_camera A ")
                                .AppendLine("WHERE 1 = 1 ")
                                .Append(" and floor_id = ").Append(index)
                                .AppendLine(" and A.id = " + selectedID.ToString())
                                .Append(";")
                                .ToString();

            // Each returned row is indexed by column position in SELECT order, from 0 for id up to
            // 11 for company.
            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            CCTVDataObject data = new CCTVDataObject();
            foreach (var ob in rec)
            {
                string tempID = ob[0];
                // A row whose id column is null is skipped. Otherwise Convert turns each numeric
                // column into a number and throws FormatException on text that is not a number,
                // including an empty string.
                if (tempID != null)
                {
                    // Convert.ToUInt32 throws OverflowException for a negative id.
                    uint id = Convert.ToUInt32(tempID);

                    data.id = id;
                    data.name = ob[1];
                    data.floor_id = Convert.ToInt32(ob[2]);
                    data.xpos = Convert.ToDouble(ob[3]);
                    data.ypos = Convert.ToDouble(ob[4]);
                    data.account = ob[5];
                    data.password = ob[6];
                    data.ip = ob[7];
                    data.port = Convert.ToInt32(ob[8]);
                    data.channel = Convert.ToInt32(ob[9]);
                    data.position = Convert.ToInt32(ob[10]);
                    data.company = ob[11];
                }
            }

            return data;
        }

        /// <summary>
        /// Lists every camera on one floor, optionally narrowed by a case-insensitive substring
        /// match on the name. sortQuery is inserted verbatim between ORDER BY and the fixed A.id
        /// desc tie-breaker, so it must be empty or end with a comma. For example, "A.name asc, "
        /// gives ORDER BY A.name asc,  A.id desc, while an empty string sorts by id alone, highest
        /// first.
        /// </summary>
        public async Task<List<CCTVDataObject>> GetCCTVDataListAsync(int index, string searchText, string sortQuery)
        {
            string strAddSearch = "";
            // Only the empty string skips the filter. A null searchText passes this test, the
            // null-conditional Replace gives null, and the concatenation leaves ILIKE '%%', which
            // matches every non-null name.
            if (searchText != "")
            {
                // Doubling single quotes keeps the search text inside the SQL string literal, so
                // it's becomes it''s.
                strAddSearch += " and A.name::text ILIKE '%" + searchText?.Replace("'", "''") + "%' ";
            }

            // The search clause follows WHERE 1 = 1 directly, so it can begin with and whether or
            // not it is present, and the floor filter is appended after it either way.
            string strQuery = new StringBuilder()
                                .AppendLine("SELECT ")
                                .AppendLine("A.id, ")
                                .AppendLine("A.name, ")
                                .AppendLine("A.floor_id, ")
                                .AppendLine("A.x_pos, ")
                                .AppendLine("A.y_pos, ")
                                .AppendLine("A.account, ")
                                .AppendLine("A.password, ")
                                .AppendLine("A.ip, ")
                                .AppendLine("A.port, ")
                                .AppendLine("A.channel, ")
                                .AppendLine("A.position, ")
                                .AppendLine("A.company ")
                                .AppendLine("FROM ds_camera A ")
                                .AppendLine("WHERE 1 = 1 " + strAddSearch)
                                .Append(" and floor_id = ").Append(index)
                                .Append(" ORDER BY " + sortQuery + " A.id desc; ")
                                .ToString();

            // Rows arrive in ORDER BY order, and the list keeps that order.
            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            List<CCTVDataObject> list = new List<CCTVDataObject>();
            foreach (var ob in rec)
            {
                string tempID = ob[0];
                // A row with a null id is dropped, so the list can be shorter than the number of
                // rows returned. The remaining columns are parsed exactly as in GetCCTVDataAsync.
                if (tempID != null)
                {
                    uint id = Convert.ToUInt32(tempID);

                    CCTVDataObject data = new CCTVDataObject();
                    data.id = id;
                    data.name = ob[1];
                    data.floor_id = Convert.ToInt32(ob[2]);
                    data.xpos = Convert.ToDouble(ob[3]);
                    data.ypos = Convert.ToDouble(ob[4]);
                    data.account = ob[5];
                    data.password = ob[6];
                    data.ip = ob[7];
                    data.port = Convert.ToInt32(ob[8]);
                    data.channel = Convert.ToInt32(ob[9]);
                    data.position = Convert.ToInt32(ob[10]);
                    data.company = ob[11];

                    list.Add(data);
                }
            }

            return list;
        }
        #endregion

        #region Visitor Management
        /// <summary>
        /// Counts visitor log rows whose name or vehicle number contains searchMsg, ignoring case,
        /// and whose in_time falls from the start of startDate up to, but not including, the start
        /// of the day after endDate. GetTagVisitorLogDataListAsync uses the same WHERE clause, so
        /// this total matches the rows that method can page through.
        /// </summary>
        public async Task<int> GetTagVisitorLogCountDataListAsync(int currentPage, int pageLow, string searchMsg, string startDate, string endDate, string strDateNow)
        {
            // startDate is used as text, so it must already be in a form PostgreSQL reads as a
            // date, such as yyyy-MM-dd. Appending midnight turns it into a timestamp literal.
            string starDtTm = startDate?.Replace("'", "''") + " 00:00:00";
            // endDate is parsed with Convert.ToDateTime, which throws FormatException on
            // unreadable text, and then moved one day forward. Together with the < comparison
            // below, this includes every time on the end day itself: an entry at 23:59:59 on that
            // day counts, and one at midnight of the next day does not.
            string _endDate = Convert.ToDateTime(endDate).AddDays(1).ToString("yyyy-MM-dd") ;
            string endDtTm = _endDate + " 00:00:00";
            // A null searchMsg stays null and concatenates as nothing, giving '%%', which matches
            // any non-null name or vehicle number.
            string searchText = searchMsg?.Replace("'", "''");

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT ")
              .AppendLine("count(*) as total ")
              .AppendLine("FROM ds_log_tag_visitor ")
              .Append("WHERE (name ILIKE '%" + searchText + "%' OR vehicle_number ILIKE '%" + searchText + "%') ")
              .Append("AND in_time >= '" + starDtTm + "' AND in_time < '" + endDtTm + "' ");

            string strQuery = sb.ToString();

            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            // COUNT(*) without GROUP BY returns exactly one row, so the first column of the first
            // row holds the total as text.
            return Convert.ToInt32(rec[0][0]);
        }
        /// <summary>
        /// Returns the visitor log rows that match the same search and date window as the count
        /// method, ordered by sortQuery and then by id ascending. As in the camera list, sortQuery
        /// is inserted verbatim and must be empty or end with a comma. When type is 1 the result is
        /// cut to one page; any other type returns every matching row.
        /// </summary>
        public async Task<ObservableCollection<VisitorDataObject>> GetTagVisitorLogDataListAsync(int currentPage, int pageLow, string searchMsg, string startDate, string endDate, string strDateNow, int type, string sortQuery)
        {
            StringBuilder sb = new StringBuilder();
            string starDtTm = startDate?.Replace("'", "''") + " 00:00:00";
            string _endDate = Convert.ToDateTime(endDate).AddDays(1).ToString("yyyy-MM-dd");
            string endDtTm = _endDate + " 00:00:00";
            // Gives the number of rows to skip before the requested page, taking currentPage as
            // 1-based. Page 3 with 20 rows per page skips (3 - 1) * 20 = 40 rows, and page 1 skips
            // none.
            int pageLowIndex = (currentPage - 1) * pageLow;
            string searchText = searchMsg?.Replace("'", "''");

            sb.AppendLine("  SELECT ")
              .AppendLine("    TO_CHAR(in_time, 'YYYY-MM-DD') AS visit_date, ")
              .AppendLine("    name, ")
              .AppendLine("    company_name, ")
              .AppendLine("    phone, ")
              .AppendLine("    visit_gate, ")
              .AppendLine("    guard, ")
              .AppendLine("    visit_purpose, ")
              .AppendLine("    vehicle_kind, ")
              .AppendLine("    vehicle_number, ")
              .AppendLine("    in_time, ")
              .AppendLine("    out_time, ")
              .AppendLine("    phone_sticker, ")
              .AppendLine("    visit_ppe_pay, ")
              .AppendLine("    visit_ppe_rtr ")
              .AppendLine("  FROM ds_log_tag_visitor ")
              .Append("  WHERE (name ILIKE '%" + searchText + "%' OR vehicle_number ILIKE '%" + searchText + "%') ")
              .Append("    AND in_time >= '" + starDtTm + "' AND in_time < '" + endDtTm + "' ")
              .Append("ORDER BY ").Append(sortQuery).Append("id asc ");

            if(type == 1) { 
            // PostgreSQL accepts OFFSET before LIMIT, so page 3 of 20 appends OFFSET 40 LIMIT 20.
            sb.Append("OFFSET " + pageLowIndex.ToString() + " LIMIT " + pageLow.ToString() + "; ");
            }

            string strQuery = sb.ToString();
            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            ObservableCollection<VisitorDataObject> list = new ObservableCollection<VisitorDataObject>();
            foreach (var ob in rec)
            {
                // SequenceNum continues the numbering across pages as (currentPage - 1) * pageLow
                // plus the row's 1-based position. With page 3 and 20 per page, the first row gets
                // 3*20 - 20 + 0 + 1 = 41 and the last gets 60. The time columns are parsed with
                // Convert.ToDateTime and rewritten in 24-hour form. The three flags are true only
                // for an exact uppercase Y, so null, lowercase y or anything else reads as false.
                VisitorDataObject vdata = new VisitorDataObject()
                {
                    SequenceNum = (currentPage * pageLow) - pageLow + list.Count + 1,

                    VisitDate = ob[0],
                    VisitorName = ob[1],
                    Company = ob[2],
                    Phone = ob[3],
                    VisitGate = ob[4],
                    Guard = ob[5],
                    VisitPurpose = ob[6],
                    VehicleKind = ob[7],
                    VehicleNumber = ob[8],

                    // 비어있을 시 ""로 넘겨줌 
                    InTime = ob[9] != "" ? Convert.ToDateTime(ob[9]).ToString("yyyy-MM-dd HH:mm:ss") : "",
                    OutTime = ob[10] != "" ? Convert.ToDateTime(ob[10]).ToString("yyyy-MM-dd HH:mm:ss") : "",

                    Phone_sticker_y = ob[11] == "Y" ? true : false,
                    Visit_ppe_pay_y = ob[12] == "Y" ? true : false,
                    Visit_ppe_rtr_y = ob[13] == "Y" ? true : false
                };

                list.Add(vdata);
            }

            return list;
        }
        #endregion

        #region Tag Employee Management
        // 작업자 관리 + 작업자 타입 추가
        public async Task<ObservableCollection<TagUserListDataObject>> GetTagEmployeeMappingDataListAsync(string mac_and_name)
        {
            // Quotes in the search text are doubled. A null search stays null and yields '%%',
            // which matches every tag with a non-null mac or name.
            string searchText = mac_and_name?.Replace("'", "''");

            StringBuilder sb = new StringBuilder();
            // The LEFT OUTER JOIN keeps tags that have no matching worker, with NULL employee and
            // worker type columns. A tag matched by several worker rows appears once per row. Both
            // ILIKE tests cast to text so that mac can also be matched by substring.
            sb.AppendLine("SELECT A.mac, A.name, A.type, B.name as employee, B.worker_type ")
              .AppendLine("FROM ds_tag A ")
              .AppendLine("LEFT OUTER JOIN ds_view_workers B ")
              .AppendLine("ON A.mac = B.mapping_tag ")
              .AppendLine("WHERE A.mac::text ILIKE '%" + searchText + "%' OR A.name::text ILIKE '%" + searchText + "%' ")
              .Append("ORDER BY A.mac; ");

            string strQuery = sb.ToString();

            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            ObservableCollection<TagUserListDataObject> taglist = new ObservableCollection<TagUserListDataObject>();

            foreach (var ob in rec)
            {
                // Numbering starts at 1 in ORDER BY mac order. MappingYN is true whenever the
                // employee column is anything but the empty string, so it depends on an unmatched
                // join reaching here as "". TagMac must parse as an int.
                TagUserListDataObject tdata = new TagUserListDataObject()
                {
                    SequenceNum = taglist.Count + 1
                    , TagMac = Convert.ToInt32(ob[0])
                    , TagName = ob[1]
                    , Type = ob[2]
                    , MappingWorker = ob[3]
                    , MappingYN = ob[3] != ""
                    ,
                    MappingWorkerType = ob[4]
                };

                taglist.Add(tdata);
            }

            return taglist;

        }
        #endregion

        #region AreaInfo

        #region GetAreaData
        /// <summary>
        /// Lists the areas on floor index, ordered by name. site_id and building_id do not filter
        /// the query; they are only passed into each AreaDataObject's constructor, together with
        /// the floor id and area id read from the row.
        /// </summary>
        public async Task<ObservableCollection<AreaDataObject>> GetAreaDataListAsync(int index, int site_id, int building_id)
        {
            // The AppendLine after ds_area supplies the line break that separates the table name
            // from WHERE.
            string strQuery = new StringBuilder()
                                .AppendLine("SELECT ")
                                .AppendLine("   area_id, ")
                                .AppendLine("   floor_id, ")
                                .AppendLine("   area_name, ")
                                .AppendLine("   tag_strct_layout, ")
                                .AppendLine("   tag_bubble_coord, ")
                                .AppendLine("   safe_zone ")
                                .AppendLine("FROM ds_area")
                                .AppendLine("WHERE floor_id = " + index + " ")
                                .AppendLine("ORDER BY area_name; ")
                                .ToString();

            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            ObservableCollection<AreaDataObject> list = new ObservableCollection<AreaDataObject>();
            foreach (var ob in rec)
            {
                string tempID = ob[0];
                string tempFloor = ob[1];

                // Rows missing an area id or floor id are skipped. The floor id comes from the
                // row, which the WHERE clause makes equal to index.
                if (tempID != null && tempFloor != null)
                {
                    int id = Convert.ToInt32(tempID);
                    int floor_id = int.Parse(tempFloor);

                    AreaDataObject data;
                    data = new AreaDataObject(site_id, building_id, floor_id, id);
                    data.name = ob[2];
                    data.tag_strct_layout = ob[3];

                    // safe_zone is true only for an exact uppercase Y.
                    data.safe_zone = ob[5] == "Y" ? true : false;
                    string tempBubble = ob[4];
                    // The bubble text is read as x,y pairs separated by |, and only the first pair
                    // is used: "12.5,40|..." gives x 12.5 and y 40. InvariantCulture reads a dot
                    // as the decimal separator on any system locale. A blank value leaves both
                    // positions at their defaults. A first segment without a comma throws
                    // IndexOutOfRangeException.
                    if (tempBubble != null && !tempBubble.Trim().Equals(""))
                    {
                        data.tag_bubble_xpos = Convert.ToDouble(tempBubble.Split("|")[0].Split(",")[0], CultureInfo.InvariantCulture);
                        data.tag_bubble_ypos = Convert.ToDouble(tempBubble.Split("|")[0].Split(",")[1], CultureInfo.InvariantCulture);
                    }

                    list.Add(data);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the number of sensors plus gateways placed on one floor, summed inside a single
        /// query from two scalar subqueries; for example, 7 sensors and 3 gateways give 10.
        /// </summary>
        public async Task<int> GetFloorMappingDeviceCount(int floorId)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT ( ")
              .Append("(SELECT COUNT(*) FROM ds_sensor WHERE floor_id = " + floorId + ") +")
              .Append("(SELECT COUNT(*) FROM ds_gateway WHERE floor_id = " + floorId + "))" + " as cnt;");

            string strQuery = sb.ToString();
            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            int cnt = 0;
            // The query yields one row. The loop keeps the last value it sees, so cnt stays 0 if
            // the client returns no row.
            foreach (var ob in rec)
            {
                cnt = Convert.ToInt32(ob[0]);
            }

            return cnt;
        }

        /// <summary>
        /// Counts the ds_tag_gateway rows mapped to areaid. As in the floor count, 0 is returned if
        /// no row comes back.
        /// </summary>
        public async Task<int> GetTagAreaMappingGatewayCount(int areaid)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT ")
              .AppendLine("COUNT(*) as cnt ")
              .AppendLine("FROM ds_tag_gateway ")
              .Append("WHERE mapping_area_id = " + areaid + "; ");

            string strQuery = sb.ToString();
            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            int cnt = 0;
            foreach (var ob in rec)
            {
                cnt = Convert.ToInt32(ob[0]);
            }

            return cnt;
        }
        #endregion

        #endregion

        #region Zone Level
        /// <summary>
        /// Reads every zone level, ordered by id. Only id is converted to a number; the date and
        /// user columns are stored as the text the client returns.
        /// </summary>
        public async Task<ObservableCollection<TagZoneLevelDataObject>> GetZoneLevelDataListAsync()
        {
            string strQuery = new StringBuilder()
                                .AppendLine("SELECT ")
                                .AppendLine("   id, ")
                                .AppendLine("   zone_level_name, ")
                                .AppendLine("   create_date, ")
                                .AppendLine("   create_user, ")
                                .AppendLine("   update_date, ")
                                .AppendLine("   update_user ")
                                .AppendLine("FROM ds_zone_level ")
                                .AppendLine("order by id ")
                                .Append(";")
                                .ToString();

            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            ObservableCollection<TagZoneLevelDataObject> list = new ObservableCollection<TagZoneLevelDataObject>();
            foreach (var ob in rec)
            {
                TagZoneLevelDataObject data = new TagZoneLevelDataObject();

                data.id = Convert.ToInt32(ob[0]);
                data.zone_level_name = ob[1];
                data.create_date = ob[2];
                data.create_user = ob[3];
                data.update_date = ob[4];
                data.update_user = ob[5];

                list.Add(data);
            }

            return list;
        }

        /// <summary>
        /// Returns every ds_zone_level_info row whose id equals the argument, so one zone level id
        /// can map to several site, building, floor and area entries. An unknown id gives an empty
        /// list.
        /// </summary>
        public async Task<List<TagZoneLevelInfoDataObject>> GetZoneLevelInfoDataListAsync(int id)
        {
            string strQuery = new StringBuilder()
                                .AppendLine("SELECT ")
                                .AppendLine("   id, ")
                                .AppendLine("   site_id, ")
                                .AppendLine("   building_id, ")
                                .AppendLine("   floor_id, ")
                                .AppendLine("   area_id ")
                                .AppendLine("FROM ds_zone_level_info ")
                                .Append("WHERE id = ").Append(id)
                                .Append(";")
                                .ToString();

            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            List<TagZoneLevelInfoDataObject> list = new List<TagZoneLevelInfoDataObject>();
            foreach (var ob in rec)
            {
                TagZoneLevelInfoDataObject data = new TagZoneLevelInfoDataObject();

                // Only id is converted to a number; the four location columns are stored as
                // returned text.
                data.id = Convert.ToInt32(ob[0]);
                data.site_id = ob[1];
                data.building_id = ob[2];
                data.floor_id = ob[3];
                data.area_id = ob[4];

                list.Add(data);
            }

            return list;
        }
        #endregion

        #region Tag CompanyInfo
        /// <summary>
        /// Finds the companies whose name contains companyName, highest id first. In PostgreSQL,
        /// LIKE is case-sensitive, unlike the ILIKE used by the other searches here. A null
        /// companyName appends nothing and gives '%%', which lists every company with a non-null
        /// name.
        /// </summary>
        public async Task<ObservableCollection<CompanyDataObject>> GetCompanyDataListAsync(string companyName)
        {
            string strQuery = new StringBuilder()
                                .AppendLine("SELECT ")
                                .AppendLine("   id, ")
                                .AppendLine("   company_name, ")
                                .AppendLine("   ceo_name, ")
                                .AppendLine("   business_number, ")
                                .AppendLine("   phone, ")
                                .AppendLine("   bigo ")
                                .AppendLine("FROM ds_company ")
                                .Append("WHERE company_name like '%").Append(companyName?.Replace("'", "''")).Append("%' ")
                                .Append("order by id desc")
                                .ToString();

            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            ObservableCollection<CompanyDataObject> list = new ObservableCollection<CompanyDataObject>();
            foreach (var ob in rec)
            {
                CompanyDataObject data = new CompanyDataObject();

                data.id = Convert.ToInt32(ob[0]);
                data.CompanyName = ob[1];
                data.CeoName = ob[2];
                data.BusinessNumber = ob[3];
                data.Phone = ob[4];
                data.Bigo = ob[5];

                list.Add(data);
            }

            return list;
        }
        #endregion

        #region Filter
        /// <summary>
        /// Returns the mac of every ds_filter row. Null values are skipped, and uint.Parse throws
        /// on text that is not a non-negative whole number fitting in 32 bits.
        /// </summary>
        public async Task<List<uint>> GetFilterMacListAsync()
        {
            string strQuery = new StringBuilder()
                            .Append("SELECT mac FROM ")
                            .Append("ds_filter")
                            .Append(";")
                            .ToString();

            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            List<uint> list = new List<uint>();
            foreach (var ob in rec)
            {
                string tempID = ob[0];
                if (tempID != null)
                {
                    uint macData = uint.Parse(tempID);
                    list.Add(macData);
                }
            }

            return list;
        }
        /// <summary>
        /// Loads the filter settings for one mac in three groups of six columns (flame, smoke and
        /// temper) at positions 0-5, 6-11 and 12-17. The object is created with mac before the
        /// query runs, so when no row matches it is still returned with its constructor defaults. A
        /// null or blank column leaves its property unchanged instead of throwing. If several rows
        /// match, later rows overwrite earlier ones field by field.
        /// </summary>
        public async Task<FilterDataObject> GetFilterDataListAsync(uint mac)
        {
            string strQuery = new StringBuilder()
                                .AppendLine("SELECT ")
                                .AppendLine("   filter_flame, ")
                                .AppendLine("   filter_flame_set_time, ")
                                .AppendLine("   filter_flame_set_min, ")
                                .AppendLine("   filter_flame_rel_time, ")
                                .AppendLine("   filter_flame_rel_min, ")
                                .AppendLine("   filter_flame_week, ")
                                .AppendLine("   filter_smoke, ")
                                .AppendLine("   filter_smoke_set_time, ")
                                .AppendLine("   filter_smoke_set_min, ")
                                .AppendLine("   filter_smoke_rel_time, ")
                                .AppendLine("   filter_smoke_rel_min, ")
                                .AppendLine("   filter_smoke_week, ")
                                .AppendLine("   filter_temper, ")
                                .AppendLine("   filter_temper_set_time, ")
                                .AppendLine("   filter_temper_set_min, ")
                                .AppendLine("   filter_temper_rel_time, ")
                                .AppendLine("   filter_temper_rel_min, ")
                                .AppendLine("   filter_temper_week ")
                                .AppendLine("FROM ds_filter ")
                                .Append("WHERE mac = ").Append(mac)
                                .Append(";")
                                .ToString();

            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            FilterDataObject obj = new FilterDataObject(mac);
            foreach (var ob in rec)
            {
                string filter_flame = ob[0];
                // Each flag column goes through Convert.ToBoolean, which accepts only the text
                // True or False in any letter case; any other spelling throws FormatException.
                if (filter_flame != null && !filter_flame.Trim().Equals(""))
                {
                    obj.filter_flame = Convert.ToBoolean(filter_flame);
                }
                string filter_flame_set_time = ob[1];
                // The time, minute and week columns use Convert.ToByte, so they must be whole
                // numbers from 0 to 255; anything larger throws OverflowException.
                if (filter_flame_set_time != null && !filter_flame_set_time.Trim().Equals(""))
                {
                    obj.filter_flame_set_time = Convert.ToByte(filter_flame_set_time);
                }
                string filter_flame_set_min = ob[2];
                if (filter_flame_set_min != null && !filter_flame_set_min.Trim().Equals(""))
                {
                    obj.filter_flame_set_min = Convert.ToByte(filter_flame_set_min);
                }
                string filter_flame_rel_time = ob[3];
                if (filter_flame_rel_time != null && !filter_flame_rel_time.Trim().Equals(""))
                {
                    obj.filter_flame_rel_time = Convert.ToByte(filter_flame_rel_time);
                }
                string filter_flame_rel_min = ob[4];
                if (filter_flame_rel_min != null && !filter_flame_rel_min.Trim().Equals(""))
                {
                    obj.filter_flame_rel_min = Convert.ToByte(filter_flame_rel_min);
                }
                string filter_flame_week = ob[5];
                if (filter_flame_week != null && !filter_flame_week.Trim().Equals(""))
                {
                    obj.filter_flame_week = Convert.ToByte(filter_flame_week);
                }
                string filter_smoke = ob[6];
                if (filter_smoke != null && !filter_smoke.Trim().Equals(""))
                {
                    obj.filter_smoke = Convert.ToBoolean(filter_smoke);
                }
                string filter_smoke_set_time = ob[7];
                if (filter_smoke_set_time != null && !filter_smoke_set_time.Trim().Equals(""))
                {
                    obj.filter_smoke_set_time = Convert.ToByte(filter_smoke_set_time);
                }
                string filter_smoke_set_min = ob[8];
                if (filter_smoke_set_min != null && !filter_smoke_set_min.Trim().Equals(""))
                {
                    obj.filter_smoke_set_min = Convert.ToByte(filter_smoke_set_min);
                }
                string filter_smoke_rel_time = ob[9];
                if (filter_smoke_rel_time != null && !filter_smoke_rel_time.Trim().Equals(""))
                {
                    obj.filter_smoke_rel_time = Convert.ToByte(filter_smoke_rel_time);
                }
                string filter_smoke_rel_min = ob[10];
                if (filter_smoke_rel_min != null && !filter_smoke_rel_min.Trim().Equals(""))
                {
                    obj.filter_smoke_rel_min = Convert.ToByte(filter_smoke_rel_min);
                }
                string filter_smoke_week = ob[11];
                if (filter_smoke_week != null && !filter_smoke_week.Trim().Equals(""))
                {
                    obj.filter_smoke_week = Convert.ToByte(filter_smoke_week);
                }
                string filter_temper = ob[12];
                if (filter_temper != null && !filter_temper.Trim().Equals(""))
                {
                    obj.filter_temper = Convert.ToBoolean(filter_temper);
                }
                string filter_temper_set_time = ob[13];
                if (filter_temper_set_time != null && !filter_temper_set_time.Trim().Equals(""))
                {
                    obj.filter_temper_set_time = Convert.ToByte(filter_temper_set_time);
                }
                string filter_temper_set_min = ob[14];
                if (filter_temper_set_min != null && !filter_temper_set_min.Trim().Equals(""))
                {
                    obj.filter_temper_set_min = Convert.ToByte(filter_temper_set_min);
                }
                string filter_temper_rel_time = ob[15];
                if (filter_temper_rel_time != null && !filter_temper_rel_time.Trim().Equals(""))
                {
                    obj.filter_temper_rel_time = Convert.ToByte(filter_temper_rel_time);
                }
                string filter_temper_rel_min = ob[16];
                if (filter_temper_rel_min != null && !filter_temper_rel_min.Trim().Equals(""))
                {
                    obj.filter_temper_rel_min = Convert.ToByte(filter_temper_rel_min);
                }
                string filter_temper_week = ob[17];
                if (filter_temper_week != null && !filter_temper_week.Trim().Equals(""))
                {
                    obj.filter_temper_week = Convert.ToByte(filter_temper_week);
                }
            }

            return obj;
        }
        #endregion

        #region ASN/LSN
        /// <summary>
        /// Lists the gateways on one floor whose type is one of two fixed values.
        /// GetLSNGatewayDataListAsync runs the same query with a different first value, and because
        /// MGW-100 is in both sets, gateways of that type appear in both lists. Column indexes 0-15
        /// follow the SELECT order.
        /// </summary>
        public async Task<List<SOLDERAGatewayDataObject>> GetASNGatewayDataListAsync(int FloorDataObjectID)
        {
            string strQuery = new StringBuilder()
                  .AppendLine("SELECT ")
                  .AppendLine("   mac, ")
                  .AppendLine("   type, ")
                  .AppendLine("   create_date, ")
                  .AppendLine("   floor_id, ")
                  .AppendLine("   name, ")
                  .AppendLine("   x_pos, ")
                  .AppendLine("   y_pos, ")
                  .AppendLine("   recv_date, ")
                  .AppendLine("   update_date, ")
                  .AppendLine("   status, ")
                  .AppendLine("   ip_addr, ")
                  .AppendLine("   id, ")
                  .AppendLine("   ver, ")
                  .AppendLine("   plug, ")
                  .AppendLine("   gid, ")
                  .AppendLine("   ch ")
                  .AppendLine("FROM ds_gateway")
                  .Append(" WHERE floor_id = ").Append(FloorDataObjectID).Append(" and type in ('AGW-400M', 'MGW-100') ")
                  .Append(";")
                  .ToString();

            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            List<SOLDERAGatewayDataObject> list = new List<SOLDERAGatewayDataObject>();
            foreach (var ob in rec)
            {
                string tempID = ob[0];
                string tempType = ob[1];
                string tempDate = ob[2];
                // mac, type and create_date are passed to the constructor, so a row missing any of
                // them is skipped entirely. uint.Parse throws on a negative or non-numeric mac.
                if (tempID != null && tempType != null && tempDate != null)
                {
                    //제목순으로 대입
                    SOLDERAGatewayDataObject data = new SOLDERAGatewayDataObject(uint.Parse(tempID), tempType, tempDate);

                    string tempFloorID = ob[3];
                    if (tempFloorID != null && !tempFloorID.Trim().Equals(""))
                    {
                        data.floor_id = int.Parse(tempFloorID);
                    }
                    data.name = ob[4];
                    string tempXPos = ob[5];
                    if (tempXPos != null && !tempXPos.Trim().Equals(""))
                    {
                        data.x_pos = Convert.ToDouble(tempXPos);
                    }
                    string tempYPos = ob[6];
                    if (tempYPos != null && !tempYPos.Trim().Equals(""))
                    {
                        data.y_pos = Convert.ToDouble(tempYPos);
                    }
                    data.recv_date = ob[7];
                    data.update_date = ob[8];
                    string tempStatus = ob[9];
                    if (tempStatus != null && !tempStatus.Trim().Equals(""))
                    {
                        data.status = Convert.ToByte(tempStatus);
                    }
                    data.ip_addr = ob[10];
                    string tempDataID = ob[11];
                    if (tempDataID != null && !tempDataID.Trim().Equals(""))
                    {
                        data.id = byte.Parse(tempDataID);
                    }
                    string tempVer = ob[12];
                    if (tempVer != null && !tempVer.Trim().Equals(""))
                    {
                        data.ver = byte.Parse(tempVer);
                    }
                    string tempPlug = ob[13];
                    if (tempPlug != null && !tempPlug.Trim().Equals(""))
                    {
                        data.plug = byte.Parse(tempPlug);
                    }
                    string tempGid = ob[14];
                    if (tempGid != null && !tempGid.Trim().Equals(""))
                    {
                        data.gid = byte.Parse(tempGid);
                    }
                    string tempCh = ob[15];
                    if (tempCh != null && !tempCh.Trim().Equals(""))
                    {
                        data.ch = byte.Parse(tempCh);
                    }

                    list.Add(data);
                }
            }

            return list;
        }
        /// <summary>
        /// Runs the same query and row mapping as GetASNGatewayDataListAsync, except for the first
        /// type in the IN list. Any change to the column list or to the parsing has to be made in
        /// both methods to keep them consistent.
        /// </summary>
        public async Task<List<SOLDERAGatewayDataObject>> GetLSNGatewayDataListAsync(int FloorDataObjectID)
        {
            string strQuery = new StringBuilder()
                  .AppendLine("SELECT ")
                  .AppendLine("   mac, ")
                  .AppendLine("   type, ")
                  .AppendLine("   create_date, ")
                  .AppendLine("   floor_id, ")
                  .AppendLine("   name, ")
                  .AppendLine("   x_pos, ")
                  .AppendLine("   y_pos, ")
                  .AppendLine("   recv_date, ")
                  .AppendLine("   update_date, ")
                  .AppendLine("   status, ")
                  .AppendLine("   ip_addr, ")
                  .AppendLine("   id, ")
                  .AppendLine("   ver, ")
                  .AppendLine("   plug, ")
                  .AppendLine("   gid, ")
                  .AppendLine("   ch ")
                  .AppendLine("FROM ds_gateway")
                  .Append(" WHERE floor_id = ").Append(FloorDataObjectID).Append(" and type in ('AGW-447', 'MGW-100') ")
                  .Append(";")
                  .ToString();

            var rec = await SOLDERAQueryClient.Instance.TrySelectQuery(strQuery);

            List<SOLDERAGatewayDataObject> list = new List<SOLDERAGatewayDataObject>();
            foreach (var ob in rec)
            {
                string tempID = ob[0];
                string tempType = ob[1];
                string tempDate = ob[2];
                // As in the ASN method, a row without mac, type or create_date is dropped, and the
                // remaining columns are parsed only when they are non-blank.
                if (tempID != null && tempType != null && tempDate != null)
                {
                    //제목순으로 대입
                    SOLDERAGatewayDataObject data = new SOLDERAGatewayDataObject(uint.Parse(tempID), tempType, tempDate);

                    string tempFloorID = ob[3];
                    if (tempFloorID != null && !tempFloorID.Trim().Equals(""))
                    {
                        data.floor_id = int.Parse(tempFloorID);
                    }
                    data.name = ob[4];
                    string tempXPos = ob[5];
                    if (tempXPos != null && !tempXPos.Trim().Equals(""))
                    {
                        data.x_pos = Convert.ToDouble(tempXPos);
                    }
                    string tempYPos = ob[6];
                    if (tempYPos != null && !tempYPos.Trim().Equals(""))
                    {
                        data.y_pos = Convert.ToDouble(tempYPos);
                    }
                    data.recv_date = ob[7];
                    data.update_date = ob[8];
                    string tempStatus = ob[9];
                    if (tempStatus != null && !tempStatus.Trim().Equals(""))
                    {
                        data.status = Convert.ToByte(tempStatus);
                    }
                    data.ip_addr = ob[10];
                    string tempDataID = ob[11];
                    if (tempDataID != null && !tempDataID.Trim().Equals(""))
                    {
                        data.id = byte.Parse(tempDataID);
                    }
                    string tempVer = ob[12];
                    if (tempVer != null && !tempVer.Trim().Equals(""))
                    {
                        data.ver = byte.Parse(tempVer);
                    }
                    string tempPlug = ob[13];
                    if (tempPlug != null && !tempPlug.Trim().Equals(""))
                    {
                        data.plug = byte.Parse(tempPlug);
                    }
                    string tempGid = ob[14];
                    if (tempGid != null && !tempGid.Trim().Equals(""))
                    {
                        data.gid = byte.Parse(tempGid);
                    }
                    string tempCh = ob[15];
                    if (tempCh != null && !tempCh.Trim().Equals(""))
                    {
                        data.ch = byte.Parse(tempCh);
                    }
                    list.Add(data);
                }
            }

            return list;
        }
        #endregion
    }

    #endregion
}
