/*
 * Backs a WPF page that lists control log records with their request and response values, five
 * rows per page, filtered by site, building and floor, a date range and a search term, and exports
 * the whole filtered result to Excel or CSV. Picking a site, building or floor goes through
 * property setters that clear the lower levels, reload their choices and refresh the search
 * suggestions. A search checks the dates, resets paging and calls LoadScheduleLogDataAsync, which
 * recounts Total and LastPage when mTotalRefresh is set and then fetches one page. Paging and
 * column sorting reuse the term, dates and sort fragment stored by the last search. Exports start
 * from a modal LogSaveLoadingWindow whose view model gets this instance, and the export methods
 * use that view model to report progress, watch its cancel flag and close its window.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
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
    /// Every setter raises OnPropertyChanged with the property name as a string, so a renamed
    /// property must also get its string renamed or its bindings stop updating.
    /// </summary>
    class ControlLogPageViewModel : NotifyPropertyChanged
    {
        #region Variables
        /// <summary>
        /// Holds only the rows of the current page, at most mListPageRow of them. Loads replace the
        /// whole collection instead of editing it, and ColumnHeader_Click and Search_Click use its
        /// Count to tell whether a page has been loaded.
        /// </summary>
        private ObservableCollection<ControlLogDataObject> _ControlLogs = new ObservableCollection<ControlLogDataObject>();
        private ObservableCollection<DeviceListDataObject> _Suggestions = new ObservableCollection<DeviceListDataObject>();
        /// <summary>
        /// Both dates start as today in yyyy-MM-dd form, which is the form IsValidDateFormatRetStr
        /// writes back before each search or export.
        /// </summary>
        private string _StartDate = System.DateTime.Now.ToString("yyyy-MM-dd");
        private string _EndDate = System.DateTime.Now.ToString("yyyy-MM-dd");
        private string _MacAndNameSearch = "";
        /// <summary>
        /// Set from the byte passed to the constructor.
        /// </summary>
        private int _type = 1;

        /// <summary>
        /// Show or hide the five numbered page buttons. getPageVisibility hides the buttons past
        /// LastPage when the current group of five is the last and is only partly filled.
        /// </summary>
        private Visibility _visi_PageBtn1;
        private Visibility _visi_PageBtn2;
        private Visibility _visi_PageBtn3;
        private Visibility _visi_PageBtn4;
        private Visibility _visi_PageBtn5;

        /// <summary>
        /// Marks which of the five page buttons shows the current page. The paging code sets one
        /// flag to true and does not clear the other four itself.
        /// </summary>
        private bool _isCheckPageBtn1;        
        private bool _isCheckPageBtn2;        
        private bool _isCheckPageBtn3;        
        private bool _isCheckPageBtn4;        
        private bool _isCheckPageBtn5;

        /// <summary>
        /// The list and the paging bar stay collapsed until a count finds at least one record, or
        /// more than one page, respectively.
        /// </summary>
        private Visibility _visi_ListUI = Visibility.Collapsed;
        private Visibility _visi_PageMove = Visibility.Collapsed;

        /// <summary>
        /// The page numbers shown on the five buttons. For page group g they are normally 5g-4
        /// through 5g.
        /// </summary>
        private int _numPageBtn1 = 1;
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;

        /// <summary>
        /// Total and LastPage change only when LoadScheduleLogDataAsync recounts. Paging, sorting
        /// and exports read the values from the last count.
        /// </summary>
        private long _total; //총 갯수
        private int _currentPage = 1; //현재 페이지
        private int _lastPage; //마지막 페이지
        private string _searchCurrentPage = "1";

        //local
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        /// <summary>
        /// selectQuery_Postgre loads sites, buildings, floors and suggestions, and
        /// selectLogQuery_Postgre loads the log rows and their count.
        /// </summary>
        private SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();
        /// <summary>
        /// Rows per page. It is passed to every page fetch and to the count, and it sets LastPage
        /// as the count divided by this value, rounded up.
        /// </summary>
        int mListPageRow = 5;
        /// <summary>
        /// One-based index of the group of five page buttons that holds the current page. Group g
        /// covers pages 5g-4 through 5g, so page 12 is in group 3.
        /// </summary>
        public int mPageBtnGroupCount = 1; //페이징번호 그룹
        /// <summary>
        /// When true, the next LoadScheduleLogDataAsync recounts Total and LastPage. Only
        /// ListPaginationReset sets it back to true; page moves set it to false so that paging does
        /// not count again.
        /// </summary>
        public bool mTotalRefresh = true; //Total 재산출 여부        
        /// <summary>
        /// The search term actually sent to the queries. It is copied from MacAndNameSearch only
        /// when Search_Click runs, so paging, sorting and exports keep the last searched term even
        /// after the text box is edited.
        /// </summary>
        private string recvSearchMacAndName = "";
        /// <summary>
        /// Holds the current date and time only when the searched end date is today, and is empty
        /// otherwise. It is passed unchanged to every count, page and export query.
        /// </summary>
        private string dateNow = "";
        /// <summary>
        /// ORDER BY fragment such as " mac asc, ", set by ColumnHeader_Click and reset to a single
        /// space by ListPaginationReset. It is passed unchanged to every page and export query.
        /// </summary>
        private string sortQuery = "";

        /// <summary>
        /// The three selected filters cascade: site, then building, then floor. Each Enable flag
        /// unlocks the next combo box once the level above it has a value.
        /// </summary>
        private ObservableCollection<SiteDataObject> _siteCategories;
        private SiteDataObject _selectedSiteSearch;
        private ObservableCollection<BuildingDataObject> _buildingCategories;
        private BuildingDataObject _selectedBuildingSearch;
        private bool _enableBuildingSearch;
        private ObservableCollection<FloorDataObject> _floorCategories;
        private FloorDataObject _selectedFloorSearch;
        private bool _enableFloorSearch;

        private ControlLogPage _controlLogPage;
        private MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Replaced at the start of each LoadScheduleLogDataAsync after the previous one is
        /// cancelled, so only the latest load's token is left uncancelled.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        #endregion

        #region Properties
        public ObservableCollection<ControlLogDataObject> ControlLogs { get { return _ControlLogs; } set { _ControlLogs = value; OnPropertyChanged("ControlLogs"); } }
        public ObservableCollection<DeviceListDataObject> Suggestions { get { return _Suggestions; } set { _Suggestions = value; OnPropertyChanged("Suggestions"); } }
        /// <summary>
        /// StartDate and EndDate raise a change only when the text differs. Writing the normalized
        /// form back therefore refreshes the box only when normalizing changed it.
        /// </summary>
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
        /// Unlike the filter properties, this setter raises a change even when the value is the
        /// same.
        /// </summary>
        public int type { get { return _type; } set { _type = value; OnPropertyChanged("type"); } }

        public Visibility VISI_PageBtn1 { get { return _visi_PageBtn1; } set { _visi_PageBtn1 = value; OnPropertyChanged("VISI_PageBtn1"); } }
        public Visibility VISI_PageBtn2 { get { return _visi_PageBtn2; } set { _visi_PageBtn2 = value; OnPropertyChanged("VISI_PageBtn2"); } }
        public Visibility VISI_PageBtn3 { get { return _visi_PageBtn3; } set { _visi_PageBtn3 = value; OnPropertyChanged("VISI_PageBtn3"); } }
        public Visibility VISI_PageBtn4 { get { return _visi_PageBtn4; } set { _visi_PageBtn4 = value; OnPropertyChanged("VISI_PageBtn4"); } }
        public Visibility VISI_PageBtn5 { get { return _visi_PageBtn5; } set { _visi_PageBtn5 = value; OnPropertyChanged("VISI_PageBtn5"); } }
        public Visibility VISI_ListUI { get { return _visi_ListUI; } set { _visi_ListUI = value; OnPropertyChanged("VISI_ListUI"); } }
        public Visibility VISI_PageMove { get { return _visi_PageMove; } set { _visi_PageMove = value; OnPropertyChanged("VISI_PageMove"); } }

        public bool IsCheckPageBtn1 { get { return _isCheckPageBtn1; } set { _isCheckPageBtn1 = value; OnPropertyChanged("IsCheckPageBtn1"); } }
        public bool IsCheckPageBtn2 { get { return _isCheckPageBtn2; } set { _isCheckPageBtn2 = value; OnPropertyChanged("IsCheckPageBtn2"); } }
        public bool IsCheckPageBtn3 { get { return _isCheckPageBtn3; } set { _isCheckPageBtn3 = value; OnPropertyChanged("IsCheckPageBtn3"); } }
        public bool IsCheckPageBtn4 { get { return _isCheckPageBtn4; } set { _isCheckPageBtn4 = value; OnPropertyChanged("IsCheckPageBtn4"); } }
        public bool IsCheckPageBtn5 { get { return _isCheckPageBtn5; } set { _isCheckPageBtn5 = value; OnPropertyChanged("IsCheckPageBtn5"); } }

        public int NumPageBtn1 { get { return _numPageBtn1; } set { _numPageBtn1 = value; OnPropertyChanged("NumPageBtn1"); } }
        public int NumPageBtn2 { get { return _numPageBtn2; } set { _numPageBtn2 = value; OnPropertyChanged("NumPageBtn2"); } }
        public int NumPageBtn3 { get { return _numPageBtn3; } set { _numPageBtn3 = value; OnPropertyChanged("NumPageBtn3"); } }
        public int NumPageBtn4 { get { return _numPageBtn4; } set { _numPageBtn4 = value; OnPropertyChanged("NumPageBtn4"); } }
        public int NumPageBtn5 { get { return _numPageBtn5; } set { _numPageBtn5 = value; OnPropertyChanged("NumPageBtn5"); } }

        public long Total { get { return _total; } set { _total = value; OnPropertyChanged("Total"); } }
        public int CurrentPage { get { return _currentPage; } set { _currentPage = value; OnPropertyChanged("CurrentPage"); } }
        public string SearchCurrentPage { get { return _searchCurrentPage; } set { _searchCurrentPage = value; OnPropertyChanged("SearchCurrentPage"); } }
        public int LastPage { get { return _lastPage; } set { _lastPage = value; OnPropertyChanged("LastPage"); } }

        public ObservableCollection<SiteDataObject> SiteCategories { get { return _siteCategories; } set { _siteCategories = value; OnPropertyChanged("SiteCategories"); } }

        /// <summary>
        /// A new site runs CmdSiteSearchChanged, which clears building and floor and reloads
        /// buildings and suggestions. Setting the same instance again does nothing.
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

        public ObservableCollection<BuildingDataObject> BuildingCategories { get { return _buildingCategories; } set { _buildingCategories = value; OnPropertyChanged("BuildingCategories"); } }

        /// <summary>
        /// A new building runs CmdBuildingSearchChanged, which clears the floor and loads that
        /// building's floors. Setting null only clears the value.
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

        public bool EnableBuildingSearch { get { return _enableBuildingSearch; } set { _enableBuildingSearch = value; OnPropertyChanged("EnableBuildingSearch"); } }

        public ObservableCollection<FloorDataObject> FloorCategories { get { return _floorCategories; } set { _floorCategories = value; OnPropertyChanged("FloorCategories"); } }

        /// <summary>
        /// Any change here, null included, reloads the suggestions through CmdFloorSearchChanged,
        /// because that handler does not test for null.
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

        public bool EnableFloorSearch { get { return _enableFloorSearch; } set { _enableFloorSearch = value; OnPropertyChanged("EnableFloorSearch"); } }
        #endregion

        #region Commands
        /// <summary>
        /// Commands that take a parameter get it as text from the view and turn it into a number
        /// with Convert.ToInt32. A null string converts to 0.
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
        /// Only wires up the commands and stores references. Nothing loads until PageLoadedCommand
        /// runs. bType is stored in type.
        /// </summary>
        public ControlLogPageViewModel(MainWindowViewModel mainWindowViewModel, ControlLogPage controlLogPage, byte bType)
        {
            //Command Initialize
            this.PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            this.NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);


            this.Save_Click_Command = new RelayCommand(Save_Click);
            this.Search_Click_Command = new RelayCommand<string>((param) => Search_Click(param));
            this.ColumnHeader_Click_Command = new RelayCommand<string>((param) => ColumnHeader_Click(param));
            this.PageMove_Click_Command = new RelayCommand<string>((param) => PageMove_Click(param));
            this.ListPageChangeCommand = new RelayCommand<object>((param) => ListPageChange(param));
            this.SearchResetCommand = new RelayCommand(CmdSearchReset);

            this._controlLogPage = controlLogPage;
            this._mainWindowViewModel = mainWindowViewModel;
            this.type = bType;
        }

        #region FirstLoad 사이트 또는 빌딩 또는 층 변경이벤트 로드
        /// <summary>
        /// Fills the site choices according to the user level. Level 1 gets every site and none is
        /// selected, so the user must pick one. Any other level gets only the user's own site,
        /// which is selected at once.
        /// </summary>
        private async Task GetSiteInfo()
        {
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if (_mainWindowViewModel.user.level == 1)
            {
                var siteData = await selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(siteData.Select(x => new SiteDataObject(x.id) { name = x.name }));
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                // Selecting through the property runs CmdSiteSearchChanged, which loads this
                // site's buildings and suggestions before the page goes on.
                SelectedSiteSearch = SiteCategories[0];
            }
            else
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                SelectedSiteSearch = SiteCategories[0];
            }
        }
        /// <summary>
        /// Does nothing when no site is selected. Levels 1 and 2 load every building of the
        /// selected site. Higher levels get only the user's own building, which is selected at
        /// once, so its floors load through the setter.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSiteSearch != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    var resultBuildingData = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(resultBuildingData.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    var buildingData = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingData.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else
                {
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                    SelectedBuildingSearch = BuildingCategories[0];
                }
            }
        }
        /// <summary>
        /// Loads the floors of the selected building, keyed by building and site ids. Does nothing
        /// when no building is selected, and then the previous FloorCategories stay in place.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                var resultFloorData = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(resultFloorData.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }
        #endregion

        #region Site, Building, Floor Changed, Suggesstion 자동완성
        /// <summary>
        /// Runs from the SelectedSiteSearch setter as async void, so the setter returns before
        /// buildings and suggestions finish loading, and any exception here is not seen by the
        /// caller.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            if (SelectedSiteSearch != null)
            {
                // Clearing building and floor first keeps a building or floor of the old site from
                // staying selected while the new list loads. Clearing the floor also starts a
                // suggestion reload through its setter.
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;

                await GetBuildingInfo();
                await initSuggestions();
            }
            // When the site was cleared, or the site has no building selected, the floor box stays
            // locked.
            if (SelectedBuildingSearch == null)
                EnableFloorSearch = false;
        }
        /// <summary>
        /// Does nothing when the building is cleared. That case only matters through
        /// CmdSiteSearchChanged and searchReset, which lock the floor box themselves.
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
        private async void CmdFloorSearchChanged()
        {
            await initSuggestions();
            await Task.CompletedTask;
        }
        #endregion

        #region FirstLoad Page
        /// <summary>
        /// The sites are awaited so a level 2 or higher user's site is already selected.
        /// searchReset then sets the filters and dates. No search runs, so the list stays collapsed
        /// until the user searches.
        /// </summary>
        private async void CmdPageLoaded()
        {
            await GetSiteInfo();
            // Not awaited. The suggestions load while searchReset runs.
            _=initSuggestions();
            searchReset();
        }

        /// <summary>
        /// Parameter 0, or null, which Convert.ToInt32 also turns into 0, switches the main frame
        /// to the log history page. Any other value is ignored.
        /// </summary>
        private void CmdNavigateCommand(object para)
        {
            if (Convert.ToInt32(para) == 0)
                _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
        }
        #endregion

        #region Button Click Events
        
        /// <summary>
        /// Normalizes both dates first and stops with an error box when either does not parse. The
        /// loading window opens modally, so this method returns only after the window is closed.
        /// </summary>
        private void Save_Click()
        {
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "").ShowDialog();
                return;
            }

            LogSaveLoadingWindow logSaveLoadingWindow = new LogSaveLoadingWindow();
            LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, logSaveLoadingWindow);
            logSaveLoadingWindow.DataContext = logSaveLoadingWindowViewModel;
            logSaveLoadingWindow.ShowDialog();
        }
        /// <summary>
        /// Parameter 0 runs a new search from page 1. Parameter 1 moves to the page held in
        /// CurrentPage, clamped to 1 through LastPage, without recounting. A null parameter
        /// converts to 0.
        /// </summary>
        private async void Search_Click(string param)
        {
            #region mac 또는 name 체크
            // When the typed text equals a suggestion's display text, the search uses that
            // device's MAC instead. Any other text is sent as typed.
            recvSearchMacAndName = MacAndNameSearch;
            var matchedItem = Suggestions.FirstOrDefault(d => d.SuggestionDevice == recvSearchMacAndName);
            if (matchedItem != null)
                recvSearchMacAndName = matchedItem.DeviceMac.ToString();
            #endregion

            int nParam = Convert.ToInt32(param);
            switch (nParam)
            {
                case 0:
                    searchScheduleLog();
                    break;
                case 1:
                    if (CurrentPage > LastPage)
                        CurrentPage = LastPage;
                    else if (CurrentPage <= 0)
                        CurrentPage = 1;

                    // A single & makes both TryParse calls run, so start and end are both assigned
                    // before the fetch uses them.
                    bool validDates = DateTime.TryParse(StartDate, out DateTime start) & DateTime.TryParse(EndDate, out DateTime end);

                    // The fetch happens only when a page is already shown and both dates parse.
                    // Otherwise only the button numbers and visibility below are updated.
                    if (ControlLogs.Count > 0 && validDates)
                        ControlLogs = await selectLogQuery_Postgre.GetControlLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, start, end, dateNow, 1, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                    // Converts the page to its button group. Page 10 has remainder 0, so it is
                    // group 2. Page 11 gives 11 / 5 + 1 = 3.
                    if (CurrentPage % 5 == 0)
                        mPageBtnGroupCount = CurrentPage / 5;
                    else
                        mPageBtnGroupCount = CurrentPage / 5 + 1;
                    // getPageVisibility numbers the buttons from CurrentPage, and
                    // InitializePageButtons then sets them again aligned to the group. Page 12
                    // ends as buttons 11 to 15 with button 2 checked.
                    getPageVisibility();
                    InitializePageButtons(CurrentPage);
                    break;
            }
  
        }
        /// <summary>
        /// Resets the filters and dates, then searches at once with the reset values.
        /// </summary>
        private async void CmdSearchReset() { searchReset(); searchScheduleLog(); }
        /// <summary>
        /// Clears filters by user level: level 3 and below clear the floor, level 2 and below also
        /// clear the building, level 1 also clears the site. Levels above 3 keep all three. Dates
        /// go back to today and the search term is cleared.
        /// </summary>
        private void searchReset()
        {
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

            // Today in yyyy-MM-dd, the same form the searches write back.
            StartDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            EndDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            MacAndNameSearch = "";
            recvSearchMacAndName = "";
        }
        /// <summary>
        /// async void started from a command or from CmdSearchReset. A failed date check shows a
        /// modal error and stops without touching paging or the list.
        /// </summary>
        private async void searchScheduleLog()
        {
            // IsValidDateFormatRetStr returns an empty string for text that does not parse, which
            // the empty check right after turns into the error.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.", "").ShowDialog();
                return;
            }
            // EndDate holds only a date, so it converts to midnight. Today passes because midnight
            // is not after now, and any later day is refused.
            if (Convert.ToDateTime(EndDate) > System.DateTime.Now)
            {
                new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.", "").ShowDialog();
                return;
            }

            // The text compare works because EndDate was just written in the same yyyy-MM-dd form.
            if (EndDate == System.DateTime.Now.ToString("yyyy-MM-dd"))
                dateNow = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            else
                dateNow = "";

            // Goes back to page 1, clears the sort and turns on the recount before loading, so
            // every new search counts again.
            ListPaginationReset();
            await LoadScheduleLogDataAsync();
        }
        #endregion

        #region SearchScheduleLog & Scheduling
        /****************************************************************
         * 1. ColumnHeader_Click : 정렬
         ****************************************************************/
        private bool MacOrderByflag = false;
        /// <summary>
        /// The seven flags, including MacOrderByflag above, track which column was last sorted
        /// ascending. initSortingFlag clears them all before each change, so at most one is true.
        /// </summary>
        private bool NameOrderByflag = false;
        private bool RequestTimeOrderByflag = false;
        private bool ControlStatusOrderByflag = false;
        private bool ResponseTimeOrderByflag = false;
        private bool IDOrderByflag = false;
        private bool CauseOrderByflag = false;
        /// <summary>
        /// The first click on a column sorts it ascending and sets its flag. A second click clears
        /// all flags and sorts descending, so a third click sorts ascending again. Clicking another
        /// column always starts at ascending.
        /// </summary>
        private async void ColumnHeader_Click(string param)
        {
            int nParam = Convert.ToInt32(param);
            // The dates come from the boxes as they are now, not from the last search.
            bool validDates = DateTime.TryParse(StartDate, out DateTime start) & DateTime.TryParse(EndDate, out DateTime end);
            switch (nParam)
            {
                case 1: //Mac
                    if (!MacOrderByflag)
                    {
                        initSortingFlag();
                        MacOrderByflag = true;
                        sortQuery = " mac asc, ";
                    }
                    else
                    {
                        // The flag is left false after this, so the next click on this column is
                        // treated as a first click again.
                        initSortingFlag();
                        sortQuery = " mac desc, ";
                    }
                    break;
                case 2: //name
                    if (!NameOrderByflag)
                    {
                        initSortingFlag();
                        NameOrderByflag = true;
                        sortQuery = " vf.name asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " vf.name desc, ";
                    }
                    break;
                case 3: //request_date
                    if (!RequestTimeOrderByflag)
                    {
                        initSortingFlag();
                        RequestTimeOrderByflag = true;
                        sortQuery = " request_date asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " request_date desc, ";
                    }
                    break;
                case 6: //control_status
                    if (!ControlStatusOrderByflag)
                    {
                        initSortingFlag();
                        ControlStatusOrderByflag = true;
                        sortQuery = " control_status asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " control_status desc, ";
                    }
                    break;
                case 7: //response_date
                    if (!ResponseTimeOrderByflag)
                    {
                        initSortingFlag();
                        ResponseTimeOrderByflag = true;
                        sortQuery = " response_date asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " response_date desc, ";
                    }
                    break;
                case 10: //login_id
                    if (!IDOrderByflag)
                    {
                        initSortingFlag();
                        IDOrderByflag = true;
                        sortQuery = " login_id asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " login_id desc, ";
                    }
                    break;
                case 11: //cause
                    if (!CauseOrderByflag)
                    {
                        initSortingFlag();
                        CauseOrderByflag = true;
                        sortQuery = " cause asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " cause desc, ";
                    }
                    break;
            }
            // The current page is re-read with the new order, and Total is not recounted. Nothing
            // is fetched while the list is empty or a date does not parse.
            if (ControlLogs.Count > 0 && validDates)
                ControlLogs = await selectLogQuery_Postgre.GetControlLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, start, end, dateNow, 1, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
        }

        /****************************************************************
         * 2. PageMove_Click : 페이지 Move
         ****************************************************************/
        private async void PageMove_Click(string param)
        {
            // Moves among pages and page groups: 1 goes to the first page, 2 to the previous page,
            // 3 to the next page, 4 to the last page. Any other value returns without loading.
            // Each move then loads that page without recounting.
            int nParam = Convert.ToInt32(param); //1:처음으로, 2:이전페이지, 3:다음페이지, 4:마지막페이지
            if (nParam == 1) //처음으로 버튼.
            {
                // Each direction returns early when it is already at its end, so no fetch runs.
                if (CurrentPage == 1)
                    return;
                CurrentPage = 1;
                mPageBtnGroupCount = 1;
                getPageVisibility();

                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                NumPageBtn3 = CurrentPage + 2;
                NumPageBtn4 = CurrentPage + 3;
                NumPageBtn5 = CurrentPage + 4;

                // Button 1 now holds page 1. The four other flags are not cleared here.
                IsCheckPageBtn1 = true;
            }
            else if (nParam == 2) //이전페이지 버튼
            {
                if (CurrentPage == 1)
                    return;

                // When the current page is on button 1, going back crosses into the previous
                // group. Example: page 6 goes to page 5, group 1, numbered 1 to 5 with button 5
                // checked. Otherwise the check moves one button left within the same group.
                if (IsCheckPageBtn1)
                {
                    IsCheckPageBtn5 = true;

                    CurrentPage -= 1;
                    mPageBtnGroupCount -= 1;

                    getPageVisibility();

                    NumPageBtn5 = CurrentPage;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn1 = CurrentPage - 4;

                }
                else if (IsCheckPageBtn2)
                {
                    // Inside a group only the check and CurrentPage change. The numbers already on
                    // the buttons stay correct.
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
            else if (nParam == 3) //다음페이지 버튼
            {
                if (CurrentPage == LastPage)
                    return;

                // Same shape as the previous-page branch. Only moving on from button 5 opens a new
                // group, and there getPageVisibility hides buttons past LastPage before the
                // buttons are renumbered.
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
                    mPageBtnGroupCount += 1;

                    getPageVisibility();

                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                }
            }
            else if (nParam == 4) //마지막페이지 버튼
            {
                // Jumps to the last page and renumbers so that page sits on the last visible
                // button.
                if (CurrentPage == LastPage)
                    return;

                CurrentPage = LastPage;
                // Example: LastPage 12 gives group 3. getPageVisibility then shows only buttons 1
                // and 2, so button 2 becomes 12 and button 1 becomes 11. LastPage 10 gives 3 as
                // well, but all five buttons stay visible, so they are numbered 6 to 10.
                mPageBtnGroupCount = LastPage / 5 + 1;
                // With five pages or fewer the visibility from the last count is kept, and it
                // already shows exactly LastPage buttons.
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
            }
            else
            {
                return;
            }

            // The page changed but the filters did not, so Total and LastPage from the last count
            // still hold.
            mTotalRefresh = false;
            await LoadScheduleLogDataAsync();
        }

        /****************************************************************
         * 3. ListPageChange : 페이지 숫자버튼 클릭
         ****************************************************************/
        private async void ListPageChange(object param)
        {
            // Negative values are ignored. The button numbers are not touched, because a number
            // button always belongs to the current group.
            int nParam = Convert.ToInt32(param);
            if (nParam > -1)
            {
                CurrentPage = nParam;
                mTotalRefresh = false;
                await LoadScheduleLogDataAsync();
            }
        }
        #endregion

        #region return value functions
        /// <summary>
        /// Static, so one load at a time is allowed across every instance of this view model, not
        /// just within this page.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Reads the filters, dates, search term and sort from the fields as they are when the
        /// semaphore is acquired, so a load queued behind another uses the newest values.
        /// </summary>
        private async Task LoadScheduleLogDataAsync()
        {
            // If a load is already running, this call waits for it, so a rapid second click is
            // deferred, not ignored.
            await _semaphore.WaitAsync();

            try
            {
                // Cancels the token of any earlier load and makes a new one for this call. The
                // token is checked only once, after the page fetch.
                _cancellationTokenSource.Cancel();  // 기존 작업 취소
                _cancellationTokenSource = new CancellationTokenSource();  // 새 토큰 생성
                CancellationToken token = _cancellationTokenSource.Token;

                // Paging calls come here without checking the dates again. Text that does not
                // convert throws here and ends in the general catch below, leaving the list as it
                // was.
                DateTime startDate = Convert.ToDateTime(StartDate);
                DateTime endDate = Convert.ToDateTime(EndDate);

                // When counting, LastPage and the button visibility are set before the page fetch,
                // so the paging bar is ready when the rows arrive.
                if (mTotalRefresh)
                {
                    Total = await selectLogQuery_Postgre.GetControlLogDataAsyncCnt(CurrentPage, mListPageRow, recvSearchMacAndName, startDate, endDate, dateNow, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                    // A count of zero hides the list, and then LastPage becomes 0.
                    if (Total < 1)
                        VISI_ListUI = Visibility.Collapsed;
                    else
                        VISI_ListUI = Visibility.Visible;

                    // Integer ceiling of Total over rows per page. Total 23 with 5 rows: 23 % 5 =
                    // 3, so LastPage is 4 + 1 = 5. Total 20 gives exactly 4.
                    if (Total % mListPageRow > 0)
                        LastPage = Convert.ToInt32(Total / mListPageRow) + 1;
                    else
                        LastPage = Convert.ToInt32(Total / mListPageRow);

                    getPageVisibility();
                }

                // The final argument set here is 1. The export queries pass 0 for it.
                ControlLogs = await selectLogQuery_Postgre.GetControlLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, startDate, endDate, dateNow, 1, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                if (token.IsCancellationRequested)
                    return;
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
            }
            finally
            {
                // Released on every path, including the early returns and the caught exceptions.
                // Without this, every later load would wait forever.
                _semaphore.Release(); // 항상 세마포어 해제
            }
        }

        /// <summary>
        /// Returns the date part of any text DateTime.TryParse accepts under the current culture,
        /// written as yyyy-MM-dd, so a time part is dropped. Returns an empty string for null or
        /// text that does not parse, which callers treat as invalid.
        /// </summary>
        private string IsValidDateFormatRetStr(string input)
        {
            if (DateTime.TryParse(input, out DateTime dateTime))
            {
                return dateTime.ToString("yyyy-MM-dd");
            }
            return "";
        }
        #endregion

        /// <summary>
        /// Sets which page buttons show, and the first-page/last-page bar, from LastPage,
        /// mPageBtnGroupCount and CurrentPage. It numbers the buttons starting at CurrentPage, so
        /// it expects CurrentPage to be the first page of its group or the numbers to be set again
        /// afterwards.
        /// </summary>
        public void getPageVisibility()
        {
            // True only when the current group is the last one and reaches past LastPage. Then
            // LastPage % 5 is the number of buttons to show. Example: LastPage 12 in group 3
            // (pages 11 to 15): 12 < 15 and 12 % 5 = 2, so buttons 1 and 2 show.
            if (LastPage < mPageBtnGroupCount * 5)
            {
                // When LastPage % 5 is 0 the last group is full, so the final else shows all five
                // buttons.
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
                // A group that lies fully within LastPage shows all five buttons, and the numbers
                // are left as they are.
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }
            // The first, previous, next and last buttons show only when there is more than one
            // page.
            if (LastPage > 1)
                VISI_PageMove = Visibility.Visible;
            else
                VISI_PageMove = Visibility.Collapsed;
        }

        /// <summary>
        /// Numbers the five buttons for the group that holds currentPage and checks the matching
        /// button. Example: page 13 has remainder 3, so the buttons read 11 to 15 with button 3
        /// checked.
        /// </summary>
        private void InitializePageButtons(int currentPage)
        {
            // A page above zero gives a remainder of 0 to 4, and each value has its own branch
            // below.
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
                // Remainder 0 means the last page of a group, for example page 10, with buttons 6
                // to 10 and button 5 checked.
                NumPageBtn1 = currentPage - 4;
                NumPageBtn2 = currentPage - 3;
                NumPageBtn3 = currentPage - 2;
                NumPageBtn4 = currentPage - 1;
                NumPageBtn5 = currentPage;
                IsCheckPageBtn5 = true;
            }
        }
        /// <summary>
        /// Puts paging back to page 1 of group 1 and clears the sort. It sets fields only and loads
        /// nothing, so LoadScheduleLogDataAsync must run next.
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

            // Only sortQuery is cleared. The column flags keep their state, so a column whose flag
            // is still set sorts descending on its next click.
            sortQuery = " ";

            // Button 1 is checked so that the previous-page and next-page logic starts from page
            // 1.
            IsCheckPageBtn1 = true;
            mTotalRefresh = true;
        }
        /// <summary>
        /// Called before each sort change so that only the clicked column's flag can be set.
        /// </summary>
        private void initSortingFlag()
        {
            MacOrderByflag = false;
            NameOrderByflag = false;
            RequestTimeOrderByflag = false;
            ControlStatusOrderByflag = false;
            ResponseTimeOrderByflag = false;
            IDOrderByflag = false;
            CauseOrderByflag = false;
        }
        #region Suggestions
        /// <summary>
        /// Clears the typed search text and loads the suggestion list for the current site,
        /// building and floor, any of which may be null. Every filter change goes through here, so
        /// changing a filter always empties the search box.
        /// </summary>
        private async Task initSuggestions()
        {
            MacAndNameSearch = "";
            Suggestions = await selectQuery_Postgre.GetFireSensorSuggestionsAsync(SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, 0);
        }
        #endregion
        #region Save Excel, CSV
        /// <summary>
        /// Called with the loading window's view model, whose window it closes when the export
        /// ends, is refused, cancelled or finds no data. The limit uses Total from the last count,
        /// so it applies to what the list showed, not to the rows fetched here.
        /// </summary>
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // An xlsx sheet holds at most 1,048,576 rows, one of which is the header here.
            if (Total >= 1000000)
            {
                new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.", "").ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }

            // Invariant culture keeps the timestamp in the file name in the same digit form
            // whatever the user's locale.
            string currentDateTime = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                Title = "엑셀 파일 저장",
                FileName = "제어로그_" + currentDateTime + ".xlsx"
            };

            // Closing the dialog without a file closes the loading window and exports nothing.
            if (saveFileDialog.ShowDialog() == true)
            {
                #region 결과데이터 가져오기
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                // The close button is hidden while the rows load and shown again before writing,
                // when cancelling can stop the row loop.
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                ObservableCollection<ControlLogDataObject> logData = new ObservableCollection<ControlLogDataObject>();
                // Fetches every matching row, not one page. CurrentPage and mListPageRow are still
                // passed, and the final argument is 0 where page loads pass 1.
                logData = await selectLogQuery_Postgre.GetControlLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                // Both a null result and an empty one count as nothing to save.
                if (logData == null || logData.Count == 0)
                {
                    new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "").ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }
                #endregion


                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                string filePath = saveFileDialog.FileName;
                try
                {
                    // A false result means the user cancelled during the row loop, and no file was
                    // written. An exception from the write, such as a locked file or a
                    // request_date shorter than 19 characters, reaches the catch and shows the
                    // failure box.
                    bool saveSuccess = await SaveToExcelAsync(logData, filePath, logSaveLoadingWindowViewModel);
                    if (saveSuccess)
                        new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "").ShowDialog();
                    else
                        new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "").ShowDialog();
                }
                catch
                {
                    new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "").ShowDialog();
                }
                finally
                {
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }
        /// <summary>
        /// Builds the workbook on a thread-pool thread through Task.Run. Progress and label changes
        /// go back through the WPF dispatcher, because the loading window's bindings belong to the
        /// UI thread.
        /// </summary>
        private async Task<bool> SaveToExcelAsync(ObservableCollection<ControlLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("LogData");

                // Row 0 is the header, so data row i goes to sheet row i + 1 and its No column
                // shows i + 1.
                IRow headerRow = sheet.CreateRow(0);
                string[] headers = {"No", "Mac", "Name", "control_status", "Request_Date",
                                    "req_sensor_use", "req_use_smoke","req_use_temper",
                                    "req_use_flame", "req_use_diff_temper", "req_use_buzzer",
                                    "req_flame_value", "req_flame_keep_time_value","req_smoke_value",
                                    "req_temper_value", "req_diff_temper_value", "Response_date",
                                    "res_sensor_use", "res_use_smoke","res_use_temper",
                                    "res_use_flame", "res_use_diff_temper", "res_use_buzzer",
                                    "res_flame_value", "res_flame_keep_time_value","res_smoke_value",
                                    "res_temper_value", "res_diff_temper_value", "login_id", "cause"};

                for (int i = 0; i < headers.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(headers[i]);
                }

                for (int rowIndex = 0; rowIndex < logData.Count; rowIndex++)
                {
                    // Checked before each row. Cancelling returns false before anything is written
                    // to disk.
                    if (logSaveLoadingWindowViewModel.isCancel)
                        return false;
                    IRow row = sheet.CreateRow(rowIndex + 1);
                    var log = logData[rowIndex];

                    // Records with a blank device name get a fixed label. This writes into the
                    // shared log object, not only into the cell.
                    if (string.IsNullOrWhiteSpace(log.device_name))
                        log.device_name = "삭제된 감지기";

                    row.CreateCell(0).SetCellValue(rowIndex + 1);
                    // The MAC goes through its text form into a number, so it becomes a numeric
                    // cell. Text that is not an integer throws and fails the whole export.
                    row.CreateCell(1).SetCellValue(Convert.ToInt64(log.mac.ToString()));
                    row.CreateCell(2).SetCellValue(log.device_name);
                    row.CreateCell(3).SetCellValue(log.control_status);

                    // Keeps the first 19 characters, the length of a yyyy-MM-dd HH:mm:ss value, so
                    // the text must be at least that long.
                    row.CreateCell(4).SetCellValue(log.request_date.Substring(0, 19));
                    row.CreateCell(5).SetCellValue(log.req_sensor_use);
                    row.CreateCell(6).SetCellValue(log.req_SenUseSmokeBitFlag);
                    row.CreateCell(7).SetCellValue(log.req_SenUseTemperatureBitFlag);
                    row.CreateCell(8).SetCellValue(log.req_SenUseFlameBitFlag);
                    row.CreateCell(9).SetCellValue(log.req_SenUseTemperatureOutOfRangeBitFlag);
                    row.CreateCell(10).SetCellValue(log.req_SenUseBuzzerBitFlag);
                    row.CreateCell(11).SetCellValue(log.req_flame_value);
                    row.CreateCell(12).SetCellValue(log.req_flame_keep_time_value);
                    row.CreateCell(13).SetCellValue(log.req_smoke_value);
                    row.CreateCell(14).SetCellValue(log.req_temper_value);
                    row.CreateCell(15).SetCellValue(log.req_diff_temper_value);

                    // An empty response_date means no response was recorded, so all twelve
                    // response columns are left as empty text instead of showing default values.
                    row.CreateCell(16).SetCellValue(log.response_date == "" ? "" : log.response_date.Substring(0, 19));
                    row.CreateCell(17).SetCellValue(log.response_date == "" ? "" : log.res_sensor_use.ToString());
                    row.CreateCell(18).SetCellValue(log.response_date == "" ? "" : log.res_SenUseSmokeBitFlag.ToString());
                    row.CreateCell(19).SetCellValue(log.response_date == "" ? "" : log.res_SenUseTemperatureBitFlag.ToString());
                    row.CreateCell(20).SetCellValue(log.response_date == "" ? "" : log.res_SenUseFlameBitFlag.ToString());
                    row.CreateCell(21).SetCellValue(log.response_date == "" ? "" : log.res_SenUseTemperatureOutOfRangeBitFlag.ToString());
                    row.CreateCell(22).SetCellValue(log.response_date == "" ? "" : log.res_SenUseBuzzerBitFlag.ToString());
                    row.CreateCell(23).SetCellValue(log.response_date == "" ? "" : log.res_flame_value.ToString());
                    row.CreateCell(24).SetCellValue(log.response_date == "" ? "" : log.res_flame_keep_time_value.ToString());
                    row.CreateCell(25).SetCellValue(log.response_date == "" ? "" : log.res_smoke_value.ToString());
                    row.CreateCell(26).SetCellValue(log.response_date == "" ? "" : log.res_temper_value.ToString());
                    row.CreateCell(27).SetCellValue(log.response_date == "" ? "" : log.res_diff_temper_value.ToString());

                    row.CreateCell(28).SetCellValue(log.login_id);
                    row.CreateCell(29).SetCellValue(log.cause);

                    // Percent done after this row, truncated. 3 rows out of 8 gives 37.
                    int percent = (int)((rowIndex + 1) * 100.0 / logData.Count);
                    // Invoke blocks this worker until the UI thread has set the value, once per
                    // row.
                    Application.Current.Dispatcher.Invoke(() => logSaveLoadingWindowViewModel.ProgressValue = percent);
                }

                // NPOI column widths are in 1/256 of a character, so 2000 is about 7.8 characters
                // and 8000 about 31.
                sheet.SetColumnWidth(0, 2000);
                sheet.SetColumnWidth(1, 4000);
                sheet.SetColumnWidth(2, 8000);
                sheet.SetColumnWidth(3, 3000);
                sheet.SetColumnWidth(4, 6000);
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
                sheet.SetColumnWidth(16, 6000);
                sheet.SetColumnWidth(17, 3000);
                sheet.SetColumnWidth(18, 3000);
                sheet.SetColumnWidth(19, 3000);
                sheet.SetColumnWidth(20, 3000);
                sheet.SetColumnWidth(21, 3000);
                sheet.SetColumnWidth(22, 3000);
                sheet.SetColumnWidth(23, 3000);
                sheet.SetColumnWidth(24, 3000);
                sheet.SetColumnWidth(25, 3000);
                sheet.SetColumnWidth(26, 3000);
                sheet.SetColumnWidth(27, 3000);
                sheet.SetColumnWidth(28, 6000);
                sheet.SetColumnWidth(29, 8000);

                // The close button is hidden again for the file write, since cancelling is checked
                // only inside the row loop.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // FileMode.Create overwrites a file that already exists at the chosen path. The
                // dialog has already let the user confirm that path.
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs, false);
                }
                workbook.Close(); // 리소스 해제
                return true;
            });
        }

        /// <summary>
        /// Same flow as the Excel export, with no row limit because a CSV file has no sheet size
        /// limit.
        /// </summary>
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            string currentDateTime = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "CSV 파일 (*.csv)|*.csv",
                Title = "CSV 파일 저장",
                FileName = "제어로그_" + currentDateTime + ".csv"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                #region 결과데이터 가져오기
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                ObservableCollection<ControlLogDataObject> logData = new ObservableCollection<ControlLogDataObject>();
                // The same all-rows fetch as the Excel export, with 0 as the final argument.
                logData = await selectLogQuery_Postgre.GetControlLogDataAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                if (logData == null || logData.Count == 0)
                {
                    new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "").ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }
                #endregion


                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                string filePath = saveFileDialog.FileName;
                try
                {
                    bool saveSuccess = await SaveToCsvAsync(logData, filePath, logSaveLoadingWindowViewModel);
                    if (saveSuccess)
                        new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "").ShowDialog();
                    else
                        new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "").ShowDialog();
                }
                catch
                {
                    new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "").ShowDialog();
                }
                finally
                {
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        
        /// <summary>
        /// Builds the whole file in memory on a thread-pool thread and writes it in one call only
        /// after every row has been added, so cancelling leaves no partial file.
        /// </summary>
        private async Task<bool> SaveToCsvAsync(ObservableCollection<ControlLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                // The header has thirty names, and each data line must give thirty fields in the
                // same order.
                StringBuilder csvContent = new StringBuilder();
                csvContent.AppendLine("No,Mac,Name,control_status,Request_Date,req_sensor_use,req_use_smoke,req_use_temper,req_use_flame,req_use_diff_temper,req_use_buzzer,req_flame_value,req_flame_keep_time_value,req_smoke_value,req_temper_value,req_diff_temper_value,Response_date,res_sensor_use,res_use_smoke,res_use_temper,res_use_flame,res_use_diff_temper,res_use_buzzer,res_flame_value,res_flame_keep_time_value,res_smoke_value,res_temper_value,res_diff_temper_value,login_id,cause");

                for (int i = 0; i < logData.Count; i++)
                {
                    // Cancelling stops before the current row and returns false, and nothing is
                    // written.
                    if (logSaveLoadingWindowViewModel.isCancel)
                        return false;
                    var log = logData[i];

                    // The same fixed label as the Excel export, also written into the shared log
                    // object.
                    if (string.IsNullOrWhiteSpace(log.device_name))
                        log.device_name = "삭제된 감지기";

                    // Fields are joined with commas, text fields quoted where needed. The column
                    // order must match the header line above.
                    csvContent.AppendLine($"{i + 1},{log.mac},{CsvText.Field(log.device_name)},{log.control_status},{log.request_date.Substring(0, 19)},{log.req_sensor_use},{log.req_SenUseSmokeBitFlag},{log.req_SenUseTemperatureBitFlag},{log.req_SenUseFlameBitFlag},{log.req_SenUseTemperatureOutOfRangeBitFlag},{log.req_SenUseBuzzerBitFlag},{log.req_flame_value},{log.req_flame_keep_time_value},{log.req_smoke_value},{log.req_temper_value},{log.req_diff_temper_value},{(log.response_date == "" ? "" : log.response_date.Substring(0, 19))},{(log.response_date == "" ? "" : log.res_sensor_use.ToString())},{(log.response_date == "" ? "" : log.res_SenUseSmokeBitFlag.ToString())},{(log.response_date == "" ? "" : log.res_SenUseTemperatureBitFlag.ToString())},{(log.response_date == "" ? "" : log.res_SenUseFlameBitFlag.ToString())},{(log.response_date == "" ? "" : log.res_SenUseTemperatureOutOfRangeBitFlag.ToString())},{(log.response_date == "" ? "" : log.res_SenUseBuzzerBitFlag.ToString())},{(log.response_date == "" ? "" : (object)log.res_flame_value)},{(log.response_date == "" ? "" : (object)log.res_flame_keep_time_value)},{(log.response_date == "" ? "" : (object)log.res_smoke_value)},{(log.response_date == "" ? "" : (object)log.res_temper_value)},{(log.response_date == "" ? "" : (object)log.res_diff_temper_value)},{CsvText.Field(log.login_id)},{CsvText.Field(log.cause)}");

                    //  진행률 업데이트
                    int percent = (int)((i + 1) * 100.0 / logData.Count);
                    // Same per-row progress update as the Excel export, run synchronously on the
                    // UI thread.
                    Application.Current.Dispatcher.Invoke(() => logSaveLoadingWindowViewModel.ProgressValue = percent);

                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // Encoding.UTF8 writes a byte order mark at the start of the file. An existing
                // file at the path is replaced.
                File.WriteAllText(filePath, csvContent.ToString(), Encoding.UTF8);
                return true;
            });
        }
        #endregion
    }
}
