/*
 * Seeds sites, sensors, access points, tags, workers and schedules, then calls the same select and
 * update queries that the status cards and side-menu windows use and checks the rows they return.
 * Most tests first call AddPlaceAsync to get a site, a building "A동" and a floor "3F", and the
 * assertions expect locations built from those names. Workers are written straight into the tag
 * tables by AddWorkerAsync, and areas get their safe-zone flag from AddAreaAsync. Tests that share
 * the "DSDB" collection run one at a time against the same database.
 */
#nullable disable
using System.Collections.ObjectModel;
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;

namespace BraveTor.Tests;

/// <summary>
/// The queries behind the main window's status cards and side-menu windows (device, worker, low-battery, schedule
/// and control lists, the evacuation drill and a worker's location), called as their view models call them.
/// </summary>
[Collection("DSDB")]
public class StatusWindowTests : QueryTestBase
{
    /// <summary>
    /// Inserts an area under the given floor and reads its id back as the most recently added area.
    /// It then sets the area's safe-zone flag, which the evacuation drill uses to split workers
    /// into its two lists.
    /// </summary>
    private async Task<int> AddAreaAsync(SiteDataObject site, BuildingDataObject building, FloorDataObject floor, string name, bool safe)
    {
        Assert.Equal(1, await insert.AddDataAsyncRet(new AreaDataObject(site.id, building.id, floor.id, 0) { name = name }));
        int id = await select.GetRecentAdded_AreaID();
        Assert.Equal(1, await update.UpdateAreaSafeZoneDataAsync(id, safe));
        return id;
    }

    /// <summary>
    /// A tag access point in an area and a worker's tag it last located, as the tag settings pages and the backend
    /// write them; the tag is named "T" + its MAC.
    /// </summary>
    private static async Task<int> AddWorkerAsync(int areaId, FloorDataObject floor, string gate, string worker, int status, int minutesAgo, int bat = 80)
    {
        // NewMac returns a uint, and the tag tables and the list objects use int MACs, so both
        // MACs are cast here. The tests compare TagMac against the returned value in the same int
        // form.
        int gateway = (int)NewMac(), tag = (int)NewMac();
        // All three inserts go in one batch. The access point is mapped to the area, and the tag's
        // location_mac points at that access point, so the tag resolves to the area and floor. Its
        // recv_date is minutesAgo minutes in the past, which is how the tests make a worker stale.
        // The employee is bound to the tag through mapping_yn 'Y' and mapping_tag.
        Assert.Equal(1, await SOLDERAQueryClient.Instance.TryExecuteQuery(
            $"INSERT INTO ds_tag_gateway (mac, name, type, floor_id, mapping_area_id, gate_yn) VALUES ({gateway}, 'AP', 'TAG-AP', {floor.id}, {areaId}, '{gate}'); " +
            $"INSERT INTO ds_tag (mac, name, type, status, recv_date, location_mac, bat, accel) VALUES ({tag}, 'T{tag}', 'TAG', {status}, NOW() - INTERVAL '{minutesAgo} minutes', {gateway}, {bat}, 0); " +
            $"INSERT INTO ds_employee (name, phone, section, mapping_yn, mapping_tag) VALUES ('{worker}', '010-1111-2222', '직원', 'Y', {tag});"));
        return tag;
    }

    // Cards 1-8 and 13-16: one family's devices, all or by status (0 normal, 99 dropped, 1 alarm), in the user's scope.
    [Fact]
    public async Task DeviceList_ByFamilyAndStatus()
    {
        var (site, building, floor) = await AddPlaceAsync("기기목록 사이트");
        uint normal = NewMac(), dropped = NewMac(), hybrid = NewMac();
        await AddSensorAsync(normal, "ASN-400M", "가", site, floor);
        await AddSensorAsync(dropped, "ASN-400M", "나", site, floor);
        await AddSensorAsync(hybrid, "LSN-404L", "다", site, floor);
        // Only the "normal" sensor is updated. The assertions expect the other two, left as
        // AddSensorAsync wrote them, to count as dropped (status 99), so the hybrid sensor never
        // shows under "Normal".
        Assert.Equal(1, await update.SetSensorDataAsyncRet(normal));

        ObservableCollection<DeviceListDataObject> drop = await select.GetDeviceDataListAsync(site.id, AreaLevel.Site, "Oblalix 4-in-1", "Drop", "");
        // The device list's location joins site, building and floor with "〉". The low-battery and
        // schedule lists below expect ">".
        Assert.Equal(("나", 99, "기기목록 사이트 〉 A동 〉 3F"), (Assert.Single(drop).DeviceName, drop[0].Status, drop[0].Location));
        // The sort argument is an SQL ordering fragment ending in a comma. Here " name desc, "
        // puts "나" before "가", and "" leaves the query's own order.
        ObservableCollection<DeviceListDataObject> all = await select.GetDeviceDataListAsync(building.id, AreaLevel.Building, "Oblalix 4-in-1", "Total", " name desc, ");
        Assert.Equal(new[] { "나", "가" }, all.Select(d => d.DeviceName));
        Assert.Empty(await select.GetDeviceDataListAsync(site.id, AreaLevel.Site, "Oblalix Hybrid", "Normal", ""));
        Assert.Equal((int)hybrid, Assert.Single(await select.GetDeviceDataListAsync(site.id, AreaLevel.Site, "Oblalix Hybrid", "Total", "")).DeviceMac);
    }

