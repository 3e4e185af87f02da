/*
 * Loads open alarms, recent alarms per device, paged user lists and counts, and sensor filter
 * settings from PostgreSQL into model objects. Each method builds a SQL string, sends it through
 * SOLDERAQueryClient.Instance.TrySelectQuery and walks the rows it gets back as lists of strings,
 * reading columns by position. Because of this, the column order in each SELECT must match the row
 * indexes used below it. The two open-alarm loaders write into one caller-owned dictionary and
 * keep their entries apart with a key prefix. Two helpers, EscapeLiteral and SafeOrderToken,
 * prepare user text and sort tokens before they are joined into the SQL.
 */
using System.Text;
using System.Text.RegularExpressions;
using BraveTor.Connections;
using BraveTor.Models;

namespace BraveTor.DataBaseQueryBuilding;

internal partial class SelectQuery_Postgre
{
	/// <summary>
	/// Returns unconfirmed sensor alarms keyed by alarm_id, and also adds each one to the shared
	/// dictionary as "f_" plus its id. For example, alarm 42 is stored under "f_42". Dictionary.Add
	/// throws on a repeated key, so the shared dictionary must not already hold these keys, for
	/// example from an earlier call with the same dictionary.
	/// </summary>
	public async Task<Dictionary<uint, AlarmJoinDataObject>> GetAlarmSOLDERASensorJoinDataDicAsync(Dictionary<string, AlarmJoinDataObject> all)
	{
		// Sensor and floor view are inner joins, so an alarm without a matching sensor or floor
		// row is left out. The camera is a LEFT JOIN, so its seven columns come back null when no
		// camera is mapped. COALESCE makes the model column 0 when it is null.
		string queryString =
			new StringBuilder()
				.AppendLine("SELECT ")
				.AppendLine("   DSALARM.alarm_id, DSALARM.mac, DSALARM.user_id, DSALARM.code, DSALARM.confirm_id, DSALARM.start_date, DSALARM.confirm_date, DSALARM.message, ")
				.AppendLine("   DSSENSOR.gwmac, DSSENSOR.name AS device_name, DSSENSOR.type AS device_type, DSSENSOR.x_pos, DSSENSOR.y_pos, COALESCE(DSSENSOR.lsnl_model, 0), ")
				.AppendLine("   DSFLOOR.floor_id, DSFLOOR.floor_name, DSFLOOR.floor_no, DSFLOOR.url_path AS floor_str_uri, DSFLOOR.file_name AS floor_file_name, ")
				.AppendLine("   DSFLOOR.building_id, DSFLOOR.building_name, ")
				.AppendLine("   DSFLOOR.site_id, DSFLOOR.site_name, ")
				.AppendLine("   DSSENSOR.mapping_cctv, cctv.ip, cctv.port, cctv.account, cctv.password, cctv.channel, cctv.company, cctv.name ")
				.AppendLine("FROM ds_alarm DSALARM ")
				.AppendLine(" JOIN ds_sensor DSSENSOR ON DSALARM.mac = DSSENSOR.mac ")
				.AppendLine(" LEFT JOIN ds_camera cctv ON DSSENSOR.mapping_cctv = cctv.id ")
				.AppendLine(" JOIN ds_view_floor DSFLOOR ON DSSENSOR.mac = DSFLOOR.mac ")
				.AppendLine("WHERE DSALARM.confirm_date is NULL;")
				.ToString();


		// Each row holds 31 values. The indexes 0 to 30 used below follow the SELECT list in
		// order.
		List<List<string>> resultList = await SOLDERAQueryClient.Instance.TrySelectQuery(queryString);

		Dictionary<uint, AlarmJoinDataObject> newSensorDic = new Dictionary<uint, AlarmJoinDataObject>();
		foreach (var row in resultList)
		{
			// Rows without an alarm id are skipped. Every other numeric column is parsed only when
			// it is non-null and not blank, so the object keeps its default value for those
			// fields.
			string alarmId = row[0];
			if (alarmId == null)
				continue;

			// The "f" marker matches the "f_" key prefix used for the shared dictionary below.
			var sensorInfo = new AlarmJoinDataObject(uint.Parse(alarmId), "f");

			string? mac = row[1];
			if (mac != null && !mac.Trim().Equals(""))
				sensorInfo.mac = uint.Parse(mac);

			string? user_id = row[2];
			if (user_id != null && !user_id.Trim().Equals(""))
				sensorInfo.user_id = int.Parse(user_id);

			string? code = row[3];
			if (code != null && !code.Trim().Equals(""))
				sensorInfo.code = byte.Parse(code);

			string? confirm_id = row[4];
			if (confirm_id != null && !confirm_id.Trim().Equals(""))
				sensorInfo.confirm_id = byte.Parse(confirm_id);

			sensorInfo.start_date = row[5];
			sensorInfo.confirm_date = row[6];
			sensorInfo.message = row[7];

			string? gwmac = row[8];
			if (gwmac != null && !gwmac.Trim().Equals(""))
				sensorInfo.gwmac = uint.Parse(gwmac);

			sensorInfo.device_name = row[9];
			sensorInfo.device_type = row[10];

			// Index 13 is the unaliased COALESCE column. It is read here, ahead of the
			// coordinates, and the order of reads does not matter because each read targets a
			// fixed index.
			sensorInfo.lsn_model = Convert.ToInt32(row[13]);

			string? x_pos = row[11];
			if (x_pos != null && !x_pos.Trim().Equals(""))
				sensorInfo.x_pos = Convert.ToDouble(x_pos);

			string? y_pos = row[12];
			if (y_pos != null && !y_pos.Trim().Equals(""))
				sensorInfo.y_pos = Convert.ToDouble(y_pos);

			string? floor_id = row[14];
			if (floor_id != null && !floor_id.Trim().Equals(""))
				sensorInfo.floor_id = int.Parse(floor_id);

			sensorInfo.floor_name = row[15];

			string? floor_no = row[16];
			if (floor_no != null && !floor_no.Trim().Equals(""))
				sensorInfo.floor_no = int.Parse(floor_no);

			sensorInfo.floor_str_uri = row[17];
			sensorInfo.floor_file_name = row[18];

			// The URI is plain concatenation with no separator added. url_path must therefore
			// already end where the file name begins, or the two parts run together.
			if (sensorInfo.floor_str_uri != null && sensorInfo.floor_file_name != null && !sensorInfo.floor_str_uri.Trim().Equals("") && !sensorInfo.floor_file_name.Trim().Equals(""))
				sensorInfo.floor_uri = new Uri(sensorInfo.floor_str_uri + sensorInfo.floor_file_name);

			string? building_id = row[19];
			if (building_id != null && !building_id.Trim().Equals(""))
				sensorInfo.building_id = int.Parse(building_id);

			sensorInfo.building_name = row[20];

			string? site_id = row[21];
			if (site_id != null && !site_id.Trim().Equals(""))
				sensorInfo.site_id = int.Parse(site_id);

			sensorInfo.site_name = row[22];

			string? mapping_cctv = row[23];
			if (mapping_cctv != null && !mapping_cctv.Trim().Equals(""))
				sensorInfo.mapping_cctv_id = uint.Parse(mapping_cctv);

            sensorInfo.mapping_cctv_ip = row[24];

            string? cctv_port = row[25];
			if (cctv_port != null && !cctv_port.Trim().Equals(""))
				sensorInfo.mapping_cctv_port = int.Parse(cctv_port);

			sensorInfo.mapping_cctv_account = row[26];
			sensorInfo.mapping_cctv_password = row[27];

			string? cctv_channel = row[28];
			if (cctv_channel != null && !cctv_channel.Trim().Equals(""))
				sensorInfo.mapping_cctv_channel = int.Parse(cctv_channel);

			sensorInfo.mapping_cctv_company = row[29];
			sensorInfo.mapping_cctv_name = row[30];

			// newSensorDic is keyed by the bare id, while the shared dictionary uses the prefixed
			// key so these ids cannot collide with tag alarm ids.
			newSensorDic.Add(sensorInfo.id, sensorInfo);
			all.Add("f_" + sensorInfo.id.ToString(), sensorInfo);
		}

		return newSensorDic;
	}

