/*
 * Backs a settings page for registering sensor devices: a form that adds or edits one device
 * (numeric MAC, name, type, and a site, building and floor) and a filtered, sorted device list
 * read through PostgreSQL query helpers, with page numbering that assumes ten rows per page behind
 * five page buttons. Loading the view resets the form and filters, fills the type list and site
 * choices, and then either loads devices directly or lets a fixed site selection start the load,
 * depending on the user's level. Changing a site or building selection clears and reloads the
 * levels below it, and each search filter change resets paging and queries again. Every list load
 * goes through GetDevices, where _totalRefresh decides whether the row count and page buttons are
 * recomputed or the current page position is kept.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BraveTor.Commons;
using System.Windows.Input;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Windows;
using BraveTor.Views.Pages.Settings;
using System.Windows;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// View model for the sensor page; it is built with its parent device view model and its view,
    /// and it does its setup each time that view raises Loaded rather than in the constructor.
    /// </summary>
    internal class SettingAdditionViewModel_Device_Sensor : NotifyPropertyChanged
    {
        #region [페이징 멤버변수]
        #region visibility
        /// <summary>
        /// Visibility of the five page buttons; getPageVisibility hides the trailing ones when the
        /// last page falls inside the current group of five.
        /// </summary>
        private Visibility _visi_PageBtn1;
        private Visibility _visi_PageBtn2;
        private Visibility _visi_PageBtn3;
        private Visibility _visi_PageBtn4;
        private Visibility _visi_PageBtn5;
        /// <summary>
        /// Checked state of the five page buttons; the previous and next commands read these in
        /// order 1 to 5, and the first true one tells which slot the current page sits in.
        /// </summary>
        private bool _isCheckPageBtn1;
        private bool _isCheckPageBtn2;
        private bool _isCheckPageBtn3;
        private bool _isCheckPageBtn4;
        private bool _isCheckPageBtn5;
        /// <summary>
        /// Row count from the last count query and the page count derived from it in SetDevices
        /// (ceiling of Total / 10).
        /// </summary>
        private int _total;
        private int _lastPage;

        #region 리스트 페이지 이동
        /// <summary>
        /// Page numbers printed on the five buttons; they start at 1 to 5 and are shifted by five
        /// when paging crosses a group boundary.
        /// </summary>
        private int _numPageBtn1 = 1;
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;
        /// <summary>
        /// One-based page passed to the list query; also used to number rows in SetDevices.
        /// </summary>
        private int _currentPage = 1;
        #endregion
        #endregion

        #region 추가탭
        /// <summary>
        /// Form inputs for adding or editing a device; the MAC is kept as text and converted to
        /// uint only when saving.
        /// </summary>
        private string _txtDeviceMac = "";
        private string _txtDeviceName = "";
        private string _txtDeviceType = "";
        #endregion

        #region 검색영역
        /// <summary>
        /// Search inputs; the type filter and the MAC/name text are passed to both the count and
        /// the list queries.
        /// </summary>
        private bool _showDetailSearch;
        private string _selectedDeviceTypeSearch = "";
        private string _txtMacAndNameSearch = "";
        #endregion

        /// <summary>
        /// Enable flags for form and search controls; building and floor pickers start disabled and
        /// are switched on once the level above them has a selection.
        /// </summary>
        private bool _enableMacAndNameSearch = true;
        private bool _enableDeviceMac = true;
        private bool _enableBuilding;
        private bool _enableFloor;
        private bool _enableBuildingSearch;
        private bool _enableFloorSearch;
        /// <summary>
        /// Rows shown on the current page; SetDevices clears and refills this same instance instead
        /// of replacing it.
        /// </summary>
        private ObservableCollection<SOLDERAAdditionDeviceDataObject> _devices = new ObservableCollection<SOLDERAAdditionDeviceDataObject>();
        /// <summary>
        /// Devices taken from the grid's multi-selection on each save or delete call; it is rebuilt
        /// from scratch every time.
        /// </summary>
        private ObservableCollection<SOLDERAAdditionDeviceDataObject> _selectedDevice_List;
        /// <summary>
        /// Row chosen in the grid; null means saving adds a new device, non-null means saving
        /// updates the device with the form's MAC.
        /// </summary>
        private SOLDERAAdditionDeviceDataObject _selectedDevice;

        /// <summary>
        /// Choices and selections for the form (no suffix) and for the search filters (Search
        /// suffix); the two chains are loaded and cleared separately.
        /// </summary>
        private ObservableCollection<SiteDataObject> _siteCategories;
        private SiteDataObject _selectedSite;
        private SiteDataObject _selectedSiteSearch;
        private ObservableCollection<BuildingDataObject> _buildingCategories;
        private ObservableCollection<BuildingDataObject> _buildingSearchCategories;
        private BuildingDataObject _selectedBuilding;
        private BuildingDataObject _selectedBuildingSearch;
        private ObservableCollection<FloorDataObject> _floorCategories;
        private ObservableCollection<FloorDataObject> _floorSearchCategories;
        private FloorDataObject _selectedFloor;
        private FloorDataObject _selectedFloorSearch;

        private ObservableCollection<string> _deviceTypes;

        /// <summary>
        /// The view whose Loaded event triggers setup, and the parent view model that supplies the
        /// main window view model holding the user record.
        /// </summary>
        private SettingAddition_Device_Sensor _addition_Device_Sensor;
        private SettingAdditionViewModel_Device _additionViewModel_Device;

        /// <summary>
        /// Holds the logged-in user whose level, site and building decide which choices are loaded
        /// and which selections get cleared.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        #region [DB쿼리문 관련]
        /// <summary>
        /// Query helpers for reads, updates, inserts and deletes; each async call returns data or a
        /// row count used below.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        private DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();
        #endregion

        #region [페이징 알고리즘에 사용되는 변수]
        /// <summary>
        /// One-based index of the group of five page buttons now shown; group 2 covers pages 6 to
        /// 10.
        /// </summary>
        private int _pageBtnGroupCount = 1;
        /// <summary>
        /// When true, the next GetDevices call queries the row count again, recomputes LastPage and
        /// button visibility, and checks button 1; paging, sorting and edits set it false to keep
        /// the current position.
        /// </summary>
        private bool _totalRefresh = true;
        /// <summary>
        /// Column name and direction handed to the list query; CmdListOrderChange flips the
        /// direction on each sort click.
        /// </summary>
        private string _listOrderColumn = "mac";
        private string _listOrderState = "DESC";
        #endregion
        #endregion
        #region [페이징 프로퍼티]
        #region visibility
        /// <summary>
        /// Bound visibility of page button 1; buttons 2 to 5 below follow the same pattern and are
        /// only written by getPageVisibility.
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
        /// Bound checked state of page button 1; the paging commands set these to move the
        /// highlight one slot at a time.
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
        #endregion
        #region 리스트 페이지 이동
        /// <summary>
        /// Label on page button 1, which is also the page it jumps to through
        /// ListPageChangeCommand.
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
        /// Total and LastPage are written only from GetDevices and SetDevices; CurrentPage is
        /// written by the paging commands and ListPaginationReset.
        /// </summary>
        public int Total { get => _total; set { _total = value; OnPropertyChanged(nameof(Total)); } }
        public int CurrentPage { get => _currentPage; set { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); } }
        public int LastPage { get => _lastPage; set { _lastPage = value; OnPropertyChanged(nameof(LastPage)); } }
        #endregion
        #endregion
        #region [추가 프로퍼티]
        /// <summary>
        /// Bound form text; TxtDeviceMac must parse as a uint when saving.
        /// </summary>
        public string TxtDeviceMac { get => _txtDeviceMac; set { _txtDeviceMac = value; OnPropertyChanged(nameof(TxtDeviceMac)); } }
        public string TxtDeviceName { get => _txtDeviceName; set { _txtDeviceName = value; OnPropertyChanged(nameof(TxtDeviceName)); } }
        public string TxtDeviceType { get => _txtDeviceType; set { _txtDeviceType = value; OnPropertyChanged(nameof(TxtDeviceType)); } }
        #endregion

        #region [조회 프로퍼티]

        #region 검색 UI 프로퍼티
        /// <summary>
        /// Toggled by CmdShowDetailSearch to show the detail filter area.
        /// </summary>
        public bool ShowDetailSearch { get => _showDetailSearch; set { _showDetailSearch = value; OnPropertyChanged(nameof(ShowDetailSearch)); } }
        /// <summary>
        /// Device type filter; SearchClear sets it to the fixed value "전체", and the type search
        /// command reloads the list only when it is non-null.
        /// </summary>
        public string SelectedDeviceTypeSearch { get => _selectedDeviceTypeSearch; set { _selectedDeviceTypeSearch = value; OnPropertyChanged(nameof(SelectedDeviceTypeSearch)); } }
        public string TxtMacAndNameSearch { get => _txtMacAndNameSearch; set { _txtMacAndNameSearch = value; OnPropertyChanged(nameof(TxtMacAndNameSearch)); } }
        #endregion
        public bool EnableMacAndNameSearch { get => _enableMacAndNameSearch; set { _enableMacAndNameSearch = value; OnPropertyChanged(nameof(EnableMacAndNameSearch)); } }
        /// <summary>
        /// MAC entry is disabled while an existing device is loaded into the form, so an update
        /// keeps the MAC of the chosen row.
        /// </summary>
        public bool EnableDeviceMac { get => _enableDeviceMac; set { _enableDeviceMac = value; OnPropertyChanged(nameof(EnableDeviceMac)); } }
        public bool EnableBuilding { get => _enableBuilding; set { _enableBuilding = value; OnPropertyChanged(nameof(EnableBuilding)); } }
        public bool EnableFloor { get => _enableFloor; set { _enableFloor = value; OnPropertyChanged(nameof(EnableFloor)); } }
        public bool EnableBuildingSearch { get => _enableBuildingSearch; set { _enableBuildingSearch = value; OnPropertyChanged(nameof(EnableBuildingSearch)); } }
        public bool EnableFloorSearch { get => _enableFloorSearch; set { _enableFloorSearch = value; OnPropertyChanged(nameof(EnableFloorSearch)); } }
        /// <summary>
        /// Setter only raises a change when a different collection is assigned; normal loads change
        /// the contents instead.
        /// </summary>
        public ObservableCollection<SOLDERAAdditionDeviceDataObject> Devices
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
        public ObservableCollection<SOLDERAAdditionDeviceDataObject> SelectedDevice_List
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
        /// Raises a change only when a different row object is assigned; filling the form is left
        /// to DeviceChangedCommand.
        /// </summary>
        public SOLDERAAdditionDeviceDataObject SelectedDevice { get => _selectedDevice; set { if (_selectedDevice != value) { _selectedDevice = value; OnPropertyChanged(nameof(SelectedDevice)); } } }

        public ObservableCollection<SiteDataObject> SiteCategories { get => _siteCategories; set { _siteCategories = value; OnPropertyChanged(nameof(SiteCategories)); } }
        /// <summary>
        /// Unlike the search selectors, this setter has no equality check, so assigning even the
        /// same site runs CmdSiteChanged and clears building and floor again.
        /// </summary>
        public SiteDataObject SelectedSite { get => _selectedSite; set { _selectedSite = value; OnPropertyChanged(nameof(SelectedSite)); CmdSiteChanged(); } }
        /// <summary>
        /// Returns early on the same value, so only a real change runs CmdSiteSearchChanged, which
        /// resets paging and reloads the list.
        /// </summary>
        public SiteDataObject SelectedSiteSearch { get => _selectedSiteSearch; set { if (_selectedSiteSearch == value) return; _selectedSiteSearch = value; OnPropertyChanged(nameof(SelectedSiteSearch)); CmdSiteSearchChanged(); } }
        public ObservableCollection<BuildingDataObject> BuildingCategories { get => _buildingCategories; set { _buildingCategories = value; OnPropertyChanged(nameof(BuildingCategories)); } }
        public ObservableCollection<BuildingDataObject> BuildingSearchCategories { get => _buildingSearchCategories; set { _buildingSearchCategories = value; OnPropertyChanged(nameof(BuildingSearchCategories)); } }
        /// <summary>
        /// No equality check; every assignment runs CmdBuildingChanged, which clears the floor and
        /// reloads floors for a non-null building.
        /// </summary>
        public BuildingDataObject SelectedBuilding { get => _selectedBuilding; set { _selectedBuilding = value; OnPropertyChanged(nameof(SelectedBuilding)); CmdBuildingChanged(); } }
        /// <summary>
        /// Only a real change runs CmdBuildingSearchChanged, which reloads floors and the device
        /// list.
        /// </summary>
        public BuildingDataObject SelectedBuildingSearch { get => _selectedBuildingSearch; set { if (_selectedBuildingSearch == value) return; _selectedBuildingSearch = value; OnPropertyChanged(nameof(SelectedBuildingSearch)); CmdBuildingSearchChanged(); } }

        public ObservableCollection<FloorDataObject> FloorCategories { get => _floorCategories; set { _floorCategories = value; OnPropertyChanged(nameof(FloorCategories)); } }
        public ObservableCollection<FloorDataObject> FloorSearchCategories { get => _floorSearchCategories; set { _floorSearchCategories = value; OnPropertyChanged(nameof(FloorSearchCategories)); } }
        /// <summary>
        /// The form floor has no follow-up handler; it is only read when saving.
        /// </summary>
        public FloorDataObject SelectedFloor { get => _selectedFloor; set { _selectedFloor = value; OnPropertyChanged(nameof(SelectedFloor)); } }
        /// <summary>
        /// Only a real change runs CmdFloorSearchChanged, which reloads the list when a floor is
        /// chosen.
        /// </summary>
        public FloorDataObject SelectedFloorSearch { get => _selectedFloorSearch; set { if (_selectedFloorSearch == value) return; _selectedFloorSearch = value; OnPropertyChanged(nameof(SelectedFloorSearch)); CmdFloorSearchChanged(); } }
        /// <summary>
        /// Fixed list of type choices, filled on Loaded and again when the grid selection is
        /// cleared.
        /// </summary>
        public ObservableCollection<string> DeviceTypes { get => _deviceTypes; set { _deviceTypes = value; OnPropertyChanged(nameof(DeviceTypes)); } }
        #endregion
        #region [커맨드]
        /// <summary>
        /// Parameterless commands bound to the grid selection, type filter, search, detail toggle
        /// and search reset buttons.
        /// </summary>
        public ICommand DeviceChangedCommand { get; set; }
        public ICommand DeviceTypeSearchChangedCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ShowDetailSearchCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }

        #region 일반 페이징용
        /// <summary>
        /// Paging and sort commands take string or object parameters that are converted with
        /// Convert.ToInt32, so a non-numeric value throws before any work is done.
        /// </summary>
        public ICommand ListPageControlCommand { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }
        #endregion
        #endregion
        #region [생성자]
        /// <summary>
        /// Keeps references to the view and parent, takes the main window view model from the
        /// parent, wires all commands, and subscribes to the view's Loaded event.
        /// </summary>
        public SettingAdditionViewModel_Device_Sensor(SettingAdditionViewModel_Device additionViewModel_Device, SettingAddition_Device_Sensor addition_Device_Sensor)
        {
            _addition_Device_Sensor = addition_Device_Sensor;
            _additionViewModel_Device = additionViewModel_Device;
            _mainWindowViewModel = additionViewModel_Device._mainWindowViewModel;

            //커맨드
            DeviceChangedCommand = new RelayCommand(CmdDeviceChanged);
            DeviceTypeSearchChangedCommand = new RelayCommand(CmdDeviceTypeSearchChanged);
            SearchCommand = new RelayCommand(CmdSearch);
            ShowDetailSearchCommand = new RelayCommand(CmdShowDetailSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            // Setup runs on every Loaded event, so showing the page again resets the form, filters
            // and lists.
            _addition_Device_Sensor.Loaded += _addition_Device_Sensor_Loaded;
        }

        /// <summary>
        /// Clears form and search state first so cascades start from empty selections, then fills
        /// device types and loads site choices.
        /// </summary>
        private async void _addition_Device_Sensor_Loaded(object sender, RoutedEventArgs e)
        {
            PageClear();
            SearchClear();

            DeviceTypes = new ObservableCollection<string>()
            {
                "ASN-403",
                "TIC",
                "PM",
                "PG",
            };
            // Level 1 gets the full site list with nothing selected, so it resets paging and loads
            // devices here; other levels get one preselected site, and that selection's change
            // handler loads the devices instead.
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
        #endregion
        #region [행위]

        /// <summary>
        /// Runs after SelectedSite is assigned; for a site it clears building and floor, enables
        /// the building picker and loads buildings.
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
            // Checked after the load as well, so a null site or a cleared building leaves the
            // floor picker disabled.
            if (SelectedBuilding == null)
            {
                EnableFloor = false;
            }
        }
        /// <summary>
        /// For a chosen building it clears the floor, enables the floor picker and loads that
        /// building's floors; a null building does nothing.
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
        /// A new search site clears the lower search selections, which do nothing further because
        /// their handlers ignore null, then resets to page 1, loads the site's buildings and
        /// reloads devices.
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
            // Leaves the floor filter disabled while no search building is chosen, including right
            // after the clear above.
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }
        /// <summary>
        /// A new search building clears the floor filter and reloads floors and devices from page
        /// 1; choosing null changes nothing here.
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
        /// Only a non-null floor reloads the list, so clearing the floor filter does not query
        /// again by itself.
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
        /// Resets to page 1 and reloads for any non-null type, including the "전체" value set by
        /// SearchClear.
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
        /// 사이트 정보 가져오기
        /// </summary>
        /// <returns></returns>
        private async Task GetSiteInfo()
        {
            // The list is replaced with an empty one first, so bindings see no old sites while
            // level 1 waits for the query.
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if (_mainWindowViewModel.user.level == 1)
            {
                // Level 1 lists every site from the database and leaves both selections empty.
                var siteData = await selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(siteData.Select(x => new SiteDataObject(x.id) { name = x.name }));
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                // Level 2 and the remaining levels get one entry built from the user's own site,
                // selected in both the form and the search; the search assignment starts
                // CmdSiteSearchChanged and the device load.
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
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
        /// 시설 정보 가져오기
        /// </summary>
        /// <returns></returns>
        private async Task GetBuildingInfo()
        {
            // Does nothing without a form site; otherwise clears the list and then fills it
            // according to user level.
            if (SelectedSite != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    // Levels 1 and 2 get every building of the selected site from the database;
                    // nothing is selected automatically.
                    var buildingData = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingData.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    var buildingData = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingData.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else
                {
                    // Other levels get only the user's own building, and selecting it runs
                    // CmdBuildingChanged, which loads its floors.
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                    SelectedBuilding = BuildingCategories[0];
                }

            }
        }
        /// <summary>
        /// 층 정보 가져오기
        /// </summary>
        /// <returns></returns>
        private async Task GetFloorInfo()
        {
            // Queries floors by building id and its site id; without a form building the floor
            // list keeps its previous contents.
            if (SelectedBuilding != null)
            {
                var floorData = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuilding.id, SelectedBuilding.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(floorData.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }

        /// <summary>
        /// 조회에서 사용하는 시설 정보 가져오기
        /// </summary>
        /// <returns></returns>
        private async Task GetBuildingSearchInfo()
        {
            // Same level rules as GetBuildingInfo but for the search chain; at levels above 2 the
            // automatic selection runs CmdBuildingSearchChanged, which loads floors and reloads
            // the list again.
            if (SelectedSiteSearch != null)
            {
                BuildingSearchCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    var buildingData = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(buildingData.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    var buildingData = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(buildingData.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else
                {
                    BuildingSearchCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                    SelectedBuildingSearch = BuildingSearchCategories[0];
                }

            }
        }
        /// <summary>
        /// 조회에서 사용하는 층 정보 가져오기
        /// </summary>
        /// <returns></returns>
        private async Task GetFloorSearchInfo()
        {
            // Loads search floors for the chosen search building; the empty assignment is replaced
            // right away by the query result.
            if (SelectedBuildingSearch != null)
            {
                var floorData = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorSearchCategories = new ObservableCollection<FloorDataObject>();
                FloorSearchCategories = new ObservableCollection<FloorDataObject>(floorData.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }
        /// <summary>
        /// [추가탭][초기화 버튼]
        /// </summary>
        internal void deviceCreate()
        {
            // The reset button reuses PageClear, which also drops the grid selection so the next
            // save adds a new device.
            PageClear();
        }

        /// <summary>
        /// [추가탭][저장 버튼]
        /// </summary>
        internal async void deviceSave(System.Collections.IEnumerable selectedItems)
        {
            // Rebuilds the selection list from the grid's items, skipping anything that is not a
            // device object.
            SelectedDevice_List = new ObservableCollection<SOLDERAAdditionDeviceDataObject>();
            foreach (var item in selectedItems)
            {
                var device = item as SOLDERAAdditionDeviceDataObject;
                if (device != null)
                {
                    SelectedDevice_List.Add(device);
                }
            }
            // Saving edits only one device at a time, so two or more selected rows stop here
            // before any validation.
            if (SelectedDevice_List.Count >= 2)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "2개 이상의 디바이스를 동시에 수정할 수 없습니다.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            // Checks run in this order and stop at the first failure: MAC, name, type, site,
            // building, floor, then a numeric MAC.
            if (string.IsNullOrWhiteSpace(TxtDeviceMac))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "MAC을 입력해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(TxtDeviceName))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "디바이스 이름을 입력해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(TxtDeviceType))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "디바이스 타입을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            if (SelectedSite == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "사이트를 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            if (SelectedBuilding == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "시설을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            if (SelectedFloor == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "층을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            uint deviceMac = 0;
            try
            {
                // Convert.ToUInt32 throws for non-digit text, negative numbers or values above
                // 4294967295, and the catch turns any of these into the numbers-only message.
                deviceMac = Convert.ToUInt32(TxtDeviceMac);
            }
            catch
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "MAC은 숫자만 들어갈수 있습니다.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            MessageBoxYesNoWindow messageBoxYesNoWindow = new MessageBoxYesNoWindow("", "해당 디바이스를 저장하시겠습니까?", "");
            // Nothing is saved unless the confirmation dialog returns true; closing it yields
            // null, which counts as no.
            if (messageBoxYesNoWindow.ShowDialog().GetValueOrDefault())
            {
                //추가하기
                if (SelectedDevice == null)
                {
                    // For a new device the MAC text is checked for duplicates first; any count
                    // above 0 stops the insert.
                    int cnt = await selectQuery_Postgre.GetAdditionSensorDuplicateCountAsync(TxtDeviceMac);
                    if (cnt > 0)
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "중복된 MAC입니다", "다른 MAC으로 입력해주세요 ");
                        messageBoxWindow.ShowDialog();
                        return;
                    }
                    SOLDERAAdditionDeviceDataObject sensorData = new SOLDERAAdditionDeviceDataObject(deviceMac, TxtDeviceType, "")
                    {
                        name = TxtDeviceName,
                        floor_id = SelectedFloor.id,
                    };
                    // InsertResult shows the outcome; on success paging is reset so the count and
                    // page buttons are recomputed, and MAC and name are cleared while type and
                    // location stay for the next entry.
                    int result = await insertQuery_Postgre.InsertAdditionSensorDataAsync(sensorData);
                    if (!InsertResult(result))
                    {
                        return;
                    }
                    ListPaginationReset();
                    TxtDeviceMac = "";
                    TxtDeviceName = "";
                }//수정하기
                else
                {
                    // For an update the MAC comes from the form, which CmdDeviceChanged filled
                    // from the selected row and locked, so it identifies the row being changed.
                    SOLDERAAdditionDeviceDataObject sensorData = new SOLDERAAdditionDeviceDataObject(deviceMac, TxtDeviceType, "")
                    {
                        name = TxtDeviceName,
                        floor_id = SelectedFloor.id,
                    };
                    int result = await updateQuery_Postgre.UpdateAdditionSensorDataAsync(sensorData);

                    if (!UpdateResult(result))
                    {
                        return;
                    }
                    // Setting _totalRefresh false keeps the current page and page buttons when the
                    // list reloads; PageClear then empties the form and drops the selection.
                    _totalRefresh = false;
                    PageClear();
                }
                // Both the add and the update path end by reloading the current page of devices.
                await GetDevices();
            }
        }

        /// <summary>
        /// [추가탭][삭제 버튼]
        /// </summary>
        internal async void deviceDelete(System.Collections.IEnumerable selectedItems)
        {
            // Collects the grid selection the same way as deviceSave; SelectedDevice must still be
            // set for anything to be deleted.
            SelectedDevice_List = new ObservableCollection<SOLDERAAdditionDeviceDataObject>();
            foreach (var item in selectedItems)
            {
                var device = item as SOLDERAAdditionDeviceDataObject;
                if (device != null)
                {
                    SelectedDevice_List.Add(device);
                }
            }
            if (SelectedDevice == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "삭제할 디바이스를 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            // With exactly one device, the confirmation shows its name and MAC and the result of
            // the single delete is checked; if the selection list holds no device objects neither
            // branch runs.
            if (SelectedDevice_List.Count == 1)
            {
                MessageBoxYesNoWindow messageBoxYesNoWindow = new MessageBoxYesNoWindow("", SelectedDevice.name + "(" + SelectedDevice.mac.ToString() + ")", "디바이스를 삭제하시겠습니까?");
                if (messageBoxYesNoWindow.ShowDialog().GetValueOrDefault())
                {
                    int result = await deleteQuery_Postgre.DeleteAdditionSensorDataAsync(SelectedDevice);
                    if (!DeleteResult(result))
                    {
                        return;
                    }
                    PageClear();
                    ListPaginationReset();
                    await GetDevices();
                }

            }
            else if (SelectedDevice_List.Count >= 2)
            {
                // With several devices, each one is deleted in turn without checking the
                // individual results, and a single completion notice follows.
                MessageBoxYesNoWindow messageBoxYesNoWindow = new MessageBoxYesNoWindow("", SelectedDevice_List.Count.ToString() + "개 디바이스들을 삭제하시겠습니까?", "");
                if (messageBoxYesNoWindow.ShowDialog().GetValueOrDefault())
                {
                    foreach (var item in SelectedDevice_List)
                    {
                        await deleteQuery_Postgre.DeleteAdditionSensorDataAsync(item);
                    }
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "일괄 삭제를 완료하였습니다.", "");
                    messageBoxWindow.ShowDialog();
                    // After deletion the form is cleared and the list goes back to page 1 with a
                    // fresh count, since the number of pages may have shrunk.
                    PageClear();
                    ListPaginationReset();
                    await GetDevices();
                }
            }
        }
        /// <summary>
        /// [추가탭][DataGrid 선택 이벤트]
        /// </summary>
        private async void CmdDeviceChanged()
        {
            // Copies the selected row into the form and rebuilds the site, building and floor
            // selections by matching names, not ids; a name with no match leaves that selection
            // null.
            if (SelectedDevice != null)
            {
                TxtDeviceMac = SelectedDevice.mac.ToString();
                TxtDeviceName = SelectedDevice.name;
                TxtDeviceType = SelectedDevice.type;
                // Assigning SelectedSite runs CmdSiteChanged, which clears building and floor and
                // starts its own building load; the awaited call here loads the list that the
                // following name lookup reads.
                SelectedSite = SiteCategories.FirstOrDefault(x => x.name == SelectedDevice.site_name);
                await GetBuildingInfo();
                SelectedBuilding = BuildingCategories.FirstOrDefault(x => x.name == SelectedDevice.building_name);
                // The floor list is loaded again and awaited before the floor is matched, for the
                // same reason as the building list.
                await GetFloorInfo();
                SelectedFloor = FloorCategories.FirstOrDefault(x => x.name == SelectedDevice.floor_name);
                // The MAC stays locked until PageClear re-enables it, so an edit cannot change the
                // key of the device.
                EnableDeviceMac = false;
            }
            else
            {
                // Clearing the grid selection only restores the four fixed type choices; the form
                // fields are left as they are.
                DeviceTypes = new ObservableCollection<string>()
                {
                    "ASN-403",
                    "TIC",
                    "PM",
                    "PG",
                };
            }
        }
        /// <summary>
        /// [조회탭][폴더 모양 버튼]
        /// </summary>
        private async void CmdSearch()
        {
            // Search always restarts from page 1 with a fresh count, using whatever filters are
            // currently set.
            ListPaginationReset();
            await GetDevices();
        }
        /// <summary>
        /// [조회탭][상세 조회 버튼]
        /// </summary>
        private void CmdShowDetailSearch()
        {
            // Showing the detail filters disables the MAC/name text box; the text is not cleared,
            // so whatever it holds is still passed to the queries.
            if (ShowDetailSearch == false)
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
        /// [조회탭][초기화 버튼]
        /// </summary>
        private async void CmdSearchReset()
        {
            // Paging is reset before SearchClear, whose selection changes may start reloads of
            // their own, and the list is then loaded once more with the cleared filters.
            ListPaginationReset();
            SearchClear();
            await GetDevices();
        }

        /// <summary>
        /// [조회탭][페이지리스트 버튼]
        /// </summary>
        /// <param name="parameter"></param>
        private async void CmdListPageControl(string parameter)
        {
            // Command 1 is first, 2 previous, 3 next and 4 last; any other value, including a null
            // parameter (which converts to 0), returns without reloading.
            int command = Convert.ToInt32(parameter);
            if (command == 1)
            {//처음
                if (CurrentPage == 1) return;
                CurrentPage = 1;
                // Going to the first page always returns to group 1 with buttons labelled 1 to 5
                // and the first button checked.
                _pageBtnGroupCount = 1;
                getPageVisibility();
                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                NumPageBtn3 = CurrentPage + 2;
                NumPageBtn4 = CurrentPage + 3;
                NumPageBtn5 = CurrentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if (command == 2)
            {//이전
                if (CurrentPage == 1) return;
                // Stepping back from button 1 crosses into the previous group: with CurrentPage 6
                // it becomes 5, the group becomes 1, and the buttons are relabelled 1 to 5 with
                // button 5 checked.
                if (IsCheckPageBtn1 == true)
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
                else if (IsCheckPageBtn2 == true)
                {
                    // Inside a group, previous only moves the check one slot left and lowers the
                    // page; labels stay the same.
                    IsCheckPageBtn1 = true;
                    CurrentPage -= 1;
                }
                else if (IsCheckPageBtn3 == true)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage -= 1;
                }
                else if (IsCheckPageBtn4 == true)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage -= 1;
                }
                else if (IsCheckPageBtn5 == true)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage -= 1;
                }
            }
            else if (command == 3)
            {//다음
                // Guards against going past the last page, also when Total is 0 and LastPage is 0.
                if (CurrentPage >= LastPage) return;
                // Inside a group, next moves the check one slot right; labels are unchanged.
                if (IsCheckPageBtn1 == true)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage += 1;
                }
                else if (IsCheckPageBtn2 == true)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage += 1;
                }
                else if (IsCheckPageBtn3 == true)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage += 1;
                }
                else if (IsCheckPageBtn4 == true)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage += 1;
                }
                else if (IsCheckPageBtn5 == true)
                {
                    // From button 5 the next page starts a new group, so the group index goes up
                    // and getPageVisibility hides buttons past LastPage; with LastPage 7 and
                    // CurrentPage 5 the new buttons read 6 and 7.
                    IsCheckPageBtn1 = true;
                    CurrentPage += 1;
                    _pageBtnGroupCount += 1;
                    getPageVisibility();
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                }
            }
            else if (command == 4)
            {//마지막
                if (CurrentPage >= LastPage) return;
                CurrentPage = LastPage;
                // The group index is the ceiling of LastPage / 5; LastPage 12 gives 12 / 5 + 1 = 3
                // and LastPage 10 gives 2.
                if (LastPage % 5 > 0) { _pageBtnGroupCount = LastPage / 5 + 1; }
                else { _pageBtnGroupCount = LastPage / 5; }
                // For five pages or fewer the visibility from the last count is kept; otherwise it
                // is recomputed for the final group, where getPageVisibility labels buttons from
                // CurrentPage and the block below relabels them.
                if (LastPage > 5) { getPageVisibility(); }
                //마지막 페이지가 몇 번째에 위치해 있는지 체크해서 현재 페이지와 중복되지 않게 마지막에 수정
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
            // Every paging move keeps the row count and button layout and only fetches the new
            // page.
            _totalRefresh = false;
            await GetDevices();
        }

        private async void CmdListPageChange(object parameter)
        {
            // Clicking the page already shown does not reload; otherwise the clicked number
            // becomes the current page and only that page is fetched.
            if (Convert.ToInt32(parameter) == CurrentPage) return;
            CurrentPage = Convert.ToInt32(parameter);
            _totalRefresh = false;
            await GetDevices();
        }

        private async void CmdListOrderChange(string parameter)
        {
            // Commands 1 to 8 choose the sort column; any other value falls back to MAC
            // descending.
            int command = Convert.ToInt32(parameter);
            if (command == 1)
            {
                _listOrderColumn = "type";
                // The direction is shared across columns and flips on every click, so after MAC
                // descending a click on name sorts name ascending.
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (command == 2)
            {
                _listOrderColumn = "mac";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (command == 3)
            {
                _listOrderColumn = "name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (command == 4)
            {
                _listOrderColumn = "site_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (command == 5)
            {
                _listOrderColumn = "building_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (command == 6)
            {
                _listOrderColumn = "floor_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (command == 7)
            {
                _listOrderColumn = "create_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (command == 8)
            {
                _listOrderColumn = "update_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else
            {
                _listOrderColumn = "mac";
                _listOrderState = "DESC";
            }
            // Sorting keeps the current page and count, so the same page number is fetched again
            // in the new order.
            _totalRefresh = false;
            await GetDevices();
        }

        /// <summary>
        /// [조회탭][조회, 페이지이동 기능]
        /// </summary>
        /// <returns></returns>
        internal async Task GetDevices()
        {
            // The count query uses the same filters as the list query, and runs only when
            // _totalRefresh is set.
            if (_totalRefresh)
            {
                Total = await selectQuery_Postgre.GetAdditionSensorCountAsync(TxtMacAndNameSearch, SelectedDeviceTypeSearch, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
            }
            List<SOLDERAAdditionDeviceDataObject> list = new List<SOLDERAAdditionDeviceDataObject>();
            // The page, sort column, direction and all filters are passed on each load; the result
            // is handed to SetDevices to fill the grid.
            list = await selectQuery_Postgre.GetAdditionSensorDataListAsync(CurrentPage, _listOrderColumn, _listOrderState, TxtMacAndNameSearch, SelectedDeviceTypeSearch, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
            SetDevices(list);
        }
        /// <summary>
        /// Recomputes the page count only after a fresh count, then replaces the visible rows;
        /// _totalRefresh is left as it was.
        /// </summary>
        private void SetDevices(List<SOLDERAAdditionDeviceDataObject> sensorDataList)
        {
            if (_totalRefresh == true)
            {
                // LastPage is the ceiling of Total / 10: 23 rows give 3 pages, 20 rows give 2, and
                // 0 rows give 0.
                if (Total % 10 > 0) { LastPage = (Total / 10) + 1; }
                else { LastPage = (Total / 10); }
                getPageVisibility();
                // After a fresh count the highlight returns to button 1, matching the page 1 set
                // by ListPaginationReset.
                IsCheckPageBtn1 = true;
            }
            // Clearing and refilling the same collection lets the bound grid react to item changes
            // without a property swap.
            Devices.Clear();
            for (int i = 0; i < sensorDataList.Count; i++)
            {
                // Each row is copied into a new object with a running number across pages: on page
                // 3 the first row gets 3 * 10 - 10 + 0 + 1 = 21.
                Devices.Add(new SOLDERAAdditionDeviceDataObject(sensorDataList[i].mac, sensorDataList[i].type, sensorDataList[i].create_date)
                {
                    SequenceNum = (ulong)(CurrentPage * 10 - 10 + i) + 1,
                    name = sensorDataList[i].name,
                    site_name = sensorDataList[i].site_name,
                    building_name = sensorDataList[i].building_name,
                    floor_name = sensorDataList[i].floor_name,
                    update_date = sensorDataList[i].update_date,
                });
            }
        }
        #region [DB 수행 후 결과반환]
        /// <summary>
        /// [추가][Insert]
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool InsertResult(int result)
        {
            // Any affected-row count of 0 or less is treated as failure; either way a message is
            // shown before returning.
            if (result <= 0)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "신규저장을 실패하였습니다.", "");
                messageBoxWindow.ShowDialog();
                return false;
            }
            else
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "신규저장을 완료하였습니다.", "");
                messageBoxWindow.ShowDialog();
                return true;
            }
        }

        /// <summary>
        /// [추가][Update]
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool UpdateResult(int result)
        {
            // Same rule as InsertResult for updates: counts above 0 succeed, and a message is
            // shown in both cases.
            if (result <= 0)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "저장을 실패하였습니다.", "");
                messageBoxWindow.ShowDialog();
                return false;
            }
            else
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "저장을 완료하였습니다.", "");
                messageBoxWindow.ShowDialog();
                return true;
            }
        }
        /// <summary>
        /// [추가][Delete]
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool DeleteResult(int result)
        {
            // Same rule for single deletes; bulk deletes in deviceDelete do not call it.
            if (result <= 0)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "삭제를 실패하였습니다.", "");
                messageBoxWindow.ShowDialog();
                return false;
            }
            else
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "삭제를 완료하였습니다.", "");
                messageBoxWindow.ShowDialog();
                return true;
            }
        }
        #endregion
        #endregion
        #region [함수]
        /// <summary>
        /// Clears only the form selections the user's level lets them choose: level 1 clears floor,
        /// building and site, level 2 keeps its site, level 3 keeps site and building, and higher
        /// levels keep the floor as well.
        /// </summary>
        private void PageClear()
        {
            if (_mainWindowViewModel.user.level <= 3)
            {
                // Floor is cleared before building and building before site, so the handlers
                // triggered by each assignment see the lower levels already empty.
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
            // Dropping the selection and re-enabling MAC entry makes the next save add a new
            // device.
            EnableDeviceMac = true;
            SelectedDevice = null;
        }

        /// <summary>
        /// Applies the same level rules as PageClear to the search selections, then clears the text
        /// filter and sets the type filter to "전체".
        /// </summary>
        private void SearchClear()
        {
            if (_mainWindowViewModel.user.level <= 3)
            {
                // Search setters skip unchanged values, so clearing an already empty selection
                // starts no reload.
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
        /// Returns to page 1 and group 1 with labels 1 to 5 and sets _totalRefresh, so the next
        /// GetDevices counts again and recomputes button visibility.
        /// </summary>
        internal void ListPaginationReset()
        {
            NumPageBtn1 = 1;
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;
            _pageBtnGroupCount = 1;
            CurrentPage = 1;
            _totalRefresh = true;
        }
        /// <summary>
        /// Chooses which of the five buttons are visible for the current group; it reads LastPage
        /// and _pageBtnGroupCount, which callers must update first.
        /// </summary>
        public void getPageVisibility()
        {
            // When the last page falls inside the current group of five, only LastPage % 5 buttons
            // are shown (all five when the remainder is 0, one when LastPage is 0); for example
            // LastPage 7 in group 2 shows two buttons.
            if (LastPage < _pageBtnGroupCount * 5)
            {
                // In the remainder branches labels start at CurrentPage, so callers have
                // CurrentPage on the group's first page, except the last-page command, which
                // relabels afterwards.
                if (LastPage % 5 == 1 || LastPage == 0)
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
                // When the group ends before the last page, all five buttons show and their labels
                // are left untouched.
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }
        }
        #endregion
    }
}
