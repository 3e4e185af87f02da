/*
 * Runs create, read, change and remove round trips through the select, insert, update, delete and
 * log-select query objects inherited from QueryTestBase, with the arguments the view models pass.
 * Each test first builds its own site, building and floor with AddPlaceAsync, and adds sensors
 * under random MACs from NewMac, so its searches by site, floor or MAC find only its own rows.
 * Most writes are checked by an affected-row count of 1, and most reads by Assert.Single or by
 * comparing a tuple of fields at once. Ids unknown after an insert are taken from the
 * GetRecentAdded_ queries straight afterwards, which relies on the "DSDB" collection never running
 * two of these tests at once.
 */
#nullable disable
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;

namespace BraveTor.Tests;

/// <summary>
/// The client's query classes, called as its view models call them, over SOLDERAQueryClient against the DSDB proxy
/// stand-in (stubs/DsdbProxy) on 127.0.0.1:15001, in front of a database made from BraveTor/src/schema.sql
/// (.ci/run starts both). Each test adds the rows it reads under a site of its own.
/// </summary>
[Collection("DSDB")]
public class QueryTests : QueryTestBase
{
    /// <summary>
    /// Builds one site tree and renames every level through SetMapDataAsyncRet. It then reads each
    /// level back and removes the levels from the area up to the site.
    /// </summary>
    [Fact]
    public async Task SiteTree_AddRenameDelete()
    {
        var (site, building, floor) = await AddPlaceAsync("트리 사이트");
        Assert.Equal(1, await insert.AddDataAsyncRet(new AreaDataObject(site.id, building.id, floor.id, 1) { name = "A구역" }));
        // The insert returns only a row count, so the area's id is taken as the newest area id
        // right after it.
        int areaId = await select.GetRecentAdded_AreaID();

        Assert.Equal(1, await update.SetMapDataAsyncRet(new SiteDataObject(site.id) { name = "새 사이트", str_uri = "http://127.0.0.1/map/", file_name = "site.png" }));
        Assert.Equal(1, await update.SetMapDataAsyncRet(new BuildingDataObject(building.id, site.id) { name = "B동", x_pos = 12.5, y_pos = 40, str_uri = "", file_name = "" }));
        Assert.Equal(1, await update.SetMapDataAsyncRet(new FloorDataObject(site.id, building.id, floor.id) { name = "옥상", str_uri = "", file_name = "" }));
        Assert.Equal(1, await update.SetMapDataAsyncRet(new AreaDataObject(site.id, building.id, floor.id, areaId) { name = "B구역" }));

        SiteDataObject readSite = await select.GetSiteDataAsync(site.id);
        Assert.Equal(("새 사이트", new Uri("http://127.0.0.1/map/site.png")), (readSite.name, readSite.uri));
        // Exactly one building is expected because the list is filtered by this test's new site.
        BuildingDataObject readBuilding = Assert.Single(await select.GetBuildingDataListAsync(site.id));
        Assert.Equal(("B동", 12.5, 40.0), (readBuilding.name, readBuilding.x_pos, readBuilding.y_pos));
        FloorDataObject readFloor = Assert.Single(await select.GetFloorDataListAsync(building.id, site.id));
        Assert.Equal(("3", "옥상"), (readFloor.no, readFloor.name));
        AreaDataObject readArea = Assert.Single(await select.GetAreaDataListAsync(floor.id, site.id, building.id));
        Assert.Equal(("B구역", 100.0), (readArea.name, readArea.tag_bubble_xpos));

        // The area is removed first, then the floor, the building and the site. A removed site
        // reads back as null, and its lists come back empty rather than null.
        Assert.Equal(1, await delete.DelTagAreaAsync(areaId));
        Assert.Equal(1, await delete.DelDataAsyncRet(floor));
        Assert.Equal(1, await delete.DelDataAsyncRet(building));
        Assert.Equal(1, await delete.DelDataAsyncRet(site));
        Assert.Null(await select.GetSiteDataAsync(site.id));
        Assert.Empty(await select.GetBuildingDataListAsync(site.id));
        Assert.Empty(await select.GetAreaDataListAsync(floor.id, site.id, building.id));
    }

