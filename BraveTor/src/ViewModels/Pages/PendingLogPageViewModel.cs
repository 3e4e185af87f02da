/*
 * Drives a paged, sortable list of pending log rows, filtered by a date range, a MAC or name text,
 * a device type and a cascading site, building and floor choice, and exports the whole filtered
 * set to Excel or CSV. Page load fills the site list, and setting a site, building or floor
 * selection cascades through the setters into the lower lists and the suggestion list. A search
 * checks the dates, resets paging and calls LoadPendingLogDataAsync, which counts the rows when
 * asked, derives LastPage and loads one page of 30 rows. The pager keeps CurrentPage, LastPage,
 * mPageBtnGroupCount and the five button numbers, checks and visibilities, and every paging method
 * must keep them in step. Save_Click opens a modal loading window whose view model gets this
 * instance; the two internal export methods take that view model to show progress, watch for
 * cancel and close the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using BraveTor.Views.Windows;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// View model for the pending log page: the filter state, the pager state and the export
    /// routines all live here and are bound by the page's view.
    /// </summary>
    public class PendingLogPageViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Static, so loads from every instance of this view model share one gate and run one at a
        /// time; it starts with a count of 1, so it acts as a mutex.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Each query replaces the whole collection instead of editing it, so the setter's change
        /// notice is what rebinds the list. The refresh and sort paths only query again when this
        /// already holds rows.
        /// </summary>
        private ObservableCollection<PendingLogDataObject> _PendingLogs = new ObservableCollection<PendingLogDataObject> { };
        public ObservableCollection<PendingLogDataObject> PendingLogs
        {
            get { return _PendingLogs; }
            set
            {
                _PendingLogs = value;
                OnPropertyChanged("PendingLogs");
            }
        }
        /// <summary>
        /// Devices offered as completions for the search box. Search_Click looks up the typed text
        /// among their SuggestionDevice values and, on a match, searches by that device's MAC.
        /// </summary>
        private ObservableCollection<DeviceListDataObject> _Suggestions = new ObservableCollection<DeviceListDataObject> { };

        public ObservableCollection<DeviceListDataObject> Suggestions
        {
            get { return _Suggestions; }
            set
            {
                _Suggestions = value;
                OnPropertyChanged("Suggestions");
            }
        }

        /// <summary>
        /// Dates are held as text and start as today in yyyy-MM-dd. Search and save write them back
        /// through IsValidDateFormatRetStr, so after a search they hold the normalised form or an
        /// empty string on failure.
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
        /// The text being typed. It only becomes a filter when Search_Click copies it into
        /// recvSearchMacAndName, so paging and sorting keep using the text of the last search
        /// rather than what is in the box now. initSuggestions clears it whenever the hierarchy
        /// selection changes.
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
        /// Device type taken from the constructor. It goes to every count, list and export query,
        /// and initSuggestions turns it into the suggestion device type.
        /// </summary>
        private int _type = 1;

        public int type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged("type");
            }
        }
        #region -> Page UI Visibility
        /// <summary>
        /// The five page-button visibilities are set only by getPageVisibility, which hides the
        /// buttons past LastPage when the last group of five is partial.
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
        /// Starts collapsed and becomes visible only after a count returns at least one row, so the
        /// list area stays hidden until the first search finds data.
        /// </summary>
        private Visibility _visi_ListUI = Visibility.Collapsed;
        public Visibility VISI_ListUI
        {
            get { return _visi_ListUI; }
            set
            {
                _visi_ListUI = value;
                OnPropertyChanged("VISI_ListUI");
            }
        }

        /// <summary>
        /// The first, previous, next and last controls; getPageVisibility shows them only when
        /// LastPage is above 1.
        /// </summary>
        private Visibility _visi_PageMove = Visibility.Collapsed;
        public Visibility VISI_PageMove
        {
            get { return _visi_PageMove; }
            set
            {
                _visi_PageMove = value;
                OnPropertyChanged("VISI_PageMove");
            }
        }
        #endregion

        #region -> Button UI Check
        /// <summary>
        /// Checked state of each page button. The code here only ever assigns true, and it assigns
        /// it to the button that holds CurrentPage.
        /// </summary>
        private bool _isCheckPageBtn1;

        public bool IsCheckPageBtn1
        {
            get { return _isCheckPageBtn1; }
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged("IsCheckPageBtn1");
            }
        }

        private bool _isCheckPageBtn2;

        public bool IsCheckPageBtn2
        {
            get { return _isCheckPageBtn2; }
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged("IsCheckPageBtn2");
            }
        }

        private bool _isCheckPageBtn3;

        public bool IsCheckPageBtn3
        {
            get { return _isCheckPageBtn3; }
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged("IsCheckPageBtn3");
            }
        }

        private bool _isCheckPageBtn4;

        public bool IsCheckPageBtn4
        {
            get { return _isCheckPageBtn4; }
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged("IsCheckPageBtn4");
            }
        }

        private bool _isCheckPageBtn5;

        public bool IsCheckPageBtn5
        {
            get { return _isCheckPageBtn5; }
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged("IsCheckPageBtn5");
            }
        }
        #endregion

        #region -> Page Button Numbering Property
        /// <summary>
        /// Page number shown on each of the five buttons, 1 to 5 at start. getPageVisibility,
        /// InitializePageButtons, PageMove_Click and ListPaginationReset all rewrite them, so the
        /// button that holds CurrentPage must stay the checked one.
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
        /// Row count from the last count query. LastPage is derived from it, and the Excel export
        /// refuses to run when it is at or above one million.
        /// </summary>
        private long _total;

        public long Total
        {
            get { return _total; }
            set
            {
                _total = value;
                OnPropertyChanged("Total");
            }
        }
        /// <summary>
        /// One-based page index sent to the list query.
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
        private string _searchCurrentPage = "1";
        public string SearchCurrentPage
        {
            get { return _searchCurrentPage; }
            set
            {
                _searchCurrentPage = value;
                OnPropertyChanged("SearchCurrentPage");
            }
        }
        /// <summary>
        /// Number of pages: Total divided by 30, rounded up. Total 61 gives 3, Total 60 gives 2 and
        /// Total 0 gives 0.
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

        #region -> Site, Building, Floor, Zone Filter Properties
        private ObservableCollection<SiteDataObject> _siteCategories;
        public ObservableCollection<SiteDataObject> SiteCategories
        {
            get { return _siteCategories; }
            set
            {
                _siteCategories = value;
                OnPropertyChanged(nameof(SiteCategories));
            }
        }
        /// <summary>
        /// The early return on an equal value stops a repeated assignment from running the cascade
        /// again. Each real change runs CmdSiteSearchChanged, which clears the building and floor
        /// and reloads the lower lists.
        /// </summary>
        private SiteDataObject _selectedSiteSearch;
        public SiteDataObject SelectedSiteSearch
        {
            get { return _selectedSiteSearch; }
            set
            {
                if (_selectedSiteSearch == value) return;
                _selectedSiteSearch = value;
                OnPropertyChanged(nameof(SelectedSiteSearch));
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
                OnPropertyChanged(nameof(BuildingCategories));
            }
        }
        /// <summary>
        /// Same guard as the site setter. A real change runs CmdBuildingSearchChanged, which
        /// reloads floors only when the new value is not null.
        /// </summary>
        private BuildingDataObject _selectedBuildingSearch;
        public BuildingDataObject SelectedBuildingSearch
        {
            get { return _selectedBuildingSearch; }
            set
            {
                if (_selectedBuildingSearch == value) return;
                _selectedBuildingSearch = value;
                OnPropertyChanged(nameof(SelectedBuildingSearch));
                CmdBuildingSearchChanged();
            }
        }
        /// <summary>
        /// Becomes true once a site is chosen. searchReset sets it back to false only for level 1
        /// or lower.
        /// </summary>
        private bool _enableBuildingSearch = false;
        public bool EnableBuildingSearch
        {
            get { return _enableBuildingSearch; }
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
                OnPropertyChanged(nameof(FloorCategories));
            }
        }
        /// <summary>
        /// Any real change, including a change to null, reloads the suggestions through
        /// CmdFloorSearchChanged.
        /// </summary>
        private FloorDataObject _selectedFloorSearch;
        public FloorDataObject SelectedFloorSearch
        {
            get { return _selectedFloorSearch; }
            set
            {
                if (_selectedFloorSearch == value) return;
                _selectedFloorSearch = value;
                OnPropertyChanged(nameof(SelectedFloorSearch));
                CmdFloorSearchChanged();
            }
        }
        /// <summary>
        /// Turned on when a building is chosen and off when the building is cleared, either by
        /// searchReset or by a site change that leaves no building selected.
        /// </summary>
        private bool _enableFloorSearch = false;
        public bool EnableFloorSearch
        {
            get { return _enableFloorSearch; }
            set
            {
                _enableFloorSearch = value;
                OnPropertyChanged(nameof(EnableFloorSearch));
            }
        }
        #endregion

        #region -> Command Properties
        /// <summary>
        /// Wired in the constructor. Commands that take a parameter receive it as a string or
        /// object and convert it to an int code.
        /// </summary>
        public ICommand PageLoadedCommand { get; }
        public ICommand NavigationPageCommand { get; set; }
        public ICommand Save_Click_Command { get; set; }
        public ICommand Search_Click_Command { get; set; }
        public ICommand ColumnHeader_Click_Command { get; set; }
        public ICommand PageMove_Click_Command { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand SearchResetCommand { get; }
        #endregion

        /// <summary>
        /// Query helpers: the first serves sites, buildings, floors and suggestions, the second
        /// serves pending-log counts and rows.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();
        #region -> Building UI Visibility
        /// <summary>
        /// Rows per page. It feeds LastPage and each list query.
        /// </summary>
        int mListPageRow = 30;
        /// <summary>
        /// One-based index of the block of five page buttons being shown: group g covers pages 5g-4
        /// to 5g, so page 7 falls in group 2, which covers pages 6 to 10.
        /// </summary>
        public int mPageBtnGroupCount = 1;
        /// <summary>
        /// When true, the next load runs the count again and recomputes LastPage and the button
        /// visibility. Paging sets it false so that the count from the search is reused.
        /// </summary>
        public bool mTotalRefresh = true;
        #endregion
        #region -> Sorting Flags
        /// <summary>
        /// At most one flag is true at a time, and a true flag means its column is now sorted
        /// ascending, so the next click on that column switches it to descending.
        /// </summary>
        private bool MacOrderByflag;
        private bool NameOrderByflag;
        private bool StartTimeOrderByflag;
        private bool EndTimeOrderByflag;
        #endregion
        #region -> Recv Search Properties
        private MainWindowViewModel _mainWindowViewModel;
        private PendingLogPage _pendingLogPage;
        /// <summary>
        /// The filter value the queries actually receive: the typed text, or a device MAC when the
        /// text matched a suggestion.
        /// </summary>
        private string recvSearchMacAndName = "";
        /// <summary>
        /// Set by searchPendingLog to the current timestamp when the end date is today, and to
        /// empty otherwise. It is passed with every count, list and export query.
        /// </summary>
        private string dateNow = "";
        /// <summary>
        /// Fragment passed into the list queries, such as " mac asc, " with its trailing comma.
        /// ListPaginationReset sets it back to a single space, so each new search drops the column
        /// sort.
        /// </summary>
        string sortQuery = string.Empty;
        #endregion
        #region -> DB List Cancel
        /// <summary>
        /// Replaced on each load after the previous one is cancelled. The queries take no token;
        /// the token is read once after the list query returns.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        #endregion
        #region -> Constructor
        /// <summary>
        /// Wires each command and keeps the main window view model (the user and the frame) and the
        /// page. The byte is widened into type.
        /// </summary>
        public PendingLogPageViewModel(MainWindowViewModel mainWindowViewModel, PendingLogPage pendingLogPage, byte b_type)
        {
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            Save_Click_Command = new RelayCommand(Save_Click);
            Search_Click_Command = new RelayCommand<string>((param) => Search_Click(param));
            ColumnHeader_Click_Command = new RelayCommand<string>((param) => ColumnHeader_Click(param));
            PageMove_Click_Command = new RelayCommand<string>((param) => PageMove_Click(param));
            ListPageChangeCommand = new RelayCommand<object>((param) => ListPageChange(param));
            SearchResetCommand = new RelayCommand(CmdSearchReset);

            _pendingLogPage = pendingLogPage;
            _mainWindowViewModel = mainWindowViewModel;

            type = b_type;
        }
        #endregion
        /// <summary>
        /// Fills the site list by user level. Level 1 gets every site from the database and nothing
        /// selected. Any other level gets only the user's own site, which is selected at once, and
        /// that runs the building cascade through the setter.
        /// </summary>
        private async Task GetSiteInfo()
        {
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if(_mainWindowViewModel.user.level == 1)    //최고관리자
            {
                var sites = await selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(sites.Select(x => new SiteDataObject(x.id) { name = x.name}));

                return;
            }
            else if(_mainWindowViewModel.user.level == 2)   //사업장 관리자
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                SelectedSiteSearch = SiteCategories[0];
                return;
            }

            SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
            SelectedSiteSearch = SiteCategories[0];
        }
        /// <summary>
        /// Does nothing until a site is chosen. Levels 1 and 2 load the site's buildings and leave
        /// the choice open. Any other level gets only the user's building, and selecting it runs
        /// the floor cascade through the setter.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSiteSearch != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)   //최고관리자
                {
                    var buildings = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildings.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));

                    return;
                }
                else if (_mainWindowViewModel.user.level == 2)  //사업장 관리자
                {
                    var buildings = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildings.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));

                    return;
                }

                BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                SelectedBuildingSearch = BuildingCategories[0];
            }
        }
        /// <summary>
        /// Loads the floors of the chosen building and leaves the floor unselected. The building's
        /// site_id goes with its id.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                var floors = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);

                FloorCategories = new ObservableCollection<FloorDataObject>();
                // 결과를 코드에서 바로 저장
                FloorCategories = new ObservableCollection<FloorDataObject>(floors.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }
        /// <summary>
        /// Started from the site setter and not awaited, so the setter returns before the lists
        /// reload. Clearing the building does nothing further, because that cascade ignores null,
        /// but clearing a floor that was set reloads the suggestions through its setter.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            if (SelectedSiteSearch != null)
            {
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;

                // For levels above 2 this selects the user's building, and that setter enables the
                // floor box before this method reaches its final check.
                await GetBuildingInfo();
                await initSuggestions();
            }
            // Also runs when the site was cleared, so a reset leaves the floor box disabled
            // whenever no building remains.
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }
        /// <summary>
        /// A building cleared to null does nothing here; only a new building clears the floor,
        /// enables the floor box and reloads the floors and then the suggestions.
        /// </summary>
        private async void CmdBuildingSearchChanged()
        {
            if (SelectedBuildingSearch != null)
            {
                SelectedFloorSearch = null;
                EnableFloorSearch = true;
                await GetFloorInfo();
                await initSuggestions();

                return;
            }
        }
        /// <summary>
        /// Reloads the suggestions for every floor change, a change to null included, so the
        /// completions always follow the narrowest selection.
        /// </summary>
        private async void CmdFloorSearchChanged()
        {
            await initSuggestions();

            await Task.CompletedTask;
        }
        /// <summary>
        /// The site list must exist before searchReset clears or keeps selections by level. No
        /// search runs here, so the list stays hidden until the user searches.
        /// </summary>
        private async void CmdPageLoaded()
        {
            await GetSiteInfo();
            initSuggestions();

            searchReset();
        }
        /// <summary>
        /// Only code 0 is handled: it shows the log history page in the main window's frame. Other
        /// values do nothing.
        /// </summary>
        private void CmdNavigateCommand(object para)
        {
            int recvPara = Convert.ToInt32(para);

            if (recvPara == 0)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
            }
        }
        /// <summary>
        /// Normalises both dates and writes them back, then refuses with an error box if either is
        /// empty, which is the marker for an unparsable date.
        /// </summary>
        private void Save_Click()
        {
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            if (StartDate == "" || EndDate == "")
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                messageBox.ShowDialog();
                return;
            }

            // ShowDialog blocks until the loading window closes. Its view model gets this
            // instance, and the export methods close the window on every path they take.
            LogSaveLoadingWindow logSaveLoadingWindow = new LogSaveLoadingWindow();
            LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, logSaveLoadingWindow);
            logSaveLoadingWindow.DataContext = logSaveLoadingWindowViewModel;
            logSaveLoadingWindow.ShowDialog();
        }
        /// <summary>
        /// Code 0 runs a new search; code 1 reloads the current page. A null parameter converts to
        /// 0 and counts as a search. Either way the search text is captured first, so a refresh
        /// uses the text now in the box.
        /// </summary>
        private async void Search_Click(string param)
        {
            recvSearchMacAndName = MacAndNameSearch;

            // An exact match on a suggestion's display text swaps the filter to that device's MAC;
            // any other text is sent as typed.
            DeviceListDataObject suggestionsItem = Suggestions.FirstOrDefault((d) => d.SuggestionDevice == recvSearchMacAndName);
            if(suggestionsItem != null)
            {
                recvSearchMacAndName = suggestionsItem.DeviceMac.ToString();
            }

            int recvParam = Convert.ToInt32(param);

            if (recvParam == 0)  //Search Button
            {
                searchPendingLog();
            }
            else if (recvParam == 1)   //List Refresh
            {
                // Pulls CurrentPage back into the range 1 to LastPage before the reload. With
                // CurrentPage 9 and LastPage 6, the page becomes 6.
                if (CurrentPage > LastPage)
                    CurrentPage = LastPage;
                else if (CurrentPage <= 0)
                    CurrentPage = 1;

                if (!DateTime.TryParse(StartDate, out DateTime startDate) || !DateTime.TryParse(EndDate, out DateTime endDate))
                {
                    MessageBoxWindow messageBox = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.", "");
                    messageBox.ShowDialog();
                    return;
                }

                // The reload only queries when rows are already shown, so a refresh before any
                // search leaves the empty list alone.
                if (PendingLogs.Count > 0)
                {
                    PendingLogs = await selectLogQuery_Postgre.GetPendingLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, startDate, endDate, dateNow, 1, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                }

                // Finds the group of five that holds CurrentPage: page 10 gives 10/5 = 2 and page
                // 7 gives 7/5+1 = 2. The button numbers from InitializePageButtons then override
                // any set by getPageVisibility.
                if (CurrentPage % 5 == 0)
                    mPageBtnGroupCount = CurrentPage / 5;
                else
                    mPageBtnGroupCount = CurrentPage / 5 + 1;

                getPageVisibility();
                InitializePageButtons(CurrentPage);
            }
        }
        /// <summary>
        /// Restores the default filters, today as both dates and no search text, then runs a fresh
        /// search with them.
        /// </summary>
        private async void CmdSearchReset()
        {
            searchReset();
            searchPendingLog();
        }
        /// <summary>
        /// Clears the hierarchy from the bottom up, stopping at the levels the user is fixed to.
        /// Level 3 clears only the floor, level 2 also clears the building, level 1 clears the site
        /// as well, and level 4 or above keeps all three. Each cleared setter runs its own cascade.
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
        /// Normalises and checks the dates, writing them back, then rejects an end date after
        /// today. Convert.ToDateTime gives midnight of that day, so today passes and tomorrow
        /// fails.
        /// </summary>
        private async void searchPendingLog()
        {
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);       

            if (StartDate == "" || EndDate == "")
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.", "");
                messageBox.ShowDialog();
                return;
            }

            if (Convert.ToDateTime(EndDate) > DateTime.Now)
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.", "");
                messageBox.ShowDialog();
                return;
            }

            // Compares text in the same yyyy-MM-dd form that normalisation produced, so an end
            // date of today sends the current timestamp along with the query.
            if (EndDate == DateTime.Now.ToString("yyyy-MM-dd"))
            {
                dateNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                dateNow = "";
            }

            // Resetting first sets page 1 and mTotalRefresh, so the load below counts the rows
            // again and rebuilds the pager.
            ListPaginationReset();
            await LoadPendingLogDataAsync();
        }

        /// <summary>
        /// Codes 1 to 4 sort by MAC, name, start time and finish time. The first click on a column
        /// sorts ascending and sets its flag; the second sorts descending and clears all flags, so
        /// a third click sorts ascending again. Clicking another column clears all flags, so that
        /// column always starts ascending.
        /// </summary>
        private async void ColumnHeader_Click(string param)
        {
            int recvParam = Convert.ToInt32(param);

            // Only the parsed dates are used here; the date text is not written back, so an
            // unnormalised date still works if it parses.
            if (!DateTime.TryParse(StartDate, out DateTime startDate) || !DateTime.TryParse(EndDate, out DateTime endDate))
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.", "");
                messageBox.ShowDialog();
                return;
            }

            switch (recvParam)
            {
                case 1:
                    if (MacOrderByflag == false)
                    {
                        //ascending order
                        initSortingFlag();
                        MacOrderByflag = true;
                        sortQuery = " mac asc, ";
                    }
                    else
                    {
                        //descending order
                        initSortingFlag();
                        sortQuery = " mac desc, ";
                    }
                    break;

                case 2:
                    if (NameOrderByflag == false)
                    {
                        //ascending order
                        initSortingFlag();
                        NameOrderByflag = true;
                        sortQuery = " vf.name asc, ";
                    }
                    else
                    {
                        //descending order
                        initSortingFlag();
                        sortQuery = " vf.name desc, ";
                    }
                    break;
                case 3:
                    if (StartTimeOrderByflag == false)
                    {
                        //ascending order
                        initSortingFlag();
                        StartTimeOrderByflag = true;
                        sortQuery = " start_date asc, ";
                    }
                    else
                    {
                        //descending order
                        initSortingFlag();
                        sortQuery = " start_date desc, ";
                    }
                    break;
                case 4:
                    if (EndTimeOrderByflag == false)
                    {
                        //ascending order
                        initSortingFlag();
                        EndTimeOrderByflag = true;
                        sortQuery = " finish_date asc, ";
                    }
                    else
                    {
                        //descending order
                        initSortingFlag();
                        sortQuery = " finish_date desc, ";
                    }
                    break;
            }

            // Reloads the current page with the new order, but only when rows are shown. An
            // unknown code leaves sortQuery as it was and still reloads.
            if(PendingLogs.Count>0)
                PendingLogs = await selectLogQuery_Postgre.GetPendingLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, startDate, endDate, dateNow, 1, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
        }
        /// <summary>
        /// Codes 1 to 4 go to the first page, the previous page, the next page and the last page.
        /// Moves inside a group only change CurrentPage and the checked button. Moves across a
        /// group edge also change mPageBtnGroupCount and renumber all five buttons. Any other code
        /// returns without a load.
        /// </summary>
        private async void PageMove_Click(string param)
        {
            int recvParam = Convert.ToInt32(param);

            switch (recvParam)
            {
                case 1:
                    if (CurrentPage == 1)
                        return;

                    CurrentPage = 1;
                    mPageBtnGroupCount = CurrentPage;
                    getPageVisibility();
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                    IsCheckPageBtn1 = true;
                    break;
                case 2:
                    if (CurrentPage == 1)
                        return;

                    // Previous from the first button crosses into the previous group. From page 6,
                    // the page becomes 5, the group goes from 2 to 1, the buttons are renumbered 1
                    // to 5 and the fifth is checked.
                    if (IsCheckPageBtn1)
                    {
                        IsCheckPageBtn5 = true;
                        CurrentPage -= 1;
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
                    break;
                case 3:
                    if (CurrentPage == LastPage)
                        return;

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
                    if (CurrentPage == LastPage)
                        return;

                    // Last page: the group is LastPage/5+1. For LastPage 12 this is group 3;
                    // getPageVisibility shows two buttons, and the branch below numbers them 11
                    // and 12 with the second checked. For LastPage 10 the group is 3 and all five
                    // stay visible, numbered 6 to 10.
                    CurrentPage = LastPage;
                    mPageBtnGroupCount = LastPage / 5 + 1;

                    // With five pages or fewer the visibility from the last count is kept, since
                    // it already matches the single group.
                    if (LastPage > 5)
                        getPageVisibility();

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
                default:
                    return;
            }
            // Reuse the count from the search, so that paging only fetches rows.
            mTotalRefresh = false;
            await LoadPendingLogDataAsync();
        }
        //List Move using List UI Button
        private async void ListPageChange(object param)
        {
            // Takes the parameter as the page number of the button pressed. Any value of 0 or more
            // is loaded, and negative values are ignored.
            int recvParam = Convert.ToInt32(param);

            if (recvParam > -1)
            {
                CurrentPage = recvParam;
                mTotalRefresh = false;

                await LoadPendingLogDataAsync();
            }
        }
        private async Task LoadPendingLogDataAsync()
        {
            // Waits its turn. A call made while a load is running is queued and runs after it,
            // so the latest request decides the rows shown.
            await _semaphore.WaitAsync();
            try
            {
                // Cancels the token source of the previous load and starts a new one for this
                // load.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // The date text has already been checked by the callers. If it does not parse
                // here, the exception falls into the general catch, and the semaphore is still
                // released.
                DateTime startDate = Convert.ToDateTime(StartDate);
                DateTime endDate = Convert.ToDateTime(EndDate);

                // Only a new search or a refresh of the pager counts again. Total below 1 hides
                // the list, and LastPage rounds up: Total 31 with 30 rows per page gives 2.
                if (mTotalRefresh)
                {
                    Total = await selectLogQuery_Postgre.GetPendingLogDataAsyncCnt(CurrentPage, mListPageRow, recvSearchMacAndName, startDate, endDate, dateNow, type, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                    if (Total < 1)
                        VISI_ListUI = Visibility.Collapsed;
                    else
                        VISI_ListUI = Visibility.Visible;

                    if (Total % mListPageRow > 0)
                        LastPage = Convert.ToInt32((Total / mListPageRow) + 1);
                    else
                        LastPage = Convert.ToInt32((Total / mListPageRow));

                    getPageVisibility();
                }

                // The list call passes 1 in the position where the exports pass 0, along with the
                // page, the row count, the sort and all filters.
                PendingLogs = await selectLogQuery_Postgre.GetPendingLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, startDate, endDate, dateNow, 1, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                if (token.IsCancellationRequested) return;
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch(Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
            }
            finally
            {
                _semaphore.Release();
            }
        }
        /// <summary>
        /// Parses with the current culture's rules and returns the date part as yyyy-MM-dd,
        /// dropping any time. Unparsable input returns an empty string, which the callers check
        /// for.
        /// </summary>
        private string IsValidDateFormatRetStr(string input)
        {
            if (DateTime.TryParse(input, out DateTime parsedDate))
            {
                //All date formats resulting from parsing are converted to yyyy-MM-dd.
                return parsedDate.ToString("yyyy-MM-dd");
            }

            return "";
            
        }
        /// <summary>
        /// When the current group runs past LastPage (LastPage &lt; group × 5), only LastPage % 5
        /// buttons are shown, numbered up from CurrentPage. A remainder of 0 shows all five.
        /// Otherwise all five are shown and their numbers are left unchanged.
        /// </summary>
        public void getPageVisibility()
        {
            if (LastPage < mPageBtnGroupCount * 5)
            {
                // LastPage 12 in group 3 gives 12 < 15 and a remainder of 2, so only buttons 1 and
                // 2 show. LastPage 0 in group 1 gives a remainder of 0 and all five buttons, while
                // VISI_ListUI hides the list in that case.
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

            // With a single page, the move controls are hidden.
            if (LastPage > 1)
                VISI_PageMove = Visibility.Visible;
            else
                VISI_PageMove = Visibility.Collapsed;
        }
        /// <summary>
        /// Aligns the five buttons to the group that holds currentPage and checks that page's
        /// button. With remainder r the first button is currentPage-(r-1), and r = 0 means the
        /// fifth button. Page 7 gives r = 2, buttons 6 to 10 and the second checked. A page of 0 or
        /// less matches no case here only when its remainder is negative; page 0 falls in case 0.
        /// </summary>
        private void InitializePageButtons(int currentPage)
        {
            int remainder = currentPage % 5;

            switch (remainder)
            {
                case 1:
                    NumPageBtn1 = currentPage;
                    NumPageBtn2 = currentPage + 1;
                    NumPageBtn3 = currentPage + 2;
                    NumPageBtn4 = currentPage + 3;
                    NumPageBtn5 = currentPage + 4;

                    IsCheckPageBtn1 = true;
                    break;

                case 2:
                    NumPageBtn1 = currentPage - 1;
                    NumPageBtn2 = currentPage;
                    NumPageBtn3 = currentPage + 1;
                    NumPageBtn4 = currentPage + 2;
                    NumPageBtn5 = currentPage + 3;

                    IsCheckPageBtn2 = true;
                    break;

                case 3:
                    NumPageBtn1 = currentPage - 2;
                    NumPageBtn2 = currentPage - 1;
                    NumPageBtn3 = currentPage;
                    NumPageBtn4 = currentPage + 1;
                    NumPageBtn5 = currentPage + 2;

                    IsCheckPageBtn3 = true;
                    break;
                case 4:
                    NumPageBtn1 = currentPage - 3;
                    NumPageBtn2 = currentPage - 2;
                    NumPageBtn3 = currentPage - 1;
                    NumPageBtn4 = currentPage;
                    NumPageBtn5 = currentPage + 1;

                    IsCheckPageBtn4 = true;
                    break;
                case 0:
                    NumPageBtn1 = currentPage - 4;
                    NumPageBtn2 = currentPage - 3;
                    NumPageBtn3 = currentPage - 2;
                    NumPageBtn4 = currentPage - 1;
                    NumPageBtn5 = currentPage;

                    IsCheckPageBtn5 = true;
                    break;
            }
        }
        /// <summary>
        /// Returns the pager to its first state: group 1, buttons 1 to 5, page 1 checked. It drops
        /// the column sort and asks the next load to count again.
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
        /// Clearing all flags before setting one keeps at most one column marked as ascending.
        /// </summary>
        private void initSortingFlag()
        {
            MacOrderByflag = false;
            NameOrderByflag = false;
            StartTimeOrderByflag = false;
            EndTimeOrderByflag = false;
        }
        /// <summary>
        /// Type 1 and 2 pass through as the suggestion device type, and any other value becomes 0.
        /// The search text is cleared so it cannot refer to a device outside the new selection.
        /// </summary>
        private async Task initSuggestions()
        {
            int deviceType = 0;

            switch (type)
            {
                case 1:
                    deviceType = 1;
                    break;
                case 2:
                    deviceType = 2;
                    break;
            }

            MacAndNameSearch = "";
            Suggestions = await selectQuery_Postgre.GetFireSensorSuggestionsAsync(SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, deviceType);
        }
        #region -> Task Classes
        /// <summary>
        /// Exports every row matching the current filters and sort to an .xlsx file. The
        /// million-row check uses Total from the last count, so before any search Total is 0 and
        /// the check passes.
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

            // The invariant culture keeps the digits of the timestamp in the default file name the
            // same on any system locale.
            string fileName = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                Title = "엑셀 파일 저장",
                FileName = "화재_수신불량로그_" + fileName + ".xlsx"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                // The close button is hidden while rows are fetched and shown again while they are
                // written, which is the phase where SaveToExcelAsync checks isCancel.
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                ObservableCollection<PendingLogDataObject> saveLogDatas = new ObservableCollection<PendingLogDataObject>();
                // Passing 0 where the page list passes 1 is the only change from the on-screen
                // query; the current page and row count are still passed.
                saveLogDatas = await selectLogQuery_Postgre.GetPendingLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                if (saveLogDatas == null || saveLogDatas.Count <= 0)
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
                    // True means the file was written, and false means the loop saw a cancel
                    // before writing anything. Any exception from the write, such as a bad MAC or
                    // a short time string, shows the failure message, and the window is closed
                    // after every outcome.
                    if (await SaveToExcelAsync(saveLogDatas, filePath, logSaveLoadingWindowViewModel))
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
        /// Builds the workbook on a worker thread and returns false as soon as isCancel is seen,
        /// before the file is created. Otherwise it writes header row 0 and data rows from 1 and
        /// creates or overwrites the file.
        /// </summary>
        private async Task<bool> SaveToExcelAsync(ObservableCollection<PendingLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await System.Threading.Tasks.Task.Run(() =>
            {
                NPOI.SS.UserModel.IWorkbook workbook = new NPOI.XSSF.UserModel.XSSFWorkbook();
                NPOI.SS.UserModel.ISheet sheet = workbook.CreateSheet("LogData");

                NPOI.SS.UserModel.IRow headerRow = sheet.CreateRow(0);
                string[] value = { "No", "MAC", "Name", "Start_Time", "End_Time", "Drop_Duration"};

                for (int i = 0; i < value.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(value[i]);
                }

                for (int i = 0; i < logData.Count; i++)
                {
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }

                    NPOI.SS.UserModel.IRow dataRow = sheet.CreateRow(i + 1);
                    var log = logData[i];

                    // Blank names are replaced with fixed text on the row object itself, so the
                    // change stays in the collection that was passed in.
                    if (string.IsNullOrWhiteSpace(log.device_name))
                    {
                        log.device_name = "삭제된 감지기";
                    }

                    dataRow.CreateCell(0).SetCellValue(i + 1);
                    // The MAC goes through its text form into a 64-bit number cell. Text that is
                    // not numeric throws, and the caller reports it as a failed save.
                    dataRow.CreateCell(1).SetCellValue(Convert.ToInt64(log.mac.ToString()));
                    dataRow.CreateCell(2).SetCellValue(log.device_name);
                    if (!string.IsNullOrWhiteSpace(log.s_time))
                    {
                        // Keeps the first 19 characters of each time string. A non-blank value
                        // shorter than 19 characters throws, and the save fails.
                        dataRow.CreateCell(3).SetCellValue(log.s_time.Substring(0, 19));
                    }

                    if (!string.IsNullOrWhiteSpace(log.e_time))
                    {
                        dataRow.CreateCell(4).SetCellValue(log.e_time.Substring(0, 19));
                    }

                    dataRow.CreateCell(5).SetCellValue(log.r_time);
                    // Percent of rows done, truncated: the 3rd of 8 rows gives 300/8 = 37.
                    int percent = (int)((i + 1) * 100d / logData.Count);

                    // Invoke blocks this worker until the UI thread has set the progress, once for
                    // each row.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // Widths are in 1/256ths of a character, as NPOI uses, so 2000 is about 7.8
                // characters wide.
                sheet.SetColumnWidth(0, 2000); // No
                sheet.SetColumnWidth(1, 4000); // MAC
                sheet.SetColumnWidth(2, 8000); // Name
                sheet.SetColumnWidth(3, 6000); // Start_Time
                sheet.SetColumnWidth(4, 6000); // End_Time
                sheet.SetColumnWidth(5, 6000); // Drop_Duration

                // The close button is hidden again before the file is written, since a cancel is
                // no longer checked after the loop.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                using (var fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    workbook.Write(fileStream, false);
                }
                workbook.Close();
                return true;
            });
        }
        //CSV Save
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Same flow as the Excel export, from the save dialog through the fetch with 0, the
            // cancel phase and the closing of the window on every path, but with no limit on
            // Total.
            string fileName = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV 파일 (*.csv)|*.csv",
                Title = "CSV 파일 저장",
                FileName = "화재_수신불량로그_" + fileName + ".csv"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                ObservableCollection<PendingLogDataObject> saveLogDatas = new ObservableCollection<PendingLogDataObject>();
                saveLogDatas = await selectLogQuery_Postgre.GetPendingLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                if (saveLogDatas == null || saveLogDatas.Count <= 0)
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
                    // The same three outcomes as the Excel path: saved, cancelled, or failed
                    // through an exception.
                    if (await SaveToCsvAsync(saveLogDatas, filePath, logSaveLoadingWindowViewModel))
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
        /// Builds the whole CSV in memory and writes it in one call after the loop, so a cancel
        /// leaves no file behind. Values are joined with commas, the name quoted where needed.
        /// </summary>
        private async Task<bool> SaveToCsvAsync(ObservableCollection<PendingLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                var csvContent = new StringBuilder();
                // The header is written with the same six columns as the Excel sheet, with the MAC
                // column named Mac.
                csvContent.AppendLine("No,Mac,Name,Start_Time,End_Time,Drop_Duration");

                for (int i = 0; i < logData.Count; i++)
                {
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }

                    var log = logData[i];

                    // Blank names are overwritten on the shared row object, just as in the Excel
                    // export.
                    if (string.IsNullOrWhiteSpace(log.device_name))
                    {
                        log.device_name = "삭제된 감지기";
                    }

                    // Blank times stay as they are and give empty CSV fields. A non-blank time
                    // shorter than 19 characters throws, and the save fails.
                    var startTime = log.s_time;
                    if (!string.IsNullOrWhiteSpace(startTime))
                    {
                        startTime = log.s_time.Substring(0, 19);
                    }

                    var endTime = log.e_time;
                    if (!string.IsNullOrWhiteSpace(endTime))
                    {
                        endTime = log.e_time.Substring(0, 19);
                    }

                    // Only the name goes through CsvText.Field. The MAC, both times and the
                    // duration are written as their raw text.
                    csvContent.AppendLine($"{i+1},{log.mac},{CsvText.Field(log.device_name)},{startTime},{endTime},{log.r_time}");
                    int percent = (int)((i + 1) * 100d / logData.Count);

                    // Progress is pushed to the UI thread after each row, with the same truncated
                    // percent as the Excel path.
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

                // Encoding.UTF8 writes a byte order mark before the text. The file is created or
                // overwritten only after the whole loop has finished.
                File.WriteAllText(filePath, csvContent.ToString(), System.Text.Encoding.UTF8);

                return true;
            });
        }
        #endregion
    }
}
