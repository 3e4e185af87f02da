/*
 * Drives a WPF page that lists alarm log rows, thirty per page. The rows are filtered by a date
 * range, a device text, the alarm type and a site/building/floor cascade, and the filtered set can
 * be exported to Excel or CSV. Choosing a site, building or floor reloads the levels below it and
 * the device suggestion list. Search and reset actions rebuild the paging state and call
 * LoadAlarmLogDataAsync, which counts the matches, derives LastPage and fetches one page. Five
 * numbered page buttons show a window of pages; getPageVisibility, InitializePageButtons and
 * PageMove_Click keep them in step through the shared CurrentPage, LastPage and mPageBtnGroupCount
 * fields. Export runs behind a modal loading window and writes on a worker thread, reporting
 * progress back through the dispatcher.
 */
using Microsoft.Win32;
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
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;




namespace BraveTor.ViewModels.Pages;
public class AlarmLogPageViewModel : NotifyPropertyChanged
{
    /// <summary>
    /// Static, so every instance of this page shares one gate: while any instance is loading, a
    /// load request from another instance waits for it.
    /// </summary>
    private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Match count from the last count query. It drives LastPage, whether the list is shown at all,
    /// and the one-million cap on Excel export.
    /// </summary>
    private long _Total = 0;
    private ObservableCollection<AlarmLogDataObject> _AlarmLogs = new ObservableCollection<AlarmLogDataObject>();
    private ObservableCollection<DeviceListDataObject> _Suggestions = new ObservableCollection<DeviceListDataObject>();
    /// <summary>
    /// Both dates start as today in yyyy-MM-dd form, the same form IsValidDateFormatRetStr
    /// produces, so a search run straight after loading covers only today.
    /// </summary>
    private string _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
    private string _EndDate = DateTime.Now.ToString("yyyy-MM-dd");
    private string _MacAndNameSearch = "";
    /// <summary>
    /// Stays collapsed until getPageVisibility finds more than one page.
    /// </summary>
    private Visibility _VISI_PageMove = Visibility.Collapsed;
    private Visibility _visi_PageBtn1;
    private Visibility _visi_PageBtn2;
    private Visibility _visi_PageBtn3;
    private Visibility _visi_PageBtn4;
    private Visibility _visi_PageBtn5;
    private Visibility _visi_ListUI = Visibility.Collapsed;
    /// <summary>
    /// The first button starts checked, to match _currentPage starting at 1.
    /// </summary>
    private bool _isCheckPageBtn1 = true;
    private bool _isCheckPageBtn2;
    private bool _isCheckPageBtn3;
    private bool _isCheckPageBtn4;
    private bool _isCheckPageBtn5;
    /// <summary>
    /// The five buttons start numbered 1 to 5, which is the first group of pages.
    /// </summary>
    private int _numPageBtn1 = 1;
    private int _numPageBtn2 = 2;
    private int _numPageBtn3 = 3;
    private int _numPageBtn4 = 4;
    private int _numPageBtn5 = 5;
    private int _currentPage = 1;
    private int _lastPage;
    private DataBaseQueryBuilding.SelectQuery_Postgre selectQuery_Postgre = new DataBaseQueryBuilding.SelectQuery_Postgre();
    private DataBaseQueryBuilding.SelectLogQuery_Postgre selectLogQuery_Postgre = new DataBaseQueryBuilding.SelectLogQuery_Postgre();
    /// <summary>
    /// Rows per page. It is the page size passed to every fetch and the divisor when LastPage is
    /// derived from Total.
    /// </summary>
    private int mListPageRow = 30;
    /// <summary>
    /// One-based index of the group of five pages now on the buttons: group 1 covers pages 1–5,
    /// group 2 covers pages 6–10, and so on. getPageVisibility compares LastPage with this value
    /// times five.
    /// </summary>
    public int mPageBtnGroupCount = 1;
    /// <summary>
    /// When true, the next LoadAlarmLogDataAsync re-runs the count query and recomputes LastPage.
    /// Paging actions clear it so that moving between pages fetches only rows; ListPaginationReset
    /// sets it again for a new search.
    /// </summary>
    public bool mTotalRefresh = true;

    private ObservableCollection<SiteDataObject> _siteCategories;
    private SiteDataObject _selectedSiteSearch;
    private ObservableCollection<BuildingDataObject> _buildingCategories;
    private BuildingDataObject _selectedBuildingSearch;
    private bool _enableBuildingSearch;
    private ObservableCollection<FloorDataObject> _floorCategories;
    private FloorDataObject _selectedFloorSearch;
    private bool _enableFloorSearch;

    public ICommand PageLoadedCommand { get; }
    public ICommand NavigationPageCommand { get; set; }
    public ICommand Save_Click_Command { get; set; }
    public ICommand Search_Click_Command { get; set; }
    public ICommand ColumnHeader_Click_Command { get; set; }
    public ICommand PageMove_Click_Command { get; set; }
    public ICommand ListPageChangeCommand { get; set; }
    public ICommand SearchResetCommand { get; }

    /// <summary>
    /// Search text actually sent to the queries. Search_Click copies it from MacAndNameSearch and
    /// replaces it with a device MAC when the text matches a suggestion. Editing the text box alone
    /// therefore does not change what paging, sorting or export fetch.
    /// </summary>
    private string recvSearchMacAndName = "";
    /// <summary>
    /// Holds the current timestamp when the end date is today and is empty otherwise. Only
    /// searchAlarmLog sets it; every later page, sort and export query reuses it unchanged.
    /// </summary>
    private string dateNow = "";
    /// <summary>
    /// Order-by fragment built by ColumnHeader_Click. ListPaginationReset sets it back to a single
    /// space.
    /// </summary>
    private string sortQuery = "";

    AlarmLogPage _alarmLogPage = null;
    private MainWindowViewModel _mainWindowViewModel;
    /// <summary>
    /// Alarm type passed to every log query. initSuggestions maps 0x01 and 0x02 to sensor types 1
    /// and 2.
    /// </summary>
    private byte _type = 0x01;
    public byte type { get { return _type; } set { _type = value; OnPropertyChanged("type"); } }

