/*
 * Each test writes its own rows straight into the log tables (by SQL through Exec, or through the
 * insert helpers), then calls a log page's count query and its page query and checks the count,
 * the order and the per-row fields. Rows are kept apart from other tests' rows in the shared
 * database by a fresh MAC from NewMac or a random Tag in the searched name, so counts stay exact.
 * Most tests add one row dated three or more days back (or an hour ahead) and expect it left out
 * of the From..To search. With page size 1 or 2, page 1 holds the newest rows and page 2 the next,
 * which is what most tests assert.
 */
#nullable disable
using BraveTor.Connections;
using BraveTor.Models;

namespace BraveTor.Tests;

/// <summary>
/// The log-history pages' searches (LogHistoryPage → one log page → its Search_Click/SearchCommand), through the
/// count and page queries each page's load calls, against the DSDB stand-in: rows of a scope of their own, searched by
/// date and scope, paged, newest first. Each test writes the rows the backend would write.
/// </summary>
[Collection("DSDB")]
public class LogHistoryTests : QueryTestBase
{
    /// <summary>
    /// Passed where a query takes the caller. Level 1 with site 0 finds rows that belong to no
    /// site, while the level-2 users built in the tests are narrowed to their own site.
    /// </summary>
    private static readonly UserDataObject Admin = new UserDataObject(1, "admin", 0) { level = 1 };

    /// <summary>
    /// A three-row INSERT and a string of several statements are both expected to return 1 here, so
    /// the value is read as success, not as a count of affected rows.
    /// </summary>
    private static async Task Exec(string sql) => Assert.Equal(1, await SOLDERAQueryClient.Instance.TryExecuteQuery(sql));

    /// <summary>
    /// The "N" format is 32 hex digits with no hyphens, and the first 8 are kept. Putting them in
    /// names makes a substring search match only this test's rows.
    /// </summary>
    private static string Tag() => Guid.NewGuid().ToString("N")[..8];

    [Fact]
    public async Task UserLog_SearchBySiteAndId_PagesNewestFirst()
    {
        // Ids end in b, a and c so that insert order differs from name order; the results follow
        // insert time, not the id.
        string tag = "ul" + Tag();
        var (site, _, _) = await AddPlaceAsync("사용자로그 사이트");
        foreach (string id in new[] { tag + "b", tag + "a", tag + "c" })
            Assert.Equal(1, await insert.InsertUserLogAsync(new UserDataObject(0, id, site.id) { name = "김", phone = "010", level = 2 }, "10.0.0.1", "::1", "로그인"));
        // Moves the c row three days back so the date filter drops it, leaving 2 rows to count.
        await Exec($"UPDATE ds_user_log SET insert_date = NOW() - INTERVAL '3 days' WHERE login_id = '{tag}c'");
        UserDataObject siteAdmin = new UserDataObject(2, "site-admin", site.id) { level = 2 };

        // The scope comes from the user's site: a level-2 user of the rows' site counts both, and
        // one of site.id + 1 counts none.
        Assert.Equal(2, await selectLog.GetUserEditLogCountDataListAsync(1, 1, tag, From, To, "", siteAdmin));
        Assert.Equal(0, await selectLog.GetUserEditLogCountDataListAsync(1, 1, tag, From, To, "", new UserDataObject(2, "other", site.id + 1) { level = 2 }));
        var page1 = await selectLog.GetUserEditLogDataListAsync(1, 1, tag, From, To, "", 1, " ", siteAdmin);
        var page2 = await selectLog.GetUserEditLogDataListAsync(2, 1, tag, From, To, "", 1, " ", siteAdmin);
        // Count is a running number across pages, (page − 1) × size + position. Here a, inserted
        // after b, is newest and gets 1 on page 1, and b gets 2 on page 2.
        Assert.Equal((tag + "a", 1u, "10.0.0.1"), (Assert.Single(page1).login_id, page1[0].Count, page1[0].ipv4));
        Assert.Equal((tag + "b", 2u), (Assert.Single(page2).login_id, page2[0].Count));

    }

