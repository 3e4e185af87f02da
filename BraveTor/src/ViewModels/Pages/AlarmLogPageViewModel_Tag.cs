/*
 * Backs a WPF page that searches tag alarm logs by date range and search text, shows them 15 rows
 * per page under a row of five numbered page buttons, sorts by a clicked column, and exports the
 * matching rows to Excel or CSV. A search validates the bound dates, copies the criteria into the
 * recv fields, resets paging and calls LoadAlarmLogDataAsync, which counts rows to set LastPage
 * and then fetches one page through SelectLogQuery_Postgre. Paging, sorting and the exports reuse
 * those copied criteria and the current sortQuery. The button state (numbers, visibility, checked
 * slot and mPageBtnGroupCount) is kept in step by getPageVisibility and InitializePageButtons. The
 * exports take the loading window's view model, which Save_Click creates with this instance.
 */
using Microsoft.Win32;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using BraveTor.Commons;
using BraveTor.Models;
using BraveTor.Views.Pages;
using BraveTor.Views.Windows;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using BraveTor.ViewModels.Windows;
using BraveTor.DataBaseQueryBuilding;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Derives from NotifyPropertyChanged, and each bound property setter calls OnPropertyChanged
    /// so the page refreshes. The setters for the search fields and Total raise it only when the
    /// value changes. The other setters raise it on every set.
    /// </summary>
    internal class AlarmLogPageViewModel_Tag: NotifyPropertyChanged
    {
        ObservableCollection<TagAlarmLogDataObject> _Alarms = new();
        /// <summary>
        /// Rows of the page being shown. Each fetch replaces the whole collection rather than
        /// editing it, so the setter's notification is what rebinds the list.
        /// </summary>
        public ObservableCollection<TagAlarmLogDataObject> Alarms
        {
            get => _Alarms;
            set
            {
                _Alarms = value;
                OnPropertyChanged(nameof(Alarms));
            }
        }
        /// <summary>
        /// Starts as today in yyyy-MM-dd form. searchAlarmLog and Save_Click rewrite it into that
        /// form, or into an empty string when it does not parse.
        /// </summary>
        string _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        public string StartDate
        {
            get => _StartDate;

            set
            {
                if (this._StartDate != value)
                {
                    this._StartDate = value; this.OnPropertyChanged(nameof(StartDate));
                }
            }
        }

        string _EndDate = DateTime.Now.ToString("yyyy-MM-dd");
        public string EndDate
        {
            get => _EndDate;

            set
            {
                if (this._EndDate != value)
                {
                    this._EndDate = value; this.OnPropertyChanged(nameof(EndDate));
                }
            }
        }

        /// <summary>
        /// Free search text. The queries do not read it directly; they get the recvSearchMac copy
        /// taken when a search passes validation.
        /// </summary>
        string _AlarmSearch = "";
        public string AlarmSearch
        {
            get => _AlarmSearch;

            set
            {
                if (this._AlarmSearch != value)
                {
                    this._AlarmSearch = value; this.OnPropertyChanged(nameof(AlarmSearch));
                }
            }
        }

        private int _Total;
        /// <summary>
        /// Row count from the last count query. It sets LastPage and the Excel export's one-million
        /// limit, and it is refreshed only when mTotalRefresh is true.
        /// </summary>
        public int Total
        {
            get => _Total;          
            set
            {
                if (this._Total != value)
                {
                    this._Total = value; this.OnPropertyChanged(nameof(Total));
                }
            }
        }

        /// <summary>
        /// Stays hidden until a count returns at least one row.
        /// </summary>
        Visibility _visi_ListUI = Visibility.Hidden;
        public Visibility VISI_ListUI
        {
            get => _visi_ListUI;
            set
            {
                _visi_ListUI = value;
                OnPropertyChanged(nameof(VISI_ListUI));
            }
        }

        // 알람 로그 값 페이지네이션 UI 하단 표시 Visibility
        Visibility _visi_PageBtn1;
        /// <summary>
        /// Visibility of the five page-number slots. getPageVisibility sets it from LastPage and
        /// mPageBtnGroupCount. PageMove_Click's last-page case reads it back to choose the slot
        /// that shows the final page.
        /// </summary>
        public Visibility VISI_PageBtn1
        {
            get => _visi_PageBtn1;

            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged(nameof(VISI_PageBtn1));
            }
        }

        Visibility _visi_PageBtn2;
        public Visibility VISI_PageBtn2
        {
            get => _visi_PageBtn2;

            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged(nameof(VISI_PageBtn2));
            }
        }

        Visibility _visi_PageBtn3;
        public Visibility VISI_PageBtn3
        {
            get => _visi_PageBtn3;

            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged(nameof(VISI_PageBtn3));
            }
        }

        Visibility _visi_PageBtn4;
        public Visibility VISI_PageBtn4
        {
            get => _visi_PageBtn4;

            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged(nameof(VISI_PageBtn4));
            }
        }

        Visibility _visi_PageBtn5;
        public Visibility VISI_PageBtn5
        {
            get => _visi_PageBtn5;

            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged(nameof(VISI_PageBtn5));
            }
        }

        /// <summary>
        /// Shown only when there is more than one page.
        /// </summary>
        Visibility _visi_PageMove = Visibility.Hidden;
        public Visibility VISI_PageMove
        {
            get => _visi_PageMove;

            set
            {
                _visi_PageMove = value;
                OnPropertyChanged(nameof(VISI_PageMove));
            }
        }


        // 페이지네이션 버튼 Color
        bool _isCheckPageBtn1 = true;
        /// <summary>
        /// Marks which of the five slots holds the current page. The code only ever sets these
        /// flags to true. PageMove_Click tests them in order from 1 to 5 and acts on the first one
        /// that is true.
        /// </summary>
        public bool IsCheckPageBtn1
        {
            get => _isCheckPageBtn1;

            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn1));
            }
        }
        bool _isCheckPageBtn2;
        public bool IsCheckPageBtn2
        {
            get => _isCheckPageBtn2;

            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn2));
            }
        }

        bool _isCheckPageBtn3;
        public bool IsCheckPageBtn3
        {
            get => _isCheckPageBtn3;

            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn3));
            }
        }

        bool _isCheckPageBtn4;
        public bool IsCheckPageBtn4
        {
            get => _isCheckPageBtn4;

            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn4));
            }
        }

        bool _isCheckPageBtn5;
        public bool IsCheckPageBtn5
        {
            get => _isCheckPageBtn5;

            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn5));
            }
        }

        // 페이지네이션 버튼 Number UI표시
        int _numPageBtn1 = 1;
        /// <summary>
        /// Page numbers shown on the five slots. Slot k of group g normally shows page 5(g-1)+k, so
        /// group 2 shows pages 6 to 10.
        /// </summary>
        public int NumPageBtn1
        {
            get => _numPageBtn1;

            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged(nameof(NumPageBtn1));
            }
        }

        int _numPageBtn2 = 2;
        public int NumPageBtn2
        {
            get => _numPageBtn2;

            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged(nameof(NumPageBtn2));
            }
        }

        int _numPageBtn3 = 3;
        public int NumPageBtn3
        {
            get => _numPageBtn3;

            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged(nameof(NumPageBtn3));
            }
        }

        int _numPageBtn4 = 4;
        public int NumPageBtn4
        {
            get => _numPageBtn4;

            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged(nameof(NumPageBtn4));
            }
        }

        int _numPageBtn5 = 5;
        public int NumPageBtn5
        {
            get => _numPageBtn5;

            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged(nameof(NumPageBtn5));
            }
        }

        #region 페이지네이션 클릭 이벤트 페이지 UI 변화 대응 변수
        int _currentPage = 1;
        /// <summary>
        /// The 1-based page being shown. Search_Click with parameter 1 clamps whatever value this
        /// holds to the range 1..LastPage before loading it.
        /// </summary>
        public int CurrentPage
        {
            get => _currentPage;

            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        int _lastPage;
        /// <summary>
        /// Number of pages, computed in LoadAlarmLogDataAsync as Total divided by the page size and
        /// rounded up. It is 0 when nothing matched.
        /// </summary>
        public int LastPage
        {
            get => _lastPage;

            set
            {
                _lastPage = value;
                OnPropertyChanged(nameof(LastPage));
            }
        }
        #endregion 
        private readonly static SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Command parameters arrive as objects or strings and are turned into ints with
        /// Convert.ToInt32. Each handler then switches on a small number code.
        /// </summary>
        public ICommand NavigationPageCommand { get; set; }
        public ICommand Save_Click_Command { get; set; }
        public ICommand Search_Click_Command { get; set; }
        public ICommand ColumnHeader_Click_Command { get; set; }
        public ICommand PageMove_Click_Command { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand SearchResetCommand { get; }

        /// <summary>
        /// Runs every count, page and export query in this class. Each call passes the user from
        /// the main window view model.
        /// </summary>
        private SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();
        /// <summary>
        /// Rows per page. Used both for the page query and for the division that gives LastPage.
        /// </summary>
        int mListPageRow = 15;
        /// <summary>
        /// 1-based index of the group of five page buttons on screen. Group g covers pages 5g-4 to
        /// 5g. getPageVisibility compares LastPage with g*5 to decide whether this is the partial
        /// last group.
        /// </summary>
        public int mPageBtnGroupCount = 1;
        /// <summary>
        /// When true, the next LoadAlarmLogDataAsync recounts rows and recomputes LastPage. A new
        /// search sets it to true, and page moves set it to false so they skip the count.
        /// </summary>
        public bool mTotalRefresh = true;

        private string recvStartTime = "";
        private string recvEndTime = "";
        private string recvSearchMac = "";
        /// <summary>
        /// Holds the current timestamp text when the searched end date is today, and is empty
        /// otherwise. It is handed unchanged to every query.
        /// </summary>
        private string dateNow = "";
        /// <summary>
        /// Column name and direction followed by a comma and space, or empty when no column was
        /// chosen. It is passed as-is to the page and export queries.
        /// </summary>
        private string sortQuery = "";
        /// <summary>
        /// Replaced at the start of each load, after the token handed out by the previous load is
        /// cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// True only for the column whose last click gave ascending order. ColumnHeader_Click
        /// clears all of these flags before each change, so at most one is ever true.
        /// </summary>
        private bool NameOrderByflag;
        private bool WorkerTypeOrderByflag;
        private bool MacOrderByflag;
        private bool StartDateOrderByflag;
        private bool ConfirmDateOrderByflag;
        private bool ConfirmUserOrderByflag;
        private bool CauseOrderByflag;

        private MainWindowViewModel _mainWindowViewModel;
        private AlarmLogPage_Tag _alarmLogPage_Tag;

        /// <summary>
        /// Keeps the main window view model, which is used for frame navigation and supplies the
        /// user passed to every query, and wires each command to its handler.
        /// </summary>
        public AlarmLogPageViewModel_Tag(MainWindowViewModel mainWindowViewModel, AlarmLogPage_Tag alarmLogPage_Tag)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _alarmLogPage_Tag = alarmLogPage_Tag;

            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            Save_Click_Command = new RelayCommand(Save_Click);
            Search_Click_Command = new RelayCommand<string>(param => Search_Click(param));
            ColumnHeader_Click_Command = new RelayCommand<string>(param => ColumnHeader_Click(param));
            PageMove_Click_Command = new RelayCommand<string>(param => PageMove_Click(param));
            ListPageChangeCommand = new RelayCommand<object>(param => ListPageChange(param));
            SearchResetCommand = new RelayCommand(CmdSearchReset);
        }

        #region UI CLICK EVENT
        /// <summary>
        /// Parameter 0 switches the main frame back to the log history page. Any other value does
        /// nothing.
        /// </summary>
        private void CmdNavigateCommand(object para)
        {
            if (Convert.ToInt32(para) == 0)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
            }
        }

        /// <summary>
        /// Normalizes both bound dates and refuses to open the export window if either one does not
        /// parse. The loading window is modal, so this call returns only after that window closes.
        /// </summary>
        private void Save_Click()
        {
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.");
                messageBoxWindow.ShowDialog();
                return;
            }

            LogSaveLoadingWindow logSaveLoadingWindow = new LogSaveLoadingWindow();
            LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, logSaveLoadingWindow);

            logSaveLoadingWindow.DataContext = logSaveLoadingWindowViewModel;
            logSaveLoadingWindow.ShowDialog();
        }
        #endregion

        #region UI DATA CONTROL
        /// <summary>
        /// Parameter 0 starts a new search. Parameter 1 jumps to the page number held in
        /// CurrentPage without recounting. Any other value does nothing.
        /// </summary>
        private async void Search_Click(string param)
        {
            int paramValue = Convert.ToInt32(param);

            switch (paramValue)
            {
                case 0:
                    searchAlarmLog();
                    break;
                case 1:
                    // Keeps the requested page within 1..LastPage. For example, 9 with LastPage 7
                    // becomes 7, and 0 or a negative number becomes 1.
                    if (CurrentPage > LastPage)
                    {
                        CurrentPage = LastPage;
                    }
                    else if (CurrentPage <= 0)
                    {
                        CurrentPage = 1;
                    }

                    // TryParse leaves DateTime.MinValue when a copy does not parse, as happens
                    // before any search has passed validation.
                    DateTime.TryParse(recvStartTime, out DateTime searchStartDate);
                    DateTime.TryParse(recvEndTime, out DateTime searchEndDate);

                    // The page is refetched only when a list is already shown, so nothing is
                    // queried before a search has returned rows.
                    if (Alarms.Count > 0 )
                    {
                        Alarms = await selectLogQuery_Postgre.GetTagAlarmLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, searchStartDate, searchEndDate, dateNow, 1, sortQuery, _mainWindowViewModel.user);
                    }

                    // The group index is CurrentPage divided by 5 and rounded up: page 10 gives
                    // group 2, and page 11 gives group 3.
                    if (CurrentPage % 5 == 0) mPageBtnGroupCount = CurrentPage / 5;
                    else mPageBtnGroupCount = (CurrentPage / 5) + 1;

                    // getPageVisibility may number the slots upward from CurrentPage, so
                    // InitializePageButtons runs after it to align the numbers to the group and
                    // check the right slot. For page 7, the slots end up reading 6 to 10 with slot
                    // 2 checked.
                    getPageVisibility();
                    InitializePageButtons(CurrentPage);
                    break;
            }
            
        }

        /// <summary>
        /// Puts the date range back to today and clears the search text, then runs a normal search,
        /// which also resets paging and sorting.
        /// </summary>
        private void CmdSearchReset()
        {
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            AlarmSearch = "";

            searchAlarmLog();
        }

        private async void searchAlarmLog()
        {
            // Each date becomes yyyy-MM-dd or an empty string, and the bound fields are
            // overwritten with that result.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.");
                messageBoxWindow.ShowDialog();
                return;
            }

            // EndDate converts to midnight of its day, so today passes this check and only a later
            // day is refused.
            if (Convert.ToDateTime(EndDate) > DateTime.Now)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.");
                messageBoxWindow.ShowDialog();
                return;
            }

            // Remembers the criteria of the last successful search. Paging, sorting and the exports
            // use these copies, not the fields currently bound to the UI.
            recvStartTime = StartDate;
            recvEndTime = EndDate;
            recvSearchMac = AlarmSearch;

            // The timestamp is captured once here, so every count, page and export query of this
            // search receives the same value.
            if (EndDate == DateTime.Now.ToString("yyyy-MM-dd"))
            {
                dateNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                dateNow = "";
            }

            // Resets to page 1, clears the sort and sets mTotalRefresh, so the load recounts rows
            // before it fetches page 1.
            ListPaginationReset();
            await LoadAlarmLogDataAsync();
        }

        /// <summary>
        /// Parameters 1 to 7 pick the column: name, worker type, mac, start date, confirm date,
        /// confirm user and contents. Clicking the column that is sorted ascending switches it to
        /// descending and clears its flag, so a third click gives ascending again. Clicking another
        /// column always starts with ascending. An unknown parameter leaves sortQuery as it was.
        /// The current page number is kept and is not reset to 1.
        /// </summary>
        private async void ColumnHeader_Click(string param)
        {
            int paramValue = Convert.ToInt32(param);
            DateTime.TryParse(recvStartTime, out DateTime startDate_temp);
            DateTime.TryParse(recvEndTime, out DateTime endDate_temp);

            switch (paramValue)
            {
                case 1:
                    if (NameOrderByflag == false)
                    {
                        initSortingFlag();
                        NameOrderByflag = true;
                        sortQuery = " user_name asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " user_name desc, ";
                    }
                    break;

                case 2:
                    if (WorkerTypeOrderByflag == false)
                    {
                        initSortingFlag();
                        WorkerTypeOrderByflag = true;
                        sortQuery = " user_type asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " user_type desc, ";
                    }
                    break;

                case 3:
                    if (MacOrderByflag == false)
                    {
                        initSortingFlag();
                        MacOrderByflag = true;
                        sortQuery = " mac asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " mac desc, ";
                    }
                    break;

                case 4:
                    if (StartDateOrderByflag == false)
                    {
                        initSortingFlag();
                        StartDateOrderByflag = true;
                        sortQuery = " start_date asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " start_date desc, ";
                    }
                    break;

                case 5:
                    if (ConfirmDateOrderByflag == false)
                    {
                        initSortingFlag();
                        ConfirmDateOrderByflag = true;
                        sortQuery = " confirm_date asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " confirm_date desc, ";
                    }
                    break;

                case 6:
                    if (ConfirmUserOrderByflag == false)
                    {
                        initSortingFlag();
                        ConfirmUserOrderByflag = true;
                        sortQuery = " confirm_user asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " confirm_user desc, ";
                    }
                    break;

                case 7:
                    if (CauseOrderByflag == false)
                    {
                        initSortingFlag();
                        CauseOrderByflag = true;
                        sortQuery = " contents asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " contents desc, ";
                    }
                    break;
            }

            // Re-sorting refetches the current page only when rows are shown, using the criteria
            // of the last successful search parsed at the top of this method.
            if (Alarms.Count > 0)
            {
                Alarms = await selectLogQuery_Postgre.GetTagAlarmLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, startDate_temp, endDate_temp, dateNow, 1, sortQuery, _mainWindowViewModel.user);
            }
        }
        #endregion

        #region LIST PAGE EVENT

        /// <summary>
        /// Parameters 1 to 4 move to the first, previous, next and last page. Each case returns
        /// early when it is already at that end, and any other value returns without loading.
        /// </summary>
        private async void PageMove_Click(string param)
        {
            int paramValue = Convert.ToInt32(param);
            switch (paramValue)
            {
                case 1:
                    if (CurrentPage == 1) return;

                    // Goes back to group 1 with slots numbered 1 to 5 and slot 1 checked.
                    // getPageVisibility uses group 1 to decide how many slots show.
                    CurrentPage = 1;
                    mPageBtnGroupCount = 1;
                    getPageVisibility();

                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;

                    IsCheckPageBtn1 = true;
                    break;

                case 2:
                    if (CurrentPage == 1) return;

                    // Stepping back from slot 1 crosses into the previous group. For example, page
                    // 6 in slot 1 becomes page 5, the group drops by one, and the slots are
                    // renumbered 1 to 5 with slot 5 checked. Inside a group, only the checked slot
                    // moves one place to the left.
                    if (IsCheckPageBtn1)
                    {
                        IsCheckPageBtn5 = true;
                        CurrentPage--;
                        mPageBtnGroupCount--;
                        getPageVisibility();

                        NumPageBtn5 = CurrentPage;
                        NumPageBtn4 = CurrentPage - 1;
                        NumPageBtn3 = CurrentPage - 2;
                        NumPageBtn2 = CurrentPage - 3;
                        NumPageBtn1 = CurrentPage - 4;

                    }
                    else if (IsCheckPageBtn2) { IsCheckPageBtn1 = true; CurrentPage--; }
                    else if (IsCheckPageBtn3) { IsCheckPageBtn2 = true; CurrentPage--; }
                    else if (IsCheckPageBtn4) { IsCheckPageBtn3 = true; CurrentPage--; }
                    else if (IsCheckPageBtn5) { IsCheckPageBtn4 = true; CurrentPage--; }
                    break;

                case 3:
                    if (CurrentPage == LastPage) return;

                    // Inside a group, the checked slot moves one place to the right. From slot 5
                    // the next group starts: page 5 becomes 6, and the slots are renumbered 6 to
                    // 10 with slot 1 checked. When the new group is the partial last one,
                    // getPageVisibility has already hidden the slots past LastPage.
                    if (IsCheckPageBtn1) { IsCheckPageBtn2 = true; CurrentPage++; }
                    else if (IsCheckPageBtn2) { IsCheckPageBtn3 = true; CurrentPage++; }
                    else if (IsCheckPageBtn3) { IsCheckPageBtn4 = true; CurrentPage++; }
                    else if (IsCheckPageBtn4) { IsCheckPageBtn5 = true; CurrentPage++; }
                    else if (IsCheckPageBtn5)
                    {
                        IsCheckPageBtn1 = true;
                        CurrentPage++;
                        mPageBtnGroupCount++;
                        getPageVisibility();

                        NumPageBtn1 = CurrentPage;
                        NumPageBtn2 = CurrentPage + 1;
                        NumPageBtn3 = CurrentPage + 2;
                        NumPageBtn4 = CurrentPage + 3;
                        NumPageBtn5 = CurrentPage + 4;
                    }
                    break;

                case 4:
                    if (CurrentPage == LastPage) return;

                    CurrentPage = LastPage;
                    // The group index here is LastPage / 5 + 1. LastPage 12 gives group 3, which
                    // covers pages 11 to 15.
                    mPageBtnGroupCount = (LastPage / 5) + 1;

                    // With five pages or fewer, the slot visibility left by the last
                    // getPageVisibility call is kept.
                    if (LastPage > 5)
                    {
                        getPageVisibility();
                    }

                    // The highest visible slot takes the last page, and the slots before it count
                    // down. For LastPage 12, getPageVisibility shows slots 1 and 2, so slot 2 is
                    // checked and the slots read 11 and 12.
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
                    break;

                default: return;
            }

            // Page moves keep the existing Total and LastPage and only fetch rows.
            mTotalRefresh = false;
            await LoadAlarmLogDataAsync();
        }

        /// <summary>
        /// Receives the page number of a clicked slot and loads that page without recounting.
        /// Negative values are ignored. The checked flags and the group index are left as they are.
        /// </summary>
        private async void ListPageChange(object param)
        {
            int paramValue = Convert.ToInt32(param);

            if (paramValue > -1)
            {
                CurrentPage = paramValue;
                mTotalRefresh = false;
                await LoadAlarmLogDataAsync();
            }
        }
        #endregion

        #region ALARM LOG QUERY FUNCTION
        /// <summary>
        /// Runs one load at a time: a call that arrives while another load holds the shared
        /// semaphore waits its turn, so the last requested page is the one shown. The semaphore is
        /// static, so every instance of this view model shares this gate.
        /// </summary>
        private async Task LoadAlarmLogDataAsync()
        {
            // Waiting here, before anything else, keeps two loads from interleaving their updates
            // to Total, LastPage and Alarms.
            await _semaphore.WaitAsync();

            try
            {
                // The previous load's token is cancelled, and a fresh one is kept for this load,
                // which checks it after the page fetch.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // Convert.ToDateTime throws on a copy that does not parse. That lands in the
                // general catch below, which leaves Alarms unchanged.
                DateTime searchStartDate = Convert.ToDateTime(recvStartTime);
                DateTime searchEndDate = Convert.ToDateTime(recvEndTime);

                if (mTotalRefresh)
                {
                    // 로그 lastpage 연산을 위한 쿼리
                    Total = await selectLogQuery_Postgre.GetTagAlarmLogCountDataListAsync(CurrentPage, mListPageRow, recvSearchMac, searchStartDate, searchEndDate, dateNow, _mainWindowViewModel.user);

                    if (Total < 1)
                    {
                        VISI_ListUI = Visibility.Hidden;
                    }
                    else
                    {
                        VISI_ListUI = Visibility.Visible;
                    }

                    // LastPage is Total divided by the 15-row page size, rounded up. 31 rows give
                    // 2 remainder 1, so 3 pages; 30 rows give exactly 2; 0 rows give 0.
                    if (Total % mListPageRow > 0)
                    {
                        LastPage = (Total / mListPageRow) + 1;
                    }
                    else
                    {
                        LastPage = (Total / mListPageRow);
                    }

                    // Recomputes slot visibility now that LastPage is known, using whatever group
                    // index and current page are set at this moment.
                    getPageVisibility();
                }

                // Page loads pass 1 in this argument position, while the exports pass 0 with the
                // same page, size and criteria.
                Alarms = await selectLogQuery_Postgre.GetTagAlarmLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, searchStartDate, searchEndDate, dateNow, 1, sortQuery, _mainWindowViewModel.user);
                if (token.IsCancellationRequested) return;
            }
            catch (TaskCanceledException)
            {
                // A cancelled query task ends the load quietly, and the finally block still
                // releases the semaphore.
                return;
            }
            catch (Exception ex)
            {
                // Other failures only go to the console output, so the page shows no error and
                // keeps its previous rows.
                Console.WriteLine("Error: " + ex.Message);
            }
            finally
            {
                // Released in finally so that a failed load cannot block later loads.
                _semaphore.Release();
            }
        }
        #endregion

        #region ETC EVENT FUNCTION
        /// <summary>
        /// Parses with the current culture's rules and returns yyyy-MM-dd. On failure it returns an
        /// empty string, which callers treat as an invalid date.
        /// </summary>
        private string IsValidDateFormatRetStr(string input)
        {
            if (DateTime.TryParse(input, out DateTime date))
            {
                return date.ToString("yyyy-MM-dd");
            }
            return "";
        }

        /// <summary>
        /// Decides how many of the five slots show. When LastPage is below group*5, this is the
        /// partial last group, and LastPage % 5 slots show, numbered upward from CurrentPage;
        /// LastPage 12 in group 3 shows two. If that remainder is 0, the final branch shows all
        /// five. Otherwise every slot shows and the numbers are left alone, so callers that need
        /// group-aligned numbers set them afterwards.
        /// </summary>
        public void getPageVisibility()
        {
            if (LastPage < mPageBtnGroupCount * 5)
            {
                if (LastPage % 5 == 1)
                {
                    NumPageBtn1 = CurrentPage;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Hidden;
                    VISI_PageBtn3 = Visibility.Hidden;
                    VISI_PageBtn4 = Visibility.Hidden;
                    VISI_PageBtn5 = Visibility.Hidden;
                }
                else if (LastPage % 5 == 2)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Hidden;
                    VISI_PageBtn4 = Visibility.Hidden;
                    VISI_PageBtn5 = Visibility.Hidden;
                }
                else if (LastPage % 5 == 3)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Visible;
                    VISI_PageBtn4 = Visibility.Hidden;
                    VISI_PageBtn5 = Visibility.Hidden;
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
                    VISI_PageBtn5 = Visibility.Hidden;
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

            // The first, previous, next and last controls appear only when there is more than one
            // page.
            if (LastPage > 1)
            {
                VISI_PageMove = Visibility.Visible;
            }
            else
            {
                VISI_PageMove = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Places currentPage in slot currentPage % 5, where remainder 0 means slot 5, and numbers
        /// the other slots around it so the group starts at a multiple of 5 plus 1. Page 13 gives
        /// slots 11 to 15 with slot 3 checked. Only that one flag is set to true.
        /// </summary>
        private void InitializePageButtons(int currentPage)
        {
            int num = currentPage % 5;

            if (num == 1)
            {
                NumPageBtn1 = currentPage;
                NumPageBtn2 = currentPage + 1;
                NumPageBtn3 = currentPage + 2;
                NumPageBtn4 = currentPage + 3;
                NumPageBtn5 = currentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if (num == 2)
            {
                NumPageBtn1 = currentPage - 1;
                NumPageBtn2 = currentPage;
                NumPageBtn3 = currentPage + 1;
                NumPageBtn4 = currentPage + 2;
                NumPageBtn5 = currentPage + 3;
                IsCheckPageBtn2 = true;
            }
            else if (num == 3)
            {
                NumPageBtn1 = currentPage - 2;
                NumPageBtn2 = currentPage - 1;
                NumPageBtn3 = currentPage;
                NumPageBtn4 = currentPage + 1;
                NumPageBtn5 = currentPage + 2;
                IsCheckPageBtn3 = true;
            }
            else if (num == 4)
            {
                NumPageBtn1 = currentPage - 3;
                NumPageBtn2 = currentPage - 2;
                NumPageBtn3 = currentPage - 1;
                NumPageBtn4 = currentPage;
                NumPageBtn5 = currentPage + 1;
                IsCheckPageBtn4 = true;
            }
            else if (num == 0)
            {
                NumPageBtn1 = currentPage - 4;
                NumPageBtn2 = currentPage - 3;
                NumPageBtn3 = currentPage - 2;
                NumPageBtn4 = currentPage - 1;
                NumPageBtn5 = currentPage;
                IsCheckPageBtn5 = true;
            }
        }

        /// <summary>
        /// Returns the slots to 1 to 5 with slot 1 checked, page 1 and group 1, clears sortQuery,
        /// and asks the next load to recount.
        /// </summary>
        private void ListPaginationReset()
        {
            NumPageBtn1 = 1;
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;

            mPageBtnGroupCount = 1;
            CurrentPage = 1;
            sortQuery = "";
            IsCheckPageBtn1 = true;
            mTotalRefresh = true;
        }

        /// <summary>
        /// Clears every column's ascending flag. ColumnHeader_Click calls this before each change
        /// so only the clicked column can end up marked.
        /// </summary>
        private void initSortingFlag()
        {
            NameOrderByflag = false;
            WorkerTypeOrderByflag = false;
            MacOrderByflag = false;
            StartDateOrderByflag = false;
            ConfirmDateOrderByflag = false;
            ConfirmUserOrderByflag = false;
            CauseOrderByflag = false;
        }
        #endregion

        #region FILE CONTROL FUNCTION
        /// <summary>
        /// Exports every row matching the last validated search with the current sort, not just the
        /// shown page. It refuses at a Total of one million or more, and Total comes from the last
        /// count. Without stored criteria it returns without showing the save dialog.
        /// </summary>
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            if ((Convert.ToInt64(Total)) >= 1000000)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.");
                messageBoxWindow.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }

            if (recvStartTime != "" && recvEndTime != "")
            {
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Excel 파일 (*.xlsx)|*.xlsx";
                saveFileDialog.Title = "엑셀 파일 저장";
                saveFileDialog.FileName = "작업자안전_알람로그_" + timestamp + ".xlsx";

                // Cancelling the save dialog just closes the loading window.
                if (saveFileDialog.ShowDialog() == true)
                {
                    // The close button is hidden while rows are fetched and shown again for the
                    // row-writing phase, during which SaveToExcelAsync reads isCancel between
                    // rows.
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Collapsed;

                    ObservableCollection<TagAlarmLogDataObject> logData = await selectLogQuery_Postgre.GetTagAlarmLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, Convert.ToDateTime(recvStartTime), Convert.ToDateTime(recvEndTime), dateNow, 0, sortQuery, _mainWindowViewModel.user);

                    // A null or empty result shows an error and closes the window before any file
                    // is created.
                    if (logData == null || logData.Count == 0)
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.");
                        messageBoxWindow.ShowDialog();

                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                        return;
                    }

                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                    string selectedFilePath_temp = saveFileDialog.FileName;

                    // A result of true means the file was written, and false means the loop saw
                    // isCancel and wrote no file. An exception while building or writing shows a
                    // failure message. The loading window is closed after any of the three
                    // outcomes.
                    try
                    {
                        if (await SaveToExcelAsync(logData, selectedFilePath_temp, logSaveLoadingWindowViewModel))
                        {
                            MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.");
                            messageBoxWindow.ShowDialog();
                        }
                        else
                        {
                            MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.");
                            messageBoxWindow.ShowDialog();
                        }                       
                    }
                    catch
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.");
                        messageBoxWindow.ShowDialog();
                    }

                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
                else
                {
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
            }
        }

        private async Task<bool> SaveToExcelAsync(ObservableCollection<TagAlarmLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Builds the workbook on a thread-pool thread. Row 0 holds the headers and log i goes
            // to row i + 1, with a 1-based number in column 0. The file is opened only after the
            // last row, so a cancel returns false without touching it.
            return await Task.Run(() =>
            {
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("LogData");

                IRow headerRow = sheet.CreateRow(0);
                string[] headers = { "no", "worker_name", "worker_type", "mac", "start_date", "confirm_date", "confirm_user", "confirm_cause" };
                for (int i = 0; i < headers.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(headers[i]);
                }

                for (int i = 0; i < logData.Count; i++)
                {
                    // Checked before each row. Setting the flag stops the build at the next row.
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }

                    IRow row = sheet.CreateRow(i + 1);
                    var log = logData[i];

                    row.CreateCell(0).SetCellValue(i + 1);
                    row.CreateCell(1).SetCellValue(log.worker_name);
                    row.CreateCell(2).SetCellValue(log.worker_type);
                    row.CreateCell(3).SetCellValue(log.mac);
                    row.CreateCell(4).SetCellValue(log.start_date);
                    row.CreateCell(5).SetCellValue(log.confirm_date);
                    row.CreateCell(6).SetCellValue(log.confirm_user);
                    row.CreateCell(7).SetCellValue(log.confirm_cause);

                    // Progress is the share of rows done, truncated: row 3 of 200 gives 1, and row
                    // 200 gives 100.
                    int percent = (int)((i + 1) * 100d / logData.Count);

                    // Dispatcher.Invoke runs the update on the UI thread and blocks this loop
                    // until it has run.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // Widths are in 1/256 of a character: about 7.8 characters for the number column,
                // 23 for most columns and 39 for the cause.
                sheet.SetColumnWidth(0, 2000);
                sheet.SetColumnWidth(1, 6000);
                sheet.SetColumnWidth(2, 6000);
                sheet.SetColumnWidth(3, 6000);
                sheet.SetColumnWidth(4, 6000);
                sheet.SetColumnWidth(5, 6000);
                sheet.SetColumnWidth(6, 6000);
                sheet.SetColumnWidth(7, 10000);

                // The close button is hidden again because isCancel is no longer read once writing
                // starts.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Collapsed;
                });


                // FileMode.Create replaces an existing file of that name. The stream is disposed
                // before the workbook is closed.
                using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(stream);
                }

                workbook.Close();

                return true;
            });
        }

        /// <summary>
        /// Follows the same flow as the Excel export, without the one-million row check, and writes
        /// through SaveToCsvAsync.
        /// </summary>
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            if (recvStartTime != "" && recvEndTime != "")
            {
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "CSV 파일 (*.csv)|*.csv";
                saveFileDialog.Title = "CSV 파일 저장";
                saveFileDialog.FileName = "작업자안전_알람로그_" + timestamp + ".csv";

                if (saveFileDialog.ShowDialog() == true)
                {
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Collapsed;

                    ObservableCollection<TagAlarmLogDataObject> logData = await selectLogQuery_Postgre.GetTagAlarmLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, Convert.ToDateTime(recvStartTime), Convert.ToDateTime(recvEndTime), dateNow, 0, sortQuery, _mainWindowViewModel.user);

                    // A null or empty result shows an error and closes the window before any file
                    // is written.
                    if (logData == null || logData.Count == 0)
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.");
                        messageBoxWindow.ShowDialog();

                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                        return;
                    }

                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                    string selectedFilePath_temp = saveFileDialog.FileName;

                    // True means the file was written, false means cancelled with no file, and an
                    // exception shows a failure message. The window closes after each outcome.
                    try
                    {
                        if (await SaveToCsvAsync(logData, selectedFilePath_temp, logSaveLoadingWindowViewModel))
                        {
                            MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.");
                            messageBoxWindow.ShowDialog();
                        }
                        else
                        {
                            MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.");
                            messageBoxWindow.ShowDialog();
                        }
                    }
                    catch
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.");
                        messageBoxWindow.ShowDialog();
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
        /// Builds the whole file in memory, then writes it in one call, so a cancel leaves no
        /// partial file. Values are joined with commas, and a value holding a comma, quote or line
        /// break is quoted.
        /// </summary>
        private async Task<bool> SaveToCsvAsync(ObservableCollection<TagAlarmLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Runs on a thread-pool thread, and progress updates go through Dispatcher.Invoke as
            // in the Excel writer.
            return await Task.Run(() =>
            {
                var stringBuilder = new System.Text.StringBuilder();
                stringBuilder.AppendLine("no,worker_name,worker_type,mac,start_date,confirm_date,confirm_user,confirm_cause");

                for (int i = 0; i < logData.Count; i++)
                {
                    // Checked before each row. A cancel returns before File.WriteAllText is
                    // reached.
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }

                    var log = logData[i];
                    // Text fields go through CsvText.Field, while the row number and mac are
                    // written as they are.
                    stringBuilder.AppendLine($"{i + 1},{CsvText.Field(log.worker_name)},{CsvText.Field(log.worker_type)},{log.mac},{CsvText.Field(log.start_date)},{CsvText.Field(log.confirm_date)},{CsvText.Field(log.confirm_user)},{CsvText.Field(log.confirm_cause)}");

                    // Truncated share of rows done, from 0 to 100.
                    var percent = (int)((i + 1) * 100d / logData.Count);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Collapsed;
                });

                // With Encoding.UTF8, File.WriteAllText starts the file with a byte order mark and
                // overwrites any existing file.
                File.WriteAllText(filePath, stringBuilder.ToString(), System.Text.Encoding.UTF8);

                return true;
            });
        }

        #endregion
    }
}
