/*
 * Backs a settings page where sensor devices are listed, filtered, sorted and paged, and where one
 * device at a time is entered, edited or removed through a form. The constructor wires the
 * commands and hooks the view's Loaded event. Loading fills the site list according to the user's
 * level, and property setters cascade from there: choosing a site loads its buildings, and
 * choosing a building loads its floors. The form chain and the search chain are separate, and each
 * change in the search chain also resets paging and reloads the list. GetDevices fetches one page
 * of ten rows and fetches the total count only while _totalRefresh is set. SetDevices then derives
 * LastPage and shows or hides five numbered page buttons, which move in groups of five pages
 * tracked by _pageBtnGroupCount.
 */
using Microsoft.Extensions.Configuration;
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
using static SkiaSharp.HarfBuzz.SKShaper;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// Holds the edit form, the search filters and the paging state the view binds to, all raised
    /// through OnPropertyChanged so bound controls refresh on every set.
    /// </summary>
    class SettingHybridFireViewModel_Device_Sensor : NotifyPropertyChanged
    {
        #region [Property]
        #region [Pagination]
        /// <summary>
        /// The five page buttons show the numbers held in NumPageBtn1 to NumPageBtn5; their start
        /// values 1 to 5 match what ListPaginationReset restores.
        /// </summary>
        private int _numPageBtn1 = 1;
        public int NumPageBtn1
        {
            get => _numPageBtn1;
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged(nameof(NumPageBtn1));
            }
        }
        private int _numPageBtn2 = 2;
        public int NumPageBtn2
        {
            get => _numPageBtn2;
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged(nameof(NumPageBtn2));
            }
        }
        private int _numPageBtn3 = 3;
        public int NumPageBtn3
        {
            get => _numPageBtn3;
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged(nameof(NumPageBtn3));
            }
        }
        private int _numPageBtn4 = 4;
        public int NumPageBtn4
        {
            get => _numPageBtn4;
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged(nameof(NumPageBtn4));
            }
        }
        private int _numPageBtn5 = 5;
        public int NumPageBtn5
        {
            get => _numPageBtn5;
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged(nameof(NumPageBtn5));
            }
        }
        #region [VISIBILITY]
        /// <summary>
        /// Visibility defaults to Visible, so all five buttons show until getPageVisibility
        /// collapses the ones past the last page.
        /// </summary>
        private Visibility _visi_PageBtn1;
        public Visibility VISI_PageBtn1
        {
            get => _visi_PageBtn1;
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged(nameof(VISI_PageBtn1));
            }
        }
        private Visibility _visi_PageBtn2;
        public Visibility VISI_PageBtn2
        {
            get => _visi_PageBtn2;
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged(nameof(VISI_PageBtn2));
            }
        }
        private Visibility _visi_PageBtn3;
        public Visibility VISI_PageBtn3
        {
            get => _visi_PageBtn3;
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged(nameof(VISI_PageBtn3));
            }
        }
        private Visibility _visi_PageBtn4;
        public Visibility VISI_PageBtn4
        {
            get => _visi_PageBtn4;
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged(nameof(VISI_PageBtn4));
            }
        }
        private Visibility _visi_PageBtn5;
        public Visibility VISI_PageBtn5
        {
            get => _visi_PageBtn5;
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged(nameof(VISI_PageBtn5));
            }
        }
        #endregion
        #region [BOOL]
        /// <summary>
        /// CmdListPageControl reads these flags in the order 1 to 5 and acts on the first true one,
        /// so they must mark a single button; setting one here does not clear the others.
        /// </summary>
        private bool _isCheckPageBtn1;
        public bool IsCheckPageBtn1
        {
            get => _isCheckPageBtn1;
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn1));
            }
        }
        private bool _isCheckPageBtn2;
        public bool IsCheckPageBtn2
        {
            get => _isCheckPageBtn2;
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn2));
            }
        }
        private bool _isCheckPageBtn3;
        public bool IsCheckPageBtn3
        {
            get => _isCheckPageBtn3;
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn3));
            }
        }
        private bool _isCheckPageBtn4;
        public bool IsCheckPageBtn4
        {
            get => _isCheckPageBtn4;
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn4));
            }
        }
        private bool _isCheckPageBtn5;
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
        /// <summary>
        /// One-based page index; it feeds the list query and the SequenceNum numbering in
        /// SetDevices.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// Row count for the current filters; it is reloaded only when _totalRefresh is true.
        /// </summary>
        private int _total;
        public int Total
        {
            get => _total;
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }
        /// <summary>
        /// Derived in SetDevices as Total divided by ten, rounded up; it is 0 when there are no
        /// rows.
        /// </summary>
        private int _lastPage;
        public int LastPage
        {
            get => _lastPage;
            set
            {
                _lastPage = value;
                OnPropertyChanged(nameof(LastPage));
            }
        }
        #endregion
        /// <summary>
        /// MAC as typed; deviceSave parses it to uint and rejects anything that fails to convert.
        /// </summary>
        private string _txtDeviceMac = "";
        public string TxtDeviceMac
        {
            get => _txtDeviceMac;
            set
            {
                _txtDeviceMac = value;
                OnPropertyChanged(nameof(TxtDeviceMac));
            }
        }
        private string _txtDeviceName = "";
        public string TxtDeviceName
        {
            get => _txtDeviceName;
            set
            {
                _txtDeviceName = value;
                OnPropertyChanged(nameof(TxtDeviceName));
            }
        }
        private string _txtDeviceType = "";
        public string TxtDeviceType
        {
            get => _txtDeviceType;
            set
            {
                _txtDeviceType = value;
                OnPropertyChanged(nameof(TxtDeviceType));
            }
        }
        /// <summary>
        /// Toggled by CmdShowDetailSearch, always to the opposite of EnableMacAndNameSearch.
        /// </summary>
        private bool _showDetailSearch = false;
        public bool ShowDetailSearch
        {
            get => _showDetailSearch;
            set
            {
                _showDetailSearch = value;
                OnPropertyChanged(nameof(ShowDetailSearch));
            }
        }
        /// <summary>
        /// SearchClear sets this to a fixed label that is not one of the three DeviceTypes entries,
        /// and GetDevices passes it to both queries as it stands.
        /// </summary>
        private string _selectedDeviceTypeSearch = "";
        public string SelectedDeviceTypeSearch
        {
            get => _selectedDeviceTypeSearch;
            set
            {
                _selectedDeviceTypeSearch = value;
                OnPropertyChanged(nameof(SelectedDeviceTypeSearch));
            }
        }
        private string _txtMacAndNameSearch = "";
        public string TxtMacAndNameSearch
        {
            get => _txtMacAndNameSearch;
            set
            {
                _txtMacAndNameSearch = value;
                OnPropertyChanged(nameof(TxtMacAndNameSearch));
            }
        }
        private bool _enableMacAndNameSearch = true;
        public bool EnableMacAndNameSearch
        {
            get => _enableMacAndNameSearch;
            set
            {
                _enableMacAndNameSearch = value;
                OnPropertyChanged(nameof(EnableMacAndNameSearch));
            }
        }
        /// <summary>
        /// Becomes false once an existing device is loaded into the form, so its MAC, which keys
        /// the update, cannot be changed; PageClear sets it back to true.
        /// </summary>
        private bool _enableDeviceMac = true;
        public bool EnableDeviceMac
        {
            get => _enableDeviceMac;
            set
            {
                _enableDeviceMac = value;
                OnPropertyChanged(nameof(EnableDeviceMac));
            }
        }
        /// <summary>
        /// Gate the form's building and floor pickers; they open only after a site or a building is
        /// chosen.
        /// </summary>
        private bool _enableBuilding = false;
        public bool EnableBuilding
        {
            get => _enableBuilding;
            set
            {
                _enableBuilding = value;
                OnPropertyChanged(nameof(EnableBuilding));
            }
        }
        private bool _enableFloor = false;
        public bool EnableFloor
        {
            get => _enableFloor;
            set
            {
                _enableFloor = value;
                OnPropertyChanged(nameof(EnableFloor));
            }
        }
        /// <summary>
        /// Search-side counterparts of EnableBuilding and EnableFloor, driven by the search
        /// cascade.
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
        /// <summary>
        /// SetDevices clears and refills this same instance instead of assigning a new one, so
        /// bound views keep their reference.
        /// </summary>
        private ObservableCollection<SOLDERASensorDataObject> _devices = new ObservableCollection<SOLDERASensorDataObject>();
        public ObservableCollection<SOLDERASensorDataObject> Devices
        {
            get => _devices;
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
        /// Rebuilt from the view's selection on every deviceSave and deviceDelete call, keeping
        /// only SOLDERASensorDataObject items.
        /// </summary>
        private ObservableCollection<SOLDERASensorDataObject> _selectedDevice_List;
        public ObservableCollection<SOLDERASensorDataObject> SelectedDevice_List
        {
            get => _selectedDevice_List;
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
        /// The row picked in the list; when it is null, deviceSave inserts a new device, and
        /// otherwise it updates an existing one.
        /// </summary>
        private SOLDERASensorDataObject _selectedDevice;
        public SOLDERASensorDataObject SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    OnPropertyChanged(nameof(SelectedDevice));
                }
            }
        }
        private ObservableCollection<SiteDataObject> _siteCategories;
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
        /// Unlike the search setters, this one has no equality guard, so assigning the same site
        /// again still runs CmdSiteChanged and reloads buildings.
        /// </summary>
        private SiteDataObject _selectedSite;
        public SiteDataObject SelectedSite
        {
            get => _selectedSite;
            set
            {
                _selectedSite = value;
                OnPropertyChanged(nameof(SelectedSite));
                CmdSiteChanged();
            }
        }
        /// <summary>
        /// The equality guard stops a repeated assignment from resetting paging and querying again.
        /// </summary>
        private SiteDataObject _selectedSiteSearch;
        public SiteDataObject SelectedSiteSearch
        {
            get => _selectedSiteSearch;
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
        private ObservableCollection<BuildingDataObject> _buildingCategories;
        public ObservableCollection<BuildingDataObject> BuildingCategories
        {
            get => _buildingCategories;
            set
            {
                _buildingCategories = value;
                OnPropertyChanged(nameof(BuildingCategories));
            }
        }
        private ObservableCollection<BuildingDataObject> _buildingSearchCategories;
        public ObservableCollection<BuildingDataObject> BuildingSearchCategories
        {
            get => _buildingSearchCategories;
            set
            {
                _buildingSearchCategories = value;
                OnPropertyChanged(nameof(BuildingSearchCategories));
            }
        }
        /// <summary>
        /// Every assignment, including null, runs CmdBuildingChanged, which only acts on a non-null
        /// building.
        /// </summary>
        private BuildingDataObject _selectedBuilding;
        public BuildingDataObject SelectedBuilding
        {
            get => _selectedBuilding;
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
            get => _selectedBuildingSearch;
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
            get => _floorCategories;
            set
            {
                _floorCategories = value;
                OnPropertyChanged(nameof(FloorCategories));
            }
        }
        private ObservableCollection<FloorDataObject> _floorSearchCategories;
        public ObservableCollection<FloorDataObject> FloorSearchCategories
        {
            get => _floorSearchCategories;
            set
            {
                _floorSearchCategories = value;
                OnPropertyChanged(nameof(FloorSearchCategories));
            }
        }
        /// <summary>
        /// A floor choice starts no further loading; it is only read when deviceSave validates and
        /// builds the record.
        /// </summary>
        private FloorDataObject _selectedFloor;
        public FloorDataObject SelectedFloor
        {
            get => _selectedFloor;
            set
            {
                _selectedFloor = value;
                OnPropertyChanged(nameof(SelectedFloor));
            }
        }
        private FloorDataObject _selectedFloorSearch;
        /// <summary>
        /// A non-null floor reloads the list from page 1; clearing the floor to null leaves the
        /// list as it is.
        /// </summary>
        public FloorDataObject SelectedFloorSearch
        {
            get => _selectedFloorSearch;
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
        /// Choices for the form's type picker, filled with a fixed set on load and again when the
        /// selection is cleared.
        /// </summary>
        private ObservableCollection<string> _deviceTypes;
        public ObservableCollection<string> DeviceTypes
        {
            get => _deviceTypes;
            set
            {
                _deviceTypes = value;
                OnPropertyChanged(nameof(DeviceTypes));
            }
        }
        private SettingHybridFire_Device_Sensor _hybridFire_Device_Sensor;
        /// <summary>
        /// Source of the logged-in user, whose level, site and building decide which pickers are
        /// prefilled and which are cleared.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// One query helper per operation kind; all database access in this class goes through
        /// these four.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        private DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();
        private SettingHybridFireViewModel_Device _hybridFireViewModel_Device;
        #endregion
        #region [CMD]
        /// <summary>
        /// Bound by the view; the page and order commands take string or object parameters, and the
        /// other commands take none.
        /// </summary>
        public System.Windows.Input.ICommand DeviceChangedCommand { get; set; }
        public System.Windows.Input.ICommand DeviceTypeSearchChangedCommand { get; set; }
        public System.Windows.Input.ICommand SearchCommand { get; set; }
        public System.Windows.Input.ICommand ShowDetailSearchCommand { get; set; }
        public System.Windows.Input.ICommand SearchResetCommand { get; set; }
        public System.Windows.Input.ICommand ListPageControlCommand { get; set; }
        public System.Windows.Input.ICommand ListPageChangeCommand { get; set; }
        public System.Windows.Input.ICommand ListOrderChangeCommand { get; set; }
        #endregion
        #region [Field]
        /// <summary>
        /// One-based index of the five-page button group; group g covers pages 5g-4 to 5g, and
        /// getPageVisibility compares 5g with LastPage.
        /// </summary>
        private int _pageBtnGroupCount = 1;
        /// <summary>
        /// When true, GetDevices recounts rows and SetDevices recomputes LastPage, button
        /// visibility and the checked button. Page and order moves set it to false so the buttons
        /// stay as they are, and ListPaginationReset sets it to true again.
        /// </summary>
        private bool _totalRefresh = true;
        /// <summary>
        /// Column name and direction passed to the list query; the list starts sorted by mac
        /// descending.
        /// </summary>
        private string _listOrderColumn = "mac";
        private string _listOrderState = "DESC";
        #endregion
        #region [Constructor]
        /// <summary>
        /// The main window view model comes from the parent device view model, so the parent must
        /// have it set before this constructor runs.
        /// </summary>
        public SettingHybridFireViewModel_Device_Sensor(SettingHybridFireViewModel_Device hybridFireViewModel_Device, SettingHybridFire_Device_Sensor hybridFire_Device_Sensor)
        {
            _hybridFireViewModel_Device = hybridFireViewModel_Device;
            _hybridFire_Device_Sensor = hybridFire_Device_Sensor;
            _mainWindowViewModel = hybridFireViewModel_Device._mainWindowViewModel;

            // Command Initialize
            DeviceChangedCommand = new RelayCommand(CmdDeviceChanged);
            DeviceTypeSearchChangedCommand = new RelayCommand(CmdDeviceTypeSearchChanged); // 검색_디바이스 타입
            SearchCommand = new RelayCommand(CmdSearch); // 검색
            ShowDetailSearchCommand = new RelayCommand(CmdShowDetailSearch); // 상세검색
            SearchResetCommand = new RelayCommand(CmdSearchReset); // 검색초기화
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            // Loading is tied to the view's Loaded event, so form and search state are cleared and
            // reloaded each time the view raises it.
            _hybridFire_Device_Sensor.Loaded += _hybridFire_Device_Sensor_Loaded;

        }
        #endregion

        #region [EVENT]
        /// <summary>
        /// PageClear and SearchClear run before the site list is rebuilt, so stale selections do
        /// not start their cascades against old lists.
        /// </summary>
        private async void _hybridFire_Device_Sensor_Loaded(object sender, RoutedEventArgs e)
        {
            PageClear();
            SearchClear();

            DeviceTypes = new ObservableCollection<string> { "LSN-404L", "LSN-405L", "LSN-406L" };
            // Level 1 gets every site with none preselected, so the list is loaded here with no
            // site filter. For other levels, GetSiteInfo sets SelectedSiteSearch, whose setter
            // resets paging and loads the list itself.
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
        /// Building and floor are cleared before the new buildings arrive, so the form never pairs
        /// a new site with the old site's building. The floor check runs after the await, so it
        /// sees any building that was auto-selected while buildings were loading.
        /// </summary>
        private async void CmdSiteChanged()
        {
            if (SelectedSite != null)
            {
                SelectedBuilding = null;
                SelectedFloor = null;
                // For levels above 2, GetBuildingInfo selects the user's own building, which in
                // turn loads that building's floors.
                EnableBuilding = true;
                await GetBuildingInfo();
            }
            if (SelectedBuilding == null)
            {
                EnableFloor = false;
            }
        }
        /// <summary>
        /// Only a real building clears the floor and loads floors; assigning null leaves the floor
        /// picker as it was.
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
        /// Clearing the building and floor filters first goes through their guarded setters, whose
        /// handlers do nothing for null, so no extra reload starts. Paging is reset before the
        /// query so the list opens on page 1 with a fresh count.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            if (SelectedSiteSearch != null)
            {
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;
                ListPaginationReset();
                // For levels above 2, this auto-selects the user's building, and that setter
                // starts its own floor load and list reload before the GetDevices below runs.
                await GetBuildingSearchInfo();
                await GetDevices();
            }
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }

        }
        /// <summary>
        /// Like the site case, a new building clears the floor filter and reloads from page 1; null
        /// does nothing.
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
        private async void CmdFloorSearchChanged()
        {
            if (SelectedFloorSearch != null)
            {
                ListPaginationReset();
                await GetDevices();
            }
        }
        /// <summary>
        /// Invoked only through its command; SearchClear changes the type filter without reloading.
        /// </summary>
        private async void CmdDeviceTypeSearchChanged()
        {
            if (SelectedDeviceTypeSearch != null)
            {
                ListPaginationReset();
                await GetDevices();
            }
        }
        #endregion
        #region [METHOD]
        /// <summary>
        /// SiteCategories is replaced with an empty collection first, so the level 2 and
        /// other-level branches add to a fresh list and index 0 is always the user's site.
        /// </summary>
        private async Task GetSiteInfo()
        {
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if (_mainWindowViewModel.user.level == 1)
            {
                List<SiteDataObject> siteList = await selectQuery_Postgre.GetSiteDataListAsync();
                // Only id and name are copied into new objects; the view never sees other fields
                // of the query result.
                SiteCategories = new ObservableCollection<SiteDataObject>(siteList.Select(x => new SiteDataObject(x.id) { name = x.name }));
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                // Setting the form site starts building loading through CmdSiteChanged.
                SelectedSite = SiteCategories[0];
                // Setting the search site starts the search cascade, which loads the device list
                // for this user's site.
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
        /// Levels 1 and 2 query the selected site's buildings. Other levels get a single entry
        /// built from the user's own building and site, and it is selected at once.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSite != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> buildingList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> buildingList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else
                {
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                    // This selection triggers CmdBuildingChanged, so floors are loaded without a
                    // further call.
                    SelectedBuilding = BuildingCategories[0];
                }
            }
        }
        /// <summary>
        /// Floors are looked up by both building id and site id, and each copy keeps name and no
        /// along with the three ids.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuilding != null)
            {
                List<FloorDataObject> floorList = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuilding.id, SelectedBuilding.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(floorList.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }
        /// <summary>
        /// Mirrors GetBuildingInfo for the search chain, keyed on SelectedSiteSearch instead of
        /// SelectedSite.
        /// </summary>
        private async Task GetBuildingSearchInfo()
        {
            if (SelectedSiteSearch != null)
            {
                BuildingSearchCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> buildingList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(buildingList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> buildingList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(buildingList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else
                {
                    BuildingSearchCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                    SelectedBuildingSearch = BuildingSearchCategories[0];
                }
            }
        }
        /// <summary>
        /// Mirrors GetFloorInfo for the search chain, keyed on SelectedBuildingSearch.
        /// </summary>
        private async Task GetFloorSearchInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                List<FloorDataObject> floorList = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorSearchCategories = new ObservableCollection<FloorDataObject>();
                FloorSearchCategories = new ObservableCollection<FloorDataObject>(floorList.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }
        #endregion
        #region [Device]
        /// <summary>
        /// Clearing the form also nulls SelectedDevice, which puts the next deviceSave into insert
        /// mode.
        /// </summary>
        internal void deviceCreate()
        {
            PageClear();
        }
        /// <summary>
        /// Validation stops at the first failing check and shows one dialog, in this order:
        /// selection count, MAC, name, type, site, building, floor, then whether the MAC is
        /// numeric.
        /// </summary>
        internal async void deviceSave(IEnumerable selectedItems)
        {
            SelectedDevice_List = new ObservableCollection<SOLDERASensorDataObject>();
            foreach (var item in selectedItems)
            {
                if (item is SOLDERASensorDataObject solderaSensor)
                {
                    SelectedDevice_List.Add(solderaSensor);
                }
            }
            #region 필드 검증
            // Only zero or one selected row is accepted; an edit applies to SelectedDevice alone.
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
            if (string.IsNullOrWhiteSpace(TxtDeviceName))
            {
                new MessageBoxWindow("에러", "디바이스 이름을 입력해주세요.").ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(TxtDeviceType))
            {
                new MessageBoxWindow("에러", "디바이스 타입을 선택해주세요.").ShowDialog();
                return;
            }
            if (SelectedSite == null)
            {
                new MessageBoxWindow("에러", "사이트를 선택해주세요.").ShowDialog();
                return;
            }
            if (SelectedBuilding == null)
            {
                new MessageBoxWindow("에러", "시설을 선택해주세요.").ShowDialog();
                return;
            }
            if (SelectedFloor == null)
            {
                new MessageBoxWindow("에러", "층을 선택해주세요.").ShowDialog();
                return;
            }
            // Convert.ToUInt32 throws on non-digits, on a negative sign and on values above
            // 4294967295; all of these land in the same catch and dialog.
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
            #endregion
            #region 디바이스 저장
            // Nothing is written unless the confirmation dialog returns true; cancelling leaves
            // the form as typed.
            if (new MessageBoxYesNoWindow("", "해당 디바이스를 저장하시겠습니까?").ShowDialog() == true)
            {
                if (SelectedDevice == null)
                {
                    // The duplicate check takes the MAC text as entered, and any count above zero
                    // stops the insert before any write.
                    if (await selectQuery_Postgre.GetFireSensorDuplicateCountAsync(TxtDeviceMac) > 0)
                    {
                        new MessageBoxWindow("에러", "중복된 MAC입니다", "다른 MAC으로 입력해주세요 ").ShowDialog();
                        return;
                    }

                    // The new record carries the parsed MAC, the type, the name, and the site and
                    // floor ids from the form pickers.
                    SOLDERASensorDataObject deviceSensor = new SOLDERASensorDataObject(deviceMac, TxtDeviceType, "")
                    {
                        name = TxtDeviceName,
                        site_id = SelectedSite.id,
                        floor_id = SelectedFloor.id
                    };

                    int resultValue = await insertQuery_Postgre.InsertFireSensorDataAsync(deviceSensor);
                    // InsertResult already showed its own dialog, so a failure just returns and
                    // keeps the form filled for another try.
                    if (!InsertResult(resultValue))
                    {
                        return;
                    }
                    // A new row changes the total, so paging goes back to page 1 with a recount.
                    // Only MAC and name are cleared, so type, site, building and floor stay ready
                    // for the next device.
                    ListPaginationReset();
                    TxtDeviceMac = "";
                    TxtDeviceName = "";
                }
                else
                {
                    // The update record is keyed by the MAC in the form, which cannot be edited
                    // while a device is loaded, and it carries the name, type and floor id.
                    SOLDERASensorDataObject deviceSensor = new SOLDERASensorDataObject(deviceMac, TxtDeviceType, "")
                    {
                        name = TxtDeviceName,
                        floor_id = SelectedFloor.id
                    };

                    int resultValue = await updateQuery_Postgre.UpdateFireSensorDataAsync(deviceSensor);
                    if (!UpdateResult(resultValue))
                    {
                        return;
                    }
                    // An edit leaves the row count unchanged, so the current page and buttons are
                    // kept and only the rows are fetched again.
                    _totalRefresh = false;
                    PageClear();
                }
                // Both the insert path and the update path end by reloading the list with the
                // current filters and order.
                await GetDevices();
            }
            #endregion
        }
        /// <summary>
        /// A selected device is required even for bulk deletes. If SelectedDevice is set but the
        /// passed selection holds no sensor items, neither branch runs and nothing happens.
        /// </summary>
        internal async void deviceDelete(IEnumerable selectedItems)
        {
            SelectedDevice_List = new ObservableCollection<SOLDERASensorDataObject>();
            foreach (var item in selectedItems)
            {
                if (item is SOLDERASensorDataObject solderaSensor)
                {
                    SelectedDevice_List.Add(solderaSensor);
                }
            }
            if (SelectedDevice == null)
            {
                new MessageBoxWindow("에러", "삭제할 디바이스를 선택해주세요.").ShowDialog();
                return;
            }
            if (SelectedDevice_List.Count == 1)
            {
                if (new MessageBoxYesNoWindow("", $"{SelectedDevice.name}({SelectedDevice.mac})", "디바이스를 삭제하시겠습니까?").ShowDialog() == true)
                {
                    // Passes the selected row, the literal 2 and the user id to the delete query;
                    // the result code goes to DeleteResult for the dialog.
                    int resultValue = await deleteQuery_Postgre.DeleteFireSensorDataAsync(SelectedDevice, 2, _mainWindowViewModel.user.id);
                    if (!DeleteResult(resultValue))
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
                if (new MessageBoxYesNoWindow("", $"{SelectedDevice_List.Count}개" + " 디바이스들을 삭제하시겠습니까?").ShowDialog() == true)
                {
                    // Each item is deleted in turn and the return values are not checked, so the
                    // closing notice appears however many deletes succeeded.
                    foreach (var item in SelectedDevice_List)
                    {
                        await deleteQuery_Postgre.DeleteFireSensorDataAsync(item, 2, _mainWindowViewModel.user.id);
                    }
                    new MessageBoxWindow("알림", "일괄 삭제를 완료하였습니다.").ShowDialog();
                    // After a delete the form is emptied and the list reopens on page 1 with a
                    // recount, because the total has shrunk.
                    PageClear();
                    ListPaginationReset();
                    await GetDevices();
                }
            }
        }
        /// <summary>
        /// Copies the picked row into the form. Site, building and floor are matched by name,
        /// because SetDevices keeps only their names on each row. The steps must run in order: the
        /// site before its buildings are loaded, and the building before its floors.
        /// </summary>
        private async void CmdDeviceChanged()
        {
            if (SelectedDevice != null)
            {
                TxtDeviceMac = SelectedDevice.mac.ToString();
                TxtDeviceName = SelectedDevice.name;
                TxtDeviceType = SelectedDevice.type;

                // Setting the site also starts CmdSiteChanged's own building load; this method
                // awaits its own GetBuildingInfo, so BuildingCategories is filled before the name
                // lookup below.
                SelectedSite = SiteCategories.FirstOrDefault(x => x.name == SelectedDevice.site_name);
                await GetBuildingInfo();
                // If no building carries that name, FirstOrDefault yields null; GetFloorInfo then
                // does nothing and the floor lookup runs against the previous FloorCategories.
                SelectedBuilding = BuildingCategories.FirstOrDefault(x => x.name == SelectedDevice.building_name);
                await GetFloorInfo();
                SelectedFloor = FloorCategories.FirstOrDefault(x => x.name == SelectedDevice.floor_name);

                // Locks the MAC field so an update cannot change the key it is saved under.
                EnableDeviceMac = false;
            }
            else
            {
                // With no row picked, for example after PageClear, only the type choices are
                // refilled; the form fields are left to whoever cleared the selection.
                DeviceTypes = new ObservableCollection<string> { "LSN-404L", "LSN-405L", "LSN-406L" };
            }
        }
        /// <summary>
        /// A new search always starts from page 1 with a fresh count, so LastPage matches the new
        /// filters.
        /// </summary>
        private async void CmdSearch()
        {
            ListPaginationReset();
            await GetDevices();
        }
        /// <summary>
        /// Detail search and the MAC and name box are mutually exclusive: opening one disables the
        /// other.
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
        /// Paging is reset before the filters are cleared. For level 1, clearing the site filter
        /// reaches CmdSiteSearchChanged with null, which does not reload, so the single GetDevices
        /// below is the only fetch.
        /// </summary>
        private async void CmdSearchReset()
        {
            ListPaginationReset();
            SearchClear();
            await GetDevices();
        }
        /// <summary>
        /// The parameter selects 1 for first, 2 for previous, 3 for next and 4 for last; any other
        /// number returns without reloading. Every handled move sets _totalRefresh to false, so the
        /// count is not queried again.
        /// </summary>
        private async void CmdListPageControl(string parameter)
        {
            var args = Convert.ToInt32(parameter);

            // Jump to the first page, unless the list is already there.
            if (args == 1)
            {
                if (CurrentPage == 1)
                {
                    return;
                }
                // getPageVisibility runs with group 1 and page 1, so the buttons are numbered 1 to
                // 5 afterwards, whichever branch it takes.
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
            else if (args == 2)
            {
                if (CurrentPage == 1)
                {
                    return;
                }
                // From button 1, going back crosses into the previous group. For example, page 6
                // in group 2 becomes page 5 in group 1: the buttons are numbered 1 to 5 and button
                // 5 is checked.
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
            else if (args == 3)
            {
                // Next is refused on the last page, which also covers LastPage 0 with page 1.
                if (CurrentPage >= LastPage)
                {
                    return;
                }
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
                    _pageBtnGroupCount += 1;
                    getPageVisibility();
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                }
            }
            else if (args == 4)
            {
                // Jump to the last page. The group is LastPage divided by five, rounded up:
                // LastPage 13 gives group 3, and LastPage 10 gives group 2.
                if (CurrentPage >= LastPage)
                {
                    return;
                }
                CurrentPage = LastPage;
                if (LastPage % 5 > 0)
                {
                    _pageBtnGroupCount = (LastPage / 5) + 1;
                }
                else
                {
                    _pageBtnGroupCount = (LastPage / 5);
                }
                // With five or fewer pages, the visibility set by SetDevices is kept unchanged.
                if (LastPage > 5)
                {
                    getPageVisibility();
                }
                // The last visible button gets the last page and the ones before it count down.
                // For example, LastPage 13 leaves buttons 1 to 3 visible, numbered 11, 12 and 13,
                // with button 3 checked. LastPage 10 keeps all five, numbered 6 to 10.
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
            _totalRefresh = false;
            await GetDevices();
        }
        /// <summary>
        /// The parameter is the page number on the clicked button. Clicking the current page does
        /// nothing, and the group and checked flags are not changed here.
        /// </summary>
        private async void CmdListPageChange(object parameter)
        {
            if (Convert.ToInt32(parameter) == CurrentPage)
            {
                return;
            }
            CurrentPage = Convert.ToInt32(parameter);
            _totalRefresh = false;
            await GetDevices();
        }
        /// <summary>
        /// Values 1 to 8 pick the sort column, and any other value resets to mac descending. The
        /// direction flips on every click, whatever the column, so going from mac DESC to name
        /// gives name ASC. The current page is kept.
        /// </summary>
        private async void CmdListOrderChange(string parameter)
        {
            var args = Convert.ToInt32(parameter);

            if (args == 1)
            {
                _listOrderColumn = "type";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (args == 2)
            {
                _listOrderColumn = "mac";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (args == 3)
            {
                _listOrderColumn = "name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (args == 4)
            {
                _listOrderColumn = "site_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (args == 5)
            {
                _listOrderColumn = "building_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (args == 6)
            {
                _listOrderColumn = "floor_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (args == 7)
            {
                _listOrderColumn = "create_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (args == 8)
            {
                _listOrderColumn = "update_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else
            {
                _listOrderColumn = "mac";
                _listOrderState = "DESC";
            }
            _totalRefresh = false;
            await GetDevices();
        }
        /// <summary>
        /// Page size is fixed at ten both here and in SetDevices; changing it means changing both
        /// places.
        /// </summary>
        internal async Task GetDevices()
        {
            if (_totalRefresh)
            {
                // The count takes the same five filters as the list query, so Total and the rows
                // always describe the same result set.
                Total = await selectQuery_Postgre.GetHybridFireSensorCountAsync(TxtMacAndNameSearch, SelectedDeviceTypeSearch, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
            }
            List<SOLDERASensorDataObject> sensorDataList = new List<SOLDERASensorDataObject>();
            // Passes the page, sort column and direction, the five filters and the page size of
            // ten to the list query.
            sensorDataList = await selectQuery_Postgre.GetHybridFireSensorDataListAsync(CurrentPage, _listOrderColumn, _listOrderState, TxtMacAndNameSearch, SelectedDeviceTypeSearch, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, 10);
            SetDevices(sensorDataList);
        }
        /// <summary>
        /// On a refresh, LastPage is Total divided by ten, rounded up: 25 rows give 3 pages, 30
        /// give 3 and 0 give 0. Visibility is then set for the current group and button 1 is
        /// checked, to match page 1.
        /// </summary>
        private void SetDevices(List<SOLDERASensorDataObject> sensorDataList)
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
            // Each row is copied into a new object holding only the display fields, and
            // SequenceNum numbers rows across pages: on page 3, the first row gets 21.
            Devices.Clear();
            for (int i = 0; i < sensorDataList.Count; i++)
            {
                Devices.Add(new SOLDERASensorDataObject(sensorDataList[i].mac, sensorDataList[i].type, sensorDataList[i].create_date)
                {
                    SequenceNum = ((CurrentPage * 10) - 10) + i + 1,
                    name = sensorDataList[i].name,
                    site_name = sensorDataList[i].site_name,
                    building_name = sensorDataList[i].building_name,
                    floor_name = sensorDataList[i].floor_name,
                    update_date = sensorDataList[i].update_date
                });
            }
        }
        #endregion
        #region [Result Method]
        //저장 결과 알림
        private bool InsertResult(int result)
        {
            // Any result of zero or less counts as a failure. A dialog shows either way, and the
            // returned bool lets the caller stop before resetting the form.
            if (result <= 0)
            {
                new MessageBoxWindow("에러", "신규저장을 실패하였습니다.").ShowDialog();
                return false;
            }
            else
            {
                new MessageBoxWindow("알림", "신규저장을 완료하였습니다.").ShowDialog();
                return true;
            }
        }
        //수정 결과 알림
        private bool UpdateResult(int result)
        {
            // Same rule as InsertResult: zero or less is a failure, and the returned bool tells
            // deviceSave whether to go on.
            if (result <= 0)
            {
                new MessageBoxWindow("에러", "저장을 실패하였습니다.").ShowDialog();
                return false;
            }
            else
            {
                new MessageBoxWindow("알림", "저장을 완료하였습니다.").ShowDialog();
                return true;
            }
        }
        //삭제 결과 알림
        private bool DeleteResult(int result)
        {
            // Used for a single delete only; bulk deletes ignore results and show one notice.
            if (result <= 0)
            {
                new MessageBoxWindow("에러", "삭제를 실패하였습니다.").ShowDialog();
                return false;
            }
            else
            {
                new MessageBoxWindow("알림", "삭제를 완료하였습니다.").ShowDialog();
                return true;
            }
        }
        #endregion
        #region [UTILITY]
        /// <summary>
        /// Clears the form pickers by user level: floor for level 3 and below, building for 2 and
        /// below, site for level 1 only. A level 2 user keeps the site, and a level 3 user keeps
        /// site and building. The text fields, the MAC lock and SelectedDevice are reset for every
        /// level.
        /// </summary>
        private void PageClear()
        {
            if (_mainWindowViewModel.user.level <= 3)
            {
                // The floor is cleared before the building and the site, so the handlers those
                // setters trigger see an already empty floor.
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
        /// Applies the same level scheme as PageClear to the search filters. The setters' handlers
        /// do nothing for null, so clearing starts no reload.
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
            // The type filter goes back to the fixed label also used at load, not to one of the
            // DeviceTypes entries.
            SelectedDeviceTypeSearch = "전체";
        }
        /// <summary>
        /// Puts paging back on page 1 in group 1 and flags a recount. Visibility and the checked
        /// button are left for SetDevices to set once the new total is known.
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

        //페이지 그룹을 이동함에 따라서 버튼 표시여부를 정하는 함수
        public void getPageVisibility()
        {
            // A group that runs past the last page shows only the buttons that have pages,
            // numbered up from CurrentPage, which is the first page of the group on the first and
            // next moves. For example, LastPage 7 in group 2 shows two buttons, 6 and 7.
            if (LastPage < (_pageBtnGroupCount * 5))
            {
                // LastPage % 5 gives the number of pages in the final group: 1 to 4 buttons are
                // shown; a remainder of 0 means a full group and falls to the else branch with all
                // five visible, except LastPage 0, which shows a single button.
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
                // A full group shows all five buttons, and their numbers are left to the caller.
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