    // Cards 9-12 and the area and access-point badges: mapped workers by status, in a site or under one access point.
    [Fact]
    public async Task TagWorkers_ListedByStatus()
    {
        var (site, building, floor) = await AddPlaceAsync("작업자 사이트");
        int area = await AddAreaAsync(site, building, floor, "작업장", false);
        int present = await AddWorkerAsync(area, floor, "N", "김재실", 0, 1);
        int dropped = await AddWorkerAsync(area, floor, "N", "이점검", 99, 30);
        int alarmed = await AddWorkerAsync(area, floor, "N", "박알람", 0, 1);
        Assert.Equal(1, await SOLDERAQueryClient.Instance.TryExecuteQuery($"INSERT INTO ds_tag_alarm (mac, code, start_date) VALUES ({alarmed}, 1, NOW());"));

        // Sorting by " mac asc, " lets each expected MAC array be compared after Order(). Under
        // "Normal" all three workers are listed, whatever their status or alarm.
        async Task<int[]> Macs(string type) => (await select.GetTagUserDataListAsync(site.id, AreaLevel.Site, type, " mac asc, ")).Select(t => t.TagMac).ToArray();
        Assert.Equal(new[] { present, dropped, alarmed }.Order(), await Macs("Normal"));
        // "Indoor" leaves out the dropped worker, whose status is 99 and whose tag was last heard
        // 30 minutes ago.
        Assert.Equal(new[] { present, alarmed }.Order(), await Macs("Indoor"));
        TagUserListDataObject drop = Assert.Single(await select.GetTagUserDataListAsync(site.id, AreaLevel.Site, "Drop", ""));
        Assert.Equal((dropped, "이점검", "점검필요"), (drop.TagMac, drop.MappingWorker, drop.InOut));
        TagUserListDataObject alarm = Assert.Single(await select.GetTagUserDataListAsync(site.id, AreaLevel.Site, "Alarm", ""));
        // The alarm comes only from the ds_tag_alarm row with code 1. The worker's tag status
        // stays 0, so InOut still reads as present.
        Assert.Equal((alarmed, "응급알람", "재실"), (alarm.TagMac, alarm.Alarm, alarm.InOut));
        // Asking at area level with the area's id lists the same three workers, sorted by name
        // through " worker asc, ".
        Assert.Equal(new[] { "김재실", "박알람", "이점검" }, (await select.GetTagUserDataListAsync(area, AreaLevel.Area, "Normal", " worker asc, ")).Select(t => t.MappingWorker));
    }

