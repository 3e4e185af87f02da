/*
 * Exercises the monitoring screens' queries against a live database. Each test makes a place of
 * its own with QueryTestBase's helpers, writes the backend's rows (states, alarms, logs, tags) as
 * raw SQL through Seed and the client's own rows through insert, update and delete. It then reads
 * them back with the select calls the view models use and compares several fields at once as
 * tuples. Eventually covers the position setters, whose writes cannot be awaited. Unique names
 * keep this run's sites apart from rows left by earlier runs on the same database.
 */
#nullable disable
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.FFmpeg;
using BraveTor.Models;

namespace BraveTor.Tests;

/// <summary>
/// The real-time monitoring jobs (site list, map levels, icons, quick menu, detail windows) through the queries their
/// view models call, against the DSDB proxy stand-in. Each test works under a site of its own.
/// </summary>
[Collection("DSDB")]
public class MonitoringTests : QueryTestBase
{
    /// <summary>
    /// A site name is then told apart from older test sites with the same base name.
    /// </summary>
    private static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N")[..8];

    /// <summary>Rows the backend writes (states, logs, alarms, tags) that the client only reads.</summary>
    private static async Task Seed(string sql) => Assert.True(await SOLDERAQueryClient.Instance.TryExecuteQuery(sql) >= 1, sql);

