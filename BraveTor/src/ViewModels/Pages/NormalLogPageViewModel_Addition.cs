/*
 * Backs a WPF page that lists stored logs of additional devices. The list can be narrowed by site,
 * building and floor, a date range, an alarm toggle and a MAC-or-name search box, and it is shown
 * in pages of 30 rows under a five-button pager with sortable columns. Site, building and floor
 * selections cascade: each selection setter runs a handler that clears the lower levels, reloads
 * their choices and refreshes the suggestion list. Search, paging and sort commands all end in
 * GetNormalLogs, which reads the total count only while _totalRefresh is true and then fetches one
 * page for SetNormalLogs to copy into the bound collection. CmdLogSave opens a modal loading
 * window whose view model receives this instance; the internal ShowSaveFileDialog methods take
 * that view model and use its cancel flag, progress, text and close members while writing Excel or
 * CSV files.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using BraveTor.Views.Windows;
using System.Collections.ObjectModel;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Input;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading.Tasks;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace BraveTor.ViewModels.Pages
{
    internal class NormalLogPageViewModel_Addition : NotifyPropertyChanged
    {
        // 페이지 버튼 가시성 처리
        private Visibility _visi_PageBtn1; public Visibility VISI_PageBtn1 { get => _visi_PageBtn1; set { _visi_PageBtn1 = value; OnPropertyChanged(nameof(VISI_PageBtn1)); } }
        /// <summary>
        /// The pager uses five slots, and each slot has a visibility, a checked flag and a page
        /// number. getPageVisibility collapses the trailing slots when the last page falls inside
        /// the current group of five, and the Last command then checks the highest slot that is
        /// still visible.
        /// </summary>
        private Visibility _visi_PageBtn2; public Visibility VISI_PageBtn2 { get => _visi_PageBtn2; set { _visi_PageBtn2 = value; OnPropertyChanged(nameof(VISI_PageBtn2)); } }
        private Visibility _visi_PageBtn3; public Visibility VISI_PageBtn3 { get => _visi_PageBtn3; set { _visi_PageBtn3 = value; OnPropertyChanged(nameof(VISI_PageBtn3)); } }
        private Visibility _visi_PageBtn4; public Visibility VISI_PageBtn4 { get => _visi_PageBtn4; set { _visi_PageBtn4 = value; OnPropertyChanged(nameof(VISI_PageBtn4)); } }
        private Visibility _visi_PageBtn5; public Visibility VISI_PageBtn5 { get => _visi_PageBtn5; set { _visi_PageBtn5 = value; OnPropertyChanged(nameof(VISI_PageBtn5)); } }
        /// <summary>
        /// Starts collapsed, so the list and pager stay hidden until a count query returns at least
        /// one row. GetNormalLogs collapses it again whenever a recount comes back below one.
        /// </summary>
        public Visibility VISI_ListUI { get => _visi_ListUI; set { _visi_ListUI = value; OnPropertyChanged(nameof(VISI_ListUI)); } }
        private Visibility _visi_ListUI = Visibility.Collapsed;

        // 페이지 버튼 클릭 처리
        private bool _isCheckPageBtn1; public bool IsCheckPageBtn1 { get => _isCheckPageBtn1; set { _isCheckPageBtn1 = value; OnPropertyChanged(nameof(IsCheckPageBtn1)); } }
        /// <summary>
        /// The checked flag marks the slot that holds CurrentPage. The Previous and Next commands
        /// read these flags, not the slot numbers, to decide whether to move the check within the
        /// current group or to step into a neighbouring group.
        /// </summary>
        private bool _isCheckPageBtn2; public bool IsCheckPageBtn2 { get => _isCheckPageBtn2; set { _isCheckPageBtn2 = value; OnPropertyChanged(nameof(IsCheckPageBtn2)); } }
        private bool _isCheckPageBtn3; public bool IsCheckPageBtn3 { get => _isCheckPageBtn3; set { _isCheckPageBtn3 = value; OnPropertyChanged(nameof(IsCheckPageBtn3)); } }
        private bool _isCheckPageBtn4; public bool IsCheckPageBtn4 { get => _isCheckPageBtn4; set { _isCheckPageBtn4 = value; OnPropertyChanged(nameof(IsCheckPageBtn4)); } }
        private bool _isCheckPageBtn5; public bool IsCheckPageBtn5 { get => _isCheckPageBtn5; set { _isCheckPageBtn5 = value; OnPropertyChanged(nameof(IsCheckPageBtn5)); } }

        // ListView 페이지 버튼 숫자 처리
        private long _numPageBtn1 = 1; public long NumPageBtn1 { get => _numPageBtn1; set { _numPageBtn1 = value; OnPropertyChanged(nameof(NumPageBtn1)); } }
        /// <summary>
        /// These defaults of 1 to 5 match what ListPaginationReset restores, so the pager already
        /// shows the first group before the first search.
        /// </summary>
        private long _numPageBtn2 = 2; public long NumPageBtn2 { get => _numPageBtn2; set { _numPageBtn2 = value; OnPropertyChanged(nameof(NumPageBtn2)); } }
        private long _numPageBtn3 = 3; public long NumPageBtn3 { get => _numPageBtn3; set { _numPageBtn3 = value; OnPropertyChanged(nameof(NumPageBtn3)); } }
        private long _numPageBtn4 = 4; public long NumPageBtn4 { get => _numPageBtn4; set { _numPageBtn4 = value; OnPropertyChanged(nameof(NumPageBtn4)); } }
        private long _numPageBtn5 = 5; public long NumPageBtn5 { get => _numPageBtn5; set { _numPageBtn5 = value; OnPropertyChanged(nameof(NumPageBtn5)); } }
        /// <summary>
        /// Row count from the most recent recount. LastPage is derived from it in SetNormalLogs,
        /// and the Excel export checks it against its row limit.
        /// </summary>
        private long _total; public long Total { get => _total; set { _total = value; OnPropertyChanged(nameof(Total)); } }
        private long _currentPage = 1; public long CurrentPage { get => _currentPage; set { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); } }
        /// <summary>
        /// Text of the page-number entry box. CmdSearch reads it only after IsValidInteger accepts
        /// it, and every pager command writes CurrentPage back into it so the box follows the
        /// pager.
        /// </summary>
        private string _searchCurrentPage = "1"; public string SearchCurrentPage { get => _searchCurrentPage; set { _searchCurrentPage = value; OnPropertyChanged(nameof(SearchCurrentPage)); } }
        private long _lastPage; public long LastPage { get => _lastPage; set { _lastPage = value; OnPropertyChanged(nameof(LastPage)); } }
        /// <summary>
        /// The setter only raises a change when a different instance is assigned. SetNormalLogs
        /// clears and refills the existing instance instead, so the bound list keeps the same
        /// collection object.
        /// </summary>
        private ObservableCollection<AdditionDeviceLogDataObject> _normalLogs_Addition = new ObservableCollection<AdditionDeviceLogDataObject>(); public ObservableCollection<AdditionDeviceLogDataObject> NormalLogs_Addition { get => _normalLogs_Addition; set { if (_normalLogs_Addition != value) { _normalLogs_Addition = value; OnPropertyChanged(nameof(NormalLogs_Addition)); } } }
        /// <summary>
        /// The device list for the search box. CmdSearch looks up the typed text in it so that a
        /// chosen suggestion is searched by its MAC.
        /// </summary>
        private ObservableCollection<DeviceListDataObject> _Suggestions = new(); public ObservableCollection<DeviceListDataObject> Suggestions { get => _Suggestions; set { _Suggestions = value; OnPropertyChanged(nameof(Suggestions)); } }
        /// <summary>
        /// Both dates are held as text and default to today in yyyy-MM-dd. GetNormalLogs and
        /// CmdLogSave pass them through IsValidDateFormatRetStr, which turns unparsable input into
        /// an empty string and stops the query or save.
        /// </summary>
        private string _StartDate = DateTime.Now.ToString("yyyy-MM-dd"); public string StartDate { get { return _StartDate; } set { if (_StartDate != value) { _StartDate = value; OnPropertyChanged(nameof(StartDate)); } } }
        private string _EndDate = DateTime.Now.ToString("yyyy-MM-dd"); public string EndDate { get { return _EndDate; } set { if (_EndDate != value) { _EndDate = value; OnPropertyChanged(nameof(EndDate)); } } }
        private string _MacAndNameSearch = ""; public string MacAndNameSearch { get { return _MacAndNameSearch; } set { if (_MacAndNameSearch != value) { _MacAndNameSearch = value; OnPropertyChanged(nameof(MacAndNameSearch)); } } }
        /// <summary>
        /// Mapped to log_status 1 when checked and 0 otherwise, both for the list queries and for
        /// the export queries.
        /// </summary>
        private bool _Alarm_IsChecked; public bool Alarm_IsChecked { get { return _Alarm_IsChecked; } set { if (_Alarm_IsChecked != value) { _Alarm_IsChecked = value; OnPropertyChanged(nameof(Alarm_IsChecked)); } } }

        // Search 체크 항목
        private ObservableCollection<SiteDataObject> _siteCategories; public ObservableCollection<SiteDataObject> SiteCategories { get => _siteCategories; set { _siteCategories = value; OnPropertyChanged(nameof(SiteCategories)); } }
        /// <summary>
        /// Assigning the same object returns early, so no reload happens. Any change runs
        /// CmdSiteSearchChanged as async void, which means the setter returns before the buildings
        /// have finished loading.
        /// </summary>
        private SiteDataObject _selectedSiteSearch; public SiteDataObject SelectedSiteSearch { get => _selectedSiteSearch; set { if (_selectedSiteSearch == value) return; _selectedSiteSearch = value; OnPropertyChanged(nameof(SelectedSiteSearch)); CmdSiteSearchChanged(); } }
        private ObservableCollection<BuildingDataObject> _buildingCategories; public ObservableCollection<BuildingDataObject> BuildingCategories { get => _buildingCategories; set { _buildingCategories = value; OnPropertyChanged(nameof(BuildingCategories)); } }
        /// <summary>
        /// Works like the site setter: a real change starts CmdBuildingSearchChanged without
        /// waiting for it, and that handler loads floors only when the new value is not null.
        /// </summary>
        private BuildingDataObject _selectedBuildingSearch; public BuildingDataObject SelectedBuildingSearch { get => _selectedBuildingSearch; set { if (_selectedBuildingSearch == value) return; _selectedBuildingSearch = value; OnPropertyChanged(nameof(SelectedBuildingSearch)); CmdBuildingSearchChanged(); } }
        /// <summary>
        /// Set to true when a site is selected. searchReset sets it to false only for level 1
        /// users, because their site selection is the one that gets cleared.
        /// </summary>
        private bool _enableBuildingSearch; public bool EnableBuildingSearch { get { return _enableBuildingSearch; } set { _enableBuildingSearch = value; OnPropertyChanged(nameof(EnableBuildingSearch)); } }
        private ObservableCollection<FloorDataObject> _floorCategories; public ObservableCollection<FloorDataObject> FloorCategories { get => _floorCategories; set { _floorCategories = value; OnPropertyChanged(nameof(FloorCategories)); } }
        /// <summary>
        /// Any change, including a reset to null, runs CmdFloorSearchChanged, which reloads the
        /// suggestions and clears the search box.
        /// </summary>
        private FloorDataObject _selectedFloorSearch; public FloorDataObject SelectedFloorSearch { get => _selectedFloorSearch; set { if (_selectedFloorSearch == value) return; _selectedFloorSearch = value; OnPropertyChanged(nameof(SelectedFloorSearch)); CmdFloorSearchChanged(); } }
        private bool _enableFloorSearch; public bool EnableFloorSearch { get { return _enableFloorSearch; } set { _enableFloorSearch = value; OnPropertyChanged(nameof(EnableFloorSearch)); } }

        // 뷰모델
        private MainWindowViewModel _mainWindowViewModel;
        private NormalLogPage_Addition _normalLogPage_Addition;
        /// <summary>
        /// Query helpers created once for each view model. The second one serves the count, page
        /// and export queries, and the first one serves the site, building, floor and suggestion
        /// lookups.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();

        // 명령구현
        public ICommand PageLoadedCommand { get; }
        public ICommand NavigationPageCommand { get; set; }
        public ICommand LogSaveCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand ListOrderChangeCommand { get; } // 로그 리스트 정렬
        public ICommand ListPageControlCommand { get; } // 로그 리스트 페이지 컨트롤
        public ICommand ListPageChangeCommand { get; } // 로그 리스트 페이지 변경
        public ICommand SearchResetCommand { get; }

        // 로그 리스트 페이징을 위한 변수들
        private long _pageBtnGroupCount = 1;
        /// <summary>
        /// When true, the next GetNormalLogs recounts Total, and SetNormalLogs recomputes LastPage
        /// and slot visibility. Page moves and sort changes set it to false so they reuse the last
        /// count; ListPaginationReset sets it back to true.
        /// </summary>
        private bool _totalRefresh = true;
        /// <summary>
        /// Column and direction are handed to the page query as they are. CmdListOrderChange
        /// replaces the column with one of its own fixed column names and flips the direction.
        /// </summary>
        private string _listOrderColumn = "recv_date";
        private string _listOrderState = "ASC";

        // 로그 리스트 검색을 위한 변수들
        private string _searchDateNow = "";
        /// <summary>
        /// Captured when a search runs and passed to every count, page and export query. Paging or
        /// exporting later therefore reuses the moment of the last search, not the current time.
        /// </summary>
        private string _searchTimeNow = "";
        /// <summary>
        /// The term actually sent to the queries. It is copied from the box only in CmdSearch, so
        /// typing without searching leaves paging and export unchanged. It may hold a MAC in place
        /// of the typed text.
        /// </summary>
        private string recvSearchMacAndName = "";

        /// <summary>
        /// Keeps the main window view model, which supplies the user's level, site and building and
        /// the frame used for navigation, and wires each command. No data is loaded until
        /// PageLoadedCommand runs.
        /// </summary>
        public NormalLogPageViewModel_Addition(MainWindowViewModel mainWindowViewModel, NormalLogPage_Addition normalLogPage_Addition)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _normalLogPage_Addition = normalLogPage_Addition;

            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            SearchCommand = new RelayCommand<string>(CmdSearch);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
            LogSaveCommand = new RelayCommand(CmdLogSave);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
        }

        // Site 정보 가져오기
        private async Task GetSiteInfo()
        {
            // Starts with an empty collection before any await, so the site list is blank while
            // the level 1 query runs.
            SiteCategories = new ObservableCollection<SiteDataObject>();

            // Level 1 receives every site from the query and no preselection. Any other level
            // receives only its own site, which is preselected. The level 2 branch and the final
            // branch are identical.
            if (_mainWindowViewModel.user.level == 1)
            {
                var siteCategorys = await selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(siteCategorys
                    .Select(x => new SiteDataObject(x.id) { name = x.name }));
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                // Assigning through the property runs CmdSiteSearchChanged, so a fixed-site user
                // gets buildings and suggestions loaded without picking anything.
                SelectedSiteSearch = SiteCategories[0];
            }
            else
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                SelectedSiteSearch = SiteCategories[0];
            }
        }

        // building 정보 가져오기
        private async Task GetBuildingInfo()
        {
            // With no site selected, the building list is left untouched.
            if (SelectedSiteSearch != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();

                // Levels 1 and 2 can choose any building of the selected site. Other levels get
                // only their own building, preselected, and that selection cascades into loading
                // floors.
                if (_mainWindowViewModel.user.level == 1)
                {
                    var buildingCategorys = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingCategorys
                        .Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    var buildingCategorys = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingCategorys
                        .Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else
                {
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                    SelectedBuildingSearch = BuildingCategories[0];
                }
            }
        }

        // floor 정보 가져오기
        private async Task GetFloorInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                // Floors are queried by building id and that building's site id. The empty
                // collection created next is replaced at once by the query result.
                var floorCategorys = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();

                FloorCategories = new ObservableCollection<FloorDataObject>(floorCategorys
                    .Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }

        // Site Search 항목이 선택되면 실행
        private async void CmdSiteSearchChanged()
        {
            if (SelectedSiteSearch != null)
            {
                // Clearing the lower selections first fires their setters. A null building does
                // nothing, while clearing a floor that was set reloads suggestions. After that,
                // GetBuildingInfo may preselect a building for levels above 2.
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;
                await GetBuildingInfo();
                await initSuggestions();
            }
            // Runs even when the site is null, which is the reset case. For example, a level 1
            // user who picks a site has no building yet, so the floor box is disabled. For a level
            // 3 user the building is preselected and the floor box stays enabled.
            if (SelectedBuildingSearch == null)
                EnableFloorSearch = false;
        }

        // Building Search 항목이 선택되면 실행
        private async void CmdBuildingSearchChanged()
        {
            // A null building, as set during a site change or a reset, leaves the floor list and
            // its enabled state as they are.
            if (SelectedBuildingSearch != null)
            {
                SelectedFloorSearch = null;
                EnableFloorSearch = true;
                await GetFloorInfo();
                await initSuggestions();
            }
        }
        // Floor Search 항목이 선택되면 실행
        private async void CmdFloorSearchChanged()
        {
            await initSuggestions();
            await Task.CompletedTask;
        }

        // Page가 로드 완료될 때 실행
        private async void CmdPageLoaded()
        {
            // The sites must be loaded before the reset, because searchReset clears the site only
            // for level 1 users and leaves the preselected site of other levels in place.
            await GetSiteInfo();
            initSuggestions();
            searchReset();
        }

        // 네비게이션바 버튼 클릭시 실행
        private void CmdNavigateCommand(object para)
        {
            // Only 0 is handled; it switches the main frame to the log history page. Any other
            // value does nothing.
            if (Convert.ToInt32(para) == 0)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
            }
        }

        // 검색 버튼 클릭시 실행
        private async void CmdSearch(string parameter)
        {
            recvSearchMacAndName = MacAndNameSearch;
            // Only an exact match against a suggestion's display text is swapped for that device's
            // MAC. Any other text, such as a partial MAC or a name, is sent as typed.
            var matchingDevice = Suggestions.FirstOrDefault(d => d.SuggestionDevice == recvSearchMacAndName);
            if (matchingDevice != null)
            {
                recvSearchMacAndName = matchingDevice.DeviceMac.ToString();
            }

            // The invariant culture keeps the digits and separators fixed whatever the machine's
            // regional settings are.
            _searchDateNow = DateTime.Now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            _searchTimeNow = DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            // 0 means a fresh search, which returns to page 1 and recounts. 1 means a jump to the
            // page typed in the box, and text that is not an integer is ignored. Any other value
            // fetches nothing.
            int selectedPage = Convert.ToInt32(parameter);
            switch (selectedPage)
            {
                case 0: // 검색 UI 페이지 클릭 이벤트 처리
                    ListPaginationReset();
                    await GetNormalLogs();
                    break;

                case 1: // 일반 로그 조회 UI 페이지 클릭 이벤트 처리
                    if (IsValidInteger(SearchCurrentPage))
                    {
                        int searchCurrentPage = Convert.ToInt32(SearchCurrentPage);
                        // The check compares the typed number before clamping. Typing 9 while
                        // already on a last page of 7 still refetches page 7.
                        if (CurrentPage == searchCurrentPage)
                            return;

                        CurrentPage = searchCurrentPage;
                        // Clamps the typed page into range. With LastPage 7, typing 9 gives 7 and
                        // typing 0 gives 1.
                        if (LastPage <= searchCurrentPage)
                            CurrentPage = LastPage;
                        else if (searchCurrentPage <= 0)
                            CurrentPage = 1;
                        // Ceiling division by five gives the group that holds the clamped page: page
                        // 12 gives 12 % 5 = 2 > 0, so group 3; page 10 gives group 2.
                        _pageBtnGroupCount = (CurrentPage % 5 > 0) ? (CurrentPage / 5 + 1) : (CurrentPage / 5);

                        // The order matters. In a partial last group, getPageVisibility numbers
                        // the slots from CurrentPage, and InitializePageButtons then renumbers
                        // them by position. For example, with LastPage 12 and page 12 the group is
                        // 3, two slots are shown, and they are numbered 11 and 12 with slot 2
                        // checked.
                        getPageVisibility();
                        InitializePageButtons(CurrentPage);
                        // A jump keeps the existing Total and LastPage, so only the page query
                        // runs.
                        _totalRefresh = false;
                        await GetNormalLogs();
                    }
                    break;
            }
        }

        private async void CmdSearchReset()
        {
            // Clears the filters, returns to page 1 with a recount, and fetches. The search
            // timestamps are not refreshed here, so they keep the values from the last CmdSearch.
            searchReset();
            ListPaginationReset();
            await GetNormalLogs();
        }

        /// <summary>
        /// Clears only what the user level allows. Levels up to 3 lose the floor, levels up to 2
        /// also lose the building, and level 1 also loses the site. A level 2 user therefore keeps
        /// the fixed site. Each cleared selection fires its own setter handler.
        /// </summary>
        private void searchReset()
        {
            // 계정 등급에 따라 검색 조건 초기화
            if (_mainWindowViewModel.user.level <= 3)
                SelectedFloorSearch = null;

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

        // 로그 리스트 첫 페이지/이전 페이지/다음 페이지/마지막 페이지 버튼 클릭 이벤트 처리
        private async void CmdListPageControl(string parameter)
        {
            // 1 is First, 2 is Previous, 3 is Next and 4 is Last. Any other value returns without
            // fetching. Every handled case ends by syncing the page box and fetching with the
            // existing total.
            int pageControl = Convert.ToInt32(parameter);
            if (pageControl == 1) // First
            {
                if (CurrentPage == 1) return;

                // getPageVisibility runs before the numbering because, in a partial group, it also
                // writes numbers starting from CurrentPage. With CurrentPage at 1, both sets of
                // numbers agree.
                CurrentPage = 1;
                _pageBtnGroupCount = 1;
                getPageVisibility();
                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                NumPageBtn3 = CurrentPage + 2;
                NumPageBtn4 = CurrentPage + 3;
                NumPageBtn5 = CurrentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if (pageControl == 2) // Previous
            {
                if (CurrentPage == 1) return;

                // From slot 1 the move drops into the previous group and lands on its slot 5. For
                // example, page 6 becomes page 5 in group 1, with slots numbered 1 to 5. From any
                // other slot, the check just moves one slot left.
                if (IsCheckPageBtn1)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage -= 1;
                    _pageBtnGroupCount -= 1;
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
            else if (pageControl == 3) // Next
            {
                // The guard against LastPage is the only bound check. Within a group the check
                // moves one slot right, and from slot 5 a new group opens with CurrentPage in slot
                // 1.
                if (CurrentPage == LastPage) return;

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
                    IsCheckPageBtn1 = true;
                    CurrentPage += 1;
                    // For example, page 5 becomes page 6 in group 2, numbered 6 to 10. If LastPage
                    // is 7, getPageVisibility keeps only two slots visible, because 7 % 5 = 2.
                    _pageBtnGroupCount += 1;
                    getPageVisibility();
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                }
            }
            else if (pageControl == 4) // Last
            {
                if (CurrentPage == LastPage) return;

                CurrentPage = LastPage;
                // The group is found by ceiling division of LastPage. Visibility is recomputed
                // only when LastPage is above 5, because a single group already got its visibility
                // from the last recount.
                _pageBtnGroupCount = (LastPage % 5 > 0) ? (LastPage / 5 + 1) : (LastPage / 5);
                if (LastPage > 5)
                    getPageVisibility();

                // The check goes to the highest visible slot, and the slots are numbered backwards
                // from LastPage. For example, with LastPage 13 three slots are shown, numbered 11,
                // 12 and 13, with slot 3 checked. With LastPage 10 all five are shown, numbered 6
                // to 10.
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

            SearchCurrentPage = CurrentPage.ToString();
            _totalRefresh = false;
            await GetNormalLogs();
        }

        // 로그 리스트 페이지 변경 명령 실행
        private async void CmdListPageChange(object parameter)
        {
            // The parameter is the number of the clicked slot. Clicking the current page fetches
            // nothing. Only CurrentPage and the page box change here; the slot numbers and the
            // group stay as they are.
            if (Convert.ToInt32(parameter) == CurrentPage)
                return;

            CurrentPage = Convert.ToInt32(parameter);
            SearchCurrentPage = CurrentPage.ToString();
            _totalRefresh = false;
            await GetNormalLogs();
        }

        // 로그 리스트 구성 항목 클릭 이벤트 처리
        private async void CmdListOrderChange(string parameter)
        {
            // Every known column flips one shared direction, so switching columns continues the
            // toggle rather than starting fresh. Clicking column 1 turns ASC into DESC, and then
            // clicking column 2 gives ASC. Unknown values restore receive-date ascending. The
            // current page and count are kept.
            int buttonNumber = Convert.ToInt32(parameter);
            switch (buttonNumber)
            {
                case 1:
                    _listOrderColumn = "a.mac";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 2:
                    _listOrderColumn = "sen.name";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 3:
                    _listOrderColumn = "a.recv_date";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 4:
                    _listOrderColumn = "a.code";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 5:
                    _listOrderColumn = "a.status";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 6:
                    _listOrderColumn = "a.bat";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 7:
                    _listOrderColumn = "a.rssi";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 8:
                    _listOrderColumn = "a.ver";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 9:
                    _listOrderColumn = "a.mode";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 10:
                    _listOrderColumn = "a.gwmac";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 11:
                    _listOrderColumn = "a.seq_current";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 12:
                    _listOrderColumn = "a.temper_threshold";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 13:
                    _listOrderColumn = "a.temper_set";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 14:
                    _listOrderColumn = "a.temper_value";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 15:
                    _listOrderColumn = "a.tic_alarm";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 16:
                    _listOrderColumn = "a.tic_temper_value";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 17:
                    _listOrderColumn = "a.tic_target_temper";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 18:
                    _listOrderColumn = "a.tic_heating";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 19:
                    _listOrderColumn = "a.pm_status";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 20:
                    _listOrderColumn = "a.pm_value";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;

                default:
                    _listOrderColumn = "a.recv_date";
                    _listOrderState = "ASC";
                    break;
            }
            _totalRefresh = false;
            await GetNormalLogs();
        }

        // 로그 저장 로딩 UI 윈도우 초기화 및 로딩 윈도우 실행
        private void CmdLogSave()
        {
            // The dates are normalised here so the export queries receive valid yyyy-MM-dd text.
            // ShowDialog blocks until the loading window is closed by the save methods.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.").ShowDialog();
                return;
            }

            LogSaveLoadingWindow logSaveLoadingWindow = new LogSaveLoadingWindow();
            LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, logSaveLoadingWindow);
            logSaveLoadingWindow.DataContext = logSaveLoadingWindowViewModel;
            logSaveLoadingWindow.ShowDialog();
        }

        // 로그 리스트 가져오기
        private async Task GetNormalLogs()
        {
            // Normalising writes the dates back to the bound boxes. If either date fails to parse,
            // the method returns before any query, so the count and the list stay as they were.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                return;
            }

            int log_status;

            if (Alarm_IsChecked == false)
                log_status = 0;
            else
                log_status = 1;

            // A recount below one hides the list UI and skips the page query. A count of one or
            // more shows the list before the page is fetched.
            if (_totalRefresh)
            {
                Total = await selectLogQuery_Postgre.GetAdditionDeviceLogCountAsync(log_status, recvSearchMacAndName, StartDate, EndDate, _searchDateNow, _searchTimeNow, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                if (Total < 1)
                {
                    VISI_ListUI = Visibility.Collapsed;
                    return;
                }
                else
                    VISI_ListUI = Visibility.Visible;
            }

            // The page query uses the same filters as the count, plus CurrentPage and the current
            // sort column and direction.
            List<AdditionDeviceLogDataObject> normalLogList = await selectLogQuery_Postgre.GetAdditionDeviceLogListAsync(CurrentPage, _listOrderColumn, _listOrderState, log_status, recvSearchMacAndName, StartDate, EndDate, _searchDateNow, _searchTimeNow, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
            SetNormalLogs(normalLogList);
        }

        // 로그 리스트 데이터 처리
        private void SetNormalLogs(List<AdditionDeviceLogDataObject> additionDeviceLogList)
        {
            if (_totalRefresh)
            {
                // Ceiling division by the page size of 30. A Total of 61 gives 61 % 30 = 1, so 3
                // pages; a Total of 60 gives 2. The following visibility pass uses the group the
                // caller set, which is group 1 after a reset.
                LastPage = (Total % 30 > 0) ? (Total / 30 + 1) : (Total / 30);
                getPageVisibility();
            }
            // Rows are rebuilt as new objects. sequenceNum continues across pages, so the first
            // row of page 3 is numbered 61.
            NormalLogs_Addition.Clear();
            for (int i = 0; i < additionDeviceLogList.Count; i++)
            {
                NormalLogs_Addition.Add(new AdditionDeviceLogDataObject(additionDeviceLogList[i].id)
                {
                    itemIndex = additionDeviceLogList[i].itemIndex,
                    sequenceNum = (CurrentPage * 30 - 30) + i + 1,
                    mac = additionDeviceLogList[i].mac,
                    device_name = additionDeviceLogList[i].device_name,
                    recv_date = additionDeviceLogList[i].recv_date,
                    code = additionDeviceLogList[i].code,
                    status = additionDeviceLogList[i].status,
                    bat = additionDeviceLogList[i].bat,
                    rssi = additionDeviceLogList[i].rssi,
                    ver = additionDeviceLogList[i].ver,
                    mode = additionDeviceLogList[i].mode,
                    gwmac = additionDeviceLogList[i].gwmac,
                    seq_current = additionDeviceLogList[i].seq_current,
                    temper_threshold = additionDeviceLogList[i].temper_threshold,
                    temper_set = additionDeviceLogList[i].temper_set,
                    temper_value = additionDeviceLogList[i].temper_value,
                    tic_alarm = additionDeviceLogList[i].tic_alarm,
                    tic_temper_value = additionDeviceLogList[i].tic_temper_value,
                    tic_target_temper = additionDeviceLogList[i].tic_target_temper,
                    tic_heating = additionDeviceLogList[i].tic_heating,
                    pm_status = additionDeviceLogList[i].pm_status,
                    pm_value = additionDeviceLogList[i].pm_value,
                });
            }
        }

        // 로그 리스트 페이지 스캔 항목 리셋 (1,2,3,4,5)
        internal void ListPaginationReset()
        {
            // Restores slot numbers 1 to 5, group 1, page 1 and slot 1 checked, and arms a
            // recount. Visibility is not touched here; SetNormalLogs sets it after the count
            // arrives.
            NumPageBtn1 = 1;
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;
            IsCheckPageBtn1 = true;
            _pageBtnGroupCount = 1;
            CurrentPage = 1;
            _totalRefresh = true;
        }

        // 다섯개까지의 페이지 버튼 중 보여줄 버튼과 안보여줄 조건 처리
        public void getPageVisibility()
        {
            // When LastPage falls inside the current group, the number of visible slots is
            // LastPage % 5, and a remainder of 0 falls to the last branch and shows all five.
            // Numbers are rewritten from CurrentPage. For example, group 2 with LastPage 8 shows
            // three slots. Otherwise all five are shown and the numbers are left alone.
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

        // 입력 페이지에 맞게 버튼 번호와 선택 상태 처리
        private void InitializePageButtons(long currentPage)
        {
            // The remainder of page divided by 5 picks the slot, with 0 meaning slot 5, and the
            // numbers are filled so the group starts one past a multiple of 5. For example, page
            // 12 has remainder 2, so the slots are numbered 11 to 15 with slot 2 checked.
            // Visibility is not changed.
            long remainder = currentPage % 5;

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

        // 입력 날짜 형식 체크 및 리턴
        private string IsValidDateFormatRetStr(string input)
        {
            // DateTime.TryParse follows the current culture. On success only the date part is
            // kept, as yyyy-MM-dd; on failure the empty result makes the callers stop.
            if (DateTime.TryParse(input, out DateTime result))
            {
                return result.ToString("yyyy-MM-dd");
            }
            return "";
        }

        // 입력값 정수형 확인
        private bool IsValidInteger(string input)
        {
            // Only values in the int range pass. A larger number is treated as invalid, so the
            // page jump is ignored.
            return int.TryParse(input, out int _);
        }

        // 검색 예정 리스트
        private async Task initSuggestions()
        {
            // Clearing the box first means each change of site, building or floor discards a
            // half-typed search. The suggestions are then reloaded for the three current
            // selections.
            MacAndNameSearch = "";
            Suggestions = await selectQuery_Postgre.GetFireSensorSuggestionsAsync(SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, 3);
        }

        // Excel 파일로 저장하기 (NPOI를 이용)
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Excel 10과 2023 최대 저장 가능 행: 1,048,576
            if (Total >= 1000000)
            {
                // Total comes from the last recount, so the limit applies to the most recently
                // searched result size. Closing the loading window ends the ShowDialog call in
                // CmdLogSave.
                new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.").ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }
            // The timestamp in the default file name uses the invariant culture, so the name has
            // the same form on every machine.
            string now = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                Title = "엑셀 파일 저장",
                FileName = $"부가장비_일반로그_{now}.xlsx"
            };

            // If the file dialog is cancelled, only the loading window is closed and nothing is
            // queried.
            if (saveFileDialog.ShowDialog() == true)
            {
                // The close button is hidden while the database fetch runs and shown again once
                // row writing starts, which is when the loop begins checking isCancel.
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                int log_status;

                if (Alarm_IsChecked == false)
                    log_status = 0;
                else
                    log_status = 1;

                // 데이터베이스에서 로그 데이터 가져오기
                List<AdditionDeviceLogDataObject> logData = new List<AdditionDeviceLogDataObject>();
                // The export uses the same sent term, dates, search timestamps, alarm state and
                // selections as the list, but with no page or sort arguments.
                logData = await selectLogQuery_Postgre.GetAdditionDeviceLogList_ForLogSave(log_status, recvSearchMacAndName, StartDate, EndDate, _searchDateNow, _searchTimeNow, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                string filePath = saveFileDialog.FileName;
                // A false result means the user cancelled, and an exception from building or
                // writing the file shows the error dialog. The loading window is closed in every
                // case.
                try
                {
                    bool checkSaveSuccess;
                    checkSaveSuccess = await SaveToExcelAsync(logData, filePath, logSaveLoadingWindowViewModel);

                    if (checkSaveSuccess)
                    {
                        new MessageBoxWindow($"알림", "로그파일 저장에 성공했습니다.").ShowDialog();
                    }
                    else
                    {
                        new MessageBoxWindow($"알림", "로그파일 저장을 취소하였습니다.").ShowDialog();
                    }
                }
                catch
                {
                    new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.").ShowDialog();
                }
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        // Excel 비동기 작업 처리
        private async Task<bool> SaveToExcelAsync(List<AdditionDeviceLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // The workbook is built on a thread-pool thread. Each Dispatcher.Invoke blocks that
            // worker until the UI thread has applied the update. Row 0 holds the headers and the
            // data starts at row 1.
            return await Task.Run(() =>
            {
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("LogData");

                IRow headerRow = sheet.CreateRow(0);
                string[] headers = {  "No", "Mac", "Name", "Recv_date", "Code", "Status", "Bat", "Rssi", "Ver", "Mode", "GW Mac", "Seq_current", "Temper_threshold", "Temper_set",
                    "Temper_value", "TIC_alarm", "TIC_temper_value", "TIC_target_temper", "TIC_heating", "PM_status", "PM_value"};
                for (int i = 0; i < headers.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(headers[i]);
                }

                for (int i = 0; i < logData.Count; i++)
                {
                    // 취소 버튼 클릭 시 제일 먼저 처리하기
                    if(logSaveLoadingWindowViewModel.isCancel == true)
                    {
                        return false;
                    }

                    IRow row = sheet.CreateRow(i + 1);
                    AdditionDeviceLogDataObject addtionDeviceLog = logData[i];
                    // A blank name is replaced in the fetched object itself, not only in the cell,
                    // so the substitute stays on the list item.
                    if (string.IsNullOrWhiteSpace(addtionDeviceLog.device_name))
                    {
                        addtionDeviceLog.device_name = "삭제된 감지기";
                    }

                    // Column 0 is a 1-based export index counted over the whole export, not the
                    // on-screen sequenceNum.
                    row.CreateCell(0).SetCellValue(i + 1);
                    row.CreateCell(1).SetCellValue(addtionDeviceLog.mac);
                    row.CreateCell(2).SetCellValue(addtionDeviceLog.device_name);
                    row.CreateCell(3).SetCellValue(addtionDeviceLog.recv_date);
                    row.CreateCell(4).SetCellValue(addtionDeviceLog.code);
                    row.CreateCell(5).SetCellValue(addtionDeviceLog.status);
                    row.CreateCell(6).SetCellValue(addtionDeviceLog.bat);
                    row.CreateCell(7).SetCellValue(addtionDeviceLog.rssi);
                    row.CreateCell(8).SetCellValue(addtionDeviceLog.ver);
                    row.CreateCell(9).SetCellValue(addtionDeviceLog.mode);
                    row.CreateCell(10).SetCellValue(addtionDeviceLog.gwmac);
                    row.CreateCell(11).SetCellValue(addtionDeviceLog.seq_current);
                    row.CreateCell(12).SetCellValue(addtionDeviceLog.temper_threshold);
                    row.CreateCell(13).SetCellValue(addtionDeviceLog.temper_set);
                    row.CreateCell(14).SetCellValue(addtionDeviceLog.temper_value);
                    row.CreateCell(15).SetCellValue(addtionDeviceLog.tic_alarm);
                    row.CreateCell(16).SetCellValue(addtionDeviceLog.tic_temper_value);
                    row.CreateCell(17).SetCellValue(addtionDeviceLog.tic_target_temper);
                    row.CreateCell(18).SetCellValue(addtionDeviceLog.tic_heating);
                    row.CreateCell(19).SetCellValue(addtionDeviceLog.pm_status);
                    row.CreateCell(20).SetCellValue(addtionDeviceLog.pm_value);

                    // The percentage is computed in floating point and then truncated. With 3 rows
                    // it reports 33, 66 and 100.
                    int percent = (int)(((i + 1) * 100.0) / logData.Count);
                    // UI 스레드에서 ProgressValue를 업데이트
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // NPOI column widths are measured in 1/256 of a character width, so 2000 is about
                // eight characters and 8000 about thirty-one.
                sheet.SetColumnWidth(0, 2000);
                sheet.SetColumnWidth(1, 4000);
                sheet.SetColumnWidth(2, 8000);
                sheet.SetColumnWidth(3, 6000);
                sheet.SetColumnWidth(4, 3000);
                sheet.SetColumnWidth(5, 3000);
                sheet.SetColumnWidth(6, 3000);
                sheet.SetColumnWidth(7, 3000);
                sheet.SetColumnWidth(8, 3000);
                sheet.SetColumnWidth(9, 3000);
                sheet.SetColumnWidth(10, 3000);
                sheet.SetColumnWidth(11, 3000);
                sheet.SetColumnWidth(12, 3000);
                sheet.SetColumnWidth(13, 3000);
                sheet.SetColumnWidth(14, 3000);
                sheet.SetColumnWidth(15, 3000);
                sheet.SetColumnWidth(16, 3000);
                sheet.SetColumnWidth(17, 3000);
                sheet.SetColumnWidth(18, 3000);
                sheet.SetColumnWidth(19, 3000);
                sheet.SetColumnWidth(20, 3000);

                // Hides the close button once the rows are built, because the cancel flag is no
                // longer checked during the file write.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // FileMode.Create replaces a file that already exists at the chosen path.
                using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(stream, false);
                }

                workbook.Close();
                return true;
            });
        }

        // CSV 파일로 저장하기
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Unlike the Excel path, there is no row limit check before exporting to CSV.
            string now = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "CSV 파일 (*.csv)|*.csv",
                Title = "CSV 파일 저장",
                FileName = $"부가장비_일반로그_{now}.csv"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                int log_status;

                if (Alarm_IsChecked == false)
                    log_status = 0;
                else
                    log_status = 1;

                // 데이터베이스에서 로그 데이터 가져오기
                List<AdditionDeviceLogDataObject> logData = new List<AdditionDeviceLogDataObject>();
                // Same fetch as the Excel export: the filters from the last search, with no
                // paging.
                logData = await selectLogQuery_Postgre.GetAdditionDeviceLogList_ForLogSave(log_status, recvSearchMacAndName, StartDate, EndDate, _searchDateNow, _searchTimeNow, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                string filePath = saveFileDialog.FileName;
                // Error handling and window closing match the Excel export: success, cancel and
                // exception each show their own dialog before the close.
                try
                {
                    bool checkSaveSuccess;
                    checkSaveSuccess = await SaveToCsvAsync(logData, filePath, logSaveLoadingWindowViewModel);

                    if (checkSaveSuccess)
                    {
                        new MessageBoxWindow($"알림", "로그파일 저장에 성공했습니다.").ShowDialog();
                    }
                    else
                    {
                        new MessageBoxWindow($"알림", "로그파일 저장을 취소하였습니다.").ShowDialog();
                    }
                }
                catch
                {
                    new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.").ShowDialog();
                }
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        // CSV 비동기 작업 처리
        private async Task<bool> SaveToCsvAsync(List<AdditionDeviceLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // The whole file is built in a StringBuilder on a thread-pool thread and written in
            // one call at the end, so a cancel writes nothing.
            return await Task.Run(() =>
            {
                StringBuilder sb = new StringBuilder();

                string[] headers = { "No", "Mac", "Name", "Recv_date", "Code", "Status", "Bat", "Rssi", "Ver", "Mode", "GW Mac", "Seq_current", "Temper_threshold", "Temper_set",
                    "Temper_value", "TIC_alarm", "TIC_temper_value", "TIC_target_temper", "TIC_heating", "PM_status", "PM_value" };
                // The header names contain no commas, so joining them without quoting keeps 21
                // columns.
                sb.AppendLine(string.Join(",", headers));

                for (int i = 0; i < logData.Count; i++)
                {
                    // 취소 버튼 클릭 시 제일 먼저 처리하기
                    if (logSaveLoadingWindowViewModel.isCancel == true)
                    {
                        return false;
                    }

                    AdditionDeviceLogDataObject addtionDeviceLog = logData[i];
                    if (string.IsNullOrWhiteSpace(addtionDeviceLog.device_name))
                    {
                        addtionDeviceLog.device_name = "삭제된 감지기";
                    }

                    // Only the name and the receive date go through CsvText.Field. All other
                    // values are interpolated as they are, and the row starts with the 1-based
                    // export index.
                    string row = $"{i + 1},{addtionDeviceLog.mac},{CsvText.Field(addtionDeviceLog.device_name)},{CsvText.Field(addtionDeviceLog.recv_date)},{addtionDeviceLog.code},{addtionDeviceLog.status},{addtionDeviceLog.bat},{addtionDeviceLog.rssi},{addtionDeviceLog.ver},{addtionDeviceLog.mode},{addtionDeviceLog.gwmac},{addtionDeviceLog.seq_current},{addtionDeviceLog.temper_threshold},{addtionDeviceLog.temper_set},{addtionDeviceLog.temper_value},{addtionDeviceLog.tic_alarm},{addtionDeviceLog.tic_temper_value},{addtionDeviceLog.tic_target_temper},{addtionDeviceLog.tic_heating},{addtionDeviceLog.pm_status},{addtionDeviceLog.pm_value}";
                    sb.AppendLine(row);

                    // Same truncated percentage as the Excel export, sent to the UI thread once
                    // per row.
                    int percent = (int)(((i + 1) * 100.0) / logData.Count);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // Once the rows are built the close button is hidden again, since cancel is no
                // longer checked during the write.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // File.WriteAllText with Encoding.UTF8 writes a byte order mark first and
                // overwrites an existing file at the path.
                File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
                return true;
            });
        }
    }
}
