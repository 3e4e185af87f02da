/*
 * Drives the login page: it loads or seeds the saved connection settings, restores the remembered
 * id and token, and runs either a password login or a token-based auto-login. Both login paths use
 * the same chain. It authenticates against the web API, connects the query server, connects the
 * TCP client, applies the image URL, saves the login info and hands the user to the main window.
 * The chain stops at the first failing step and leaves a message in LoginErrorMsg. Settings live
 * in MainWindowViewModel.setting_json, a nested dictionary shared with the main window and saved
 * as a JSON string in application settings after each change.
 */
using BraveTor.Views.Pages;
using BraveTor.ViewModels.Windows;
using BraveTor.Commons;
using BraveTor.RestApi;
using BraveTor.Connections;
using BraveTor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Controls;
using System.Net.Http;
using System.Security.Authentication;
using BraveTor.Views.Windows;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Bound to LoginPage; it holds the entered credentials and writes every result into the
    /// injected MainWindowViewModel instead of returning it.
    /// </summary>
    internal class LoginPageViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Takes the stored User.auto_login value in the constructor; the view can change it
        /// through AUTO_LOGIN before SetLoginInfo writes it back.
        /// </summary>
        private bool _AUTO_LOGIN = false;
        private MainWindowViewModel _mainWindowViewModel;
        private LoginPage _loginPage;
        /// <summary>
        /// Filled by LoginByApi or LoginByJwt from the server response; SetLoginInfo and
        /// OpenMainPage read it, so they must run only after one of those has assigned it.
        /// </summary>
        private UserDataObject _user;

        public string ID
        {
            get => _ID;
            set
            {
                // Notifies only on a real change, so assigning the same value from code does not
                // re-trigger bindings.
                if (_ID != value)
                {
                    _ID = value;
                    OnPropertyChanged(nameof(ID));
                }
            }
        }

        /// <summary>
        /// Held only in memory and sent to LoginAsync; SetLoginInfo never writes it to settings.
        /// </summary>
        public string PASSWORD
        {
            get => _PASSWORD;
            set
            {
                if (_PASSWORD != value)
                {
                    _PASSWORD = value;
                    OnPropertyChanged(nameof(PASSWORD));
                }
            }
        }

        public bool AUTO_LOGIN
        {
            get => _AUTO_LOGIN;
            set
            {
                if (_AUTO_LOGIN != value)
                {
                    _AUTO_LOGIN = value;
                    OnPropertyChanged(nameof(AUTO_LOGIN));
                }
            }
        }

        private string _ID = "";
        private string _PASSWORD = "";
        // 로그인 에러 메시지 표시용
        private string _loginErrorMsg = "";
        /// <summary>
        /// Stored token after Crypto.Unprotect; only LoginByJwt reads it, and an empty value ends
        /// auto-login before any server call.
        /// </summary>
        private string jwt_Token = "";
        

        public ICommand PageLoadedCommand { get; }

        public string LoginErrorMsg
        {
            get => _loginErrorMsg;
            set
            {
                if (_loginErrorMsg != value)
                {
                    _loginErrorMsg = value;
                    OnPropertyChanged(nameof(LoginErrorMsg));
                }
            }
        }

        public ICommand Login_Click_Command { get; }
        public ICommand PasswordResetCommand { get; set; }

        private ApiService apiService = new ApiService();
        /// <summary>
        /// Computed once per view model; sent with every password login and written into the
        /// attempt log.
        /// </summary>
        private string _fingerPrint = "";

        /// <summary>
        /// Has two branches. Empty or unreadable settings are replaced by a full default tree,
        /// saved, and focus goes to the id box. Readable settings are patched, credentials are
        /// restored, auto-login may start, and focus goes to the id or password box.
        /// </summary>
        internal LoginPageViewModel(MainWindowViewModel mainWindowViewModel, LoginPage loginPage)    // 로그인 성공 시 MainWindow에 데이터를 전달하기 위해 MainWindowViewModel 인스턴스를 외부에서 주입받는다.
        {
            _mainWindowViewModel = mainWindowViewModel;
            _loginPage = loginPage;

            // 머신 fingerprint
            _fingerPrint = MachineFingerPrint.Generate();

            // 명령 초기화
            Login_Click_Command = new RelayCommand(Loginbtn_Click);
            PasswordResetCommand = new RelayCommand(PasswordReset_Click);

            // setting_json 파싱 (양쪽 분기 공통) — 일부 키만 있는 옛 설정 파일 대비
            string str_conn_setting = Properties.Settings.Default.str_conn_setting;
            // Stays null when the setting is blank, fails to parse, or parses to something other
            // than an object (the as-cast); each case triggers the full reset below.
            Dictionary<string, object> parsed = null;
            if (!string.IsNullOrWhiteSpace(str_conn_setting))
            {
                try { parsed = JsonParser.Parse(str_conn_setting) as Dictionary<string, object>; }
                catch { parsed = null; }
            }

            if (parsed == null)
            {
                // 완전 초기화. 원격 서버 필드는 기본 원격 서버 값으로 시드한다.
                _mainWindowViewModel.setting_json = new Dictionary<string, object>();

                // ICON 설정
                Dictionary<string, object> icon_json = new Dictionary<string, object>();
                // Default icon section: only the middle flag starts true.
                icon_json.Add("big", false);
                icon_json.Add("middle", true);
                icon_json.Add("small", false);
                icon_json.Add("custom", false);
                icon_json.Add("size", 100);

                _mainWindowViewModel.setting_json.Add("ICON", icon_json);

                // LOCAL 설정
                Dictionary<string, object> local_json = new Dictionary<string, object>();

                // Each path is stored as a list of segments with the drive colon removed. For a
                // base directory of C:\App\ the string C:\App\Download splits into C:, App,
                // Download, and the first becomes C, giving [C, App, Download].
                string downloadPath = AppDomain.CurrentDomain.BaseDirectory + "Download";
                string[] downloadDirs = downloadPath.Split('\\', StringSplitOptions.None);
                downloadDirs[0] = downloadDirs[0].Replace(":", "");
                local_json.Add("DownloadDir", downloadDirs.Cast<object>().ToList());

                // Same split as above: C:\App\Sound\Alert.wav gives [C, App, Sound, Alert.wav].
                String soundPath = AppDomain.CurrentDomain.BaseDirectory + "Sound\\Alert.wav";
                string[] soundDirs = soundPath.Split('\\', StringSplitOptions.None);
                soundDirs[0] = soundDirs[0].Replace(":", "");
                local_json.Add("SoundDir", soundDirs.Cast<object>().ToList());

                string imagePath = AppDomain.CurrentDomain.BaseDirectory + "Image";
                string[] imageDirs = imagePath.Split('\\', StringSplitOptions.None);
                imageDirs[0] = imageDirs[0].Replace(":", "");
                local_json.Add("ImageDir", imageDirs.Cast<object>().ToList());

                // All four data-handling switches default to on and sit under Local.UseSolution.
                Dictionary<string, object> solution_json = new Dictionary<string, object>();
                // 데이터 처리방법
                solution_json.Add("UseMultiFireSolution", true);
                solution_json.Add("UseHybridFireSolution", true);
                solution_json.Add("UseTagSolution", true);
                solution_json.Add("UseAdditionSolution", true);
                local_json.Add("UseSolution", solution_json);

                _mainWindowViewModel.setting_json.Add("Local", local_json);

                // Remote 설정
                _mainWindowViewModel.setting_json.Add("Remote", BuildDefaultRemote());

                // LOGIN 정보 초기화
                Dictionary<string, object> login_json = new Dictionary<string, object>();

                // The User section gets all three keys so the restore branch can read them on the
                // next start; auto_login false keeps a fresh install from attempting token login.
                login_json.Add("id", "");
                login_json.Add("jwt_token", "");
                login_json.Add("auto_login", false);
                _mainWindowViewModel.setting_json.Add("User", login_json);

                // setting_json을 JSON 문자열로 변환 후 저장
                Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                // Saved at once so the next start takes the parsed branch instead of resetting
                // again.
                Properties.Settings.Default.Save();

                _loginPage.tbID.Focus();
                Keyboard.Focus(_loginPage.tbID);

                // Returns early: with no stored id or token there is nothing to restore or
                // auto-login with.
                return;
            }
            else
            {
                _mainWindowViewModel.setting_json = parsed;
                // 원격 서버 키를 보장하고, 누락 시 유효 기본값으로 시드한 뒤 저장.
                bool remoteChanged = EnsureUserSection(parsed) | EnsureRemoteSection(parsed);
                if (remoteChanged)
                {
                    Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                    Properties.Settings.Default.Save();
                }

                // This cast holds because EnsureUserSection has just guaranteed that User is a
                // dictionary with id, jwt_token and auto_login.
                Dictionary<string, object> login_json = (Dictionary<string, object>)parsed["User"];

                try
                {
                    ID = Convert.ToString(login_json["id"]) ?? "";
                    jwt_Token = Crypto.Unprotect(Convert.ToString(login_json["jwt_token"])); // DPAPI 복호화
                    AUTO_LOGIN = Convert.ToBoolean(login_json["auto_login"]);
                }
                catch (Exception)
                {
                    // Any failed conversion or decryption clears all three values together, so a
                    // half-restored state never reaches auto-login.
                    ID = "";
                    jwt_Token = "";
                    AUTO_LOGIN = false;
                }

                if (AUTO_LOGIN == true) // AUTO_LOGIN이 true 이면 로그인
                {
                    // Not awaited: the constructor moves on to the focus code once AutoLogin
                    // reaches its first pending await, and the login chain finishes later on its
                    // own.
                    AutoLogin();
                }

                // When an id was remembered, focus goes to the password box, since only the
                // password is left to type.
                if (ID == "")
                {
                    _loginPage.tbID.Focus();
                    Keyboard.Focus(_loginPage.tbID);
                    return;
                }
                else
                {
                    _loginPage.pb_password.Focus();
                    Keyboard.Focus(_loginPage.pb_password);
                }
            }
        }

        /// <summary>
        /// 옛 설정 JSON 에 "User" 객체가 없으면 빈 객체로 보강하고, 누락된 키를 기본값으로 채운다.
        /// </summary>
        private bool EnsureUserSection(Dictionary<string, object> root)
        {
            // A missing or non-object User is replaced whole; then each key is added only if
            // absent, so existing values are kept even when their type is unexpected.
            bool changed = false;
            if (!root.TryGetValue("User", out var u) || u is not Dictionary<string, object>)
            {
                root["User"] = new Dictionary<string, object>();
                changed = true;
            }
            Dictionary<string, object> user = (Dictionary<string, object>)root["User"];
            if (!user.ContainsKey("id")) { user["id"] = ""; changed = true; }
            if (!user.ContainsKey("jwt_token")) { user["jwt_token"] = ""; changed = true; }
            if (!user.ContainsKey("auto_login")) { user["auto_login"] = false; changed = true; }
            return changed;
        }

        /// <summary>유효한 기본 원격 서버(QueryServer+TCP+Request_Image).</summary>
        private Dictionary<string, object> BuildDefaultRemote()
        {
            // Builds a new tree on each call, with ports stored as strings; the connect methods
            // read them back through Convert.ToString.
            Dictionary<string, object> d = new Dictionary<string, object>();
            Dictionary<string, object> q = new Dictionary<string, object>();
            q.Add("host", "service.example");
            q.Add("port", "5001");
            q.Add("enable", true);
            q.Add("ssl", true);
            d.Add("QueryServer", q);
            Dictionary<string, object> t = new Dictionary<string, object>();
            t.Add("host", "service.example");
            t.Add("port", "40001");
            t.Add("enable", true);
            t.Add("ssl", true);
            d.Add("TCP", t);
            d.Add("Request_Image", "https://service.example/map_img/");
            return d;
        }

        /// <summary>
        /// 옛 설정 JSON 에 "Remote" 가 없거나 Remote.QueryServer/TCP/Request_Image 가 누락돼 있으면 유효한
        /// 기본값으로 시드해 설정을 사용할 수 있게 만든다. 반환: 변경 여부.
        /// </summary>
        private bool EnsureRemoteSection(Dictionary<string, object> root)
        {
            // Built even when unused, because its sub-entries are inserted directly into the
            // settings and each call needs its own copy.
            Dictionary<string, object> defRemote = BuildDefaultRemote();
            // A missing or non-object Remote takes the whole default and reports a change without
            // checking anything else.
            if (!root.TryGetValue("Remote", out var ro) || ro is not Dictionary<string, object>)
            {
                root["Remote"] = defRemote;
                return true;
            }
            Dictionary<string, object> remote = (Dictionary<string, object>)root["Remote"];
            bool changed = false;

            changed |= EnsureServerEntry(remote, "QueryServer", (Dictionary<string, object>)defRemote["QueryServer"]);
            changed |= EnsureServerEntry(remote, "TCP", (Dictionary<string, object>)defRemote["TCP"]);
            // Request_Image is added only when the key is missing; an existing empty string is
            // kept, and SetImageServer then skips it.
            if (!remote.ContainsKey("Request_Image")) { remote["Request_Image"] = defRemote["Request_Image"]; changed = true; }

            return changed;
        }

        /// <summary>
        /// Patches one server entry. A missing or non-object entry becomes the default; otherwise
        /// only host and port are filled in. ssl and enable are never added here, and the connect
        /// methods treat their absence as false.
        /// </summary>
        private bool EnsureServerEntry(Dictionary<string, object> remote, string key, Dictionary<string, object> defEntry)
        {
            if (!remote.TryGetValue(key, out var e) || e is not Dictionary<string, object>)
            {
                remote[key] = defEntry;
                return true;
            }
            Dictionary<string, object> entry = (Dictionary<string, object>)remote[key];
            bool changed = false;
            if (!entry.ContainsKey("host")) { entry["host"] = defEntry["host"]; changed = true; }
            if (!entry.ContainsKey("port")) { entry["port"] = defEntry["port"]; changed = true; }
            return changed;
        }

        /// <summary>
        /// The steps run strictly in this order; each one sets LoginErrorMsg and returns false on
        /// failure, which ends the chain, so settings are saved and the main page opens only after
        /// all three succeed.
        /// </summary>
        private async void Loginbtn_Click()
        {
            // Cleared first so a message from an earlier attempt does not linger.
            LoginErrorMsg = "";
            AuthLogger.AuthInfo($"LOGIN ATTEMPT (id={ID}, fp={_fingerPrint})");
            if (!await LoginByApi()) return;
            if (!await ConnectQueryServer()) return;
            if (!ConnectTcpServer()) return;

            SetImageServer();
            SetLoginInfo();
            AuthLogger.AuthInfo($"LOGIN SUCCESS (id={ID}, level={_user?.level}/{_user?.user_level_name})");
            OpenMainPage();
        }


        // auto-login (JWT 재사용) 시도
        private async Task AutoLogin()
        {
            // Same chain as Loginbtn_Click but authenticated with the stored token; any exception
            // is caught and logged as a warning, because the constructor does not await this task.
            try
            {
                AuthLogger.AuthInfo("AUTO-LOGIN ATTEMPT (id=" + ID + ")");
                if (!await LoginByJwt()) return;
                if (!await ConnectQueryServer()) return;
                if (!ConnectTcpServer()) return;

                SetImageServer();
                SetLoginInfo();
                AuthLogger.AuthInfo($"AUTO-LOGIN SUCCESS (id={ID}, level={_user?.level}/{_user?.user_level_name})");
                OpenMainPage();
            }
            catch (Exception e)
            {
                AuthLogger.AuthWarn("AUTO-LOGIN ERROR (id=" + ID + "): " + e.Message);
            }
        }

        private async void PasswordReset_Click()
        {
            // Shown modally, so the page waits until the reset window closes.
            var passwordresetWindow = new PasswordResetWindow();
            passwordresetWindow.Topmost = true;
            passwordresetWindow.Closed += (s, e) => { passwordresetWindow = null; };

            passwordresetWindow.ShowDialog();
        }

        /// <summary>
        /// 사용자 권한
        /// 1. 전체관리자(슈퍼계정) : 시스템 운영사에서 관리
        /// 2. 사이트관리자(회사관리자) : 회사별 계정 관리 및 지진계 여부에 따라 시설 계정 생성 가능
        /// 3. 시설관리자 : 시설 내 웹,앱 기능만 가능 (모듈관리, TCP/UDP 연동 불가능)
        /// 4. 층관리자 : 단말,방재실 화면사용 가능
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private string getUserLevel(int level)
        {
            // Levels 1 to 3 map to their own names; every other value, including 0 or negative
            // ones, maps to the last name.
            if (level == 1)
                return "전체관리자";
            else if (level == 2)
                return "사이트관리자";
            else if (level == 3)
                return "시설관리자";
            else
                return "층관리자";
        }

        /// <summary>WebAPI로 로그인.</summary>
        private async Task<bool> LoginByApi()
        {
            // A blank or whitespace-only id or password fails before any network call, with the
            // message shown on the page.
            if (string.IsNullOrWhiteSpace(ID)) { LoginErrorMsg = "아이디를 입력해주세요."; AuthLogger.AuthWarn("LOGIN FAIL (validation): empty id"); return false; }
            if (string.IsNullOrWhiteSpace(PASSWORD)) { LoginErrorMsg = "비밀번호를 입력해주세요."; AuthLogger.AuthWarn("LOGIN FAIL (validation): empty password (id=" + ID + ")"); return false; }

            // The fingerprint is sent with the credentials; a result with success false carries
            // the server's message, which is shown as is.
            LoginResponseDataObject result = await apiService.LoginAsync(ID, PASSWORD, _fingerPrint);
            if (!result.success)
            {
                LoginErrorMsg = result.message;
                AuthLogger.AuthWarn("LOGIN FAIL (id=" + ID + "): " + result.message);
                return false;
            }

            // Only a masked form of the token is logged.
            AuthLogger.AuthInfo($"LOGIN API OK (id={ID}, token={AuthLogger.MaskToken(result.token)})");

            LoginUserDataObject apiUser = result.user;
            // Copies the API user into UserDataObject; the level name is derived locally, so level
            // 2 gets the second name from getUserLevel.
            _user = new UserDataObject(apiUser.no, apiUser.id, apiUser.site);
            _user.name = apiUser.name;
            _user.jwt_token = result.token;
            _user.phone = apiUser.phone;
            _user.level = apiUser.level;
            _user.user_level_name = getUserLevel(apiUser.level);
            _user.sms = apiUser.sms;
            _user.company = apiUser.company;
            _user.site_name = apiUser.site_name;
            _user.building = apiUser.building;
            _user.building_name = apiUser.building_name;

            // Level 1 accounts must pass an extra verification dialog; any DialogResult other than
            // true, including closing the window, fails the login. SetLoginInfo runs first, so the
            // id and the newly issued token are still saved.
            if (_user.level == 1)
            {
                var windowResult = new VerifyEmailWindow(_user);

                windowResult.Topmost = true;
                windowResult.Closed += (s, e) => { windowResult = null; };
                if (windowResult.ShowDialog() != true)
                {
                    SetLoginInfo();
                    return false;
                }
            }

            return true;
        }

        /// <summary>auto_login 사용 시 JWT만으로 로그인.</summary>
        private async Task<bool> LoginByJwt()
        {
            // Reads the token restored in the constructor; no later login updates this field, so
            // it holds whatever was stored at startup.
            string token = jwt_Token;
            if (string.IsNullOrWhiteSpace(token))
            {
                AuthLogger.AuthWarn("AUTO-LOGIN FAIL (id=" + ID + "): stored token empty");
                return false;
            }

            // Sends the id and stored token; on success the returned token goes into _user and
            // replaces the stored one in SetLoginInfo.
            LoginResponseDataObject result = await apiService.LoginTokenAsync(ID, token);
            if (!result.success)
            {
                // 서버 거절 시에도 저장된 토큰은 여기서 삭제하지 않는다.
                LoginErrorMsg = result.message;
                AuthLogger.AuthWarn("AUTO-LOGIN FAIL (id=" + ID + "): " + result.message);
                return false;
            }
            AuthLogger.AuthInfo($"AUTO-LOGIN API OK (id={ID}, token={AuthLogger.MaskToken(result.token)})");

            // Same mapping and level-1 verification as LoginByApi.
            LoginUserDataObject apiUser = result.user;
            _user = new UserDataObject(apiUser.no, apiUser.id, apiUser.site);
            _user.name = apiUser.name;
            _user.jwt_token = result.token;
            _user.phone = apiUser.phone;
            _user.level = apiUser.level;
            _user.user_level_name = getUserLevel(apiUser.level);
            _user.sms = apiUser.sms;
            _user.company = apiUser.company;
            _user.site_name = apiUser.site_name;
            _user.building = apiUser.building;
            _user.building_name = apiUser.building_name;

            if (_user.level == 1)
            {
                var windowResult = new VerifyEmailWindow(_user);

                windowResult.Topmost = true;
                windowResult.Closed += (s, e) => { windowResult = null; };
                if (windowResult.ShowDialog() != true)
                {
                    SetLoginInfo();
                    return false;
                }
            }
            return true;
        }


        /// <summary>DSDB Proxy Server(쿼리서버) 연결.</summary>
        private async Task<bool> ConnectQueryServer()
        {
            // Remote is cast directly because the constructor guaranteed it is a dictionary,
            // through the default tree or EnsureRemoteSection.
            Dictionary<string, object> sessionserver_json = (Dictionary<string, object>)_mainWindowViewModel.setting_json["Remote"];
            // Without a QueryServer entry the step is skipped and counts as success.
            if (sessionserver_json.ContainsKey("QueryServer"))
            {
                Dictionary<string, object> queryServer_json = (Dictionary<string, object>)sessionserver_json["QueryServer"];
                // ssl and enable are optional keys; a missing key means false.
                bool useSsl = queryServer_json.ContainsKey("ssl") && Convert.ToBoolean(queryServer_json["ssl"]);
                // A false result from setQueryClient fails the login. If enable is false, the
                // client is set up but no connection is tried, and the step still succeeds.
                if (SOLDERAQueryClient.Instance.setQueryClient(Convert.ToString(queryServer_json["host"]), Convert.ToString(queryServer_json["port"]), useSsl))
                {
                    if (queryServer_json.ContainsKey("enable") && Convert.ToBoolean(queryServer_json["enable"]))
                    {
                        string qHost = Convert.ToString(queryServer_json["host"]);
                        string qPort = Convert.ToString(queryServer_json["port"]);
                        if (!await SOLDERAQueryClient.Instance.TryConnectAsync())
                        {
                            LoginErrorMsg = "쿼리서버 연결 실패";
                            AuthLogger.AuthError($"DSDB Proxy Server CONNECT FAIL ({qHost}:{qPort}, ssl={useSsl})");
                            return false;
                        }
                        AuthLogger.AuthInfo($"DSDB Proxy Server CONNECT OK ({qHost}:{qPort}, ssl={useSsl})");
                    }
                }
                else
                {
                    LoginErrorMsg = "접속관리의 쿼리서버를 연결해주세요.";
                    return false;
                }
            }
            return true;
        }

        /// <summary>SC Server(TCP) 연결. client 연결 실패면 로그인도 실패한다.</summary>
        private bool ConnectTcpServer()
        {
            Dictionary<string, object> sessionserver_json = (Dictionary<string, object>)_mainWindowViewModel.setting_json["Remote"];
            if (sessionserver_json.ContainsKey("TCP"))
            {
                Dictionary<string, object> connectTcp = (Dictionary<string, object>)sessionserver_json["TCP"];
                // ssl is optional here too; a missing key means false.
                bool tcpSsl = connectTcp.ContainsKey("ssl") && Convert.ToBoolean(connectTcp["ssl"]);
                // A false result from setClient fails the login; the client starts only when
                // enable is true.
                if (_mainWindowViewModel.TcpAsyncClient.setClient(Convert.ToString(connectTcp["host"]), Convert.ToString(connectTcp["port"]), tcpSsl))
                {
                    if (connectTcp.ContainsKey("enable") && Convert.ToBoolean(connectTcp["enable"]))
                    {
                        _mainWindowViewModel.TcpAsyncClient.StartClient();
                    }
                }
                else
                {
                    LoginErrorMsg = "접속관리의 TCP를 연결해주세요.";
                    return false;
                }

                // Checked whether or not StartClient ran, so with enable off the step passes only
                // if the client already has a live connection; a null client counts as not
                // connected.
                if (_mainWindowViewModel.TcpAsyncClient.client?.Connected != true)
                {
                    LoginErrorMsg = "접속관리의 TCP를 연결해주세요.";
                    AuthLogger.AuthError($"SC Server CONNECT FAIL ({Convert.ToString(connectTcp["host"])}:{Convert.ToString(connectTcp["port"])}, ssl={tcpSsl})");
                    return false;
                }
                AuthLogger.AuthInfo($"SC Server CONNECT OK ({Convert.ToString(connectTcp["host"])}:{Convert.ToString(connectTcp["port"])}, ssl={tcpSsl})");
            }
            return true;
        }

        /// <summary>이미지 서버 URL 적용.</summary>
        private void SetImageServer()
        {
            Dictionary<string, object> sessionserver_json = (Dictionary<string, object>)_mainWindowViewModel.setting_json["Remote"];
            // Only a present, non-blank Request_Image replaces the base URL; otherwise the
            // previous value stays.
            if (sessionserver_json.ContainsKey("Request_Image") &&
                !string.IsNullOrWhiteSpace(Convert.ToString(sessionserver_json["Request_Image"])) &&
                _mainWindowViewModel != null)
            {
                // Static field, so the URL applies across MainWindowViewModel, not just to this
                // instance.
                MainWindowViewModel._baseImageUrl = Convert.ToString(sessionserver_json["Request_Image"]) ?? "";
            }
        }

        /// <summary>로그인 정보 세팅.</summary>
        private void SetLoginInfo()
        {
            // AUTO_LOGIN, ID 바인딩 + 토큰 암호화
            _mainWindowViewModel.setting_json.SetNestedValue(new[] { "User", "id" }, ID);
            // Stores the token from _user, the one just issued by the server, passed through
            // Crypto.Protect; the constructor reverses this with Crypto.Unprotect on the next
            // start.
            _mainWindowViewModel.setting_json.SetNestedValue(new[] { "User", "jwt_token" }, Crypto.Protect(_user.jwt_token));

            // The setting and the main window's AUTO_LOGIN flag are always set together, so both
            // agree.
            if (AUTO_LOGIN)
            {
                _mainWindowViewModel.setting_json.SetNestedValue(new[] { "User", "auto_login" }, true);
                _mainWindowViewModel.AUTO_LOGIN = true;
            }
            else
            {
                _mainWindowViewModel.setting_json.SetNestedValue(new[] { "User", "auto_login" }, false);
                _mainWindowViewModel.AUTO_LOGIN = false;
            }

            // setting_json을 JSON 문자열로 변환 후 저장
            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
            Properties.Settings.Default.Save();
        }

        /// <summary>메인 화면으로 이동.</summary>
        private void OpenMainPage()
        {
            // Hands the logged-in user to the main window before switching frames, so the pages
            // shown next can read it.
            _mainWindowViewModel.user = _user;


            // Shows the navigation, hides the login frame and stops it taking input, then loads
            // the home and event pages.
            _mainWindowViewModel.NavigationViewOpacity = "1";
            _mainWindowViewModel.LoginFrameVisibility = Visibility.Collapsed;
            _mainWindowViewModel.LoginHitTestVisible = false;
            _mainWindowViewModel.FramePage = _mainWindowViewModel.homePage_Total;
            _mainWindowViewModel.eventFramePage = _mainWindowViewModel.eventPage;
        }
    }
}
