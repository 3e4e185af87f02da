/*
 * Drives a paged, filterable and sortable view of user log rows for a date range and search text,
 * and exports the last searched range to an .xlsx or .csv file. A search checks and normalizes the
 * dates, stores them for export, resets paging and calls LoadUserLogDataAsync. That method counts
 * the matches, derives LastPage from 30 rows per page and fetches the current page. Five numbered
 * page buttons share state that getPageVisibility and InitializePageButtons recompute:
 * CurrentPage, mPageBtnGroupCount (the block of five pages the buttons show), the NumPageBtn
 * numbers, the IsCheckPageBtn flags and the VISI_PageBtn visibilities. Export starts from
 * Save_Click, which opens a modal loading window whose view model gets this instance; the export
 * methods then fetch rows, write the file on a worker thread and report progress through that view
 * model.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using BraveTor.Views.Windows;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Every public property setter raises OnPropertyChanged so bound controls refresh. The form
    /// and count setters skip values that have not changed; the paging and visibility setters raise
    /// it on every assignment.
    /// </summary>
    internal class UserLogPageViewModel : NotifyPropertyChanged
    {
        private ObservableCollection<UserLogDataObject> _UserLogs = new ObservableCollection<UserLogDataObject>();
        public ObservableCollection<UserLogDataObject> UserLogs
        {
            get => _UserLogs;
            set
            {
                // Each query returns a new collection that is assigned here, so one notification
                // replaces the whole bound list.
                _UserLogs = value;
                OnPropertyChanged(nameof(UserLogs));
            }
        }

        /// <summary>
        /// Both dates start as today's date in yyyy-MM-dd, the same form IsValidDateFormatRetStr
        /// writes back, so an untouched form searches the current day.
        /// </summary>
        private String _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        private String _EndDate = DateTime.Now.ToString("yyyy-MM-dd");
        private String _searchText = "";
        private bool _User_IsChecked = false;

        /// <summary>
        /// Holds the match count from the last count query. LastPage is derived from it, and the
        /// Excel export refuses to run when it is 1,000,000 or more.
        /// </summary>
        private long _Total = 0;

        /// <summary>
        /// Controls the visibility of the first, previous, next and last buttons; getPageVisibility
        /// shows them only when LastPage is above 1.
        /// </summary>
        private Visibility _VISI_PageMove = Visibility.Collapsed;
        /// <summary>
        /// Controls the five numbered buttons. These fields have no initializer, so they start as
        /// Visible, the enum default, until getPageVisibility runs.
        /// </summary>
        private Visibility _visi_PageBtn1;
        private Visibility _visi_PageBtn2;
        private Visibility _visi_PageBtn3;
        private Visibility _visi_PageBtn4;
        private Visibility _visi_PageBtn5;
        /// <summary>
        /// The list is shown once a count returns at least one match and collapsed otherwise.
        /// </summary>
        private Visibility _visi_ListUI = Visibility.Collapsed;

        /// <summary>
        /// Each flag marks whether its numbered button holds the current page. PageMove_Click tests
        /// them in order 1 to 5 and acts on the first true one, so it expects just one flag to be
        /// true at a time. Button 1 starts checked, which matches CurrentPage 1.
        /// </summary>
        private bool _isCheckPageBtn1 = true;
        private bool _isCheckPageBtn2;
        private bool _isCheckPageBtn3;
        private bool _isCheckPageBtn4;
        private bool _isCheckPageBtn5;
        /// <summary>
        /// These are the page numbers shown on the five buttons, starting as the first group, pages
        /// 1 to 5.
        /// </summary>
        private int _numPageBtn1 = 1;
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;
        /// <summary>
        /// CurrentPage is 1-based and is passed straight to the list query together with the page
        /// size.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// LastPage is the number of pages. It is 0 until a count has run, and also when nothing
        /// matches.
        /// </summary>
        private int _lastPage = 0;

        private UserLogPage _userLogPage;
        private MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// This one query helper serves the list load, the header sort, the typed-page jump and
        /// both exports.
        /// </summary>
        private SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();

        /// <summary>
        /// Rows per page. It is used both to request a page from the list query and to derive
        /// LastPage from Total.
        /// </summary>
        private int mListPageRow = 30;
        /// <summary>
        /// Names the block of five pages the buttons show: 1 for pages 1 to 5, 2 for 6 to 10, and
        /// so on. getPageVisibility compares LastPage with this value times 5.
        /// </summary>
        public int mPageBtnGroupCount = 1;
        /// <summary>
        /// When true, LoadUserLogDataAsync also reruns the count and recomputes LastPage. Page
        /// moves set it to false, and only ListPaginationReset sets it back to true.
        /// </summary>
        public Boolean mTotalRefresh = true;


        #region
        /// <summary>
        /// Sort toggle state, one flag per column: true means the column was just sorted ascending,
        /// so the next click on it sorts descending. initSortingFlag clears all six before each
        /// change, so only the column clicked last can hold true.
        /// </summary>
        private bool IDOrderByflag = false;
        private bool TimeOrderByflag = false;
        private bool LevelOrderByflag = false;
        private bool IP4OrderByflag = false;
        private bool IP6OrderByflag = false;
        private bool NoteOrderByflag = false;
        #endregion
        public String StartDate
        {
            get => _StartDate;
            set
            {
                // The search and save paths write the normalized date back through this setter, so
                // a reformatted value refreshes the bound field.
                if (_StartDate != value)
                {
                    _StartDate = value;
                    OnPropertyChanged(nameof(StartDate));
                }
            }
        }
        public String EndDate
        {
            get => _EndDate;
            set
            {
                if (_EndDate != value)
                {
                    _EndDate = value;
                    OnPropertyChanged(nameof(EndDate));
                }
            }
        }
        public String searchText
        {
            get => _searchText;
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged(nameof(searchText));
                }
            }
        }
        public Boolean User_IsChecked
        {
            get => _User_IsChecked;
            set
            {
                if (_User_IsChecked != value)
                {
                    _User_IsChecked = value;
                    OnPropertyChanged(nameof(User_IsChecked));
                }
            }
        }
        public long Total
        {
            get => _Total;
            set
            {
                if (_Total != value)
                {
                    _Total = value;
                    OnPropertyChanged(nameof(Total));
                }
            }
        }

        public Visibility VISI_PageMove
        {
            get => _VISI_PageMove;
            set
            {
                if (_VISI_PageMove != value)
                {
                    _VISI_PageMove = value;
                    OnPropertyChanged(nameof(VISI_PageMove));
                }
            }
        }
        public Visibility VISI_PageBtn1
        {
            get => _visi_PageBtn1;
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged(nameof(VISI_PageBtn1));
            }
        }
        public Visibility VISI_PageBtn2
        {
            get => _visi_PageBtn2;
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged(nameof(VISI_PageBtn2));
            }
        }
        public Visibility VISI_PageBtn3
        {
            get => _visi_PageBtn3;
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged(nameof(VISI_PageBtn3));
            }
        }
        public Visibility VISI_PageBtn4
        {
            get => _visi_PageBtn4;
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged(nameof(VISI_PageBtn4));
            }
        }
        public Visibility VISI_PageBtn5
        {
            get => _visi_PageBtn5;
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged(nameof(VISI_PageBtn5));
            }
        }
        public Visibility VISI_ListUI
        {
            get => _visi_ListUI;
            set
            {
                _visi_ListUI = value;
                OnPropertyChanged(nameof(VISI_ListUI));
            }
        }
        public bool IsCheckPageBtn1
        {
            get => _isCheckPageBtn1;
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn1));
            }
        }
        public bool IsCheckPageBtn2
        {
            get => _isCheckPageBtn2;
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn2));
            }
        }
        public bool IsCheckPageBtn3
        {
            get => _isCheckPageBtn3;
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn3));
            }
        }
        public bool IsCheckPageBtn4
        {
            get => _isCheckPageBtn4;
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn4));
            }
        }
        public bool IsCheckPageBtn5
        {
            get => _isCheckPageBtn5;
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn5));
            }
        }
        public int NumPageBtn1
        {
            get => _numPageBtn1;
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged(nameof(NumPageBtn1));
            }
        }
        public int NumPageBtn2
        {
            get => _numPageBtn2;
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged(nameof(NumPageBtn2));
            }
        }
        public int NumPageBtn3
        {
            get => _numPageBtn3;
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged(nameof(NumPageBtn3));
            }
        }
        public int NumPageBtn4
        {
            get => _numPageBtn4;
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged(nameof(NumPageBtn4));
            }
        }
        public int NumPageBtn5
        {
            get => _numPageBtn5;
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged(nameof(NumPageBtn5));
            }
        }
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }
        public int LastPage
        {
            get => _lastPage;
            set
            {
                _lastPage = value;
                OnPropertyChanged(nameof(LastPage));
            }
        }

        public ICommand NavigationPageCommand { get; set; }
        public ICommand Save_Click_Command { get; set; }
        public ICommand Search_Click_Command { get; set; }
        public ICommand ColumnHeader_Click_Command { get; set; }
        public ICommand PageMove_Click_Command { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand SearchResetCommand { get; }

        /// <summary>
        /// The semaphore is static, so every instance of this view model shares one load slot; a
        /// load in one instance makes a load in another wait for it.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Replaced on each load after the old source is cancelled. Its token is checked once,
        /// after the list fetch, and is not handed to the query calls.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();


        //검색
        string recvStartTime = "";
        /// <summary>
        /// recvStartTime, recvEndTime and recvSearchMac hold the dates and search text of the last
        /// accepted search. The exports read these rather than the current form fields, so edits
        /// made without searching again do not reach an export. While the dates are empty, both
        /// exports do nothing.
        /// </summary>
        string recvEndTime = "";
        string recvSearchMac = "";
        /// <summary>
        /// searchUserLog sets this to the current timestamp when the end date is today and to empty
        /// otherwise. It is passed to every list and count query.
        /// </summary>
        string dateNow = "";

        //정렬
        string sortQuery = "";

        //생성자
        public UserLogPageViewModel(MainWindowViewModel mainWindowViewModel, UserLogPage userLogPage)
        {
            // Each handler converts its command parameter with Convert.ToInt32, so a parameter
            // that is not numeric text throws FormatException there.
            NavigationPageCommand = new RelayCommand<Object>(CmdNavigateCommand);
            Save_Click_Command = new RelayCommand(Save_Click);
            Search_Click_Command = new RelayCommand<String>((param) => Search_Click(param));
            ColumnHeader_Click_Command = new RelayCommand<String>((param) => ColumnHeader_Click(param));
            PageMove_Click_Command = new RelayCommand<String>((param) => PageMove_Click(param));
            ListPageChangeCommand = new RelayCommand<Object>((param) => ListPageChange(param));
            this.SearchResetCommand = new RelayCommand(CmdSearchReset);

            _userLogPage = userLogPage;
            // The main window view model supplies the current user for every query and the frame
            // that navigation switches.
            _mainWindowViewModel = mainWindowViewModel;
        }
        //네비게이션 명령들
        #region CmdNavigateCommand
        private void CmdNavigateCommand(Object para)
        {
            // Only parameter 0 is handled; any other value leaves the frame unchanged.
            if (Convert.ToInt32(para) == 0)
            {
                //일반 로그이력 페이지로 넘어감.
                _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
            }
        }
        #endregion


        /// <summary>
        /// Normalizes both dates first, so a bad entry is reported before the loading window opens.
        /// The window is modal, so this call blocks until it closes.
        /// </summary>
        private void Save_Click()
        {
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                var mesageBoxWindow = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.");
                mesageBoxWindow.ShowDialog();
                return;
            }
            else
            {
                var LogSaveLoadingWindow = new LogSaveLoadingWindow();
                // The loading window's view model receives this instance and the window. The
                // export methods below use it to report progress and to close that window.
                var LogSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, LogSaveLoadingWindow);
                LogSaveLoadingWindow.DataContext = LogSaveLoadingWindowViewModel;

                LogSaveLoadingWindow.ShowDialog();
            }
        }
        /// <summary>
        /// Parameter 0 runs a full search through searchUserLog. Parameter 1 jumps to the page
        /// typed into CurrentPage: it clamps the page and fetches it directly rather than through
        /// LoadUserLogDataAsync, so it neither waits on the semaphore nor recounts, then rebuilds
        /// the button group around the page. Other values do nothing.
        /// </summary>
        private async void Search_Click(String param)
        {
            int num = Convert.ToInt32(param);
            switch (num)
            {
                case 0: //전체로그 검색버튼
                    searchUserLog();
                    break;
                case 1: //페이징 검색버튼
                    #region Case 1 
                    // The two clamps are exclusive: with LastPage 0, a typed 3 becomes 0 and is
                    // not then raised to 1.
                    if (CurrentPage > LastPage)
                    {
                        CurrentPage = LastPage;
                    }
                    else if (CurrentPage <= 0)
                    {
                        CurrentPage = 1;
                    }

                    // sDate and eDate are parsed from the current form fields, and the fetch
                    // filters on the current searchText, not on the values of the last accepted
                    // search.
                    if (!DateTime.TryParse(StartDate, out var sDate) || !DateTime.TryParse(EndDate, out var eDate))
                    {
                        var mesageBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.");
                        mesageBoxWindow.ShowDialog();
                        return;
                    }

                    // The page is fetched only when the list already holds rows, so with an empty
                    // list the typed page changes the buttons but loads nothing.
                    if (UserLogs.Count > 0)
                    {
                        UserLogs = await this.selectLogQuery_Postgre.GetUserEditLogDataListAsync(CurrentPage, this.mListPageRow, searchText, sDate, eDate, this.dateNow, 1, this.sortQuery, _mainWindowViewModel.user);
                    }

                    // Maps a page to its group of five: page 10 gives 10 / 5 = 2, and page 11
                    // gives 11 / 5 + 1 = 3.
                    if (CurrentPage % 5 == 0) //5, 10, 15, 20 ...
                    {
                        mPageBtnGroupCount = CurrentPage / 5; //n - 5번째 PageBtn
                    }
                    else
                    {
                        mPageBtnGroupCount = (CurrentPage / 5) + 1; //n - 5번째 PageBtn
                    }

                    // getPageVisibility runs first because, in a partial last group, it numbers
                    // the buttons upward from CurrentPage. InitializePageButtons then renumbers
                    // them so the typed page sits at its position in the group; for example, page
                    // 7 becomes the second button of 6 to 10.
                    getPageVisibility();
                    InitializePageButtons(CurrentPage);
                    #endregion
                    break;
            }
        }
        //리셋 명령
        #region CmdSearchReset
        private async void CmdSearchReset()
        {
            // Resets the form to today and an empty filter, then runs the same path as a full
            // search, which also clears paging and the sort fragment.
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            searchText = "";
            searchUserLog();
        }
        #endregion

        //검색텍스트 필터링
        #region searchUserLog(검색어)

        private async void searchUserLog()
        {
            // Accepted values are written back in yyyy-MM-dd form; a value that cannot be parsed
            // becomes empty and stops the search with a message.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                var mesageBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.");
                mesageBoxWindow.ShowDialog();
                return;
            }

            // The end date converts to midnight of that day, so today still passes the check
            // against DateTime.Now and any later day is refused.
            var tempEndDate = Convert.ToDateTime(EndDate);

            if (tempEndDate > DateTime.Now)
            {
                var mesageBoxWindow = new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.");
                mesageBoxWindow.ShowDialog();
                return;
            }

            // Reached only after both checks pass, so once set, the export fields hold non-empty
            // yyyy-MM-dd strings.
            this.recvStartTime = StartDate;
            this.recvEndTime = EndDate;

            this.recvSearchMac = searchText;
            // The comparison uses the normalized string, so it matches only when the end date is
            // today's date.
            if (EndDate == DateTime.Now.ToString("yyyy-MM-dd"))
            {
                this.dateNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                this.dateNow = "";
            }
            // The reset runs first so the load below starts at page 1, recounts, and sorts with
            // the blanked fragment.
            ListPaginationReset();
            await LoadUserLogDataAsync();
        }
        #endregion

        //마우스우클릭 (최근 이력 기준 정렬순으로)
        #region ColumnHeader_Click(정렬 기준 번호)
        private async void ColumnHeader_Click(String param)
        {
            // Parameters 1 to 6 pick the column, and each column toggles. A first click sorts
            // ascending and sets its flag; a second click sorts descending and clears every flag,
            // so a third click returns to ascending. Clicking another column clears the old
            // column's flag. Any other number leaves sortQuery unchanged but still refetches.
            int num = Convert.ToInt32(param);

            // Dates that cannot be parsed stop here with a message, before the sort changes.
            if (!DateTime.TryParse(StartDate, out var start_date) || !DateTime.TryParse(EndDate, out var end_date))
            {
                var mesageBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.");
                mesageBoxWindow.ShowDialog();
                return;
            }
            switch (num)
            {
                case 1:       //ID 정렬
                    // A new search blanks sortQuery but keeps these flags, so the first click on a
                    // column still flagged from before sorts it descending.
                    if (IDOrderByflag == false)
                    {
                        initSortingFlag();
                        IDOrderByflag = true;
                        // The fragment, including its leading space and trailing comma, is passed
                        // unchanged as the sort argument of GetUserEditLogDataListAsync.
                        sortQuery = " login_id asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " login_id desc, ";
                    }
                    break;
                case 2:     //Time 정렬
                    if (TimeOrderByflag == false)
                    {
                        initSortingFlag();
                        TimeOrderByflag = true;
                        sortQuery = " insert_date asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " insert_date desc, ";
                    }
                    break;
                case 3:     //Level 정렬
                    if (LevelOrderByflag == false)
                    {
                        initSortingFlag();
                        LevelOrderByflag = true;
                        sortQuery = " user_level asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " user_level desc, ";
                    }
                    break;
                case 4:     //IPv4 정렬
                    if (IP4OrderByflag == false)
                    {
                        initSortingFlag();
                        IP4OrderByflag = true;
                        sortQuery = " ipv4 asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " ipv4 desc, ";
                    }
                    break;
                case 5:     //IPv6 정렬
                    if (IP6OrderByflag == false)
                    {
                        initSortingFlag();
                        IP6OrderByflag = true;
                        sortQuery = " ipv6 asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " ipv6 desc, ";
                    }
                    break;
                case 6:  //Note 정렬
                    if (NoteOrderByflag == false)
                    {
                        initSortingFlag();
                        NoteOrderByflag = true;
                        sortQuery = " note asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " note desc, ";
                    }
                    break;
            }
            // Only the current page is refetched. Total and LastPage stay as they were, and the
            // semaphore is not taken.
            if (UserLogs.Count > 0)
            {
                UserLogs = await this.selectLogQuery_Postgre.GetUserEditLogDataListAsync(CurrentPage, mListPageRow, searchText, start_date, end_date, this.dateNow, 1, this.sortQuery, _mainWindowViewModel.user);
            }

        }
        #endregion

        //리스트 PageNation 번호 클릭
        #region ListPageChange(페이지 번호)
        private async void ListPageChange(Object param)
        {
            // The parameter is taken as a page number, and negative values are ignored. The page
            // is set and loaded without recounting; the IsCheckPageBtn flags are not changed here.
            int num = Convert.ToInt32(param);
            if (num > -1)
            {
                CurrentPage = num;

                mTotalRefresh = false;
                await LoadUserLogDataAsync();
            }
        }
        #endregion

        //리스트 PageNation 처음으로, 이전, 다음, 끝으로 버튼 클릭
        #region PageMove_Click(버튼 파라미터)
        private async void PageMove_Click(String param)
        {
            // Parameter 1 means first, 2 previous, 3 next and 4 last. Every branch that changes
            // CurrentPage falls through to a load without recounting. A move that cannot happen
            // returns before loading: already on the first or last page, or an unknown number.
            int num = Convert.ToInt32(param);

            // 처음으로 버튼
            if (num == 1)
            {
                if (CurrentPage == 1)
                {
                    return;
                }
                // Going to page 1 resets the group to 1 and numbers the buttons 1 to 5. Before
                // that numbering, getPageVisibility hides buttons past LastPage when there are
                // fewer than five pages.
                CurrentPage = 1;
                mPageBtnGroupCount = 1; // 룰렛 버튼 -> ex) (도표[1][2][3][4][5]) (1페이지부터 5페이지까지의 그룹)
                getPageVisibility();

                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                NumPageBtn3 = CurrentPage + 2;
                NumPageBtn4 = CurrentPage + 3;
                NumPageBtn5 = CurrentPage + 4;

                IsCheckPageBtn1 = true;
            }
            // 이전 버튼
            else if (num == 2 && CurrentPage != 1)
            {
                //5개 리스트 기준 1번째 페이지 일 때
                if (IsCheckPageBtn1 == true)
                {
                    #region Case 1
                    // Previous from the first button crosses into the previous group. For example,
                    // page 6 becomes 5, the group drops from 2 to 1, and the buttons are
                    // renumbered 1 to 5 with the fifth checked.
                    IsCheckPageBtn5 = true;

                    // 현재 페이지 현황 - 1 == 이전 페이지
                    CurrentPage -= 1;

                    mPageBtnGroupCount -= 1; // 룰렛 버튼 -> ex) (도표[1][2][3][4][5]) (1페이지부터 5페이지까지의 그룹)
                    getPageVisibility();

                    NumPageBtn5 = CurrentPage;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn1 = CurrentPage - 4;
                    #endregion
                }
                else if (IsCheckPageBtn2 == true)
                {
                    // Within a group, previous moves the check one button left and decrements the
                    // page; the button numbers stay the same.
                    IsCheckPageBtn1 = true;
                    CurrentPage -= 1;
                }
                else if (IsCheckPageBtn3 == true)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage -= 1;
                }
                else if (IsCheckPageBtn4 == true)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage -= 1;
                }
                else if (IsCheckPageBtn5 == true)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage -= 1;
                }
            }
            // 다음 버튼
            else if (num == 3 && CurrentPage != LastPage)
            {
                //1 -> 2
                if (IsCheckPageBtn1 == true)
                {
                    // Within a group, next moves the check one button right. This branch runs only
                    // while CurrentPage differs from LastPage, so it cannot step past the last
                    // page.
                    IsCheckPageBtn2 = true;
                    CurrentPage += 1;
                }
                //2 -> 3
                else if (IsCheckPageBtn2 == true)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage += 1;
                }
                //3 -> 4
                else if (IsCheckPageBtn3 == true)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage += 1;
                }
                //4 -> 5
                else if (IsCheckPageBtn4 == true)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage += 1;
                }
                //5 -> 1
                else if (IsCheckPageBtn5 == true)
                {
                    // Next from the fifth button opens the following group: page 5 becomes 6, the
                    // group rises to 2, and the buttons read 6 to 10. getPageVisibility hides
                    // those past LastPage, so LastPage 8 leaves 6, 7 and 8 visible.
                    IsCheckPageBtn1 = true;
                    CurrentPage += 1;

                    mPageBtnGroupCount += 1; // 룰렛 버튼 -> ex) (도표[1][2][3][4][5]) (1페이지부터 5페이지까지의 그룹)
                    getPageVisibility();

                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                }
            }
            //끝으로 버튼
            else if (num == 4)
            {
                if (CurrentPage != LastPage)
                {
                    CurrentPage = LastPage;
                    // Computes the group of the last page: LastPage 8 gives 8 / 5 + 1 = 2, and
                    // LastPage 12 gives 3. LastPage 10 also gives 3, which makes 10 < 15 true;
                    // with 10 % 5 = 0, all five buttons show.
                    mPageBtnGroupCount = (LastPage / 5) + 1; // 룰렛 버튼 -> ex) (도표[1][2][3][4][5]) (1페이지부터 5페이지까지의 그룹)
                    // With five or fewer pages, the visibility from the last count is kept rather
                    // than recomputed.
                    if (LastPage > 5)
                    {
                        getPageVisibility();
                    }

                    // The last page goes on the rightmost visible button and the other numbers
                    // count down from it. LastPage 8 with three buttons visible gives 6, 7 and 8,
                    // with the third checked.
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
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }
            // Page moves keep the current Total and LastPage, so the count query is skipped.
            mTotalRefresh = false;
            await LoadUserLogDataAsync();
        }

        #endregion

        #region LoadAsync
        /// <summary>
        /// Loads the current page, first running the match count when mTotalRefresh is set, since
        /// LastPage and the list visibility derive from it. It reads StartDate and EndDate
        /// directly, so both must parse. A conversion or query error is written to the console, and
        /// UserLogs keeps its previous value.
        /// </summary>
        private async Task LoadUserLogDataAsync()
        {
            // If a load already holds the semaphore, this request waits and then runs, so a page
            // click made while a load runs is fetched after it.
            await _semaphore.WaitAsync();

            try
            {
                // Cancel the previous task if it exists
                _cancellationTokenSource.Cancel();
                // The old source is cancelled before it is replaced, so a token taken by an
                // earlier load reports cancellation.
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;



                // Convert.ToDateTime throws on text it cannot parse. The exception lands in the
                // general catch below, and finally still releases the semaphore.
                DateTime startDate = Convert.ToDateTime(StartDate);
                DateTime endDate = Convert.ToDateTime(EndDate);

                if (mTotalRefresh)
                {
                    Total = await this.selectLogQuery_Postgre.GetUserEditLogCountDataListAsync(CurrentPage, mListPageRow, searchText, startDate, endDate, this.dateNow, _mainWindowViewModel.user);

                    // VISI_ListUI follows the count: a Total of 0 collapses the list, and anything
                    // above 0 shows it.
                    if (Total < 1)
                    {
                        VISI_ListUI = Visibility.Collapsed;
                    }
                    else
                    {
                        VISI_ListUI = Visibility.Visible;
                    }

                    // Ceiling division by the page size: Total 61 gives 61 / 30 + 1 = 3 pages,
                    // Total 60 gives 2, and Total 0 gives 0.
                    if (Total % mListPageRow > 0)
                        LastPage = Convert.ToInt32(Total / mListPageRow) + 1;
                    else
                        LastPage = Convert.ToInt32(Total / mListPageRow);

                    // Visibility is recomputed only with a fresh count, because only then can
                    // LastPage have changed.
                    getPageVisibility();
                }

                // The argument 1 here is 0 in the export calls. The sort fragment is whichever
                // value a header click or a reset last set.
                UserLogs = await this.selectLogQuery_Postgre.GetUserEditLogDataListAsync(CurrentPage, this.mListPageRow, searchText, startDate, endDate, this.dateNow, 1, this.sortQuery, _mainWindowViewModel.user);

                // Check for cancellation
                if (token.IsCancellationRequested)
                {
                    // Reached only after UserLogs has been assigned, so this check does not undo
                    // the fetched page.
                    return;
                }
            }
            catch (TaskCanceledException)
            {
                // A cancelled query returns quietly, and the finally block still releases the
                // semaphore.
                return;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
            finally
            {
                // The release runs on every exit, including the early returns, so the next waiting
                // load can start.
                _semaphore.Release();
            }
        }

        #endregion

        #region IsValidDateFormatRetStr(날짜)
        /// <summary>
        /// Normalizes any text that DateTime.TryParse accepts under the current culture to
        /// yyyy-MM-dd, dropping any time part. Unparsable, empty or null input yields an empty
        /// string, which callers treat as invalid.
        /// </summary>
        private string IsValidDateFormatRetStr(string input)
        {
            if (DateTime.TryParse(input, out DateTime parsedDate))
            {
                return parsedDate.ToString("yyyy-MM-dd");
            }
            else
            {
                return "";
            }
        }
        #endregion

        //페이지 네이션(숫자) 버튼 안보이게 처리
        #region getPageVisibility
        public void getPageVisibility()
        {
            //LastPage가 5개 미만일 때
            if (LastPage < (mPageBtnGroupCount * 5))
            {
                // The first branch covers a group that reaches past LastPage, that is, the last,
                // partial group; LastPage % 5 gives how many buttons it needs. Buttons are
                // numbered upward from CurrentPage, which puts CurrentPage first in the group
                // unless a caller renumbers afterwards. Example: group 3 with LastPage 12 gives 12
                // < 15 and 12 % 5 = 2, so two buttons show.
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
                    // Reached when LastPage % 5 is 0, which includes LastPage 0: all five buttons
                    // show, numbered from CurrentPage.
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
            //LastPage가 5개 이상일 때
            else
            {
                // A full group keeps its existing numbers and shows all five buttons.
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }

            // The jump buttons appear only when there is more than one page.
            if (LastPage > 1)
            {
                VISI_PageMove = Visibility.Visible;
            }
            else
            {
                VISI_PageMove = Visibility.Collapsed;
            }
        }
        #endregion

        #region InitializePageButtons(현재 페이지)
        //페이지 네이션(숫자) 버튼에 표시될 숫자 연산
        private void InitializePageButtons(int currentPage)
        {
            // Places currentPage at position currentPage % 5 within its group of five, with 0
            // meaning the fifth position, and checks that button. Page 13 gives 3, so the buttons
            // read 11 to 15 with the third checked. Visibility is not changed here.
            int num = currentPage % 5;

            switch (num)
            {
                case 1:
                    #region Case 1
                    NumPageBtn1 = currentPage;
                    NumPageBtn2 = currentPage + 1;
                    NumPageBtn3 = currentPage + 2;
                    NumPageBtn4 = currentPage + 3;
                    NumPageBtn5 = currentPage + 4;

                    IsCheckPageBtn1 = true;
                    #endregion
                    break;
                case 2:
                    #region Case 2
                    NumPageBtn1 = currentPage - 1;
                    NumPageBtn2 = currentPage;
                    NumPageBtn3 = currentPage + 1;
                    NumPageBtn4 = currentPage + 2;
                    NumPageBtn5 = currentPage + 3;

                    IsCheckPageBtn2 = true;
                    #endregion
                    break;

                case 3:
                    #region Case 3
                    NumPageBtn1 = currentPage - 2;
                    NumPageBtn2 = currentPage - 1;
                    NumPageBtn3 = currentPage;
                    NumPageBtn4 = currentPage + 1;
                    NumPageBtn5 = currentPage + 2;

                    IsCheckPageBtn3 = true;
                    #endregion
                    break;
                case 4:
                    #region Case 4
                    NumPageBtn1 = currentPage - 3;
                    NumPageBtn2 = currentPage - 2;
                    NumPageBtn3 = currentPage - 1;
                    NumPageBtn4 = currentPage;
                    NumPageBtn5 = currentPage + 1;

                    IsCheckPageBtn4 = true;
                    #endregion
                    break;
                case 0:
                    #region Case 0
                    NumPageBtn1 = currentPage - 4;
                    NumPageBtn2 = currentPage - 3;
                    NumPageBtn3 = currentPage - 2;
                    NumPageBtn4 = currentPage - 1;
                    NumPageBtn5 = currentPage;

                    IsCheckPageBtn5 = true;
                    #endregion
                    break;
            }
        }
        #endregion

        //리스트 페이지네이션 초기화
        #region ListPaginationReset
        private void ListPaginationReset()
        {
            // Returns paging to the first group and page 1, blanks the sort fragment to a single
            // space, and sets mTotalRefresh so the next load recounts. The six sort flags are left
            // as they were.
            NumPageBtn1 = 1;
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;
            mPageBtnGroupCount = 1;

            CurrentPage = 1;

            sortQuery = " ";
            IsCheckPageBtn1 = true;

            mTotalRefresh = true;
        }
        #endregion


        #region 정렬기준_플래그

        /// <summary>
        /// Clears all six toggles. ColumnHeader_Click calls this before every change, so a click on
        /// a different column starts ascending.
        /// </summary>
        private void initSortingFlag()
        {
            IDOrderByflag = false;
            TimeOrderByflag = false;
            LevelOrderByflag = false;
            IP4OrderByflag = false;
            IP6OrderByflag = false;
            NoteOrderByflag = false;
        }

        #endregion


        //엑셀 파일로 저장
        #region ShowSaveFileDialog_Excel
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // The guard uses Total from the last count. An .xlsx sheet holds at most 1,048,576
            // rows, one of which is the header here. Before any search has been accepted, the
            // method returns without closing the loading window.
            if (Total >= 1000000)
            {
                var mesageBoxWindow = new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.");
                mesageBoxWindow.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                if (this.recvStartTime != "" && this.recvEndTime != "")
                {
                    // The invariant culture keeps the timestamp digits in the same form on any
                    // locale, so the suggested file name has a fixed format.
                    string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);

                    var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                    saveFileDialog.Filter = "Excel 파일 (*.xlsx)|*.xlsx";
                    saveFileDialog.Title = "엑셀 파일 저장";
                    saveFileDialog.FileName = "작업자안전_일반로그_" + timestamp + ".xlsx";

                    // ShowDialog returns a nullable bool; only an explicit true counts as
                    // confirmation, and any other result closes the loading window.
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        // The close button is hidden while the rows are fetched and shown again
                        // for the write phase, during which SaveToExcelAsync checks isCancel on
                        // each row.
                        logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                        logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                        // Passes the stored values of the last accepted search, the current sort
                        // fragment and paging values, and 0 in the argument that the page load
                        // sets to 1.
                        ObservableCollection<UserLogDataObject> results = await this.selectLogQuery_Postgre.GetUserEditLogDataListAsync(this.CurrentPage, this.mListPageRow, this.recvSearchMac, Convert.ToDateTime(this.recvStartTime), Convert.ToDateTime(this.recvEndTime), this.dateNow, 0, this.sortQuery, _mainWindowViewModel.user);
                        if (results == null || results.Count == 0)
                        {
                            var mesageBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.");
                            mesageBoxWindow.ShowDialog();
                            logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                            return;
                        }


                        logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                        logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                        string filePath = saveFileDialog.FileName;
                        try
                        {

                            // Any exception from building or writing the workbook ends in the
                            // failure message, for example an insert_date shorter than 19
                            // characters or an id that is not a whole number. A return of false
                            // means the user cancelled.
                            var save = await SaveToExcelAsync(results, filePath, logSaveLoadingWindowViewModel);
                            if (save)
                            {
                                var mesageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.");
                                mesageBoxWindow.ShowDialog();
                            }
                            else
                            {
                                var mesageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.");
                                mesageBoxWindow.ShowDialog();
                            }
                        }
                        catch
                        {
                            var mesageBoxWindow = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.");
                            mesageBoxWindow.ShowDialog();
                        }
                        // The loading window closes after every outcome of the save.
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    }
                    else
                    {
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the whole workbook on a thread-pool thread and writes the file only at the end,
        /// so a cancel returns false before any file is created or replaced. UI state is touched
        /// only through Dispatcher.Invoke, which blocks the worker until the UI thread has applied
        /// each update.
        /// </summary>
        private async Task<bool> SaveToExcelAsync(ObservableCollection<UserLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("LogData");
                IRow headerRow = sheet.CreateRow(0);

                // Eight columns: row 0 holds these headers, and data item i goes to sheet row i +
                // 1.
                string[] headers = { "No", "DB_NO", "ID", "Time", "Level", "IPv4", "IPv6", "Note" };
                for (int i = 0; i < headers.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(headers[i]);
                }

                for (int i = 0; i < logData.Count; i++)
                {
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }
                    IRow row = sheet.CreateRow(i + 1);
                    var data = logData[i];
                    row.CreateCell(0).SetCellValue(i + 1);
                    // The id is converted through its text to a long, so the cell holds a number
                    // rather than text.
                    row.CreateCell(1).SetCellValue(Convert.ToInt64(data.id.ToString()));
                    row.CreateCell(2).SetCellValue(data.login_id);
                    // Keeps the first 19 characters, the length of a yyyy-MM-dd HH:mm:ss value; a
                    // shorter string throws.
                    row.CreateCell(3).SetCellValue(data.insert_date.Substring(0, 19));
                    row.CreateCell(4).SetCellValue(data.str_user_level);
                    row.CreateCell(5).SetCellValue(data.ipv4);
                    row.CreateCell(6).SetCellValue(data.ipv6);
                    row.CreateCell(7).SetCellValue(data.note);


                    // Percent of rows done, truncated: with 3 rows the updates are 33, 66 and 100.
                    int percent = (int)(((i + 1) * 100.0) / logData.Count);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // Widths are in units of 1/256 of a character, so 2000 is about 7.8 characters and
                // 8000 about 31.
                sheet.SetColumnWidth(0, 2000);
                sheet.SetColumnWidth(1, 2000);
                sheet.SetColumnWidth(2, 6000);
                sheet.SetColumnWidth(3, 6000);
                sheet.SetColumnWidth(4, 6000);
                sheet.SetColumnWidth(5, 6000);
                sheet.SetColumnWidth(6, 8000);
                sheet.SetColumnWidth(7, 8000);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // FileMode.Create replaces any existing file of the same name.
                using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(stream, false);
                }
                workbook.Close();
                return true;
            });
        }
        #endregion

        //CSV 파일로 저장
        #region ShowSaveFileDialog_CSV
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Follows the same flow as the Excel export but without the 1,000,000 row check.
            // Before any search has been accepted, the method returns without closing the loading
            // window.
            if (this.recvStartTime != "" && this.recvEndTime != "")
            {
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);

                var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "CSV 파일 (*.csv)|*.csv";
                saveFileDialog.Title = "CSV 파일 저장";
                saveFileDialog.FileName = "작업자안전_일반로그_" + timestamp + ".csv";

                if (saveFileDialog.ShowDialog() == true)
                {
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                    ObservableCollection<UserLogDataObject> results = await this.selectLogQuery_Postgre.GetUserEditLogDataListAsync(this.CurrentPage, this.mListPageRow, this.recvSearchMac, Convert.ToDateTime(this.recvStartTime), Convert.ToDateTime(this.recvEndTime), this.dateNow, 0, this.sortQuery, _mainWindowViewModel.user);
                    if (results == null || results.Count == 0)
                    {
                        var mesageBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.");
                        mesageBoxWindow.ShowDialog();
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                        return;
                    }
                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                    string filePath = saveFileDialog.FileName;

                    try
                    {
                        var save = await SaveToCsvAsync(results, filePath, logSaveLoadingWindowViewModel);
                        if (save)
                        {
                            var mesageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.");
                            mesageBoxWindow.ShowDialog();
                        }
                        else
                        {
                            var mesageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.");
                            mesageBoxWindow.ShowDialog();
                        }
                    }
                    catch
                    {
                        var mesageBoxWindow = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.");
                        mesageBoxWindow.ShowDialog();
                    }
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
                else
                {
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
            }
        }

        /// <summary>
        /// Builds the whole file in a StringBuilder on a worker thread and writes it in one call at
        /// the end, so cancelling leaves no file behind.
        /// </summary>
        private async Task<bool> SaveToCsvAsync(ObservableCollection<UserLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {

                StringBuilder csvContent = new StringBuilder();

                // The header names line up with the eight fields of each data line below.
                csvContent.AppendLine("no,db_no,id,time,level,ip4,ip6,note");

                for (int i = 0; i < logData.Count; i++)
                {
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }
                    // The row number, id and 19-character time are written without passing through
                    // CsvText.Field.
                    var data = logData[i];

                    // Fields are joined with commas; text fields are quoted where needed.
                    csvContent.AppendLine($"{i + 1},{data.id},{CsvText.Field(data.login_id)},{data.insert_date.Substring(0, 19)},{CsvText.Field(data.str_user_level)},{CsvText.Field(data.ipv4)},{CsvText.Field(data.ipv6)},{CsvText.Field(data.note)}");

                    // Uses the same truncated percentage as the Excel export, posted to the UI
                    // thread after each row.
                    int percent = (int)(((i + 1) * 100.0) / logData.Count);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // File.WriteAllText with Encoding.UTF8 writes a UTF-8 byte-order mark first and
                // replaces any existing file.
                File.WriteAllText(filePath, csvContent.ToString(), Encoding.UTF8);
                return true;
            });
        }
        #endregion
    }
}