    [Fact]
    public async Task DrillLog_SearchByNameAndDate_ListsItsSafeAndUnsafeWorkers()
    {
        // All three drills get the same insert_date from NOW(), and only the -old drill's start
        // falls five days back, outside the date range.
        string name = "훈련" + Tag();
        await Exec("INSERT INTO ds_log_emer_training (training_name, note, start_time, end_time, end_yn, insert_date, insert_user, safety_cnt, not_safety_cnt, safety_percent) VALUES " +
                   $"('{name}-1', '메모', NOW() - INTERVAL '2 hours', NOW() - INTERVAL '1 hours', 'Y', NOW(), 'tester', 1, 1, 50), " +
                   $"('{name}-2', '', NOW() - INTERVAL '30 minutes', NULL, 'N', NOW(), 'tester', 0, 0, 100), " +
                   $"('{name}-old', '', NOW() - INTERVAL '5 days', NOW() - INTERVAL '5 days', 'Y', NOW(), 'tester', 0, 0, 100)");

        // This query takes its dates as yyyy-MM-dd strings, not as DateTime values like the other
        // log queries.
        Assert.Equal(2, await select.GetEvacuationTrainingLogCountDataListAsync(1, 1, name, From.ToString("yyyy-MM-dd"), To.ToString("yyyy-MM-dd"), "", Admin));
        var page1 = await select.GetEvacuationTrainingLogDataListAsync(1, 1, name, From.ToString("yyyy-MM-dd"), To.ToString("yyyy-MM-dd"), "", 1, "", Admin);
        var page2 = await select.GetEvacuationTrainingLogDataListAsync(2, 1, name, From.ToString("yyyy-MM-dd"), To.ToString("yyyy-MM-dd"), "", 1, "", Admin);
        EvacuationTrainingDataObject drill = Assert.Single(page1);
        // Duration is end minus start: 2 hours ago to 1 hour ago gives "01:00:00". Drill -2 has no
        // end_time, so its Duration is empty.
        Assert.Equal((name + "-1", "01:00:00", 50, "메모"), (drill.TrainingName, drill.Duration, drill.SafetyPercent, drill.Note));
        Assert.Equal((name + "-2", "", 2), (Assert.Single(page2).TrainingName, page2[0].Duration, page2[0].SequenceNum));

        // One unit row per worker. area_safe_zone 'Y' marks the evacuated worker and 'N' the one
        // still in the work area.
        await Exec("INSERT INTO ds_log_emer_training_unit (training_id, tag_mac, worker_name, worker_phone, worker_type, accel, inout, site_id, site_name, building_id, building_name, floor_id, floor_name, area_id, area_name, area_safe_zone) VALUES " +
                   $"({drill.Log_id}, 2002, '대피자', '010-1', '직원', 1, 'IN', 1, 'S', 1, 'B', 1, 'F', 1, '안전구역', 'Y'), " +
                   $"({drill.Log_id}, 2001, '미대피자', '010-2', '방문자', 0, 'IN', 1, 'S', 1, 'B', 1, 'F', 2, '작업구역', 'N')");
        // "All" returns both workers. "Safety" and "NotSafety" then split them by area_safe_zone,
        // which is read as a bool.
        Assert.Equal(new[] { "미대피자", "대피자" }, (await select.GetTagUserTrainingLogDataListAsync(drill.Log_id, "All")).Select(w => w.MappingWorker));
        TagUserListDataObject safe = Assert.Single(await select.GetTagUserTrainingLogDataListAsync(drill.Log_id, "Safety"));
        Assert.Equal(("대피자", true, "안전구역"), (safe.MappingWorker, safe.area_safe_zone, safe.area_name));
        Assert.Equal("미대피자", Assert.Single(await select.GetTagUserTrainingLogDataListAsync(drill.Log_id, "NotSafety")).MappingWorker);
    }

