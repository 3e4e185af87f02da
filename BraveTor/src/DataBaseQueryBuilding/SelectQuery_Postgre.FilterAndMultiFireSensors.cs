using System.Collections.ObjectModel;
using System.Text;
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Models;

namespace BraveTor.DataBaseQueryBuilding
{
    /// <summary>
    /// 데이터베이스 Select 쿼리문 클래스.\n
    /// </summary>
    internal partial class SelectQuery_Postgre
    {
        /// <summary>
        /// 일정추가 페이지에서 감지기 리스트 획득\n
        /// ds_sensor에서 감지기 리스트, 구역 리스트 반환\n
        /// 감지기 타입 조건, 구역 조건, 필터링된 감지기 제외
        /// </summary>
        /// <param name="typeDivision"></param>
        /// <param name="listOrderColumn"></param>
        /// <param name="listOrderState"></param>
        /// <param name="searchSite"></param>
        /// <param name="searchBuilding"></param>
        /// <param name="searchFloor"></param>
        /// <returns></returns>
        public async Task<List<SOLDERASensorDataObject>> GetAddScheduleSensorDataListAsync(string typeDivision, string listOrderColumn, string listOrderState, SiteDataObject? searchSite, BuildingDataObject? searchBuilding, FloorDataObject? searchFloor)
        {
            //검색 타입 조건
            string STypeCondition;
            if (typeDivision == "복합화재")
            {
                STypeCondition = "AND sen.type IN ('ASN-400M') ";
            }
            else if(typeDivision == "유무선화재")
            {
                STypeCondition = "AND sen.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L') ";
            }
            else
            {
                STypeCondition = "";
            }

            //구역 조건
            string SAreaCondition = "";

            if (searchSite != null)
            {
                SAreaCondition += "AND vf.site_id = '" + searchSite.id.ToString() + "' ";
            }

            if (searchBuilding != null)
            {
                SAreaCondition += "AND vf.building_id = '" + searchBuilding.id.ToString() + "' ";
            }

            if (searchFloor != null)
            {
                SAreaCondition += "AND vf.floor_id = '" + searchFloor.id.ToString() + "' ";
            }
            
            //쿼리문 작성
            StringBuilder query = new StringBuilder();

            //ds_sensor 테이블 감지기 조회
            query.AppendLine("SELECT ");
            query.AppendLine("   sen.mac, ");
            query.AppendLine("   sen.type, ");
            query.AppendLine("   sen.create_date, ");
            query.AppendLine("   sen.floor_id, ");
            query.AppendLine("   sen.name, ");
            query.AppendLine("   sen.x_pos, ");
            query.AppendLine("   sen.y_pos, ");
            query.AppendLine("   sen.update_date, ");
            query.AppendLine("   vf.site_id, ");
            query.AppendLine("   vf.site_name, ");
            query.AppendLine("   vf.building_id, ");
            query.AppendLine("   vf.building_name, ");
            query.AppendLine("   vf.floor_no, ");
            query.AppendLine("   vf.floor_name ");
            query.AppendLine("FROM ds_sensor sen ");
            query.AppendLine("JOIN ds_view_floor vf ON sen.mac = vf.mac ");
            query.AppendLine("WHERE 1=1 " + STypeCondition + SAreaCondition);
            query.AppendLine("   AND NOT EXISTS ( ");
            query.AppendLine("       SELECT 1 ");
            query.AppendLine("       FROM ds_filter filter ");
            query.AppendLine("       WHERE filter.mac = sen.mac ) ");
            query.AppendLine("ORDER BY " + listOrderColumn + " " + listOrderState);
            query.Append(";");

            //쿼리문 전송
            List<List<string>> results = await SOLDERAQueryClient.Instance.TrySelectQuery(query.ToString());

            //쿼리문 결과 DataObject에 저장
            List<SOLDERASensorDataObject> sensorList = new List<SOLDERASensorDataObject>();

            foreach (List<string> row in results)
            {
                string? smac = row[0];
                string? sType = row[1];
                string? sCreatDate = row[2];
                if (smac != null && sType != null && sCreatDate != null)
                {
                    SOLDERASensorDataObject sensorData = new SOLDERASensorDataObject(UInt32.Parse(smac), sType, sCreatDate);

                    string? sFloortId = row[3];
                    if (sFloortId != null && !sFloortId.Trim().Equals(""))
                    {
                        sensorData.floor_id = Int32.Parse(sFloortId);
                    }

                    sensorData.name = row[4];

                    string? sXpos = row[5];
                    if (sXpos != null && !sXpos.Trim().Equals(""))
                    {
                        sensorData.x_pos = Convert.ToDouble(sXpos);
                    }

                    string? sYpos = row[6];
                    if (sYpos != null && !sYpos.Trim().Equals(""))
                    {
                        sensorData.y_pos = Convert.ToDouble(sYpos);
                    }

                    sensorData.update_date = row[7];

                    string? sSiteId = row[8];
                    if (sSiteId != null && !sSiteId.Trim().Equals(""))
                    {
                        sensorData.site_id = Int32.Parse(sSiteId);
                    }

                    sensorData.site_name = row[9];

                    string? sBuildingId = row[10];
                    if (sBuildingId != null && !sBuildingId.Trim().Equals(""))
                    {
                        sensorData.building_id = Int32.Parse(sBuildingId);
                    }

                    sensorData.building_name = row[11];

                    string? sFloorNo = row[12];
                    if (sFloorNo != null && !sFloorNo.Trim().Equals(""))
                    {
                        sensorData.floor_no = Int32.Parse(sFloorNo);
                    }

                    sensorData.floor_name = row[13];

                    //현재 감지기의 정보를 리스트에 추가
                    sensorList.Add(sensorData);
                }
            }

            return sensorList;
        }

