/*
 * Backs a WPF page that lists log rows for devices. It offers cascading site, building and floor
 * filters, a date range, a MAC-or-name search, sortable columns, five-button paging, and Excel or
 * CSV export. Changing a filter goes through property setters that reload the next level and the
 * search suggestions. Searches, sorts and page moves end in a row query, with
 * LoadNormalLogDataAsync counting rows first when mTotalRefresh is set. Paging state is spread
 * over CurrentPage, LastPage, mPageBtnGroupCount and the NumPageBtn, IsCheckPageBtn and
 * VISI_PageBtn properties, and each handler rewrites them in a fixed order. Export opens a loading
 * window given this view model, and the internal save methods fetch rows and build the file on a
 * worker thread while reporting progress.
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
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels.Pages
{
    public class LSNNormalLogPageViewModel : NotifyPropertyChanged
    {
        private int _type = 2;
        public int type
        {
            get => _type;
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged(nameof(type));
                }
            }
        }

        /// <summary>
        /// One page of log rows. Every query replaces the whole collection rather than editing it
        /// in place, so bindings get a new collection and a NormalLogs change notification each
        /// time.
        /// </summary>
        private ObservableCollection<LSNLogDataObject> _NormalLogs = new();
        public ObservableCollection<LSNLogDataObject> NormalLogs
        {
            get => _NormalLogs;
            set
            {
                _NormalLogs = value;
                OnPropertyChanged(nameof(NormalLogs));
            }
        }

        /// <summary>
        /// Device suggestions for the MAC/name box. initSuggestions refetches them whenever the
        /// site, building or floor changes, and Search_Click uses them to turn a chosen
        /// suggestion's text back into a MAC.
        /// </summary>
        private ObservableCollection<DeviceListDataObject> _Suggestions = new();
        public ObservableCollection<DeviceListDataObject> Suggestions
        {
            get => _Suggestions;
            set
            {
                _Suggestions = value;
                OnPropertyChanged(nameof(Suggestions));
            }
        }

        /// <summary>
        /// Dates are kept as text in yyyy-MM-dd form and start as today. Searches and exports
        /// normalize them through IsValidDateFormatRetStr and parse them again with
        /// Convert.ToDateTime, so any text put here must be parsable under the current culture.
        /// </summary>
        private string _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        public string StartDate
        {
            get => _StartDate;
            set
            {
                if (_StartDate != value)
                {
                    _StartDate = value;
                    OnPropertyChanged(nameof(StartDate));
                }
            }
        }

        private string _EndDate = DateTime.Now.ToString("yyyy-MM-dd");
        public string EndDate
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

        /// <summary>
        /// Bound text of the search box. Search_Click copies it into recvSearchMacAndName, so
        /// editing the box afterwards does not change what paging, sorting or export queries filter
        /// on.
        /// </summary>
        private string _MacAndNameSearch = "";
        public string MacAndNameSearch
        {
            get => _MacAndNameSearch;
            set
            {
                if (_MacAndNameSearch != value)
                {
                    _MacAndNameSearch = value;
                    OnPropertyChanged(nameof(MacAndNameSearch));
                }
            }
        }

        /// <summary>
        /// Passed unchanged to the count query, the row queries and both exports.
        /// </summary>
        private bool _AlarmYN;
        public bool AlarmYN
        {
            get => _AlarmYN;
            set
            {
                if (_AlarmYN != value)
                {
                    _AlarmYN = value;
                    OnPropertyChanged(nameof(AlarmYN));
                }
            }
        }

        /// <summary>
        /// Row count from the last counting load. It drives LastPage, the list visibility and the
        /// Excel size limit, and it keeps its old value when a page move or sort reloads rows
        /// without recounting.
        /// </summary>
        private long _Total = 0;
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

        /// <summary>
        /// Visible only when LastPage is above 1, as set at the end of getPageVisibility.
        /// </summary>
        private Visibility _VISI_PageMove = Visibility.Collapsed;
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

        /// <summary>
        /// Five page buttons. VISI_PageBtn hides buttons past the last page, NumPageBtn gives the
        /// page each button shows, and IsCheckPageBtn marks the current one. Button k of block g
        /// normally shows page 5(g-1)+k; for example, block 3 shows pages 11 to 15.
        /// </summary>
        private Visibility _visi_PageBtn1 = Visibility.Visible;
        public Visibility VISI_PageBtn1 { get => _visi_PageBtn1; set { _visi_PageBtn1 = value; OnPropertyChanged(nameof(VISI_PageBtn1)); } }
        private Visibility _visi_PageBtn2;
        public Visibility VISI_PageBtn2 { get => _visi_PageBtn2; set { _visi_PageBtn2 = value; OnPropertyChanged(nameof(VISI_PageBtn2)); } }
        private Visibility _visi_PageBtn3;
        public Visibility VISI_PageBtn3 { get => _visi_PageBtn3; set { _visi_PageBtn3 = value; OnPropertyChanged(nameof(VISI_PageBtn3)); } }
        private Visibility _visi_PageBtn4;
        public Visibility VISI_PageBtn4 { get => _visi_PageBtn4; set { _visi_PageBtn4 = value; OnPropertyChanged(nameof(VISI_PageBtn4)); } }
        private Visibility _visi_PageBtn5;
        public Visibility VISI_PageBtn5 { get => _visi_PageBtn5; set { _visi_PageBtn5 = value; OnPropertyChanged(nameof(VISI_PageBtn5)); } }

        /// <summary>
        /// Made visible once a count returns at least one row, and collapsed again for an empty
        /// result.
        /// </summary>
        private Visibility _visi_ListUI = Visibility.Collapsed;
        public Visibility VISI_ListUI { get => _visi_ListUI; set { _visi_ListUI = value; OnPropertyChanged(nameof(VISI_ListUI)); } }
        /// <summary>
        /// Handlers set only the flag of the newly current button and do not clear the others
        /// themselves. PageMove_Click reads the flags in order 1 to 5 and acts on the first one
        /// that is true.
        /// </summary>
        private bool _isCheckPageBtn1 = true;
        public bool IsCheckPageBtn1 { get => _isCheckPageBtn1; set { _isCheckPageBtn1 = value; OnPropertyChanged(nameof(IsCheckPageBtn1)); } }
        private bool _isCheckPageBtn2 = false;
        public bool IsCheckPageBtn2 { get => _isCheckPageBtn2; set { _isCheckPageBtn2 = value; OnPropertyChanged(nameof(IsCheckPageBtn2)); } }
        private bool _isCheckPageBtn3 = false;
        public bool IsCheckPageBtn3 { get => _isCheckPageBtn3; set { _isCheckPageBtn3 = value; OnPropertyChanged(nameof(IsCheckPageBtn3)); } }
        private bool _isCheckPageBtn4 = false;
        public bool IsCheckPageBtn4 { get => _isCheckPageBtn4; set { _isCheckPageBtn4 = value; OnPropertyChanged(nameof(IsCheckPageBtn4)); } }
        private bool _isCheckPageBtn5 = false;
        public bool IsCheckPageBtn5 { get => _isCheckPageBtn5; set { _isCheckPageBtn5 = value; OnPropertyChanged(nameof(IsCheckPageBtn5)); } }
        private int _numPageBtn1 = 1;
        public int NumPageBtn1 { get => _numPageBtn1; set { _numPageBtn1 = value; OnPropertyChanged(nameof(NumPageBtn1)); } }
        private int _numPageBtn2 = 2;
        public int NumPageBtn2 { get => _numPageBtn2; set { _numPageBtn2 = value; OnPropertyChanged(nameof(NumPageBtn2)); } }
        private int _numPageBtn3 = 3;
        public int NumPageBtn3 { get => _numPageBtn3; set { _numPageBtn3 = value; OnPropertyChanged(nameof(NumPageBtn3)); } }
        private int _numPageBtn4 = 4;
        public int NumPageBtn4 { get => _numPageBtn4; set { _numPageBtn4 = value; OnPropertyChanged(nameof(NumPageBtn4)); } }
        private int _numPageBtn5 = 5;
        public int NumPageBtn5 { get => _numPageBtn5; set { _numPageBtn5 = value; OnPropertyChanged(nameof(NumPageBtn5)); } }
        /// <summary>
        /// CurrentPage is 1-based and is the page index passed to every row query. LastPage is the
        /// number of pages, and it is 0 when Total is 0.
        /// </summary>
        private int _currentPage = 1;
        public int CurrentPage { get => _currentPage; set { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); } }
        private int _lastPage;
        public int LastPage { get => _lastPage; set { _lastPage = value; OnPropertyChanged(nameof(LastPage)); } }

        /// <summary>
        /// Site choices: every site for level 1 users, otherwise only the user's own site.
        /// </summary>
        private ObservableCollection<SiteDataObject> _siteCategories;
        public ObservableCollection<SiteDataObject> SiteCategories
        {
            get => _siteCategories;
            set
            {
                _siteCategories = value;
                OnPropertyChanged(nameof(SiteCategories));
            }
        }
        /// <summary>
        /// A change fires CmdSiteSearchChanged, which clears building and floor and reloads
        /// buildings and suggestions. The handler is async void, so the setter returns before those
        /// loads finish.
        /// </summary>
        private SiteDataObject _selectedSiteSearch;
        public SiteDataObject SelectedSiteSearch
        {
            get { return _selectedSiteSearch; }
            set
            {
                if (_selectedSiteSearch != value)
                {
                    _selectedSiteSearch = value;
                    OnPropertyChanged(nameof(SelectedSiteSearch));
                    CmdSiteSearchChanged();
                }
            }
        }

        private ObservableCollection<BuildingDataObject> _buildingCategories;
        public ObservableCollection<BuildingDataObject> BuildingCategories
        {
            get => _buildingCategories;
            set
            {
                _buildingCategories = value;
                OnPropertyChanged(nameof(BuildingCategories));
            }
        }
        /// <summary>
        /// Setting a building fires CmdBuildingSearchChanged, which clears the floor and loads that
        /// building's floors. Setting null still runs the handler, which then does nothing.
        /// </summary>
        private BuildingDataObject _selectedBuildingSearch;
        public BuildingDataObject SelectedBuildingSearch
        {
            get { return _selectedBuildingSearch; }
            set
            {
                if (_selectedBuildingSearch != value)
                {
                    _selectedBuildingSearch = value;
                    OnPropertyChanged(nameof(SelectedBuildingSearch));
                    CmdBuildingSearchChanged();
                }
            }
        }

        /// <summary>
        /// Enabled when a site is picked. searchReset disables it only for level 1 users, the only
        /// level whose site is cleared.
        /// </summary>
        private bool _enableBuildingSearch;
        public bool EnableBuildingSearch
        {
            get => _enableBuildingSearch;
            set
            {
                _enableBuildingSearch = value;
                OnPropertyChanged(nameof(EnableBuildingSearch));
            }
        }

        private ObservableCollection<FloorDataObject> _floorCategories;
        public ObservableCollection<FloorDataObject> FloorCategories
        {
            get => _floorCategories;
            set
            {
                _floorCategories = value;
                OnPropertyChanged(nameof(FloorCategories));
            }
        }
        /// <summary>
        /// Any change, including a change to null, refetches the suggestions through
        /// CmdFloorSearchChanged.
        /// </summary>
        private FloorDataObject _selectedFloorSearch;
        public FloorDataObject SelectedFloorSearch
        {
            get { return _selectedFloorSearch; }
            set
            {
                if (_selectedFloorSearch != value)
                {
                    _selectedFloorSearch = value;
                    OnPropertyChanged(nameof(SelectedFloorSearch));
                    CmdFloorSearchChanged();
                }
            }
        }

        /// <summary>
        /// Turned on when a building is picked. Turned off when the site changes and no building is
        /// left, and on reset for levels 1 and 2.
        /// </summary>
        private bool _enableFloorSearch;
        public bool EnableFloorSearch
        {
            get => _enableFloorSearch;
            set
            {
                _enableFloorSearch = value;
                OnPropertyChanged(nameof(EnableFloorSearch));
            }
        }

        /// <summary>
        /// Bound commands. Each forwards to a handler below, and numeric parameters are read with
        /// Convert.ToInt32, so a non-numeric parameter throws inside the handler.
        /// </summary>
        public ICommand PageLoadedCommand { get; }
        public ICommand NavigationPageCommand { get; set; }
        public ICommand Save_Click_Command { get; set; }
        public ICommand Search_Click_Command { get; set; }
        public ICommand ColumnHeader_Click_Command { get; set; }
        public ICommand PageMove_Click_Command { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand SearchResetCommand { get; }

        /// <summary>
        /// Query helpers for the site, building, floor and suggestion lists and for the log rows
        /// and counts.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();

        NormalLogPage_LSN _normalLogPage;
        MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Rows per page. It is both the page size sent to the queries and the divisor used for
        /// LastPage.
        /// </summary>
        private int mListPageRow = 30;
        /// <summary>
        /// Which block of five pages the buttons show, starting at 1. Block g covers pages 5g-4 to
        /// 5g, and page moves step it by one when they cross a block edge.
        /// </summary>
        public int mPageBtnGroupCount = 1;
        /// <summary>
        /// When true, the next LoadNormalLogDataAsync recounts Total and LastPage before fetching
        /// rows. Page moves set it false, and only ListPaginationReset sets it back to true.
        /// </summary>
        public bool mTotalRefresh = true;
        /// <summary>
        /// Search text captured at the last Search_Click, with a matched suggestion replaced by its
        /// MAC. Every page, sort and export query uses this value rather than the live box text.
        /// </summary>
        private string recvSearchMacAndName = "";
        /// <summary>
        /// searchNormalLog sets this to the current timestamp when the end date is today and to an
        /// empty string otherwise. The value is then passed as-is to each query.
        /// </summary>
        private string dateNow = "";
        /// <summary>
        /// Sort fragment from the last header click. It becomes a single space after a pagination
        /// reset.
        /// </summary>
        private string sortQuery = "";
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Each load cancels this source and replaces it. The token is checked once, after the row
        /// query returns.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// One flag per column. True means that column was last sorted ascending, so its next click
        /// sorts descending. Every header click clears all flags first, so clicking a different
        /// column always starts ascending.
        /// </summary>
        private bool MacOrderByflag { get; set; }
        private bool NameOrderByflag { get; set; }
        private bool TypeOrderByflag { get; set; }
        private bool TimeOrderByflag { get; set; }
        private bool SmokeOrderByflag { get; set; }
        private bool TempOrderByflag { get; set; }
        private bool BatOrderByflag { get; set; }
        private bool RssiOrderByflag { get; set; }
        private bool StatusOrderByflag { get; set; }
        private bool GatewayOrderByflag { get; set; }


        /// <summary>
        /// Wires each command to its handler. It keeps the main window view model, whose user
        /// record sets the filter level and whose frame is used for navigation.
        /// </summary>
        public LSNNormalLogPageViewModel(MainWindowViewModel mainWindowViewModel, NormalLogPage_LSN normalLogPage)
        {
            this.PageLoadedCommand = new RelayCommand(this.CmdPageLoaded);
            this.NavigationPageCommand = new RelayCommand<object>(this.CmdNavigateCommand);
            this.Save_Click_Command = new RelayCommand(this.Save_Click);
            this.Search_Click_Command = new RelayCommand<string>((string param) => this.Search_Click(param));
            this.ColumnHeader_Click_Command = new RelayCommand<string>((string param) => ColumnHeader_Click(param));
            this.PageMove_Click_Command = new RelayCommand<string>((string param) => PageMove_Click(param));
            this.ListPageChangeCommand = new RelayCommand<object>((object param) => ListPageChange(param));
            this.SearchResetCommand = new RelayCommand(this.CmdSearchReset);
            _normalLogPage = normalLogPage;
            _mainWindowViewModel = mainWindowViewModel;
        }

        /// <summary>
        /// Fills the site list according to the user's level. Level 1 gets every site from the
        /// database with nothing preselected. Every other level gets only its own site, which is
        /// selected at once and so starts the building load through the SelectedSiteSearch setter.
        /// </summary>
        private async Task GetSiteInfo()
        {
            SiteCategories = new ObservableCollection<SiteDataObject>();

            if (_mainWindowViewModel.user.level == 1)
            {
                var getList = await selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(
                    getList.Select(x => new SiteDataObject(x.id) { name = x.name }).ToList()
                );
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                SelectedSiteSearch = SiteCategories[0];
            }
            else
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                SelectedSiteSearch = SiteCategories[0];
            }
        }

        /// <summary>
        /// Does nothing when no site is selected. Levels 1 and 2 load the site's buildings and
        /// leave the choice to the user. Higher levels get only the user's own building,
        /// preselected, which starts its floor load.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSiteSearch != null)
            {
                // This empty list is what bindings see while the building query runs.
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    var getList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                          getList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }).ToList()
                      );
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    var getList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                          getList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }).ToList()
                      );
                }
                else
                {
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                    SelectedBuildingSearch = BuildingCategories[0];
                }
            }
        }
        /// <summary>
        /// Loads floors for the selected building using both its id and its site id. With no
        /// building selected, the current floor list is left as it was.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                var getList = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(
                       getList.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }).ToList()
                   );
            }
        }
        /// <summary>
        /// Runs on every site change. With a site set, it clears building and floor, enables the
        /// building box, and loads buildings and then suggestions in that order. For level 3 and
        /// up, GetBuildingInfo selects a building, so the floor box stays enabled; for other levels
        /// no building is left and the floor box is disabled.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            if (SelectedSiteSearch != null)
            {
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;
                await GetBuildingInfo();
                await initSuggestions();
            }
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }
        /// <summary>
        /// Runs on every building change. With a building set, it clears the floor, enables the
        /// floor box, and loads floors before suggestions, so the suggestion query sees the cleared
        /// floor.
        /// </summary>
        private async void CmdBuildingSearchChanged()
        {
            if (SelectedBuildingSearch != null)
            {
                SelectedFloorSearch = null;
                EnableFloorSearch = true;
                await GetFloorInfo();
                await initSuggestions();
            }
        }
        /// <summary>
        /// Only the suggestion list depends on the floor, so this just reloads it.
        /// </summary>
        private async void CmdFloorSearchChanged()
        {
            await initSuggestions();
            await Task.CompletedTask;
        }

        // 페이지 최초 로딩
        private async void CmdPageLoaded()
        {
            // Sites load first because levels 2 and up preselect a site, which the suggestions and
            // the reset depend on. initSuggestions is started without awaiting, so searchReset
            // runs while the suggestion query is still out. No log rows are fetched here.
            await GetSiteInfo();
            initSuggestions();
            searchReset();
        }

        // 네비게이션 로딩
        private void CmdNavigateCommand(object para)
        {
            // Parameter 0 returns the frame to the log history page; any other number does
            // nothing.
            if (Convert.ToInt32(para) == 0) _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
        }

        // 로그 저장 클릭
        private void Save_Click()
        {
            // Dates are normalized and checked here only. The export itself happens in
            // ShowSaveFileDialog_Excel or ShowSaveFileDialog_CSV, which receive the loading
            // window's view model built around this one.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                messageBox.ShowDialog();
                return;
            }
            // ShowDialog blocks until the loading window closes. The save methods close that
            // window on every path they take.
            LogSaveLoadingWindow logSaveLoadingWindow = new LogSaveLoadingWindow();
            LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, logSaveLoadingWindow);
            logSaveLoadingWindow.DataContext = logSaveLoadingWindowViewModel;
            logSaveLoadingWindow.ShowDialog();
        }

        // 검색 클릭
        private async void Search_Click(string param)
        {
            // The box text is copied first so later edits don't change what paging uses. If the
            // text exactly matches a suggestion's display text, the search uses that device's MAC
            // instead; any other text is searched as typed.
            recvSearchMacAndName = MacAndNameSearch;
            var device = Suggestions.FirstOrDefault(d => d.SuggestionDevice == recvSearchMacAndName);
            if (device != null)
            {
                recvSearchMacAndName = device.DeviceMac.ToString();
            }
            // 0 is a normal search from the page. 1 refreshes the current page without recounting,
            // keeps the page in range and rebuilds the buttons around it.
            int check = Convert.ToInt32(param);
            switch (check)
            {
                case 0:
                    searchNormalLog();
                    break;
                case 1: // 메인 -> 로그 
                    // Pulls CurrentPage back into the range 1 to LastPage. The two checks exclude
                    // each other, so at most one applies per call.
                    if (CurrentPage > LastPage) CurrentPage = LastPage;
                    else if (CurrentPage <= 0) CurrentPage = 1;
                    if (!DateTime.TryParse(StartDate, out DateTime convertStartDate) || !DateTime.TryParse(EndDate, out DateTime convertEndDate)) return;
                    // Rows are refetched only when the list already has rows, so an empty list
                    // stays empty.
                    if (NormalLogs.Count() > 0)
                    {
                        NormalLogs = await selectLogQuery_Postgre.GetLSNLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, convertStartDate, convertEndDate, dateNow, 1, AlarmYN, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                    }
                    // Computes the block number from the page. Page 10 gives 10/5 = 2, and page 11
                    // gives 11/5 + 1 = 3.
                    if (CurrentPage % 5 == 0) mPageBtnGroupCount = CurrentPage / 5;
                    else mPageBtnGroupCount = (CurrentPage / 5) + 1;
                    // getPageVisibility numbers the buttons starting from CurrentPage, then
                    // InitializePageButtons renumbers them to the block edges. For page 7, the
                    // buttons end up showing 6 to 10 with the second one checked.
                    getPageVisibility();
                    InitializePageButtons(CurrentPage);
                    break;
            }
        }

        private async void CmdSearchReset()
        {
            // Clears the filters by level and resets the dates, then runs a fresh search with
            // pagination reset and a recount.
            searchReset();
            searchNormalLog();
        }

        private void searchReset()
        {
            // Each level keeps the filters fixed for it. Level 1 clears site, building and floor;
            // level 2 keeps its site; level 3 keeps site and building; above level 3 nothing is
            // cleared. Floor is cleared before building, and building before site, so each
            // setter's handler sees the lower levels already empty.
            if (_mainWindowViewModel.user.level <= 3) SelectedFloorSearch = null;
            if (_mainWindowViewModel.user.level <= 2)
            {
                EnableFloorSearch = false;
                SelectedBuildingSearch = null;
            }
            if (_mainWindowViewModel.user.level <= 1)
            {
                EnableBuildingSearch = false;
                SelectedSiteSearch = null;
            }

            // Resets the dates to today. This does not search by itself; CmdSearchReset calls
            // searchNormalLog afterwards.
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            MacAndNameSearch = "";
            recvSearchMacAndName = "";
        }

        private async void searchNormalLog()
        {
            // Same normalization as Save_Click. An unparsable date becomes empty and stops the
            // search with an error dialog.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.", "");
                messageBox.ShowDialog();
                return;
            }
            // The end date parses to midnight, so today's date passes this check and any later day
            // is refused.
            DateTime convertEndDate = Convert.ToDateTime(EndDate);
            if (convertEndDate > DateTime.Now)
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.", "");
                messageBox.ShowDialog();
                return;
            }
            // Compares the normalized text with today's yyyy-MM-dd string.
            if (EndDate == DateTime.Now.ToString("yyyy-MM-dd")) dateNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            else dateNow = "";
            // The reset must come before the load. It sets page 1, clears the sort and sets
            // mTotalRefresh, so the load recounts Total and LastPage for the new filters.
            ListPaginationReset();
            await LoadNormalLogDataAsync();
        }


        private async void ColumnHeader_Click(string param)
        {
            // Header numbers 1 to 10 map to columns. If either date does not parse, the whole
            // click is skipped, including the sort change.
            int order = Convert.ToInt32(param);
            if (!DateTime.TryParse(StartDate, out DateTime convertStartDate) || !DateTime.TryParse(EndDate, out DateTime convertEndDate)) return;
            switch (order)
            {
                case 1: // 목록 헤더 MAC 클릭
                    // Every column follows the same pattern. The first click clears all flags,
                    // marks this column and sorts ascending. A second click clears the flags and
                    // sorts descending, so a third click starts ascending again.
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
                case 2: // 목록 헤더 Name 클릭
                    if (NameOrderByflag == false)
                    {
                        initSortingFlag();
                        NameOrderByflag = true;
                        sortQuery = " B.name asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " B.name desc, ";
                    }
                    break;
                case 3: // 목록 헤더 Type 클릭
                    if (TypeOrderByflag == false)
                    {
                        initSortingFlag();
                        TypeOrderByflag = true;
                        sortQuery = " B.type asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " B.type desc, ";
                    }
                    break;
                case 4: // 목록 헤더 Time 클릭
                    if (TimeOrderByflag == false)
                    {
                        initSortingFlag();
                        TimeOrderByflag = true;
                        sortQuery = " recv_date asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " recv_date desc, ";
                    }
                    break;
                case 5: // 목록 헤더 Smoke 클릭
                    if (SmokeOrderByflag == false)
                    {
                        initSortingFlag();
                        SmokeOrderByflag = true;
                        sortQuery = " smoke asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " smoke desc, ";
                    }
                    break;
                case 6: // 목록 헤더 Temp 클릭
                    if (TempOrderByflag == false)
                    {
                        initSortingFlag();
                        TempOrderByflag = true;
                        sortQuery = " temper asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " temper desc, ";
                    }
                    break;
                case 7: // 목록 헤더 Bat 클릭
                    if (BatOrderByflag == false)
                    {
                        initSortingFlag();
                        BatOrderByflag = true;
                        sortQuery = " bat asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " bat desc, ";
                    }
                    break;
                case 8: // 목록 헤더 RSSI 클릭
                    if (RssiOrderByflag == false)
                    {
                        initSortingFlag();
                        RssiOrderByflag = true;
                        sortQuery = " rssi asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " rssi desc, ";
                    }
                    break;
                case 9: // 목록 헤더 Status 클릭
                    if (StatusOrderByflag == false)
                    {
                        initSortingFlag();
                        StatusOrderByflag = true;
                        sortQuery = " status asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " status desc, ";
                    }
                    break;
                case 10: // 목록 헤더 Gateway 클릭
                    if (GatewayOrderByflag == false)
                    {
                        initSortingFlag();
                        GatewayOrderByflag = true;
                        sortQuery = " gwmac asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " gwmac desc, ";
                    }
                    break;
            }
            // Sorting keeps CurrentPage and does not recount. With an empty list, sortQuery
            // changes but nothing is fetched. Page moves keep the new sort, and a new search
            // clears it in ListPaginationReset. Header numbers outside 1 to 10 leave sortQuery as
            // it was but still refetch.
            if (NormalLogs.Count() > 0)
            {
                NormalLogs = await selectLogQuery_Postgre.GetLSNLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, convertStartDate, convertEndDate, dateNow, 1, AlarmYN, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
            }
        }

        private async void PageMove_Click(string param)
        {
            // 1 is first, 2 previous, 3 next and 4 last; any other value returns without loading.
            int ArrowCommand = Convert.ToInt32(param);
            if (ArrowCommand == 1)
            {// 처음으로 눌렀을때
                if (CurrentPage == 1) return;

                // Jumps to block 1 and numbers the buttons 1 to 5. The numbering is done after
                // getPageVisibility, so these numbers override the ones it sets.
                CurrentPage = 1;
                mPageBtnGroupCount = 1;
                getPageVisibility();
                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                NumPageBtn3 = CurrentPage + 2;
                NumPageBtn4 = CurrentPage + 3;
                NumPageBtn5 = CurrentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if (ArrowCommand == 2)
            {// < 이전을 눌렀을때
                if (CurrentPage == 1) return;
                // Going back from the first button crosses a block edge. For example, page 6
                // becomes 5, block 2 becomes 1, and the buttons show 1 to 5 with the fifth
                // checked. From any other button, only the checked button and the page move back
                // by one.
                if (IsCheckPageBtn1)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage = CurrentPage - 1;
                    mPageBtnGroupCount--;
                    getPageVisibility();
                    NumPageBtn5 = CurrentPage;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn1 = CurrentPage - 4;
                }
                else if (IsCheckPageBtn2)
                {
                    IsCheckPageBtn1 = true;
                    CurrentPage = CurrentPage - 1;
                }
                else if (IsCheckPageBtn3)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage = CurrentPage - 1;
                }
                else if (IsCheckPageBtn4)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage = CurrentPage - 1;
                }
                else if (IsCheckPageBtn5)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage = CurrentPage - 1;
                }
            }
            else if (ArrowCommand == 3)
            {// > 다음을 눌렀을때
                if (CurrentPage == LastPage) return;
                // Within a block, Next only moves the check one button to the right and advances
                // the page; the button numbers stay the same.
                if (IsCheckPageBtn1)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn2)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn3)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn4)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn5)
                {
                    // Going forward from the fifth button crosses a block edge. Page 5 becomes 6,
                    // block 1 becomes 2, and the buttons renumber 6 to 10. getPageVisibility hides
                    // buttons past LastPage first, so with LastPage 7 only buttons 1 and 2 stay
                    // visible.
                    IsCheckPageBtn1 = true;
                    CurrentPage = CurrentPage + 1;
                    mPageBtnGroupCount++;
                    getPageVisibility();
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;

                }
            }
            else if (ArrowCommand == 4)
            {// 마지막으로 눌렀을때
                // Jumps to block LastPage/5 + 1 and recomputes visibility only when there are more
                // than five pages. The rightmost visible button gets the last page and the others
                // count down from it. For LastPage 12: block 3, and 12 % 5 = 2 leaves two buttons
                // showing 11 and 12 with the second checked. For LastPage 10: block 3, all five
                // buttons show 6 to 10.
                if (CurrentPage == LastPage) return;
                CurrentPage = LastPage;
                mPageBtnGroupCount = (LastPage / 5) + 1;
                if (LastPage > 5) getPageVisibility();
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
            else { return; }

            // Every branch that reaches here changed CurrentPage, so only the rows are refetched,
            // without a recount.
            mTotalRefresh = false;
            await LoadNormalLogDataAsync();
        }

        private async void ListPageChange(object param)
        {
            // Takes a button's page number; values below 0 are ignored. The block and button
            // numbers are left as they are, because the clicked button already belongs to the
            // shown block.
            int chgPageNum = Convert.ToInt32(param);
            if (chgPageNum > -1)
            {
                CurrentPage = chgPageNum;
                mTotalRefresh = false;
                await LoadNormalLogDataAsync();
            }
        }

        /// <summary>
        /// The count and the row fetch both use the current filters, the dates, the captured search
        /// text and AlarmYN; only the row fetch also gets sortQuery. Errors are caught here: a
        /// parse or query failure is written to the console, and the list keeps its old rows.
        /// </summary>
        private async Task LoadNormalLogDataAsync()
        {
            // WaitAsync queues. If a load is already running, this call waits and runs afterwards,
            // so the latest request is applied last. The semaphore is static, so one
            // load at a time is allowed across every instance of this view model.
            await _semaphore.WaitAsync();
            try
            {
                // Cancelling the shared source and replacing it gives this load its own token,
                // which a later load's Cancel would flag.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                var cancellationToken = _cancellationTokenSource.Token;
                DateTime recvSearchStartDate = Convert.ToDateTime(StartDate);
                DateTime recvSearchEndDate = Convert.ToDateTime(EndDate);
                if (mTotalRefresh == true)
                {
                    Total = await selectLogQuery_Postgre.GetLSNLogDataAsyncCnt(CurrentPage, mListPageRow, recvSearchMacAndName, recvSearchStartDate, recvSearchEndDate, dateNow, AlarmYN, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                    if (Total < 1) VISI_ListUI = Visibility.Collapsed;
                    else VISI_ListUI = Visibility.Visible;
                    // Ceiling division. 65 rows at 30 per page gives 65 % 30 = 5, so 65/30 + 1 = 3
                    // pages; 60 rows give exactly 2 pages, and 0 rows give 0.
                    if (Total % mListPageRow > 0) LastPage = Convert.ToInt32(Total / mListPageRow) + 1;
                    else LastPage = Convert.ToInt32(Total / mListPageRow);
                    // Button visibility depends on the new LastPage, so it is recomputed only when
                    // a recount happens.
                    getPageVisibility();
                }
                // The rows are assigned before the cancellation check, so they are shown even when
                // the check returns early.
                NormalLogs = await selectLogQuery_Postgre.GetLSNLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, recvSearchStartDate, recvSearchEndDate, dateNow, 1, AlarmYN, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Accepts any text DateTime.TryParse reads under the current culture and returns it as
        /// yyyy-MM-dd, dropping any time part. Unreadable text returns an empty string, which
        /// callers treat as invalid.
        /// </summary>
        private string IsValidDateFormatRetStr(string input)
        {
            DateTime parsedDate;
            if (DateTime.TryParse(input, out parsedDate)) return parsedDate.ToString("yyyy-MM-dd");
            else return "";
        }

        /// <summary>
        /// Decides how many buttons show. If the last page falls inside the current block, LastPage
        /// % 5 buttons stay visible, numbered from CurrentPage, and a remainder of 0 shows all
        /// five. If the block is full, all five show and their numbers are left alone. Example:
        /// LastPage 7 in block 2 gives 7 &lt; 10 and 7 % 5 = 2, so buttons 1 and 2 show CurrentPage
        /// and CurrentPage + 1. Callers that want other numbers overwrite them afterwards.
        /// </summary>
        public void getPageVisibility()
        {
            if (LastPage < mPageBtnGroupCount * 5)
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
            if (LastPage > 1) VISI_PageMove = Visibility.Visible;
            else VISI_PageMove = Visibility.Collapsed;
        }

        /// <summary>
        /// Numbers the five buttons for the block that contains currentPage and checks that page's
        /// button, without touching visibility. A remainder r of currentPage % 5 puts the page on
        /// button r, or on button 5 when r is 0. Page 13: 13 % 5 = 3, so the buttons show 11 to 15
        /// with the third checked.
        /// </summary>
        private void InitializePageButtons(int currentPage)
        {
            int remainder = currentPage % 5;

            if (remainder == 1)
            {
                NumPageBtn1 = currentPage;
                NumPageBtn2 = currentPage + 1;
                NumPageBtn3 = currentPage + 2;
                NumPageBtn4 = currentPage + 3;
                NumPageBtn5 = currentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if (remainder == 2)
            {
                NumPageBtn1 = currentPage - 1;
                NumPageBtn2 = currentPage;
                NumPageBtn3 = currentPage + 1;
                NumPageBtn4 = currentPage + 2;
                NumPageBtn5 = currentPage + 3;
                IsCheckPageBtn2 = true;
            }
            else if (remainder == 3)
            {
                NumPageBtn1 = currentPage - 2;
                NumPageBtn2 = currentPage - 1;
                NumPageBtn3 = currentPage;
                NumPageBtn4 = currentPage + 1;
                NumPageBtn5 = currentPage + 2;
                IsCheckPageBtn3 = true;
            }
            else if (remainder == 4)
            {
                NumPageBtn1 = currentPage - 3;
                NumPageBtn2 = currentPage - 2;
                NumPageBtn3 = currentPage - 1;
                NumPageBtn4 = currentPage;
                NumPageBtn5 = currentPage + 1;
                IsCheckPageBtn4 = true;
            }
            else if (remainder == 0)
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
        /// Returns paging to page 1 and block 1, sets the sort to a single space and requests a
        /// recount. The sort flags are not cleared here, so a column left marked ascending sorts
        /// descending on its next click.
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
            sortQuery = " ";
            IsCheckPageBtn1 = true;
            mTotalRefresh = true;
        }

        /// <summary>
        /// Called before every sort change, so at most one column flag is set at a time.
        /// </summary>
        private void initSortingFlag()
        {
            MacOrderByflag = false;
            NameOrderByflag = false;
            TypeOrderByflag = false;
            TimeOrderByflag = false;
            SmokeOrderByflag = false;
            TempOrderByflag = false;
            BatOrderByflag = false;
            RssiOrderByflag = false;
            StatusOrderByflag = false;
            GatewayOrderByflag = false;
        }

        /// <summary>
        /// Clears the box text, then loads suggestions for the current site, building and floor.
        /// Any level that is not set is passed as null.
        /// </summary>
        private async Task initSuggestions()
        {
            MacAndNameSearch = "";
            Suggestions = await selectQuery_Postgre.GetFireSensorSuggestionsAsync(SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, 2);
        }

        /// <summary>
        /// Refuses when the last count reached one million rows; a single xlsx sheet holds at most
        /// 1,048,576 rows, including the header. The check uses Total from the last counting load,
        /// not the number of rows fetched next.
        /// </summary>
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            if (Total >= 1000000)
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.", "");
                messageBox.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }
            // The timestamp uses the invariant culture, so the default file name has the same
            // digits under any locale.
            string fileNameTimeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                Title = "엑셀 파일 저장",
                FileName = "화재_일반로그_" + fileNameTimeStamp + ".xlsx"
            };
            // If the dialog is cancelled, the loading window closes without fetching anything.
            if (saveFileDialog.ShowDialog() == true)
            {
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                // The close button is hidden while rows are fetched. It is shown while rows are
                // written, the phase that checks isCancel, and hidden again for the final write.
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                // Uses the same arguments as the on-screen row query, except that 0 is passed
                // where the list calls pass 1.
                ObservableCollection<LSNLogDataObject> getLogData = await selectLogQuery_Postgre.GetLSNLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, AlarmYN, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                if (getLogData == null || getLogData.Count == 0)
                {
                    MessageBoxWindow messageBox = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                    messageBox.ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }
                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                string filePath = saveFileDialog.FileName;
                try
                {
                    // True means the file was written. False means isCancel stopped the row loop
                    // before anything was written. Any exception, such as a non-whole-number value
                    // in a numeric column or a time shorter than 19 characters, lands in the catch
                    // and shows the failure message.
                    if (await SaveToExcelAsync(getLogData, filePath, logSaveLoadingWindowViewModel))
                    {
                        MessageBoxWindow messageBox = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        MessageBoxWindow messageBox = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                        messageBox.ShowDialog();
                    }
                }
                catch
                {
                    MessageBoxWindow messageBox = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "");
                    messageBox.ShowDialog();
                }
                // Every path through this method closes the loading window, which ends its
                // ShowDialog in Save_Click.
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        /// <summary>
        /// Builds the whole workbook in memory on a thread-pool thread. It opens the file only
        /// after the last row, so a cancel writes nothing.
        /// </summary>
        private async Task<bool> SaveToExcelAsync(ObservableCollection<LSNLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                var workbook = new XSSFWorkbook();
                var sheet = workbook.CreateSheet("LogData");

                // The header order must match the cell indexes 0 to 18 written for each row.
                var headerRow = sheet.CreateRow(0);
                string[] headers = { "No", "MAC", "Name", "Type", "Time", "Smoke", "Temper", "Bat", "RSSI", "Status", "Gateway", "모델", "전압상태", "24V", "센서 ADC", "센서 ADC 최대/최소", "전압 ADC", "전압 ADC 최대/최소", "오류상태" };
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
                    // Row 0 is the header, so data item i goes to sheet row i + 1 and its No
                    // column shows i + 1.
                    var row = sheet.CreateRow(i + 1);
                    LSNLogDataObject item = logData[i];
                    // A blank name is replaced with a fixed label on the item itself, so the
                    // collection passed in is changed too.
                    if (string.IsNullOrWhiteSpace(item.device_name)) item.device_name = "삭제된 감지기";
                    row.CreateCell(0).SetCellValue(i + 1);
                    // Numeric columns are stored as numbers by converting the value's text with
                    // Convert.ToInt64, which throws for text that is not a whole number.
                    row.CreateCell(1).SetCellValue(Convert.ToInt64(item.mac.ToString()));
                    row.CreateCell(2).SetCellValue(item.device_name);
                    row.CreateCell(3).SetCellValue(item.type);
                    // Keeps the first 19 characters of recv_date; shorter text throws
                    // ArgumentOutOfRangeException.
                    row.CreateCell(4).SetCellValue(item.recv_date.Substring(0, 19)); // Time Format
                    row.CreateCell(5).SetCellValue(Convert.ToInt64(item.smoke.ToString()));
                    row.CreateCell(6).SetCellValue(Convert.ToInt64(item.temper.ToString()));
                    row.CreateCell(7).SetCellValue(Convert.ToInt64(item.bat.ToString()));
                    row.CreateCell(8).SetCellValue(Convert.ToInt64(item.rssi.ToString()));
                    row.CreateCell(9).SetCellValue(item.str_status);
                    row.CreateCell(10).SetCellValue(Convert.ToInt64(item.gwmac.ToString()));
                    // The fields from here on are written as text through interpolation, so null
                    // values give empty cells. The range columns join the high and low values as
                    // high/low.
                    row.CreateCell(11).SetCellValue($"{item.lsnl_model}");
                    row.CreateCell(12).SetCellValue(item.lsnl_24v_status ?? "");
                    row.CreateCell(13).SetCellValue($"{item.lsnl_24v_value}");
                    row.CreateCell(14).SetCellValue($"{item.lsnl_sen_adc}");
                    row.CreateCell(15).SetCellValue($"{item.lsnl_sen_ran_h}/{item.lsnl_sen_ran_l}");
                    row.CreateCell(16).SetCellValue($"{item.lsnl_24v_adc}");
                    row.CreateCell(17).SetCellValue($"{item.lsnl_24v_ran_h}/{item.lsnl_24v_ran_l}");
                    row.CreateCell(18).SetCellValue($"{item.lsnl_range_over}");
                    // Computed in double so that (i + 1) * 100 cannot overflow int. For example,
                    // row 1 of 3 gives 33.3, which is truncated to 33.
                    int percentage = (int)((i + 1) * 100d / logData.Count);
                    // ProgressValue is shown by the window, so it is set on the UI thread. Invoke
                    // waits for that thread, so each row pauses until the update is taken.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percentage;
                    });
                }
                // Widths are in 1/256ths of a character, so 2000 is about 7.8 characters and 8000
                // about 31.
                sheet.SetColumnWidth(0, 2000);
                sheet.SetColumnWidth(1, 4000);
                sheet.SetColumnWidth(2, 8000);
                sheet.SetColumnWidth(3, 3000);
                sheet.SetColumnWidth(4, 6000);
                sheet.SetColumnWidth(5, 2000);
                sheet.SetColumnWidth(6, 2000);
                sheet.SetColumnWidth(7, 2000);
                sheet.SetColumnWidth(8, 2000);
                sheet.SetColumnWidth(9, 3000);
                sheet.SetColumnWidth(10, 4000);
                sheet.SetColumnWidth(11, 2000);
                sheet.SetColumnWidth(12, 2000);
                sheet.SetColumnWidth(13, 2000);
                sheet.SetColumnWidth(14, 2000);
                sheet.SetColumnWidth(15, 4000);
                sheet.SetColumnWidth(16, 2000);
                sheet.SetColumnWidth(17, 4000);
                sheet.SetColumnWidth(18, 2000);

                // From this point the work no longer checks isCancel, so the close button is
                // hidden.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // FileMode.Create replaces any existing file at the path. The workbook is closed
                // after the stream has been written and disposed.
                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(stream);
                }
                workbook.Close();

                return true;
            });
        }

        /// <summary>
        /// Same flow as the Excel export, without the row limit.
        /// </summary>
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            string fileNameTimeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV 파일 (*.csv)|*.csv",
                Title = "CSV 파일 저장",
                FileName = "화재_일반로그_" + fileNameTimeStamp + ".csv"
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                ObservableCollection<LSNLogDataObject> getLogData = new ObservableCollection<LSNLogDataObject>();
                // The empty collection is replaced by the query result. A null or empty result
                // ends with an error dialog.
                getLogData = await selectLogQuery_Postgre.GetLSNLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, AlarmYN, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                if (getLogData == null || getLogData.Count == 0)
                {
                    MessageBoxWindow messageBox = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                    messageBox.ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }
                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                string filePath = saveFileDialog.FileName;
                try
                {
                    // Failures come from the worker, such as a time shorter than 19 characters or
                    // the file write, and show the failure message.
                    if (await SaveToCsvAsync(getLogData, filePath, logSaveLoadingWindowViewModel))
                    {
                        MessageBoxWindow messageBox = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        MessageBoxWindow messageBox = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                        messageBox.ShowDialog();
                    }
                }
                catch
                {
                    MessageBoxWindow messageBox = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "");
                    messageBox.ShowDialog();
                }
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        /// <summary>
        /// Builds the whole text in memory on a worker thread and writes it only after the loop, so
        /// a cancel writes nothing.
        /// </summary>
        private async Task<bool> SaveToCsvAsync(ObservableCollection<LSNLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                StringBuilder csvContent = new StringBuilder();
                // The header has 19 names in the same order as the Excel columns, matching the
                // fields of each data line.
                csvContent.AppendLine("No,Mac,Name,Type,Time,Smoke,Temper,Bat,Rssi,Status,Gateway,모델,전압상태,24V,센서 ADC,센서 ADC 최대/최소,전압 ADC,전압 ADC 최대/최소,오류상태");

                for (int i = 0; i < logData.Count; i++)
                {
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }
                    LSNLogDataObject item = logData[i];
                    if (string.IsNullOrWhiteSpace(item.device_name)) item.device_name = "삭제된 감지기";
                    // Values are separated by commas, text values quoted where needed, with the
                    // same 19-character time cut and blank-name replacement as the Excel export.
                    csvContent.AppendLine($"{i + 1},{item.mac},{CsvText.Field(item.device_name)},{CsvText.Field(item.type)},{item.recv_date.Substring(0, 19)},{item.smoke},{item.temper},{item.bat},{item.rssi},{CsvText.Field(item.str_status)},{item.gwmac},{item.lsnl_model},{CsvText.Field(item.lsnl_24v_status)},{item.lsnl_24v_value},{item.lsnl_sen_adc},{item.lsnl_sen_ran_h}/{item.lsnl_sen_ran_l},{item.lsnl_24v_adc},{item.lsnl_24v_ran_h}/{item.lsnl_24v_ran_l},{item.lsnl_range_over}");
                    // Same progress calculation and UI-thread update as the Excel export.
                    int percentage = (int)((i + 1) * 100d / logData.Count);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percentage;
                    });
                }

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // Encoding.UTF8 writes a byte order mark before the text, and WriteAllText
                // replaces any existing file.
                File.WriteAllText(filePath, csvContent.ToString(), Encoding.UTF8);
                return true;
            });
        }
    }
}