    /// <summary>
    /// Same pattern as the sensor loader, but for unconfirmed tag alarms. It uses the "t" marker
    /// and "t_" keys, so both loaders can fill one shared dictionary. The position comes from the
    /// gateway the tag is linked to, and the area centre is also attached.
    /// </summary>
    public async Task<Dictionary<uint, AlarmJoinDataObject>> GetAlarmTagJoinDataDicAsync(Dictionary<string, AlarmJoinDataObject> all)
    {
        // All joins are inner. An alarm is returned only if its tag, gateway, area, floor,
        // building and site rows all exist.
        string queryString =
				new StringBuilder()
					.AppendLine("SELECT ")
					.AppendLine("    DSALARM.alarm_id, DSALARM.mac, DSALARM.gwmac, DSALARM.start_date, DSALARM.confirm_date, DSALARM.code, ")
					.AppendLine("    DSALARM.user_id, DSALARM.user_name, DSALARM.contents, DSALARM.message, DSALARM.confirm_user, ")
					.AppendLine("    DSTAG.name AS device_name, ")
					.AppendLine("    DSTAG.type AS device_type, ")
					.AppendLine("    DSGATE.name AS gateway_name, ")
					.AppendLine("    DSGATE.type AS gateway_type, ")
					.AppendLine("    DSGATE.x_pos AS gateway_xpos, ")
					.AppendLine("    DSGATE.y_pos AS gateway_ypos, ")
					.AppendLine("    DSAREA.area_id AS area_id, ")
					.AppendLine("    DSAREA.area_name AS area_name, ")
					.AppendLine("    DSAREA.tag_strct_layout AS area_layout, ")
					.AppendLine("    DSAREA.tag_bubble_coord AS area_center, ")
					.AppendLine("    DSFLOOR.floor_id, ")
					.AppendLine("    DSFLOOR.floor_name, ")
					.AppendLine("    DSFLOOR.floor_no, ")
					.AppendLine("    DSFLOOR.url_path AS floor_str_uri, ")
					.AppendLine("    DSFLOOR.file_name AS floor_file_name, ")
					.AppendLine("    DSBUILDING.building_id, ")
					.AppendLine("    DSBUILDING.building_name, ")
					.AppendLine("    DSSITE.site_id, ")
					.AppendLine("    DSSITE.site_name ")
					.AppendLine("FROM ds_tag_alarm DSALARM ")
					.AppendLine("    JOIN ds_tag DSTAG ON DSALARM.mac = DSTAG.mac ")
					.AppendLine("    JOIN ds_tag_gateway DSGATE ON DSTAG.location_mac = DSGATE.mac ")
                    .AppendLine("    join ds_area DSAREA ON DSGATE.mapping_area_id = DSAREA.area_id ")
					.AppendLine("    JOIN ds_floor DSFLOOR ON DSAREA.floor_id = DSFLOOR.floor_id ")
					.AppendLine("    JOIN ds_building DSBUILDING ON DSFLOOR.building_id = DSBUILDING.building_id ")
					.AppendLine("    JOIN ds_site DSSITE ON DSBUILDING.site_id = DSSITE.site_id ")
					.Append("WHERE DSALARM.confirm_date is NULL; ")
					.ToString();

		// Rows carry 30 values, indexes 0 to 29, in the order of the SELECT list above.
		List<List<string>> resultList = await SOLDERAQueryClient.Instance.TrySelectQuery(queryString);

        Dictionary<uint, AlarmJoinDataObject> newSensorDic = new Dictionary<uint, AlarmJoinDataObject>();

		foreach (var row in resultList)
		{
			string alarmId = row[0];
			if (alarmId == null)
				continue;

			var sensorInfo = new AlarmJoinDataObject(uint.Parse(alarmId), "t");

			string? mac = row[1];
			if (mac != null && !mac.Trim().Equals(""))
				sensorInfo.mac = uint.Parse(mac);

            string? gwmac = row[2];
            if (gwmac != null && !gwmac.Trim().Equals(""))
                sensorInfo.gwmac = uint.Parse(gwmac);

            sensorInfo.start_date = row[3];
            sensorInfo.confirm_date = row[4];

            string? code = row[5];
            if (code != null && !code.Trim().Equals(""))
                sensorInfo.code = byte.Parse(code);

            string? user_id = row[6];
            if (user_id != null && !user_id.Trim().Equals(""))
                sensorInfo.user_id = int.Parse(user_id);

            sensorInfo.user_name = row[7];
            sensorInfo.contents = row[8];

            sensorInfo.message = row[9];
            sensorInfo.confirm_user = row[10];

            sensorInfo.device_name = row[11];
			sensorInfo.device_type = row[12];
			sensorInfo.gateway_name = row[13];
			sensorInfo.gateway_type = row[14];

			// x_pos and y_pos hold the gateway's coordinates, not the tag's own.
			string? gateway_xpos = row[15];
			if (gateway_xpos != null && !gateway_xpos.Trim().Equals(""))
				sensorInfo.x_pos = Convert.ToDouble(gateway_xpos);

			string? gateway_ypos = row[16];
			if (gateway_ypos != null && !gateway_ypos.Trim().Equals(""))
				sensorInfo.y_pos = Convert.ToDouble(gateway_ypos);

			string? area_id = row[17];
			if (area_id != null && !area_id.Trim().Equals(""))
				sensorInfo.area_id = int.Parse(area_id);

			sensorInfo.area_name = row[18];

			sensorInfo.area_layout = row[19];
			// Only the first "x,y" pair before any '|' is used. For example, "120.5,80|130,90"
			// gives area_xpos 120.5 and area_ypos 80. A segment without a comma makes the [1]
			// index throw.
			string? areaCenter = row[20];
			if (areaCenter != null && !areaCenter.Trim().Equals(""))
			{
				sensorInfo.area_xpos = Convert.ToDouble(areaCenter.Split('|')[0].Split(',')[0]);
				sensorInfo.area_ypos = Convert.ToDouble(areaCenter.Split('|')[0].Split(',')[1]);
			}

			string? floor_id = row[21];
			if (floor_id != null && !floor_id.Trim().Equals(""))
				sensorInfo.floor_id = int.Parse(floor_id);

			sensorInfo.floor_name = row[22];

			string? floor_no = row[23];
			if (floor_no != null && !floor_no.Trim().Equals(""))
				sensorInfo.floor_no = int.Parse(floor_no);

			sensorInfo.floor_str_uri = row[24];
			sensorInfo.floor_file_name = row[25];

			if (sensorInfo.floor_str_uri != null && sensorInfo.floor_file_name != null && !sensorInfo.floor_str_uri.Trim().Equals("") && !sensorInfo.floor_file_name.Trim().Equals(""))
				sensorInfo.floor_uri = new Uri(sensorInfo.floor_str_uri + sensorInfo.floor_file_name);

			string? building_id = row[26];
			if (building_id != null && !building_id.Trim().Equals(""))
				sensorInfo.building_id = int.Parse(building_id);

			sensorInfo.building_name = row[27];

			string? site_id = row[28];
			if (site_id != null && !site_id.Trim().Equals(""))
				sensorInfo.site_id = int.Parse(site_id);

			sensorInfo.site_name = row[29];

            newSensorDic.Add(sensorInfo.id, sensorInfo);
			// Tag alarms share the id space with sensor alarms in the combined dictionary only
			// through this "t_" prefix.
			all.Add("t_" + sensorInfo.id.ToString(), sensorInfo);
		}

		return newSensorDic;
	}