        /// <summary>
        /// 현재 필터 목록 값을 List에 저장\n
        /// ds_filter 테이블에서 mac 값을 가진 row를 조회해서 데이터오브젝트 리스트에 저장
        /// </summary>
        /// <returns></returns>
        public async Task<List<FilterDataObject>> GetFilterSensorDataListAsync(UInt32 deviceMac)
        {
            //쿼리문 작성
            StringBuilder query = new StringBuilder();

            query.AppendLine("SELECT ");
            query.AppendLine("   ft.mac, ");
            query.AppendLine("   ft.filter_flame, ");
            query.AppendLine("   ft.filter_flame_set_time, ");
            query.AppendLine("   ft.filter_flame_set_min, ");
            query.AppendLine("   ft.filter_flame_rel_time, ");
            query.AppendLine("   ft.filter_flame_rel_min, ");
            query.AppendLine("   ft.filter_flame_week, ");
            query.AppendLine("   ft.filter_smoke, ");
            query.AppendLine("   ft.filter_smoke_set_time, ");
            query.AppendLine("   ft.filter_smoke_set_min, ");
            query.AppendLine("   ft.filter_smoke_rel_time, ");
            query.AppendLine("   ft.filter_smoke_rel_min, ");
            query.AppendLine("   ft.filter_smoke_week, ");
            query.AppendLine("   ft.filter_temper, ");
            query.AppendLine("   ft.filter_temper_set_time, ");
            query.AppendLine("   ft.filter_temper_set_min, ");
            query.AppendLine("   ft.filter_temper_rel_time, ");
            query.AppendLine("   ft.filter_temper_rel_min, ");
            query.AppendLine("   ft.filter_temper_week ");
            query.AppendLine("FROM ds_filter ft ");
            query.AppendLine("WHERE mac = " + deviceMac.ToString());
            query.Append(";");

            //쿼리문 전송
            List<List<string>> results = await SOLDERAQueryClient.Instance.TrySelectQuery(query.ToString());

            //쿼리문 결과 DataObject에 저장
            List<FilterDataObject> filterList = new List<FilterDataObject>();

            foreach (List<string> row in results)
            {
                string? sMac = row[0];
                if (sMac != null)
                {
                    FilterDataObject filterData = new FilterDataObject(UInt32.Parse(sMac));

                    filterData.filter_flame = Convert.ToBoolean(row[1]);

                    string? sFilterFlameSetTime = row[2];
                    if (sFilterFlameSetTime != null && !sFilterFlameSetTime.Trim().Equals(""))
                    {
                        filterData.filter_flame_set_time = Convert.ToByte(sFilterFlameSetTime);
                    }

                    string? sFilterFlameSetMin = row[3];
                    if (sFilterFlameSetMin != null && !sFilterFlameSetMin.Trim().Equals(""))
                    {
                        filterData.filter_flame_set_min = Convert.ToByte(sFilterFlameSetMin);
                    }

                    string? sFilterFlameRelTime = row[4];
                    if (sFilterFlameRelTime != null && !sFilterFlameRelTime.Trim().Equals(""))
                    {
                        filterData.filter_flame_rel_time = Convert.ToByte(sFilterFlameRelTime);
                    }

                    string? sFilterFlameRelMin = row[5];
                    if (sFilterFlameRelMin != null && !sFilterFlameRelMin.Trim().Equals(""))
                    {
                        filterData.filter_flame_rel_min = Convert.ToByte(sFilterFlameRelMin);
                    }

                    string? sFilterFlameWeek = row[6];
                    if (sFilterFlameWeek != null && !sFilterFlameWeek.Trim().Equals(""))
                    {
                        filterData.filter_flame_week = Convert.ToByte(sFilterFlameWeek);
                    }

                    filterData.filter_smoke = Convert.ToBoolean(row[7]);

                    string? sFilterSmokeSetTime = row[8];
                    if (sFilterSmokeSetTime != null && !sFilterSmokeSetTime.Trim().Equals(""))
                    {
                        filterData.filter_smoke_set_time = Convert.ToByte(sFilterSmokeSetTime);
                    }

                    string? sFilterSmokeSetMin = row[9];
                    if (sFilterSmokeSetMin != null && !sFilterSmokeSetMin.Trim().Equals(""))
                    {
                        filterData.filter_smoke_set_min = Convert.ToByte(sFilterSmokeSetMin);
                    }

                    string? sFilterSmokeRelTime = row[10];
                    if (sFilterSmokeRelTime != null && !sFilterSmokeRelTime.Trim().Equals(""))
                    {
                        filterData.filter_smoke_rel_time = Convert.ToByte(sFilterSmokeRelTime);
                    }

                    string? sFilterSmokeRelMin = row[11];
                    if (sFilterSmokeRelMin != null && !sFilterSmokeRelMin.Trim().Equals(""))
                    {
                        filterData.filter_smoke_rel_min = Convert.ToByte(sFilterSmokeRelMin);
                    }

                    string? sFilterSmokeWeek = row[12];
                    if (sFilterSmokeWeek != null && !sFilterSmokeWeek.Trim().Equals(""))
                    {
                        filterData.filter_smoke_week = Convert.ToByte(sFilterSmokeWeek);
                    }

                    filterData.filter_temper = Convert.ToBoolean(row[13]);

                    string? sFilterTemperSetTime = row[14];
                    if (sFilterTemperSetTime != null && !sFilterTemperSetTime.Trim().Equals(""))
                    {
                        filterData.filter_temper_set_time = Convert.ToByte(sFilterTemperSetTime);
                    }

                    string? sFilterTemperSetMin = row[15];
                    if (sFilterTemperSetMin != null && !sFilterTemperSetMin.Trim().Equals(""))
                    {
                        filterData.filter_temper_set_min = Convert.ToByte(sFilterTemperSetMin);
                    }

                    string? sFilterTemperRelTime = row[16];
                    if (sFilterTemperRelTime != null && !sFilterTemperRelTime.Trim().Equals(""))
                    {
                        filterData.filter_temper_rel_time = Convert.ToByte(sFilterTemperRelTime);
                    }

                    string? sFilterTemperRelMin = row[17];
                    if (sFilterTemperRelMin != null && !sFilterTemperRelMin.Trim().Equals(""))
                    {
                        filterData.filter_temper_rel_min = Convert.ToByte(sFilterTemperRelMin);
                    }

                    string? sFilterTemperWeek = row[18];
                    if (sFilterTemperWeek != null && !sFilterTemperWeek.Trim().Equals(""))
                    {
                        filterData.filter_temper_week = Convert.ToByte(sFilterTemperWeek);
                    }
                    filterList.Add(filterData);
                }
            }

            return filterList;
        }

