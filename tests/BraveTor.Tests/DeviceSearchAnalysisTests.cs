/*
 * Runs the device search and data-analysis queries with the argument lists their view models pass,
 * against rows each test adds under a new site from AddPlaceAsync. Devices come from
 * AddSensorAsync or the insert queries. Rows only the backend would write are added through Sql,
 * such as tags, tag gateways, alarms, logs and status changes. A name from Unique serves as the
 * search word, so a name filter matches only the rows that test added. Results come back as
 * ObservableDictionary rows read by column name, or as typed data objects.
 */
#nullable disable
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Models;

namespace BraveTor.Tests;

/// <summary>
/// The device searches (FireSensor/FireGateWay/TagSensor/TagGateWaySearchPage) and the data analyses
/// (DataAnalysis_Report_Fire, _MultiFire/_HybridFire _Sensor and _Alarm): the queries their search, pager and
/// chart commands call, with the arguments the view models pass. Rows the backend writes (tags, logs, alarms,
/// statuses) are added with plain SQL.
/// </summary>
[Collection("DSDB")]
public class DeviceSearchAnalysisTests : QueryTestBase
{
    /// <summary>
    /// A level 1 user with site 0, yet the searches below find rows on the new site for it. The
    /// level 2 users made in the tests find nothing on that same site.
    /// </summary>
    private static readonly UserDataObject Admin = new UserDataObject(1, "admin", 0) { level = 1 };

    /// <summary>
    /// Prefix plus the first 8 hex digits of a new Guid, giving each test its own device name to
    /// filter on.
    /// </summary>
    private static string Unique() => "검색" + Guid.NewGuid().ToString("N")[..8];

    [Fact]
    public async Task FireSensorSearch_FiltersByStatus_PagesAndKeepsToTheUsersSite()
    {
        var (site, building, floor) = await AddPlaceAsync("센서검색 사이트");
        string name = Unique();
        uint[] macs = { NewMac(), NewMac(), NewMac() };
        foreach (uint mac in macs)
            await AddSensorAsync(mac, "ASN-400M", name, site, floor);
        // After this call only macs[0] counts under status "0" and the other two under "99". The
        // three sensors split 1 and 2.
        Assert.Equal(1, await update.SetSensorDataAsyncRet(macs[0]));
        // The two dropped macs in ascending order. With one row a page sorted by mac ascending,
        // page 2 holds dropped[1].
        uint[] dropped = macs.Skip(1).OrderBy(m => m).ToArray();

        // FireSensorSearchPageViewModel: name, NumCode 0 (any), status "0" normal / "99" dropped, 15 rows a page.
        Task<List<ObservableDictionary>> Search(UserDataObject user, string status, long page, byte limit) => select.GetFireSensorDataListAsync(user,
            "", "", name, "", "", "", 0, "", "", "", "", "", "", status, "", "", "", "", "", "", "", "", "", "", "", "", page, limit, "mac", true);
        // The same filter list as Search without the page, limit and sort arguments. An empty
        // status leaves status unfiltered.
        Task<int> Count(UserDataObject user, string status) => select.GetFireSensorDataCountAsync(user,
            "", "", name, "", "", "", 0, "", "", "", "", "", "", status, "", "", "", "", "", "", "", "", "", "", "", "");

        // Assert.Single checks that exactly one normal row matches and returns it. Its site and
        // building ids come back although only the floor was given to AddSensorAsync.
        ObservableDictionary normal = Assert.Single(await Search(Admin, "0", 1, 15));
        Assert.Equal((macs[0], site.id, building.id, floor.id), ((uint)normal["mac"], (int)normal["site_id"], (int)normal["building_id"], (int)normal["floor_id"]));
        // Status "99" counts the two dropped sensors, and an empty status counts all three.
        Assert.Equal((2, 3), (await Count(Admin, "99"), await Count(Admin, "")));
        Assert.Equal(dropped[1], (uint)Assert.Single(await Search(Admin, "99", 2, 1))["mac"]);
        // Page 0 yields no rows; pages are counted from 1.
        Assert.Empty(await Search(Admin, "99", 0, 15));

        // A level 2 user whose site id is 100000 past this site. Count 0 and an empty list show
        // the rows are held to the user's own site.
        UserDataObject otherSite = new UserDataObject(2, "site", site.id + 100000) { level = 2 };
        Assert.Equal(0, await Count(otherSite, ""));
        Assert.Empty(await Search(otherSite, "", 1, 15));
    }

