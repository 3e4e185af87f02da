/*
 * Builds PostgreSQL query text for several screens: tag and tag-gateway searches, interpolated
 * chart logs, low-battery device lists and maintenance logs. Each method runs its query through
 * the shared SOLDERAQueryClient instance and maps the returned rows of strings into model objects
 * by column position. The tag-gateway count and list methods share BuildTagGatewayWhereClause, so
 * a count always matches the filters of the page it sizes. User level 2 or 3 narrows the results
 * to one site or one building by adding an AND clause after the WHERE section. The two chart
 * methods repeat each log row's values at a fixed step until the next row, which gives the chart
 * evenly spaced points.
 */
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using System.Collections.ObjectModel;
using System.Text;


namespace BraveTor.DataBaseQueryBuilding
{
    internal partial class SelectQuery_Postgre
    {
        /// <summary>
        /// Counts ds_tag rows that match the search boxes. The LEFT JOIN to vw_tag_location keeps
        /// tags that have no location row. A level clause on tl.site_id or tl.building_id drops
        /// those tags, because comparing NULL to a number is never true.
        /// </summary>
        public async Task<int> GetTagSensorDataCountAsync(
            UserDataObject now_user_info,
            string TxtMac,
            string TxtName,
            string TxtType,
            string TxtBatteryStart,
            string TxtBatteryEnd,
            string TxtCodeStart,
            string TxtCodeEnd,
            string TxtStatus,
            string TxtGmac,
            string TxtLfId,
            string TxtLfRssiStart,
            string TxtLfRssiEnd,
            string TxtCh,
            string TxtGrp,
            string TxtRssiStart,
            string TxtRssiEnd,
            string TxtAccel,
            string TxtTemperStart,
            string TxtTemperEnd,
            string TxtMsgId,
            string TxtTagAddress,
            string TxtLocationMac
        )
        {
            // Starts empty, so any level other than 2 or 3 adds no scope. For example, level 2
            // with site 7 gives " AND tl.site_id = 7".
            string level_query = "";
            switch (now_user_info.level)
            {
                case 2:
                    level_query += " AND tl.site_id = " + now_user_info.site;
                    break;
                case 3:
                    level_query += " AND tl.building_id = " + now_user_info.building;
                    break;
            }

            // ----- SQL 조립 ----- //
            var sb = new StringBuilder()
                .AppendLine("SELECT COUNT(*) AS cnt FROM ds_tag sen ")
                .AppendLine("   LEFT JOIN vw_tag_location tl ON sen.mac = tl.tag_id ");

            // The builder writes " WHERE 1=1" first. That is why level_query, which begins with
            // AND, can be appended after it without further checks.
            BuildTagWhereClause(sb, TxtMac, TxtName, TxtType,
                                TxtBatteryStart, TxtBatteryEnd,
                                TxtCodeStart, TxtCodeEnd, TxtStatus,
                                TxtGmac,
                                TxtLfId, TxtLfRssiStart, TxtLfRssiEnd,
                                TxtCh, TxtGrp,
                                TxtRssiStart, TxtRssiEnd, TxtAccel,
                                TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac);

            // Appended last, after all the search filters, so it ANDs onto the same WHERE chain.
            sb.AppendLine(level_query);
            string query = sb.ToString();

            // The result is a list of rows, each a list of column strings in SELECT order.
            List<List<string>> selectedSet = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            // Stays -1 only when no row comes back. int.TryParse sets its out value to 0 when it
            // fails, so an unparseable count returns 0, not -1.
            int cnt = -1;
            if (selectedSet.Count > 0)
            {
                int.TryParse(selectedSet[0][0], out cnt);
            }
            return cnt;
        }
        /// <summary>
        /// Writes the WHERE section for the tag search. Each range bound and exact-match field is
        /// added only if its text parses. Blank, null or out-of-range input quietly drops that one
        /// condition instead of failing the query.
        /// </summary>
        private void BuildTagWhereClause(StringBuilder sb,
        string TxtMac,
        string TxtName,
        string TxtType,
        string TxtBatteryStart,
        string TxtBatteryEnd,
        string TxtCodeStart,
        string TxtCodeEnd,
        string TxtStatus,
        string TxtGmac,
        string TxtLfId,
        string TxtLfRssiStart,
        string TxtLfRssiEnd,
        string TxtCh,
        string TxtGrp,
        string TxtRssiStart,
        string TxtRssiEnd,
        string TxtAccel,
        string TxtTemperStart,
        string TxtTemperEnd,
        string TxtMsgId,
        string TxtTagAddress,
        string TxtLocationMac
        )
        {
            // "1=1" is always true. It lets every following condition start with " AND" no matter
            // which filters are present.
            sb.Append(" WHERE 1=1");
            // The mac is cast to VARCHAR so a text match can run against it. The true flag passed
            // to AppendFilter selects its like mode.
            AddLike("CAST(sen.mac AS VARCHAR)", TxtMac);
            AddLike("sen.name", TxtName);
            AddLike("sen.type", TxtType);
            // One scratch variable is reused. Each TryParse overwrites it before the value is
            // appended.
            byte tmp_byte;
            // Null becomes "" through ??, and TryParse rejects "", so a missing box adds nothing.
            // For example, " 20 " trims to "20" and appends " AND sen.bat >= 20". Text over 255 or
            // below 0 fails byte parsing and is skipped.
            if (byte.TryParse((TxtBatteryStart ?? "").Trim(), out tmp_byte))
            { sb.Append($" AND sen.bat >= {tmp_byte}"); }
            if (byte.TryParse((TxtBatteryEnd ?? "").Trim(), out tmp_byte))
            { sb.Append($" AND sen.bat <= {tmp_byte}"); }
            if (byte.TryParse((TxtCodeStart ?? "").Trim(), out tmp_byte))
            { sb.Append($" AND sen.code >= {tmp_byte}"); }
            if (byte.TryParse((TxtCodeEnd ?? "").Trim(), out tmp_byte))
            { sb.Append($" AND sen.code <= {tmp_byte}"); }
            // lf_rssi bounds go through byte parsing, so text such as "-70" is not accepted here.
            // The rssi bounds below use int and do accept signed values.
            if (byte.TryParse((TxtLfRssiStart ?? "").Trim(), out tmp_byte))
            { sb.Append($" AND sen.lf_rssi >= {tmp_byte}"); }
            if (byte.TryParse((TxtLfRssiEnd ?? "").Trim(), out tmp_byte))
            { sb.Append($" AND sen.lf_rssi <= {tmp_byte}"); }
            // These bounds use int, so negative values pass through. For example, "-70" gives "
            // AND sen.rssi >= -70".
            int tmp_int;
            if (int.TryParse((TxtRssiStart ?? "").Trim(), out tmp_int))
            { sb.Append($" AND sen.rssi >= {tmp_int}"); }
            if (int.TryParse((TxtRssiEnd ?? "").Trim(), out tmp_int))
            { sb.Append($" AND sen.rssi <= {tmp_int}"); }
            if (int.TryParse((TxtTemperStart ?? "").Trim(), out tmp_int))
            { sb.Append($" AND sen.temper >= {tmp_int}"); }
            if (int.TryParse((TxtTemperEnd ?? "").Trim(), out tmp_int))
            { sb.Append($" AND sen.temper <= {tmp_int}"); }

            // The remaining fields are exact-equality matches rather than ranges. Each one is
            // still added only when its text parses as an int.
            if (int.TryParse((TxtStatus ?? "").Trim(), out tmp_int))
            { sb.Append($" AND sen.status = {tmp_int}"); }
            if (int.TryParse((TxtGmac ?? "").Trim(), out tmp_int))
            { sb.Append($" AND sen.gwmac = {tmp_int}"); }
            if (int.TryParse((TxtLfId ?? "").Trim(), out tmp_int))
            { sb.Append($" AND sen.lf_id = {tmp_int}"); }
            if (int.TryParse((TxtCh ?? "").Trim(), out tmp_int))
            { sb.Append($" AND sen.ch = {tmp_int}"); }
            if (int.TryParse((TxtGrp ?? "").Trim(), out tmp_int))
            { sb.Append($" AND sen.grp = {tmp_int}"); }
            if (int.TryParse((TxtAccel ?? "").Trim(), out tmp_int))
            { sb.Append($" AND sen.accel = {tmp_int}"); }
            if (int.TryParse((TxtMsgId ?? "").Trim(), out tmp_int))
            { sb.Append($" AND sen.msg_id = {tmp_int}"); }
            if (int.TryParse((TxtTagAddress ?? "").Trim(), out tmp_int))
            { sb.Append($" AND sen.tag_address = {tmp_int}"); }
            if (int.TryParse((TxtLocationMac ?? "").Trim(), out tmp_int))
            { sb.Append($" AND sen.location_mac = {tmp_int}"); }

            // This local function captures sb. C# local functions are in scope across their whole
            // enclosing block, so the calls above can use it before its declaration.
            void AddLike(string column, string value) => AppendFilter(sb, column, value, true);
        }



