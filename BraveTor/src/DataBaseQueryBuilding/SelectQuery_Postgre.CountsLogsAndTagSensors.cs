/*
 * Builds PostgreSQL SELECT text for device status counts, alarm and sensor log history,
 * spreadsheet import lookups, device suggestions and a paged tag list. Each query goes through
 * SOLDERAQueryClient.Instance.TrySelectQuery, and the rows of strings that come back are mapped
 * into model objects. Every method follows the same path: assemble the SQL with optional filter
 * fragments, await the rows, then read columns by position, so the SELECT column order and the row
 * indexes must change together. Text inputs become quoted literals with single quotes doubled,
 * while numeric ids are written in directly. Rows missing key columns are skipped, and optional
 * fields are left unset when their column is blank.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Models;

namespace BraveTor.DataBaseQueryBuilding;

internal partial class SelectQuery_Postgre
{
    /// <summary>
    /// Counts every row of ds_tag_gateway, and with FILTER clauses the rows whose status is 0 or
    /// 99; a row with any other status adds only to total. Example: statuses 0, 0, 99, 5 give total
    /// 4, normal 2, drop 1. An aggregate without GROUP BY yields a single row in PostgreSQL, so the
    /// list normally holds one object.
    /// </summary>
    public async Task<List<TagGatewayDataObject>> GetTagGateway()
    {
        string query = new StringBuilder()
            .Append("SELECT ")
            .Append("count(*) as total, ")
            .Append("count(1) filter (where status = 0) as normal, ")
            .Append("count(1) filter (where status = 99) as drop ")
            .Append("FROM ds_tag_gateway ")
            .Append(";")
            .ToString();

        List<List<string>> listResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        List<TagGatewayDataObject> dataObjects = new();

        foreach (List<string> listRow in listResult)
        {
            TagGatewayDataObject tempData = new(0u, "", 0);
            // Columns are read by position in SELECT order: total, normal, drop. Convert.ToInt32
            // throws FormatException on non-numeric text.
            tempData.total = Convert.ToInt32(listRow[0]);
            tempData.normal = Convert.ToInt32(listRow[1]);
            tempData.drop = Convert.ToInt32(listRow[2]);
            dataObjects.Add(tempData);
        }

        return dataObjects;
    }
    
    /// <summary>
    /// Counts ds_asn403 devices, joined up through floor, building and site so that a site filter
    /// can apply. The inner joins leave out any device whose floor, building or site row is
    /// missing. normal counts status 0 and 1, so alarming devices appear in both normal and alarm:
    /// statuses 0, 1, 1, 99 give total 4, normal 3, alarm 2, drop 1. lowbat counts bat &lt;= 30,
    /// and a NULL bat is not counted because the comparison is not true.
    /// </summary>
    public async Task<List<SOLDERAAdditionDeviceDataObject>> GetAdditionDevice(string type, string site_id)
    {
        StringBuilder queryBuilder = new StringBuilder()
            .AppendLine("SELECT ")
            .AppendLine("count(*) as total, ")
            .AppendLine("count(1) filter (where status = 0 or status = 1) as normal, ")
            .AppendLine("count(1) filter (where status = 1) as alarm, ")
            .AppendLine("count(1) filter (where status = 99) as drop, ")
            .AppendLine("count(1) filter (where bat <= 30) as lowbat ")
            .AppendLine("FROM ds_asn403 ad ")
            .AppendLine("JOIN ds_floor ds_f ON ad.floor_id = ds_f.floor_id ")
            .AppendLine("JOIN ds_building ds_b ON ds_f.building_id = ds_b.building_id ")
            .AppendLine("JOIN ds_site ds_s ON ds_b.site_id = ds_s.site_id ")
            ;
        // Only the exact string "site" adds the filter; any other type counts devices across all
        // sites. The id is written as a quoted literal with each single quote doubled, so O'X
        // becomes 'O''X'.
        if (type == "site")
        {
            queryBuilder.AppendLine("where ds_s.site_id = ")
                        .AppendLine("'" + site_id?.Replace("'", "''") + "'")  
                        ;
        }
        string query = queryBuilder.ToString();
            
        // One aggregate row is expected; indexes 0 to 4 follow the SELECT order total, normal,
        // alarm, drop, lowbat.
        List<List<string>> listResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        List<SOLDERAAdditionDeviceDataObject> dataObjects = new();
        
        foreach (List<string> listRow in listResult)
        {
            SOLDERAAdditionDeviceDataObject tempData = new(0u, "", "");
            tempData.total = Convert.ToInt32(listRow[0]);
            tempData.normal = Convert.ToInt32(listRow[1]);
            tempData.alarm = Convert.ToInt32(listRow[2]);
            tempData.drop = Convert.ToInt32(listRow[3]);
            tempData.lowbat = Convert.ToInt32(listRow[4]);
            dataObjects.Add(tempData);
        }

        return dataObjects;
    }
    
    /// <summary>
    /// Counts gateways the same way GetAdditionDevice counts devices, but only for type AGW-400M
    /// and without alarm or battery columns. A status other than 0 or 99 counts only toward total.
    /// </summary>
    public async Task<List<SOLDERAGatewayDataObject>> GetAdditionGateway(string type, string site_id)
    {
        StringBuilder queryBuilder = new StringBuilder()
            .AppendLine("SELECT ")
            .AppendLine("count(*) as total, ")
            .AppendLine("count(1) filter (where status = 0) as normal, ")
            .AppendLine("count(1) filter (where status = 99) as drop ")
            .AppendLine("FROM ds_gateway gate ")
            .AppendLine("JOIN ds_floor ds_f ON gate.floor_id = ds_f.floor_id ")
            .AppendLine("JOIN ds_building ds_b ON ds_f.building_id = ds_b.building_id ")
            .AppendLine("JOIN ds_site ds_s ON ds_b.site_id = ds_s.site_id ")
            .AppendLine("WHERE 1=1 ")
            .AppendLine("   AND type IN ('AGW-400M') ")
            ;
        // WHERE 1=1 above lets this optional condition always start with "and", whether or not it
        // is appended.
        if (type == "site")
        {
            queryBuilder.AppendLine("and ds_s.site_id = ")
                        .AppendLine("'" + site_id?.Replace("'", "''") + "'")  
                        ;
        }
        string query = queryBuilder.ToString();
            
        List<List<string>> listResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        List<SOLDERAGatewayDataObject> dataObjects = new();
        
        foreach (List<string> listRow in listResult)
        {
            SOLDERAGatewayDataObject tempData = new(0u, "", "");
            tempData.total = Convert.ToInt32(listRow[0]);
            tempData.normal = Convert.ToInt32(listRow[1]);
            tempData.drop = Convert.ToInt32(listRow[2]);
            dataObjects.Add(tempData);
        }

        return dataObjects;
    }
    
    /// <summary>
    /// Lists individual alarms rather than counts, each joined to ds_view_floor by mac to pick up
    /// device and location names. The inner join drops alarms whose mac has no row in the view.
    /// Each result row becomes one AlarmJoinDataObject.
    /// </summary>
    public async Task<List<AlarmJoinDataObject>> GetAlarmCountInfo(byte deviceType
    , SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor, UserDataObject now_user_info
    , string startDate, string endDate)
    {
        string filterQuery = "";
        // deviceType 1 and 2 select the listed models; any other value leaves filterQuery empty,
        // so alarms from every device type are returned.
        switch (deviceType)
        {
            case 1: filterQuery = "AND vf.type IN ('ASN-400M') "; break;
            case 2: filterQuery = "AND vf.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L') "; break;
        }
        
        // The site, building and floor filters stack, each narrowing the result further; the ids
        // are embedded as quoted literals.
        string deviceQuery = "";
        if (searchSite != null) { deviceQuery += "AND vf.site_id = '" + searchSite.id.ToString() + "' "; }
        if (searchBuilding != null) { deviceQuery += "AND vf.building_id = '" + searchBuilding.id.ToString() + "' "; }
        if (searchFloor != null) { deviceQuery += "AND vf.floor_id = '" + searchFloor.id.ToString() + "' "; }
        // Any user whose level is not 1 is always limited to their own site, on top of any
        // searchSite. If both are given with different ids, no row can match.
        if (now_user_info.level != 1) { deviceQuery += "AND vf.site_id = " + now_user_info.site.ToString(); }

        // startDate and endDate are expected as date-only text, and the query appends the times
        // itself. The range therefore runs from the first instant of startDate through
        // 23:59:59.999 of endDate, with both days included. WHERE 1=1 lets filterQuery and
        // deviceQuery, which begin with AND, be appended unchanged even when they are empty.
        string query = new StringBuilder()
                            .AppendLine("SELECT ")
                            .AppendLine("   a.alarm_id, ")
                            .AppendLine("   a.mac, ")
                            .AppendLine("   a.start_date, ")
                            .AppendLine("   a.code, ")
                            .AppendLine("   vf.site_name, ")
                            .AppendLine("   vf.building_name, ")
                            .AppendLine("   vf.floor_name, ")
                            .AppendLine("   vf.name AS device_name, ")
                            .AppendLine("   vf.type AS device_type ")
                            .AppendLine("FROM ds_alarm a ")
                            .AppendLine("INNER JOIN ds_view_floor vf ON a.mac = vf.mac ")
                            .AppendLine("WHERE 1=1 ")
                            .AppendLine($"    AND a.start_date between '{startDate?.Replace("'", "''")} 00:00:00.000' AND '{endDate?.Replace("'", "''")} 23:59:59.999' ")
                            .AppendLine($"{filterQuery}")
                            .AppendLine($"{deviceQuery}")
                            .Append(";")
                            .ToString();
        
        List<List<string>> listResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        List<AlarmJoinDataObject> dataObjects= new List<AlarmJoinDataObject>();

        foreach (List<string> listRow in listResult)
        {
            // A row with a null alarm_id is skipped; a non-numeric id makes uint.Parse throw.
            string alarmId = listRow[0];
            if (alarmId == null)
            {
                continue;
            }

            AlarmJoinDataObject tempData = new AlarmJoinDataObject(uint.Parse(alarmId), "f");
            string sensorMac = listRow[1];
            // A blank mac or code leaves that field as the constructor set it instead of failing
            // the row.
            if (!string.IsNullOrWhiteSpace(sensorMac))
            {
                tempData.mac = Convert.ToUInt32(sensorMac);
            }
            // start_date is normalized to "yyyy-MM-dd HH:mm:ss"; DateTime.TryParse uses the
            // current culture. A null or unparseable value leaves the field empty.
            string recvDate = "";
            if (listRow[2] is string recvDateStr && DateTime.TryParse(recvDateStr, out DateTime parsedDate))
            {
                recvDate = parsedDate.ToString("yyyy-MM-dd HH:mm:ss");
            }
            tempData.start_date = recvDate;
            string status = listRow[3];
            if (!string.IsNullOrWhiteSpace(status))
            {
                // Convert.ToByte throws OverflowException for a code outside 0 to 255.
                tempData.code = Convert.ToByte(status);
            }
            // Location and device names are copied as they come and may be null.
            tempData.site_name = listRow[4];
            tempData.building_name = listRow[5];
            tempData.floor_name = listRow[6];
            tempData.device_name = listRow[7];
            tempData.device_type = listRow[8];
            dataObjects.Add(tempData);
        }

        return dataObjects;
    }
    
    /// <summary>
    /// Returns the log rows of one ASN sensor within the inclusive date range, oldest first.
    /// sensorMac is a uint, so it is written into the SQL without quotes.
    /// </summary>
    public async Task<List<ASNLogDataObject>> GetASNData_NormalLog(uint sensorMac, string startDate, string endDate)
    {
        StringBuilder queryBuilder = new StringBuilder();
        queryBuilder.AppendLine("SELECT ")
            .AppendLine("   log_id, ")
            .AppendLine("   mac, ")
            .AppendLine("   gwmac, ")
            .AppendLine("   recv_date, ")
            .AppendLine("   flame, ")
            .AppendLine("   smoke, ")
            .AppendLine("   temper, ")
            .AppendLine("   bat, ")
            .AppendLine("   rssi ")
            .AppendLine("FROM ds_log_asn ")
            .AppendLine("WHERE 1=1 ")
            .AppendLine($"    AND recv_date between '{startDate?.Replace("'", "''")} 00:00:00.000' AND '{endDate?.Replace("'", "''")} 23:59:59.999' ")
            .AppendLine($"    AND mac = {sensorMac} ")
            .AppendLine("ORDER BY recv_date ASC ")
            .Append(";");
        string query = queryBuilder.ToString();
        
        List<List<string>> listResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        List<ASNLogDataObject> dataObjects = new List<ASNLogDataObject>();

        foreach (List<string> listRow in listResult)
        {
            string logId = listRow[0];
            string deviceMac = listRow[1];
            string gatewayMac = listRow[2];
            string recvDate = "";
            // recv_date is reformatted to "yyyy-MM-dd HH:mm:ss"; a null or unparseable date leaves
            // recvDate empty, which the check below treats as a missing value.
            if (listRow[3] is string recvDateStr && DateTime.TryParse(recvDateStr, out DateTime parsedDate))
            {
                recvDate = parsedDate.ToString("yyyy-MM-dd HH:mm:ss");
            }

            // A row is kept only when log_id, mac and gwmac are present and the date parsed; other
            // rows are dropped silently, so the result can be shorter than the query output.
            if (logId != null && deviceMac != null && gatewayMac != null && !string.IsNullOrEmpty(recvDate))
            {
                // int.Parse and uint.Parse throw on non-numeric text, and uint.Parse also throws
                // on a negative value.
                int parseLogId = int.Parse(logId);
                uint parseDeviceMac = uint.Parse(deviceMac);
                uint parseGatewayMac = uint.Parse(gatewayMac);
                
                ASNLogDataObject tempData = new ASNLogDataObject(parseLogId, parseDeviceMac, parseGatewayMac, recvDate);
                
                // Each optional measurement is set only when its text is non-blank; otherwise the
                // object keeps its constructor value. flame, smoke, bat and rssi must fit 0 to 255
                // for Convert.ToByte. temper goes through Convert.ToInt32, so decimal text such as
                // "21.5" throws FormatException.
                string valueFlame = listRow[4];
                if (valueFlame != null && !valueFlame.Trim().Equals(""))
                {
                    tempData.flame = Convert.ToByte(valueFlame);
                }
                
                string valueSmoke = listRow[5];
                if (valueSmoke != null && !valueSmoke.Trim().Equals(""))
                {
                    tempData.smoke = Convert.ToByte(valueSmoke);
                }
                
                string valueTemper = listRow[6];
                if (valueTemper != null && !valueTemper.Trim().Equals(""))
                {
                    tempData.temper = Convert.ToInt32(valueTemper);
                }
                
                string valueBat = listRow[7];
                if (valueBat != null && !valueBat.Trim().Equals(""))
                {
                    tempData.bat = Convert.ToByte(valueBat);
                }
                
                string valueRssi = listRow[8];
                if (valueRssi != null && !valueRssi.Trim().Equals(""))
                {
                    tempData.rssi = Convert.ToByte(valueRssi);
                }
                
                dataObjects.Add(tempData);        
            }
        }

        return dataObjects;
    }
    
    /// <summary>
    /// Works like GetASNData_NormalLog but reads ds_log_lsn, which has no flame column. The
    /// measurement indexes therefore shift down by one: smoke 4, temper 5, bat 6, rssi 7.
    /// </summary>
    public async Task<List<LSNLogDataObject>> GetLSNData_NormalLog(uint sensorMac, string startDate, string endDate)
    {
        StringBuilder queryBuilder = new StringBuilder();
        queryBuilder.AppendLine("SELECT ")
            .AppendLine("   log_id, ")
            .AppendLine("   mac, ")
            .AppendLine("   gwmac, ")
            .AppendLine("   recv_date, ")
            .AppendLine("   smoke, ")
            .AppendLine("   temper, ")
            .AppendLine("   bat, ")
            .AppendLine("   rssi ")
            .AppendLine("FROM ds_log_lsn ")
            .AppendLine("WHERE 1=1 ")
            .AppendLine($"    AND recv_date between '{startDate?.Replace("'", "''")} 00:00:00.000' AND '{endDate?.Replace("'", "''")} 23:59:59.999' ")
            .AppendLine($"    AND mac = {sensorMac} ")
            .AppendLine("ORDER BY recv_date ASC ")
            .Append(";");
        string query = queryBuilder.ToString();
        
        List<List<string>> listResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        List<LSNLogDataObject> dataObjects = new List<LSNLogDataObject>();

        foreach (List<string> listRow in listResult)
        {
            string logId = listRow[0];
            string deviceMac = listRow[1];
            string gatewayMac = listRow[2];
            string recvDate = "";
            if (listRow[3] is string recvDateStr && DateTime.TryParse(recvDateStr, out DateTime parsedDate))
            {
                recvDate = parsedDate.ToString("yyyy-MM-dd HH:mm:ss");
            }
            
            // The same acceptance rule as the ASN log: the row needs an id, mac, gwmac and a
            // parsed date, or it is skipped.
            if (logId != null && deviceMac != null && gatewayMac != null && !string.IsNullOrEmpty(recvDate))
            {
                int parseLogId = int.Parse(logId);
                uint parseDeviceMac = uint.Parse(deviceMac);
                uint parseGatewayMac = uint.Parse(gatewayMac);
                
                LSNLogDataObject tempData = new LSNLogDataObject(parseLogId, parseDeviceMac, parseGatewayMac, recvDate);
                
                string valueSmoke = listRow[4];
                if (valueSmoke != null && !valueSmoke.Trim().Equals(""))
                {
                    tempData.smoke = Convert.ToByte(valueSmoke);
                }
                
                string valueTemper = listRow[5];
                if (valueTemper != null && !valueTemper.Trim().Equals(""))
                {
                    tempData.temper = Convert.ToInt32(valueTemper);
                }
                
                string valueBat = listRow[6];
                if (valueBat != null && !valueBat.Trim().Equals(""))
                {
                    tempData.bat = Convert.ToByte(valueBat);
                }
                
                string valueRssi = listRow[7];
                if (valueRssi != null && !valueRssi.Trim().Equals(""))
                {
                    tempData.rssi = Convert.ToByte(valueRssi);
                }
                
                dataObjects.Add(tempData);        
            }
        }

        return dataObjects;
    }
    
    /// <summary>
    /// Finds the site, building and floor ids and names for one import row by exact name match,
    /// returning the raw rows with columns in the numbered order. An empty result means no floor
    /// matches that name triple. The $"{...}" wrapping turns a null name into empty text, so
    /// Replace is never called on null.
    /// </summary>
    public async Task<List<List<string>>> GetZoneDataAsync(ExcelRowDataObject rowData)
    {
        string query = new StringBuilder()
            .AppendLine("SELECT ")
            .AppendLine("    s.site_id, ") // 0
            .AppendLine("    b.building_id, ") // 1
            .AppendLine("    f.floor_id, ") // 2
            .AppendLine("    s.site_name, ") // 3
            .AppendLine("    b.building_name, ") // 4
            .AppendLine("    f.floor_name ") // 5
            .AppendLine("FROM ds_floor f ")
            .AppendLine("JOIN ds_building b ON f.building_id = b.building_id ")
            .AppendLine("JOIN ds_site s ON b.site_id = s.site_id ")
            .AppendLine("WHERE 1= 1 ")
            .AppendLine($"    AND s.site_name = '{$"{rowData.site_name}".Replace("'", "''")}' ")
            .AppendLine($"    AND b.building_name = '{$"{rowData.building_name}".Replace("'", "''")}' ")
            .AppendLine($"    AND f.floor_name = '{$"{rowData.floor_name}".Replace("'", "''")}' ")
            .Append(";")
            .ToString();
        return await SOLDERAQueryClient.Instance.TrySelectQuery(query);
    }
    
    /// <summary>
    /// Returns the ds_sensor rows with the row's mac; a non-empty list means that mac is already
    /// registered as a sensor.
    /// </summary>
    public async Task<List<List<string>>> GetFireSensorMacDuplicationAsync(ExcelRowDataObject rowData)
    {
        string query = new StringBuilder()
            .AppendLine("SELECT mac FROM ds_sensor ")
            .AppendLine($"WHERE mac = '{$"{rowData.device_mac}".Replace("'", "''")}' ")
            .Append(";")
            .ToString();
        return await SOLDERAQueryClient.Instance.TrySelectQuery(query);
    }
    
    /// <summary>
    /// Does the same check against ds_gateway. Sensors and gateways are checked separately, so a
    /// mac found in one table is not reported by the other check.
    /// </summary>
    public async Task<List<List<string>>> GetFireGatewayMacDuplicationAsync(ExcelRowDataObject rowData)
    {
        string query = new StringBuilder()
            .AppendLine("SELECT mac FROM ds_gateway ")
            .AppendLine($"WHERE mac = '{$"{rowData.device_mac}".Replace("'", "''")}' ")
            .Append(";")
            .ToString();
        return await SOLDERAQueryClient.Instance.TrySelectQuery(query);
    }
    
    /// <summary>
    /// Builds autocomplete entries from ds_view_floor, filtered by location and device type and
    /// sorted by name.
    /// </summary>
    public async Task<ObservableCollection<DeviceListDataObject>> GetFireSensorSuggestionsAsync(SiteDataObject searchSite, BuildingDataObject searchBuilding, FloorDataObject searchFloor, int deviceType)
    {
        string query;
        StringBuilder queryBuilder = new StringBuilder()
            .AppendLine("SELECT ")
            .AppendLine("   mac, ")
            .AppendLine("   name ")
            .AppendLine("FROM ds_view_floor ")
            .AppendLine("WHERE 1=1 ")
            ;
        // The location filters stack, and each id is written as a quoted literal.
        if (searchSite != null)
        {
            queryBuilder.Append($" AND site_id = '{searchSite.id}' ");
        }
        if (searchBuilding != null)
        {
            queryBuilder.Append($" AND building_id = '{searchBuilding.id}' ");
        }
        if (searchFloor != null)
        {
            queryBuilder.Append($" AND floor_id = '{searchFloor.id}' ");
        }
        // Values 1, 2 and 3 map to the listed model groups; any other value adds no type filter,
        // so every device type in the view is offered.
        switch (deviceType)
        {
            case 1: { queryBuilder.Append(" AND type IN ('ASN-400M') "); break; } // ASN-400M
            case 2: { queryBuilder.Append(" AND type IN ('LSN-404L','LSN-405L','LSN-406L') "); break; } // LSN-404L, LSN-405L, LSN-406L
            case 3: { queryBuilder.Append(" AND type IN ('ASN-403', 'TIC', 'PM', 'PG') "); break; } // ASN-403, TIC, PM, PG
        }
        // Every preceding fragment ends with a space or a line break, so "order by" stays
        // separated from the last condition.
        queryBuilder.Append("order by name;");
        query = queryBuilder.ToString();

        List<List<string>> listResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        ObservableCollection<DeviceListDataObject> dataObjects = new ObservableCollection<DeviceListDataObject>();

        foreach (List<string> listRow in listResult)
        {
            DeviceListDataObject tempObj = new DeviceListDataObject();
            // Convert.ToInt32 throws if the mac is non-numeric or beyond int range.
            // SuggestionDevice joins name and mac: name "Lobby" with mac "1234" gives
            // "Lobby(1234)".
            tempObj.DeviceMac = Convert.ToInt32(listRow[0]);
            tempObj.DeviceName = listRow[1];
            tempObj.SuggestionDevice = listRow[1] + "(" + listRow[0] + ")";
            dataObjects.Add(tempObj);
        }

        return dataObjects;
    }
    
    /// <summary>
    /// Returns one page of tags from ds_tag, with location data from vw_tag_location, each row as
    /// an ObservableDictionary keyed by field name. The text-box parameters pass to
    /// BuildTagWhereClause, and then come the permission scope, sort and paging, in that order.
    /// Optional values become keys only when non-blank, so consumers must handle absent keys.
    /// </summary>
    public async Task<List<ObservableDictionary>> GetTagSensorDataListAsync(UserDataObject now_user_info, string TxtMac, string TxtName, string TxtType, string TxtBatteryStart, string TxtBatteryEnd, string TxtCodeStart, string TxtCodeEnd, string TxtStatus, string TxtGmac, string TxtLfId, string TxtLfRssiStart, string TxtLfRssiEnd, string TxtCh, string TxtGrp, string TxtRssiStart, string TxtRssiEnd, string TxtAccel, string TxtTemperStart, string TxtTemperEnd, string TxtMsgId, string TxtTagAddress, string TxtLocationMac, long pageIndex, byte limit, string orderByColumn, bool isAscending)
    {
        string readQuery = "";
        
        // Level 2 sees only the user's site, level 3 only the user's building, and level 1
        // everything. Any other level adds no restriction here.
        switch (now_user_info.level)
        {
            case 2: // 구역권한
            {
                readQuery += " AND tl.site_id = " + now_user_info.site.ToString();
                break;
            }
            case 3: // 건물권한
            {
                readQuery += " AND tl.building_id = " + now_user_info.building.ToString();
                break;
            }
            case 1: // 총괄자
            {
                break;
            }
        }
        
        // The LEFT JOIN keeps tags with no location row; their location columns come back null,
        // and the location keys are then omitted. The first 36 columns come from sen (indexes 0 to
        // 35) and the last 7 from tl (36 to 42); the mapping below depends on exactly this order.
        StringBuilder queryBuilder = new StringBuilder()
            .AppendLine("SELECT ")
            .AppendLine("   sen.mac, sen.name, sen.type, sen.floor_id, sen.x_pos, ")
            .AppendLine("   sen.y_pos, sen.create_date, sen.recv_date, sen.update_date, sen.code, ")
            .AppendLine("   sen.status, sen.gwmac, sen.lf_id, sen.lf_rssi, sen.seq_start, ")
            .AppendLine("   sen.seq_current, sen.seq_recv_num, sen.ch, sen.grp, sen.rssi, ")
            .AppendLine("   sen.tag_type, sen.tag_hw_ver, sen.tag_fw_major_ver, sen.tag_fw_minor_ver, sen.bat, ")
            .AppendLine("   sen.accel, sen.temper, sen.msg_id, sen.msg_valid_time, sen.msg_content, ")
            .AppendLine("   sen.cmd, sen.tag_address, sen.user_msg_id, sen.user_part, sen.user_name, ")
            .AppendLine("   sen.location_mac, ")
            .AppendLine("   tl.site_id, tl.site_name, ")
            .AppendLine("   tl.building_id, tl.building_name, ")
            .AppendLine("   tl.floor_name, tl.floor_url_path, tl.floor_file_name ")
            .AppendLine("FROM ds_tag sen ")
            .AppendLine("LEFT JOIN vw_tag_location tl ON sen.mac = tl.tag_id  ");
        
        this.BuildTagWhereClause(queryBuilder, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd,
            TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh,
            TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId,
            TxtTagAddress, TxtLocationMac);

        // readQuery begins with AND, so the text already in the builder must end inside a WHERE
        // clause, and it must come before ORDER BY.
        queryBuilder.AppendLine(readQuery);
        
        string direction = isAscending ? "ASC" : "DESC";
        // pageIndex is 1-based: pageIndex 3 with limit 20 gives offset 40, which returns rows 41
        // to 60. limit is a byte, so a page holds at most 255 rows.
        var limitOffset = (pageIndex - 1) * limit;
        
        // The user-chosen sort column is quoted by QuoteOrderByColumnReference. NULLS LAST keeps
        // null values at the end in either direction. The sen.mac tie-breaker orders rows with
        // equal sort values by mac instead of leaving them arbitrary, which keeps paging
        // repeatable.
        queryBuilder.Append(" ORDER BY ").Append(QuoteOrderByColumnReference(orderByColumn)).Append(" ").Append(direction).Append(" NULLS LAST ")
            .Append(", sen.mac ASC ")
            .Append(" OFFSET " + limitOffset.ToString() + " LIMIT " + limit.ToString() + " ")
            .Append(";")
            ;

        string query = queryBuilder.ToString();

        List<List<string>> listResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
        List<ObservableDictionary> dataList = new List<ObservableDictionary>();

        foreach (List<string> listRow in listResult)
        {
            string mac = listRow[0];
            string name = listRow[1];
            // Rows without a mac or name are skipped; a non-numeric mac makes int.Parse throw.
            if (mac == null || name == null)
            {
                continue;
            }

            int parseMac = int.Parse(mac);

            ObservableDictionary rowObj = new ObservableDictionary();
            rowObj["mac"] = parseMac;
            rowObj["name"] = name;
            rowObj["type"] = listRow[2];
            
            // Each optional numeric column becomes a key only when non-blank; a value that is
            // present but non-numeric throws from Parse.
            string floorId = listRow[3];
            if (!string.IsNullOrWhiteSpace(floorId)) rowObj["floor_id"] = int.Parse(floorId);

            string xpos = listRow[4];
            if (!string.IsNullOrWhiteSpace(xpos)) { rowObj["xpos"] = double.Parse(xpos); }

            string ypos = listRow[5];
            if (!string.IsNullOrWhiteSpace(ypos)) { rowObj["ypos"] = double.Parse(ypos); }
            
            // Dates are stored as DateTime values, not as reformatted strings as in the log
            // methods. update_date is stored under the key "updt_date".
            if (listRow[6] is string createDateStr && DateTime.TryParse(createDateStr, out DateTime parsedCreateDate))
            {
                rowObj["create_date"] = parsedCreateDate;
            }
            
            if (listRow[7] is string recvDateStr && DateTime.TryParse(recvDateStr, out DateTime parsedRecvDate))
            {
                rowObj["recv_date"] = parsedRecvDate;
            }
            
            if (listRow[8] is string updateDateStr && DateTime.TryParse(updateDateStr, out DateTime parsedUpdateDate))
            {
                rowObj["updt_date"] = parsedUpdateDate;
            }
            
            string code = listRow[9];
            if (!string.IsNullOrWhiteSpace(code)) { rowObj["code"] = byte.Parse(code); }

            string status = listRow[10];
            // A blank status or bat falls back to 99, so these two keys are always present.
            if (!string.IsNullOrWhiteSpace(status)) { rowObj["status"] = int.Parse(status); } else { rowObj["status"] = 99; }

            string gwMac = listRow[11];
            if (!string.IsNullOrWhiteSpace(gwMac)) { rowObj["gwmac"] = int.Parse(gwMac); }

            string lfId = listRow[12];
            if (!string.IsNullOrWhiteSpace(lfId)) { rowObj["lf_id"] = int.Parse(lfId); }

            string lfRssi = listRow[13];
            if (!string.IsNullOrWhiteSpace(lfRssi)) { rowObj["lf_rssi"] = int.Parse(lfRssi); }

            string seqStart = listRow[14];
            if (!string.IsNullOrWhiteSpace(seqStart)) { rowObj["seq_start"] = long.Parse(seqStart); }

            string seqCurrent = listRow[15];
            if (!string.IsNullOrWhiteSpace(seqCurrent)) { rowObj["seq_current"] = long.Parse(seqCurrent); }

            string seqRecvNum = listRow[16];
            if (!string.IsNullOrWhiteSpace(seqRecvNum)) { rowObj["seq_recv_num"] = long.Parse(seqRecvNum); }

            string ch = listRow[17];
            if (!string.IsNullOrWhiteSpace(ch)) { rowObj["ch"] = int.Parse(ch); }

            string grp = listRow[18];
            if (!string.IsNullOrWhiteSpace(grp)) { rowObj["grp"] = int.Parse(grp); }

            string rssi = listRow[19];
            if (!string.IsNullOrWhiteSpace(rssi)) { rowObj["rssi"] = int.Parse(rssi); }

            string tagType = listRow[20];
            if (!string.IsNullOrWhiteSpace(tagType)) { rowObj["tag_type"] = int.Parse(tagType); }

            string tagHwVer = listRow[21];
            if (!string.IsNullOrWhiteSpace(tagHwVer)) { rowObj["tag_hw_ver"] = int.Parse(tagHwVer); }

            string tagFwMajorVer = listRow[22];
            if (!string.IsNullOrWhiteSpace(tagFwMajorVer)) { rowObj["tag_fw_major_ver"] = int.Parse(tagFwMajorVer); }

            string tagFwMinorVer = listRow[23];
            if (!string.IsNullOrWhiteSpace(tagFwMinorVer)) { rowObj["tag_fw_minor_ver"] = int.Parse(tagFwMinorVer); }

            string bat = listRow[24];
            if (!string.IsNullOrWhiteSpace(bat)) { rowObj["bat"] = int.Parse(bat); } else { rowObj["bat"] = 99; }

            string accel = listRow[25];
            if (!string.IsNullOrWhiteSpace(accel)) { rowObj["accel"] = int.Parse(accel); }

            string temper = listRow[26];
            // temper is parsed as decimal, so fractional readings such as "21.5" are kept.
            if (!string.IsNullOrWhiteSpace(temper)) { rowObj["temper"] = decimal.Parse(temper); }

            string msgId = listRow[27];
            if (!string.IsNullOrWhiteSpace(msgId)) { rowObj["msg_id"] = int.Parse(msgId); }

            string msgValidTime = listRow[28];
            if (!string.IsNullOrWhiteSpace(msgValidTime)) { rowObj["msg_valid_time"] = int.Parse(msgValidTime); }

            // msg_content, user_part and user_name are copied as they come; the keys are always
            // set, possibly to null.
            rowObj["msg_content"] = listRow[29];

            string cmd = listRow[30];
            if (!string.IsNullOrWhiteSpace(cmd)) { rowObj["cmd"] = int.Parse(cmd); }

            string tagAddress = listRow[31];
            if (!string.IsNullOrWhiteSpace(tagAddress)) { rowObj["tag_address"] = int.Parse(tagAddress); }

            string userMsgId = listRow[32];
            if (!string.IsNullOrWhiteSpace(userMsgId)) { rowObj["user_msg_id"] = int.Parse(userMsgId); }

            rowObj["user_part"] = listRow[33];
            rowObj["user_name"] = listRow[34];

            string locationMac = listRow[35];
            if (!string.IsNullOrWhiteSpace(locationMac)) { rowObj["location_mac"] = int.Parse(locationMac); }

            // Indexes 36 to 42 are the vw_tag_location columns, all null when the LEFT JOIN found
            // no location.
            string siteId = listRow[36];
            string siteName = listRow[37];
            string buildingId = listRow[38];
            string buildingName = listRow[39];
            string floorName = listRow[40];
            string floorUrlPath = listRow[41];
            string floorFileName = listRow[42];

            // Builds a breadcrumb from the levels that are complete: the site and building each
            // need an id and a name, and the floor needs a name, url path and file name. Example:
            // site "A", building "B" and null floor columns give "A > B". If no level is complete,
            // no location key is written.
            List<string> locationParts = new List<string>();
            if (!string.IsNullOrWhiteSpace(siteId) && !string.IsNullOrWhiteSpace(siteName))
            {
                rowObj["site_id"] = int.Parse(siteId);
                rowObj["site_name"] = siteName;
                locationParts.Add(siteName);
            }
            if (!string.IsNullOrWhiteSpace(buildingId) && !string.IsNullOrWhiteSpace(buildingName))
            {
                rowObj["building_id"] = int.Parse(buildingId);
                rowObj["building_name"] = buildingName;
                locationParts.Add(buildingName);
            }
            if (!string.IsNullOrWhiteSpace(floorName) && !string.IsNullOrWhiteSpace(floorUrlPath) && !string.IsNullOrWhiteSpace(floorFileName))
            {
                rowObj["floor_name"] = floorName;
                rowObj["url_path"] = floorUrlPath;
                rowObj["file_name"] = floorFileName;
                locationParts.Add(floorName);
            }
            if (locationParts.Count > 0)
            {
                rowObj["location"] = string.Join(" > ", locationParts);
            }

            dataList.Add(rowObj);
        }

        return dataList;
    }

    /// <summary>
    /// Turns a column reference into quoted identifiers split at dots: " sen.Recv_Date" becomes
    /// "sen"."recv_date". Each part is trimmed and lowercased, and embedded double quotes are
    /// doubled so they stay part of the name. Lowercasing matters because quoted identifiers are
    /// case-sensitive in PostgreSQL while unquoted names fold to lower case, so a quoted
    /// "Recv_Date" would not match the column recv_date.
    /// </summary>
    private static string QuoteOrderByColumnReference(string column)
    {
        // A null column yields an empty string instead of throwing on Split.
        if (column == null)
        {
            return string.Empty;
        }

        string[] parts = column.Split('.');
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i] = "\"" + parts[i].Trim().ToLowerInvariant().Replace("\"", "\"\"") + "\"";
        }
        return string.Join(".", parts);
    }
}
