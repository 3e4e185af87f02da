/*
 * Builds PostgreSQL SELECT statements as text for device, alarm, schedule, control, user, tag and
 * visitor logs, runs each through SOLDERAQueryClient.Instance.TrySelectQuery, and maps the
 * returned rows of string columns into view objects. Each log kind has a count method that reads
 * the first cell of the first row, and list methods that share its WHERE clause and add ORDER BY
 * plus, in most cases only when type is 1, OFFSET and LIMIT. A caller pairs a count with a list to
 * size and fill one page. Filter values are written straight into the SQL text, and free text
 * passes through EscapeSqlLiteral, which doubles single quotes. Most list methods number their
 * rows from the page number so the display index continues across pages, and no state is kept
 * between calls.
 */
using BraveTor.Connections;
using BraveTor.Models;
using System.Collections.ObjectModel;
using System.Text;

namespace BraveTor.DataBaseQueryBuilding
{
    /// <summary>
    /// Declares no fields. Every method creates its own StringBuilder and result collection, so
    /// calls share nothing except the static query client instance.
    /// </summary>
    internal class SelectLogQuery_Postgre
    {
        #region Device History Log
        #region RealTime History Log
        #region ASN-400M Log
        /// <summary>
        /// Counts ds_log_asn rows with the same date, location, MAC-or-name and status filters as
        /// GetASNLogDataAsync, so the total and the rows shown agree when both get equal arguments.
        /// </summary>
        public async Task<long> GetASNLogDataAsyncCnt(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, bool status,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            // The time part is written as fixed zeros, so the window starts at midnight of
            // startDate whatever time of day the DateTime carries.
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            // Stepping to the next day and comparing with a strict less-than makes the whole end
            // day inclusive. An end date of day D gives the bound of midnight opening D+1, so a
            // row stamped 23:59:59.999 on D is still counted.
            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            StringBuilder query = new StringBuilder();
            // The left outer join to ds_view_floor supplies the site, building, floor and name
            // columns. Any filter on a B column drops log rows whose mac has no row in the view,
            // because a NULL B value fails the comparison.
            query.Append("SELECT COUNT(*) AS ret FROM ds_log_asn A ")
                .AppendLine("left outer join ds_view_floor B on A.mac = B.mac ")
                .Append("WHERE recv_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND recv_date < '")
                .Append(strEndDate + "' ");

            // Each location filter is independent and additive. Passing site, building and floor
            // together ANDs all three ids, and a null object leaves that level unfiltered.
            if (searchSite != null)
            {
                // The id is quoted, so PostgreSQL takes it as an untyped literal and coerces it to
                // the column's type before comparing.
                query.Append($" AND B.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND B.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND B.floor_id = '{searchFloor.id}' ");
            }

            // Null, empty or whitespace-only search text applies no MAC or name filter at all.
            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                // long.TryParse with default styles accepts surrounding blanks and a leading sign.
                // Text such as 12345 or -7 takes the MAC route, while 12a takes the name route.
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    // The caller's text, not the parsed mac value, goes into the SQL unquoted.
                    // Because it parsed as a long, it can hold only digits, an optional sign and
                    // surrounding blanks.
                    query.Append($" AND A.mac = {mac_and_name} ");
                }
                else
                {
                    // A name search is an exact equality on the view's name column, so partial
                    // names do not match. Any quotes inside the name are doubled first.
                    query.Append($" AND B.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            // strDateNow is an extra upper bound in the caller's own text format. With it set, the
            // effective end is whichever of strEndDate and strDateNow is earlier. An empty or null
            // value skips this bound.
            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" and recv_date < '" + strDateNow + "' ");
            }

            // When status is true, only rows with status 1 are kept. False applies no status
            // filter; it does not select the other statuses.
            if (status)
            {
                query.Append(" AND status = 1 ");
            }

            string mquery = query.ToString();
            // The result is read as rows of string columns. For COUNT(*) it holds a single row
            // with a single column.
            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            // Convert.ToInt32 parses the count text and throws OverflowException above
            // int.MaxValue, even though the method returns long. Indexing box[0][0] assumes at
            // least one row came back.
            return Convert.ToInt32(box[0][0]);
        }

        /// <summary>
        /// Builds the ASN list query with the filters of GetASNLogDataAsyncCnt, adds ordering and
        /// optional paging, then turns each usable row into an ASNLogDataObject. Rows that fail the
        /// key checks are skipped silently, so the collection can be shorter than the page size.
        /// </summary>
        public async Task<ObservableCollection<ASNLogDataObject>?> GetASNLogDataAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, int type, bool status, string sortQuery,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            StringBuilder query = new StringBuilder();
            // The column order here fixes the item indexes read below: log_id is 0 and B.name is
            // 18. Adding or moving a column means renumbering every item[...] read in the loop.
            query.AppendLine("SELECT ")
                .AppendLine("   log_id, A.mac, gwmac, recv_date, flame, ")
                .AppendLine("   smoke, temper, bat, rssi, seq_current, ")
                .AppendLine("   code, status, sensor_use, flame_thresh, flame_keep_thresh, ")
                .AppendLine("   smoke_thresh, temper_thresh, difftemper_thresh, B.name")
                .AppendLine("FROM ds_log_asn A ")
                .AppendLine("left outer join ds_view_floor B on A.mac = B.mac ")
                .Append("WHERE recv_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND recv_date < '")
                .Append(strEndDate + "' ");

            if (searchSite != null)
            {
                query.Append($" AND B.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND B.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND B.floor_id = '{searchFloor.id}' ");
            }