    /// <summary>
    /// Per-column sort flags. True means that column is sorted ascending now, so the next click on
    /// it switches to descending. At most one flag is true, because every click clears all of them
    /// first.
    /// </summary>
    private bool MacOrderByflag = false;
    private bool NameOrderByflag = false;
    private bool TimeOrderByflag = false;
    private bool FlameOrderByflag = false;
    private bool SmokeOrderByflag = false;
    private bool TempOrderByflag = false;
    private bool CodeOrderByflag = false;
    private int OrderByflagIndex = 0;

    /// <summary>
    /// Replaced at the start of each load, after the previous source has been cancelled.
    /// </summary>
    private System.Threading.CancellationTokenSource _cancellationTokenSource = new System.Threading.CancellationTokenSource();
    public ObservableCollection<AlarmLogDataObject> AlarmLogs {
        get { return _AlarmLogs; }
        set { _AlarmLogs = value; OnPropertyChanged("AlarmLogs"); }
    }

    public ObservableCollection<DeviceListDataObject> Suggestions {
        get { return _Suggestions; }
        set { _Suggestions = value; OnPropertyChanged("Suggestions"); }
    }

    public string StartDate {
        get { return _StartDate; }
        set { if (_StartDate != value) { _StartDate = value; OnPropertyChanged(nameof(StartDate)); } }
    }
    public string EndDate {
        get { return _EndDate; }
        set { if (_EndDate != value) { _EndDate = value; OnPropertyChanged(nameof(EndDate)); } }
    }

    public string MacAndNameSearch {
        get { return _MacAndNameSearch; }
        set { if (_MacAndNameSearch != value) { _MacAndNameSearch = value; OnPropertyChanged(nameof(MacAndNameSearch)); } }
    }
    public long Total {
        get { return _Total; }
        set { if (_Total != value) { _Total = value; OnPropertyChanged(nameof(Total)); } }
    }

    public Visibility VISI_PageMove {
        get { return _VISI_PageMove; }
        set { if (_VISI_PageMove != value) { _VISI_PageMove = value; OnPropertyChanged(nameof(VISI_PageMove)); } }
    }
    public Visibility VISI_PageBtn1 {
        get { return _visi_PageBtn1; }
        set { _visi_PageBtn1 = value; OnPropertyChanged("VISI_PageBtn1"); }
    }
    public Visibility VISI_PageBtn2 {
        get { return _visi_PageBtn2; }
        set { _visi_PageBtn2 = value; OnPropertyChanged("VISI_PageBtn2"); }
    }
    public Visibility VISI_PageBtn3 {
        get { return _visi_PageBtn3; }
        set { _visi_PageBtn3 = value; OnPropertyChanged("VISI_PageBtn3"); }
    }
    public Visibility VISI_PageBtn4 {
        get { return _visi_PageBtn4; }
        set { _visi_PageBtn4 = value; OnPropertyChanged("VISI_PageBtn4"); }
    }
    public Visibility VISI_PageBtn5 {
        get { return _visi_PageBtn5; }
        set { _visi_PageBtn5 = value; OnPropertyChanged("VISI_PageBtn5"); }
    }
    public Visibility VISI_ListUI {
        get { return _visi_ListUI; }
        set { _visi_ListUI = value; OnPropertyChanged("VISI_ListUI"); }
    }

    public bool IsCheckPageBtn1 {
        get { return _isCheckPageBtn1; }
        set { _isCheckPageBtn1 = value; OnPropertyChanged("IsCheckPageBtn1"); }
    }
    public bool IsCheckPageBtn2 {
        get { return _isCheckPageBtn2; }
        set { _isCheckPageBtn2 = value; OnPropertyChanged("IsCheckPageBtn2"); }
    }
    public bool IsCheckPageBtn3 {
        get { return _isCheckPageBtn3; }
        set { _isCheckPageBtn3 = value; OnPropertyChanged("IsCheckPageBtn3"); }
    }
    public bool IsCheckPageBtn4 {
        get { return _isCheckPageBtn4; }
        set { _isCheckPageBtn4 = value; OnPropertyChanged("IsCheckPageBtn4"); }
    }
    public bool IsCheckPageBtn5 {
        get { return _isCheckPageBtn5; }
        set { _isCheckPageBtn5 = value; OnPropertyChanged("IsCheckPageBtn5"); }
    }

    public int NumPageBtn1 {
        get { return _numPageBtn1; }
        set { _numPageBtn1 = value; OnPropertyChanged("NumPageBtn1"); }
    }
    public int NumPageBtn2 {
        get { return _numPageBtn2; }
        set { _numPageBtn2 = value; OnPropertyChanged("NumPageBtn2"); }
    }
    public int NumPageBtn3 {
        get { return _numPageBtn3; }
        set { _numPageBtn3 = value; OnPropertyChanged("NumPageBtn3"); }
    }
    public int NumPageBtn4 {
        get { return _numPageBtn4; }
        set { _numPageBtn4 = value; OnPropertyChanged("NumPageBtn4"); }
    }
    public int NumPageBtn5 {
        get { return _numPageBtn5; }
        set { _numPageBtn5 = value; OnPropertyChanged("NumPageBtn5"); }
    }
    public int CurrentPage { get { return _currentPage; } set { _currentPage = value; OnPropertyChanged("CurrentPage"); } }
    public int LastPage { get { return _lastPage; } set { _lastPage = value; OnPropertyChanged("LastPage"); } }

    public ObservableCollection<SiteDataObject> SiteCategories {
        get { return _siteCategories; }
        set { _siteCategories = value; OnPropertyChanged("SiteCategories"); }
    }
    /// <summary>
    /// Any new value, null included, runs CmdSiteSearchChanged, which clears building and floor and
    /// reloads the building list. Assigning the same value returns early, so nothing reloads.
    /// </summary>
    public SiteDataObject SelectedSiteSearch {
        get => _selectedSiteSearch;
        set {
            if (_selectedSiteSearch == value)
                return;
            _selectedSiteSearch = value;
            OnPropertyChanged("SelectedSiteSearch");
            CmdSiteSearchChanged();
        }
    }
    public ObservableCollection<BuildingDataObject> BuildingCategories {
        get { return _buildingCategories; }
        set { _buildingCategories = value; OnPropertyChanged("BuildingCategories"); }
    }
    /// <summary>
    /// A new building clears the floor and reloads floors and suggestions through
    /// CmdBuildingSearchChanged. Assigning the same value does nothing.
    /// </summary>
    public BuildingDataObject SelectedBuildingSearch {
        get => _selectedBuildingSearch;
        set {
            if (_selectedBuildingSearch == value)
                return;
            _selectedBuildingSearch = value;
            OnPropertyChanged("SelectedBuildingSearch");
            CmdBuildingSearchChanged();
        }
    }