    [Fact]
    public async Task MultiFireLog_SuggestionSearchesTheSensor_AlarmOnlyAndPages()
    {
        // A fresh MAC, so the count below sees only these four readings.
        uint mac = NewMac();
        var (site, _, floor) = await AddPlaceAsync("복합 로그 사이트");
        await AddSensorAsync(mac, "ASN-400M", "복합 감지기", site, floor);
        // The readings are 3, 2 and 1 minutes old, plus one 4 days old outside the range. Only the
        // 2-minute reading carries an alarm (code 4, status 1).
        await Exec("INSERT INTO ds_log_asn (mac, gwmac, recv_date, flame, smoke, temper, bat, rssi, code, status) VALUES " +
                   $"({mac}, 7, NOW() - INTERVAL '3 minutes', 0, 0, 21, 90, 50, 0, 0), ({mac}, 7, NOW() - INTERVAL '2 minutes', 1, 0, 40, 90, 50, 4, 1), " +
                   $"({mac}, 7, NOW() - INTERVAL '1 minutes', 0, 0, 22, 89, 50, 0, 0), ({mac}, 7, NOW() - INTERVAL '4 days', 0, 0, 20, 90, 50, 0, 0)");

        // Search_Click turns the picked suggestion "name(mac)" into the MAC it searches.
        DeviceListDataObject suggestion = Assert.Single(await select.GetFireSensorSuggestionsAsync(site, null, null, 1));
        Assert.Equal($"복합 감지기({mac})", suggestion.SuggestionDevice);
        // The suggestion's MAC, as a string, is the search text for the count and page queries
        // below.
        string search = suggestion.DeviceMac.ToString();

        // The argument before the scope turns on alarm-only: false counts all 3 recent readings
        // and true counts only the status-1 one.
        Assert.Equal(3, await selectLog.GetASNLogDataAsyncCnt(1, 2, search, From, To, "", false, site, null, null));
        Assert.Equal(1, await selectLog.GetASNLogDataAsyncCnt(1, 2, search, From, To, "", true, site, null, null));
        // With page size 2, page 1 holds the 1- and 2-minute readings (22, 40) and page 2 the
        // 3-minute one (21). Narrowing by the sensor's floor instead of nothing keeps the same
        // rows.
        var page1 = await selectLog.GetASNLogDataAsync(1, 2, search, From, To, "", 1, false, " ", site, null, floor);
        var page2 = await selectLog.GetASNLogDataAsync(2, 2, search, From, To, "", 1, false, " ", site, null, floor);
        Assert.Equal(new[] { 22, 40 }, page1.Select(log => log.temper));
        Assert.Equal(21, Assert.Single(page2).temper);
        Assert.Equal(("복합 감지기", (byte)1), (page1[1].device_name, page1[1].status));
        // A search by device name finds the sensor too. With alarm-only on, it leaves the single
        // 40-degree reading.
        Assert.Equal(40, Assert.Single(await selectLog.GetASNLogDataAsync(1, 30, "복합 감지기", From, To, "", 1, true, " ", site, null, null)).temper);
    }

    [Fact]
    public async Task HybridFireLog_SearchByFloor_PagesNewestFirst()
    {
        uint mac = NewMac();
        var (site, building, floor) = await AddPlaceAsync("유무선 로그 사이트");
        await AddSensorAsync(mac, "LSN-404L", "유무선 감지기", site, floor);
        await Exec("INSERT INTO ds_log_lsn (mac, gwmac, recv_date, smoke, temper, bat, rssi, code, status, lsnl_24v_status, lsnl_24v_value) VALUES " +
                   $"({mac}, 8, NOW() - INTERVAL '2 minutes', 0, 23, 90, 40, 0, 0, 1, 24.1), ({mac}, 8, NOW() - INTERVAL '1 minutes', 1, 24, 90, 40, 1, 1, 0, 23.9), " +
                   $"({mac}, 8, NOW() - INTERVAL '3 days', 0, 20, 90, 40, 0, 0, 1, 24.0)");

        // An empty search with site, building and floor given counts the sensor's two recent
        // readings; the 3-day-old one falls outside.
        Assert.Equal(2, await selectLog.GetLSNLogDataAsyncCnt(1, 1, "", From, To, "", false, site, building, floor));
        var page1 = await selectLog.GetLSNLogDataAsync(1, 1, "", From, To, "", 1, false, " ", site, building, floor);
        var page2 = await selectLog.GetLSNLogDataAsync(2, 1, "", From, To, "", 1, false, " ", site, building, floor);
        // Page 1 holds the 1-minute reading with temperature 24. Type and device name come from
        // the sensor row that AddSensorAsync wrote, not from the log.
        Assert.Equal((mac, 24, "LSN-404L", "유무선 감지기"), (Assert.Single(page1).mac, page1[0].temper, page1[0].type, page1[0].device_name));
        Assert.Equal(23, Assert.Single(page2).temper);
    }