        public async Task<ObservableCollection<FilterDataObject>> GetMainFilterSensorDataListAsync(int root_level, int root_id,
            bool Check_Oblalix4in1, bool Check_OblalixHybrid, string sortQuery)
        {
            string area_query = " ";
            if (root_level == AreaLevel.Site) // site
            {
                area_query = " and vf.site_id = " + root_id.ToString() + " ";
            }
            else if (root_level == AreaLevel.Building)   // building
            {
                area_query = " and vf.building_id = " + root_id.ToString() + " ";
            }
            else    // company (root)
            {
                area_query = " ";
            }

            string searchTypes = "''";
            if (Check_Oblalix4in1)
            {
                searchTypes += ", 'ASN-400M'";
            }
            if (Check_OblalixHybrid)
            {
                searchTypes += ", 'LSN-404L', 'LSN-405L', 'LSN-406L'";
            }

            #region [ Query ]

            StringBuilder query = new StringBuilder();

            query.AppendLine("SELECT ");
            query.AppendLine("   vf.site_name, ");
            query.AppendLine("   vf.building_name, ");
            query.AppendLine("   vf.floor_name, ");
            query.AppendLine("   vf.name, ");
            query.AppendLine("   vf.type, ");
            query.AppendLine("   ft.mac, ");
            query.AppendLine("   ft.filter_flame, ");
            query.AppendLine("   ft.filter_flame_set_time, ");
            query.AppendLine("   ft.filter_flame_set_min, ");
            query.AppendLine("   ft.filter_flame_rel_time, ");
            query.AppendLine("   ft.filter_flame_rel_min, ");
            query.AppendLine("   ft.filter_flame_week, ");
            query.AppendLine("   ft.filter_smoke, ");
            query.AppendLine("   ft.filter_smoke_set_time, ");
            query.AppendLine("   ft.filter_smoke_set_min, ");
            query.AppendLine("   ft.filter_smoke_rel_time, ");
            query.AppendLine("   ft.filter_smoke_rel_min, ");
            query.AppendLine("   ft.filter_smoke_week, ");
            query.AppendLine("   ft.filter_temper, ");
            query.AppendLine("   ft.filter_temper_set_time, ");
            query.AppendLine("   ft.filter_temper_set_min, ");
            query.AppendLine("   ft.filter_temper_rel_time, ");
            query.AppendLine("   ft.filter_temper_rel_min, ");
            query.AppendLine("   ft.filter_temper_week ");
            query.AppendLine("FROM ds_filter ft ");
            query.AppendLine("LEFT JOIN ds_view_floor vf on ft.mac = vf.mac ");
            query.AppendLine("WHERE 1=1 ");
            query.AppendLine("and vf.type in ("+searchTypes+") ");
            query.AppendLine(area_query);
            query.AppendLine("order by " + sortQuery + " ft.mac asc");
            query.AppendLine(";");

            #endregion

            //쿼리문 전송
            List<List<string>> dbQueryList = await SOLDERAQueryClient.Instance.TrySelectQuery(query.ToString());

            //쿼리문 결과 DataObject에 저장
            ObservableCollection<FilterDataObject> filterList = new ObservableCollection<FilterDataObject>();

            foreach (var row in dbQueryList)
            {
                string? sMac = row[5];
                if (sMac != null)
                {
                    FilterDataObject filterData = new FilterDataObject(UInt32.Parse(sMac));

                    filterData.SequenceNum = filterList.Count + 1;

                    if (row[0] == "" && row[1] == "" && row[2] == "")
                    {
                        filterData.location = "";
                    }
                    else
                    {
                        filterData.location = row[0] + " > " + row[1] + " > " + row[2];
                    }

                    filterData.name = row[3];

                    filterData.deviceType = row[4];

                    filterData.filter_flame = Convert.ToBoolean(row[6]);

                    string? sFilterFlameSetTime = row[7];
                    if (sFilterFlameSetTime != null && !sFilterFlameSetTime.Trim().Equals(""))
                    {
                        filterData.filter_flame_set_time = Convert.ToByte(sFilterFlameSetTime);
                    }

                    string? sFilterFlameSetMin = row[8];
                    if (sFilterFlameSetMin != null && !sFilterFlameSetMin.Trim().Equals(""))
                    {
                        filterData.filter_flame_set_min = Convert.ToByte(sFilterFlameSetMin);
                    }

                    string? sFilterFlameRelTime = row[9];
                    if (sFilterFlameRelTime != null && !sFilterFlameRelTime.Trim().Equals(""))
                    {
                        filterData.filter_flame_rel_time = Convert.ToByte(sFilterFlameRelTime);
                    }

                    string? sFilterFlameRelMin = row[10];
                    if (sFilterFlameRelMin != null && !sFilterFlameRelMin.Trim().Equals(""))
                    {
                        filterData.filter_flame_rel_min = Convert.ToByte(sFilterFlameRelMin);
                    }

                    string? sFilterFlameWeek = row[11];
                    if (sFilterFlameWeek != null && !sFilterFlameWeek.Trim().Equals(""))
                    {
                        filterData.filter_flame_week = Convert.ToByte(sFilterFlameWeek);
                    }

                    filterData.filter_smoke = Convert.ToBoolean(row[12]);

                    string? sFilterSmokeSetTime = row[13];
                    if (sFilterSmokeSetTime != null && !sFilterSmokeSetTime.Trim().Equals(""))
                    {
                        filterData.filter_smoke_set_time = Convert.ToByte(sFilterSmokeSetTime);
                    }

                    string? sFilterSmokeSetMin = row[14];
                    if (sFilterSmokeSetMin != null && !sFilterSmokeSetMin.Trim().Equals(""))
                    {
                        filterData.filter_smoke_set_min = Convert.ToByte(sFilterSmokeSetMin);
                    }

                    string? sFilterSmokeRelTime = row[15];
                    if (sFilterSmokeRelTime != null && !sFilterSmokeRelTime.Trim().Equals(""))
                    {
                        filterData.filter_smoke_rel_time = Convert.ToByte(sFilterSmokeRelTime);
                    }

                    string? sFilterSmokeRelMin = row[16];
                    if (sFilterSmokeRelMin != null && !sFilterSmokeRelMin.Trim().Equals(""))
                    {
                        filterData.filter_smoke_rel_min = Convert.ToByte(sFilterSmokeRelMin);
                    }

                    string? sFilterSmokeWeek = row[17];
                    if (sFilterSmokeWeek != null && !sFilterSmokeWeek.Trim().Equals(""))
                    {
                        filterData.filter_smoke_week = Convert.ToByte(sFilterSmokeWeek);
                    }

                    filterData.filter_temper = Convert.ToBoolean(row[18]);

                    string? sFilterTemperSetTime = row[19];
                    if (sFilterTemperSetTime != null && !sFilterTemperSetTime.Trim().Equals(""))
                    {
                        filterData.filter_temper_set_time = Convert.ToByte(sFilterTemperSetTime);
                    }

                    string? sFilterTemperSetMin = row[20];
                    if (sFilterTemperSetMin != null && !sFilterTemperSetMin.Trim().Equals(""))
                    {
                        filterData.filter_temper_set_min = Convert.ToByte(sFilterTemperSetMin);
                    }

                    string? sFilterTemperRelTime = row[21];
                    if (sFilterTemperRelTime != null && !sFilterTemperRelTime.Trim().Equals(""))
                    {
                        filterData.filter_temper_rel_time = Convert.ToByte(sFilterTemperRelTime);
                    }

                    string? sFilterTemperRelMin = row[22];
                    if (sFilterTemperRelMin != null && !sFilterTemperRelMin.Trim().Equals(""))
                    {
                        filterData.filter_temper_rel_min = Convert.ToByte(sFilterTemperRelMin);
                    }

                    string? sFilterTemperWeek = row[23];
                    if (sFilterTemperWeek != null && !sFilterTemperWeek.Trim().Equals(""))
                    {
                        filterData.filter_temper_week = Convert.ToByte(sFilterTemperWeek);
                    }

                    filterList.Add(filterData);
                }
            }
            return filterList;
        }
        /// <summary>
        /// Multi Fire Sensor 페이지에서 표줄 감지기 리스트 획득\n
        /// ds_sensor에서 감지기 리스트, 구역 리스트 반환
        /// </summary>
        /// <param name="currentPage"></param>
        /// <param name="listOrderColumn"></param>
        /// <param name="listOrderState"></param>
        /// <param name="searchNormal"></param>
        /// <param name="searchType"></param>
        /// <param name="searchSite"></param>
        /// <param name="searchBuilding"></param>
        /// <param name="searchFloor"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public async Task<List<SOLDERASensorDataObject>> GetMultiFireSensorDataListAsync(int currentPage, string listOrderColumn, string listOrderState, string searchNormal, string searchType, SiteDataObject ? searchSite, BuildingDataObject? searchBuilding, FloorDataObject? searchFloor, int rowCount)
        {
            #region [ Query ]
            string searchQuery = "";

            searchQuery += "AND ( sen.mac::text ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' OR sen.name ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' ) ";

            if (searchType != "전체")
            {
                searchQuery += "AND sen.type = '" + EscapeSqlLiteral(searchType) + "' ";
            }

            if (searchSite != null)
            {
                searchQuery += "AND vf.site_id = '" + searchSite.id.ToString() + "' ";
            }

            if (searchBuilding != null)
            {
                searchQuery += "AND vf.building_id = '" + searchBuilding.id.ToString() + "' ";
            }

            if (searchFloor != null)
            {
                searchQuery += "AND vf.floor_id = '" + searchFloor.id.ToString() + "' ";
            }


            int queryRowCount = rowCount;
            int offSetValue = (currentPage - 1) * queryRowCount;

            StringBuilder query = new StringBuilder();

            query.AppendLine("SELECT ");
            query.AppendLine("   sen.mac, ");
            query.AppendLine("   sen.type, ");
            query.AppendLine("   sen.create_date, ");
            query.AppendLine("   sen.floor_id, ");
            query.AppendLine("   sen.name, ");
            query.AppendLine("   sen.x_pos, ");
            query.AppendLine("   sen.y_pos, ");
            query.AppendLine("   sen.recv_date, ");
            query.AppendLine("   sen.update_date, ");
            query.AppendLine("   sen.code, ");
            query.AppendLine("   sen.status, ");
            query.AppendLine("   sen.flame, ");
            query.AppendLine("   sen.smoke, ");
            query.AppendLine("   sen.temper, ");
            query.AppendLine("   sen.bat, ");
            query.AppendLine("   sen.rssi, ");
            query.AppendLine("   sen.ver, ");
            query.AppendLine("   sen.mode, ");
            query.AppendLine("   sen.gwmac, ");
            query.AppendLine("   sen.seq_start, ");
            query.AppendLine("   sen.seq_current, ");
            query.AppendLine("   sen.seq_recv_num, ");
            query.AppendLine("   sen.sensor_use, ");
            query.AppendLine("   sen.flame_thresh, ");
            query.AppendLine("   sen.flame_keep_thresh, ");
            query.AppendLine("   sen.smoke_thresh, ");
            query.AppendLine("   sen.temper_thresh, ");
            query.AppendLine("   sen.difftemper_thresh, ");
            query.AppendLine("   vf.site_id, ");
            query.AppendLine("   vf.site_name, ");
            query.AppendLine("   vf.building_id, ");
            query.AppendLine("   vf.building_name, ");
            query.AppendLine("   vf.floor_no, ");
            query.AppendLine("   vf.floor_name ");
            query.AppendLine("FROM ds_sensor sen ");
            query.AppendLine("JOIN ds_view_floor vf ON sen.mac = vf.mac ");
            query.AppendLine("WHERE 1=1 ");
            query.AppendLine("   AND sen.type IN ('ASN-400M') " + searchQuery + " ");
            query.AppendLine("ORDER BY " + listOrderColumn + " " + listOrderState + " ");
            query.Append("OFFSET " + offSetValue.ToString() + " LIMIT " + queryRowCount.ToString() + ";");

            #endregion

            //쿼리문 전송
            var results = await SOLDERAQueryClient.Instance.TrySelectQuery(query.ToString());

            //쿼리문 결과 DataObject에 저장
            List<SOLDERASensorDataObject> sensorList = new List<SOLDERASensorDataObject>();

            foreach (List<string> row in results)
            {
                string? sMac = row[0];
                string? sType = row[1];
                string? sCreatDate = row[2];
                if (sMac != null && sType != null && sCreatDate != null)
                {
                    SOLDERASensorDataObject sensorData = new SOLDERASensorDataObject(UInt32.Parse(sMac), sType, sCreatDate);

                    string? sFloortId = row[3];
                    if (sFloortId != null && !sFloortId.Trim().Equals(""))
                    {
                        sensorData.floor_id = Int32.Parse(sFloortId);
                    }

                    sensorData.name = row[4];

                    string? sXpos = row[5];
                    if (sXpos != null && !sXpos.Trim().Equals(""))
                    {
                        sensorData.x_pos = Convert.ToDouble(sXpos);
                    }

                    string? sYpos = row[6];
                    if (sYpos != null && !sYpos.Trim().Equals(""))
                    {
                        sensorData.y_pos = Convert.ToDouble(sYpos);
                    }

                    sensorData.recv_date = row[7];

                    sensorData.update_date = row[8];

                    string? sCode = row[9];
                    if (sCode != null && !sCode.Trim().Equals(""))
                    {
                        sensorData.code = Convert.ToByte(sCode);
                    }

                    string? sStatus = row[10];
                    if (sStatus != null && !sStatus.Trim().Equals(""))
                    {
                        sensorData.status = Convert.ToByte(sStatus);
                    }

                    string? sFlame = row[11];
                    if (sFlame != null && !sFlame.Trim().Equals(""))
                    {
                        sensorData.flame = Convert.ToByte(sFlame);
                    }

                    string? sSmoke = row[12];
                    if (sSmoke != null && !sSmoke.Trim().Equals(""))
                    {
                        sensorData.smoke = Convert.ToByte(sSmoke);
                    }

                    string? sTemper = row[13];
                    if (sTemper != null && !sTemper.Trim().Equals(""))
                    {
                        sensorData.temper = Convert.ToInt32(sTemper);
                    }

                    string? sBat = row[14];
                    if (sBat != null && !sBat.Trim().Equals(""))
                    {
                        sensorData.bat = Convert.ToByte(sBat);
                    }

                    string? sRssi = row[15];
                    if (sRssi != null && !sRssi.Trim().Equals(""))
                    {
                        sensorData.rssi = Convert.ToByte(sRssi);
                    }

                    sensorData.ver = row[16];

                    string? sMode = row[17];
                    if (sMode != null && !sMode.Trim().Equals(""))
                    {
                        sensorData.mode = byte.Parse(sMode);
                    }

                    string? sGwMac = row[18];
                    if (sGwMac != null && !sGwMac.Trim().Equals(""))
                    {
                        sensorData.gwmac = UInt32.Parse(sGwMac);
                    }

                    string? sSeqStart = row[19];
                    if (sSeqStart != null && !sSeqStart.Trim().Equals(""))
                    {
                        sensorData.seq_start = Int64.Parse(sSeqStart);
                    }

                    string? sSeqCurrent = row[20];
                    if (sSeqCurrent != null && !sSeqCurrent.Trim().Equals(""))
                    {
                        sensorData.seq_current = Int64.Parse(sSeqCurrent);
                    }

                    string? sSeqRecvNum = row[21];
                    if (sSeqRecvNum != null && !sSeqRecvNum.Trim().Equals(""))
                    {
                        sensorData.seq_recv_num = Int64.Parse(sSeqRecvNum);
                    }

                    string? sSensorUse = row[22];
                    if (sSensorUse != null && !sSensorUse.Trim().Equals(""))
                    {
                        sensorData.sensor_use = byte.Parse(sSensorUse);
                    }

                    string? sFlameThresh = row[23];
                    if (sFlameThresh != null && !sFlameThresh.Trim().Equals(""))
                    {
                        sensorData.flame_thresh = byte.Parse(sFlameThresh);
                    }

                    string? sFlameKeepThresh = row[24];
                    if (sFlameKeepThresh != null && !sFlameKeepThresh.Trim().Equals(""))
                    {
                        sensorData.flame_keep_thresh = byte.Parse(sFlameKeepThresh);
                    }

                    string? sSmokeThresh = row[25];
                    if (sSmokeThresh != null && !sSmokeThresh.Trim().Equals(""))
                    {
                        sensorData.smoke_thresh = byte.Parse(sSmokeThresh);
                    }

                    string? sTemperThresh = row[26];
                    if (sTemperThresh != null && !sTemperThresh.Trim().Equals(""))
                    {
                        sensorData.temper_thresh = byte.Parse(sTemperThresh);
                    }

                    string? sDiffTemperThresh = row[27];
                    if (sDiffTemperThresh != null && !sDiffTemperThresh.Trim().Equals(""))
                    {
                        sensorData.difftemper_thresh = byte.Parse(sDiffTemperThresh);
                    }

                    string? sSiteId = row[28];
                    if (sSiteId != null && !sSiteId.Trim().Equals(""))
                    {
                        sensorData.site_id = Int32.Parse(sSiteId);
                    }

                    sensorData.site_name = row[29];

                    string? sBuildingId = row[30];
                    if (sBuildingId != null && !sBuildingId.Trim().Equals(""))
                    {
                        sensorData.building_id = Int32.Parse(sBuildingId);
                    }

                    sensorData.building_name = row[31];

                    string? sFloorNo = row[32];
                    if (sFloorNo != null && !sFloorNo.Trim().Equals(""))
                    {
                        sensorData.floor_no = Int32.Parse(sFloorNo);
                    }

                    sensorData.floor_name = row[33];

                    //현재 감지기의 정보를 리스트에 추가
                    sensorList.Add(sensorData);
                }
            }

            return sensorList;
        }

