/*
 * Builds PostgreSQL SELECT statements for fire sensors (ds_sensor), fire gateways (ds_gateway) and
 * additional sensors (ds_asn403), runs each through SOLDERAQueryClient.Instance.TrySelectQuery,
 * and turns the returned string rows into ObservableDictionary entries,
 * SOLDERAAdditionDeviceDataObject items or integer counts. User text reaches the SQL in three
 * ways: as a quoted literal after EscapeSqlLiteral or AppendFilter, as a number only after a
 * successful TryParse, or as a sort column only if SafeOrderColumn accepts it. The fire sensor
 * list and count methods share BuildFireSensorWhereClause and the same level-based scope
 * condition, so a page and its total count filter the same rows. The additional sensor list and
 * count build the same condition string separately and must be kept identical. The count methods
 * return -1 when the query yields no row.
 */
using System.Text;
using System.Text.RegularExpressions;
using BraveTor.Connections;
using BraveTor.Models;

namespace BraveTor.DataBaseQueryBuilding;

internal partial class SelectQuery_Postgre
{
    //SQL 문자열 리터럴용 이스케이프
    private static string EscapeSqlLiteral(string value)
    {
        // Doubles every single quote so the value can sit inside a '...' SQL literal, and turns
        // null into an empty string; for example it's becomes it''s.
        return (value ?? "").Replace("'", "''");
    }