        /// <summary>
        /// Returns one page of tag gateways as dictionaries. pageIndex is 1-based, and a value of 0
        /// or less returns an empty list without touching the database. Keys such as floor_id,
        /// xpos, dates, site, building and floor are added only when their columns hold usable
        /// values, so readers must check that a key is present.
        /// </summary>
        public async Task<List<ObservableDictionary>> GetTagGatewayDataListAsync(UserDataObject now_user_info,
                                                                                         string TxtMac,
                                                                                         string TxtName,
                                                                                         string TxtType,
                                                                                         string TxtStatus,
                                                                                         string TxtMappingAreaId,
                                                                                         long pageIndex,
                                                                                         byte limit,
                                                                                         string orderByColumn, bool isAscending
                                                                                        )
        {
            // Created up front, so every exit path returns a list rather than null.
            var tagGatewayDataList = new List<ObservableDictionary>();

            if (pageIndex > 0)
            {
                // The alias here is vf, unlike the tag count, because this query joins
                // ds_view_floor. The rule is the same: level 2 scopes to a site, level 3 to a
                // building, and other levels add nothing.
                string level_query = "";
                switch (now_user_info.level)
                {
                    case 2:
                        level_query += " AND vf.site_id = " + now_user_info.site;
                        break;
                    case 3:
                        level_query += " AND vf.building_id = " + now_user_info.building;
                        break;
                }

                // The column order of this SELECT is what the mapping loop below reads by index 0
                // through 17. Adding or moving a column means shifting every index after it.
                var sb = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   gw.mac, gw.name, gw.mapping_area_id, gw.type, gw.floor_id, ")
                .AppendLine("   gw.x_pos, gw.y_pos, gw.create_date, gw.recv_date, gw.update_date, ")
                .AppendLine("   gw.status, ")
                .AppendLine("   vf.site_id, vf.site_name, ")
                .AppendLine("   vf.building_id, vf.building_name, ")
                .AppendLine("   vf.floor_name, vf.url_path, vf.file_name ")
                .AppendLine("FROM ds_tag_gateway gw ")
                .AppendLine("LEFT JOIN ds_view_floor vf ON gw.mac = vf.mac ");


                // The shared builder is called with the same arguments as the count method, so the
                // page and its total count filter identically.
                BuildTagGatewayWhereClause(sb,
                                        TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId);
                sb.AppendLine(level_query);


                // 정렬 조각
                string sortDir = isAscending ? "ASC" : "DESC";

                // 페이지 조각
                long offset = (pageIndex - 1) * limit;
                // orderByColumn is placed into the SQL verbatim, so it must be a valid sort
                // expression for this SELECT. NULLS LAST pushes empty values to the end. gw.mac
                // ASC breaks ties so rows with equal sort keys keep the same order from page to
                // page. For example, pageIndex 3 with limit 20 gives OFFSET 40, which returns rows
                // 41 to 60. limit is a byte, so one page holds at most 255 rows.
                sb.Append(" ORDER BY ").Append(orderByColumn)
                  .Append(' ').Append(sortDir)
                  .Append(" NULLS LAST ").Append(", gw.mac ASC ")
                  .Append(" OFFSET " + offset.ToString() + " LIMIT " + limit.ToString() + " ").Append(";");

                string query = sb.ToString();

                List<List<string>> selectedSet = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

                foreach (List<string> record in selectedSet)
                {
                    string str_mac = record[0];
                    string str_name = record[1];
                    string str_mapping = record[2];

                    // Rows missing mac, name or mapping_area_id are skipped entirely. The returned
                    // list can therefore be shorter than limit even when more rows matched.
                    if ((str_mac != null) && (str_name != null) && str_mapping != null)
                    {
                        // int.Parse throws on non-numeric text. Both mac and mapping_area_id must
                        // fit in an int.
                        int mac = int.Parse(str_mac);
                        int mapping_area_id = int.Parse(str_mapping);

                        ObservableDictionary tagGatewayData = new ObservableDictionary();

                        tagGatewayData["mac"] = mac;
                        tagGatewayData["name"] = str_name;
                        tagGatewayData["mapping_area_id"] = mapping_area_id;
                        tagGatewayData["type"] = record[3];

                        // floor_id
                        string floorIdStr = record[4];
                        // When floor_id is blank, no floor_id key is written. The key is absent
                        // rather than set to a default.
                        if (!string.IsNullOrWhiteSpace(floorIdStr))
                        {
                            tagGatewayData["floor_id"] = int.Parse(floorIdStr);
                        }

                        // xpos, ypos (numeric로 가정하고 double 변환)
                        string xposStr = record[5];
                        if (!string.IsNullOrWhiteSpace(xposStr))
                        {
                            // double.Parse uses the current culture. On a machine whose decimal
                            // separator is a comma, a value such as "1.5" is read differently or
                            // throws.
                            tagGatewayData["xpos"] = double.Parse(xposStr);
                        }
                        string yposStr = record[6];
                        if (!string.IsNullOrWhiteSpace(yposStr))
                        {
                            tagGatewayData["ypos"] = double.Parse(yposStr);
                        }

                        // create_date, recv_date, update_date
                        string createDateStr = record[7];
                        // TryParse is used for dates, so an unreadable date leaves its key out
                        // instead of throwing.
                        if (createDateStr != null && DateTime.TryParse(createDateStr, out var createDate))
                        {
                            tagGatewayData["create_date"] = createDate;
                        }

                        string recvDateStr = record[8];
                        if (recvDateStr != null && DateTime.TryParse(recvDateStr, out var recvDate))
                        {
                            tagGatewayData["recv_date"] = recvDate;
                        }

                        string updateDateStr = record[9];
                        if (updateDateStr != null && DateTime.TryParse(updateDateStr, out var updateDate))
                        {
                            tagGatewayData["update_date"] = updateDate;
                        }

                        // status
                        string statusStr = record[10];
                        if (!string.IsNullOrWhiteSpace(statusStr))
                        {
                            tagGatewayData["status"] = int.Parse(statusStr);
                        }
                        else
                        {
                            // A blank status still yields a status key, with 99 as the value.
                            // Consumers therefore always find status, unlike the other optional
                            // keys.
                            tagGatewayData["status"] = 99; // fallback
                        }

                        // site_id, site_name
                        string siteIdStr = record[11];
                        string siteName = record[12];

                        // building_id, building_name
                        string buildingIdStr = record[13];
                        string buildingName = record[14];

                        // floor_name, url_path, file_name
                        string floorName = record[15];
                        string urlPath = record[16];
                        string fileName = record[17];

                        List<string> locations = new List<string>();
                        // The site is recorded only when both its name and its id are present. The
                        // id is parsed with int.Parse, which throws on non-numeric text.
                        if (!string.IsNullOrWhiteSpace(siteName) && !string.IsNullOrWhiteSpace(siteIdStr))
                        {
                            tagGatewayData["site_id"] = int.Parse(siteIdStr);
                            tagGatewayData["site_name"] = siteName;
                            locations.Add(siteName);
                        }

                        if (!string.IsNullOrWhiteSpace(buildingName) && !string.IsNullOrWhiteSpace(buildingIdStr))
                        {
                            tagGatewayData["building_id"] = int.Parse(buildingIdStr);
                            tagGatewayData["building_name"] = buildingName;
                            locations.Add(buildingName);
                        }

                        // The floor needs its name, url_path and file_name together. A floor with
                        // no image path gets none of these keys and no floor segment in location.
                        if (!string.IsNullOrWhiteSpace(floorName) && !string.IsNullOrWhiteSpace(urlPath) && !string.IsNullOrWhiteSpace(fileName))
                        {
                            tagGatewayData["floor_name"] = floorName;
                            tagGatewayData["url_path"] = urlPath;
                            tagGatewayData["file_name"] = fileName;
                            locations.Add(floorName);
                        }

                        // location joins whichever parts were found. For example, a site "S" and
                        // floor "F" with no building gives "S > F". With no parts, the location
                        // key is left out.
                        if (locations.Count > 0)
                        {
                            tagGatewayData["location"] = string.Join(" > ", locations);
                        }
                        tagGatewayDataList.Add(tagGatewayData);

                    }
                }
            }
            return tagGatewayDataList;
        }
        /// <summary>
        /// Counts the same rows the list method pages through: same join, same filters and same
        /// level scope, but with no ORDER BY or OFFSET. It follows the same return rule as the tag
        /// count: -1 for no row, 0 when the count text fails to parse.
        /// </summary>
        public async Task<int> GetTagGatewayDataCountAsync(
                            UserDataObject now_user_info,
                            string TxtMac,
                            string TxtName,
                            string TxtType,
                            string TxtStatus,
                            string TxtMappingAreaId
                        )
        {
            string level_query = "";
            switch (now_user_info.level)
            {
                case 2:
                    level_query += " AND vf.site_id = " + now_user_info.site;
                    break;
                case 3:
                    level_query += " AND vf.building_id = " + now_user_info.building;
                    break;
            }

            var sb = new StringBuilder()
               .AppendLine("SELECT COUNT(*) AS cnt FROM ds_tag_gateway gw ")
               .AppendLine("   LEFT JOIN ds_view_floor vf ON gw.mac = vf.mac ");

            BuildTagGatewayWhereClause(sb,
                                                            TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId);
            sb.AppendLine(level_query);

            string query = sb.ToString();

            List<List<string>> selectedSet = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            int cnt = -1;
            if (selectedSet.Count > 0)
            {
                int.TryParse(selectedSet[0][0], out cnt);
            }
            return cnt;
        }
        /// <summary>
        /// Writes the WHERE section shared by the tag-gateway count and list. Text fields go
        /// through AppendFilter in like mode. Status and mapping area are exact int matches, added
        /// only when they parse.
        /// </summary>
        private void BuildTagGatewayWhereClause(StringBuilder sb,
            string TxtMac,
            string TxtName,
            string TxtType,
            string TxtStatus,
            string TxtMappingAreaId
        )
        {
            sb.Append(" WHERE 1=1");
            AddLike("CAST(gw.mac AS VARCHAR)", TxtMac);
            AddLike("gw.name", TxtName);
            AddLike("gw.type", TxtType);
            int tmp_int;
            if (int.TryParse((TxtStatus ?? "").Trim(), out tmp_int))
            { sb.Append($" AND gw.status = {tmp_int}"); }
            if (int.TryParse((TxtMappingAreaId ?? "").Trim(), out tmp_int))
            { sb.Append($" AND gw.mapping_area_id = {tmp_int}"); }

            void AddLike(string column, string value) => AppendFilter(sb, column, value, true);
        }