    [Fact]
    public async Task AlarmConfirmLog_CountsTheAlarmsOfItsFamilyPlaceAndDates()
    {
        // Two sensors on one floor: an ASN-400M and an LSN-405L, so the family argument can tell
        // them apart.
        uint mac = NewMac(), hybrid = NewMac();
        var (site, _, floor) = await AddPlaceAsync("확인 로그 사이트");
        await AddSensorAsync(mac, "ASN-400M", "확인 감지기", site, floor);
        await AddSensorAsync(hybrid, "LSN-405L", "유무선", site, floor);
        await Exec("INSERT INTO ds_alarm (mac, code, start_date, confirm_date, confirm_id, message) VALUES " +
                   $"({mac}, 4, NOW() - INTERVAL '10 minutes', NOW() - INTERVAL '9 minutes', 1, '오작동'), ({mac}, 1, NOW() - INTERVAL '5 minutes', NULL, 0, ''), " +
                   $"({hybrid}, 1, NOW() - INTERVAL '4 minutes', NULL, 0, ''), ({mac}, 1, NOW() - INTERVAL '5 days', NULL, 0, '')");

        // The rows' AlarmJoinDataObject builds WPF commands, so only the count that sets the pager is read here.
        Assert.Equal(2, await selectLog.GetAlarmConfirmLogCountAsync(1, 1, "", From, To, "", 1, site, null, null));
        // A device-name search scoped by floor alone still counts the ASN sensor's two recent
        // alarms.
        Assert.Equal(2, await selectLog.GetAlarmConfirmLogCountAsync(1, 1, "확인 감지기", From, To, "", 1, null, null, floor));
        // Family 2 counts only the LSN-405L's one alarm, while family 1 above counted the ASN's
        // two, skipping its 5-day-old alarm.
        Assert.Equal(1, await selectLog.GetAlarmConfirmLogCountAsync(1, 1, "", From, To, "", 2, site, null, null));
    }

    [Fact]
    public async Task PendingLog_SearchByMac_ShowsHowLongTheSensorWasLost()
    {
        uint mac = NewMac();
        var (site, _, floor) = await AddPlaceAsync("수신실패 사이트");
        await AddSensorAsync(mac, "ASN-400M", "끊긴 감지기", site, floor);
        await Exec("INSERT INTO ds_log_drop (mac, start_date, finish_date) VALUES " +
                   $"({mac}, NOW() - INTERVAL '2 hours', NOW() - INTERVAL '100 minutes'), ({mac}, NOW() - INTERVAL '10 minutes', NULL), ({mac}, NOW() - INTERVAL '6 days', NOW() - INTERVAL '6 days')");

        // Both recent drops count in family 1. Family 2 gives 0, as the sensor is an ASN-400M.
        Assert.Equal(2, await selectLog.GetPendingLogDataAsyncCnt(1, 1, mac.ToString(), From, To, "", 1, site, null, null));
        Assert.Equal(0, await selectLog.GetPendingLogDataAsyncCnt(1, 1, mac.ToString(), From, To, "", 2, site, null, null));
        var page1 = await selectLog.GetPendingLogDataAsync(1, 1, mac.ToString(), From, To, "", 1, 1, " ", site, null, null);
        var page2 = await selectLog.GetPendingLogDataAsync(2, 1, mac.ToString(), From, To, "", 1, 1, " ", site, null, null);
        // The open drop (no finish_date) is newest and shows an empty r_time. The closed one ran
        // from 120 to 100 minutes ago, which gives "00:20:00" on page 2.
        Assert.Equal(("", "끊긴 감지기"), (Assert.Single(page1).r_time, page1[0].device_name));
        Assert.Equal("00:20:00", Assert.Single(page2).r_time);
    }

