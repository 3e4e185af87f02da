/*
 * Backs a settings page that lists gateway devices ten per page, filters them by text, type and a
 * site/building/floor cascade, and inserts, updates and deletes them through the Postgre query
 * objects. There are two parallel cascades. The form's Selected* properties feed deviceSave, and
 * the *Search properties feed GetDevices; each selection setter calls a handler that loads the
 * next level's list. The logged-in user's level decides whether locations are chosen freely or
 * fixed to the user's own site or building. Filter changes call ListPaginationReset before
 * GetDevices so the count is redone, while paging and sorting clear _totalRefresh to skip it.
 */
using System.Collections;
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
    /// <summary>
    /// SettingHybridFire_Device_Gateway.xaml에 대한 상호 작용 논리
    /// </summary>
    class SettingHybridFireViewModel_Device_Gateway : NotifyPropertyChanged
    {
        //ListPageControl, ListPageChange
        private Visibility _visi_PageBtn1;
        private Visibility _visi_PageBtn2;
        private Visibility _visi_PageBtn3;
        private Visibility _visi_PageBtn4;
        private Visibility _visi_PageBtn5;
        /// <summary>
        /// Numbers shown on the five page buttons. They start at 1 to 5 and are rewritten by paging
        /// and by getPageVisibility, so a hidden button can still hold a number past LastPage.
        /// </summary>
        private int _numPageBtn1 = 1;
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;
        /// <summary>
        /// Check state of the five page buttons. CmdListPageControl reads them in order 1 to 5 and
        /// acts on the first true one to decide whether a step stays inside the current block or
        /// crosses into the next one.
        /// </summary>
        private bool _isCheckPageBtn1;
        private bool _isCheckPageBtn2;
        private bool _isCheckPageBtn3;
        private bool _isCheckPageBtn4;
        private bool _isCheckPageBtn5;
        /// <summary>
        /// One-based page sent to the list query. SetDevices also uses it to number the rows.
        /// </summary>
        private int _currentPage = 1;
        private int _total;
        /// <summary>
        /// Ceiling of Total / 10, recomputed in SetDevices only when _totalRefresh is true; it is 0
        /// when the filter matches no rows.
        /// </summary>
        private int _lastPage;
        private string _txtDeviceMac = "";
        private string _txtDeviceName = "";
        private string _txtDeviceType = "";
        /// <summary>
        /// Toggled together with _enableMacAndNameSearch by CmdShowDetailSearch: one is true
        /// whenever the other is false.
        /// </summary>
        private bool _showDetailSearch;
        private string _selectedDeviceTypeSearch = "";
        private string _txtMacAndNameSearch = "";
        private bool _enableMacAndNameSearch = true;
        /// <summary>
        /// Turned off when an existing device is loaded into the form, so the MAC used to build the
        /// update object stays the selected device's. PageClear turns it back on.
        /// </summary>
        private bool _enableDeviceMac = true;
        /// <summary>
        /// The building and floor boxes of the form and the search start disabled. The site and
        /// building handlers enable them only once a parent has been chosen.
        /// </summary>
        private bool _enableBuilding;
        private bool _enableFloor;
        private bool _enableBuildingSearch;
        private bool _enableFloorSearch;
        //Gateway 
        private ObservableCollection<SOLDERAGatewayDataObject> _devices = new ObservableCollection<SOLDERAGatewayDataObject>();
        /// <summary>
        /// Rebuilt from the view's selected items at the start of every save or delete. Its count
        /// decides between refusing, single and bulk handling.
        /// </summary>
        private ObservableCollection<SOLDERAGatewayDataObject> _selectedDevice_List;
        private SOLDERAGatewayDataObject _selectedDevice;
        //Site / Building / Floor Combobox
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
        //DeviceType Combobox
        private ObservableCollection<string> _deviceTypes;
        //Query 생성
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        private DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();
        //ListPagination
        private int _pageBtnGroupCount = 1;
        /// <summary>
        /// When true, GetDevices re-queries the count, and SetDevices recomputes LastPage and
        /// button visibility and checks button 1. Only ListPaginationReset sets it to true. Paging,
        /// sorting and edit refreshes set it to false so the page buttons keep their state.
        /// </summary>
        private bool _totalRefresh = true;
        /// <summary>
        /// Sort column and direction passed to the list query. They default to mac DESC and are
        /// changed only by CmdListOrderChange.
        /// </summary>
        private string _listOrderColumn = "mac";
        private string _listOrderState = "DESC";
        //OtherView
        private SettingHybridFire_Device_Gateway _hybridFire_Device_Gateway;
        /// <summary>
        /// Source of the user whose level, site and building decide which locations the cascades
        /// offer and what PageClear and SearchClear reset.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        private SettingHybridFireViewModel_Device _hybridFireViewModel_Device;
        #region #01_속성
        //ListPageControl, ListPageChange
        public Visibility VISI_PageBtn1
        {
            get { return _visi_PageBtn1; }
            set { _visi_PageBtn1 = value; OnPropertyChanged(nameof(VISI_PageBtn1)); }
        }
        public Visibility VISI_PageBtn2
        {
            get { return _visi_PageBtn2; }
            set { _visi_PageBtn2 = value; OnPropertyChanged(nameof(VISI_PageBtn2)); }
        }
        public Visibility VISI_PageBtn3
        {
            get { return _visi_PageBtn3; }
            set { _visi_PageBtn3 = value; OnPropertyChanged(nameof(VISI_PageBtn3)); }
        }
        public Visibility VISI_PageBtn4
        {
            get { return _visi_PageBtn4; }
            set { _visi_PageBtn4 = value; OnPropertyChanged(nameof(VISI_PageBtn4)); }
        }
        public Visibility VISI_PageBtn5
        {
            get { return _visi_PageBtn5; }
            set { _visi_PageBtn5 = value; OnPropertyChanged(nameof(VISI_PageBtn5)); }
        }
        public bool IsCheckPageBtn1
        {
            get { return _isCheckPageBtn1; }
            set { _isCheckPageBtn1 = value; OnPropertyChanged(nameof(IsCheckPageBtn1)); }
        }
        public bool IsCheckPageBtn2
        {
            get { return _isCheckPageBtn2; }
            set { _isCheckPageBtn2 = value; OnPropertyChanged(nameof(IsCheckPageBtn2)); }
        }
        public bool IsCheckPageBtn3
        {
            get { return _isCheckPageBtn3; }
            set { _isCheckPageBtn3 = value; OnPropertyChanged(nameof(IsCheckPageBtn3)); }
        }
        public bool IsCheckPageBtn4
        {
            get { return _isCheckPageBtn4; }
            set { _isCheckPageBtn4 = value; OnPropertyChanged(nameof(IsCheckPageBtn4)); }
        }
        public bool IsCheckPageBtn5
        {
            get { return _isCheckPageBtn5; }
            set { _isCheckPageBtn5 = value; OnPropertyChanged(nameof(IsCheckPageBtn5)); }
        }
        public int NumPageBtn1
        {
            get { return _numPageBtn1; }
            set { _numPageBtn1 = value; OnPropertyChanged(nameof(NumPageBtn1)); }
        }
        public int NumPageBtn2
        {
            get { return _numPageBtn2; }
            set { _numPageBtn2 = value; OnPropertyChanged(nameof(NumPageBtn2)); }
        }
        public int NumPageBtn3
        {
            get { return _numPageBtn3; }
            set { _numPageBtn3 = value; OnPropertyChanged(nameof(NumPageBtn3)); }
        }
        public int NumPageBtn4
        {
            get { return _numPageBtn4; }
            set { _numPageBtn4 = value; OnPropertyChanged(nameof(NumPageBtn4)); }
        }
        public int NumPageBtn5
        {
            get { return _numPageBtn5; }
            set { _numPageBtn5 = value; OnPropertyChanged(nameof(NumPageBtn5)); }
        }
        public int Total
        {
            get { return _total; }
            set { _total = value; OnPropertyChanged(nameof(Total)); }
        }
        public int CurrentPage
        {
            get { return _currentPage; }
            set { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); }
        }
        public int LastPage
        {
            get { return _lastPage; }
            set { _lastPage = value; OnPropertyChanged(nameof(LastPage)); }
        }
        /// <summary>
        /// Form MAC text. deviceSave checks that it is present, then parses it as a 32-bit unsigned
        /// number.
        /// </summary>
        public string TxtDeviceMac
        {
            get { return _txtDeviceMac; }
            set { _txtDeviceMac = value; OnPropertyChanged(nameof(TxtDeviceMac)); }
        }

        public string TxtDeviceName
        {
            get { return _txtDeviceName; }
            set { _txtDeviceName = value; OnPropertyChanged(nameof(TxtDeviceName)); }
        }
        public string TxtDeviceType
        {
            get { return _txtDeviceType; }
            set { _txtDeviceType = value; OnPropertyChanged(nameof(TxtDeviceType)); }
        }
        public bool ShowDetailSearch
        {
            get { return _showDetailSearch; }
            set { _showDetailSearch = value; OnPropertyChanged(nameof(ShowDetailSearch)); }
        }
        /// <summary>
        /// Set from the view. The handler that refetches runs through
        /// DeviceTypeSearchChangedCommand, not through this setter.
        /// </summary>
        public string SelectedDeviceTypeSearch
        {
            get { return _selectedDeviceTypeSearch; }
            set { _selectedDeviceTypeSearch = value; OnPropertyChanged(nameof(SelectedDeviceTypeSearch)); }
        }
        /// <summary>
        /// Text filter passed to both the count query and the list query. Changing it fetches
        /// nothing by itself; SearchCommand applies it.
        /// </summary>
        public string TxtMacAndNameSearch
        {
            get { return _txtMacAndNameSearch; }
            set { _txtMacAndNameSearch = value; OnPropertyChanged(nameof(TxtMacAndNameSearch)); }
        }
        public bool EnableMacAndNameSearch
        {
            get { return _enableMacAndNameSearch; }
            set { _enableMacAndNameSearch = value; OnPropertyChanged(nameof(EnableMacAndNameSearch)); }
        }
        public bool EnableDeviceMac
        {
            get { return _enableDeviceMac; }
            set { _enableDeviceMac = value; OnPropertyChanged(nameof(EnableDeviceMac)); }
        }
        public bool EnableBuilding
        {
            get { return _enableBuilding; }
            set { _enableBuilding = value; OnPropertyChanged(nameof(EnableBuilding)); }
        }
        public bool EnableFloor
        {
            get { return _enableFloor; }
            set { _enableFloor = value; OnPropertyChanged(nameof(EnableFloor)); }
        }
        public bool EnableBuildingSearch
        {
            get { return _enableBuildingSearch; }
            set { _enableBuildingSearch = value; OnPropertyChanged(nameof(EnableBuildingSearch)); }
        }
        public bool EnableFloorSearch
        {
            get { return _enableFloorSearch; }
            set { _enableFloorSearch = value; OnPropertyChanged(nameof(EnableFloorSearch)); }
        }
        /// <summary>
        /// GetDevices refills this same instance with Clear and Add, so list refreshes never go
        /// through this setter.
        /// </summary>
        public ObservableCollection<SOLDERAGatewayDataObject> Devices
        {
            get { return _devices; }
            set
            {
                if (_devices != value)
                {
                    _devices = value;
                    OnPropertyChanged(nameof(Devices));
                }
            }
        }
        //ListSelect from ListView SelectedItems
        public ObservableCollection<SOLDERAGatewayDataObject> SelectedDevice_List
        {
            get { return _selectedDevice_List; }
            set
            {
                if (_selectedDevice_List != value)
                {
                    _selectedDevice_List = value;
                    OnPropertyChanged(nameof(SelectedDevice_List));
                }
            }
        }
        //ListSelect from ListView SelectedItem
        public SOLDERAGatewayDataObject SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    OnPropertyChanged(nameof(SelectedDevice));
                }
            }
        }
        //Site
        public ObservableCollection<SiteDataObject> SiteCategories
        {
            get { return _siteCategories; }
            set { _siteCategories = value; OnPropertyChanged(nameof(SiteCategories)); }
        }
        /// <summary>
        /// Runs CmdSiteChanged on every set, even for the same value or null. That is how setting
        /// null from PageClear disables the floor box. The search setters below react only to a
        /// changed value.
        /// </summary>
        public SiteDataObject SelectedSite
        {
            get { return _selectedSite; }
            set { _selectedSite = value; OnPropertyChanged(nameof(SelectedSite)); CmdSiteChanged(); }
        }
        public SiteDataObject SelectedSiteSearch
        {
            get { return _selectedSiteSearch; }
            set
            {
                // The inequality check keeps a reassignment of the same site from reloading
                // buildings and refetching the list.
                if (_selectedSiteSearch != value)
                {
                    _selectedSiteSearch = value; OnPropertyChanged(nameof(SelectedSiteSearch));
                    CmdSiteSearchChanged();
                }
            }
        }
        //Building
        public ObservableCollection<BuildingDataObject> BuildingCategories
        {
            get { return _buildingCategories; }
            set { _buildingCategories = value; OnPropertyChanged(nameof(BuildingCategories)); }
        }
        public ObservableCollection<BuildingDataObject> BuildingSearchCategories
        {
            get { return _buildingSearchCategories; }
            set { _buildingSearchCategories = value; OnPropertyChanged(nameof(BuildingSearchCategories)); }
        }
        /// <summary>
        /// Runs CmdBuildingChanged on every set. On null that handler does nothing, so clearing the
        /// building leaves the floor list as it was.
        /// </summary>
        public BuildingDataObject SelectedBuilding
        {
            get { return _selectedBuilding; }
            set { _selectedBuilding = value; OnPropertyChanged(nameof(SelectedBuilding)); CmdBuildingChanged(); }
        }
        public BuildingDataObject SelectedBuildingSearch
        {
            get { return _selectedBuildingSearch; }
            set
            {
                if (_selectedBuildingSearch != value)
                {
                    _selectedBuildingSearch = value; OnPropertyChanged(nameof(SelectedBuildingSearch));
                    CmdBuildingSearchChanged();
                }
            }
        }
        //Floor
        public ObservableCollection<FloorDataObject> FloorCategories
        {
            get { return _floorCategories; }
            set { _floorCategories = value; OnPropertyChanged(nameof(FloorCategories)); }
        }
        public ObservableCollection<FloorDataObject> FloorSearchCategories
        {
            get { return _floorSearchCategories; }
            set { _floorSearchCategories = value; OnPropertyChanged(nameof(FloorSearchCategories)); }
        }
        /// <summary>
        /// Floors are the last level of the form cascade, so this setter triggers nothing.
        /// </summary>
        public FloorDataObject SelectedFloor
        {
            get { return _selectedFloor; }
            set { _selectedFloor = value; OnPropertyChanged(nameof(SelectedFloor)); }
        }
        public FloorDataObject SelectedFloorSearch
        {
            get { return _selectedFloorSearch; }
            set
            {
                // Choosing a floor filter resets paging and refetches through
                // CmdFloorSearchChanged. Clearing it to null fetches nothing.
                if (_selectedFloorSearch != value)
                {
                    _selectedFloorSearch = value; OnPropertyChanged(nameof(SelectedFloorSearch));
                    CmdFloorSearchChanged();
                }
            }
        }
        //DeviceType
        public ObservableCollection<string> DeviceTypes
        {
            get { return _deviceTypes; }
            set
            {
                _deviceTypes = value;
                OnPropertyChanged(nameof(DeviceTypes));
            }
        }
        #endregion

        #region #02_명령
        public ICommand DeviceChangedCommand { get; set; }
        public ICommand DeviceTypeSearchChangedCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ShowDetailSearchCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }
        public ICommand ListPageControlCommand { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }
        #endregion

        /// <summary>
        /// Takes the parent device view model only to reach its main window view model. It wires
        /// the eight commands and defers all loading to the view's Loaded event, so data is read
        /// when the view is loaded rather than on construction.
        /// </summary>
        public SettingHybridFireViewModel_Device_Gateway(SettingHybridFireViewModel_Device hybridFireViewModel_Device, SettingHybridFire_Device_Gateway hybridFire_Device_Gateway)
        {
            //SettingView
            _hybridFireViewModel_Device = hybridFireViewModel_Device;
            _hybridFire_Device_Gateway = hybridFire_Device_Gateway;
            _mainWindowViewModel = hybridFireViewModel_Device._mainWindowViewModel;
            //Binding
            DeviceChangedCommand = new RelayCommand(CmdDeviceChanged);
            DeviceTypeSearchChangedCommand = new RelayCommand(CmdDeviceTypeSearchChanged);
            SearchCommand = new RelayCommand(CmdSearch);
            ShowDetailSearchCommand = new RelayCommand(CmdShowDetailSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            // ListPageControlCommand and ListOrderChangeCommand get a numeric code as a string
            // from the view. ListPageChangeCommand gets the clicked button's page number as an
            // object.
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            _hybridFire_Device_Gateway.Loaded += _hybridFire_Device_Gateway_Loaded;
        }
        #region #03_화면로드
        /// <summary>
        /// Clears the form and search state first, then fills the type list and the sites. Clearing
        /// before the site load matters because, for levels other than 1, GetSiteInfo immediately
        /// selects the user's site and starts the cascade.
        /// </summary>
        private async void _hybridFire_Device_Gateway_Loaded(object sender, RoutedEventArgs e)
        {
            //Site / Device / Floor
            PageClear();
            //Search Site / Device / Floor
            SearchClear();

            // Fixed type choices for the form's type box. CmdDeviceChanged assigns the same list
            // again when the selection is cleared.
            DeviceTypes = new ObservableCollection<string> { "MGW-100", "AGW-447" };

            if (_mainWindowViewModel.user.level == 1)
            {
                // Level-1 users get every site with none selected, so no search handler fires and
                // the first page has to be fetched here, after a paging reset.
                await GetSiteInfo();
                //Page
                ListPaginationReset();
                await GetDevices();
            }
            else
            {
                // For other levels, GetSiteInfo sets SelectedSiteSearch, whose handler resets
                // paging and fetches the list. No direct fetch is needed here.
                await GetSiteInfo();
            }
        }
        #endregion
        //Page -Site-Building-Floor
        #region #04_ComboBox 선택
        //Page/Search SelectedItem 변경시
        private async void CmdSiteChanged()
        {
            //Category 변수 초기화
            if (SelectedSite != null)
            {
                // A new site invalidates the building and floor choices. They are cleared before
                // the await so the form never holds a building of another site while buildings
                // reload.
                SelectedBuilding = null;
                SelectedFloor = null;
                EnableBuilding = true;
                await GetBuildingInfo();
            }
            // Runs after the building load and also when the site was set to null. With no
            // building chosen the floor box is disabled. For levels above 2, GetBuildingInfo has
            // already selected the user's building, so the box is left alone.
            if (SelectedBuilding == null)
            {
                EnableFloor = false;
            }
        }
        /// <summary>
        /// Clears the floor choice, enables the floor box and loads the floors of the new building.
        /// A null building does nothing.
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
        /// Search counterpart of CmdSiteChanged that also refetches. It clears the child filters,
        /// resets paging so the new filter is recounted, loads buildings and fetches devices. For
        /// levels above 2, GetBuildingSearchInfo selects the user's building, and that setter's
        /// handler resets and fetches again.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            //Category 변수 초기화
            if (SelectedSiteSearch != null)
            {
                // These null assignments go through setters with an inequality check, and the
                // building and floor handlers ignore null, so they trigger no extra fetch.
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;
                //Page 초기화
                ListPaginationReset();
                //Device get
                await GetBuildingSearchInfo();
                await GetDevices();
            }
            //Building이 SelectedItem이 되기전까지 floor Disable
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }
        /// <summary>
        /// Clears the floor filter, enables the floor box, resets paging, loads the floors of the
        /// chosen building and fetches the filtered list.
        /// </summary>
        private async void CmdBuildingSearchChanged()
        {
            if (SelectedBuildingSearch != null)
            {
                SelectedFloorSearch = null;
                EnableFloorSearch = true;
                //Page 초기화
                ListPaginationReset();
                //Device get
                await GetFloorSearchInfo();
                await GetDevices();
            }
        }
        /// <summary>
        /// A floor filter change only resets paging and refetches. A null value, as set by
        /// clearing, fetches nothing, so clearing code does its own fetch.
        /// </summary>
        private async void CmdFloorSearchChanged()
        {
            if (SelectedFloorSearch != null)
            {
                //Page 초기화
                ListPaginationReset();
                //Device get
                await GetDevices();
            }
        }
        /// <summary>
        /// The type string, including the default label set by SearchClear, goes unchanged to the
        /// count and list queries.
        /// </summary>
        private async void CmdDeviceTypeSearchChanged()
        {
            if (SelectedDeviceTypeSearch != null)
            {
                //Page 초기화
                ListPaginationReset();
                //Device get
                await GetDevices();
            }
        }
        #endregion
        #region #06_Get Device
        //Site
        private async Task GetSiteInfo()
        {
            // The list starts empty so the combo box has a collection at every level. Level 1
            // loads every site and selects none. Any other level gets only the user's own site,
            // which is selected for both form and search, firing CmdSiteChanged and
            // CmdSiteSearchChanged. The level-2 branch and the final branch do the same.
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if (_mainWindowViewModel.user.level == 1)
            {
                var sites = await selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(sites.Select(x => new SiteDataObject(x.id)
                {
                    name = x.name
                }));
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site)
                {
                    name = _mainWindowViewModel.user.site_name
                });
                SelectedSite = SiteCategories[0];
                SelectedSiteSearch = SiteCategories[0];
            }
            //Super Site 혹은 Site level이 아닌 경우
            else
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site)
                {
                    name = _mainWindowViewModel.user.site_name
                });
                SelectedSite = SiteCategories[0];
                SelectedSiteSearch = SiteCategories[0];
            }
        }
        //Building
        //Page
        private async Task GetBuildingInfo()
        {
            // Without a selected site nothing changes and the old list stays. Levels 1 and 2 load
            // every building of the selected site. Higher levels see only their own building,
            // which is selected at once so CmdBuildingChanged loads its floors.
            if (SelectedSite != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingDataObjects.Select(x => new BuildingDataObject(x.id, x.site_id)
                    {
                        name = x.name
                    }));
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingDataObjects.Select(x => new BuildingDataObject(x.id, x.site_id)
                    {
                        name = x.name
                    }));
                }//Super Building
                else
                {
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site)
                    {
                        name = _mainWindowViewModel.user.building_name
                    });
                    SelectedBuilding = BuildingCategories[0];
                }
            }
        }
        //Floor
        //Page
        private async Task GetFloorInfo()
        {
            if (SelectedBuilding != null)
            {
                // Loads the floors by building and site id, copying each with its name and number.
                // FloorCategories gets a new collection instead of being cleared, so the setter
                // notifies the combo box.
                List<FloorDataObject> floorDataObjects = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuilding.id, SelectedBuilding.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(floorDataObjects.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id)
                {
                    name = x.name,
                    no = x.no
                }));
            }
        }
        //Search
        private async Task GetBuildingSearchInfo()
        {
            // Same rules as GetBuildingInfo, applied to the search cascade. For levels above 2,
            // selecting the user's building fires CmdBuildingSearchChanged, which loads floors and
            // fetches.
            if (SelectedSiteSearch != null)
            {
                BuildingSearchCategories = new ObservableCollection<BuildingDataObject>();
                //Site super
                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(buildingDataObjects.Select(x => new BuildingDataObject(x.id, x.site_id)
                    {
                        name = x.name
                    }));
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(buildingDataObjects.Select(x => new BuildingDataObject(x.id, x.site_id)
                    {
                        name = x.name
                    }));
                }//super Building
                else
                {
                    BuildingSearchCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site)
                    {
                        name = _mainWindowViewModel.user.building_name
                    });
                    SelectedBuildingSearch = BuildingSearchCategories[0];
                }
            }
        }
        private async Task GetFloorSearchInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                // Loads the floors of the building filter into the search floor box, copying name
                // and number. Without a building filter nothing changes.
                List<FloorDataObject> floorDataObjects = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorSearchCategories = new ObservableCollection<FloorDataObject>();
                FloorSearchCategories = new ObservableCollection<FloorDataObject>(floorDataObjects.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id)
                {
                    name = x.name,
                    no = x.no
                }));
            }
        }
        #endregion
        #region #05_저장/신규/삭제
        /// <summary>
        /// Empties the form and clears SelectedDevice, so the next deviceSave takes the insert
        /// branch.
        /// </summary>
        internal void deviceCreate()
        {

            PageClear();

        }
        /// <summary>
        /// Validates the form, asks for confirmation, then inserts when no device is selected or
        /// updates the selected one. The view's selected items are copied first so that a
        /// multi-selection can be refused. With one row or none selected, SelectedDevice alone
        /// picks insert or update.
        /// </summary>
        internal async void deviceSave(IEnumerable selectedItems)
        {
            SelectedDevice_List = new ObservableCollection<SOLDERAGatewayDataObject>();
            foreach (var selectedItem in selectedItems)
            {
                if (selectedItem is SOLDERAGatewayDataObject device)
                {
                    SelectedDevice_List.Add(device);
                }
            }

            // Two or more highlighted rows are refused before any field is checked.
            if (SelectedDevice_List.Count >= 2)
            {
                MessageBoxWindow msgBoxWindows_1 = new MessageBoxWindow("에러", "2개 이상의 디바이스를 동시에 수정할 수 없습니다.", "");
                msgBoxWindows_1.ShowDialog();
                return;
            }

            // The checks stop at the first missing value, in this order: MAC, name, type, site,
            // building, floor. A building is required even though the saved object only gets the
            // site and floor ids.
            if (string.IsNullOrWhiteSpace(TxtDeviceMac))
            {
                MessageBoxWindow msgBoxWindows = new MessageBoxWindow("에러", "MAC을 입력해주세요.", "");
                msgBoxWindows.ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(TxtDeviceName))
            {
                MessageBoxWindow msgBoxWindows = new MessageBoxWindow("에러", "디바이스 이름을 입력해주세요.", "");
                msgBoxWindows.ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(TxtDeviceType))
            {
                MessageBoxWindow msgBoxWindows = new MessageBoxWindow("에러", "디바이스 타입을 선택해주세요.", "");
                msgBoxWindows.ShowDialog();
                return;
            }
            if (SelectedSite == null)
            {
                MessageBoxWindow msgBoxWindows = new MessageBoxWindow("에러", "사이트를 선택해주세요.", "");
                msgBoxWindows.ShowDialog();
                return;
            }
            if (SelectedBuilding == null)
            {
                MessageBoxWindow msgBoxWindows = new MessageBoxWindow("에러", "시설을 선택해주세요.", "");
                msgBoxWindows.ShowDialog();
                return;
            }
            if (SelectedFloor == null)
            {
                MessageBoxWindow msgBoxWindows = new MessageBoxWindow("에러", "층을 선택해주세요.", "");
                msgBoxWindows.ShowDialog();
                return;
            }
            uint deviceMac;
            try
            {
                // Convert.ToUInt32 throws on text that is not a whole number or is outside 0 to
                // 4294967295, e.g. "12a", "-1" or "4294967296". Every such failure ends in the
                // numeric-only message.
                deviceMac = Convert.ToUInt32(TxtDeviceMac);
            }
            catch
            {
                MessageBoxWindow msgBoxWindows = new MessageBoxWindow("에러", "MAC은 숫자만 들어갈수 있습니다.", "");
                msgBoxWindows.ShowDialog();
                return;
            }
            if (new MessageBoxYesNoWindow("", "해당 디바이스를 저장하시겠습니까?", "").ShowDialog() == true)
            {
                //디바이스 신규생성
                if (SelectedDevice == null)
                {
                    //Mac 중복여부
                    if (await selectQuery_Postgre.GetFireGatewayDuplicateCountAsync(TxtDeviceMac) > 0)
                    {
                        new MessageBoxWindow("에러", "중복된 MAC입니다", "다른 MAC으로 입력해주세요 ").ShowDialog();
                        return;
                    }
                    // The duplicate check above counts existing gateways by the raw MAC text
                    // before anything is written. A new gateway carries the parsed MAC, the chosen
                    // type, name, site id and floor id.
                    SOLDERAGatewayDataObject gateway = new SOLDERAGatewayDataObject(deviceMac, TxtDeviceType, "")
                    {
                        name = TxtDeviceName,
                        site_id = SelectedSite.id,
                        floor_id = SelectedFloor.id,
                    };
                    // InsertResult shows the outcome and returns false for a result of 0 or less.
                    // The save then stops with the form and list unchanged.
                    int result = await insertQuery_Postgre.InsertFireGatewayDataAsync(gateway);
                    if (!InsertResult(result))
                    {
                        return;
                    }
                    //Page 초기화
                    ListPaginationReset();
                    // After an insert, paging has been reset so the new row is counted. Only MAC
                    // and name are cleared, leaving type and location set for the next gateway.
                    TxtDeviceMac = "";
                    TxtDeviceName = "";
                }
                //디바이스 수정
                else
                {
                    //Gateway Mod
                    SOLDERAGatewayDataObject gateway = new SOLDERAGatewayDataObject(deviceMac, TxtDeviceType, "")
                    {
                        name = TxtDeviceName,
                        floor_id = SelectedFloor.id,
                    };

                    // The update object has no site id, only the floor id. Its MAC comes from the
                    // form, which CmdDeviceChanged filled from the selected device before locking
                    // the box.
                    int result_G = await updateQuery_Postgre.UpdateFireGatewayDataAsync(gateway);
                    if (!UpdateResult(result_G))
                    {
                        return;
                    }
                    //새로고침 안되게
                    _totalRefresh = false;
                    // _totalRefresh false makes the following fetch stay on the current page
                    // without recounting or touching the page buttons. PageClear then drops the
                    // selection, so the next save inserts.
                    PageClear();
                }
                // Both branches reach this fetch. After an insert it runs with _totalRefresh true
                // and returns page 1 with a new count.
                await GetDevices();
            }
        }
        /// <summary>
        /// Deletes the selected gateway, or every highlighted gateway when several are selected,
        /// after a confirmation. A SelectedDevice is required even for the bulk path. When the
        /// copied list is empty but a device is selected, neither branch runs.
        /// </summary>
        internal async void deviceDelete(IEnumerable selectedItems)
        {
            SelectedDevice_List = new ObservableCollection<SOLDERAGatewayDataObject>();
            foreach (var selectedItem in selectedItems)
            {
                if (selectedItem is SOLDERAGatewayDataObject device)
                {
                    SelectedDevice_List.Add(device);
                }
            }

            if (SelectedDevice == null)
            {
                MessageBoxWindow msgBoxWindows = new MessageBoxWindow("에러", "삭제할 디바이스를 선택해주세요.", "");
                msgBoxWindows.ShowDialog();
                return;
            }
            //Select Device=1
            if (SelectedDevice_List.Count == 1)
            {
                // The single-delete prompt shows name and MAC. On success the form and paging are
                // reset and page 1 is fetched with a fresh count, since the total has shrunk.
                if (new MessageBoxYesNoWindow("", SelectedDevice.name + "(" + SelectedDevice.mac.ToString() + ")", "디바이스를 삭제하시겠습니까?").ShowDialog() == true)
                {
                    int result = await deleteQuery_Postgre.DeleteFireGatewayDataAsync(SelectedDevice);
                    if (!DeleteResult(result))
                    {
                        return;
                    }
                    PageClear();
                    ListPaginationReset();
                    await GetDevices();
                }
            }
            //Select Device>1
            else if (SelectedDevice_List.Count >= 2)
            {
                if (new MessageBoxYesNoWindow("", SelectedDevice_List.Count.ToString() + "개 디바이스들을 삭제하시겠습니까?", "").ShowDialog() == true)
                {
                    // Items are deleted one after another, each awaited before the next. The
                    // per-item results are not read, and the completion message follows the loop.
                    foreach (var item in SelectedDevice_List)
                    {
                        await deleteQuery_Postgre.DeleteFireGatewayDataAsync(item);
                    }
                    new MessageBoxWindow("알림", "일괄 삭제를 완료하였습니다.", "").ShowDialog();
                    PageClear();
                    ListPaginationReset();
                    await GetDevices();
                }
            }
        }
        #endregion
        #region #07_List Comand
        /// <summary>
        /// Loads the selected row into the form. Rows in Devices carry location names but no ids,
        /// because SetDevices copies only names, so site, building and floor are looked up by name
        /// in the combo lists. Each level's list is awaited before the next lookup, and a name with
        /// no match leaves that level null. The MAC box is then locked for the edit.
        /// </summary>
        private async void CmdDeviceChanged()
        {
            if (SelectedDevice != null)
            {
                TxtDeviceMac = SelectedDevice.mac.ToString();
                TxtDeviceName = SelectedDevice.name;
                TxtDeviceType = SelectedDevice.type;
                //Site
                SelectedSite = SiteCategories.FirstOrDefault(x => x.name == SelectedDevice.site_name);
                await GetBuildingInfo();

                //Building
                SelectedBuilding = BuildingCategories.FirstOrDefault(x => x.name == SelectedDevice.building_name);
                await GetFloorInfo();
                //Floor
                SelectedFloor = FloorCategories.FirstOrDefault(x => x.name == SelectedDevice.floor_name);
                //Type
                EnableDeviceMac = false;
            }
            else
            {
                DeviceTypes = new ObservableCollection<string> { "MGW-100", "AGW-447" };
            }
        }
        /// <summary>
        /// Applies the current text and type filters: paging is reset so the count is redone, then
        /// page 1 is fetched.
        /// </summary>
        private async void CmdSearch()
        {
            //Page 초기화
            ListPaginationReset();
            await GetDevices();
        }
        /// <summary>
        /// Shows or hides the detail filters. The MAC/name box is disabled while they are shown,
        /// but its text is not cleared, so it still filters the queries.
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
        /// Pagination is reset and filters cleared before the explicit fetch. SearchClear's null
        /// assignments make the search handlers skip their own fetches, so this one is what
        /// refreshes the list.
        /// </summary>
        private async void CmdSearchReset()
        {
            //Page 초기화
            ListPaginationReset();
            SearchClear();
            await GetDevices();
        }
        /// <summary>
        /// Moves between pages by code: "1" first, "2" previous, "3" next, "4" last. A step inside
        /// a block only moves the check to the neighbouring button. Crossing a block edge changes
        /// the group, recomputes visibility and renumbers the buttons. Any other code returns
        /// without fetching; every move fetches without recounting.
        /// </summary>
        private async void CmdListPageControl(string parameter)
        {
            // Convert.ToInt32 turns a null string into 0, which falls through to the final return.
            // Non-numeric text throws here.
            int value = Convert.ToInt32(parameter);
            //맨처음으로
            if (value == 1)
            {
                // First page: this resets to group 1 with buttons numbered 1 to 5.
                // getPageVisibility decides how many of them show when there are fewer than five
                // pages.
                if (CurrentPage == 1)
                    return;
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
            //이전
            else if (value == 2)
            {
                if (CurrentPage == 1)
                    return;
                // Previous from button 1 enters the earlier block. For example, page 6 on button 1
                // becomes page 5 on button 5, the group goes from 2 to 1, and the buttons read 1
                // to 5.
                if (IsCheckPageBtn1)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage = CurrentPage - 1;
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
            //다음
            else if (value == 3)
            {
                // Guards against stepping past the end. LastPage 0 also blocks the move, because
                // CurrentPage is at least 1.
                if (CurrentPage >= LastPage)
                    return;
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
                    // Next from button 5 opens the following block. For example, page 5 becomes 6
                    // and the group becomes 2. With LastPage 8, getPageVisibility shows three
                    // buttons numbered 6, 7 and 8, and the lines below also give the hidden fourth
                    // and fifth buttons 9 and 10.
                    IsCheckPageBtn1 = true;
                    CurrentPage = CurrentPage + 1;
                    _pageBtnGroupCount++;
                    getPageVisibility();
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                }
            }
            //마지막으로
            else if (value == 4)
            {
                if (CurrentPage >= LastPage)
                    return;
                // Last page: the group is the ceiling of LastPage / 5, e.g. LastPage 13 gives
                // group 3. getPageVisibility then shows 13 % 5 = 3 buttons, so the branches below
                // check button 3 and number the buttons 11, 12, 13.
                CurrentPage = LastPage;
                if (LastPage % 5 > 0)
                {
                    _pageBtnGroupCount = (LastPage / 5) + 1;
                }
                else
                {
                    _pageBtnGroupCount = LastPage / 5;
                }
                // With five pages or fewer the group is 1, and the visibility from the last
                // recount still fits, so it is not recomputed.
                if (LastPage > 5)
                {
                    getPageVisibility();
                }
                // The highest visible button takes the last page, and the buttons before it count
                // down from it.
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
            //Page 초기화
            _totalRefresh = false;
            // Page moves keep Total and LastPage. _totalRefresh stays false until the next
            // ListPaginationReset.
            await GetDevices();
        }
        /// <summary>
        /// Handles a click on a numbered button. That number becomes CurrentPage and the page is
        /// fetched without a recount. This method does not change any IsCheckPageBtn flag.
        /// </summary>
        private async void CmdListPageChange(object parameter)
        {
            int value = Convert.ToInt32(parameter);
            //기존과 다른 Num만 Selected Change
            if (value == CurrentPage)
                return;
            CurrentPage = Convert.ToInt32(parameter);
            //Page 초기화
            _totalRefresh = false;
            await GetDevices();
        }
        private async void CmdListOrderChange(string parameter)
        {
            // Codes 1 to 8 select type, mac, name, site, building, floor, create date or update
            // date. The direction flips on every click whatever column was used before, so
            // switching from mac DESC to name gives name ASC. Any other code, including 0 from
            // null, restores mac DESC.
            int value = Convert.ToInt32(parameter);
            //기종
            if (value == 1)
            {
                _listOrderColumn = "type";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            //mac
            else if (value == 2)
            {
                _listOrderColumn = "mac";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            //Name
            else if (value == 3)
            {
                _listOrderColumn = "name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            //site
            else if (value == 4)
            {
                _listOrderColumn = "site_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            //building
            else if (value == 5)
            {
                _listOrderColumn = "building_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            //floor
            else if (value == 6)
            {
                _listOrderColumn = "floor_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            //registerDate
            else if(value == 7)
            {
                _listOrderColumn = "create_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            //modifiedDate
            else if (value == 8)
            {
                _listOrderColumn = "update_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else
            {
                _listOrderColumn = "mac";
                _listOrderState = "DESC";
            }
            //Page 초기화
            _totalRefresh = false;
            // The new order is applied to the current page without a recount, so CurrentPage and
            // the page buttons stay as they were.
            await GetDevices();
        }
        /// <summary>
        /// Fetches one page of ten rows using the current filters, order and page. The count query
        /// runs only when _totalRefresh is true. SetDevices reads the same flag to decide whether
        /// to rebuild the paging, so the count and the paging are refreshed together or not at all.
        /// </summary>
        internal async Task GetDevices()
        {
            if (_totalRefresh)
                Total = await selectQuery_Postgre.GetHybridFireGatewayCountAsync(TxtMacAndNameSearch, SelectedDeviceTypeSearch, SelectedSiteSearch,
                    SelectedBuildingSearch, SelectedFloorSearch);
            List<SOLDERAGatewayDataObject> gatewayDataList = new List<SOLDERAGatewayDataObject>();
            gatewayDataList = await selectQuery_Postgre.GetHybridFireGatewayDataListAsync(CurrentPage, _listOrderColumn, _listOrderState, TxtMacAndNameSearch,
                SelectedDeviceTypeSearch, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, 10);
            SetDevices(gatewayDataList);
        }
        /// <summary>
        /// When _totalRefresh is set, LastPage becomes the ceiling of Total / 10: 23 rows give 3
        /// pages, 30 give 3, and 0 give 0. Button 1 is checked because the count is only redone
        /// while CurrentPage is 1.
        /// </summary>
        private void SetDevices(List<SOLDERAGatewayDataObject> gatewayDataList)
        {
            if (_totalRefresh)
            {
                if (Total % 10 > 0)
                {
                    LastPage = (Total / 10) + 1;
                }
                else
                {
                    LastPage = Total / 10;
                }
                getPageVisibility();
                IsCheckPageBtn1 = true;
            }
            // The same collection is cleared and refilled with copies. SequenceNum counts rows
            // across pages; for example, page 3's first row gets 3*10-10+1 = 21. Copies take mac,
            // type, both dates, name and the location names, but no ids.
            Devices.Clear();
            for (int i = 0; i < gatewayDataList.Count; i++)
            {
                Devices.Add(new SOLDERAGatewayDataObject(gatewayDataList[i].mac, gatewayDataList[i].type, gatewayDataList[i].create_date)
                {
                    SequenceNum = (CurrentPage * 10 - 10) + (i + 1),
                    name = gatewayDataList[i].name,
                    site_name = gatewayDataList[i].site_name,
                    building_name = gatewayDataList[i].building_name,
                    floor_name = gatewayDataList[i].floor_name,
                    update_date = gatewayDataList[i].update_date,                   
                });
            }
        }
        /// <summary>
        /// A result of 0 or less counts as failure. Each of the three result helpers shows the
        /// matching message in both cases, and returns true only on success so the caller goes on.
        /// </summary>
        private bool InsertResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow msgBoxWindows = new MessageBoxWindow("에러", "신규저장을 실패하였습니다.", "");
                msgBoxWindows.ShowDialog();
                return false;
            }
            new MessageBoxWindow("알림", "신규저장을 완료하였습니다.", "").ShowDialog();
            return true;
        }
        private bool UpdateResult(int result)
        {
            if (result <= 0)
            {
                var msgBoxWindows = new MessageBoxWindow("에러", "저장을 실패하였습니다.", "");
                msgBoxWindows.ShowDialog();
                return false;
            }
            new MessageBoxWindow("알림", "저장을 완료하였습니다.", "").ShowDialog();
            return true;
        }
        private bool DeleteResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow msgBoxWindows = new MessageBoxWindow("에러", "삭제를 실패하였습니다.", "");
                msgBoxWindows.ShowDialog();
                return false;
            }
            new MessageBoxWindow("알림", "삭제를 완료하였습니다.", "").ShowDialog();
            return true;
        }
        /// <summary>
        /// Clears the form's location from the bottom up by user level. Level 3 or lower clears the
        /// floor, level 2 or lower also the building, and level 1 also the site; higher levels keep
        /// their fixed location. The building is already null when the site is nulled, so
        /// CmdSiteChanged only disables the floor box.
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
            // The text fields are emptied, MAC entry is re-enabled and the selection dropped, so
            // the next save inserts.
            TxtDeviceMac = "";
            TxtDeviceName = "";
            TxtDeviceType = "";
            EnableDeviceMac = true;
            SelectedDevice = null;
        }
        /// <summary>
        /// Clears the search location by the same level rules as PageClear, then resets the text
        /// filter and sets the type filter to its default label. The search setters react only to
        /// changed values, and their handlers skip null, so nothing is fetched here.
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
        /// Returns to page 1 and the first block with the default numbering, and makes the next
        /// GetDevices recount. Call it before any fetch whose filter or row count may have changed,
        /// or LastPage and the buttons go stale.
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
        #endregion
        #region #08_페이지네이션 숨기기
        //PageListorder에서 바로 넣어주지 않은 이유는 tocal row가 get후에 할당되기때문 
        public void getPageVisibility()
        {
            // 마지막페이지가 최대그룹인 경우
            if (LastPage < _pageBtnGroupCount * 5)
            {
                // Reached only when the current block is the last one and LastPage is below
                // group*5, e.g. LastPage 8 in group 2 (8 < 10). The remainder LastPage % 5 gives
                // how many buttons to show, numbered up from CurrentPage. LastPage 0 also shows
                // one button.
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
                    // A remainder of 0 lands here as well and shows all five buttons numbered up
                    // from CurrentPage.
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
                // An earlier or exactly full block shows all five buttons and leaves their numbers
                // as the caller set them.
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
