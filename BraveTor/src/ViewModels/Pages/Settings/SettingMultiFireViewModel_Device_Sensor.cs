/*
 * Drives a paged, sortable, filterable list of fire sensor devices and an edit form that inserts,
 * updates or deletes one sensor through the Postgre query builders. Site, building and floor
 * drop-downs cascade: selecting a parent clears its children, enables the next box and loads its
 * options, and the search copies of these drop-downs also reload the device list. The user's level
 * decides how much of that cascade is preset and locked. GetDevices is the single path that
 * refills the list; ListPaginationReset and the _totalRefresh flag decide whether it also recounts
 * rows and rebuilds the five page buttons. Several setters start async void handlers that nobody
 * awaits, so one selection can start a chain of loads that finish after the setter returns.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels.Pages.Settings
{
    internal class SettingMultiFireViewModel_Device_Sensor : NotifyPropertyChanged
    {
        #region [ Pagiantion ]

        /// <summary>
        /// Visibility of the five page buttons. Only getPageVisibility writes these; the Last
        /// handler (control 4) then reads them to find the right-most visible button to check.
        /// </summary>
        private Visibility _visi_PageBtn1;
        public Visibility VISI_PageBtn1
        {
            get => _visi_PageBtn1;
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged("VISI_PageBtn1");
            }
        }
        private Visibility _visi_PageBtn2;
        public Visibility VISI_PageBtn2
        {
            get => _visi_PageBtn2;
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged("VISI_PageBtn2");
            }
        }
        private Visibility _visi_PageBtn3;
        public Visibility VISI_PageBtn3
        {
            get => _visi_PageBtn3;
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged("VISI_PageBtn3");
            }
        }
        private Visibility _visi_PageBtn4;
        public Visibility VISI_PageBtn4
        {
            get => _visi_PageBtn4;
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged("VISI_PageBtn4");
            }
        }
        private Visibility _visi_PageBtn5;
        public Visibility VISI_PageBtn5
        {
            get => _visi_PageBtn5;
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged("VISI_PageBtn5");
            }
        }
        /// <summary>
        /// Check state of the five page buttons. The Prev and Next handlers test these from button
        /// 1 to 5 and act on the first true one, so the checked button is how they know where
        /// CurrentPage sits inside the current group of five.
        /// </summary>
        private bool _isCheckPageBtn1;
        public bool IsCheckPageBtn1
        {
            get => _isCheckPageBtn1;
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged("IsCheckPageBtn1");
            }
        }
        private bool _isCheckPageBtn2;
        public bool IsCheckPageBtn2
        {
            get => _isCheckPageBtn2;
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged("IsCheckPageBtn2");
            }
        }
        private bool _isCheckPageBtn3;
        public bool IsCheckPageBtn3
        {
            get => _isCheckPageBtn3;
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged("IsCheckPageBtn3");
            }
        }
        private bool _isCheckPageBtn4;
        public bool IsCheckPageBtn4
        {
            get => _isCheckPageBtn4;
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged("IsCheckPageBtn4");
            }
        }
        private bool _isCheckPageBtn5;
        public bool IsCheckPageBtn5
        {
            get => _isCheckPageBtn5;
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged("IsCheckPageBtn5");
            }
        }
        /// <summary>
        /// Page numbers shown on the five buttons, starting at 1 to 5. They jump by five when Prev
        /// or Next crosses a group edge, and ListPaginationReset puts them back to 1 to 5.
        /// </summary>
        private int _numPageBtn1 = 1;
        public int NumPageBtn1
        {
            get => _numPageBtn1;
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged("NumPageBtn1");
            }
        }
        private int _numPageBtn2 = 2;
        public int NumPageBtn2
        {
            get => _numPageBtn2;
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged("NumPageBtn2");
            }
        }
        private int _numPageBtn3 = 3;
        public int NumPageBtn3
        {
            get => _numPageBtn3;
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged("NumPageBtn3");
            }
        }
        private int _numPageBtn4 = 4;
        public int NumPageBtn4
        {
            get => _numPageBtn4;
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged("NumPageBtn4");
            }
        }
        private int _numPageBtn5 = 5;
        public int NumPageBtn5
        {
            get => _numPageBtn5;
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged("NumPageBtn5");
            }
        }
        /// <summary>
        /// Row count for the current filters. It is fetched only while _totalRefresh is true, and
        /// SetDevices derives LastPage from it.
        /// </summary>
        private int _total;
        public int Total
        {
            get
            {
                return _total;
            }
            set
            {
                this._total = value;
                this.OnPropertyChanged("Total");
            }
        }
        /// <summary>
        /// One-based page index passed to the list query; SetDevices also uses it to number rows,
        /// so page 3 starts at sequence 21.
        /// </summary>
        private int _currentPage = 1;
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
        /// <summary>
        /// Number of pages of ten rows, rounded up: Total 23 gives 3, Total 20 gives 2, Total 0
        /// gives 0. Set only in SetDevices during a total refresh.
        /// </summary>
        private int _lastPage;
        public int LastPage
        {
            get => _lastPage;
            set
            {
                _lastPage = value;
                OnPropertyChanged("LastPage");
            }
        }
        #endregion

        #region [ 기본검색 ]

        /// <summary>
        /// MAC text of the edit form. On save it must parse as a UInt32; the raw text, not the
        /// parsed number, is what the duplicate check receives.
        /// </summary>
        private string _txtDeviceMac = "";
        public string TxtDeviceMac
        {
            get
            {
                return _txtDeviceMac;
            }
            set
            {
                _txtDeviceMac = value;
                OnPropertyChanged("TxtDeviceMac");
            }
        }
        private string _txtDeviceName = "";
        public string TxtDeviceName
        {
            get
            {
                return _txtDeviceName;
            }
            set
            {
                _txtDeviceName = value;
                OnPropertyChanged("TxtDeviceName");
            }
        }
        /// <summary>
        /// Type chosen in the edit form from DeviceTypes; an empty or whitespace value blocks
        /// saving.
        /// </summary>
        private string _txtDeviceType = "";
        public string TxtDeviceType
        {
            get
            {
                return _txtDeviceType;
            }
            set
            {
                _txtDeviceType = value;
                OnPropertyChanged("TxtDeviceType");
            }
        }

        #endregion

        #region [ 상세검색 ]

        /// <summary>
        /// Toggled by CmdShowDetailSearch, which also flips EnableMacAndNameSearch to the opposite
        /// value.
        /// </summary>
        private bool _showDetailSearch;
        public bool ShowDetailSearch
        {
            get
            {
                return _showDetailSearch;
            }
            set
            {
                _showDetailSearch = value;
                OnPropertyChanged("ShowDetailSearch");
            }
        }
        /// <summary>
        /// Type filter passed to the count and list queries. Its setter does not reload; the view's
        /// DeviceTypeSearchChangedCommand does. SearchClear sets it to a fixed non-empty label
        /// rather than to an empty string.
        /// </summary>
        private string _selectedDeviceTypeSearch = "";
        public string SelectedDeviceTypeSearch
        {
            get
            {
                return _selectedDeviceTypeSearch;
            }
            set
            {
                _selectedDeviceTypeSearch = value;
                OnPropertyChanged("SelectedDeviceTypeSearch");
            }
        }
        /// <summary>
        /// Free-text filter passed to both queries. Closing or opening the detail search does not
        /// clear it, so any text left here still filters the list.
        /// </summary>
        private string _txtMacAndNameSearch = "";
        public string TxtMacAndNameSearch
        {
            get
            {
                return _txtMacAndNameSearch;
            }
            set
            {
                _txtMacAndNameSearch = value;
                OnPropertyChanged("TxtMacAndNameSearch");
            }
        }
        /// <summary>
        /// Disabled while the detail search panel is shown and enabled again when it closes.
        /// </summary>
        private bool _enableMacAndNameSearch = true;
        public bool EnableMacAndNameSearch
        {
            get
            {
                return _enableMacAndNameSearch;
            }
            set
            {
                _enableMacAndNameSearch = value;
                OnPropertyChanged("EnableMacAndNameSearch");
            }
        }

        #endregion

        #region [ 입력박스 ]

        /// <summary>
        /// False while a row is loaded into the form by CmdDeviceChanged, so the MAC of an edited
        /// device cannot be typed over; PageClear turns it back on.
        /// </summary>
        private bool _enableDeviceMac = true;
        public bool EnableDeviceMac
        {
            get
            {
                return _enableDeviceMac;
            }
            set
            {
                _enableDeviceMac = value;
                OnPropertyChanged("EnableDeviceMac");
            }
        }
        /// <summary>
        /// Edit-form cascade switches. Building opens once a site is chosen and floor opens once a
        /// building is chosen; PageClear closes them again by user level.
        /// </summary>
        private bool _enableBuilding = false;
        public bool EnableBuilding
        {
            get
            {
                return _enableBuilding;
            }
            set
            {
                _enableBuilding = value;
                OnPropertyChanged("EnableBuilding");
            }
        }
        private bool _enableFloor = false;
        public bool EnableFloor
        {
            get
            {
                return _enableFloor;
            }
            set
            {
                _enableFloor = value;
                OnPropertyChanged("EnableFloor");
            }
        }
        /// <summary>
        /// Same cascade switches for the search drop-downs, driven by the Search handlers and
        /// SearchClear.
        /// </summary>
        private bool _enableBuildingSearch = false;
        public bool EnableBuildingSearch
        {
            get
            {
                return _enableBuildingSearch;
            }
            set
            {
                _enableBuildingSearch = value;
                OnPropertyChanged("EnableBuildingSearch");
            }
        }
        private bool _enableFloorSearch = false;
        public bool EnableFloorSearch
        {
            get
            {
                return _enableFloorSearch;
            }
            set
            {
                _enableFloorSearch = value;
                OnPropertyChanged("EnableFloorSearch");
            }
        }

        #endregion

        #region [ 디바이스 리스트 ]

        /// <summary>
        /// Bound list of the current page. SetDevices clears and refills this same instance instead
        /// of assigning a new one, so the setter's change notification is not raised on a reload.
        /// </summary>
        private ObservableCollection<SOLDERASensorDataObject> _devices = new();
        public ObservableCollection<SOLDERASensorDataObject> Devices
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
                    OnPropertyChanged("Devices");
                }
            }
        }

        #endregion

        #region [ 수정모드 정보/ DB 저장/신규user저장용]

        /// <summary>
        /// Rebuilt from the view's selected items on every save or delete; its count picks the
        /// single or bulk path.
        /// </summary>
        private ObservableCollection<SOLDERASensorDataObject> _selectedDevice_List;
        public ObservableCollection<SOLDERASensorDataObject> SelectedDevice_List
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
                    OnPropertyChanged("SelectedDevice_List");
                }
            }
        }
        /// <summary>
        /// Row being edited. Null means the next save inserts a new sensor; non-null means it
        /// updates. PageClear and deviceCreate set it back to null.
        /// </summary>
        private SOLDERASensorDataObject _selectedDevice;
        public SOLDERASensorDataObject SelectedDevice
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
                    OnPropertyChanged("SelectedDevice");
                }
            }
        }

        #endregion

        #region [ Dropdown 설정 ]

        private ObservableCollection<SiteDataObject> _siteCategories;    // 사용자의 site 정보
        public ObservableCollection<SiteDataObject> SiteCategories
        {
            get => _siteCategories;
            set
            {
                _siteCategories = value;
                OnPropertyChanged("SiteCategories");
            }
        }
        /// <summary>
        /// No equality guard: assigning any value, even the current one, runs CmdSiteChanged, which
        /// clears the chosen building and floor whenever the new value is not null.
        /// </summary>
        private SiteDataObject _selectedSite;
        public SiteDataObject SelectedSite
        {
            get => _selectedSite;
            set
            {
                _selectedSite = value;
                OnPropertyChanged("SelectedSite");
                CmdSiteChanged();
            }
        }
        /// <summary>
        /// Guarded by an equality check, so reassigning the same site does not reload. A change
        /// starts CmdSiteSearchChanged without awaiting it.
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
                    OnPropertyChanged("SelectedSiteSearch");
                    CmdSiteSearchChanged();
                }
            }
        }

        private ObservableCollection<BuildingDataObject> _buildingCategories;    // 사용자의 building 정보
        public ObservableCollection<BuildingDataObject> BuildingCategories
        {
            get => _buildingCategories;
            set
            {
                _buildingCategories = value;
                OnPropertyChanged("BuildingCategories");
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
                OnPropertyChanged("BuildingSearchCategories");
            }
        }
        /// <summary>
        /// Like SelectedSite, it has no equality guard and always runs CmdBuildingChanged, which
        /// resets the floor for any non-null building.
        /// </summary>
        private BuildingDataObject _selectedBuilding;
        public BuildingDataObject SelectedBuilding
        {
            get => _selectedBuilding;
            set
            {
                _selectedBuilding = value;
                OnPropertyChanged("SelectedBuilding");
                CmdBuildingChanged();
            }
        }
        /// <summary>
        /// A change starts CmdBuildingSearchChanged, which reloads floors and the device list.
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
                    OnPropertyChanged("SelectedBuildingSearch");
                    CmdBuildingSearchChanged();
                }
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
                OnPropertyChanged("FloorSearchCategories");
            }
        }
        /// <summary>
        /// Last step of the edit cascade; it starts no handler, and deviceSave reads its id as the
        /// floor to store.
        /// </summary>
        private FloorDataObject _selectedFloor;
        public FloorDataObject SelectedFloor
        {
            get => _selectedFloor;
            set
            {
                _selectedFloor = value;
                OnPropertyChanged("SelectedFloor");
            }
        }
        /// <summary>
        /// A non-null change resets paging and reloads the list through CmdFloorSearchChanged.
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
                    OnPropertyChanged("SelectedFloorSearch");
                    CmdFloorSearchChanged();
                }
            }
        }

        /// <summary>
        /// Replaced with a single-entry list on load and whenever the edit selection becomes null.
        /// </summary>
        private ObservableCollection<string> _deviceTypes;
        public ObservableCollection<string> DeviceTypes
        {
            get => _deviceTypes;
            set
            {
                _deviceTypes = value;
                OnPropertyChanged("DeviceTypes");
            }
        }

        #endregion

        #region [ 커맨드 ]

        public ICommand DeviceChangedCommand
        {
            get;
            set;
        }

        public ICommand DeviceTypeSearchChangedCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Commands are built in the constructor; the page-control, page-change and order commands
        /// take a parameter that is converted to an int.
        /// </summary>
        public ICommand SearchCommand { get; set; }

        public ICommand ShowDetailSearchCommand { get; set; }

        public ICommand SearchResetCommand { get; set; }

        public ICommand ListPageControlCommand { get; set; }

        public ICommand ListPageChangeCommand { get; set; }

        /// <summary>
        /// Sort column and direction shared by every column header. Any header click toggles the
        /// one direction, so direction carries over when the column changes.
        /// </summary>
        private string _listOrderColumn = "mac";
        private string _listOrderState = "DESC";

        public ICommand ListOrderChangeCommand
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// One query builder of each kind, created with the view model and reused for every call.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        private DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();

        /// <summary>
        /// View and parent view model passed in by the constructor; the main window view model
        /// supplies the logged-in user whose level and site gate most branches.
        /// </summary>
        private SettingMultiFire_Device_Sensor _multiFire_Device_Sensor;
        private SettingMultiFireViewModel_Device _multiFireViewModel_Device;
        private MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// One-based group of five page buttons: group g covers pages 5g-4 to 5g, so group 3 covers
        /// pages 11 to 15.
        /// </summary>
        int _pageBtnGroupCount = 1;
        /// <summary>
        /// When true, GetDevices recounts rows and SetDevices rebuilds LastPage and the buttons.
        /// Paging, sorting and updates set it false; only ListPaginationReset sets it true again,
        /// so it stays false across later loads until a reset.
        /// </summary>
        bool _totalRefresh = true;

        /// <summary>
        /// The view model is bound to the view it receives, and it does no loading until that view
        /// raises Loaded.
        /// </summary>
        public SettingMultiFireViewModel_Device_Sensor(SettingMultiFireViewModel_Device multiFireViewModel_Device, SettingMultiFire_Device_Sensor multiFire_Device_Sensor)
        {
            this._multiFireViewModel_Device = multiFireViewModel_Device;
            this._multiFire_Device_Sensor = multiFire_Device_Sensor;

            // The parent must already hold its main window view model, because every later level
            // check reads the user through this reference.
            this._mainWindowViewModel = multiFireViewModel_Device._mainWindowViewModel;

            DeviceChangedCommand = new RelayCommand(CmdDeviceChanged);
            DeviceTypeSearchChangedCommand = new RelayCommand(CmdDeviceTypeSearchChanged);
            SearchCommand = new RelayCommand(CmdSearch);
            ShowDetailSearchCommand = new RelayCommand(CmdShowDetailSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            // Loading is deferred to the view's Loaded event, and the handler runs each time that
            // event is raised.
            _multiFire_Device_Sensor.Loaded += _multiFire_Device_Sensor_Loaded;
        }

        /// <summary>
        /// Resets the form and the search, then loads sites. Only level 1 loads the list directly;
        /// for other levels GetSiteInfo presets SelectedSiteSearch, and that setter's handler
        /// resets paging and calls GetDevices.
        /// </summary>
        private async void _multiFire_Device_Sensor_Loaded(object sender, RoutedEventArgs e)
        {
            PageClear();
            SearchClear();

            // The edit form offers a single device type.
            DeviceTypes = new ObservableCollection<string>() { "ASN-400M" };

            // Level 1 has no preset site, so no search handler fires and the list must be fetched
            // here.
            if (_mainWindowViewModel.user.level == 1)
            {
                await GetSiteInfo();
                ListPaginationReset();
                await GetDevices();
            }
            else
            {
                // For any other level, the list loads through the search-site setter chain started
                // inside GetSiteInfo, which this await does not wait for.
                await GetSiteInfo();
            }
        }

        /// <summary>
        /// A non-null site clears building and floor, opens the building box and loads buildings
        /// for that site. For level 3 and above, GetBuildingInfo reselects the user's building, so
        /// the closing check finds it set and leaves the floor box as it is.
        /// </summary>
        private async void CmdSiteChanged()
        {
            if (SelectedSite != null)
            {
                // Clearing these setters first runs CmdBuildingChanged with null, which does
                // nothing, so stale building and floor choices cannot outlive the site change.
                SelectedBuilding = null;
                SelectedFloor = null;
                EnableBuilding = true;
                await GetBuildingInfo();
            }
            // Runs after the await as well, so it sees any building that GetBuildingInfo preset
            // during the load.
            if (SelectedBuilding == null)
            {
                EnableFloor = false;
            }
        }

        /// <summary>
        /// The floor choice is dropped and the floor box opened before the await, so the floor
        /// stays empty until the new floor list arrives.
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
        /// Search version of the site cascade: it clears the child filters, resets to page 1 with a
        /// recount, loads the buildings, and only then queries devices, so the count and list use
        /// the new site filter.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            if (SelectedSiteSearch != null)
            {
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;
                // Paging is reset before the queries so the next GetDevices recounts; without it
                // the old LastPage would remain.
                ListPaginationReset();
                await GetBuildingSearchInfo();
                await GetDevices();
            }
            // Closes the floor search box when no building is set, for example after SearchClear
            // sets the site to null.
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }

        /// <summary>
        /// Clears the floor filter, resets paging, loads the floors for the chosen building, then
        /// reloads the devices with the building filter.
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
        /// Reloads from page 1 with a recount whenever a non-null floor filter is chosen.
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
        /// Fired by the view's command, not by the property setter; it reloads from page 1 with the
        /// current type filter.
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
        /// Fills the site drop-down according to the user's level. Level 1 gets every site with
        /// nothing selected; any other level gets only its own site, selected in both the edit and
        /// the search box, which starts both cascades.
        /// </summary>
        private async Task GetSiteInfo()
        {
            // Starts from an empty collection so that the Add calls in the non-level-1 branches
            // have a list to add to.
            SiteCategories = new ObservableCollection<SiteDataObject>();

            if (_mainWindowViewModel.user.level == 1)
            {
                List<SiteDataObject> list = await selectQuery_Postgre.GetSiteDataListAsync();
                // Only id and name are copied into the new drop-down items.
                SiteCategories = new ObservableCollection<SiteDataObject>(
                    list.Select(x => new SiteDataObject(x.id)
                    {
                        name = x.name,
                    })
                    );
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                // Assigning SelectedSite and SelectedSiteSearch runs their handlers, so the
                // building lists load and the device list is fetched without any further call from
                // this method.
                this.SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });

                this.SelectedSite = this.SiteCategories[0];
                this.SelectedSiteSearch = this.SiteCategories[0];
            }
            else
            {
                this.SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });

                this.SelectedSite = this.SiteCategories[0];
                this.SelectedSiteSearch = this.SiteCategories[0];
            }
        }

        /// <summary>
        /// Levels 1 and 2 load every building of the chosen site; higher levels get only their own
        /// building, which is also selected, and that starts the floor load.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSite != null)
            {
                // Emptied before the await, so the drop-down holds no buildings of the previous
                // site while the query runs, and the level 3 branch has a list to add to.
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);

                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        buildingDataObjects.Select(x => new BuildingDataObject(x.id, x.site_id)
                        {
                            name = x.name
                        })
                        );
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> buildingDataObjects_Site = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);

                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        buildingDataObjects_Site.Select(x => new BuildingDataObject(x.id, x.site_id)
                        {
                            name = x.name
                        })
                        );
                }
                else
                {
                    // The building id and name come from the user record, not from a query.
                    this.BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });

                    this.SelectedBuilding = this.BuildingCategories[0];
                }
            }
        }

        /// <summary>
        /// Loads the floors of the selected building, keyed by building id and site id, copying the
        /// name and no fields into new items.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuilding != null)
            {
                List<FloorDataObject> floorDataObjects = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuilding.id, SelectedBuilding.site_id);

                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(
                    floorDataObjects.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id)
                    {
                        name = x.name,
                        no = x.no
                    })
                    );
            }
        }

        /// <summary>
        /// Mirror of GetBuildingInfo for the search drop-down; for level 3 and above, preselecting
        /// the user's building starts CmdBuildingSearchChanged and with it a device reload.
        /// </summary>
        private async Task GetBuildingSearchInfo()
        {
            if (SelectedSiteSearch != null)
            {
                BuildingSearchCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(
                        buildingDataObjects.Select(x => new BuildingDataObject(x.id, x.site_id)
                        {
                            name = x.name
                        })
                        );
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> buildingDataObjects_Site = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(
                        buildingDataObjects_Site.Select(x => new BuildingDataObject(x.id, x.site_id)
                        {
                            name = x.name
                        })
                        );
                }
                else
                {
                    // This assignment runs CmdBuildingSearchChanged, so floors and devices load as
                    // a side effect.
                    this.BuildingSearchCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });

                    this.SelectedBuildingSearch = this.BuildingSearchCategories[0];
                }
            }
        }

        private async Task GetFloorSearchInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                List<FloorDataObject> floorDataObjects = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);

                FloorSearchCategories = new ObservableCollection<FloorDataObject>();
                FloorSearchCategories = new ObservableCollection<FloorDataObject>(
                    floorDataObjects.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id)
                    {
                        name = x.name,
                        no = x.no
                    })
                    );
            }
        }

        #region [ 커맨드 실행 ]

        /// <summary>
        /// Clearing the form also nulls SelectedDevice, which makes the next deviceSave take the
        /// insert path.
        /// </summary>
        internal void deviceCreate()
        {
            PageClear();
        }

        /// <summary>
        /// Saves the form. It accepts at most one selected row, checks every required field, parses
        /// the MAC, asks for confirmation, then inserts when SelectedDevice is null or updates
        /// otherwise, and reloads the list on success.
        /// </summary>
        internal async void deviceSave(IEnumerable selectedItems)
        {
            // Only items that are SOLDERASensorDataObject instances are counted; any other
            // selected object is skipped.
            SelectedDevice_List = new ObservableCollection<SOLDERASensorDataObject>();

            foreach (var item in selectedItems)
            {
                if (item is SOLDERASensorDataObject selectedDevice)
                {
                    SelectedDevice_List.Add(selectedDevice);
                }
            }

            // Two or more selected rows stop the save before any field is checked.
            if (SelectedDevice_List.Count >= 2)
            {
                new MessageBoxWindow("에러", "2개 이상의 디바이스를 동시에 수정할 수 없습니다.", "").ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(TxtDeviceMac))
            {
                new MessageBoxWindow("에러", "MAC을 입력해주세요.", "").ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(TxtDeviceName))
            {
                new MessageBoxWindow("에러", "디바이스 이름을 입력해주세요.", "").ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(TxtDeviceType))
            {
                new MessageBoxWindow("에러", "디바이스 타입을 선택해주세요.", "").ShowDialog();
                return;
            }
            if (SelectedSite == null)
            {
                new MessageBoxWindow("에러", "사이트를 선택해주세요.", "").ShowDialog();
                return;
            }
            if (SelectedBuilding == null)
            {
                new MessageBoxWindow("에러", "시설을 선택해주세요.", "").ShowDialog();
                return;
            }
            if (SelectedFloor == null)
            {
                new MessageBoxWindow("에러", "층을 선택해주세요.", "").ShowDialog();
                return;
            }

            // Convert.ToUInt32 throws on non-digit text such as "12ab" and on values above
            // 4294967295, including negatives such as "-1"; both land in the catch.
            // Whitespace-only text was already rejected above.
            UInt32 deviceMac = 0;
            try
            {
                deviceMac = Convert.ToUInt32(TxtDeviceMac);
            }
            catch
            {
                new MessageBoxWindow("에러", "MAC은 숫자만 들어갈수 있습니다.", "").ShowDialog();
                return;
            }

            if (new MessageBoxYesNoWindow("", "해당 디바이스를 저장하시겠습니까?", "").ShowDialog() == true)
            {
                // The insert or update choice rests only on SelectedDevice, not on how many rows
                // were selected, so with no selection and no loaded row this always inserts.
                if (SelectedDevice == null) // 신규저장인 경우
                {
                    // A count above zero for this MAC text stops the insert before anything is
                    // written.
                    int result_duplicate = await selectQuery_Postgre.GetFireSensorDuplicateCountAsync(TxtDeviceMac);
                    if (result_duplicate > 0)
                    {
                        new MessageBoxWindow("에러", "중복된 MAC입니다", "다른 MAC으로 입력해주세요 ").ShowDialog();
                        return;
                    }

                    // The new record carries name, site id and floor id; the third constructor
                    // argument is an empty string.
                    SOLDERASensorDataObject solderaSensor = new SOLDERASensorDataObject(deviceMac, TxtDeviceType, "")
                    {
                        name = TxtDeviceName,
                        site_id = SelectedSite.id,
                        floor_id = SelectedFloor.id
                    };

                    int result = 0;
                    result = await insertQuery_Postgre.InsertFireSensorDataAsync(solderaSensor);

                    if (!InsertResult(result))
                        return;

                    // A new row changes the total, so paging is reset to page 1 with a recount
                    // before the reload below.
                    ListPaginationReset();

                    // MAC and name are cleared, while type, site, building and floor stay set for
                    // entering the next sensor.
                    TxtDeviceMac = "";
                    TxtDeviceName = "";
                }
                else // 수정인 경우
                {
                    // The update record carries MAC, type, name and floor id; unlike the insert
                    // record, no site id is set.
                    SOLDERASensorDataObject solderaSensor = new SOLDERASensorDataObject(deviceMac, TxtDeviceType, "")
                    {
                        name = TxtDeviceName,
                        floor_id = SelectedFloor.id
                    };

                    int result = 0;
                    result = await updateQuery_Postgre.UpdateFireSensorDataAsync(solderaSensor);

                    if (!UpdateResult(result))
                        return;

                    // An update leaves the row count unchanged, so the reload stays on the current
                    // page without recounting.
                    _totalRefresh = false;

                    // Clears the form and SelectedDevice, so the next save inserts unless another
                    // row is loaded.
                    PageClear();
                }

                // Reached by a successful insert or update; a failed write or a duplicate returns
                // earlier with no reload.
                await GetDevices();
            }
        }

        /// <summary>
        /// Deletes either the single loaded row or every selected row. SelectedDevice must be set
        /// in both cases, and after deleting the form is cleared and the list reloaded from page 1
        /// with a recount.
        /// </summary>
        internal async void deviceDelete(IEnumerable selectedItems)
        {
            SelectedDevice_List = new ObservableCollection<SOLDERASensorDataObject>();

            foreach (var item in selectedItems)
            {
                if (item is SOLDERASensorDataObject selectedDevice)
                {
                    SelectedDevice_List.Add(selectedDevice);
                }
            }

            // This check runs even for bulk deletes, so a row must be loaded into the form before
            // several rows can be removed.
            if (SelectedDevice == null)
            {
                new MessageBoxWindow("에러", "삭제할 디바이스를 선택해주세요.", "").ShowDialog();
                return;
            }

            // With one selected row it is SelectedDevice, not the list entry, that is deleted. If
            // SelectedDevice is set but no selected item is a sensor row, neither branch runs and
            // nothing is deleted.
            if (SelectedDevice_List.Count == 1)
            {
                if (new MessageBoxYesNoWindow("", SelectedDevice.name + "(" + SelectedDevice.mac + ")", "디바이스를 삭제하시겠습니까?").ShowDialog() == true)
                {
                    int result = 0;
                    // Passes the fixed value 1 and the current user's id along with the device; a
                    // result of zero or less counts as failure.
                    result = await deleteQuery_Postgre.DeleteFireSensorDataAsync(SelectedDevice, 1, this._mainWindowViewModel.user.id);

                    if (!DeleteResult(result))
                        return;

                    PageClear();
                    ListPaginationReset();
                    await GetDevices();
                }
            }
            else if (SelectedDevice_List.Count >= 2)
            {
                // The bulk branch asks once for all rows, using the count in the prompt.
                if (new MessageBoxYesNoWindow("", SelectedDevice_List.Count + "개 디바이스들을 삭제하시겠습니까?", "").ShowDialog() == true)
                {
                    // Devices are deleted one after another, each awaited; their results are not
                    // checked, so the completion notice below is shown regardless.
                    foreach (SOLDERASensorDataObject sensorData in SelectedDevice_List)
                    {
                        await deleteQuery_Postgre.DeleteFireSensorDataAsync(sensorData, 1, this._mainWindowViewModel.user.id);
                    }

                    new MessageBoxWindow("알림", "일괄 삭제를 완료하였습니다.", "").ShowDialog();
                    PageClear();
                    ListPaginationReset();
                    await GetDevices();
                }
            }
        }

        /// <summary>
        /// Loads the selected row into the edit form. Site, building and floor are matched by name,
        /// because the list rows carry only names, and each lookup waits for the drop-down below it
        /// to load first.
        /// </summary>
        private async void CmdDeviceChanged()
        {
            if (SelectedDevice != null)
            {
                // A MAC of 305 becomes the text "305", which deviceSave can parse back.
                TxtDeviceMac = SelectedDevice.mac.ToString();
                TxtDeviceName = SelectedDevice.name;
                TxtDeviceType = SelectedDevice.type;
                // The first site with a matching name is taken; no match yields null and leaves
                // the building box without options to match below.
                SelectedSite = SiteCategories.FirstOrDefault(x => x.name == SelectedDevice.site_name);
                await GetBuildingInfo();
                // The SelectedSite setter has already started a building load without awaiting it;
                // the awaited GetBuildingInfo above ensures BuildingCategories holds this site's
                // buildings before this lookup.
                SelectedBuilding = BuildingCategories.FirstOrDefault(x => x.name == SelectedDevice.building_name);
                await GetFloorInfo();
                // The floor lookup likewise follows an awaited GetFloorInfo, so FloorCategories
                // belongs to the building just chosen.
                SelectedFloor = FloorCategories.FirstOrDefault(x => x.name == SelectedDevice.floor_name);
                // Locks the MAC box while a row is loaded for editing.
                EnableDeviceMac = false;
            }
            else
            {
                // A null selection, for example after PageClear, resets the type list to its
                // single entry.
                DeviceTypes = new ObservableCollection<string>() { "ASN-400M" };
            }
        }

        /// <summary>
        /// A manual search always restarts at page 1 with a fresh count.
        /// </summary>
        private async void CmdSearch()
        {
            ListPaginationReset();
            await GetDevices();
        }

        /// <summary>
        /// The detail panel and the MAC and name box are always in opposite states.
        /// </summary>
        private void CmdShowDetailSearch()
        {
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
        /// Paging is reset before SearchClear runs, and the unfiltered list is reloaded afterwards.
        /// </summary>
        private async void CmdSearchReset()
        {
            ListPaginationReset();
            SearchClear();
            await GetDevices();
        }

        /// <summary>
        /// Handles First (1), Prev (2), Next (3) and Last (4); any other value returns with no
        /// reload. Each handled move sets _totalRefresh false, so the list reloads without a
        /// recount.
        /// </summary>
        private async void CmdListPageControl(string parameter)
        {
            // The parameter must be an integer string; Convert.ToInt32 throws on other text.
            int controlNo = Convert.ToInt32(parameter);
            // First: back to page 1 and group 1, with numbers 1 to 5 and button 1 checked; with
            // LastPage 3, getPageVisibility shows only three buttons.
            if (controlNo == 1)
            {
                if (CurrentPage == 1)
                {
                    return;
                }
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
            else if (controlNo == 2)
            {
                // Prev does nothing on page 1; otherwise it steps one page left and moves the
                // check one button left.
                if (CurrentPage == 1)
                {
                    return;
                }
                else
                {
                    // From button 1 the previous page sits in the previous group. Page 6 goes to
                    // 5, the group drops to 1, and the numbers become 1 to 5 with button 5
                    // checked.
                    if (IsCheckPageBtn1)
                    {
                        IsCheckPageBtn5 = true;
                        CurrentPage -= 1;
                        _pageBtnGroupCount--;
                        getPageVisibility();
                        NumPageBtn1 = CurrentPage - 4;
                        NumPageBtn2 = CurrentPage - 3;
                        NumPageBtn3 = CurrentPage - 2;
                        NumPageBtn4 = CurrentPage - 1;
                        NumPageBtn5 = CurrentPage;
                    }
                    else if (IsCheckPageBtn2)
                    {
                        // Inside a group only the check and CurrentPage move; the numbers on the
                        // buttons stay.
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
            else if (controlNo == 3)
            {
                // This guard stops Next at LastPage. When the list is empty, LastPage is 0 and
                // CurrentPage is 1, so the guard also triggers.
                if (CurrentPage >= LastPage)
                {
                    return;
                }
                else
                {
                    // Inside a group Next moves the check one button right; the button numbers
                    // stay.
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
                        // From button 5 the next page starts a new group. Page 5 goes to 6 and
                        // group 2; with LastPage 8, getPageVisibility shows 8 % 5 = 3 buttons
                        // numbered 6 to 8, and buttons 4 and 5 get 9 and 10 but stay collapsed.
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
            else if (controlNo == 4)
            {
                // Last does nothing when already on the last page or when there are no pages.
                if (CurrentPage >= LastPage)
                {
                    return;
                }

                // The group is LastPage divided by 5, rounded up: LastPage 12 gives group 3, and
                // LastPage 10 gives group 2.
                CurrentPage = LastPage;

                if (LastPage % 5 > 0)
                {
                    _pageBtnGroupCount = (LastPage / 5) + 1;
                }
                else
                {
                    _pageBtnGroupCount = LastPage / 5;
                }

                // With five or fewer pages, visibility is not recomputed; the button states left
                // by the last total refresh are used instead.
                if (LastPage > 5)
                {
                    getPageVisibility();
                }

                // The right-most visible button is checked and numbered CurrentPage, with the
                // others counting down. LastPage 12 leaves buttons 1 and 2 visible, so button 2 is
                // checked and the buttons read 11 and 12; LastPage 10 shows all five, numbered 6
                // to 10.
                if (VISI_PageBtn5 == Visibility.Visible)
                {
                    IsCheckPageBtn5 = true;
                    NumPageBtn1 = CurrentPage - 4;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn5 = CurrentPage;
                }
                else if (VISI_PageBtn4 == Visibility.Visible)
                {
                    IsCheckPageBtn4 = true;
                    NumPageBtn1 = CurrentPage - 3;
                    NumPageBtn2 = CurrentPage - 2;
                    NumPageBtn3 = CurrentPage - 1;
                    NumPageBtn4 = CurrentPage;
                }
                else if (VISI_PageBtn3 == Visibility.Visible)
                {
                    IsCheckPageBtn3 = true;
                    NumPageBtn1 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage;
                }
                else if (VISI_PageBtn2 == Visibility.Visible)
                {
                    IsCheckPageBtn2 = true;
                    NumPageBtn1 = CurrentPage - 1;
                    NumPageBtn2 = CurrentPage;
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
            // Reached only after a move; the early returns above skip the reload.
            _totalRefresh = false;
            await GetDevices();
        }

        /// <summary>
        /// Jumps straight to the clicked button's page number; clicking the current page does
        /// nothing. Check states and button numbers are left unchanged here.
        /// </summary>
        private async void CmdListPageChange(object parameter)
        {
            int pageNumber = Convert.ToInt32(parameter);
            if (pageNumber == CurrentPage)
            {
                return;
            }
            CurrentPage = Convert.ToInt32(parameter);
            _totalRefresh = false;
            await GetDevices();
        }

        /// <summary>
        /// Maps column numbers 1 to 8 to sort columns and flips the shared direction; any other
        /// number falls back to mac DESC. The page stays where it is and no recount is done.
        /// </summary>
        private async void CmdListOrderChange(string parameter)
        {
            int colNo = Convert.ToInt32(parameter);
            if (colNo == 1)
            {
                _listOrderColumn = "type";
                // Starting from DESC, clicking type gives type ASC, and clicking name next gives
                // name DESC, because the direction is shared.
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (colNo == 2)
            {
                _listOrderColumn = "mac";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (colNo == 3)
            {
                _listOrderColumn = "name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (colNo == 4)
            {
                _listOrderColumn = "site_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (colNo == 5)
            {
                _listOrderColumn = "building_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (colNo == 6)
            {
                _listOrderColumn = "floor_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (colNo == 7)
            {
                _listOrderColumn = "create_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (colNo == 8)
            {
                _listOrderColumn = "update_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else
            {
                // An unknown column number resets the sort to the same default the fields start
                // with.
                _listOrderColumn = "mac";
                _listOrderState = "DESC";
            }
            // Sorting leaves the row count unchanged, so only the current page is fetched again.
            _totalRefresh = false;
            await GetDevices();
        }

        #endregion

        /// <summary>
        /// Fetches the count when _totalRefresh is set and then one page of ten rows using the same
        /// filters, and hands the rows to SetDevices.
        /// </summary>
        internal async Task GetDevices()
        {
            // The count query takes the five filters but not the page or the sort order.
            if(_totalRefresh)
            {
                Total = await selectQuery_Postgre.GetMultiFireSensorCountAsync(TxtMacAndNameSearch, SelectedDeviceTypeSearch, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
            }
            
            List<SOLDERASensorDataObject> resultList = new List<SOLDERASensorDataObject>();
            // The final 10 is the page size; it must match the 10 that SetDevices uses for
            // LastPage and SequenceNum.
            resultList = await selectQuery_Postgre.GetMultiFireSensorDataListAsync(CurrentPage, _listOrderColumn, _listOrderState, TxtMacAndNameSearch, SelectedDeviceTypeSearch, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, 10);

            SetDevices(resultList);
        }

        /// <summary>
        /// Rebuilds the paging from Total when a recount was done, then copies the rows into
        /// Devices with a running sequence number.
        /// </summary>
        private void SetDevices(List<SOLDERASensorDataObject> sensorDataList)
        {
            // Reads the same flag GetDevices used, so paging is rebuilt only after a fresh count.
            if(_totalRefresh)
            {
                // Rounds up: Total 23 gives 2 full pages plus 1, that is 3 pages.
                if (Total % 10 > 0)
                {
                    LastPage = (Total / 10) + 1;
                }
                else
                {
                    LastPage = Total / 10;
                }

                getPageVisibility();

                // After a recount the view starts at button 1, matching CurrentPage 1 after
                // ListPaginationReset.
                IsCheckPageBtn1 = true;
            }

            // The collection is cleared and refilled in place, so an empty result leaves an empty
            // list.
            Devices.Clear();
            for (int i = 0; i < sensorDataList.Count; i++)
            {
                // New objects are built from each row, copying MAC, type, create date, name,
                // location names and update date. Row i on page p gets SequenceNum p*10 - 10 + i +
                // 1, so the first row of page 3 is 21.
                Devices.Add(new SOLDERASensorDataObject(sensorDataList[i].mac, sensorDataList[i].type, sensorDataList[i].create_date)
                {
                    SequenceNum = ((CurrentPage * 10) - 10) + i + 1,
                    name = sensorDataList[i].name,
                    site_name = sensorDataList[i].site_name,
                    building_name = sensorDataList[i].building_name,
                    floor_name = sensorDataList[i].floor_name,
                    update_date = sensorDataList[i].update_date,
                });
            }
        }

        /// <summary>
        /// Treats any result of zero or less as a failed insert; otherwise it shows a success
        /// notice. The returned flag tells deviceSave whether to carry on.
        /// </summary>
        private bool InsertResult(int result)
        {
            if (result <= 0)
            {
                new MessageBoxWindow("에러", "신규저장을 실패하였습니다.", "").ShowDialog();
                return false;
            }

            new MessageBoxWindow("알림", "신규저장을 완료하였습니다.", "").ShowDialog();
            return true;
        }

        /// <summary>
        /// Same rule as InsertResult for updates.
        /// </summary>
        private bool UpdateResult(int result)
        {
            if (result <= 0)
            {
                new MessageBoxWindow("에러", "저장을 실패하였습니다.", "").ShowDialog();
                return false;
            }

            new MessageBoxWindow("알림", "저장을 완료하였습니다.", "").ShowDialog();
            return true;
        }

        /// <summary>
        /// Same rule for a single delete; the bulk delete path does not call it.
        /// </summary>
        private bool DeleteResult(int result)
        {
            if (result <= 0)
            {
                new MessageBoxWindow("에러", "삭제를 실패하였습니다.", "").ShowDialog();
                return false;
            }

            new MessageBoxWindow("알림", "삭제를 완료하였습니다.", "").ShowDialog();
            return true;
        }

        /// <summary>
        /// Clears the edit form. The level decides how far up the cascade is reset: level 3 and
        /// below lose the floor, level 2 and below also the building, and level 1 also the site, so
        /// preset site and building choices of higher levels survive.
        /// </summary>
        private void PageClear()
        {
            // Levels above 3 keep even the floor selection.
            if (_mainWindowViewModel.user.level <= 3)
            {
                this.SelectedFloor = null;
            }

            if (_mainWindowViewModel.user.level <= 2)
            {
                this.EnableFloor = false;
                // Setting the building to null runs CmdBuildingChanged, which does nothing for
                // null.
                this.SelectedBuilding = null;
            }

            if (_mainWindowViewModel.user.level <= 1)
            {
                this.EnableBuilding = false;
                // Setting the site to null runs CmdSiteChanged, which skips the load and closes
                // the floor box.
                this.SelectedSite = null;
            }

            this.TxtDeviceMac = "";
            this.TxtDeviceName = "";
            this.TxtDeviceType = "";

            this.EnableDeviceMac = true;

            // Nulling the selection sends the next save down the insert path.
            this.SelectedDevice = null;
        }

        /// <summary>
        /// Search counterpart of PageClear with the same level thresholds. None of the search
        /// handlers it triggers reload the list, because each acts only on a non-null value;
        /// callers reload themselves.
        /// </summary>
        private void SearchClear()
        {
            if (_mainWindowViewModel.user.level <= 3)
            {
                this.SelectedFloorSearch = null;
            }

            if (_mainWindowViewModel.user.level <= 2)
            {
                this.EnableFloorSearch = false;
                this.SelectedBuildingSearch = null;
            }

            if (_mainWindowViewModel.user.level <= 1)
            {
                this.EnableBuildingSearch = false;
                this.SelectedSiteSearch = null;
            }

            this.TxtMacAndNameSearch = "";
            // The type filter gets a fixed non-empty label, which keeps
            // CmdDeviceTypeSearchChanged's null check passing.
            this.SelectedDeviceTypeSearch = "전체";
        }

        /// <summary>
        /// Returns paging to page 1, group 1 and button numbers 1 to 5, and forces the next
        /// GetDevices to recount. Callers run it before a reload whenever the filters or the row
        /// count may have changed.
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
        /// Called after a recount, by First, by Next at a group edge, by Prev at a group edge, and
        /// by Last for more than five pages. Apart from visibility, the partial branches also
        /// number the visible buttons from CurrentPage upward.
        /// </summary>
        public void getPageVisibility()
        {
            // Runs only when the current group of five reaches past LastPage, i.e. this is the
            // last, possibly partial group. LastPage % 5 gives the number of buttons to show. A
            // remainder of 0 falls to the else branch and shows all five, except LastPage 0, which
            // shows one. Example: LastPage 12, group 3 (pages 11 to 15) gives 12 % 5 = 2 buttons.
            if (LastPage < (_pageBtnGroupCount * 5))
            {
                if (LastPage % 5 == 1 || LastPage == 0)
                {
                    // CurrentPage is used as the first number. In a partial last group, First and
                    // Next have CurrentPage on the group's first page, and Last overwrites these
                    // numbers right after this call.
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
                // A full group shows all five buttons and leaves their numbers to the caller.
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }
        }
    }
}