    [Fact]
    public async Task ScheduleLog_ListOfItsFamily_PagesNewestFirst()
    {
        uint mac = NewMac();
        var (site, _, floor) = await AddPlaceAsync("스케줄 로그 사이트");
        await AddSensorAsync(mac, "ASN-400M", "스케줄 감지기", site, floor);
        // The third row, type 2, is the newest of all, yet it is not expected in the list below.
        await Exec("INSERT INTO ds_schedule_log (mac, insert_date, type, flame_time, flame_day_of_week, code, login_id, note) VALUES " +
                   $"({mac}, NOW() - INTERVAL '2 minutes', 1, '22:00~06:00', 127, 1, 'tester', '추가'), ({mac}, NOW() - INTERVAL '1 minutes', 1, '', 0, 3, 'tester', '삭제'), " +
                   $"({mac}, NOW(), 2, '', 0, 1, 'tester', '다른 종류')");

        var page1 = await selectLog.GetScheduleLogDataAsync(1, 1, "", From, To, "", 1, 1, " ", site, null, null);
        var page2 = await selectLog.GetScheduleLogDataAsync(2, 1, "", From, To, "", 1, 1, " ", site, null, null);
        // Only the two type-1 rows are listed, newest first: 삭제 (1 minute ago) on page 1 and 추가 on
        // page 2.
        Assert.Equal("삭제", Assert.Single(page1).note);
        ScheduleLogDataObject added = Assert.Single(page2);
        // flame_time and the day-of-week mask 127 come back as stored, and the device name is
        // joined in from the sensor.
        Assert.Equal(("추가", "22:00~06:00", (byte)127, "스케줄 감지기"), (added.note, added.flame_time, added.flame_day_of_week, added.device_name));
    }

    [Fact]
    public async Task ControlLog_PagesNewestFirst_NumbersRowsByPageSize()
    {
        uint mac = NewMac();
        var (site, _, floor) = await AddPlaceAsync("제어 로그 사이트");
        await AddSensorAsync(mac, "ASN-400M", "제어 감지기", site, floor);
        // Three control logs, written in the order 10, 20, 30, with the same mask and values
        // except smoke.
        foreach (int smoke in new[] { 10, 20, 30 })
            Assert.Equal(1, await insert.InsertControlLogAsync(mac, 0b10101, 1, 2, smoke, 60, 10, "tester", "점검"));

        Assert.Equal(3, await selectLog.GetControlLogDataAsyncCnt(1, 2, "", From, To, "", site, null, null));
        var page1 = await selectLog.GetControlLogDataAsync(1, 2, "", From, To, "", 1, " ", site, null, null);
        var page2 = await selectLog.GetControlLogDataAsync(2, 2, "", From, To, "", 1, " ", site, null, null);
        // Page size 2: the two last-written logs, 30 and 20, fill page 1.
        Assert.Equal(new byte[] { 30, 20 }, page1.Select(log => log.req_smoke_value));
        ControlLogDataObject first = Assert.Single(page2);
        // The oldest log lands alone on page 2 and is numbered 3, so no runs across pages as (2 −
        // 1) × 2 + 1.
        Assert.Equal((3u, (byte)10, 1, "점검", "제어 감지기"), (first.no, first.req_smoke_value, first.control_status, first.cause, first.device_name));
        // The mask 0b10101 passed at insert comes back as smoke, flame and buzzer set and
        // temperature clear.
        Assert.Equal((true, false, true, true), (first.req_SenUseSmokeBitFlag, first.req_SenUseTemperatureBitFlag, first.req_SenUseFlameBitFlag, first.req_SenUseBuzzerBitFlag));
    }

    [Fact]
    public async Task TagLog_SearchByMacAndDate_PagesNewestFirst()
    {
        // The tag table takes the MAC as an int, so the fresh uint is cast.
        int tagMac = (int)NewMac();
        await Exec("INSERT INTO ds_log_tag (mac, gwmac, insert_date, lf_id, temper, seq_current, ch, grp, rssi, tag_type, bat, accel) VALUES " +
                   $"({tagMac}, 5, NOW() - INTERVAL '2 minutes', 3, 30, 100, 1, 2, 60, 1, 80, 0), ({tagMac}, 5, NOW() - INTERVAL '1 minutes', 3, 31, 101, 1, 2, 60, 1, 79, 1), " +
                   $"({tagMac}, 5, NOW() - INTERVAL '3 days', 3, 29, 99, 1, 2, 60, 1, 81, 0)");

        Assert.Equal(2, await selectLog.GetTagNormalLogCountDataListAsync(1, 1, tagMac.ToString(), From, To, "", Admin));
        var page1 = await selectLog.GetTagNormalLogDataListAsync(1, 1, tagMac.ToString(), From, To, "", 1, " ", Admin);
        var page2 = await selectLog.GetTagNormalLogDataListAsync(2, 1, tagMac.ToString(), From, To, "", 1, " ", Admin);
        // seq is read from seq_current. The 1-minute row, 101, is on page 1 and the 2-minute row,
        // 100, on page 2.
        Assert.Equal((101, 1, 79), (Assert.Single(page1).seq, page1[0].accel, page1[0].bat));
        Assert.Equal(100, Assert.Single(page2).seq);
    }

