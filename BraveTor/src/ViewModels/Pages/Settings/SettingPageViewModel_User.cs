/*
 * Backs the user-management settings page. It lists accounts ten per page with a five-button
 * pager, fills an edit form from the chosen row, and creates, updates, deletes or resets the
 * password of accounts. Commands wired in the constructor drive everything. List loads go through
 * GetUsers, which asks the query builder for a count when _totalRefresh is set and then for one
 * page; SetUsers turns that into LastPage, pager visibility and the bound Users collection.
 * Setting SelectedUser or SelectedSite loads site and building choices, scoped by the signed-in
 * user's level. Each write asks for confirmation and a memo, then logs a row with the machine's
 * addresses.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.Windows;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using UserControl = System.Windows.Controls.UserControl;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// Every property setter stores the value and raises change notification with the property name
    /// written as a literal string, so renaming a property means changing that string as well.
    /// </summary>
    public class SettingPageViewModel_User : NotifyPropertyChanged
    {
        /// <summary>
        /// Visible for a new account; ApplyUserSelection hides it when an existing account is
        /// loaded, because the update path never sends a password.
        /// </summary>
        private Visibility _visi_Password;
        public Visibility VISI_Password
        {
            get { return _visi_Password; }
            set
            {
                _visi_Password = value;
                OnPropertyChanged("VISI_Password");
            }
        }

        /// <summary>
        /// Visibility of the five pager buttons, set by getPageVisibility from LastPage and the
        /// current button group.
        /// </summary>
        private Visibility _visi_PageBtn1;
        public Visibility VISI_PageBtn1
        {
            get { return _visi_PageBtn1; }
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged("VISI_PageBtn1");
            }
        }

        private Visibility _visi_PageBtn2;
        public Visibility VISI_PageBtn2
        {
            get { return _visi_PageBtn2; }
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged("VISI_PageBtn2");
            }
        }

        private Visibility _visi_PageBtn3;
        public Visibility VISI_PageBtn3
        {
            get { return _visi_PageBtn3; }
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged("VISI_PageBtn3");
            }
        }

        private Visibility _visi_PageBtn4;
        public Visibility VISI_PageBtn4
        {
            get { return _visi_PageBtn4; }
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged("VISI_PageBtn4");
            }
        }

        private Visibility _visi_PageBtn5;
        public Visibility VISI_PageBtn5
        {
            get { return _visi_PageBtn5; }
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged("VISI_PageBtn5");
            }
        }

        /// <summary>
        /// Which pager button is checked. CmdListPageControl reads these in order 1 to 5 to know
        /// where CurrentPage sits within its group; code here only ever sets a flag to true.
        /// </summary>
        private bool _isCheckPageBtn1 = true;
        public bool IsCheckPageBtn1
        {
            get { return _isCheckPageBtn1; }
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged("IsCheckPageBtn1");
            }
        }

        private bool _isCheckPageBtn2 = false;
        public bool IsCheckPageBtn2
        {
            get { return _isCheckPageBtn2; }
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged("IsCheckPageBtn2");
            }
        }

        private bool _isCheckPageBtn3 = false;
        public bool IsCheckPageBtn3
        {
            get { return _isCheckPageBtn3; }
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged("IsCheckPageBtn3");
            }
        }

        private bool _isCheckPageBtn4 = false;
        public bool IsCheckPageBtn4
        {
            get { return _isCheckPageBtn4; }
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged("IsCheckPageBtn4");
            }
        }

        private bool _isCheckPageBtn5 = false;
        public bool IsCheckPageBtn5
        {
            get { return _isCheckPageBtn5; }
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged("IsCheckPageBtn5");
            }
        }

        /// <summary>
        /// Page numbers shown on the five buttons. They start as 1 to 5 and are rewritten whenever
        /// the pager moves to another group or to the last page.
        /// </summary>
        private int _numPageBtn1 = 1;
        public int NumPageBtn1
        {
            get { return _numPageBtn1; }
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged("NumPageBtn1");
            }
        }

        private int _numPageBtn2 = 2;
        public int NumPageBtn2
        {
            get { return _numPageBtn2; }
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged("NumPageBtn2");
            }
        }

        private int _numPageBtn3 = 3;
        public int NumPageBtn3
        {
            get { return _numPageBtn3; }
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged("NumPageBtn3");
            }
        }

        private int _numPageBtn4 = 4;
        public int NumPageBtn4
        {
            get { return _numPageBtn4; }
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged("NumPageBtn4");
            }
        }

        private int _numPageBtn5 = 5;
        public int NumPageBtn5
        {
            get { return _numPageBtn5; }
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged("NumPageBtn5");
            }
        }

        /// <summary>
        /// Row count from the last count query; LastPage is derived from it at ten rows per page.
        /// </summary>
        private int _total = 0;
        public int Total
        {
            get { return _total; }
            set
            {
                _total = value;
                OnPropertyChanged("Total");
            }
        }

        private int _currentPage = 1;
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        /// <summary>
        /// Ceiling of Total / 10, set in SetUsers only when the count was refreshed; 0 when Total
        /// is 0.
        /// </summary>
        private int _lastPage;
        public int LastPage
        {
            get { return _lastPage; }
            set
            {
                _lastPage = value;
                OnPropertyChanged("LastPage");
            }
        }

        private string _txtUserLoginID = "";
        public string TxtUserLoginID
        {
            get { return _txtUserLoginID; }
            set
            {
                _txtUserLoginID = value;
                OnPropertyChanged("TxtUserLoginID");
            }
        }

        private string _txtUserName = "";
        public string TxtUserName
        {
            get { return _txtUserName; }
            set
            {
                _txtUserName = value;
                OnPropertyChanged("TxtUserName");
            }
        }

        private string _txtUserPassword = "";
        public string TxtUserPassword
        {
            get { return _txtUserPassword; }
            set
            {
                _txtUserPassword = value;
                OnPropertyChanged("TxtUserPassword");
            }
        }

        private string _txtUserPasswordCheck = "";
        public string TxtUserPasswordCheck
        {
            get { return _txtUserPasswordCheck; }
            set
            {
                _txtUserPasswordCheck = value;
                OnPropertyChanged("TxtUserPasswordCheck");
            }
        }

        private string _txtUserPhone = "";
        public string TxtUserPhone
        {
            get { return _txtUserPhone; }
            set
            {
                _txtUserPhone = value;
                OnPropertyChanged("TxtUserPhone");
            }
        }

        private string _txtUserCompany = "";
        public string TxtUserCompany
        {
            get { return _txtUserCompany; }
            set
            {
                _txtUserCompany = value;
                OnPropertyChanged("TxtUserCompany");
            }
        }

        /// <summary>
        /// Passed unchanged to both the count query and the list query, so the total and the page
        /// always use the same filter.
        /// </summary>
        private string _txtIDAndNameSearch = "";
        public string TxtIDAndNameSearch
        {
            get { return _txtIDAndNameSearch; }
            set
            {
                _txtIDAndNameSearch = value;
                OnPropertyChanged("TxtIDAndNameSearch");
            }
        }

        private bool _IsCheckSMSYesNo = false;
        public bool IsCheckSMSYesNo
        {
            get { return _IsCheckSMSYesNo; }
            set
            {
                _IsCheckSMSYesNo = value;
                OnPropertyChanged("IsCheckSMSYesNo");
            }
        }

        private bool _enableIDAndNameSearch = true;
        public bool EnableIDAndNameSearch
        {
            get { return _enableIDAndNameSearch; }
            set
            {
                _enableIDAndNameSearch = value;
                OnPropertyChanged("EnableIDAndNameSearch");
            }
        }

        /// <summary>
        /// False while an existing account is loaded, so its login ID cannot be changed through
        /// this form; PageClear turns it back on.
        /// </summary>
        private bool _enableUserLoginID = true;
        public bool EnableUserLoginID
        {
            get { return _enableUserLoginID; }
            set
            {
                _enableUserLoginID = value;
                OnPropertyChanged("EnableUserLoginID");
            }
        }

        /// <summary>
        /// SetUsers clears and refills this same instance rather than replacing it, so bindings to
        /// the collection keep working.
        /// </summary>
        private ObservableCollection<UserDataObject> _users = new ObservableCollection<UserDataObject>();
        public ObservableCollection<UserDataObject> Users
        {
            get { return _users; }
            set
            {
                _users = value;
                OnPropertyChanged("Users");
            }
        }

        private UserDataObject _selectedUser;
        public UserDataObject SelectedUser
        {
            get { return _selectedUser; }
            set
            {
                // Every assignment runs ApplyUserSelection, including the null that PageClear
                // writes; for null it returns at once.
                _selectedUser = value;
                OnPropertyChanged("SelectedUser");
                ApplyUserSelection(); // 선택하면 Category 바인딩
            }
        }

        private ObservableCollection<SiteDataObject> _siteCategories;
        public ObservableCollection<SiteDataObject> SiteCategories
        {
            get { return _siteCategories; }
            set
            {
                _siteCategories = value;
                OnPropertyChanged("SiteCategories");
            }
        }

        private SiteDataObject _selectedSite;
        public SiteDataObject SelectedSite
        {
            get { return _selectedSite; }
            set
            {
                // Every assignment runs CmdSiteChanged, including the ones made inside GetSiteInfo
                // and ApplyUserSelection, so building choices follow the site.
                _selectedSite = value;
                OnPropertyChanged("SelectedSite");
                CmdSiteChanged();
            }
        }

        private ObservableCollection<BuildingDataObject> _buildingCategories;
        public ObservableCollection<BuildingDataObject> BuildingCategories
        {
            get { return _buildingCategories; }
            set
            {
                _buildingCategories = value;
                OnPropertyChanged("BuildingCategories");
            }
        }

        private BuildingDataObject _selectedBuilding;
        public BuildingDataObject SelectedBuilding
        {
            get { return _selectedBuilding; }
            set
            {
                _selectedBuilding = value;
                OnPropertyChanged("SelectedBuilding");
            }
        }

        /// <summary>
        /// The three names, in this order, map to levels 1, 2 and 3 through GetUserLevelNum and
        /// GetUserLevelName. The form binds and compares the names, not the numbers.
        /// </summary>
        private ObservableCollection<string> _userLevelCategories = new ObservableCollection<string>
        {
            "전체관리자", "사이트관리자", "시설관리자"
        };
        public ObservableCollection<string> UserLevelCategories
        {
            get { return _userLevelCategories; }
            set
            {
                _userLevelCategories = value;
                OnPropertyChanged("UserLevelCategories");
            }
        }

        private string _selectedUserLevel;
        public string SelectedUserLevel
        {
            get { return _selectedUserLevel; }
            set
            {
                _selectedUserLevel = value;
                OnPropertyChanged("SelectedUserLevel");
            }
        }
        public ICommand PasswordResetCommand { get; set; }
        public ICommand NavigationPageCommand { get; set; }
        public ICommand PageLoadedCommand { get; set; }
        public ICommand UserCreateCommand { get; set; }
        public ICommand UserSaveCommand { get; set; }
        public ICommand UserDeleteCommand { get; set; }
        public ICommand UserLevelChangedCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }
        public ICommand ListPageControlCommand { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }
        /// <summary>
        /// 1-based index of the current group of five page buttons: group 1 covers pages 1 to 5,
        /// group 3 covers pages 11 to 15.
        /// </summary>
        private int _pageBtnGroupCount = 1;
        private bool _totalRefresh = true; // 전체 건수 재조회 관련 변수
        /// <summary>
        /// Sort column and direction passed to the list query; CmdListOrderChange rewrites both,
        /// and they start as name ascending.
        /// </summary>
        private string _listOrderColumn = "name";
        private string _listOrderState = "ASC";
        private MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Query builders are created per view model; the API service is used only to register new
        /// accounts, while updates, deletes and logs go through the builders.
        /// </summary>
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();
        RestApi.ApiService apiService = new RestApi.ApiService();
        /// <summary>
        /// Only stores the main window view model and wires commands; nothing is loaded until
        /// PageLoadedCommand runs. The generic RelayCommand variants receive the command parameter
        /// sent by the view.
        /// </summary>
        public SettingPageViewModel_User(MainWindowViewModel mainWindowViewModel)
        {
            _mainWindowViewModel = mainWindowViewModel;
            PasswordResetCommand = new RelayCommand<UserDataObject>(CmdPasswordReset);
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            UserCreateCommand = new RelayCommand(CmdUserCreate);
            UserSaveCommand = new RelayCommand(CmdUserSave);
            UserDeleteCommand = new RelayCommand(CmdUserDelete);
            UserLevelChangedCommand = new RelayCommand(CmdUserLevelChanged);
            SearchCommand = new RelayCommand(CmdSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
        }

        /// <summary>
        /// Refreshes site and building choices for the level just chosen in the form. The level-1
        /// name empties both lists, the level-2 name loads sites and empties buildings, and the
        /// level-3 name loads sites then buildings. Buildings appear only if a site is already
        /// selected, since GetBuildingInfo does nothing while SelectedSite is null.
        /// </summary>
        private async void CmdUserLevelChanged()
        {
            if (SelectedUserLevel == "전체관리자")
            {
                SiteCategories = new ObservableCollection<SiteDataObject>();
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
            }
            else if (SelectedUserLevel == "사이트관리자")
            {
                await GetSiteInfo();
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
            }
            else if (SelectedUserLevel == "시설관리자")
            {
                await GetSiteInfo();
                await GetBuildingInfo();
            }
        }

        /// <summary>
        /// Runs from the SelectedSite setter. Only a level-3 form selection needs a building list;
        /// for any other level, or none, building choices are dropped to null.
        /// </summary>
        private async void CmdSiteChanged()
        {
            if (SelectedUserLevel == "시설관리자")
            {
                await GetBuildingInfo();
            }
            else
            {
                BuildingCategories = null;
            }
        }

        /// <summary>
        /// Choices depend on the signed-in user's level, not the level picked in the form. A
        /// level-1 user gets every site from the database as new objects carrying id and name. Any
        /// other user gets only their own site, which is selected at once; that assignment fires
        /// CmdSiteChanged, so buildings also load when the form level is level 3.
        /// </summary>
        private async Task GetSiteInfo()
        {
            // Starts from an empty collection so the non-level-1 branches have something to add
            // to; the level-1 branch replaces it after the query.
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if (_mainWindowViewModel.user.level == 1)
            {
                List<SiteDataObject> siteList = await selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(
                    siteList.Select(x => new SiteDataObject(x.id) { name = x.name })
                );
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                SelectedSite = SiteCategories[0];
            }
            else
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                SelectedSite = SiteCategories[0];
            }
        }

        /// <summary>
        /// Needs SelectedSite; with none it leaves BuildingCategories as it is. Level-1 and level-2
        /// users get every building of the selected site from the database. Other users get only
        /// their own building, which is selected at once.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSite != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> buildingList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        buildingList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name })
                    );
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> buildingList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        buildingList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name })
                    );
                }
                else
                {
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                    SelectedBuilding = BuildingCategories[0];
                }
            }
        }

        /// <summary>
        /// Clears the form, then loads the list with the current page, sort and search as they
        /// stand; it does not go back to page 1.
        /// </summary>
        private async void CmdPageLoaded()
        {
            PageClear();
            await GetUsers();
        }

        /// <summary>
        /// The parameter goes through Convert.ToInt32, so it must be numeric. The Back flag returns
        /// the main frame to the settings page; any other value reloads this page.
        /// </summary>
        private void CmdNavigateCommand(object para)
        {
            if (Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
            }
            else
            {
                CmdPageLoaded();
            }
        }

        /// <summary>
        /// Starting a new account is only a form clear: with SelectedUser null, CmdUserSave takes
        /// the create path and requires a password.
        /// </summary>
        private void CmdUserCreate()
        {
            PageClear();
        }

        /// <summary>
        /// Validates the form in a fixed order, stopping at the first failure with an error box.
        /// After a yes/no prompt and a memo it registers a new account through the API or updates
        /// the existing one in the database; SelectedUser being null selects the create path. Both
        /// paths write a user log, clear the form and reload the list.
        /// </summary>
        private async void CmdUserSave()
        {
            if (string.IsNullOrEmpty(TxtUserLoginID))
            {
                MessageBoxWindow msgBox = new MessageBoxWindow("에러", "이메일을 입력해주세요.");
                msgBox.ShowDialog();
                return;
            }
            if (!IsValidEmail(TxtUserLoginID))
            {
                MessageBoxWindow msgBox = new MessageBoxWindow("에러", "유효한 이메일 주소를 입력하세요.");
                msgBox.ShowDialog();
                return;
            }
            if (string.IsNullOrEmpty(TxtUserName))
            {
                MessageBoxWindow msgBox = new MessageBoxWindow("에러", "이름를 입력해주세요.");
                msgBox.ShowDialog();
                return;
            }
            if (string.IsNullOrEmpty(TxtUserCompany))
            {
                MessageBoxWindow msgBox = new MessageBoxWindow("에러", "회사를 입력해주세요.");
                msgBox.ShowDialog();
                return;
            }
            // Password rules apply only when creating. Editing never changes the password, which
            // has its own reset command.
            if (SelectedUser == null)
            {
                if (string.IsNullOrEmpty(TxtUserPassword))
                {
                    MessageBoxWindow msgBox = new MessageBoxWindow("에러", "비밀번호를 입력해주세요.");
                    msgBox.ShowDialog();
                    return;
                }
                if (!IsValidPassword(TxtUserPassword))
                {
                    MessageBoxWindow msgBox = new MessageBoxWindow("에러", "비밀번호는 10자 이상이며,", "영문, 숫자, 특수문자를 각각 1개 이상 포함해야 합니다.");
                    msgBox.ShowDialog();
                    return;
                }
                if (string.IsNullOrEmpty(TxtUserPasswordCheck))
                {
                    MessageBoxWindow msgBox = new MessageBoxWindow("에러", "비밀번호 확인을 입력해주세요.");
                    msgBox.ShowDialog();
                    return;
                }
                if (TxtUserPassword != TxtUserPasswordCheck)
                {
                    MessageBoxWindow msgBox = new MessageBoxWindow("에러", "비밀번호와 비밀번호확인이 일치하지 않습니다.");
                    msgBox.ShowDialog();
                    return;
                }
            }
            // Input of 10 or 11 characters must parse as a long, such as 01012345678. Any other
            // input must match the hyphenated pattern, such as 010-1234-5678 or 021-234-5678. An
            // empty phone fails the pattern, so a phone is required.
            string pattern = @"^\d{3}-\d{3,4}-\d{4}$";
            if (TxtUserPhone.Length == 10 || TxtUserPhone.Length == 11)
            {
                long num;
                if (!(long.TryParse(TxtUserPhone, out num)))
                {
                    MessageBoxWindow msgBox = new MessageBoxWindow("에러", "올바른 연락처 형식이 아닙니다.");
                    msgBox.ShowDialog();
                    return;
                }
            }
            else
            {
                if (!Regex.IsMatch(TxtUserPhone, pattern))
                {
                    MessageBoxWindow msgBox = new MessageBoxWindow("에러", "올바른 연락처 형식이 아닙니다.");
                    msgBox.ShowDialog();
                    return;
                }
            }
            if (SelectedUserLevel == null)
            {
                MessageBoxWindow msgBox = new MessageBoxWindow("에러", "권한을 선택해주세요.");
                msgBox.ShowDialog();
                return;
            }
            // Site and facility managers may assign only their own level or a lower one.
            int callerLevel = _mainWindowViewModel.user.level;
            // For a level-2 caller, the level-1 name maps to 1, which is below 2 and is refused;
            // the level-3 name maps to 3 and passes. Callers at level 1 or any other level skip
            // this check.
            if ((callerLevel == 2 || callerLevel == 3) && GetUserLevelNum(SelectedUserLevel) < callerLevel)
            {
                MessageBoxWindow msgBox = new MessageBoxWindow("에러", "선택할 수 없는 권한입니다.");
                msgBox.ShowDialog();
                return;
            }
            // Only the level-1 name may be saved without a site; the level-3 name also needs a
            // building.
            if (SelectedUserLevel != "전체관리자")
            {
                if (SelectedSite == null)
                {
                    MessageBoxWindow msgBox = new MessageBoxWindow("에러", "관리사이트를 선택해주세요.");
                    msgBox.ShowDialog();
                    return;
                }
                if (SelectedUserLevel == "시설관리자" && SelectedBuilding == null)
                {
                    MessageBoxWindow msgBox = new MessageBoxWindow("에러", "관리시설을 선택해주세요.");
                    msgBox.ShowDialog();
                    return;
                }
            }
            MessageBoxYesNoWindow msgBoxYesNo = new MessageBoxYesNoWindow("", "사용자를 저장하시겠습니까?");
            if (msgBoxYesNo.ShowDialog() == true)
            {
                // The memo dialog opens with a default text for the action. Its final text becomes
                // the log memo, and cancelling it aborts the save without writing anything.
                MemoNoteWindow memoWindow = new MemoNoteWindow();
                if (SelectedUser == null)
                {
                    memoWindow.MemoContent = "계정 생성";
                }
                else
                {
                    memoWindow.MemoContent = "계정 변경";
                }
                if (memoWindow.ShowDialog() == true)
                {
                    // Digit-only numbers get hyphens here, so 01012345678 is stored as
                    // 010-1234-5678; already hyphenated input passes through unchanged.
                    string strPhone = getPhoneNumHypen(TxtUserPhone);
                    UserDataObject userData;
                    if (SelectedUser == null)
                    {
                        // A new account has number 0, and a missing site or building becomes 0.
                        // The password is sent as typed, and on failure the API's own message is
                        // shown and nothing is logged.
                        userData = new UserDataObject(0, TxtUserLoginID, SelectedSite == null ? 0 : SelectedSite.id)
                        {
                            login_pw = TxtUserPassword,
                            name = TxtUserName,
                            phone = strPhone,
                            company = TxtUserCompany,
                            level = GetUserLevelNum(SelectedUserLevel),
                            sms = IsCheckSMSYesNo,
                            building = SelectedBuilding == null ? 0 : SelectedBuilding.id
                        };
                        ApiResultDataObject reposneResult = await apiService.RegisterAsync(userData);
                        if (reposneResult.success == false)
                        {
                            new MessageBoxWindow("에러", reposneResult.message).ShowDialog();
                            return;
                        }
                        new MessageBoxWindow("알림", "신규저장을 완료하였습니다.").ShowDialog();
                        string ipv4 = GetLocalIPv4();
                        string ipv6 = GetLocalIPv6();
                        // The log is written before ListPaginationReset, and the reset makes the
                        // following GetUsers recount and show page 1 so the new account is
                        // counted.
                        await insertQuery_Postgre.InsertUserLogAsync(userData, ipv4, ipv6, memoWindow.MemoContent);
                        ListPaginationReset();
                    }
                    else
                    {
                        int siteId = SelectedSite == null ? 0 : SelectedSite.id;
                        // The update object carries no password, so the stored one is left as it
                        // was.
                        userData = new UserDataObject(SelectedUser.no, TxtUserLoginID, siteId)
                        {
                            name = TxtUserName,
                            phone = strPhone,
                            company = TxtUserCompany,
                            level = GetUserLevelNum(SelectedUserLevel),
                            sms = IsCheckSMSYesNo,
                            building = SelectedBuilding == null ? 0 : SelectedBuilding.id
                        };
                        // UpdateResult treats any count above 0 as success and shows a message
                        // either way. On failure nothing is logged and the form keeps its values.
                        int result = await updateQuery_Postgre.UpdateUserDataAsync(userData);
                        if (UpdateResult(result) == false)
                        {
                            return;
                        }
                        string ipv4 = GetLocalIPv4();
                        string ipv6 = GetLocalIPv6();
                        await insertQuery_Postgre.InsertUserLogAsync(userData, ipv4, ipv6, memoWindow.MemoContent);
                        // An edit does not change the total, so the count is skipped and the list
                        // stays on the current page and pager.
                        _totalRefresh = false;
                    }
                    // PageClear also nulls SelectedUser, so the form is back in create mode before
                    // the list reloads.
                    PageClear();
                    await GetUsers();
                }
            }
        }

        /// <summary>
        /// Deletes the selected account after a yes/no prompt and a memo. The log is written with
        /// SelectedUser before PageClear nulls it, so this order must be kept. The pager then
        /// resets to page 1 with a fresh count because the total has dropped.
        /// </summary>
        private async void CmdUserDelete()
        {
            if (SelectedUser == null)
            {
                MessageBoxWindow msgBox = new MessageBoxWindow("에러", "삭제할 사용자를 선택해주세요.");
                msgBox.ShowDialog();
                return;
            }
            MessageBoxYesNoWindow msgBoxYesNo = new MessageBoxYesNoWindow("", "해당 사용자를 삭제하시겠습니까?");
            if (msgBoxYesNo.ShowDialog() == true)
            {
                MemoNoteWindow memoWindow = new MemoNoteWindow();
                memoWindow.MemoContent = "계정 삭제";
                if (memoWindow.ShowDialog() == true)
                {
                    int result = await deleteQuery_Postgre.DeleteUserDataAsync(SelectedUser);
                    if (DeleteResult(result) == false)
                    {
                        return;
                    }
                    string ipv4 = GetLocalIPv4();
                    string ipv6 = GetLocalIPv6();
                    await insertQuery_Postgre.InsertUserLogAsync(SelectedUser, ipv4, ipv6, memoWindow.MemoContent);
                    ListPaginationReset();
                    PageClear();
                    await GetUsers();
                }
            }
        }

        /// <summary>
        /// Copies the chosen row into the form and locks the login ID. Sites load first so the site
        /// can be matched by name. Setting SelectedSite fires CmdSiteChanged, which loads or drops
        /// buildings according to the level just copied. For the level-3 name buildings load again
        /// and the building is matched by name. Being async void, the SelectedUser setter returns
        /// before these loads finish.
        /// </summary>
        private async void ApplyUserSelection()
        {
            if (SelectedUser == null)
            {
                return;
            }
            TxtUserLoginID = SelectedUser.id;
            TxtUserName = SelectedUser.name ?? "";
            TxtUserPhone = SelectedUser.phone ?? "";
            TxtUserCompany = SelectedUser.company ?? "";
            // user_level_name was filled by GetUserLevelName in SetUsers, so it is one of the
            // three combo names, SUPERVISOR or Error.
            SelectedUserLevel = SelectedUser.user_level_name ?? "";
            IsCheckSMSYesNo = SelectedUser.sms;
            EnableUserLoginID = false;
            VISI_Password = Visibility.Hidden;
            await GetSiteInfo();                                  // 아래 코드들을 실행하기 전에 카테고리 Load
            SelectedSite = SiteCategories?.FirstOrDefault(x => x.name == SelectedUser.site_name);
            if (SelectedUserLevel == "시설관리자") // 시설관리자 일시 (level = 3)
            {
                await GetBuildingInfo();                          // 아래 코드들을 실행하기 전에 카테고리 Load
                SelectedBuilding = BuildingCategories?.FirstOrDefault(x => x.name == SelectedUser.building_name);
            }
        }

        /// <summary>
        /// A new search always starts at page 1 and recounts, since the filter changes the total.
        /// </summary>
        private async void CmdSearch()
        {
            ListPaginationReset();
            await GetUsers();
        }
        /// <summary>
        /// Same as a search, but with the filter emptied first, so the count covers all accounts.
        /// </summary>
        private async void CmdSearchReset()
        {
            ListPaginationReset();
            TxtIDAndNameSearch = "";
            await GetUsers();
        }


        /// <summary>
        /// Handles the first (1), previous (2), next (3) and last (4) buttons; any other value
        /// returns without loading. Previous and next step one page by moving the checked button,
        /// and shift to the neighbouring group only from button 1 or button 5. Each move reloads
        /// the page without recounting.
        /// </summary>
        private async void CmdListPageControl(string parameter)
        {
            int command = Convert.ToInt32(parameter);
            if (command == 1)//최초 페이지로 이동 << Button Click
            {
                if (CurrentPage == 1)
                {
                    return;
                }
                else
                {
                    CurrentPage = 1;
                    _pageBtnGroupCount = 1;
                    getPageVisibility(); //PageBtn 있는 거 숨기기

                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                    IsCheckPageBtn1 = true;
                }
            }
            else if (command == 2)//이전 페이지로 이동 < Button Click
            {
                if (CurrentPage == 1)
                {
                    return;
                }
                else
                {
                    // Flags are tested in order 1 to 5, so the first true one decides. From button
                    // 1 the group moves back: from page 6 the page becomes 5, the group becomes 1,
                    // and the buttons read 1 to 5 with button 5 checked.
                    if (IsCheckPageBtn1)
                    {
                        IsCheckPageBtn5 = true;
                        CurrentPage -= 1;
                        _pageBtnGroupCount -= 1;
                        getPageVisibility(); //PageBtn 있는 거 숨기기

                        NumPageBtn5 = CurrentPage;
                        NumPageBtn4 = CurrentPage - 1;
                        NumPageBtn3 = CurrentPage - 2;
                        NumPageBtn2 = CurrentPage - 3;
                        NumPageBtn1 = CurrentPage - 4;
                    }
                    else if (IsCheckPageBtn2)
                    {
                        IsCheckPageBtn1 = true;
                        CurrentPage -= 1;
                    }
                    else if (IsCheckPageBtn3)
                    {
                        IsCheckPageBtn2 = true;
                        CurrentPage -= 1;
                    }
                    else if (IsCheckPageBtn4)
                    {
                        IsCheckPageBtn3 = true;
                        CurrentPage -= 1;
                    }
                    else if (IsCheckPageBtn5)
                    {
                        IsCheckPageBtn4 = true;
                        CurrentPage -= 1;
                    }
                }
            }
            else if (command == 3)//다음 페이지로 이동 > Button Click
            {
                if (CurrentPage == LastPage)
                {
                    return;
                }
                else
                {
                    if (IsCheckPageBtn1)
                    {
                        IsCheckPageBtn2 = true;
                        CurrentPage += 1;
                    }
                    else if (IsCheckPageBtn2)
                    {
                        IsCheckPageBtn3 = true;
                        CurrentPage += 1;
                    }
                    else if (IsCheckPageBtn3)
                    {
                        IsCheckPageBtn4 = true;
                        CurrentPage += 1;
                    }
                    else if (IsCheckPageBtn4)
                    {
                        IsCheckPageBtn5 = true;
                        CurrentPage += 1;
                    }
                    else if (IsCheckPageBtn5)
                    {
                        // From button 5 the group moves forward. With LastPage 8 and page 5, the
                        // page becomes 6 and the group 2; since 8 < 10, getPageVisibility shows
                        // three buttons numbered 6, 7 and 8.
                        IsCheckPageBtn1 = true;
                        CurrentPage += 1;
                        _pageBtnGroupCount += 1;
                        getPageVisibility(); //PageBtn 있는 거 숨기기

                        NumPageBtn1 = CurrentPage;
                        NumPageBtn2 = CurrentPage + 1;
                        NumPageBtn3 = CurrentPage + 2;
                        NumPageBtn4 = CurrentPage + 3;
                        NumPageBtn5 = CurrentPage + 4;
                    }
                }
            }
            else if (command == 4)//마지막 페이지로 이동 >> Button Click
            {
                if (CurrentPage == LastPage)
                {
                    return;
                }
                else
                {
                    CurrentPage = LastPage;
                    // The group is the ceiling of LastPage / 5: LastPage 13 gives 13 / 5 + 1 = 3,
                    // and LastPage 10 gives 2.
                    if (LastPage % 5 > 0)
                    {
                        _pageBtnGroupCount = (LastPage / 5) + 1;
                    }
                    else
                    {
                        _pageBtnGroupCount = LastPage / 5;
                    }
                    // With five pages or fewer, the visibility set by the last SetUsers is kept.
                    if (LastPage > 5)
                    {
                        getPageVisibility(); //PageBtn 있는 거 숨기기
                    }

                    // The last visible button gets CurrentPage and the ones before it count down.
                    // For LastPage 13, buttons 1 to 3 are visible, so they read 11, 12 and 13 with
                    // button 3 checked, replacing the numbers getPageVisibility wrote.
                    if (VISI_PageBtn5 == Visibility.Visible)
                    {
                        IsCheckPageBtn5 = true;
                        NumPageBtn5 = CurrentPage;
                        NumPageBtn4 = CurrentPage - 1;
                        NumPageBtn3 = CurrentPage - 2;
                        NumPageBtn2 = CurrentPage - 3;
                        NumPageBtn1 = CurrentPage - 4;
                    }
                    else if (VISI_PageBtn4 == Visibility.Visible)
                    {
                        IsCheckPageBtn4 = true;
                        NumPageBtn4 = CurrentPage;
                        NumPageBtn3 = CurrentPage - 1;
                        NumPageBtn2 = CurrentPage - 2;
                        NumPageBtn1 = CurrentPage - 3;
                    }
                    else if (VISI_PageBtn3 == Visibility.Visible)
                    {
                        IsCheckPageBtn3 = true;
                        NumPageBtn3 = CurrentPage;
                        NumPageBtn2 = CurrentPage - 1;
                        NumPageBtn1 = CurrentPage - 2;
                    }
                    else if (VISI_PageBtn2 == Visibility.Visible)
                    {
                        IsCheckPageBtn2 = true;
                        NumPageBtn2 = CurrentPage;
                        NumPageBtn1 = CurrentPage - 1;
                    }
                    else
                    {
                        IsCheckPageBtn1 = true;
                        NumPageBtn1 = CurrentPage;
                    }
                }
            }
            else { return; }
            _totalRefresh = false; // 전체 건수 재조회 X
            await GetUsers();
        }

        /// <summary>
        /// A numbered button passes its page number. Clicking the current page does nothing; any
        /// other page loads without recounting. The checked flags are not changed here.
        /// </summary>
        private async void CmdListPageChange(object parameter)
        {
            if (Convert.ToInt32(parameter) == CurrentPage)//현재 페이지 번호 다시 누르기
            {
                return;
            }
            else
            {
                CurrentPage = Convert.ToInt32(parameter);
                _totalRefresh = false; // 전체 건수 재조회 X
                await GetUsers();
            }
        }

        /// <summary>
        /// Header numbers 1 to 7 choose a sort column, and the direction flips on every click, even
        /// when the column changes. Starting from ascending, the first click sorts descending. Any
        /// other number restores name ascending. The page number is kept and the total is not
        /// recounted.
        /// </summary>
        private async void CmdListOrderChange(string parameter)
        {
            int num = Convert.ToInt32(parameter);
            if (num == 1)
            {
                _listOrderColumn = "login_id";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (num == 2)
            {
                _listOrderColumn = "name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (num == 3)
            {
                _listOrderColumn = "phone";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (num == 4)
            {
                _listOrderColumn = "user_level";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (num == 5)
            {
                _listOrderColumn = "site_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (num == 6)
            {
                _listOrderColumn = "sms_yn";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (num == 7)
            {
                _listOrderColumn = "account_approval";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else
            {
                _listOrderColumn = "name";
                _listOrderState = "ASC";
            }
            _totalRefresh = false; // 전체 건수 재조회 X
            await GetUsers();
        }

        //select 쿼리문
        private async Task GetUsers()
        {
            // The count is re-queried only while _totalRefresh is true, and the flag keeps its
            // last value until ListPaginationReset sets it again. The count must come first so
            // SetUsers computes LastPage from the new Total. The list query gets the page, sort
            // column, direction and search text.
            if (_totalRefresh)
            {
                Total = await selectQuery_Postgre.GetUserCountAsync(TxtIDAndNameSearch); //총 검색 건 수
            }
            List<UserDataObject> userDataList = new List<UserDataObject>();
            userDataList = await selectQuery_Postgre.GetUserDataListAsync(CurrentPage, _listOrderColumn, _listOrderState, TxtIDAndNameSearch);
            SetUsers(userDataList);
        }

        private void SetUsers(List<UserDataObject> userDataList)
        {
            // When the count was refreshed, LastPage is the ceiling of Total / 10: Total 25 gives
            // 3, Total 20 gives 2, Total 0 gives 0. The pager visibility is then recomputed and
            // button 1 checked.
            if (_totalRefresh)
            {
                if (Total % 10 > 0)
                {
                    LastPage = (Total / 10) + 1;
                }
                else
                {
                    LastPage = Total / 10;
                }
                getPageVisibility(); //PageBtn 있는 거 숨기기
                IsCheckPageBtn1 = true;
            }
            // Users is refilled in place with new objects. SequenceNum is the row's position
            // across all pages, so row i = 0 on page 3 gets 21. The level number is turned back
            // into the name the form's level list uses.
            Users.Clear();
            for (int i = 0; i < userDataList.Count; i++)
            {
                Users.Add(new UserDataObject(userDataList[i].no, userDataList[i].id, userDataList[i].site)
                {
                    SequenceNum = (CurrentPage * 10) - 10 + (i + 1),
                    name = userDataList[i].name,
                    phone = userDataList[i].phone,
                    company = userDataList[i].company,
                    account_approval = userDataList[i].account_approval,
                    level = userDataList[i].level,
                    user_level_name = GetUserLevelName(userDataList[i].level),
                    site_name = userDataList[i].site_name,
                    building = userDataList[i].building,
                    building_name = userDataList[i].building_name,
                    sms = userDataList[i].sms
                });
            }
        }

        /// <summary>
        /// Shows the outcome and returns whether the affected count was positive; 0 or a negative
        /// value counts as failure. DeleteResult and PasswordResetResult follow the same rule with
        /// their own messages.
        /// </summary>
        private bool UpdateResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow msgBox = new MessageBoxWindow("에러", "저장을 실패하였습니다.");
                msgBox.ShowDialog();
                return false;
            }
            new MessageBoxWindow("알림", "저장을 완료하였습니다.").ShowDialog();
            return true;
        }

        private bool DeleteResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow msgBox = new MessageBoxWindow("에러", "삭제를 실패하였습니다.");
                msgBox.ShowDialog();
                return false;
            }
            new MessageBoxWindow("알림", "삭제를 완료하였습니다.").ShowDialog();
            return true;
        }

        private bool PasswordResetResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow msgBox = new MessageBoxWindow("에러", "비밀번호 초기화를 실패하였습니다.");
                msgBox.ShowDialog();
                return false;
            }
            new MessageBoxWindow("알림", "비밀번호 초기화를 완료하였습니다.").ShowDialog();
            return true;
        }

        /// <summary>
        /// Inverse of GetUserLevelNum for 1, 2, 3 and 100; any other number gives Error.
        /// </summary>
        private string GetUserLevelName(int userLevel)
        {
            switch (userLevel)
            {
                case 1:
                    return "전체관리자";
                case 2:
                    return "사이트관리자";
                case 3:
                    return "시설관리자";
                case 100:
                    return "SUPERVISOR";
                default:
                    return "Error";
            }
        }

        /// <summary>
        /// Any name not listed, including an empty string, gives 99.
        /// </summary>
        private int GetUserLevelNum(string userLevelName)
        {
            switch (userLevelName)
            {
                case "전체관리자":
                    return 1;
                case "사이트관리자":
                    return 2;
                case "시설관리자":
                    return 3;
                case "SUPERVISOR":
                    return 100;
                default:
                    return 99;
            }
        }

        /// <summary>
        /// Resets the form to create mode. Setting SelectedUser to null runs ApplyUserSelection,
        /// which returns at once. Null category lists leave the site and building choices empty
        /// until a level is picked.
        /// </summary>
        private void PageClear()
        {
            TxtUserLoginID = "";
            TxtUserName = "";
            TxtUserPassword = "";
            TxtUserPasswordCheck = "";
            TxtUserPhone = "";
            TxtUserCompany = "";
            IsCheckSMSYesNo = false;
            EnableUserLoginID = true;
            SelectedUserLevel = null;
            SelectedUser = null;
            SiteCategories = null;
            BuildingCategories = null;
            VISI_Password = Visibility.Visible;
        }

        /// <summary>
        /// Puts the pager back to page 1 with buttons 1 to 5 and marks the total for recount, so
        /// the next GetUsers recomputes LastPage and visibility and checks button 1. It loads
        /// nothing by itself.
        /// </summary>
        private void ListPaginationReset()
        {
            NumPageBtn1 = 1;
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;
            _pageBtnGroupCount = 1;
            CurrentPage = 1; // 처음 페이지로 이동
            _totalRefresh = true; // 전체 건수 재조회 O
        }

        /// <summary>
        /// Shows all five buttons unless the current group is the last, partial one, meaning
        /// LastPage &lt; group × 5. Then LastPage % 5 buttons are shown, numbered upward from
        /// CurrentPage. For LastPage 13 in group 3, 13 % 5 = 3, so three buttons show. A remainder
        /// of 0 in that case, as with LastPage 0 in group 1, falls to the last branch and shows all
        /// five.
        /// </summary>
        public void getPageVisibility()
        {
            if (LastPage < _pageBtnGroupCount * 5)
            {
                if (LastPage % 5 == 1)
                {
                    NumPageBtn1 = CurrentPage;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Collapsed;
                    VISI_PageBtn3 = Visibility.Collapsed;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else if (LastPage % 5 == 2)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Collapsed;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else if (LastPage % 5 == 3)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Visible;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else if (LastPage % 5 == 4)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Visible;
                    VISI_PageBtn4 = Visibility.Visible;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Visible;
                    VISI_PageBtn4 = Visibility.Visible;
                    VISI_PageBtn5 = Visibility.Visible;
                }
            }
            else
            {
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }
        }

        /// <summary>
        /// Resolves this machine's host name on every call and returns the first address of the
        /// wanted family, or an empty string if there is none. GetLocalIPv6 works the same way for
        /// IPv6.
        /// </summary>
        private string GetLocalIPv4()
        {
            // 로컬 호스트의 IP 주소 정보 가져오기
            IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            string strIP4 = "";
            // IP 주소 중에서 IPv4만 출력
            foreach (IPAddress ipAddress in hostEntry.AddressList)
            {
                if (ipAddress.AddressFamily == AddressFamily.InterNetwork) // IPv4
                {
                    strIP4 = ipAddress.ToString();
                    break;
                }
            }
            return strIP4;
        }

        private string GetLocalIPv6()
        {
            // 로컬 호스트의 IP 주소 정보 가져오기
            IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            string strIP6 = "";
            // IP 주소 중에서 IPv6만 출력
            foreach (IPAddress ipAddress in hostEntry.AddressList)
            {
                if (ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    strIP6 = ipAddress.ToString();
                    break;
                }
            }
            return strIP6;
        }

        /// <summary>
        /// For 01012345678, a hyphen at index 3 gives 010-12345678, then one at index 8 gives
        /// 010-1234-5678. For 0212345678, the hyphens go at indexes 3 and 7, giving 021-234-5678.
        /// Other lengths come back unchanged.
        /// </summary>
        private string getPhoneNumHypen(string phone)
        {
            string reVal = phone;
            if (phone.Length == 11)
            {
                reVal = phone.Insert(3, "-");
                reVal = reVal.Insert(8, "-");
            }
            else if (phone.Length == 10)
            {
                reVal = phone.Insert(3, "-");
                reVal = reVal.Insert(7, "-");
            }
            return reVal;
        }

        /// <summary>
        /// Acts on the row passed as the command parameter, not on SelectedUser, and shows no memo
        /// dialog. After confirmation, the stored password becomes the Crypto helper's SHA-256
        /// output for a fixed string, and the log gets a fixed memo. A failed log write only shows
        /// a notice, because the password update has already succeeded by then.
        /// </summary>
        private async void CmdPasswordReset(UserDataObject user)
        {
            MessageBoxYesNoWindow msgBoxYesNo = new MessageBoxYesNoWindow("", "비밀번호를 초기화하시겠습니까?");
            if (msgBoxYesNo.ShowDialog() == true)
            {
                Commons.Crypto crypto = new Commons.Crypto();
                user.login_pw = crypto.Algorithm_SHA256_Encypt("<DEFAULT_RESET_PASSWORD>");
                int result = await updateQuery_Postgre.UpdatePasswordDataAsync(user);
                if (PasswordResetResult(result) == false)
                {
                    return;
                }
                string ipv4 = GetLocalIPv4();
                string ipv6 = GetLocalIPv6();
                if (await insertQuery_Postgre.InsertUserLogAsync(user, ipv4, ipv6, "비밀번호 초기화") <= 0)
                {
                    new MessageBoxWindow("알림", "로그 저장 실패").ShowDialog();
                }
            }
        }

        /// <summary>
        /// MailAddress also accepts forms such as a display name followed by an address in angle
        /// brackets. The parsed Address must therefore equal the whole input, ignoring case, and
        /// any parse exception counts as invalid.
        /// </summary>
        public bool IsValidEmail(string email)
        {
            try
            {
                var mailAddress = new MailAddress(email);
                return mailAddress.Address.Equals(email, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// First rejects any Hangul syllable or jamo. It then needs at least one ASCII letter, one
        /// digit and one of the listed symbols, with 10 or more characters in total. For example,
        /// abcdefgh1! passes and abcdefghi1 fails for lack of a symbol.
        /// </summary>
        public static bool IsValidPassword(string password)
        {
            // 한글 포함 여부 확인
            if (Regex.IsMatch(password, @"[가-힣ㄱ-ㅎㅏ-ㅣ]"))
            {
                return false;
            }

            // 길이, 영문, 숫자, 특수문자 조건 확인
            string pattern = @"^(?=.*[A-Za-z])(?=.*\d)(?=.*[!@#$%^&*()_+\-=\[\]{};':""\\|,.<>\/?]).{10,}$";
            return Regex.IsMatch(password, pattern);
        }
    }
}