    /// <summary>
    /// Returns up to three of the newest alarms for one device, newest first, whether confirmed or
    /// not. isMAC is a uint, so its text is digits only when it is placed in the WHERE clause.
    /// </summary>
    public async Task<List<AlarmDataObject>> GetRecentAlarmMacDataAsync(uint isMAC)
	{
		string queryString = 
            new StringBuilder()
				.AppendLine("SELECT ")
				.AppendLine("   alarm_id, ")
				.AppendLine("   mac, ")
				.AppendLine("   start_date, ")
				.AppendLine("   confirm_date, ")
				.AppendLine("   message, ")
				.AppendLine("   code, ")
				.AppendLine("   user_id, ")
				.AppendLine("   confirm_id ")
				.AppendLine("FROM ds_alarm ")
				.Append("WHERE mac = " + isMAC.ToString() + " ")
				.Append("ORDER BY start_date DESC ")
				.Append("LIMIT 3;")
				.ToString();
        

		List<List<string>> resultList = await SOLDERAQueryClient.Instance.TrySelectQuery(queryString);

		List<AlarmDataObject> newAlarms = new List<AlarmDataObject>();
		foreach (var row in resultList)
		{
			string alarmIDStr = row[0];
			string macStr = row[1];

			// A row is used only when both alarm_id and mac are non-null, because the constructor
			// needs both.
			if (alarmIDStr != null && macStr != null)
			{
				uint alarmID = uint.Parse(alarmIDStr);
				uint mac = uint.Parse(macStr);
				AlarmDataObject newAlarm = new AlarmDataObject(alarmID, mac);

				newAlarm.start_date = row[2];
				newAlarm.confirm_date = row[3];
				newAlarm.message = row[4];

				string code = row[5];
				if (!string.IsNullOrWhiteSpace(code))
					newAlarm.code = Convert.ToByte(code);

				string user_id = row[6];
				if (!string.IsNullOrWhiteSpace(user_id))
					newAlarm.user_id = Convert.ToInt32(user_id);

				// A blank or null confirm_id is stored as 99 instead of being left at the object's
				// default.
				string confirm_id = row[7];
				if (!string.IsNullOrWhiteSpace(confirm_id))
					newAlarm.confirm_id = Convert.ToInt32(confirm_id);
				else
					newAlarm.confirm_id = 99;

				newAlarms.Add(newAlarm);
			}
		}

		return newAlarms;
	}

