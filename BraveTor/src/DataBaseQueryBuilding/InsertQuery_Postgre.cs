/*
 * Builds PostgreSQL INSERT statements as plain text and passes each one to the shared
 * SOLDERAQueryClient.Instance. The rows cover sites, buildings, floors and areas, users, devices,
 * schedules, memos and several kinds of log. Text values are wrapped in single quotes after their
 * own quotes are doubled, either by EscapeSql or by an inline Replace. Numeric values are written
 * unquoted through ToString. Most methods return the int from TryExecuteQuery, while the memo and
 * training-log inserts use TrySelectQuery with RETURNING to read back the generated id. The class
 * has no fields, so nothing carries over from one call to the next.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BraveTor.Models;
using BraveTor.Connections;
using BraveTor.ViewModels.Windows;

namespace BraveTor.DataBaseQueryBuilding
{
    /// <summary>
    /// Stateless builder: each method assembles one SQL string from its arguments and awaits the
    /// query client, whose singleton is shared by all methods.
    /// </summary>
    internal class InsertQuery_Postgre
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal, and passes
        /// null straight through.
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Example: O'Neil becomes O''Neil. A null result concatenated into a string becomes
            // empty text, so callers emit '' for null inputs.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Inserts a site row from the name, URI and file name, and returns whatever
        /// TryExecuteQuery reports.
        /// </summary>
        public async Task<int> AddDataAsyncRet(SiteDataObject site)
        {
            // Null strings are replaced with "" on the caller's own object, which keeps the inline
            // Replace calls below from dereferencing null. The caller sees these fields changed
            // after the call.
            if (site.name == null)
                site.name = "";
            if (site.str_uri == null)
                site.str_uri = "";
            if (site.file_name == null)
                site.file_name = "";

            StringBuilder sb = new StringBuilder();

            // For name A'B, URI x and an empty file name, the values part becomes ('A''B', 'x',
            // ''). The statement ends with a trailing semicolon.
            string Query = sb.Append("INSERT INTO ds_site ")
                .Append("(site_name, url_path, file_name) ")
                .Append("VALUES ('" + site.name.Replace("'", "''") + "', '" + site.str_uri.Replace("'", "''") + "', '" + site.file_name.Replace("'", "''") + "') ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(Query);   
        }

        /// <summary>
        /// Inserts a building under site_id, with null text fields first defaulted to "" just as in
        /// the site insert.
        /// </summary>
        public async Task<int> AddDataAsyncRet(BuildingDataObject building)
        {
            if (building.name == null)
                building.name = "";
            if (building.str_uri == null)
                building.str_uri = "";
            if (building.file_name == null)
                building.file_name = "";

            StringBuilder sb = new();

            // site_id is written unquoted. Every new building gets the same fixed
            // tag_strct_layout, four comma pairs separated by |, and the fixed tag_bubble_coord
            // '100,100'; the floor and area inserts use the same two literals.
            string Query = sb.Append("INSERT INTO ds_building ")
                .Append("(building_name, site_id, url_path, file_name, tag_strct_layout, tag_bubble_coord) ")
                .Append("VALUES ('" + building.name.Replace("'", "''") + "', " + building.site_id.ToString() + ", '" + building.str_uri.Replace("'", "''") + "', '" + building.file_name.Replace("'", "''") + "', '50,50|150,50|150,150|50,150', '100,100') ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(Query);
        }

        /// <summary>
        /// Inserts a floor under building_id. floor_no is written as a number or as quoted text
        /// depending on whether floor.no parses as an int.
        /// </summary>
        public async Task<int> AddDataAsyncRet(FloorDataObject floor)
        {
            if (floor.name == null)
                floor.name = "";
            if (floor.str_uri == null)
                floor.str_uri = "";
            if (floor.file_name == null)
                floor.file_name = "";

            StringBuilder sbb = new();

            var tmpSb = sbb.Append("INSERT INTO ds_floor ")
                .Append("(floor_no, floor_name, building_id, url_path, file_name, tag_strct_layout, tag_bubble_coord) VALUES (");

            int intvalue;
            // floor.no is not defaulted like the other strings, so it must be non-null whenever it
            // does not parse. int.TryParse accepts a leading sign and surrounding spaces, so " 3"
            // and "-1" both take the numeric branch.
            if(int.TryParse(floor.no, out intvalue))
            {
                // Example: "3" is appended as 3, with no quotes.
                tmpSb.Append(intvalue);
            }
            else
            {
                // Example: "B1" does not parse and is appended as 'B1'. Any quote inside it is
                // doubled first.
                tmpSb.Append("'" + floor.no.Replace("'", "''") + "'");
            }

            // Appends the remaining columns in the same order as the column list. The layout and
            // bubble defaults match the building insert.
            tmpSb.Append(", '" + floor.name.Replace("'", "''") + "', " + floor.building_id.ToString() + ", '" + floor.str_uri.Replace("'", "''") + "', '" + floor.file_name.Replace("'", "''") + "', '50,50|150,50|150,150|50,150', '100,100') ")
                .Append(";");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(tmpSb.ToString());
        }

        /// <summary>
        /// Inserts an area under floor_id. Only the name is defaulted from null, because it is the
        /// only text column filled from the object.
        /// </summary>
        public async Task<int> AddDataAsyncRet(AreaDataObject area)
        {
            if (area.name == null)
                area.name = "";

            StringBuilder sb = new();

            // floor_id is concatenated directly, which calls its ToString, so it lands unquoted.
            string Query = sb.Append("INSERT INTO ds_area ")
                .Append("(area_name, floor_id, tag_strct_layout, tag_bubble_coord) ")
                .Append("VALUES ('" + area.name.Replace("'", "''") + "', " + area.floor_id + ", '50,50|150,50|150,150|50,150', '100,100') ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(Query);
        }

        /// <summary>
        /// Inserts a user. login_id is taken from userData.id, and the four numeric fields are
        /// written unquoted through ToString.
        /// </summary>
        public async Task<int> InsertUserDataAsync(UserDataObject userData)
        {
            // AppendLine puts each fragment on its own line. PostgreSQL treats the line breaks as
            // whitespace, so only the order of the column list and the VALUES list matters.
            string queryStr = new StringBuilder()
                .AppendLine("INSERT INTO ds_user ( ")
                .AppendLine("   login_id, ")
                .AppendLine("   login_pw, ")
                .AppendLine("   name, ")
                .AppendLine("   phone, ")
                .AppendLine("   user_level, ")
                .AppendLine("   sms_yn, ")
                .AppendLine("   site_id, ")
                .AppendLine("   building_id ) ")
                .AppendLine("VALUES ( ")
                .AppendLine("   '" + EscapeSql(userData.id) + "', ")
                .AppendLine("   '" + EscapeSql(userData.login_pw) + "', ")
                .AppendLine("   '" + EscapeSql(userData.name) + "', ")
                .AppendLine("   '" + EscapeSql(userData.phone) + "', ")
                .AppendLine("   " + userData.level.ToString() + ", ")
                .AppendLine("   " + userData.sms.ToString() + ", ")
                .AppendLine("   " + userData.site.ToString() + ", ")
                .AppendLine("   " + userData.building.ToString() + ") ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(queryStr);
        }

        /// <summary>
        /// Writes one user-log row that copies the user's identity fields and adds the IPv4 and
        /// IPv6 strings and a note. The server stamps insert_date with NOW().
        /// </summary>
        public async Task<int> InsertUserLogAsync(UserDataObject userData, string strIPv4, string strIPv6, string memoNote)
        {
            // A null address or note goes through EscapeSql and comes out as the empty literal ''.
            string queryStr = new StringBuilder()
                .AppendLine("INSERT INTO ds_user_log ( ")
                .AppendLine("   login_id, ")
                .AppendLine("   insert_date, ")
                .AppendLine("   name, ")
                .AppendLine("   phone, ")
                .AppendLine("   user_level, ")
                .AppendLine("   site_id, ")
                .AppendLine("   building_id, ")
                .AppendLine("   ipv4, ")
                .AppendLine("   ipv6, ")
                .AppendLine("   note ) ")
                .AppendLine("VALUES ( ")
                .AppendLine("   '" + EscapeSql(userData.id) + "', ")
                .AppendLine("   NOW(), ")
                .AppendLine("   '" + EscapeSql(userData.name) + "', ")
                .AppendLine("   '" + EscapeSql(userData.phone) + "', ")
                .AppendLine("    " + userData.level.ToString() + ", ")
                .AppendLine("    " + userData.site.ToString() + ", ")
                .AppendLine("    " + userData.building.ToString() + ", ")
                .AppendLine("   '" + EscapeSql(strIPv4) + "', ")
                .AppendLine("   '" + EscapeSql(strIPv6) + "', ")
                .AppendLine("   '" + EscapeSql(memoNote) + "' ) ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(queryStr);
        }

        /// <summary>
        /// Inserts a filter-schedule row for a device MAC. Each of the three groups, flame, smoke
        /// and temper, has a flag, a set hour and minute, a release hour and minute, and a week
        /// value.
        /// </summary>
        public async Task<int> InsertFilterDataAsync(FilterDataObject filterData)
        {
            // Every value is written unquoted through ToString, so each of these fields has to
            // render as a bare SQL number. The 19 values must stay in step with the 19 columns
            // above them.
            string Query = new StringBuilder()
                .AppendLine("INSERT INTO ds_filter ( ")
                .AppendLine("   mac, ")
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
                .AppendLine("   filter_temper_week ) ")
                .AppendLine("VALUES ( ")
                .AppendLine("   " + filterData.mac.ToString() + ", ")
                .AppendLine("   " + filterData.filter_flame.ToString() + ", ")
                .AppendLine("   " + filterData.filter_flame_set_time.ToString() + ", ")
                .AppendLine("   " + filterData.filter_flame_set_min.ToString() + ", ")
                .AppendLine("   " + filterData.filter_flame_rel_time.ToString() + ", ")
                .AppendLine("   " + filterData.filter_flame_rel_min.ToString() + ", ")
                .AppendLine("   " + filterData.filter_flame_week.ToString() + ", ")
                .AppendLine("   " + filterData.filter_smoke.ToString() + ", ")
                .AppendLine("   " + filterData.filter_smoke_set_time.ToString() + ", ")
                .AppendLine("   " + filterData.filter_smoke_set_min.ToString() + ", ")
                .AppendLine("   " + filterData.filter_smoke_rel_time.ToString() + ", ")
                .AppendLine("   " + filterData.filter_smoke_rel_min.ToString() + ", ")
                .AppendLine("   " + filterData.filter_smoke_week.ToString() + ", ")
                .AppendLine("   " + filterData.filter_temper.ToString() + ", ")
                .AppendLine("   " + filterData.filter_temper_set_time.ToString() + ", ")
                .AppendLine("   " + filterData.filter_temper_set_min.ToString() + ", ")
                .AppendLine("   " + filterData.filter_temper_rel_time.ToString() + ", ")
                .AppendLine("   " + filterData.filter_temper_rel_min.ToString() + ", ")
                .AppendLine("   " + filterData.filter_temper_week.ToString() + ") ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(Query);
        }

        /// <summary>
        /// Logs one schedule change into ds_schedule_log. Each group's four time parts are
        /// collapsed into a single range string, stored next to that group's week value.
        /// </summary>
        public async Task<int> InsertFilterLogAsync(FilterDataObject filterData, int deviceType, int code, string login_id, string memoNote)
        {
            // The D2 format pads integral values to two digits. For example, set 8:5 with release
            // 17:30 gives '08:05-17:30'. deviceType fills the column named type, and code is
            // stored as is.
            string Query = new StringBuilder()
                .AppendLine("INSERT INTO ds_schedule_log ( ")
                .AppendLine("   mac, ")
                .AppendLine("   insert_date, ")
                .AppendLine("   type, ")
                .AppendLine("   flame_time, ")
                .AppendLine("   flame_day_of_week, ")
                .AppendLine("   smoke_time, ")
                .AppendLine("   smoke_day_of_week, ")
                .AppendLine("   temper_time, ")
                .AppendLine("   temper_day_of_week, ")
                .AppendLine("   code, ")
                .AppendLine("   login_id, ")
                .AppendLine("   note ) ")
                .AppendLine("VALUES ( ")
                .AppendLine("   " + filterData.mac.ToString() + ", ")
                .AppendLine("   NOW(), ")
                .AppendLine("   " + deviceType.ToString() + ", ")
                .AppendLine($"  '{filterData.filter_flame_set_time:D2}:{filterData.filter_flame_set_min:D2}-{filterData.filter_flame_rel_time:D2}:{filterData.filter_flame_rel_min:D2}', ")
                .AppendLine("   " + filterData.filter_flame_week.ToString() + ", ")
                .AppendLine($"  '{filterData.filter_smoke_set_time:D2}:{filterData.filter_smoke_set_min:D2}-{filterData.filter_smoke_rel_time:D2}:{filterData.filter_smoke_rel_min:D2}', ")
                .AppendLine("   " + filterData.filter_smoke_week.ToString() + ", ")
                .AppendLine($"  '{filterData.filter_temper_set_time:D2}:{filterData.filter_temper_set_min:D2}-{filterData.filter_temper_rel_time:D2}:{filterData.filter_temper_rel_min:D2}', ")
                .AppendLine("   " + filterData.filter_temper_week.ToString() + ", ")
                .AppendLine("   " + code.ToString() + ", ")
                .AppendLine("   '" + EscapeSql(login_id) + "', ")
                .AppendLine("   '" + EscapeSql(memoNote) + "' ) ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(Query);
        }

        /// <summary>
        /// Inserts a sensor at the fixed position 100,100 with status 99. Its drop_time is not
        /// taken from the object: it is read from the owning site row when the INSERT runs.
        /// </summary>
        public async Task<int> InsertFireSensorDataAsync(SOLDERASensorDataObject sensorData)
        {
            string Query;
            // The drop time is built as a scalar subquery on ds_site keyed by site_id. If no site
            // row matches, PostgreSQL evaluates the subquery to NULL.
            string str_drop_time = "(select asn_drop_time from ds_site where site_id = " + sensorData.site_id.ToString() + ")";
            // The type strings ASN-400M and ASN-400 choose the site's asn_drop_time column. Every
            // other type string chooses lsn_drop_time.
            if (sensorData.type == "ASN-400M" || sensorData.type == "ASN-400")
            {
                str_drop_time = "(select asn_drop_time from ds_site where site_id = " + sensorData.site_id.ToString() + ")";
            }
            else
            {
                str_drop_time = "(select lsn_drop_time from ds_site where site_id = " + sensorData.site_id.ToString() + ")";
            }

            // create_date and update_date are both set by NOW() on the server. The subquery is
            // embedded unquoted as the last value.
            Query = new StringBuilder()
                .AppendLine("INSERT INTO ds_sensor ( ")
                .AppendLine("   mac, ")
                .AppendLine("   name, ")
                .AppendLine("   type, ")
                .AppendLine("   floor_id, ")
                .AppendLine("   x_pos, ")
                .AppendLine("   y_pos, ")
                .AppendLine("   create_date, ")
                .AppendLine("   update_date, ")
                .AppendLine("   status, ")
                .AppendLine("   drop_time ) ")
                .AppendLine("VALUES ( ")
                .AppendLine("   " + sensorData.mac.ToString() + ", ")
                .AppendLine("  '" + EscapeSql(sensorData.name) + "', ")
                .AppendLine("  '" + EscapeSql(sensorData.type) + "', ")
                .AppendLine("   " + sensorData.floor_id.ToString() + ", ")
                .AppendLine("   100, ")
                .AppendLine("   100, ")
                .AppendLine("   NOW(), ")
                .AppendLine("   NOW(), ")
                .AppendLine("   99, ")
                .AppendLine("   " + str_drop_time + " ) ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(Query);
        }

        /// <summary>
        /// Inserts a gateway the same way as a sensor, but with status 0 and drop_time taken from
        /// the site's gw_drop_time column.
        /// </summary>
        public async Task<int> InsertFireGatewayDataAsync(SOLDERAGatewayDataObject gatewayData)
        {
            string Query;

            // The site_id is written straight into the subquery text, so it must render as a bare
            // number.
            Query = new StringBuilder()
                .AppendLine("INSERT INTO ds_gateway ( ")
                .AppendLine("   mac, ")
                .AppendLine("   name, ")
                .AppendLine("   type, ")
                .AppendLine("   floor_id, ")
                .AppendLine("   x_pos, ")
                .AppendLine("   y_pos, ")
                .AppendLine("   create_date, ")
                .AppendLine("   update_date, ")
                .AppendLine("   status, ")
                .AppendLine("   drop_time ) ")
                .AppendLine("VALUES ( ")
                .AppendLine("   " + gatewayData.mac.ToString() + ", ")
                .AppendLine("  '" + EscapeSql(gatewayData.name) + "', ")
                .AppendLine("  '" + EscapeSql(gatewayData.type) + "', ")
                .AppendLine("   " + gatewayData.floor_id.ToString() + ", ")
                .AppendLine("   100, ")
                .AppendLine("   100, ")
                .AppendLine("   NOW(), ")
                .AppendLine("   NOW(), ")
                .AppendLine("   0, ")
                .AppendLine("   (select gw_drop_time from ds_site where site_id = " + gatewayData.site_id.ToString() + ") ) ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(Query);
        }

        /// <summary>
        /// Inserts into ds_asn403 with the sensor-style defaults: position 100,100, NOW()
        /// timestamps and status 99. This table gets no drop_time column.
        /// </summary>
        public async Task<int> InsertAdditionSensorDataAsync(SOLDERAAdditionDeviceDataObject sensorData)
        {
            string Query = new StringBuilder()
                .AppendLine("INSERT INTO ds_asn403 ( ")
                .AppendLine("   mac, ")
                .AppendLine("   name, ")
                .AppendLine("   type, ")
                .AppendLine("   floor_id, ")
                .AppendLine("   x_pos, ")
                .AppendLine("   y_pos, ")
                .AppendLine("   create_date, ")
                .AppendLine("   update_date, ")
                .AppendLine("   status ) ")
                .AppendLine("VALUES ( ")
                .AppendLine("   " + sensorData.mac.ToString() + ", ")
                .AppendLine("  '" + EscapeSql(sensorData.name) + "', ")
                .AppendLine("  '" + EscapeSql(sensorData.type) + "', ")
                .AppendLine("   " + sensorData.floor_id.ToString() + ", ")
                .AppendLine("   100, ")
                .AppendLine("   100, ")
                .AppendLine("   NOW(), ")
                .AppendLine("   NOW(), ")
                .AppendLine("   99 ) ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(Query);
        }

        /// <summary>
        /// Inserts a camera row. port, channel, floor_id and position are written unquoted. All
        /// text values, including the account and password, are escaped and quoted as plain
        /// literals.
        /// </summary>
        public async Task<int> InsertCCTVDataAsync(CCTVDataObject cctvData)
        {
            string Query = new StringBuilder()
                .AppendLine("INSERT INTO ds_camera ( ")
                .AppendLine("   name, ")
                .AppendLine("   account, ")
                .AppendLine("   password, ")
                .AppendLine("   ip, ")
                .AppendLine("   port, ")
                .AppendLine("   channel, ")
                .AppendLine("   floor_id, ")
                .AppendLine("   position, ")
                .AppendLine("   company, ")
                .AppendLine("   x_pos, ")
                .AppendLine("   y_pos, ")
                .AppendLine("   create_date, ")
                .AppendLine("   create_id ) ")
                .AppendLine("VALUES ( ")
                .AppendLine("   '" + EscapeSql(cctvData.name) + "', ")
                .AppendLine("  '" + EscapeSql(cctvData.account) + "', ")
                .AppendLine("  '" + EscapeSql(cctvData.password) + "', ")
                .AppendLine("   '" + EscapeSql(cctvData.ip) + "', ")
                .AppendLine("   " + cctvData.port.ToString() + ", ")
                .AppendLine("   " + cctvData.channel.ToString() + ", ")
                .AppendLine("   " + cctvData.floor_id.ToString() + ", ")
                .AppendLine("   " + cctvData.position.ToString() + ", ")
                .AppendLine("   '" + EscapeSql(cctvData.company) + "', ")
                .AppendLine("   100, ")
                .AppendLine("   100, ")
                .AppendLine("   NOW(), ")
                .AppendLine("   '" + EscapeSql(cctvData.create_id) + "') ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(Query);
        }

        /// <summary>
        /// Inserts a zone level with a name, its creator and a NOW() create_date.
        /// </summary>
        public async Task<int> InsertZoneLevelDataAsync(string name, string create_user)
        {
            string Query = new StringBuilder()
                .AppendLine("INSERT INTO ds_zone_level ( ")
                .AppendLine("   zone_level_name, ")
                .AppendLine("   create_date, ")
                .AppendLine("   create_user) ")
                .AppendLine("VALUES ( ")
                .AppendLine("   '" + EscapeSql(name) + "', ")
                .AppendLine("   NOW(), ")
                .AppendLine("   '" + EscapeSql(create_user) + "') ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(Query);
        }

        /// <summary>
        /// Runs the given SQL text unchanged. The caller is responsible for building and escaping
        /// the whole statement.
        /// </summary>
        public async Task<int> InsertZoneLevelInfoDataAsync(string query)
        {
            return await SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Inserts a floor memo and returns the new row's id. It returns -1 when no row comes back.
        /// </summary>
        public async Task<int> InsertMemoDataAsync(int floor_id, string text, string fontSize, string fontWeight, string fontColor, string backColor, string user_id)
        {
            // fontSize is sent as quoted text and cast with ::numeric on the server, so
            // non-numeric text fails in the database and not in this method. RETURNING id is what
            // lets the select call below read the new key.
            string Query = new StringBuilder()
                .AppendLine("INSERT INTO ds_memo ( ")
                .AppendLine("   text, ")
                .AppendLine("   floor_id, ")
                .AppendLine("   font_size, ")
                .AppendLine("   font_weight, ")
                .AppendLine("   font_color, ")
                .AppendLine("   back_color, ")
                .AppendLine("   create_date, ")
                .AppendLine("   create_id) ")
                .AppendLine("VALUES ( ")
                .AppendLine("'" + EscapeSql(text) + "', ")
                .AppendLine(floor_id.ToString() + ", ")
                .AppendLine("'" + EscapeSql(fontSize) + "'::numeric, ")
                .AppendLine("'" + EscapeSql(fontWeight) + "', ")
                .AppendLine("'" + EscapeSql(fontColor) + "', ")
                .AppendLine("'" + EscapeSql(backColor) + "', ")
                .AppendLine("NOW(), ")
                .AppendLine("'" + EscapeSql(user_id) + "') ")
                .AppendLine("RETURNING id; ")
                .Append(";")
                .ToString();

            // TrySelectQuery is used here in place of TryExecuteQuery because the RETURNING clause
            // produces a result row.
            var selectList = await SOLDERAQueryClient.Instance.TrySelectQuery(Query);
            // Row 0, column 0 holds the returned id. Convert.ToInt32 turns the boxed database
            // value into an int.
            if (selectList.Count == 0)
                return -1;
            else
                return Convert.ToInt32(selectList[0][0]);
        }

        /// <summary>
        /// Logs one maintenance entry from the edit window's view model, together with the user who
        /// saves it.
        /// </summary>
        public async Task<int> InsertMaintenanceDataAsync(MaintenanceEditWindowViewModel viewModel, string user_id)
        {
            string Query;

            // The date format writes its time part as literal zeros, so any time of day on
            // MaintenanceDate is dropped and midnight is stored. The ':' in a .NET custom date
            // format is replaced by the current culture's time separator. DeviceMac is quoted but
            // not escaped.
            Query = new StringBuilder()
                .AppendLine("INSERT INTO ds_log_maintenance ( ")
                .AppendLine("   device_mac, ")
                .AppendLine("   device_type, ")
                .AppendLine("   worker_name, ")
                .AppendLine("   client_name, ")
                .AppendLine("   maintenance_date, ")
                .AppendLine("   maintenance_item, ")
                .AppendLine("   maintenance_result, ")
                .AppendLine("   maintenance_action, ")
                .AppendLine("   note, ")
                .AppendLine("   insert_date, ")
                .AppendLine("   insert_user ) ")
                .AppendLine("VALUES ( ")
                .AppendLine("   '" + viewModel.SelectedDeviceSearch.DeviceMac.ToString() + "', ")
                .AppendLine("   '" + EscapeSql(viewModel.SelectedDeviceSearch.DeviceType) + "', ")
                .AppendLine("   '" + EscapeSql(viewModel.WorkerName) + "', ")
                .AppendLine("   '" + EscapeSql(viewModel.ClientName) + "', ")
                .AppendLine("   '" + viewModel.MaintenanceDate.ToString("yyyy-MM-dd 00:00:00") + "', ")
                .AppendLine("   '" + EscapeSql(viewModel.MaintenanceItem) + "', ")
                .AppendLine("   '" + EscapeSql(viewModel.MaintenanceResult) + "', ")
                .AppendLine("   '" + EscapeSql(viewModel.MaintenanceAction) + "', ")
                .AppendLine("   '" + EscapeSql(viewModel.Note) + "', ")
                .AppendLine("   NOW(), ")
                .AppendLine("   '" + EscapeSql(user_id) + "') ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(Query);
        }

        /// <summary>
        /// Two steps in order. First, one header row is inserted and its log_id is read back. Then
        /// every unsafe and safe person is inserted as a unit row pointing at that id. The method
        /// returns -1 if the header insert returns no id.
        /// </summary>
        public async Task<int> InsertEmerTrainingLogAsync(EvacuationTrainingWindowViewModel viewModel, string training_name, string training_note, string login_id)
        {
            StringBuilder sb = new StringBuilder();

            // Only an exactly empty end_date is written as SQL null with end_yn 'N'. Any other
            // value, including null, which EscapeSql turns into '', is quoted and marked 'Y'. The
            // two counts are taken with LINQ Count over the view model's lists.
            string Query = sb.AppendLine("INSERT INTO ds_log_emer_training ")
                .AppendLine(" (training_name, note, start_time, end_time, end_yn, insert_date, insert_user, safety_cnt, not_safety_cnt, safety_percent) ")
                .AppendLine(" values ")
                .AppendLine(" ( ")
                .AppendLine("     '" + EscapeSql(training_name) +"', ")
                .AppendLine("     '" + EscapeSql(training_note) + "', ")
                .AppendLine("     '" + EscapeSql(viewModel.start_date) + "', ")
                .AppendLine("     " + (viewModel.end_date == "" ? "null" : "'" + EscapeSql(viewModel.end_date) + "'") + ", ")
                .AppendLine("     '" + (viewModel.end_date == "" ? "N" : "Y") + "', ")
                .AppendLine("     NOW(), ")
                .AppendLine("     '" + EscapeSql(login_id) + "', ")
                .AppendLine("     " + viewModel.Safetys.Count().ToString() + ", ")
                .AppendLine("     " + viewModel.NotSafetys.Count().ToString() + ", ")
                .AppendLine("     " + viewModel.Safety_Percent.ToString() + " ")
                .AppendLine(" ) RETURNING log_id; ").ToString();

            // The header goes through TrySelectQuery so that its RETURNING log_id row can be read.
            var selectList = await SOLDERAQueryClient.Instance.TrySelectQuery(Query);

            // A missing id means the unit rows would have no parent to reference, so both loops
            // are skipped and the method returns -1.
            if (selectList.Count > 0)
            {
                // The boxed id is concatenated into each unit insert through its ToString. For
                // example, id 42 appears as the literal 42.
                var n_id = selectList[0][0];

                // The header's StringBuilder is replaced here, so the batch below starts empty.
                sb = new StringBuilder();

                // The batch always starts with this statement. With both lists empty, the executed
                // text is just SELECT 1.
                sb.Append("SELECT 1; ");

                // Unsafe people are written first, each with area_safe_zone 'N'. Each INSERT ends
                // with its own semicolon so that all of them run as one multi-statement batch.
                foreach (TagUserListDataObject dataObject in viewModel.NotSafetys)
                {
                    sb.AppendLine("INSERT INTO ds_log_emer_training_unit ")
                    .AppendLine(" (training_id, tag_mac, worker_name, worker_phone, worker_type, accel, inout, site_id, site_name, building_id, building_name, floor_id, ")
                    .AppendLine("  floor_name, area_id, area_name, area_safe_zone) ")
                    .AppendLine(" values ")
                    .AppendLine(" ( ")
                    .AppendLine("     " + n_id + ", ")
                    .AppendLine("     " + dataObject.TagMac.ToString() + ", ")
                    .AppendLine("     '" + EscapeSql(dataObject.MappingWorker) + "', ")
                    .AppendLine("     '" + EscapeSql(dataObject.MappingWorkerPhone) + "', ")
                    .AppendLine("     '" + EscapeSql(dataObject.MappingWorkerType) + "', ")
                    .AppendLine("     " + dataObject.Accel.ToString() + ", ")
                    .AppendLine("     '" + EscapeSql(dataObject.InOut) + "', ")
                    .AppendLine("     " + dataObject.site_id.ToString() + ", ")
                    .AppendLine("     '" + EscapeSql(dataObject.site_name) + "', ")
                    .AppendLine("     " + dataObject.building_id.ToString() + ", ")
                    .AppendLine("     '" + EscapeSql(dataObject.building_name) + "', ")
                    .AppendLine("     " + dataObject.floor_id.ToString() + ", ")
                    .AppendLine("     '" + EscapeSql(dataObject.floor_name) + "', ")
                    .AppendLine("     " + dataObject.area_id.ToString() + ", ")
                    .AppendLine("     '" + EscapeSql(dataObject.area_name) + "', ")
                    .AppendLine("     'N' ")
                    .AppendLine(" ); ");
                }

                // Safe people follow with the same column layout, marked area_safe_zone 'Y'. Any
                // change to the unit columns has to be made in both loops.
                foreach (TagUserListDataObject dataObject in viewModel.Safetys)
                {
                    sb.AppendLine("INSERT INTO ds_log_emer_training_unit ")
                    .AppendLine(" (training_id, tag_mac, worker_name, worker_phone, worker_type, accel, inout, site_id, site_name, building_id, building_name, floor_id, ")
                    .AppendLine("  floor_name, area_id, area_name, area_safe_zone) ")
                    .AppendLine(" values ")
                    .AppendLine(" ( ")
                    .AppendLine("     " + n_id + ", ")
                    .AppendLine("     " + dataObject.TagMac.ToString() + ", ")
                    .AppendLine("     '" + EscapeSql(dataObject.MappingWorker) + "', ")
                    .AppendLine("     '" + EscapeSql(dataObject.MappingWorkerPhone) + "', ")
                    .AppendLine("     '" + EscapeSql(dataObject.MappingWorkerType) + "', ")
                    .AppendLine("     " + dataObject.Accel.ToString() + ", ")
                    .AppendLine("     '" + EscapeSql(dataObject.InOut) + "', ")
                    .AppendLine("     " + dataObject.site_id.ToString() + ", ")
                    .AppendLine("     '" + EscapeSql(dataObject.site_name) + "', ")
                    .AppendLine("     " + dataObject.building_id.ToString() + ", ")
                    .AppendLine("     '" + EscapeSql(dataObject.building_name) + "', ")
                    .AppendLine("     " + dataObject.floor_id.ToString() + ", ")
                    .AppendLine("     '" + EscapeSql(dataObject.floor_name) + "', ")
                    .AppendLine("     " + dataObject.area_id.ToString() + ", ")
                    .AppendLine("     '" + EscapeSql(dataObject.area_name) + "', ")
                    .AppendLine("     'Y' ")
                    .AppendLine(" ); ");
                }

                // The whole batch is sent in a single TryExecuteQuery call, and its result becomes
                // this method's return value.
                Query = sb.ToString();

                return await SOLDERAQueryClient.Instance.TryExecuteQuery(Query);
            }
            else
                return -1;
        }

        /// <summary>
        /// Records a control request for a device MAC with the given sensor settings, the login id
        /// and a cause note. control_status is fixed at 1, and request_date comes from NOW().
        /// </summary>
        public async Task<int> InsertControlLogAsync(uint mac, int sensorUse, int flame, int flameKeepTime, int smoke, int temper, int diffTemper, string login_id, string memoNote)
        {
            // All the setting values are ints or a uint, so they are written unquoted. Only
            // login_id and memoNote are escaped and quoted.
            string Query = new StringBuilder()
                .AppendLine("INSERT INTO ds_control ( ")
                .AppendLine("   mac, ")
                .AppendLine("   control_status, ")
                .AppendLine("   request_date, ")
                .AppendLine("   sensor_use, ")
                .AppendLine("   flame_value, ")
                .AppendLine("   flame_keep_time, ")
                .AppendLine("   smoke_value, ")
                .AppendLine("   temper_value, ")
                .AppendLine("   diff_temper_value, ")
                .AppendLine("   login_id, ")
                .AppendLine("   cause ) ")
                .AppendLine("VALUES ( ")
                .AppendLine("   " + mac.ToString() + ", ")
                .AppendLine("   1, ")
                .AppendLine("   NOW(), ")
                .AppendLine("   " + sensorUse.ToString() + ", ")
                .AppendLine("   " + flame.ToString() + ", ")
                .AppendLine("   " + flameKeepTime.ToString() + ", ")
                .AppendLine("   " + smoke.ToString() + ", ")
                .AppendLine("   " + temper.ToString() + ", ")
                .AppendLine("   " + diffTemper.ToString() + ", ")
                .AppendLine("   '" + EscapeSql(login_id) + "', ")
                .AppendLine("   '" + EscapeSql(memoNote) + "' ) ")
                .Append(";")
                .ToString();

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(Query);
        }
    }
}
