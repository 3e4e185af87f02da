/*
 * Builds SQL UPDATE statements (and, in a few methods, a follow-up UPDATE or INSERT) as plain text
 * for many ds_* tables and sends each one to
 * Connections.SOLDERAQueryClient.Instance.TryExecuteQuery. That shared singleton client is the
 * only channel to the database, and the class itself keeps no fields, so no call order is
 * required. String values are put between single quotes after EscapeSql doubles any quote inside
 * them. Numbers are written inline unquoted, and doubles are fixed to three decimals. Methods
 * returning Task<int> hand back the client's integer, while the async void ones drop it and give
 * the caller nothing to await.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace BraveTor.DataBaseQueryBuilding
{
    /// <summary>
    /// Holds no instance state, so separate instances behave identically and methods can be called
    /// in any order.
    /// </summary>
    class UpdateQuery_Postgre
    {
        /// <summary>
        /// Doubles every single quote so the text can sit inside a quoted SQL literal: it's becomes
        /// it''s. A null value, or a ToString that returns null, gives null, which
        /// StringBuilder.Append and string concatenation both render as nothing, so a null field
        /// ends up as the empty literal ''. Non-string arguments are converted with ToString before
        /// quotes are doubled.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value?.ToString()?.Replace("'", "''");
        }

        /// <summary>
        /// Overwrites the name, url_path and file_name of the ds_site row whose site_id equals
        /// site.id, and returns whatever integer TryExecuteQuery yields.
        /// </summary>
        public async Task<int> SetMapDataAsyncRet(Models.SiteDataObject site)
        {
            // name and file_name get Replace called on them directly below, which would throw on
            // null, so nulls become "" first. The blanks are written into the caller's object and
            // stay there after the call; str_uri goes through EscapeSql, which copes with null
            // anyway.
            if (site.name == null) site.name = "";
            if (site.str_uri == null) site.str_uri = "";
            if (site.file_name == null) site.file_name = "";
            // Example: name A'B, the other strings null and id 7 give UPDATE ds_site SET site_name
            // = 'A''B', url_path = '', file_name = '' WHERE site_id = 7;
            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_site")
                .Append(" SET site_name = '").Append(site.name.Replace("'", "''"))
                .Append("', url_path = '").Append(EscapeSql(site.str_uri))
                .Append("', file_name = '").Append(site.file_name.Replace("'", "''"))
                .Append("' WHERE site_id = ").Append(site.id.ToString())
                .Append(";")
                .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Same pattern as the site overload but for ds_building, and it also writes x_pos and
        /// y_pos. "F3" rounds to three decimals, so 12.3456 is written as 12.346 and 5 as 5.000.
        /// </summary>
        public async Task<int> SetMapDataAsyncRet(Models.BuildingDataObject building)
        {
            // These null-to-empty writes change the caller's building object, exactly as in the
            // site overload.
            if (building.name == null) building.name = "";
            if (building.str_uri == null) building.str_uri = "";
            if (building.file_name == null) building.file_name = "";
            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_building")
                .Append(" SET building_name = '").Append(building.name.Replace("'", "''"))
                .Append("', x_pos = ").Append(building.x_pos.ToString("F3"))
                .Append(", y_pos = ").Append(building.y_pos.ToString("F3"))
                .Append(", url_path = '").Append(EscapeSql(building.str_uri))
                .Append("', file_name = '").Append(building.file_name.Replace("'", "''"))
                .Append("' WHERE building_id = ").Append(building.id.ToString())
                .Append(";")
                .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Floor counterpart of the site overload: same three text columns, matched on floor_id,
        /// with the same null-to-empty rewrite of the caller's object.
        /// </summary>
        public async Task<int> SetMapDataAsyncRet(Models.FloorDataObject floor)
        {
            if (floor.name == null) floor.name = "";
            if (floor.str_uri == null) floor.str_uri = "";
            if (floor.file_name == null) floor.file_name = "";

            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_floor")
                .Append(" SET floor_name = '").Append(floor.name.Replace("'", "''"))
                .Append("', url_path = '").Append(EscapeSql(floor.str_uri))
                .Append("', file_name = '").Append(floor.file_name.Replace("'", "''"))
                .Append("' WHERE floor_id = ").Append(floor.id.ToString())
                .Append(";")
                .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Only area_name is written, so only name needs its null replaced before Replace is called
        /// on it.
        /// </summary>
        public async Task<int> SetMapDataAsyncRet(Models.AreaDataObject area)
        {
            if (area.name == null) area.name = "";

            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_area")
                .Append(" SET area_name = '").Append(area.name.Replace("'", "''"))
                .Append("' WHERE area_id = ").Append(area.id.ToString())
                .Append(";")
                .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Moves a ds_gateway row to new coordinates and stamps update_date from the client's local
        /// clock, formatted to milliseconds. Because the method is async void, the caller cannot
        /// wait for the write to finish, and the integer from TryExecuteQuery is discarded.
        /// </summary>
        public async void SetGWPosAsync(double x_pos, double y_pos, uint mac)
        {
            // mac is an unsigned integer appended as a bare decimal number, so the WHERE clause
            // compares numerically with no quotes.
            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_gateway")
                .Append(" SET x_pos = ").Append(x_pos.ToString("F3"))
                .Append(", y_pos = ").Append(y_pos.ToString("F3"))
                .Append(", update_date = '").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("' WHERE mac = ").Append(mac)
                .Append(";")
                .ToString();

            await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Same statement shape as SetGWPosAsync, applied to ds_sensor. It is fire-and-forget in
        /// the same way.
        /// </summary>
        public async void SetSensorPosAsync(double x_pos, double y_pos, uint mac)
        {
            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_sensor")
                .Append(" SET x_pos = ").Append(x_pos.ToString("F3"))
                .Append(", y_pos = ").Append(y_pos.ToString("F3"))
                .Append(", update_date = '").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("' WHERE mac = ").Append(mac)
                .Append(";")
                .ToString();

            await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Same statement shape as SetGWPosAsync, applied to ds_tag_gateway and matched on an
        /// unsigned mac.
        /// </summary>
        public async void SetTagGWPosAsync(double x_pos, double y_pos, uint mac)
        {
            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_tag_gateway")
                .Append(" SET x_pos = ").Append(x_pos.ToString("F3"))
                .Append(", y_pos = ").Append(y_pos.ToString("F3"))
                .Append(", update_date = '").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("' WHERE mac = ").Append(mac)
                .Append(";")
                .ToString();

            await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Repositions a ds_memo row matched by id rather than mac. It records the escaped user in
        /// update_id beside the client-clock update_date.
        /// </summary>
        public async void SetMemoPosAsync(double x_pos, double y_pos, uint id, string user)
        {
            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_memo")
                .Append(" SET x_pos = ").Append(x_pos.ToString("F3"))
                .Append(", y_pos = ").Append(y_pos.ToString("F3"))
                .Append(", update_date = '").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("', update_id = '").Append(EscapeSql(user))
                .Append("' WHERE id = ").Append(id)
                .Append(";")
                .ToString();

            await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Resets both code and status to 0 for the ds_sensor row with this mac. The zeros are
        /// appended as integers, so they arrive unquoted.
        /// </summary>
        public async Task<int> SetSensorDataAsyncRet(uint mac)
        {
            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_sensor")
                .Append(" SET code = ").Append(0)
                .Append(", status = ").Append(0)
                .Append(" WHERE mac = ").Append(mac)
                .Append(";")
                .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Confirms an alarm by writing a client-clock confirm_date plus user_id, confirm_id and
        /// the escaped message, matched on alarm_id. It overloads the single-argument SetAlarmData
        /// below, which sets only the date.
        /// </summary>
        public async Task<int> SetAlarmData(uint alarmData_id, int user_id, int confirm_id, string message)
        {
            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_alarm")
                .Append(" SET confirm_date = '").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("', user_id = ").Append(user_id)
                .Append(", confirm_id = ").Append(confirm_id)
                .Append(", message = '").Append(EscapeSql(message))
                .Append("' WHERE alarm_id = ").Append(alarmData_id)
                .Append(";")
                .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Stamps confirm_date alone on the alarm row and returns nothing awaitable. The other
        /// columns keep whatever values they already had.
        /// </summary>
        public async void SetAlarmData(uint alarmData_id)
        {
            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_alarm")
                .Append(" SET confirm_date = '").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("' WHERE alarm_id = ").Append(alarmData_id)
                .Append(";")
                .ToString();

            await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Puts two statements into one string sent by a single TryExecuteQuery call. The first
        /// confirms the ds_tag_alarm row with the confirming user and contents, and the second sets
        /// accel_zero_alarm to 0 on the ds_tag row for tag_mac. Nothing in the SQL ties alarm_id to
        /// tag_mac, so the caller must pass a matching pair.
        /// </summary>
        public async Task<int> SetTagAlarmData(uint alarmData_id, uint tag_mac, string user_id, string contents)
        {
            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_tag_alarm")
                .Append(" SET confirm_date = '").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("', confirm_user = '").Append(EscapeSql(user_id))
                .Append("', contents = '").Append(EscapeSql(contents))
                .Append("'")
                .Append(" WHERE alarm_id = ").Append(alarmData_id)
                .Append("; ")
                .Append("UPDATE ").Append("ds_tag")
                .Append(" SET accel_zero_alarm = 0")
                .Append(" WHERE mac = ").Append(tag_mac)
                .Append("; ")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Builds the same UPDATE as SetTagGWPosAsync, but mac is a signed int and is appended as a
        /// signed decimal. It also differs only in where the spaces sit around SET.
        /// </summary>
        public async void SetTagGatewayPosAsync(double x_pos, double y_pos, int mac)
        {
            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_tag_gateway ")
                .Append("SET x_pos = ").Append(x_pos.ToString("F3"))
                .Append(", y_pos = ").Append(y_pos.ToString("F3"))
                .Append(", update_date = '").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("' WHERE mac = ").Append(mac)
                .Append(";")
                .ToString();

            await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }


        /// <summary>
        /// Writes tag_strct_layout and tag_bubble_coord to the table one level below the runtime
        /// type of area. A site updates a ds_building row, a building updates a ds_floor row, and a
        /// floor updates a ds_area row, so id must be the key of that child row. For example, a
        /// FloorDataObject with id 12 updates ds_area WHERE area_id = 12.
        /// </summary>
        public async Task<int> UpdateTagAreaDataAsync(object area, int id, string name, string strct_layout, string bubble_coor)
        {
            StringBuilder queryBuilder = new StringBuilder();

            // The is-checks run in order. An object matching none of the three types, including
            // null, leaves the builder empty, and an empty query string is then passed to
            // TryExecuteQuery.
            if (area is Models.SiteDataObject)
            {
                queryBuilder.Append("UPDATE ").Append("ds_building ")
                    .Append("SET tag_strct_layout = '").Append(EscapeSql(strct_layout)).Append("', ")
                    .Append("tag_bubble_coord = '").Append(EscapeSql(bubble_coor)).Append("' ")
                    .Append("WHERE building_id = ").Append(id).Append("; ");
            }
            else if (area is Models.BuildingDataObject)
            {
                queryBuilder.Append("UPDATE ").Append("ds_floor ")
                    .Append("SET tag_strct_layout = '").Append(EscapeSql(strct_layout)).Append("', ")
                    .Append("tag_bubble_coord = '").Append(EscapeSql(bubble_coor)).Append("' ")
                    .Append("WHERE floor_id = ").Append(id).Append("; ");
            }
            else if (area is Models.FloorDataObject)
            {
                queryBuilder.Append("UPDATE ").Append("ds_area ")
                    .Append("SET tag_strct_layout = '").Append(EscapeSql(strct_layout)).Append("', ")
                    .Append("tag_bubble_coord = '").Append(EscapeSql(bubble_coor)).Append("' ")
                    .Append("WHERE area_id = ").Append(id).Append("; ");
            }

            string query = queryBuilder.ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Stores the flag as the text 'Y' or 'N' in safe_zone. The extra spaces after the closing
        /// quote are harmless SQL whitespace.
        /// </summary>
        public async Task<int> UpdateAreaSafeZoneDataAsync(int id, bool safe_yn)
        {
            StringBuilder queryBuilder = new StringBuilder();

            queryBuilder.Append("UPDATE ").Append("ds_area ")
                .Append("SET safe_zone = '").Append(safe_yn ? "Y" : "N").Append("'  ")
                .Append(" WHERE area_id = ").Append(id).Append("; ");

            string query = queryBuilder.ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Renames a zone level and records the updating user. update_date here comes from the
        /// database server's NOW(), unlike the position setters, which send the client's local
        /// time.
        /// </summary>
        public async Task<int> UpdateTagZoneLevelDataAsync(int id, string name, string user_id)
        {
            StringBuilder queryBuilder = new StringBuilder();

            queryBuilder.Append("UPDATE ").Append("ds_zone_level ")
                .Append("SET zone_level_name = '").Append(EscapeSql(name)).Append("', ")
                .Append("update_date = ").Append("NOW(), ")
                .Append("update_user = '").Append(EscapeSql(user_id)).Append("' ")
                .Append("WHERE id = ").Append(id).Append("; ");

            string query = queryBuilder.ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Sets individual_check to the fixed value 'Y' on the ds_visitor row with this integer id,
        /// together with a server-time update_date and the escaped user.
        /// </summary>
        public async Task<int> UpdateTagVisitorIndividualCheckDataAsync(int id, string user_id)
        {
            StringBuilder queryBuilder = new StringBuilder();

            queryBuilder.Append("UPDATE ").Append("ds_visitor ")
                .Append("SET individual_check = 'Y', ")
                .Append("update_date = ").Append("NOW(), ")
                .Append("update_user = '").Append(EscapeSql(user_id)).Append("' ")
                .Append("WHERE id = ").Append(id).Append("; ");

            string query = queryBuilder.ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Updates the visitor's current visit details and marks mapping_yn 'Y' with the given tag.
        /// It then inserts a matching history row into ds_log_tag_visitor, and both statements go
        /// in one string. The log row repeats the same dept, gate, tag and visitor fields, so both
        /// tables describe the same visit.
        /// </summary>
        public async Task<int> UpdateTagVisitorMappingDataAsync(Models.VisitorDataObject visitor, string dept, string gate, string mappingTag, string user_id)
        {
            StringBuilder queryBuilder = new StringBuilder();

            // Read once so that update_date, create_date and in_time all carry one identical
            // timestamp. Calling DateTime.Now separately for each could differ by milliseconds.
            DateTime now_dtime = DateTime.Now;

            queryBuilder.Append("UPDATE ").Append("ds_visitor ")
                .Append("SET ")
                .Append("visit_dept = '" + EscapeSql(dept) + "', ")
                .Append("a_visitor = '" + EscapeSql(visitor.A_visitor) + "', ")
                .Append("visit_ppe_pay = '" + (visitor.Visit_ppe_pay_y ? "Y" : "N") + "', ")
                .Append("phone_sticker = '" + (visitor.Phone_sticker_y ? "Y" : "N") + "', ")
                .Append("visit_gate = '" + EscapeSql(gate) + "', ")
                .Append("guard = '" + EscapeSql(visitor.Guard) + "', ")
                .Append("visit_purpose = '" + EscapeSql(visitor.VisitPurpose) + "', ")
                .Append("vehicle_kind = '" + EscapeSql(visitor.VehicleKind) + "', ")
                .Append("vehicle_number = '" + EscapeSql(visitor.VehicleNumber) + "', ")
                .Append("mapping_yn = 'Y', ")
                .Append("mapping_tag = '" + EscapeSql(mappingTag) + "', ")
                .Append("update_date = '" + now_dtime.ToString("yyyy/MM/dd HH:mm:ss.fff") + "', ")
                .Append("update_user = '" + EscapeSql(user_id) + "' ")
                .Append("WHERE id = ").Append(visitor.ID).Append("; ");


            // Columns and values are matched by position: 21 names and 21 values, so inserting a
            // column means inserting its value at the same index. visit_ppe_rtr starts as '', and
            // out_time is not listed, so it takes the column default.
            // UpdateTagVisitorRemoveDataAsync later closes rows whose out_time is null.
            queryBuilder.Append("INSERT INTO ").Append("ds_log_tag_visitor ")
               .Append("(visitor_id, name, birth, phone, section, company_name, mapping_tag, zone_level_id, visit_dept, visit_gate, a_visitor, vehicle_kind, vehicle_number, guard, visit_purpose, phone_sticker, visit_ppe_pay, visit_ppe_rtr, create_date, create_user, in_time) ")
               .Append("values (")
               .Append("'" + visitor.ID.ToString() + "', ")
               .Append("'" + EscapeSql(visitor.VisitorName) + "', ")
               .Append("'" + EscapeSql(visitor.VisitorBirth) + "', ")
               .Append("'" + EscapeSql(visitor.Phone) + "', ")
               .Append("'" + EscapeSql(visitor.Section) + "', ")
               .Append("'" + EscapeSql(visitor.Company) + "', ")
               .Append("'" + EscapeSql(mappingTag) + "', ")
               .Append("'" + EscapeSql(visitor.ZoneLevel_ID) + "', ")
               .Append("'" + EscapeSql(dept) + "', ")
               .Append("'" + EscapeSql(gate) + "', ")
               .Append("'" + EscapeSql(visitor.A_visitor) + "', ")
               .Append("'" + EscapeSql(visitor.VehicleKind) + "', ")
               .Append("'" + EscapeSql(visitor.VehicleNumber) + "', ")
               .Append("'" + EscapeSql(visitor.Guard) + "', ")
               .Append("'" + EscapeSql(visitor.VisitPurpose) + "', ")
               .Append("'" + (visitor.Phone_sticker_y ? "Y" : "N") + "', ")
               .Append("'" + (visitor.Visit_ppe_pay_y ? "Y" : "N") + "', ")
               .Append("'', ")
               .Append("'" + now_dtime.ToString("yyyy/MM/dd HH:mm:ss.fff") + "', ")
               .Append("'" + EscapeSql(user_id) + "', ")
               .Append("'" + now_dtime.ToString("yyyy/MM/dd HH:mm:ss.fff") + "' ")
               .Append("); ");

            string query = queryBuilder.ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Ends a visit in two statements. The visitor row records whether the PPE was returned,
        /// resets mapping_yn to '' and sets mapping_tag to null. Every log row for that visitor
        /// with a null out_time then gets out_time, visit_ppe_rtr and guard, so several open rows
        /// would all be closed together.
        /// </summary>
        public async Task<int> UpdateTagVisitorRemoveDataAsync(string id, bool ppe_rtr_check, string guard, string user_id)
        {
            StringBuilder queryBuilder = new StringBuilder();

            // One timestamp is shared by the visitor's update_date and the log's out_time, so the
            // two records agree.
            DateTime now_dtime = DateTime.Now;

            queryBuilder.Append("UPDATE ").Append("ds_visitor ")
                .Append("SET ")
                .Append("visit_ppe_rtr = '" + (ppe_rtr_check ? "Y" : "N") + "', ")
                .Append("mapping_yn = '', ")
                .Append("mapping_tag = null, ")
                .Append("update_date = '" + now_dtime.ToString("yyyy/MM/dd HH:mm:ss.fff") + "', ")
                .Append("update_user = '" + EscapeSql(user_id) + "' ")
                .Append("WHERE id = '").Append(EscapeSql(id)).Append("'; ");


            queryBuilder.Append("UPDATE ").Append("ds_log_tag_visitor ")
               .Append("SET ")
               .Append("visit_ppe_rtr = '" + (ppe_rtr_check ? "Y" : "N") + "', ")
               .Append("out_time = '" + now_dtime.ToString("yyyy/MM/dd HH:mm:ss.fff") + "', ")
               .Append("guard = '" + EscapeSql(guard) + "' ")
               .Append("where ")
               .Append("visitor_id = '" + EscapeSql(id) + "' and out_time is null")
               .Append("; ");

            string query = queryBuilder.ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Writes the integer icon_size to the ds_floor row with floor_id. Both numbers are
        /// appended unquoted.
        /// </summary>
        public async Task<int> UpdateFloorIconSizeDataAsync(int floor_id, int icon_size)
        {
            StringBuilder queryBuilder = new StringBuilder();

            DateTime now_dtime = DateTime.Now;

            queryBuilder.Append("UPDATE ").Append("ds_floor ")
                .Append("SET ")
                .Append("icon_size = " + icon_size.ToString() + " ")
                .Append("WHERE floor_id = ").Append(floor_id).Append("; ");

            string query = queryBuilder.ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }
        /// <summary>
        /// Writes the integer device_info_type into the floor's device_info column, matched on
        /// floor_id.
        /// </summary>
        public async Task<int> UpdateFloorDeviceInfoTextDataAsync(int floor_id, int device_info_type)
        {
            StringBuilder queryBuilder = new StringBuilder();

            DateTime now_dtime = DateTime.Now;

            queryBuilder.Append("UPDATE ").Append("ds_floor ")
                .Append("SET ")
                .Append("device_info = " + device_info_type.ToString() + " ")
                .Append("WHERE floor_id = ").Append(floor_id).Append("; ");

            string query = queryBuilder.ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Rewrites a ds_user row's profile fields, matched on user_id = userData.no. name and
        /// phone are escaped and quoted. level, sms, site and building are inserted through
        /// ToString without quotes, so their text must already be valid SQL values. AppendLine's
        /// line breaks are plain whitespace to SQL.
        /// </summary>
        public async Task<int> UpdateUserDataAsync(Models.UserDataObject userData)
        {
            string query = new StringBuilder()
            .AppendLine("Update ds_user ")
            .AppendLine("SET ")
            .AppendLine("   name = '" + EscapeSql(userData.name) + "', ")
            .AppendLine("   phone = '" + EscapeSql(userData.phone) + "', ")
            .AppendLine("   user_level = " + userData.level.ToString() + ", ")
            .AppendLine("   sms_yn = " + userData.sms.ToString() + ", ")
            .AppendLine("   site_id = " + userData.site.ToString() + ", ")
            .AppendLine("   building_id = " + userData.building.ToString() + " ")
            .AppendLine("WHERE user_id = " + userData.no.ToString())
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Stores login_pw exactly as received, with only quotes doubled. In the same statement it
        /// nulls current_jwt and current_jwt_pc for that user_id.
        /// </summary>
        public async Task<int> UpdatePasswordDataAsync(Models.UserDataObject userData)
        {
            string query = new StringBuilder()
            .AppendLine("Update ds_user ")
            .AppendLine("SET ")
            .AppendLine("   login_pw = '" + EscapeSql(userData.login_pw) + "', ")
            .AppendLine("   current_jwt = null, ")
            .AppendLine("   current_jwt_pc = null ")
            .AppendLine("WHERE user_id = " + userData.no.ToString())
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Writes eighteen filter settings, six each for flame, smoke and temper, to the ds_filter
        /// row with this mac. Every value is inserted unquoted through ToString, so each must print
        /// as a valid SQL number.
        /// </summary>
        public async Task<int> UpdateFilterDataAsync(Models.FilterDataObject filterData)
        {
            string query = new StringBuilder()
            .AppendLine("UPDATE ds_filter ")
            .AppendLine("SET ")
            .AppendLine("   filter_flame = " + filterData.filter_flame.ToString() + ", ")
            .AppendLine("   filter_flame_set_time = " + filterData.filter_flame_set_time.ToString() + ", ")
            .AppendLine("   filter_flame_set_min = " + filterData.filter_flame_set_min.ToString() + ", ")
            .AppendLine("   filter_flame_rel_time = " + filterData.filter_flame_rel_time.ToString() + ", ")
            .AppendLine("   filter_flame_rel_min = " + filterData.filter_flame_rel_min.ToString() + ", ")
            .AppendLine("   filter_flame_week = " + filterData.filter_flame_week.ToString() + ", ")
            .AppendLine("   filter_smoke = " + filterData.filter_smoke.ToString() + ", ")
            .AppendLine("   filter_smoke_set_time = " + filterData.filter_smoke_set_time.ToString() + ", ")
            .AppendLine("   filter_smoke_set_min = " + filterData.filter_smoke_set_min.ToString() + ", ")
            .AppendLine("   filter_smoke_rel_time = " + filterData.filter_smoke_rel_time.ToString() + ", ")
            .AppendLine("   filter_smoke_rel_min = " + filterData.filter_smoke_rel_min.ToString() + ", ")
            .AppendLine("   filter_smoke_week = " + filterData.filter_smoke_week.ToString() + ", ")
            .AppendLine("   filter_temper = " + filterData.filter_temper.ToString() + ", ")
            .AppendLine("   filter_temper_set_time = " + filterData.filter_temper_set_time.ToString() + ", ")
            .AppendLine("   filter_temper_set_min = " + filterData.filter_temper_set_min.ToString() + ", ")
            .AppendLine("   filter_temper_rel_time = " + filterData.filter_temper_rel_time.ToString() + ", ")
            .AppendLine("   filter_temper_rel_min = " + filterData.filter_temper_rel_min.ToString() + ", ")
            .AppendLine("   filter_temper_week = " + filterData.filter_temper_week.ToString() + " ")
            .AppendLine("WHERE mac = " + filterData.mac.ToString() + " ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Sets control_status on the ds_sensor row for this mac. It does not touch ds_control.
        /// </summary>
        public async Task<int> UpdateControlDataAsync(uint mac, int control_status)
        {
            string query = new StringBuilder()
            .AppendLine("UPDATE ds_sensor ")
            .AppendLine("SET ")
            .AppendLine("   control_status = " + control_status.ToString() + " ")
            .AppendLine("WHERE mac = " + mac.ToString() + " ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Changes control_status only on ds_control rows for this mac whose current status is 1, 2
        /// or 4. Rows with any other status are left as they are, and the parentheses keep the OR
        /// terms inside the mac condition.
        /// </summary>
        public async Task<int> UpdateControlLogDataAsync(uint mac, int control_status)
        {
            string query = new StringBuilder()
            .AppendLine("UPDATE ds_control ")
            .AppendLine("SET ")
            .AppendLine("   control_status = " + control_status.ToString() + " ")
            .AppendLine("WHERE mac = " + mac.ToString() + " and (control_status = 1 or control_status = 2 or control_status = 4) ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Renames and retypes a sensor and moves it to floor_id, matched on mac. update_date comes
        /// from the server's NOW().
        /// </summary>
        public async Task<int> UpdateFireSensorDataAsync(Models.SOLDERASensorDataObject sensorData)
        {
            string query = new StringBuilder()
            .AppendLine("UPDATE ds_sensor ")
            .AppendLine("SET ")
            .AppendLine("   name = '" + EscapeSql(sensorData.name) + "', ")
            .AppendLine("   type = '" + EscapeSql(sensorData.type) + "', ")
            .AppendLine("   floor_id = " + sensorData.floor_id.ToString() + ", ")
            .AppendLine("   update_date = NOW() ")
            .AppendLine("WHERE mac = " + sensorData.mac.ToString() + " ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Same edit as UpdateFireSensorDataAsync, applied to the ds_gateway row with this mac.
        /// </summary>
        public async Task<int> UpdateFireGatewayDataAsync(Models.SOLDERAGatewayDataObject gatewayData)
        {
            string query = new StringBuilder()
            .AppendLine("UPDATE ds_gateway ")
            .AppendLine("SET ")
            .AppendLine("   name = '" + EscapeSql(gatewayData.name) + "', ")
            .AppendLine("   type = '" + EscapeSql(gatewayData.type) + "', ")
            .AppendLine("   floor_id = " + gatewayData.floor_id.ToString() + ", ")
            .AppendLine("   update_date = NOW() ")
            .AppendLine("WHERE mac = " + gatewayData.mac.ToString() + " ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Same name/type/floor edit, applied to the ds_asn403 row with this mac.
        /// </summary>
        public async Task<int> UpdateAdditionSensorDataAsync(Models.SOLDERAAdditionDeviceDataObject sensorData)
        {
            string query = new StringBuilder()
            .AppendLine("UPDATE ds_asn403 ")
            .AppendLine("SET ")
            .AppendLine("   name = '" + EscapeSql(sensorData.name) + "', ")
            .AppendLine("   type = '" + EscapeSql(sensorData.type) + "', ")
            .AppendLine("   floor_id = " + sensorData.floor_id.ToString() + ", ")
            .AppendLine("   update_date = NOW() ")
            .AppendLine("WHERE mac = " + sensorData.mac.ToString() + " ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Position setter for ds_asn403 rows with the same shape as SetGWPosAsync. It uses a
        /// client-clock update_date and discards the result.
        /// </summary>
        public async void SetAdditionPosAsync(double x_pos, double y_pos, uint mac)
        {
            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_asn403")
                .Append(" SET x_pos = ").Append(x_pos.ToString("F3"))
                .Append(", y_pos = ").Append(y_pos.ToString("F3"))
                .Append(", update_date = '").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("' WHERE mac = ").Append(mac)
                .Append(";")
                .ToString();

            await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Repositions a ds_camera row matched by id. It stores the escaped loginid in update_id
        /// beside the client-clock update_date.
        /// </summary>
        public async void SetCCTVPosAsync(double x_pos, double y_pos, uint id, string loginid)
        {
            string query = new StringBuilder()
                .Append("UPDATE ").Append("ds_camera")
                .Append(" SET x_pos = ").Append(x_pos.ToString("F3"))
                .Append(", y_pos = ").Append(y_pos.ToString("F3"))
                .Append(", update_date = '").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("', update_id = '").Append(EscapeSql(loginid))
                .Append("' WHERE id = ").Append(id)
                .Append(";")
                .ToString();

            await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Rewrites every editable column of a ds_camera row matched by id. The password is stored
        /// as passed in, with only quotes doubled. port, channel, floor_id and position are
        /// unquoted numbers, and update_date uses the server's NOW().
        /// </summary>
        public async Task<int> UpdateCCTVDataAsync(Models.CCTVDataObject cctvData)
        {
            string query = new StringBuilder()
            .AppendLine("UPDATE ds_camera ")
            .AppendLine("SET ")
            .AppendLine("   name = '" + EscapeSql(cctvData.name) + "', ")
            .AppendLine("   account = '" + EscapeSql(cctvData.account) + "', ")
            .AppendLine("   password = '" + EscapeSql(cctvData.password) + "', ")
            .AppendLine("   ip = '" + EscapeSql(cctvData.ip) + "', ")
            .AppendLine("   port = " + cctvData.port.ToString() + ", ")
            .AppendLine("   channel = " + cctvData.channel.ToString() + ", ")
            .AppendLine("   floor_id = " + cctvData.floor_id.ToString() + ", ")
            .AppendLine("   position = " + cctvData.position.ToString() + ", ")
            .AppendLine("   company = '" + EscapeSql(cctvData.company) + "', ")
            .AppendLine("   update_id = '" + EscapeSql(cctvData.update_id) + "', ")
            .AppendLine("   update_date = NOW() ")
            .AppendLine("WHERE id = " + cctvData.id.ToString() + " ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        public async Task<int> UpdateCCTVMapping(uint mac, uint cctv_id)
        {
            string query = "";

            // The camera id is written as a quoted string into mapping_cctv, while mac is compared
            // as a bare number.
            query = "Update ds_sensor SET mapping_cctv = '" + cctv_id.ToString() + "' WHERE mac = " + mac.ToString() + "; ";

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Sets mapping_cctv to null on every sensor linked to this camera id, however many there
        /// are. It undoes the links that UpdateCCTVMapping creates.
        /// </summary>
        public async Task<int> UpdateCCTVMappingClear(uint cctv_id)
        {
            string query = "";

            query = "Update ds_sensor SET mapping_cctv = null WHERE mapping_cctv = " + cctv_id.ToString() + "; ";

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Replaces a memo's text and style settings. The font size, weight and colours are stored
        /// as quoted strings rather than numbers, and update_date comes from the server.
        /// </summary>
        public async Task<int> UpdateMemoDataAsync(uint id, string text, string font_size, string font_weight, string font_color, string back_color, string user)
        {
            string query = new StringBuilder()
            .AppendLine("UPDATE ds_memo ")
            .AppendLine("SET ")
            .AppendLine("   text = '" + EscapeSql(text) + "', ")
            .AppendLine("   font_size = '" + EscapeSql(font_size) + "', ")
            .AppendLine("   font_weight = '" + EscapeSql(font_weight) + "', ")
            .AppendLine("   font_color = '" + EscapeSql(font_color) + "', ")
            .AppendLine("   back_color = '" + EscapeSql(back_color) + "', ")
            .AppendLine("   update_id = '" + EscapeSql(user) + "', ")
            .AppendLine("   update_date = NOW() ")
            .AppendLine("WHERE id = " + id.ToString() + " ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Edits a maintenance log row by log_id, taking the field values from the edit window's
        /// view model. Text fields are escaped, and null properties become ''.
        /// </summary>
        public async Task<int> UpdateMaintenanaceDataAsync(ViewModels.Windows.MaintenanceEditWindowViewModel viewModel, int log_id, string user_id)
        {
            string query = new StringBuilder()
            .AppendLine("UPDATE ds_log_maintenance ")
            .AppendLine("SET ")
            .AppendLine("   worker_name = '" + EscapeSql(viewModel.WorkerName) + "', ")
            .AppendLine("   client_name = '" + EscapeSql(viewModel.ClientName) + "', ")
            .AppendLine("   maintenance_date = '" + viewModel.MaintenanceDate.ToString("yyyy-MM-dd 00:00:00") + "', ")
            .AppendLine("   maintenance_item = '" + EscapeSql(viewModel.MaintenanceItem) + "', ")
            .AppendLine("   maintenance_result = '" + EscapeSql(viewModel.MaintenanceResult) + "', ")
            .AppendLine("   maintenance_action = '" + EscapeSql(viewModel.MaintenanceAction) + "', ")
            .AppendLine("   note = '" + EscapeSql(viewModel.Note) + "', ")
            .AppendLine("   update_date = NOW(), ")
            .AppendLine("   update_user = '" + EscapeSql(user_id) + "' ")
            .AppendLine("WHERE log_id = " + log_id.ToString() + " ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Marks the log row with delete_yn = 'Y' and records who changed it, rather than issuing a
        /// DELETE. The row stays in ds_log_maintenance.
        /// </summary>
        public async Task<int> DeleteMaintenanaceDataAsync(int log_id, string user_id)
        {
            string query = new StringBuilder()
            .AppendLine("UPDATE ds_log_maintenance ")
            .AppendLine("SET ")
            .AppendLine("   delete_yn = 'Y', ")
            .AppendLine("   update_date = NOW(), ")
            .AppendLine("   update_user = '" + EscapeSql(user_id) + "' ")
            .AppendLine("WHERE log_id = " + log_id.ToString() + " ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// The bool is stored as the integer 1 or 0 in the site's single_alarm_filter.
        /// </summary>
        public async Task<int> UpdateSingleAlarmFilterDataAsync(int site_id, bool bCheck)
        {
            string query = new StringBuilder()
            .AppendLine("UPDATE ds_site ")
            .AppendLine("SET ")
            .AppendLine("   single_alarm_filter = " + ((bCheck == true)?1:0).ToString() + " ")
            .AppendLine("WHERE site_id = " + site_id.ToString() + " ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Same 1-or-0 encoding of the bool, written to low_battery_filter for the site.
        /// </summary>
        public async Task<int> UpdateLowBatteryFilterDataAsync(int site_id, bool bCheck)
        {
            string query = new StringBuilder()
            .AppendLine("UPDATE ds_site ")
            .AppendLine("SET ")
            .AppendLine("   low_battery_filter = " + ((bCheck == true) ? 1 : 0).ToString() + " ")
            .AppendLine("WHERE site_id = " + site_id.ToString() + " ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Stores range unquoted in the site's low_battery_range. No bounds are checked here.
        /// </summary>
        public async Task<int> UpdateLowBatteryRangeDataAsync(int site_id, int range)
        {
            string query = new StringBuilder()
            .AppendLine("UPDATE ds_site ")
            .AppendLine("SET ")
            .AppendLine("   low_battery_range = " + range.ToString() + " ")
            .AppendLine("WHERE site_id = " + site_id.ToString() + " ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }
        /// <summary>
        /// Runs two statements in one call. The first stores asn_drop_time on the site. The second
        /// copies the same value into drop_time for every ds_sensor whose mac appears in
        /// ds_view_floor for that site with one of the two listed type values, so the site setting
        /// and the device copies are updated together.
        /// </summary>
        public async Task<int> UpdateOblalix4in1DropTimeDataAsync(int site_id, int dropTime)
        {
            string query = new StringBuilder()
            .Append("UPDATE ds_site ")
            .Append("SET ")
            .Append("   asn_drop_time = " + dropTime.ToString() + " ")
            .Append("WHERE site_id = " + site_id.ToString() + " ")
            .Append("; ")
            .Append("UPDATE ds_sensor ")
            .Append("SET ")
            .Append("   drop_time = " + dropTime.ToString() + " ")
            .Append("WHERE mac in (select mac from ds_view_floor where site_id = " + site_id.ToString() + " and type in ('ASN-400M', 'ASN-400'))")
            .Append("; ")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Same two-step shape as UpdateOblalix4in1DropTimeDataAsync. It stores lsn_drop_time on
        /// the site and copies the value to sensors of the six listed types in that site.
        /// </summary>
        public async Task<int> UpdateOblalixHybridDropTimeDataAsync(int site_id, int dropTime)
        {
            string query = new StringBuilder()
            .Append("UPDATE ds_site ")
            .Append("SET ")
            .Append("   lsn_drop_time = " + dropTime.ToString() + " ")
            .Append("WHERE site_id = " + site_id.ToString() + " ")
            .Append("; ")
            .Append("UPDATE ds_sensor ")
            .Append("SET ")
            .Append("   drop_time = " + dropTime.ToString() + " ")
            .Append("WHERE mac in (select mac from ds_view_floor where site_id = " + site_id.ToString() + " and type in ('LSN-404', 'LSN-405', 'LSN-406', 'LSN-404L', 'LSN-405L', 'LSN-406L'))")
            .Append("; ")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Same two-step shape, but the site column is gw_drop_time and the copy goes to ds_gateway
        /// rows of the three listed types.
        /// </summary>
        public async Task<int> UpdateOblalixGatewayDropTimeDataAsync(int site_id, int dropTime)
        {
            string query = new StringBuilder()
            .Append("UPDATE ds_site ")
            .Append("SET ")
            .Append("   gw_drop_time = " + dropTime.ToString() + " ")
            .Append("WHERE site_id = " + site_id.ToString() + " ")
            .Append("; ")
            .Append("UPDATE ds_gateway ")
            .Append("SET ")
            .Append("   drop_time = " + dropTime.ToString() + " ")
            .Append("WHERE mac in (select mac from ds_view_floor where site_id = " + site_id.ToString() + " and type in ('AGW-400M', 'AGW-447', 'MGW-100'))")
            .Append("; ")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Resets seq_start, seq_recv_num and seq_current to 0 for every sensor whose mac is in the
        /// comma-separated list.
        /// </summary>
        public async Task<int> UpdateSequenceResetAsync(string mac_list)
        {
            // Keeps only digits, commas and spaces, and treats null as empty. For example, "101,
            // 102; x" becomes "101, 102 ", so only numbers and separators reach the IN list.
            mac_list = Regex.Replace(mac_list ?? "", "[^0-9, ]", "");

            string query = new StringBuilder()
            .AppendLine("UPDATE ds_sensor ")
            .AppendLine("SET ")
            .AppendLine("   seq_start = 0, ")
            .AppendLine("   seq_recv_num = 0, ")
            .AppendLine("   seq_current = 0 ")
            .AppendLine("WHERE mac in (" + mac_list + ") ")
            .Append(";")
            .ToString();

            return await Connections.SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }
    }
}