    // Menu 1: devices at or under the site's low-battery range while its filter is on, by the checked families, lowest first.
    [Fact]
    public async Task LowBatteryList_ByFamilyWhileSiteFilterIsOn()
    {
        var (site, building, floor) = await AddPlaceAsync("저배터리 사이트");
        uint low4in1 = NewMac(), full4in1 = NewMac(), lowHybrid = NewMac(), lowAddition = NewMac();
        await AddSensorAsync(low4in1, "ASN-400M", "4in1", site, floor);
        await AddSensorAsync(full4in1, "ASN-400M", "충전", site, floor);
        await AddSensorAsync(lowHybrid, "LSN-405L", "하이브리드", site, floor);
        Assert.Equal(1, await insert.InsertAdditionSensorDataAsync(new SOLDERAAdditionDeviceDataObject(lowAddition, "ASN-403", "") { name = "열선", floor_id = floor.id }));
        int tag = await AddWorkerAsync(await AddAreaAsync(site, building, floor, "창고", false), floor, "N", "최배터리", 0, 1, bat: 5);
        Assert.Equal(1, await SOLDERAQueryClient.Instance.TryExecuteQuery(
            $"UPDATE ds_sensor SET bat = 10 WHERE mac = {low4in1}; UPDATE ds_sensor SET bat = 50 WHERE mac = {full4in1}; " +
            $"UPDATE ds_sensor SET bat = 15 WHERE mac = {lowHybrid}; UPDATE ds_asn403 SET bat = 20 WHERE mac = {lowAddition};"));
        // With the range set to 20 and batteries at 5, 10, 15, 20 and 50, every device except the
        // 50 one is at or under the range. The 20 one is kept, so the comparison includes the
        // limit.
        Assert.Equal(1, await update.UpdateLowBatteryRangeDataAsync(site.id, 20));

        // The range alone lists nothing. Devices appear only after the site's low-battery filter
        // is switched on.
        Assert.Empty(await select.GetLowBatteryDeviceListAsync(AreaLevel.Site, site.id, true, true, true, true, ""));
        Assert.Equal(1, await update.UpdateLowBatteryFilterDataAsync(site.id, true));
        ObservableCollection<DeviceListDataObject> all = await select.GetLowBatteryDeviceListAsync(AreaLevel.Site, site.id, true, true, true, true, "");
        // Lowest battery comes first: tag 5, 4-in-1 10, hybrid 15, addition sensor 20. MACs are
        // compared as long because DeviceMac is an int while the sensor MACs are uint.
        Assert.Equal(new long[] { tag, low4in1, lowHybrid, lowAddition }, all.Select(d => (long)d.DeviceMac));
        Assert.Equal(("최배터리", "저배터리 사이트 > A동 > 3F"), (all[0].tag_mapping_user, all[0].Location));
        // With only the second family flag set and the scope narrowed to the building, only the
        // hybrid sensor at 15 remains.
        Assert.Equal((int)lowHybrid, Assert.Single(await select.GetLowBatteryDeviceListAsync(AreaLevel.Building, building.id, false, true, false, false, "")).DeviceMac);
    }

    // Menu 2: the 4-in-1 and hybrid sensors that have a schedule; a listed sensor's schedule window then finds its one row.
    [Fact]
    public async Task ScheduleDeviceList_ScheduledSensorsOfBothFamilies()
    {
        var (site, _, floor) = await AddPlaceAsync("스케줄목록 사이트");
        uint asn = NewMac(), lsn = NewMac(), unscheduled = NewMac();
        await AddSensorAsync(asn, "ASN-400M", "복합", site, floor);
        await AddSensorAsync(lsn, "LSN-405L", "유무선", site, floor);
        await AddSensorAsync(unscheduled, "ASN-400M", "없음", site, floor);
        Assert.Equal(1, await insert.InsertFilterDataAsync(new FilterDataObject(asn) { filter_flame = true, filter_flame_set_time = 9, filter_flame_rel_time = 18, filter_flame_week = 31 }));
        Assert.Equal(1, await insert.InsertFilterDataAsync(new FilterDataObject(lsn) { filter_temper = true, filter_temper_set_time = 22, filter_temper_rel_time = 23, filter_temper_week = 96 }));

        // The two flags pick the families. The (true, false) call below returns only the 4-in-1
        // sensor, so the first flag is the 4-in-1 family and the second the hybrid family. The
        // unscheduled sensor has no filter row and never appears.
        ObservableCollection<FilterDataObject> listed = await select.GetMainFilterSensorDataListAsync(AreaLevel.Site, site.id, true, true, "");
        Assert.Equal(new[] { asn, lsn }.Order(), listed.Select(f => f.mac));
        FilterDataObject hybrid = listed.Single(f => f.mac == lsn);
        Assert.Equal(("LSN-405L", "스케줄목록 사이트 > A동 > 3F", false, true, (byte)22, (byte)96),
            (hybrid.deviceType, hybrid.location, hybrid.filter_flame, hybrid.filter_temper, hybrid.filter_temper_set_time, hybrid.filter_temper_week));
        Assert.Equal(asn, Assert.Single(await select.GetMainFilterSensorDataListAsync(AreaLevel.Site, site.id, true, false, "")).mac);
        Assert.Single(await select.GetFilterSensorDataListAsync(lsn));
        Assert.Empty(await select.GetFilterSensorDataListAsync(unscheduled));
    }