        /// <summary>
        /// Builds a chart series for one device from the table named ds_log_ plus type, so type
        /// decides which log table is read. LEAD pairs each reading with the time of the next one,
        /// and the last reading runs on to NOW(). generate_series then repeats each reading's
        /// values every sec seconds, up to one step before the next reading. For example, readings
        /// at 10:00:00 and 10:00:25 with sec 10 yield 10:00:00 and 10:00:10, then the second
        /// reading starts at 10:00:25. A sec of 0 makes PostgreSQL reject the generate_series step.
        /// Only the last 60 minutes of logs are read, so an interval over 60 still yields at most
        /// those 60 minutes of points.
        /// </summary>
        public async Task<List<SOLDERASensorDataObject>> GetSensorChartLogDataAsync(string type, int interval, int sec, uint mac)
        {
            string query = new StringBuilder()
                .AppendLine("                 WITH base AS( ")
                .AppendLine("     SELECT ")
                .AppendLine("         mac, ")
                .AppendLine("         recv_date, ")
                .AppendLine("         flame, ")
                .AppendLine("         temper, ")
                .AppendLine("         smoke, ")
                .AppendLine("         code, ")
                .AppendLine("         LEAD(recv_date) OVER(PARTITION BY mac ORDER BY recv_date) AS next_time ")
                .AppendLine("     FROM ds_log_" + type + " ")
                .AppendLine("     WHERE mac = '" + mac.ToString() + "' ")
                .AppendLine("       AND recv_date >= NOW() - INTERVAL '60 minutes' ")
                .AppendLine(" ), ")
                .AppendLine(" paired AS( ")
                .AppendLine("     SELECT ")
                .AppendLine("         mac, ")
                .AppendLine("         recv_date AS start_time, ")
                .AppendLine("         flame AS start_flame, ")
                .AppendLine("         temper AS start_temp, ")
                .AppendLine("         smoke AS start_smoke, ")
                .AppendLine("         code, ")
                .AppendLine("         COALESCE(next_time, NOW()) AS end_time ")
                .AppendLine("     FROM base ")
                .AppendLine(" ), ")
                .AppendLine(" interpolated AS( ")
                .AppendLine("     SELECT ")
                .AppendLine("         p.mac, ")
                .AppendLine("         gs AS interpolated_time, ")
                .AppendLine("         p.start_flame AS flame, ")
                .AppendLine("         p.start_temp AS temper, ")
                .AppendLine("         p.start_smoke AS smoke, ")
                .AppendLine("         p.code ")
                .AppendLine("     FROM paired p, ")
                .AppendLine("     LATERAL generate_series( ")
                .AppendLine("         p.start_time, ")
                .AppendLine("         p.end_time -interval '" + sec.ToString() + " seconds', ")
                .AppendLine("         interval '" + sec.ToString() + " seconds' ")
                .AppendLine("     ) gs ")
                .AppendLine(" ) ")
                .AppendLine(" SELECT mac, ")
                .AppendLine("        interpolated_time AT TIME ZONE 'Asia/Seoul' AS interpolated_time, ")
                .AppendLine("        flame, temper, smoke, code ")
                .AppendLine(" FROM interpolated ")
                .AppendLine(" WHERE interpolated_time >= NOW() - INTERVAL '" + interval.ToString() + " minutes' ")
                .AppendLine("   AND interpolated_time <= NOW() ")
                .AppendLine(" ORDER BY interpolated_time; ")
                .ToString();

            // The result columns are mac, interpolated_time, flame, temper, smoke and code, which
            // the loop reads as indexes 0 to 5.
            List<List<string>> selectedSet = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            List<SOLDERASensorDataObject> LogDataList = new List<SOLDERASensorDataObject>();
            foreach (var record in selectedSet)
            {
                // The requested mac is reused rather than read from record[0]. The two other
                // constructor arguments are passed as empty strings.
                SOLDERASensorDataObject ldtlog = new SOLDERASensorDataObject(mac, "", "");
                // Kept as the returned text of interpolated_time after the AT TIME ZONE
                // 'Asia/Seoul' conversion. It is not parsed into a DateTime.
                ldtlog.recv_date = record[1];
                // Convert.ToByte returns 0 for a null string but throws on empty text or values
                // above 255. The same applies to smoke and code below.
                ldtlog.flame = Convert.ToByte(record[2]);
                ldtlog.temper = Convert.ToInt32(record[3]);
                ldtlog.smoke = Convert.ToByte(record[4]);
                ldtlog.code = Convert.ToByte(record[5]);
                LogDataList.Add(ldtlog);
            }
            return LogDataList;
        }