    public bool EnableBuildingSearch {
        get { return _enableBuildingSearch; }
        set { _enableBuildingSearch = value; OnPropertyChanged("EnableBuildingSearch"); }
    }
    public ObservableCollection<FloorDataObject> FloorCategories {
        get { return _floorCategories; }
        set { _floorCategories = value; OnPropertyChanged("FloorCategories"); }
    }
    /// <summary>
    /// A floor change only reloads the suggestion list. There is nothing below the floor level to
    /// clear.
    /// </summary>
    public FloorDataObject SelectedFloorSearch {
        get => _selectedFloorSearch;
        set {
            if (_selectedFloorSearch == value)
                return;
            _selectedFloorSearch = value;
            OnPropertyChanged("SelectedFloorSearch");
            CmdFloorSearchChanged();
        }
    }

    public bool EnableFloorSearch {
        get { return _enableFloorSearch; }
        set { _enableFloorSearch = value; OnPropertyChanged("EnableFloorSearch"); }
    }

    /// <summary>
    /// Only wires the commands and stores the collaborators; nothing is loaded here. Sites,
    /// suggestions and the filter defaults are filled when PageLoadedCommand runs.
    /// </summary>
    public AlarmLogPageViewModel(MainWindowViewModel mainWindowViewModel, AlarmLogPage alarmLogPage, byte bType)
    {
        PageLoadedCommand = new RelayCommand(CmdPageLoaded);
        NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
        Save_Click_Command = new RelayCommand(Save_Click);
        Search_Click_Command = new RelayCommand<string>((param) => Search_Click(param));
        ColumnHeader_Click_Command = new RelayCommand<string>((param) => ColumnHeader_Click(param));
        PageMove_Click_Command = new RelayCommand<string>((param) => PageMove_Click(param));
        ListPageChangeCommand = new RelayCommand<object>((param) => ListPageChange(param));
        SearchResetCommand = new RelayCommand(CmdSearchReset);

        _alarmLogPage = alarmLogPage;
        _mainWindowViewModel = mainWindowViewModel;

        type = bType;
    }