    [Fact]
    public async Task FireGatewaySearch_FiltersByStatus_AndPages()
    {
        var (site, _, floor) = await AddPlaceAsync("게이트웨이검색 사이트");
        string name = Unique();
        uint[] macs = { NewMac(), NewMac(), NewMac() };
        // Each insert reports 1 row; the three gateways start with the same status.
        foreach (uint mac in macs)
            Assert.Equal(1, await insert.InsertFireGatewayDataAsync(new SOLDERAGatewayDataObject(mac, "AGW-400M", "") { name = name, site_id = site.id, floor_id = floor.id }));
        // Status 99 is written with plain SQL, as the backend would, on the third gateway only.
        Assert.Equal(1, await Sql($"UPDATE ds_gateway SET status = 99 WHERE mac = {macs[2]};"));

        // FireGateWaySearchPageViewModel: status "0" normal, "99" dropped, "" any.
        Assert.Equal(macs[2], (uint)Assert.Single(await select.GetFireGatewayDataListAsync(Admin, "", name, "", "99", "", 1, 15, "mac", true))["mac"]);
        // Two gateways are left under "0" and all three are counted with an empty status.
        Assert.Equal((2, 3), (await select.GetFireGatewayDataCountAsync(Admin, "", name, "", "0", ""), await select.GetFireGatewayDataCountAsync(Admin, "", name, "", "", "")));
        // Descending by mac, one row a page. Page 2 is the second-largest mac, whose floor_id is
        // the one inserted.
        ObservableDictionary second = Assert.Single(await select.GetFireGatewayDataListAsync(Admin, "", name, "", "", "", 2, 1, "mac", false));
        Assert.Equal((macs.OrderByDescending(m => m).ElementAt(1), floor.id), ((uint)second["mac"], (int)second["floor_id"]));
    }

    /// <summary>A tag gateway mapped to an area of the floor, as SettingTagViewModel_Device_Gateway inserts it.</summary>
    private async Task<(FloorDataObject floor, int areaId, int gatewayMac, string name)> AddTagGatewayAsync(string siteName)
    {
        var (site, building, floor) = await AddPlaceAsync(siteName);
        // The area is stored first; GetRecentAdded_AreaID then reads back the id that the gateway
        // row maps to.
        Assert.Equal(1, await insert.AddDataAsyncRet(new AreaDataObject(site.id, building.id, floor.id, 1) { name = "A구역" }));
        int areaId = await select.GetRecentAdded_AreaID();
        // Tag gateway and tag macs are handled as int here and read back with (int) casts.
        int gatewayMac = (int)NewMac();
        string name = Unique();
        // status is not written, so it keeps the column default. The next-but-one test finds that
        // default under "0" and not under "99".
        Assert.Equal(1, await Sql($"INSERT INTO ds_tag_gateway (mac, name, type, floor_id, mapping_area_id, gate_yn, create_date, update_date) VALUES ({gatewayMac}, '{name}', 'TGW', {floor.id}, {areaId}, 'N', NOW(), NOW());"));
        return (floor, areaId, gatewayMac, name);
    }

    [Fact]
    public async Task TagSearch_FiltersByStatus_PagesAndGivesTheFloorOfTheLocatingGateway()
    {
        var (floor, _, gatewayMac, _) = await AddTagGatewayAsync("태그검색 사이트");
        string name = Unique();
        int[] macs = { (int)NewMac(), (int)NewMac(), (int)NewMac() };
        // Only the first tag (i == 0) gets status 1. All three point location_mac at the gateway
        // added above.
        for (int i = 0; i < macs.Length; i++)
            Assert.Equal(1, await Sql($"INSERT INTO ds_tag (mac, name, type, floor_id, status, bat, location_mac, create_date) VALUES ({macs[i]}, '{name}', 'TAG', {floor.id}, {(i == 0 ? 1 : 0)}, 80, {gatewayMac}, NOW());"));

        // TagSensorSearchPageViewModel: status typed as text, 15 rows a page, sorted by mac.
        Task<List<ObservableDictionary>> Search(string status, long page, byte limit) => select.GetTagSensorDataListAsync(Admin,
            "", name, "", "", "", "", "", status, "", "", "", "", "", "", "", "", "", "", "", "", "", "", page, limit, "mac", true);

        // Status "1" selects the one alarmed tag. Its location joins site, building and floor
        // names with " > ", here "태그검색 사이트 > A동 > 3F".
        ObservableDictionary alarmed = Assert.Single(await Search("1", 1, 15));
        Assert.Equal((macs[0], floor.site_id, floor.building_id, floor.id, "태그검색 사이트 > A동 > 3F"),
            ((int)alarmed["mac"], (int)alarmed["site_id"], (int)alarmed["building_id"], (int)alarmed["floor_id"], (string)alarmed["location"]));
        // With every other filter empty only the name applies, so all three tags count.
        Assert.Equal(3, await select.GetTagSensorDataCountAsync(Admin, "", name, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""));
        // Status "0" leaves the two other tags. Sorted ascending with one a page, page 2 is the
        // larger of their macs.
        Assert.Equal(macs.Skip(1).Max(), (int)Assert.Single(await Search("0", 2, 1))["mac"]);
    }