        /// <summary>
        /// Works like the sensor chart method but reads ds_log_tag keyed on insert_date and carries
        /// only accel and temper. The outer SELECT uses COALESCE to turn null accel or temper into
        /// 0 before conversion. The same 60-minute lookback and sec-step rules apply.
        /// </summary>
        public async Task<List<TagNormalLogDataObject>> GetTagChartLogDataAsync(int interval, int sec, uint mac)
        {
            string query = new StringBuilder()
                .AppendLine("                 WITH base AS( ")
                .AppendLine("     SELECT ")
                .AppendLine("         mac, ")
                .AppendLine("         insert_date, ")
                .AppendLine("         accel, ")
                .AppendLine("         temper, ")
                .AppendLine("         LEAD(insert_date) OVER(PARTITION BY mac ORDER BY insert_date) AS next_time ")
                .AppendLine("     FROM ds_log_tag ")
                .AppendLine("     WHERE mac = '" + mac.ToString() + "' ")
                .AppendLine("       AND insert_date >= NOW() - INTERVAL '60 minutes' ")
                .AppendLine(" ), ")
                .AppendLine(" paired AS( ")
                .AppendLine("     SELECT ")
                .AppendLine("         mac, ")
                .AppendLine("         insert_date AS start_time, ")
                .AppendLine("         accel AS start_accel, ")
                .AppendLine("         temper AS start_temp, ")
                .AppendLine("         COALESCE(next_time, NOW()) AS end_time ")
                .AppendLine("     FROM base ")
                .AppendLine(" ), ")
                .AppendLine(" interpolated AS( ")
                .AppendLine("     SELECT ")
                .AppendLine("         p.mac, ")
                .AppendLine("         gs AS interpolated_time, ")
                .AppendLine("         p.start_accel AS accel, ")
                .AppendLine("         p.start_temp AS temper ")
                .AppendLine("     FROM paired p, ")
                .AppendLine("     LATERAL generate_series( ")
                .AppendLine("         p.start_time, ")
                .AppendLine("         p.end_time -interval '" + sec.ToString() + " seconds', ")
                .AppendLine("         interval '" + sec.ToString() + " seconds' ")
                .AppendLine("     ) gs ")
                .AppendLine(" ) ")
                .AppendLine(" SELECT mac, ")
                .AppendLine("        interpolated_time AT TIME ZONE 'Asia/Seoul' AS interpolated_time, ")
                .AppendLine("        COALESCE(accel, 0) AS accel, ")
                .AppendLine("        COALESCE(temper, 0) AS temper ")
                .AppendLine(" FROM interpolated ")
                .AppendLine(" WHERE interpolated_time >= NOW() - INTERVAL '" + interval.ToString() + " minutes' ")
                .AppendLine("   AND interpolated_time <= NOW() ")
                .AppendLine(" ORDER BY interpolated_time; ")
                .ToString();

            List<List<string>> selectedSet = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            List<TagNormalLogDataObject> LogDataList = new List<TagNormalLogDataObject>();
            foreach (var record in selectedSet)
            {
                TagNormalLogDataObject ldtlog = new TagNormalLogDataObject();
                // Convert.ToDateTime parses the returned timestamp text using the current culture.
                ldtlog.insert_date = Convert.ToDateTime(record[1]);
                // accel must fit in a byte, from 0 to 255, or Convert.ToByte throws.
                ldtlog.accel = Convert.ToByte(record[2]);
                ldtlog.temper = Convert.ToInt32(record[3]);
                LogDataList.Add(ldtlog);
            }
            return LogDataList;
        }

