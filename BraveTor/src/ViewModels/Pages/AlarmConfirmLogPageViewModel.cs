/*
 * Backs a page that lists alarm confirmation log records filtered by a date range, a MAC or
 * device-name text, and cascading site, building and floor selections. Results come back 30 rows
 * per page, with a five-button page strip, first/previous/next/last moves and click-to-toggle
 * column sorting. A search validates the dates and resets the paging state, then
 * LoadAlarmConfirmLogDataAsync counts matching rows, derives LastPage and the strip's visibility,
 * and fetches one page. Paging and sorting handlers change the shared state (CurrentPage,
 * mPageBtnGroupCount, button numbers, sortQuery) before reloading. Export opens a loading window,
 * and the Excel and CSV methods fetch the rows and write the file on a worker thread while
 * reporting progress to that window.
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
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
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
    /// Every public property raises change notification through the base class's OnPropertyChanged,
    /// so the bound page updates on each assignment.
    /// </summary>
    internal class AlarmConfirmLogPageViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// bType is stored in the int type property. It chooses the log kind sent to every query
        /// and the relay type used for device suggestions.
        /// </summary>
        public AlarmConfirmLogPageViewModel(MainWindowViewModel mainWindowViewModel, AlarmConfirmLogPage alarmConfirmLogPage, byte bType)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _alarmConfirmLogPage = alarmConfirmLogPage;            
            type = bType;

            PageLoadedCommand = new RelayCommand(CmdPageLoaded);            
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            Save_Click_Command = new RelayCommand(Save_Click);
            // The lambdas adapt the string CommandParameter to handlers that convert it with
            // Convert.ToInt32, so a non-numeric parameter throws inside the handler.
            Search_Click_Command = new RelayCommand<string>((string param) => { Search_Click(param); });
            ColumnHeader_Click_Command = new RelayCommand<string>((string param) => { ColumnHeader_Click(param); });
            PageMove_Click_Command = new RelayCommand<string>((string param) => { PageMove_Click(param); });
            ListPageChangeCommand = new RelayCommand<object>((object param) => { ListPageChange(param); });
            SearchResetCommand = new RelayCommand(CmdSearchReset);
        }

        #region Page         
        /// <summary>
        /// Passed unchanged to the count, list and export queries. initSuggestions maps 1 and 2 to
        /// the same relay type and any other value to 0.
        /// </summary>
        public int type
        {
            get
            {
                return _type;
            }
            set
            {                
                _type = value;
                OnPropertyChanged("type");
            }
        }
        #endregion

        #region UI Controll
        private int _type = 1;

        /// <summary>
        /// At most five page-number buttons are shown at once. These decide how many of them are
        /// visible when the last group of pages is partial.
        /// </summary>
        private System.Windows.Visibility _visi_PageBtn1;
        private System.Windows.Visibility _visi_PageBtn2;
        private System.Windows.Visibility _visi_PageBtn3;
        private System.Windows.Visibility _visi_PageBtn4;
        private System.Windows.Visibility _visi_PageBtn5;
        /// <summary>
        /// The list stays hidden until a count query returns at least one row.
        /// </summary>
        private System.Windows.Visibility _visi_ListUI = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// The first/previous/next/last controls appear only when LastPage is greater than 1.
        /// </summary>
        private System.Windows.Visibility _visi_PageMove = System.Windows.Visibility.Collapsed;

        /// <summary>
        /// Marks which of the five slots holds the current page. The code sets one of these to true
        /// at a time, and PageMove_Click reads them in slot order to find the current slot.
        /// </summary>
        private bool _isCheckPageBtn1;
        private bool _isCheckPageBtn2;
        private bool _isCheckPageBtn3;
        private bool _isCheckPageBtn4;
        private bool _isCheckPageBtn5;

        /// <summary>
        /// Page numbers shown on the five buttons. They start at the first group (1–5) and are
        /// rewritten whenever the group or the current page slot changes.
        /// </summary>
        private int _numPageBtn1 = 1;
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;

        /// <summary>
        /// Row count from the last count query, also checked by the Excel export against its row
        /// limit.
        /// </summary>
        private int _total;
        /// <summary>
        /// One-based page index sent to the list query.
        /// </summary>
        private int _currentPage = 1;
        private string _searchCurrentPage = "1";
        /// <summary>
        /// Ceiling of Total divided by the page size, so 0 when nothing matched.
        /// </summary>
        private int _lastPage;
        
        public System.Windows.Visibility VISI_PageBtn1
        {
            get
            {
                return _visi_PageBtn1;
            }
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged("VISI_PageBtn1");
            }
        }
        public System.Windows.Visibility VISI_PageBtn2
        {
            get
            {
                return _visi_PageBtn2;
            }
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged("VISI_PageBtn2");
            }
        }
        public System.Windows.Visibility VISI_PageBtn3
        {
            get
            {
                return _visi_PageBtn3;
            }
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged("VISI_PageBtn3");
            }
        }
        public System.Windows.Visibility VISI_PageBtn4
        {
            get
            {
                return _visi_PageBtn4;
            }
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged("VISI_PageBtn4");
            }
        }
        public System.Windows.Visibility VISI_PageBtn5
        {
            get
            {
                return _visi_PageBtn5;
            }
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged("VISI_PageBtn5");
            }
        }
        public System.Windows.Visibility VISI_ListUI
        {
            get
            {
                return _visi_ListUI;
            }
            set
            {
                _visi_ListUI = value;
                OnPropertyChanged("VISI_ListUI");
            }
        }
        public System.Windows.Visibility VISI_PageMove
        {
            get
            {
                return _visi_PageMove;
            }
            set
            {
                _visi_PageMove = value;
                OnPropertyChanged("VISI_PageMove");
            }
        }
        public bool IsCheckPageBtn1
        {
            get
            {
                return _isCheckPageBtn1;
            }
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged("IsCheckPageBtn1");
            }
        }
        public bool IsCheckPageBtn2
        {
            get
            {
                return _isCheckPageBtn2;
            }
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged("IsCheckPageBtn2");
            }
        }
        public bool IsCheckPageBtn3
        {
            get
            {
                return _isCheckPageBtn3;
            }
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged("IsCheckPageBtn3");
            }
        }
        public bool IsCheckPageBtn4
        {
            get
            {
                return _isCheckPageBtn4;
            }
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged("IsCheckPageBtn4");
            }
        }
        public bool IsCheckPageBtn5
        {
            get
            {
                return _isCheckPageBtn5;
            }
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged("IsCheckPageBtn5");
            }
        }

        public int NumPageBtn1
        {
            get
            {
                return _numPageBtn1;
            }
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged("NumPageBtn1");
            }
        }
        public int NumPageBtn2
        {
            get
            {
                return _numPageBtn2;
            }
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged("NumPageBtn2");
            }
        }
        public int NumPageBtn3
        {
            get
            {
                return _numPageBtn3;
            }
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged("NumPageBtn3");
            }
        }
        public int NumPageBtn4
        {
            get
            {
                return _numPageBtn4;
            }
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged("NumPageBtn4");
            }
        }
        public int NumPageBtn5
        {
            get
            {
                return _numPageBtn5;
            }
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged("NumPageBtn5");
            }
        }
        public int Total
        {
            get
            {
                return _total;
            }
            set
            {
                _total = value;
                OnPropertyChanged("Total");
            }
        }
        /// <summary>
        /// The setter does no clamping. Search_Click's page jump clamps it to 1..LastPage before
        /// use, and PageMove_Click stops at the ends.
        /// </summary>
        public int CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                _currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }
        public string SearchCurrentPage
        {
            get
            {                
                return _searchCurrentPage;
            }
            set
            {
                _searchCurrentPage = value;
                OnPropertyChanged("SearchCurrentPage");
            }
        }
        public int LastPage
        {
            get
            {
                return _lastPage;
            }
            set
            {
                _lastPage = value;
                OnPropertyChanged("LastPage");
            }
        }
        /// <summary>
        /// selectQuery_Postgre serves the site, building and floor lists and the device
        /// suggestions. selectLogQuery_Postgre serves the log count and the log rows.
        /// </summary>
        private readonly SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private readonly SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();
        /// <summary>
        /// Rows per page. It is used both in the LastPage ceiling and as the page size passed to
        /// the list query.
        /// </summary>
        private int mListPageRow = 30;
        /// <summary>
        /// One-based index of the five-page group that holds the current page. For example, pages
        /// 6–10 are group 2, which getPageVisibility compares against LastPage to detect a partial
        /// final group.
        /// </summary>
        public int mPageBtnGroupCount = 1;
        /// <summary>
        /// When true, the next load reruns the count and recomputes LastPage and button visibility.
        /// A new search sets it, while page moves clear it so only the rows are refetched.
        /// </summary>
        public bool mTotalRefresh = true;
        private ObservableCollection<AlarmJoinDataObject> _AlarmsConfirmLogs = new ObservableCollection<AlarmJoinDataObject>();

        /// <summary>
        /// Each load replaces the whole collection rather than editing it, and the setter notifies
        /// only when the reference changes.
        /// </summary>
        public ObservableCollection<AlarmJoinDataObject> AlarmsConfirmLogs
        {
            get => _AlarmsConfirmLogs;
            set
            {
                if (_AlarmsConfirmLogs != value)
                {
                    _AlarmsConfirmLogs = value;
                    OnPropertyChanged("AlarmsConfirmLogs");
                }
            }
        }

        /// <summary>
        /// Static with a single slot, so loads from every instance of this view model run one at a
        /// time.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1); 
        /// <summary>
        /// Replaced at the start of each load after the previous source is cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        #endregion

        #region Search UI

        /// <summary>
        /// Devices matching the current site/building/floor filter. Search_Click maps a chosen
        /// entry's display text back to its MAC.
        /// </summary>
        private ObservableCollection<DeviceListDataObject> _Suggestions = new ObservableCollection<DeviceListDataObject>();
        /// <summary>
        /// Both dates are kept as yyyy-MM-dd text and start at today's date when the view model is
        /// created.
        /// </summary>
        private string _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        private string _EndDate = DateTime.Now.ToString("yyyy-MM-dd");
        private string _MacAndNameSearch = "";
        /// <summary>
        /// Snapshot of the search text taken when Search_Click runs. Page moves, sorting and export
        /// use this value, so editing the box afterwards has no effect until the next search.
        /// </summary>
        private string recvSearchMacAndName = "";
        /// <summary>
        /// Full timestamp taken at search time when the end date is today, otherwise empty. It is
        /// passed to every count, list and export query.
        /// </summary>
        private string dateNow = "";
        /// <summary>
        /// Order fragment such as " mac asc, " that ends in a comma and space. ListPaginationReset
        /// sets it to a single space on each new search.
        /// </summary>
        private string sortQuery = "";

        /// <summary>
        /// A true flag means the next click on that column sorts it descending. At most one flag is
        /// true at a time because every branch of ColumnHeader_Click clears them all first.
        /// </summary>
        private bool MacOrderByflag;
        private bool NameOrderByflag;
        private bool SiteOrderByflag;
        private bool BuildingOrderByflag;
        private bool FloorOrderByflag;
        private bool StartDateOrderByflag;
        private bool ConfirmDateOrderByflag;
        private bool CodeOrderByflag;
        private bool ConfirmUserOrderByflag;
        private bool CauseOrderByflag;
        private bool MessageOrderByflag;

        public ObservableCollection<DeviceListDataObject> Suggestions
        {
            get
            {
                return _Suggestions;
            }
            set
            {
                _Suggestions = value;
                OnPropertyChanged("Suggestions");
            }
        }
        public string StartDate
        {
            get
            {
                return _StartDate;
            } 
            set
            {
                if (_StartDate != value)
                {
                    _StartDate = value;
                    OnPropertyChanged(nameof(StartDate));
                }
            }
        }
        public string EndDate
        {
            get
            {
                return _EndDate;
            }
            set
            {
                if (_EndDate != value)
                {
                    _EndDate = value;
                    OnPropertyChanged(nameof(EndDate));
                }
            }
        }
        public string MacAndNameSearch
        {
            get
            {
                return _MacAndNameSearch;
            }
            set
            {
                if (_MacAndNameSearch != value)
                {
                    _MacAndNameSearch = value;
                    OnPropertyChanged(nameof(MacAndNameSearch));
                }
            }
        }
        #endregion

        #region Site,Building,Floor Search       
        private ObservableCollection<SiteDataObject> _siteCategories;
        public ObservableCollection<SiteDataObject> SiteCategories
        {
            get => _siteCategories;
            set
            {
                _siteCategories = value;
                OnPropertyChanged("SiteCategories");
            }
        }

        private SiteDataObject _selectedSiteSearch;
        /// <summary>
        /// Only a real change runs CmdSiteSearchChanged, and setting null counts as a change when a
        /// site was selected.
        /// </summary>
        public SiteDataObject SelectedSiteSearch
        {
            get => _selectedSiteSearch;
            set
            {
                if (_selectedSiteSearch != value)
                {
                    _selectedSiteSearch = value;
                    OnPropertyChanged("SelectedSiteSearch");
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
                OnPropertyChanged("BuildingCategories");
            }
        }

        private BuildingDataObject _selectedBuildingSearch;
        /// <summary>
        /// Changing the building runs CmdBuildingSearchChanged, which reloads floors and
        /// suggestions for a non-null building.
        /// </summary>
        public BuildingDataObject SelectedBuildingSearch
        {
            get => _selectedBuildingSearch;
            set
            {
                if (_selectedBuildingSearch != value)
                {
                    _selectedBuildingSearch = value;
                    OnPropertyChanged("SelectedBuildingSearch");
                    CmdBuildingSearchChanged();
                }
            }
        }

        private bool _enableBuildingSearch;
        public bool EnableBuildingSearch
        {
            get { return _enableBuildingSearch; }
            set
            {
                _enableBuildingSearch = value;
                OnPropertyChanged("EnableBuildingSearch");
            }
        }

        private ObservableCollection<FloorDataObject> _floorCategories;
        public ObservableCollection<FloorDataObject> FloorCategories
        {
            get => _floorCategories;
            set
            {
                _floorCategories = value;
                OnPropertyChanged("FloorCategories");
            }
        }

        private FloorDataObject _selectedFloorSearch;
        /// <summary>
        /// Any change, including to null, reloads the device suggestions.
        /// </summary>
        public FloorDataObject SelectedFloorSearch
        {
            get => _selectedFloorSearch;
            set
            {
                if (_selectedFloorSearch != value)
                {
                    _selectedFloorSearch = value;
                    OnPropertyChanged("SelectedFloorSearch");
                    CmdFloorSearchChanged();
                }
            }
        }

        private bool _enableFloorSearch;
        public bool EnableFloorSearch
        {
            get { return _enableFloorSearch; }
            set
            {
                _enableFloorSearch = value;
                OnPropertyChanged("EnableFloorSearch");
            }
        }
        #endregion

        #region  Command

        public ICommand PageLoadedCommand { get; }
        public ICommand NavigationPageCommand { get; set; }
        public ICommand Save_Click_Command { get; set; }
        public ICommand Search_Click_Command { get; set; }
        public ICommand ColumnHeader_Click_Command { get; set; }
        public ICommand PageMove_Click_Command { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand SearchResetCommand { get; }        

        #endregion

        #region Model
        private MainWindowViewModel _mainWindowViewModel;
        private AlarmConfirmLogPage _alarmConfirmLogPage;
        #endregion

        #region Function

        /// <summary>
        /// Level 1 gets every site and none preselected. Level 2 and every other level get only the
        /// user's own site, which is selected at once.
        /// </summary>
        private async Task GetSiteInfo()
        {
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if (_mainWindowViewModel.user.level == 1)
            {
                // Each row is copied into a new SiteDataObject that carries only the id and name.
                List<SiteDataObject> originalSiteCategories = await selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(
                    originalSiteCategories.Select(x => new SiteDataObject(x.id)
                    {
                        name = x.name
                    })
                );
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site)
                {
                    name = _mainWindowViewModel.user.site_name
                });
                // Selecting here starts the site-changed cascade, which loads buildings and
                // suggestions without this method awaiting it.
                SelectedSiteSearch = SiteCategories[0];
            }
            else
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site)
                {
                    name = _mainWindowViewModel.user.site_name
                });
                SelectedSiteSearch = SiteCategories[0];
            }
        }
        /// <summary>
        /// Does nothing when no site is selected. Levels 1 and 2 get every building of the selected
        /// site, while other levels get only the user's own building, preselected.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSiteSearch != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> originalBuildingCategories = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        originalBuildingCategories.Select(x => new BuildingDataObject(x.id, x.site_id)
                        {
                            name = x.name
                        })
                    );
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> originalBuildingCategories = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        originalBuildingCategories.Select(x => new BuildingDataObject(x.id, x.site_id) 
                        { 
                            name = x.name
                        })
                    );
                }
                else
                {
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) 
                    {
                        name = _mainWindowViewModel.user.building_name
                    });
                    // Selecting the single building starts the building-changed cascade, which
                    // loads that building's floors.
                    SelectedBuildingSearch = BuildingCategories[0];
                }
            }
        }
        /// <summary>
        /// Loads the floors of the selected building, identified by building id and site id.
        /// Without a selected building the existing list is left as it is.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                List<FloorDataObject> originalFloorCategories = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                
                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(
                        originalFloorCategories.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id)
                        {
                            name = x.name,
                            no = x.no
                        })
                );
            }
        }

        /// <summary>
        /// Clearing the building and floor first drops any selection that belonged to the previous
        /// site before the new building list arrives. Clearing the floor also reloads suggestions
        /// through its own setter.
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
            // Reached with a null site as well, for example from searchReset, which leaves no
            // building selected and so disables the floor selector.
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }
        /// <summary>
        /// A null building does nothing here, so resets rely on the caller to disable the floor
        /// selector.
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
        /// Runs for every floor change, including clearing it, so the suggestions always follow the
        /// narrowest current filter.
        /// </summary>
        private async void CmdFloorSearchChanged()
        {
            await initSuggestions();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Sites load first so that users above level 1 have their site selected before suggestions
        /// are fetched. searchReset then sets today's dates without running a search, so the list
        /// stays hidden until the user searches.
        /// </summary>
        private async void CmdPageLoaded()
        {
            await GetSiteInfo();
            initSuggestions();
            searchReset();
        }

        /// <summary>
        /// A parameter of 0 swaps the main frame to the log history page. Other values are ignored.
        /// </summary>
        private void CmdNavigateCommand(object para)
        {
            int parseInt = Convert.ToInt32(para);
            if (parseInt == 0)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
            }
        }
        /// <summary>
        /// Normalises both dates first, and text that cannot be parsed becomes empty and stops here
        /// with an error dialog. Otherwise a modal loading window is shown and given this view
        /// model, and the export methods below later receive that window's view model.
        /// </summary>
        private void Save_Click()
        {
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow msgBoxWindow = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                msgBoxWindow.ShowDialog();
            }
            else
            {
                LogSaveLoadingWindow logSaveLoadingWindow = new LogSaveLoadingWindow();
                LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, logSaveLoadingWindow);
                logSaveLoadingWindow.DataContext = logSaveLoadingWindowViewModel;
                logSaveLoadingWindow.ShowDialog();
            }
        }
        /// <summary>
        /// Parameter 0 runs a full search from page 1. Parameter 1 jumps to the page number
        /// currently bound to CurrentPage.
        /// </summary>
        private async void Search_Click(string param)
        {
            recvSearchMacAndName = MacAndNameSearch;
            // Exact match on the suggestion's display text. On a match the device's MAC is
            // searched instead; any other text is sent as typed.
            DeviceListDataObject selectedSuggestion = Suggestions.FirstOrDefault(d => d.SuggestionDevice == recvSearchMacAndName);
            if (selectedSuggestion != null)
            {
                recvSearchMacAndName = selectedSuggestion.DeviceMac.ToString();
            }
            int intParam = Convert.ToInt32(param);
            switch (intParam)
            {
                case 0:
                    searchAlarmConfirmLog();
                    break;
                case 1:
                    // Clamps the typed page. With LastPage 4, a typed 9 becomes 4 and a typed 0 or
                    // a negative number becomes 1.
                    if (CurrentPage > LastPage)
                    {
                        CurrentPage = LastPage;
                    }
                    else if (CurrentPage <= 0)
                    {
                        CurrentPage = 1;
                    }
                    DateTime startDate;
                    DateTime endDate;
                    // Unparseable dates end the jump silently, after the clamp has already been
                    // applied.
                    if (!DateTime.TryParse(StartDate, out startDate) || !DateTime.TryParse(EndDate, out endDate))
                    {
                        return;
                    }
                    // Re-queries only when the grid already has rows. With an empty grid the jump
                    // changes the page numbers but loads nothing.
                    if (AlarmsConfirmLogs.Count > 0)
                    {
                        AlarmsConfirmLogs = await selectLogQuery_Postgre.GetAlarmConfirmLogListAsync(CurrentPage, mListPageRow, recvSearchMacAndName, startDate, endDate, dateNow, 1, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                    }
                    // Finds the five-page group of the target page. Page 10 gives 10 % 5 == 0 and
                    // so group 2, while page 11 gives 11 / 5 + 1 = 3.
                    if (CurrentPage % 5 == 0)
                    {
                        mPageBtnGroupCount = CurrentPage / 5;
                    }
                    else
                    {
                        mPageBtnGroupCount = (CurrentPage / 5) + 1;
                    }
                    // getPageVisibility may number buttons from CurrentPage, so
                    // InitializePageButtons runs after it to realign the numbers to the group.
                    // Page 13, for example, ends up in buttons 11–15.
                    getPageVisibility();
                    InitializePageButtons(CurrentPage);
                    break;
            }
        }

        /// <summary>
        /// Resets the filters to today and then searches, so the list shows today's records under
        /// the user's level-restricted location.
        /// </summary>
        private async void CmdSearchReset()
        {            
            searchReset();   
            searchAlarmConfirmLog();
        }

        /// <summary>
        /// The thresholds nest. Level 1 clears floor, building and site; level 2 keeps the site;
        /// level 3 keeps site and building; higher levels keep all three. Clearing the site runs
        /// its changed handler, which disables the floor selector.
        /// </summary>
        private void searchReset()
        {
            if(_mainWindowViewModel.user.level <= 3)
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
        /// Both dates are normalised and validated before anything is loaded. The future check
        /// compares the end date at midnight with the current time, so today passes and tomorrow is
        /// rejected.
        /// </summary>
        private async void searchAlarmConfirmLog()
        {
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow msgBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.", "");
                msgBoxWindow.ShowDialog();
            }
            else if (Convert.ToDateTime(EndDate) > DateTime.Now)
            {
                MessageBoxWindow msgBoxWindow = new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.", "");
                msgBoxWindow.ShowDialog();
            }
            else
            {
                // For an end date of today the current timestamp is stored and sent with the
                // query. For earlier end dates it stays empty.
                if (EndDate == DateTime.Now.ToString("yyyy-MM-dd"))
                {
                    dateNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    dateNow = "";
                }                
                // Resetting first makes the load recount rows and fetch page 1 with no sort
                // fragment.
                ListPaginationReset();
                await LoadAlarmConfirmLogDataAsync();
            }
        }

        /// <summary>
        /// Parameters 1–11 pick a column. The first click sorts ascending and sets that column's
        /// flag, and a second click sorts descending and clears every flag, so a third click is
        /// ascending again.
        /// </summary>
        private async void ColumnHeader_Click(string parameter)
        {
            int intParam = Convert.ToInt32(parameter);
            DateTime startDate;
            DateTime endDate;
            // Invalid dates return before any sort state changes.
            if (!DateTime.TryParse(StartDate, out startDate) || !DateTime.TryParse(EndDate, out endDate))
            {
                return;
            }
            switch (intParam)
            {
                case 1:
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
                case 2:
                    if (NameOrderByflag == false)
                    {
                        initSortingFlag();
                        NameOrderByflag = true;
                        sortQuery = " device_name asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " device_name desc, ";
                    }
                    break;
                case 3:
                    if (SiteOrderByflag == false)
                    {
                        initSortingFlag();
                        SiteOrderByflag = true;
                        sortQuery = " site_name asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " site_name desc, ";
                    }
                    break;
                case 4:
                    if (BuildingOrderByflag == false)
                    {
                        initSortingFlag();
                        BuildingOrderByflag = true;
                        sortQuery = " building_name asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " building_name desc, ";
                    }
                    break;
                case 5:
                    if (FloorOrderByflag == false)
                    {
                        initSortingFlag();
                        FloorOrderByflag = true;
                        sortQuery = " floor_name asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " floor_name desc, ";
                    }
                    break;
                case 6:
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
                case 7:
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
                case 8:
                    if (CodeOrderByflag == false)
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
                case 9:
                    if (ConfirmUserOrderByflag == false)
                    {
                        initSortingFlag();
                        ConfirmUserOrderByflag = true;
                        sortQuery = " user_name asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " user_name desc, ";
                    }
                    break;
                case 10:
                    if (CauseOrderByflag == false)
                    {
                        initSortingFlag();
                        CauseOrderByflag = true;
                        // The Cause column sorts by confirm_id rather than by a display name.
                        sortQuery = " confirm_id asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " confirm_id desc, ";
                    }
                    break;
                case 11:
                    if (MessageOrderByflag == false)
                    {
                        initSortingFlag();
                        MessageOrderByflag = true;
                        sortQuery = " message asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " message desc, ";
                    }
                    break;
            }
            // Reloads the same CurrentPage in the new order without recounting, and only when the
            // grid already has rows. An empty grid keeps the new sortQuery for the next page load.
            if (AlarmsConfirmLogs.Count > 0)
            {
                AlarmsConfirmLogs = await selectLogQuery_Postgre.GetAlarmConfirmLogListAsync(CurrentPage, mListPageRow, recvSearchMacAndName, startDate, endDate, dateNow, 1, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
            }
        }
        /// <summary>
        /// Parameters 1–4 mean first, previous, next and last, and any other value returns. Each
        /// branch updates CurrentPage, the button numbers and the checked slot, then the shared
        /// tail loads the page without a recount.
        /// </summary>
        private async void PageMove_Click(string param)
        {
            int intParam = Convert.ToInt32(param);
            if (intParam == 1)
            {
                if (CurrentPage == 1)
                {
                    return;
                }
                else
                {
                    // The first page always belongs to group 1, so the strip is set back to
                    // buttons 1–5 with slot 1 checked.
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
            else if (intParam == 2)
            {
                if (CurrentPage == 1)
                {
                    return;
                }
                else if (IsCheckPageBtn1 == true)
                {
                    // Moving back from slot 1 crosses into the previous group. Page 6 becomes page
                    // 5, the buttons become 1–5, and slot 5 is checked; getPageVisibility runs
                    // before the numbers are written because it can overwrite them.
                    IsCheckPageBtn5 = true;
                    CurrentPage = CurrentPage - 1;
                    mPageBtnGroupCount = mPageBtnGroupCount - 1;
                    getPageVisibility();
                    NumPageBtn5 = CurrentPage;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn1 = CurrentPage - 4;
                }
                else if (IsCheckPageBtn2 == true)
                {
                    // Within a group, stepping back only moves the checked slot one place left.
                    IsCheckPageBtn1 = true;
                    CurrentPage = CurrentPage - 1;
                }
                else if (IsCheckPageBtn3 == true)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage = CurrentPage - 1;
                }
                else if (IsCheckPageBtn4 == true)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage = CurrentPage - 1;
                }
                else if (IsCheckPageBtn5 == true)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage = CurrentPage - 1;
                }
            }
            else if (intParam == 3)
            {
                if (CurrentPage == LastPage)
                {
                    return;
                }
                else if (IsCheckPageBtn1 == true)
                {
                    // Within a group, stepping forward only moves the checked slot one place
                    // right.
                    IsCheckPageBtn2 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn2 == true)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn3 == true)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn4 == true)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn5 == true)
                {
                    // Moving forward from slot 5 opens the next group. Page 5 becomes 6 and the
                    // buttons become 6–10; with LastPage 7, getPageVisibility then shows just two
                    // of them.
                    IsCheckPageBtn1 = true;

                    CurrentPage = CurrentPage + 1;
                    mPageBtnGroupCount = mPageBtnGroupCount + 1;
                    getPageVisibility();
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                }
            }
            else if (intParam == 4)
            {
                if (CurrentPage == LastPage)
                {
                    return;
                }
                else
                {
                    CurrentPage = LastPage;
                    // Group of the last page. For LastPage 12, 12 / 5 + 1 gives group 3 (pages
                    // 11–15).
                    mPageBtnGroupCount = LastPage / 5 + 1;
                    // With five pages or fewer, the visibility set by the last count is left in
                    // place.
                    if (LastPage > 5)
                    {
                        getPageVisibility();
                    }
                    // The rightmost visible slot receives the last page and the others count down
                    // from it. For LastPage 12 only two buttons are visible, so slot 2 shows 12
                    // and slot 1 shows 11.
                    if (VISI_PageBtn5 == System.Windows.Visibility.Visible)
                    {
                        IsCheckPageBtn5 = true;
                        NumPageBtn5 = CurrentPage;
                        NumPageBtn4 = CurrentPage - 1;
                        NumPageBtn3 = CurrentPage - 2;
                        NumPageBtn2 = CurrentPage - 3;
                        NumPageBtn1 = CurrentPage - 4;
                    }
                    else if (VISI_PageBtn4 == System.Windows.Visibility.Visible)
                    {
                        IsCheckPageBtn4 = true;
                        NumPageBtn4 = CurrentPage;
                        NumPageBtn3 = CurrentPage - 1;
                        NumPageBtn2 = CurrentPage - 2;
                        NumPageBtn1 = CurrentPage - 3;
                    }
                    else if (VISI_PageBtn3 == System.Windows.Visibility.Visible)
                    {
                        IsCheckPageBtn3 = true;
                        NumPageBtn3 = CurrentPage;
                        NumPageBtn2 = CurrentPage - 1;
                        NumPageBtn1 = CurrentPage - 2;
                    }
                    else if (VISI_PageBtn2 == System.Windows.Visibility.Visible)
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
            // The row count cannot change from paging, so only the rows are refetched.
            mTotalRefresh = false;
            await LoadAlarmConfirmLogDataAsync();
        }

        /// <summary>
        /// The parameter is the page number bound to the clicked button, and negative values are
        /// ignored. Button numbers and checked slots are left to the view, and no recount runs.
        /// </summary>
        private async void ListPageChange(object param)
        {
            int intParam = Convert.ToInt32(param);
            if (intParam > -1)
            {
                CurrentPage = intParam;
                mTotalRefresh = false;
                await LoadAlarmConfirmLogDataAsync();
            }
        }

        /// <summary>
        /// Guards the page-list load so only one runs at a time. A call made while a load is in
        /// flight waits for it and then runs, so a rapid second click on a page button loads the
        /// page it selected. The semaphore is static, so the gate is shared by every instance of
        /// this view model.
        /// </summary>
        private async Task LoadAlarmConfirmLogDataAsync()
        {
            await _semaphore.WaitAsync();

            try
            {
                // 기존 작업 취소
                _cancellationTokenSource.Cancel();
                // The previous source is cancelled just above and replaced, so the token captured
                // here belongs only to this load.
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // DB 작업 수행
                DateTime startDate = Convert.ToDateTime(StartDate);
                // The date text is parsed again here. Unparseable text throws and lands in the
                // general catch below, so the semaphore is still released.
                DateTime endDate = Convert.ToDateTime(EndDate);
                
                if (mTotalRefresh == true) 
                {
                    // The count uses the same filters as the list query except the sort fragment.
                    Total = await selectLogQuery_Postgre.GetAlarmConfirmLogCountAsync(CurrentPage, mListPageRow, recvSearchMacAndName, startDate, endDate, dateNow, type, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                    // An empty result hides the list and its paging controls together.
                    if (Total < 1)
                    {
                        VISI_ListUI = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        VISI_ListUI = System.Windows.Visibility.Visible;
                    }
                    // Ceiling division by 30 rows. Total 61 gives 61 % 30 = 1 and so LastPage 3,
                    // Total 60 gives 2, and Total 0 gives 0.
                    if (Total % mListPageRow > 0)
                    {
                        LastPage = (Total / mListPageRow) + 1;
                    }
                    else
                    {
                        LastPage = (Total / mListPageRow);
                    }
                    // Runs with the group left by the caller. After a new search that is group 1,
                    // so LastPage 3 shows buttons 1–3.
                    getPageVisibility();
                }
 
                AlarmsConfirmLogs = await selectLogQuery_Postgre.GetAlarmConfirmLogListAsync(CurrentPage, mListPageRow, recvSearchMacAndName, startDate, endDate, dateNow, 1, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

                if (token.IsCancellationRequested) return;


            }
            catch (TaskCanceledException)
            {
                // DB 작업이 취소되었을 때의 처리
            }
            catch (Exception ex)
            {
                // 기타 예외 처리
                Console.WriteLine("Error: " + ex.Message);
            }
            finally
            {
                // Released in finally so that a failed or cancelled query does not block every
                // later load.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Parses with the current culture and rewrites the result as yyyy-MM-dd. Unparseable input
        /// returns an empty string, which callers treat as an invalid date.
        /// </summary>
        private string IsValidDateFormatRetStr(string input)
        {
            DateTime dateValue;
            if (DateTime.TryParse(input, out dateValue))
            {
                return dateValue.ToString("yyyy-MM-dd");
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// When the last page falls inside the current group, LastPage % 5 buttons are shown and
        /// numbered from CurrentPage, with a remainder of 0 showing all five. Otherwise all five
        /// are shown and their numbers are left alone. With LastPage 8 in group 2 and CurrentPage
        /// 6, the buttons show 6, 7 and 8.
        /// </summary>
        public void getPageVisibility()
        {
            // A LastPage equal to group × 5, such as 10 in group 2, takes the full-group branch.
            if (LastPage < (mPageBtnGroupCount * 5))
            {
                if(LastPage % 5 == 1)
                {
                    NumPageBtn1 = CurrentPage;
                    VISI_PageBtn1 = System.Windows.Visibility.Visible;
                    VISI_PageBtn2 = System.Windows.Visibility.Collapsed;
                    VISI_PageBtn3 = System.Windows.Visibility.Collapsed;
                    VISI_PageBtn4 = System.Windows.Visibility.Collapsed;
                    VISI_PageBtn5 = System.Windows.Visibility.Collapsed;
                }
                else if (LastPage % 5 == 2)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    VISI_PageBtn1 = System.Windows.Visibility.Visible;
                    VISI_PageBtn2 = System.Windows.Visibility.Visible;
                    VISI_PageBtn3 = System.Windows.Visibility.Collapsed;
                    VISI_PageBtn4 = System.Windows.Visibility.Collapsed;
                    VISI_PageBtn5 = System.Windows.Visibility.Collapsed;
                }
                else if (LastPage % 5 == 3)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    VISI_PageBtn1 = System.Windows.Visibility.Visible;
                    VISI_PageBtn2 = System.Windows.Visibility.Visible;
                    VISI_PageBtn3 = System.Windows.Visibility.Visible;
                    VISI_PageBtn4 = System.Windows.Visibility.Collapsed;
                    VISI_PageBtn5 = System.Windows.Visibility.Collapsed;
                }
                else if (LastPage % 5 == 4)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    VISI_PageBtn1 = System.Windows.Visibility.Visible;
                    VISI_PageBtn2 = System.Windows.Visibility.Visible;
                    VISI_PageBtn3 = System.Windows.Visibility.Visible;
                    VISI_PageBtn4 = System.Windows.Visibility.Visible;
                    VISI_PageBtn5 = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                    VISI_PageBtn1 = System.Windows.Visibility.Visible;
                    VISI_PageBtn2 = System.Windows.Visibility.Visible;
                    VISI_PageBtn3 = System.Windows.Visibility.Visible;
                    VISI_PageBtn4 = System.Windows.Visibility.Visible;
                    VISI_PageBtn5 = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                VISI_PageBtn1 = System.Windows.Visibility.Visible;
                VISI_PageBtn2 = System.Windows.Visibility.Visible;
                VISI_PageBtn3 = System.Windows.Visibility.Visible;
                VISI_PageBtn4 = System.Windows.Visibility.Visible;
                VISI_PageBtn5 = System.Windows.Visibility.Visible;
            }

            // Independent of the branch above, the move controls depend only on there being more
            // than one page.
            if (LastPage > 1)
            {
                VISI_PageMove = System.Windows.Visibility.Visible;
            }
            else
            {
                VISI_PageMove = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Aligns the five buttons to a multiple-of-five group and checks the slot that holds the
        /// page. A remainder r puts the page in slot r, and a remainder of 0 puts it in slot 5;
        /// page 13 gives buttons 11–15 with slot 3 checked. Visibility is not changed.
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
        /// Returns the strip to group 1 on page 1 with slot 1 checked, clears the sort fragment,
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
            sortQuery = " ";
            IsCheckPageBtn1 = true;

            mTotalRefresh = true;
        }

        /// <summary>
        /// Clears every column's sort flag so the next click on any column starts ascending.
        /// </summary>
        private void initSortingFlag()
        {
            MacOrderByflag = false;
            NameOrderByflag = false;
            SiteOrderByflag = false;
            BuildingOrderByflag = false;
            FloorOrderByflag = false;
            StartDateOrderByflag = false;
            ConfirmDateOrderByflag = false;
            CodeOrderByflag = false;
            ConfirmUserOrderByflag = false;
            CauseOrderByflag = false;
            MessageOrderByflag = false;
        }

        /// <summary>
        /// The search box is cleared because text chosen under the previous filter may not belong
        /// to the new suggestion list.
        /// </summary>
        private async Task initSuggestions()
        {
            int relay_type = 0;
            switch (type) 
            {
                case 1:
                    relay_type = 1;
                    break;
                case 2:
                    relay_type = 2;
                    break;
            }
            MacAndNameSearch = "";
            // Suggestions are fetched for whatever site, building and floor are currently
            // selected, any of which may be null.
            Suggestions = await selectQuery_Postgre.GetFireSensorSuggestionsAsync(SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch ,relay_type);
        }

        /// <summary>
        /// Refuses exports whose last counted Total reaches one million, within the 1,048,576-row
        /// limit of an xlsx sheet. The loading window is closed on every exit path.
        /// </summary>
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            
            if (Total >= 1000000)
            {
                MessageBoxWindow msgBoxWindow = new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.", "");
                msgBoxWindow.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                var now = DateTime.Now;
                // The timestamp uses the invariant culture so the file name has no
                // culture-specific digits or separators.
                string nowStr = now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);

                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                    Title = "엑셀 파일 저장",
                    FileName = $"화재_알람확인로그_{nowStr}.xlsx"
                };

                // Cancelling the file dialog just closes the loading window.
                if (saveFileDialog.ShowDialog() == true)
                {
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    // The close button is hidden while the rows are fetched and shown again while
                    // the file is written, when the worker checks the loading view model's
                    // isCancel flag.
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = System.Windows.Visibility.Hidden;

                    var logData = new ObservableCollection<AlarmJoinDataObject>();
                    // Uses the same filters and sort as the page, with 0 where page loads pass 1.
                    // The search text and dateNow come from the last search, while the dates are
                    // the current, already validated text.
                    logData = await selectLogQuery_Postgre.GetAlarmConfirmLogListAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                    // Neither a null nor an empty result writes a file.
                    if (logData == null || logData.Count == 0)
                    {
                        MessageBoxWindow msgBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                        msgBoxWindow.ShowDialog();
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                        return;
                    }

                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = System.Windows.Visibility.Visible;

                    string filePath = saveFileDialog.FileName;
                    try
                    {
                        // True means written, false means cancelled partway, and an exception
                        // means failure. Each case shows its own dialog before the window is
                        // closed.
                        if (await SaveToExcelAsync(logData, filePath, logSaveLoadingWindowViewModel))
                        {
                            MessageBoxWindow msgBoxWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                            msgBoxWindow.ShowDialog();
                        }
                        else
                        {
                            MessageBoxWindow msgBoxWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                            msgBoxWindow.ShowDialog();
                        }

                    }
                    catch (Exception)
                    {
                        MessageBoxWindow msgBoxWindow = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "");
                        msgBoxWindow.ShowDialog();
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
        /// Builds the workbook in memory on a thread-pool thread. The header goes in row 0 and
        /// record i in row i + 1.
        /// </summary>
        private async Task<bool> SaveToExcelAsync(ObservableCollection<AlarmJoinDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("LogData");

                // 헤더 행 생성
                IRow headerRow = sheet.CreateRow(0);
                string[] columnNames = { "No", "MAC", "디바이스 이름", "사이트", "시설", "층", "발생일시", "확인일시", "알람내용", "확인자", "확인내용", "메모" };
                for (int i = 0; i < columnNames.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(columnNames[i]);
                }

                // 데이터 입력
                for (int i = 0; i < logData.Count; i++)
                {
                    // 취소 여부를 체크합니다.
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        // Cancelling returns before any file is opened, so nothing is written to
                        // disk.
                        return false; // 취소된 경우 함수를 종료
                    }

                    IRow row = sheet.CreateRow(i + 1);
                    var data = logData[i];
                    // Blank device names are replaced with a fixed placeholder label on the shared
                    // objects themselves, not only in the sheet.
                    if (string.IsNullOrWhiteSpace(data.device_name))
                    {
                        data.device_name = "삭제된 감지기";
                    }

                    // The alarm column lists each set flag as one word followed by a space, so two
                    // set flags give two words and a trailing space, and no set flags give an
                    // empty cell.
                    string _CodeType = "";
                    if (data.CodeFlameBitFlag == true)
                    {
                        _CodeType += "불꽃 ";
                    }
                    if (data.CodeSmokeBitFlag == true)
                    {
                        _CodeType += "연기 ";
                    }
                    if (data.CodeTemperBitFlag == true)
                    {
                        _CodeType += "온도 ";
                    }
                    if (data.CodeDiffTemperBitFlag == true)
                    {
                        _CodeType += "차동 ";
                    }

                    // Every cell, including the row number, is written as text.
                    row.CreateCell(0).SetCellValue((i + 1).ToString());
                    row.CreateCell(1).SetCellValue(data.mac.ToString());
                    row.CreateCell(2).SetCellValue(data.device_name);
                    row.CreateCell(3).SetCellValue(data.site_name);
                    row.CreateCell(4).SetCellValue(data.building_name);
                    row.CreateCell(5).SetCellValue(data.floor_name);
                    row.CreateCell(6).SetCellValue(data.start_date);
                    row.CreateCell(7).SetCellValue(data.confirm_date);
                    row.CreateCell(8).SetCellValue(_CodeType);
                    row.CreateCell(9).SetCellValue(data.user_name);
                    row.CreateCell(10).SetCellValue(data.Confirm_name);
                    row.CreateCell(11).SetCellValue(data.message);
                    // Progress for the row just written. With 250 rows, row 50 gives 20.
                    // Dispatcher.Invoke blocks the worker until the UI thread has applied the
                    // value.
                    int percent = (int)(((i + 1) * 100.0) / logData.Count);
                    System.Windows.Application.Current.Dispatcher.Invoke(() => logSaveLoadingWindowViewModel.ProgressValue = percent);
                }

                // Widths are in 1/256ths of a character width, so 2000 is about 7.8 characters and
                // 12000 about 47.
                sheet.SetColumnWidth(0, 2000);
                sheet.SetColumnWidth(1, 4000);
                sheet.SetColumnWidth(2, 8000);
                sheet.SetColumnWidth(3, 6000);
                sheet.SetColumnWidth(4, 6000);
                sheet.SetColumnWidth(5, 6000);
                sheet.SetColumnWidth(6, 6000);
                sheet.SetColumnWidth(7, 6000);
                sheet.SetColumnWidth(8, 6000);
                sheet.SetColumnWidth(9, 6000);
                sheet.SetColumnWidth(10, 6000);
                sheet.SetColumnWidth(11, 12000);

                // Cancellation is no longer checked after the rows are done, so the close button
                // is hidden for the final write.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = System.Windows.Visibility.Hidden;
                });
                // FileStream을 사용하여 파일 저장
                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    // The file is created or overwritten only at this point, after every row has
                    // been built.
                    workbook.Write(fileStream, false);
                }

                workbook.Close();
                return true;
            });
        }



        /// <summary>
        /// Same flow as the Excel export, but with no row limit. The file name and dialog filter
        /// use the .csv extension.
        /// </summary>
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            var now = DateTime.Now;
            string nowStr = now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);

            var saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV 파일 (*.csv)|*.csv",
                Title = "CSV 파일 저장",
                FileName = $"화재_알람확인로그_{nowStr}.csv"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = System.Windows.Visibility.Hidden;

                var logData = new ObservableCollection<AlarmJoinDataObject>();
                logData = await selectLogQuery_Postgre.GetAlarmConfirmLogListAsync(CurrentPage, mListPageRow, recvSearchMacAndName, Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate), dateNow, 0, type, sortQuery, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
                if (logData == null || logData.Count == 0)
                {
                    MessageBoxWindow msgBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                    msgBoxWindow.ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }
                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = System.Windows.Visibility.Visible;
                string filePath = saveFileDialog.FileName;
                try
                {
                    if (await SaveToCsvAsync(logData, filePath, logSaveLoadingWindowViewModel))
                    {
                        MessageBoxWindow msgBoxWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                        msgBoxWindow.ShowDialog();
                    }
                    else
                    {
                        MessageBoxWindow msgBoxWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                        msgBoxWindow.ShowDialog();
                    }

                }
                catch (Exception)
                {
                    MessageBoxWindow msgBoxWindow = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "");
                    msgBoxWindow.ShowDialog();
                }
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        /// <summary>
        /// Fields are joined with commas. A value that contains a comma, a quote or a line break is
        /// wrapped in quotes, with inner quotes doubled.
        /// </summary>
        private async Task<bool> SaveToCsvAsync(ObservableCollection<AlarmJoinDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // The whole file is built in a StringBuilder and written in one call at the end.
            // File.WriteAllText with Encoding.UTF8 writes a byte-order mark first, and a cancelled
            // run returns false without creating the file.
            return await Task.Run(() =>
            {
                var csvBuilder = new StringBuilder();

                // 헤더 행 생성
                csvBuilder.AppendLine("No,MAC,디바이스 이름,사이트,시설,층,발생일시,확인일시,알람내용,확인자,확인내용,메모");

                // 데이터 입력
                for (int i = 0; i < logData.Count; i++)
                {
                    // 취소 여부를 체크합니다.
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false; // 취소된 경우 함수를 종료
                    }

                    var data = logData[i];
                    if (string.IsNullOrWhiteSpace(data.device_name))
                    {
                        // As in the Excel export, blank device names are overwritten on the shared
                        // objects.
                        data.device_name = "삭제된 감지기";
                    }

                    string _CodeType = "";
                    if (data.CodeFlameBitFlag == true)
                    {
                        _CodeType += "불꽃 ";
                    }
                    if (data.CodeSmokeBitFlag == true)
                    {
                        _CodeType += "연기 ";
                    }
                    if (data.CodeTemperBitFlag == true)
                    {
                        _CodeType += "온도 ";
                    }
                    if (data.CodeDiffTemperBitFlag == true)
                    {
                        _CodeType += "차동 ";
                    }

                    // The row number is written bare, and every other field goes through
                    // CsvText.Field. The alarm text keeps its trailing space.
                    csvBuilder.AppendLine($"{i + 1},{CsvText.Field(data.mac)},{CsvText.Field(data.device_name)},{CsvText.Field(data.site_name)},{CsvText.Field(data.building_name)},{CsvText.Field(data.floor_name)},{CsvText.Field(data.start_date)},{CsvText.Field(data.confirm_date)},{CsvText.Field(_CodeType)},{CsvText.Field(data.user_name)},{CsvText.Field(data.Confirm_name)},{CsvText.Field(data.message)}");
                    // Same progress calculation as the Excel export, blocking on the UI thread for
                    // each row.
                    int percent = (int)(((i + 1) * 100.0) / logData.Count);
                    System.Windows.Application.Current.Dispatcher.Invoke(() => logSaveLoadingWindowViewModel.ProgressValue = percent);
                }

                // Signals the final write phase and hides the close button, since cancellation is
                // no longer checked from here.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = System.Windows.Visibility.Hidden;
                });

                // CSV 파일 저장
                File.WriteAllText(filePath, csvBuilder.ToString(), Encoding.UTF8);
                return true;
            });
            
        }
        #endregion
    }
}
