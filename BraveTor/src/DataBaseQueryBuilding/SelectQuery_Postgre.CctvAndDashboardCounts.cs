using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using BraveTor.Connections;
using BraveTor.Models;
using System.Collections.ObjectModel;
using System.Windows;
using System.Net.NetworkInformation;
using System.Text;

namespace BraveTor.DataBaseQueryBuilding
{
    internal partial class SelectQuery_Postgre
    {
#if KEEP_DUPLICATE_ESCAPE
        /// <summary>
        /// Doubles every single quote so the value stays inside a '...' literal. For example,
        /// O'Neil becomes O''Neil. A null input returns null, and string concatenation then inserts
        /// it as an empty string. The ILIKE wildcards % and _ are left as they are, so they still
        /// match as patterns.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
#endif

        /// <summary>
        /// Keeps only letters, digits, underscore and dot, so the ORDER BY text can hold only a
        /// plain or table-qualified column name. For example, "gw.name desc;" becomes
        /// "gw.namedesc". A null input is returned as null.
        /// </summary>
        private static string SanitizeOrderColumn(string column)
        {
            return column == null ? column : Regex.Replace(column, @"[^A-Za-z0-9_.]", "");
        }

        private static string SanitizeOrderState(string state)
        {
            // Only "DESC" (any case, surrounding spaces ignored) gives descending order. Every
            // other value, including null or empty, falls back to "ASC".
            return string.Equals(state?.Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
        }

        /// <summary>
        /// Returns one page of 10 AGW-400M gateways joined with their site, building and floor
        /// names. A null site, building or floor argument means no filter on that level.
        /// </summary>
        public async Task<List<SOLDERAGatewayDataObject>> GetAdditionGatewayDataListAsync(
            int currentPage,
            string listOrderColumn,
            string listOrderState,
            string searchNormal,
            string searchType,
            SiteDataObject searchSite,
            BuildingDataObject searchBuilding,
            FloorDataObject searchFloor
        )
        {
            string searchCondition = "";

            // When searchNormal is null or empty, the pattern becomes '%%'. That matches every
            // non-null mac, so the search adds no restriction.
            searchCondition += "AND ( gw.mac::text ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' OR gw.name ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' ) ";

            // The value "전체" means no type filter is added. Any other value is ANDed with the
            // fixed AGW-400M filter, so a different type returns no rows.
            if (searchType != "전체")
            {
                searchCondition += "AND gw.type = '" + EscapeSqlLiteral(searchType) + "' ";
            }
            
            if (searchSite != null)
            {
                searchCondition += "AND vf.site_id = '" + searchSite.id + "' ";
            }
            if (searchBuilding != null)
            {
                searchCondition += "AND vf.building_id = '" + searchBuilding.id + "' ";
            }
            if (searchFloor != null)
            {
                searchCondition += "AND vf.floor_id = '" + searchFloor.id + "' ";
            }

            int rowsPerPage = 10;
            // currentPage is 1-based. Page 1 gives offset 0, and page 3 gives offset 20.
            int offset = (currentPage - 1) * rowsPerPage;

            // A bare column name is qualified with "gw." because columns such as name or floor_id
            // could otherwise be ambiguous between gw and vf. A name that already starts with
            // "gw." is not prefixed again, nor site_name, building_name and floor_name, which are
            // vf's output columns. listOrderColumn must not be null, because StartsWith would throw.
            string orderColumn = SanitizeOrderColumn(listOrderColumn.StartsWith("gw.") || listOrderColumn.EndsWith("_name") ? listOrderColumn : "gw." + listOrderColumn);

            string query = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   gw.mac, ")
                .AppendLine("   gw.type, ")
                .AppendLine("   gw.create_date, ")
                .AppendLine("   gw.floor_id, ")
                .AppendLine("   gw.name, ")
                .AppendLine("   gw.x_pos, ")
                .AppendLine("   gw.y_pos, ")
                .AppendLine("   gw.recv_date, ")
                .AppendLine("   gw.update_date, ")
                .AppendLine("   gw.status, ")
                .AppendLine("   gw.ip_addr, ")
                .AppendLine("   gw.id, ")
                .AppendLine("   gw.ver, ")
                .AppendLine("   gw.plug, ")
                .AppendLine("   gw.gid, ")
                .AppendLine("   gw.ch, ")
                .AppendLine("   vf.site_id, ")
                .AppendLine("   vf.site_name, ")
                .AppendLine("   vf.building_id, ")
                .AppendLine("   vf.building_name, ")
                .AppendLine("   vf.floor_no, ")
                .AppendLine("   vf.floor_name ")
                .AppendLine("FROM ds_gateway gw ")
                .AppendLine("JOIN ds_view_floor vf ON gw.mac = vf.mac ")
                .AppendLine("WHERE 1=1 ")
                .AppendLine("   AND gw.type IN ('AGW-400M') ")
                .AppendLine(searchCondition)
                .AppendLine("ORDER BY " + orderColumn + " " + SanitizeOrderState(listOrderState) + " ")
                .Append("OFFSET " + offset.ToString() + " LIMIT " + rowsPerPage.ToString() + ";")
                .ToString();

            List<List<string>> selectValue = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            List<SOLDERAGatewayDataObject> resultObject = new List<SOLDERAGatewayDataObject>();

            // Column positions follow the SELECT list above. Reordering the SELECT means every
            // index below has to change.
            foreach (List<string> result in selectValue)
            {
                // 0
                string temp_mac = result[0];
                string temp_type = result[1];
                string temp_create = result[2];
                // Rows missing any of the three constructor values are skipped rather than added
                // half-filled.
                if (temp_mac != null &&
                    temp_type != null && 
                    temp_create != null
                    )
                {
                    // uint.Parse throws on a mac value that is not a plain unsigned integer, which
                    // ends the whole read.
                    SOLDERAGatewayDataObject tempValue = new SOLDERAGatewayDataObject(uint.Parse(temp_mac), temp_type, temp_create);
                    // 3: floor_id
                    string floor_id = result[3];
                    // Empty or null numeric columns leave the object's default value in place.
                    // This avoids int.Parse throwing on an empty string.
                    if (floor_id != null && !floor_id.Trim().Equals(""))
                    {
                       tempValue.floor_id = int.Parse(floor_id);
                    }
                    // 4: name
                    tempValue.name = result[4];
                    // 5: x_pos
                    string x_pos = result[5];
                    if (x_pos != null && !x_pos.Trim().Equals(""))
                    {
                        tempValue.x_pos = Convert.ToDouble(x_pos);
                    }
                    // 6: y_pos
                    string y_pos = result[6];
                    if (y_pos != null && !y_pos.Trim().Equals(""))
                    {
                        tempValue.y_pos = Convert.ToDouble(y_pos);
                    }
                    // 7: recv_date
                    tempValue.recv_date = result[7];
                    // 8: update_date
                    tempValue.update_date = result[8];
                    // 9: status
                    string status = result[9];
                    if (status != null && !status.Trim().Equals(""))
                    {
                        // Convert.ToByte throws if the status value is above 255.
                        tempValue.status = Convert.ToByte(status);
                    }
                    // 10: ip_addr
                    tempValue.ip_addr = result[10];
                    // 11: id
                    string id = result[11];
                    if (id != null && !id.Trim().Equals(""))
                    {
                        tempValue.id = byte.Parse(id);
                    }
                    // 12: ver
                    string ver = result[12];
                    if (ver != null && !ver.Trim().Equals(""))
                    {
                        tempValue.ver = byte.Parse(ver);
                    }
                    // 13: plug
                    string plug = result[13];
                    if (plug != null && !plug.Trim().Equals(""))
                    {
                        tempValue.plug = byte.Parse(plug);
                    }
                    // 14: gid
                    string gid = result[14];
                    if (gid != null && !gid.Trim().Equals(""))
                    {
                        tempValue.gid = byte.Parse(gid);
                    }
                    // 15: ch
                    string ch = result[15];
                    if (ch != null && !ch.Trim().Equals(""))
                    {
                        tempValue.ch = byte.Parse(ch);
                    }
                    // 16: site_id
                    string site_id = result[16];
                    if (site_id != null && !site_id.Trim().Equals(""))
                    {
                        tempValue.site_id = int.Parse(site_id);
                    }
                    // 17: site_name
                    tempValue.site_name = result[17];
                    // 18: building_id
                    string building_id = result[18];
                    if (building_id != null && !building_id.Trim().Equals(""))
                    {
                        tempValue.building_id = int.Parse(building_id);
                    }
                    // 19: building_name
                    tempValue.building_name = result[19];
                    // 20: floor_no
                    string floor_no = result[20];
                    if (floor_no != null && !floor_no.Trim().Equals(""))
                    {
                        tempValue.floor_no = int.Parse(floor_no);
                    }

                    // 21: floor_name
                    tempValue.floor_name = result[21];
                    // 각 세션별 object 생성
                    resultObject.Add(tempValue);
                }
            }
         
            // return
            return resultObject;
        }

        /// <summary>
        /// Applies the same filters as GetAdditionGatewayDataListAsync so the page count matches
        /// the list. Both methods must be changed together.
        /// </summary>
        public async Task<int> GetAdditionGatewayCountAsync(
            string searchNormal,
            string searchType,
            SiteDataObject searchSite,
            BuildingDataObject searchBuilding,
            FloorDataObject searchFloor
        )
        {
            string searchCondition = "";

            searchCondition += "AND ( gw.mac::text ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' OR gw.name ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' ) ";

            if (searchType != "전체")
            {
                searchCondition += "AND gw.type = '" + EscapeSqlLiteral(searchType) + "' ";
            }
            
            if (searchSite != null)
            {
                searchCondition += "AND vf.site_id = '" + searchSite.id + "' ";
            }
            if (searchBuilding != null)
            {
                searchCondition += "AND vf.building_id = '" + searchBuilding.id + "' ";
            }
            if (searchFloor != null)
            {
                searchCondition += "AND vf.floor_id = '" + searchFloor.id + "' ";
            }

            string query = new StringBuilder()
                .AppendLine("SELECT COUNT(*) AS \"TotalRows\" ")
                .AppendLine("FROM ( ")
                .AppendLine("   SELECT ")
                .AppendLine("       gw.mac, ")
                .AppendLine("       gw.type, ")
                .AppendLine("       gw.create_date, ")
                .AppendLine("       gw.floor_id, ")
                .AppendLine("       gw.name, ")
                .AppendLine("       gw.x_pos, ")
                .AppendLine("       gw.y_pos, ")
                .AppendLine("       gw.recv_date, ")
                .AppendLine("       gw.update_date, ")
                .AppendLine("       gw.status, ")
                .AppendLine("       gw.ip_addr, ")
                .AppendLine("       gw.id, ")
                .AppendLine("       gw.ver, ")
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
                .AppendLine("       AND gw.type IN ('AGW-400M') ")
                .AppendLine(searchCondition)
                .AppendLine(") AS \"Gateway\" ")
                .Append(";")
                .ToString();

            List<List<string>> queryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            // Stays -1 when the query returns no rows, which lets callers tell "no result" apart
            // from a real count of 0.
            int returnValue = -1;
            foreach (List<string> result in queryResult)
            {
                returnValue = Convert.ToInt32(result[0]);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns one page of cameras. Unlike the gateway list, the caller sets the page size
        /// through rowCount, and there is no type filter.
        /// </summary>
        public async Task<List<CCTVDataObject>> GetCCTVDataListAsync(
            int currentPage,
            string listOrderColumn,
            string listOrderState,
            string searchNormal,
            SiteDataObject searchSite,
            BuildingDataObject searchBuilding,
            FloorDataObject searchFloor,
            int rowCount
        )
        {
            string searchCondition = "";

            searchCondition += "AND ( cam.name ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' ) ";
            
            if (searchSite != null)
            {
                searchCondition += "AND vf.site_id = '" + searchSite.id + "' ";
            }
            if (searchBuilding != null)
            {
                searchCondition += "AND vf.building_id = '" + searchBuilding.id + "' ";
            }
            if (searchFloor != null)
            {
                searchCondition += "AND vf.floor_id = '" + searchFloor.id + "' ";
            }

            // Page 2 with rowCount 20 gives offset 20.
            int offset = (currentPage - 1) * rowCount;

            // Floor, building and site columns passed with a "vf." prefix keep it. Every other
            // name is taken as a camera column and prefixed with "cam.".
            string orderColumn = SanitizeOrderColumn(listOrderColumn.StartsWith("vf.") ? listOrderColumn : "cam." + listOrderColumn);

            string query = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("    cam.id, cam.name, cam.account, cam.password, ")
                .AppendLine("    cam.ip, cam.port, cam.channel, cam.position, ")
                .AppendLine("    cam.company, cam.create_date, cam.create_id, ")
                .AppendLine("    cam.update_date, cam.update_id, ")
                .AppendLine("    vf.site_id, vf.site_name, ")
                .AppendLine("    vf.building_id, vf.building_name, ")
                .AppendLine("    vf.floor_no, vf.floor_name ")
                .AppendLine("FROM ds_camera cam ")
                .AppendLine("JOIN ds_view_floor vf ON cam.id = vf.mac ")
                .AppendLine("WHERE 1=1 ")
                .AppendLine(searchCondition)
                .AppendLine("ORDER BY " + orderColumn + " " + SanitizeOrderState(listOrderState) + " ")
                .Append("OFFSET " + offset.ToString() + " LIMIT " + rowCount.ToString() + ";")
                .ToString();

            List<List<string>> selectValue = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            List<CCTVDataObject> resultObject = new List<CCTVDataObject>();

            foreach (List<string> result in selectValue)
            {
                // 0
                string temp_mac = result[0];
                // A null id skips the row.
                if (temp_mac != null)
                {
                    uint tempMac = uint.Parse(temp_mac);
                    CCTVDataObject tempValue = new CCTVDataObject();
                    // 0
                    tempValue.id = tempMac;
                    // 1
                    tempValue.name = result[1];
                    // 2
                    tempValue.account = result[2];
                    // 3
                    tempValue.password = result[3];
                    // 4
                    tempValue.ip = result[4];
                    // 5
                    tempValue.port = Convert.ToInt32(result[5]);
                    // 6
                    tempValue.channel = Convert.ToInt32(result[6]);
                    // 7
                    tempValue.position = Convert.ToInt32(result[7]);
                    // 8
                    tempValue.company = result[8];
                    // 9
                    tempValue.create_date = result[9];
                    // 10
                    tempValue.create_id = result[10];
                    // 11
                    tempValue.update_date = result[11];
                    // 12
                    tempValue.update_id = result[12];
                    // 13: site_id
                    string site_id = result[13];
                    if (site_id != null && !site_id.Trim().Equals(""))
                    {
                        tempValue.site_id = int.Parse(site_id);
                    }
                    // 14: site_name
                    tempValue.site_name = result[14];
                    // 15: building_id
                    string building_id = result[15];
                    if (building_id != null && !building_id.Trim().Equals(""))
                    {
                       tempValue.building_id = int.Parse(building_id);
                    }
                    // 16: building_name
                    tempValue.building_name = result[16];
                    // 17: floor_no
                    string floor_no = result[17];
                    if (floor_no != null && !floor_no.Trim().Equals(""))
                    {
                        tempValue.floor_no = int.Parse(floor_no);
                    }
                    // 18: floor_name
                    tempValue.floor_name = result[18];
                    // 각 세션별 object 생성
                    resultObject.Add(tempValue);
                }
            }
         
            // return
            return resultObject;
        }

        /// <summary>
        /// Must keep the same WHERE clause as GetCCTVDataListAsync so that paging totals agree with
        /// the list.
        /// </summary>
        public async Task<int> GetCCTVCountAsync(
            string searchNormal,
            SiteDataObject searchSite,
            BuildingDataObject searchBuilding,
            FloorDataObject searchFloor
        )
        {
            string searchCondition = "";

            searchCondition += "AND (cam.name ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' ) ";
            
            if (searchSite != null)
            {
                searchCondition += "AND vf.site_id = '" + searchSite.id + "' ";
            }
            if (searchBuilding != null)
            {
                searchCondition += "AND vf.building_id = '" + searchBuilding.id + "' ";
            }
            if (searchFloor != null)
            {
                searchCondition += "AND vf.floor_id = '" + searchFloor.id + "' ";
            }

            string query = new StringBuilder()
                .AppendLine("SELECT COUNT(*) AS \"TotalRows\" ")
                .AppendLine("FROM ( ")
                .AppendLine("   SELECT ")
                .AppendLine("    cam.id, cam.name, cam.account, cam.password, ")
                .AppendLine("    cam.ip, cam.port, cam.channel, cam.position, ")
                .AppendLine("    cam.company, cam.create_date, cam.create_id, ")
                .AppendLine("    cam.update_date, cam.update_id, ")
                .AppendLine("    vf.site_id, vf.site_name, ")
                .AppendLine("    vf.building_id, vf.building_name, ")
                .AppendLine("    vf.floor_no, vf.floor_name ")
                .AppendLine("FROM ds_camera cam ")
                .AppendLine("JOIN ds_view_floor vf ON cam.id = vf.mac ")
                .AppendLine("   WHERE 1=1 ")
                .AppendLine(searchCondition)
                .AppendLine(") AS \"Sensor\" ")
                .Append(";")
                .ToString();

            List<List<string>> queryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            // Stays -1 when no row comes back.
            int returnValue = -1;
            foreach (List<string> result in queryResult)
            {
                returnValue = Convert.ToInt32(result[0]);
            }

            return returnValue;
        }

        /// <summary>
        /// Lists sensors together with the camera each one is mapped to. Because of the left join,
        /// unmapped sensors still appear, with null camera name and ip.
        /// </summary>
        public async Task<ObservableCollection<SOLDERASensorDataObject>> GetCCTVMappingSensorDataListAsync(
            string listOrderColumn,
            string listOrderState,
            SiteDataObject searchSite,
            BuildingDataObject searchBuilding,
            FloorDataObject searchFloor,
            uint selectedMac
        )
        {
            string searchCondition = "";

            // A selectedMac of 0 means "no single sensor chosen", so the location filters apply.
            // Any other value selects only that sensor and ignores site, building and floor.
            if (selectedMac == 0)
            {
                if (searchSite != null)
                {
                    searchCondition += "AND vf.site_id = '" + searchSite.id + "' ";
                }
                if (searchBuilding != null)
                {
                    searchCondition += "AND vf.building_id = '" + searchBuilding.id + "' ";
                }
                if (searchFloor != null)
                {
                    searchCondition += "AND vf.floor_id = '" + searchFloor.id + "' ";
                }
            } else
            {
                searchCondition += " AND sen.mac = " + selectedMac + " ";
            }

            string query = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   sen.mac, ")
                .AppendLine("   sen.name, ")
                .AppendLine("   sen.type, ")
                .AppendLine("   sen.create_date, ")
                .AppendLine("   sen.mapping_cctv, ")
                .AppendLine("   cam.name, ")
                .AppendLine("   cam.ip, ")
                .AppendLine("   vf.site_id, ")
                .AppendLine("   vf.site_name, ")
                .AppendLine("   vf.building_id, ")
                .AppendLine("   vf.building_name, ")
                .AppendLine("   vf.floor_id, ")
                .AppendLine("   vf.floor_no, ")
                .AppendLine("   vf.floor_name ")
                .AppendLine("FROM ds_sensor sen ")
                .AppendLine("JOIN ds_view_floor vf ON sen.mac = vf.mac ")
                .AppendLine("left join ds_camera cam on sen.mapping_cctv = cam.id  ")
                .AppendLine("WHERE 1=1 " + searchCondition)
                .AppendLine("ORDER BY " + SanitizeOrderColumn(listOrderColumn) + " " + SanitizeOrderState(listOrderState))
                .Append(";")
                .ToString();

            List<List<string>> selectValue = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            ObservableCollection<SOLDERASensorDataObject> resultObject = new ObservableCollection<SOLDERASensorDataObject>();

            foreach (List<string> result in selectValue)
            {
                // 0
                string temp_mac = result[0];
                string temp_type = result[2];
                string temp_create = result[3];

                if (temp_mac != null)
                {
                    SOLDERASensorDataObject tempValue = new SOLDERASensorDataObject(uint.Parse(temp_mac), temp_type, temp_create);
                    // SequenceNum is 1-based and follows the ORDER BY order, so the first row gets
                    // 1 and the tenth gets 10.
                    tempValue.SequenceNum = resultObject.Count + 1;
                    // 1: name
                    tempValue.name = result[1];
                    // 4
                    string temp_mapping_cctv = result[4];
                    // A sensor without a mapped camera keeps its default mapping_cctv_id.
                    if (temp_mapping_cctv != null && !temp_mapping_cctv.Trim().Equals(""))
                    {
                        tempValue.mapping_cctv_id = uint.Parse(temp_mapping_cctv);
                    }
                    // 5
                    tempValue.mapping_cctv_name = result[5];
                    // 6
                    tempValue.mapping_cctv_ip = result[6];
                    // 7: site_id
                    string site_id = result[7];
                    if (site_id != null && !site_id.Trim().Equals(""))
                    {
                        tempValue.site_id = int.Parse(site_id);
                    }
                    // 8: site_name
                    tempValue.site_name = result[8];
                    // 9: building_id
                    string building_id = result[9];
                    if (building_id != null && !building_id.Trim().Equals(""))
                    {
                       tempValue.building_id = int.Parse(building_id);
                    }
                    // 10: building_name
                    tempValue.building_name = result[10];
                    // 11: floor_id
                    string floor_id = result[11];
                    if (floor_id != null && !floor_id.Trim().Equals(""))
                    {
                        tempValue.floor_id = int.Parse(floor_id);
                    }
                    // 12: floor_no
                    string floor_no = result[12];
                    if (floor_no != null && !floor_no.Trim().Equals(""))
                    {
                        tempValue.floor_no = int.Parse(floor_no);
                    }
                    // 13: floor_name
                    tempValue.floor_name = result[13];

                    // 각 세션별 object 생성
                    resultObject.Add(tempValue);
                }
            }
         
            // return
            return resultObject;
        }

        /// <summary>
        /// Returns the summary counts for sensors of every type in a single row. When type is
        /// "site", only sensors under site_id are counted. Any other type value counts all sites.
        /// Sensors whose floor, building or site row is missing drop out because of the inner
        /// joins.
        /// </summary>
        public async Task<List<SOLDERASensorDataObject>> GetFireSensor(string type, string site_id)
        {
            // In this query, normal means status 0 or 1, offline ("drop") means status 99, and low
            // battery means bat at or below 30. An alarm is an unconfirmed ds_alarm row for the
            // sensor's mac. A sensor can be counted in more than one bucket.
            StringBuilder sb = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("count(*) as total, ")
                .AppendLine("count(1) filter (where status = 0 or status = 1) as normal, ")
                .AppendLine("count(1) filter (where mac in (select mac from ds_alarm where confirm_date is null)) as alarm, ")
                .AppendLine("count(1) filter (where status = 99) as drop, ")
                .AppendLine("count(1) filter (where bat <= 30) as lowbat ")
                .AppendLine("FROM ds_sensor sen ")
                .AppendLine("JOIN ds_floor ds_f ON sen.floor_id = ds_f.floor_id ")
                .AppendLine("JOIN ds_building ds_b ON ds_f.building_id = ds_b.building_id ")
                .AppendLine("JOIN ds_site ds_s ON ds_b.site_id = ds_s.site_id ");
            if (type == "site")
            {
                // This query has no WHERE clause yet, so this line uses "where". The typed
                // variants below already have one and use "and".
                sb.AppendLine("where ds_s.site_id = ")
                .AppendLine("'" + EscapeSqlLiteral(site_id) + "'");
            }

            string query = sb.ToString();
            
            List<List<string>> queryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            List<SOLDERASensorDataObject> returnValue = new List<SOLDERASensorDataObject>();
            foreach (List<string> result in queryResult)
            {
                SOLDERASensorDataObject temp = new SOLDERASensorDataObject(0, "", "");
                temp.total = Convert.ToInt32(result[0]);
                temp.normal = Convert.ToInt32(result[1]);
                temp.alarm = Convert.ToInt32(result[2]);
                temp.drop = Convert.ToInt32(result[3]);
                temp.lowbat = Convert.ToInt32(result[4]);
                returnValue.Add(temp);
            }

            return returnValue;
        }

        /// <summary>
        /// Same counts as GetFireSensor, limited to ASN-400M sensors.
        /// </summary>
        public async Task<List<SOLDERASensorDataObject>> GetMultiFireSensor(string type, string site_id)
        {
            StringBuilder sb = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("count(*) as total, ")
                .AppendLine("count(1) filter (where status = 0 or status = 1) as normal, ")
                .AppendLine("count(1) filter (where mac in (select mac from ds_alarm where confirm_date is null)) as alarm, ")
                .AppendLine("count(1) filter (where status = 99) as drop, ")
                .AppendLine("count(1) filter (where bat <= 30) as lowbat ")
                .AppendLine("FROM ds_sensor sen ")
                .AppendLine("JOIN ds_floor ds_f ON sen.floor_id = ds_f.floor_id ")
                .AppendLine("JOIN ds_building ds_b ON ds_f.building_id = ds_b.building_id ")
                .AppendLine("JOIN ds_site ds_s ON ds_b.site_id = ds_s.site_id ")
                .AppendLine("WHERE 1=1 ")
                .AppendLine("   AND sen.type IN ('ASN-400M') ");
            if (type == "site")
            {
                sb.AppendLine("and ds_s.site_id = ")
                .AppendLine("'" + EscapeSqlLiteral(site_id) + "'");
            }

            string query = sb.ToString();
            
            List<List<string>> queryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            List<SOLDERASensorDataObject> returnValue = new List<SOLDERASensorDataObject>();
            foreach (List<string> result in queryResult)
            {
                SOLDERASensorDataObject temp = new SOLDERASensorDataObject(0, "", "");
                temp.total = Convert.ToInt32(result[0]);
                temp.normal = Convert.ToInt32(result[1]);
                temp.alarm = Convert.ToInt32(result[2]);
                temp.drop = Convert.ToInt32(result[3]);
                temp.lowbat = Convert.ToInt32(result[4]);
                returnValue.Add(temp);
            }

            return returnValue;
        }

         /// <summary>
         /// Same counts as GetFireSensor, limited to the LSN-404L, LSN-405L and LSN-406L sensors.
         /// </summary>
         public async Task<List<SOLDERASensorDataObject>> GetHybridFireSensor(string type, string site_id)
        {
            StringBuilder sb = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("count(*) as total, ")
                .AppendLine("count(1) filter (where status = 0 or status = 1) as normal, ")
                .AppendLine("count(1) filter (where mac in (select mac from ds_alarm where confirm_date is null)) as alarm, ")
                .AppendLine("count(1) filter (where status = 99) as drop, ")
                .AppendLine("count(1) filter (where bat <= 30) as lowbat ")
                .AppendLine("FROM ds_sensor sen ")
                .AppendLine("JOIN ds_floor ds_f ON sen.floor_id = ds_f.floor_id ")
                .AppendLine("JOIN ds_building ds_b ON ds_f.building_id = ds_b.building_id ")
                .AppendLine("JOIN ds_site ds_s ON ds_b.site_id = ds_s.site_id ")
                .AppendLine("WHERE 1=1 ")
                .AppendLine("   AND sen.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L')  ");
            if (type == "site")
            {
                sb.AppendLine("and ds_s.site_id = ")
                .AppendLine("'" + EscapeSqlLiteral(site_id) + "'");
            }

            string query = sb.ToString();
            
            List<List<string>> queryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            List<SOLDERASensorDataObject> returnValue = new List<SOLDERASensorDataObject>();
            foreach (List<string> result in queryResult)
            {
                SOLDERASensorDataObject temp = new SOLDERASensorDataObject(0, "", "");
                temp.total = Convert.ToInt32(result[0]);
                temp.normal = Convert.ToInt32(result[1]);
                temp.alarm = Convert.ToInt32(result[2]);
                temp.drop = Convert.ToInt32(result[3]);
                temp.lowbat = Convert.ToInt32(result[4]);
                returnValue.Add(temp);
            }

            return returnValue;
        }

        /// <summary>
        /// Gateway summary for all types. Normal is status 0 only, unlike sensors, and offline is
        /// status 99. There is no alarm or low-battery count, so the result row has three columns.
        /// </summary>
        public async Task<List<SOLDERAGatewayDataObject>> GetFireGateway(string type, string site_id)
        {
            StringBuilder sb = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("count(*) as total, ")
                .AppendLine("count(1) filter (where status = 0) as normal, ")
                .AppendLine("count(1) filter (where status = 99) as drop ")
                .AppendLine("FROM ds_gateway gate ")
                .AppendLine("JOIN ds_floor ds_f ON gate.floor_id = ds_f.floor_id ")
                .AppendLine("JOIN ds_building ds_b ON ds_f.building_id = ds_b.building_id ")
                .AppendLine("JOIN ds_site ds_s ON ds_b.site_id = ds_s.site_id ");
            if (type == "site")
            {
                sb.AppendLine("where ds_s.site_id = ")
                .AppendLine("'" + EscapeSqlLiteral(site_id) + "'");
            }

            string query = sb.ToString();
            
            List<List<string>> queryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            List<SOLDERAGatewayDataObject> returnValue = new List<SOLDERAGatewayDataObject>();
            foreach (List<string> result in queryResult)
            {
                SOLDERAGatewayDataObject temp = new SOLDERAGatewayDataObject(0, "", "");
                temp.total = Convert.ToInt32(result[0]);
                temp.normal = Convert.ToInt32(result[1]);
                temp.drop = Convert.ToInt32(result[2]);
                returnValue.Add(temp);
            }

            return returnValue;
        }

        /// <summary>
        /// Counts MGW-100 and AGW-400M gateways. The unqualified "type" column refers to the
        /// gateway's type.
        /// </summary>
        public async Task<List<SOLDERAGatewayDataObject>> GetMultiFireGateway(string type, string site_id)
        {
            StringBuilder sb = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("count(*) as total, ")
                .AppendLine("count(1) filter (where status = 0) as normal, ")
                .AppendLine("count(1) filter (where status = 99) as drop ")
                .AppendLine("FROM ds_gateway gate ")
                .AppendLine("JOIN ds_floor ds_f ON gate.floor_id = ds_f.floor_id ")
                .AppendLine("JOIN ds_building ds_b ON ds_f.building_id = ds_b.building_id ")
                .AppendLine("JOIN ds_site ds_s ON ds_b.site_id = ds_s.site_id ")
                .AppendLine("WHERE 1=1 ")
                .AppendLine("   AND type IN ('MGW-100', 'AGW-400M') ");
            if (type == "site")
            {
                sb.AppendLine("and ds_s.site_id = ")
                .AppendLine("'" + EscapeSqlLiteral(site_id) + "'");
            }

            string query = sb.ToString();
            
            List<List<string>> queryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            List<SOLDERAGatewayDataObject> returnValue = new List<SOLDERAGatewayDataObject>();
            foreach (List<string> result in queryResult)
            {
                SOLDERAGatewayDataObject temp = new SOLDERAGatewayDataObject(0, "", "");
                temp.total = Convert.ToInt32(result[0]);
                temp.normal = Convert.ToInt32(result[1]);
                temp.drop = Convert.ToInt32(result[2]);
                returnValue.Add(temp);
            }

            return returnValue;
        }

         /// <summary>
         /// Counts MGW-100 and AGW-447 gateways. MGW-100 is counted both here and in
         /// GetMultiFireGateway.
         /// </summary>
         public async Task<List<SOLDERAGatewayDataObject>> GetHybridFireGateway(string type, string site_id)
        {
            StringBuilder sb = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("count(*) as total, ")
                .AppendLine("count(1) filter (where status = 0) as normal, ")
                .AppendLine("count(1) filter (where status = 99) as drop ")
                .AppendLine("FROM ds_gateway gate ")
                .AppendLine("JOIN ds_floor ds_f ON gate.floor_id = ds_f.floor_id ")
                .AppendLine("JOIN ds_building ds_b ON ds_f.building_id = ds_b.building_id ")
                .AppendLine("JOIN ds_site ds_s ON ds_b.site_id = ds_s.site_id ")
                .AppendLine("WHERE 1=1 ")
                .AppendLine("   AND type IN ('MGW-100', 'AGW-447') ");
            if (type == "site")
            {
                sb.AppendLine("and ds_s.site_id = ")
                .AppendLine("'" + EscapeSqlLiteral(site_id) + "'");
            }

            string query = sb.ToString();
            
            List<List<string>> queryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            List<SOLDERAGatewayDataObject> returnValue = new List<SOLDERAGatewayDataObject>();
            foreach (List<string> result in queryResult)
            {
                SOLDERAGatewayDataObject temp = new SOLDERAGatewayDataObject(0, "", "");
                temp.total = Convert.ToInt32(result[0]);
                temp.normal = Convert.ToInt32(result[1]);
                temp.drop = Convert.ToInt32(result[2]);
                returnValue.Add(temp);
            }

            return returnValue;
        }

        /// <summary>
        /// Worker tag summary across all sites, with no site filter. Only tags mapped to a worker
        /// and located at a known tag gateway are counted.
        /// </summary>
        public async Task<List<TagDataObject>> GetTag()
        {

            // A tag is normal if it reported within the last 10 minutes. It is counted as offline
            // only when it is older than that and its gateway has gate_yn 'N'. Low battery for
            // tags is bat at or below 20, not 30 as for sensors.
            string query = new StringBuilder()
                .Append("SELECT ")
                .Append("count(*) as total, ")
                .Append("count(1) filter (where t.recv_date > (NOW() - INTERVAL '10 minutes')) as normal, ")
                .Append("count(1) filter (where t.mac in (select a.mac from ds_tag_alarm a where a.confirm_date is null)) as alarm, ")
                .Append("count(1) filter (where g.gate_yn = 'N' and t.recv_date <= (NOW() - INTERVAL '10 minutes')) as drop, ")
                .Append("count(1) filter (where t.bat <= 20) as lowbat ")
                .Append("from ds_tag t ")
                .Append("join ds_view_workers w on t.mac = w.mapping_tag ")
                .Append("join ds_tag_gateway g on t.location_mac = g.mac ")
                .Append("; ")
                .ToString();

            List<List<string>> queryResult = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            List<TagDataObject> returnValue = new List<TagDataObject>();
            foreach (List<string> result in queryResult)
            {
                // The constructor arguments are placeholders. Only the count fields are filled
                // from the row.
                TagDataObject temp = new TagDataObject(0, "");
                temp.total = Convert.ToInt32(result[0]);
                temp.normal = Convert.ToInt32(result[1]);
                temp.alarm = Convert.ToInt32(result[2]);
                temp.drop = Convert.ToInt32(result[3]);
                temp.lowbat = Convert.ToInt32(result[4]);
                returnValue.Add(temp);
            }

            return returnValue;
        }


    }
}
