/*
 * Calls the account REST endpoints: login by password or by token, registration, password change
 * and reset, and email verification. Each method creates its own HttpClient, serializes a request
 * object to UTF-8 JSON, posts it to BaseUrl plus a path, and deserializes the response body. The
 * two login methods catch every failure and always return a response object. The other methods let
 * network and JSON errors reach the caller, and they return null when the body is the JSON literal
 * null. Methods that take a jwt send it as a Bearer Authorization header.
 */
using BraveTor.Commons;
using BraveTor.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace BraveTor.RestApi
{
    /// <summary>
    /// Holds no instance state, so every call is independent of the others.
    /// </summary>
    public class ApiService
    {
        /// <summary>
        /// Base of every REST URL below. App sets it at start from the setting AppConfig:ApiBaseUrl
        /// (appsettings.json beside the program, or the environment variable AppConfig__ApiBaseUrl).
        /// </summary>
        public static string BaseUrl { get; set; } = "https://cloud.sensorhub.example/api/v0/";

        /// <summary>
        /// 로그인: 성공 시 message 필드에 JWT 토큰 문자열 반환
        /// </summary>
        public async Task<LoginResponseDataObject> LoginAsync(string id, string pw, string finger_print)
        {
            // The outer try covers failure of the request itself, such as an unreachable host, and
            // those cases return the fixed connection-failure message.
            try
            {
                using HttpClient httpClient = new HttpClient();

                // The finger_print argument goes into the fingerprint property of the request.
                LoginRequestDataObject body = new LoginRequestDataObject
                {
                    id = id,
                    pw = pw,
                    fingerprint = finger_print,
                };

                string json = JsonSerializer.Serialize(body);
                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                // Paths are appended directly, so BaseUrl must end with a slash.
                HttpResponseMessage response = await httpClient.PostAsync(BaseUrl + "login/pc", content);

                string responseString = await response.Content.ReadAsStringAsync();

                // 서버는 실패 응답(401/400/500 등)에도 message 필드를 담아 보낸다.
                // EnsureSuccessStatusCode()를 쓰면 message를 못 받고 하드코딩 오류로 묻히므로
                // 상태 코드와 무관하게 본문을 파싱해 message를 그대로 반환한다.
                try
                {
                    // Invalid or empty JSON throws into the inner catch, and a body of null yields
                    // null; either way the method falls through to a generic failure carrying the
                    // status code, so an HTML error page sent with 502 gives a message ending in
                    // (502).
                    LoginResponseDataObject? parsed = JsonSerializer.Deserialize<LoginResponseDataObject>(responseString);
                    if (parsed != null)
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            // 실패 시 서버 메시지를 로그에 남김
                            AuthLogger.AuthWarn($"LoginAsync HTTP {(int)response.StatusCode} (id={id}): {parsed.message}");
                        }
                        // A parsed body is returned as is for any status code, so callers must
                        // read its success field rather than rely on the HTTP status.
                        return parsed;
                    }
                }
                catch (Exception ex)
                {
                    AuthLogger.AuthError($"LoginAsync parse fail HTTP {(int)response.StatusCode} (id={id}): {ex.Message}");
                }

                return new LoginResponseDataObject
                {
                    success = false,
                    message = $"서버 오류 ({(int)response.StatusCode})",
                };
            }
            catch (Exception ex)
            {
                // HTTP 요청 자체가 실패한 케이스는 상황상 하드코딩을 유지
                AuthLogger.AuthError($"LoginAsync EXCEPTION (id={id}): {ex.GetType().Name} - {ex.Message}");
                return new LoginResponseDataObject
                {
                    success = false,
                    message = "로그인 서버에 연결할 수 없습니다.",
                };
            }
        }

        /// <summary>
        /// Token을 사용한 로그인 API 서비스 메서드
        /// </summary>
        /// <param name="id"></param>
        /// <param name="jwt"></param>
        /// <returns></returns>
        public async Task<LoginResponseDataObject> LoginTokenAsync(string id, string jwt)
        {
            try
            {
                // Only the id goes into the body; the token travels in the header set below.
                LoginRequestDataObject dataObject = new LoginRequestDataObject
                {
                    id = id,
                };

                string json = JsonSerializer.Serialize(dataObject);
                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                using HttpClient httpClient = new HttpClient();
                // Applies to this client instance only, since each call creates its own
                // HttpClient.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", jwt);

                HttpResponseMessage response = await httpClient.PostAsync(BaseUrl + "tokenLogin/pc", content);

                string responseString = await response.Content.ReadAsStringAsync();

                try
                {
                    // Uses the same fallback as LoginAsync: a parsed body is returned whatever the
                    // status, and otherwise a failure object with the status code.
                    LoginResponseDataObject? parsed = JsonSerializer.Deserialize<LoginResponseDataObject>(responseString);
                    if (parsed != null)
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            AuthLogger.AuthWarn($"LoginTokenAsync HTTP {(int)response.StatusCode} (id={id}): {parsed.message}");
                        }
                        return parsed;
                    }
                }
                catch (Exception ex)
                {
                    AuthLogger.AuthError($"LoginTokenAsync parse fail HTTP {(int)response.StatusCode} (id={id}): {ex.Message}");
                }

                return new LoginResponseDataObject
                {
                    success = false,
                    message = $"서버 오류 ({(int)response.StatusCode})",
                };
            }
            catch (Exception ex)
            {
                AuthLogger.AuthError($"LoginTokenAsync EXCEPTION (id={id}): {ex.GetType().Name} - {ex.Message}");
                return new LoginResponseDataObject
                {
                    success = false,
                    message = "로그인 서버에 연결할 수 없습니다.",
                };
            }
        }

        /// <summary>
        /// 요청 처리
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public async Task<ApiResultDataObject?> RegisterAsync(UserDataObject user)
        {
            using HttpClient httpClient = new HttpClient();
            // Renames fields for the register endpoint: id becomes login_id, level becomes
            // user_level, sms becomes sms_yn and site becomes site_id.
            UserRegisterDataObject body = new UserRegisterDataObject
            {
                login_id = user.id,
                login_pw = user.login_pw,
                name = user.name,
                phone = user.phone,
                user_level = user.level,
                sms_yn = user.sms,
                site_id = user.site,
                company = user.company,
            };

            string json = JsonSerializer.Serialize(body);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            // Has no try and no status check, so a connection failure or a body that is not valid
            // JSON throws to the caller.
            HttpResponseMessage response = await httpClient.PostAsync(BaseUrl + "register", content);

            string responseString = await response.Content.ReadAsStringAsync();

            return JsonSerializer.Deserialize<ApiResultDataObject>(responseString);
        }

        /// <summary>
        /// 비밀번호 변경 메서드
        /// </summary>
        /// <param name="old_pw"></param>
        /// <param name="new_pw"></param>
        /// <param name="jwt"></param>
        /// <returns></returns>
        public async Task<ApiResultDataObject?> UpdatePasswordAsync(string old_pw, string new_pw, string jwt)
        {
            // An anonymous object serializes with its member names as JSON keys, so renaming these
            // parameters changes the JSON that is sent.
            var request = new { old_pw, new_pw };

            string json = JsonSerializer.Serialize(request);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            using HttpClient httpClient = new HttpClient();
            // Authorizes the change with the caller's token; the body carries only the old and new
            // passwords.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", jwt);

            HttpResponseMessage response = await httpClient.PostAsync(BaseUrl + "updatePassword", content);

            string responseString = await response.Content.ReadAsStringAsync();

            return JsonSerializer.Deserialize<ApiResultDataObject>(responseString);
        }

        public async Task<ApiResultDataObject?> VerifyEmailAsync(string id, string jwt)
        {
            // The body is a single id key, and the jwt goes in the header.
            var request = new { id };

            string json = JsonSerializer.Serialize(request);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            using HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", jwt);

            HttpResponseMessage response = await httpClient.PostAsync(BaseUrl + "verifyEmail", content);

            string responseString = await response.Content.ReadAsStringAsync();

            return JsonSerializer.Deserialize<ApiResultDataObject>(responseString);
        }
        public async Task<ApiResultDataObject?> CheckVerifyCodeAsync(string id, string jwt, string code)
        {
            // Sends the id and the code the user entered, with the token in the header.
            var request = new { id, code };

            string json = JsonSerializer.Serialize(request);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            using HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", jwt);

            HttpResponseMessage response = await httpClient.PostAsync(BaseUrl + "checkVerifyCode", content);

            string responseString = await response.Content.ReadAsStringAsync();

            return JsonSerializer.Deserialize<ApiResultDataObject>(responseString);
        }
        public async Task<ApiResultDataObject?> resetPasswordAsync(string id, string verify_Code, string new_password)
        {
            // Keys follow the parameter names exactly, including the capital C in verify_Code.
            var request = new { id, verify_Code, new_password };

            string json = JsonSerializer.Serialize(request);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            using HttpClient httpClient = new HttpClient();

            // Unlike the other password and verification calls, this one sends no Authorization
            // header.
            HttpResponseMessage response = await httpClient.PostAsync(BaseUrl + "resetPassword", content);

            string responseString = await response.Content.ReadAsStringAsync();

            // As in the other non-login calls, the HTTP status is not checked and only the
            // deserialized body is returned.
            return JsonSerializer.Deserialize<ApiResultDataObject>(responseString);
        }
    }

}