        /// <summary>
        /// Lists low-battery devices by joining up to four SELECTs with UNION ALL, one for each
        /// checked category. Every branch returns the same 11 columns in the same order, as UNION
        /// ALL requires and as the mapping loop reads by index. A device is listed when its bat is
        /// at or below its location's low_battery_range and that location's low_battery_filter is
        /// 1.
        /// </summary>
        public async Task<ObservableCollection<DeviceListDataObject>> GetLowBatteryDeviceListAsync(
            int root_level,
            int root_id,
            bool check_Oblalix4in1,
            bool check_OblalixHybrid,
            bool check_Tag,
            bool check_Addition,
            string sortQuery)
        {
            StringBuilder queryBuilder = new StringBuilder();

            // Every branch aliases its location source as si, so this one clause fits all of them.
            // root_level is compared against AreaLevel values. Any level other than Site or
            // Building applies no scope.
            string root_query = " ";
            if (root_level == AreaLevel.Site)
            {
                root_query = " and si.site_id = " + root_id + " ";
            }
            else if (root_level == AreaLevel.Building)
            {
                root_query = " and si.building_id = " + root_id + " ";
            }
            else
            {
                root_query = " ";
            }


            // Each branch ends with root_query, so the scope applies inside every unioned SELECT
            // and not just the last one.
            if (check_Oblalix4in1)
            {
                queryBuilder.AppendLine("select ")
                       .AppendLine("si.site_name, ")
                       .AppendLine("si.building_name, ")
                       .AppendLine("si.floor_name, a.mac, a.name, a.type, a.recv_date, a.status, a.bat, null as worker, null as worker_type from ds_sensor a ")
                       .AppendLine("left join ds_view_floor si on a.mac = si.mac ")
                       .AppendLine("where a.bat <= si.low_battery_range ")
                       .AppendLine("and si.low_battery_filter = 1 ")
                       .AppendLine("and a.type in ('ASN-400M') ")
                       .AppendLine(root_query + " ");
            }
            if (check_OblalixHybrid)
            {
                // 안전메이트 하이브리드 쿼리
                if (queryBuilder.ToString() != "")
                {
                    queryBuilder.AppendLine("union all ");
                }

                queryBuilder.AppendLine("select ")
                       .AppendLine("si.site_name, ")
                       .AppendLine("si.building_name, ")
                       .AppendLine("si.floor_name, a.mac, a.name, a.type, a.recv_date, a.status, a.bat, null as worker, null as worker_type from ds_sensor a ")
                       .AppendLine("left join ds_view_floor si on a.mac = si.mac ")
                       .AppendLine("where a.bat <= si.low_battery_range ")
                       .AppendLine("and si.low_battery_filter = 1 ")
                       .AppendLine("and a.type in ('LSN-404L', 'LSN-405L', 'LSN-406L') ")
                       .AppendLine(root_query + " ");


            }



            if (check_Tag)
            {
                // 태그 쿼리
                if (queryBuilder.ToString() != "")
                {
                    queryBuilder.AppendLine("union all ");
                }

                // This branch uses vw_tag_location, which supplies ids. The site, building and
                // floor names are therefore fetched with scalar subqueries, and the worker name
                // and type come from ds_view_workers by mapping_tag.
                queryBuilder.AppendLine("select ")
                       .AppendLine("\t(select site_name from ds_site where site_id = si.site_id), ")
                       .AppendLine("\t(select building_name from ds_building where building_id = si.building_id), ")
                       .AppendLine("\t(select floor_name from ds_floor where floor_id = si.floor_id), ")
                       .AppendLine("\ta.mac, a.name, a.type, a.recv_date, a.status, a.bat, c.name as worker, c.worker_type as worker_type ")
                       .AppendLine("from ds_tag a ")
                       .AppendLine("left join vw_tag_location si on a.mac = si.tag_id ")
                       .AppendLine("left join ds_view_workers c on a.mac = c.mapping_tag ")
                       .AppendLine("where a.bat <= si.low_battery_range ")
                       .AppendLine("and si.low_battery_filter = 1 ")
                       .AppendLine(root_query + " ");
            }

            if (check_Addition)
            {
                // 확장형안전메이트
                if (queryBuilder.ToString() != "")
                {
                    queryBuilder.AppendLine("union all ");
                }

                // The ds_asn403 branch repeats the sensor shape on one line, with null worker
                // columns.
                queryBuilder.AppendLine("select si.site_name, si.building_name, si.floor_name, a.mac, a.name, a.type, a.recv_date, a.status, a.bat, null as worker, null as worker_type from ds_asn403 a ")
                       .AppendLine("left join ds_view_floor si on a.mac = si.mac ")
                       .AppendLine("where a.bat <= si.low_battery_range ")
                       .AppendLine("and si.low_battery_filter = 1 ")
                       .AppendLine(root_query + " ");
            }

            // sortQuery is placed directly before bat, so it must be empty or end in a comma. For
            // example, "a.name desc," gives "order by a.name desc, bat;". After a UNION, ORDER BY
            // can only refer to output column names such as bat.
            queryBuilder.AppendLine("order by " + sortQuery + " bat;");

            string query = queryBuilder.ToString();

            List<List<string>> selectedSet = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            ObservableCollection<DeviceListDataObject> deviceListData = new ObservableCollection<DeviceListDataObject>();
            foreach (List<string> record in selectedSet)
            {
                DeviceListDataObject element = new DeviceListDataObject();
                // Numbers rows from 1 in the order the query returned them, so the number reflects
                // the ORDER BY.
                element.SequenceNum = deviceListData.Count + 1;
                element.DeviceName = record[4];
                // Convert.ToInt32 throws on empty text. mac and bat are read without the
                // empty-string checks that recv_date and status get.
                element.DeviceMac = Convert.ToInt32(record[3]);
                element.DeviceType = record[5];
                // An empty recv_date stays empty. Otherwise it is reformatted, for example to
                // "2023-01-02 03:04:05".
                element.Recv_date = (record[6] != "") ? (Convert.ToDateTime(record[6]).ToString("yyyy-MM-dd HH:mm:ss")) : "";
                element.Status = (record[7] != "") ? Convert.ToInt32(record[7]) : 0;
                element.Battery = Convert.ToInt32(record[8]);
                element.tag_mapping_user = record[9];
                element.tag_mapping_user_type = record[10];

                // Location is blank only when all three names are empty. Otherwise all three are
                // joined with " > ", empty parts included.
                if (record[0] == "" && record[1] == "" && record[2] == "")
                {
                    element.Location = "";
                }
                else
                {
                    element.Location = record[0] + " > " + record[1] + " > " + record[2];
                }
                deviceListData.Add(element);
            }
            return deviceListData;
        }