    [Fact]
    public async Task TagMessageLog_SearchByText_TellsSingleFromGroupSends()
    {
        string text = "메시지" + Tag();
        await Exec("INSERT INTO ds_log_tag_message (mac, gwmac, msg_id, message, time, insert_date) VALUES " +
                   $"(11, 0, 1, '{text} 대피', 10, NOW() - INTERVAL '2 minutes'), (0, 5, 2, '{text} 복귀', 20, NOW() - INTERVAL '1 minutes'), (11, 0, 3, '{text} 옛날', 5, NOW() - INTERVAL '3 days')");

        Assert.Equal(2, await selectLog.GetTagMessageLogCountDataListAsync(1, 1, text, From, To, "", Admin));
        var page1 = await selectLog.GetTagMessageLogDataListAsync(1, 1, text, From, To, "", 1, " ", Admin);
        var page2 = await selectLog.GetTagMessageLogDataListAsync(2, 1, text, From, To, "", 1, " ", Admin);
        // The type comes from the addresses: the row with mac 0 and gateway 5 shows 단체전송, and the
        // row with mac 11 and gateway 0 shows 개별전송.
        Assert.Equal(($"{text} 복귀", "단체전송"), (Assert.Single(page1).message, page1[0].msg_type));
        Assert.Equal(($"{text} 대피", "개별전송"), (Assert.Single(page2).message, page2[0].msg_type));
    }

    [Fact]
    public async Task TagAlarmLog_SearchByWorkerName_PagesNewestFirst()
    {
        string worker = "작업자" + Tag();
        await Exec("INSERT INTO ds_tag_alarm (mac, gwmac, code, start_date, confirm_date, user_name, user_type, contents, confirm_user) VALUES " +
                   $"(21, 5, 1, NOW() - INTERVAL '2 minutes', NOW() - INTERVAL '1 minutes', '{worker}', '직원', '훈련', '관리자'), " +
                   $"(21, 5, 2, NOW() - INTERVAL '1 minutes', NULL, '{worker}', '직원', '', ''), (21, 5, 1, NOW() - INTERVAL '3 days', NULL, '{worker}', '직원', '', '')");

        Assert.Equal(2, await selectLog.GetTagAlarmLogCountDataListAsync(1, 1, worker, From, To, "", Admin));
        var page1 = await selectLog.GetTagAlarmLogDataListAsync(1, 1, worker, From, To, "", 1, " ", Admin);
        var page2 = await selectLog.GetTagAlarmLogDataListAsync(2, 1, worker, From, To, "", 1, " ", Admin);
        // The newer, unconfirmed alarm (code 2) is on page 1.
        Assert.Equal(2, Assert.Single(page1).code);
        TagAlarmLogDataObject confirmed = Assert.Single(page2);
        // The confirmed alarm shows confirm_cause from the contents column and no 2, its running
        // number on page 2.
        Assert.Equal((worker, "직원", "관리자", "훈련", 2), (confirmed.worker_name, confirmed.worker_type, confirmed.confirm_user, confirmed.confirm_cause, confirmed.no));
    }

