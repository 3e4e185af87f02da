// Stand-in for the REST account API that BraveTor's RestApi/ApiService.cs calls.
// Usage: AccountApi <port> <npgsql-connection-string>
// Serves POST http://127.0.0.1:<port>/api/v0/{login/pc, tokenLogin/pc, register, updatePassword, verifyEmail,
// checkVerifyCode, resetPassword} over the ds_user table of BraveTor/src/schema.sql. Passwords arrive in plain
// text and are compared in the form the client itself stores in ds_user.login_pw (Crypto.Algorithm_SHA256_Encypt).
// A login issues a token, kept in ds_user.current_jwt_pc and checked on the Bearer calls. The verify code is written
// to this program's log instead of an e-mail.
using Npgsql;
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

class Program
{
    private const string Prefix = "/api/v0/";

    private static NpgsqlDataSource DataSource;

    /// <summary>login_id -> the last verify code sent for it.</summary>
    private static readonly ConcurrentDictionary<string, string> VerifyCodes = new ConcurrentDictionary<string, string>();

    private const string UserSelect =
        "SELECT u.user_id, u.login_id, u.site_id, u.name, u.phone, u.user_level, u.sms_yn, u.company, " +
        "s.site_name, u.building_id, b.building_name, u.login_pw " +
        "FROM ds_user u LEFT JOIN ds_site s ON s.site_id = u.site_id LEFT JOIN ds_building b ON b.building_id = u.building_id ";

    static async Task<int> Main(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: AccountApi <port> <npgsql-connection-string>");
            return 2;
        }
        DataSource = NpgsqlDataSource.Create(args[1]);

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Log("LISTEN http://127.0.0.1:" + port + Prefix);