        /// <summary>
        /// Reads the filters from the view model. The most specific selection wins, checked in this
        /// order: device, floor, building, then site. Only one of these scopes is applied. The item
        /// and result filters and the optional date range are then ANDed on.
        /// </summary>
        public async Task<ObservableCollection<MaintenanceDataObject>> GetMaintenanceListAsync(MaintenanceListWindowViewModel viewModel, string sortQuery)
        {
            StringBuilder queryBuilder = new StringBuilder();
            string period_query = " ";
            if (viewModel.SelectedDeviceSearch != null)
            {
                period_query = period_query + " and m.device_mac = " + viewModel.SelectedDeviceSearch.DeviceMac + " ";
            }
            else if (viewModel.SelectedFloorSearch != null)
            {
                period_query = period_query + " and vf.floor_id = " + viewModel.SelectedFloorSearch.id + " ";
            }
            else if (viewModel.SelectedBuildingSearch != null)
            {
                period_query = period_query + " and vf.building_id = " + viewModel.SelectedBuildingSearch.id + " ";
            }
            else if (viewModel.SelectedSiteSearch != null)
            {
                period_query = period_query + " and vf.site_id = " + viewModel.SelectedSiteSearch.id + " ";
            }
            else
            {
                period_query = period_query + " ";
            }


            // The filter is skipped when the value equals the literal shown. Single quotes are
            // doubled so the value stays inside its SQL string, for example a'b becomes 'a''b'.
            if (viewModel.MaintenanceItem != "전체")
            {
                period_query = period_query + " and m.maintenance_item = '" + (viewModel.MaintenanceItem ?? "").Replace("'", "''") + "' ";
            }

            if (viewModel.MaintenanceResult != "전체")
            {
                period_query = period_query + " and m.maintenance_result = '" + (viewModel.MaintenanceResult ?? "").Replace("'", "''") + "' ";
            }

            // The date range applies only when Check_Period is false. Both ends are inclusive and
            // written as yyyy-MM-dd, so a timestamp later on EndDate compares above that date and
            // is left out.
            if (!viewModel.Check_Period)
            {
                period_query = period_query + " and m.maintenance_date >= '" + viewModel.StartDate.ToString("yyyy-MM-dd") + "' " +
                                                "and m.maintenance_date <= '" + viewModel.EndDate.ToString("yyyy-MM-dd") + "' ";
            }



            // The WHERE clause keeps only rows whose delete_yn is 'N' and whose device has a
            // ds_view_floor row with a name, so logs for unmapped devices never appear. The column
            // order feeds the index-based mapping below.
            queryBuilder.AppendLine("select ")
                    .AppendLine("    m.log_id, ")
                    .AppendLine("    vf.site_id, ")
                    .AppendLine("    vf.site_name, ")
                    .AppendLine("    vf.building_id, ")
                    .AppendLine("    vf.building_name, ")
                    .AppendLine("    vf.floor_id, ")
                    .AppendLine("    vf.floor_name, ")
                    .AppendLine("    vf.name, ")
                    .AppendLine("    m.device_mac, ")
                    .AppendLine("    m.device_type, ")
                    .AppendLine("    m.worker_name, ")
                    .AppendLine("    m.client_name, ")
                    .AppendLine("    m.maintenance_date, ")
                    .AppendLine("    m.maintenance_item, ")
                    .AppendLine("    m.maintenance_result, ")
                    .AppendLine("    m.maintenance_action, ")
                    .AppendLine("    m.note, ")
                    .AppendLine("    m.insert_date ")
                    .AppendLine("from ds_log_maintenance m ")
                    .AppendLine("left join ds_view_floor vf on m.device_mac = vf.mac ")
                    .AppendLine(" where 1 = 1 and delete_yn = 'N' and vf.name is not null ")
                    .AppendLine(period_query)
                    .AppendLine("order by " + sortQuery + " m.insert_date desc;");

            string query = queryBuilder.ToString();

            List<List<string>> selectedSet = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            ObservableCollection<MaintenanceDataObject> maintenanceDatas = new ObservableCollection<MaintenanceDataObject>();
            foreach (List<string> record in selectedSet)
            {
                MaintenanceDataObject maintenanceData = new MaintenanceDataObject();

                // A 1-based position in the result order, used as a display number.
                maintenanceData.SequenceNum = maintenanceDatas.Count + 1;
                // Convert.ToInt32 throws on empty text, so every id column read this way must hold
                // a number.
                maintenanceData.LogID = Convert.ToInt32(record[0]);
                maintenanceData.SiteID = Convert.ToInt32(record[1]);
                maintenanceData.SiteName = record[2];
                maintenanceData.BuildingID = Convert.ToInt32(record[3]);
                maintenanceData.BuildingName = record[4];
                maintenanceData.FloorID = Convert.ToInt32(record[5]);
                maintenanceData.FloorName = record[6];
                maintenanceData.DeviceName = record[7];
                maintenanceData.DeviceMac = Convert.ToInt32(record[8]);
                maintenanceData.DeviceType = record[9];
                maintenanceData.WorkerName = record[10];
                maintenanceData.ClientName = record[11];
                // Parsed into a DateTime, unlike InsertDate below, which stays the raw returned
                // text.
                maintenanceData.MaintenanceDate = Convert.ToDateTime(record[12]);
                maintenanceData.MaintenanceItem = record[13];
                maintenanceData.MaintenanceResult = record[14];
                maintenanceData.MaintenanceAction = record[15];
                maintenanceData.Note = record[16];

                maintenanceData.InsertDate = record[17];

                maintenanceDatas.Add(maintenanceData);

            }
            return maintenanceDatas;
        }