    /// <summary>
    /// Level 1 users get every site from the database, with nothing preselected. Any other level
    /// gets a single entry built from the user's own site, which is selected at once; the
    /// SelectedSiteSearch setter then cascades into loading buildings.
    /// </summary>
    private async Task GetSiteInfo() {
        SiteCategories = new ObservableCollection<SiteDataObject>();
        if (_mainWindowViewModel.user.level == 1) {
            var sites = await selectQuery_Postgre.GetSiteDataListAsync();
            SiteCategories = new ObservableCollection<SiteDataObject>(sites.Select(x => new SiteDataObject(x.id) { name = x.name }));
        }
        else if (_mainWindowViewModel.user.level == 2) {
            SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
            SelectedSiteSearch = SiteCategories[0];
        }
        else {
            SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
            SelectedSiteSearch = SiteCategories[0];
        }
    }
    /// <summary>
    /// Does nothing until a site is selected. Levels 1 and 2 query the buildings of the selected
    /// site and leave the choice open. Other levels get only their own building, preselected, and
    /// the building setter in turn starts the floor load.
    /// </summary>
    private async Task GetBuildingInfo() {
        if (SelectedSiteSearch != null) {
            BuildingCategories = new ObservableCollection<BuildingDataObject>();
            if (_mainWindowViewModel.user.level == 1) {
                var buildings = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                BuildingCategories = new ObservableCollection<BuildingDataObject>(buildings.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
            }
            else if (_mainWindowViewModel.user.level == 2) {
                var buildings = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                BuildingCategories = new ObservableCollection<BuildingDataObject>(buildings.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
            }
            else {
                BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                SelectedBuildingSearch = BuildingCategories[0];
            }
        }
    }
    /// <summary>
    /// Floors are queried by building id and site id. With no building selected, FloorCategories
    /// keeps whatever it held before.
    /// </summary>
    private async Task GetFloorInfo() {
        if (SelectedBuildingSearch != null) {
            var floors = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
            FloorCategories = new ObservableCollection<FloorDataObject>();
            FloorCategories = new ObservableCollection<FloorDataObject>(floors.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
        }
    }

    /// <summary>
    /// Building and floor are cleared before the reload so the lower selections never point into
    /// the previous site. When the site becomes null the reload block is skipped. Floor search is
    /// then disabled whenever no building is selected, as happens for levels 1 and 2, which get no
    /// preselected building.
    /// </summary>
    private async void CmdSiteSearchChanged() {
        if (SelectedSiteSearch != null) {
            SelectedBuildingSearch = null;
            SelectedFloorSearch = null;
            EnableBuildingSearch = true;
            await GetBuildingInfo();
            await initSuggestions();
        }
        if (SelectedBuildingSearch == null)
            EnableFloorSearch = false;
    }

    /// <summary>
    /// A null building skips the reload and leaves EnableFloorSearch as it is. CmdSiteSearchChanged
    /// is what disables the floor search.
    /// </summary>
    private async void CmdBuildingSearchChanged() {
        if (SelectedBuildingSearch != null) {
            SelectedFloorSearch = null;
            EnableFloorSearch = true;
            await GetFloorInfo();
            await initSuggestions();
        }
    }

    private async void CmdFloorSearchChanged() {
        await initSuggestions();
        await Task.CompletedTask;
    }

    /// <summary>
    /// The site list is awaited first so that, for level 2 and above, the preselected site exists
    /// before searchReset runs. searchReset clears the site only for level 1. No search runs here,
    /// so the list stays collapsed until the user searches or resets.
    /// </summary>
    private async void CmdPageLoaded()
    {
        await GetSiteInfo();
        initSuggestions();
        searchReset();
    }

    /// <summary>
    /// Only 0 navigates, back to the log history page held by the main window view model. Any other
    /// value does nothing.
    /// </summary>
    private void CmdNavigateCommand(object para) {
        if (Convert.ToInt32(para) == 0) {
            _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage; 
        }
    }

    /// <summary>
    /// The dates are normalized and checked before the modal loading window opens. Its view model
    /// is built from this instance, and ShowSaveFileDialog_Excel and ShowSaveFileDialog_CSV take
    /// that view model back to drive the window. ShowDialog blocks until the window closes.
    /// </summary>
    private void Save_Click()
    {
        StartDate = IsValidDateFormatRetStr(StartDate);
        EndDate = IsValidDateFormatRetStr(EndDate);
        if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate)) {
            MessageBoxWindow mbw = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.");
            mbw.ShowDialog();
            return;
        }
        LogSaveLoadingWindow logSaveLoadingWindow = new LogSaveLoadingWindow();
        LogSaveLoadingWindowViewModel viewModel = new LogSaveLoadingWindowViewModel(this, logSaveLoadingWindow);
        logSaveLoadingWindow.DataContext = viewModel;
        logSaveLoadingWindow.ShowDialog();
    }

    private async void Search_Click(string param)
    {
        // When the typed text equals some suggestion's SuggestionDevice display text, that
        // device's MAC is sent instead. Any other text is sent as typed.
        recvSearchMacAndName = MacAndNameSearch;
        var firstSuggestion = Suggestions.FirstOrDefault(d => d.SuggestionDevice == recvSearchMacAndName);
        if (firstSuggestion != null)
        {
            recvSearchMacAndName = firstSuggestion.DeviceMac.ToString();
        }

        // 0 starts a fresh search from page 1. 1 jumps to the page now in CurrentPage. Other
        // values only update recvSearchMacAndName.
        switch (Convert.ToInt32(param)) {
            case 0:
                searchAlarmLog();
                break;
            case 1: 
                // Clamps the requested page: a value above LastPage becomes LastPage, and zero or
                // below becomes 1.
                if (CurrentPage > LastPage) {
                    CurrentPage = LastPage;
                } else if (CurrentPage <= 0) {
                    CurrentPage = 1;
                }

                // The non-short-circuit & makes both TryParse calls run, so start and end are both
                // definitely assigned. With && the compiler would reject the later use of end.
                bool datesValid = DateTime.TryParse(StartDate, out DateTime start) & DateTime.TryParse(EndDate, out DateTime end);

                // Fetches only when a list is already shown, so a jump before any search reaches
                // no query. The page count is not recomputed here.
                if (AlarmLogs.Count > 0 && datesValid)
                {
                    AlarmLogs = await selectLogQuery_Postgre.GetAlarmLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, start, end, dateNow, 1, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                }

                // The group index is the ceiling of CurrentPage / 5. Page 12 gives 12 % 5 = 2, so
                // 12 / 5 + 1 = 3 (pages 11–15). Page 10 gives exactly 10 / 5 = 2.
                if (CurrentPage % 5 == 0)
                    mPageBtnGroupCount = CurrentPage / 5;
                else
                    mPageBtnGroupCount = (CurrentPage / 5) + 1;

                // getPageVisibility runs first and may number the buttons upward from CurrentPage.
                // InitializePageButtons then renumbers them so the current page sits at its own
                // slot in the group: page 12 gives buttons 11–15 with button 2 checked.
                getPageVisibility();
                InitializePageButtons(CurrentPage);
                break;
        }
    }

    /// <summary>
    /// Clears the filters that the user's level allows to be cleared, then searches today's range
    /// from page 1.
    /// </summary>
    private async void CmdSearchReset() {
        searchReset();
        searchAlarmLog();
    }

    /// <summary>
    /// Higher levels keep more of their fixed scope. Level 1 clears site, building and floor. Level
    /// 2 keeps its own site and clears building and floor. Level 3 clears only the floor. Higher
    /// levels keep all three. Floor is cleared first, then building, then site, and each setter
    /// starts its own cascade.
    /// </summary>
    private void searchReset() {
        if (_mainWindowViewModel.user.level <= 3) {
            SelectedFloorSearch = null;
        }
        if (_mainWindowViewModel.user.level <= 2) {
            EnableFloorSearch = false;
            SelectedBuildingSearch = null;
        }
        if (_mainWindowViewModel.user.level <= 1) {
            EnableBuildingSearch = false;
            SelectedSiteSearch = null;
        }
        // Dates return to today and both the visible and the stored search text are emptied.
        StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        EndDate = DateTime.Now.ToString("yyyy-MM-dd");
        MacAndNameSearch = "";
        recvSearchMacAndName = "";
    }

    /// <summary>
    /// The date strings are normalized first: text that cannot be parsed becomes empty and stops
    /// the search with an error dialog.
    /// </summary>
    private async void searchAlarmLog() {
        // 날짜 유효성 체크
        StartDate = IsValidDateFormatRetStr(StartDate);
        EndDate = IsValidDateFormatRetStr(EndDate);
        if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate)) {
            MessageBoxWindow mbw = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.");
            mbw.ShowDialog();
            return;
        }

        // 검색 날짜가 오늘날짜 보다 이후 날짜인지 체크
        if (Convert.ToDateTime(EndDate) > DateTime.Now) {
            MessageBoxWindow mbw = new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.");
            mbw.ShowDialog();
            return;
        }

        // 검색 시간 범위에 현재시간이 있을 시 현재시간까지 검색
        if (EndDate == DateTime.Now.ToString("yyyy-MM-dd")) {
            // The timestamp is taken once per search. Later page moves during the same day keep
            // this value until the next search.
            dateNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
        else {
            dateNow = "";
        }

        // Paging is reset before loading, so the count is redone and page 1 is fetched with no
        // sort.
        ListPaginationReset();
        await LoadAlarmLogDataAsync();
    }