	/// <summary>
	/// Returns one page of at most 10 users that match the search text, sorted by the given column
	/// and direction. currentPage starts at 1: page 1 gives offset 0, and page 3 gives offset 20,
	/// which covers rows 21 to 30.
	/// </summary>
	public async Task<List<UserDataObject>> GetUserDataListAsync(int currentPage, string listOrderColumn, string listOrderState, string searchNormal)
	{
		// 검색 쿼리문 생성
		string searchNormalString = "";
		// EscapeLiteral doubles quotes, so O'Neil becomes O''Neil. A null search becomes '%%',
		// which matches every non-null login_id or name. Any % or _ the user types still acts as
		// an ILIKE wildcard.
		searchNormalString = searchNormalString + "AND ( u.login_id ILIKE '%" + EscapeLiteral(searchNormal) + "%' OR u.name ILIKE '%" + EscapeLiteral(searchNormal) + "%' ) ";

		// 검색 쿼리문 생성 완료

		// 데이터 출력 개수
		int OUT_SUM = 10;

		// 두 번째 쿼리문의 OFFSET (쿼리문의 시작 시점) 값 설정
		int OFFSET_SUM = (currentPage - 1) * OUT_SUM;

		// 현재 페이지 번호에 맞게 사용자 정보 조회 쿼리문 생성
		string queryString =
			new StringBuilder()
				.AppendLine("SELECT ")
				.AppendLine("   u.user_id, ")
				.AppendLine("   u.login_id, ")
				.AppendLine("   u.name, ")
				.AppendLine("   u.phone, ")
				.AppendLine("   u.user_level, ")
				.AppendLine("   u.sms_yn, ")
				.AppendLine("   u.site_id, ")
				.AppendLine("   s.site_name, ")
				.AppendLine("   u.building_id, ")
				.AppendLine("   b.building_name, ")
				.AppendLine("   u.company, ")
				.AppendLine("   u.account_approval ")
				.AppendLine("FROM ds_user u ")
				.AppendLine("LEFT JOIN ds_site s ON u.site_id = s.site_id ")
				.AppendLine("LEFT JOIN ds_building b ON u.building_id = b.building_id ")
				.AppendLine("WHERE 1=1 " + searchNormalString)
				.AppendLine("ORDER BY " + SafeOrderToken(listOrderColumn) + " " + SafeOrderToken(listOrderState) + ", u.user_id ASC ")
				.Append("OFFSET " + OFFSET_SUM.ToString() + " LIMIT " + OUT_SUM.ToString() + ";")
				.ToString();

		
		// Columns are read by index in SELECT order: 0 user_id through 11 account_approval.
		List<List<string>> newUserList = await SOLDERAQueryClient.Instance.TrySelectQuery(queryString);

		// 조건에 맞는 사용자정보 반환
		List<UserDataObject> sensorDataList = new List<UserDataObject>();
		foreach (var row in newUserList)
		{
			string strUserIDRow = row[0];
			string strLoginIDRow = row[1];
			string strSiteIDRow = row[6];

			// Rows are skipped when user_id, login_id or site_id is null. A user whose site_id is
			// null is therefore missing from the page, even though the count query includes that
			// user.
			if (strUserIDRow != null && strLoginIDRow != null && strSiteIDRow != null)
			{
				int userID = int.Parse(strUserIDRow);

				string logindID = strLoginIDRow;

				int siteID = int.Parse(strSiteIDRow);

				UserDataObject userDataObject = new UserDataObject(userID, logindID, siteID);
				userDataObject.name = row[2];
				userDataObject.phone = row[3];
				userDataObject.company = row[10];
                // Convert.ToBoolean on a string accepts only "True" or "False", ignoring case, and
                // turns null into false.
                userDataObject.account_approval = Convert.ToBoolean(row[11]);

                string user_level = row[4];
				if (!string.IsNullOrWhiteSpace(user_level))
					userDataObject.level = Convert.ToInt32(user_level);

				userDataObject.sms = Convert.ToBoolean(row[5]);
				userDataObject.site_name = row[7];
				// Convert.ToInt32 turns a null building id into 0.
				userDataObject.building = Convert.ToInt32(row[8]);
				userDataObject.building_name = row[9];

				sensorDataList.Add(userDataObject);
			}


		}

		return sensorDataList;
	}