    [Fact]
    public async Task TagGatewaySearch_FiltersByStatusAndArea_AndGivesItsFloor()
    {
        var (floor, areaId, gatewayMac, name) = await AddTagGatewayAsync("태그게이트웨이검색 사이트");

        // TagGateWaySearchPageViewModel: status "0" normal / "99" dropped, mapping area id as text.
        ObservableDictionary found = Assert.Single(await select.GetTagGatewayDataListAsync(Admin, "", name, "", "0", areaId.ToString(), 1, 15, "mac", true));
        // Site and building ids come back from the floor, which the gateway row names only by
        // floor_id.
        Assert.Equal((gatewayMac, areaId, floor.site_id, floor.building_id, floor.id),
            ((int)found["mac"], (int)found["mapping_area_id"], (int)found["site_id"], (int)found["building_id"], (int)found["floor_id"]));
        // The gateway starts outside "99"; after the one-row SQL update it counts there.
        Assert.Equal(0, await select.GetTagGatewayDataCountAsync(Admin, "", name, "", "99", ""));
        Assert.Equal(1, await Sql($"UPDATE ds_tag_gateway SET status = 99 WHERE mac = {gatewayMac};"));
        Assert.Equal(1, await select.GetTagGatewayDataCountAsync(Admin, "", name, "", "99", ""));
        // An area id one past the mapped one returns nothing, so the area filter leaves out a
        // gateway mapped to another area.
        Assert.Empty(await select.GetTagGatewayDataListAsync(Admin, "", name, "", "", (areaId + 1).ToString(), 1, 15, "mac", true));
    }

    [Fact]
    public async Task AlarmCounts_LeaveOutTheOtherFamily_DaysOutsideTheRange_AndOtherSites()
    {
        var (site, _, floor) = await AddPlaceAsync("알람통계 사이트");
        uint asn = NewMac(), lsn = NewMac();
        await AddSensorAsync(asn, "ASN-400M", "복합형", site, floor);
        await AddSensorAsync(lsn, "LSN-404L", "혼합형", site, floor);
        // One alarm per family: code 4 on the ASN sensor at 2023-03-06 and code 16 on the LSN
        // sensor at 2023-03-09.
        Assert.Equal(1, await Sql($"INSERT INTO ds_alarm (mac, code, start_date) VALUES ({asn}, 4, '2023-03-06 09:15:00'), ({lsn}, 16, '2023-03-09 00:00:00');"));
        UserDataObject otherSiteUser = new UserDataObject(2, "site", site.id + 100000) { level = 2 };

        // The report asks for device type 0 (both families), DataAnalysisViewModel_MultiFire_Alarm for 1 and _HybridFire_Alarm
        // for 2. A row found builds an AlarmJoinDataObject, whose constructor makes commands over WPF mouse events, which this
        // host cannot load: only the filters that leave every row out can be run here.
        Assert.Empty(await select.GetAlarmCountInfo(2, site, null, null, Admin, "2023-03-06", "2023-03-08"));
        // In each of these two calls the only alarm within the dates belongs to the other family.
        // Type 2 over 03-06..03-08 misses the LSN alarm of 03-09, and type 1 over 03-07..03-09
        // misses the ASN alarm of 03-06.
        Assert.Empty(await select.GetAlarmCountInfo(1, site, null, null, Admin, "2023-03-07", "2023-03-09"));
        // Type 0 over 03-06..03-09 covers both alarms, so only the user's other site can empty the
        // result.
        Assert.Empty(await select.GetAlarmCountInfo(0, site, null, null, otherSiteUser, "2023-03-06", "2023-03-09"));
        // The same with Admin but a site object whose id matches no added place.
        Assert.Empty(await select.GetAlarmCountInfo(0, new SiteDataObject(site.id + 100000), null, null, Admin, "2023-03-06", "2023-03-09"));
    }

