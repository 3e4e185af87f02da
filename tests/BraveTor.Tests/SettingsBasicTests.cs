#nullable disable
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Models;
using BraveTor.RestApi;

namespace BraveTor.Tests;

/// <summary>
/// The basic settings pages' jobs (users, the zone tree and its map, per-site alarm options) through the query and
/// REST calls their commands make, against the DSDB proxy and account API stand-ins.
/// </summary>
[Collection("DSDB")]
public class SettingsBasicTests : QueryTestBase
{
    private async Task<UserDataObject> AddUserAsync(string loginId)
    {
        Assert.Equal(1, await insert.InsertUserDataAsync(new UserDataObject(0, loginId, 0) { login_pw = "x", name = "설정 테스트", phone = "010-1111-2222", level = 3 }));
        return Assert.Single(await select.GetUserDataListAsync(1, "login_id", "ASC", loginId));
    }

    // PasswordResetCommand: the reset stores the SHA-256 of the default password, so the user logs in with it, and is logged.
    [Fact]
    public async Task PasswordReset_UserLogsInWithTheDefault()
    {
        string loginId = "qtreset" + Guid.NewGuid().ToString("N")[..10];
        UserDataObject user = await AddUserAsync(loginId);

        user.login_pw = new Crypto().Algorithm_SHA256_Encypt("<DEFAULT_RESET_PASSWORD>");
        Assert.Equal(1, await update.UpdatePasswordDataAsync(user));
        Assert.Equal(1, await insert.InsertUserLogAsync(user, "127.0.0.1", "", "비밀번호 초기화"));

        ApiService.BaseUrl = Environment.GetEnvironmentVariable("BRAVETOR_ACCOUNT_API") ?? "http://127.0.0.1:5080/api/v0/";
        LoginResponseDataObject login = await new ApiService().LoginAsync(loginId, "<DEFAULT_RESET_PASSWORD>", MachineFingerPrint.Generate());
        Assert.True(login.success, login.message);

        Assert.Equal(1, await delete.DeleteUserDataAsync(user));
    }

    // AreaSaveCommand and the map preview: a floor's areas, and a site's buildings, keep the polygon and label position
    // saved for them; SafeZoneCommand sets and clears an area's safe-zone flag.
    [Fact]
    public async Task AreaPolygon_SavedPerMapLevel_AndSafeZoneFlag()
    {
        var (site, building, floor) = await AddPlaceAsync("구역 지도 사이트");
        Assert.Equal(1, await insert.AddDataAsyncRet(new AreaDataObject(site.id, building.id, floor.id, 1) { name = "작업장" }));
        int areaId = await select.GetRecentAdded_AreaID();

        Assert.Equal(1, await update.UpdateTagAreaDataAsync(floor, areaId, "작업장", "10,20|110,20|110,80", "60,50"));
        TagAreaDataObject area = Assert.Single(await select.GetTagAreaInfoDataListAsync(floor.id, AreaLevel.Floor));
        Assert.Equal((areaId, AreaLevel.Area, "10,20|110,20|110,80", 60.0, 50.0), (area.id, area.level, area.tag_strct_layout, area.tag_bubble_xpos, area.tag_bubble_ypos));

        Assert.Equal(1, await update.UpdateTagAreaDataAsync(site, building.id, "A동", "0,0|50,0|50,50", "25,25"));
        TagAreaDataObject onSite = Assert.Single(await select.GetTagAreaInfoDataListAsync(site.id, AreaLevel.Site));
        Assert.Equal((building.id, AreaLevel.Building, "0,0|50,0|50,50", 25.0), (onSite.id, onSite.level, onSite.tag_strct_layout, onSite.tag_bubble_xpos));

        Assert.Equal(1, await update.UpdateAreaSafeZoneDataAsync(areaId, true));
        Assert.True(Assert.Single(await select.GetAreaDataListAsync(floor.id, site.id, building.id)).safe_zone);
        Assert.Equal(1, await update.UpdateAreaSafeZoneDataAsync(areaId, false));
        Assert.False(Assert.Single(await select.GetAreaDataListAsync(floor.id, site.id, building.id)).safe_zone);
    }

    // The floor and area delete menus refuse while a device is on the floor or a tag gateway is mapped to the area.
    [Fact]
    public async Task FloorAndAreaDelete_RefusedWhileDevicesMapped()
    {
        var (site, building, floor) = await AddPlaceAsync("삭제 거부 사이트");
        Assert.Equal(1, await insert.AddDataAsyncRet(new AreaDataObject(site.id, building.id, floor.id, 1) { name = "출입구" }));
        int areaId = await select.GetRecentAdded_AreaID();
        Assert.Equal((0, 0), (await select.GetFloorMappingDeviceCount(floor.id), await select.GetTagAreaMappingGatewayCount(areaId)));

        await AddSensorAsync(NewMac(), "ASN-400M", "층 감지기", site, floor);
        Assert.Equal(1, await SOLDERAQueryClient.Instance.TryExecuteQuery(
            $"INSERT INTO ds_tag_gateway (mac, name, type, floor_id, mapping_area_id, gate_yn) VALUES ({NewMac()}, 'LF', 'LF', {floor.id}, {areaId}, 'N');"));

        Assert.Equal((1, 1), (await select.GetFloorMappingDeviceCount(floor.id), await select.GetTagAreaMappingGatewayCount(areaId)));
    }

    // SettingPage_SiteAlarm: each option is stored on its site; the hybrid drop time is entered in minutes, stored in
    // seconds (the view model multiplies by 60) and read back in minutes.
    [Fact]
    public async Task SiteAlarmOptions_StoredPerSite()
    {
        var (site, _, _) = await AddPlaceAsync("알람 옵션 사이트");

        Assert.Equal(1, await update.UpdateSingleAlarmFilterDataAsync(site.id, true));
        Assert.Equal(1, await update.UpdateLowBatteryFilterDataAsync(site.id, true));
        Assert.Equal(1, await update.UpdateLowBatteryRangeDataAsync(site.id, 25));
        Assert.Equal(1, await update.UpdateOblalix4in1DropTimeDataAsync(site.id, 30));
        Assert.Equal(1, await update.UpdateOblalixHybridDropTimeDataAsync(site.id, 5 * 60));
        Assert.Equal(1, await update.UpdateOblalixGatewayDropTimeDataAsync(site.id, 40));

        SiteDataObject read = Assert.Single(await select.GetSiteDataListAsync(), s => s.id == site.id);
        Assert.Equal((true, true, 25, 30, 5, 40),
            (read.single_alarm_filter, read.low_battery_filter, read.low_battery_range, read.asn_drop_time, read.lsn_drop_time, read.gw_drop_time));
    }
}