        /// <summary>
        /// Multi Fire Sensor 페이지에서 표줄 감지기 리스트의 총 개수 획득
        /// </summary>
        /// <param name="searchNormal"></param>
        /// <param name="searchType"></param>
        /// <param name="searchSite"></param>
        /// <param name="searchBuilding"></param>
        /// <param name="searchFloor"></param>
        /// <returns></returns>
        public async Task<int> GetMultiFireSensorCountAsync(string searchNormal, string searchType, SiteDataObject? searchSite, BuildingDataObject? searchBuilding, FloorDataObject? searchFloor)
        {
            string searchQuery = "";

            searchQuery += "AND ( sen.mac::text ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' OR sen.name ILIKE '%" + EscapeSqlLiteral(searchNormal) + "%' ) ";

            if (searchType != "전체")
            {
                searchQuery += "AND sen.type = '" + EscapeSqlLiteral(searchType) + "' ";
            }
            else
            {
                searchQuery += "";
            }

            if (searchSite != null)
            {
                searchQuery += "AND vf.site_id = '" + searchSite.id.ToString() + "' ";
            }

            if (searchBuilding != null)
            {
                searchQuery += "AND vf.building_id = '" + searchBuilding.id.ToString() + "' ";
            }

            if (searchFloor != null)
            {
                searchQuery += "AND vf.floor_id = '" + searchFloor.id.ToString() + "' ";
            }

            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT COUNT(*) AS \"TotalRows\" ");
            query.AppendLine("FROM ( ");
            query.AppendLine("   SELECT ");
            query.AppendLine("       sen.mac, ");
            query.AppendLine("       sen.name, ");
            query.AppendLine("       sen.type, ");
            query.AppendLine("       sen.floor_id, ");
            query.AppendLine("       sen.x_pos, ");
            query.AppendLine("       sen.y_pos, ");
            query.AppendLine("       sen.create_date, ");
            query.AppendLine("       sen.recv_date, ");
            query.AppendLine("       sen.update_date, ");
            query.AppendLine("       sen.code, ");
            query.AppendLine("       sen.status, ");
            query.AppendLine("       sen.flame, ");
            query.AppendLine("       sen.smoke, ");
            query.AppendLine("       sen.temper, ");
            query.AppendLine("       sen.bat, ");
            query.AppendLine("       sen.rssi, ");
            query.AppendLine("       sen.ver, ");
            query.AppendLine("       sen.mode, ");
            query.AppendLine("       sen.gwmac, ");
            query.AppendLine("       sen.seq_start, ");
            query.AppendLine("       sen.seq_current, ");
            query.AppendLine("       sen.seq_recv_num, ");
            query.AppendLine("       sen.sensor_use, ");
            query.AppendLine("       sen.flame_thresh, ");
            query.AppendLine("       sen.flame_keep_thresh, ");
            query.AppendLine("       sen.smoke_thresh, ");
            query.AppendLine("       sen.temper_thresh, ");
            query.AppendLine("       sen.difftemper_thresh, ");
            query.AppendLine("       vf.site_id, ");
            query.AppendLine("       vf.site_name, ");
            query.AppendLine("       vf.building_id, ");
            query.AppendLine("       vf.building_name, ");
            query.AppendLine("       vf.floor_no, ");
            query.AppendLine("       vf.floor_name ");
            query.AppendLine("   FROM ds_sensor sen ");
            query.AppendLine("   JOIN ds_view_floor vf ON sen.mac = vf.mac ");
            query.AppendLine("   WHERE 1=1 ");
            query.AppendLine("       AND sen.type IN ('ASN-400M') " + searchQuery + " ");
            query.AppendLine(") AS \"MultiFireSensor\" ");
            query.Append(";");

            var results = await SOLDERAQueryClient.Instance.TrySelectQuery(query.ToString());

            int totalRowCount = -1;

            foreach (List<string> row in results)
            {
                totalRowCount = Convert.ToInt32(row[0]);
            }

            return totalRowCount;
        }

#if KEEP_DUPLICATE_ESCAPE
        /// <summary>
        /// SQL 문자열 리터럴에 넣을 값의 작은따옴표 이스케이프
        /// </summary>
        private static string EscapeSqlLiteral(string? value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
#endif
    }
}
