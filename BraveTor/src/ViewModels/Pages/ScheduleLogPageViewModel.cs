/*
 * Shows schedule logs in pages of thirty rows, filtered by site, building, floor, a date range and
 * a MAC or device-name text, and exports logs matching the same filters to Excel or CSV. Choosing
 * a site, building or floor goes through the selection setters, which reload the lists below it
 * and the device suggestions. A search normalises the dates, stores the filter text in
 * recvSearchMacAndName and the time in dateNow, resets paging and calls LoadScheduleLogDataAsync,
 * which counts the rows, derives LastPage and fetches one page. Page moves, page jumps and column
 * sorts reuse that stored state together with CurrentPage, mPageBtnGroupCount and sortQuery.
 * getPageVisibility, InitializePageButtons and PageMove_Click keep five page-button slots in step
 * through the NumPageBtn, IsCheckPageBtn and VISI_PageBtn properties, and the export methods
 * report progress and cancellation through a LogSaveLoadingWindowViewModel.
 */
using BraveTor.Commons;
using BraveTor.Models;
using System.Windows;
using System.Windows.Input;
using BraveTor.Views.Pages;
using BraveTor.ViewModels.Windows;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Win32;
using System.Text;
using BraveTor.Views.Windows;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using BraveTor.DataBaseQueryBuilding;
using System.Globalization;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Gets OnPropertyChanged from NotifyPropertyChanged, and each setter below raises it so the
    /// page picks up new values. Some setters raise it only when the value actually changes.
    /// </summary>
    class ScheduleLogPageViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Rows of the page on screen. Loads assign a whole new collection, so the setter's
        /// notification is what refreshes the list. ColumnHeader_Click and the page jump in
        /// Search_Click refetch only while this holds at least one row.
        /// </summary>
        public ObservableCollection<ScheduleLogDataObject> ScheduleLogs
        {
            get => _ScheduleLogs;
            set
            {
                _ScheduleLogs = value;
                OnPropertyChanged(nameof(ScheduleLogs));
            }
        }
        /// <summary>
        /// Devices offered for the search box, reloaded by initSuggestions whenever the site,
        /// building or floor selection changes. Search_Click compares the typed text with each
        /// entry's SuggestionDevice and, on a match, searches by that entry's DeviceMac instead.
        /// </summary>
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
        /// Start of the date range, held as text. Save_Click and searchScheduleLog rewrite it to
        /// yyyy-MM-dd, or to an empty string when it does not parse. LoadScheduleLogDataAsync and
        /// the exports turn it back into a date with Convert.ToDateTime.
        /// </summary>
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
        /// <summary>
        /// End of the date range, held in the same text form as StartDate. searchScheduleLog also
        /// compares it with today to set dateNow and to refuse dates in the future.
        /// </summary>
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
        /// Search box text. Editing it has no effect on its own: Search_Click copies it into
        /// recvSearchMacAndName, which every log query then uses, and initSuggestions clears it.
        /// </summary>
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
        /// Log kind passed to the constructor as bType and handed to every log query.
        /// initSuggestions passes 1 and 2 through unchanged and maps any other value to 0.
        /// </summary>
        public int type
        {
            get => _type;
            set
            {
                _type = value;
                OnPropertyChanged(nameof(type));
            }
        }
        /// <summary>
        /// Visibility of the first of five page-button slots. getPageVisibility sets all five, and
        /// the last-page branch of PageMove_Click reads them to find the rightmost visible slot.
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
        /// <summary>
        /// Visibility of the list area. It stays collapsed until a recount in
        /// LoadScheduleLogDataAsync finds at least one row, and collapses again when a later
        /// recount finds none.
        /// </summary>
        public Visibility VISI_ListUI
        {
            get => _visi_ListUI;
            set
            {
                _visi_ListUI = value;
                OnPropertyChanged(nameof(VISI_ListUI));
            }
        }
        /// <summary>
        /// Set by getPageVisibility, and visible only when LastPage is above 1.
        /// </summary>
        public Visibility VISI_PageMove
        {
            get => _visi_PageMove;
            set
            {
                _visi_PageMove = value;
                OnPropertyChanged(nameof(VISI_PageMove));
            }
        }

        /// <summary>
        /// Marks slot 1 as checked. The code here only ever sets these five flags to true.
        /// PageMove_Click tests them in order from 1 to 5 and acts on the first one that is true.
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

        /// <summary>
        /// Page number shown on slot 1. It starts at 1, and InitializePageButtons,
        /// getPageVisibility, PageMove_Click and ListPaginationReset rewrite it.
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
        /// <summary>
        /// Row count from the last recount by GetScheduleLogDataAsyncCnt. It sets LastPage and
        /// VISI_ListUI, and the Excel export refuses to run when it is 1,000,000 or more.
        /// </summary>
        public long Total
        {
            get => _total;
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }
        /// <summary>
        /// One-based page number passed to the page queries. Before a jump, Search_Click clamps a
        /// typed value into the range 1 to LastPage.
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
        public string SearchCurrentPage
        {
            get => _searchCurrentPage;
            set
            {
                _searchCurrentPage = value;
                OnPropertyChanged(nameof(SearchCurrentPage));
            }
        }

        /// <summary>
        /// Number of pages: Total divided by mListPageRow, rounded up. It is 0 when Total is 0.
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

        /// <summary>
        /// Sites offered for selection. GetSiteInfo fills it from GetSiteDataListAsync for level 1
        /// users, and with the user's own site for any other level.
        /// </summary>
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
        /// A real change runs CmdSiteSearchChanged, including a change to null from searchReset.
        /// The inequality check stops a reassignment of the same object from reloading anything.
        /// </summary>
        public SiteDataObject SelectedSiteSearch
        {
            get => _selectedSiteSearch;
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

        /// <summary>
        /// Buildings of the selected site, filled by GetBuildingInfo.
        /// </summary>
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
        /// A real change runs CmdBuildingSearchChanged, which does nothing for null.
        /// </summary>
        public BuildingDataObject SelectedBuildingSearch
        {
            get => _selectedBuildingSearch;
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
        /// Set true once a site is chosen. searchReset sets it false again for level 1 users.
        /// </summary>
        public bool EnableBuildingSearch
        {
            get => _enableBuildingSearch;
            set
            {
                _enableBuildingSearch = value;
                OnPropertyChanged(nameof(EnableBuildingSearch));
            }
        }

        /// <summary>
        /// Floors of the selected building, filled by GetFloorInfo.
        /// </summary>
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
        /// Any real change, including clearing, runs CmdFloorSearchChanged, which reloads the
        /// suggestions.
        /// </summary>
        public FloorDataObject SelectedFloorSearch
        {
            get => _selectedFloorSearch;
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
        /// Set true when a building is chosen. It is cleared when a site change leaves no building
        /// selected, and by searchReset for level 2 and below.
        /// </summary>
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
        /// The constructor creates every command. Numeric parameters go through Convert.ToInt32,
        /// which throws for text that is not an integer.
        /// </summary>
        public ICommand PageLoadedCommand { get; }
        public ICommand NavigationPageCommand { get; set; }
        public ICommand Save_Click_Command { get; set; }
        public ICommand Search_Click_Command { get; set; }
        public ICommand ColumnHeader_Click_Command { get; set; }
        public ICommand PageMove_Click_Command { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand SearchResetCommand { get; }

        private ObservableCollection<ScheduleLogDataObject> _ScheduleLogs = new ObservableCollection<ScheduleLogDataObject>();
        private ObservableCollection<DeviceListDataObject> _Suggestions = new ObservableCollection<DeviceListDataObject>();
        /// <summary>
        /// Both dates default to today in yyyy-MM-dd form, taken when the view model is built.
        /// </summary>
        private string _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        private string _EndDate = DateTime.Now.ToString("yyyy-MM-dd");
        private string _MacAndNameSearch = "";
        /// <summary>
        /// The constructor replaces this with bType before any command can run.
        /// </summary>
        private int _type = 1;
        private Visibility _visi_PageBtn1;
        private Visibility _visi_PageBtn2;
        private Visibility _visi_PageBtn3;
        private Visibility _visi_PageBtn4;
        private Visibility _visi_PageBtn5;
        /// <summary>
        /// The list area and the paging controls start hidden, and stay hidden until a load
        /// recounts the rows.
        /// </summary>
        private Visibility _visi_ListUI = Visibility.Collapsed;
        private Visibility _visi_PageMove = Visibility.Collapsed;
        private bool _isCheckPageBtn1;
        private bool _isCheckPageBtn2;
        private bool _isCheckPageBtn3;
        private bool _isCheckPageBtn4;
        private bool _isCheckPageBtn5;
        /// <summary>
        /// The slots start on pages 1 to 5, the first group.
        /// </summary>
        private int _numPageBtn1 = 1;
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;
        private long _total;
        private int _currentPage = 1;
        private string _searchCurrentPage = "1";
        private int _lastPage;

        /// <summary>
        /// selectQuery_Postgre supplies the site, building, floor and suggestion lists.
        /// selectLogQuery_Postgre supplies the log counts and pages.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();

        /// <summary>
        /// Static with a single slot, so LoadScheduleLogDataAsync calls from any instance of this
        /// view model run one at a time.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);


        /// <summary>
        /// Rows per page. It is both the page size given to the queries and the divisor that turns
        /// Total into LastPage.
        /// </summary>
        private int mListPageRow = 30;
        /// <summary>
        /// One-based index of the group of five page buttons that holds CurrentPage. Group g covers
        /// pages 5g-4 to 5g, so page 7 is in group 2. getPageVisibility uses it to decide whether
        /// the last page falls inside the group on show.
        /// </summary>
        public int mPageBtnGroupCount = 1;
        /// <summary>
        /// When true, the next LoadScheduleLogDataAsync recounts Total and LastPage before
        /// fetching. ListPaginationReset sets it. PageMove_Click and ListPageChange clear it and
        /// reuse the old count.
        /// </summary>
        public bool mTotalRefresh = true;
        /// <summary>
        /// Filter text actually sent to the queries. Search_Click takes it from MacAndNameSearch
        /// and replaces it with a device MAC when the text matches a suggestion. Page moves, sorts
        /// and exports reuse it, so they follow the last search rather than the current box.
        /// </summary>
        private string recvSearchMacAndName = "";
        /// <summary>
        /// Set by searchScheduleLog: the current time to the second when the end date is today,
        /// otherwise empty. Every log query receives it.
        /// </summary>
        private string dateNow = "";
        /// <summary>
        /// Sort fragment handed to the log queries. It is a column name, then asc or desc, then a
        /// comma and a space. After ListPaginationReset it is a single space.
        /// </summary>
        private string sortQuery = "";



        private ObservableCollection<SiteDataObject> _siteCategories;
        private SiteDataObject _selectedSiteSearch;

        private ObservableCollection<BuildingDataObject> _buildingCategories;
        private BuildingDataObject _selectedBuildingSearch;
        private bool _enableBuildingSearch;

        private ObservableCollection<FloorDataObject> _floorCategories;
        private FloorDataObject _selectedFloorSearch;
        private bool _enableFloorSearch;



        private ScheduleLogPage _scheduleLogPage;
        private MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Sort state for each column, used by ColumnHeader_Click. True means that column was last
        /// sorted ascending, so its next click sorts descending. Each click clears all twelve flags
        /// before setting one, so at most one is true.
        /// </summary>
        private bool MacOrderByflag = false;
        private bool NameOrderByflag = false;
        private bool TimeOrderByflag = false;
        private bool FlameDayOfWeekOrderByflag = false;
        private bool FlameTimeOrderByflag = false;
        private bool SmokeDayOfWeekOrderByflag = false;
        private bool SmokeTimeOrderByflag = false;
        private bool TempDayOfWeekOrderByflag = false;
        private bool TempTimeOrderByflag = false;
        private bool CodeOrderByflag = false;
        private bool IDOrderByflag = false;
        private bool NoteOrderByflag = false;

        /// <summary>
        /// Cancelled and replaced at the start of each LoadScheduleLogDataAsync.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Wires the commands and keeps the main window view model, whose user level decides how
        /// the selection and reset methods behave. No data is loaded here; loading starts with
        /// PageLoadedCommand.
        /// </summary>
        public ScheduleLogPageViewModel(MainWindowViewModel mainWindowViewModel, ScheduleLogPage scheduleLogPage, byte bType)
        {
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);

            Save_Click_Command = new RelayCommand(Save_Click);
            Search_Click_Command = new RelayCommand<string>((param) => Search_Click(param));
            ColumnHeader_Click_Command = new RelayCommand<string>((param) => ColumnHeader_Click(param));
            PageMove_Click_Command = new RelayCommand<string>((param) => PageMove_Click(param));
            ListPageChangeCommand = new RelayCommand<object>((param) => ListPageChange(param));
            SearchResetCommand = new RelayCommand(CmdSearchReset);

            _scheduleLogPage = scheduleLogPage;
            _mainWindowViewModel = mainWindowViewModel;
            type = bType;
        }

        /// <summary>
        /// Fills SiteCategories according to the user's level. Level 1 gets the list from
        /// GetSiteDataListAsync with nothing selected. Any other level gets one entry built from
        /// the user's own site, and that entry is selected at once.
        /// </summary>
        private async Task GetSiteInfo()
        {
            // Starts from a fresh empty list, so the non-level-1 branches add their single entry
            // to it.
            SiteCategories = new ObservableCollection<SiteDataObject>();

            if (_mainWindowViewModel.user.level == 1)
            {
                List<SiteDataObject> mSiteData = await selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(mSiteData.Select(x => new SiteDataObject(x.id) { name = x.name }));
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                // Selecting the site here starts CmdSiteSearchChanged through the setter. That
                // method loads buildings and suggestions, and this method does not wait for it.
                SelectedSiteSearch = SiteCategories[0];
            }
            else
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                SelectedSiteSearch = SiteCategories[0];
            }
        }

        /// <summary>
        /// Does nothing until a site is chosen. Levels 1 and 2 query the buildings of the selected
        /// site and leave the choice to the user. Other levels get only their own building,
        /// selected at once, so its floors load through CmdBuildingSearchChanged.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSiteSearch != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();

                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> mBuildingData = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(mBuildingData.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> mBuildingData = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(mBuildingData.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else
                {
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                    SelectedBuildingSearch = BuildingCategories[0];
                }
            }
        }

        /// <summary>
        /// Queries floors by the selected building's id and site_id. When no building is selected,
        /// FloorCategories is left as it was.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                List<FloorDataObject> mFloorData = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);

                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(mFloorData.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }

        /// <summary>
        /// Runs from the SelectedSiteSearch setter. It first clears building and floor, and those
        /// assignments fire their own setters when they held a value: the null building is ignored,
        /// and the cleared floor reloads the suggestions. Then it loads the buildings and the
        /// suggestions for the new site.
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

            // Also reached when the site was cleared. The floor selector stays enabled only if
            // GetBuildingInfo picked a building itself, which happens for users above level 2.
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }

        /// <summary>
        /// Runs from the SelectedBuildingSearch setter and ignores null. It clears the floor, which
        /// reloads suggestions on its own, enables the floor selector, loads the floors and reloads
        /// the suggestions.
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
        /// Reloads the suggestions for the site, building and floor now selected.
        /// </summary>
        private async void CmdFloorSearchChanged()
        {
            await initSuggestions();

            await Task.CompletedTask;
        }

        /// <summary>
        /// Loads the site list, which for users above level 1 also selects their site and starts
        /// the cascade. It then fills the suggestions and resets the filters. No search runs, so
        /// the list stays hidden until the user searches.
        /// </summary>
        private async void CmdPageLoaded()
        {
            await GetSiteInfo();
            initSuggestions();
            searchReset();
        }

        /// <summary>
        /// Handles only 0, which switches the main window's frame to its logHistoryPage.
        /// </summary>
        private void CmdNavigateCommand(object para)
        {
            int page = Convert.ToInt32(para);

            if (page == 0)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
            }
        }

        /// <summary>
        /// Checks and normalises the dates, then opens the export window modally, with a view model
        /// given this instance. The export methods take the dates as normalised here, but the
        /// search text, dateNow and sort come from the last search.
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

        /// <summary>
        /// Copies the search box into recvSearchMacAndName, using a device MAC instead when the
        /// text equals a suggestion. Parameter 0 starts a new search from page 1, and parameter 1
        /// jumps to the page typed into CurrentPage. Any other value only updates the filter text.
        /// </summary>
        private async void Search_Click(string param)
        {
            recvSearchMacAndName = MacAndNameSearch;

            // Exact, case-sensitive match on the display text. With no match, the typed text
            // itself stays as the filter.
            DeviceListDataObject mData = Suggestions.FirstOrDefault(d => d.SuggestionDevice == recvSearchMacAndName);
            if (mData != null)
            {
                recvSearchMacAndName = mData.DeviceMac.ToString();
            }

            int page = Convert.ToInt32(param);


            switch (page)
            {
                case 0:
                    {
                        searchScheduleLog();
                        break;
                    }
                case 1:
                    {
                        // Clamps the typed page: a value above LastPage becomes LastPage, and zero
                        // or below becomes 1. For example, 9 with LastPage 4 jumps to page 4.
                        if (CurrentPage > LastPage)
                        {
                            CurrentPage = LastPage;
                        }
                        else if (CurrentPage <= 0)
                        {
                            CurrentPage = 1;
                        }

                        // Text that cannot be parsed stops the jump with a message. This path does
                        // not normalise the dates first, as searchScheduleLog does.
                        if (!DateTime.TryParse(StartDate, out DateTime mStartDate) || !DateTime.TryParse(EndDate, out DateTime dmEndDate))
                        {
                            MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.");
                            messageBoxWindow.ShowDialog();
                            return;
                        }
                        // Refetches only while rows are shown. This fetch has no recount and does
                        // not go through the semaphore. With an empty list, only the buttons move.
                        if (ScheduleLogs.Count > 0)
                        {
                            ScheduleLogs = await selectLogQuery_Postgre.GetScheduleLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, mStartDate, dmEndDate, dateNow, 1, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                        }

                        // The group index is CurrentPage divided by 5, rounded up: page 10 gives
                        // 10 / 5 = 2, and page 11 gives 11 / 5 + 1 = 3.
                        if (CurrentPage % 5 == 0)
                        {
                            mPageBtnGroupCount = CurrentPage / 5;
                        }
                        else
                        {
                            mPageBtnGroupCount = CurrentPage / 5 + 1;
                        }
                        // InitializePageButtons runs after getPageVisibility, so its group-aligned
                        // numbers replace any that getPageVisibility wrote.
                        getPageVisibility();
                        InitializePageButtons(CurrentPage);
                        break;
                    }
            }
        }

        /// <summary>
        /// Clears the filters allowed for the user's level, then searches with today's dates.
        /// </summary>
        private async void CmdSearchReset()
        {
            searchReset();
            searchScheduleLog();
        }

        /// <summary>
        /// Clears selections downward from the user's level. Every level up to 3 loses the floor,
        /// levels 1 and 2 also lose the building, and level 1 also loses the site. Order is floor,
        /// then building, then site, and each cleared value runs its setter's cascade. The dates go
        /// back to today and both search texts are emptied.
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
        /// Runs a fresh search. It normalises the dates, refuses an end date after today, sets
        /// dateNow, resets paging and sort, then loads with a recount.
        /// </summary>
        private async void searchScheduleLog()
        {
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.");
                messageBoxWindow.ShowDialog();
                return;
            }

            // EndDate has no time part, so it converts to midnight. Today's date is therefore
            // earlier than now and passes, while tomorrow's date is later and is refused.
            if (Convert.ToDateTime(EndDate) > DateTime.Now)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.");
                messageBoxWindow.ShowDialog();
                return;
            }

            // Both sides are yyyy-MM-dd text, so this tests whether the end date is today.
            if (EndDate == DateTime.Now.ToString("yyyy-MM-dd"))
            {
                dateNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                dateNow = "";
            }

            // Resetting paging first makes the load recount and fetch from page 1.
            ListPaginationReset();
            await LoadScheduleLogDataAsync();
        }

        /// <summary>
        /// Maps header indexes 1 to 12 to a column. A click on a column whose flag is clear sorts
        /// it ascending and sets the flag; a click while the flag is set sorts descending and
        /// clears it. An unknown index leaves sortQuery unchanged. The current page is refetched
        /// only while rows are shown, and CurrentPage and the slots stay where they are.
        /// </summary>
        private async void ColumnHeader_Click(string param)
        {
            int orderIndex = Convert.ToInt32(param);

            // A date edited into a bad format since the last search stops the sort with a
            // message.
            if (!DateTime.TryParse(StartDate, out DateTime mStartDate) || !DateTime.TryParse(EndDate, out DateTime mEndDate))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.");
                messageBoxWindow.ShowDialog();
                return;
            }

            switch (orderIndex)
            {
                case 1: // MAC
                    {
                        if (!MacOrderByflag)
                        {
                            initSortingFlag();
                            MacOrderByflag = true;
                            // Starting from a clear flag, three clicks on this header give mac
                            // asc, then mac desc, then mac asc again.
                            sortQuery = " mac asc, ";
                        }
                        else
                        {
                            initSortingFlag();
                            MacOrderByflag = false;
                            sortQuery = " mac desc, ";
                        }
                        break;
                    }
                case 2: // Name
                    {
                        if (!NameOrderByflag)
                        {
                            initSortingFlag();
                            NameOrderByflag = true;
                            sortQuery = " vf.name asc, ";
                        }
                        else
                        {
                            initSortingFlag();
                            NameOrderByflag = false;
                            sortQuery = " vf.name desc, ";
                        }
                        break;
                    }
                case 3: // Time
                    {
                        if (!TimeOrderByflag)
                        {
                            initSortingFlag();
                            TimeOrderByflag = true;
                            sortQuery = " insert_date asc, ";
                        }
                        else
                        {
                            initSortingFlag();
                            TimeOrderByflag = false;
                            sortQuery = " insert_date desc, ";
                        }
                        break;
                    }
                case 4: // Flame_Week
                    {
                        if (!FlameDayOfWeekOrderByflag)
                        {
                            initSortingFlag();
                            FlameDayOfWeekOrderByflag = true;
                            sortQuery = " flame_day_of_week asc, ";
                        }
                        else
                        {
                            initSortingFlag();
                            FlameDayOfWeekOrderByflag = false;
                            sortQuery = " flame_day_of_week desc, ";
                        }
                        break;
                    }
                case 5: // Flame_Time
                    {
                        if (!FlameTimeOrderByflag)
                        {
                            initSortingFlag();
                            FlameTimeOrderByflag = true;
                            sortQuery = " flame_time asc, ";
                        }
                        else
                        {
                            initSortingFlag();
                            FlameTimeOrderByflag = false;
                            sortQuery = " flame_time desc, ";
                        }
                        break;
                    }
                case 6: // Smoke_Week
                    {
                        if (!SmokeDayOfWeekOrderByflag)
                        {
                            initSortingFlag();
                            SmokeDayOfWeekOrderByflag = true;
                            sortQuery = " smoke_day_of_week asc, ";
                        }
                        else
                        {
                            initSortingFlag();
                            SmokeDayOfWeekOrderByflag = false;
                            sortQuery = " smoke_day_of_week desc, ";
                        }
                        break;
                    }
                case 7: // Smoke_Time
                    {
                        if (!SmokeTimeOrderByflag)
                        {
                            initSortingFlag();
                            SmokeTimeOrderByflag = true;
                            sortQuery = " smoke_time asc, ";
                        }
                        else
                        {
                            initSortingFlag();
                            SmokeTimeOrderByflag = false;
                            sortQuery = " smoke_time desc, ";
                        }
                        break;
                    }
                case 8: // Temper_Week
                    {
                        if (!TempDayOfWeekOrderByflag)
                        {
                            initSortingFlag();
                            TempDayOfWeekOrderByflag = true;
                            sortQuery = " temper_day_of_week asc, ";
                        }
                        else
                        {
                            initSortingFlag();
                            TempDayOfWeekOrderByflag = false;
                            sortQuery = " temper_day_of_week desc, ";
                        }
                        break;
                    }
                case 9: // Temper_Time
                    {
                        if (!TempTimeOrderByflag)
                        {
                            initSortingFlag();
                            TempTimeOrderByflag = true;
                            sortQuery = " temper_time asc, ";
                        }
                        else
                        {
                            initSortingFlag();
                            TempTimeOrderByflag = false;
                            sortQuery = " temper_time desc, ";
                        }
                        break;
                    }
                case 10: // Code
                    {
                        if (!CodeOrderByflag)
                        {
                            initSortingFlag();
                            CodeOrderByflag = true;
                            sortQuery = " code asc, ";
                        }
                        else
                        {
                            initSortingFlag();
                            CodeOrderByflag = false;
                            sortQuery = " code desc, ";
                        }
                        break;
                    }
                case 11: // ID
                    {
                        if (!IDOrderByflag)
                        {
                            initSortingFlag();
                            IDOrderByflag = true;
                            sortQuery = " login_id asc, ";
                        }
                        else
                        {
                            initSortingFlag();
                            IDOrderByflag = false;
                            sortQuery = " login_id desc, ";
                        }
                        break;
                    }
                case 12: // Note
                    {
                        if (!NoteOrderByflag)
                        {
                            initSortingFlag();
                            NoteOrderByflag = true;
                            sortQuery = " note asc, ";
                        }
                        else
                        {
                            initSortingFlag();
                            NoteOrderByflag = false;
                            sortQuery = " note desc, ";
                        }
                        break;
                    }
            }

            // Same call as a page load, but without the semaphore or a recount, so Total and
            // LastPage stay as they were.
            if (ScheduleLogs.Count > 0)
            {
                ScheduleLogs = await selectLogQuery_Postgre.GetScheduleLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, mStartDate, mEndDate, dateNow, 1, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
            }
        }

        /// <summary>
        /// Parameters 1 to 4 go to the first page, the previous page, the next page and the last
        /// page. Each branch moves CurrentPage and the checked slot, and renumbers the slots when
        /// it crosses into another group. The shared tail then loads that page without a recount.
        /// Nothing loads when the page is already at the boundary, or for any other parameter.
        /// </summary>
        private async void PageMove_Click(string param)
        {
            int page = Convert.ToInt32(param);
            switch (page)
            {
                case 1:
                    {
                        if (CurrentPage == 1)
                        {
                            return;
                        }
                        // Goes back to group 1, with slots showing pages 1 to 5 and slot 1
                        // checked.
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
                    }
                case 2:
                    {
                        if (CurrentPage == 1)
                        {
                            return;
                        }
                        // Stepping back from slot 1 crosses into the previous group: page 6 on
                        // slot 1 becomes page 5 on slot 5 in group 1, with slots showing 1 to 5.
                        // From any other slot, the check moves one slot to the left.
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
                        else if (IsCheckPageBtn2)
                        {
                            IsCheckPageBtn1 = true;
                            CurrentPage--;
                        }
                        else if (IsCheckPageBtn3)
                        {
                            IsCheckPageBtn2 = true;
                            CurrentPage--;
                        }
                        else if (IsCheckPageBtn4)
                        {
                            IsCheckPageBtn3 = true;
                            CurrentPage--;
                        }
                        else if (IsCheckPageBtn5)
                        {
                            IsCheckPageBtn4 = true;
                            CurrentPage--;
                        }
                        break;
                    }
                case 3:
                    {
                        if (CurrentPage == LastPage)
                        {
                            return;
                        }
                        // Stepping forward within the group moves the check one slot to the right.
                        // Stepping forward from slot 5 opens the next group.
                        if (IsCheckPageBtn1)
                        {
                            IsCheckPageBtn2 = true;
                            CurrentPage++;
                        }
                        else if (IsCheckPageBtn2)
                        {
                            IsCheckPageBtn3 = true;
                            CurrentPage++;
                        }
                        else if (IsCheckPageBtn3)
                        {
                            IsCheckPageBtn4 = true;
                            CurrentPage++;
                        }
                        else if (IsCheckPageBtn4)
                        {
                            IsCheckPageBtn5 = true;
                            CurrentPage++;
                        }
                        else if (IsCheckPageBtn5)
                        {
                            // Example: page 5 on slot 5 with LastPage 7 becomes page 6 in group 2.
                            // getPageVisibility sees 7 < 10 and 7 % 5 = 2, so only slots 1 and 2
                            // stay visible, showing pages 6 and 7.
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
                    }
                case 4:
                    {
                        if (CurrentPage == LastPage)
                        {
                            return;
                        }
                        CurrentPage = LastPage;
                        // The group is LastPage / 5 + 1. For LastPage 12 that is group 3; since 12
                        // < 15 and 12 % 5 = 2, slots 1 and 2 stay visible, and the checks below
                        // put page 12 on slot 2 and page 11 on slot 1.
                        mPageBtnGroupCount = LastPage / 5 + 1;
                        // With five pages or fewer, the slot visibility from the last recount is
                        // kept.
                        if (LastPage > 5)
                        {
                            getPageVisibility();
                        }

                        // The rightmost visible slot gets the last page and is checked, and the
                        // slots to its left count down from it.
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
                    }
                default:
                    {
                        return;
                    }
            }
            // Page moves keep Total and LastPage from the last recount.
            mTotalRefresh = false;
            await LoadScheduleLogDataAsync();
        }

        /// <summary>
        /// Loads the page given by the parameter, without a recount. Negative values are ignored.
        /// The checked slot, the slot numbers and mPageBtnGroupCount are not changed here.
        /// </summary>
        private async void ListPageChange(object param)
        {
            int page = Convert.ToInt32(param);
            if (page > -1)
            {
                CurrentPage = page;
                mTotalRefresh = false;
                await LoadScheduleLogDataAsync();
            }
        }

        /// <summary>
        /// Loads the current page of logs, and recounts the total and page count first when
        /// mTotalRefresh is set. A call made while another load is running waits for it and then
        /// runs. Because the semaphore is static, this applies across every instance of this view
        /// model.
        /// </summary>
        private async Task LoadScheduleLogDataAsync()
        {
            // Waits its turn on the shared semaphore. The finally block releases it on every path,
            // including the early return and caught exceptions.
            await _semaphore.WaitAsync();
            try
            {
                // 기존 작업 취소
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // Convert.ToDateTime throws for text that does not parse. The catch below writes
                // that error to the console, and the list keeps its previous rows.
                DateTime mStartDate = Convert.ToDateTime(StartDate);
                DateTime mEndDate = Convert.ToDateTime(EndDate);

                if (mTotalRefresh)
                {
                    Total = await selectLogQuery_Postgre.GetScheduleLogDataAsyncCnt(CurrentPage, mListPageRow, recvSearchMacAndName, mStartDate, mEndDate, dateNow, type, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                    if (Total < 1)
                    {
                        VISI_ListUI = Visibility.Collapsed;
                    }
                    else
                    {
                        VISI_ListUI = Visibility.Visible;
                    }

                    // LastPage is Total divided by mListPageRow, rounded up. For 61 rows, 61 % 30
                    // = 1, so 61 / 30 + 1 = 3 pages; 60 rows give exactly 2.
                    if (Total % mListPageRow > 0)
                    {
                        LastPage = Convert.ToInt32(Total / mListPageRow) + 1;
                    }
                    else
                    {
                        LastPage = Convert.ToInt32(Total / mListPageRow);
                    }

                    // Recomputes slot visibility from the new LastPage before the page itself is
                    // fetched.
                    getPageVisibility();
                }
                // The page fetch runs whether or not there was a recount, and its result replaces
                // ScheduleLogs.
                ScheduleLogs = await selectLogQuery_Postgre.GetScheduleLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, mStartDate, mEndDate, dateNow, 1, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                if (token.IsCancellationRequested)
                {
                    return;
                }
            }
            catch (TaskCanceledException)
            {
                // 작업이 취소되었을 때 예외를 무시하거나 처리
            }
            catch (Exception ex)
            {
                // 기타 예외 처리
                Console.WriteLine($"Error: {ex.Message}");
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Parses with DateTime.TryParse under the current culture and returns the date as
        /// yyyy-MM-dd, dropping any time part. Text that does not parse, including null, gives an
        /// empty string, which the callers reject with an error message.
        /// </summary>
        private string IsValidDateFormatRetStr(string input)
        {
            if (DateTime.TryParse(input, out var mResultDate))
            {
                return mResultDate.ToString("yyyy-MM-dd");
            }
            return "";
        }

        /// <summary>
        /// Shows as many slots as the last group needs. When LastPage falls before the end of the
        /// current group (LastPage &lt; mPageBtnGroupCount * 5), only LastPage % 5 slots stay
        /// visible, numbered upward from CurrentPage, and a remainder of 0 shows all five.
        /// Otherwise all five show and their numbers are left alone. For example, LastPage 7 in
        /// group 2 leaves two slots, while LastPage 10 in group 2 fails the test and shows five.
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
                // The last page lies beyond this group, so all five slots show, keeping the
                // numbers the caller set.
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
        /// Places currentPage on its slot within a group of five that starts just after a multiple
        /// of five. The remainder of currentPage / 5 picks the slot, with 0 meaning slot 5, and the
        /// other slots count out from it. For example, 13 % 5 = 3, so slot 3 is checked and the
        /// slots show 11 to 15. Visibility is not changed here.
        /// </summary>
        private void InitializePageButtons(int currentPage)
        {
            int cPage = currentPage % 5;
            if (cPage == 1)
            {
                NumPageBtn1 = currentPage;
                NumPageBtn2 = currentPage + 1;
                NumPageBtn3 = currentPage + 2;
                NumPageBtn4 = currentPage + 3;
                NumPageBtn5 = currentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if (cPage == 2)
            {
                NumPageBtn1 = currentPage - 1;
                NumPageBtn2 = currentPage;
                NumPageBtn3 = currentPage + 1;
                NumPageBtn4 = currentPage + 2;
                NumPageBtn5 = currentPage + 3;
                IsCheckPageBtn2 = true;
            }
            else if (cPage == 3)
            {
                NumPageBtn1 = currentPage - 2;
                NumPageBtn2 = currentPage - 1;
                NumPageBtn3 = currentPage;
                NumPageBtn4 = currentPage + 1;
                NumPageBtn5 = currentPage + 2;
                IsCheckPageBtn3 = true;
            }
            else if (cPage == 4)
            {
                NumPageBtn1 = currentPage - 3;
                NumPageBtn2 = currentPage - 2;
                NumPageBtn3 = currentPage - 1;
                NumPageBtn4 = currentPage;
                NumPageBtn5 = currentPage + 1;
                IsCheckPageBtn4 = true;
            }
            else if (cPage == 0)
            {
                NumPageBtn1 = currentPage - 4;
                NumPageBtn2 = currentPage - 3;
                NumPageBtn3 = currentPage - 2;
                NumPageBtn4 = currentPage - 1;
                NumPageBtn5 = currentPage;
                IsCheckPageBtn5 = true;
            }
        }//선택된 페이지 보여주기.


        /// <summary>
        /// Puts paging back to page 1 in group 1, with slots 1 to 5 and slot 1 checked. It sets the
        /// sort to a single space and asks the next load for a recount.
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
        /// Clears the direction flag of every column. ColumnHeader_Click calls it before setting
        /// the clicked column's flag.
        /// </summary>
        private void initSortingFlag()
        {
            MacOrderByflag = false;
            NameOrderByflag = false;
            TimeOrderByflag = false;
            FlameDayOfWeekOrderByflag = false;
            FlameTimeOrderByflag = false;
            SmokeDayOfWeekOrderByflag = false;
            SmokeTimeOrderByflag = false;
            TempDayOfWeekOrderByflag = false;
            TempTimeOrderByflag = false;
            CodeOrderByflag = false;
            IDOrderByflag = false;
            NoteOrderByflag = false;
        }

        /// <summary>
        /// Maps type to the LogType for the suggestion query: 1 and 2 pass through, and anything
        /// else becomes 0. It clears the search box, then reloads suggestions for the current site,
        /// building and floor, any of which may be null.
        /// </summary>
        private async Task initSuggestions()
        {
            int LogType = 0;

            switch (type)
            {
                case 1:
                    LogType = 1;
                    break;
                case 2:
                    LogType = 2;
                    break;
            }

            MacAndNameSearch = "";
            Suggestions = await selectQuery_Postgre.GetFireSensorSuggestionsAsync(SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, LogType);
        }

        #region ShowSaveFileDialog
        /// <summary>
        /// Excel export. It refuses when the last count reached 1,000,000, asks for a file name,
        /// fetches the matching logs, then writes them on a worker thread while the loading window
        /// shows progress. The loading window is closed on refusal, on a cancelled file dialog, on
        /// an empty result and after the write.
        /// </summary>
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            if (Total >= 1000000)
            {
                new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.").ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }
            // Invariant culture keeps the timestamp in the default file name independent of the
            // user's locale.
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                Title = "엑셀 파일 저장",
                FileName = $"화재_스케줄로그_{timestamp}.xlsx",
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                // The close button stays hidden while the rows are fetched and reappears for the
                // write, where SaveToExcelAsync checks isCancel before each row.
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                ObservableCollection<ScheduleLogDataObject> logData = new ObservableCollection<ScheduleLogDataObject>();
                // Uses the same filters, sort, dateNow and search text as the list. The seventh
                // argument is 0 here, where page loads pass 1.
                logData = await selectLogQuery_Postgre.GetScheduleLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                // A null or empty result stops before any file is written, with an error message.
                if (logData == null || logData.Count == 0)
                {
                    new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.").ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }

                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                string filePath = saveFileDialog.FileName;

                try
                {
                    // An exception from the write goes to the catch below and shows the failure
                    // message. Examples are a MAC that does not convert to a number, a time string
                    // too short, or a file that cannot be opened.
                    bool isSuccess = await SaveToExcelAsync(logData, filePath, logSaveLoadingWindowViewModel);
                    if (isSuccess)
                    {
                        new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.").ShowDialog();
                    }
                    else
                    {
                        new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.").ShowDialog();
                    }
                }
                catch
                {
                    new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.").ShowDialog();
                }
                // Closed after the result message, whether the write succeeded, was cancelled or
                // threw.
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }
        #region Export Excel
        /// <summary>
        /// Builds the workbook on a thread-pool thread, with the header in row 0 and one row per
        /// log from row 1. Nothing reaches the disk until every row is built, so returning false on
        /// cancellation leaves no file behind. UI updates go through Dispatcher.Invoke because this
        /// code runs off the UI thread.
        /// </summary>
        private async Task<bool> SaveToExcelAsync(ObservableCollection<ScheduleLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                // 새로운 엑셀 워크북 생성
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("LogData");

                // 헤더 추가
                IRow headerRow = sheet.CreateRow(0);
                string[] headers = { "No", "MAC", "Name", "Time", "Flame_Week", "Flame_Time", "Smoke_Week", "Smoke_Time", "Temper_Week", "Temper_Time", "Code", "User_ID", "Note" };

                for (int i = 0; i < headers.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(headers[i]);
                }

                // 데이터 추가
                for (int i = 0; i < logData.Count; i++)
                {
                    // Checked before each row, so a cancel takes effect at the next row.
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }
                    IRow dataRow = sheet.CreateRow(i + 1);
                    ScheduleLogDataObject log = logData[i];

                    // A blank device name is replaced inside the log object itself, so anything
                    // else holding these objects sees the change.
                    if (string.IsNullOrWhiteSpace(log.device_name))
                    {
                        log.device_name = "삭제된 감지기";
                    }
                    // Column 0 holds the one-based row number.
                    dataRow.CreateCell(0).SetCellValue(i + 1);
                    // The MAC is stored as a numeric cell by parsing its text as a 64-bit integer.
                    // Text that is not a decimal integer throws.
                    dataRow.CreateCell(1).SetCellValue(Convert.ToInt64(log.mac.ToString()));
                    dataRow.CreateCell(2).SetCellValue(log.device_name);
                    // Keeps the first 19 characters of insert_date. A shorter string throws
                    // ArgumentOutOfRangeException.
                    dataRow.CreateCell(3).SetCellValue(log.insert_date.Substring(0, 19));
                    dataRow.CreateCell(4).SetCellValue(log.str_flame_week);
                    dataRow.CreateCell(5).SetCellValue(log.flame_time);
                    dataRow.CreateCell(6).SetCellValue(log.str_smoke_week);
                    dataRow.CreateCell(7).SetCellValue(log.smoke_time);
                    dataRow.CreateCell(8).SetCellValue(log.str_temper_week);
                    dataRow.CreateCell(9).SetCellValue(log.temper_time);
                    dataRow.CreateCell(10).SetCellValue(log.str_code);
                    dataRow.CreateCell(11).SetCellValue(log.login_id);
                    dataRow.CreateCell(12).SetCellValue(log.note);

                    // 진행률 업데이트
                    int progress = (int)((i + 1) * 100d / logData.Count);
                    // Progress is the share of rows done, truncated: row 1 of 3 gives 33, and row
                    // 3 of 3 gives 100. Invoke blocks this worker until the UI thread has applied
                    // the value.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = progress;
                    });
                }

                // NPOI column widths are in units of 1/256 of a character, so 20 * 100 = 2000 is
                // about eight characters wide.
                sheet.SetColumnWidth(0, 20 * 100);
                sheet.SetColumnWidth(1, 40 * 100);
                sheet.SetColumnWidth(2, 80 * 100);
                sheet.SetColumnWidth(3, 60 * 100);
                sheet.SetColumnWidth(4, 60 * 100);
                sheet.SetColumnWidth(5, 60 * 100);
                sheet.SetColumnWidth(6, 60 * 100);
                sheet.SetColumnWidth(7, 60 * 100);
                sheet.SetColumnWidth(8, 60 * 100);
                sheet.SetColumnWidth(9, 60 * 100);
                sheet.SetColumnWidth(10, 30 * 100);
                sheet.SetColumnWidth(11, 60 * 100);
                sheet.SetColumnWidth(12, 80 * 100);

                // 로딩 창 상태 변경
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The close button is hidden again for the final file write, which the per-row
                    // cancel check does not cover.
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // 엑셀 파일 저장
                using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    // The stream was opened with FileMode.Create, so an existing file of that name
                    // is replaced.
                    workbook.Write(file);
                }

                // 자원 해제
                ((NPOI.Util.ICloseable)workbook).Close();
                return true;
            });
        }
        #endregion
        /// <summary>
        /// Same flow as the Excel export, without the row-count limit.
        /// </summary>
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV 파일 (*.csv)|*.csv",
                Title = "CSV 파일 저장",
                FileName = $"화재_스케줄로그_{timestamp}.csv",
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                ObservableCollection<ScheduleLogDataObject> logData = new ObservableCollection<ScheduleLogDataObject>();
                logData = await selectLogQuery_Postgre.GetScheduleLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                if (logData == null || logData.Count == 0)
                {
                    new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.").ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }

                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                string filePath = saveFileDialog.FileName;

                try
                {
                    bool isSuccess = await SaveToCsvAsync(logData, filePath, logSaveLoadingWindowViewModel);
                    if (isSuccess)
                    {
                        new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.").ShowDialog();
                    }
                    else
                    {
                        new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.").ShowDialog();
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

        /// <summary>
        /// Builds the whole CSV text in memory on a thread-pool thread and writes it in one call at
        /// the end, so a cancellation before then writes nothing. The header has thirteen names.
        /// Each data line starts with an unquoted row number, followed by the twelve fields.
        /// </summary>
        private async Task<bool> SaveToCsvAsync(ObservableCollection<ScheduleLogDataObject> logData, string filePath,
            LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                StringBuilder sb = new StringBuilder();

                // 헤더 추가
                sb.AppendLine("No,Mac,Name,Time,Flame_Week,Flame_Time,Smoke_Week,Smoke_Time,Temper_Week,Temper_Time,Code,User_ID,Note");

                // 데이터 리스트를 CSV 문자열로 변환
                for (int i = 0; i < logData.Count; i++)
                {
                    // Checked before each line, so a cancel takes effect at the next line.
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }
                    var item = logData[i];

                    // Replaces a blank device name the same way as the Excel export, writing into
                    // the shared object.
                    if (string.IsNullOrWhiteSpace(item.device_name))
                    {
                        item.device_name = "삭제된 감지기";
                    }

                    // Fields are joined with commas. Any value holding a comma, quote or newline
                    // is wrapped in quotes, with inner quotes doubled.
                    sb.AppendLine($"{i + 1},{CsvText.Field(item.mac)},{CsvText.Field(item.device_name)},{CsvText.Field(item.insert_date.Substring(0, 19))},{CsvText.Field(item.str_flame_week)},{CsvText.Field(item.flame_time)},{CsvText.Field(item.str_smoke_week)},{CsvText.Field(item.smoke_time)},{CsvText.Field(item.str_temper_week)},{CsvText.Field(item.temper_time)},{CsvText.Field(item.str_code)},{CsvText.Field(item.login_id)},{CsvText.Field(item.note)}");

                    // 진행률 업데이트
                    int progress = (int)((i + 1) * 100d / logData.Count);
                    // Passes the progress value to the UI thread, as the Excel writer does.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = progress;
                    });
                }

                // 로딩 창 상태 변경
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // CSV 파일로 저장
                File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);

                // The write above uses Encoding.UTF8, so the file starts with a UTF-8 byte order
                // mark. An I/O failure there throws to the caller's catch.
                return true;
            });
        }
        #endregion
    }
}
