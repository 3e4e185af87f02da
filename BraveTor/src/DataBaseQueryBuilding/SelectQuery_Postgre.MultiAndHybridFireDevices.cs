/*
 * Builds PostgreSQL query text for three device groups and reads the results back: gateways of
 * type MGW-100 or AGW-400M, sensors of type LSN-404L, LSN-405L or LSN-406L, and gateways of type
 * MGW-100 or AGW-447. Each group has a paged list method and a count method, and both build the
 * same filter fragment. That fragment matches free text against mac or name, and adds an optional
 * type and optional site, building and floor ids taken from the joined ds_view_floor. Every query
 * goes through SOLDERAQueryClient.Instance.TrySelectQuery, and the methods read the string grid it
 * returns by column position. A caller pages by pairing one count call with list calls that pass
 * the same search arguments.
 */
using BraveTor.Connections;
using BraveTor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
namespace BraveTor.DataBaseQueryBuilding
{
    internal partial class SelectQuery_Postgre
    {
        /// <summary>
        /// Accepts one identifier, or several joined by dots, each made of letters, digits and
        /// underscores and not starting with a digit, and returns it unchanged. Anything else
        /// throws ArgumentException, including null, empty text, spaces or a trailing keyword. For
        /// example "gw.mac" and "site_name" pass, while "gw.mac desc" and "1col" throw. This is the
        /// only check applied to the ORDER BY column before it is spliced into the SQL text.
        /// </summary>
        private static string OrderColumnIdentifier(string column)
        {
            // The ^ and $ anchors force the whole string to match, so a valid identifier followed
            // by extra text is refused. The null test comes first because Regex.IsMatch throws
            // ArgumentNullException on null input.
            if (column == null || !Regex.IsMatch(column, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)*$"))
                throw new ArgumentException("Invalid order column.", nameof(column));
            return column;
        }

        /// <summary>
        /// Returns the sort direction as empty, ASC or DESC in any letter case, and throws
        /// ArgumentException for anything else. The returned text keeps the caller's casing, so "
        /// desc " comes back as "desc". An empty result leaves ORDER BY with PostgreSQL's default
        /// ascending order.
        /// </summary>
        private static string OrderDirectionKeyword(string state)
        {
            // The ?? turns null into empty text before Trim is called, so a missing direction is
            // treated the same as an empty one.
            string direction = state?.Trim() ?? "";
            // An empty direction fails the first clause, skips both keyword comparisons and is
            // returned as is.
            if (direction.Length != 0
                && !direction.Equals("ASC", StringComparison.OrdinalIgnoreCase)
                && !direction.Equals("DESC", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Invalid order direction.", nameof(state));
            return direction;
        }

        /// <summary>
        /// Returns one page of MGW-100 and AGW-400M gateways, each joined to its site, building and
        /// floor names. currentPage is 1-based and rowCount is the page size. The order column and
        /// direction are validated while the query text is built, so an invalid value throws before
        /// the database is contacted.
        /// </summary>
        public async Task<List<SOLDERAGatewayDataObject>> GetMultiFireGatewayDataListAsync(int currentPage, string listOrderColumn, string listOrderState, string searchNormal, string searchType, SiteDataObject? searchSite, BuildingDataObject? searchBuilding, FloorDataObject? searchFloor, int rowCount)
        {
            // Single quotes are doubled, so search text O'Neil becomes O''Neil inside the quoted
            // literal. A null input stays null and interpolates as nothing.
            string? safeNormal = searchNormal?.Replace("'", "''");
            // safeType is only used when the type filter below is added.
            string? safeType = searchType?.Replace("'", "''");

            ///검색조건 쿼리
            string queryAddString = "";

            // This fragment is added unconditionally. With empty or null search text the pattern
            // is '%%', which ILIKE matches against any non-null mac or name, so only rows where
            // both are null drop out. Only quotes are escaped, so % and _ typed into the search
            // act as ILIKE wildcards.
            queryAddString += $"AND ( gw.mac::text ILIKE '%{safeNormal}%' OR gw.name ILIKE '%{safeNormal}%' ) ";

            // The literal "전체" turns off the type filter. Any other value, null included, adds an
            // equality test, and a null searchType produces gw.type = ''. A type outside the fixed
            // IN list further down returns no rows, because both conditions must hold.
            if (searchType != "전체")
            {
                queryAddString += $"AND gw.type = '{safeType}' ";
            }

            // The site, building and floor filters are independent and combine with AND. Each id
            // is written as a quoted literal, which PostgreSQL converts to the column's type when
            // comparing.
            if (searchSite != null)
            {
                queryAddString += $"AND vf.site_id = '{searchSite.id}' ";
            }

            // Giving both a site and a building narrows the result to rows matching both. A
            // building belonging to another site yields an empty page rather than an error.
            if (searchBuilding != null)
            {
                queryAddString += $"AND vf.building_id = '{searchBuilding.id}' ";
            }

            // The floor test uses vf.floor_id from the joined view, not gw.floor_id.
            if (searchFloor != null)
            {
                queryAddString += $"AND vf.floor_id = '{searchFloor.id}' ";
            }

            ///각종 쿼리 관련 변수 
            int rowsPerPage = rowCount;
            // OFFSET counts the rows before the requested page. Page 3 at 20 rows per page gives
            // (3 - 1) * 20 = 40, so rows 41 to 60 are returned. Page 1 gives offset 0, while page
            // 0 gives a negative offset, which PostgreSQL rejects.
            int rowIndex = (currentPage - 1) * rowsPerPage;

            // The SELECT column order fixes the positions read below: mac is index 0, type 1,
            // create_date 2, and so on through floor_name at 21. Adding or moving a column here
            // means shifting every rowStrList index. WHERE 1=1 lets each filter fragment start
            // with AND.
            string query = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine($"   gw.mac, ")
                .AppendLine($"   gw.type, ")
                .AppendLine($"   gw.create_date, ")
                .AppendLine($"   gw.floor_id, ")
                .AppendLine($"   gw.name, ")
                .AppendLine($"   gw.x_pos, ")
                .AppendLine($"   gw.y_pos, ")
                .AppendLine($"   gw.recv_date, ")
                .AppendLine($"   gw.update_date, ")
                .AppendLine($"   gw.status, ")
                .AppendLine($"   gw.ip_addr, ")
                .AppendLine($"   gw.id, ")
                .AppendLine($"   gw.ver, ")
                .AppendLine($"   gw.plug, ")
                .AppendLine($"   gw.gid, ")
                .AppendLine($"   gw.ch, ")
                .AppendLine($"   vf.site_id, ")
                .AppendLine($"   vf.site_name, ")
                .AppendLine($"   vf.building_id, ")
                .AppendLine($"   vf.building_name, ")
                .AppendLine($"   vf.floor_no, ")
                .AppendLine($"   vf.floor_name ")
                .AppendLine($"FROM ds_gateway gw ")
                .AppendLine($"JOIN ds_view_floor vf ON gw.mac = vf.mac ")
                .AppendLine($"WHERE 1=1 ")
                .AppendLine($"   AND gw.type IN ('MGW-100', 'AGW-400M') ")
                .AppendLine($"{queryAddString}")
                .AppendLine($"ORDER BY {OrderColumnIdentifier(listOrderColumn)} {OrderDirectionKeyword(listOrderState)} ")
                .Append($"OFFSET {rowIndex} LIMIT {rowsPerPage};")
                .ToString();

            // Each result row arrives as a list of strings in SELECT order, and the code below
            // reads the cells by position only.
            List<List<string>> selectData = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            // The list is created before the loop, so a query with no rows returns an empty list
            // rather than null.
            List<SOLDERAGatewayDataObject> SOLDERAGatewayDataList = new List<SOLDERAGatewayDataObject>();
            // Rows are added in the order the database returned them, so the list keeps the ORDER
            // BY sequence.
            foreach (List<string> rowStrList in selectData)
            {
                string mac_ = rowStrList[0];
                string productCode = rowStrList[1];
                string createDate = rowStrList[2];

                // A row with null mac, type or create_date is skipped entirely rather than filled
                // with defaults. The returned list can therefore be shorter than the page size
                // even when more rows exist.
                if (mac_ != null && productCode != null && createDate != null)
                {
                    // mac must parse as an unsigned 32-bit decimal number. Any other text throws
                    // FormatException or OverflowException and ends the whole call with no partial
                    // list.
                    SOLDERAGatewayDataObject SOLDERAGatewayData = new SOLDERAGatewayDataObject(UInt32.Parse(mac_), productCode, createDate);

                    string floor_id_ = rowStrList[3];
                    // Each optional numeric column follows this pattern. Null or whitespace-only
                    // text leaves the property as the constructor set it; any other text must
                    // parse, or the call throws.
                    if (floor_id_ != null && !floor_id_.Trim().Equals(""))
                        SOLDERAGatewayData.floor_id = int.Parse(floor_id_);

                    // Text columns such as name are copied as they are, null included.
                    SOLDERAGatewayData.name = rowStrList[4];

                    string x_pos_ = rowStrList[5];
                    if (x_pos_ != null && !x_pos_.Trim().Equals(""))
                        SOLDERAGatewayData.x_pos = Convert.ToDouble(x_pos_);

                    string y_pos_ = rowStrList[6];
                    if (y_pos_ != null && !y_pos_.Trim().Equals(""))
                        SOLDERAGatewayData.y_pos = Convert.ToDouble(y_pos_);

                    // recv_date and update_date stay as the text the query client produced; they
                    // are not parsed into dates.
                    SOLDERAGatewayData.recv_date = rowStrList[7];
                    SOLDERAGatewayData.update_date = rowStrList[8];

                    string status_ = rowStrList[9];
                    // status, id, ver, plug, gid and ch are stored as bytes, so any value outside
                    // 0 to 255 throws OverflowException.
                    if (status_ != null && !status_.Trim().Equals(""))
                        SOLDERAGatewayData.status = Convert.ToByte(status_);

                    SOLDERAGatewayData.ip_addr = rowStrList[10];

                    string id_ = rowStrList[11];
                    if (id_ != null && !id_.Trim().Equals(""))
                        SOLDERAGatewayData.id = byte.Parse(id_);

                    string ver_ = rowStrList[12];
                    if (ver_ != null && !ver_.Trim().Equals(""))
                        SOLDERAGatewayData.ver = byte.Parse(ver_);

                    string plug_ = rowStrList[13];
                    if (plug_ != null && !plug_.Trim().Equals(""))
                        SOLDERAGatewayData.plug = byte.Parse(plug_);

                    string gid_ = rowStrList[14];
                    if (gid_ != null && !gid_.Trim().Equals(""))
                        SOLDERAGatewayData.gid = byte.Parse(gid_);

                    string ch_ = rowStrList[15];
                    if (ch_ != null && !ch_.Trim().Equals(""))
                        SOLDERAGatewayData.ch = byte.Parse(ch_);

                    // Indices 16 to 21 come from ds_view_floor rather than ds_gateway, matching
                    // the vf columns at the end of the SELECT.
                    string site_id_ = rowStrList[16];
                    if (site_id_ != null && !site_id_.Trim().Equals(""))
                        SOLDERAGatewayData.site_id = int.Parse(site_id_);

                    SOLDERAGatewayData.site_name = rowStrList[17];

                    string building_id_ = rowStrList[18];
                    if (building_id_ != null && !building_id_.Trim().Equals(""))
                        SOLDERAGatewayData.building_id = int.Parse(building_id_);

                    SOLDERAGatewayData.building_name = rowStrList[19];

                    string floor_no_ = rowStrList[20];
                    if (floor_no_ != null && !floor_no_.Trim().Equals(""))
                        SOLDERAGatewayData.floor_no = int.Parse(floor_no_);

                    SOLDERAGatewayData.floor_name = rowStrList[21];

                    SOLDERAGatewayDataList.Add(SOLDERAGatewayData);
                }
            }

            return SOLDERAGatewayDataList;
        }


        /// <summary>
        /// Counts the gateways the list method would return across all pages for the same search
        /// arguments, with no paging or ordering. A caller can derive the page count from it: 45
        /// rows at 20 per page is 3 pages.
        /// </summary>
        public async Task<int> GetMultiFireGatewayCountAsync(string searchNormal, string searchType, SiteDataObject? searchSite, BuildingDataObject? searchBuilding, FloorDataObject? searchFloor)
        {
            string? safeNormal = searchNormal?.Replace("'", "''");
            string? safeType = searchType?.Replace("'", "''");

            /// 검색조건 쿼리
            string queryAddString = "";
            // This fragment must stay identical to the one in GetMultiFireGatewayDataListAsync, or
            // the count and the listed rows drift apart.
            queryAddString += $"AND ( gw.mac::text ILIKE '%{safeNormal}%' OR gw.name ILIKE '%{safeNormal}%' ) ";

            if (searchType != "전체")
            {
                queryAddString += $"AND gw.type = '{safeType}' ";
            }

            if (searchSite != null)
            {
                queryAddString += $"AND vf.site_id = '{searchSite.id}' ";
            }

            if (searchBuilding != null)
            {
                queryAddString += $"AND vf.building_id = '{searchBuilding.id}' ";
            }

            if (searchFloor != null)
            {
                queryAddString += $"AND vf.floor_id = '{searchFloor.id}' ";
            }

            // The inner column list has no effect on COUNT(*); only the FROM, JOIN and WHERE parts
            // decide the number returned.
            string query = new StringBuilder()
                .AppendLine("SELECT COUNT(*) AS \"TotalRows\" ")
                .AppendLine("FROM ( ")
                .AppendLine("   SELECT ")
                .AppendLine("       gw.mac, ")
                .AppendLine("       gw.name, ")
                .AppendLine("       gw.type, ")
                .AppendLine("       gw.floor_id, ")
                .AppendLine("       gw.x_pos, ")
                .AppendLine("       gw.y_pos, ")
                .AppendLine("       gw.create_date, ")
                .AppendLine("       gw.recv_date, ")
                .AppendLine("       gw.update_date, ")
                .AppendLine("       gw.status, ")
                .AppendLine("       gw.ip_addr, ")
                .AppendLine("       gw.ver, ")
                .AppendLine("       gw.id, ")
                .AppendLine("       gw.plug, ")
                .AppendLine("       gw.gid, ")
                .AppendLine("       gw.ch, ")
                .AppendLine("       vf.site_id, ")
                .AppendLine("       vf.site_name, ")
                .AppendLine("       vf.building_id, ")
                .AppendLine("       vf.building_name, ")
                .AppendLine("       vf.floor_no, ")
                .AppendLine("       vf.floor_name ")
                .AppendLine("   FROM ds_gateway gw ")
                .AppendLine("   JOIN ds_view_floor vf ON gw.mac = vf.mac ")
                .AppendLine("   WHERE 1=1 ")
                .AppendLine("       AND gw.type IN ('MGW-100', 'AGW-400M') ")
                .AppendLine($"{queryAddString}")
                .AppendLine(") AS \"MultiFireGateway\" ")
                .Append(";")
                .ToString();

            List<List<string>> selectData = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            // TotalRows starts at -1, so a call that returns no row can be told apart from a real
            // count of 0.
            int TotalRows = -1;
            foreach (List<string> rowStrList in selectData)
            {
                // Convert.ToInt32 turns a null cell into 0 and throws FormatException on
                // non-numeric text. If several rows came back, the last one would win.
                TotalRows = Convert.ToInt32(rowStrList[0]);
            }
            return TotalRows;
        }
        /// <summary>
        /// Returns one page of LSN-404L, LSN-405L and LSN-406L sensors, with their readings,
        /// thresholds, lsnl_ measurements and location names. Paging and ordering behave as in
        /// GetMultiFireGatewayDataListAsync, but the filter fragment uses the sen alias in place of
        /// gw.
        /// </summary>
        public async Task<List<SOLDERASensorDataObject>> GetHybridFireSensorDataListAsync(
            int currentPage,
            string listOrderColumn,
            string listOrderState,
            string searchNormal,
            string searchType,
            SiteDataObject? searchSite,
            BuildingDataObject? searchBuilding,
            FloorDataObject? searchFloor,
            int rowCount)
        {
            // Quotes are doubled the same way as in the gateway methods, and null inputs stay
            // null.
            string? safeNormal = searchNormal?.Replace("'", "''");
            string? safeType = searchType?.Replace("'", "''");

            /// 검색조건 쿼리를 세그먼트화된 방식으로 구성
            string queryAddString = "";
            // This is the same unconditional free-text match as in the gateway queries, applied to
            // sen.mac and sen.name.
            queryAddString += $"AND ( sen.mac::text ILIKE '%{safeNormal}%' OR sen.name ILIKE '%{safeNormal}%' ) ";

            // The literal "전체" again turns off the type filter. A specific type outside the three
            // LSN types in the IN list yields no rows.
            if (searchType != "전체")
            {
                queryAddString += $"AND sen.type = '{safeType}' ";
            }

            // The location filters come from ds_view_floor, joined on the sensor's mac.
            if (searchSite != null)
            {
                queryAddString += $"AND vf.site_id = '{searchSite.id}' ";
            }

            if (searchBuilding != null)
            {
                queryAddString += $"AND vf.building_id = '{searchBuilding.id}' ";
            }

            if (searchFloor != null)
            {
                queryAddString += $"AND vf.floor_id = '{searchFloor.id}' ";
            }

            /// 각종 쿼리 관련 변수 계산
            int rowsPerPage = rowCount;
            // Paging is 1-based as in the gateway list: page 2 at 50 rows gives offset 50. The
            // SELECT that follows lists 44 columns, which the loop reads as indices 0 through 43.
            int rowIndex = (currentPage - 1) * rowsPerPage;

            /// 전체 쿼리 구성
            string query = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine($"   sen.mac, ")
                .AppendLine($"   sen.type, ")
                .AppendLine($"   sen.create_date, ")
                .AppendLine($"   sen.floor_id, ")
                .AppendLine($"   sen.name, ")
                .AppendLine($"   sen.x_pos, ")
                .AppendLine($"   sen.y_pos, ")
                .AppendLine($"   sen.recv_date, ")
                .AppendLine($"   sen.update_date, ")
                .AppendLine($"   sen.code, ")
                .AppendLine($"   sen.status, ")
                .AppendLine($"   sen.flame, ")
                .AppendLine($"   sen.smoke, ")
                .AppendLine($"   sen.temper, ")
                .AppendLine($"   sen.bat, ")
                .AppendLine($"   sen.rssi, ")
                .AppendLine($"   sen.ver, ")
                .AppendLine($"   sen.mode, ")
                .AppendLine($"   sen.gwmac, ")
                .AppendLine($"   sen.seq_start, ")
                .AppendLine($"   sen.seq_current, ")
                .AppendLine($"   sen.seq_recv_num, ")
                .AppendLine($"   sen.sensor_use, ")
                .AppendLine($"   sen.flame_thresh, ")
                .AppendLine($"   sen.flame_keep_thresh, ")
                .AppendLine($"   sen.smoke_thresh, ")
                .AppendLine($"   sen.temper_thresh, ")
                .AppendLine($"   sen.difftemper_thresh, ")
                .AppendLine($"   sen.lsnl_model, ")
                .AppendLine($"   sen.lsnl_24v_status, ")
                .AppendLine($"   sen.lsnl_24v_value, ")
                .AppendLine($"   sen.lsnl_sen_adc, ")
                .AppendLine($"   sen.lsnl_24v_adc, ")
                .AppendLine($"   sen.lsnl_sen_ran_h, ")
                .AppendLine($"   sen.lsnl_sen_ran_l, ")
                .AppendLine($"   sen.lsnl_24v_ran_h, ")
                .AppendLine($"   sen.lsnl_24v_ran_l, ")
                .AppendLine($"   sen.lsnl_range_over, ")
                .AppendLine($"   vf.site_id, ")
                .AppendLine($"   vf.site_name, ")
                .AppendLine($"   vf.building_id, ")
                .AppendLine($"   vf.building_name, ")
                .AppendLine($"   vf.floor_no, ")
                .AppendLine($"   vf.floor_name ")
                .AppendLine($"FROM ds_sensor sen ")
                .AppendLine($"JOIN ds_view_floor vf ON sen.mac = vf.mac ")
                .AppendLine($"WHERE 1=1 ")
                .AppendLine($"   AND sen.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L') ")
                .AppendLine($"{queryAddString}")
                .AppendLine($"ORDER BY {OrderColumnIdentifier(listOrderColumn)} {OrderDirectionKeyword(listOrderState)} ")
                .Append($"OFFSET {rowIndex} LIMIT {rowsPerPage};")
                .ToString();

            /// 쿼리 실행
            List<List<string>> selectData = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            /// 쿼리 결과 처리
            List<SOLDERASensorDataObject> SOLDERASensorDataList = new List<SOLDERASensorDataObject>();
            // The index positions in this loop must match the SELECT list exactly. For example,
            // sen.code is 9, status is 10, and the vf location columns start at 38.
            foreach (List<string> rowStrList in selectData)
            {
                string mac_ = rowStrList[0];
                string codeIndex = rowStrList[1];
                string createDate = rowStrList[2];

                // As with gateways, a row missing mac, type or create_date is dropped rather than
                // partly filled.
                if (mac_ != null && codeIndex != null && createDate != null)
                {
                    // 1. 객체 생성 및 필드 할당
                    SOLDERASensorDataObject SOLDERASensorData = new SOLDERASensorDataObject(UInt32.Parse(mac_), codeIndex, createDate);

                    // 2. 세그먼트화된 각 필드 처리
                    string floor_id_ = rowStrList[3];
                    // Null or blank cells leave the property at its constructor value; any other
                    // text must parse, or the call throws.
                    if (floor_id_ != null && !floor_id_.Trim().Equals(""))
                        SOLDERASensorData.floor_id = int.Parse(floor_id_);

                    SOLDERASensorData.name = rowStrList[4];

                    string x_pos_ = rowStrList[5];
                    if (x_pos_ != null && !x_pos_.Trim().Equals(""))
                        SOLDERASensorData.x_pos = Convert.ToDouble(x_pos_);

                    string y_pos_ = rowStrList[6];
                    if (y_pos_ != null && !y_pos_.Trim().Equals(""))
                        SOLDERASensorData.y_pos = Convert.ToDouble(y_pos_);

                    SOLDERASensorData.recv_date = rowStrList[7];
                    SOLDERASensorData.update_date = rowStrList[8];

                    // code, status, flame, smoke, bat and rssi go through Convert.ToByte, so each
                    // must be a decimal from 0 to 255. temper is the exception and is read as a
                    // 32-bit integer.
                    string code_ = rowStrList[9];
                    if (code_ != null && !code_.Trim().Equals(""))
                        SOLDERASensorData.code = Convert.ToByte(code_);

                    string status_ = rowStrList[10];
                    if (status_ != null && !status_.Trim().Equals(""))
                        SOLDERASensorData.status = Convert.ToByte(status_);

                    string flame_ = rowStrList[11];
                    if (flame_ != null && !flame_.Trim().Equals(""))
                        SOLDERASensorData.flame = Convert.ToByte(flame_);

                    string smoke_ = rowStrList[12];
                    if (smoke_ != null && !smoke_.Trim().Equals(""))
                        SOLDERASensorData.smoke = Convert.ToByte(smoke_);

                    string temper_ = rowStrList[13];
                    if (temper_ != null && !temper_.Trim().Equals(""))
                        SOLDERASensorData.temper = Convert.ToInt32(temper_);

                    string bat_ = rowStrList[14];
                    if (bat_ != null && !bat_.Trim().Equals(""))
                        SOLDERASensorData.bat = Convert.ToByte(bat_);

                    string rssi_ = rowStrList[15];
                    if (rssi_ != null && !rssi_.Trim().Equals(""))
                        SOLDERASensorData.rssi = Convert.ToByte(rssi_);

                    // ver is kept as raw text here, whereas the gateway lists parse their ver
                    // column into a byte.
                    SOLDERASensorData.ver = rowStrList[16];

                    string mode_ = rowStrList[17];
                    if (mode_ != null && !mode_.Trim().Equals(""))
                        SOLDERASensorData.mode = byte.Parse(mode_);

                    // gwmac is parsed as an unsigned 32-bit number, just like mac.
                    string gwmac_ = rowStrList[18];
                    if (gwmac_ != null && !gwmac_.Trim().Equals(""))
                        SOLDERASensorData.gwmac = UInt32.Parse(gwmac_);

                    // The three seq_ columns at indices 19 to 21 are read as 64-bit integers.
                    string seq_start_ = rowStrList[19];
                    if (seq_start_ != null && !seq_start_.Trim().Equals(""))
                        SOLDERASensorData.seq_start = Int64.Parse(seq_start_);

                    string seq_current_ = rowStrList[20];
                    if (seq_current_ != null && !seq_current_.Trim().Equals(""))
                        SOLDERASensorData.seq_current = Int64.Parse(seq_current_);

                    string seq_recv_num_ = rowStrList[21];
                    if (seq_recv_num_ != null && !seq_recv_num_.Trim().Equals(""))
                        SOLDERASensorData.seq_recv_num = Int64.Parse(seq_recv_num_);

                    // sensor_use and the flame, flame-keep, smoke, temper and difftemper
                    // thresholds are bytes, so a stored value above 255 throws.
                    string sensor_use_ = rowStrList[22];
                    if (sensor_use_ != null && !sensor_use_.Trim().Equals(""))
                        SOLDERASensorData.sensor_use = byte.Parse(sensor_use_);

                    string flame_thresh_ = rowStrList[23];
                    if (flame_thresh_ != null && !flame_thresh_.Trim().Equals(""))
                        SOLDERASensorData.flame_thresh = byte.Parse(flame_thresh_);

                    string flame_keep_thresh_ = rowStrList[24];
                    if (flame_keep_thresh_ != null && !flame_keep_thresh_.Trim().Equals(""))
                        SOLDERASensorData.flame_keep_thresh = byte.Parse(flame_keep_thresh_);

                    string smoke_thresh_ = rowStrList[25];
                    if (smoke_thresh_ != null && !smoke_thresh_.Trim().Equals(""))
                        SOLDERASensorData.smoke_thresh = byte.Parse(smoke_thresh_);

                    string temper_thresh_ = rowStrList[26];
                    if (temper_thresh_ != null && !temper_thresh_.Trim().Equals(""))
                        SOLDERASensorData.temper_thresh = byte.Parse(temper_thresh_);

                    string difftemper_thresh_ = rowStrList[27];
                    if (difftemper_thresh_ != null && !difftemper_thresh_.Trim().Equals(""))
                        SOLDERASensorData.difftemper_thresh = byte.Parse(difftemper_thresh_);

                    // lsnl_model and lsnl_24v_status are also bytes.
                    string lsnl_model_ = rowStrList[28];
                    if (lsnl_model_ != null && !lsnl_model_.Trim().Equals(""))
                        SOLDERASensorData.lsnl_model = byte.Parse(lsnl_model_);

                    string lsnl_24v_status_ = rowStrList[29];
                    if (lsnl_24v_status_ != null && !lsnl_24v_status_.Trim().Equals(""))
                        SOLDERASensorData.lsnl_24v_status = byte.Parse(lsnl_24v_status_);

                    string lsnl_24v_value_ = rowStrList[30];
                    if (lsnl_24v_value_ != null && !lsnl_24v_value_.Trim().Equals(""))
                        SOLDERASensorData.lsnl_24v_value = double.Parse(lsnl_24v_value_);

                    // The two ADC columns and the four range columns (indices 31 to 36) are
                    // unsigned 16-bit. Values from 0 to 65535 parse; a negative or larger value
                    // throws.
                    string lsnl_sen_adc_ = rowStrList[31];
                    if (lsnl_sen_adc_ != null && !lsnl_sen_adc_.Trim().Equals(""))
                        SOLDERASensorData.lsnl_sen_adc = UInt16.Parse(lsnl_sen_adc_);

                    string lsnl_24v_adc_ = rowStrList[32];
                    if (lsnl_24v_adc_ != null && !lsnl_24v_adc_.Trim().Equals(""))
                        SOLDERASensorData.lsnl_24v_adc = UInt16.Parse(lsnl_24v_adc_);

                    string lsnl_sen_ran_h_ = rowStrList[33];
                    if (lsnl_sen_ran_h_ != null && !lsnl_sen_ran_h_.Trim().Equals(""))
                        SOLDERASensorData.lsnl_sen_ran_h = UInt16.Parse(lsnl_sen_ran_h_);

                    string lsnl_sen_ran_l_ = rowStrList[34];
                    if (lsnl_sen_ran_l_ != null && !lsnl_sen_ran_l_.Trim().Equals(""))
                        SOLDERASensorData.lsnl_sen_ran_l = UInt16.Parse(lsnl_sen_ran_l_);

                    string lsnl_24v_ran_h_ = rowStrList[35];
                    if (lsnl_24v_ran_h_ != null && !lsnl_24v_ran_h_.Trim().Equals(""))
                        SOLDERASensorData.lsnl_24v_ran_h = UInt16.Parse(lsnl_24v_ran_h_);

                    string lsnl_24v_ran_l_ = rowStrList[36];
                    if (lsnl_24v_ran_l_ != null && !lsnl_24v_ran_l_.Trim().Equals(""))
                        SOLDERASensorData.lsnl_24v_ran_l = UInt16.Parse(lsnl_24v_ran_l_);

                    string lsnl_range_over_ = rowStrList[37];
                    if (lsnl_range_over_ != null && !lsnl_range_over_.Trim().Equals(""))
                        SOLDERASensorData.lsnl_range_over = byte.Parse(lsnl_range_over_);

                    // Indices 38 to 43 are the vf location columns, which follow all the sensor
                    // columns.
                    string site_id_ = rowStrList[38];
                    if (site_id_ != null && !site_id_.Trim().Equals(""))
                        SOLDERASensorData.site_id = int.Parse(site_id_);

                    SOLDERASensorData.site_name = rowStrList[39];

                    string building_id_ = rowStrList[40];
                    if (building_id_ != null && !building_id_.Trim().Equals(""))
                        SOLDERASensorData.building_id = int.Parse(building_id_);

                    SOLDERASensorData.building_name = rowStrList[41];

                    string floor_no_ = rowStrList[42];
                    if (floor_no_ != null && !floor_no_.Trim().Equals(""))
                        SOLDERASensorData.floor_no = int.Parse(floor_no_);

                    SOLDERASensorData.floor_name = rowStrList[43];

                    // 3. 최종 리스트에 추가
                    SOLDERASensorDataList.Add(SOLDERASensorData);
                }
            }

            // The list is empty when the page has no rows or when every row was skipped.
            return SOLDERASensorDataList;
        }

        /// <summary>
        /// Counts the sensors matching the same filters as GetHybridFireSensorDataListAsync, for
        /// paging, and returns -1 when the query yields no row.
        /// </summary>
        public async Task<int> GetHybridFireSensorCountAsync(string searchNormal, string searchType, SiteDataObject? searchSite, BuildingDataObject? searchBuilding, FloorDataObject? searchFloor)
        {
            string? safeNormal = searchNormal?.Replace("'", "''");
            string? safeType = searchType?.Replace("'", "''");

            /// 검색조건 쿼리
            string queryAddString = "";
            // This fragment is kept in step with the list method's fragment; a change to one must
            // be made to the other.
            queryAddString += $"AND ( sen.mac::text ILIKE '%{safeNormal}%' OR sen.name ILIKE '%{safeNormal}%' ) ";

            if (searchType != "전체")
            {
                queryAddString += $"AND sen.type = '{safeType}' ";
            }

            if (searchSite != null)
            {
                queryAddString += $"AND vf.site_id = '{searchSite.id}' ";
            }

            if (searchBuilding != null)
            {
                queryAddString += $"AND vf.building_id = '{searchBuilding.id}' ";
            }

            if (searchFloor != null)
            {
                queryAddString += $"AND vf.floor_id = '{searchFloor.id}' ";
            }

            // The type condition and the filter fragment are joined on one line, so the fragment
            // follows the IN list directly. Only FROM, JOIN and WHERE affect the count.
            string query = new StringBuilder()
                .AppendLine("SELECT COUNT(*) AS \"TotalRows\" ")
                .AppendLine("FROM ( ")
                .AppendLine("   SELECT ")
                .AppendLine("       sen.mac, ")
                .AppendLine("       sen.name, ")
                .AppendLine("       sen.type, ")
                .AppendLine("       sen.floor_id, ")
                .AppendLine("       sen.x_pos, ")
                .AppendLine("       sen.y_pos, ")
                .AppendLine("       sen.create_date, ")
                .AppendLine("       sen.recv_date, ")
                .AppendLine("       sen.update_date, ")
                .AppendLine("       sen.code, ")
                .AppendLine("       sen.status, ")
                .AppendLine("       sen.flame, ")
                .AppendLine("       sen.smoke, ")
                .AppendLine("       sen.temper, ")
                .AppendLine("       sen.bat, ")
                .AppendLine("       sen.rssi, ")
                .AppendLine("       sen.ver, ")
                .AppendLine("       sen.mode, ")
                .AppendLine("       sen.gwmac, ")
                .AppendLine("       sen.seq_start, ")
                .AppendLine("       sen.seq_current, ")
                .AppendLine("       sen.seq_recv_num, ")
                .AppendLine("       sen.sensor_use, ")
                .AppendLine("       sen.flame_thresh, ")
                .AppendLine("       sen.flame_keep_thresh, ")
                .AppendLine("       sen.smoke_thresh, ")
                .AppendLine("       sen.temper_thresh, ")
                .AppendLine("       sen.difftemper_thresh, ")
                .AppendLine("       sen.lsnl_model, ")
                .AppendLine("       sen.lsnl_24v_status, ")
                .AppendLine("       sen.lsnl_24v_value, ")
                .AppendLine("       sen.lsnl_sen_adc, ")
                .AppendLine("       sen.lsnl_24v_adc, ")
                .AppendLine("       sen.lsnl_sen_ran_h, ")
                .AppendLine("       sen.lsnl_sen_ran_l, ")
                .AppendLine("       sen.lsnl_24v_ran_h, ")
                .AppendLine("       sen.lsnl_24v_ran_l, ")
                .AppendLine("       sen.lsnl_range_over, ")
                .AppendLine("       vf.site_id, ")
                .AppendLine("       vf.site_name, ")
                .AppendLine("       vf.building_id, ")
                .AppendLine("       vf.building_name, ")
                .AppendLine("       vf.floor_no, ")
                .AppendLine("       vf.floor_name ")
                .AppendLine("   FROM ds_sensor sen ")
                .AppendLine("   JOIN ds_view_floor vf ON sen.mac = vf.mac ")
                .AppendLine("   WHERE 1=1 ")
                .AppendLine("       AND sen.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L') " + $"{queryAddString} ")
                .AppendLine(") AS \"HybridFireSensor\" ")
                .Append(";")
                .ToString();

            // A single row with a single cell is expected back from the query.
            List<List<string>> selectData = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            // -1 marks an empty result, as distinct from a real count of 0.
            int TotalRows = -1;
            foreach (List<string> rowStrList in selectData)
            {
                // A null cell converts to 0, and if there were extra rows, each would overwrite
                // the value before it.
                TotalRows = Convert.ToInt32(rowStrList[0]);
            }
            return TotalRows;
        }
        /// <summary>
        /// Returns one page of MGW-100 and AGW-447 gateways. Because MGW-100 also appears in the
        /// type list of GetMultiFireGatewayDataListAsync, those gateways show up in both lists.
        /// Unlike that method, this one prefixes the order column with gw. before validating it.
        /// </summary>
        public async Task<List<SOLDERAGatewayDataObject>> GetHybridFireGatewayDataListAsync(
        int currentPage,
        string listOrderColumn,
        string listOrderState,
        string searchNormal,
        string searchType,
        SiteDataObject? searchSite,
        BuildingDataObject? searchBuilding,
        FloorDataObject? searchFloor,
        int rowCount)
        {
            string? safeNormal = searchNormal?.Replace("'", "''");
            string? safeType = searchType?.Replace("'", "''");

            /// 검색조건 쿼리
            string queryAddString = "";
            queryAddString += $"AND ( gw.mac::text ILIKE '%{safeNormal}%' OR gw.name ILIKE '%{safeNormal}%' ) ";

            if (searchType != "전체")
            {
                // The type filter still combines with the fixed IN list, so only MGW-100 or
                // AGW-447 can match.
                queryAddString += $"AND gw.type = '{safeType}' ";
            }

            if (searchSite != null)
            {
                queryAddString += $"AND vf.site_id = '{searchSite.id}' ";
            }

            if (searchBuilding != null)
            {
                queryAddString += $"AND vf.building_id = '{searchBuilding.id}' ";
            }

            if (searchFloor != null)
            {
                queryAddString += $"AND vf.floor_id = '{searchFloor.id}' ";
            }

            ///각종 쿼리 관련 변수
            int rowsPerPage = rowCount;
            // Page 4 at 10 rows per page gives (4 - 1) * 10 = 30.
            int rowIndex = (currentPage - 1) * rowsPerPage;

            // listOrderColumn이 "gw."으로 시작하지 않으면 "gw."을 붙임; site_name, building_name and floor_name are vf's and stay bare
            string adjustedOrderColumn = listOrderColumn.StartsWith("gw.") || listOrderColumn.EndsWith("_name") ? listOrderColumn : $"gw.{listOrderColumn}";

            // With the prefix rule above, "mac" becomes "gw.mac", and "name" also becomes
            // "gw.name" because it does not end in "_name". A null listOrderColumn throws
            // NullReferenceException in that statement, before OrderColumnIdentifier runs. The
            // SELECT uses the same 22-column order as the multi-fire gateway list.
            string query = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine($"   gw.mac, ")
                .AppendLine($"   gw.type, ")
                .AppendLine($"   gw.create_date, ")
                .AppendLine($"   gw.floor_id, ")
                .AppendLine($"   gw.name, ")
                .AppendLine($"   gw.x_pos, ")
                .AppendLine($"   gw.y_pos, ")
                .AppendLine($"   gw.recv_date, ")
                .AppendLine($"   gw.update_date, ")
                .AppendLine($"   gw.status, ")
                .AppendLine($"   gw.ip_addr, ")
                .AppendLine($"   gw.id, ")
                .AppendLine($"   gw.ver, ")
                .AppendLine($"   gw.plug, ")
                .AppendLine($"   gw.gid, ")
                .AppendLine($"   gw.ch, ")
                .AppendLine($"   vf.site_id, ")
                .AppendLine($"   vf.site_name, ")
                .AppendLine($"   vf.building_id, ")
                .AppendLine($"   vf.building_name, ")
                .AppendLine($"   vf.floor_no, ")
                .AppendLine($"   vf.floor_name ")
                .AppendLine($"FROM ds_gateway gw ")
                .AppendLine($"JOIN ds_view_floor vf ON gw.mac = vf.mac ")
                .AppendLine($"WHERE 1=1 ")
                .AppendLine($"   AND gw.type IN ('MGW-100', 'AGW-447') ")
                .AppendLine($"{queryAddString}")
                .AppendLine($"ORDER BY {OrderColumnIdentifier(adjustedOrderColumn)} {OrderDirectionKeyword(listOrderState)} ")
                .Append($"OFFSET {rowIndex} LIMIT {rowsPerPage};")
                .ToString();


            // The result is mapped exactly as in GetMultiFireGatewayDataListAsync, since both
            // depend on the same column positions.
            List<List<string>> selectData = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            List<SOLDERAGatewayDataObject> SOLDERAGatewayDataList = new List<SOLDERAGatewayDataObject>();
            foreach (List<string> rowStrList in selectData)
            {
                string mac_ = rowStrList[0];
                string productCode = rowStrList[1];
                string createDate = rowStrList[2];

                // Rows with a null mac, type or create_date are skipped.
                if (mac_ != null && productCode != null && createDate != null)
                {
                    // A mac that is not a valid unsigned 32-bit decimal throws and ends the call.
                    SOLDERAGatewayDataObject SOLDERAGatewayData = new SOLDERAGatewayDataObject(UInt32.Parse(mac_), productCode, createDate);

                    string floor_id_ = rowStrList[3];
                    // Null or blank cells leave the property at its constructor value.
                    if (floor_id_ != null && !floor_id_.Trim().Equals(""))
                        SOLDERAGatewayData.floor_id = int.Parse(floor_id_);

                    SOLDERAGatewayData.name = rowStrList[4];

                    string x_pos_ = rowStrList[5];
                    if (x_pos_ != null && !x_pos_.Trim().Equals(""))
                        SOLDERAGatewayData.x_pos = Convert.ToDouble(x_pos_);

                    string y_pos_ = rowStrList[6];
                    if (y_pos_ != null && !y_pos_.Trim().Equals(""))
                        SOLDERAGatewayData.y_pos = Convert.ToDouble(y_pos_);

                    SOLDERAGatewayData.recv_date = rowStrList[7];
                    SOLDERAGatewayData.update_date = rowStrList[8];

                    string status_ = rowStrList[9];
                    // status through ch are bytes, so a value beyond 255 throws OverflowException.
                    if (status_ != null && !status_.Trim().Equals(""))
                        SOLDERAGatewayData.status = Convert.ToByte(status_);

                    SOLDERAGatewayData.ip_addr = rowStrList[10];

                    string id_ = rowStrList[11];
                    if (id_ != null && !id_.Trim().Equals(""))
                        SOLDERAGatewayData.id = byte.Parse(id_);

                    string ver_ = rowStrList[12];
                    if (ver_ != null && !ver_.Trim().Equals(""))
                        SOLDERAGatewayData.ver = byte.Parse(ver_);

                    string plug_ = rowStrList[13];
                    if (plug_ != null && !plug_.Trim().Equals(""))
                        SOLDERAGatewayData.plug = byte.Parse(plug_);

                    string gid_ = rowStrList[14];
                    if (gid_ != null && !gid_.Trim().Equals(""))
                        SOLDERAGatewayData.gid = byte.Parse(gid_);

                    string ch_ = rowStrList[15];
                    if (ch_ != null && !ch_.Trim().Equals(""))
                        SOLDERAGatewayData.ch = byte.Parse(ch_);

                    // The site, building and floor fields from index 16 onward come from the
                    // joined view.
                    string site_id_ = rowStrList[16];
                    if (site_id_ != null && !site_id_.Trim().Equals(""))
                        SOLDERAGatewayData.site_id = int.Parse(site_id_);

                    SOLDERAGatewayData.site_name = rowStrList[17];

                    string building_id_ = rowStrList[18];
                    if (building_id_ != null && !building_id_.Trim().Equals(""))
                        SOLDERAGatewayData.building_id = int.Parse(building_id_);

                    SOLDERAGatewayData.building_name = rowStrList[19];

                    string floor_no_ = rowStrList[20];
                    if (floor_no_ != null && !floor_no_.Trim().Equals(""))
                        SOLDERAGatewayData.floor_no = int.Parse(floor_no_);

                    SOLDERAGatewayData.floor_name = rowStrList[21];

                    SOLDERAGatewayDataList.Add(SOLDERAGatewayData);
                }
            }

            // The list is empty when no row passed the null checks.
            return SOLDERAGatewayDataList;
        }

        /// <summary>
        /// Counts MGW-100 and AGW-447 gateways under the same filters as
        /// GetHybridFireGatewayDataListAsync, and returns -1 when nothing comes back.
        /// </summary>
        public async Task<int> GetHybridFireGatewayCountAsync(string searchNormal, string searchType, SiteDataObject? searchSite, BuildingDataObject? searchBuilding, FloorDataObject? searchFloor)
        {
            string? safeNormal = searchNormal?.Replace("'", "''");
            string? safeType = searchType?.Replace("'", "''");

            /// 검색조건 쿼리
            string queryAddString = "";
            // This fragment must match the list method's fragment for the page counts to line up.
            queryAddString += $"AND ( gw.mac::text ILIKE '%{safeNormal}%' OR gw.name ILIKE '%{safeNormal}%' ) ";

            if (searchType != "전체")
            {
                queryAddString += $"AND gw.type = '{safeType}' ";
            }

            if (searchSite != null)
            {
                queryAddString += $"AND vf.site_id = '{searchSite.id}' ";
            }

            if (searchBuilding != null)
            {
                queryAddString += $"AND vf.building_id = '{searchBuilding.id}' ";
            }

            if (searchFloor != null)
            {
                queryAddString += $"AND vf.floor_id = '{searchFloor.id}' ";
            }

            // Only the subquery alias and the AGW-447 type differ from the multi-fire gateway
            // count; the WHERE clause alone decides the number.
            string query = new StringBuilder()
                .AppendLine("SELECT COUNT(*) AS \"TotalRows\" ")
                .AppendLine("FROM ( ")
                .AppendLine("   SELECT ")
                .AppendLine("       gw.mac, ")
                .AppendLine("       gw.name, ")
                .AppendLine("       gw.type, ")
                .AppendLine("       gw.floor_id, ")
                .AppendLine("       gw.x_pos, ")
                .AppendLine("       gw.y_pos, ")
                .AppendLine("       gw.create_date, ")
                .AppendLine("       gw.recv_date, ")
                .AppendLine("       gw.update_date, ")
                .AppendLine("       gw.status, ")
                .AppendLine("       gw.ip_addr, ")
                .AppendLine("       gw.ver, ")
                .AppendLine("       gw.id, ")
                .AppendLine("       gw.plug, ")
                .AppendLine("       gw.gid, ")
                .AppendLine("       gw.ch, ")
                .AppendLine("       vf.site_id, ")
                .AppendLine("       vf.site_name, ")
                .AppendLine("       vf.building_id, ")
                .AppendLine("       vf.building_name, ")
                .AppendLine("       vf.floor_no, ")
                .AppendLine("       vf.floor_name ")
                .AppendLine("   FROM ds_gateway gw ")
                .AppendLine("   JOIN ds_view_floor vf ON gw.mac = vf.mac ")
                .AppendLine("   WHERE 1=1 ")
                .AppendLine("       AND gw.type IN ('MGW-100', 'AGW-447') ")
                .AppendLine($"{queryAddString}")
                .AppendLine(") AS \"HybridFireGateway\" ")
                .Append(";")
                .ToString();

            List<List<string>> selectData = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            // -1 remains when no row comes back.
            int TotalRows = -1;
            foreach (List<string> rowStrList in selectData)
            {
                // A null cell converts to 0, and if several rows arrived, the last one would be
                // kept.
                TotalRows = Convert.ToInt32(rowStrList[0]);
            }
            return TotalRows;
        }
    }
}
