/*
 * Edits the signed-in user's account in one of two modes chosen by the type argument: 0 shows the
 * name, phone and SMS fields, and any other value shows the password fields. The Loaded handler
 * fills the fields and sets both visibility flags, and CmdSaveDevice later branches on
 * VISI_PASSWORD, so the mode is fixed once the window loads. Account changes are validated,
 * written through UpdateQuery_Postgre, logged with the machine's local addresses and then pushed
 * to the main view model. Password changes are validated locally, sent through ApiService with the
 * user's JWT, and logged the same way.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.RestApi;
using BraveTor.Views.Windows;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels.Windows
{
    internal class UserEditWindowViewModel : NotifyPropertyChanged
    {
        private string _Title = "";
        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                OnPropertyChanged("Title");
            }
        }
        private string _ID = "";
        public string ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }
        private string _NAME = "";
        public string NAME
        {
            get { return _NAME; }
            set
            {
                _NAME = value;
                OnPropertyChanged("NAME");
            }
        }
        private string _PHONE = "";
        public string PHONE
        {
            get { return _PHONE; }
            set
            {
                _PHONE = value;
                OnPropertyChanged("PHONE");
            }
        }
        private bool _CHECK_SMS;
        public bool CHECK_SMS
        {
            get { return _CHECK_SMS; }
            set
            {
                _CHECK_SMS = value;
                OnPropertyChanged("CHECK_SMS");
            }
        }
        /// <summary>
        /// Visible only in account mode; VISI_PASSWORD is always set to the opposite value in the
        /// Loaded handler.
        /// </summary>
        private Visibility _VISI_USER_EDIT;
        public Visibility VISI_USER_EDIT
        {
            get { return _VISI_USER_EDIT; }
            set
            {
                _VISI_USER_EDIT = value;
                OnPropertyChanged("VISI_USER_EDIT");
            }
        }

        private string _OLD_PASSWORD = "";
        public string OLD_PASSWORD
        {
            get { return _OLD_PASSWORD; }
            set
            {
                _OLD_PASSWORD = value;
                OnPropertyChanged("OLD_PASSWORD");
            }
        }
        private string _NEW_PASSWORD = "";
        public string NEW_PASSWORD
        {
            get { return _NEW_PASSWORD; }
            set
            {
                _NEW_PASSWORD = value;
                OnPropertyChanged("NEW_PASSWORD");
            }
        }
        private string _NEW_PASSWORD_CONFIRM = "";
        public string NEW_PASSWORD_CONFIRM
        {
            get { return _NEW_PASSWORD_CONFIRM; }
            set
            {
                _NEW_PASSWORD_CONFIRM = value;
                OnPropertyChanged("NEW_PASSWORD_CONFIRM");
            }
        }
        /// <summary>
        /// Starts collapsed, which selects the account branch in CmdSaveDevice; password mode
        /// depends on the Loaded handler making it visible before Save runs.
        /// </summary>
        private Visibility _VISI_PASSWORD = Visibility.Collapsed;
        public Visibility VISI_PASSWORD
        {
            get { return _VISI_PASSWORD; }
            set
            {
                _VISI_PASSWORD = value;
                OnPropertyChanged("VISI_PASSWORD");
            }
        }


        // Commands
        public ICommand FontColorChangedCommand { get; set; }
        public ICommand BackColorChangedCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        // Local Variables
        UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        ApiService apiService = new ApiService();

        MainWindowViewModel _mainWindowViewModel;
        UserEditWindow _userEditWindow = null;
        UserDataObject _userData = null;

        /// <summary>
        /// 0 selects account editing; every other value, negative ones included, selects password
        /// change.
        /// </summary>
        int nType;
        public UserEditWindowViewModel(MainWindowViewModel mainWindowViewModel, UserEditWindow userEditWindow, UserDataObject userData, int type)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _userEditWindow = userEditWindow;
            _userData = userData;
            nType = type;

            // Both commands are plain lambdas with no CanExecute check, so validation happens only
            // inside CmdSaveDevice.
            SaveCommand = new RelayCommand(() => { CmdSaveDevice(); });
            CancelCommand = new RelayCommand(() => { Cancel(); });

            _userEditWindow.Loaded += _userEditWindow_Loaded;
        }

        /// <summary>
        /// Password mode fills only ID, so the three password boxes always start empty.
        /// </summary>
        private void _userEditWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (nType == 0)
            {
                Title = "계정 변경";
                VISI_USER_EDIT = Visibility.Visible;
                VISI_PASSWORD = Visibility.Collapsed;
                ID = _userData.id;
                NAME = _userData.name;
                // Hyphens are stripped for editing, e.g. "010-1234-5678" shows as "01012345678";
                // getPhoneNumHypen adds them back on save.
                PHONE = (_userData.phone).Replace("-", "");
                CHECK_SMS = _userData.sms;
            }
            else
            {
                Title = "비밀번호 변경";
                VISI_USER_EDIT = Visibility.Collapsed;
                VISI_PASSWORD = Visibility.Visible;
                ID = _userData.id;
            }
        }
        private async void CmdSaveDevice()
        {
            if (VISI_PASSWORD == Visibility.Collapsed)
            {
                if (string.IsNullOrEmpty(NAME))
                {
                    new MessageBoxWindow("에러", "이름를 입력해주세요.").ShowDialog();
                    return;
                }
                else
                {
                    // Accepts only hyphenated input with three digits, then three or four, then
                    // four, such as "010-123-4567".
                    string pattern_phone = @"^\d{3}-\d{3,4}-\d{4}$";

                    // A 10 or 11 character value must parse as a whole number; any other length
                    // must already match the hyphenated pattern. So "0101234567" and
                    // "010-123-4567" both pass, while an empty string fails both tests.
                    if (PHONE.Length == 10 || PHONE.Length == 11)
                    {
                        long lPhone = 0;

                        if (!long.TryParse(PHONE, out lPhone))
                        {
                            new MessageBoxWindow("에러", "올바른 연락처 형식이 아닙니다.").ShowDialog();
                            return;
                        }
                    }
                    else if (!System.Text.RegularExpressions.Regex.IsMatch(PHONE, pattern_phone))
                    {
                        new MessageBoxWindow("에러", "올바른 연락처 형식이 아닙니다.").ShowDialog();
                        return;
                    }
                }

                // Choosing No skips saving but still falls through to Cancel at the end, which
                // closes the window.
                var res = new MessageBoxYesNoWindow("", "사용자를 저장하시겠습니까?").ShowDialog();

                if (res == true)
                {
                    // API 대신 쿼리 호출
                    string resultPhone = getPhoneNumHypen(PHONE);
                    // The edited values are written into the shared UserDataObject before the
                    // update, because UpdateUserDataAsync takes that object as its input.
                    _userData.name = NAME;
                    _userData.phone = resultPhone;
                    _userData.sms = CHECK_SMS;

                    int result = await updateQuery_Postgre.UpdateUserDataAsync(_userData);
                    // UpdateResult shows the success or failure box itself and treats any count
                    // above zero as saved.
                    bool bResult = UpdateResult(result);

                    if (!bResult)
                    {
                        // Returning here skips Cancel, so the window stays open after a failed
                        // update.
                        return;
                    }
                    else
                    {
                        string strLocalIPv4 = GetLocalIPv4();
                        string strLocalIPv6 = GetLocalIPv6();

                        // The log row is written only after a successful update, with whichever
                        // local addresses were found, either of which may be an empty string.
                        int insertResult = await insertQuery_Postgre.InsertUserLogAsync(_userData, strLocalIPv4, strLocalIPv6, "계정 변경");
                        if (insertResult <= 0)
                        {
                            new MessageBoxWindow("알림", "로그 저장 실패").ShowDialog();
                        }
                        else
                        {
                            // 작업 다 되면 UI 반영.
                            _mainWindowViewModel.user = _userData;
                        }
                    }                    
                }
            }
            else
            {
                // Checks run in this order and stop at the first failure, each returning before
                // Cancel so the window stays open for correction.
                if (string.IsNullOrEmpty(OLD_PASSWORD))
                {
                    new MessageBoxWindow("에러", "현재 비밀번호를 입력해주세요.").ShowDialog();
                    return;
                }
                else if (string.IsNullOrEmpty(NEW_PASSWORD))
                {
                    new MessageBoxWindow("에러", "신규 비밀번호를 입력해주세요.").ShowDialog();
                    return;
                }
                else if (string.IsNullOrEmpty(NEW_PASSWORD_CONFIRM))
                {
                    new MessageBoxWindow("에러", "신규비밀번호 확인을 입력해주세요.").ShowDialog();
                    return;
                }
                else if(NEW_PASSWORD != NEW_PASSWORD_CONFIRM)
                {
                    new MessageBoxWindow("에러", "비밀번호와 비밀번호확인이 일치하지 않습니다.").ShowDialog();
                    return;
                }
                else if (!IsValidPassword(NEW_PASSWORD))
                {
                    new MessageBoxWindow("에러", "비밀번호는 10자 이상이며,", "영문, 숫자, 특수문자를 각각 1개 이상 포함해야 합니다.").ShowDialog();
                    return;
                }
                    
                var res = new MessageBoxYesNoWindow("", "사용자를 저장하시겠습니까?").ShowDialog();
                
                if (res == true)
                {
                    // The server decides whether OLD_PASSWORD is correct; on failure its message
                    // is shown as returned and the window stays open.
                    var apiResult = await apiService.UpdatePasswordAsync(OLD_PASSWORD, NEW_PASSWORD, _userData.jwt_token);
                    if (apiResult.success == false)
                    {
                        new MessageBoxWindow("에러", apiResult.message).ShowDialog();
                        return;
                    }
                    else
                    {
                        new MessageBoxWindow("알림", "비밀번호가 변경되었습니다.").ShowDialog();
                    }

                    // The local object keeps the result of Crypto.Algorithm_SHA256_Encypt for the
                    // new password, not the plain text.
                    _userData.login_pw = GetEncyptPassword(NEW_PASSWORD);

                    string strLocalIPv4 = GetLocalIPv4();
                    string strLocalIPv6 = GetLocalIPv6();
                    // Logged with the same label as the account branch.
                    int insertResult = await insertQuery_Postgre.InsertUserLogAsync(_userData, strLocalIPv4, strLocalIPv6, "계정 변경");
                    if (insertResult <= 0)
                    {
                        new MessageBoxWindow("알림", "로그 저장 실패").ShowDialog();
                    }
                }
            }

            // Reached after a completed save, a declined confirmation or a failed log write; every
            // validation, update or API failure has already returned.
            Cancel();
        }

        /// <summary>
        /// Rejects any Hangul syllable or jamo first, then requires a Latin letter, a digit, one of
        /// the listed special characters and at least 10 characters of any kind. "abcd12345!" is
        /// exactly 10 and passes, while "abcdefghij1" fails for lack of a special character.
        /// </summary>
        public static bool IsValidPassword(string password)
        {
            // 한글이 포함되어 있으면 바로 false 반환
            if (Regex.IsMatch(password, @"[가-힣ㄱ-ㅎㅏ-ㅣ]"))
                return false;

            // 10자 이상, 영문+숫자+특수문자 각각 1개 이상 포함 여부
            string pattern = @"^(?=.*[A-Za-z])(?=.*\d)(?=.*[!@#$%^&*()_+\-=\[\]{};':""\\|,.<>\/?]).{10,}$";
            return Regex.IsMatch(password, pattern);
        }

        private void Cancel()
        {
            if (_userEditWindow != null)
                _userEditWindow.Close();
        }

        /// <summary>
        /// Any positive count counts as success; zero or a negative value shows the failure box.
        /// </summary>
        private bool UpdateResult(int result)
        {
            if (result > 0)
            {
                new MessageBoxWindow("알림", "저장을 완료하였습니다.").ShowDialog();
                return true;
            }
            else
            {
                new MessageBoxWindow("에러", "저장을 실패하였습니다.").ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Resolves this machine's own host name and returns the first IPv4 address in the list, or
        /// an empty string if there is none.
        /// </summary>
        private string GetLocalIPv4()
        {
            var strIP = "";

            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    strIP = ip.ToString();
                    break;
                }
            }

            return strIP;
        }
        /// <summary>
        /// Same lookup as GetLocalIPv4, keeping the first IPv6 address instead.
        /// </summary>
        private string GetLocalIPv6()
        {
            var strIP = "";

            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    strIP = ip.ToString();
                    break;
                }
            }

            return strIP;
        }

        /// <summary>
        /// Inserts hyphens by position: "01012345678" becomes "010-12345678" and then
        /// "010-1234-5678", and "0212345678" becomes "021-2345678" and then "021-234-5678". Any
        /// other length, such as an input that is already hyphenated, is returned unchanged.
        /// </summary>
        private string getPhoneNumHypen(string phone)
        {
            string strPhone = phone;            
            
            if (phone.Length == 11)
            {
                strPhone = phone.Insert(3, "-");
                strPhone = strPhone.Insert(8, "-");                
            }
            else if (phone.Length == 10)
            {
                strPhone = phone.Insert(3, "-");
                strPhone = strPhone.Insert(7, "-");                
            }
            
            return strPhone;
        }

        string GetEncyptPassword(string password)
        {
            Crypto crypto = new Crypto();
            return crypto.Algorithm_SHA256_Encypt(password);
        }
    }
}
