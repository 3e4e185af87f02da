/*
 * Runs the settings pages' device jobs through the insert, update, delete and select queries their
 * view models call. Each test builds its own site, building and floor with AddPlaceAsync and adds
 * devices to it. Lists are asked for by family and type, with "전체" for every type, under each sort
 * column a tab header sends, and the single added row must come back each time. The Excel import
 * checks call ExcelUploadWindowViewModel's private methods through reflection, on an instance made
 * without its constructor. Each test ends by confirming that counts or lists drop back after a
 * delete.
 */
#nullable disable
using System.Reflection;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;

namespace BraveTor.Tests;

/// <summary>
/// The settings pages' device jobs (hybrid and add-on devices, Excel import checks, schedules added from AddScheduleWindow,
/// cameras and their sensor links) through the queries their view models call, against the DSDB proxy stand-in.
/// </summary>
[Collection("DSDB")]
public class DeviceSettingsTests : QueryTestBase
{
    /// <summary>The sort columns a device tab's headers send (ListOrderChangeCommand 1 to 8).</summary>
    private static readonly string[] SortColumns = { "type", "mac", "name", "site_name", "building_name", "floor_name", "create_date", "update_date" };

    [Fact]
    public async Task HybridSensorsAndGateways_ListedByFamilyAndType_SortedByEveryColumn()
    {
        var (site, _, floor) = await AddPlaceAsync("하이브리드 사이트");
        uint sensorMac = NewMac(), gatewayMac = NewMac();
        // An LSN-405L sensor counts as hybrid, and the AGW-447 gateway is listed among hybrid
        // gateways below.
        await AddSensorAsync(sensorMac, "LSN-405L", "차동식", site, floor);
        Assert.Equal(1, await insert.InsertFireGatewayDataAsync(new SOLDERAGatewayDataObject(gatewayMac, "AGW-447", "") { name = "중계기", site_id = site.id, floor_id = floor.id }));

        // Counts for "전체", for the sensor's own type and for another hybrid type: 1, 1 and 0.
        Assert.Equal((1, 1, 0), (await select.GetHybridFireSensorCountAsync("", "전체", site, null, null),
            await select.GetHybridFireSensorCountAsync("", "LSN-405L", site, null, null), await select.GetHybridFireSensorCountAsync("", "LSN-404L", site, null, null)));
        // The hybrid devices appear in neither the multi sensor count nor the multi gateway list.
        Assert.Equal(0, await select.GetMultiFireSensorCountAsync("", "전체", site, null, null));
        Assert.Empty(await select.GetMultiFireGatewayDataListAsync(1, "mac", "DESC", "", "전체", site, null, null, 10));
        // Every sort column must be accepted by both lists, ascending and descending.
        foreach (string column in SortColumns)
        {
            // The sensor's mac as text works as the search word, and the gateway is found by "중계",
            // a part of its name.
            SOLDERASensorDataObject sensor = Assert.Single(await select.GetHybridFireSensorDataListAsync(1, column, "ASC", sensorMac.ToString(), "전체", site, null, null, 10));
            Assert.Equal(("차동식", "3F"), (sensor.name, sensor.floor_name));
            SOLDERAGatewayDataObject gateway = Assert.Single(await select.GetHybridFireGatewayDataListAsync(1, column, "DESC", "중계", "전체", site, null, null, 10));
            Assert.Equal(gatewayMac, gateway.mac);
        }

        // The delete reports 1 row, after which the hybrid count is 0.
        Assert.Equal(1, await delete.DeleteFireSensorDataAsync(new SOLDERASensorDataObject(sensorMac, "LSN-405L", ""), 2, "tester"));
        Assert.Equal(0, await select.GetHybridFireSensorCountAsync("", "전체", site, null, null));
    }

