/*
 * Reads fire gateway and sensor rows from PostgreSQL and turns them into model objects or
 * dictionaries for the UI. Each method builds SQL text with a StringBuilder and runs it through
 * SOLDERAQueryClient.Instance.TrySelectQuery. The result comes back as rows of column strings,
 * which are read by position, so the order of columns in each SELECT must match the indices used
 * when mapping. A column that is null or whitespace leaves its field at the default or leaves the
 * key out. A non-numeric or out-of-range value makes Parse or Convert throw. The paged gateway
 * list and its count share BuildFireGatewayWhereClause and the same account-level restriction, so
 * a page and the total it is shown against are filtered the same way.
 */
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Models;
using System.Text;
using System.Text.RegularExpressions;

namespace BraveTor.DataBaseQueryBuilding
{
    internal partial class SelectQuery_Postgre
    {
        /// <summary>
        /// 게이트웨이 데이터 가져오기
        /// </summary>
        /// <param name="FloorDataObjectID"></param>
        /// <param name="mac"></param>
        /// <returns></returns>
        public async Task<SOLDERAGatewayDataObject?> GetGatewayDataAsync(int FloorDataObjectID, uint mac)
        {
            // The floor id and mac are integers written straight into the SQL text. The 16
            // selected columns become indices 0 to 15, which the mapping below reads by position.
            string gw_query = new StringBuilder()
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
                .AppendLine("FROM ds_gateway ")
                .Append(" WHERE floor_id = ").Append(FloorDataObjectID).Append(" AND mac = ").Append(mac).Append(";")
                .ToString();
            // Each row is a list of column strings in SELECT order. Entries can be null, so every
            // column is checked before it is parsed.
            List<List<string>> gw_query_select_results = await SOLDERAQueryClient.Instance.TrySelectQuery(gw_query);
            // Stays null when the query returns no rows or no row has both type and create_date,
            // so callers must handle a null result.
            SOLDERAGatewayDataObject? gateway_data = null;
            // If several rows match, each one overwrites gateway_data, so the last qualifying row
            // is the one returned.
            foreach (List<string>? data in gw_query_select_results)
            {
                // Index 0 (mac) is not read here. The object is built from the mac parameter that
                // the WHERE clause already matched.
                string? type = data[1];
                string? create_date = data[2];
                if (type != null && create_date != null)
                {
                    // The constructor needs type and create_date, so a row missing either is
                    // skipped entirely rather than partly filled.
                    gateway_data = new SOLDERAGatewayDataObject(mac, type, create_date);

                    string? floor_id = data[3];
                    // This pattern repeats for every numeric column: null or whitespace keeps the
                    // default value, and anything else must parse or the whole call throws.
                    if (floor_id != null && !floor_id.Trim().Equals(""))
                    {
                        gateway_data.floor_id = int.Parse(floor_id);
                    }
                    gateway_data.name = data[4];
                    string? x_pos = data[5];
                    if (x_pos != null && !x_pos.Trim().Equals(""))
                    {
                        gateway_data.x_pos = Convert.ToDouble(x_pos);
                    }
                    string? y_pos = data[6];
                    if (y_pos != null && !y_pos.Trim().Equals(""))
                    {
                        gateway_data.y_pos = Convert.ToDouble(y_pos);
                    }
                    gateway_data.recv_date = data[7] ?? null;
                    gateway_data.update_date = data[8] ?? null;
                    string? status = data[9];
                    if (status != null && !status.Trim().Equals(""))
                    {
                        // Convert.ToByte accepts only 0 to 255; for example "256" throws
                        // OverflowException and "-1" throws as well.
                        gateway_data.status = Convert.ToByte(status);
                    }
                    gateway_data.ip_addr = data[10];
                    string? id = data[11];
                    if (id != null && !id.Trim().Equals(""))
                    {
                        // byte.Parse has the same 0 to 255 limit as Convert.ToByte, and a value
                        // such as "1.0" throws FormatException.
                        gateway_data.id = byte.Parse(id);
                    }

                    string? ver = data[12];
                    if (ver != null && !ver.Trim().Equals(""))
                    {
                        gateway_data.ver = byte.Parse(ver);
                    }
                    string? plug = data[13];
                    if (plug != null && !plug.Trim().Equals(""))
                    {
                        gateway_data.plug = byte.Parse(plug);
                    }
                    string? gid = data[14];
                    if (gid != null && !gid.Trim().Equals(""))
                    {
                        gateway_data.gid = byte.Parse(gid);
                    }

                    string? ch = data[15];
                    if (ch != null && !ch.Trim().Equals(""))
                    {
                        gateway_data.ch = byte.Parse(ch);
                    }
                }
            }

            // Returns the last row that had both type and create_date, or null when there was
            // none.
            return gateway_data;
        }