    private async void ColumnHeader_Click(string param) {
        // 1: mac , 2: name , 3: time , 4: flame , 5: smoke , 6: temper , 7: code
        int tag = Convert.ToInt32(param);

        OrderByflagIndex = tag;
        // The dates are parsed before the switch so the reload uses whatever the date fields hold
        // now. & keeps both out values assigned, as in Search_Click.
        bool datesValid = DateTime.TryParse(StartDate, out DateTime start) & DateTime.TryParse(EndDate, out DateTime end);

        // Each column cycles through the same states. A first click on MAC sets " mac asc, " and
        // raises its flag. A second click clears all flags and sets " mac desc, ". A third click
        // finds the flag false and goes back to ascending. A click on a different column always
        // starts ascending, because its flag is false.
        switch (tag) {
            case 1:
                if (!MacOrderByflag) {
                    initSortingFlag();
                    MacOrderByflag = true;
                    sortQuery = " mac asc, ";
                }
                else {
                    initSortingFlag();
                    sortQuery = " mac desc, ";
                }
                break;
            case 2:
                if (!NameOrderByflag) {
                    initSortingFlag();
                    NameOrderByflag = true;
                    sortQuery = " B.name asc, ";
                }
                else {
                    initSortingFlag();
                    sortQuery = " B.name desc, ";
                }
                break;
            case 3:
                if (!TimeOrderByflag) {
                    initSortingFlag();
                    TimeOrderByflag = true;
                    sortQuery = " insert_date asc, ";
                }
                else {
                    initSortingFlag();
                    sortQuery = " insert_date desc, ";
                }
                break;
            case 4:
                if (!FlameOrderByflag) {
                    initSortingFlag();
                    FlameOrderByflag = true;
                    sortQuery = " flame asc, ";
                }
                else {
                    initSortingFlag();
                    sortQuery = " flame desc, ";
                }
                break;
            case 5:
                if (!SmokeOrderByflag) {
                    initSortingFlag();
                    SmokeOrderByflag = true;
                    sortQuery = " smoke asc, ";
                }
                else {
                    initSortingFlag();
                    sortQuery = " smoke desc, ";
                }
                break;
            case 6:
                if (!TempOrderByflag) {
                    initSortingFlag();
                    TempOrderByflag = true;
                    sortQuery = " temper asc, ";
                }
                else {
                    initSortingFlag();
                    sortQuery = " temper desc, ";
                }
                break;
            case 7:
                if (!CodeOrderByflag) {
                    initSortingFlag();
                    CodeOrderByflag = true;
                    sortQuery = " code asc, ";
                }
                else {
                    initSortingFlag();
                    sortQuery = " code desc, ";
                }
                break;
        }

        // Re-fetches only the current page with the new order and does not re-count. An unknown
        // tag leaves sortQuery as it was, and the page is still re-fetched.
        if (AlarmLogs.Count > 0 && datesValid) {
            AlarmLogs = await selectLogQuery_Postgre.GetAlarmLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, start, end, dateNow, 1, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
        }
    }

