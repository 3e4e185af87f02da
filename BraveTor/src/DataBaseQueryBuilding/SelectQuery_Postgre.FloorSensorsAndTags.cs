/*
 * Loads device records for one floor, or for one device, from PostgreSQL and turns each result row
 * into a client-side data object. Each method builds a SELECT as text with the floor id or mac
 * written in as a decimal number, awaits SOLDERAQueryClient.Instance.TrySelectQuery, and then
 * walks the returned rows, reading string cells by column position. The column order in each
 * SELECT and the indices read afterwards must stay in step: adding, removing or reordering a
 * column shifts every later index. Most optional cells are guarded, so null or blank text leaves
 * the object's field untouched, while a cell that holds text but cannot be parsed throws and fails
 * the whole call. The methods keep no state of their own and use only the query client singleton,
 * so they can be called in any order.
 */
using BraveTor.Connections;
using BraveTor.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BraveTor.DataBaseQueryBuilding
{
    /// <summary>
    /// Reads per-floor device data from PostgreSQL through the shared SOLDERAQueryClient and maps
    /// each result row by column position into client-side data objects.
    /// </summary>
    internal partial class SelectQuery_Postgre
    {
        /// <summary>
        /// Returns every sensor on the given floor whose type is exactly 'ASN-400M', one object per
        /// accepted row, in the order the rows come back. The query has no ORDER BY, so that order
        /// is up to the database. The list is always newly created and is empty when nothing
        /// matches.
        /// </summary>
        public async Task<List<SOLDERASensorDataObject>> GetASNSensorDataListAsync(int FloorDataObjectID)
        {
            // Selects 42 columns, read back as indices 0 to 41, with control_status last. The LEFT
            // JOIN keeps sensors that have no matching ds_view_floor row; for those, the si
            // columns come back null, and the CASE falls through to 0 because no comparison with
            // NULL is true. Example: low_battery_filter 1, low_battery_range 20 and bat 15 give
            // battery_check 1; bat 25 gives 0; filter 0 gives 0 whatever bat is.
            string query = new System.Text.StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("    sen.mac, sen.type, sen.create_date, sen.floor_id, sen.name, ")
                .AppendLine("    x_pos, y_pos, recv_date, update_date, code, ")
                .AppendLine("    status, flame, smoke, temper, bat, ")
                .AppendLine("    rssi, ver, mode, gwmac, seq_start, ")
                .AppendLine("    seq_current, seq_recv_num, sen.sensor_use, flame_thresh, flame_keep_thresh, ")
                .AppendLine("    smoke_thresh, temper_thresh, difftemper_thresh, lsnl_model, lsnl_24v_status, ")
                .AppendLine("    lsnl_24v_value, lsnl_sen_adc, lsnl_24v_adc, lsnl_sen_ran_h, lsnl_sen_ran_l, ")
                .AppendLine("    lsnl_24v_ran_h, lsnl_24v_ran_l, lsnl_range_over, ")
                .AppendLine("    si.low_battery_filter,  ")
                .AppendLine("    si.low_battery_range, ")
                .AppendLine("    CASE ")
                .AppendLine("        WHEN si.low_battery_filter = 0 THEN 0 ")
                .AppendLine("        WHEN sen.bat <= si.low_battery_range THEN 1 ")
                .AppendLine("        ELSE 0 ")
                .AppendLine("    END AS battery_check, ")
                .AppendLine("    sen.control_status ")
                .AppendLine("FROM ds_sensor sen ")
                .AppendLine("LEFT JOIN ds_view_floor si ON sen.mac = si.mac ")
                .Append(" WHERE sen.floor_id = ")
                .Append(FloorDataObjectID)
                .Append(" AND sen.type in ('ASN-400M') ")
                .Append(";")
                .ToString();
            // The query is awaited before any parsing. Each row is then read as an indexable list
            // of strings in SELECT order, and the checks below treat a null cell as an absent
            // value.
            var result = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            var objList = new List<SOLDERASensorDataObject>();
            foreach (var row in result)
            {
                var mac = row[0];
                var type = row[1];
                var create_date = row[2];
                // A row missing any of the three constructor inputs is dropped whole, without
                // error. Only null is caught here, so an empty or blank mac still reaches
                // uint.Parse.
                if (mac != null && type != null && create_date != null)
                {
                    // uint.Parse needs decimal digits in the range 0 to 4294967295. Text such as
                    // '12ab', '-1' or '' throws, and the exception ends the whole call rather than
                    // just skipping this row.
                    var ldtobject = new SOLDERASensorDataObject(
                        uint.Parse(mac),
                        type,
                        create_date
                    );
                    string floor_id = row[3];
                    // Null or whitespace-only text, for example '  ', leaves floor_id at whatever
                    // the constructor set. The same guard is repeated for every optional numeric
                    // column below.
                    if (floor_id != null && !floor_id.Trim().Equals(""))
                    {
                        ldtobject.floor_id = int.Parse(floor_id);
                    }
                    // name, recv_date and update_date are copied as raw strings with no guard, so
                    // null cells pass straight through as null.
                    ldtobject.name = row[4];
                    string x_pos = row[5];
                    if (x_pos != null && !x_pos.Trim().Equals(""))
                    {
                        ldtobject.x_pos = Convert.ToDouble(x_pos);
                    }
                    string y_pos = row[6];
                    if (y_pos != null && !y_pos.Trim().Equals(""))
                    {
                        ldtobject.y_pos = Convert.ToDouble(y_pos);
                    }
                    ldtobject.recv_date = row[7];
                    ldtobject.update_date = row[8];
                    string code = row[9];
                    if (code != null && !code.Trim().Equals(""))
                    {
                        // Convert.ToByte accepts only 0 to 255; a stored value such as 300 or -1
                        // throws OverflowException and aborts the list.
                        ldtobject.code = Convert.ToByte(code);
                    }
                    string status = row[10];
                    if (status != null && !status.Trim().Equals(""))
                    {
                        ldtobject.status = Convert.ToByte(status);
                    }
                    string flame = row[11];
                    if (flame != null && !flame.Trim().Equals(""))
                    {
                        ldtobject.flame = Convert.ToByte(flame);
                    }
                    string smoke = row[12];
                    if (smoke != null && !smoke.Trim().Equals(""))
                    {
                        ldtobject.smoke = Convert.ToByte(smoke);
                    }
                    string temper = row[13];
                    if (temper != null && !temper.Trim().Equals(""))
                    {
                        // temper is stored as an int rather than a byte, so a negative reading
                        // such as '-5' is accepted here, unlike in the byte columns around it.
                        ldtobject.temper = Convert.ToInt32(temper);
                    }
                    string bat = row[14];
                    if (bat != null && !bat.Trim().Equals(""))
                    {
                        ldtobject.bat = Convert.ToByte(bat);
                    }
                    string rssi = row[15];
                    if (rssi != null && !rssi.Trim().Equals(""))
                    {
                        ldtobject.rssi = Convert.ToByte(rssi);
                    }
                    // ver is kept as text and may be null.
                    ldtobject.ver = row[16];
                    string mode = row[17];
                    if (mode != null && !mode.Trim().Equals(""))
                    {
                        // From here on the code uses each type's own Parse instead of Convert.To*.
                        // For non-null text the two behave the same, and the guard has already
                        // excluded null.
                        ldtobject.mode = byte.Parse(mode);
                    }
                    string gwmac = row[18];
                    if (gwmac != null && !gwmac.Trim().Equals(""))
                    {
                        // gwmac is parsed to uint in the same way as mac, so it shares the 0 to
                        // 4294967295 range and fails in the same way on non-digit text.
                        ldtobject.gwmac = uint.Parse(gwmac);
                    }
                    string seq_start = row[19];
                    if (seq_start != null && !seq_start.Trim().Equals(""))
                    {
                        // The three sequence counters use long, which covers values well beyond
                        // the uint range used for the macs.
                        ldtobject.seq_start = long.Parse(seq_start);
                    }
                    string seq_current = row[20];
                    if (seq_current != null && !seq_current.Trim().Equals(""))
                    {
                        ldtobject.seq_current = long.Parse(seq_current);
                    }
                    string seq_recv_num = row[21];
                    if (seq_recv_num != null && !seq_recv_num.Trim().Equals(""))
                    {
                        ldtobject.seq_recv_num = long.Parse(seq_recv_num);
                    }
                    string sensor_use = row[22];
                    if (sensor_use != null && !sensor_use.Trim().Equals(""))
                    {
                        // In this query sensor_use is read from the sen alias, at index 22.
                        ldtobject.sensor_use = byte.Parse(sensor_use);
                    }
                    string flame_thresh = row[23];
                    if (flame_thresh != null && !flame_thresh.Trim().Equals(""))
                    {
                        // Each threshold must fit in a byte; a stored 256 throws rather than
                        // wrapping to 0.
                        ldtobject.flame_thresh = byte.Parse(flame_thresh);
                    }
                    string flame_keep_thresh = row[24];
                    if (flame_keep_thresh != null && !flame_keep_thresh.Trim().Equals(""))
                    {
                        ldtobject.flame_keep_thresh = byte.Parse(flame_keep_thresh);
                    }
                    string smoke_thresh = row[25];
                    if (smoke_thresh != null && !smoke_thresh.Trim().Equals(""))
                    {
                        ldtobject.smoke_thresh = byte.Parse(smoke_thresh);
                    }
                    string temper_thresh = row[26];
                    if (temper_thresh != null && !temper_thresh.Trim().Equals(""))
                    {
                        ldtobject.temper_thresh = byte.Parse(temper_thresh);
                    }
                    string difftemper_thresh = row[27];
                    if (difftemper_thresh != null && !difftemper_thresh.Trim().Equals(""))
                    {
                        ldtobject.difftemper_thresh = byte.Parse(difftemper_thresh);
                    }
                    string lsnl_model = row[28];
                    if (lsnl_model != null && !lsnl_model.Trim().Equals(""))
                    {
                        ldtobject.lsnl_model = byte.Parse(lsnl_model);
                    }
                    string lsnl_24v_status = row[29];
                    if (lsnl_24v_status != null && !lsnl_24v_status.Trim().Equals(""))
                    {
                        ldtobject.lsnl_24v_status = byte.Parse(lsnl_24v_status);
                    }
                    string lsnl_24v_value = row[30];
                    if (lsnl_24v_value != null && !lsnl_24v_value.Trim().Equals(""))
                    {
                        // lsnl_24v_value is the only lsnl column parsed as double, for example
                        // '23.8'. Like x_pos, it depends on the current culture's decimal
                        // separator.
                        ldtobject.lsnl_24v_value = double.Parse(lsnl_24v_value);
                    }
                    string lsnl_sen_adc = row[31];
                    if (lsnl_sen_adc != null && !lsnl_sen_adc.Trim().Equals(""))
                    {
                        // The ADC readings and the range bounds at indices 31 to 36 use ushort, so
                        // each must be between 0 and 65535.
                        ldtobject.lsnl_sen_adc = ushort.Parse(lsnl_sen_adc);
                    }
                    string lsnl_24v_adc = row[32];
                    if (lsnl_24v_adc != null && !lsnl_24v_adc.Trim().Equals(""))
                    {
                        ldtobject.lsnl_24v_adc = ushort.Parse(lsnl_24v_adc);
                    }
                    string lsnl_sen_ran_h = row[33];
                    if (lsnl_sen_ran_h != null && !lsnl_sen_ran_h.Trim().Equals(""))
                    {
                        ldtobject.lsnl_sen_ran_h = ushort.Parse(lsnl_sen_ran_h);
                    }
                    string lsnl_sen_ran_l = row[34];
                    if (lsnl_sen_ran_l != null && !lsnl_sen_ran_l.Trim().Equals(""))
                    {
                        ldtobject.lsnl_sen_ran_l = ushort.Parse(lsnl_sen_ran_l);
                    }
                    string lsnl_24v_ran_h = row[35];
                    if (lsnl_24v_ran_h != null && !lsnl_24v_ran_h.Trim().Equals(""))
                    {
                        ldtobject.lsnl_24v_ran_h = ushort.Parse(lsnl_24v_ran_h);
                    }
                    string lsnl_24v_ran_l = row[36];
                    if (lsnl_24v_ran_l != null && !lsnl_24v_ran_l.Trim().Equals(""))
                    {
                        ldtobject.lsnl_24v_ran_l = ushort.Parse(lsnl_24v_ran_l);
                    }
                    string lsnl_range_over = row[37];
                    if (lsnl_range_over != null && !lsnl_range_over.Trim().Equals(""))
                    {
                        ldtobject.lsnl_range_over = byte.Parse(lsnl_range_over);
                    }
                    // Indices 38 to 40 map to low_battery_filter, low_battery_range and the
                    // battery_check alias, in that order. Only index 40 skips the blank guard.
                    string low_battery_filter = row[38];
                    if (low_battery_filter != null && !low_battery_filter.Trim().Equals(""))
                    {
                        // Both low_battery cells are null when the LEFT JOIN found no
                        // ds_view_floor row, and the fields then stay unset.
                        ldtobject.low_battery_filter = Convert.ToInt32(low_battery_filter);
                    }
                    string low_battery_range = row[39];
                    if (low_battery_range != null && !low_battery_range.Trim().Equals(""))
                    {
                        ldtobject.low_battery_range = Convert.ToInt32(low_battery_range);
                    }
                    // battery_check goes to Convert.ToInt32 without a guard. A null cell would
                    // give 0 and blank text would throw, but the CASE has an ELSE, so it always
                    // yields 0 or 1, and the alarm flag is therefore 0 or 1 for each row.
                    ldtobject.low_battery_alarm = Convert.ToInt32(row[40]);
                    // control_status at index 41 also has no guard. Convert.ToByte turns a null
                    // cell into 0 and throws on blank or out-of-range text.
                    ldtobject.control_status = Convert.ToByte(row[41]);
                    objList.Add(ldtobject);
                }
            }
            // Holds only the rows that passed the mac, type and create_date check, in result
            // order.
            return objList;
        }
        /// <summary>
        /// Maps rows in the same way as GetASNSensorDataListAsync, but for the three LSN types in
        /// the WHERE clause and without control_status. Objects from this method therefore keep
        /// whatever control_status the constructor gives.
        /// </summary>
        public async Task<List<SOLDERASensorDataObject>> GetLSNSensorDataListAsync(int FloorDataObjectID)
        {
            // Selects 41 columns, indices 0 to 40. battery_check is last and has no trailing comma
            // because control_status is not requested here. The IN list compares strings exactly,
            // so a type that differs from the three literals in any character, including letter
            // case, is excluded.
            string query = new System.Text.StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("    sen.mac, sen.type, sen.create_date, sen.floor_id, sen.name, ")
                .AppendLine("    x_pos, y_pos, recv_date, update_date, code, ")
                .AppendLine("    status, flame, smoke, temper, bat, ")
                .AppendLine("    rssi, ver, mode, gwmac, seq_start, ")
                .AppendLine("    seq_current, seq_recv_num, sensor_use, flame_thresh, flame_keep_thresh, ")
                .AppendLine("    smoke_thresh, temper_thresh, difftemper_thresh, lsnl_model, lsnl_24v_status, ")
                .AppendLine("    lsnl_24v_value, lsnl_sen_adc, lsnl_24v_adc, lsnl_sen_ran_h, lsnl_sen_ran_l, ")
                .AppendLine("    lsnl_24v_ran_h, lsnl_24v_ran_l, lsnl_range_over, ")
                .AppendLine("    si.low_battery_filter,  ")
                .AppendLine("    si.low_battery_range, ")
                .AppendLine("    CASE ")
                .AppendLine("        WHEN si.low_battery_filter = 0 THEN 0 ")
                .AppendLine("        WHEN sen.bat <= si.low_battery_range THEN 1 ")
                .AppendLine("        ELSE 0 ")
                .AppendLine("    END AS battery_check ")
                .AppendLine("FROM ds_sensor sen ")
                .AppendLine("LEFT JOIN ds_view_floor si ON sen.mac = si.mac ")
                .Append(" WHERE sen.floor_id = ")
                .Append(FloorDataObjectID)
                .Append(" AND sen.type in ('LSN-404L','LSN-405L','LSN-406L') ")
                .Append(";")
                .ToString();
            // Rows arrive in the database's order; nothing here sorts them, and an empty result
            // yields an empty list.
            var result = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            var objList = new List<SOLDERASensorDataObject>();
            foreach (var row in result)
            {
                var mac = row[0];
                var type = row[1];
                var create_date = row[2];
                // The same skip rule as the ASN method applies: all three cells must be non-null
                // or the row is dropped.
                if (mac != null && type != null && create_date != null)
                {
                    // A mac that is not plain decimal text in the uint range throws here and ends
                    // the whole call.
                    var ldtobject = new SOLDERASensorDataObject(
                        uint.Parse(mac),
                        type,
                        create_date
                    );
                    string floor_id = row[3];
                    // The null-or-blank guard works as before: '' or '   ' leaves floor_id unset,
                    // while '3' sets it to 3.
                    if (floor_id != null && !floor_id.Trim().Equals(""))
                    {
                        ldtobject.floor_id = int.Parse(floor_id);
                    }
                    ldtobject.name = row[4];
                    string x_pos = row[5];
                    if (x_pos != null && !x_pos.Trim().Equals(""))
                    {
                        // Position text is culture-dependent, as in the ASN method.
                        ldtobject.x_pos = Convert.ToDouble(x_pos);
                    }
                    string y_pos = row[6];
                    if (y_pos != null && !y_pos.Trim().Equals(""))
                    {
                        ldtobject.y_pos = Convert.ToDouble(y_pos);
                    }
                    ldtobject.recv_date = row[7];
                    ldtobject.update_date = row[8];
                    string code = row[9];
                    if (code != null && !code.Trim().Equals(""))
                    {
                        // code, status, flame, smoke, bat and rssi all go through Convert.ToByte,
                        // so a value such as '300' aborts the whole list rather than this row
                        // alone.
                        ldtobject.code = Convert.ToByte(code);
                    }
                    string status = row[10];
                    if (status != null && !status.Trim().Equals(""))
                    {
                        ldtobject.status = Convert.ToByte(status);
                    }
                    string flame = row[11];
                    if (flame != null && !flame.Trim().Equals(""))
                    {
                        ldtobject.flame = Convert.ToByte(flame);
                    }
                    string smoke = row[12];
                    if (smoke != null && !smoke.Trim().Equals(""))
                    {
                        ldtobject.smoke = Convert.ToByte(smoke);
                    }
                    string temper = row[13];
                    if (temper != null && !temper.Trim().Equals(""))
                    {
                        // As an int, temper accepts a reading such as '-12', which the byte
                        // columns would reject.
                        ldtobject.temper = Convert.ToInt32(temper);
                    }
                    string bat = row[14];
                    if (bat != null && !bat.Trim().Equals(""))
                    {
                        ldtobject.bat = Convert.ToByte(bat);
                    }
                    string rssi = row[15];
                    if (rssi != null && !rssi.Trim().Equals(""))
                    {
                        ldtobject.rssi = Convert.ToByte(rssi);
                    }
                    ldtobject.ver = row[16];
                    string mode = row[17];
                    if (mode != null && !mode.Trim().Equals(""))
                    {
                        ldtobject.mode = byte.Parse(mode);
                    }
                    string gwmac = row[18];
                    if (gwmac != null && !gwmac.Trim().Equals(""))
                    {
                        ldtobject.gwmac = uint.Parse(gwmac);
                    }
                    string seq_start = row[19];
                    if (seq_start != null && !seq_start.Trim().Equals(""))
                    {
                        // seq_start, seq_current and seq_recv_num accept any value that fits in a
                        // signed 64-bit long.
                        ldtobject.seq_start = long.Parse(seq_start);
                    }
                    string seq_current = row[20];
                    if (seq_current != null && !seq_current.Trim().Equals(""))
                    {
                        ldtobject.seq_current = long.Parse(seq_current);
                    }
                    string seq_recv_num = row[21];
                    if (seq_recv_num != null && !seq_recv_num.Trim().Equals(""))
                    {
                        ldtobject.seq_recv_num = long.Parse(seq_recv_num);
                    }
                    string sensor_use = row[22];
                    if (sensor_use != null && !sensor_use.Trim().Equals(""))
                    {
                        // Here the column is selected as plain sensor_use, without the sen. prefix
                        // used in the ASN query.
                        ldtobject.sensor_use = byte.Parse(sensor_use);
                    }
                    string flame_thresh = row[23];
                    if (flame_thresh != null && !flame_thresh.Trim().Equals(""))
                    {
                        ldtobject.flame_thresh = byte.Parse(flame_thresh);
                    }
                    string flame_keep_thresh = row[24];
                    if (flame_keep_thresh != null && !flame_keep_thresh.Trim().Equals(""))
                    {
                        ldtobject.flame_keep_thresh = byte.Parse(flame_keep_thresh);
                    }
                    string smoke_thresh = row[25];
                    if (smoke_thresh != null && !smoke_thresh.Trim().Equals(""))
                    {
                        ldtobject.smoke_thresh = byte.Parse(smoke_thresh);
                    }
                    string temper_thresh = row[26];
                    if (temper_thresh != null && !temper_thresh.Trim().Equals(""))
                    {
                        ldtobject.temper_thresh = byte.Parse(temper_thresh);
                    }
                    string difftemper_thresh = row[27];
                    if (difftemper_thresh != null && !difftemper_thresh.Trim().Equals(""))
                    {
                        ldtobject.difftemper_thresh = byte.Parse(difftemper_thresh);
                    }
                    string lsnl_model = row[28];
                    if (lsnl_model != null && !lsnl_model.Trim().Equals(""))
                    {
                        ldtobject.lsnl_model = byte.Parse(lsnl_model);
                    }
                    string lsnl_24v_status = row[29];
                    if (lsnl_24v_status != null && !lsnl_24v_status.Trim().Equals(""))
                    {
                        ldtobject.lsnl_24v_status = byte.Parse(lsnl_24v_status);
                    }
                    string lsnl_24v_value = row[30];
                    if (lsnl_24v_value != null && !lsnl_24v_value.Trim().Equals(""))
                    {
                        // double.Parse turns '24.1' into 24.1 under a culture whose decimal
                        // separator is '.'.
                        ldtobject.lsnl_24v_value = double.Parse(lsnl_24v_value);
                    }
                    string lsnl_sen_adc = row[31];
                    if (lsnl_sen_adc != null && !lsnl_sen_adc.Trim().Equals(""))
                    {
                        // The ADC and range values must fit in 0 to 65535, or ushort.Parse throws.
                        ldtobject.lsnl_sen_adc = ushort.Parse(lsnl_sen_adc);
                    }
                    string lsnl_24v_adc = row[32];
                    if (lsnl_24v_adc != null && !lsnl_24v_adc.Trim().Equals(""))
                    {
                        ldtobject.lsnl_24v_adc = ushort.Parse(lsnl_24v_adc);
                    }
                    string lsnl_sen_ran_h = row[33];
                    if (lsnl_sen_ran_h != null && !lsnl_sen_ran_h.Trim().Equals(""))
                    {
                        ldtobject.lsnl_sen_ran_h = ushort.Parse(lsnl_sen_ran_h);
                    }
                    string lsnl_sen_ran_l = row[34];
                    if (lsnl_sen_ran_l != null && !lsnl_sen_ran_l.Trim().Equals(""))
                    {
                        ldtobject.lsnl_sen_ran_l = ushort.Parse(lsnl_sen_ran_l);
                    }
                    string lsnl_24v_ran_h = row[35];
                    if (lsnl_24v_ran_h != null && !lsnl_24v_ran_h.Trim().Equals(""))
                    {
                        ldtobject.lsnl_24v_ran_h = ushort.Parse(lsnl_24v_ran_h);
                    }
                    string lsnl_24v_ran_l = row[36];
                    if (lsnl_24v_ran_l != null && !lsnl_24v_ran_l.Trim().Equals(""))
                    {
                        ldtobject.lsnl_24v_ran_l = ushort.Parse(lsnl_24v_ran_l);
                    }
                    string lsnl_range_over = row[37];
                    if (lsnl_range_over != null && !lsnl_range_over.Trim().Equals(""))
                    {
                        ldtobject.lsnl_range_over = byte.Parse(lsnl_range_over);
                    }
                    string low_battery_filter = row[38];
                    if (low_battery_filter != null && !low_battery_filter.Trim().Equals(""))
                    {
                        ldtobject.low_battery_filter = Convert.ToInt32(low_battery_filter);
                    }
                    string low_battery_range = row[39];
                    if (low_battery_range != null && !low_battery_range.Trim().Equals(""))
                    {
                        ldtobject.low_battery_range = Convert.ToInt32(low_battery_range);
                    }
                    // This is the final column of the SELECT. control_status is not selected here,
                    // so there is no index 41 to read.
                    ldtobject.low_battery_alarm = Convert.ToInt32(row[40]);
                    objList.Add(ldtobject);
                }
            }
            // The list contains LSN sensors only; callers wanting both families call both list
            // methods.
            return objList;
        }
        /// <summary>
        /// Looks up one tag by mac in ds_tag and maps it to a TagNormalLogDataObject, or returns
        /// null when no row matches.
        /// </summary>
        public async Task<TagNormalLogDataObject> GetTagDataAsync(uint mac)
        {
            // The mac is written in as decimal text, so mac 1234 gives 'WHERE mac = 1234;'. Ten
            // columns are selected, indices 0 to 9.
            string query = new System.Text.StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("    mac, type, recv_date, accel, name, ")
                .AppendLine("    temper, location_mac, user_part, user_name, bat ")
                .AppendLine("FROM ds_tag ")
                .Append("WHERE mac = ")
                .Append(mac)
                .Append(";")
                .ToString();

            var result = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            // Stays null when the result has no rows, which is how a caller can tell that the tag
            // was not found.
            TagNormalLogDataObject ldtobject = null;
            // If more than one row comes back, each pass replaces the object, so the last row
            // wins.
            foreach (var row in result)
            {
                ldtobject = new TagNormalLogDataObject();
                // Unlike in the sensor methods, no cell here is guarded. Convert.ToInt32 maps a
                // null cell to 0 but throws on blank or non-numeric text, and a value above
                // 2147483647 overflows.
                ldtobject.mac = Convert.ToInt32(row[0]);
                // tag_type is 0 only when the type text equals the fixed literal exactly; any
                // other value, including null, gives 1.
                ldtobject.tag_type = (row[1] == "신분증 태그") ? 0 : 1;
                // accel is read from index 3 and temper from index 5, matching their positions in
                // the SELECT list.
                ldtobject.accel = Convert.ToInt32(row[3]);
                ldtobject.temper = Convert.ToInt32(row[5]);
                // location_mac stays a string. user_part and user_name at indices 7 and 8 land in
                // mapping_user_dept and mapping_user_name.
                ldtobject.location_mac = row[6];
                ldtobject.mapping_user_dept = row[7];
                ldtobject.mapping_user_name = row[8];
                // bat uses the same unguarded conversion, so a null battery cell becomes 0.
                ldtobject.bat = Convert.ToInt32(row[9]);
            }
            return ldtobject;
        }
        /// <summary>
        /// Returns every ds_asn403 row on the floor as a SOLDERAAdditionDeviceDataObject. The
        /// element type allows null, but only constructed objects are ever added.
        /// </summary>
        public async Task<List<SOLDERAAdditionDeviceDataObject?>> GetAdditionNodeDataListAsync(int FloorDataObjectID)
        {
            // Selects 28 columns, indices 0 to 27, in an order that differs from the sensor
            // queries: name, recv_date, update_date and ver come right after create_date, and
            // floor_id follows at index 7.
            string query = new System.Text.StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("    mac, type, create_date, name, recv_date, ")
                .AppendLine("    update_date, ver, floor_id, x_pos, y_pos, ")
                .AppendLine("    code, status, bat, rssi, mode, ")
                .AppendLine("    gwmac, seq_start, seq_current, seq_recv_num, temper_threshold, ")
                .AppendLine("    temper_set, temper_value, tic_alarm, tic_temper_value, tic_target_temper, ")
                .AppendLine("    tic_heating, pm_status, pm_value ")
                .AppendLine("FROM ds_asn403 ")
                .Append(" WHERE floor_id = ")
                .Append(FloorDataObjectID)
                .Append(";")
                .ToString();
            // As in the sensor methods, any parse failure below ends the whole call, so one bad
            // row means no list is returned.
            var result = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            var objList = new List<SOLDERAAdditionDeviceDataObject?>();
            foreach (var row in result)
            {
                var mac = row[0];
                var type = row[1];
                var create_date = row[2];
                // A row missing mac, type or create_date is skipped; a blank mac is not caught and
                // throws in uint.Parse.
                if (mac != null && type != null && create_date != null)
                {
                    var ldtobject = new SOLDERAAdditionDeviceDataObject(
                        uint.Parse(mac),
                        type,
                        create_date
                    );
                    // The four text columns are copied as they are, including null.
                    ldtobject.name = row[3];
                    ldtobject.recv_date = row[4];
                    ldtobject.update_date = row[5];
                    ldtobject.ver = row[6];
                    string floor_id = row[7];
                    // string.IsNullOrWhiteSpace applies the same test as the null-and-Trim check
                    // in the sensor methods: null, '' and '   ' all skip the assignment.
                    if (!string.IsNullOrWhiteSpace(floor_id)) 
                    {
                        ldtobject.floor_id = Int32.Parse(floor_id);
                    }
                    string x_pos = row[8];
                    if (!string.IsNullOrWhiteSpace(x_pos))
                    {
                        ldtobject.x_pos = Convert.ToDouble(x_pos);
                    }
                    string y_pos = row[9];
                    if (!string.IsNullOrWhiteSpace(y_pos))
                    {
                        ldtobject.y_pos = Convert.ToDouble(y_pos);
                    }
                    string code = row[10];
                    if (!string.IsNullOrWhiteSpace(code))
                    {
                        // code, status, bat and rssi must each be between 0 and 255.
                        ldtobject.code = Convert.ToByte(code);
                    }
                    string status = row[11];
                    if (!string.IsNullOrWhiteSpace(status))
                    {
                        ldtobject.status = Convert.ToByte(status);
                    }
                    string bat = row[12];
                    if (!string.IsNullOrWhiteSpace(bat))
                    {
                        ldtobject.bat = Convert.ToByte(bat);
                    }
                    string rssi = row[13];
                    if (!string.IsNullOrWhiteSpace(rssi))
                    {
                        ldtobject.rssi = Convert.ToByte(rssi);
                    }
                    string mode = row[14];
                    if (!string.IsNullOrWhiteSpace(mode))
                    {
                        ldtobject.mode = byte.Parse(mode);
                    }
                    string gwmac = row[15];
                    if (!string.IsNullOrWhiteSpace(gwmac))
                    {
                        // gwmac must be decimal text within the uint range.
                        ldtobject.gwmac = uint.Parse(gwmac);
                    }
                    string seq_start = row[16];
                    if (!string.IsNullOrWhiteSpace(seq_start))
                    {
                        ldtobject.seq_start = long.Parse(seq_start);
                    }
                    string seq_current = row[17];
                    if (!string.IsNullOrWhiteSpace(seq_current))
                    {
                        ldtobject.seq_current = long.Parse(seq_current);
                    }
                    string seq_recv_num = row[18];
                    if (!string.IsNullOrWhiteSpace(seq_recv_num))
                    {
                        ldtobject.seq_recv_num = long.Parse(seq_recv_num);
                    }
                    string temper_threshold = row[19];
                    if (!string.IsNullOrWhiteSpace(temper_threshold))
                    {
                        // temper_threshold, temper_set and temper_value use Int32.Parse, so
                        // negative text such as '-3' works, but a decimal such as '21.5' throws
                        // FormatException.
                        ldtobject.temper_threshold = Int32.Parse(temper_threshold);
                    }
                    string temper_set = row[20];
                    if (!string.IsNullOrWhiteSpace(temper_set))
                    {
                        ldtobject.temper_set = Int32.Parse(temper_set);
                    }
                    string temper_value = row[21];
                    if (!string.IsNullOrWhiteSpace(temper_value))
                    {
                        ldtobject.temper_value = Int32.Parse(temper_value);
                    }
                    string tic_alarm = row[22];
                    if (!string.IsNullOrWhiteSpace(tic_alarm))
                    {
                        ldtobject.tic_alarm = byte.Parse(tic_alarm);
                    }
                    string tic_temper_value = row[23];
                    if (!string.IsNullOrWhiteSpace(tic_temper_value))
                    {
                        // tic_temper_value and tic_target_temper are doubles, so fractional
                        // readings such as '21.5' are kept, subject to the culture's decimal
                        // separator.
                        ldtobject.tic_temper_value = double.Parse(tic_temper_value);
                    }
                    string tic_target_temper = row[24];
                    if (!string.IsNullOrWhiteSpace(tic_target_temper))
                    {
                        ldtobject.tic_target_temper = double.Parse(tic_target_temper);
                    }
                    string tic_heating = row[25];
                    if (!string.IsNullOrWhiteSpace(tic_heating))
                    {
                        // tic_heating is an int, unlike tic_alarm above it, which must fit in a
                        // byte.
                        ldtobject.tic_heating = Int32.Parse(tic_heating);
                    }
                    string pm_status = row[26];
                    if (!string.IsNullOrWhiteSpace(pm_status))
                    {
                        // pm_status and pm_value must both be between 0 and 255.
                        ldtobject.pm_status = byte.Parse(pm_status);
                    }
                    string pm_value = row[27];
                    if (!string.IsNullOrWhiteSpace(pm_value))
                    {
                        ldtobject.pm_value = byte.Parse(pm_value);
                    }
                    objList.Add(ldtobject);
                }
            }
            // The result is empty when the floor has no ds_asn403 rows.
            return objList;
        }
        /// <summary>
        /// Fetches one ds_asn403 device by floor and mac. Returns null when no row matches or when
        /// the matching row lacks type or create_date.
        /// </summary>
        public async Task<SOLDERAAdditionDeviceDataObject?> GetAdditionNodeDataAsync(int FloorDataObjectID, uint mac)
        {
            // Uses the same 28-column SELECT as the list method, narrowed by both floor_id and
            // mac, so a device on another floor is not found even when its mac exists.
            string query = new System.Text.StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("    mac, type, create_date, name, recv_date, ")
                .AppendLine("    update_date, ver, floor_id, x_pos, y_pos, ")
                .AppendLine("    code, status, bat, rssi, mode, ")
                .AppendLine("    gwmac, seq_start, seq_current, seq_recv_num, temper_threshold, ")
                .AppendLine("    temper_set, temper_value, tic_alarm, tic_temper_value, tic_target_temper, ")
                .AppendLine("    tic_heating, pm_status, pm_value ")
                .AppendLine("FROM ds_asn403 ")
                .Append(" WHERE floor_id = ")
                .Append(FloorDataObjectID)
                .Append(" AND mac = ")
                .Append(mac)
                .Append(";")
                .ToString();
            var result = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            // Stays null unless some row passes the null check below.
            SOLDERAAdditionDeviceDataObject? ldtobject = null;
            foreach (var row in result)
            {
                var mac2 = row[0];
                var type = row[1];
                var create_date = row[2];
                // mac2 is only checked for null. The object is built from the mac argument instead
                // of by parsing row[0], so that cell never reaches uint.Parse.
                if (mac2 != null && type != null && create_date != null)
                {
                    // With several matching rows, each one replaces the previous object, leaving
                    // the final row's values.
                    ldtobject = new SOLDERAAdditionDeviceDataObject(
                        mac,
                        type,
                        create_date
                    );
                    ldtobject.name = row[3];
                    ldtobject.recv_date = row[4];
                    ldtobject.update_date = row[5];
                    ldtobject.ver = row[6];
                    string floor_id = row[7];
                    // The optional columns follow the same guards and numeric types as in
                    // GetAdditionNodeDataListAsync, so the same parse failures apply.
                    if (!string.IsNullOrWhiteSpace(floor_id))
                    {
                        ldtobject.floor_id = Int32.Parse(floor_id);
                    }
                    string x_pos = row[8];
                    if (!string.IsNullOrWhiteSpace(x_pos))
                    {
                        ldtobject.x_pos = Convert.ToDouble(x_pos);
                    }
                    string y_pos = row[9];
                    if (!string.IsNullOrWhiteSpace(y_pos))
                    {
                        ldtobject.y_pos = Convert.ToDouble(y_pos);
                    }
                    string code = row[10];
                    if (!string.IsNullOrWhiteSpace(code))
                    {
                        ldtobject.code = Convert.ToByte(code);
                    }
                    string status = row[11];
                    if (!string.IsNullOrWhiteSpace(status))
                    {
                        ldtobject.status = Convert.ToByte(status);
                    }
                    string bat = row[12];
                    if (!string.IsNullOrWhiteSpace(bat))
                    {
                        ldtobject.bat = Convert.ToByte(bat);
                    }
                    string rssi = row[13];
                    if (!string.IsNullOrWhiteSpace(rssi))
                    {
                        ldtobject.rssi = Convert.ToByte(rssi);
                    }
                    string mode = row[14];
                    if (!string.IsNullOrWhiteSpace(mode))
                    {
                        ldtobject.mode = byte.Parse(mode);
                    }
                    string gwmac = row[15];
                    if (!string.IsNullOrWhiteSpace(gwmac))
                    {
                        ldtobject.gwmac = uint.Parse(gwmac);
                    }
                    string seq_start = row[16];
                    if (!string.IsNullOrWhiteSpace(seq_start))
                    {
                        ldtobject.seq_start = long.Parse(seq_start);
                    }
                    string seq_current = row[17];
                    if (!string.IsNullOrWhiteSpace(seq_current))
                    {
                        ldtobject.seq_current = long.Parse(seq_current);
                    }
                    string seq_recv_num = row[18];
                    if (!string.IsNullOrWhiteSpace(seq_recv_num))
                    {
                        ldtobject.seq_recv_num = long.Parse(seq_recv_num);
                    }
                    string temper_threshold = row[19];
                    if (!string.IsNullOrWhiteSpace(temper_threshold))
                    {
                        ldtobject.temper_threshold = Int32.Parse(temper_threshold);
                    }
                    string temper_set = row[20];
                    if (!string.IsNullOrWhiteSpace(temper_set))
                    {
                        ldtobject.temper_set = Int32.Parse(temper_set);
                    }
                    string temper_value = row[21];
                    if (!string.IsNullOrWhiteSpace(temper_value))
                    {
                        ldtobject.temper_value = Int32.Parse(temper_value);
                    }
                    string tic_alarm = row[22];
                    if (!string.IsNullOrWhiteSpace(tic_alarm))
                    {
                        ldtobject.tic_alarm = byte.Parse(tic_alarm);
                    }
                    string tic_temper_value = row[23];
                    if (!string.IsNullOrWhiteSpace(tic_temper_value))
                    {
                        ldtobject.tic_temper_value = double.Parse(tic_temper_value);
                    }
                    string tic_target_temper = row[24];
                    if (!string.IsNullOrWhiteSpace(tic_target_temper))
                    {
                        ldtobject.tic_target_temper = double.Parse(tic_target_temper);
                    }
                    string tic_heating = row[25];
                    if (!string.IsNullOrWhiteSpace(tic_heating))
                    {
                        ldtobject.tic_heating = Int32.Parse(tic_heating);
                    }
                    string pm_status = row[26];
                    if (!string.IsNullOrWhiteSpace(pm_status))
                    {
                        ldtobject.pm_status = byte.Parse(pm_status);
                    }
                    string pm_value = row[27];
                    if (!string.IsNullOrWhiteSpace(pm_value))
                    {
                        ldtobject.pm_value = byte.Parse(pm_value);
                    }
                }
            }
            // Returns null for no match; otherwise the object from the last accepted row.
            return ldtobject;
        }
        /// <summary>
        /// Maps each mac with an unconfirmed alarm on the given floor to that alarm's code.
        /// </summary>
        public async Task<Dictionary<uint, byte>> GetAlarmMacDicAsync(int floorDataObject_id)
        {
            // The inner joins through ds_floor, ds_building and ds_site count an alarm only if its
            // sensor's floor links all the way up to a site. confirm_date IS NULL keeps only
            // alarms that have not been confirmed.
            string query = new System.Text.StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("DSALARM.mac, DSALARM.code FROM ds_alarm DSALARM ")
                .AppendLine(" JOIN ds_sensor DSSENSOR ON DSALARM.mac = DSSENSOR.mac ")
                .AppendLine(" JOIN ds_floor DSFLOOR ON DSSENSOR.floor_id = DSFLOOR.floor_id ")
                .AppendLine(" JOIN ds_building DSBUILDING ON DSFLOOR.building_id = DSBUILDING.building_id ")
                .AppendLine(" JOIN ds_site DSSITE ON DSBUILDING.site_id = DSSITE.site_id ")
                .Append(" WHERE DSALARM.confirm_date is NULL AND DSSENSOR.floor_id = ")
                .Append(floorDataObject_id)
                .Append(";")
                .ToString();
            // Each row holds the alarm's mac at index 0 and its code at index 1.
            var result = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            Dictionary<uint, byte> alarmMacList = new Dictionary<uint, byte>();
            foreach (var row in result)
            {
                // Rows with a null or blank mac or code are skipped without error.
                var mac = row[0]; if (mac != null && !mac.Trim().Equals(""))
                {
                    var code = row[1];
                    if (code != null && !code.Trim().Equals(""))
                    {
                        // Both parses can still throw: a mac outside 0 to 4294967295 or a code
                        // outside 0 to 255 fails the whole call.
                        uint _mac = uint.Parse(mac);
                        // When one sensor has several unconfirmed alarms, each later row
                        // overwrites the earlier code. With no ORDER BY, which row comes last is
                        // up to the database. Example: rows (7, 2) then (7, 5) leave {7: 5}.
                        if (alarmMacList.ContainsKey(_mac))
                        {
                            alarmMacList[_mac] = Byte.Parse(code);
                        }
                        else
                        {
                            alarmMacList.Add(_mac, Byte.Parse(code));
                        }
                    }
                }
            }
            // The dictionary is empty when the floor has no open alarms.
            return alarmMacList;
        }
    }
}