    [Fact]
    public async Task EnterLog_SearchByWorkerName_ShowsTheTagsWorker_SortsByDepartment_KeepsASiteManagersSite()
    {
        // Three fresh MACs: the employee's tag, the visitor's tag and a gateway that stands on the
        // new site's floor.
        int tagMac = (int)NewMac(), visitorMac = (int)NewMac(), gatewayMac = (int)NewMac();
        string worker = "출입자" + Tag();
        var (site, building, floor) = await AddPlaceAsync("출입로그 사이트");
        // Adds an area named 정문 on the floor. Its id is then read back with GetRecentAdded_AreaID
        // as the gateway's mapped area, so the insert must come first.
        Assert.Equal(1, await insert.AddDataAsyncRet(new AreaDataObject(site.id, building.id, floor.id, 1) { name = "정문" }));
        // The visitor's name holds the worker's name plus 님, so a name search matches both people.
        // Only the visitor's entry is located at the site's gateway; the tag's entries have
        // location 0 and gateway 5.
        await Exec($"INSERT INTO ds_tag_gateway (mac, name, type, floor_id, mapping_area_id, gate_yn) VALUES ({gatewayMac}, 'AP', 'AP', {floor.id}, {await select.GetRecentAdded_AreaID()}, 'Y'); " +
                   $"INSERT INTO ds_employee (name, phone, section, department, mapping_yn, mapping_tag) VALUES ('{worker}', '010', '직원', '안전팀', 'Y', {tagMac}); " +
                   $"INSERT INTO ds_visitor (name, phone, section, visit_dept, mapping_yn, mapping_tag) VALUES ('{worker}님', '010', '방문자', '가팀', 'Y', {visitorMac}); " +
                   "INSERT INTO ds_log_tag_enter (mac, gwmac, lf_id, location_mac, insert_date) VALUES " +
                   $"({tagMac}, 5, 1, 0, NOW() - INTERVAL '2 minutes'), ({visitorMac}, {gatewayMac}, 4, {gatewayMac}, NOW() - INTERVAL '3 minutes'), " +
                   $"({tagMac}, 5, 2, 0, NOW() - INTERVAL '1 minutes'), ({tagMac}, 5, 3, 0, NOW() - INTERVAL '4 days')");

        // The two recent tag entries plus the visitor's entry give 3; the 4-day-old entry falls
        // outside.
        Assert.Equal(3, await selectLog.GetTagEnterLogCountDataListAsync(1, 1, worker, From, To, "", Admin));
        var page1 = await selectLog.GetTagEnterLogDataListAsync(1, 1, worker, From, To, "", 1, " ", Admin);
        var page2 = await selectLog.GetTagEnterLogDataListAsync(2, 1, tagMac.ToString(), From, To, "", 1, " ", Admin);
        // Page 1 is the newest entry, lf 2, with the employee's name. mapping_user_dept shows the
        // section column's 직원.
        Assert.Equal((2, worker, "직원", tagMac), (Assert.Single(page1).lf_id, page1[0].mapping_user_name, page1[0].mapping_user_dept, page1[0].mac));
        // Searched by the tag's MAC instead, page 2 is that tag's older entry, lf 1.
        Assert.Equal(1, Assert.Single(page2).lf_id);
        // The 부서 header (EnterLogPageViewModel_Tag.ColumnHeader_Click case 2) both ways.
        Assert.Equal(new[] { 4, 2, 1 }, (await selectLog.GetTagEnterLogDataListAsync(1, 10, worker, From, To, "", 1, " department asc, ", Admin)).Select(log => log.lf_id));
        Assert.Equal(new[] { 2, 1, 4 }, (await selectLog.GetTagEnterLogDataListAsync(1, 10, worker, From, To, "", 1, " department desc, ", Admin)).Select(log => log.lf_id));
        // A site manager's list holds its site's entries only, as its count does.
        UserDataObject siteAdmin = new UserDataObject(2, "site-admin", site.id) { level = 2 };
        // Of the three entries, only the visitor's is tied to the site, through the gateway's
        // floor, so both the count and the list hold lf 4.
        Assert.Equal(1, await selectLog.GetTagEnterLogCountDataListAsync(1, 10, worker, From, To, "", siteAdmin));
        var scoped = await selectLog.GetTagEnterLogDataListAsync(1, 10, worker, From, To, "", 1, " ", siteAdmin);
        Assert.Equal((4, "정문"), (Assert.Single(scoped).lf_id, scoped[0].location_area_name));
    }