    /// <summary>
    /// Parameters 1–4 mean first, previous, next and last. Each branch updates CurrentPage, the
    /// checked button and, when the move crosses a group edge, the group index and the button
    /// numbers. Then one page is fetched without re-counting.
    /// </summary>
    private async void PageMove_Click(string param) {
        switch (Convert.ToInt32(param)) {
            case 1: // [<<] First Page
                if (CurrentPage == 1) {
                    return;
                }
                CurrentPage = 1;
                // Going back to page 1 always means group 1, numbered 1–5 from CurrentPage.
                mPageBtnGroupCount = 1;
                getPageVisibility();
                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                NumPageBtn3 = CurrentPage + 2;
                NumPageBtn4 = CurrentPage + 3;
                NumPageBtn5 = CurrentPage + 4;
                IsCheckPageBtn1 = true;
                break;
            case 2: // [<] Prev page
                if (CurrentPage == 1) {
                    return;
                }

                // From button 1 the move crosses into the previous group. For example page 6
                // becomes page 5, the group goes from 2 to 1, the buttons are renumbered 1–5, and
                // button 5 is checked.
                if (IsCheckPageBtn1) {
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
                else if (IsCheckPageBtn2) {
                    IsCheckPageBtn1 = true;
                    CurrentPage--;
                }
                else if (IsCheckPageBtn3) {
                    IsCheckPageBtn2 = true;
                    CurrentPage--;
                }
                else if (IsCheckPageBtn4) {
                    IsCheckPageBtn3 = true;
                    CurrentPage--;
                }
                else if (IsCheckPageBtn5) {
                    IsCheckPageBtn4 = true;
                    CurrentPage--;
                }
                break;
            case 3: // [>] Next page
                // The last page is a hard stop, so next never passes LastPage.
                if (CurrentPage == LastPage) {
                    return;
                }

                if (IsCheckPageBtn1) {
                    IsCheckPageBtn2 = true;
                    CurrentPage++;
                }
                else if (IsCheckPageBtn2) {
                    IsCheckPageBtn3 = true;
                    CurrentPage++;
                }
                else if (IsCheckPageBtn3) {
                    IsCheckPageBtn4 = true;
                    CurrentPage++;
                }
                else if (IsCheckPageBtn4) {
                    IsCheckPageBtn5 = true;
                    CurrentPage++;
                }
                else if (IsCheckPageBtn5) {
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
            case 4: // [>>] Last Page
                if (CurrentPage == LastPage) {
                    return;
                }

                CurrentPage = LastPage;
                // The group is LastPage / 5 + 1. For LastPage 12 that is group 3.
                // getPageVisibility sees 12 < 15 and a remainder of 2, so it shows two buttons
                // numbered 12 and 13. The branch below then picks button 2 and renumbers it to 11,
                // 12 with 12 checked. For LastPage 10 the group is 3, all five buttons stay
                // visible, and they are renumbered 6–10.
                mPageBtnGroupCount = (LastPage / 5) + 1;

                if (LastPage > 5) {
                    getPageVisibility();
                }

                if (VISI_PageBtn5 == Visibility.Visible) {
                    IsCheckPageBtn5 = true;
                    NumPageBtn5 = CurrentPage;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn1 = CurrentPage - 4;
                }
                else if (VISI_PageBtn4 == Visibility.Visible) {
                    IsCheckPageBtn4 = true;
                    NumPageBtn4 = CurrentPage;
                    NumPageBtn3 = CurrentPage - 1;
                    NumPageBtn2 = CurrentPage - 2;
                    NumPageBtn1 = CurrentPage - 3;
                }
                else if (VISI_PageBtn3 == Visibility.Visible) {
                    IsCheckPageBtn3 = true;
                    NumPageBtn3 = CurrentPage;
                    NumPageBtn2 = CurrentPage - 1;
                    NumPageBtn1 = CurrentPage - 2;
                }
                else if (VISI_PageBtn2 == Visibility.Visible) {
                    IsCheckPageBtn2 = true;
                    NumPageBtn2 = CurrentPage;
                    NumPageBtn1 = CurrentPage - 1;
                }
                else {
                    IsCheckPageBtn1 = true;
                    NumPageBtn1 = CurrentPage;
                }
                break;
            default:
                return;
        }
        // The total and LastPage from the last search are reused; only rows are fetched.
        mTotalRefresh = false;
        await LoadAlarmLogDataAsync();
    }

    /// <summary>
    /// Negative values are ignored. Any other value is taken as the page without a range check and
    /// loaded without re-counting.
    /// </summary>
    private async void ListPageChange(object param) {
        int newPage = Convert.ToInt32(param);
        if (newPage > -1)
        {
            CurrentPage = newPage;
            mTotalRefresh = false;
            await LoadAlarmLogDataAsync();
        }
    }

    /// <summary>
    /// Calls are serialized through the shared semaphore, which the finally block releases on every
    /// path. Each call counts the matches only when mTotalRefresh is set, then fetches the page at
    /// CurrentPage with the current filters and sort.
    /// </summary>
    private async Task LoadAlarmLogDataAsync()
    {
        // If a load is already running, this call waits and then runs after the current one.
        await _semaphore.WaitAsync();

        try
        {
            // 이전 작업을 취소
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            // Convert.ToDateTime throws on text it cannot parse. That lands in the general catch,
            // which only writes the message to the console, and the list keeps its old rows.
            DateTime startDate = Convert.ToDateTime(StartDate);
            DateTime endDate = Convert.ToDateTime(EndDate);

            if (mTotalRefresh) {
                Total = await selectLogQuery_Postgre.GetAlarmLogDataAsyncCnt(CurrentPage, mListPageRow, recvSearchMacAndName, startDate, endDate, dateNow, type, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                // With no matches the list area is collapsed. The paging controls are still
                // updated below.
                if (Total < 1) {
                    VISI_ListUI = Visibility.Collapsed;
                } else {
                    VISI_ListUI = Visibility.Visible;
                }

                // LastPage is the ceiling of Total / 30. For 95 rows, 95 % 30 = 5, so LastPage = 3
                // + 1 = 4. For 90 rows it is exactly 3, and for 0 rows it is 0.
                if (Total % mListPageRow > 0) {
                    LastPage = Convert.ToInt32(Total / mListPageRow) + 1;
                }
                else {
                    LastPage = Convert.ToInt32(Total / mListPageRow);
                }
                getPageVisibility();
            }

            // The page fetch passes 1 in the argument where the exports pass 0. The result
            // replaces the whole collection, so the binding sees one property change.
            AlarmLogs = await selectLogQuery_Postgre.GetAlarmLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, startDate, endDate, dateNow, 1, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

            // 취소 요청이 있다면 여기서 중지
            if (token.IsCancellationRequested)
            {
                return;
            }
        }
        catch (TaskCanceledException)
        {
            // 작업이 취소된 경우
            return;
        }
        catch (Exception ex)
        {
            // 다른 예외 처리
            Console.WriteLine($"Error: {ex.Message}");
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Parses with the current culture and returns only the date part in yyyy-MM-dd form, dropping
    /// any time. Text that cannot be parsed gives an empty string, which callers treat as invalid.
    /// </summary>
    private string IsValidDateFormatRetStr(string input) {
        if (DateTime.TryParse(input, out DateTime date)) {
            return date.ToString("yyyy-MM-dd");
        }
        else {
            return "";
        }
    }

    public void getPageVisibility() {
        // If LastPage reaches the end of the current group, all five buttons show and keep their
        // numbers. Otherwise the group is the partial last one: LastPage % 5 decides how many
        // buttons show, and they are numbered upward from CurrentPage. For example LastPage 12 in
        // group 3 with CurrentPage 11 shows 11 and 12.
        if (LastPage >= mPageBtnGroupCount * 5) {
            VISI_PageBtn1 = Visibility.Visible;
            VISI_PageBtn2 = Visibility.Visible;
            VISI_PageBtn3 = Visibility.Visible;
            VISI_PageBtn4 = Visibility.Visible;
            VISI_PageBtn5 = Visibility.Visible;
        }
        else {
            if (LastPage % 5 == 1) { // 1 21
                NumPageBtn1 = CurrentPage;
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Collapsed;
                VISI_PageBtn3 = Visibility.Collapsed;
                VISI_PageBtn4 = Visibility.Collapsed;
                VISI_PageBtn5 = Visibility.Collapsed;
            }
            else if (LastPage % 5 == 2) { // 2 22
                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Collapsed;
                VISI_PageBtn4 = Visibility.Collapsed;
                VISI_PageBtn5 = Visibility.Collapsed;
            }
            else if (LastPage % 5 == 3) { // 3 23
                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                NumPageBtn3 = CurrentPage + 2;
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Collapsed;
                VISI_PageBtn5 = Visibility.Collapsed;
            }
            else if (LastPage % 5 == 4) { // 4 24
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
            else { // 0 15 20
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

        // The first/previous/next/last arrows show only when there are at least two pages.
        if (LastPage > 1) {
            VISI_PageMove = Visibility.Visible;
        }
        else {
            VISI_PageMove = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Places currentPage at its slot in its group of five, numbers the other buttons around it,
    /// and checks that slot. Page 14 has remainder 4, giving 11–15 with button 4 checked. Page 15
    /// has remainder 0, which means slot 5, giving 11–15 with button 5 checked.
    /// </summary>
    private void InitializePageButtons(int currentPage) {
        int remainder = currentPage % 5;
        if (remainder == 1) {
            NumPageBtn1 = currentPage;
            NumPageBtn2 = currentPage + 1;
            NumPageBtn3 = currentPage + 2;
            NumPageBtn4 = currentPage + 3;
            NumPageBtn5 = currentPage + 4;
            IsCheckPageBtn1 = true;
        }
        else if (remainder == 2) {
            NumPageBtn1 = currentPage - 1;
            NumPageBtn2 = currentPage;
            NumPageBtn3 = currentPage + 1;
            NumPageBtn4 = currentPage + 2;
            NumPageBtn5 = currentPage + 3;
            IsCheckPageBtn2 = true;
        }
        else if (remainder == 3) {
            NumPageBtn1 = currentPage - 2;
            NumPageBtn2 = currentPage - 1;
            NumPageBtn3 = currentPage;
            NumPageBtn4 = currentPage + 1;
            NumPageBtn5 = currentPage + 2;
            IsCheckPageBtn3 = true;
        }
        else if (remainder == 4) {
            NumPageBtn1 = currentPage - 3;
            NumPageBtn2 = currentPage - 2;
            NumPageBtn3 = currentPage - 1;
            NumPageBtn4 = currentPage;
            NumPageBtn5 = currentPage + 1;
            IsCheckPageBtn4 = true;
        }
        else if (remainder == 0) {
            NumPageBtn1 = currentPage - 4;
            NumPageBtn2 = currentPage - 3;
            NumPageBtn3 = currentPage - 2;
            NumPageBtn4 = currentPage - 1;
            NumPageBtn5 = currentPage;
            IsCheckPageBtn5 = true;
        }
    }

    /// <summary>
    /// Puts paging back to page 1 of group 1 with no sort, and sets mTotalRefresh so the next load
    /// counts again. Button visibility is recomputed only after that count.
    /// </summary>
    private void ListPaginationReset() {
        NumPageBtn1 = 1;
        NumPageBtn2 = 2;
        NumPageBtn3 = 3;
        NumPageBtn4 = 4;
        NumPageBtn5 = 5;
        mPageBtnGroupCount = 1;
        CurrentPage = 1;
        OrderByflagIndex = 0;
        sortQuery = " ";
        IsCheckPageBtn1 = true;
        mTotalRefresh = true;
    }

    /// <summary>
    /// Clears every column's sort flag so that only the column just clicked can be marked
    /// ascending.
    /// </summary>
    private void initSortingFlag() {
        MacOrderByflag = false;
        NameOrderByflag = false;
        TimeOrderByflag = false;
        FlameOrderByflag = false;
        SmokeOrderByflag = false;
        TempOrderByflag = false;
        CodeOrderByflag = false;
    }

    /// <summary>
    /// Alarm types other than 0x01 and 0x02 leave the sensor type at 0. The search text is cleared
    /// before fetching so old text cannot match against the new list. This runs after every site,
    /// building or floor change, with the current selections (any of them may be null).
    /// </summary>
    private async Task initSuggestions() {
        int ff_type = 0;
        switch (type) {
            case 0x01:
                ff_type = 1;
                break;
            case 0x02:
                ff_type = 2;
                break;
        }

        MacAndNameSearch = "";

        Suggestions = await selectQuery_Postgre.GetFireSensorSuggestionsAsync(SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, ff_type);
    }

    internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel) {
        // An xlsx worksheet holds at most 1,048,576 rows, so this cap keeps the export plus its
        // header within one sheet. It uses Total from the last counted search.
        if (Total >= 1000000)
        {
            MessageBoxWindow mbw = new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.");
            mbw.ShowDialog();
            logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            return;
        }
        string date = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        SaveFileDialog saveFileDialog = new SaveFileDialog
        {
            Filter = "Excel 파일 (*.xlsx)|*.xlsx",
            Title = "엑셀 파일 저장",
            FileName = "화재_알람로그_" + date + ".xlsx"
        };

        // Cancelling the file dialog just closes the loading window.
        if (saveFileDialog.ShowDialog() == true) {
            logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
            logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
            // The close button is hidden while the data is fetched. The query passes 0 in the
            // argument where page loads pass 1. The dates come from the date fields as they are
            // now, while the search text and dateNow come from the last search.
            ObservableCollection<AlarmLogDataObject> logData = await selectLogQuery_Postgre.GetAlarmLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

            if (logData == null || logData.Count == 0) {
                MessageBoxWindow mbw = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.");
                mbw.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }
            logSaveLoadingWindowViewModel.LoadingText = "Loading...";
            logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

            string filePath = saveFileDialog.FileName;
            try {
                // true means written, false means the user cancelled during row building, and an
                // exception means failure. Each outcome shows its own dialog, and the loading
                // window is closed afterwards in every case.
                if (await SaveToExcelAsync(logData, filePath, logSaveLoadingWindowViewModel)) {
                    MessageBoxWindow mbw = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.");
                    mbw.ShowDialog();
                }
                else {
                    MessageBoxWindow mbw = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.");
                    mbw.ShowDialog();
                }
            }
            catch (Exception) {
                MessageBoxWindow mbw = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.");
                mbw.ShowDialog();
            }
            logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
        }
        else {
            logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
        }
    }

    private async Task<bool> SaveToExcelAsync(ObservableCollection<AlarmLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel) {
        // The whole workbook is built on a thread-pool thread so the loading window stays
        // responsive. UI-bound values are set only through the dispatcher.
        return await Task.Run(() => {
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("LogData");

            IRow headerRow = sheet.CreateRow(0);
            string[] headers = { "No", "MAC", "Name", "Time", "Flame", "Smoke", "Temper", "Code" };
            for (int i = 0; i < headers.Length; i++) {
                headerRow.CreateCell(i).SetCellValue(headers[i]);
            }

            for (int i = 0; i < logData.Count; i++) {
                // isCancel is checked once per row. Returning here means no file is created,
                // because the stream opens only after the loop.
                if (logSaveLoadingWindowViewModel.isCancel)
                {
                    return false;
                }
                IRow row = sheet.CreateRow(i + 1);
                AlarmLogDataObject log = logData[i];
                // Rows with a blank device name get a fixed placeholder label. This writes into
                // the fetched objects themselves.
                if (string.IsNullOrWhiteSpace(log.device_name)) {
                    log.device_name = "삭제된 감지기";
                }
                row.CreateCell(0).SetCellValue(i + 1);
                // The MAC and the three readings are written as numeric cells by formatting each
                // value and parsing it back as Int64. A value that is not integral throws, and the
                // caller shows the failure dialog.
                row.CreateCell(1).SetCellValue(Convert.ToInt64(log.mac.ToString()));
                row.CreateCell(2).SetCellValue(log.device_name);
                // Takes the first 19 characters of the stored date text, the length of a
                // yyyy-MM-dd HH:mm:ss value. A shorter string throws ArgumentOutOfRangeException
                // and the export fails.
                row.CreateCell(3).SetCellValue(log.insert_date.Substring(0, 19));
                row.CreateCell(4).SetCellValue(Convert.ToInt64(log.flame.ToString()));
                row.CreateCell(5).SetCellValue(Convert.ToInt64(log.smoke.ToString()));
                row.CreateCell(6).SetCellValue(Convert.ToInt64(log.temper.ToString()));
                row.CreateCell(7).SetCellValue(log.str_code);

                // Row 3 of 8 gives 300 / 8 = 37.5, which truncates to 37. The last row always
                // gives 100.
                int percent = (int)((i + 1) * 100.0 / logData.Count);
                // Dispatcher.Invoke blocks the worker until the UI thread has applied the value,
                // so progress updates happen in row order.
                Application.Current.Dispatcher.Invoke(() => {
                    logSaveLoadingWindowViewModel.ProgressValue = percent;
                });
            }

            // NPOI widths are in 1/256 of a character, so 20 * 100 = 2000 is about 7.8 characters.
            // The name column gets four times that.
            sheet.SetColumnWidth(0, 20 * 100);
            sheet.SetColumnWidth(1, 20 * 200);
            sheet.SetColumnWidth(2, 20 * 400);
            sheet.SetColumnWidth(3, 20 * 300);
            sheet.SetColumnWidth(4, 20 * 100);
            sheet.SetColumnWidth(5, 20 * 100);
            sheet.SetColumnWidth(6, 20 * 100);
            sheet.SetColumnWidth(7, 20 * 300);

            // The close button is hidden again for the file write. Cancellation is not checked
            // after the row loop.
            Application.Current.Dispatcher.Invoke(() => {
                logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
            });
            // FileMode.Create replaces an existing file at the chosen path.
            using (System.IO.FileStream stream = new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write)) {
                workbook.Write(stream);
            }
            workbook.Close();
            return true;
        });
    }

    /// <summary>
    /// Same flow as the Excel export, but with no row cap: CSV output has no sheet row limit.
    /// </summary>
    internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel) {
        string date = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        SaveFileDialog saveFileDialog = new SaveFileDialog
        {
            Filter = "CSV 파일 (*.csv)|*.csv",
            Title = "CSV 파일 저장",
            FileName = "화재_알람로그_" + date + ".csv"
        };

        if (saveFileDialog.ShowDialog() == true) {
            logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
            logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
            ObservableCollection<AlarmLogDataObject> logData = new ObservableCollection<AlarmLogDataObject>();
            // The empty collection is replaced at once by the query result. The query arguments
            // match the Excel export.
            logData = await selectLogQuery_Postgre.GetAlarmLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

            if (logData == null || logData.Count == 0) {
                MessageBoxWindow mbw = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.");
                mbw.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }
            logSaveLoadingWindowViewModel.LoadingText = "Loading...";
            logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

            string filePath = saveFileDialog.FileName;
            try {
                if (await SaveToCsvAsync(logData, filePath, logSaveLoadingWindowViewModel)) {
                    MessageBoxWindow mbw = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.");
                    mbw.ShowDialog();
                }
                else {
                    MessageBoxWindow mbw = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.");
                    mbw.ShowDialog();
                }
            }
            catch (Exception) {
                MessageBoxWindow mbw = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.");
                mbw.ShowDialog();
            }
            logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
        }
        else {
            logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
        }
    }

    private async Task<bool> SaveToCsvAsync(ObservableCollection<AlarmLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel) {
        // All text is built in memory and written with one call at the end. A cancel returns
        // before anything is written.
        return await Task.Run(() => {
            StringBuilder csvContent = new StringBuilder();
            csvContent.AppendLine("No,Mac,Name,Time,Flame,Smoke,Temper,Code");

            for (int i = 0; i < logData.Count; i++) {
                if (logSaveLoadingWindowViewModel.isCancel) {
                    return false;
                }
                AlarmLogDataObject log = logData[i];
                if (string.IsNullOrWhiteSpace(log.device_name)) {
                    log.device_name = "삭제된 감지기";
                }
                // Only the name and the code go through CsvText.Field. The MAC, date and readings
                // are written as they format. The date uses the same 19-character cut as the Excel
                // path.
                csvContent.AppendLine($"{i + 1},{log.mac},{CsvText.Field(log.device_name)},{log.insert_date.Substring(0, 19)},{log.flame},{log.smoke},{log.temper},{CsvText.Field(log.str_code)}");
                int percent = (int)((i + 1) * 100.0 / logData.Count);
                Application.Current.Dispatcher.Invoke(() => {
                    logSaveLoadingWindowViewModel.ProgressValue = percent;
                });
            }
            Application.Current.Dispatcher.Invoke(() => {
                logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
            });
            // File.WriteAllText with Encoding.UTF8 writes a UTF-8 byte order mark first and
            // replaces an existing file.
            System.IO.File.WriteAllText(filePath, csvContent.ToString(), Encoding.UTF8);
            return true;
        });
    }
}