    // 입력값을 이스케이프하여 조건 추가 (빈 값은 조건 없음): useLike면 ILIKE 부분 일치, 아니면 일치
    private static void AppendFilter(StringBuilder sb, string column, string value, bool useLike)
    {
        // Null, empty or whitespace-only input adds no condition at all, so an empty search field
        // leaves that column unfiltered.
        if (string.IsNullOrWhiteSpace(value))
            return;
        // Quote doubling runs first. The LIKE escaping below then works on the already quoted
        // text.
        string escaped = EscapeSqlLiteral(value);
        // The ILIKE branch puts a backslash before each backslash, percent sign and underscore.
        // Backslashes are handled first so that the backslashes added later are not doubled again.
        // Those characters then match literally under PostgreSQL's default LIKE escape, and the
        // value is wrapped in % for a case-insensitive substring match. For example, a_1 becomes
        // ILIKE '%a\_1%'. The other branch compares with plain equality.
        if (useLike)
            sb.Append($" AND {column} ILIKE '%{escaped.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_")}%'");
        else
            sb.Append($" AND {column} = '{escaped}'");
    }

    //정렬 칼럼 이름 검증
    private static string SafeOrderColumn(string column, string fallback)
    {
        // Accepts only a name that starts with a letter or underscore and continues with letters,
        // digits, underscores or dots, such as sen.bat or site_name. Null or anything else, such
        // as "bat desc" or "x;y", yields the fallback. This matters because the result is written
        // into ORDER BY as raw text.
        return column != null && Regex.IsMatch(column, @"^[A-Za-z_][A-Za-z0-9_.]*$") ? column : fallback;
    }

    //유사 id인 센서 갯수 반화<BR>
    public async Task<int> GetFireSensorDuplicateCountAsync(string sensorMac)
    {
        // Counts ds_sensor rows whose mac equals the given text. A result above zero means that
        // mac is already stored.
        string query = new StringBuilder()
            .AppendLine("SELECT COUNT(*) AS \"DuplicateCount\" ")
            .AppendLine("FROM ds_sensor ")
            .AppendLine("WHERE mac = '" + EscapeSqlLiteral(sensorMac) + "'")
            .Append(";")
            .ToString();

        // Each returned row is a list of cell strings in the order of the SELECT list.
        List<List<string>> result = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        // cnt stays -1 when no row comes back. The loop keeps the last row's value, and COUNT(*)
        // yields a single row. Convert.ToInt32 turns a null cell into 0.
        int cnt = -1;
        foreach (List<string> row in result)
        {
            //STEP 1 : DB에서 돌려받은 값을 해석함
            cnt = Convert.ToInt32(row[0]);
        }

        // The value is -1 when no row was read, otherwise the count.
        return cnt;
    }
    
    //유사 id인 게이트웨이 갯수 반화<BR>
    public async Task<int> GetFireGatewayDuplicateCountAsync(string gatewayMac)
    {
        // Works the same way as the sensor check, but against ds_gateway.
        string query = new StringBuilder()
            .AppendLine("SELECT COUNT(*) AS \"DuplicateCount\" ")
            .AppendLine("FROM ds_gateway ")
            .AppendLine("WHERE mac = '" + EscapeSqlLiteral(gatewayMac) + "'")
            .Append(";")
            .ToString();

        // The result is read exactly as in the sensor duplicate check.
        List<List<string>> result = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        // -1 marks that no row came back.
        int cnt = -1;
        foreach (List<string> row in result)
        {
            //STEP 1 : DB에서 돌려받은 값을 해석함
            cnt = Convert.ToInt32(row[0]);
        }

        return cnt;
    }
    
    //조건에 만족하는 FireSensor 데이터 목록 반환<BR>
    public async Task<List<Commons.ObservableDictionary>> GetFireSensorDataListAsync(
        UserDataObject now_user_info, 
        string TxtMac, string TxtGmac, string TxtName, string TxtType, 
        string TxtBatteryStart, string TxtBatteryEnd, int NumCode, 
        string TxtFlameStart, string TxtFlameEnd, 
        string TxtFlameThreshStart, string TxtFlameThreshEnd,
        string TxtRssiStart, string TxtRssiEnd, string TxtStatus, 
        string TxtSmokeStart, string TxtSmokeEnd, 
        string TxtFlameKeepThreshStart, string TxtFlameKeepThreshEnd,
        string TxtTemperStart, string TxtTemperEnd, 
        string TxtSmokeThreshStart, string TxtSmokeThreshEnd,
        string TxtTemperThreshStart, string TxtTemperThreshEnd,
        string TxtDiffTemperThreshStart, string TxtDiffTemperThreshEnd,
        long pageIndex, byte limit, string orderByColumn, bool isAscending )
    {
        // When pageIndex is 0 or negative, no query is sent and the list comes back empty.
        List<Commons.ObservableDictionary> sensorDataList = new List<Commons.ObservableDictionary>();
        // pageIndex is 1-based, as the offset calculation below shows.
        if (pageIndex > 0)
        {
            string additional_condition = "";
            // Narrows results by the user's level. Level 2 sees only its site and level 3 only its
            // building. Every other level gets no extra condition. The ids are appended without
            // quotes.
            switch (now_user_info.level)
            {
                case 2:
                {
                    // vf is the ds_view_floor alias. Because it is LEFT JOINed, a sensor with no
                    // view row has a null site_id and never passes this equality.
                    additional_condition += " AND vf.site_id = " + now_user_info.site;
                }
                    break;
                case 3:
                {
                    additional_condition += " AND vf.building_id = " + now_user_info.building;
                }
                    break;
                default:
                    break;
            }

            // The column order here fixes the row indexes read below, from mac at 0 to file_name
            // at 34. Adding or moving a column means shifting every row[n] in the loop. The LEFT
            // JOIN keeps sensors that have no floor mapping, with their vf columns null.
            StringBuilder queryBuilder = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("    sen.mac, sen.type, sen.create_date, sen.floor_id, sen.name, ")
                .AppendLine("    sen.x_pos, sen.y_pos, sen.recv_date, sen.update_date, sen.code, ")
                .AppendLine("    sen.status, sen.flame, sen.smoke, sen.temper, sen.bat, ")
                .AppendLine("    sen.rssi, sen.ver, sen.mode, sen.gwmac, sen.seq_start, ")
                .AppendLine("    sen.seq_current, sen.seq_recv_num, sen.sensor_use, sen.flame_thresh, sen.flame_keep_thresh, ")
                .AppendLine("    sen.smoke_thresh, sen.temper_thresh, sen.difftemper_thresh, ")
                .AppendLine("    vf.site_id, vf.site_name, ")
                .AppendLine("    vf.building_id, vf.building_name, ")
                .AppendLine("    vf.floor_name, vf.url_path, vf.file_name ")
                .AppendLine("FROM ds_sensor sen ")
                .AppendLine("LEFT JOIN ds_view_floor vf ON sen.mac = vf.mac ");

            // Writes WHERE 1=1 plus every applicable filter. It must come before
            // additional_condition, because that text begins with AND.
            BuildFireSensorWhereClause(queryBuilder, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd,
                TxtFlameThreshStart, TxtFlameThreshEnd,TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd,
                TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart,
                TxtDiffTemperThreshEnd);
            // For unrestricted levels this adds only a line break.
            queryBuilder.AppendLine(additional_condition);
            
            // isAscending picks the direction for the chosen column only. The tiebreak below is
            // always ascending.
            string sortingOrder = isAscending ? "ASC" : "DESC";
            // Rows skipped before this page: for pageIndex 3 and limit 20 that is 2 × 20 = 40, so
            // rows 41 to 60 are returned. limit is a byte, so a page holds at most 255 rows.
            long rows_pass = (pageIndex - 1) * limit;
            // NULLS LAST keeps rows with a null sort value at the end in both directions. The
            // extra sen.mac ASC gives rows with equal sort values a fixed order, so OFFSET paging
            // neither repeats nor skips them between pages. An unacceptable orderByColumn falls
            // back to sen.mac.
            queryBuilder
                .Append(" ORDER BY ")
                .Append(SafeOrderColumn(orderByColumn, "sen.mac")).Append(" ").Append(sortingOrder)
                .Append(" NULLS LAST ")
                .Append(", sen.mac ASC ") //순서가 같은 경우 추가 정렬 조건
                .Append(" OFFSET " + rows_pass + " LIMIT " + limit + " ")
                .Append(";");
        
            // The finished statement is one string, ending with a semicolon.
            string query = queryBuilder.ToString();
            
            // Cells come back as strings. The code below checks each one for null before parsing.
            List<List<string>> result = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            foreach (List<string> row in result)
            {
                //STEP 1 : DB에서 돌려받은 값을 해석함
                string mac = row[0];
                // Indexes 0 to 2 are mac, type and create_date, matching the SELECT list.
                string type = row[1];
                // create_date is kept as the returned text, not parsed into a date.
                string create_date = row[2];

                //pk 가 같이 비허용이므로 하나라도 실패하면 스킵(ID 가 null 일 수 없음)
                if (mac != null && type != null && create_date != null)
                {
                    // mac must parse as an unsigned 32-bit integer. Text outside that range, or
                    // not numeric, throws and aborts the whole call.
                    uint _mac = uint.Parse(mac);
                    // Keys match the column names. Optional fields are simply absent when their
                    // cell is null or blank, so a reader must check that a key exists before using
                    // it.
                    Commons.ObservableDictionary sensor = new Commons.ObservableDictionary();
                    sensor["mac"] = _mac;
                    sensor["type"] = type;
                    sensor["create_date"] = create_date;
                        
                    //DB에서 돌려 받은 값이 존재함
                    string floor_id = row[3];
                    // A null or whitespace-only floor_id leaves the key out instead of failing
                    // int.Parse.
                    if (floor_id != null && !floor_id.Trim().Equals(""))
                    {
                        sensor["floor_id"] = int.Parse(floor_id);
                    }
                    // name is stored even when null.
                    sensor["name"] = row[4];

                    string x_pos = row[5];
                    if (x_pos != null && !x_pos.Trim().Equals(""))
                    {
                        sensor["x_pos"] = Convert.ToDouble(x_pos);
                    }

                    string y_pos = row[6];
                    if (y_pos != null && !y_pos.Trim().Equals(""))
                    {
                        sensor["y_pos"] = Convert.ToDouble(y_pos);
                    }

                    // recv_date and update_date stay as returned text.
                    sensor["recv_date"] = row[7];

                    sensor["update_date"] = row[8];

                    string code = row[9];
                    if (code != null && !code.Trim().Equals(""))
                    {
                        // Convert.ToByte accepts only values from 0 to 255. Anything outside that
                        // range throws an OverflowException and ends the call.
                        sensor["code"] = Convert.ToByte(code);
                    }

                    string status = row[10];
                    if (status != null && !status.Trim().Equals(""))
                    {
                        sensor["status"] = Convert.ToByte(status);
                    }

                    string flame = row[11];
                    if (flame != null && !flame.Trim().Equals(""))
                    {
                        sensor["flame"] = Convert.ToByte(flame);
                    }

                    string smoke = row[12];
                    if (smoke != null && !smoke.Trim().Equals(""))
                    {
                        sensor["smoke"] = Convert.ToByte(smoke);
                    }

                    string temper = row[13];
                    if (temper != null && !temper.Trim().Equals(""))
                    {
                        // temper is read as an int, unlike the byte readings, so negative
                        // temperatures parse.
                        sensor["temper"] = Convert.ToInt32(temper);
                    }

                    string bat = row[14];
                    if (bat != null && !bat.Trim().Equals(""))
                    {
                        sensor["bat"] = Convert.ToByte(bat);
                    }

                    string rssi = row[15];
                    if (rssi != null && !rssi.Trim().Equals(""))
                    {
                        // rssi is read as a byte, so only text from 0 to 255 parses.
                        sensor["rssi"] = Convert.ToByte(rssi);
                    }

                    // ver is copied as text, null included.
                    sensor["ver"] = row[16];

                    string mode = row[17];
                    if (mode != null && !mode.Trim().Equals(""))
                    {
                        // byte.Parse would throw on null, so the check above is needed.
                        sensor["mode"] = byte.Parse(mode);
                    }

                    string gwmac = row[18];
                    if (gwmac != null && !gwmac.Trim().Equals(""))
                    {
                        // gwmac is parsed as a uint, the same type as mac.
                        sensor["gwmac"] = uint.Parse(gwmac);
                    }

                    string seq_start = row[19];
                    if (seq_start != null && !seq_start.Trim().Equals(""))
                    {
                        // The three sequence columns are parsed as long.
                        sensor["seq_start"] = long.Parse(seq_start);
                    }

                    string seq_current = row[20];
                    if (seq_current != null && !seq_current.Trim().Equals(""))
                    {
                        sensor["seq_current"] = long.Parse(seq_current);
                    }

                    string seq_recv_num = row[21];
                    if (seq_recv_num != null && !seq_recv_num.Trim().Equals(""))
                    {
                        sensor["seq_recv_num"] = long.Parse(seq_recv_num);
                    }
                    
                    string sensor_use = row[22];
                    if (sensor_use != null && !sensor_use.Trim().Equals(""))
                    {
                        // sensor_use and the five threshold columns below are each parsed as a
                        // byte from 0 to 255.
                        sensor["sensor_use"] = byte.Parse(sensor_use);
                    }
                    
                    string flame_thresh = row[23];
                    if (flame_thresh != null && !flame_thresh.Trim().Equals(""))
                    {
                        sensor["flame_thresh"] = byte.Parse(flame_thresh);
                    }
                    
                    string flame_keep_thresh = row[24];
                    if (flame_keep_thresh != null && !flame_keep_thresh.Trim().Equals(""))
                    {
                        sensor["flame_keep_thresh"] = byte.Parse(flame_keep_thresh);
                    }

                    string smoke_thresh = row[25];
                    if (smoke_thresh != null && !smoke_thresh.Trim().Equals(""))
                    {
                        sensor["smoke_thresh"] = byte.Parse(smoke_thresh);
                    }
                    
                    string temper_thresh = row[26];
                    if (temper_thresh != null && !temper_thresh.Trim().Equals(""))
                    {
                        sensor["temper_thresh"] = byte.Parse(temper_thresh);
                    }

                    string difftemper_thresh = row[27];
                    if (difftemper_thresh != null && !difftemper_thresh.Trim().Equals(""))
                    {
                        sensor["difftemper_thresh"] = byte.Parse(difftemper_thresh);
                    }

                    // Indexes 28 to 34 come from ds_view_floor. All of them are null when the LEFT
                    // JOIN found no view row.
                    string site_id = row[28]; //NULL 허용, DB에서 돌려받은 값이 존재함
                    string site_name = row[29];
                    string building_id = row[30]; //NULL 허용, DB에서 돌려받은 값이 존재함
                    string building_name = row[31];
                    string floor_name = row[32];
                    string url_path = row[33];
                    string file_name = row[34];
                
                    // Collects names in site, building, floor order to build a location path.
                    List<string> nameList = new List<string>();
                    // A site is recorded only when both its name and its id are present. One
                    // without the other adds neither.
                    if (!string.IsNullOrWhiteSpace(site_name) && !string.IsNullOrWhiteSpace(site_id))
                    {
                        sensor["site_id"] = int.Parse(site_id);
                        sensor["site_name"] = site_name;
                        nameList.Add(site_name);
                    }
                    // The building part follows the same rule: it needs both name and id.
                    if (!string.IsNullOrWhiteSpace(building_name) && !string.IsNullOrWhiteSpace(building_id))
                    {
                        sensor["building_id"] = int.Parse(building_id);
                        sensor["building_name"] = building_name;
                        nameList.Add(building_name);
                    }
                    // floor_name, url_path and file_name are stored only together. A floor name
                    // without its image path is left out entirely, location included.
                    if (!string.IsNullOrWhiteSpace(floor_name) && !string.IsNullOrWhiteSpace(url_path) && !string.IsNullOrWhiteSpace(file_name))
                    {
                        sensor["floor_name"] = floor_name;
                        sensor["url_path"] = url_path;
                        sensor["file_name"] = file_name;
                        nameList.Add(floor_name);
                    }

                    // For site A, building B and floor 3F, location becomes "A > B > 3F". With
                    // only site and floor it becomes "A > 3F". With none of them the key is
                    // absent.
                    if (nameList.Count > 0)
                    {
                        sensor["location"] = string.Join(" > ", nameList);
                    }

                    // Rows with a null mac, type or create_date were skipped above, so the list
                    // can be shorter than the row count.
                    sensorDataList.Add(sensor);
                }
            }
        }
        // This list is empty when pageIndex is not positive or when no row passed the key check.
        return sensorDataList;
    }

    //조건에 만족하는 FireSensor 데이터 갯수 반환<BR>
    public async Task<int> GetFireSensorDataCountAsync(
            UserDataObject now_user_info, 
            string TxtMac, string TxtGmac, string TxtName, string TxtType, 
            string TxtBatteryStart, string TxtBatteryEnd, int NumCode, 
            string TxtFlameStart, string TxtFlameEnd, 
            string TxtFlameThreshStart, string TxtFlameThreshEnd,
            string TxtRssiStart, string TxtRssiEnd, string TxtStatus, 
            string TxtSmokeStart, string TxtSmokeEnd, 
            string TxtFlameKeepThreshStart, string TxtFlameKeepThreshEnd,
            string TxtTemperStart, string TxtTemperEnd, 
            string TxtSmokeThreshStart, string TxtSmokeThreshEnd,
            string TxtTemperThreshStart, string TxtTemperThreshEnd,
            string TxtDiffTemperThreshStart, string TxtDiffTemperThreshEnd )
    {
        // This must match the scope switch in GetFireSensorDataListAsync, or the count will not
        // fit the pages.
        string additional_condition = "";
        switch (now_user_info.level)
        {
            case 2:
            {
                additional_condition += " AND vf.site_id = " + now_user_info.site;
            }
                break;
            case 3:
            {
                additional_condition += " AND vf.building_id = " + now_user_info.building;
            }
                break;
            default:
                break;
        }
        
        // Uses the same FROM and LEFT JOIN as the list query, without ORDER BY, OFFSET or LIMIT.
        StringBuilder queryBuilder = new StringBuilder()
            .AppendLine("SELECT COUNT(*) AS cnt FROM ds_sensor sen ")
            .AppendLine("   LEFT JOIN ds_view_floor vf ON sen.mac = vf.mac ");
        
        // Uses the same filter builder and argument order as the list method.
        BuildFireSensorWhereClause(queryBuilder, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd,
            TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd,
            TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd,
            TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart,
            TxtDiffTemperThreshEnd);
        // The scope condition goes after the WHERE clause, as in the list method.
        queryBuilder.AppendLine(additional_condition);
        
        string query = queryBuilder.ToString();
        
        // A single row with one cell is expected.
        List<List<string>> result = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        
        //돌려받은 결과 수가 1이 아닌 경우
        int totalCount = -1; //페이지 계산하는 쪽에서 -1 검증이 있었음
        // The first cell is read only when a row exists. int.TryParse sets totalCount to 0 when
        // the text does not parse, so -1 remains only when no row came back.
        if (result.Count > 0)
        {
            int.TryParse(result[0][0], out totalCount); //이전 코드에서도 여기서 try-catch 할 필요는 없는 수준
            // This is the parsed count, or 0 if the cell did not parse.
            return totalCount;
        }

        // Reached only when no row was returned, so the value is -1.
        return totalCount;
    }
    
    //FireSensor 조회 조건절 builder
    private void BuildFireSensorWhereClause(StringBuilder sb,
        string TxtMac,
        string TxtGmac,
        string TxtName,
        string TxtType,
        string TxtBatteryStart,
        string TxtBatteryEnd,
        int NumCode,
        string TxtFlameStart,
        string TxtFlameEnd,
        string TxtFlameThreshStart,
        string TxtFlameThreshEnd,
        string TxtRssiStart,
        string TxtRssiEnd,
        string TxtStatus,
        string TxtSmokeStart,
        string TxtSmokeEnd,
        string TxtFlameKeepThreshStart,
        string TxtFlameKeepThreshEnd,
        string TxtTemperStart,
        string TxtTemperEnd,
        string TxtSmokeThreshStart,
        string TxtSmokeThreshEnd,
        string TxtTemperThreshStart,
        string TxtTemperThreshEnd,
        string TxtDiffTemperThreshStart,
        string TxtDiffTemperThreshEnd )
    {
        // WHERE 1=1 lets every later condition begin with AND, whichever of them apply.
        sb.Append(" WHERE 1=1");

        //like 검색
        bin("CAST(sen.mac AS VARCHAR)", TxtMac, true);
        // mac and gwmac are cast to text so digits match anywhere; for example, 12 matches 1234
        // and 51200. name and type match case-insensitive substrings the same way.
        bin("CAST(sen.gwmac AS VARCHAR)", TxtGmac, true);
        // name goes through AppendFilter, so wildcard characters in the search text match
        // literally.
        bin("sen.name", TxtName, true);
        // type also uses a substring match here, not equality.
        bin("sen.type", TxtType, true);

        //범위 검색
        if (byte.TryParse((TxtBatteryStart ?? "").Trim(), out byte _batstart))
            sb.Append($" AND sen.bat >= {_batstart}");
        // Each bound is optional and inclusive, and is written only after a successful numeric
        // parse. Text that fails to parse, or falls outside 0 to 255 (for example 300 or -5), is
        // dropped silently instead of causing an error. A start above its end matches no rows.
        if (byte.TryParse((TxtBatteryEnd ?? "").Trim(), out byte _batend))
            sb.Append($" AND sen.bat <= {_batend}");
        if (byte.TryParse((TxtFlameStart ?? "").Trim(), out byte _flamestart))
            sb.Append($" AND sen.flame >= {_flamestart}");
        if (byte.TryParse((TxtFlameEnd ?? "").Trim(), out byte _flameend))
            sb.Append($" AND sen.flame <= {_flameend}");
        if (byte.TryParse((TxtFlameThreshStart ?? "").Trim(), out byte _flamethreshstart))
            sb.Append($" AND sen.flame_thresh >= {_flamethreshstart}");
        if (byte.TryParse((TxtFlameThreshEnd ?? "").Trim(), out byte _flamethreshend))
            sb.Append($" AND sen.flame_thresh <= {_flamethreshend}");
        if (byte.TryParse((TxtRssiStart ?? "").Trim(), out byte _rssistart))
            sb.Append($" AND sen.rssi >= {_rssistart}");
        if (byte.TryParse((TxtRssiEnd ?? "").Trim(), out byte _rssiend))
            sb.Append($" AND sen.rssi <= {_rssiend}");
        if (byte.TryParse((TxtSmokeStart ?? "").Trim(), out byte _smokestart))
            sb.Append($" AND sen.smoke >= {_smokestart}");
        if (byte.TryParse((TxtSmokeEnd ?? "").Trim(), out byte _smokeend))
            sb.Append($" AND sen.smoke <= {_smokeend}");
        if (byte.TryParse((TxtFlameKeepThreshStart ?? "").Trim(), out byte _flamekeepthreshstart))
            sb.Append($" AND sen.flame_keep_thresh >= {_flamekeepthreshstart}");
        if (byte.TryParse((TxtFlameKeepThreshEnd ?? "").Trim(), out byte _flamekeepthreshend))
            sb.Append($" AND sen.flame_keep_thresh <= {_flamekeepthreshend}");
        // Temperature bounds parse as int, so negative limits such as -10 are accepted, unlike the
        // byte-ranged columns.
        if (int.TryParse((TxtTemperStart ?? "").Trim(), out int _temperstart))
            sb.Append($" AND sen.temper >= {_temperstart}");
        if (int.TryParse((TxtTemperEnd ?? "").Trim(), out int _temperend))
            sb.Append($" AND sen.temper <= {_temperend}");
        if (byte.TryParse((TxtSmokeThreshStart ?? "").Trim(), out byte _smokethreshstart))
            sb.Append($" AND sen.smoke_thresh >= {_smokethreshstart}");
        if (byte.TryParse((TxtSmokeThreshEnd ?? "").Trim(), out byte _smokethreshend))
            sb.Append($" AND sen.smoke_thresh <= {_smokethreshend}");
        if (byte.TryParse((TxtTemperThreshStart ?? "").Trim(), out byte _temperthreshstart))
            sb.Append($" AND sen.temper_thresh >= {_temperthreshstart}");
        if (byte.TryParse((TxtTemperThreshEnd ?? "").Trim(), out byte _temperthreshend))
            sb.Append($" AND sen.temper_thresh <= {_temperthreshend}");
        if (byte.TryParse((TxtDiffTemperThreshStart ?? "").Trim(), out byte _difftemperthreshstart))
            sb.Append($" AND sen.difftemper_thresh >= {_difftemperthreshstart}");
        if (byte.TryParse((TxtDiffTemperThreshEnd ?? "").Trim(), out byte _difftemperthreshend))
            sb.Append($" AND sen.difftemper_thresh <= {_difftemperthreshend}");
        // 0 means no code filter, so code 0 itself cannot be searched for.
        if (NumCode != 0)
            sb.Append($" AND sen.code = {NumCode}");
        // status is an exact match and must parse as a byte.
        if (byte.TryParse((TxtStatus ?? "").Trim(), out byte _status))
            sb.Append($" AND sen.status = {_status}");

        // This local function passes this method's builder to AppendFilter. It can be called above
        // because local functions are visible throughout their enclosing method.
        void bin(string column, string value, bool useLike) => AppendFilter(sb, column, value, useLike);
    }

    //부가센서 조회
    public async Task<List<SOLDERAAdditionDeviceDataObject>> GetAdditionSensorDataListAsync(int currentPage, string listOrderColumn, string listOrderState, string searchNormal, string searchType, SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
    {
        // The same condition text is rebuilt in GetAdditionSensorCountAsync. The two must stay
        // identical.
        string condition = "";
        // The search text is compared with the mac as text and with the name. Null or empty input
        // gives ILIKE '%%', which matches every non-null value. Percent signs and underscores
        // typed here are not escaped, so they act as wildcards.
        condition += "AND ( sen.mac::text ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' OR sen.name ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' ) ";
        // A fixed literal value means no type filter. Any other value adds an exact match, and
        // null becomes sen.type = ''.
        if (searchType != "전체")
        {
            condition += "AND sen.type = '" + EscapeSqlLiteral(searchType) + "' ";
        }
        // Each non-null location object adds its own equality on its id, written as a quoted
        // literal. They combine with AND.
        if (searchSite != null)
        {
            condition += "AND vf.site_id = '" + searchSite.id + "' ";
        }
        if (searchBuilding != null)
        {
            condition += "AND vf.building_id = '" + searchBuilding.id + "' ";
        }
        if (searchFloor != null)
        {
            condition += "AND vf.floor_id = '" + searchFloor.id + "' ";
        }

        //페이지
        int limit = 10;
        // The page size is fixed at 10. currentPage 1 skips 0 rows and currentPage 4 skips 30.
        int rows_pass = (currentPage - 1) * limit;

        //정렬 순서(테이블 헤더와 DB 칼럼 이름을 매칭 : 테이블 헤더의 클릭으로 정렬 및 정렬 유지)
        // site_name, building_name and floor_name are vf's output columns and stay bare.
        string orderColumnWithAlias = SafeOrderColumn(listOrderColumn.StartsWith("sen.") || listOrderColumn.EndsWith("_name") ? listOrderColumn : $"sen.{listOrderColumn}", "sen.mac");
        // The trimmed state is compared case-insensitively. Only DESC sorts descending, and
        // anything else, null included, sorts ascending. The column chosen above gets a sen.
        // prefix unless it already has one or ends in _name, so bat becomes sen.bat, and then it
        // must pass SafeOrderColumn or falls back to sen.mac.
        string orderState = "DESC".Equals((listOrderState ?? "").Trim(), StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";

        // The column order fixes row indexes 0 to 33 in the loop below. This is an inner JOIN, so
        // sensors without a ds_view_floor row are not listed, unlike the fire sensor list.
        string query = new StringBuilder()
            .AppendLine("SELECT ")
            .AppendLine("    sen.mac, sen.type, sen.create_date, sen.name, sen.recv_date, ")
            .AppendLine("    sen.update_date, sen.ver, sen.floor_id, sen.x_pos, sen.y_pos, ")
            .AppendLine("    sen.code, sen.status, sen.bat, sen.rssi, sen.mode, ")
            .AppendLine("    sen.gwmac, sen.seq_start, sen.seq_current, sen.seq_recv_num, sen.temper_threshold, ")
            .AppendLine("    sen.temper_set, sen.temper_value, sen.tic_alarm, sen.tic_temper_value, sen.tic_target_temper, ")
            .AppendLine("    sen.tic_heating, sen.pm_status, sen.pm_value, ")
            .AppendLine("    vf.site_id, vf.site_name, ")
            .AppendLine("    vf.building_id, vf.building_name, ")
            .AppendLine("    vf.floor_no, vf.floor_name ")
            .AppendLine("FROM ds_asn403 sen ")
            .AppendLine("JOIN ds_view_floor vf ON sen.mac = vf.mac ")
            .AppendLine("WHERE 1=1 ")
            .AppendLine(condition)
            .AppendLine("ORDER BY " + orderColumnWithAlias + " " + orderState + " ")
            .Append("OFFSET " + rows_pass + " LIMIT " + limit + ";")
    .ToString();

        // Rows come back as cell strings in SELECT order.
        List<List<string>> result = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        
        // Rows with a null key cell are skipped, so the list can hold fewer than 10 items.
        List<SOLDERAAdditionDeviceDataObject> list = new List<SOLDERAAdditionDeviceDataObject>();
        foreach (List<string> row in result)
        {
            //STEP 1 : DB에서 돌려받은 값을 해석함
            string deviceMac = row[0];
            string deviceType = row[1];
            string createDate = row[2];
            
            //pk 가 같이 비허용이므로 하나라도 실패하면 스킵(ID 가 null 일 수 없음)
            if (deviceMac != null && deviceType != null && createDate != null)
            {
                // The constructor receives the three key values. uint.Parse throws if the mac is
                // not an unsigned 32-bit number.
                SOLDERAAdditionDeviceDataObject item = new SOLDERAAdditionDeviceDataObject(uint.Parse(deviceMac), deviceType, createDate);
                //데이터베이스 테이블 Sensor
                item.name = row[3];
                item.recv_date = row[4];
                item.update_date = row[5];
                item.ver = row[6];
                
                string floor_id = row[7];
                // IsNullOrWhiteSpace covers the same null and blank cases as the explicit checks
                // in the fire sensor loop.
                if (!string.IsNullOrWhiteSpace(floor_id))
                { 
                    item.floor_id = int.Parse(floor_id); 
                }
                
                string x_pos = row[8];
                if (!string.IsNullOrWhiteSpace(x_pos))
                {
                     // Parsing uses the current culture's decimal separator.
                     item.x_pos = Convert.ToDouble(x_pos);
                }
                
                string y_pos = row[9];
                if (!string.IsNullOrWhiteSpace(y_pos))
                { 
                    item.y_pos = Convert.ToDouble(y_pos);
                }
                
                string code = row[10];
                if (!string.IsNullOrWhiteSpace(code))
                { 
                    // Convert.ToByte rejects values outside 0 to 255 with an exception.
                    item.code = Convert.ToByte(code);
                }

                string status = row[11];
                if (!string.IsNullOrWhiteSpace(status))
                { 
                    item.status = Convert.ToByte(status);
                }

                string bat = row[12];
                if (!string.IsNullOrWhiteSpace(bat))
                { 
                    item.bat = Convert.ToByte(bat);
                }

                string rssi = row[13];
                if (!string.IsNullOrWhiteSpace(rssi))
                { 
                    item.rssi = Convert.ToByte(rssi);
                }
                
                string mode = row[14];
                if (!string.IsNullOrWhiteSpace(mode))
                { 
                    // mode is checked for blank text first, so byte.Parse never sees null here.
                    item.mode = byte.Parse(mode);
                }

                string gwmac = row[15];
                if (!string.IsNullOrWhiteSpace(gwmac))
                { 
                    // gwmac is parsed as a uint, the same type as the mac.
                    item.gwmac = uint.Parse(gwmac);
                }
                
                string seq_start = row[16];
                if (!string.IsNullOrWhiteSpace(seq_start))
                { 
                    // The three sequence counters are parsed as long.
                    item.seq_start = long.Parse(seq_start);
                }
            
                string seq_current = row[17];
                if (!string.IsNullOrWhiteSpace(seq_current))
                { 
                    item.seq_current = long.Parse(seq_current);
                }
            
                string seq_recv_num = row[18];
                if (!string.IsNullOrWhiteSpace(seq_recv_num))
                { 
                    item.seq_recv_num = long.Parse(seq_recv_num);
                }

                string temper_threshold = row[19];
                if (!string.IsNullOrWhiteSpace(temper_threshold))
                {
                    // The three temperature settings are parsed as int.
                    item.temper_threshold = int.Parse(temper_threshold);
                }
                
                string temper_set = row[20];
                if (!string.IsNullOrWhiteSpace(temper_set))
                {
                    item.temper_set = int.Parse(temper_set);
                }
                
                string temper_value = row[21];
                if (!string.IsNullOrWhiteSpace(temper_value))
                {
                    item.temper_value = int.Parse(temper_value);
                }
                
                string tic_alarm = row[22];
                if (!string.IsNullOrWhiteSpace(tic_alarm))
                {
                    // tic_alarm is parsed as a byte.
                    item.tic_alarm = byte.Parse(tic_alarm);
                }
                
                string tic_temper_value = row[23];
                if (!string.IsNullOrWhiteSpace(tic_temper_value))
                {
                    item.tic_temper_value = double.Parse(tic_temper_value);
                }

                string tic_target_temper = row[24];
                if (!string.IsNullOrWhiteSpace(tic_target_temper))
                {
                    item.tic_target_temper = double.Parse(tic_target_temper);
                }
                
                string tic_heating = row[25];
                if (!string.IsNullOrWhiteSpace(tic_heating))
                {
                    // tic_heating is an int, unlike the byte-typed alarm and particulate fields.
                    item.tic_heating = int.Parse(tic_heating);
                }


                string pm_status = row[26];
                if (!string.IsNullOrWhiteSpace(pm_status))
                {
                    // pm_status and pm_value are each parsed as a byte.
                    item.pm_status = byte.Parse(pm_status);
                }
                
                string pm_value = row[27];
                if (!string.IsNullOrWhiteSpace(pm_value))
                {
                    item.pm_value = byte.Parse(pm_value);
                }
                
                //데이터베이스 view_floor
                string site_id = row[28]; //NULL 허용, DB에서 돌려받은 값이 존재함
                // The ids from ds_view_floor are parsed only when present. The names next to them
                // are copied even when null.
                if (site_id != null && !site_id.Trim().Equals(""))
                {
                    item.site_id = int.Parse(site_id);
                }

                item.site_name = row[29];

                string building_id = row[30]; //NULL 허용, DB에서 돌려받은 값이 존재함
                if (building_id != null && !building_id.Trim().Equals(""))
                {
                    item.building_id = int.Parse(building_id);
                }

                item.building_name = row[31];

                string floor_no = row[32]; //NULL 허용, DB에서 돌려받은 값이 존재함
                if (floor_no != null && !floor_no.Trim().Equals(""))
                {
                    // floor_no is an int and may be absent.
                    item.floor_no = int.Parse(floor_no);
                }

                item.floor_name = row[33];
                
                //유효한 결과이며 터치이벤트에서 재호출하지 않도록 바로 넣음
                list.Add(item);
            }
        }
        // Each item is complete when it is added, and the list keeps the database order.
        return list;
    }
    
    //부가센서 갯수 조회 
    public async Task<int> GetAdditionSensorCountAsync(string searchNormal, string searchType, SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor)
    {
        // This must produce exactly the condition built in GetAdditionSensorDataListAsync, so the
        // count matches the pages.
        string condition = "";
        condition += "AND ( sen.mac::text ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' OR sen.name ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' ) ";
        if (searchType != "전체")
        {
            condition += "AND sen.type = '" + EscapeSqlLiteral(searchType) + "' ";
        }
        if (searchSite != null)
        {
            condition += "AND vf.site_id = '" + searchSite.id + "' ";
        }
        if (searchBuilding != null)
        {
            condition += "AND vf.building_id = '" + searchBuilding.id + "' ";
        }
        if (searchFloor != null)
        {
            condition += "AND vf.floor_id = '" + searchFloor.id + "' ";
        }
        
        // Counts the rows of the same inner query wrapped as a subquery. Its select list does not
        // change the count, and no paging is applied.
        string query = new StringBuilder()
            .AppendLine("SELECT COUNT(*) AS \"TotalRows\" ")
            .AppendLine("FROM ( ")
            .AppendLine("   SELECT ")
            .AppendLine("       sen.mac, sen.type, sen.create_date, sen.name, sen.recv_date, ")
            .AppendLine("       sen.update_date, sen.ver, sen.floor_id, sen.x_pos, sen.y_pos, ")
            .AppendLine("       sen.code, sen.status, sen.bat, sen.rssi, sen.mode, ")
            .AppendLine("       sen.gwmac, sen.seq_start, sen.seq_current, sen.seq_recv_num, sen.temper_threshold, ")
            .AppendLine("       sen.temper_set, sen.temper_value, sen.tic_alarm, sen.tic_temper_value, sen.tic_target_temper, ")
            .AppendLine("       sen.tic_heating, sen.pm_status, sen.pm_value, ")
            .AppendLine("       vf.site_id, vf.site_name, ")
            .AppendLine("       vf.building_id, vf.building_name, ")
            .AppendLine("       vf.floor_no, vf.floor_name ")
            .AppendLine("   FROM ds_asn403 sen ")
            .AppendLine("   JOIN ds_view_floor vf ON sen.mac = vf.mac ")
            .AppendLine("   WHERE 1=1 ")
            .AppendLine(condition)
            .AppendLine(") AS \"Sensor\" ")
            .Append(";")
            .ToString();

        // One row holding the count is expected.
        List<List<string>> result  = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        
        //돌려받은 결과 수가 1이 아닌 경우
        int rowCnt = -1;
        // rowCnt stays -1 when no row comes back, otherwise it takes the last row's value.
        // Convert.ToInt32 turns a null cell into 0.
        foreach (List<string> row in result)
        {
            rowCnt = Convert.ToInt32(row[0]);
        }
        // The value is -1 when no row was read.
        return rowCnt;
    }
    
    //유사 id인 부가센서 갯수 반화<BR>
    public async Task<int> GetAdditionSensorDuplicateCountAsync(string sensorMac)
    {
        // Built with Append, not AppendLine, so the fragments form one line and rely on their
        // trailing spaces.
        string query = new StringBuilder()
            .Append("SELECT COUNT(*) AS \"DuplicateCount\" ")
            .Append("FROM ds_asn403 ")
            .Append("WHERE mac = '" + EscapeSqlLiteral(sensorMac) + "'")
            .Append(";")
            .ToString();
        
        // The result is read the same way as in the fire sensor duplicate check.
        List<List<string>> result = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        // cnt stays -1 unless a row comes back.
        int cnt = -1;
        foreach (List<string> row in result)
        {
            //STEP 1 : DB에서 돌려받은 값을 해석함
            cnt = Convert.ToInt32(row[0]);
        }

        // A result above zero means the mac already exists in ds_asn403.
        return cnt;
    }
}