    [Fact]
    public async Task VisitorLog_SearchByNameOrVehicle_PagesNewestFirst()
    {
        string visitor = "방문자" + Tag();
        await Exec("INSERT INTO ds_log_tag_visitor (name, phone, company_name, visit_gate, guard, visit_purpose, vehicle_kind, vehicle_number, phone_sticker, visit_ppe_pay, visit_ppe_rtr, in_time, out_time) VALUES " +
                   $"('{visitor}', '010', '협력사', '1', '경비', '납품', '트럭', '12가3456', 'Y', 'Y', 'N', NOW() - INTERVAL '2 hours', NOW() - INTERVAL '1 hours'), " +
                   $"('{visitor}', '010', '협력사', '2', '경비', '점검', '', '', 'N', 'N', 'N', NOW() - INTERVAL '10 minutes', NULL), " +
                   $"('{visitor}', '010', '협력사', '1', '경비', '납품', '', '', 'N', 'N', 'N', NOW() - INTERVAL '5 days', NULL)");

        // The 5-day-old visit falls outside by in_time, leaving 2.
        Assert.Equal(2, await selectLog.GetTagVisitorLogCountDataListAsync(1, 1, visitor, From, To, "", Admin));
        var page1 = await selectLog.GetTagVisitorLogDataListAsync(1, 1, visitor, From, To, "", 1, " ", Admin);
        var page2 = await selectLog.GetTagVisitorLogDataListAsync(2, 1, visitor, From, To, "", 1, " ", Admin);
        // The newer visit has no out_time and shows an empty OutTime.
        Assert.Equal(("점검", ""), (Assert.Single(page1).VisitPurpose, page1[0].OutTime));
        VisitorDataObject delivery = Assert.Single(page2);
        // The 'Y', 'Y', 'N' flags come back as true, true, false.
        Assert.Equal(("12가3456", true, true, false), (delivery.VehicleNumber, delivery.Phone_sticker_y, delivery.Visit_ppe_pay_y, delivery.Visit_ppe_rtr_y));
    }

    [Fact]
    public async Task AdditionLog_SearchByStatusUpToTheSearchTime_PagesBySortColumn()
    {
        uint mac = NewMac();
        var (site, _, floor) = await AddPlaceAsync("부가 로그 사이트");
        // The ASN-403 is placed by floor_id only, yet the site-scoped queries below find it.
        Assert.Equal(1, await insert.InsertAdditionSensorDataAsync(new SOLDERAAdditionDeviceDataObject(mac, "ASN-403", "") { name = "부가 장치", floor_id = floor.id }));
        // Two status-0 readings (3 and 1 minutes old), one status-1 reading, and one status-0
        // reading an hour ahead that must fall after the search time.
        await Exec("INSERT INTO ds_log_asn403 (mac, gwmac, recv_date, code, status, bat, rssi, temper_value) VALUES " +
                   $"({mac}, 9, NOW() - INTERVAL '3 minutes', 0, 0, 90, 50, 25), ({mac}, 9, NOW() - INTERVAL '2 minutes', 1, 1, 90, 50, 70), " +
                   $"({mac}, 9, NOW() - INTERVAL '1 minutes', 0, 0, 90, 50, 26), ({mac}, 9, NOW() + INTERVAL '1 hours', 0, 0, 90, 50, 99)");
        // The client takes the search time from its own clock, which on a site runs with the database's.
        List<string> clock = (await SOLDERAQueryClient.Instance.TrySelectQuery("SELECT to_char(NOW(), 'YYYY-MM-DD'), to_char(NOW(), 'HH24:MI:SS')"))[0];
        // The end of the search is today's date and time as the database sees them, so the future
        // row is cut off whatever the test machine's clock says.
        string from = From.ToString("yyyy-MM-dd"), today = clock[0], now = clock[1];

        // The first argument is the status: 0 counts the two past status-0 readings and leaves out
        // the future one.
        Assert.Equal(2, await selectLog.GetAdditionDeviceLogCountAsync(0, mac.ToString(), from, today, today, now, site, null, null));
        // Status 1 with a device-name search counts the single alarm reading.
        Assert.Equal(1, await selectLog.GetAdditionDeviceLogCountAsync(1, "부가 장치", from, today, today, now, site, null, null));
        // Sorted by a.recv_date DESC, the status-0 list gives 26 (1 minute ago) and then 25.
        var listed = await selectLog.GetAdditionDeviceLogListAsync(1, "a.recv_date", "DESC", 0, mac.ToString(), from, today, today, now, site, null, floor);
        Assert.Equal(new[] { 26, 25 }, listed.Select(log => log.temper_value));
        Assert.Equal("부가 장치", listed[0].device_name);
    }
}