	/// <summary>
	/// Counts the users that match the same search filter as GetUserDataListAsync, for paging. It
	/// returns -1 only if the result holds no rows.
	/// </summary>
	public async Task<int> GetUserCountAsync(string normalSearch)
	{
		// 검색 쿼리문 생성
		string searchNormalString = "";
		// ILIKE, as in the list query, so the total counts the rows that the list pages through.
		searchNormalString = searchNormalString + "AND ( login_id ILIKE '%" + EscapeLiteral(normalSearch) + "%' OR name ILIKE '%" + EscapeLiteral(normalSearch) + "%' ) ";

		// 검색 쿼리문 생성 완료

		// 사용자 수 조회 쿼리문 생성
		string queryString =
			new StringBuilder()
				.AppendLine("SELECT COUNT(*) AS \"TotalRows\" ")
				.AppendLine("FROM ( ")
				.AppendLine("   SELECT ")
				.AppendLine("       u.user_id, ")
				.AppendLine("       u.login_id, ")
				.AppendLine("       u.name, ")
				.AppendLine("       u.phone, ")
				.AppendLine("       u.user_level, ")
				.AppendLine("       u.sms_yn, ")
				.AppendLine("       u.site_id, ")
				.AppendLine("       CASE ")
				.AppendLine("           WHEN u.site_id = 0 THEN '전체구역' ")
				.AppendLine("           ELSE s.site_name ")
				.AppendLine("       END AS site_name ")
				.AppendLine("   FROM ds_user u ")
				.AppendLine("   LEFT JOIN ds_site s ON u.site_id = s.site_id ")
				.AppendLine("   WHERE 1=1 " + searchNormalString)
				.AppendLine(") AS \"UserInfo\" ")
				.Append(";")
				.ToString();

		
		List<List<string>> newUserList = await SOLDERAQueryClient.Instance.TrySelectQuery(queryString);

		int rownum = -1;

		foreach (var row in newUserList)
		{

			// COUNT(*) yields a single row, so the loop keeps that one value.
			rownum = Convert.ToInt32(row[0]);

		}

		return rownum;
	}

