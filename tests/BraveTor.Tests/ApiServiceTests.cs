using System.Net.Http;
using System.Security.Cryptography;
using BraveTor.Commons;
using BraveTor.Models;
using BraveTor.RestApi;

namespace BraveTor.Tests;

/// <summary>
/// The client's REST calls (RestApi/ApiService.cs) as its view models make them, against the account API stand-in
/// (stubs/AccountApi) that .ci/run starts over the schema's ds_user table. BRAVETOR_ACCOUNT_API names its base
/// address (the setting AppConfig:ApiBaseUrl that App copies into ApiService.BaseUrl).
/// </summary>
[Collection("AccountApi")]
public class ApiServiceTests
{
    private readonly ApiService api = new ApiService();

    public ApiServiceTests()
    {
        ApiService.BaseUrl = Environment.GetEnvironmentVariable("BRAVETOR_ACCOUNT_API") ?? "http://127.0.0.1:5080/api/v0/";
    }

    /// <summary>Registers a new user as SettingPageViewModel_User does (plain password) and returns its id.</summary>
    private async Task<string> RegisterAsync(string password)
    {
        string id = "t" + Guid.NewGuid().ToString("N")[..12];
        UserDataObject user = new UserDataObject(0, id, 1)
        {
            login_pw = password,
            name = "테스트",
            phone = "010-0000-0000",
            company = "BraveTor",
            level = 4,
            sms = true,
        };
        ApiResultDataObject? result = await api.RegisterAsync(user);
        Assert.True(result!.success, result.message);
        return id;
    }

    // Register a user, then log in with it; the same id cannot be registered twice.
    [Fact]
    public async Task Register_ThenLoginAsThatUser()
    {
        string id = await RegisterAsync("Passw0rd!23");

        LoginResponseDataObject login = await api.LoginAsync(id, "Passw0rd!23", MachineFingerPrint.Generate());

        Assert.True(login.success, login.message);
        Assert.False(string.IsNullOrEmpty(login.token));
        Assert.Equal(id, login.user.id);
        Assert.True(login.user.no > 0);
        Assert.Equal(1, login.user.site);
        Assert.Equal(4, login.user.level);
        Assert.True(login.user.sms);

        UserDataObject again = new UserDataObject(0, id, 1) { login_pw = "Other0ne!23", name = "중복" };
        ApiResultDataObject? duplicate = await api.RegisterAsync(again);
        Assert.False(duplicate!.success);
        Assert.False(string.IsNullOrEmpty(duplicate.message));
    }

    // A refused login (HTTP 401) still hands the server's message to the login page.
    [Fact]
    public async Task Login_WrongPassword_ReturnsServersMessage()
    {
        string id = await RegisterAsync("Passw0rd!23");

        LoginResponseDataObject login = await api.LoginAsync(id, "wrong-password", "fp");

        Assert.False(login.success);
        Assert.False(string.IsNullOrEmpty(login.message));
        Assert.DoesNotContain("서버 오류", login.message);
        Assert.Null(login.user);
    }

    // Auto-login: the stored token logs the same user in; another token is refused.
    [Fact]
    public async Task TokenLogin_AcceptsTheIssuedToken_RefusesAnother()
    {
        string id = await RegisterAsync("Passw0rd!23");
        LoginResponseDataObject login = await api.LoginAsync(id, "Passw0rd!23", "fp");

        LoginResponseDataObject byToken = await api.LoginTokenAsync(id, login.token);
        LoginResponseDataObject byOther = await api.LoginTokenAsync(id, "not-a-token");

        Assert.True(byToken.success, byToken.message);
        Assert.Equal(login.user.no, byToken.user.no);
        Assert.False(byOther.success);
    }

    // UserEditWindowViewModel: the old password is checked; afterwards only the new one logs in.
    [Fact]
    public async Task UpdatePassword_ChecksOldPassword_ThenOnlyNewOneLogsIn()
    {
        string id = await RegisterAsync("Passw0rd!23");
        string token = (await api.LoginAsync(id, "Passw0rd!23", "fp")).token;

        ApiResultDataObject? wrongOld = await api.UpdatePasswordAsync("not-the-old-one", "N3wPassw0rd!", token);
        ApiResultDataObject? changed = await api.UpdatePasswordAsync("Passw0rd!23", "N3wPassw0rd!", token);

        Assert.False(wrongOld!.success);
        Assert.True(changed!.success, changed.message);
        Assert.False((await api.LoginAsync(id, "Passw0rd!23", "fp")).success);
        Assert.True((await api.LoginAsync(id, "N3wPassw0rd!", "fp")).success);
    }

    // No server at the address: the login page gets the client's own "cannot connect" message.
    [Fact]
    public async Task Login_ServerUnreachable_ReturnsConnectMessage()
    {
        using System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        ApiService.BaseUrl = "http://127.0.0.1:" + port + "/api/v0/";

        LoginResponseDataObject login = await api.LoginAsync("anyone", "pw", "fp");

        Assert.False(login.success);
        Assert.Equal("로그인 서버에 연결할 수 없습니다.", login.message);
    }

    // App.CheckUpdateAsync's rule: a manifest from the update stand-in is refused under the public key App.xaml.cs
    // holds, since no key here can sign for it; the same signature passes under the key that made it.
    [Fact]
    public async Task UpdateManifest_SignedByAnotherKey_IsRefused()
    {
        const string UpdatePublicKeyBase64 = "MIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEA4XxzWdWtcSY+ukMEUFocJa8uVoMqLHGw05RJRRTTuFP2xV0p94bWrlBiooptkmS9Z1+Fz2qC88/Up1EL25MJ712VIIFoAv3uuVJX3+Dsnzbhf2A4VnlYtDv0kb/IF5rehFthedBzRsTjJPWVTJFde7EJMNHrCIMet9XVauMkdH1igrSIN2yrL8sTAl/Du/2CrqlTeydCbm4ZgZVv05ctiThCigUND6JYdG8SItcBbQHpuI/UW/oNRMT2IMC2Bdy/zQUx2OnjC8R/oU+nTw9GPoTXdGcXSrasPQHqDooEjYCWfpjlAzVWdP1zknJ0tmU61aadHjKrpzX3o6lghxOChSENBtoUwyA3mOK7P8W7JmXqHKA9sPUDF8azQz4Itqx/5zk1buVPIn+uMO7cJEd9+x9hkepYBfAwp69BNulqRRGdc2qi7DtQEln0FrU3lsUzhxZJ9wMJGmf0bX0o2EGBkD4W5Bdxm8S7MtwTaZqNMNpLwFM/1gQHZ0XTHoSycfGtAgMBAAE=";
        using Sandbox box = new Sandbox();
        string folder = Path.Combine(box.Root, "served");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "BraveTor.exe"), "client");
        string updateBase = box.ServeUpdates(folder).Replace("version.json", "");

        using HttpClient client = new HttpClient();
        byte[] manifest = await client.GetByteArrayAsync(updateBase + "version.json");
        using RSA other = RSA.Create(3072);
        File.WriteAllText(Path.Combine(folder, "version.json.sig"),
            Convert.ToBase64String(other.SignData(manifest, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)));
        string signature = await client.GetStringAsync(updateBase + "version.json.sig");

        Crypto crypto = new Crypto();
        Assert.False(crypto.VerifyRsaSignature(manifest, signature, UpdatePublicKeyBase64));
        Assert.True(crypto.VerifyRsaSignature(manifest, signature, Convert.ToBase64String(other.ExportSubjectPublicKeyInfo())));
    }
}