            // This MAC-or-name split must stay identical to the one in the count query. If they
            // differ, the page totals drift from the rows actually shown.
            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    query.Append($" AND A.mac = {mac_and_name} ");
                }
                else
                {
                    query.Append($" AND B.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND recv_date < '" + strDateNow + "' ");
            }

            if (status)
            {
                query.Append(" AND status = 1 ");
            }

            // sortQuery is spliced in front of the fixed tiebreak, so it must be empty or end with
            // a comma. For example, "recv_date asc," gives ORDER BY recv_date asc, log_id desc,
            // and an empty value orders by newest log_id first.
            query.Append(" ORDER BY " + sortQuery + " log_id desc ");

            // Only type 1 pages the result; any other value returns every matching row in one
            // call.
            if (type == 1)
            {
                // currentPage is 1-based. Page 3 with pageLow 30 gives OFFSET 60 LIMIT 30, which
                // are rows 61 to 90. Page 0 would give a negative OFFSET, which PostgreSQL
                // rejects.
                int startnum = (currentPage - 1) * pageLow;
                query.Append("OFFSET " + startnum.ToString() + " LIMIT " + pageLow.ToString() + "; ");
            }

            string mquery = query.ToString();
            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            // An empty result gives an empty collection rather than null.
            ObservableCollection<ASNLogDataObject> re = new ObservableCollection<ASNLogDataObject>();

            foreach (var item in box)
            {
                string log_id = item[0];
                string mac_2 = item[1];
                string gwmac = item[2];

                string recv_2 = "";

                var value_recv_date = item[3];
                DateTime parsedRecvDate;
                // TryParse reads the timestamp text using the current culture. If it fails, recv_2
                // stays empty and the row is skipped by the check below.
                if (value_recv_date != null && DateTime.TryParse(value_recv_date, out parsedRecvDate))
                {
                    // Re-formatting normalises each timestamp to text with millisecond precision.
                    // The fff specifier truncates rather than rounds, so finer digits are dropped.
                    recv_2 = parsedRecvDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }


                // A row becomes an object only when log_id and gwmac are present and the date
                // parsed. uint.Parse on mac and gwmac then requires values from 0 to 4294967295;
                // anything else throws and aborts the whole list.
                if (log_id != null && recv_2 != null && gwmac != null && !recv_2.Trim().Equals(""))
                {
                    int data_log_id = int.Parse(log_id);
                    uint data_mac = uint.Parse(mac_2);
                    uint data_gwmac = uint.Parse(gwmac);
                    ASNLogDataObject filedata = new ASNLogDataObject(data_log_id, data_mac, data_gwmac, recv_2);

                    // The display number continues across pages in steps of 30, whatever pageLow
                    // is. On page 2, the third kept row gets 30 + 2 + 1 = 33. A currentPage below
                    // 1 makes the sum negative, and Convert.ToUInt32 then throws
                    // OverflowException.
                    filedata.Count = Convert.ToUInt32((currentPage * 30 - 30) + re.Count) + 1;

                    string flame = item[4];
                    // Null or blank columns leave the object's default value in place instead of
                    // failing the parse.
                    if (flame != null && !flame.Trim().Equals(""))
                    {
                        // Convert.ToByte accepts 0 to 255. Negative or larger text throws
                        // OverflowException, and non-numeric text throws FormatException.
                        filedata.flame = Convert.ToByte(flame);
                    }

                    string smoke = item[5];
                    if (smoke != null && !smoke.Trim().Equals(""))
                    {
                        filedata.smoke = Convert.ToByte(smoke);
                    }

                    string temper = item[6];
                    if (temper != null && !temper.Trim().Equals(""))
                    {
                        // temper is the one measurement here parsed to int, so negative readings
                        // are accepted where the byte fields would throw.
                        filedata.temper = Convert.ToInt32(temper);
                    }

                    string bat = item[7];
                    if (bat != null && !bat.Trim().Equals(""))
                    {
                        filedata.bat = Convert.ToByte(bat);
                    }

                    string rssi = item[8];
                    if (rssi != null && !rssi.Trim().Equals(""))
                    {
                        filedata.rssi = Convert.ToByte(rssi);
                    }

                    string seq_current = item[9];
                    if (seq_current != null && !seq_current.Trim().Equals(""))
                    {
                        // seq_current uses long.Parse, so values beyond the 32-bit range are kept.
                        filedata.seq_current = long.Parse(seq_current);
                    }

                    string code = item[10];
                    if (code != null && !code.Trim().Equals(""))
                    {
                        // byte.Parse and Convert.ToByte behave alike for non-null text: both throw
                        // on values outside 0 to 255.
                        filedata.code = byte.Parse(code);
                    }

                    string status_databox = item[11];
                    if (status_databox != null && !status_databox.Trim().Equals(""))
                    {
                        filedata.status = byte.Parse(status_databox);
                    }

                    string sensor_use = item[12];
                    if (sensor_use != null && !sensor_use.Trim().Equals(""))
                    {
                        filedata.sensor_use = Convert.ToByte(sensor_use);
                    }

                    string flame_thresh = item[13];
                    if (flame_thresh != null && !flame_thresh.Trim().Equals(""))
                    {
                        filedata.flame_thresh = Convert.ToByte(flame_thresh);
                    }

                    string flame_keep_thresh = item[14];
                    if (flame_keep_thresh != null && !flame_keep_thresh.Trim().Equals(""))
                    {
                        filedata.flame_keep_thresh = Convert.ToByte(flame_keep_thresh);
                    }

                    string smoke_thresh = item[15];
                    if (smoke_thresh != null && !smoke_thresh.Trim().Equals(""))
                    {
                        filedata.smoke_thresh = Convert.ToByte(smoke_thresh);
                    }

                    string temper_thresh = item[16];
                    if (temper_thresh != null && !temper_thresh.Trim().Equals(""))
                    {
                        filedata.temper_thresh = Convert.ToByte(temper_thresh);
                    }

                    string difftemper_thresh = item[17];
                    if (difftemper_thresh != null && !difftemper_thresh.Trim().Equals(""))
                    {
                        filedata.difftemper_thresh = Convert.ToByte(difftemper_thresh);
                    }

                    // device_name comes from the joined view. It may be null when the view has no
                    // row for this mac.
                    filedata.device_name = item[18];
                    re.Add(filedata);
                }
            }

            return re;
        }
        #endregion

        #region LSN-40xL Log
        /// <summary>
        /// Counts ds_log_lsn rows with the same filters as GetLSNLogDataAsync. Apart from the
        /// table, it matches the ASN counting scheme clause for clause.
        /// </summary>
        public async Task<long> GetLSNLogDataAsyncCnt(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, bool status,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            StringBuilder query = new StringBuilder();
            // The table alias A is shared with the list query, so the two WHERE texts can be
            // compared line for line when one is changed.
            query.Append("SELECT COUNT(*) AS ret FROM ds_log_lsn A ")
                .AppendLine("left outer join ds_view_floor B on A.mac = B.mac ")
                .Append("WHERE recv_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND recv_date < '")
                .Append(strEndDate + "' ");

            if (searchSite != null)
            {
                query.Append($" AND B.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND B.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND B.floor_id = '{searchFloor.id}' ");
            }

            // Numeric search text filters on the log's own mac column. That condition does not
            // depend on the view, so it still matches logs whose mac has no row in the view.
            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    query.Append($" AND A.mac = {mac_and_name} ");
                }
                else
                {
                    query.Append($" AND B.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            if (!string.IsNullOrEmpty(strDateNow))
            {
                // Lower-case 'and' is the same keyword to SQL. This bound has the same effect as
                // the list query's upper-case one.
                query.Append(" and recv_date < '" + strDateNow + "' ");
            }

            if (status)
            {
                query.Append(" AND status = 1 ");
            }

            string mquery = query.ToString();
            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            // The first cell is parsed the same way as in the ASN count, with the same int range
            // limit.
            return Convert.ToInt32(box[0][0]);
        }

        /// <summary>
        /// Lists LSN log rows. B.type sits at index 2 of the select, which shifts gwmac and every
        /// later field by one compared with the ASN list.
        /// </summary>
        public async Task<ObservableCollection<LSNLogDataObject>?> GetLSNLogDataAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, int type, bool status, string sortQuery,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            StringBuilder query = new StringBuilder();
            // Column indexes run from log_id at 0 to B.name at 23. B.type comes from the view and
            // is copied as raw text, so it is null for macs the view lacks.
            query.AppendLine("SELECT ")
                .AppendLine("   log_id, A.mac, B.type, gwmac, recv_date, flame, ")
                .AppendLine("   smoke, temper, bat, rssi, seq_current, ")
                .AppendLine("   code, status, lsnl_model, lsnl_24v_status, lsnl_24v_value, ")
                .AppendLine("   lsnl_sen_adc, lsnl_24v_adc, lsnl_sen_ran_h, lsnl_sen_ran_l, lsnl_24v_ran_h, ")
                .AppendLine("   lsnl_24v_ran_l, lsnl_range_over, B.name ")
                .AppendLine("FROM ds_log_lsn A ")
                .AppendLine("left outer join ds_view_floor B on A.mac = B.mac ")
                .Append("WHERE recv_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND recv_date < '")
                .Append(strEndDate + "' ");

            if (searchSite != null)
            {
                query.Append($" AND B.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND B.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND B.floor_id = '{searchFloor.id}' ");
            }

            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    query.Append($" AND A.mac = {mac_and_name} ");
                }
                else
                {
                    query.Append($" AND B.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND recv_date < '" + strDateNow + "' ");
            }

            if (status)
            {
                query.Append(" AND status = 1 ");
            }

            // Ordering uses the same sortQuery-then-log_id pattern as the ASN list, so sortQuery
            // must again be empty or end with a comma.
            query.Append(" ORDER BY " + sortQuery + " log_id desc ");

            if (type == 1)
            {
                // For example, page 1 with pageLow 50 gives OFFSET 0 LIMIT 50.
                int startnum = (currentPage - 1) * pageLow;
                query.Append("OFFSET " + startnum.ToString() + " LIMIT " + pageLow.ToString() + "; ");
            }

            string mquery = query.ToString();
            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            ObservableCollection<LSNLogDataObject> re = new ObservableCollection<LSNLogDataObject>();

            foreach (var item in box)
            {
                string log_id = item[0];
                string mac_2 = item[1];
                // gwmac is read from column 3 here, because B.type occupies column 2.
                string gwmac = item[3];

                string recv_2 = "";

                var value_recv_date = item[4];
                DateTime parsedRecvDate;
                // An unparsable recv_date leaves recv_2 empty, and the row is then dropped by the
                // check below.
                if (value_recv_date != null && DateTime.TryParse(value_recv_date, out parsedRecvDate))
                {
                    recv_2 = parsedRecvDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }

                // These are the same acceptance rules as the ASN list: log_id, gwmac and a parsed
                // date are required.
                if (log_id != null && recv_2 != null && gwmac != null && !recv_2.Trim().Equals(""))
                {
                    int data_log_id = int.Parse(log_id);
                    uint data_mac = uint.Parse(mac_2);
                    uint data_gwmac = uint.Parse(gwmac);
                    LSNLogDataObject filedata = new LSNLogDataObject(data_log_id, data_mac, data_gwmac, recv_2);

                    // The numbering is the same 30-per-page scheme as the ASN list, so the first
                    // kept row on page 1 is numbered 1.
                    filedata.Count = Convert.ToUInt32((currentPage * 30 - 30) + re.Count) + 1;
                    // type is stored unparsed, null included, unlike the numeric fields around it.
                    filedata.type = item[2];

                    string flame = item[5];
                    if (flame != null && !flame.Trim().Equals(""))
                    {
                        filedata.flame = Convert.ToByte(flame);
                    }

                    string smoke = item[6];
                    if (smoke != null && !smoke.Trim().Equals(""))
                    {
                        filedata.smoke = Convert.ToByte(smoke);
                    }

                    string temper = item[7];
                    if (temper != null && !temper.Trim().Equals(""))
                    {
                        filedata.temper = Convert.ToInt32(temper);
                    }

                    string bat = item[8];
                    if (bat != null && !bat.Trim().Equals(""))
                    {
                        filedata.bat = Convert.ToByte(bat);
                    }

                    string rssi = item[9];
                    if (rssi != null && !rssi.Trim().Equals(""))
                    {
                        filedata.rssi = Convert.ToByte(rssi);
                    }

                    string seq_current = item[10];
                    if (seq_current != null && !seq_current.Trim().Equals(""))
                    {
                        filedata.seq_current = long.Parse(seq_current);
                    }

                    string code = item[11];
                    if (code != null && !code.Trim().Equals(""))
                    {
                        filedata.code = byte.Parse(code);
                    }

                    string status_databox = item[12];
                    if (status_databox != null && !status_databox.Trim().Equals(""))
                    {
                        // status is parsed as long here, unlike the byte status of the ASN list,
                        // so values above 255 are accepted.
                        filedata.status = long.Parse(status_databox);
                    }

                    string lsnl_model = item[13];
                    if (lsnl_model != null && !lsnl_model.Trim().Equals(""))
                    {
                        filedata.lsnl_model = byte.Parse(lsnl_model);
                    }

                    // lsnl_24v_status is kept as raw text, including null; no blank check applies.
                    filedata.lsnl_24v_status = item[14];

                    string lsnl_24v_value = item[15];
                    if (lsnl_24v_value != null && !lsnl_24v_value.Trim().Equals(""))
                    {
                        // double.Parse reads with the current culture's number format, so the
                        // database text must use that culture's decimal separator to parse as
                        // intended.
                        filedata.lsnl_24v_value = double.Parse(lsnl_24v_value);
                    }

                    string lsnl_sen_adc = item[16];
                    if (lsnl_sen_adc != null && !lsnl_sen_adc.Trim().Equals(""))
                    {
                        // The ushort fields take 0 to 65535. Larger or negative text throws
                        // OverflowException and aborts the list.
                        filedata.lsnl_sen_adc = ushort.Parse(lsnl_sen_adc);
                    }

                    string lsnl_24v_adc = item[17];
                    if (lsnl_24v_adc != null && !lsnl_24v_adc.Trim().Equals(""))
                    {
                        filedata.lsnl_24v_adc = ushort.Parse(lsnl_24v_adc);
                    }

                    string lsnl_sen_ran_h = item[18];
                    if (lsnl_sen_ran_h != null && !lsnl_sen_ran_h.Trim().Equals(""))
                    {
                        filedata.lsnl_sen_ran_h = ushort.Parse(lsnl_sen_ran_h);
                    }

                    string lsnl_sen_ran_l = item[19];
                    if (lsnl_sen_ran_l != null && !lsnl_sen_ran_l.Trim().Equals(""))
                    {
                        filedata.lsnl_sen_ran_l = ushort.Parse(lsnl_sen_ran_l);
                    }

                    string lsnl_24v_ran_h = item[20];
                    if (lsnl_24v_ran_h != null && !lsnl_24v_ran_h.Trim().Equals(""))
                    {
                        filedata.lsnl_24v_ran_h = ushort.Parse(lsnl_24v_ran_h);
                    }

                    string lsnl_24v_ran_l = item[21];
                    if (lsnl_24v_ran_l != null && !lsnl_24v_ran_l.Trim().Equals(""))
                    {
                        filedata.lsnl_24v_ran_l = ushort.Parse(lsnl_24v_ran_l);
                    }

                    string lsnl_range_over = item[22];
                    if (lsnl_range_over != null && !lsnl_range_over.Trim().Equals(""))
                    {
                        // lsnl_range_over uses byte.Parse and so is limited to 0 to 255.
                        filedata.lsnl_range_over = byte.Parse(lsnl_range_over);
                    }

                    filedata.device_name = item[23];
                    re.Add(filedata);
                }
            }

            return re;
        }
        #endregion

        #region alarm log
        /// <summary>
        /// Counts ds_alarm_log rows of exactly one node_type inside the date window, using the same
        /// location and MAC-or-name filters as GetAlarmLogDataAsync.
        /// </summary>
        public async Task<long> GetAlarmLogDataAsyncCnt(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, int node_type,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            StringBuilder query = new StringBuilder();
            // Unlike the device logs, the upper bound here uses <=, so a row stamped exactly at
            // the midnight after endDate is also included. node_type is an int, so it is written
            // unquoted.
            query.AppendLine("SELECT ")
                .AppendLine("   count(*) ")
                .AppendLine("FROM ds_alarm_log A ")
                .AppendLine("left outer join ds_view_floor B on A.mac = B.mac ")
                .Append("WHERE insert_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND insert_date <= '")
                .Append(strEndDate + "' ")
                .Append(" AND A.type = " + node_type.ToString() + " ");

            if (searchSite != null)
            {
                query.Append($" AND B.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND B.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND B.floor_id = '{searchFloor.id}' ");
            }

            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    query.Append($" AND A.mac = {mac_and_name} ");
                }
                else
                {
                    query.Append($" AND B.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            // This bound, when given, applies on insert_date, the same column as the window.
            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" and insert_date < '" + strDateNow + "' ");
            }

            string mquery = query.ToString();
            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            // The count is read from the first cell; indexing assumes the query returned a row.
            return Convert.ToInt32(box[0][0]);
        }
        /// <summary>
        /// Returns alarm log rows of one node_type. The type argument chooses paging, while
        /// node_type selects the alarm type, so the two must not be confused.
        /// </summary>
        public async Task<ObservableCollection<AlarmLogDataObject>?> GetAlarmLogDataAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, int type, int node_type, string sortQuery,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            StringBuilder query = new StringBuilder();
            // Index map: log_id 0, alarm_id 1, A.mac 2, A.type 3, insert_date 4, measurements 5 to
            // 10, and B.name 11.
            query.AppendLine("SELECT ")
                .AppendLine("   log_id, alarm_id, A.mac, A.type, insert_date, ")
                .AppendLine("   flame, smoke, temper, bat, rssi, ")
                .AppendLine("   code, B.name ")
                .AppendLine("FROM ds_alarm_log A ")
                .AppendLine("left outer join ds_view_floor B on A.mac = B.mac ")
                .Append("WHERE insert_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND insert_date <= '")
                .Append(strEndDate + "' ")
                .Append(" AND A.type = " + node_type.ToString() + " ");

            if (searchSite != null)
            {
                query.Append($" AND B.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND B.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND B.floor_id = '{searchFloor.id}' ");
            }

            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    query.Append($" AND A.mac = {mac_and_name} ");
                }
                else
                {
                    query.Append($" AND B.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND insert_date < '" + strDateNow + "' ");
            }

            // The tiebreak is log_id desc, so rows with equal sortQuery keys show the newest log
            // first.
            query.Append(" ORDER BY " + sortQuery + " log_id desc ");

            if (type == 1)
            {
                int startnum = (currentPage - 1) * pageLow;
                query.Append("OFFSET " + startnum.ToString() + " LIMIT " + pageLow.ToString() + "; ");
            }

            string mquery = query.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            ObservableCollection<AlarmLogDataObject> re = new ObservableCollection<AlarmLogDataObject>();
            foreach (var item in box)
            {
                string log_id = item[0];
                string alarm_id = item[1];
                string mac = item[2];
                string type_2 = item[3];
                string recv_2 = "";

                var value_recv_date = item[4];
                DateTime parsedRecvDate;
                if (value_recv_date != null && DateTime.TryParse(value_recv_date, out parsedRecvDate))
                {
                    recv_2 = parsedRecvDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }

                // Here a row needs log_id, alarm_id and a parsed insert_date. mac and type_2 go
                // through Convert rather than Parse, which changes how nulls behave.
                if (log_id != null && alarm_id != null && recv_2 != null && !recv_2.Trim().Equals(""))
                {
                    int data_log_id = int.Parse(log_id);
                    int data_alarm_id = int.Parse(alarm_id);
                    // Convert.ToUInt32 on a null string returns 0, so a missing mac becomes 0
                    // instead of throwing.
                    uint data_mac = Convert.ToUInt32(mac);
                    // Likewise, Convert.ToByte on null gives 0, while a type above 255 throws
                    // OverflowException.
                    byte data_type = Convert.ToByte(type_2);
                    AlarmLogDataObject filedata = new AlarmLogDataObject(data_log_id, data_alarm_id, data_mac, data_type, recv_2);

                    // On page 1 the rows are numbered 1, 2, 3 and so on. Only kept rows advance
                    // re.Count, so skipped rows leave no gaps.
                    filedata.Count = Convert.ToUInt32((currentPage * 30 - 30) + re.Count) + 1;

                    string flame = item[5];
                    if (flame != null && !flame.Trim().Equals(""))
                    {
                        filedata.flame = Convert.ToByte(flame);
                    }

                    string smoke = item[6];
                    if (smoke != null && !smoke.Trim().Equals(""))
                    {
                        filedata.smoke = Convert.ToByte(smoke);
                    }

                    string temper = item[7];
                    if (temper != null && !temper.Trim().Equals(""))
                    {
                        filedata.temper = Convert.ToInt32(temper);
                    }

                    string bat = item[8];
                    if (bat != null && !bat.Trim().Equals(""))
                    {
                        filedata.bat = Convert.ToByte(bat);
                    }

                    string rssi = item[9];
                    if (rssi != null && !rssi.Trim().Equals(""))
                    {
                        filedata.rssi = Convert.ToByte(rssi);
                    }

                    string code = item[10];
                    if (code != null && !code.Trim().Equals(""))
                    {
                        filedata.code = byte.Parse(code);
                    }

                    // device_name is null when the floor view has no row for this mac.
                    filedata.device_name = item[11];
                    re.Add(filedata);
                }
            }

            return re;
        }
        #endregion

        #region schedule log
        /// <summary>
        /// Counts ds_schedule_log rows of one deviceType with the same filters as
        /// GetScheduleLogDataAsync, using vf as the alias of the floor view.
        /// </summary>
        public async Task<long> GetScheduleLogDataAsyncCnt(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, int deviceType,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            StringBuilder query = new StringBuilder();
            // The alias is written A in the clauses. PostgreSQL folds unquoted identifiers to
            // lower case, so A and a name the same alias in these schedule and control queries.
            query.AppendLine("SELECT ")
                .AppendLine("   count(*) ")
                .AppendLine("FROM ds_schedule_log A ")
                .AppendLine("left outer join ds_view_floor vf on A.mac = vf.mac ")
                .Append("WHERE insert_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND insert_date <= '")
                .Append(strEndDate + "' ")
                .Append("AND A.type = " + deviceType.ToString() + " ");

            if (searchSite != null)
            {
                query.Append($" AND vf.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND vf.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND vf.floor_id = '{searchFloor.id}' ");
            }

            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    query.Append($" AND A.mac = {mac_and_name} ");
                }
                else
                {
                    query.Append($" AND vf.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            // A null or empty strDateNow leaves only the inclusive window above in force.
            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" and insert_date < '" + strDateNow + "' ");
            }

            string mquery = query.ToString();
            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            // The result comes from the first cell. Values above int.MaxValue throw
            // OverflowException during conversion.
            return Convert.ToInt32(box[0][0]);
        }
        /// <summary>
        /// Lists schedule log rows of one deviceType. This method returns a non-nullable
        /// collection, and every field except the three keys is optional.
        /// </summary>
        public async Task<ObservableCollection<ScheduleLogDataObject>> GetScheduleLogDataAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, int type, int deviceType, string sortQuery,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            StringBuilder query = new StringBuilder();
            // The FROM alias is lower-case a while the clauses use A; case folding makes them the
            // same. WHERE 1=1 lets every later filter begin with AND.
            query.AppendLine("SELECT ")
                .AppendLine("   sch_id, A.mac, A.type, insert_date, flame_time, ")
                .AppendLine("   flame_day_of_week, smoke_time, smoke_day_of_week, temper_time, temper_day_of_week, ")
                .AppendLine("   code, login_id, note, vf.name ")
                .AppendLine("FROM ds_schedule_log a ")
                .AppendLine("left outer join ds_view_floor vf ON a.mac = vf.mac ")
                .AppendLine("WHERE 1=1 ")
                .Append("AND insert_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND insert_date <= '")
                .Append(strEndDate + "' ")
                .Append("AND A.type = " + deviceType.ToString() + " ");

            if (searchSite != null)
            {
                query.Append($" AND vf.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND vf.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND vf.floor_id = '{searchFloor.id}' ");
            }

            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    query.Append($" AND A.mac = {mac_and_name} ");
                }
                else
                {
                    query.Append($" AND vf.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND insert_date < '" + strDateNow + "' ");
            }

            // The tiebreak is sch_id desc, the first column of this select.
            query.Append(" ORDER BY " + sortQuery + " sch_id desc ");

            if (type == 1)
            {
                int startnum = (currentPage - 1) * pageLow;
                // As in the other lists, page n starts at (n - 1) * pageLow.
                query.Append("OFFSET " + startnum.ToString() + " LIMIT " + pageLow.ToString() + "; ");
            }

            string mquery = query.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            ObservableCollection<ScheduleLogDataObject> re = new ObservableCollection<ScheduleLogDataObject>();
            foreach (var item in box)
            {
                string sch_id = item[0];
                string mac = item[1];
                string type_2 = item[2];

                string recv_2 = "";

                var value_recv_date = item[3];
                DateTime parsedRecvDate;
                if (value_recv_date != null && DateTime.TryParse(value_recv_date, out parsedRecvDate))
                {
                    recv_2 = parsedRecvDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }

                // Only sch_id and the parsed insert_date are required. mac and type use uint.Parse
                // and byte.Parse, which throw on null or out-of-range text and end the whole call.
                if (sch_id != null && recv_2 != null && !recv_2.Trim().Equals(""))
                {
                    int data_sch_id = int.Parse(sch_id);
                    uint data_mac = uint.Parse(mac);
                    byte data_type = byte.Parse(type_2);
                    ScheduleLogDataObject filedata = new ScheduleLogDataObject(data_sch_id, data_mac, data_type, recv_2);

                    // The numbering advances 30 per page. On page 4, the first kept row is 91.
                    filedata.Count = Convert.ToUInt32((currentPage * 30 - 30) + re.Count) + 1;
                    // The time columns are copied as text. Only the day-of-week columns are
                    // converted to numbers.
                    filedata.flame_time = item[4];

                    string flame_day_of_week = item[5];
                    if (flame_day_of_week != null && !flame_day_of_week.Trim().Equals(""))
                    {
                        // The day-of-week value must fit a byte (0 to 255), otherwise
                        // Convert.ToByte throws.
                        filedata.flame_day_of_week = Convert.ToByte(flame_day_of_week);
                    }

                    filedata.smoke_time = item[6];

                    string smoke_day_of_week = item[7];
                    if (smoke_day_of_week != null && !smoke_day_of_week.Trim().Equals(""))
                    {
                        filedata.smoke_day_of_week = Convert.ToByte(smoke_day_of_week);
                    }

                    filedata.temper_time = item[8];

                    string temper_day_of_week = item[9];
                    if (temper_day_of_week != null && !temper_day_of_week.Trim().Equals(""))
                    {
                        filedata.temper_day_of_week = Convert.ToByte(temper_day_of_week);
                    }

                    string code = item[10];
                    if (code != null && !code.Trim().Equals(""))
                    {
                        // Here code uses Convert.ToByte; for non-null text it gives the same
                        // result as the byte.Parse used in the alarm list.
                        filedata.code = Convert.ToByte(code);
                    }

                    // login_id, note and device_name are copied as is and may be null.
                    filedata.login_id = item[11];
                    filedata.note = item[12];
                    filedata.device_name = item[13];

                    re.Add(filedata);
                }
            }

            return re;
        }
        #endregion

        #region control log
        /// <summary>
        /// Counts ds_control requests by request_date, with the same inclusive next-midnight &lt;=
        /// bound used by the alarm and schedule logs.
        /// </summary>
        public async Task<long> GetControlLogDataAsyncCnt(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            StringBuilder query = new StringBuilder();
            // The FROM clause declares lower-case a while the join uses A.mac; case folding makes
            // them refer to the same table.
            query.AppendLine("SELECT ")
                .AppendLine("   count(*) ")
                .AppendLine("FROM ds_control a ")
                .AppendLine("left outer join ds_view_floor vf on A.mac = vf.mac ")
                .Append("WHERE request_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND request_date <= '")
                .Append(strEndDate + "' ");

            if (searchSite != null)
            {
                query.Append($" AND vf.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND vf.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND vf.floor_id = '{searchFloor.id}' ");
            }

            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    query.Append($" AND a.mac = {mac_and_name} ");
                }
                else
                {
                    query.Append($" AND vf.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            // This extra bound compares request_date as well, so it narrows the same column as the
            // window.
            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" and request_date < '" + strDateNow + "' ");
            }

            string mquery = query.ToString();
            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            return Convert.ToInt32(box[0][0]);
        }

        /// <summary>
        /// Lists control requests paired with their response values. Each row carries a request
        /// side and a response side taken from the same ds_control row.
        /// </summary>
        public async Task<ObservableCollection<ControlLogDataObject>?> GetControlLogDataAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, int type, string sortQuery,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            StringBuilder query = new StringBuilder();
            // COALESCE turns null request and response values into 0, so the byte.Parse calls
            // below never see null. request_date and response_date are not wrapped and may be
            // null.
            query.AppendLine("SELECT ")
                .AppendLine("   log_id, a.mac, ")
                .AppendLine("   COALESCE(control_status, 0) AS control_status, ")
                .AppendLine("   request_date, ")
                .AppendLine("   COALESCE(a.sensor_use, 0) AS sensor_use, ")
                .AppendLine("   COALESCE(a.flame_value, 0) AS flame_value, ")
                .AppendLine("   COALESCE(a.flame_keep_time, 0) AS flame_keep_time, ")
                .AppendLine("   COALESCE(a.smoke_value, 0) AS smoke_value, ")
                .AppendLine("   COALESCE(a.temper_value, 0) AS temper_value, ")
                .AppendLine("   COALESCE(a.diff_temper_value, 0) AS diff_temper_value, ")
                .AppendLine("   response_date, ")
                .AppendLine("   COALESCE(a.res_sensor_use, 0) AS res_sensor_use, ")
                .AppendLine("   COALESCE(a.res_flame_value, 0) AS res_flame_value, ")
                .AppendLine("   COALESCE(a.res_flame_keep_time, 0) AS res_flame_keep_time, ")
                .AppendLine("   COALESCE(a.res_smoke_value, 0) AS res_smoke_value, ")
                .AppendLine("   COALESCE(a.res_temper_value, 0) AS res_temper_value, ")
                .AppendLine("   COALESCE(a.res_diff_temper_value, 0) AS res_diff_temper_value, ")
                .AppendLine("   a.login_id, ")
                .AppendLine("   a.cause, ")
                .AppendLine("   vf.name ")
                .AppendLine("FROM ds_control a ")
                .AppendLine("left outer join ds_view_floor vf ON a.mac = vf.mac ")
                .AppendLine("WHERE 1=1 ")
                .Append("AND request_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND request_date <= '")
                .Append(strEndDate + "' ");

            if (searchSite != null)
            {
                query.Append($" AND vf.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND vf.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND vf.floor_id = '{searchFloor.id}' ");
            }

            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    query.Append($" AND a.mac = {mac_and_name} ");
                }
                else
                {
                    query.Append($" AND vf.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND request_date < '" + strDateNow + "' ");
            }

            // Ordering follows the shared pattern: sortQuery, if any, then log_id desc.
            query.Append(" ORDER BY " + sortQuery + " log_id desc ");

            if (type == 1)
            {
                int startnum = (currentPage - 1) * pageLow;
                query.Append("OFFSET " + startnum.ToString() + " LIMIT " + pageLow.ToString() + "; ");
            }

            string mquery = query.ToString();
            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            ObservableCollection<ControlLogDataObject> re = new ObservableCollection<ControlLogDataObject>();

            foreach (var item in box)
            {
                string log_id = item[0];
                string mac_2 = item[1];

                string request_date_2 = "";

                var value_request_date = item[3];
                DateTime parsedRequestDate;
                // A request_date that fails to parse leaves request_date_2 empty, and the row is
                // then dropped.
                if (value_request_date != null && DateTime.TryParse(value_request_date, out parsedRequestDate))
                {
                    request_date_2 = parsedRequestDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }

                string response_date_2 = "";
                var value_response_date = item[10];
                DateTime parsedResponseDate;
                // A null or unparsable response_date leaves response_date_2 empty, and the row is
                // still kept.
                if (value_response_date != null && DateTime.TryParse(value_response_date, out parsedResponseDate))
                {
                    response_date_2 = parsedResponseDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }


                // Only log_id and the request date gate the row. Response fields are optional and
                // default to 0 through COALESCE.
                if (log_id != null && request_date_2 != null && !request_date_2.Trim().Equals(""))
                {
                    int data_log_id = int.Parse(log_id);
                    // uint.Parse requires a non-null mac within 0 to 4294967295; otherwise the
                    // call throws.
                    uint data_mac = uint.Parse(mac_2);
                    // The object is built with the parameterless constructor and filled field by
                    // field, unlike the other log types, which pass their keys to a constructor.
                    ControlLogDataObject filedata = new ControlLogDataObject();

                    // This numbering uses pageLow, not 30. Page 2 with pageLow 20 starts at 20 + 0
                    // + 1 = 21.
                    filedata.no = Convert.ToUInt32((currentPage * pageLow - pageLow) + re.Count) + 1;
                    filedata.log_id = data_log_id;
                    filedata.mac = data_mac;
                    // control_status is COALESCEd to 0, so Convert.ToInt32 always receives numeric
                    // text here.
                    filedata.control_status = Convert.ToInt32(item[2]);

                    filedata.request_date = request_date_2;
                    // byte.Parse throws OverflowException above 255. The COALESCE above only
                    // removes nulls; it does not bring values into range.
                    filedata.req_sensor_use = byte.Parse(item[4]);
                    filedata.req_flame_value = byte.Parse(item[5]);
                    filedata.req_flame_keep_time_value = byte.Parse(item[6]);
                    filedata.req_smoke_value = byte.Parse(item[7]);
                    filedata.req_temper_value = byte.Parse(item[8]);
                    filedata.req_diff_temper_value = byte.Parse(item[9]);

                    filedata.response_date = response_date_2;
                    // The response columns are read at indexes 11 to 16, after response_date at
                    // index 10.
                    filedata.res_sensor_use = byte.Parse(item[11]);
                    filedata.res_flame_value = byte.Parse(item[12]);
                    filedata.res_flame_keep_time_value = byte.Parse(item[13]);
                    filedata.res_smoke_value = byte.Parse(item[14]);
                    filedata.res_temper_value = byte.Parse(item[15]);
                    filedata.res_diff_temper_value = byte.Parse(item[16]);

                    // login_id, cause and the device name are plain text and may be null.
                    filedata.login_id = item[17];
                    filedata.cause = item[18];
                    filedata.device_name = item[19];

                    re.Add(filedata);
                }
            }

            return re;
        }
        #endregion

        #region user edit log
        /// <summary>
        /// Counts ds_user_log rows whose login_id contains searchMsg, ignoring case, inside the
        /// date window and the scope allowed by user.level.
        /// </summary>
        public async Task<int> GetUserEditLogCountDataListAsync(int currentPage, int pageLow, string searchMsg,
            DateTime startDate, DateTime endDate, string strDateNow, UserDataObject user)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            StringBuilder query = new StringBuilder();
            // ILIKE with % on both sides is a case-insensitive contains match. An empty or null
            // searchMsg yields '%%', which matches every non-null login_id, and % or _ in the text
            // keep their wildcard meaning.
            query.Append("SELECT ")
                .Append("count(*) as total ")
                .Append("FROM ds_user_log T ")
                .Append("WHERE 1=1 AND (T.login_id ILIKE '%" + EscapeSqlLiteral(searchMsg) + "%') ")
                .Append("AND T.insert_date >= '" + strStartDate + "' ");

            // Here strDateNow replaces the end bound instead of adding to it. With strDateNow set,
            // endDate has no effect on the query.
            if (!String.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND T.insert_date < '" + strDateNow + "' ");
            }
            else
            {
                query.Append(" AND T.insert_date < '" + strEndDate + "' ");
            }

            // Level 2 limits the rows to the user's site and level 3 to its building; any other
            // level sees every row. The ids are written unquoted, so they must be numeric.
            if (user.level == 2)
            {
                query.Append("     and T.site_id = " + user.site + " ");
            }
            else if (user.level == 3)
            {
                query.Append("     and T.building_id = " + user.building + " ");
            }

            string mquery = query.ToString();
            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            // The count reads the first cell and throws OverflowException above int.MaxValue.
            int totalRows = Convert.ToInt32(box[0][0]);
            return totalRows;
        }

        /// <summary>
        /// Lists user log rows with the same search, window and scope rules as
        /// GetUserEditLogCountDataListAsync, plus ordering and optional paging.
        /// </summary>
        public async Task<ObservableCollection<UserLogDataObject>> GetUserEditLogDataListAsync(int currentPage, int pageLow, string searchMsg,
            DateTime startDate, DateTime endDate, string strDateNow, int type, string sortQuery, UserDataObject user)
        {
            StringBuilder query = new StringBuilder();
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            // The offset is computed up front even though only type 1 uses it. Page 1 gives 0.
            int startnum = (currentPage - 1) * pageLow;

            // Index map: user_id 0, login_id 1, insert_date 2, site_id 3, name 4, phone 5,
            // user_level 6, ipv4 7, ipv6 8, note 9.
            query.Append("SELECT ")
                .Append("   user_id, login_id, insert_date, site_id, name, ")
                .Append("   phone, user_level, ipv4, ipv6, note ")
                .Append("FROM ds_user_log T ")
                .Append("WHERE 1=1 AND (T.login_id ILIKE '%" + EscapeSqlLiteral(searchMsg) + "%') ")
                .Append("AND T.insert_date >= '" + strStartDate + "' ");

            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND T.insert_date < '" + strDateNow + "' ");
            }
            else
            {
                query.Append(" AND T.insert_date < '" + strEndDate + "' ");
            }

            if (user.level == 2)
            {
                query.Append("     and T.site_id = " + user.site.ToString() + " ");
            }
            else if (user.level == 3)
            {
                query.Append("     and T.building_id = " + user.building.ToString() + " ");
            }

            // No space is added after sortQuery, so a non-empty sortQuery must end with a comma,
            // e.g. "name asc," gives ORDER BY name asc,T.insert_date desc.
            query.Append("ORDER BY " + sortQuery + "T.insert_date desc ");

            if (type == 1)
            {
                query.Append("OFFSET " + startnum.ToString() + " LIMIT " + pageLow.ToString() + "; ");
            }

            string mquery = query.ToString();
            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            ObservableCollection<UserLogDataObject> resultBox = new ObservableCollection<UserLogDataObject>();
            foreach (var item in box)
            {
                string log_id = item[0];

                string action_time = "";
                var value_insert_date = item[2];
                DateTime parsedInsertDate;
                // An insert_date that fails to parse leaves action_time empty, and the row is then
                // dropped.
                if (value_insert_date != null && DateTime.TryParse(value_insert_date, out parsedInsertDate))
                {
                    action_time = parsedInsertDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }

                // An empty site_id becomes 0, while a null site_id fails the check below and the
                // row is dropped.
                string site_id = item[3];
                int data_site_id = 0;
                if (site_id != null && !site_id.Trim().Equals(""))
                {
                    data_site_id = Convert.ToInt32(site_id);
                }

                if (log_id != null && site_id != null && action_time != null && !action_time.Trim().Equals(""))
                {
                    int data_log_id = int.Parse(log_id);
                    // The user_id column becomes the object's id, and login_id goes into the
                    // constructor unparsed.
                    UserLogDataObject fileData = new UserLogDataObject(data_log_id, item[1], data_site_id, action_time);

                    // The numbering uses pageLow, so page 3 with pageLow 15 numbers its first row
                    // 31.
                    fileData.Count = Convert.ToUInt32((currentPage * pageLow - pageLow) + resultBox.Count) + 1;
                    fileData.name = item[4];
                    fileData.phone = item[5];

                    string user_level = item[6];
                    if (user_level != null && !user_level.Trim().Equals(""))
                    {
                        // user_level must fit a byte; blank leaves the default.
                        fileData.user_level = Convert.ToByte(user_level);
                    }

                    fileData.ipv4 = item[7];
                    fileData.ipv6 = item[8];
                    fileData.note = item[9];

                    resultBox.Add(fileData);
                }
            }

            return resultBox;
        }
        #endregion

        #region pending log
        /// <summary>
        /// Counts ds_log_drop entries whose start_date falls in the window. deviceType 1 and 2 each
        /// select a fixed list of view type names, and any other value counts every type.
        /// </summary>
        public async Task<long> GetPendingLogDataAsyncCnt(int currentPage, int pageLow, string mac_and_name, DateTime startDate, DateTime endDate, string strDateNow, int deviceType,
            SiteDataObject? searchSite, BuildingDataObject? searchBuilding, FloorDataObject? searchFloor)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            string type = "";

            // The switch leaves type empty for unlisted values, so no type condition is added to
            // the query.
            switch (deviceType)
            {
                case 1:
                    // The type filter reads vf.type from the left-joined view. Logs whose mac is
                    // missing from the view are excluded whenever deviceType is 1 or 2, because
                    // NULL IN (...) is not true.
                    type = "AND vf.type IN ('ASN-400M') ";
                    break;
                case 2:
                    type = "AND vf.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L') ";
                    break;
            }

            var query = new StringBuilder();
            // The window uses the inclusive <= bound on the next midnight, like the alarm and
            // schedule logs.
            query.AppendLine("SELECT ")
                .AppendLine("   count(*) ")
                .AppendLine("FROM ds_log_drop A ")
                .AppendLine("left outer join ds_view_floor vf on A.mac = vf.mac ")
                .Append("WHERE start_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND start_date <= '")
                .Append(strEndDate + "' ")
                .Append(type + " ");

            if (searchSite != null)
            {
                query.Append($" AND vf.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND vf.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND vf.floor_id = '{searchFloor.id}' ");
            }

            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    query.Append($" AND A.mac = {mac_and_name} ");
                }
                else
                {
                    query.Append($" AND vf.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" and start_date < '" + strDateNow + "' ");
            }

            string mquery = query.ToString();
            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            // The count is taken from the first cell; values above int.MaxValue throw during
            // conversion.
            return Convert.ToInt32(box[0][0]);
        }

        /// <summary>
        /// Lists ds_log_drop entries with the filters of GetPendingLogDataAsyncCnt, returning the
        /// start and finish times as display text.
        /// </summary>
        public async Task<ObservableCollection<PendingLogDataObject>> GetPendingLogDataAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, int type, int deviceType, string sortQuery,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            string stype = "";
            // The model lists must stay identical to the count method's switch, or page totals and
            // rows disagree.
            switch (deviceType)
            {
                case 1:
                    stype = "AND vf.type IN ('ASN-400M') ";
                    break;
                case 2:
                    stype = "AND vf.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L') ";
                    break;
            }

            StringBuilder query = new StringBuilder();
            // Index map: log_id 0, a.mac 1, start_date 2, finish_date 3, vf.name 4.
            query.AppendLine("SELECT ")
                .AppendLine("   log_id, a.mac, start_date, finish_date, vf.name ")
                .AppendLine("FROM ds_log_drop a ")
                .AppendLine("left outer join ds_view_floor vf ON a.mac = vf.mac ")
                .AppendLine("WHERE 1=1 ")
                .Append("AND start_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND start_date <= '")
                .Append(strEndDate + "' ")
                .Append(stype + " ");

            if (searchSite != null)
            {
                query.Append($" AND vf.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND vf.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND vf.floor_id = '{searchFloor.id}' ");
            }

            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    query.Append($" AND A.mac = {mac_and_name} ");
                }
                else
                {
                    query.Append($" AND vf.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND start_date < '" + strDateNow + "' ");
            }

            // The tiebreak is log_id desc on the drop log's own key.
            query.Append(" ORDER BY " + sortQuery + " log_id desc ");

            if (type == 1)
            {
                int startnum = (currentPage - 1) * pageLow;
                query.Append("OFFSET " + startnum.ToString() + " LIMIT " + pageLow.ToString() + "; ");
            }

            string mquery = query.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            ObservableCollection<PendingLogDataObject> re = new ObservableCollection<PendingLogDataObject>();
            foreach (var item in box)
            {
                string log_id = item[0];
                string mac = item[1];

                string recv_2 = "";

                var value_recv_date = item[2];
                DateTime parsedRecvDate;
                if (value_recv_date != null && DateTime.TryParse(value_recv_date, out parsedRecvDate))
                {
                    recv_2 = parsedRecvDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }

                // mac is checked for null here because uint.Parse would otherwise throw on it.
                // start_date must also parse.
                if (log_id != null && mac != null && recv_2 != null && !recv_2.Trim().Equals(""))
                {
                    int data_log_id = int.Parse(log_id);
                    uint data_mac = uint.Parse(mac);
                    PendingLogDataObject filedata = new PendingLogDataObject(data_log_id, data_mac, recv_2);

                    // The numbering advances 30 per page, independent of pageLow.
                    filedata.Count = Convert.ToUInt32((currentPage * 30 - 30) + re.Count) + 1;

                    string fnished_date = "";

                    var value_e_date = item[3];
                    DateTime parsedEndDate;
                    // finish_date may be null or unparsable; e_time is then empty rather than the
                    // row being dropped.
                    if (value_e_date != null && DateTime.TryParse(value_e_date, out parsedEndDate))
                    {
                        fnished_date = parsedEndDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    }
                    filedata.e_time = fnished_date;
                    filedata.device_name = item[4];

                    re.Add(filedata);
                }
            }

            return re;
        }
        #endregion

        #region Alarm Confirm Log
        /// <summary>
        /// Lists ds_alarm rows with their location names from the floor view and the confirming
        /// user's name from ds_user, using the usual window, type, location and MAC-or-name
        /// filters.
        /// </summary>
        public async Task<ObservableCollection<AlarmJoinDataObject>> GetAlarmConfirmLogListAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, int type, int deviceType, string sortQuery,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            string stype = "";
            switch (deviceType)
            {
                case 1:
                    stype = "AND vf.type IN ('ASN-400M') ";
                    break;
                case 2:
                    stype = "AND vf.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L') ";
                    break;
            }

            StringBuilder query = new StringBuilder();
            // Both joins are left joins, so alarms without a view row or user row remain, with
            // null names, unless a vf filter is applied.
            query.AppendLine("SELECT ")
                .AppendLine("   a.alarm_id, ")
                .AppendLine("   a.mac, ")
                .AppendLine("   a.start_date, ")
                .AppendLine("   a.confirm_date, ")
                .AppendLine("   a.code, ")
                .AppendLine("   a.confirm_id, ")
                .AppendLine("   a.message, ")
                .AppendLine("   vf.site_name, ")
                .AppendLine("   vf.building_name, ")
                .AppendLine("   vf.floor_name, ")
                .AppendLine("   vf.name AS device_name, ")
                .AppendLine("   vf.type AS device_type, ")
                .AppendLine("   u.name AS user_name ")
                .AppendLine("FROM ds_alarm a ")
                .AppendLine("left outer join ds_view_floor vf ON a.mac = vf.mac ")
                .AppendLine("left JOIN ds_user u ON a.user_id = u.user_id ")
                .AppendLine("WHERE 1=1 ")
                .Append("AND start_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND start_date <= '")
                .Append(strEndDate + "' ")
                .Append(stype + " ");

            // As in the other lists, each non-null location object narrows the view's site,
            // building or floor in turn.
            if (searchSite != null)
            {
                query.Append($" AND vf.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND vf.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND vf.floor_id = '{searchFloor.id}' ");
            }

            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    query.Append($" AND a.mac = {mac_and_name} ");
                }
                else
                {
                    query.Append($" AND vf.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND start_date < '" + strDateNow + "' ");
            }

            // Ties are broken by alarm_id desc, so newer alarms come first.
            query.Append(" ORDER BY " + sortQuery + " alarm_id desc ");

            if (type == 1)
            {
                int startnum = (currentPage - 1) * pageLow;
                query.Append("OFFSET " + startnum.ToString() + " LIMIT " + pageLow.ToString() + "; ");
            }

            string mquery = query.ToString();
            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            ObservableCollection<AlarmJoinDataObject> re = new ObservableCollection<AlarmJoinDataObject>();
            foreach (var item in box)
            {
                string alarm_id = item[0];
                // Only alarm_id is required. Every other column is optional and is checked before
                // conversion.
                if (alarm_id != null)
                {
                    AlarmJoinDataObject filedata = new AlarmJoinDataObject(uint.Parse(alarm_id), "f");
                    // Marks the row whose position equals the result size minus one. With 5 rows
                    // all kept, the fifth sees re.Count 4 and gets 1, and the others get 0. If an
                    // earlier row was skipped, no row matches.
                    filedata.itemIndex = box.Count() - 1 == re.Count() ? 1 : 0;
                    // sequenceNum is an int and advances 30 per page; on page 2 the first kept row
                    // is 31.
                    filedata.sequenceNum = (currentPage * 30 - 30) + re.Count + 1;

                    string mac = item[1];
                    if (!string.IsNullOrWhiteSpace(mac))
                    {
                        filedata.mac = Convert.ToUInt32(mac);
                    }

                    string start_date = "";
                    var value_start_date = item[2];
                    DateTime parsedStartDate;
                    if (value_start_date != null && DateTime.TryParse(value_start_date, out parsedStartDate))
                    {
                        // Dates here are written to the second, without milliseconds, unlike the
                        // device log lists.
                        start_date = parsedStartDate.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    filedata.start_date = start_date;

                    string confirm_date = "";
                    var value_confirm_date = item[3];
                    DateTime parsedConfirmDate;
                    if (value_confirm_date != null && DateTime.TryParse(value_confirm_date, out parsedConfirmDate))
                    {
                        // A null confirm_date leaves the text empty, and the alarm is still
                        // listed.
                        confirm_date = parsedConfirmDate.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    filedata.confirm_date = confirm_date;

                    string code = item[4];
                    if (!string.IsNullOrWhiteSpace(code))
                    {
                        filedata.code = Convert.ToByte(code);
                    }

                    string confirm_id = item[5];
                    if (!string.IsNullOrWhiteSpace(confirm_id))
                    {
                        // confirm_id is converted to a byte, so values above 255 throw
                        // OverflowException.
                        filedata.confirm_id = Convert.ToByte(confirm_id);
                    }

                    // The text columns are copied as is; any of them may be null because of the
                    // left joins.
                    filedata.message = item[6];
                    filedata.site_name = item[7];
                    filedata.building_name = item[8];
                    filedata.floor_name = item[9];
                    filedata.device_name = item[10];
                    filedata.device_type = item[11];
                    filedata.user_name = item[12];

                    re.Add(filedata);
                }
            }

            return re;
        }
        /// <summary>
        /// Counts ds_alarm rows with the same joins and filters as GetAlarmConfirmLogListAsync, so
        /// the total matches that list's pages.
        /// </summary>
        public async Task<int> GetAlarmConfirmLogCountAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, int deviceType,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");

            DateTime nexDate = endDate.AddDays(1);
            string strEndDate = nexDate.ToString("yyyy-MM-dd 00:00:00");

            string stype = "";
            switch (deviceType)
            {
                case 1:
                    // These strings start with a space and are appended without one, unlike the
                    // list's versions; the SQL text they produce is equivalent.
                    stype = " AND vf.type IN ('ASN-400M') ";
                    break;
                case 2:
                    stype = " AND vf.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L') ";
                    break;
            }

            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT ")
                .AppendLine("   count(*) ")
                .AppendLine("FROM ds_alarm a ")
                .AppendLine("left outer join ds_view_floor vf on a.mac = vf.mac ")
                .AppendLine("left JOIN ds_user u ON a.user_id = u.user_id ")
                .Append("WHERE start_date >= '")
                .Append(strStartDate + "' ")
                .Append("AND start_date <= '")
                .Append(strEndDate + "' ")
                .Append(stype);

            if (searchSite != null)
            {
                query.Append($" AND vf.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                query.Append($" AND vf.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                query.Append($" AND vf.floor_id = '{searchFloor.id}' ");
            }

            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    query.Append($" AND a.mac = {mac_and_name} ");
                }
                else
                {
                    query.Append($" AND vf.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            if (!string.IsNullOrEmpty(strDateNow))
            {
                query.Append(" and start_date < '" + strDateNow + "' ");
            }

            string mquery = query.ToString();
            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);
            // -1 stays as the result when the query returns no rows, which the caller can tell
            // apart from a real count of 0.
            int TotalRows = -1;
            foreach (var item in box)
            {
                // Each row overwrites the value, so the last row wins; COUNT(*) yields a single
                // row.
                TotalRows = Convert.ToInt32(item[0]);
            }

            return TotalRows;
        }
        #endregion

        #region Addition DS Device Log (addition_device_log_main_form_frame)
        /// <summary>
        /// Fetches one 30-row page of ds_log_asn403 entries. Dates arrive as caller-formatted
        /// strings, and the sort column and direction come in as separate arguments.
        /// </summary>
        public async Task<List<AdditionDeviceLogDataObject>> GetAdditionDeviceLogListAsync(long currentPage, string listOrderColumn, string listOrderState,
            int log_status, string mac_and_name,
            string str_startDate, string str_endDate, string str_searchDateNow, string str_searchTimeNow,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            // The WHERE fragment is built first, so it can be inserted after WHERE 1=1, where
            // every piece starts with AND.
            StringBuilder sbWhere = new StringBuilder();

            if (searchSite != null)
            {
                sbWhere.Append($" AND vf.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                sbWhere.Append($" AND vf.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                sbWhere.Append($" AND vf.floor_id = '{searchFloor.id}' ");
            }

            // str_startDate is expected as a bare date. The fixed time suffix sets the window
            // start to the first millisecond of that day.
            sbWhere.Append($"AND a.recv_date >= '{str_startDate} 00:00:00.000' ");
            // When the end day equals the caller's today string, the window stops at the supplied
            // current time; otherwise it runs through the last millisecond of the end day,
            // inclusive.
            if (str_endDate == str_searchDateNow)
            {
                sbWhere.Append($"AND a.recv_date <= '{str_searchDateNow} {str_searchTimeNow}.000' ");
            }
            else
            {
                sbWhere.Append($"AND a.recv_date <= '{str_endDate} 23:59:59.999' ");
            }

            //검색 MAC주소
            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    // Numeric text filters on the log's own mac; only name searches depend on the
                    // sensor join.
                    sbWhere.Append($" AND a.mac = {mac_and_name} ");
                }
                else
                {
                    // A name search here uses the sensor table's name (sen.name), not the floor
                    // view's name.
                    sbWhere.Append($" AND sen.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            //전송메세지 상태
            sbWhere.Append($"AND a.status = {log_status} ");

            //쿼리 생성
            int pageLow = 30;
            // The page size is fixed at 30 in this method. Page 2 gives OFFSET 30 LIMIT 30.
            long startnum = (currentPage - 1) * 30;
            StringBuilder sb = new StringBuilder();
            // vf joins through sen.mac, so a log whose mac is missing from ds_asn403 also has no
            // view row and drops out of any location filter. listOrderColumn must name a column,
            // otherwise ORDER BY is followed directly by the comma.
            sb.AppendLine("SELECT ")
                      .AppendLine("     a.log_id, a.mac, a.recv_date, a.code, a.status, ")
                      .AppendLine("     a.bat, a.rssi, a.ver, a.mode, a.gwmac, ")
                      .AppendLine("     a.seq_current, a.temper_threshold, a.temper_set, a.temper_value, a.tic_alarm, ")
                      .AppendLine("     a.tic_temper_value, a.tic_target_temper, a.tic_heating, a.pm_status, a.pm_value, ")
                      .AppendLine("     sen.name ")
                      .AppendLine("FROM ds_log_asn403 a ")
                      .AppendLine("LEFT OUTER JOIN ds_asn403 sen ON a.mac = sen.mac ")
                      .AppendLine("LEFT JOIN ds_view_floor vf ON sen.mac = vf.mac ")
                      .AppendLine("WHERE 1=1 ")
                      .AppendLine(sbWhere.ToString())
                      .AppendLine("ORDER BY ").Append(listOrderColumn).Append(" ").Append(listOrderState).Append(", log_id desc ")
                      .AppendLine("OFFSET ").Append(startnum).Append(" ")
                      .AppendLine("LIMIT ").Append(pageLow).Append(";");

            string query = sb.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            List<AdditionDeviceLogDataObject> logs = new List<AdditionDeviceLogDataObject>();
            foreach (var row in box)
            {
                string value_log_id = row[0];

                if (value_log_id != null)
                {
                    AdditionDeviceLogDataObject filedata = new AdditionDeviceLogDataObject(int.Parse(value_log_id));

                    // Flags the last row as in GetAlarmConfirmLogListAsync: itemIndex is 1 only
                    // when the row's position equals the result size minus one.
                    filedata.itemIndex = box.Count() - 1 == logs.Count() ? 1 : 0;


                    string value_mac = row[1];
                    if (!string.IsNullOrWhiteSpace(value_mac))
                    {
                        filedata.mac = Convert.ToUInt32(value_mac);
                    }

                    string value_recv_date = "";

                    DateTime parsedRecvDate;
                    if (row[2] != null && DateTime.TryParse(row[2], out parsedRecvDate))
                    {
                        // recv_date is written to the second; a null or unparsable value leaves it
                        // empty without dropping the row.
                        value_recv_date = parsedRecvDate.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    filedata.recv_date = value_recv_date;

                    string value_code = row[3];
                    if (!string.IsNullOrWhiteSpace(value_code))
                    {
                        filedata.code = Convert.ToByte(value_code);
                    }

                    string value_status = row[4];
                    if (!string.IsNullOrWhiteSpace(value_status))
                    {
                        filedata.status = Convert.ToByte(value_status);
                    }

                    string value_bat = row[5];
                    if (!string.IsNullOrWhiteSpace(value_bat))
                    {
                        filedata.bat = Convert.ToByte(value_bat);
                    }

                    string value_rssi = row[6];
                    if (!string.IsNullOrWhiteSpace(value_rssi))
                    {

                        filedata.rssi = Convert.ToByte(value_rssi);
                    }

                    string value_ver = row[7];
                    if (!string.IsNullOrWhiteSpace(value_ver))
                    {
                        filedata.ver = Convert.ToByte(value_ver);
                    }

                    string value_mode = row[8];
                    if (!string.IsNullOrWhiteSpace(value_mode))
                    {
                        filedata.mode = Convert.ToByte(value_mode);
                    }

                    string value_gwmac = row[9];
                    if (!string.IsNullOrWhiteSpace(value_gwmac))
                    {
                        // gwmac is stored as uint, so text above 4294967295 throws
                        // OverflowException.
                        filedata.gwmac = Convert.ToUInt32(value_gwmac);
                    }

                    string value_seq_current = row[10];
                    if (!string.IsNullOrWhiteSpace(value_seq_current))
                    {
                        // seq_current uses Convert.ToInt64 to match a 64-bit field.
                        filedata.seq_current = Convert.ToInt64(value_seq_current);
                    }


                    string value_temper_threshold = row[11];
                    if (!string.IsNullOrWhiteSpace(value_temper_threshold))
                    {
                        // The temperature settings parse to int, so negative values are accepted.
                        filedata.temper_threshold = Convert.ToInt32(value_temper_threshold);
                    }

                    string value_temper_set = row[12];
                    if (!string.IsNullOrWhiteSpace(value_temper_set))
                    {
                        filedata.temper_set = Convert.ToInt32(value_temper_set);
                    }

                    string value_temper_value = row[13];
                    if (!string.IsNullOrWhiteSpace(value_temper_value))
                    {
                        filedata.temper_value = Convert.ToInt32(value_temper_value);
                    }

                    string value_tic_alarm = row[14];
                    if (!string.IsNullOrWhiteSpace(value_tic_alarm))
                    {
                        filedata.tic_alarm = Convert.ToByte(value_tic_alarm);
                    }

                    string value_tic_temper_value = row[15];
                    if (!string.IsNullOrWhiteSpace(value_tic_temper_value))
                    {
                        filedata.tic_temper_value = Convert.ToDouble(value_tic_temper_value);
                    }
                    string value_tic_target_temper = row[16];
                    if (!string.IsNullOrWhiteSpace(value_tic_target_temper))
                    {
                        filedata.tic_target_temper = Convert.ToDouble(value_tic_target_temper);
                    }
                    string value_tic_heating = row[17];
                    if (!string.IsNullOrWhiteSpace(value_tic_heating))
                    {
                        filedata.tic_heating = Convert.ToInt32(value_tic_heating);
                    }
                    string value_pm_status = row[18];
                    if (!string.IsNullOrWhiteSpace(value_pm_status))
                    {
                        filedata.pm_status = Convert.ToByte(value_pm_status);
                    }

                    string value_pm_value = row[19];
                    if (!string.IsNullOrWhiteSpace(value_pm_value))
                    {
                        filedata.pm_value = Convert.ToDouble(value_pm_value);
                    }

                    // device_name is taken from sen.name and is null when the sensor table has no
                    // row for the mac.
                    filedata.device_name = row[20];

                    logs.Add(filedata);
                }
            }

            return logs;
        }
        /// <summary>
        /// Counts the rows GetAdditionDeviceLogListAsync would page through, using the same WHERE
        /// fragment but no ordering or paging.
        /// </summary>
        public async Task<long> GetAdditionDeviceLogCountAsync(int log_status, string mac_and_name,
            string str_startDate, string str_endDate, string str_searchDateNow, string str_searchTimeNow,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            StringBuilder sbWhere = new StringBuilder();

            if (searchSite != null)
            {
                sbWhere.Append($" AND vf.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                sbWhere.Append($" AND vf.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                sbWhere.Append($" AND vf.floor_id = '{searchFloor.id}' ");
            }

            // The window is built exactly as in the list method, so both see the same start and
            // end.
            sbWhere.Append($"AND a.recv_date >= '{str_startDate} 00:00:00.000' ");
            if (str_endDate == str_searchDateNow)
            {
                sbWhere.Append($"AND a.recv_date <= '{str_searchDateNow} {str_searchTimeNow}.000' ");
            }
            else
            {
                sbWhere.Append($"AND a.recv_date <= '{str_endDate} 23:59:59.999' ");
            }

            //검색 MAC주소
            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    sbWhere.Append($" AND a.mac = {mac_and_name} ");
                }
                else
                {
                    sbWhere.Append($" AND sen.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            //전송메세지 상태
            sbWhere.Append($"AND a.status = {log_status} ");

            //쿼리 생성
            StringBuilder sb = new StringBuilder();
            // count(a.mac) counts only rows whose mac is not null, which can differ from count(*)
            // if such rows exist.
            sb.AppendLine("SELECT count(a.mac) AS \"TotalRows\" ")
                .AppendLine("FROM ds_log_asn403 a ")
                .AppendLine("LEFT OUTER JOIN ds_asn403 sen ON a.mac = sen.mac ")
                .AppendLine("LEFT JOIN ds_view_floor vf ON sen.mac = vf.mac ")
                .AppendLine("WHERE 1=1 ")
                .AppendLine(sbWhere.ToString())
                .Append(";");

            string query = sb.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            // -1 remains as the result when no row comes back.
            long TotalRows = -1;
            foreach (var row in box)
            {
                // The last row's value wins. Convert.ToInt32 throws OverflowException above
                // int.MaxValue even though the variable is a long.
                TotalRows = Convert.ToInt32(row[0]);
            }

            return TotalRows;
        }

        /// <summary>
        /// Returns every matching ds_log_asn403 row at once, with no ORDER BY or paging. PostgreSQL
        /// then guarantees no row order, and itemIndex is never set.
        /// </summary>
        public async Task<List<AdditionDeviceLogDataObject>> GetAdditionDeviceLogList_ForLogSave(int log_status, string mac_and_name,
            string str_startDate, string str_endDate, string str_searchDateNow, string str_searchTimeNow,
            SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
        {
            StringBuilder sbWhere = new StringBuilder();

            if (searchSite != null)
            {
                sbWhere.Append($" AND vf.site_id = '{searchSite.id}' ");
            }
            if (searchBuilding != null)
            {
                sbWhere.Append($" AND vf.building_id = '{searchBuilding.id}' ");
            }
            if (searchFloor != null)
            {
                sbWhere.Append($" AND vf.floor_id = '{searchFloor.id}' ");
            }

            // The window rules are the same as the paged list, so the rows returned here are the
            // full set that the paged list splits into pages.
            sbWhere.Append($"AND a.recv_date >= '{str_startDate} 00:00:00.000' ");
            if (str_endDate == str_searchDateNow)
            {
                sbWhere.Append($"AND a.recv_date <= '{str_searchDateNow} {str_searchTimeNow}.000' ");
            }
            else
            {
                sbWhere.Append($"AND a.recv_date <= '{str_endDate} 23:59:59.999' ");
            }

            //검색 MAC주소
            if (!string.IsNullOrWhiteSpace(mac_and_name))
            {
                long mac;
                bool isMAC = long.TryParse(mac_and_name, out mac);
                if (isMAC)
                {
                    sbWhere.Append($" AND a.mac = {mac_and_name} ");
                }
                else
                {
                    sbWhere.Append($" AND sen.name = '{EscapeSqlLiteral(mac_and_name)}' ");
                }
            }

            //전송메세지 상태
            sbWhere.Append($"AND a.status = {log_status} ");

            //쿼리 생성
            StringBuilder sb = new StringBuilder();
            // The select matches the paged list column for column, so the row mapping below reads
            // the same indexes.
            sb.AppendLine("SELECT ")
                      .AppendLine("     a.log_id, a.mac, a.recv_date, a.code, a.status, ")
                      .AppendLine("     a.bat, a.rssi, a.ver, a.mode, a.gwmac, ")
                      .AppendLine("     a.seq_current, a.temper_threshold, a.temper_set, a.temper_value, a.tic_alarm, ")
                      .AppendLine("     a.tic_temper_value, a.tic_target_temper, a.tic_heating, a.pm_status, a.pm_value, ")
                      .AppendLine("     sen.name ")
                      .AppendLine("FROM ds_log_asn403 a ")
                      .AppendLine("LEFT OUTER JOIN ds_asn403 sen ON a.mac = sen.mac ")
                      .AppendLine("LEFT JOIN ds_view_floor vf ON sen.mac = vf.mac ")
                      .AppendLine("WHERE 1=1 ")
                      .AppendLine(sbWhere.ToString())
                      .Append(";");

            string query = sb.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            List<AdditionDeviceLogDataObject> logs = new List<AdditionDeviceLogDataObject>();
            foreach (var row in box)
            {
                string value_log_id = row[0];

                if (value_log_id != null)
                {
                    // int.Parse requires the log_id text to fit a 32-bit int.
                    AdditionDeviceLogDataObject filedata = new AdditionDeviceLogDataObject(int.Parse(value_log_id));

                    string value_mac = row[1];
                    if (!string.IsNullOrWhiteSpace(value_mac))
                    {
                        filedata.mac = Convert.ToUInt32(value_mac);
                    }

                    string value_recv_date = "";

                    DateTime parsedRecvDate;
                    if (row[2] != null && DateTime.TryParse(row[2], out parsedRecvDate))
                    {
                        value_recv_date = parsedRecvDate.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    filedata.recv_date = value_recv_date;

                    string value_code = row[3];
                    if (!string.IsNullOrWhiteSpace(value_code))
                    {
                        filedata.code = Convert.ToByte(value_code);
                    }

                    string value_status = row[4];
                    if (!string.IsNullOrWhiteSpace(value_status))
                    {
                        filedata.status = Convert.ToByte(value_status);
                    }

                    string value_bat = row[5];
                    if (!string.IsNullOrWhiteSpace(value_bat))
                    {
                        filedata.bat = Convert.ToByte(value_bat);
                    }

                    string value_rssi = row[6];
                    if (!string.IsNullOrWhiteSpace(value_rssi))
                    {

                        filedata.rssi = Convert.ToByte(value_rssi);
                    }

                    string value_ver = row[7];
                    if (!string.IsNullOrWhiteSpace(value_ver))
                    {
                        filedata.ver = Convert.ToByte(value_ver);
                    }

                    string value_mode = row[8];
                    if (!string.IsNullOrWhiteSpace(value_mode))
                    {
                        filedata.mode = Convert.ToByte(value_mode);
                    }

                    string value_gwmac = row[9];
                    if (!string.IsNullOrWhiteSpace(value_gwmac))
                    {
                        filedata.gwmac = Convert.ToUInt32(value_gwmac);
                    }

                    string value_seq_current = row[10];
                    if (!string.IsNullOrWhiteSpace(value_seq_current))
                    {
                        filedata.seq_current = Convert.ToInt64(value_seq_current);
                    }


                    string value_temper_threshold = row[11];
                    if (!string.IsNullOrWhiteSpace(value_temper_threshold))
                    {
                        filedata.temper_threshold = Convert.ToInt32(value_temper_threshold);
                    }

                    string value_temper_set = row[12];
                    if (!string.IsNullOrWhiteSpace(value_temper_set))
                    {
                        filedata.temper_set = Convert.ToInt32(value_temper_set);
                    }

                    string value_temper_value = row[13];
                    if (!string.IsNullOrWhiteSpace(value_temper_value))
                    {
                        filedata.temper_value = Convert.ToInt32(value_temper_value);
                    }

                    string value_tic_alarm = row[14];
                    if (!string.IsNullOrWhiteSpace(value_tic_alarm))
                    {
                        filedata.tic_alarm = Convert.ToByte(value_tic_alarm);
                    }

                    string value_tic_temper_value = row[15];
                    if (!string.IsNullOrWhiteSpace(value_tic_temper_value))
                    {
                        filedata.tic_temper_value = Convert.ToDouble(value_tic_temper_value);
                    }
                    string value_tic_target_temper = row[16];
                    if (!string.IsNullOrWhiteSpace(value_tic_target_temper))
                    {
                        filedata.tic_target_temper = Convert.ToDouble(value_tic_target_temper);
                    }
                    string value_tic_heating = row[17];
                    if (!string.IsNullOrWhiteSpace(value_tic_heating))
                    {
                        filedata.tic_heating = Convert.ToInt32(value_tic_heating);
                    }
                    string value_pm_status = row[18];
                    if (!string.IsNullOrWhiteSpace(value_pm_status))
                    {
                        filedata.pm_status = Convert.ToByte(value_pm_status);
                    }

                    string value_pm_value = row[19];
                    if (!string.IsNullOrWhiteSpace(value_pm_value))
                    {
                        filedata.pm_value = Convert.ToDouble(value_pm_value);
                    }

                    // The last column is sen.name, which may be null.
                    filedata.device_name = row[20];

                    logs.Add(filedata);
                }
            }

            return logs;
        }
        #endregion
        #endregion
        #endregion

        #region Device Tag Log
        #region tag normal log
        /// <summary>
        /// Lists ds_log_tag rows in the window, optionally for one tag mac, scoped by the user's
        /// site or building through the gateway that recorded the tag's location.
        /// </summary>
        public async Task<ObservableCollection<TagNormalLogDataObject>?> GetTagNormalLogDataListAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, int type, string sortQuery, UserDataObject user)
        {
            StringBuilder query = new StringBuilder();

            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");
            // The upper bound is the midnight after endDate; strDateNow replaces it below when
            // given.
            string strEndDate = endDate.AddDays(1).ToString("yyyy-MM-dd 00:00:00");

            query.Append("SELECT ")
                .Append("t.log_id, t.mac, t.insert_date, t.gwmac, t.code, t.status, lf_id, t.temper, t.seq_current, t.ch, t.grp, t.rssi, t.tag_type, t.bat, t.accel ")
                .Append("FROM ds_log_tag t ")
                .Append("WHERE ")
                .Append("t.insert_date >= '" + strStartDate + "' ");

            // With strDateNow set, only strDateNow bounds the end, and endDate has no effect.
            if (!String.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND t.insert_date < '" + strDateNow + "' ");
            }
            else
            {
                query.Append(" AND t.insert_date < '" + strEndDate + "' ");
            }

            // Only the empty string skips this filter. The mac comparison is an exact match
            // against a quoted literal, so numeric and non-numeric text are both compared as text.
            if (mac_and_name != "")
            {
                query.Append(" and t.mac = '" + EscapeSqlLiteral(mac_and_name) + "' ");
            }

            // EXISTS keeps a tag log when its location gateway maps through area, floor and
            // building to the user's site. Logs whose location_mac has no mapped gateway are then
            // excluded.
            if (user.level == 2)
            {
                query.Append(" AND EXISTS ( ")
                    .Append("     SELECT 1 ")
                    .Append("     FROM ds_tag_gateway tg ")
                    .Append("     JOIN ds_area a ON tg.mapping_area_id = a.area_id ")
                    .Append("     JOIN ds_floor f ON a.floor_id = f.floor_id ")
                    .Append("     JOIN ds_building b ON f.building_id = b.building_id ")
                    .Append("     WHERE tg.mac = t.location_mac ")
                    .Append("     AND b.site_id = " + user.site + ") ");
            }
            else if (user.level == 3)
            {
                // Level 3 applies the same chain but compares the building id; other levels see
                // every row.
                query.Append(" AND EXISTS ( ")
                    .Append("     SELECT 1 ")
                    .Append("     FROM ds_tag_gateway tg ")
                    .Append("     JOIN ds_area a ON tg.mapping_area_id = a.area_id ")
                    .Append("     JOIN ds_floor f ON a.floor_id = f.floor_id ")
                    .Append("     JOIN ds_building b ON f.building_id = b.building_id ")
                    .Append("     WHERE tg.mac = t.location_mac ")
                    .Append("     AND b.building_id = " + user.building + ") ");
            }


            // Ordering uses sortQuery, if any, then log_id desc.
            query.Append(" ORDER BY " + sortQuery + " log_id desc ");
            if (type == 1)
            {
                int startnum = (currentPage - 1) * pageLow;
                query.Append("OFFSET " + startnum.ToString() + " LIMIT " + pageLow.ToString() + "; ");
            }

            string mquery = query.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            ObservableCollection<TagNormalLogDataObject> re = new ObservableCollection<TagNormalLogDataObject>();
            foreach (var item in box)
            {
                TagNormalLogDataObject fileData = new TagNormalLogDataObject();
                // The numbering advances 30 per page, independent of pageLow.
                fileData.no = currentPage * 30 - 30 + re.Count + 1;
                // The first four columns are converted without empty checks. Convert.ToInt32
                // throws FormatException on empty text and returns 0 on null.
                fileData.id = Convert.ToInt32(item[0]);
                fileData.mac = Convert.ToInt32(item[1]);
                // Convert.ToDateTime parses using the current culture and keeps the value as a
                // DateTime, not as formatted text.
                fileData.insert_date = Convert.ToDateTime(item[2]);
                fileData.gwmac = Convert.ToInt32(item[3]);
                // Empty text becomes the marker -99. A null value instead reaches Convert.ToInt32,
                // which returns 0 for null.
                fileData.code = item[4] == "" ? -99 : Convert.ToInt32(item[4]);
                fileData.status = item[5] == "" ? -99 : Convert.ToInt32(item[5]);
                fileData.lf_id = item[6] == "" ? -99 : Convert.ToInt32(item[6]);
                fileData.temper = item[7] == "" ? -99 : Convert.ToInt32(item[7]);
                fileData.seq = item[8] == "" ? -99 : Convert.ToInt32(item[8]);
                fileData.channel = item[9] == "" ? -99 : Convert.ToInt32(item[9]);
                fileData.group = item[10] == "" ? -99 : Convert.ToInt32(item[10]);
                fileData.rssi = item[11] == "" ? -99 : Convert.ToInt32(item[11]);
                fileData.tag_type = item[12] == "" ? -99 : Convert.ToInt32(item[12]);
                fileData.bat = item[13] == "" ? -99 : Convert.ToInt32(item[13]);
                fileData.accel = item[14] == "" ? -99 : Convert.ToInt32(item[14]);

                re.Add(fileData);
            }

            return re;
        }

        /// <summary>
        /// Counts the rows GetTagNormalLogDataListAsync returns when type is not 1, with the same
        /// window, mac and scope rules.
        /// </summary>
        public async Task<int> GetTagNormalLogCountDataListAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, UserDataObject user)
        {
            StringBuilder query = new StringBuilder();

            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");
            string strEndDate = endDate.AddDays(1).ToString("yyyy-MM-dd 00:00:00");

            query.Append("SELECT count(*) as total ")
                .Append("FROM ds_log_tag t ")
                .Append("WHERE ")
                .Append("t.insert_date >= '" + strStartDate + "' ");

            if (!String.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND t.insert_date < '" + strDateNow + "' ");
            }
            else
            {
                query.Append(" AND t.insert_date < '" + strEndDate + "' ");
            }

            if (mac_and_name != "")
            {
                query.Append(" and t.mac = '" + EscapeSqlLiteral(mac_and_name) + "' ");
            }

            if (user.level == 2)
            {
                query.Append(" AND EXISTS ( ")
                    .Append("     SELECT 1 ")
                    .Append("     FROM ds_tag_gateway tg ")
                    .Append("     JOIN ds_area a ON tg.mapping_area_id = a.area_id ")
                    .Append("     JOIN ds_floor f ON a.floor_id = f.floor_id ")
                    .Append("     JOIN ds_building b ON f.building_id = b.building_id ")
                    .Append("     WHERE tg.mac = t.location_mac ")
                    .Append("     AND b.site_id = " + user.site + ") ");
            }
            else if (user.level == 3)
            {
                query.Append(" AND EXISTS ( ")
                    .Append("     SELECT 1 ")
                    .Append("     FROM ds_tag_gateway tg ")
                    .Append("     JOIN ds_area a ON tg.mapping_area_id = a.area_id ")
                    .Append("     JOIN ds_floor f ON a.floor_id = f.floor_id ")
                    .Append("     JOIN ds_building b ON f.building_id = b.building_id ")
                    .Append("     WHERE tg.mac = t.location_mac ")
                    .Append("     AND b.building_id = " + user.building + ") ");
            }

            string mquery = query.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            // The count reads the first cell and throws OverflowException above int.MaxValue.
            int countRow = Convert.ToInt32(box[0][0]);

            return countRow;
        }
        #endregion

        #region tag message log
        /// <summary>
        /// Counts ds_log_tag_message rows whose message contains searchMsg, ignoring case, within
        /// the date window.
        /// </summary>
        public async Task<int> GetTagMessageLogCountDataListAsync(int currentPage, int pageLow, string searchMsg,
            DateTime startDate, DateTime endDate, string strDateNow, UserDataObject user)
        {
            StringBuilder query = new StringBuilder();

            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");
            string strEndDate = endDate.AddDays(1).ToString("yyyy-MM-dd 00:00:00");
            // An empty or null searchMsg produces '%%', which matches every non-null message.
            query.AppendLine("SELECT ")
                .AppendLine("count(*) as total ")
                .AppendLine("FROM ds_log_tag_message t ")
                .Append("WHERE ( message ILIKE '%" + EscapeSqlLiteral(searchMsg) + "%') ")
                .Append("AND insert_date >= '" + strStartDate + "' ");

            if (!String.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND insert_date < '" + strDateNow + "' ");
            }
            else
            {
                query.Append(" AND insert_date < '" + strEndDate + "' ");
            }

            string mquery = query.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            int countRow = Convert.ToInt32(box[0][0]);
            return countRow;
        }

        public async Task<ObservableCollection<TagMessageLogDataObject>> GetTagMessageLogDataListAsync(int currentPage, int pageLow, string searchMsg,
            DateTime startDate, DateTime endDate, string strDateNow, int type, string sortQuery, UserDataObject user)
        {
            StringBuilder query = new StringBuilder();

            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");
            string strEndDate = endDate.AddDays(1).ToString("yyyy-MM-dd 00:00:00");
            int startnum = (currentPage - 1) * pageLow;

            // msg_type is produced in SQL: one fixed label when gwmac is 0 and another otherwise.
            // It is read back as item[7].
            query.AppendLine("  SELECT ")
                .AppendLine("    log_id, mac, gwmac, insert_date, time, msg_id, message, ")
                .AppendLine("    CASE WHEN gwmac = 0 THEN '개별전송' ELSE '단체전송' END AS msg_type ")
                .AppendLine("  FROM ds_log_tag_message t ")
                .Append("  WHERE (message ILIKE '%" + EscapeSqlLiteral(searchMsg) + "%') ")
                .Append("    AND insert_date >= '" + strStartDate + "' ");

            if (!String.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND insert_date < '" + strDateNow + "' ");
            }
            else
            {
                query.Append(" AND insert_date < '" + strEndDate + "' ");
            }

            // No space follows sortQuery's splice point before log_id, so sortQuery should end
            // with a comma and a space.
            query.Append("ORDER BY " + sortQuery + " log_id desc ");
            if (type == 1)
            {
                query.Append("OFFSET " + startnum.ToString() + " LIMIT " + pageLow.ToString() + ";");
            }

            string mquery = query.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            ObservableCollection<TagMessageLogDataObject> re = new ObservableCollection<TagMessageLogDataObject>();
            foreach (var item in box)
            {
                TagMessageLogDataObject fileData = new TagMessageLogDataObject();

                // This numbering advances 10 per page, so page 3's first row is numbered 21.
                fileData.no = currentPage * 10 - 10 + re.Count + 1;
                // msg_id, mac, gwmac and time are converted without empty checks; empty text
                // throws FormatException.
                fileData.msg_id = Convert.ToInt32(item[5]);
                fileData.mac = Convert.ToInt32(item[1]);
                // insert_date is parsed using the current culture; null yields DateTime.MinValue.
                fileData.insert_date = Convert.ToDateTime(item[3]);
                fileData.gwmac = Convert.ToInt32(item[2]);
                fileData.time = Convert.ToInt32(item[4]);

                fileData.message = item[6];

                fileData.msg_type = item[7];

                re.Add(fileData);
            }

            return re;
        }
        #endregion

        #region tag alarm log
        /// <summary>
        /// Lists ds_tag_alarm rows in the window. Search text matches either a tag mac exactly or a
        /// user name partially, and level 2 users are scoped by the alarm's gateway.
        /// </summary>
        public async Task<ObservableCollection<TagAlarmLogDataObject>> GetTagAlarmLogDataListAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, int type, string sortQuery, UserDataObject user)
        {
            StringBuilder query = new StringBuilder();

            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");
            string strEndDate = endDate.AddDays(1).ToString("yyyy-MM-dd 00:00:00");
            int startnum = (currentPage - 1) * pageLow;

            // The search clause carries its own trailing AND, so it can sit between 1=1 and the
            // start_date condition. With no search text it stays empty, and the WHERE clause still
            // reads correctly.
            string strTagMacUserName = "";
            if (!String.IsNullOrEmpty(mac_and_name))
            {
                long longMac;
                bool isMac = long.TryParse(mac_and_name, out longMac);
                if (!isMac)
                {
                    // Non-numeric text searches user_name with ILIKE, a case-insensitive contains
                    // match.
                    strTagMacUserName = "(T.user_name ilike '%" + EscapeSqlLiteral(mac_and_name) + "%') AND ";
                }
                else
                {
                    // Numeric text is compared to T.mac as a quoted literal, an exact match.
                    strTagMacUserName = "(T.mac = '" + mac_and_name + "') AND ";
                }
            }

            query.AppendLine("  SELECT ")
                .AppendLine("    T.alarm_id, T.mac, T.code, T.start_date, T.confirm_date, ")
                .AppendLine("    T.contents, T.confirm_user, T.user_name, T.user_type ")
                .AppendLine("  FROM ds_tag_alarm T ")
                .Append("WHERE 1=1 AND " + strTagMacUserName + " ")
                .Append("T.start_date >= '" + strStartDate + "' ");

            if (!String.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND T.start_date < '" + strDateNow + "' ");
            }
            else
            {
                query.Append(" AND T.start_date < '" + strEndDate + "' ");
            }

            // Only level 2 is scoped here, through T.gwmac; users of any other level see rows from
            // every site.
            if (user.level == 2)
            {
                query.Append(" AND EXISTS ( ")
                    .Append("     SELECT 1 ")
                    .Append("     FROM ds_tag_gateway tg ")
                    .Append("     JOIN ds_area a ON tg.mapping_area_id = a.area_id ")
                    .Append("     JOIN ds_floor f ON a.floor_id = f.floor_id ")
                    .Append("     JOIN ds_building b ON f.building_id = b.building_id ")
                    .Append("     WHERE tg.mac = T.gwmac ")
                    .Append("     AND b.site_id = " + user.site + ") ");
            }

            // The tiebreak is alarm_id desc, so newer alarms come first.
            query.Append(" ORDER BY " + sortQuery + " alarm_id desc ");

            if (type == 1)
            {
                query.Append("OFFSET " + startnum.ToString() + " LIMIT " + pageLow.ToString() + "; ");
            }

            string mquery = query.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            ObservableCollection<TagAlarmLogDataObject> re = new ObservableCollection<TagAlarmLogDataObject>();
            foreach (var item in box)
            {
                TagAlarmLogDataObject fileData = new TagAlarmLogDataObject();

                // The numbering uses pageLow: page 2 with pageLow 25 starts at 26.
                fileData.no = currentPage * pageLow - pageLow + re.Count + 1;
                fileData.id = Convert.ToInt32(item[0]);
                fileData.mac = Convert.ToInt32(item[1]);
                // code is converted without an empty check, so empty text throws FormatException.
                fileData.code = Convert.ToInt32(item[2]);
                // Empty text keeps the date empty; otherwise Convert.ToDateTime parses it using
                // the current culture and it is rewritten to the second.
                fileData.start_date = item[3] != "" ? Convert.ToDateTime(item[3]).ToString("yyyy-MM-dd HH:mm:ss") : "";
                fileData.confirm_date = item[4] != "" ? Convert.ToDateTime(item[4]).ToString("yyyy-MM-dd HH:mm:ss") : "";
                fileData.confirm_cause = item[5];
                fileData.confirm_user = item[6];

                fileData.worker_name = item[7];
                fileData.worker_type = item[8];

                re.Add(fileData);
            }

            return re;
        }

        /// <summary>
        /// Counts tag alarms with the same search clause, window and level 2 scope as
        /// GetTagAlarmLogDataListAsync.
        /// </summary>
        public async Task<int> GetTagAlarmLogCountDataListAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, UserDataObject user)
        {
            StringBuilder query = new StringBuilder();

            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");
            string strEndDate = endDate.AddDays(1).ToString("yyyy-MM-dd 00:00:00");

            string strTagMacUserName = "";
            if (!String.IsNullOrEmpty(mac_and_name))
            {
                long longMac;
                bool isMac = long.TryParse(mac_and_name, out longMac);
                if (!isMac)
                {
                    strTagMacUserName = "(T.user_name ilike '%" + EscapeSqlLiteral(mac_and_name) + "%') AND ";
                }
                else
                {
                    strTagMacUserName = "(T.mac = '" + mac_and_name + "') AND ";
                }
            }

            query.AppendLine("SELECT ")
                .AppendLine("count(*) ")
                .AppendLine("FROM ds_tag_alarm T ")
                .Append("WHERE 1=1 AND " + strTagMacUserName + " ")
                .Append("T.start_date >= '" + strStartDate + "' ");

            // A non-empty strDateNow replaces the midnight-after-endDate bound.
            if (!String.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND T.start_date < '" + strDateNow + "' ");
            }
            else
            {
                query.Append(" AND T.start_date < '" + strEndDate + "' ");
            }

            if (user.level == 2)
            {
                query.Append(" AND EXISTS ( ")
                    .Append("     SELECT 1 ")
                    .Append("     FROM ds_tag_gateway tg ")
                    .Append("     JOIN ds_area a ON tg.mapping_area_id = a.area_id ")
                    .Append("     JOIN ds_floor f ON a.floor_id = f.floor_id ")
                    .Append("     JOIN ds_building b ON f.building_id = b.building_id ")
                    .Append("     WHERE tg.mac = T.gwmac ")
                    .Append("     AND b.site_id = " + user.site + ") ");
            }

            string mquery = query.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);
            // The count reads the first cell; indexing assumes a row came back.
            int countRow = Convert.ToInt32(box[0][0]);

            return countRow;
        }
        #endregion

        #region tag enter log
        /// <summary>
        /// Lists tag entry events together with the worker mapped to the tag and the area of the
        /// gateway that recorded the location. The rows are returned as TagNormalLogDataObject.
        /// </summary>
        public async Task<ObservableCollection<TagNormalLogDataObject>> GetTagEnterLogDataListAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, int type, string sortQuery, UserDataObject user)
        {
            StringBuilder query = new StringBuilder();

            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");
            string strEndDate = endDate.AddDays(1).ToString("yyyy-MM-dd 00:00:00");

            // All three joins are left joins, so an entry with no mapped worker or no mapped
            // gateway still appears, with a null name or area.
            query.AppendLine("SELECT ")
                .AppendLine("T.log_id, W.name, W.worker_type, T.mac, T.insert_date, T.gwmac, T.lf_id, T.location_mac, A.area_name ")
                .AppendLine("FROM ds_log_tag_enter T ")
                .AppendLine("LEFT JOIN ds_view_workers W ON T.mac = W.mapping_tag ")
                .AppendLine("LEFT JOIN ds_tag_gateway G ON T.location_mac = G.mac ")
                .AppendLine("LEFT JOIN ds_area A ON G.mapping_area_id = A.area_id ")
                .Append("WHERE 1=1 AND ")
                .Append("T.insert_date >= '" + strStartDate + "' ");

            // With strDateNow given, it bounds the end instead of endDate.
            if (!String.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND T.insert_date < '" + strDateNow + "' ");
            }
            else
            {
                query.Append(" AND T.insert_date < '" + strEndDate + "' ");
            }

            if (!String.IsNullOrEmpty(mac_and_name))
            {
                long longMac;
                bool isMac = long.TryParse(mac_and_name, out longMac);
                if (!isMac)
                {
                    // Non-numeric text matches the worker's name with ILIKE, so partial names
                    // match.
                    query.Append($" AND (W.name ilike '%{EscapeSqlLiteral(mac_and_name)}%') ");
                }
                else
                {
                    // Numeric text is compared to T.mac as a quoted literal.
                    query.Append($" AND (T.mac = '{mac_and_name}') ");
                }
            }

            // The scope comes from AppendEnterLogSiteScope, so this list and its count apply the
            // same site rule.
            AppendEnterLogSiteScope(query, user);

            // There is no space before log_id, so a non-empty sortQuery must end with a comma.
            query.Append("ORDER BY " + sortQuery + "log_id desc ");
            if (type == 1)
            {
                int startnum = (currentPage - 1) * pageLow;
                query.Append($"OFFSET {startnum} LIMIT {pageLow};");
            }

            string mquery = query.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);
            ObservableCollection<TagNormalLogDataObject> re = new ObservableCollection<TagNormalLogDataObject>();
            foreach (var item in box)
            {
                TagNormalLogDataObject fileData = new TagNormalLogDataObject();
                // The numbering advances 30 per page, independent of pageLow.
                fileData.no = currentPage * 30 - 30 + re.Count + 1;
                fileData.id = Convert.ToInt32(item[0]);
                fileData.mac = Convert.ToInt32(item[3]);
                fileData.insert_date = Convert.ToDateTime(item[4]);
                fileData.gwmac = Convert.ToInt32(item[5]);
                // lf_id has no empty check; empty text throws FormatException, and null becomes 0.
                fileData.lf_id = Convert.ToInt32(item[6]);

                fileData.mapping_user_name = item[1];
                fileData.mapping_user_dept = item[2];

                // location_mac and the area name are kept as text and may be null because of the
                // left joins.
                fileData.location_mac = item[7];
                fileData.location_area_name = item[8];

                re.Add(fileData);
            }

            return re;
        }
        /// <summary>
        /// Counts tag entry events with the same joins, window, search and scope as
        /// GetTagEnterLogDataListAsync.
        /// </summary>
        public async Task<int> GetTagEnterLogCountDataListAsync(int currentPage, int pageLow, string mac_and_name,
            DateTime startDate, DateTime endDate, string strDateNow, UserDataObject user)
        {
            StringBuilder query = new StringBuilder();

            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");
            string strEndDate = endDate.AddDays(1).ToString("yyyy-MM-dd 00:00:00");

            query.AppendLine("SELECT ")
                .AppendLine("count(*) as total ")
                .AppendLine("FROM ds_log_tag_enter T ")
                .AppendLine("LEFT JOIN ds_view_workers W ON T.mac = W.mapping_tag ")
                .AppendLine("LEFT JOIN ds_tag_gateway G ON T.location_mac = G.mac ")
                .AppendLine("LEFT JOIN ds_area A ON G.mapping_area_id = A.area_id ")
                .Append("WHERE 1=1 AND ")
                .Append("T.insert_date >= '" + strStartDate + "' ");

            if (!String.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND T.insert_date < '" + strDateNow + "' ");
            }
            else
            {
                query.Append(" AND T.insert_date < '" + strEndDate + "' ");
            }

            if (!String.IsNullOrEmpty(mac_and_name))
            {
                long longMac;
                bool isMac = long.TryParse(mac_and_name, out longMac);
                if (!isMac)
                {
                    query.Append($" AND (W.name ilike '%{EscapeSqlLiteral(mac_and_name)}%') ");
                }
                else
                {
                    query.Append($" AND (T.mac = '{mac_and_name}') ");
                }
            }

            // The scope is shared with the list method, which keeps the count and the page rows
            // consistent.
            AppendEnterLogSiteScope(query, user);

            string mquery = query.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);
            int countRow = Convert.ToInt32(box[0][0]);

            return countRow;
        }

        /// <summary>A site manager (level 2) sees the entries of its own site's tag gateways; the list and its count share this.</summary>
        private static void AppendEnterLogSiteScope(StringBuilder query, UserDataObject user)
        {
            // Levels other than 2 add nothing here, so building-level users are not narrowed by
            // this helper.
            if (user.level == 2)
            {
                // The subquery refers to T.gwmac, so the calling query must alias ds_log_tag_enter
                // as T.
                query.Append(" AND EXISTS ( ")
                    .Append("     SELECT 1 ")
                    .Append("     FROM ds_tag_gateway tg ")
                    .Append("     JOIN ds_area a ON tg.mapping_area_id = a.area_id ")
                    .Append("     JOIN ds_floor f ON a.floor_id = f.floor_id ")
                    .Append("     JOIN ds_building b ON f.building_id = b.building_id ")
                    .Append("     WHERE tg.mac = T.gwmac ")
                    .Append("     AND b.site_id = " + user.site + ") ");
            }
        }

        #endregion

        #region visitor log
        /// <summary>
        /// Counts visitor records whose name or vehicle number contains searchMsg, ignoring case,
        /// with in_time in the window; level 2 users are scoped by their creator's site.
        /// </summary>
        public async Task<int> GetTagVisitorLogCountDataListAsync(int currentPage, int pageLow, string searchMsg,
            DateTime startDate, DateTime endDate, string strDateNow, UserDataObject user)
        {
            StringBuilder query = new StringBuilder();

            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");
            string strEndDate = endDate.AddDays(1).ToString("yyyy-MM-dd 00:00:00");

            // ds_user joins on create_user = login_id. A level 2 filter on U.site_id drops
            // visitors whose creator has no user row.
            query.AppendLine("SELECT ")
                .AppendLine("count(*) as total ")
                .AppendLine("FROM ds_log_tag_visitor T ")
                .AppendLine(" left join ds_user U on T.create_user = U.login_id ")
                .Append("WHERE 1=1 AND (T.name ILIKE '%" + EscapeSqlLiteral(searchMsg) + "%' OR T.vehicle_number ILIKE '%" + EscapeSqlLiteral(searchMsg) + "%') ")
                .Append("AND T.in_time >= '" + strStartDate + "' ");

            if (!String.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND T.in_time < '" + strDateNow + "' ");
            }
            else
            {
                query.Append(" AND T.in_time < '" + strEndDate + "' ");
            }
            // Only level 2 is scoped; other levels see every visitor.
            if (user.level == 2)
            {
                query.Append("     and U.site_id = " + user.site + " ");
            }

            string mquery = query.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);

            // The count reads the first cell; values above int.MaxValue throw OverflowException.
            int countRow = Convert.ToInt32(box[0][0]);
            return countRow;

        }

        /// <summary>
        /// Lists visitor records with the count method's filters, ordered by sortQuery then T.id
        /// desc, and pages them when type is 1.
        /// </summary>
        public async Task<ObservableCollection<VisitorDataObject>> GetTagVisitorLogDataListAsync(int currentPage, int pageLow, string searchMsg,
            DateTime startDate, DateTime endDate, string strDateNow, int type, string sortQuery, UserDataObject user)
        {
            StringBuilder query = new StringBuilder();

            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");
            string strEndDate = endDate.AddDays(1).ToString("yyyy-MM-dd 00:00:00");
            int startnum = (currentPage - 1) * pageLow;

            // visit_date is formatted by PostgreSQL's TO_CHAR, so it reaches the object as
            // date-only text without C# parsing.
            query.AppendLine("  SELECT ")
                .AppendLine("    TO_CHAR(T.in_time, 'YYYY-MM-DD') AS visit_date, ")
                .AppendLine("    T.name, ")
                .AppendLine("    T.company_name, ")
                .AppendLine("    T.phone, ")
                .AppendLine("    T.visit_gate, ")
                .AppendLine("    T.guard, ")
                .AppendLine("    T.visit_purpose, ")
                .AppendLine("    T.vehicle_kind, ")
                .AppendLine("    T.vehicle_number, ")
                .AppendLine("    T.in_time, ")
                .AppendLine("    T.out_time, ")
                .AppendLine("    T.phone_sticker, ")
                .AppendLine("    T.visit_ppe_pay, ")
                .AppendLine("    T.visit_ppe_rtr ")
                .AppendLine("  FROM ds_log_tag_visitor T ")
                .AppendLine(" left join ds_user U on T.create_user = U.login_id ")
                .Append("  WHERE (T.name ILIKE '%" + EscapeSqlLiteral(searchMsg) + "%' OR T.vehicle_number ILIKE '%" + EscapeSqlLiteral(searchMsg) + "%') ")
                .Append("    AND T.in_time >= '" + strStartDate + "' ");

            if (!String.IsNullOrEmpty(strDateNow))
            {
                query.Append(" AND T.in_time < '" + strDateNow + "' ");
            }
            else
            {
                query.Append(" AND T.in_time < '" + strEndDate + "' ");
            }
            if (user.level == 2)
            {
                query.Append("     and U.site_id = " + user.site + " ");
            }
            // There is no space before T.id, so a non-empty sortQuery must end with a comma.
            query.Append("ORDER BY " + sortQuery + "T.id desc ");

            if (type == 1)
            {
                query.Append("OFFSET " + startnum.ToString() + " LIMIT " + pageLow.ToString() + "; ");
            }

            string mquery = query.ToString();

            var box = await SOLDERAQueryClient.Instance.TrySelectQuery(mquery);
            ObservableCollection<VisitorDataObject> resultBox = new ObservableCollection<VisitorDataObject>();
            foreach (var item in box)
            {
                VisitorDataObject fileData = new VisitorDataObject();

                // The numbering uses pageLow: page 2 with pageLow 10 starts at 11.
                fileData.SequenceNum = currentPage * pageLow - pageLow + resultBox.Count + 1;
                fileData.VisitDate = item[0];
                fileData.VisitorName = item[1];
                fileData.Company = item[2];
                fileData.Phone = item[3];
                fileData.VisitGate = item[4];
                fileData.Guard = item[5];
                fileData.VisitPurpose = item[6];
                fileData.VehicleKind = item[7];
                fileData.VehicleNumber = item[8];

                // Empty text leaves the time empty; otherwise it is parsed using the current
                // culture and rewritten to the second.
                fileData.InTime = item[9] != "" ? Convert.ToDateTime(item[9]).ToString("yyyy-MM-dd HH:mm:ss") : "";
                fileData.OutTime = item[10] != "" ? Convert.ToDateTime(item[10]).ToString("yyyy-MM-dd HH:mm:ss") : "";

                // Only an exact "Y" sets true; "y", null or any other text gives false.
                fileData.Phone_sticker_y = item[11] == "Y" ? true : false;
                fileData.Visit_ppe_pay_y = item[12] == "Y" ? true : false;
                fileData.Visit_ppe_rtr_y = item[13] == "Y" ? true : false;
                resultBox.Add(fileData);

            }

            return resultBox;

        }
        #endregion
        #endregion

        /// <summary>
        /// Doubles each single quote so the text stays inside a quoted SQL literal; for example,
        /// it's becomes it''s. A null input returns null through ?., and concatenated into a string
        /// it then adds nothing.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
