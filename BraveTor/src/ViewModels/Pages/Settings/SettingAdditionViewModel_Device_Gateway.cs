/*
 * Backs a settings page for registering, editing, deleting and listing gateway devices through the
 * Postgre query builders. An entry form (MAC, name, type and a site, building, floor chain) and a
 * separate search filter chain each cascade: choosing a site loads its buildings and choosing a
 * building loads its floors, and on the search side each change also reloads the list from page 1.
 * The list is fetched ten rows per page, with five numbered page buttons per group;
 * CmdListPageControl, SetDevices and getPageVisibility keep their numbers, visibility and checked
 * state in step. The _totalRefresh flag decides whether a load re-counts rows and rebuilds the
 * buttons or only fetches another page, so ListPaginationReset has to run before GetDevices
 * whenever the filters change. The user's level sets how much of the location chain can be chosen:
 * level 1 sees every site, level 2 its own site, and other levels their own site and building.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.Windows;

namespace BraveTor.ViewModels.Pages.Settings
{
    internal class SettingAdditionViewModel_Device_Gateway : NotifyPropertyChanged
    {
        #region 페이지 이동 버튼을 위한 변수
        /// <summary>
        /// Page numbers shown on the five page buttons of the current group. Every navigation path
        /// sets them relative to CurrentPage; for example, pressing next from the fifth button on
        /// page 5 makes them 6 to 10.
        /// </summary>
        private int _numPageBtn1 = 1;
        public int NumPageBtn1
        {
            get { return _numPageBtn1; }
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged(nameof(NumPageBtn1));
            }
        }
        private int _numPageBtn2 = 2;
        public int NumPageBtn2
        {
            get { return _numPageBtn2; }
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged(nameof(NumPageBtn2));
            }
        }
        private int _numPageBtn3 = 3;
        public int NumPageBtn3
        {
            get { return _numPageBtn3; }
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged(nameof(NumPageBtn3));
            }
        }
        private int _numPageBtn4 = 4;
        public int NumPageBtn4
        {
            get { return _numPageBtn4; }
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged(nameof(NumPageBtn4));
            }
        }
        private int _numPageBtn5 = 5;
        public int NumPageBtn5
        {
            get { return _numPageBtn5; }
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged(nameof(NumPageBtn5));
            }
        }
        /// <summary>
        /// One-based page being shown. It is passed to the list query and used by SetDevices to
        /// number rows, so page 3 starts at row 21.
        /// </summary>
        private int _currentPage = 1;

        /// <summary>
        /// Visibility of each of the five page buttons, set only by getPageVisibility; buttons past
        /// LastPage in the final group are collapsed.
        /// </summary>
        private Visibility _visi_PageBtn1;
        public Visibility VISI_PageBtn1
        {
            get { return _visi_PageBtn1; }
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged(nameof(VISI_PageBtn1));
            }
        }
        private Visibility _visi_PageBtn2;
        public Visibility VISI_PageBtn2
        {
            get { return _visi_PageBtn2; }
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged(nameof(VISI_PageBtn2));
            }
        }
        private Visibility _visi_PageBtn3;
        public Visibility VISI_PageBtn3
        {
            get { return _visi_PageBtn3; }
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged(nameof(VISI_PageBtn3));
            }
        }
        private Visibility _visi_PageBtn4;
        public Visibility VISI_PageBtn4
        {
            get { return _visi_PageBtn4; }
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged(nameof(VISI_PageBtn4));
            }
        }
        private Visibility _visi_PageBtn5;
        public Visibility VISI_PageBtn5
        {
            get { return _visi_PageBtn5; }
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged(nameof(VISI_PageBtn5));
            }
        }
        /// <summary>
        /// Which page button is checked. CmdListPageControl reads these through an else-if chain to
        /// find the current position in the group, so the first true flag wins; SetDevices rechecks
        /// the first button after a full refresh.
        /// </summary>
        private bool _isCheckPageBtn1;
        public bool IsCheckPageBtn1
        {
            get { return _isCheckPageBtn1; }
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn1));
            }
        }
        private bool _isCheckPageBtn2;
        public bool IsCheckPageBtn2
        {
            get { return _isCheckPageBtn2; }
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn2));
            }
        }
        private bool _isCheckPageBtn3;
        public bool IsCheckPageBtn3
        {
            get { return _isCheckPageBtn3; }
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn3));
            }
        }
        private bool _isCheckPageBtn4;
        public bool IsCheckPageBtn4
        {
            get { return _isCheckPageBtn4; }
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn4));
            }
        }
        private bool _isCheckPageBtn5;
        public bool IsCheckPageBtn5
        {
            get { return _isCheckPageBtn5; }
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn5));
            }
        }
        /// <summary>
        /// Number of rows matching the current search filters; refreshed only when GetDevices runs
        /// with _totalRefresh set.
        /// </summary>
        private int _total;
        public int Total
        {
            get { return _total; }
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }
        /// <summary>
        /// Number of pages at ten rows each, rounded up by SetDevices: Total 25 gives 3 and Total 0
        /// gives 0.
        /// </summary>
        private int _lastPage = 0;
        public int LastPage
        {
            get { return _lastPage; }
            set
            {
                _lastPage = value;
                OnPropertyChanged(nameof(LastPage));
            }
        }
        #endregion 페이지 이동 버튼을 위한 변수

        #region 디바이스 입력을 위한 변수
        /// <summary>
        /// Raw MAC text from the entry form. deviceSave parses it to a uint for the stored object
        /// but passes the unparsed text to the duplicate check.
        /// </summary>
        private string _txtDeviceMac = "";
        public string TxtDeviceMac
        {
            get { return _txtDeviceMac; }
            set
            {
                _txtDeviceMac = value;
                OnPropertyChanged(nameof(TxtDeviceMac));
            }
        }
        private string _txtDeviceName = "";
        public string TxtDeviceName
        {
            get { return _txtDeviceName; }
            set
            {
                _txtDeviceName = value;
                OnPropertyChanged(nameof(TxtDeviceName));
            }
        }
        private string _txtDeviceType = "";
        public string TxtDeviceType
        {
            get { return _txtDeviceType; }
            set
            {
                _txtDeviceType = value;
                OnPropertyChanged(nameof(TxtDeviceType));
            }
        }
        #endregion 디바이스 입력을 위한 변수

        #region 디바이스 검색을 위한 변수
        /// <summary>
        /// Toggled by CmdShowDetailSearch; while it is true, the MAC and name search box is
        /// disabled through EnableMacAndNameSearch.
        /// </summary>
        private bool _showDetailSearch = false;
        public bool ShowDetailSearch
        {
            get { return _showDetailSearch; }
            set
            {
                _showDetailSearch = value;
                OnPropertyChanged(nameof(ShowDetailSearch));
            }
        }
        /// <summary>
        /// Type filter passed to both list queries; SearchClear sets it to the literal 전체 rather
        /// than leaving it empty.
        /// </summary>
        private string _selectedDeviceTypeSearch = "";
        public string SelectedDeviceTypeSearch
        {
            get { return _selectedDeviceTypeSearch; }
            set
            {
                _selectedDeviceTypeSearch = value;
                OnPropertyChanged(nameof(SelectedDeviceTypeSearch));
            }
        }
        private string _txtMacAndNameSearch = "";
        public string TxtMacAndNameSearch
        {
            get { return _txtMacAndNameSearch; }
            set
            {
                _txtMacAndNameSearch = value;
                OnPropertyChanged(nameof(TxtMacAndNameSearch));
            }
        }
        private bool _enableMacAndNameSearch = true;
        public bool EnableMacAndNameSearch
        {
            get { return _enableMacAndNameSearch; }
            set
            {
                _enableMacAndNameSearch = value;
                OnPropertyChanged(nameof(EnableMacAndNameSearch));
            }
        }
        #endregion

        #region 디바이스 목록 체크박스를 위한 변수
        /// <summary>
        /// Rows of the current page. SetDevices clears and refills this same instance, so the
        /// setter only matters if another collection is assigned.
        /// </summary>
        private ObservableCollection<SOLDERAGatewayDataObject> _devices = new ObservableCollection<SOLDERAGatewayDataObject>();
        public ObservableCollection<SOLDERAGatewayDataObject> Devices
        {
            get
            {
                return _devices;
            }
            set
            {
                if (_devices != value)
                {
                    _devices = value;
                    OnPropertyChanged(nameof(Devices));
                }
            }
        }
        /// <summary>
        /// Cleared by CmdDeviceChanged when a device is picked for editing and set again by
        /// PageClear, so an existing device's MAC stays as loaded.
        /// </summary>
        private bool _enableDeviceMac = true;
        public bool EnableDeviceMac
        {
            get { return _enableDeviceMac; }
            set
            {
                _enableDeviceMac = value;
                OnPropertyChanged(nameof(EnableDeviceMac));
            }
        }
        /// <summary>
        /// Rebuilt from the grid's selected items at the start of every deviceSave and deviceDelete
        /// call; its count decides between single and bulk handling.
        /// </summary>
        private ObservableCollection<SOLDERAGatewayDataObject> _selectedDevice_List;
        public ObservableCollection<SOLDERAGatewayDataObject> SelectedDevice_List
        {
            get
            {
                return _selectedDevice_List;
            }
            set
            {
                if (_selectedDevice_List != value)
                {
                    _selectedDevice_List = value;
                    OnPropertyChanged(nameof(SelectedDevice_List));
                }
            }
        }
        /// <summary>
        /// Row chosen in the list. Null puts deviceSave in insert mode; a non-null value makes it
        /// update and lets deviceDelete run.
        /// </summary>
        private SOLDERAGatewayDataObject _selectedDevice;
        public SOLDERAGatewayDataObject SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    OnPropertyChanged(nameof(SelectedDevice));
                }
            }
        }
        #endregion 디바이스 목록 체크박스를 위한 변수

        #region 콤보박스를 위한 변수
        /// <summary>
        /// Enable flags for the building and floor boxes of the entry form and the search filter.
        /// Each is turned on once its parent is chosen and turned off when the chain is cleared.
        /// </summary>
        private bool _enableBuilding = false;
        public bool EnableBuilding
        {
            get { return _enableBuilding; }
            set
            {
                _enableBuilding = value;
                OnPropertyChanged(nameof(EnableBuilding));
            }
        }
        private bool _enableFloor = false;
        public bool EnableFloor
        {
            get { return _enableFloor; }
            set
            {
                _enableFloor = value;
                OnPropertyChanged(nameof(EnableFloor));
            }
        }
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
        /// <summary>
        /// Sites offered to both the entry and the search site boxes, filled by GetSiteInfo
        /// according to the user's level.
        /// </summary>
        private ObservableCollection<SiteDataObject> _siteCategories;
        public ObservableCollection<SiteDataObject> SiteCategories
        {
            get
            {
                return _siteCategories;

            }
            set
            {
                _siteCategories = value;
                OnPropertyChanged(nameof(SiteCategories));
            }
        }
        /// <summary>
        /// The setter has no equality check, so every assignment, including null or the same site,
        /// runs CmdSiteChanged.
        /// </summary>
        private SiteDataObject _selectedSite;
        public SiteDataObject SelectedSite
        {
            get
            {
                return _selectedSite;

            }
            set
            {
                _selectedSite = value;
                OnPropertyChanged(nameof(SelectedSite));
                CmdSiteChanged();
            }
        }
        /// <summary>
        /// Unlike SelectedSite, assigning the current value returns early, so the building reload
        /// and list reload in CmdSiteSearchChanged run only on a real change.
        /// </summary>
        private SiteDataObject _selectedSiteSearch;
        public SiteDataObject SelectedSiteSearch
        {
            get
            {
                return _selectedSiteSearch;

            }
            set
            {
                if (_selectedSiteSearch == value)
                {
                    return;
                }
                _selectedSiteSearch = value;
                OnPropertyChanged(nameof(SelectedSiteSearch));
                CmdSiteSearchChanged();
            }
        }
        /// <summary>
        /// Buildings of the entry form's site, replaced by GetBuildingInfo on each site change.
        /// </summary>
        private ObservableCollection<BuildingDataObject> _buildingCategories;
        public ObservableCollection<BuildingDataObject> BuildingCategories
        {
            get
            {
                return _buildingCategories;
            }
            set
            {
                _buildingCategories = value;
                OnPropertyChanged(nameof(BuildingCategories));
            }
        }
        private ObservableCollection<BuildingDataObject> _buildingSearchCategories;
        public ObservableCollection<BuildingDataObject> BuildingSearchCategories
        {
            get
            {
                return _buildingSearchCategories;
            }
            set
            {
                _buildingSearchCategories = value;
                OnPropertyChanged(nameof(BuildingSearchCategories));
            }
        }
        /// <summary>
        /// As with SelectedSite, every assignment runs CmdBuildingChanged; a null value leaves the
        /// floor list as it was.
        /// </summary>
        private BuildingDataObject _selectedBuilding;
        public BuildingDataObject SelectedBuilding
        {
            get
            {
                return _selectedBuilding;

            }
            set
            {
                _selectedBuilding = value;
                OnPropertyChanged(nameof(SelectedBuilding));
                CmdBuildingChanged();
            }
        }
        private BuildingDataObject _selectedBuildingSearch;
        public BuildingDataObject SelectedBuildingSearch
        {
            get
            {

                return _selectedBuildingSearch;
            }
            set
            {
                if (_selectedBuildingSearch == value)
                {
                    return;
                }
                _selectedBuildingSearch = value;
                OnPropertyChanged(nameof(SelectedBuildingSearch));
                CmdBuildingSearchChanged();
            }
        }
        private ObservableCollection<FloorDataObject> _floorCategories;
        public ObservableCollection<FloorDataObject> FloorCategories
        {
            get
            {
                return _floorCategories;

            }
            set
            {
                _floorCategories = value;
                OnPropertyChanged(nameof(FloorCategories));
            }
        }
        private ObservableCollection<FloorDataObject> _floorSearchCategories;
        public ObservableCollection<FloorDataObject> FloorSearchCategories
        {
            get
            {
                return _floorSearchCategories;

            }
            set
            {
                _floorSearchCategories = value;
                OnPropertyChanged(nameof(FloorSearchCategories));
            }
        }
        /// <summary>
        /// Floor for the entry form; deviceSave takes its id as the device's floor_id. Setting it
        /// starts no handler.
        /// </summary>
        private FloorDataObject _selectedFloor;
        public FloorDataObject SelectedFloor
        {
            get
            {
                return _selectedFloor;
            }
            set
            {
                _selectedFloor = value;
                OnPropertyChanged(nameof(SelectedFloor));
            }
        }
        /// <summary>
        /// Guarded against equal values like the other search selections; a non-null change reloads
        /// the list from page 1.
        /// </summary>
        private FloorDataObject _selectedFloorSearch;
        public FloorDataObject SelectedFloorSearch
        {
            get
            {
                return _selectedFloorSearch;
            }
            set
            {
                if (_selectedFloorSearch == value)
                {
                    return;
                }
                _selectedFloorSearch = value;
                OnPropertyChanged(nameof(SelectedFloorSearch));
                CmdFloorSearchChanged();
            }
        }
        /// <summary>
        /// Type choices for the entry form; the Loaded handler and CmdDeviceChanged both reset it
        /// to the single entry shown.
        /// </summary>
        private ObservableCollection<string> _deviceTypes;
        public ObservableCollection<string> DeviceTypes
        {
            get
            {
                return _deviceTypes;

            }
            set
            {
                _deviceTypes = value;
                OnPropertyChanged(nameof(DeviceTypes));
            }
        }
        #endregion

        /// <summary>
        /// Bound by the view. ListPageControlCommand and ListOrderChangeCommand convert their
        /// string parameter to an int, so a null string becomes 0: page control then returns
        /// without loading, and ordering falls back to mac DESC.
        /// </summary>
        public ICommand DeviceChangedCommand { get; set; }
        public ICommand DeviceTypeSearchChangedCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ShowDetailSearchCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }
        public ICommand ListPageControlCommand { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }

        /// <summary>
        /// Query builders used for every database call in this class; each method awaits one query
        /// at a time.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre= new UpdateQuery_Postgre();
        private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        private DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();
        private SettingAddition_Device_Gateway _addition_Device_Gateway;
        private SettingAdditionViewModel_Device _additionViewModel_Device;
        private MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// One-based index of the current group of five page buttons; group 2 covers pages 6 to 10.
        /// getPageVisibility compares LastPage with this index times five.
        /// </summary>
        private int _pageBtnGroupCount = 1;
        /// <summary>
        /// When true, the next GetDevices re-counts rows, and SetDevices recomputes LastPage and
        /// visibility and rechecks the first button. Page moves, sorting and updates clear it; only
        /// ListPaginationReset sets it again.
        /// </summary>
        private bool _totalRefresh = true;
        /// <summary>
        /// Sort column and direction sent to the list query; CmdListOrderChange changes both.
        /// </summary>
        private string _listOrderColumn = "mac";
        private string _listOrderState = "DESC";
        /// <summary>
        /// Takes the parent view model for its reference to the main window view model, whose user
        /// level, site and building drive the rest of the class. Loading of data waits for the
        /// view's Loaded event.
        /// </summary>
        public SettingAdditionViewModel_Device_Gateway(SettingAdditionViewModel_Device additionViewModel_Device, SettingAddition_Device_Gateway addition_Device_Gateway)
        {
            _addition_Device_Gateway = addition_Device_Gateway;
            _additionViewModel_Device = additionViewModel_Device;
            _mainWindowViewModel = additionViewModel_Device._mainWindowViewModel;

            DeviceChangedCommand = new RelayCommand(CmdDeviceChanged);
            DeviceTypeSearchChangedCommand = new RelayCommand(CmdDeviceTypeSearchChanged);
            SearchCommand = new RelayCommand(CmdSearch);
            ShowDetailSearchCommand = new RelayCommand(CmdShowDetailSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
            _addition_Device_Gateway.Loaded += _addition_Device_Gateway_Loaded;
        }

        /// <summary>
        /// Resets the form and filters each time the view loads. For level 1 the list is loaded
        /// here directly. For other levels, GetSiteInfo assigns SelectedSiteSearch, and when that
        /// value changes its setter runs CmdSiteSearchChanged, which loads the list.
        /// </summary>
        private async void _addition_Device_Gateway_Loaded(object sender, RoutedEventArgs e)
        {
            PageClear();
            SearchClear();

            DeviceTypes = new ObservableCollection<string>()
            {
                "AGW-400M"
            };

            if (_mainWindowViewModel.user.level == 1)
            {
                await GetSiteInfo();

                ListPaginationReset();
                await GetDevices();
            }
            else
            {
                await GetSiteInfo();
            }
        }

        /// <summary>
        /// Entry form cascade: a non-null site clears the building and floor picks and loads that
        /// site's buildings. For users above level 2, GetBuildingInfo also selects the user's own
        /// building, which cascades on to its floors.
        /// </summary>
        private async void CmdSiteChanged()
        {
            if (SelectedSite != null)
            {
                SelectedBuilding = null;
                SelectedFloor = null;
            
                EnableBuilding = true;
                await GetBuildingInfo();
            }

            // Runs after the await, so for a null site, or a site whose building was not selected
            // again, the floor box ends up disabled.
            if (SelectedBuilding == null)
            {
                EnableFloor = false;
            }
        }

        /// <summary>
        /// Clears the floor pick and loads the floors of the chosen building; a null building
        /// changes nothing.
        /// </summary>
        private async void CmdBuildingChanged()
        {
            if (SelectedBuilding != null)
            {
                SelectedFloor = null;
                EnableFloor = true;
                await GetFloorInfo();
            }
        }

        /// <summary>
        /// Search side of the cascade. ListPaginationReset runs before the loads so that GetDevices
        /// re-counts and starts at page 1 for the new site. For users above level 2,
        /// GetBuildingSearchInfo selects the user's building, which starts CmdBuildingSearchChanged
        /// and its own list load.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            if (SelectedSiteSearch != null)
            {
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;

                ListPaginationReset();

                await GetBuildingSearchInfo();

                await GetDevices();
            }

            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }

        /// <summary>
        /// Clears the floor filter, loads the building's floors and reloads the list from page 1,
        /// now filtered to that building.
        /// </summary>
        private async void CmdBuildingSearchChanged()
        {
            if (SelectedBuildingSearch != null)
            {
                SelectedFloorSearch = null;
                EnableFloorSearch = true;

                ListPaginationReset();
                await GetFloorSearchInfo();

                await GetDevices();
            }
        }

        /// <summary>
        /// A null floor, as set by the site and building handlers or by SearchClear, triggers no
        /// load; the parent handler does that.
        /// </summary>
        private async void CmdFloorSearchChanged()
        {
            if (SelectedFloorSearch != null)
            {
                ListPaginationReset();

                await GetDevices();
            }
        }

        /// <summary>
        /// Reloads from page 1 whenever the type filter is not null; the empty string and the 전체
        /// value both pass this check.
        /// </summary>
        private async void CmdDeviceTypeSearchChanged()
        {
            if (SelectedDeviceTypeSearch != null)
            {
                ListPaginationReset();

                await GetDevices();
            }
        }

        /// <summary>
        /// Fills the site list by level. Level 1 gets every site from the database with nothing
        /// selected. Level 2 and above get only the user's own site, preselected for both entry and
        /// search, which starts both site handlers.
        /// </summary>
        private async Task GetSiteInfo()
        {
            // Starts from an empty collection so that levels 2 and above can add their single site
            // to it directly.
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if (_mainWindowViewModel.user.level == 1)
            {
                List<SiteDataObject> siteDataObjects = await selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(siteDataObjects.Select(x => new SiteDataObject(x.id) { name = x.name}));
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name});
                SelectedSite = SiteCategories[0];
                SelectedSiteSearch = SiteCategories[0];
            }
            else
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                SelectedSite = SiteCategories[0];
                SelectedSiteSearch = SiteCategories[0];
            }
        }
        /// <summary>
        /// Levels 1 and 2 load the site's buildings from the database. Other levels get only the
        /// user's building, preselected, which runs CmdBuildingChanged and loads its floors. A null
        /// site leaves the list unchanged.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSite != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingDataObjects.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name}));

                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingDataObjects.Select(x => new BuildingDataObject(x.id, x.site_id){ name = x.name }));
                }
                else
                {
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                    SelectedBuilding = BuildingCategories[0];
                }
            }
        }
        /// <summary>
        /// Loads floors by building id and site id and rebuilds them as new objects that keep the
        /// site, building and floor ids, the name and the no.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuilding != null)
            {
                List<FloorDataObject> floorDataObjects = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuilding.id, SelectedBuilding.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(floorDataObjects.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name , no = x.no}));
            }
        }
        /// <summary>
        /// Search version of GetBuildingInfo, driven by SelectedSiteSearch; for levels above 2 it
        /// preselects the user's building in the search filter.
        /// </summary>
        private async Task GetBuildingSearchInfo()
        {
            if (SelectedSiteSearch != null)
            {
                BuildingSearchCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(buildingDataObjects.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));

                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(buildingDataObjects.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else
                {
                    BuildingSearchCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                    SelectedBuildingSearch = BuildingSearchCategories[0];
                }
            }
        }
        /// <summary>
        /// Search version of GetFloorInfo; fills the floor filter for SelectedBuildingSearch.
        /// </summary>
        private async Task GetFloorSearchInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                List<FloorDataObject> floorDataObjects = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorSearchCategories = new ObservableCollection<FloorDataObject>();
                FloorSearchCategories = new ObservableCollection<FloorDataObject>(floorDataObjects.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }
        /// <summary>
        /// Called from outside to put the form into new-device mode; PageClear drops
        /// SelectedDevice, so the next save inserts.
        /// </summary>
        internal void deviceCreate()
        {
            PageClear();
        }
        /// <summary>
        /// Validates the form, then inserts when no device is selected or updates the selected one.
        /// The checks run in a fixed order, and each failure shows one message and stops, so the
        /// user sees only the first problem.
        /// </summary>
        internal async void deviceSave(System.Collections.IEnumerable selectedItems)
        {
            SelectedDevice_List = new ObservableCollection<SOLDERAGatewayDataObject>();
            foreach (var item in selectedItems)
            {
                if (item is SOLDERAGatewayDataObject _device)
                {
                    SelectedDevice_List.Add(_device);
                }
            }

            // Editing is limited to one device at a time; a selection of several rows is refused
            // before any field is checked.
            if (SelectedDevice_List.Count >= 2)
            {
                new MessageBoxWindow("에러", "2개 이상의 디바이스를 동시에 수정할 수 없습니다.").ShowDialog();
                return;
            }

            if (string.IsNullOrWhiteSpace(TxtDeviceMac))
            {
                new MessageBoxWindow("에러", "MAC을 입력해주세요.").ShowDialog();
                return;
            }

            if(string.IsNullOrWhiteSpace(TxtDeviceName))
            {
                new MessageBoxWindow("에러", "디바이스 이름을 입력해주세요.").ShowDialog();
                return;
            }

            if(string.IsNullOrWhiteSpace(TxtDeviceType))
            {
                new MessageBoxWindow("에러", "디바이스 타입을 선택해주세요.").ShowDialog();
                return;
            }

            if(SelectedSite == null)
            {
                new MessageBoxWindow("에러", "사이트를 선택해주세요.").ShowDialog();
                return;
            }

            if(SelectedBuilding == null)
            {
                new MessageBoxWindow("에러", "시설을 선택해주세요.").ShowDialog();
                return;
            }

            if(SelectedFloor == null)
            {
                new MessageBoxWindow("에러", "층을 선택해주세요.").ShowDialog();
                return;
            }

            // Convert.ToUInt32 throws for non-digits and for values above 4294967295; both are
            // caught here, so for example 12a and 4294967296 show the same message.
            uint deviceMac = 0;
            try
            {
                deviceMac = Convert.ToUInt32(TxtDeviceMac);
            }
            catch
            {
                new MessageBoxWindow("에러", "MAC은 숫자만 들어갈수 있습니다.").ShowDialog();
                return;
            }

            if (new MessageBoxYesNoWindow("", $"해당 디바이스를 저장하시겠습니까?").ShowDialog().GetValueOrDefault())
            {
                
                // Insert path: a MAC already counted in the database is refused before the new
                // object is built.
                if (SelectedDevice == null)
                {
                    //mac중복검사
                    int _macDuplicateCount = await selectQuery_Postgre.GetFireGatewayDuplicateCountAsync(TxtDeviceMac);
                    if (_macDuplicateCount > 0)
                    {
                        new MessageBoxWindow("에러", "중복된 MAC입니다", "다른 MAC으로 입력해주세요 ").ShowDialog();
                        return;
                    }

                    // The third constructor argument is an empty string; of the location fields,
                    // only floor_id is set.
                    SOLDERAGatewayDataObject data = new SOLDERAGatewayDataObject(deviceMac, TxtDeviceType, "")
                    {
                        name = TxtDeviceName,
                        floor_id = SelectedFloor.id
                    };

                    int insertResult = await insertQuery_Postgre.InsertFireGatewayDataAsync(data);
                    // InsertResult shows the success or failure dialog itself; a failure stops
                    // before the form and the list are touched.
                    if (!InsertResult(insertResult))
                    {
                        return;
                    }

                    //저장후 페이지 및 입력칸 원상복귀
                    ListPaginationReset();
                    // Resetting pagination makes the refresh below re-count and return to page 1;
                    // the type and location stay selected for the next entry.
                    TxtDeviceMac = "";
                    TxtDeviceName = "";
                }
                else
                {
                    // Update path: the MAC comes from the text box, which CmdDeviceChanged filled
                    // from the selected device and locked.
                    SOLDERAGatewayDataObject data = new SOLDERAGatewayDataObject(deviceMac, TxtDeviceType, "")
                    {
                        name = TxtDeviceName,
                        floor_id = SelectedFloor.id
                    };

                    int updateResult = await updateQuery_Postgre.UpdateFireGatewayDataAsync(data);
                    if (!UpdateResult(updateResult))
                    {
                        return;
                    }
                    
                    //저장후 페이지 및 입력칸 원상복귀
                    _totalRefresh = false;
                    // With _totalRefresh cleared, the reload keeps the current page and buttons;
                    // PageClear leaves edit mode and clears the location picks that the user's
                    // level allows.
                    PageClear();
                }

                //페이지 새로고침
                await GetDevices();
            }
        }
        /// <summary>
        /// Deletes the selected device or, when several rows are selected, each of them.
        /// SelectedDevice must be set; if it is set but no items are passed, no branch runs.
        /// </summary>
        internal async void deviceDelete(System.Collections.IEnumerable selectedItems)
        {
            SelectedDevice_List = new ObservableCollection<SOLDERAGatewayDataObject>();
            foreach (var item in selectedItems)
            {
                if (item is SOLDERAGatewayDataObject _device)
                {
                    SelectedDevice_List.Add(_device);
                }
            }

            if (SelectedDevice == null)
            {
                new MessageBoxWindow("에러", "삭제할 디바이스를 선택해주세요.").ShowDialog();
            }
            else if(SelectedDevice_List.Count == 1)
            {
                // A single delete uses SelectedDevice rather than the list item, and DeleteResult
                // reports the outcome.
                if (new MessageBoxYesNoWindow("" ,$"{SelectedDevice.name}({SelectedDevice.mac})" , "디바이스를 삭제하시겠습니까?").ShowDialog().GetValueOrDefault())
                {
                    int result = await deleteQuery_Postgre.DeleteFireGatewayDataAsync(SelectedDevice);

                    if (!DeleteResult(result))
                    {
                        return;
                    }

                    //삭제후 페이지 원상복귀
                    PageClear();
                    // PageClear runs first, then ListPaginationReset, so the refresh re-counts and
                    // returns to page 1 after rows disappear.
                    ListPaginationReset();

                    //페이지 새로고침
                    await GetDevices();
                }
            }
            else if(SelectedDevice_List.Count >= 2)
            {
                if (new MessageBoxYesNoWindow("", $"{SelectedDevice_List.Count.ToString()}개 디바이스들을 삭제하시겠습니까?").ShowDialog().GetValueOrDefault())
                {
                    // Rows are deleted one after another, each awaited before the next; the
                    // completion notice follows the loop.
                    foreach (SOLDERAGatewayDataObject item in SelectedDevice_List)
                    {
                        await deleteQuery_Postgre.DeleteFireGatewayDataAsync(item);
                    }
                    new MessageBoxWindow("알림", $"일괄 삭제를 완료하였습니다.").ShowDialog();

                    //삭제후 페이지 원상복귀
                    PageClear();
                    ListPaginationReset();

                    //페이지 새로고침
                    await GetDevices();
                }
                
            }
        }
        /// <summary>
        /// Copies the chosen row into the entry form and rebuilds the location chain by display
        /// name. Each await loads the list that the next lookup searches, so the building is
        /// matched after the site's buildings arrive and the floor after its floors; a name with no
        /// match leaves that pick null.
        /// </summary>
        private async void CmdDeviceChanged()
        {
            if (SelectedDevice != null)
            {
                TxtDeviceMac = SelectedDevice.mac.ToString();
                TxtDeviceName = SelectedDevice.name;
                TxtDeviceType = SelectedDevice.type;
                
                SelectedSite = SiteCategories.FirstOrDefault(x => x.name == SelectedDevice.site_name);
                await GetBuildingInfo();
                SelectedBuilding = BuildingCategories.FirstOrDefault(x => x.name == SelectedDevice.building_name);
                await GetFloorInfo();
                SelectedFloor = FloorCategories.FirstOrDefault(x => x.name == SelectedDevice.floor_name);

                // Locks the MAC box while editing; PageClear unlocks it.
                EnableDeviceMac = false;
            }
            else
            {
                // With no row selected, only the type list is reset; the form fields are left as
                // they are.
                DeviceTypes = new ObservableCollection<string>()
                {
                    "AGW-400M"
                };
            }
        }

        /// <summary>
        /// Search button: resets to page 1 with a fresh count, then loads with the current filters.
        /// </summary>
        private async void CmdSearch()
        {
            ListPaginationReset();

            await GetDevices();
        }

        /// <summary>
        /// Detail search and the MAC and name box are mutually exclusive: each toggle flips both.
        /// </summary>
        private void CmdShowDetailSearch()
        {
            if (!ShowDetailSearch)
            {
                ShowDetailSearch = true;

                EnableMacAndNameSearch = false;
            }
            else
            {
                ShowDetailSearch = false;
                EnableMacAndNameSearch = true;
            }
        }

        /// <summary>
        /// Pagination is reset before SearchClear. None of the null assignments in SearchClear
        /// starts a load, so the list is loaded once here.
        /// </summary>
        private async void CmdSearchReset()
        {
            ListPaginationReset();
            SearchClear();

            await GetDevices();
        }

        /// <summary>
        /// Handles the first, previous, next and last buttons, passed as 1 to 4. Previous and next
        /// normally move the check to the neighbouring button; crossing a group edge renumbers all
        /// five buttons and shifts _pageBtnGroupCount. Any other value returns without loading.
        /// </summary>
        private async void CmdListPageControl(string parameter)
        {
            int _parameter = Convert.ToInt32(parameter);

            if (_parameter == 1) //처음으로 페이지이동
            {
                if (CurrentPage == 1)
                {
                    return;
                }
                // First page: group 1, buttons numbered 1 to 5 with the first checked;
                // getPageVisibility collapses the unused buttons when LastPage is under 5.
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
            else if (_parameter == 2) //이전페이지 이동
            {
                if (CurrentPage == 1)
                {
                    return;
                }
                else
                {
                    // Leaving the first button goes back a group: from page 6 the current page
                    // becomes 5, and the buttons read 1 to 5 with the fifth checked.
                    if (IsCheckPageBtn1)
                    {
                        IsCheckPageBtn5 = true;
                        CurrentPage -= 1;
                        _pageBtnGroupCount--;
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
            }
            else if (_parameter == 3) //다음페이지 이동
            {
                // Next is blocked at LastPage, which also stops it when the list is empty and
                // LastPage is 0.
                if (CurrentPage >= LastPage)
                {
                    return;
                }
                else
                {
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
                        // Moving past the fifth button starts a new group. From page 5 with
                        // LastPage 7, the page becomes 6 and the group 2, and getPageVisibility
                        // shows only two buttons, numbered 6 and 7.
                        IsCheckPageBtn1 = true;
                        CurrentPage += 1;
                        _pageBtnGroupCount++;
                        getPageVisibility();
                        NumPageBtn1 = CurrentPage;
                        NumPageBtn2 = CurrentPage + 1;
                        NumPageBtn3 = CurrentPage + 2;
                        NumPageBtn4 = CurrentPage + 3;
                        NumPageBtn5 = CurrentPage + 4;
                    }
                }

            }
            else if (_parameter == 4) //막페이지 이동
            {
                if (CurrentPage >= LastPage)
                {
                    return;
                }
                else
                {
                    // The group index is LastPage divided by 5, rounded up: LastPage 13 gives
                    // group 3. For LastPage 5 or less, the buttons set by the last full refresh
                    // already fit, so getPageVisibility is skipped.
                    CurrentPage = LastPage;
                    if (LastPage % 5 > 0)
                    {
                        _pageBtnGroupCount = LastPage / 5 + 1;
                    }
                    else
                    {
                        _pageBtnGroupCount = LastPage / 5;
                    }
                    if (LastPage > 5)
                    {
                        getPageVisibility();
                    }

                    // The checked button is the last visible one, and the others count back from
                    // it. With LastPage 13, three buttons show, reading 11, 12 and 13, with the
                    // third checked.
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

            // Page moves keep Total and the button state, so the load skips the count query and
            // SetDevices leaves the buttons alone.
            _totalRefresh = false;
            await GetDevices();
        }
        /// <summary>
        /// Direct click on a numbered button; the page number arrives as the button's parameter,
        /// and only a different page triggers a load.
        /// </summary>
        private async void CmdListPageChange(object parameter)
        {
            if (Convert.ToInt32(parameter) != CurrentPage)
            {
                CurrentPage = Convert.ToInt32(parameter);
                _totalRefresh = false;
                await GetDevices();
            }
        }

        /// <summary>
        /// Selects the sort column by code 1 to 8. The direction is shared, so every click flips it
        /// even when the column changes: when sorted by mac DESC, a click on code 3 gives name ASC.
        /// Any other code restores mac DESC.
        /// </summary>
        private async void CmdListOrderChange(string parameter)
        {
            int _parameter = Convert.ToInt32(parameter);

            if (_parameter == 1)
            {
                _listOrderColumn = "type";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (_parameter == 2)
            {
                _listOrderColumn = "mac";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (_parameter == 3)
            {
                _listOrderColumn = "name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (_parameter == 4)
            {
                _listOrderColumn = "site_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (_parameter == 5)
            {
                _listOrderColumn = "building_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (_parameter == 6)
            {
                _listOrderColumn = "floor_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (_parameter == 7)
            {
                _listOrderColumn = "create_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (_parameter == 8)
            {
                _listOrderColumn = "update_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else
            {
                _listOrderColumn = "mac";
                _listOrderState = "DESC";
            }

            // Sorting keeps the current page number and the count; the same page is fetched again
            // in the new order.
            _totalRefresh = false;
            await GetDevices();
        }
        /// <summary>
        /// Loads one page of rows for the current filters, re-counting first when _totalRefresh is
        /// set, and hands the rows to SetDevices. Both queries take the same filter values, so the
        /// count and the rows use the same filters.
        /// </summary>
        internal async Task GetDevices()
        {

            if (_totalRefresh)
            {
                //리스트 총 갯수 조회
                Total = await selectQuery_Postgre.GetAdditionGatewayCountAsync(TxtMacAndNameSearch, SelectedDeviceTypeSearch, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
            }

            List<SOLDERAGatewayDataObject> gatewayDataList = new List<SOLDERAGatewayDataObject>();


            //리스트 데이터 조회
            gatewayDataList = await selectQuery_Postgre.GetAdditionGatewayDataListAsync(CurrentPage, _listOrderColumn, _listOrderState, TxtMacAndNameSearch, SelectedDeviceTypeSearch, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

            //리스트 조회 결과 셋팅
            SetDevices(gatewayDataList);
        }
        /// <summary>
        /// On a full refresh, rebuilds the page count, the button visibility and the checked button
        /// before replacing the rows. Rows are copied into new objects that carry a one-based
        /// running number: the second row of page 4 gets 4 * 10 - 10 + 1 + 1 = 32.
        /// </summary>
        private void SetDevices(List<SOLDERAGatewayDataObject> gatewayDataList)
        {
            if (_totalRefresh)
            {
                //페이지 넘버 셋팅
                if (Total % 10 > 0)
                {
                    // Ten rows per page, rounded up: Total 31 gives 4 pages and Total 30 gives 3.
                    LastPage = Total / 10 + 1;
                }
                else
                {
                    LastPage = Total / 10;
                }
                //페이지 넘버 하단 보여줄지 말지 결정
                getPageVisibility();
                //초기화
                IsCheckPageBtn1 = true;
            }

            //데이터 셋팅
            Devices.Clear();
            // The copies keep only the fields listed below; floor_id is not carried into Devices.
            for (int i = 0; i < gatewayDataList.Count; i++)
            {
                Devices.Add(
                new SOLDERAGatewayDataObject(gatewayDataList[i].mac, gatewayDataList[i].type, gatewayDataList[i].create_date)
                {
                    SequenceNum = CurrentPage * 10 - 10 + i + 1,
                    name = gatewayDataList[i].name,
                    site_name = gatewayDataList[i].site_name,
                    building_name = gatewayDataList[i].building_name,
                    floor_name = gatewayDataList[i].floor_name,
                    update_date = gatewayDataList[i].update_date

                }
                  ) ;
            }
        }
        /// <summary>
        /// Reports an insert result: a count of zero or less is a failure. A dialog is shown either
        /// way, and the caller stops when this returns false.
        /// </summary>
        private bool InsertResult(int result)
        {
            if (result <= 0)
            {
                new MessageBoxWindow("에러", "신규저장을 실패하였습니다.").ShowDialog();
                return false;
            }
            new MessageBoxWindow("알림", "신규저장을 완료하였습니다.").ShowDialog();
            return true;
        }
        /// <summary>
        /// Same reporting as InsertResult, for updates.
        /// </summary>
        private bool UpdateResult(int result)
        {
            if (result <= 0)
            {
                new MessageBoxWindow("에러", "저장을 실패하였습니다.").ShowDialog();
                return false;
            }
            new MessageBoxWindow("알림", "저장을 완료하였습니다.").ShowDialog();
            return true;
        }

        /// <summary>
        /// Same reporting as InsertResult, for deletes.
        /// </summary>
        private bool DeleteResult(int result)
        {
            if (result <= 0)
            {
                new MessageBoxWindow("에러", "삭제를 실패하였습니다.").ShowDialog();
                return false;
            }
            new MessageBoxWindow("알림", "삭제를 완료하였습니다.").ShowDialog();
            return true;
        }

        /// <summary>
        /// Returns the entry form to new-device mode. The user's level decides how far the location
        /// chain is cleared: the floor for levels up to 3, the building for levels up to 2 and the
        /// site for level 1, so the preset site and building of higher levels stay. Clearing
        /// SelectedSite runs CmdSiteChanged, which for null only disables the floor box.
        /// </summary>
        private void PageClear()
        {
            if (_mainWindowViewModel.user.level <= 3)
            {
                SelectedFloor = null;
            }
            if (_mainWindowViewModel.user.level <= 2)
            {
                EnableFloor = false;
                SelectedBuilding = null;
            }
            if (_mainWindowViewModel.user.level <= 1)
            {
                EnableBuilding = false;
                SelectedSite = null;
            }
            TxtDeviceMac = "";
            TxtDeviceName = "";
            TxtDeviceType = "";
            EnableDeviceMac = true;
            SelectedDevice = null;
        }

        /// <summary>
        /// Search version of PageClear, with the same level thresholds; none of its null
        /// assignments starts a list load.
        /// </summary>
        private void SearchClear()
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

            TxtMacAndNameSearch = "";
            SelectedDeviceTypeSearch = "전체";
        }

        /// <summary>
        /// Puts pagination back to group 1 and page 1 and marks the next GetDevices as a full
        /// refresh; visibility and the checked state follow in SetDevices.
        /// </summary>
        internal void ListPaginationReset()
        {
            NumPageBtn1 = 1;
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;
            _pageBtnGroupCount =1;
            CurrentPage = 1;
            _totalRefresh = true;
        }

        /// <summary>
        /// Sets the button visibility for the current group. In the partial-group branches it also
        /// numbers the visible buttons from CurrentPage, and callers may overwrite those numbers
        /// right after.
        /// </summary>
        public void getPageVisibility()
        {
            // Applies only when the current group of five buttons runs past the last page, for
            // example LastPage = 7 in group 2 (7 < 10). It then shows only LastPage % 5 buttons (7
            // % 5 = 2), numbered from CurrentPage. A remainder of 0 falls to the else branch and
            // shows all five, except LastPage 0, which shows a single button.
            if (LastPage < _pageBtnGroupCount*5)
            {
                if (LastPage % 5 == 1 || LastPage == 0)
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
                // The group lies fully inside the page range: all five buttons show, and numbering
                // is left to the caller.
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }
        }
    }
}