    [Fact]
    public async Task Users_ListEditDelete()
    {
        // The login id is "Qt" plus ten hex digits of a new GUID, so it is unique per run. Its
        // capital Q means ToLowerInvariant at 127 really changes it.
        string loginId = "Qt" + Guid.NewGuid().ToString("N")[..10];
        Assert.Equal(1, await insert.InsertUserDataAsync(new UserDataObject(0, loginId, 0) { login_pw = "x", name = "김철수", phone = "010-1234-5678", level = 2, sms = true }));

        Assert.Equal(1, await select.GetUserCountAsync(loginId));
        // A search typed in another letter case is counted as it is listed (the total sizes the pager).
        string typed = loginId.ToLowerInvariant();
        // The lower-cased search has to give the same count and the same page length. This test
        // also passes the sort direction as both "ASC" and "asc".
        Assert.Equal((1, 1), (await select.GetUserCountAsync(typed), (await select.GetUserDataListAsync(1, "name", "ASC", typed)).Count));
        UserDataObject listed = Assert.Single(await select.GetUserDataListAsync(1, "login_id", "asc", loginId));
        Assert.Equal(("김철수", 2, true, false), (listed.name, listed.level, listed.sms, listed.account_approval));

        // The edit is built fresh around the listed row's no, not by changing the listed object.
        UserDataObject edited = new UserDataObject(listed.no, loginId, 0) { name = "이영희", phone = listed.phone, level = 3, sms = false };
        Assert.Equal(1, await update.UpdateUserDataAsync(edited));
        listed = Assert.Single(await select.GetUserDataListAsync(1, "login_id", "asc", loginId));
        Assert.Equal(("이영희", 3, false), (listed.name, listed.level, listed.sms));

        Assert.Equal(1, await delete.DeleteUserDataAsync(listed));
        Assert.Empty(await select.GetUserDataListAsync(1, "login_id", "asc", loginId));
        // After the delete the duplicate check counts 0, so the login id can be taken again.
        Assert.Equal(0, await select.GetUserIdDuplicateCountAsync(loginId));
    }

