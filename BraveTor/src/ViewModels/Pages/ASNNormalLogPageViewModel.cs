/*
 * Runs a WPF page that lists normal sensor logs. The logs are filtered by a date range, a
 * MAC-or-name search, an alarm flag and a site/building/floor cascade, and the page supports
 * five-button paging, column sorting and Excel or CSV export. Commands bound in the constructor
 * drive the page: a fresh search resets paging and calls LoadNormalLogDataAsync, which recounts
 * rows when mTotalRefresh is set, derives LastPage, refreshes button visibility and fetches one
 * page. Paging state is spread over CurrentPage, LastPage, mPageBtnGroupCount and the
 * NumPageBtn/IsCheckPageBtn pairs, which the paging handlers adjust together. Choosing a site,
 * building or floor cascades through property setters that reload the lower lists and the device
 * suggestions, and exports re-query the log and write the file on a worker thread.
 */
using Microsoft.Win32;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Pages;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Windows;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Derives from NotifyPropertyChanged so the setters below can raise change notifications by
    /// property name for the bound page.
    /// </summary>
    public class ASNNormalLogPageViewModel : NotifyPropertyChanged
    {
        #region Interface Property

        private int _type = 1;
        public int type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged("type");
                }
            }
        }

        /// <summary>
        /// The rows currently shown in the grid. Loaders replace the whole collection instead of
        /// editing it, so the setter notifies on every assignment. Search_Click and
        /// ColumnHeader_Click also test its Count to decide whether to re-query.
        /// </summary>
        private ObservableCollection<ASNLogDataObject> _NormalLogs = new();
        public ObservableCollection<ASNLogDataObject> NormalLogs
        {
            get { return _NormalLogs; }
            set { _NormalLogs = value; OnPropertyChanged("NormalLogs"); }
        }

        /// <summary>
        /// Devices offered for the search box, reloaded by initSuggestions whenever the site,
        /// building or floor filter changes. Search_Click matches the typed text against
        /// SuggestionDevice to swap in that device's MAC.
        /// </summary>
        private ObservableCollection<DeviceListDataObject> _Suggestions = new();
        public ObservableCollection<DeviceListDataObject> Suggestions
        {
            get { return _Suggestions; }
            set { _Suggestions = value; OnPropertyChanged("Suggestions"); }
        }

        /// <summary>
        /// Each command is created once in the constructor; handlers that take a parameter convert
        /// it with Convert.ToInt32, which throws on non-numeric text.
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
        /// Kept as a string so the view can bind free text. A fresh search or Save_Click rewrites
        /// it to yyyy-MM-dd through IsValidDateFormatRetStr, or blanks it when it cannot be parsed.
        /// It starts as today.
        /// </summary>
        private string _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        public string StartDate
        {
            get { return _StartDate; }
            set
            {
                if (_StartDate != value)
                {
                    _StartDate = value;
                    OnPropertyChanged("StartDate");
                }
            }
        }

        private string _EndDate = DateTime.Now.ToString("yyyy-MM-dd");
        public string EndDate
        {
            get { return _EndDate; }
            set
            {
                if (_EndDate != value)
                {
                    _EndDate = value;
                    OnPropertyChanged("EndDate");
                }
            }
        }

        /// <summary>
        /// Raw text from the search box. It is copied into recvSearchMacAndName only when a search
        /// is clicked, so typing alone does not change what paging or sorting requests send.
        /// </summary>
        private string _MacAndNameSearch = "";
        public string MacAndNameSearch
        {
            get { return _MacAndNameSearch; }
            set
            {
                if (_MacAndNameSearch != value)
                {
                    _MacAndNameSearch = value;
                    OnPropertyChanged("MacAndNameSearch");
                }
            }
        }

        /// <summary>
        /// Passed to both the count query and the page query, and to the export queries, as the
        /// alarm filter.
        /// </summary>
        private bool _AlarmYN;
        public bool AlarmYN
        {
            get { return _AlarmYN; }
            set
            {
                if (_AlarmYN != value)
                {
                    _AlarmYN = value;
                    OnPropertyChanged("AlarmYN");
                }
            }
        }

        /// <summary>
        /// Row count from the last count query. It sets LastPage and whether the list area shows,
        /// and ShowSaveFileDialog_Excel refuses to export when it is 1,000,000 or more.
        /// </summary>
        private long _Total;
        public long Total
        {
            get { return _Total; }
            set
            {
                if (_Total != value)
                {
                    _Total = value;
                    OnPropertyChanged("Total");
                }
            }
        }

        #region PageButtonVisibility
        /// <summary>
        /// Shows the first/previous/next/last controls only when there is more than one page;
        /// getPageVisibility sets it at its end.
        /// </summary>
        private System.Windows.Visibility _VISI_PageMove = Visibility.Collapsed;
        public System.Windows.Visibility VISI_PageMove
        {
            get { return _VISI_PageMove; }
            set
            {
                if (_VISI_PageMove != value)
                {
                    _VISI_PageMove = value;
                    OnPropertyChanged("VISI_PageMove");
                }
            }
        }

        /// <summary>
        /// Visibility of the five numbered page buttons. getPageVisibility hides the trailing ones
        /// when the final group has fewer than five pages.
        /// </summary>
        private System.Windows.Visibility _visi_PageBtn1;
        public System.Windows.Visibility VISI_PageBtn1
        {
            get { return _visi_PageBtn1; }
            set { _visi_PageBtn1 = value; OnPropertyChanged("VISI_PageBtn1"); }
        }
        private System.Windows.Visibility _visi_PageBtn2;
        public System.Windows.Visibility VISI_PageBtn2
        {
            get { return _visi_PageBtn2; }
            set { _visi_PageBtn2 = value; OnPropertyChanged("VISI_PageBtn2"); }
        }
        private System.Windows.Visibility _visi_PageBtn3;
        public System.Windows.Visibility VISI_PageBtn3
        {
            get { return _visi_PageBtn3; }
            set { _visi_PageBtn3 = value; OnPropertyChanged("VISI_PageBtn3"); }
        }
        private System.Windows.Visibility _visi_PageBtn4;
        public System.Windows.Visibility VISI_PageBtn4
        {
            get { return _visi_PageBtn4; }
            set { _visi_PageBtn4 = value; OnPropertyChanged("VISI_PageBtn4"); }
        }
        private System.Windows.Visibility _visi_PageBtn5;
        public System.Windows.Visibility VISI_PageBtn5
        {
            get { return _visi_PageBtn5; }
            set { _visi_PageBtn5 = value; OnPropertyChanged("VISI_PageBtn5"); }
        }
        /// <summary>
        /// Stays collapsed until a count query returns at least one row.
        /// </summary>
        private System.Windows.Visibility _visi_ListUI = Visibility.Collapsed;
        public System.Windows.Visibility VISI_ListUI
        {
            get { return _visi_ListUI; }
            set { _visi_ListUI = value; OnPropertyChanged("VISI_ListUI"); }
        }
        /// <summary>
        /// Checked state of the five page buttons, and none of these setters clears the other four.
        /// PageMove_Click tests them in order 1 to 5 and treats the first true one as the selected
        /// slot.
        /// </summary>
        private bool _isCheckPageBtn1 = true;
        private bool _isCheckPageBtn2;
        private bool _isCheckPageBtn3;
        private bool _isCheckPageBtn4;
        private bool _isCheckPageBtn5;
        public bool IsCheckPageBtn1
        {
            get { return _isCheckPageBtn1; }
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged("IsCheckPageBtn1");
            }
        }
        public bool IsCheckPageBtn2
        {
            get { return _isCheckPageBtn2; }
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged("IsCheckPageBtn2");
            }
        }
        public bool IsCheckPageBtn3
        {
            get { return _isCheckPageBtn3; }
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged("IsCheckPageBtn3");
            }
        }
        public bool IsCheckPageBtn4
        {
            get { return _isCheckPageBtn4; }
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged("IsCheckPageBtn4");
            }
        }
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
        /// Page numbers printed on the five buttons. Within a group they run consecutively, for
        /// example group 2 shows 6 to 10.
        /// </summary>
        private int _numPageBtn1 = 1;
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;
        public int NumPageBtn1
        {
            get { return _numPageBtn1; }
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged("NumPageBtn1");
            }
        }
        public int NumPageBtn2
        {
            get { return _numPageBtn2; }
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged("NumPageBtn2");
            }
        }
        public int NumPageBtn3
        {
            get { return _numPageBtn3; }
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged("NumPageBtn3");
            }
        }
        public int NumPageBtn4
        {
            get { return _numPageBtn4; }
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged("NumPageBtn4");
            }
        }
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
        /// One-based page number passed to the page query.
        /// </summary>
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
        /// Number of pages for the current Total. It is 0 when nothing matches, which also hides
        /// the move controls.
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
        #endregion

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

        /// <summary>
        /// The equality guard stops a repeated assignment of the same site from reloading buildings
        /// and suggestions again.
        /// </summary>
        private SiteDataObject _selectedSiteSearch;
        public SiteDataObject SelectedSiteSearch
        {
            get => _selectedSiteSearch;
            set
            {
                if (_selectedSiteSearch == value)
                    return;
                _selectedSiteSearch = value;
                OnPropertyChanged(nameof(SelectedSiteSearch));
                // CmdSiteSearchChanged is async void, so this setter returns before the building
                // list and suggestions have been reloaded.
                CmdSiteSearchChanged();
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

        private BuildingDataObject _selectedBuildingSearch;
        public BuildingDataObject SelectedBuildingSearch
        {
            get => _selectedBuildingSearch;
            set
            {
                if (_selectedBuildingSearch == value)
                    return;
                _selectedBuildingSearch = value;
                OnPropertyChanged(nameof(SelectedBuildingSearch));
                CmdBuildingSearchChanged();
            }
        }

        /// <summary>
        /// Turned on once a site is picked; searchReset turns it off for level 1 users when it
        /// clears their site.
        /// </summary>
        private bool _enableBuildingSearch = false;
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
            get { return _floorCategories; }
            set
            {
                _floorCategories = value;
                OnPropertyChanged("FloorCategories");
            }
        }
        private FloorDataObject _selectedFloorSearch;
        public FloorDataObject SelectedFloorSearch
        {
            get => _selectedFloorSearch;
            set
            {
                if (_selectedFloorSearch == value)
                    return;
                _selectedFloorSearch = value;
                OnPropertyChanged(nameof(SelectedFloorSearch));
                CmdFloorSearchChanged();
            }
        }

        private bool _enableFloorSearch = false;
        public bool EnableFloorSearch
        {
            get => _enableFloorSearch;
            set
            {
                _enableFloorSearch = value;
                OnPropertyChanged(nameof(EnableFloorSearch));
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// One-based index of the five-button group that holds CurrentPage, so page 7 is in group
        /// 2. getPageVisibility compares LastPage with this value times 5 to tell whether the group
        /// is the last, partial one.
        /// </summary>
        public int mPageBtnGroupCount = 1;
        /// <summary>
        /// When true, LoadNormalLogDataAsync reruns the count query and recomputes LastPage. Paging
        /// handlers set it false to fetch only the page, and ListPaginationReset sets it back to
        /// true.
        /// </summary>
        public bool mTotalRefresh = true;
        /// <summary>
        /// With an initial and maximum count of 1, it lets only one LoadNormalLogDataAsync body run
        /// at a time. This keeps the count, LastPage and page fetch of one request from
        /// interleaving with another.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Replaced at the start of each load; its token is read only once, after the page fetch
        /// returns.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();
        /// <summary>
        /// The search term actually sent to queries, fixed when a search is clicked. It holds a
        /// device MAC when the typed text matched a suggestion label.
        /// </summary>
        private string recvSearchMacAndName = "";
        /// <summary>
        /// Rows per page. It is both the page size sent to the query and the divisor for LastPage.
        /// </summary>
        private int mListPageRow = 30;
        /// <summary>
        /// Holds the current timestamp when the end date is today and is empty otherwise. It is
        /// passed unchanged to each count, page and export query.
        /// </summary>
        private string dateNow = "";
        /// <summary>
        /// Ordering fragment such as " mac asc, " built by ColumnHeader_Click and passed as-is to
        /// the query class. ListPaginationReset sets it to a single space.
        /// </summary>
        private string sortQuery = "";
        private MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// One flag per sortable column. A true flag means that column is sorted ascending. The
        /// next click on the same column sorts it descending and clears every flag, so a third
        /// click returns to ascending.
        /// </summary>
        private bool MacOrderByflag;
        private bool NameOrderByflag;
        private bool TimeOrderByflag;
        private bool FlameOrderByflag;
        private bool SmokeOrderByflag;
        private bool TempOrderByflag;
        private bool BatOrderByflag;
        private bool RssiOrderByflag;
        private bool CodeOrderByflag;
        private bool StatusOrderByflag;
        private bool GatewayOrderByflag;
        /// <summary>
        /// Column number of the last header click, 1 to 11 for the columns ColumnHeader_Click
        /// handles; ListPaginationReset sets it to 0.
        /// </summary>
        private int OrderByflagIndex;
        #endregion

        #region Class Initialize
        /// <summary>
        /// Only wires the commands and keeps the main window view model. Nothing is loaded until
        /// PageLoadedCommand runs, and the role checks later read the user from that view model.
        /// </summary>
        public ASNNormalLogPageViewModel(MainWindowViewModel mainWindowViewModel)
        {
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            NavigationPageCommand = new RelayCommand<object>((p) => CmdNavigateCommand(p));
            Save_Click_Command = new RelayCommand(Save_Click);
            Search_Click_Command = new RelayCommand<string>((param) => Search_Click(param));
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ColumnHeader_Click_Command = new RelayCommand<string>((param) => ColumnHeader_Click(param));
            PageMove_Click_Command = new RelayCommand<string>((param) => PageMove_Click(param));
            ListPageChangeCommand = new RelayCommand<object>((param) => ListPageChange(param));
            _mainWindowViewModel = mainWindowViewModel;
        }
        #endregion

        #region Get Site/Building/Floor Data
        /// <summary>
        /// Level 1 users get every site from the database with nothing selected. Any other level
        /// gets just its own site from the user record, selected at once, which starts the building
        /// cascade through the SelectedSiteSearch setter.
        /// </summary>
        private async Task GetSiteInfo()
        {
            // Starts from an empty list so the non-level-1 branch has a fresh collection to add
            // the single site to.
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if (_mainWindowViewModel.user.level == 1)
            {
                var sites = await selectQuery_Postgre.GetSiteDataListAsync();

                SiteCategories = new ObservableCollection<SiteDataObject>(
                    sites.Select(x => new SiteDataObject(x.id)
                    {
                        name = x.name
                    })
                );
            }
            else
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                SelectedSiteSearch = SiteCategories[0];
            }
        }

        private async Task GetBuildingInfo()
        {
            // Does nothing when no site is selected. Levels 1 and 2 load every building of the
            // selected site. Higher levels get one entry built from the user's own building,
            // selected at once so the floor list loads through its setter.
            if (SelectedSiteSearch != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    var buildings = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        buildings.Select(x => new BuildingDataObject(x.id, x.site_id)
                        {
                            name = x.name
                        })
                    );
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    var buildings = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        buildings.Select(x => new BuildingDataObject(x.id, x.site_id)
                        {
                            name = x.name
                        })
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
        /// Loads the floors for the selected building by both its id and its site_id, with no check
        /// of the user level.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                var floors = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(
                    floors.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id)
                    {
                        name = x.name,
                        no = x.no
                    })
                );
            }
        }

        #endregion

        #region Commmand Method
        /// <summary>
        /// Clearing building and floor first empties the lower filters before the new building list
        /// arrives. Setting the building to null runs CmdBuildingSearchChanged only if a building
        /// was set, and that method then exits at its own null check. Suggestions are reloaded only
        /// after the buildings, so they use the new site.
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

            // Also reached when the site is cleared, so a null site disables the floor box. A
            // building chosen automatically by GetBuildingInfo leaves the box enabled.
            if (SelectedBuildingSearch == null)
                EnableFloorSearch = false;
        }

        /// <summary>
        /// A null building, from a site change or a reset, changes nothing here. Otherwise it
        /// clears the floor, enables the floor box, and loads floors and then suggestions.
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
        /// Runs for every floor change, including a reset to null, so the suggestion list widens
        /// back to the building's scope.
        /// </summary>
        private async void CmdFloorSearchChanged()
        {
            await initSuggestions();

            await Task.CompletedTask;
        }
        /// <summary>
        /// Sites are awaited so non-level-1 users have their site selected before the suggestion
        /// query starts. That query is not awaited, and searchReset then restores filters and dates
        /// without running a search.
        /// </summary>
        private async void CmdPageLoaded()
        {
            await GetSiteInfo();
            _ = initSuggestions();
            searchReset();
        }

        /// <summary>
        /// Parameter 0 swaps the main frame back to the log history page; any other value does
        /// nothing.
        /// </summary>
        private void CmdNavigateCommand(object para)
        {
            int? paraInt = Convert.ToInt32(para);
            if (paraInt == 0)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
            }
        }

        /// <summary>
        /// Normalises and checks both dates the same way a search does before opening the modal
        /// loading window. That window's view model receives this instance and has the parameter
        /// type the export methods below take, and ShowDialog blocks here until the window closes.
        /// </summary>
        private void Save_Click()
        {
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            var logSaveLoadingWindow = new LogSaveLoadingWindow();
            var logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, logSaveLoadingWindow);
            logSaveLoadingWindow.DataContext = logSaveLoadingWindowViewModel;
            logSaveLoadingWindow.ShowDialog();
        }

        /// <summary>
        /// Fixes the search text into recvSearchMacAndName before any query runs. Parameter 0
        /// starts a fresh search from page 1, and parameter 1 jumps to the page number typed into
        /// CurrentPage.
        /// </summary>
        private async void Search_Click(string param)
        {
            recvSearchMacAndName = MacAndNameSearch;
            // Exact, case-sensitive match on a suggestion label; free text that matches no label
            // is sent unchanged.
            var node = Suggestions.FirstOrDefault(d => d.SuggestionDevice == recvSearchMacAndName);
            if (node != null)
            {
                recvSearchMacAndName = node.DeviceMac.ToString();
            }

            switch (Convert.ToInt32(param))
            {
                case 0:
                    searchNormalLog();
                    break;
                case 1:
                    // Clamps the typed page into the range 1 to LastPage before it is used.
                    if (CurrentPage > LastPage)
                    {
                        CurrentPage = LastPage;
                    }
                    else if (CurrentPage <= 0)
                    {
                        CurrentPage = 1;
                    }
                    // Parses the dates without rewriting StartDate or EndDate, unlike the
                    // fresh-search path.
                    if (!DateTime.TryParse(StartDate, out DateTime recvStartDate) || !DateTime.TryParse(EndDate, out DateTime recvEndDate))
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.", "");
                        messageBoxWindow.ShowDialog();
                        return;
                    }
                    // Re-queries only when rows are already shown, so a page jump typed before any
                    // search leaves the grid empty. The query is called directly instead of
                    // through LoadNormalLogDataAsync, so it does not recount or take the
                    // semaphore.
                    if (NormalLogs.Count > 0)
                    {
                        NormalLogs = await selectLogQuery_Postgre.GetASNLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, recvStartDate, recvEndDate, dateNow, 1, AlarmYN, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                    }

                    // Finds the five-button group of the page: page 10 gives 10 / 5 = group 2, and
                    // page 11 gives 11 / 5 + 1 = group 3.
                    if (CurrentPage % 5 == 0)
                    {
                        mPageBtnGroupCount = CurrentPage / 5;
                    }
                    else
                    {
                        mPageBtnGroupCount = CurrentPage / 5 + 1;
                    }
                    // Visibility comes first because getPageVisibility may renumber buttons from
                    // CurrentPage. InitializePageButtons then sets the final numbers and the
                    // checked slot.
                    getPageVisibility();
                    InitializePageButtons(CurrentPage);
                    break;
            }
        }

        /// <summary>
        /// Clears the filters the user may change, the dates and the search text, then runs a fresh
        /// search for today.
        /// </summary>
        private async void CmdSearchReset()
        {
            searchReset();
            searchNormalLog();
        }

        /// <summary>
        /// Entry point for a fresh search. It normalises the dates, rejects blank or future end
        /// dates, resets paging and sorting, and loads with a recount.
        /// </summary>
        private async void searchNormalLog()
        {
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            DateTime nowTime = DateTime.Now;
            DateTime recvEndDate = Convert.ToDateTime(EndDate);

            // An end date of today parses to midnight, which is not after the current time, so
            // today passes and any later day is refused.
            if (recvEndDate > nowTime)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            // Compares normalised strings, so an end date of today stores the search time in
            // dateNow, and any earlier day clears it.
            if (EndDate == DateTime.Now.ToString("yyyy-MM-dd"))
            {
                dateNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                dateNow = "";
            }
            ListPaginationReset();
            await LoadNormalLogDataAsync();
        }

        /// <summary>
        /// Parameters 1 to 11 pick the column; any other number leaves sortQuery as it was but
        /// still re-queries. A date that fails to parse shows an error before the sort is changed.
        /// </summary>
        private async void ColumnHeader_Click(string param)
        {
            int OrderIndex = Convert.ToInt32(param);
            OrderByflagIndex = OrderIndex;

            if (!DateTime.TryParse(StartDate, out DateTime recvStartDate) || !DateTime.TryParse(EndDate, out DateTime recvEndDate))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            switch (OrderIndex)
            {
                // Example for column 1: the first click sets MacOrderByflag and sorts ascending.
                // The second click clears every flag and sorts descending, and a third click sees
                // the flag false and sorts ascending again. Clicking another column clears this
                // flag through initSortingFlag.
                case 1:
                    if (!MacOrderByflag)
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
                case 2:
                    if (!NameOrderByflag)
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
                case 3:
                    if (!TimeOrderByflag)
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
                case 4:
                    if (!FlameOrderByflag)
                    {
                        initSortingFlag();
                        FlameOrderByflag = true;
                        sortQuery = " flame asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " flame desc, ";
                    }
                    break;
                case 5:
                    if (!SmokeOrderByflag)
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
                case 6:
                    if (!TempOrderByflag)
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
                case 7:
                    if (!BatOrderByflag)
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
                case 8:
                    if (!RssiOrderByflag)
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
                case 9:
                    if (!CodeOrderByflag)
                    {
                        initSortingFlag();
                        CodeOrderByflag = true;
                        sortQuery = " code asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " code desc, ";
                    }
                    break;
                case 10:
                    if (!StatusOrderByflag)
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
                case 11:
                    if (!GatewayOrderByflag)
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

            // Re-queries the current page only when rows are shown. It keeps CurrentPage, does not
            // recount, and does not take the semaphore.
            if (NormalLogs.Count > 0)
            {
                NormalLogs = await selectLogQuery_Postgre.GetASNLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, recvStartDate, recvEndDate, dateNow, 1, AlarmYN, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
            }
        }

        /// <summary>
        /// Parameter 1 goes to the first page, 2 to the previous, 3 to the next and 4 to the last,
        /// and any other value returns without loading. Each branch moves CurrentPage and the
        /// checked slot. When it crosses a group edge it also changes the group count and the
        /// button numbers, and then the page is fetched without a recount.
        /// </summary>
        private async void PageMove_Click(string param)
        {
            var pageMoveType = Convert.ToInt32(param);
            if (pageMoveType == 1)
            {
                if (CurrentPage == 1)
                {
                    return;
                }
                else
                {
                    // Resets to group 1 with buttons numbered 1 to 5 and the first one checked.
                    // CurrentPage is set to 1 before getPageVisibility, so any renumbering there
                    // also starts at 1.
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
            }
            else if (pageMoveType == 2)
            {
                if (CurrentPage == 1)
                {
                    return;
                }
                else
                {
                    // From slot 1 the previous page lies in the prior group, so slot 5 is checked
                    // and the buttons are numbered downward; from page 6 they become 1 to 5 with 5
                    // selected. The other slots just move the check one to the left.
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
            }
            else if (pageMoveType == 3)
            {
                if (CurrentPage == LastPage)
                {
                    return;
                }
                else
                {
                    // Slots 1 to 4 move the check one to the right. From slot 5 the next page
                    // opens a new group with that page on button 1, so going from page 10 to 11
                    // shows 11 to 15.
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
            }
            else if (pageMoveType == 4)
            {
                if (CurrentPage == LastPage)
                {
                    return;
                }
                else
                {
                    // Jumps to LastPage with the group index from integer division, so LastPage 7
                    // gives 7 / 5 + 1 = group 2. getPageVisibility is skipped when there are five
                    // pages or fewer, which keeps the visibility from the last count.
                    CurrentPage = LastPage;
                    mPageBtnGroupCount = LastPage / 5 + 1;
                    if (LastPage > 5)
                    {
                        getPageVisibility();
                    }
                    // The rightmost visible button takes the last page and the visible buttons to
                    // its left count down from it. A final group with fewer buttons therefore gets
                    // fewer numbers set.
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
            else
            {
                return;
            }
            // The count and LastPage still match the filters for these moves, so only the page
            // rows are fetched.
            mTotalRefresh = false;
            await LoadNormalLogDataAsync();
        }

        /// <summary>
        /// Runs when a numbered button is clicked with its page number, and negative values are
        /// ignored. Only CurrentPage changes here; the button numbers and group count stay as they
        /// are.
        /// </summary>
        private async void ListPageChange(object param)
        {
            var pageNumber = (Convert.ToInt32(param));
            if (pageNumber > -1)
            {
                CurrentPage = pageNumber;
                mTotalRefresh = false;
                await LoadNormalLogDataAsync();
            }
        }
        #endregion

        #region Third Party
        /// <summary>
        /// Shared loader for fresh searches and paging. It optionally recounts, then fetches
        /// CurrentPage and replaces NormalLogs with the result.
        /// </summary>
        private async Task LoadNormalLogDataAsync()
        {
            // If another load holds the semaphore, this request waits and then runs with the
            // current page. The semaphore is static, so one in-flight load on any instance
            // of this page delays loads on every other instance.
            await _semaphore.WaitAsync();
            try
            {
                // The semaphore is held, so any earlier run has already finished before its source
                // is cancelled and replaced here.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // Convert.ToDateTime throws on a bad string, and the catch below would write the
                // error to the console. searchNormalLog normalises both dates before its first
                // load.
                DateTime recvStartDate = Convert.ToDateTime(StartDate);
                DateTime recvEndDate = Convert.ToDateTime(EndDate);

                if (mTotalRefresh)
                {
                    Total = await selectLogQuery_Postgre.GetASNLogDataAsyncCnt(CurrentPage, mListPageRow, recvSearchMacAndName, recvStartDate, recvEndDate, dateNow, AlarmYN, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                    // A count below 1 collapses the list area, and LastPage then becomes 0, which
                    // hides the move controls.
                    if (Total < 1)
                    {
                        VISI_ListUI = Visibility.Collapsed;
                    }
                    else
                    {
                        VISI_ListUI = Visibility.Visible;
                    }

                    // Ceiling division by the page size: Total 61 with 30 rows gives 61 / 30 = 2
                    // with remainder 1, so LastPage is 3, while Total 60 gives exactly 2.
                    if (Total % mListPageRow > 0)
                    {
                        LastPage = Convert.ToInt32((Total / mListPageRow)) + 1;
                    }
                    else
                    {
                        LastPage = Convert.ToInt32((Total / mListPageRow));
                    }
                    // Called after LastPage is set so the button row reflects the new page count.
                    getPageVisibility();
                }

                NormalLogs = await selectLogQuery_Postgre.GetASNLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, recvStartDate, recvEndDate, dateNow, 1, AlarmYN, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                // Checked only after NormalLogs has already been replaced, so returning here does
                // not undo the update.
                if (token.IsCancellationRequested)
                    return;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Errors go only to the console. The grid keeps its previous rows and the user
                // sees no dialog.
                Console.WriteLine("Error: " + ex.Message);
            }
            finally
            {
                // Released in finally so a failed query cannot leave later loads waiting on the
                // semaphore.
                _semaphore.Release();
            }
        }

        #region String 날짜 형식 함수
        // 날짜 형식을 검사하는 메서드
        private string IsValidDateFormatRetStr(string input)
        {
            // Accepts any form the current culture can parse, including one with a time part; the
            // time is dropped when it is reduced to yyyy-MM-dd.
            if (DateTime.TryParse(input, out DateTime dateResult))
            {
                // 입력된 문자열을 원하는 형식으로 출력합니다.
                return dateResult.ToString("yyyy-MM-dd"); // 날짜
            }
            else
            {
                // 올바르지 않은 형식의 경우 또는 공백/null 포함된 경우, 빈 문자열 반환
                return "";
            }
        }
        #endregion

        #region 페이징 버튼 관련 Refresh 함수
        /// <summary>
        /// Decides which page buttons exist in the current group and whether the move controls
        /// show. Only the last group can be partial, and it is detected by LastPage falling below
        /// the group index times 5.
        /// </summary>
        public void getPageVisibility()
        {
            // Inside the last group, LastPage modulo 5 gives the number of buttons to show:
            // LastPage 12 in group 3 gives 12 < 15 and 12 % 5 = 2, so buttons 1 and 2 show. The
            // visible buttons are also renumbered from CurrentPage, and a remainder of 0 shows all
            // five.
            if (LastPage < (mPageBtnGroupCount * 5))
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
                // Any group before the last one is full, so all five buttons show and their
                // numbers are left to the caller.
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }

            if (LastPage > 1)
            {
                VISI_PageMove = Visibility.Visible;
            }
            else
            {
                VISI_PageMove = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Places currentPage in slot currentPage modulo 5, with 0 meaning slot 5, and numbers the
        /// other buttons around it. Page 13 gives 13 % 5 = 3, so the buttons read 11 to 15 with
        /// button 3 checked. Numbers are set even on buttons that getPageVisibility hid.
        /// </summary>
        private void InitializePageButtons(int currentPage)
        {
            int tempNum = currentPage % 5;
            if (tempNum == 1)
            {
                NumPageBtn1 = currentPage;
                NumPageBtn2 = currentPage + 1;
                NumPageBtn3 = currentPage + 2;
                NumPageBtn4 = currentPage + 3;
                NumPageBtn5 = currentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if (tempNum == 2)
            {
                NumPageBtn1 = currentPage - 1;
                NumPageBtn2 = currentPage;
                NumPageBtn3 = currentPage + 1;
                NumPageBtn4 = currentPage + 2;
                NumPageBtn5 = currentPage + 3;
                IsCheckPageBtn2 = true;
            }
            else if (tempNum == 3)
            {
                NumPageBtn1 = currentPage - 2;
                NumPageBtn2 = currentPage - 1;
                NumPageBtn3 = currentPage;
                NumPageBtn4 = currentPage + 1;
                NumPageBtn5 = currentPage + 2;
                IsCheckPageBtn3 = true;
            }
            else if (tempNum == 4)
            {
                NumPageBtn1 = currentPage - 3;
                NumPageBtn2 = currentPage - 2;
                NumPageBtn3 = currentPage - 1;
                NumPageBtn4 = currentPage;
                NumPageBtn5 = currentPage + 1;
                IsCheckPageBtn4 = true;
            }
            else if (tempNum == 0)
            {
                NumPageBtn1 = currentPage - 4;
                NumPageBtn2 = currentPage - 3;
                NumPageBtn3 = currentPage - 2;
                NumPageBtn4 = currentPage - 1;
                NumPageBtn5 = currentPage;
                IsCheckPageBtn5 = true;
            }
        }
        #endregion

        #region initalHelper  
        /// <summary>
        /// Clears only what the user's level lets them choose: level 3 and below lose the floor,
        /// level 2 and below also the building, and level 1 also the site. Clearing a set floor
        /// reloads suggestions through CmdFloorSearchChanged, and clearing the site leaves a null
        /// building, which disables the floor box.
        /// </summary>
        private void searchReset()
        {
            if (_mainWindowViewModel.user.level <= 3)
            {
                SelectedFloorSearch = null;
            }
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

            StartDate = DateTime.Now.ToString("yyyy-MM-dd");
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            MacAndNameSearch = "";
            recvSearchMacAndName = "";
        }

        /// <summary>
        /// Returns paging to page 1 in group 1 with the default button numbers, sets the sort back
        /// to a blank fragment, and asks the next load for a recount. The sort flags are left as
        /// they are, so the next click on the last sorted column continues its ascending/descending
        /// toggle.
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
            OrderByflagIndex = 0;
            sortQuery = " ";
            IsCheckPageBtn1 = true;
            mTotalRefresh = true;
        }

        /// <summary>
        /// Called before each sort change so only the clicked column can hold a true flag.
        /// </summary>
        private void initSortingFlag()
        {
            MacOrderByflag = false;
            NameOrderByflag = false;
            TimeOrderByflag = false;
            FlameOrderByflag = false;
            SmokeOrderByflag = false;
            TempOrderByflag = false;
            BatOrderByflag = false;
            RssiOrderByflag = false;
            CodeOrderByflag = false;
            StatusOrderByflag = false;
            GatewayOrderByflag = false;
        }

        /// <summary>
        /// Also clears the typed search text, so Search_Click cannot match old text against a list
        /// from a different scope. The final argument 1 is passed unchanged to the query class.
        /// </summary>
        private async Task initSuggestions()
        {
            MacAndNameSearch = "";
            Suggestions = await selectQuery_Postgre.GetFireSensorSuggestionsAsync(SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, 1);
        }
        #endregion

        #region 엑셀 파일 저장
        /// <summary>
        /// Refuses exports of 1,000,000 counted rows or more, which keeps the sheet within Excel's
        /// limit of 1,048,576 rows including the header row. Otherwise it asks for a path, fetches
        /// rows with mode 0 instead of the list's mode 1, and hands them to SaveToExcelAsync. The
        /// loading window is closed on every exit path.
        /// </summary>
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            if (Total >= 1000000)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.", "");
                messageBoxWindow.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }

            // Formatted with the invariant culture so the file name does not depend on the user's
            // calendar settings.
            string current_date_time = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Excel 파일 (*.xlsx)|*.xlsx";
            saveFileDialog.Title = "엑셀 파일 저장";
            saveFileDialog.FileName = $"화재_일반로그_{current_date_time}.xlsx";

            // ShowDialog returns a nullable bool, and only an explicit true continues; cancelling
            // the dialog just closes the loading window.
            if (saveFileDialog.ShowDialog() == true)
            {
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                // The close button is hidden while rows are fetched. It is shown again once they
                // arrive, while SaveToExcelAsync checks isCancel before each row.
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                // Filters are read from the current properties, so a site, date or alarm change
                // made since the last search affects the export but not the Total checked above.
                ObservableCollection<ASNLogDataObject> logData = await selectLogQuery_Postgre.GetASNLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, AlarmYN, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                if (logData == null || logData.Count == 0)
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                    messageBoxWindow.ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }

                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                string filePath = saveFileDialog.FileName;
                bool isSaveSuccess;
                try
                {
                    // A false result means isCancel was seen during writing. Exceptions thrown
                    // inside the worker reach this catch through the await.
                    isSaveSuccess = await SaveToExcelAsync(logData, filePath, logSaveLoadingWindowViewModel);
                    if (isSaveSuccess)
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                        messageBoxWindow.ShowDialog();
                    }
                    else
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                        messageBoxWindow.ShowDialog();
                    }

                }
                catch
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "");
                    messageBoxWindow.ShowDialog();
                }
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        /// <summary>
        /// Builds the workbook on a thread-pool thread and sends progress and text updates through
        /// the dispatcher, since the loading view model is bound to the UI. It returns false as
        /// soon as isCancel is true, which is before any file is opened, so a cancelled export
        /// writes nothing.
        /// </summary>
        private async Task<bool> SaveToExcelAsync(ObservableCollection<ASNLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("LogData");

                // 헤더 생성
                IRow headerRow = sheet.CreateRow(0);
                string[] headers = { "No", "MAC", "Name", "Time", "Flame", "Smoke", "Temper", "Bat", "RSSI", "Code", "Status", "Gateway" };
                for (int i = 0; i < headers.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(headers[i]);
                }

                // 데이터 채우기
                for (int i = 0; i < logData.Count; i++)
                {
                    if (logSaveLoadingWindowViewModel.isCancel == true)
                    {
                        return false;
                    }

                    // Row 0 holds the headers, so record i goes to row i + 1, and its No column is
                    // one-based.
                    IRow row = sheet.CreateRow(i + 1);
                    var record = logData[i];

                    if (string.IsNullOrWhiteSpace(record.device_name))
                    {
                        // The placeholder label is written into the fetched record itself, not
                        // just the cell.
                        record.device_name = "삭제된 감지기";
                    }

                    row.CreateCell(0).SetCellValue(i + 1);
                    // MAC, readings and gateway go through ToString and Convert.ToInt64 so they
                    // are stored as numeric cells. A value that is not an integer string throws,
                    // and the caller reports a failed save.
                    row.CreateCell(1).SetCellValue(Convert.ToInt64(record.mac.ToString()));
                    row.CreateCell(2).SetCellValue(record.device_name);
                    // Keeps the first 19 characters of recv_date; a shorter string throws
                    // ArgumentOutOfRangeException.
                    row.CreateCell(3).SetCellValue(record.recv_date.Substring(0, 19));
                    row.CreateCell(4).SetCellValue(Convert.ToInt64(record.flame.ToString()));
                    row.CreateCell(5).SetCellValue(Convert.ToInt64(record.smoke.ToString()));
                    row.CreateCell(6).SetCellValue(Convert.ToInt64(record.temper.ToString()));
                    row.CreateCell(7).SetCellValue(Convert.ToInt64(record.bat.ToString()));
                    row.CreateCell(8).SetCellValue(Convert.ToInt64(record.rssi.ToString()));
                    row.CreateCell(9).SetCellValue(record.str_code);
                    row.CreateCell(10).SetCellValue(record.str_status);
                    row.CreateCell(11).SetCellValue(Convert.ToInt64(record.gwmac.ToString()));

                    // Whole-number percentage of rows done: row 150 of 600 gives 150 × 100.0 / 600
                    // = 25.
                    int percent = (int)(((i + 1) * 100.0) / logData.Count);
                    // Invoke blocks the worker until the UI thread has applied the value, once per
                    // row.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // Widths are in units of 1/256 of a character, so 2000 is about 7.8 characters and
                // 8000 about 31.
                sheet.SetColumnWidth(0, 2000);   // No
                sheet.SetColumnWidth(1, 4000);   // MAC
                sheet.SetColumnWidth(2, 8000);   // Name
                sheet.SetColumnWidth(3, 6000);   // Time
                sheet.SetColumnWidth(4, 2000);   // Flame
                sheet.SetColumnWidth(5, 2000);   // Smoke
                sheet.SetColumnWidth(6, 2000);   // Temper
                sheet.SetColumnWidth(7, 2000);   // Bat
                sheet.SetColumnWidth(8, 2000);   // RSSI
                sheet.SetColumnWidth(9, 4000);   // Code
                sheet.SetColumnWidth(10, 3000);  // Status
                sheet.SetColumnWidth(11, 4000);  // Gateway

                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // 파일로 저장
                using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(file);
                }

                //워크북 객체 정리
                workbook.Close();

                return true;
            });
        }
        #endregion

        #region CSV 파일 저장
        /// <summary>
        /// Follows the same flow as the Excel export but has no row-count limit, and the whole text
        /// is built in memory before a single write.
        /// </summary>
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            string current_date_time = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "CSV 파일 (*.csv)|*.csv";
            saveFileDialog.Title = "CSV 파일 저장";
            saveFileDialog.FileName = $"화재_일반로그_{current_date_time}.csv";

            if (saveFileDialog.ShowDialog() == true)
            {
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                ObservableCollection<ASNLogDataObject> logData = new ObservableCollection<ASNLogDataObject>();
                logData = await selectLogQuery_Postgre.GetASNLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, AlarmYN, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                if (logData == null || logData.Count == 0)
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                    messageBoxWindow.ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }

                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                string filePath = saveFileDialog.FileName;

                bool isSaveSuccess;
                try
                {
                    isSaveSuccess = await SaveToCsvAsync(logData, filePath, logSaveLoadingWindowViewModel);
                    if (isSaveSuccess)
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                        messageBoxWindow.ShowDialog();
                    }
                    else
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                        messageBoxWindow.ShowDialog();
                    }

                }
                catch
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "");
                    messageBoxWindow.ShowDialog();
                }
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, and like the Excel writer returns false on cancel before
        /// the file is written. Only the text columns go through CsvText.Field; MAC, readings and
        /// gateway are written with their default ToString.
        /// </summary>
        private async Task<bool> SaveToCsvAsync(ObservableCollection<ASNLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                StringBuilder csv = new StringBuilder();
                csv.AppendLine("No,Mac,Name,Time,Flame,Smoke,Temper,Bat,Rssi,Code,Status,Gateway");

                for (int i = 0; i < logData.Count; i++)
                {
                    if (logSaveLoadingWindowViewModel.isCancel == true)
                    {
                        return false;
                    }

                    var record = logData[i];
                    if (string.IsNullOrWhiteSpace(record.device_name))
                    {
                        record.device_name = "삭제된 감지기";
                    }
                    // recv_date is cut to its first 19 characters here too, and a shorter value
                    // throws to the caller's catch.
                    csv.AppendLine($"{i + 1},{record.mac},{CsvText.Field(record.device_name)},{record.recv_date.Substring(0, 19)},{record.flame},{record.smoke},{record.temper},{record.bat},{record.rssi},{CsvText.Field(record.str_code)},{CsvText.Field(record.str_status)},{record.gwmac}");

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

                // Encoding.UTF8 writes a byte-order mark first, which marks the file as UTF-8 for
                // readers of its non-ASCII text.
                File.WriteAllText(filePath, csv.ToString(), Encoding.UTF8);

                return true;
            });
        }
        #endregion
        #endregion
    }
}