        /// <summary>
        /// Lists every device on one floor from four device tables. sort_key keeps each table's
        /// devices grouped together in a fixed order, then by mac. Because record[0] is sort_key,
        /// mac, name and type are read from indexes 1, 2 and 3.
        /// </summary>
        public async Task<ObservableCollection<DeviceListDataObject>> getMaintenanceDeviceListAsync(int floor_id)
        {
            StringBuilder queryBuilder = new StringBuilder();

            queryBuilder.AppendLine("select 1 as sort_key, mac, name, type, floor_id from ds_sensor ")
                        .AppendLine("where floor_id = " + floor_id + " ")
                        .AppendLine("union all ")
                        .AppendLine("select 2 as sort_key, mac, name, type, floor_id from ds_asn403 ")
                        .AppendLine("where floor_id = " + floor_id + " ")
                        .AppendLine("union all ")
                        .AppendLine("select 3 as sort_key, mac, name, type, floor_id from ds_gateway ")
                        .AppendLine("where floor_id = " + floor_id + " ")
                        .AppendLine("union all ")
                        .AppendLine("select 4 as sort_key, mac, name, type, floor_id from ds_tag_gateway ")
                        .AppendLine("where floor_id = " + floor_id + " ")
                        .AppendLine("order by sort_key, mac asc; ");

            string query = queryBuilder.ToString();

            List<List<string>> selectedSet = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            ObservableCollection<DeviceListDataObject> deviceListData = new ObservableCollection<DeviceListDataObject>();
            foreach (List<string> record in selectedSet)
            {
                DeviceListDataObject element = new DeviceListDataObject();
                element.DeviceName = record[2];
                // mac is read as an int, so a mac that is not numeric or too large for an int
                // throws here.
                element.DeviceMac = Convert.ToInt32(record[1]);
                element.DeviceType = record[3];

                deviceListData.Add(element);
            }
            return deviceListData;
        }



    }

}