    // Menu 3: 4-in-1 sensors with a pending control request; the reset marks the request 5 and the sensor 0, and it leaves the list.
    [Fact]
    public async Task ControlList_ResetClearsPendingControl()
    {
        var (site, _, floor) = await AddPlaceAsync("제어 사이트");
        uint mac = NewMac();
        await AddSensorAsync(mac, "ASN-400M", "제어 감지기", site, floor);
        Assert.Equal(1, await insert.InsertControlLogAsync(mac, 0x87, 10, 5, 30, 70, 20, "tester", "임계값 변경"));
        Assert.Equal(1, await update.UpdateControlDataAsync(mac, 1));

        SOLDERASensorDataObject pending = Assert.Single(await select.GetMainControlSensorDataListAsync(AreaLevel.Site, site.id, ""));
        Assert.Equal((mac, 1, (byte)30, "제어 사이트", "3F"), (pending.mac, pending.control_status, pending.smoke_thresh, pending.site_name, pending.floor_name));

        // The reset takes two updates: the log row goes to status 5 and the sensor's
        // control_status goes back to 0. The pending list is empty once the sensor is 0, and the
        // assertions after it expect the log to keep status 5.
        Assert.Equal(1, await update.UpdateControlLogDataAsync(mac, 5));
        Assert.Equal(1, await update.UpdateControlDataAsync(mac, 0));
        Assert.Empty(await select.GetMainControlSensorDataListAsync(AreaLevel.Site, site.id, ""));
        ControlLogDataObject log = Assert.Single(await selectLog.GetControlLogDataAsync(1, 10, mac.ToString(), From, To, "", 1, "", site, null, null));
        Assert.Equal(5, log.control_status);
    }

    // Menu 8: the drill's lists hold the site's workers seen in the last ten minutes, by their area's safe flag; closing
    // saves the counts and every worker of both lists under one log.
    [Fact]
    public async Task EvacuationDrill_SafeAndNotSafeLists_SavedWithTheLog()
    {
        var (site, building, floor) = await AddPlaceAsync("대피 사이트");
        int safeArea = await AddAreaAsync(site, building, floor, "대피소", true);
        int workArea = await AddAreaAsync(site, building, floor, "작업장", false);
        int evacuated = await AddWorkerAsync(safeArea, floor, "N", "대피자", 0, 1);
        int remaining = await AddWorkerAsync(workArea, floor, "N", "잔류자", 0, 1);
        // This worker sits in the safe area but was last heard 30 minutes ago, outside the drill's
        // ten-minute window. The Single checks below show it is in neither list.
        await AddWorkerAsync(safeArea, floor, "N", "미수신", 0, 30);

        // The view model is filled by hand with the two lists, the percentage and the dates the
        // drill window would hold, and InsertEmerTrainingLogAsync reads them from it.
        EvacuationTrainingWindowViewModel drill = Uninitialized<EvacuationTrainingWindowViewModel>();
        drill.Safetys = await select.GetTagUserTrainingDataListAsync(site.id, "Y");
        drill.NotSafetys = await select.GetTagUserTrainingDataListAsync(site.id, "N");
        TagUserListDataObject safe = Assert.Single(drill.Safetys);
        Assert.Equal((evacuated, "대피소", true, "http://127.0.0.1/map/3f.png"), (safe.TagMac, safe.area_name, safe.area_safe_zone, safe.floor_url));
        Assert.Equal(remaining, Assert.Single(drill.NotSafetys).TagMac);

        string name = "훈련" + Guid.NewGuid().ToString("N")[..8];
        drill.Safety_Percent = 50;
        drill.start_date = DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm:ss");
        // An empty end_date is what the saved log later reports as EndYN false.
        drill.end_date = "";
        Assert.True(await insert.InsertEmerTrainingLogAsync(drill, name, "정기 훈련", "tester") > 0);

        string today = DateTime.Today.ToString("yyyy-MM-dd");
        EvacuationTrainingDataObject saved = Assert.Single(await select.GetEvacuationTrainingLogDataListAsync(1, 10, name, today, today, "", 1, "", new UserDataObject(1, "tester", 0) { level = 1 }));
        // The saved counts are one safe and one not safe, taken from the two lists. The per-log
        // queries then return each list's worker under the log's id.
        Assert.Equal((1, 1, 50, false, "정기 훈련"), (saved.Safety, saved.NotSafety, saved.SafetyPercent, saved.EndYN, saved.Note));
        Assert.Equal(evacuated, Assert.Single(await select.GetTagUserTrainingLogDataListAsync(saved.Log_id, "Safety")).TagMac);
        TagUserListDataObject left = Assert.Single(await select.GetTagUserTrainingLogDataListAsync(saved.Log_id, "NotSafety"));
        Assert.Equal(("잔류자", false), (left.MappingWorker, left.area_safe_zone));
    }
}