        /// <summary>
        /// DB에서 옵저버블 딕셔너리에 담겨진 게이트웨이 데이터 리스트 차징해 오기
        /// </summary>
        /// <param name="now_user_info"></param>
        /// <param name="TxtMac"></param>
        /// <param name="TxtName"></param>
        /// <param name="TxtType"></param>
        /// <param name="TxtStatus"></param>
        /// <param name="TxtIpAddr"></param>
        /// <param name="pageIndex"></param>
        /// <param name="limit"></param>
        /// <param name="orderByColumn"></param>
        /// <param name="isAscending"></param>
        /// <returns></returns>
        public async Task<List<ObservableDictionary>> GetFireGatewayDataListAsync(UserDataObject now_user_info, string TxtMac, 
            string TxtName, string TxtType, string TxtStatus, string TxtIpAddr, 
            long pageIndex, byte limit, string orderByColumn, bool isAscending)
        {
            // Returned empty, without any query, when pageIndex is zero or negative.
            List<ObservableDictionary> gatewayDataList = new List<ObservableDictionary>();

            // pageIndex counts from 1; page 1 maps to offset 0 further down.
            if (pageIndex > 0)
            {
                // 계정 레벨에 따른 추가 조건
                string additionalConditions = "";

                // Level 2 accounts see only their site and level 3 only their building. Any other
                // level adds no restriction. Because these conditions compare vf columns, a
                // gateway with no matching ds_view_floor row has null vf values and is left out
                // for level 2 and 3 users.
                switch (now_user_info.level)
                {
                    case 2: // site_id 확인
                        additionalConditions += " AND vf.site_id = " + now_user_info.site.ToString();
                        break;
                    case 3: // Building ID 확인
                        additionalConditions += " AND vf.building_id = " + now_user_info.building.ToString();
                        break;
                        // 레벨 1은 모든 데이터를 조회할 수 있으므로 추가 조건 없음
                }

                // Selects 23 columns: indices 0 to 15 are gateway fields and 16 to 22 come from
                // the view. The LEFT JOIN keeps gateways with no view row; their vf columns are
                // then null.
                StringBuilder gw_query_builder = new StringBuilder()
                    .AppendLine("SELECT ")
                    .AppendLine("    gw.mac, ")
                    .AppendLine("    gw.type, ")
                    .AppendLine("    gw.create_date, ")
                    .AppendLine("    gw.floor_id, ")
                    .AppendLine("    gw.name, ")
                    .AppendLine("    gw.x_pos, ")
                    .AppendLine("    gw.y_pos, ")
                    .AppendLine("    gw.recv_date, ")
                    .AppendLine("    gw.update_date, ")
                    .AppendLine("    gw.status, ")
                    .AppendLine("    gw.ip_addr, ")
                    .AppendLine("    gw.id, ")
                    .AppendLine("    gw.ver, ")
                    .AppendLine("    gw.plug, ")
                    .AppendLine("    gw.gid, ")
                    .AppendLine("    gw.ch, ")
                    .AppendLine("    vf.site_id, ")
                    .AppendLine("    vf.site_name, ")
                    .AppendLine("    vf.building_id, ")
                    .AppendLine("    vf.building_name, ")
                    .AppendLine("    vf.floor_name, ")
                    .AppendLine("    vf.url_path, ")
                    .AppendLine("    vf.file_name ")
                    .AppendLine("FROM ds_gateway gw ")
                    .AppendLine("LEFT JOIN ds_view_floor vf ON gw.mac = vf.mac ");

                // The WHERE clause has to come before additionalConditions, because it opens with
                // WHERE 1=1 and the level condition is only an AND fragment that attaches to it.
                BuildFireGatewayWhereClause(gw_query_builder, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr);

                // Placed before ORDER BY, so the account restriction applies to every filter
                // combination.
                gw_query_builder.AppendLine(additionalConditions);

                // 정렬 순서 결정 (ASC 또는 DESC)
                string sortOrder = isAscending ? "ASC" : "DESC";

                // 정렬 컬럼은 식별자 형식만 허용
                if (orderByColumn == null || !Regex.IsMatch(orderByColumn, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$"))
                {
                    // The sort column must be a plain identifier or a qualified one. For example,
                    // "gw.name" is kept, while "name desc" (which has a space) or null falls back
                    // to gw.mac.
                    orderByColumn = "gw.mac";
                }

                // 페이지네이션 조건 변경
                long offset = (pageIndex - 1) * limit;

                // 페이지네이션 조건
                gw_query_builder.Append(" ORDER BY ")
                    .Append(orderByColumn + " " + sortOrder + " NULLS LAST ")
                    .Append(", gw.mac ASC ")
                    .Append(" OFFSET " + offset.ToString() + " LIMIT " + limit.ToString() + " ")
                    .Append(";");

                // The finished query sorts by the chosen column with NULLS LAST and breaks ties
                // with gw.mac ASC, so rows with equal sort values keep a stable order across
                // pages. The offset is (pageIndex - 1) * limit; for example, page 3 with limit 20
                // skips 40 rows. Since limit is a byte, a page holds at most 255 rows.
                String gw_query = gw_query_builder.ToString();

                List<List<string>> gw_query_select_results = await SOLDERAQueryClient.Instance.TrySelectQuery(gw_query);

                // Rows lacking mac, type or create_date are dropped after paging, so a page can
                // hold fewer entries than limit.
                foreach (List<string>? data in gw_query_select_results)
                {
                    string? mac = data[0];
                    string? type = data[1];
                    string? create_date = data[2];
                    if (mac != null && type != null && create_date != null)
                    {
                        // uint.Parse throws on a negative value or one above 4294967295.
                        uint _mac = uint.Parse(mac);

                        // Numeric keys are added only when their column has a value, so consumers
                        // must test for a key before reading it. name, ip_addr, recv_date and
                        // update_date are set on every kept row, even when null.
                        ObservableDictionary map = new ObservableDictionary();
                        map["mac"] = _mac;
                        map["type"] = type;
                        map["create_date"] = create_date;

                        string? floor_id = data[3];
                        if (floor_id != null && !floor_id.Trim().Equals(""))
                        {
                            // floor_id is stored as int, x_pos and y_pos as double, and status,
                            // id, ver, plug, gid and ch as byte.
                            map["floor_id"] = int.Parse(floor_id);
                        }
                        map["name"] = data[4];
                        string? x_pos = data[5];
                        if (x_pos != null && !x_pos.Trim().Equals(""))
                        {
                            map["x_pos"] = Convert.ToDouble(x_pos);
                        }
                        string? y_pos = data[6];
                        if (y_pos != null && !y_pos.Trim().Equals(""))
                        {
                            map["y_pos"] = Convert.ToDouble(y_pos);
                        }
                        map["recv_date"] = data[7] ?? null;
                        map["update_date"] = data[8] ?? null;
                        string? status = data[9];
                        if (status != null && !status.Trim().Equals(""))
                        {
                            map["status"] = Convert.ToByte(status);
                        }
                        map["ip_addr"] = data[10];
                        string? id = data[11];
                        if (id != null && !id.Trim().Equals(""))
                        {
                            map["id"] = byte.Parse(id);
                        }

                        string? ver = data[12];
                        if (ver != null && !ver.Trim().Equals(""))
                        {
                            map["ver"] = byte.Parse(ver);
                        }
                        string? plug = data[13];
                        if (plug != null && !plug.Trim().Equals(""))
                        {
                            map["plug"] = byte.Parse(plug);
                        }
                        string? gid = data[14];
                        if (gid != null && !gid.Trim().Equals(""))
                        {
                            map["gid"] = byte.Parse(gid);
                        }

                        string? ch = data[15];
                        if (ch != null && !ch.Trim().Equals(""))
                        {
                            map["ch"] = byte.Parse(ch);
                        }

                        // Indices 16 to 22 come from ds_view_floor and are all null when the
                        // gateway has no view row.
                        string? site_id = data[16];
                        string? site_name = data[17];
                        string? building_id = data[18];
                        string? building_name = data[19];
                        string? floor_name = data[20];
                        string? url_path = data[21];
                        string? file_name = data[22];

                        // 위치정보 추가
                        List<string> locationParts = new List<string>();

                        // The site is recorded only when both its name and id are non-blank, and
                        // the id must parse as int.
                        if (!string.IsNullOrWhiteSpace(site_name) && !string.IsNullOrWhiteSpace(site_id))
                        {
                            map["site_id"] = int.Parse(site_id);
                            map["site_name"] = site_name;
                            locationParts.Add(site_name);
                        }

                        // The same rule applies to the building: name and id are both required.
                        if (!string.IsNullOrWhiteSpace(building_name) && !string.IsNullOrWhiteSpace(building_id))
                        {
                            map["building_id"] = int.Parse(building_id);
                            map["building_name"] = building_name;
                            locationParts.Add(building_name);
                        }

                        // The floor part needs floor_name, url_path and file_name together. A
                        // floor with a name but no map file path is left out of the map and out of
                        // location.
                        if (!string.IsNullOrWhiteSpace(floor_name) && !string.IsNullOrWhiteSpace(url_path) && !string.IsNullOrWhiteSpace(file_name))
                        {
                            map["floor_name"] = floor_name;
                            map["url_path"] = url_path;
                            map["file_name"] = file_name;
                            locationParts.Add(floor_name);
                        }

                        // Joins whichever parts were found. For example, site "A", building "B1"
                        // and floor "3F" give "A > B1 > 3F", and a building alone gives "B1". With
                        // no parts, no location key is added.
                        if (locationParts.Count > 0)
                        {
                            map["location"] = string.Join(" > ", locationParts);
                        }

                        // Rows keep the SQL order because they are added in the order returned.
                        gatewayDataList.Add(map);
                    }
                }
            }

            // Returns the mapped rows for this page, or an empty list when pageIndex was not
            // positive.
            return gatewayDataList;
        }

        /// <summary>
        /// DB에서 화재수신기의 데이터의 총개수 확인하기
        /// </summary>
        /// <param name="now_user_info"></param>
        /// <param name="TxtMac"></param>
        /// <param name="TxtName"></param>
        /// <param name="TxtType"></param>
        /// <param name="TxtStatus"></param>
        /// <param name="TxtIpAddr"></param>
        /// <returns></returns>
        public async Task<int> GetFireGatewayDataCountAsync(UserDataObject now_user_info, string TxtMac, 
            string TxtName, string TxtType, string TxtStatus, string TxtIpAddr)
        {
            // 계정 레벨에 따른 추가 조건
            string additionalConditions = "";

            // Mirrors the restriction in GetFireGatewayDataListAsync; if one changes, the other
            // must change too, or the total will not match the pages.
            switch (now_user_info.level)
            {
                case 2: // site_id 확인
                    additionalConditions += " AND vf.site_id = " + now_user_info.site.ToString();
                    break;
                case 3: // Building ID 확인
                    additionalConditions += " AND vf.building_id = " + now_user_info.building.ToString();
                    break;
                    // 레벨 1은 모든 데이터를 조회할 수 있으므로 추가 조건 없음
            }

            // Uses the same FROM and LEFT JOIN as the list query, so COUNT(*) counts exactly the
            // rows the pages draw from.
            StringBuilder gw_query_builder = new StringBuilder()
                .AppendLine("SELECT COUNT(*) AS cnt FROM ds_gateway gw ")
                .AppendLine("   LEFT JOIN ds_view_floor vf ON gw.mac = vf.mac ");

            // Applies the same text and status filters as the list, followed by the account-level
            // condition.
            BuildFireGatewayWhereClause(gw_query_builder, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr);
            gw_query_builder.AppendLine(additionalConditions);

            string gw_query = gw_query_builder.ToString();

            List<List<string>> gw_query_select_results = await SOLDERAQueryClient.Instance.TrySelectQuery(gw_query);
            // -1 marks "no result row".
            int gw_count = -1;
            if (gw_query_select_results.Count > 0)
            {
                // When parsing fails, TryParse sets gw_count to 0, which replaces the -1 sentinel.
                Int32.TryParse(gw_query_select_results[0][0], out gw_count);
            }
            // -1 means no row came back, 0 can mean zero matches or an unparsable value, and any
            // other value is the count.
            return gw_count;
        }

        private void BuildFireGatewayWhereClause(StringBuilder sb, string TxtMac, string TxtName, string TxtType, string TxtStatus, string TxtIpAddr)
        {
            // WHERE 1=1 lets every later filter, and the caller's level condition, begin with AND
            // whether or not any filter applies. Filters are added in this order: mac, name, type,
            // IP, then status.
            sb.Append(" WHERE 1=1 ");

            // MAC 필터
            Where_Builder_SafetyHelper("CAST(gw.mac AS VARCHAR)", TxtMac, true);

            // 이름 필터
            Where_Builder_SafetyHelper("gw.name", TxtName, true);

            // 타입 필터
            Where_Builder_SafetyHelper("gw.type", TxtType, true);

            // IP 필터
            Where_Builder_SafetyHelper("gw.ip_addr", TxtIpAddr, true);

            // 상태 필터
            if (int.TryParse(TxtStatus, out var statusValue))
            {
                // Status is an exact match and is added only when TxtStatus parses as int. For
                // example, "2" adds gw.status = 2, while blank or "abc" adds nothing. Mac is cast
                // to VARCHAR above so its digits can be matched as a substring.
                sb.Append($" AND gw.status = {statusValue} ");
            }

            // 입력값을 이스케이프하여 조건 추가
            void Where_Builder_SafetyHelper(string column, string value, bool useLike)
            {
                // A blank filter adds nothing, so leaving a search box empty does not narrow the
                // results.
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }

                // Quotes are doubled for the SQL string literal; for example, O'Neil becomes
                // 'O''Neil'.
                string escaped = value.Replace("'", "''");
                if (useLike)
                {
                    // Backslash is doubled first, and then % and _ get a backslash. This order
                    // keeps the backslashes added for % and _ from being doubled again. As a
                    // result ILIKE reads the wildcards literally: "a_b" becomes '%a\_b%', which
                    // matches only text containing a_b.
                    escaped = escaped.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
                    // ILIKE is a case-insensitive substring match because the value is wrapped in
                    // %; for example, "gw" matches "Main-GW-01".
                    sb.Append($" AND {column} ILIKE '%{escaped}%' ");
                }
                else
                {
                    // Exact-match form: only quote doubling applies here, because % and _ have no
                    // special meaning under =.
                    sb.Append($" AND {column} = '{escaped}' ");
                }
            }
        }

        /// <summary>
        /// DB에서 증설함체 데이터 가져오기
        /// </summary>
        /// <param name="FloorDataObjectID"></param>
        /// <returns></returns>
        public async Task<List<SOLDERAGatewayDataObject>> GetAdditionGatewayDataListAsync(int FloorDataObjectID)
        {
            // Selects every AGW-400M gateway on the floor, with no mac filter. Columns 0 to 15
            // follow the same layout as GetGatewayDataAsync.
            string gw_query = new StringBuilder()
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
                .AppendLine("FROM ds_gateway ")
                .Append(" WHERE floor_id = ").Append(FloorDataObjectID).Append(" and type in ('AGW-400M') ")
                .Append(";")
                .ToString();
            List<List<string>> gw_query_select_results = await SOLDERAQueryClient.Instance.TrySelectQuery(gw_query);
            // Left empty when the floor has no such gateways.
            List<SOLDERAGatewayDataObject>? addition_list = new List<SOLDERAGatewayDataObject>();
            foreach (List<string>? data in gw_query_select_results)
            {
                string? mac = data[0];
                string? type = data[1];
                string? create_date = data[2];
                // Rows missing mac, type or create_date are skipped, so the list can be shorter
                // than the result set.
                if (mac != null && type != null && create_date != null)
                {
                    // Here the mac comes from column 0, since there is no mac parameter to fall
                    // back on; uint.Parse throws on non-numeric text.
                    SOLDERAGatewayDataObject gateway_data = new SOLDERAGatewayDataObject(uint.Parse(mac), type, create_date);

                    string? floor_id = data[3];
                    if (floor_id != null && !floor_id.Trim().Equals(""))
                    {
                        gateway_data.floor_id = int.Parse(floor_id);
                    }
                    gateway_data.name = data[4];
                    string? x_pos = data[5];
                    if (x_pos != null && !x_pos.Trim().Equals(""))
                    {
                        gateway_data.x_pos = Convert.ToDouble(x_pos);
                    }
                    string? y_pos = data[6];
                    if (y_pos != null && !y_pos.Trim().Equals(""))
                    {
                        gateway_data.y_pos = Convert.ToDouble(y_pos);
                    }
                    gateway_data.recv_date = data[7] ?? null;
                    gateway_data.update_date = data[8] ?? null;
                    string? status = data[9];
                    if (status != null && !status.Trim().Equals(""))
                    {
                        gateway_data.status = Convert.ToByte(status);
                    }
                    gateway_data.ip_addr = data[10];
                    string? id = data[11];
                    if (id != null && !id.Trim().Equals(""))
                    {
                        gateway_data.id = byte.Parse(id);
                    }

                    string? ver = data[12];
                    if (ver != null && !ver.Trim().Equals(""))
                    {
                        gateway_data.ver = byte.Parse(ver);
                    }
                    string? plug = data[13];
                    if (plug != null && !plug.Trim().Equals(""))
                    {
                        gateway_data.plug = byte.Parse(plug);
                    }
                    string? gid = data[14];
                    if (gid != null && !gid.Trim().Equals(""))
                    {
                        gateway_data.gid = byte.Parse(gid);
                    }

                    string? ch = data[15];
                    if (ch != null && !ch.Trim().Equals(""))
                    {
                        gateway_data.ch = byte.Parse(ch);
                    }

                    // Each qualifying row becomes its own object, in SQL result order.
                    addition_list.Add(gateway_data);
                }
            }

            // Returns the filled list, which may be empty.
            return addition_list;
        }

        /// <summary>
        /// DB에서 센서 데이터 가져오기
        /// </summary>
        /// <param name="FloorDataObjectID"></param>
        /// <param name="mac"></param>
        /// <returns></returns>
        public async Task<SOLDERASensorDataObject?> GetSensorDataAsync(int FloorDataObjectID, uint mac)
        {
            // Selects 44 columns (indices 0 to 43). ds_view_floor, joined on mac, supplies the
            // low-battery settings, and ds_camera, joined on mapping_cctv, supplies the mapped
            // camera name. Both joins are LEFT, so a sensor without a view row or a camera still
            // comes back, with those columns null.
            string sensor_query = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("    sen.mac, sen.type, sen.create_date, sen.floor_id, sen.name, ")
                .AppendLine("    sen.x_pos, sen.y_pos, sen.recv_date, sen.update_date, sen.code, ")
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
                .AppendLine("    END AS battery_check, ")
                .AppendLine("    sen.control_status, ")
                .AppendLine("    sen.mapping_cctv, ")
                .AppendLine("    cam.name ")
                .AppendLine("FROM ds_sensor sen ")
                .AppendLine("LEFT JOIN ds_view_floor si ON sen.mac = si.mac ")
                .AppendLine("LEFT JOIN ds_camera cam ON sen.mapping_cctv = cam.id ")
                .Append(" WHERE sen.floor_id = ").Append(FloorDataObjectID).Append(" AND sen.mac = ").Append(mac).Append(";")
                .ToString();

            List<List<string>> sensor_query_select_results = await SOLDERAQueryClient.Instance.TrySelectQuery(sensor_query);
            // Stays null when no row matches or no row has both type and create_date.
            SOLDERASensorDataObject? sensor_data = null;
            // If several rows match, for example through more than one joined row, each one
            // overwrites sensor_data, so the last qualifying row wins.
            foreach (List<string>? data in sensor_query_select_results)
            {
                string? type = data[1];
                string? create_date = data[2];
                if (type != null && create_date != null)
                {
                    // Like the gateway lookup, the object takes the mac parameter, not column 0.
                    sensor_data = new SOLDERASensorDataObject(mac, type, create_date);

                    string? floor_id = data[3];
                    if (floor_id != null && !floor_id.Trim().Equals(""))
                    {
                        sensor_data.floor_id = int.Parse(floor_id);
                    }
                    sensor_data.name = data[4];
                    string? x_pos = data[5];
                    if (x_pos != null && !x_pos.Trim().Equals(""))
                    {
                        sensor_data.x_pos = Convert.ToDouble(x_pos);
                    }
                    string? y_pos = data[6];
                    if (y_pos != null && !y_pos.Trim().Equals(""))
                    {
                        sensor_data.y_pos = Convert.ToDouble(y_pos);
                    }
                    // Dates are kept as the raw strings from the query, with no parsing.
                    sensor_data.recv_date = data[7];
                    sensor_data.update_date = data[8] ;
                    string? code = data[9];
                    if (code != null && !code.Trim().Equals(""))
                    {
                        // From here the sensor layout differs from the gateway layout: code sits
                        // at index 9 and status at 10.
                        sensor_data.code = Convert.ToByte(code);
                    }
                    string? status = data[10];
                    if (status != null && !status.Trim().Equals(""))
                    {
                        sensor_data.status = Convert.ToByte(status);
                    }
                    string? flame = data[11];
                    if (flame != null && !flame.Trim().Equals(""))
                    {
                        sensor_data.flame = Convert.ToByte(flame);
                    }

                    string? smoke = data[12];
                    if (smoke != null && !smoke.Trim().Equals(""))
                    {
                        sensor_data.smoke = Convert.ToByte(smoke);
                    }

                    string? temper = data[13];
                    if (temper != null && !temper.Trim().Equals(""))
                    {
                        // temper is read as Int32, so negative readings such as "-5" parse, unlike
                        // the byte fields around it.
                        sensor_data.temper = Convert.ToInt32(temper);
                    }
                        
                    string? bat = data[14];
                    if (bat != null && !bat.Trim().Equals(""))
                    {
                        sensor_data.bat = Convert.ToByte(bat);
                    }

                    string? rssi = data[15];
                    if (rssi != null && !rssi.Trim().Equals(""))
                    {
                        sensor_data.rssi = Convert.ToByte(rssi);
                    }
                    // A sensor's ver is kept as a string, whereas a gateway's ver is parsed as a
                    // byte.
                    sensor_data.ver = data[16];
                    string? mode = data[17];
                    if (mode != null && !mode.Trim().Equals(""))
                    {
                        sensor_data.mode = byte.Parse(mode);
                    }

                    string? gwmac = data[18];
                    if (gwmac != null && !gwmac.Trim().Equals(""))
                    {
                        // gwmac is parsed as uint, the same type as the gateway mac.
                        sensor_data.gwmac = uint.Parse(gwmac);
                    }

                    string? seq_start = data[19];
                    if (seq_start != null && !seq_start.Trim().Equals(""))
                    {
                        // The sequence counters are long values and throw only for text that is
                        // not an integer within the long range.
                        sensor_data.seq_start = long.Parse(seq_start);
                    }
                    string? seq_current = data[20];
                    if (seq_current != null && !seq_current.Trim().Equals(""))
                    {
                        sensor_data.seq_current = long.Parse(seq_current);
                    }
                    string? seq_recv_num = data[21];
                    if (seq_recv_num != null && !seq_recv_num.Trim().Equals(""))
                    {
                        sensor_data.seq_recv_num = long.Parse(seq_recv_num);
                    }

                    string? sensor_use = data[22];
                    if (sensor_use != null && !sensor_use.Trim().Equals(""))
                    {
                        sensor_data.sensor_use = byte.Parse(sensor_use);
                    }

                    string? flame_thresh = data[23];
                    if (flame_thresh != null && !flame_thresh.Trim().Equals(""))
                    {
                        sensor_data.flame_thresh = byte.Parse(flame_thresh);
                    }

                    string? flame_keep_thresh = data[24];
                    if (flame_keep_thresh != null && !flame_keep_thresh.Trim().Equals(""))
                    {
                        sensor_data.flame_keep_thresh = byte.Parse(flame_keep_thresh);
                    }
                    string? smoke_thresh = data[25];
                    if (smoke_thresh != null && !smoke_thresh.Trim().Equals(""))
                    {
                        sensor_data.smoke_thresh = byte.Parse(smoke_thresh);
                    }

                    string? temper_thresh = data[26];
                    if (temper_thresh != null && !temper_thresh.Trim().Equals(""))
                    {
                        sensor_data.temper_thresh = byte.Parse(temper_thresh);
                    }
                    string? difftemper_thresh = data[27];
                    if (difftemper_thresh != null && !difftemper_thresh.Trim().Equals(""))
                    {
                        sensor_data.difftemper_thresh = byte.Parse(difftemper_thresh);
                    }

                    string? lsnl_model = data[28];
                    if (lsnl_model != null && !lsnl_model.Trim().Equals(""))
                    {
                        sensor_data.lsnl_model = byte.Parse(lsnl_model);
                    }
                    string? lsnl_24v_status = data[29];
                    if (lsnl_24v_status != null && !lsnl_24v_status.Trim().Equals(""))
                    {
                        sensor_data.lsnl_24v_status = byte.Parse(lsnl_24v_status);
                    }

                    string? lsnl_24v_value = data[30];
                    if (lsnl_24v_value != null && !lsnl_24v_value.Trim().Equals(""))
                    {
                        sensor_data.lsnl_24v_value = double.Parse(lsnl_24v_value);
                    }

                    string? lsnl_sen_adc = data[31];
                    if (lsnl_sen_adc != null && !lsnl_sen_adc.Trim().Equals(""))
                    {
                        // The ADC and range values are ushort, so they must fall between 0 and
                        // 65535.
                        sensor_data.lsnl_sen_adc = ushort.Parse(lsnl_sen_adc);
                    }

                    string? lsnl_24v_adc = data[32];
                    if (lsnl_24v_adc != null && !lsnl_24v_adc.Trim().Equals(""))
                    {
                        sensor_data.lsnl_24v_adc = ushort.Parse(lsnl_24v_adc);
                    }

                    string? lsnl_sen_ran_h = data[33];
                    if (lsnl_sen_ran_h != null && !lsnl_sen_ran_h.Trim().Equals(""))
                    {
                        sensor_data.lsnl_sen_ran_h = ushort.Parse(lsnl_sen_ran_h);
                    }

                    string? lsnl_sen_ran_l = data[34];
                    if (lsnl_sen_ran_l != null && !lsnl_sen_ran_l.Trim().Equals(""))
                    {
                        sensor_data.lsnl_sen_ran_l = ushort.Parse(lsnl_sen_ran_l);
                    }

                    string? lsnl_24v_ran_h = data[35];
                    if (lsnl_24v_ran_h != null && !lsnl_24v_ran_h.Trim().Equals(""))
                    {
                        sensor_data.lsnl_24v_ran_h = ushort.Parse(lsnl_24v_ran_h);
                    }

                    string? lsnl_24v_ran_l = data[36];
                    if (lsnl_24v_ran_l != null && !lsnl_24v_ran_l.Trim().Equals(""))
                    {
                        sensor_data.lsnl_24v_ran_l = ushort.Parse(lsnl_24v_ran_l);
                    }

                    string? lsnl_range_over = data[37];
                    if (lsnl_range_over != null && !lsnl_range_over.Trim().Equals(""))
                    {
                        sensor_data.lsnl_range_over = byte.Parse(lsnl_range_over);
                    }

                    // 전압부족 센서만 리스트에 추가하기
                    string? low_battery_filter = data[38];
                    // These two settings come from the joined view and stay at their defaults when
                    // the sensor has no view row.
                    if (low_battery_filter != null && !low_battery_filter.Trim().Equals(""))
                    {
                        sensor_data.low_battery_filter = Convert.ToInt32(low_battery_filter);
                    }
                    // battery_check (index 40) is computed in SQL. When low_battery_filter is 0
                    // the result is 0; otherwise bat <= low_battery_range gives 1. For example,
                    // with the filter at 1 and the range at 20, bat 15 gives 1 and bat 30 gives 0.
                    // If the filter or range is null, the comparison is unknown and ELSE yields 0.
                    string? low_battery_range = data[39];
                    if (low_battery_range != null && !low_battery_range.Trim().Equals(""))
                    {
                        sensor_data.low_battery_range = Convert.ToInt32(low_battery_range);
                    }
                    // Unlike the fields above, the alarm index is converted without a blank check.
                    // A null value becomes 0, and an empty or non-numeric string throws
                    // FormatException.
                    sensor_data.low_battery_alarm = Convert.ToInt32(data[40]);

                    // control_status is converted without a blank check: null gives 0 and an empty
                    // string throws.
                    sensor_data.control_status = Convert.ToByte(data[41]);

                    string? mapping_cctv_id = data[42];
                    if (mapping_cctv_id != null && !mapping_cctv_id.Trim().Equals(""))
                    {
                        // Left at its default when no camera is mapped.
                        sensor_data.mapping_cctv_id = uint.Parse(mapping_cctv_id);
                    }
                    // The camera name comes from the LEFT JOIN and is null when mapping_cctv
                    // matches no camera.
                    sensor_data.mapping_cctv_name = data[43];
                }
            }

            // Returns the last qualifying row's object, or null when there was none.
            return sensor_data;
        }

        /// <summary>
        /// DB에서 화재 이벤트가 발생한 센서 데이터 가져오기
        /// </summary>
        /// <param name="FloorDataObjectID"></param>
        /// <param name="mac"></param>
        /// <returns></returns>
        public async Task<List<SOLDERASensorDataObject>> GetAlarmSensorDataNotMeAsync(int FloorDataObjectID, uint mac)
        {
            // Selects sensors on the same floor with status = 1, excluding the given mac. There
            // are no joins and only 38 columns (0 to 37). As a result, low-battery, control_status
            // and camera fields on these objects stay at their defaults.
            string sensor_query = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("    mac, type, create_date, floor_id, name, ")
                .AppendLine("    x_pos, y_pos, recv_date, update_date, code, ")
                .AppendLine("    status, flame, smoke, temper, bat, ")
                .AppendLine("    rssi, ver, mode, gwmac, seq_start, ")
                .AppendLine("    seq_current, seq_recv_num, sensor_use, flame_thresh, flame_keep_thresh, ")
                .AppendLine("    smoke_thresh, temper_thresh, difftemper_thresh, lsnl_model, lsnl_24v_status, ")
                .AppendLine("    lsnl_24v_value, lsnl_sen_adc, lsnl_24v_adc, lsnl_sen_ran_h, lsnl_sen_ran_l, ")
                .AppendLine("    lsnl_24v_ran_h, lsnl_24v_ran_l, lsnl_range_over ")
                .AppendLine("FROM ds_sensor ")
                .Append(" WHERE floor_id = ").Append(FloorDataObjectID).Append(" AND status = 1 ")
                .Append(" AND mac != ").Append(mac).Append(";")
                .ToString();
            List<List<string>> sensor_query_select_results = await SOLDERAQueryClient.Instance.TrySelectQuery(sensor_query);

            // Stays empty when no other sensor on the floor has status 1.
            List<SOLDERASensorDataObject> sensor_data_false_me = [];
            
            foreach (List<string>? data in sensor_query_select_results)
            {
                string? mac_ = data[0];
                string? type = data[1];
                string? create_date = data[2];
                // Rows missing mac, type or create_date are skipped.
                if (mac_ != null && type != null && create_date != null)
                {
                    // Each object takes its own mac from column 0. Convert.ToUInt32 throws on
                    // non-numeric text or values outside the uint range.
                    SOLDERASensorDataObject sensor_data = new SOLDERASensorDataObject(Convert.ToUInt32(mac_), type, create_date);

                    string? floor_id = data[3];
                    if (floor_id != null && !floor_id.Trim().Equals(""))
                    {
                        sensor_data.floor_id = int.Parse(floor_id);
                    }
                    sensor_data.name = data[4];
                    string? x_pos = data[5];
                    if (x_pos != null && !x_pos.Trim().Equals(""))
                    {
                        sensor_data.x_pos = Convert.ToDouble(x_pos);
                    }
                    string? y_pos = data[6];
                    if (y_pos != null && !y_pos.Trim().Equals(""))
                    {
                        sensor_data.y_pos = Convert.ToDouble(y_pos);
                    }
                    sensor_data.recv_date = data[7];
                    sensor_data.update_date = data[8] ;
                    string? code = data[9];
                    if (code != null && !code.Trim().Equals(""))
                    {
                        sensor_data.code = Convert.ToByte(code);
                    }
                    string? status = data[10];
                    if (status != null && !status.Trim().Equals(""))
                    {
                        sensor_data.status = Convert.ToByte(status);
                    }
                    string? flame = data[11];
                    if (flame != null && !flame.Trim().Equals(""))
                    {
                        sensor_data.flame = Convert.ToByte(flame);
                    }

                    string? smoke = data[12];
                    if (smoke != null && !smoke.Trim().Equals(""))
                    {
                        sensor_data.smoke = Convert.ToByte(smoke);
                    }

                    string? temper = data[13];
                    if (temper != null && !temper.Trim().Equals(""))
                    {
                        sensor_data.temper = Convert.ToInt32(temper);
                    }

                    string? bat = data[14];
                    if (bat != null && !bat.Trim().Equals(""))
                    {
                        sensor_data.bat = Convert.ToByte(bat);
                    }

                    string? rssi = data[15];
                    if (rssi != null && !rssi.Trim().Equals(""))
                    {
                        sensor_data.rssi = Convert.ToByte(rssi);
                    }
                    sensor_data.ver = data[16];
                    string? mode = data[17];
                    if (mode != null && !mode.Trim().Equals(""))
                    {
                        sensor_data.mode = byte.Parse(mode);
                    }

                    string? gwmac = data[18];
                    if (gwmac != null && !gwmac.Trim().Equals(""))
                    {
                        sensor_data.gwmac = uint.Parse(gwmac);
                    }

                    string? seq_start = data[19];
                    if (seq_start != null && !seq_start.Trim().Equals(""))
                    {
                        sensor_data.seq_start = long.Parse(seq_start);
                    }
                    string? seq_current = data[20];
                    if (seq_current != null && !seq_current.Trim().Equals(""))
                    {
                        sensor_data.seq_current = long.Parse(seq_current);
                    }
                    string? seq_recv_num = data[21];
                    if (seq_recv_num != null && !seq_recv_num.Trim().Equals(""))
                    {
                        sensor_data.seq_recv_num = long.Parse(seq_recv_num);
                    }

                    string? sensor_use = data[22];
                    if (sensor_use != null && !sensor_use.Trim().Equals(""))
                    {
                        sensor_data.sensor_use = byte.Parse(sensor_use);
                    }

                    string? flame_thresh = data[23];
                    if (flame_thresh != null && !flame_thresh.Trim().Equals(""))
                    {
                        sensor_data.flame_thresh = byte.Parse(flame_thresh);
                    }

                    string? flame_keep_thresh = data[24];
                    if (flame_keep_thresh != null && !flame_keep_thresh.Trim().Equals(""))
                    {
                        sensor_data.flame_keep_thresh = byte.Parse(flame_keep_thresh);
                    }
                    string? smoke_thresh = data[25];
                    if (smoke_thresh != null && !smoke_thresh.Trim().Equals(""))
                    {
                        sensor_data.smoke_thresh = byte.Parse(smoke_thresh);
                    }

                    string? temper_thresh = data[26];
                    if (temper_thresh != null && !temper_thresh.Trim().Equals(""))
                    {
                        sensor_data.temper_thresh = byte.Parse(temper_thresh);
                    }
                    string? difftemper_thresh = data[27];
                    if (difftemper_thresh != null && !difftemper_thresh.Trim().Equals(""))
                    {
                        sensor_data.difftemper_thresh = byte.Parse(difftemper_thresh);
                    }

                    string? lsnl_model = data[28];
                    if (lsnl_model != null && !lsnl_model.Trim().Equals(""))
                    {
                        sensor_data.lsnl_model = byte.Parse(lsnl_model);
                    }
                    string? lsnl_24v_status = data[29];
                    if (lsnl_24v_status != null && !lsnl_24v_status.Trim().Equals(""))
                    {
                        sensor_data.lsnl_24v_status = byte.Parse(lsnl_24v_status);
                    }

                    string? lsnl_24v_value = data[30];
                    if (lsnl_24v_value != null && !lsnl_24v_value.Trim().Equals(""))
                    {
                        sensor_data.lsnl_24v_value = double.Parse(lsnl_24v_value);
                    }

                    string? lsnl_sen_adc = data[31];
                    if (lsnl_sen_adc != null && !lsnl_sen_adc.Trim().Equals(""))
                    {
                        sensor_data.lsnl_sen_adc = ushort.Parse(lsnl_sen_adc);
                    }

                    string? lsnl_24v_adc = data[32];
                    if (lsnl_24v_adc != null && !lsnl_24v_adc.Trim().Equals(""))
                    {
                        sensor_data.lsnl_24v_adc = ushort.Parse(lsnl_24v_adc);
                    }

                    string? lsnl_sen_ran_h = data[33];
                    if (lsnl_sen_ran_h != null && !lsnl_sen_ran_h.Trim().Equals(""))
                    {
                        sensor_data.lsnl_sen_ran_h = ushort.Parse(lsnl_sen_ran_h);
                    }

                    string? lsnl_sen_ran_l = data[34];
                    if (lsnl_sen_ran_l != null && !lsnl_sen_ran_l.Trim().Equals(""))
                    {
                        sensor_data.lsnl_sen_ran_l = ushort.Parse(lsnl_sen_ran_l);
                    }

                    string? lsnl_24v_ran_h = data[35];
                    if (lsnl_24v_ran_h != null && !lsnl_24v_ran_h.Trim().Equals(""))
                    {
                        sensor_data.lsnl_24v_ran_h = ushort.Parse(lsnl_24v_ran_h);
                    }

                    string? lsnl_24v_ran_l = data[36];
                    if (lsnl_24v_ran_l != null && !lsnl_24v_ran_l.Trim().Equals(""))
                    {
                        sensor_data.lsnl_24v_ran_l = ushort.Parse(lsnl_24v_ran_l);
                    }

                    string? lsnl_range_over = data[37];
                    if (lsnl_range_over != null && !lsnl_range_over.Trim().Equals(""))
                    {
                        sensor_data.lsnl_range_over = byte.Parse(lsnl_range_over);
                    }

                    // Sensors are added in SQL result order; the query has no ORDER BY.
                    sensor_data_false_me.Add(sensor_data);
                }
            }

            // Returns the status-1 sensors on the floor other than the given mac.
            return sensor_data_false_me;
        }

    }
}