    /// <summary>The icon drag saves positions with async void queries, so their result is awaited by reading.</summary>
    private static async Task<T> Eventually<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        // The first read comes before any delay, so a write that has already landed costs no wait.
        T value = await read();
        // At most 50 further reads, 100 ms apart (about 5 s). If done never holds, the last value
        // is still returned, so the caller's assert fails on the stale value instead of a timeout
        // being thrown.
        for (int i = 0; i < 50 && !done(value); i++)
        {
            await Task.Delay(100);
            value = await read();
        }
        return value;
    }

    // SitePageViewModel_Total's cards (SiteDeviceDataInit) and the map a click on a card loads (site.uri).
    [Fact]
    public async Task SiteList_CountsDevicesByFamilyAndState_AndGivesTheMapUri()
    {
        string name = Unique("현황");
        var (site, _, floor) = await AddPlaceAsync(name);
        // Two 4-in-1 sensors, one hybrid and one add-on, so each family's counts on the card can
        // be checked on their own.
        uint normal = NewMac(), dropped = NewMac(), alarm = NewMac(), addOn = NewMac();
        await AddSensorAsync(normal, "ASN-400M", "정상", site, floor);
        await AddSensorAsync(dropped, "ASN-400M", "드롭", site, floor);
        await AddSensorAsync(alarm, "LSN-405L", "알람", site, floor);
        Assert.Equal(1, await insert.InsertAdditionSensorDataAsync(new SOLDERAAdditionDeviceDataObject(addOn, "ASN-403", "") { name = "열선", floor_id = floor.id }));
        // Only this sensor is set to a normal state. The cards below expect the untouched ASN-400M
        // to count as dropped, so a freshly added sensor is not normal until it is set.
        Assert.Equal(1, await update.SetSensorDataAsyncRet(normal));
        // The hybrid sensor is put into alarm with status 1; the cards expect it under the hybrid
        // alarm count.
        await Seed($"UPDATE ds_sensor SET status = 1 WHERE mac = {alarm};");
        // The map is saved as a base address and a file name; the card's uri is expected to be the
        // two joined.
        Assert.Equal(1, await update.SetMapDataAsyncRet(new SiteDataObject(site.id) { name = name, str_uri = "http://127.0.0.1/map/", file_name = "site.png" }));

        // The site is picked by id because GetSiteStatusDataListAsync returns every site in the
        // database, including those of other tests.
        SiteDataObject card = Assert.Single(await select.GetSiteStatusDataListAsync(), s => s.id == site.id);
        Assert.Equal((name, new Uri("http://127.0.0.1/map/site.png")), (card.name, card.uri));
        // Worked counts for the 4-in-1 family: two added, one set normal, one left dropped, none
        // in alarm, giving (2, 1, 1, 0).
        Assert.Equal((2, 1, 1, 0), (card.oblalix_4in1_total, card.oblalix_4in1_normal, card.oblalix_4in1_drop, card.oblalix_4in1_alarm));
        Assert.Equal((1, 0, 0, 1), (card.oblalix_hybrid_total, card.oblalix_hybrid_normal, card.oblalix_hybrid_drop, card.oblalix_hybrid_alarm));
        // The add-on has never reported, so it counts as dropped.
        Assert.Equal((1, 1), (card.asn403_total, card.asn403_drop));
    }

    // setNode draws the areas of the level shown (GetTagAreaInfoDataListAsync), a click on one goes a level
    // down with its ids and map uris; on a floor getFloorNode places the nodes and marks the unconfirmed alarms.
    [Fact]
    public async Task Map_EachLevelListsTheNextOne_TheFloorListsItsNodesAndOpenAlarms()
    {
        var (site, building, floor) = await AddPlaceAsync(Unique("지도"));
        Assert.Equal(1, await insert.AddDataAsyncRet(new AreaDataObject(site.id, building.id, floor.id, 0) { name = "A구역" }));
        int areaId = await select.GetRecentAdded_AreaID();
        uint sensor = NewMac(), gateway = NewMac();
        await AddSensorAsync(sensor, "ASN-400M", "감지기", site, floor);
        Assert.Equal(1, await insert.InsertFireGatewayDataAsync(new SOLDERAGatewayDataObject(gateway, "AGW-400M", "") { name = "게이트웨이", site_id = site.id, floor_id = floor.id }));
        // Two alarms on one sensor: an open code 4 alarm and a code 1 alarm dated a day earlier
        // and then confirmed. Only the open one may mark the sensor on the floor map.
        await Seed($"UPDATE ds_sensor SET status = 1 WHERE mac = {sensor}; " +
                   $"INSERT INTO ds_alarm (mac, code, start_date) VALUES ({sensor}, 4, NOW()), ({sensor}, 1, NOW() - INTERVAL '1 day');" +
                   $"UPDATE ds_alarm SET confirm_date = NOW() WHERE mac = {sensor} AND code = 1;");

        // Asked at site level, the query returns the site's buildings, each with its fire alarm
        // count.
        TagAreaDataObject onSite = Assert.Single(await select.GetTagAreaInfoDataListAsync(site.id, AreaLevel.Site));
        // The count is 1 although the sensor has two alarm rows.
        Assert.Equal((building.id, AreaLevel.Building, "A동", 1), (onSite.id, onSite.level, onSite.name, onSite.fire_alarm_num));
        // At building level the query returns floors, carrying the floor's icon size (100 when
        // never set) and its map uri.
        TagAreaDataObject inBuilding = Assert.Single(await select.GetTagAreaInfoDataListAsync(building.id, AreaLevel.Building));
        Assert.Equal((floor.id, AreaLevel.Floor, site.id, 100, 1), (inBuilding.floor_id, inBuilding.level, inBuilding.site_id, inBuilding.floor_icon_size, inBuilding.fire_alarm_num));
        Assert.Equal(new Uri("http://127.0.0.1/map/3f.png"), inBuilding.floor_uri);
        // At floor level it returns the floor's areas, here the single area added above.
        TagAreaDataObject onFloor = Assert.Single(await select.GetTagAreaInfoDataListAsync(floor.id, AreaLevel.Floor));
        Assert.Equal((areaId, "A구역", AreaLevel.Area), (onFloor.id, onFloor.name, onFloor.level));

        SOLDERASensorDataObject node = Assert.Single(await select.GetASNSensorDataListAsync(floor.id));
        // An unmoved sensor is expected at x 100.
        Assert.Equal((sensor, 100.0, "감지기"), (node.mac, node.x_pos, node.name));
        Assert.Equal(gateway, Assert.Single(await select.GetASNGatewayDataListAsync(floor.id)).mac);
        // Only the open code 4 alarm is in the dictionary; the confirmed code 1 alarm is left out.
        Assert.Equal(new Dictionary<uint, byte> { [sensor] = 4 }, await select.GetAlarmMacDicAsync(floor.id));
        Assert.Equal("게이트웨이", (await select.GetGatewayDataAsync(floor.id, gateway)).name);
    }

    // IconSizeCommand and FloorDeviceInfoTextWindow save per floor what the floor's area row gives back
    // to the map when it is opened (floor_icon_size, floor_device_info).
    [Fact]
    public async Task IconSizeAndLabel_AreSavedForTheFloorOnly()
    {
        var (site, building, floor) = await AddPlaceAsync(Unique("아이콘"));
        // A second floor in the same building, so the check below can show that the other floor
        // keeps its defaults.
        Assert.Equal(1, await insert.AddDataAsyncRet(new FloorDataObject(site.id, building.id, 0) { no = "4", name = "4F", str_uri = "", file_name = "" }));

        Assert.Equal(1, await update.UpdateFloorIconSizeDataAsync(floor.id, 150));
        Assert.Equal(1, await update.UpdateFloorDeviceInfoTextDataAsync(floor.id, 2));

        List<TagAreaDataObject> floors = await select.GetTagAreaInfoDataListAsync(building.id, AreaLevel.Building);
        // The floor that was changed reads back size 150 and label setting 2.
        Assert.Equal((150, 2), floors.Where(f => f.floor_id == floor.id).Select(f => (f.floor_icon_size, f.floor_device_info)).Single());
        // The untouched floor still has the defaults 100 and 0.
        Assert.Equal((100, 0), floors.Where(f => f.floor_id != floor.id).Select(f => (f.floor_icon_size, f.floor_device_info)).Single());
    }

    // Dropping dragged icons saves each one's map position (Set*PosAsync), read back when the floor reloads.
    [Fact]
    public async Task Positions_OfDraggedIcons_AreReadBackByTheFloor()
    {
        var (site, _, floor) = await AddPlaceAsync(Unique("이동"));
        uint sensor = NewMac(), gateway = NewMac(), addOn = NewMac();
        await AddSensorAsync(sensor, "LSN-404L", "유무선", site, floor);
        Assert.Equal(1, await insert.InsertFireGatewayDataAsync(new SOLDERAGatewayDataObject(gateway, "AGW-447", "") { name = "gw", site_id = site.id, floor_id = floor.id }));
        Assert.Equal(1, await insert.InsertAdditionSensorDataAsync(new SOLDERAAdditionDeviceDataObject(addOn, "TIC", "") { name = "tic", floor_id = floor.id }));
        // The new memo's id is returned as an int and cast, because the memo position setter takes
        // the id as uint.
        uint memo = (uint)await insert.InsertMemoDataAsync(floor.id, "메모", "12", "Normal", "Black", "Transparent", "tester");

        // These calls are not awaited, so each reading below goes through Eventually. Its check
        // p.Item1 != 100 treats 100 as the position before the move, which is why no target x is
        // 100.
        update.SetSensorPosAsync(12.5, 40.25, sensor);
        update.SetGWPosAsync(300, 200, gateway);
        update.SetAdditionPosAsync(7, 8, addOn);
        update.SetMemoPosAsync(55.5, 66.5, memo, "tester");

        // Each lambda reads the floor's only device of that kind and returns its position as a
        // tuple.
        Assert.Equal((12.5, 40.25), await Eventually(async () => { var s = Assert.Single(await select.GetLSNSensorDataListAsync(floor.id)); return (s.x_pos, s.y_pos); }, p => p.Item1 != 100));
        Assert.Equal((300.0, 200.0), await Eventually(async () => { var g = Assert.Single(await select.GetLSNGatewayDataListAsync(floor.id)); return (g.x_pos, g.y_pos); }, p => p.Item1 != 100));
        Assert.Equal((7.0, 8.0), await Eventually(async () => { var a = Assert.Single(await select.GetAdditionNodeDataListAsync(floor.id)); return (a.x_pos, a.y_pos); }, p => p.Item1 != 100));
        Assert.Equal((55.5, 66.5), await Eventually(async () => { var m = Assert.Single(await select.GetMemoDataListAsync(floor.id)); return (m.xpos, m.ypos); }, p => p.Item1 != 100));
    }

    // The tag search of FloorDeviceSearchWindow finds, by name or MAC, the area whose tag gateway last saw a
    // worker's tag; that area's bubble counts it.
    [Fact]
    public async Task TagSearch_FindsTheAreaOfAWorkersTag_ByNameOrMac()
    {
        var (site, building, floor) = await AddPlaceAsync(Unique("태그"));
        Assert.Equal(1, await insert.AddDataAsyncRet(new AreaDataObject(site.id, building.id, floor.id, 0) { name = "작업장" }));
        int areaId = await select.GetRecentAdded_AreaID();
        uint ap = NewMac(), tag = NewMac(), stray = NewMac();
        string tagName = "태그" + tag;
        // The AP is mapped to the new area, and both tags were last seen by it, but only the first
        // tag is mapped to an employee.
        await Seed($"INSERT INTO ds_tag_gateway (mac, name, type, floor_id, mapping_area_id, gate_yn) VALUES ({ap}, 'AP', 'AP', {floor.id}, {areaId}, 'N'); " +
                   $"INSERT INTO ds_tag (mac, name, type, location_mac, recv_date, status) VALUES ({tag}, '{tagName}', 'TAG', {ap}, NOW(), 0), ({stray}, '미등록', 'TAG', {ap}, NOW(), 0); " +
                   $"INSERT INTO ds_employee (name, mapping_yn, mapping_tag) VALUES ('작업자', 'Y', {tag});");

        // The search finds the tag by its name and gives the area and floor where its gateway is
        // mapped.
        TagUserListDataObject byName = Assert.Single(await select.GetTagLocationSearchDataListAsync(tagName));
        Assert.Equal((tagName, areaId, floor.id), (byName.TagName, byName.area_id, byName.floor_id));
        // The same tag is also found by its MAC written in decimal.
        Assert.Equal(areaId, Assert.Single(await select.GetTagLocationSearchDataListAsync(tag.ToString())).area_id);
        // A tag no worker carries is not found, nor is a name with a quote in it taken as SQL.
        Assert.Empty(await select.GetTagLocationSearchDataListAsync(stray.ToString()));
        Assert.Empty(await select.GetTagLocationSearchDataListAsync("x' or '1'='1"));
        // The area's bubble counts only the worker's tag (total 1, in 1); the stray tag seen by
        // the same AP is not counted.
        TagAreaDataObject area = Assert.Single(await select.GetTagAreaInfoDataListAsync(floor.id, AreaLevel.Floor));
        Assert.Equal((1, 1), (area.total_num, area.in_num));
    }

    // An add-on device (quick menu 1, 3, 2): duplicate check, insert (dropped until it reports), edit,
    // the detail the add-on window reads, delete.
    [Fact]
    public async Task AddOnDevice_RegisterDuplicateEditDetailDelete()
    {
        var (_, _, floor) = await AddPlaceAsync(Unique("부가"));
        uint mac = NewMac();
        // The duplicate check takes the MAC as a decimal string and returns 0 before the insert
        // and 1 after it.
        Assert.Equal(0, await select.GetAdditionSensorDuplicateCountAsync(mac.ToString()));
        Assert.Equal(1, await insert.InsertAdditionSensorDataAsync(new SOLDERAAdditionDeviceDataObject(mac, "ASN-403", "") { name = "열선", floor_id = floor.id }));
        Assert.Equal(1, await select.GetAdditionSensorDuplicateCountAsync(mac.ToString()));

        // The update changes the add-on's type and name, keyed by its MAC.
        Assert.Equal(1, await update.UpdateAdditionSensorDataAsync(new SOLDERAAdditionDeviceDataObject(mac, "PM", "") { name = "압력", floor_id = floor.id }));
        SOLDERAAdditionDeviceDataObject detail = await select.GetAdditionNodeDataAsync(floor.id, mac);
        // Status 99 is what the detail shows for an add-on that has not yet reported.
        Assert.Equal(("PM", "압력", (byte)99), (detail.type, detail.name, detail.status));

        // The delete takes the detail object that was read back.
        Assert.Equal(1, await delete.DeleteAdditionSensorDataAsync(detail));
        Assert.Empty(await select.GetAdditionNodeDataListAsync(floor.id));
        // After the delete, the single-device read returns null instead of throwing.
        Assert.Null(await select.GetAdditionNodeDataAsync(floor.id, mac));
    }

    // FloorMemoEditWindow adds (the new id places the memo) and edits a memo, quick menu 10 deletes it.
    [Fact]
    public async Task Memos_AddEditDelete()
    {
        var (_, _, floor) = await AddPlaceAsync(Unique("메모"));
        // The font size is passed as the string "14" and read back as the int 14. The returned id
        // must be positive and later matches the memo's id.
        int id = await insert.InsertMemoDataAsync(floor.id, "소화기 위치", "14", "Bold", "Red", "Yellow", "tester");
        Assert.True(id > 0);
        MemoDataObject memo = Assert.Single(await select.GetMemoDataListAsync(floor.id));
        Assert.Equal(((uint)id, "소화기 위치", 14, "Bold", "Red", "Yellow"), (memo.id, memo.text, memo.font_size, memo.font_weight, memo.font_color, memo.back_color));

        // The new text holds single quotes, and it must be stored exactly as given.
        Assert.Equal(1, await update.UpdateMemoDataAsync(memo.id, "비상구 '동쪽'", "20", "Light", "White", "Transparent", "tester"));
        memo = Assert.Single(await select.GetMemoDataListAsync(floor.id));
        Assert.Equal(("비상구 '동쪽'", 20, "Light", "Transparent"), (memo.text, memo.font_size, memo.font_weight, memo.back_color));

        Assert.Equal(1, await delete.DeleteMemoDataAsync(memo));
        Assert.Empty(await select.GetMemoDataListAsync(floor.id));
    }

    // Quick menu 12 resets the sequence statistics of the listed sensors ("mac, mac") and of no other.
    [Fact]
    public async Task StatisticsReset_ClearsTheListedSensorsOnly()
    {
        var (site, _, floor) = await AddPlaceAsync(Unique("통계"));
        uint a = NewMac(), b = NewMac(), other = NewMac();
        foreach (uint mac in new[] { a, b, other })
        {
            await AddSensorAsync(mac, "ASN-400M", "s" + mac, site, floor);
        }
        // All three sensors get the same nonzero sequence values, so a reset of the wrong sensor
        // would show.
        await Seed($"UPDATE ds_sensor SET seq_start = 5, seq_current = 40, seq_recv_num = 30 WHERE mac IN ({a}, {b}, {other});");

        // The sensors are passed as one string of decimal MACs joined by ", ".
        Assert.Equal(1, await update.UpdateSequenceResetAsync(string.Join(", ", a, b)));

        foreach (uint mac in new[] { a, b })
        {
            SOLDERASensorDataObject reset = await select.GetSensorDataAsync(floor.id, mac);
            // Both listed sensors read back with all three counters at zero.
            Assert.Equal((0L, 0L, 0L), (reset.seq_start, reset.seq_current, reset.seq_recv_num));
        }
        SOLDERASensorDataObject kept = await select.GetSensorDataAsync(floor.id, other);
        // The sensor that was not listed keeps 5, 40 and 30.
        Assert.Equal((5L, 40L, 30L), (kept.seq_start, kept.seq_current, kept.seq_recv_num));
    }

    // The sensor detail windows read the sensor, its three newest alarms and the last minutes of its log
    // spread over 2-second steps for the chart.
    [Fact]
    public async Task SensorDetail_NewestThreeAlarms_AndTheChartFromTheLog()
    {
        var (site, _, floor) = await AddPlaceAsync(Unique("상세"));
        uint mac = NewMac();
        await AddSensorAsync(mac, "ASN-400M", "상세 감지기", site, floor);
        // Four alarms an hour apart with codes 1, 2, 4 and 16, plus one log row ten seconds old
        // with flame 2, smoke 15 and temperature 24.
        await Seed($"UPDATE ds_sensor SET flame_thresh = 3, smoke_thresh = 30, seq_start = 1, seq_current = 10, seq_recv_num = 8 WHERE mac = {mac}; " +
                   $"INSERT INTO ds_alarm (mac, code, start_date, confirm_id) VALUES ({mac}, 1, NOW() - INTERVAL '4 hours', 7), ({mac}, 2, NOW() - INTERVAL '3 hours', 7), " +
                   $"({mac}, 4, NOW() - INTERVAL '2 hours', 7), ({mac}, 16, NOW() - INTERVAL '1 hour', 0); " +
                   $"INSERT INTO ds_log_asn (mac, recv_date, flame, smoke, temper, code) VALUES ({mac}, NOW() - INTERVAL '10 seconds', 2, 15, 24, 0);");

        SOLDERASensorDataObject sensor = await select.GetSensorDataAsync(floor.id, mac);
        Assert.Equal(("상세 감지기", (byte)3, (byte)30, 10L, 8L), (sensor.name, sensor.flame_thresh, sensor.smoke_thresh, sensor.seq_current, sensor.seq_recv_num));
        // The newest three alarms come back newest first, 16, 4, 2; the oldest, code 1, is left
        // out.
        Assert.Equal(new byte[] { 16, 4, 2 }, (await select.GetRecentAlarmMacDataAsync(mac)).Select(alarm => alarm.code));

        List<SOLDERASensorDataObject> chart = await select.GetSensorChartLogDataAsync("asn", 60, 2, mac);
        // A range is used because how many steps the window holds depends on when the query runs.
        Assert.InRange(chart.Count, 4, 6);
        // Every point carries the single log row's values.
        Assert.All(chart, point => Assert.Equal(((byte)2, (byte)15, 24), (point.flame, point.smoke, point.temper)));
    }

    // The camera window reads the camera of the floor and builds its stream address from the maker.
    [Fact]
    public async Task Camera_DetailAndStreamAddressByMaker()
    {
        var (_, _, floor) = await AddPlaceAsync(Unique("카메라"));
        string name = Unique("입구");
        Assert.Equal(1, await insert.InsertCCTVDataAsync(new CCTVDataObject { name = name, account = "admin", password = "pw", ip = "127.0.0.1", port = 554, channel = 2, floor_id = floor.id, position = 90, company = "Dahua", create_id = "tester" }));
        uint id = Assert.Single(await select.GetCCTVDataListAsync(floor.id, "", "")).id;

        CCTVDataObject camera = await select.GetCCTVDataAsync(floor.id, id);
        // A camera that has never been moved is expected at x 100, and its saved angle of 90 is
        // read back.
        Assert.Equal((name, 90, 100.0), (camera.name, camera.position, camera.xpos));
        // For the stored maker, the channel goes into the query string as channel=2.
        Assert.Equal("rtsp://admin:pw@127.0.0.1:554/cam/realmonitor?channel=2&subtype=1",
            FFmpegBinariesHelper.getCameraUrl(camera.account, camera.password, camera.ip, camera.port, camera.channel, camera.company));
        // For this maker, the channel goes into the path as profile2.
        Assert.Equal("rtsp://admin:pw@127.0.0.1:554/profile2/media.smp", FFmpegBinariesHelper.getCameraUrl("admin", "pw", "127.0.0.1", 554, 2, "한화시큐리티"));
        // A maker with no known address format gives an empty string.
        Assert.Equal("", FFmpegBinariesHelper.getCameraUrl("admin", "pw", "127.0.0.1", 554, 2, "기타"));
    }

    // Remote control, database half (the frame is in ScProtocolTests): a sent control is pending on the sensor and its values
    // are shown instead of the sensor's; the reset closes the request and the sensor's own values come back.
    [Fact]
    public async Task RemoteControl_PendingRequestShowsItsValues_ResetRestoresTheSensors()
    {
        var (site, _, floor) = await AddPlaceAsync(Unique("제어"));
        uint mac = NewMac();
        await AddSensorAsync(mac, "ASN-400M", "제어 감지기", site, floor);
        // The sensor's own settings: use 135 and flame 2, keep 5, smoke 20, temperature 60,
        // temperature rise 15.
        await Seed($"UPDATE ds_sensor SET sensor_use = 135, flame_thresh = 2, flame_keep_thresh = 5, smoke_thresh = 20, temper_thresh = 60, difftemper_thresh = 15 WHERE mac = {mac};");
        // The control list is filtered to this one MAC, with its other filters left null.
        async Task<SOLDERASensorDataObject> Read() => Assert.Single(await select.GetControlSensorDataListAsync("mac", "asc", null, null, null, mac));

        SOLDERASensorDataObject before = await Read();
        // With no request open, status is 0 and the sensor's own flame value 2 is shown.
        Assert.Equal((0, (byte)2), (before.control_status, before.flame_thresh));

        Assert.Equal(1, await update.UpdateControlDataAsync(mac, 1));
        // The use value 0x80 | 0x01 is 0x81 (129). The thresholds 4, 10, 30, 70 and 20 go into the
        // control log.
        Assert.Equal(1, await insert.InsertControlLogAsync(mac, 0x80 | 0x01, 4, 10, 30, 70, 20, "tester", "야간 점검"));
        SOLDERASensorDataObject pending = await Read();
        // While the request is pending (status 1), the row shows the logged values 0x81, 4, 10 and
        // 30 instead of the sensor's 135, 2, 5 and 20.
        Assert.Equal((1, (byte)0x81, (byte)4, (byte)10, (byte)30), (pending.control_status, pending.sensor_use, pending.flame_thresh, pending.flame_keep_thresh, pending.smoke_thresh));

        // The request's log row is set to 5 first; then the sensor's control status goes back to
        // 0.
        Assert.Equal(1, await update.UpdateControlLogDataAsync(mac, 5));
        Assert.Equal(1, await update.UpdateControlDataAsync(mac, 0));
        SOLDERASensorDataObject reset = await Read();
        // With the request closed, the sensor's own 135, 2 and 20 are shown again.
        Assert.Equal((0, (byte)135, (byte)2, (byte)20), (reset.control_status, reset.sensor_use, reset.flame_thresh, reset.smoke_thresh));
    }
}
