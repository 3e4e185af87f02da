#nullable disable
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Models;
using BraveTor.RestApi;

namespace BraveTor.Tests;

/// <summary>
/// The main window's jobs that rest on queries, as their view models make them: the fire and tag alarm confirmation
/// of AlarmConfirmWindow, the account edit of UserEditWindow and the status cards. (EventPage's live lists are not
/// here: their queries build AlarmJoinDataObject, whose row commands name WPF's MouseButtonEventArgs.)
/// </summary>
[Collection("DSDB")]
public class MainWindowQueryTests : QueryTestBase
{
    private static async Task<string> One(string sql) => Assert.Single(Assert.Single(await SOLDERAQueryClient.Instance.TrySelectQuery(sql)));

    /// <summary>A 4-in-1 sensor in alarm (code 5: smoke and flame) with an open alarm, as the SC backend leaves them.</summary>
    private async Task<uint> AddFireAlarmAsync(uint mac, SiteDataObject site, FloorDataObject floor)
    {
        await AddSensorAsync(mac, "ASN-400M", "3F 감지기", site, floor);
        Assert.Equal(1, await SOLDERAQueryClient.Instance.TryExecuteQuery($"UPDATE ds_sensor SET code = 5, status = 1 WHERE mac = {mac};"));
        return uint.Parse(await One($"INSERT INTO ds_alarm (mac, code, start_date) VALUES ({mac}, 5, NOW()) RETURNING alarm_id;"));
    }

    /// <summary>A worker's tag with an open emergency alarm (code 1) that also set its accel alarm.</summary>
    private async Task<uint> AddTagAlarmAsync(uint tagMac)
    {
        Assert.Equal(1, await SOLDERAQueryClient.Instance.TryExecuteQuery($"INSERT INTO ds_tag (mac, name, type, accel_zero_alarm) VALUES ({tagMac}, '헬멧 1', '헬멧형 태그', 1);"));
        return uint.Parse(await One($"INSERT INTO ds_tag_alarm (mac, code, start_date, user_name) VALUES ({tagMac}, 1, NOW(), '홍길동') RETURNING alarm_id;"));
    }

    // AlarmConfirmWindowViewModel.Confirm, fire branch: the sensor goes back to normal, the alarm gets its confirm time,
    // user, type and memo (as the sensor window's recent alarms show them) and no longer marks the sensor on the map.
    // The A7 CA A1 frame that follows is checked in ScProtocolTests.
    [Fact]
    public async Task FireAlarmConfirm_ResetsSensor_RecordsConfirm()
    {
        var (site, _, floor) = await AddPlaceAsync("화재 확인 사이트");
        uint mac = NewMac();
        uint alarmId = await AddFireAlarmAsync(mac, site, floor);
        Assert.Equal((byte)5, (await select.GetAlarmMacDicAsync(floor.id))[mac]);

        Assert.Equal(1, await update.SetSensorDataAsyncRet(mac));
        Assert.Equal(1, await update.SetAlarmData(alarmId, 7, 3, "현장 확인 'A' 완료\n"));

        SOLDERASensorDataObject sensor = await select.GetSensorDataAsync(floor.id, mac);
        Assert.Equal((0, (byte)0), (sensor.status, sensor.code));
        AlarmDataObject confirmed = Assert.Single(await select.GetRecentAlarmMacDataAsync(mac));
        Assert.Equal((alarmId, 7, 3, "현장 확인 'A' 완료\n"), (confirmed.id, confirmed.user_id, confirmed.confirm_id, confirmed.message));
        Assert.False(string.IsNullOrEmpty(confirmed.confirm_date));
        Assert.DoesNotContain(mac, (await select.GetAlarmMacDicAsync(floor.id)).Keys);
    }