    [Fact]
    public async Task FireSensorsAndGateways_AddEditSearchDelete()
    {
        var (site, _, floor) = await AddPlaceAsync("장비 사이트");
        // Both MACs are nine-digit numbers drawn from 100,000,000 up to 999,999,999.
        uint sensorMac = NewMac(), gatewayMac = NewMac();
        // This admin object is only built in memory and passed to the list queries as the caller;
        // it is never inserted.
        UserDataObject admin = new UserDataObject(1, "admin", 0) { level = 1 };

        // The duplicate count takes the MAC as a string. It reads 0 before the insert and 1 after
        // it.
        Assert.Equal(0, await select.GetFireSensorDuplicateCountAsync(sensorMac.ToString()));
        await AddSensorAsync(sensorMac, "ASN-400M", "감지기", site, floor);
        Assert.Equal(1, await select.GetFireSensorDuplicateCountAsync(sensorMac.ToString()));
        // A second insert of the same MAC fails in the database: the proxy answers [ERROR] and the link stays usable.
        Assert.Equal(-1, await insert.InsertFireSensorDataAsync(new SOLDERASensorDataObject(sensorMac, "ASN-400M", "") { name = "중복", site_id = site.id, floor_id = floor.id }));
        Assert.Equal(1, await insert.InsertFireGatewayDataAsync(new SOLDERAGatewayDataObject(gatewayMac, "AGW-400M", "") { name = "게이트웨이", site_id = site.id, floor_id = floor.id }));

        // The update objects carry only the MAC, the model, the new name and the floor.
        SOLDERASensorDataObject sensor = new SOLDERASensorDataObject(sensorMac, "ASN-400M", "") { name = "감지기-수정", floor_id = floor.id };
        Assert.Equal(1, await update.UpdateFireSensorDataAsync(sensor));
        SOLDERAGatewayDataObject gateway = new SOLDERAGatewayDataObject(gatewayMac, "AGW-400M", "") { name = "게이트웨이-수정", floor_id = floor.id };
        Assert.Equal(1, await update.UpdateFireGatewayDataAsync(gateway));

        // FireSensorSearchPage: MAC, gateway MAC, name, type, then the ranges, code 0 (any) and status; page 1 of 20.
        Task<List<ObservableDictionary>> SearchSensors() => select.GetFireSensorDataListAsync(admin, sensorMac.ToString(), "", "", "",
            "", "", 0, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", 1, 20, "mac", true);
        // SearchSensors is a local function, so the same filter runs again at 171 to show the
        // sensor is gone.
        ObservableDictionary foundSensor = Assert.Single(await SearchSensors());
        // The sensor still has status 99 because nothing confirmed it. Its location is the three
        // names from AddPlaceAsync joined with " > ".
        Assert.Equal(("감지기-수정", (byte)99, "장비 사이트 > A동 > 3F"), ((string)foundSensor["name"], (byte)foundSensor["status"], (string)foundSensor["location"]));
        ObservableDictionary foundGateway = Assert.Single(await select.GetFireGatewayDataListAsync(admin, gatewayMac.ToString(), "", "", "", "", 1, 20, "mac", true));
        Assert.Equal(("게이트웨이-수정", (byte)0, "장비 사이트"), ((string)foundGateway["name"], (byte)foundGateway["status"], (string)foundGateway["site_name"]));

        Assert.Equal(1, await delete.DeleteFireSensorDataAsync(sensor, 1, "tester"));
        Assert.Equal(1, await delete.DeleteFireGatewayDataAsync(gateway));
        Assert.Empty(await SearchSensors());
        // A duplicate count of 0 confirms the gateway row is gone.
        Assert.Equal(0, await select.GetFireGatewayDuplicateCountAsync(gatewayMac.ToString()));
    }

    [Fact]
    public async Task DeviceStatusCounts_OfOneSite()
    {
        // Adds two ASN-400M sensors and one LSN-404L sensor, so the counts below can be traced one
        // by one.
        var (site, _, floor) = await AddPlaceAsync("현황 사이트");
        uint normal = NewMac(), controlled = NewMac(), hybrid = NewMac();
        await AddSensorAsync(normal, "ASN-400M", "정상", site, floor);
        await AddSensorAsync(controlled, "ASN-400M", "설정중", site, floor);
        await AddSensorAsync(hybrid, "LSN-404L", "유무선", site, floor);
        // New sensors start dropped (99); a confirmed alarm sets a sensor back to normal, a setting request marks it.
        Assert.Equal(1, await update.SetSensorDataAsyncRet(normal));
        Assert.Equal(1, await update.UpdateControlDataAsync(controlled, 1));

        // The site is new, so the status query yields a single row of counts.
        DeviceStatusDataObject counts = Assert.Single(await select.GetStatusMainWindowDevice(2, site.id, 0));
        // The ASN-400M total is 2. The first sensor was set back to normal, so normal is 1. The
        // second was only marked for setting, so it counts as dropped and as controlled.
        Assert.Equal((2, 1, 0, 1, 1), (counts.total_4in1, counts.normal_4in1, counts.emer_4in1, counts.drop_4in1, counts.control_4in1));
        // The untouched LSN-404L makes the hybrid total 1, and it is still dropped.
        Assert.Equal((1, 0, 1), (counts.total_hybrid, counts.normal_hybrid, counts.drop_hybrid));
        Assert.Equal((0, 0), (counts.total_asn403, counts.total_tag));
    }

    [Fact]
    public async Task AlarmLog_SearchByMac_PagesNewestFirst()
    {
        // This MAC is fixed rather than random, because the log rows inserted from
        // QueryTestData.sql are searched by it.
        const uint mac = 1234500001;
        var (site, _, floor) = await AddPlaceAsync("알람 사이트");
        // Removes any sensor left under this MAC before adding it again. The result is not
        // asserted, because there may be nothing to remove.
        await delete.DeleteFireSensorDataAsync(new SOLDERASensorDataObject(mac, "ASN-400M", ""), 1, "tester");
        await AddSensorAsync(mac, "ASN-400M", "알람 감지기", site, floor);
        // Runs the whole data file as one query over the proxy link.
        Assert.Equal(1, await SOLDERAQueryClient.Instance.TryExecuteQuery(File.ReadAllText(TestData("QueryTestData.sql"))));

        // Three logs at a page size of 2 give two pages: two rows on page 1 and one row on page 2.
        Assert.Equal(3, await selectLog.GetAlarmLogDataAsyncCnt(1, 2, mac.ToString(), From, To, "", 1, null, null, null));
        ObservableCollection<AlarmLogDataObject> page1 = await selectLog.GetAlarmLogDataAsync(1, 2, mac.ToString(), From, To, "", 1, 1, "", null, null, null);
        ObservableCollection<AlarmLogDataObject> page2 = await selectLog.GetAlarmLogDataAsync(2, 2, mac.ToString(), From, To, "", 1, 1, "", null, null, null);
        // The expected order of codes, 0 and 3 and then 1, comes from the rows in
        // QueryTestData.sql.
        Assert.Equal(new byte[] { 0, 3 }, page1.Select(log => log.code));
        Assert.Equal(new byte[] { 1 }, page2.Select(log => log.code));
        // The device name comes from the sensor added at 199 and not from the log rows.
        Assert.Equal((31, "알람 감지기"), (page1[1].temper, page1[1].device_name));
    }

    [Fact]
    public async Task Maintenance_AddEditListDelete()
    {
        var (site, _, floor) = await AddPlaceAsync("유지보수 사이트");
        uint mac = NewMac();
        await AddSensorAsync(mac, "ASN-400M", "점검 감지기", site, floor);
        // Only the sensor added on this new floor is expected in the maintenance device list.
        DeviceListDataObject device = Assert.Single(await select.getMaintenanceDeviceListAsync(floor.id));

        // The view model is made without its constructor, and only the fields the insert reads are
        // set.
        MaintenanceEditWindowViewModel edit = Uninitialized<MaintenanceEditWindowViewModel>();
        edit.SelectedDeviceSearch = device;
        edit.WorkerName = "작업자";
        edit.ClientName = "고객";
        edit.MaintenanceDate = new DateTime(2024, 5, 1);
        edit.MaintenanceItem = "정기점검";
        edit.MaintenanceResult = "정상";
        edit.MaintenanceAction = "청소";
        edit.Note = "메모";
        Assert.Equal(1, await insert.InsertMaintenanceDataAsync(edit, "tester"));
        MaintenanceDataObject recent = Assert.Single(await select.GetRecentMaintenanceDataAsync(mac, "ASN-400M"));
        Assert.Equal(("작업자", new DateTime(2024, 5, 1)), (recent.WorkerName, recent.MaintenanceDate));

        edit.MaintenanceResult = "교체필요";
        edit.Note = "배터리 교체";
        // The edit is matched to the stored row by the LogID read back at 228.
        Assert.Equal(1, await update.UpdateMaintenanaceDataAsync(edit, recent.LogID, "tester"));
        MaintenanceListWindowViewModel list = Uninitialized<MaintenanceListWindowViewModel>();
        list.SelectedDeviceSearch = device;
        list.MaintenanceItem = "전체";
        // The list filters on the new result, so finding the row shows the update was stored.
        list.MaintenanceResult = "교체필요";
        list.Check_Period = true;
        MaintenanceDataObject listed = Assert.Single(await select.GetMaintenanceListAsync(list, ""));
        Assert.Equal(("유지보수 사이트", "점검 감지기", "배터리 교체"), (listed.SiteName, listed.DeviceName, listed.Note));

        // The removal goes through the update query object. Afterwards, neither the recent lookup
        // nor the filtered list returns the row.
        Assert.Equal(1, await update.DeleteMaintenanaceDataAsync(recent.LogID, "tester"));
        Assert.Empty(await select.GetRecentMaintenanceDataAsync(mac, "ASN-400M"));
        Assert.Empty(await select.GetMaintenanceListAsync(list, ""));
    }

    [Fact]
    public async Task Schedules_FilterByFamily_EditAndRemovedWithSensor()
    {
        var (site, _, floor) = await AddPlaceAsync("스케줄 사이트");
        uint mac = NewMac();
        await AddSensorAsync(mac, "ASN-400M", "스케줄 감지기", site, floor);
        // Only the flame schedule is set here. Its week byte of 127 is checked again unchanged at
        // 258.
        FilterDataObject filter = new FilterDataObject(mac) { filter_flame = true, filter_flame_set_time = 22, filter_flame_rel_time = 6, filter_flame_rel_min = 30, filter_flame_week = 127 };
        Assert.Equal(1, await insert.InsertFilterDataAsync(filter));
        // Writes the first of the two schedule logs counted at 270.
        Assert.Equal(1, await insert.InsertFilterLogAsync(filter, 1, 1, "tester", "야간 작업"));

        // The ASN-400M is listed under "복합화재" but not under "유무선화재".
        FilterDataObject listed = Assert.Single(await select.GetFilterSensorZoneDataListAsync("복합화재", "mac", "asc", site, null, null));
        Assert.Equal((mac, true, false, (byte)127, "스케줄 사이트"), (listed.mac, listed.filter_flame, listed.filter_smoke, listed.filter_flame_week, listed.site_name));
        Assert.Empty(await select.GetFilterSensorZoneDataListAsync("유무선화재", "mac", "asc", site, null, null));

        filter.filter_smoke = true;
        filter.filter_smoke_week = 1;
        Assert.Equal(1, await update.UpdateFilterDataAsync(filter));
        // filter_flame_rel_min still reads 30 after the update, so values set at insert survive
        // alongside the new smoke fields.
        FilterDataObject read = await select.GetFilterDataListAsync(mac);
        Assert.Equal((true, true, (byte)1, (byte)30), (read.filter_flame, read.filter_smoke, read.filter_smoke_week, read.filter_flame_rel_min));

        // Deleting a scheduled sensor removes its schedule and logs the removal.
        Assert.Equal(1, await delete.DeleteFireSensorDataAsync(new SOLDERASensorDataObject(mac, "ASN-400M", ""), 1, "tester"));
        Assert.DoesNotContain(mac, await select.GetFilterMacListAsync());
        // Two schedule logs are expected: the one written at 255 and the one the sensor's deletion
        // adds.
        Assert.Equal(2, await selectLog.GetScheduleLogDataAsyncCnt(1, 30, mac.ToString(), From, To, "", 1, null, null, null));
    }
}