        while (true)
        {
            HttpListenerContext context = await listener.GetContextAsync();
            _ = Task.Run(() => Handle(context));
        }
    }

    private static async Task Handle(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath;
        int status;
        object answer;
        try
        {
            using StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            string body = await reader.ReadToEndAsync();
            using JsonDocument doc = JsonDocument.Parse(body.Length == 0 ? "{}" : body);
            JsonElement json = doc.RootElement;
            string auth = context.Request.Headers["Authorization"];
            string token = auth != null && auth.StartsWith("Bearer ") ? auth.Substring(7).Trim() : "";

            (status, answer) = context.Request.HttpMethod != "POST" || !path.StartsWith(Prefix)
                ? (404, Fail("not found"))
                : path.Substring(Prefix.Length) switch
                {
                    "login/pc" => await Login(Str(json, "id"), Str(json, "pw")),
                    "tokenLogin/pc" => await TokenLogin(Str(json, "id"), token),
                    "register" => await Register(json),
                    "updatePassword" => await UpdatePassword(token, Str(json, "old_pw"), Str(json, "new_pw")),
                    "verifyEmail" => await VerifyEmail(Str(json, "id"), token),
                    "checkVerifyCode" => await CheckVerifyCode(Str(json, "id"), token, Str(json, "code")),
                    "resetPassword" => await ResetPassword(Str(json, "id"), Str(json, "verify_Code"), Str(json, "new_password")),
                    _ => (404, Fail("not found")),
                };
        }
        catch (Exception ex)
        {
            Log("ERROR " + path + " " + ex.Message);
            (status, answer) = (500, Fail("server error: " + ex.Message));
        }

        byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(answer);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
        Log(context.Request.HttpMethod + " " + path + " -> " + status + " " + Encoding.UTF8.GetString(bytes));
    }

    private static async Task<(int, object)> Login(string id, string pw)
    {
        Dictionary<string, object> user = await FindUser("WHERE u.login_id = @id", ("id", id));
        if (user == null || pw == null || (string)user["login_pw"] != Hash(pw))
            return (401, Fail("아이디 또는 비밀번호가 올바르지 않습니다."));

        string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        await Execute("UPDATE ds_user SET current_jwt_pc = @token WHERE user_id = @no", ("token", token), ("no", user["no"]));
        return (200, LoginAnswer(user, token));
    }

    private static async Task<(int, object)> TokenLogin(string id, string token)
    {
        Dictionary<string, object> user = token == "" ? null
            : await FindUser("WHERE u.login_id = @id AND u.current_jwt_pc = @token", ("id", id), ("token", token));
        if (user == null)
            return (401, Fail("로그인 정보가 만료되었습니다. 다시 로그인해주세요."));
        return (200, LoginAnswer(user, token));
    }

    private static async Task<(int, object)> Register(JsonElement json)
    {
        string pw = Str(json, "login_pw");
        if (string.IsNullOrEmpty(Str(json, "login_id")) || string.IsNullOrEmpty(pw))
            return (400, Fail("아이디와 비밀번호를 입력해주세요."));
        try
        {
            await Execute(
                "INSERT INTO ds_user (login_id, login_pw, name, phone, user_level, sms_yn, site_id, company) " +
                "VALUES (@login_id, @login_pw, @name, @phone, @user_level, @sms_yn, @site_id, @company)",
                ("login_id", Str(json, "login_id")), ("login_pw", Hash(pw)), ("name", Str(json, "name")),
                ("phone", Str(json, "phone")), ("user_level", Int(json, "user_level")),
                ("sms_yn", json.TryGetProperty("sms_yn", out JsonElement sms) && sms.ValueKind == JsonValueKind.True),
                ("site_id", Int(json, "site_id")), ("company", Str(json, "company")));
        }
        catch (PostgresException ex) when (ex.SqlState == PostgresErrorCodes.UniqueViolation)
        {
            return (409, Fail("이미 사용 중인 아이디입니다."));
        }
        return (200, Ok(true));
    }

    private static async Task<(int, object)> UpdatePassword(string token, string oldPw, string newPw)
    {
        Dictionary<string, object> user = await UserByToken(token);
        if (user == null)
            return (401, Fail("로그인 정보가 만료되었습니다. 다시 로그인해주세요."));
        if (oldPw == null || (string)user["login_pw"] != Hash(oldPw))
            return (400, Fail("기존 비밀번호가 올바르지 않습니다."));
        if (string.IsNullOrEmpty(newPw))
            return (400, Fail("신규 비밀번호를 입력해주세요."));
        await Execute("UPDATE ds_user SET login_pw = @pw WHERE user_id = @no", ("pw", Hash(newPw)), ("no", user["no"]));
        return (200, Ok(true));
    }

    /// <summary>
    /// The caller's token, when one is sent, must belong to the account named by id; without a token (the
    /// password-reset window, before login) the code is sent for the id alone.
    /// </summary>
    private static async Task<(int, object)> VerifyEmail(string id, string token)
    {
        Dictionary<string, object> user = await FindUser("WHERE u.login_id = @id", ("id", id));
        if (user == null)
            return (404, Fail("등록되지 않은 아이디입니다."));
        if (token != "" && (await UserByToken(token))?["id"] as string != id)
            return (401, Fail("로그인 정보가 만료되었습니다. 다시 로그인해주세요."));

        string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
        VerifyCodes[id] = code;
        Log("VERIFY CODE id=" + id + " code=" + code);
        return (200, Ok(true));
    }

    private static async Task<(int, object)> CheckVerifyCode(string id, string token, string code)
    {
        if (token != "" && (await UserByToken(token))?["id"] as string != id)
            return (401, Fail("로그인 정보가 만료되었습니다. 다시 로그인해주세요."));
        bool match = id != null && code != null && VerifyCodes.TryGetValue(id, out string sent) && sent == code;
        return (200, Ok(match));
    }

    private static async Task<(int, object)> ResetPassword(string id, string code, string newPw)
    {
        if (id == null || code == null || !VerifyCodes.TryGetValue(id, out string sent) || sent != code)
            return (400, Fail("인증번호가 올바르지 않습니다."));
        if (string.IsNullOrEmpty(newPw))
            return (400, Fail("신규 비밀번호를 입력해주세요."));
        VerifyCodes.TryRemove(id, out _);
        // Like the client's own password reset (UpdatePasswordDataAsync), the stored tokens are cleared.
        await Execute("UPDATE ds_user SET login_pw = @pw, current_jwt = NULL, current_jwt_pc = NULL WHERE login_id = @id",
            ("pw", Hash(newPw)), ("id", id));
        return (200, Ok(true));
    }

    private static Task<Dictionary<string, object>> UserByToken(string token)
    {
        return token == "" ? Task.FromResult<Dictionary<string, object>>(null)
            : FindUser("WHERE u.current_jwt_pc = @token", ("token", token));
    }

    private static async Task<Dictionary<string, object>> FindUser(string where, params (string, object)[] values)
    {
        await using NpgsqlCommand cmd = Command(UserSelect + where, values);
        await using NpgsqlDataReader reader = await cmd.ExecuteReaderAsync();
        if (!await reader.ReadAsync())
            return null;
        string[] names = { "no", "id", "site", "name", "phone", "level", "sms", "company", "site_name", "building", "building_name", "login_pw" };
        Dictionary<string, object> user = new Dictionary<string, object>();
        for (int i = 0; i < names.Length; i++)
            user[names[i]] = reader.IsDBNull(i) ? null : reader.GetValue(i);
        return user;
    }

    private static async Task Execute(string sql, params (string, object)[] values)
    {
        await using NpgsqlCommand cmd = Command(sql, values);
        await cmd.ExecuteNonQueryAsync();
    }

    private static NpgsqlCommand Command(string sql, (string, object)[] values)
    {
        NpgsqlCommand cmd = DataSource.CreateCommand(sql);
        foreach ((string name, object value) in values)
            cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return cmd;
    }

    private static object LoginAnswer(Dictionary<string, object> user, string token)
    {
        return new
        {
            success = true,
            message = "",
            token,
            user = new
            {
                no = user["no"] ?? 0,
                id = user["id"],
                site = user["site"] ?? 0,
                name = user["name"],
                phone = user["phone"],
                level = user["level"] ?? 0,
                sms = user["sms"] ?? false,
                company = user["company"],
                site_name = user["site_name"],
                building = user["building"] ?? 0,
                building_name = user["building_name"],
            },
        };
    }

    private static object Ok(bool result) => new { success = true, message = "", result };

    private static object Fail(string message) => new { success = false, message, result = false };

    /// <summary>The stored form of a password: SHA-256 of its UTF-8 bytes as lower-case hex.</summary>
    private static string Hash(string pw) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(pw)));

    private static string Str(JsonElement json, string name)
    {
        return json.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    }

    private static int Int(JsonElement json, string name)
    {
        return json.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : 0;
    }

    private static void Log(string msg)
    {
        Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg);
    }
}