	/// <summary>
	/// Counts users whose login_id equals the given text exactly. The = comparison is
	/// case-sensitive, unlike the ILIKE search. A result of 0 means the id is not in use, and -1
	/// means no row came back.
	/// </summary>
	public async Task<int> GetUserIdDuplicateCountAsync(string LoginID)
	{
		

		// 현재 아이디 중복체크 쿼리문 생성
		string queryString =
			new StringBuilder()
				.AppendLine("SELECT COUNT(*) AS \"DuplicateCount\" ")
				.AppendLine("FROM ds_user ")
				.AppendLine("WHERE login_id = '" + EscapeLiteral(LoginID) + "'")
				.Append(";")
				.ToString();

		
		List<List<string>> newUserList = await SOLDERAQueryClient.Instance.TrySelectQuery(queryString);

		int rownum = -1;

		foreach (var row in newUserList)
		{

			rownum = Convert.ToInt32(row[0]);

		}

		return rownum;
	}

	/// <summary>
	/// Returns filter settings joined with location for sensors, optionally narrowed by a sensor
	/// division and by site, building or floor, and sorted by a validated column and direction.
	/// </summary>
	public async Task<List<FilterDataObject>> GetFilterSensorZoneDataListAsync(string typeDivision, string listOrderColumn, string listOrderState, SiteDataObject? searchSite, BuildingDataObject? searchBuilding, FloorDataObject? searchFloor)
	{
		// 알람 가능 센서 종류 조건 쿼리문 설정
		string typeQueryString;
		// Only these two exact labels restrict vf.type. Any other value, including null, adds no
		// type condition and so returns every sensor type.
		if (typeDivision == "복합화재")
			typeQueryString = "AND vf.type IN ('ASN-400M') ";
		else if(typeDivision == "유무선화재")
			typeQueryString = "AND vf.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L') ";
		else
			typeQueryString = "";

		// 위치 조건 쿼리문 설정
		string floorQueryString = "";
		// Each non-null location adds its own AND condition, independent of the others. Passing
		// only a floor filters by floor_id alone.
		if (searchSite != null)
			floorQueryString = floorQueryString + "AND vf.site_id = '" + searchSite.id.ToString() + "' ";
		if (searchBuilding != null)
			floorQueryString = floorQueryString + "AND vf.building_id = '" + searchBuilding.id.ToString() + "' ";
		if (searchFloor != null)
			floorQueryString = floorQueryString + "AND vf.floor_id = '" + searchFloor.id.ToString() + "' ";


		// Columns are read by index: 0 mac, 1 to 18 three groups of six filter values, then
		// location from 19. Index 20, vf.type, is selected but not read into the object.
		string queryString =
			new StringBuilder()
				.AppendLine("SELECT ")
				.AppendLine("   ft.mac, ")
				.AppendLine("   ft.filter_flame, ")
				.AppendLine("   ft.filter_flame_set_time, ")
				.AppendLine("   ft.filter_flame_set_min, ")
				.AppendLine("   ft.filter_flame_rel_time, ")
				.AppendLine("   ft.filter_flame_rel_min, ")
				.AppendLine("   ft.filter_flame_week, ")
				.AppendLine("   ft.filter_smoke, ")
				.AppendLine("   ft.filter_smoke_set_time, ")
				.AppendLine("   ft.filter_smoke_set_min, ")
				.AppendLine("   ft.filter_smoke_rel_time, ")
				.AppendLine("   ft.filter_smoke_rel_min, ")
				.AppendLine("   ft.filter_smoke_week, ")
				.AppendLine("   ft.filter_temper, ")
				.AppendLine("   ft.filter_temper_set_time, ")
				.AppendLine("   ft.filter_temper_set_min, ")
				.AppendLine("   ft.filter_temper_rel_time, ")
				.AppendLine("   ft.filter_temper_rel_min, ")
				.AppendLine("   ft.filter_temper_week, ")
				.AppendLine("   vf.name, ")
				.AppendLine("   vf.type, ")
				.AppendLine("   vf.site_id, ")
				.AppendLine("   vf.site_name, ")
				.AppendLine("   vf.building_id, ")
				.AppendLine("   vf.building_name, ")
				.AppendLine("   vf.floor_id, ")
				.AppendLine("   vf.floor_no, ")
				.AppendLine("   vf.floor_name ")
				.AppendLine("FROM ds_filter ft ")
				.AppendLine("JOIN ds_view_floor vf ON ft.mac = vf.mac ")
				.AppendLine("WHERE 1=1 " 
					+ typeQueryString 
					+ floorQueryString)
				.AppendLine("ORDER BY " + SafeOrderToken(listOrderColumn) + " " + SafeOrderToken(listOrderState))
				.Append(";")
				.ToString();

		
		// Rows are skipped only when mac is null. Every other numeric field keeps its default when
		// its value is blank.
		List<List<string>> resultList = await SOLDERAQueryClient.Instance.TrySelectQuery(queryString);

		// 조건에 맞는 sensor정보 반환
		List<FilterDataObject> newZoneList = new List<FilterDataObject>();

		foreach (var row in resultList)
		{
			string strmacRow = row[0];
			if (strmacRow != null)
			{
				uint mac = uint.Parse(strmacRow);
				FilterDataObject newData = new FilterDataObject(mac);

				// Each on/off flag goes through Convert.ToBoolean, which turns a null value into
				// false.
				newData.filter_flame = Convert.ToBoolean(row[1]);

				string filter_flame_set_time = row[2];
				if (filter_flame_set_time != null && !filter_flame_set_time.Trim().Equals(""))
					newData.filter_flame_set_time = Convert.ToByte(filter_flame_set_time);

				string filter_flame_set_min = row[3];
				if (filter_flame_set_min != null && !filter_flame_set_min.Trim().Equals(""))
					newData.filter_flame_set_min = Convert.ToByte(filter_flame_set_min);

				string filter_flame_rel_time = row[4];
				if (filter_flame_rel_time != null && !filter_flame_rel_time.Trim().Equals(""))
					newData.filter_flame_rel_time = Convert.ToByte(filter_flame_rel_time);

				string filter_flame_rel_min = row[5];
				if (filter_flame_rel_min != null && !filter_flame_rel_min.Trim().Equals(""))
					newData.filter_flame_rel_min = Convert.ToByte(filter_flame_rel_min);

				string filter_flame_week = row[6];
				if (filter_flame_week != null && !filter_flame_week.Trim().Equals(""))
					newData.filter_flame_week = Convert.ToByte(filter_flame_week);

				newData.filter_smoke = Convert.ToBoolean(row[7]);

				string filter_smoke_set_time = row[8];
				if (filter_smoke_set_time != null && !filter_smoke_set_time.Trim().Equals(""))
					newData.filter_smoke_set_time = Convert.ToByte(filter_smoke_set_time);

				string filter_smoke_set_min = row[9];
				if (filter_smoke_set_min != null && !filter_smoke_set_min.Trim().Equals(""))
					newData.filter_smoke_set_min = Convert.ToByte(filter_smoke_set_min);

				string filter_smoke_rel_time = row[10];
				if (filter_smoke_rel_time != null && !filter_smoke_rel_time.Trim().Equals(""))
					newData.filter_smoke_rel_time = Convert.ToByte(filter_smoke_rel_time);

				string filter_smoke_rel_min = row[11];
				if (filter_smoke_rel_min != null && !filter_smoke_rel_min.Trim().Equals(""))
					newData.filter_smoke_rel_min = Convert.ToByte(filter_smoke_rel_min);

				string filter_smoke_week = row[12];
				if (filter_smoke_week != null && !filter_smoke_week.Trim().Equals(""))
					newData.filter_smoke_week = Convert.ToByte(filter_smoke_week);

				newData.filter_temper = Convert.ToBoolean(row[13]);

				string filter_temper_set_time = row[14];
				if (filter_temper_set_time != null && !filter_temper_set_time.Trim().Equals(""))
					newData.filter_temper_set_time = Convert.ToByte(filter_temper_set_time);

				string filter_temper_set_min = row[15];
				if (filter_temper_set_min != null && !filter_temper_set_min.Trim().Equals(""))
					newData.filter_temper_set_min = Convert.ToByte(filter_temper_set_min);

				string filter_temper_rel_time = row[16];
				if (filter_temper_rel_time != null && !filter_temper_rel_time.Trim().Equals(""))
					newData.filter_temper_rel_time = Convert.ToByte(filter_temper_rel_time);

				string filter_temper_rel_min = row[17];
				if (filter_temper_rel_min != null && !filter_temper_rel_min.Trim().Equals(""))
					newData.filter_temper_rel_min = Convert.ToByte(filter_temper_rel_min);

				string filter_temper_week = row[18];
				if (filter_temper_week != null && !filter_temper_week.Trim().Equals(""))
					newData.filter_temper_week = Convert.ToByte(filter_temper_week);

				newData.name = row[19];

				string site_id = row[21];
				if (site_id != null && !site_id.Trim().Equals(""))
					newData.site_id = int.Parse(site_id);

				newData.site_name = row[22];

				string building_id = row[23];
				if (building_id != null && !building_id.Trim().Equals(""))
					newData.building_id = int.Parse(building_id);

				newData.building_name = row[24];

				string floor_id = row[25];
				if (floor_id != null && !floor_id.Trim().Equals(""))
					newData.floor_id = int.Parse(floor_id);

				string floor_no = row[26];
				if (floor_no != null && !floor_no.Trim().Equals(""))
					newData.floor_no = int.Parse(floor_no);

				newData.floor_name = row[27];

				newZoneList.Add(newData);
			}	
		}

		return newZoneList;

	}

	/// <summary>
	/// Doubles every single quote so the text can sit inside a '...' SQL literal. For example,
	/// "a'b" becomes "a''b", and null becomes "".
	/// </summary>
	private static string EscapeLiteral(string? value)
	{
		return value?.Replace("'", "''") ?? "";
	}

	/// <summary>
	/// Lets the value through only if it is one or more letters, digits, underscores or dots, as in
	/// "u.login_id" or "DESC". Anything else, including null or an empty string, becomes "", which
	/// leaves that spot in the ORDER BY clause empty.
	/// </summary>
	private static string SafeOrderToken(string? value)
	{
		return value != null && Regex.IsMatch(value, @"^[A-Za-z0-9_.]+$") ? value : "";
	}
}