    [Fact]
    public async Task AddOnDevicesAndGateways_AddEditSortDelete()
    {
        var (site, _, floor) = await AddPlaceAsync("부가설비 사이트");
        uint mac = NewMac(), gatewayMac = NewMac(), otherGatewayMac = NewMac();
        // The duplicate count by mac text goes from 0 to 1 with the insert and back to 0 after the
        // delete.
        Assert.Equal(0, await select.GetAdditionSensorDuplicateCountAsync(mac.ToString()));
        Assert.Equal(1, await insert.InsertAdditionSensorDataAsync(new SOLDERAAdditionDeviceDataObject(mac, "TIC", "") { name = "온도조절기", floor_id = floor.id }));
        Assert.Equal(1, await select.GetAdditionSensorDuplicateCountAsync(mac.ToString()));
        // The update finds the device by mac and changes its type from TIC to PM, so PM counts 1
        // and TIC 0.
        Assert.Equal(1, await update.UpdateAdditionSensorDataAsync(new SOLDERAAdditionDeviceDataObject(mac, "PM", "") { name = "미세먼지", floor_id = floor.id }));
        Assert.Equal((1, 0), (await select.GetAdditionSensorCountAsync("", "PM", site, null, null), await select.GetAdditionSensorCountAsync("", "TIC", site, null, null)));
        Assert.Equal(1, await insert.InsertFireGatewayDataAsync(new SOLDERAGatewayDataObject(gatewayMac, "AGW-400M", "") { name = "부가 중계기", site_id = site.id, floor_id = floor.id }));
        // Of the two gateways, only the AGW-400M one is listed and counted among add-on gateways.
        Assert.Equal(1, await insert.InsertFireGatewayDataAsync(new SOLDERAGatewayDataObject(otherGatewayMac, "MGW-100", "") { name = "다른 중계기", site_id = site.id, floor_id = floor.id }));

        foreach (string column in SortColumns)
        {
            // The site name is filled in from the floor id given at insert.
            SOLDERAAdditionDeviceDataObject device = Assert.Single(await select.GetAdditionSensorDataListAsync(1, column, "DESC", "", "전체", site, null, null));
            Assert.Equal((mac, "PM", "미세먼지", "부가설비 사이트"), (device.mac, device.type, device.name, device.site_name));
            Assert.Equal(gatewayMac, Assert.Single(await select.GetAdditionGatewayDataListAsync(1, column, "ASC", "", "전체", site, null, null)).mac);
        }
        Assert.Equal(1, await select.GetAdditionGatewayCountAsync("", "전체", site, null, null));

        Assert.Equal(1, await delete.DeleteAdditionSensorDataAsync(new SOLDERAAdditionDeviceDataObject(mac, "PM", "")));
        Assert.Equal(0, await select.GetAdditionSensorCountAsync("", "전체", site, null, null));
        Assert.Equal(0, await select.GetAdditionSensorDuplicateCountAsync(mac.ToString()));
    }