    [Fact]
    public async Task MultiFireSensorHistory_ListsOnly4in1_AndReadsTheDayInOrder()
    {
        var (site, _, floor) = await AddPlaceAsync("복합형이력 사이트");
        uint asn = NewMac();
        await AddSensorAsync(asn, "ASN-400M", "복합형", site, floor);
        await AddSensorAsync(NewMac(), "LSN-404L", "혼합형", site, floor);
        // Two readings on 2023-03-06, inserted out of time order, and one at 2023-03-07 00:00:00.
        Assert.Equal(1, await Sql("INSERT INTO ds_log_asn (mac, gwmac, recv_date, flame, smoke, temper, bat, rssi) VALUES " +
            $"({asn}, 1, '2023-03-06 10:00:00', 30, 5, 25, 90, 60), ({asn}, 1, '2023-03-06 09:00:00', 0, 1, -3, 91, 61), ({asn}, 1, '2023-03-07 00:00:00', 9, 9, 9, 9, 9);"));

        // DataAnalysisViewModel_MultiFire_Sensor: the paged sensor list (5 a page, type "전체"), then the chosen sensor's day.
        Assert.Equal(1, await select.GetMultiFireSensorCountAsync("", "전체", site, null, null));
        // Page 1, sorted by mac descending, 5 a page: only the ASN sensor is listed, not the LSN
        // sensor beside it.
        Assert.Equal(asn, Assert.Single(await select.GetMultiFireSensorDataListAsync(1, "mac", "DESC", "", "전체", site, null, null, 5)).mac);
        // The range 03-06 to 03-06 keeps both readings of that day and leaves out 03-07 00:00:00.
        List<ASNLogDataObject> day = await select.GetASNData_NormalLog(asn, "2023-03-06", "2023-03-06");
        // Readings come back oldest first, 09:00 before 10:00, with the negative temperature -3
        // kept.
        Assert.Equal(new[] { ("2023-03-06 09:00:00", 0, 1, -3, 91), ("2023-03-06 10:00:00", 30, 5, 25, 90) },
            day.Select(l => (l.recv_date, (int)l.flame, (int)l.smoke, l.temper, (int)l.bat)));
    }

    [Fact]
    public async Task HybridFireSensorHistory_ListsOnlyHybrid_AndReadsItsColumns()
    {
        var (site, _, floor) = await AddPlaceAsync("혼합형이력 사이트");
        uint lsn = NewMac();
        await AddSensorAsync(lsn, "LSN-406L", "혼합형", site, floor);
        await AddSensorAsync(NewMac(), "ASN-400M", "복합형", site, floor);
        // The 2023-03-05 reading lies before the range read below.
        Assert.Equal(1, await Sql("INSERT INTO ds_log_lsn (mac, gwmac, recv_date, flame, smoke, temper, bat, rssi) VALUES " +
            $"({lsn}, 1, '2023-03-08 23:59:59', 0, 7, 41, 88, 55), ({lsn}, 1, '2023-03-05 23:59:59', 0, 1, 1, 1, 1);"));

        // DataAnalysisViewModel_HybridFire_Sensor: the LSN log has no flame, so smoke, temperature and battery come one column earlier.
        Assert.Equal(1, await select.GetHybridFireSensorCountAsync("", "전체", site, null, null));
        // The LSN-406L sensor is counted and listed under "전체"; the ASN sensor is not.
        Assert.Equal(lsn, Assert.Single(await select.GetHybridFireSensorDataListAsync(1, "mac", "DESC", "", "전체", site, null, null, 5)).mac);
        // The range 03-06 to 03-08 keeps 03-08 23:59:59, so the end date covers its whole day.
        LSNLogDataObject reading = Assert.Single(await select.GetLSNData_NormalLog(lsn, "2023-03-06", "2023-03-08"));
        // rssi 55 and the other values come back as inserted.
        Assert.Equal(("2023-03-08 23:59:59", 7, 41, 88, 55), (reading.recv_date, (int)reading.smoke, reading.temper, (int)reading.bat, (int)reading.rssi));
    }
}