    // AlarmConfirmWindowViewModel.Confirm, tag branch: the alarm gets its confirm time, user and memo (as the tag alarm
    // log shows them) and the tag's accel alarm is cleared.
    [Fact]
    public async Task TagAlarmConfirm_RecordsUserAndMemo_ClearsAccelAlarm()
    {
        uint tagMac = NewMac();
        uint alarmId = await AddTagAlarmAsync(tagMac);

        Assert.Equal(1, await update.SetTagAlarmData(alarmId, tagMac, "admin", "작업자 이상 없음"));

        var logged = Assert.Single(await selectLog.GetTagAlarmLogDataListAsync(1, 30, tagMac.ToString(), From, To, "", 1, "", new UserDataObject(1, "admin", 0) { level = 1 }));
        Assert.Equal(((int)alarmId, "admin", "작업자 이상 없음", "홍길동"), (logged.id, logged.confirm_user, logged.confirm_cause, logged.worker_name));
        Assert.NotEqual("", logged.confirm_date);
        Assert.Equal("0", await One($"SELECT accel_zero_alarm FROM ds_tag WHERE mac = {tagMac};"));
    }

    // UserEditWindowViewModel.CmdSaveDevice (type 0): the account is updated, then a user log "계정 변경" is written with
    // the new values and the PC's address; the user log page of the user's site lists it.
    [Fact]
    public async Task AccountEdit_UpdatesUser_WritesUserLog()
    {
        var (site, building, _) = await AddPlaceAsync("계정 사이트");
        string loginId = "ue" + Guid.NewGuid().ToString("N")[..10];
        Assert.Equal(1, await insert.InsertUserDataAsync(new UserDataObject(0, loginId, site.id) { login_pw = "x", name = "김철수", phone = "010-1234-5678", level = 3, building = building.id, sms = true }));
        UserDataObject user = Assert.Single(await select.GetUserDataListAsync(1, "login_id", "asc", loginId));
        UserDataObject edited = new UserDataObject(user.no, loginId, site.id) { name = "김영수", phone = "010-9876-5432", level = 3, building = building.id, sms = false };

        Assert.Equal(1, await update.UpdateUserDataAsync(edited));
        Assert.Equal(1, await insert.InsertUserLogAsync(edited, "10.0.0.5", "", "계정 변경"));

        UserDataObject read = Assert.Single(await select.GetUserDataListAsync(1, "login_id", "asc", loginId));
        Assert.Equal(("김영수", "010-9876-5432", false), (read.name, read.phone, read.sms));
        UserDataObject siteAdmin = new UserDataObject(1, "admin", site.id) { level = 2 };
        UserLogDataObject log = Assert.Single(await selectLog.GetUserEditLogDataListAsync(1, 30, loginId, From, To, "", 1, "", siteAdmin));
        Assert.Equal(("김영수", "010-9876-5432", (byte)3, "10.0.0.5", "계정 변경"), (log.name, log.phone, log.user_level, log.ipv4, log.note));
    }

    // MainWindowViewModel.GetDeviceStatusData for a building manager (level 3): the cards count the devices of the
    // user's building.
    [Fact]
    public async Task StatusCards_BuildingManager_CountsOwnBuilding()
    {
        var (site, building, floor) = await AddPlaceAsync("건물 현황 사이트");
        var (_, otherBuilding, _) = await AddPlaceAsync("다른 현황 사이트");
        await AddSensorAsync(NewMac(), "ASN-400M", "감지기", site, floor);

        DeviceStatusDataObject own = Assert.Single(await select.GetStatusMainWindowDevice(3, site.id, building.id));
        DeviceStatusDataObject other = Assert.Single(await select.GetStatusMainWindowDevice(3, site.id, otherBuilding.id));

        Assert.Equal((1, 1), (own.total_4in1, own.drop_4in1));
        Assert.Equal(0, other.total_4in1);
    }
}

/// <summary>
/// An account API stand-in of these tests' own on a free port: its log (standard output) holds the code that
/// verifyEmail sends by e-mail. It works on the database of BRAVETOR_PG, by default the README's.
/// </summary>
public sealed class MailedCodeApi : IDisposable
{
    private readonly Process server;
    private readonly List<string> lines = new List<string>();
    public readonly string BaseUrl;