    [Fact]
    public async Task ExcelImport_ZoneLookupGivesTheIds_DuplicateMacAndUnknownTypeAreFlagged()
    {
        // A new mac is appended to the site name, so the zone lookup by name finds only this
        // test's site.
        var (site, building, floor) = await AddPlaceAsync("엑셀 사이트 " + NewMac());
        uint sensorMac = NewMac();
        await AddSensorAsync(sensorMac, "ASN-400M", "기존 감지기", site, floor);

        // The upload window's own checks, on a view model made without its window: each raises its flag or fills the row's ids.
        async Task<(ExcelRowDataObject Row, bool Zone, bool Mac, bool Type)> Check(string mac, string type, string floorName)
        {
            // Uninitialized skips the constructor, so its window is never made. The private field
            // set next hands it the select query object.
            ExcelUploadWindowViewModel upload = Uninitialized<ExcelUploadWindowViewModel>();
            typeof(ExcelUploadWindowViewModel).GetField("selectQuery_Postgre", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(upload, select);
            ExcelRowDataObject row = new ExcelRowDataObject { device_mac = mac, device_name = "신규", device_type = type, site_name = site.name, building_name = "A동", floor_name = floorName };
            // Each check is awaited through the Task that Invoke returns, before the flags are
            // read.
            foreach (string check in new[] { "CheckZoneError", "CheckMacDuplication_FireDevice" })
                await (Task)typeof(ExcelUploadWindowViewModel).GetMethod(check, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(upload, new object[] { row });
            // Reads one of the private bool flags the checks set.
            bool Flag(string name) => (bool)typeof(ExcelUploadWindowViewModel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(upload);
            return (row, Flag("_findZoneError"), Flag("_findMacDuplication"), Flag("_findTypeError"));
        }

        // A new mac, a known type and floor 3F: the row gets the three ids and no flag is raised.
        var fresh = await Check(NewMac().ToString(), "LSN-404L", "3F");
        Assert.Equal((site.id, building.id, floor.id, false, false, false), (fresh.Row.site_id, fresh.Row.building_id, fresh.Row.floor_id, fresh.Zone, fresh.Mac, fresh.Type));
        // Floor 9F does not exist on the site, so the zone flag is raised.
        Assert.True((await Check(NewMac().ToString(), "ASN-400M", "9F")).Zone);
        // The mac of the existing ASN sensor, given with a sensor type, raises the mac flag.
        Assert.True((await Check(sensorMac.ToString(), "ASN-400M", "3F")).Mac);
        // Sensors and gateways are checked each against their own table.
        Assert.False((await Check(sensorMac.ToString(), "AGW-400M", "3F")).Mac);
        // An unknown type raises the type flag, and the mac flag stays down even though the mac
        // exists.
        var unknown = await Check(sensorMac.ToString(), "ASN-999", "3F");
        Assert.Equal((true, false), (unknown.Type, unknown.Mac));
    }

    [Fact]
    public async Task HybridSchedule_AddedForSeveralSensors_ListedLoggedAndDeleted()
    {
        var (site, _, floor) = await AddPlaceAsync("스케줄 추가 사이트");
        // Random.Next's upper bound is exclusive, so temperMac falls in 40400000..40599998 and
        // smokeMac in 40600000..40699998.
        uint temperMac = 40400000 + (uint)Random.Shared.Next(0, 199_999), smokeMac = 40600000 + (uint)Random.Shared.Next(0, 99_999), multiMac = NewMac();
        await AddSensorAsync(temperMac, "LSN-404L", "정온식", site, floor);
        await AddSensorAsync(smokeMac, "LSN-406L", "광전식", site, floor);
        await AddSensorAsync(multiMac, "ASN-400M", "복합", site, floor);

        // AddScheduleWindow ("유무선화재") offers the hybrid sensors that have no schedule yet.
        List<SOLDERASensorDataObject> offered = await select.GetAddScheduleSensorDataListAsync("유무선화재", "mac", "ASC", site, null, null);
        // Only the two LSN sensors are offered, ascending by mac; the ASN sensor is not.
        Assert.Equal(new[] { temperMac, smokeMac }.Order(), offered.Select(sensor => sensor.mac));
        foreach (SOLDERASensorDataObject sensor in offered)
        {
            // Temperature filter with set time 18, release time 7 and week 31, read back unchanged
            // below.
            FilterDataObject filter = new FilterDataObject(sensor.mac) { filter_temper = true, filter_temper_set_time = 18, filter_temper_rel_time = 7, filter_temper_week = 31 };
            Assert.Equal(1, await insert.InsertFilterDataAsync(filter));
            // The logs written here and at the release below are counted at the end.
            Assert.Equal(1, await insert.InsertFilterLogAsync(filter, 2, 1, "tester", "야간"));
        }
        // Once scheduled, neither hybrid sensor is offered again, while the ASN sensor is still
        // offered under "복합화재".
        Assert.Empty(await select.GetAddScheduleSensorDataListAsync("유무선화재", "name", "DESC", site, null, null));
        Assert.Single(await select.GetAddScheduleSensorDataListAsync("복합화재", "site_name", "ASC", site, null, null));

        List<FilterDataObject> scheduled = await select.GetFilterSensorZoneDataListAsync("유무선화재", "mac", "DESC", site, null, null);
        // Descending by mac: smokeMac is at least 40600000 and temperMac below that, so the smoke
        // sensor comes first.
        Assert.Equal(new[] { smokeMac, temperMac }, scheduled.Select(filter => filter.mac));
        Assert.All(scheduled, filter => Assert.Equal((true, (byte)18, (byte)31), (filter.filter_temper, filter.filter_temper_set_time, filter.filter_temper_week)));

        // scheduled[0] is the smoke sensor; deleting its filter leaves only the temperature one
        // listed.
        Assert.Equal(1, await delete.DeleteFilterDataAsync(scheduled[0]));
        Assert.Equal(1, await insert.InsertFilterLogAsync(scheduled[0], 2, 3, "tester", "해제"));
        Assert.Equal(temperMac, Assert.Single(await select.GetFilterSensorZoneDataListAsync("유무선화재", "floor_name", "ASC", site, null, null)).mac);
        // Three log rows: the two adds and the one release written above.
        Assert.Equal(3, await selectLog.GetScheduleLogDataAsyncCnt(1, 30, "", From, To, "", 2, site, null, null));
    }

    [Fact]
    public async Task Cameras_AddEditLinkToSensorUnlinkAndDelete()
    {
        var (site, _, floor) = await AddPlaceAsync("CCTV 사이트");
        string name = "카메라-" + NewMac();
        uint sensorMac = NewMac();
        await AddSensorAsync(sensorMac, "ASN-400M", "연동 감지기", site, floor);
        // The camera is stored on the new floor, and the lists below reach it through that floor's
        // site.
        Assert.Equal(1, await insert.InsertCCTVDataAsync(new CCTVDataObject { name = name, ip = "10.0.0.5", port = 554, channel = 1, account = "admin", password = "pw", position = 90, company = "제조사", create_id = "tester", floor_id = floor.id }));

        Assert.Equal(1, await select.GetCCTVCountAsync(name, site, null, null));
        // The sort column carries the view alias vf.site_name, as the page sends it.
        CCTVDataObject camera = Assert.Single(await select.GetCCTVDataListAsync(1, "vf.site_name", "ASC", name, site, null, null, 10));
        Assert.Equal(("10.0.0.5", 554, 90, "3F"), (camera.ip, camera.port, camera.position, camera.floor_name));
        // The page saves an edit as a new object with the row's id and the form's fields and floor.
        Assert.Equal(1, await update.UpdateCCTVDataAsync(new CCTVDataObject { id = camera.id, name = name, ip = "10.0.0.6", port = 8554, channel = 2, account = "admin", password = "pw2", position = 180, company = "제조사", update_id = "tester", floor_id = floor.id }));
        // Sorting by port DESC returns the edited row with its new ip, port and position.
        CCTVDataObject edited = Assert.Single(await select.GetCCTVDataListAsync(1, "port", "DESC", name, site, null, null, 10));
        Assert.Equal(("10.0.0.6", 8554, 180, "3F"), (edited.ip, edited.port, edited.position, edited.floor_name));

        // CCTVMappingWindow lists the cameras of the sensor's floor; choosing one links it, the page then shows it on the sensor's row.
        Assert.Equal(camera.id, Assert.Single(await select.GetCCTVDataListAsync(floor.id, name, " ip asc, ")).id);
        // Reads the one sensor on this floor from the mapping list, with the camera fields joined
        // to it.
        async Task<SOLDERASensorDataObject> Row() => Assert.Single(await select.GetCCTVMappingSensorDataListAsync("cam.name", "ASC", site, null, floor, 0));
        // Linking writes the camera id on the sensor, and the row then shows that camera's id,
        // name and ip.
        Assert.Equal(1, await update.UpdateCCTVMapping(sensorMac, camera.id));
        SOLDERASensorDataObject linked = await Row();
        Assert.Equal((camera.id, name, "10.0.0.6"), (linked.mapping_cctv_id, linked.mapping_cctv_name, linked.mapping_cctv_ip));
        // After unlinking, the row reads id 0 and an empty name rather than null.
        Assert.Equal(1, await delete.DeleteCCTVMapping(sensorMac));
        SOLDERASensorDataObject unlinked = await Row();
        Assert.Equal((0u, ""), (unlinked.mapping_cctv_id, unlinked.mapping_cctv_name));

        // Deleting a camera releases the sensors linked to it.
        Assert.Equal(1, await update.UpdateCCTVMapping(sensorMac, camera.id));
        // Deleting the camera removes it from the count and clears the sensor's mapping id.
        Assert.Equal(1, await delete.DeleteCCTVDataAsync(camera));
        Assert.Equal(0, await select.GetCCTVCountAsync(name, site, null, null));
        Assert.Equal(0u, (await Row()).mapping_cctv_id);
    }
}