    public MailedCodeApi()
    {
        using TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string pg = Environment.GetEnvironmentVariable("BRAVETOR_PG") ?? "Host=127.0.0.1;Username=bravetor;Password=bravetor;Database=bravetor";
        server = Process.Start(new ProcessStartInfo(Sandbox.BuiltFile("stubs/AccountApi", "AccountApi"), [port.ToString(), pg]) { RedirectStandardOutput = true });
        server.OutputDataReceived += (_, e) => { lock (lines) { if (e.Data != null) lines.Add(e.Data); } };
        server.BeginOutputReadLine();
        Logged("LISTEN");
        BaseUrl = "http://127.0.0.1:" + port + "/api/v0/";
    }

    /// <summary>The first log line that holds the text, waited for up to 10 s.</summary>
    public string Logged(string text)
    {
        for (int i = 0; i < 100; i++)
        {
            lock (lines)
            {
                string line = lines.FirstOrDefault(l => l.Contains(text));
                if (line != null)
                    return line;
            }
            Thread.Sleep(100);
        }
        throw new TimeoutException("not logged: " + text);
    }

    public string CodeSentTo(string id) => Logged("VERIFY CODE id=" + id + " code=")[^6..];

    public void Dispose()
    {
        server.Kill(true);
        server.Dispose();
    }
}

/// <summary>
/// VerifyEmailWindowViewModel (the level-1 login's e-mail code) and PasswordResetWindowViewModel (a forgotten
/// password) through ApiService. ApiService.BaseUrl is static, so these share a collection with ApiServiceTests.
/// </summary>
[Collection("AccountApi")]
public class MailedCodeTests : IClassFixture<MailedCodeApi>
{
    private readonly ApiService api = new ApiService();
    private readonly MailedCodeApi server;

    public MailedCodeTests(MailedCodeApi server)
    {
        this.server = server;
        ApiService.BaseUrl = server.BaseUrl;
    }

    private async Task<string> RegisterAsync(string password)
    {
        string id = "m" + Guid.NewGuid().ToString("N")[..12];
        ApiResultDataObject registered = await api.RegisterAsync(new UserDataObject(0, id, 1) { login_pw = password, name = "관리자", phone = "010-0000-0000", company = "BraveTor", level = 1 });
        Assert.True(registered.success, registered.message);
        return id;
    }

    private static string Other(string code) => ((int.Parse(code) + 1) % 1000000).ToString("D6");

    // After the password, a level-1 login sends a code to the account's e-mail (with the new token); only that code
    // passes checkVerifyCode.
    [Fact]
    public async Task LoginEmailCode_OnlyTheSentCodePasses()
    {
        string id = await RegisterAsync("Passw0rd!23");
        string token = (await api.LoginAsync(id, "Passw0rd!23", MachineFingerPrint.Generate())).token;

        ApiResultDataObject sent = await api.VerifyEmailAsync(id, token);
        string code = server.CodeSentTo(id);
        ApiResultDataObject wrong = await api.CheckVerifyCodeAsync(id, token, Other(code));
        ApiResultDataObject right = await api.CheckVerifyCodeAsync(id, token, code);

        Assert.True(sent.success, sent.message);
        Assert.True(wrong.success && !wrong.result);
        Assert.True(right.success && right.result, right.message);
    }

    // The reset window, before login: code to the id's e-mail, code checked, then id + code + new password; a wrong
    // code changes nothing, the right one makes only the new password log in.
    [Fact]
    public async Task PasswordReset_WithTheMailedCode_ReplacesPassword()
    {
        string id = await RegisterAsync("Passw0rd!23");

        Assert.True((await api.VerifyEmailAsync(id, "")).success);
        string code = server.CodeSentTo(id);
        Assert.True((await api.CheckVerifyCodeAsync(id, "", code)).result);
        ApiResultDataObject refused = await api.resetPasswordAsync(id, Other(code), "N3wPassw0rd!");
        ApiResultDataObject reset = await api.resetPasswordAsync(id, code, "N3wPassw0rd!");

        Assert.False(refused.success);
        Assert.True(reset.success, reset.message);
        Assert.False((await api.LoginAsync(id, "Passw0rd!23", "fp")).success);
        Assert.True((await api.LoginAsync(id, "N3wPassw0rd!", "fp")).success);
    }
}
