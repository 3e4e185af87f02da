/*
 * Backs a WPF settings page that lists gateway devices from PostgreSQL ten rows at a time and lets
 * the user add, edit and delete them. On the page's Loaded event it clears the edit form and
 * search filters and loads the site list. For user level 1 it then fetches the first page
 * directly. For other levels it preselects the user's own site, and the property setters cascade
 * into building and floor loads and the device fetch. The edit-side selectors and the search-side
 * selectors have separate collections and handlers, and only the search ones re-query the list.
 * Every refresh goes through GetDevices and SetDevices, which share CurrentPage, the sort fields
 * and the _totalRefresh flag with the five-button pager logic.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.Windows;
using BraveTor.ViewModels.Windows;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// View model for the gateway device page; every bindable property raises OnPropertyChanged
    /// from the NotifyPropertyChanged base after storing its value.
    /// </summary>
    internal class SettingMultiFireViewModel_Device_Gateway : NotifyPropertyChanged
    {

        // 페이지네이션 컨트롤
        private Visibility _visi_PageBtn1;
        private Visibility _visi_PageBtn2;
        private Visibility _visi_PageBtn3;
        private Visibility _visi_PageBtn4;
        private Visibility _visi_PageBtn5;
        /// <summary>
        /// Check flags for the five pager buttons. The previous and next handlers act on the first
        /// flag that is true, tested in order 1 to 5.
        /// </summary>
        private bool _isCheckPageBtn1;
        private bool _isCheckPageBtn2;
        private bool _isCheckPageBtn3;
        private bool _isCheckPageBtn4;
        private bool _isCheckPageBtn5;
        /// <summary>
        /// Numbers shown on the five pager buttons. They start as the first group, 1 to 5, and
        /// ListPaginationReset restores these same values.
        /// </summary>
        private int _numPageBtn1 = 1;
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;
        private int _total;         // 총 db 개수
        private int _currentPage = 1;     // 현재 페이지
        private int _lastPage;      // 마지막 페이지

        // txt 컨트롤
        private string _txtDeviceMac = "";
        private string _txtDeviceName = "";
        private string _txtDeviceType = "";

        // 조회 텍스트박스
        private bool _showDetailSearch;
        private string _selectedDeviceTypeSearch = "";
        private string _txtMacAndNameSearch = "";
        private bool _enableMacAndNameSearch = true;

        // 버튼 컨트롤
        private bool _enableDeviceMac = true;
        /// <summary>
        /// Edit-side building and floor pickers start disabled and are enabled once a site or
        /// building is chosen; the search-side pair below follows the same rule.
        /// </summary>
        private bool _enableBuilding;
        private bool _enableFloor;
        private bool _enableBuildingSearch;
        private bool _enableFloorSearch;

        // 리스트 컨트롤
        private ObservableCollection<SOLDERAGatewayDataObject> _devices = new();

        // 선택된 아이템
        private ObservableCollection<SOLDERAGatewayDataObject>? _selectedDevice_List;
        /// <summary>
        /// When this is non-null the form holds an existing row, so deviceSave takes the update
        /// path instead of inserting a new device.
        /// </summary>
        private SOLDERAGatewayDataObject? _selectedDevice;
        /// <summary>
        /// The edit form and the search bar keep separate site, building and floor collections and
        /// selections. Changing one side therefore never disturbs the other.
        /// </summary>
        private ObservableCollection<SiteDataObject>? _siteCategories;
        private SiteDataObject? _selectedSite;
        private SiteDataObject? _selectedSiteSearch;
        private ObservableCollection<BuildingDataObject>? _buildingCategories;
        private ObservableCollection<BuildingDataObject>? _buildingSearchCategories;
        private BuildingDataObject? _selectedBuilding;
        private BuildingDataObject? _selectedBuildingSearch;
        private ObservableCollection<FloorDataObject>? _floorCategories;
        private ObservableCollection<FloorDataObject>? _floorSearchCategories;
        private FloorDataObject? _selectedFloor;
        private FloorDataObject? _selectedFloorSearch;

        // 콤보박스
        private ObservableCollection<String>? _deviceTypes;

        // querybuilding class
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        /// <summary>
        /// Query helpers used for all database reads and writes on this page; each is created once
        /// with the view model and reused by every call.
        /// </summary>
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        private DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();

        // class
        private SettingMultiFire_Device_Gateway _multiFire_Device_Gateway;
        /// <summary>
        /// Read for user.level, site, site_name, building and building_name, which decide what the
        /// selectors offer and what PageClear and SearchClear reset.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        private SettingMultiFireViewModel_Device _multiFireViewModel_Device;

        /// <summary>
        /// One-based index of the five-button group on screen. Group g covers pages 5g-4 to 5g, so
        /// group 3 means pages 11 to 15.
        /// </summary>
        private int _pageBtnGroupCount = 1;
        /// <summary>
        /// When true, GetDevices re-counts the matching rows and SetDevices recomputes LastPage and
        /// the button layout. ListPaginationReset sets it to true; paging, sorting and edits set it
        /// to false, and it stays false until the next reset.
        /// </summary>
        private bool _totalRefresh = true;
        /// <summary>
        /// The column and direction are passed straight to the list query, and CmdListOrderChange
        /// is the only place that changes them.
        /// </summary>
        private string _listOrderColumn = "mac"; // 기본 정렬 컬럼
        private string _listOrderState = "DESC"; // 기본 정렬 상태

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
        public int Total
        {
            get => _total;
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }
        /// <summary>
        /// One-based page index. It is passed to the list query and also used to number the rows in
        /// SetDevices.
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
        /// <summary>
        /// Computed in SetDevices as Total divided by 10, rounded up. It is 0 when nothing matches.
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

        public string TxtDeviceMac
        {
            get => _txtDeviceMac;
            set
            {
                _txtDeviceMac = value;
                OnPropertyChanged(nameof(TxtDeviceMac));
            }
        }
        public string TxtDeviceName
        {
            get => _txtDeviceName;
            set
            {
                _txtDeviceName = value;
                OnPropertyChanged(nameof(TxtDeviceName));
            }
        }
        public string TxtDeviceType
        {
            get => _txtDeviceType;
            set
            {
                _txtDeviceType = value;
                OnPropertyChanged(nameof(TxtDeviceType));
            }
        }
        public bool ShowDetailSearch
        {
            get => _showDetailSearch;
            set
            {
                _showDetailSearch = value;
                OnPropertyChanged(nameof(ShowDetailSearch));
            }
        }
        public string SelectedDeviceTypeSearch
        {
            get => _selectedDeviceTypeSearch;
            set
            {
                _selectedDeviceTypeSearch = value;
                OnPropertyChanged(nameof(SelectedDeviceTypeSearch));
            }
        }
        public string TxtMacAndNameSearch
        {
            get => _txtMacAndNameSearch;
            set
            {
                _txtMacAndNameSearch = value;
                OnPropertyChanged(nameof(TxtMacAndNameSearch));
            }
        }
        public bool EnableMacAndNameSearch
        {
            get => _enableMacAndNameSearch;
            set
            {
                _enableMacAndNameSearch = value;
                OnPropertyChanged(nameof(EnableMacAndNameSearch));
            }

        }
        public bool EnableDeviceMac
        {
            get => _enableDeviceMac;
            set
            {
                _enableDeviceMac = value;
                OnPropertyChanged(nameof(EnableDeviceMac));
            }
        }
        public bool EnableBuilding
        {
            get => _enableBuilding;
            set
            {
                _enableBuilding = value;
                OnPropertyChanged(nameof(EnableBuilding));
            }
        }
        public bool EnableFloor
        {
            get => _enableFloor;
            set
            {
                _enableFloor = value;
                OnPropertyChanged(nameof(EnableFloor));
            }
        }
        public bool EnableBuildingSearch
        {
            get => _enableBuildingSearch;
            set
            {
                _enableBuildingSearch = value;
                OnPropertyChanged(nameof(EnableBuildingSearch));
            }
        }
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
        /// SetDevices clears and refills this same collection in place, so the setter's change
        /// check only matters when a different collection is assigned from outside.
        /// </summary>
        public ObservableCollection<SOLDERAGatewayDataObject> Devices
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
        public ObservableCollection<SOLDERAGatewayDataObject> SelectedDevice_List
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
        public SOLDERAGatewayDataObject? SelectedDevice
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
        /// <summary>
        /// Rebuilt as a new collection by GetSiteInfo on every load instead of being cleared.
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
        /// This setter has no equality check, unlike the search selectors. Assigning a site, even
        /// the same one, always runs CmdSiteChanged, which clears building and floor and reloads
        /// buildings.
        /// </summary>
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
        /// The equality guard stops a repeated assignment from resetting the pager and re-querying.
        /// Any real change cascades through CmdSiteSearchChanged into a building reload and a new
        /// device fetch.
        /// </summary>
        public SiteDataObject SelectedSiteSearch
        {
            get => _selectedSiteSearch;
            set
            {
                if (_selectedSiteSearch == value)
                    return;  // 값이 동일하면 아무 작업도 하지 않음

                _selectedSiteSearch = value;
                OnPropertyChanged(nameof(SelectedSiteSearch));
                CmdSiteSearchChanged();
            }
        }
        public ObservableCollection<BuildingDataObject> BuildingCategories
        {
            get => _buildingCategories;
            set
            {
                _buildingCategories = value;
                OnPropertyChanged(nameof(BuildingCategories));
            }
        }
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
        /// No equality check here either, so each assignment runs CmdBuildingChanged. For a
        /// non-null building that clears the floor and reloads the floors.
        /// </summary>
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
        /// <summary>
        /// Guarded like the site search setter; a real change reloads the search floors and
        /// refetches the list.
        /// </summary>
        public BuildingDataObject SelectedBuildingSearch
        {
            get => _selectedBuildingSearch;
            set
            {
                if (_selectedBuildingSearch == value)
                    return;  // 값이 동일하면 아무 작업도 하지 않음

                _selectedBuildingSearch = value;
                OnPropertyChanged(nameof(SelectedBuildingSearch));
                CmdBuildingSearchChanged();
            }
        }
        public ObservableCollection<FloorDataObject> FloorCategories
        {
            get => _floorCategories;
            set
            {
                _floorCategories = value;
                OnPropertyChanged(nameof(FloorCategories));
            }
        }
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
        /// Unlike the other selectors this setter starts nothing. The floor is only read when
        /// saving, where its id becomes the device's floor_id.
        /// </summary>
        public FloorDataObject SelectedFloor
        {
            get => _selectedFloor;
            set
            {
                _selectedFloor = value;
                OnPropertyChanged(nameof(SelectedFloor));
            }
        }
        /// <summary>
        /// A non-null floor change resets the pager and re-queries. Clearing it to null does not.
        /// </summary>
        public FloorDataObject SelectedFloorSearch
        {
            get => _selectedFloorSearch;
            set
            {
                if (_selectedFloorSearch == value)
                    return;  // 값이 동일하면 아무 작업도 하지 않음

                _selectedFloorSearch = value;
                OnPropertyChanged(nameof(SelectedFloorSearch));
                CmdFloorSearchChanged();
            }
        }

        /// <summary>
        /// Replaced wholesale on page load and when the device selection is cleared, so the type
        /// combo box always offers the same two entries.
        /// </summary>
        public ObservableCollection<String> DeviceTypes
        {
            get => _deviceTypes;
            set
            {
                _deviceTypes = value;
                OnPropertyChanged(nameof(DeviceTypes));
            }
        }

        // 리스트 컨트롤 커맨드
        public ICommand DeviceChangedCommand { get; set; }
        public ICommand DeviceTypeSearchChangedCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ShowDetailSearchCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }
        public ICommand ListPageControlCommand { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }

        /// <summary>
        /// Takes the parent device view model, which supplies the main window view model, and the
        /// page view whose Loaded event drives the initial fill. The commands are wired here
        /// because the view binds to them.
        /// </summary>
        public SettingMultiFireViewModel_Device_Gateway(SettingMultiFireViewModel_Device multiFireViewModel_Device, SettingMultiFire_Device_Gateway multiFire_Device_Gateway)
        {
            _multiFireViewModel_Device = multiFireViewModel_Device;
            _multiFire_Device_Gateway = multiFire_Device_Gateway;
            _mainWindowViewModel = multiFireViewModel_Device._mainWindowViewModel;

            DeviceChangedCommand = new RelayCommand(CmdDeviceChanged);
            DeviceTypeSearchChangedCommand = new RelayCommand(CmdDeviceTypeSearchChanged);
            SearchCommand = new RelayCommand(CmdSearch);
            ShowDetailSearchCommand = new RelayCommand(CmdShowDetailSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            // The handler runs on every Loaded event of the page, so each visit clears the form
            // and reloads the sites.
            _multiFire_Device_Gateway.Loaded += _multiFire_Device_Gateway_Loaded;
        }

        // 페이지가 로드됐을 때 동작 정의
        private async void _multiFire_Device_Gateway_Loaded(object sender, RoutedEventArgs e)
        {
            // Both clears run before the sites are loaded, so any earlier selection or search text
            // is dropped. Which selectors are cleared depends on the user's level.
            PageClear();
            SearchClear();

            DeviceTypes = new ObservableCollection<String>()
            {
                "MGW-100",
                "AGW-400M"
            };

            // Level 1 has no preselected site, so the list is fetched here. For other levels
            // GetSiteInfo assigns SelectedSiteSearch, and its setter triggers the reset and fetch
            // through CmdSiteSearchChanged.
            if (_mainWindowViewModel.user.level == 1)
            {
                await GetSiteInfo();
                ListPaginationReset();
                await GetDevices();
            }
            else
            {
                // The device list for these levels comes from the setter cascade.
                // CmdSiteSearchChanged is async void, so its fetch is not awaited here.
                await GetSiteInfo();
            }
        }

        // 입력 셀렉트 박스 변경 시
        private async void CmdSiteChanged()
        {
            // A non-null site clears building and floor first, so a floor from another site cannot
            // stay selected. The buildings for the new site are then loaded.
            if (SelectedSite != null)                   // 사이트 선택 변화 시
            {
                SelectedBuilding = null;
                SelectedFloor = null;
                EnableBuilding = true;
                await GetBuildingInfo();
            }
            // This check runs after the building load. For levels that get a building preselected
            // in GetBuildingInfo the building is already set, so the floor picker stays enabled;
            // otherwise floor selection stays off until a building is picked.
            if (SelectedBuilding == null)               // 사이트 미선택 시
                EnableFloor = false;
        }
        private async void CmdBuildingChanged()
        {
            // Null assignments, as made by PageClear and CmdSiteChanged, fall through without
            // loading floors.
            if (SelectedBuilding != null)               // 시설 선택 변화 시
            {
                SelectedFloor = null;
                EnableFloor = true;
                await GetFloorInfo();
            }
        }

        // 검색 셀렉트 박스 변경 시
        private async void CmdSiteSearchChanged()
        {
            // The order matters. The child search selections are cleared before the pager is
            // reset, and buildings are loaded before the list query, so the query sees only the
            // new site filter.
            if (SelectedSiteSearch != null)            // 사이트 선택 변화 시
            {
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;

                // Resets to page 1 and marks the total for re-counting, since the filter changed
                // the number of matching rows.
                ListPaginationReset();
                await GetBuildingSearchInfo();
                await GetDevices();
            }
            // Runs for null as well. Clearing the site search, as SearchClear does for level 1,
            // disables the floor search without any query.
            if (SelectedBuildingSearch == null)        // 사이트 미선택 시
                EnableFloorSearch = false;
        }
        private async void CmdBuildingSearchChanged()
        {
            // Same pattern one level down: clear the floor filter, load the floors for this
            // building, then re-query from page 1.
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
            // Only a non-null floor re-queries. Clearing it to null leaves the list as it is until
            // another change or search.
            if (SelectedFloorSearch != null)
            {
                ListPaginationReset();
                await GetDevices();
            }
        }
        private async void CmdDeviceTypeSearchChanged()
        {
            // SearchClear sets this property to a non-null value, but it is a plain property, so
            // that assignment does not reach here. Only the command bound to the combo box calls
            // this method.
            if (SelectedDeviceTypeSearch != null)
            {
                ListPaginationReset();
                await GetDevices();
            }
        }

        // DB에서 사이트, 시설, 층을 가져옴
        private async Task GetSiteInfo()
        {
            // Starts from an empty collection so the lower levels can add their single site to it.
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if (_mainWindowViewModel.user.level == 1)                  // 시스템 관리자
            {
                List<SiteDataObject> siteDataObjectList = await selectQuery_Postgre.GetSiteDataListAsync();

                // Copies only id and name into new SiteDataObject instances, so any other fields
                // of the query result are not carried into the picker.
                SiteCategories = new ObservableCollection<SiteDataObject>(siteDataObjectList.Select(x => new SiteDataObject(x.id) { name = x.name }));
            }
            else if (_mainWindowViewModel.user.level == 2)       // 프로젝트 관리자
            {
                // Non-system levels see only their own site, built from the logged-in user's
                // fields instead of a query.
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });

                // Selecting the only site starts both cascades: CmdSiteChanged loads the edit-side
                // buildings, and CmdSiteSearchChanged loads the search-side buildings and fetches
                // the device list.
                SelectedSite = SiteCategories[0];
                SelectedSiteSearch = SiteCategories[0];
            }
            else // 시설 및 층 관리자
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });

                SelectedSite = SiteCategories[0];
                SelectedSiteSearch = SiteCategories[0];
            }
        }
        private async Task GetBuildingInfo()
        {
            // Without a site there is nothing to query, and BuildingCategories keeps its previous
            // contents.
            if (SelectedSite != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                // Levels 1 and 2 both get every building of the selected site from the database;
                // the two branches run the same query.
                if (_mainWindowViewModel.user.level == 1)                  // 시스템 관리자
                {
                    List<BuildingDataObject> buildingDataObjectList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);

                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingDataObjectList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else if (_mainWindowViewModel.user.level == 2)       // 프로젝트 관리자
                {
                    List<BuildingDataObject> buildingDataObjectList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);

                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingDataObjectList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else // 시설 및 층 관리자
                {
                    // Facility and floor managers get only their own building, taken from the
                    // user's fields, and it is selected at once. That selection starts
                    // CmdBuildingChanged, which loads its floors.
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });

                    SelectedBuilding = BuildingCategories[0];
                }
            }
        }
        private async Task GetFloorInfo()
        {
            if (SelectedBuilding != null)
            {
                // Floors are looked up by both the building id and its site id. Each result is
                // copied with site, building and floor ids plus name and no.
                List<FloorDataObject> floorDataObjectList = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuilding.id, SelectedBuilding.site_id);

                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(floorDataObjectList.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }
        private async Task GetBuildingSearchInfo()
        {
            // Mirrors GetBuildingInfo for the search bar but fills BuildingSearchCategories, so
            // edit-side choices are not affected.
            if (SelectedSiteSearch != null)
            {
                BuildingSearchCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user.level == 1)                  // 시스템 관리자
                {
                    List<BuildingDataObject> buildingDataObjectList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(buildingDataObjectList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else if (_mainWindowViewModel.user.level == 2)       // 프로젝트 관리자
                {
                    List<BuildingDataObject> buildingDataObjectList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(buildingDataObjectList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else // 시설 및 층 관리자
                {
                    // Selecting the single building starts CmdBuildingSearchChanged, which loads
                    // the search floors and fetches the list again with the building filter.
                    BuildingSearchCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });

                    SelectedBuildingSearch = BuildingSearchCategories[0];
                }
            }
        }
        private async Task GetFloorSearchInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                // Loads the floors for the search building in the same way GetFloorInfo does,
                // keyed by building id and site id.
                List<FloorDataObject> floorDataObjectList = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);

                FloorSearchCategories = new ObservableCollection<FloorDataObject>();
                FloorSearchCategories = new ObservableCollection<FloorDataObject>(floorDataObjectList.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }

        // 이벤트 핸들
        internal void deviceCreate()
        {
            // Clearing the form also sets SelectedDevice to null, so the next deviceSave inserts a
            // new device instead of updating.
            PageClear();
        }
        internal async void deviceSave(System.Collections.IEnumerable selectedItems)
        {
            // Collects only SOLDERAGatewayDataObject items from the selection and ignores anything
            // else. More than one selected row blocks the save, because the form edits a single
            // device.
            SelectedDevice_List = new ObservableCollection<SOLDERAGatewayDataObject>();
            foreach (var item in selectedItems)
            {
                if (item is SOLDERAGatewayDataObject selectedItem)
                {
                    SelectedDevice_List.Add(selectedItem);
                }
            }
            // 일괄 수정 필터링
            if (SelectedDevice_List.Count >= 2)
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("에러", "2개 이상의 디바이스를 동시에 수정할 수 없습니다.", "");
                messageDialog.ShowDialog();
                return;
            }

            // 수정 필터링
            if (string.IsNullOrWhiteSpace(TxtDeviceMac))
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("에러", "MAC을 입력해주세요.", "");
                messageDialog.ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(TxtDeviceName))
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("에러", "디바이스 이름을 입력해주세요.", "");
                messageDialog.ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(TxtDeviceType))
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("에러", "디바이스 타입을 선택해주세요.", "");
                messageDialog.ShowDialog();
                return;
            }
            // 입력 셀렉트 박스 필터링
            if (SelectedSite == null)
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("에러", "사이트를 선택해주세요.", "");
                messageDialog.ShowDialog();
                return;
            }
            if (SelectedBuilding == null)
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("에러", "시설을 선택해주세요.", "");
                messageDialog.ShowDialog();
                return;
            }
            if (SelectedFloor == null)
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("에러", "층을 선택해주세요.", "");
                messageDialog.ShowDialog();
                return;
            }

            // Mac누락하고 텍스트로 입력하는 것 필터링
            UInt32 deviceMac = 0;
            // Convert.ToUInt32 throws on non-numeric text such as "12ab" and on values above
            // 4294967295. Both exceptions are caught and shown as one message.
            try
            {
                deviceMac = Convert.ToUInt32(TxtDeviceMac);
            }
            catch
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("에러", "MAC은 숫자만 들어갈수 있습니다.", "");
                messageDialog.ShowDialog();
                return;
            }

            // The confirmation comes only after all checks pass, so the user is asked only about
            // input that can actually be saved.
            MessageBoxYesNoWindow messageYesNoDialog = new MessageBoxYesNoWindow("", "해당 디바이스를 저장하시겠습니까?", "");
            bool? result = messageYesNoDialog.ShowDialog();

            // A dialog closed without a choice returns null, which GetValueOrDefault turns into
            // false, so it counts as no.
            bool isYes = result.GetValueOrDefault();

            if (isYes)
            {
                // The branch is chosen by whether a row was loaded into the form through
                // CmdDeviceChanged, not by whether the MAC already exists.
                if (SelectedDevice == null) // 새로운 장비 추가
                {
                    // 맥 주소 중복 필터링
                    if (await selectQuery_Postgre.GetFireGatewayDuplicateCountAsync(TxtDeviceMac) > 0)
                    {
                        MessageBoxWindow messageDialog = new MessageBoxWindow("에러", "중복된 MAC입니다", "다른 MAC으로 입력해주세요 ");
                        messageDialog.ShowDialog();
                        return;
                    }

                    // A new device carries the parsed MAC, the selected type, an empty third
                    // argument, the name, and the ids of the selected site and floor.
                    SOLDERAGatewayDataObject gatewayDataObject = new SOLDERAGatewayDataObject(deviceMac, TxtDeviceType, "");
                    gatewayDataObject.name = TxtDeviceName; ;
                    gatewayDataObject.site_id = SelectedSite.id;
                    gatewayDataObject.floor_id = SelectedFloor.id;

                    // DB에 저장
                    int result2 = await insertQuery_Postgre.InsertFireGatewayDataAsync(gatewayDataObject);

                    // InsertResult already showed the failure message, so the method just stops
                    // and keeps the form as it is.
                    if (!InsertResult(result2)) // 저장 실패시 
                        return;

                    // A new row changes the count, so the pager is reset to page 1 with a
                    // re-count. MAC and name are then cleared, while type and location stay
                    // selected.
                    ListPaginationReset();

                    TxtDeviceMac = "";
                    TxtDeviceName = "";
                }
                else                        // 기존의 장비 수정
                {
                    // The update object carries the MAC, type, name and floor id. The MAC field is
                    // disabled while editing, so its value is the loaded device's own MAC.
                    SOLDERAGatewayDataObject gatewayDataObject = new SOLDERAGatewayDataObject(deviceMac, TxtDeviceType, "");
                    gatewayDataObject.name = TxtDeviceName;;
                    gatewayDataObject.floor_id = SelectedFloor.id;

                    // DB에 저장
                    int result2 = await updateQuery_Postgre.UpdateFireGatewayDataAsync(gatewayDataObject);

                    if (!UpdateResult(result2)) // 저장 실패시 
                        return;

                    // An edit does not change the number of rows, so the current page is refetched
                    // without re-counting. PageClear then empties the form and drops the
                    // selection.
                    _totalRefresh = false;
                    PageClear();
                }
                // Runs after both paths, so the grid reflects the insert or update once the result
                // message has been shown.
                await GetDevices();
            }
        }
        internal async void deviceDelete(System.Collections.IEnumerable selectedItems)
        {
            // SelectedDevice must be set even for a multi-row delete. If it is set but no gateway
            // item is in the selection, neither branch below runs and nothing happens.
            SelectedDevice_List = new ObservableCollection<SOLDERAGatewayDataObject>();
            foreach (var item in selectedItems)
            {
                if (item is SOLDERAGatewayDataObject selectedItem)
                {
                    SelectedDevice_List.Add(selectedItem);
                }
            }
            if (SelectedDevice == null) // 장비 선택이 안되어있을시
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("에러", "삭제할 디바이스를 선택해주세요.", "");
                messageDialog.ShowDialog();
                return;
            }

            if (SelectedDevice_List.Count == 1) // 기존의 장비 삭제
            {
                // The confirmation text joins the device name with its MAC in parentheses, for
                // example "Gateway A(1234)".
                MessageBoxYesNoWindow messageYesNoDialog = new MessageBoxYesNoWindow("", SelectedDevice.name + "(" + SelectedDevice.mac.ToString() + ")", "디바이스를 삭제하시겠습니까?");
                bool? result = messageYesNoDialog.ShowDialog();

                bool isYes = result.GetValueOrDefault();

                if (isYes)
                {
                    int result2 = await deleteQuery_Postgre.DeleteFireGatewayDataAsync(SelectedDevice);

                    if (!DeleteResult(result2)) // 삭제 실패시 
                        return;

                    PageClear();
                    ListPaginationReset();

                    await GetDevices();
                }
            }
            else if (SelectedDevice_List.Count >= 2)
            {
                // The count of selected rows is put into the confirmation text.
                MessageBoxYesNoWindow messageYesNoDialog = new MessageBoxYesNoWindow("", SelectedDevice_List.Count.ToString() + "개 디바이스들을 삭제하시겠습니까?", "");
                bool? result = messageYesNoDialog.ShowDialog();

                bool isYes = result.GetValueOrDefault();

                if (isYes)
                {
                    // Rows are deleted one awaited call at a time, in selection order. The summary
                    // message follows the loop.
                    foreach (SOLDERAGatewayDataObject data in SelectedDevice_List)
                    {
                        // 리스트에 있는 정보대로 db에서 삭제해줌
                        int result2 = await deleteQuery_Postgre.DeleteFireGatewayDataAsync(data);
                    }

                    MessageBoxWindow messageDialog = new MessageBoxWindow("알림", "일괄 삭제를 완료하였습니다.", "");
                    messageDialog.ShowDialog();

                    // After deleting, the form is cleared and the list goes back to page 1 with a
                    // fresh count, since rows were removed.
                    PageClear();
                    ListPaginationReset();

                    await GetDevices();
                }
            }
        }
        private async void CmdDeviceChanged()
        {
            // Fills the form from the clicked row. The rows built in SetDevices carry only site,
            // building and floor names, so the pickers are matched by name, and FirstOrDefault
            // leaves a picker null when no name matches.
            if (SelectedDevice != null)
            {
                TxtDeviceMac = SelectedDevice.mac.ToString();
                TxtDeviceName = SelectedDevice.name;
                TxtDeviceType = SelectedDevice.type;

                SelectedSite = SiteCategories.FirstOrDefault(x => x.name == SelectedDevice.site_name);
                // Setting SelectedSite already starts CmdSiteChanged. This explicit await makes
                // sure BuildingCategories is filled before it is searched on the next line.
                await GetBuildingInfo();
                SelectedBuilding = BuildingCategories.FirstOrDefault(x => x.name == SelectedDevice.building_name);
                // Likewise, the floors for the matched building are awaited before FloorCategories
                // is searched.
                await GetFloorInfo();
                SelectedFloor = FloorCategories.FirstOrDefault(x => x.name == SelectedDevice.floor_name);

                // The MAC is locked while an existing row is loaded, so the value saved through
                // the update path is the row's own MAC.
                EnableDeviceMac = false;
            }
            else
            {
                // With no selection, the type list is rebuilt with the same two entries used on
                // page load.
                DeviceTypes = new ObservableCollection<String>()
                                                {
                                                    "MGW-100",
                                                    "AGW-400M",
                                                };
            }
        }
        private async void CmdSearch()
        {
            // A search always starts from page 1 and re-counts, using whatever text and filters
            // are currently set.
            ListPaginationReset();
            await GetDevices();
        }
        private void CmdShowDetailSearch()
        {
            // While the detail search panel is open the MAC/name box is disabled. Its text stays
            // in TxtMacAndNameSearch and is still passed to the queries.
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
        private async void CmdSearchReset()
        {
            // 리스트 초기화
            ListPaginationReset();
            // 콤보박스 초기화
            SearchClear();

            // The pager is reset first so this fetch re-counts. Clearing the site search inside
            // SearchClear does not query on its own, so this is the only fetch.
            await GetDevices();
        }
        private async void CmdListPageControl(string parameter)
        {
            // Parameter codes: 1 first page, 2 previous, 3 next, 4 last. Any other value returns
            // without a fetch.
            int num = Convert.ToInt32(parameter);
            if (num == 1)   //  맨쳇 페이지
            {
                if (CurrentPage == 1) // 첫 페이지면 동작 안함
                    return;

                // Jumping to the start resets to group 1, so getPageVisibility lays out the
                // buttons for pages 1 to 5 before they are numbered 1 to 5.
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
            else if (num == 2) // 이전 페이지
            {
                if (CurrentPage == 1) // 첫 페이지에서 이전 버튼을 누른 경우 아무 동작도 하지 않음
                    return;

                // Going back from the first button of a group moves to the previous group. For
                // example, with LastPage 12, page 11 becomes page 10 in group 2, and the buttons
                // show 6 to 10 with button 5 checked.
                if (IsCheckPageBtn1)                // 1이 선택되어 있을 때 이전 페이지 그룹으로 이동
                {
                    // Button 5 is checked before CurrentPage moves, so the later numbering counts
                    // down from the new page: NumPageBtn5 is CurrentPage and NumPageBtn1 is
                    // CurrentPage-4.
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
                else if (IsCheckPageBtn2)           // 2가 선택되어 있을 때 1로 이동
                {
                    IsCheckPageBtn1 = true;
                    CurrentPage -= 1;
                }
                else if (IsCheckPageBtn3)           // 3이 선택되어 있을 때 2로 이동
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage -= 1;
                }
                else if (IsCheckPageBtn4)           // 4가 선택되어 있을 때 3으로 이동
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage -= 1;
                }
                else if (IsCheckPageBtn5)           // 5가 선택되어 있을 때 4로 이동
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage -= 1;
                }
            }
            else if (num == 3) // 다음 페이지
            {
                // Paging forward stops at LastPage, and also when LastPage is 0 after an empty
                // result.
                if (CurrentPage >= LastPage) // 마지막 페이지에서 동작 안함
                    return;

                // Within a group, "next" only moves the check flag one button right and increments
                // the page; the button numbers stay unchanged.
                if (IsCheckPageBtn1)                // 1이 선택되어 있을 때 2로 이동
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage += 1;
                }
                else if (IsCheckPageBtn2)           // 2가 선택되어 있을 때 3으로 이동
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage += 1;
                }
                else if (IsCheckPageBtn3)           // 3이 선택되어 있을 때 4으로 이동
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage += 1;
                }
                else if (IsCheckPageBtn4)           // 4가 선택되어 있을 때 5으로 이동
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage += 1;
                }
                else if (IsCheckPageBtn5)           // 5가 선택되어 있을 때 다음 그룹의 첫 페이지로 이동
                {
                    // Leaving button 5 starts a new group. With LastPage 12, page 10 becomes 11 in
                    // group 3, getPageVisibility shows only two buttons, and they are numbered 11
                    // and 12.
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
            else if (num == 4) // 마지막 페이지
            {
                if (CurrentPage >= LastPage) // 마지막 페이지에서 동작 안함
                    return;

                // The target group is LastPage divided by 5, rounded up. For example, 12 pages
                // gives group 3, and exactly 10 pages gives group 2.
                CurrentPage = LastPage;  // 마지막 페이지로 설정

                if (LastPage % 5 > 0)
                {
                    _pageBtnGroupCount = (LastPage / 5) + 1;
                }
                else
                {
                    _pageBtnGroupCount = LastPage / 5;
                }

                // With five or fewer pages the layout from SetDevices is already right, so
                // visibility is not recomputed.
                if (LastPage > 5)
                    getPageVisibility();

                // The rightmost visible button gets the last page and the others count down from
                // it. With LastPage 12 only buttons 1 and 2 are visible, so button 2 is checked
                // and the buttons read 11 and 12.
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
                // Unknown codes leave the page and the list untouched.
                return;
            }
            // Paging never changes the row count, so only the requested page is fetched and
            // LastPage and the button layout stay as they were.
            _totalRefresh = false;
            await GetDevices();
        }
        private async void CmdListPageChange(object parameter)
        {
            // The parameter is the clicked button's page number. Clicking the page already shown
            // does nothing, and any other page is fetched without re-counting.
            if (Convert.ToInt32(parameter) == CurrentPage) // 같은 페이지를 누른 경우 아무 동작도 하지 않음
                return;

            CurrentPage = Convert.ToInt32(parameter);
            _totalRefresh = false;
            await GetDevices();
        }
        private async void CmdListOrderChange(string parameter)
        {
            // Codes 1 to 8 pick a column: type, mac, name, site_name, building_name, floor_name,
            // create_date or update_date. Anything else goes back to the default mac DESC.
            int num = Convert.ToInt32(parameter);
            if (num == 1)
            {
                _listOrderColumn = "type";
                // The direction flips on every click, even when the column changes. For example,
                // mac DESC followed by a click on name gives name ASC.
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (num == 2)
            {
                _listOrderColumn = "mac";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (num == 3)
            {
                _listOrderColumn = "name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (num == 4)
            {
                _listOrderColumn = "site_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (num == 5)
            {
                _listOrderColumn = "building_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (num == 6)
            {
                _listOrderColumn = "floor_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (num == 7)
            {
                _listOrderColumn = "create_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (num == 8)
            {
                _listOrderColumn = "update_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else
            {
                _listOrderColumn = "mac";
                _listOrderState = "DESC";
            }

            // Sorting keeps the current page and the count. Only that page is fetched again in the
            // new order.
            _totalRefresh = false;
            await GetDevices();
        }

        //db 겟
        internal async Task GetDevices()
        {
            // 리스트 컨트롤
            if (_totalRefresh == true)
                Total = await selectQuery_Postgre.GetMultiFireGatewayCountAsync(TxtMacAndNameSearch, SelectedDeviceTypeSearch, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

            // The count query runs only when _totalRefresh is true. The page query always runs
            // with the current page, sort, text search, type and site/building/floor search
            // selections, and a page size of 10 that matches the division in SetDevices.
            List<SOLDERAGatewayDataObject> list = new List<SOLDERAGatewayDataObject>();
            // 리스트 가져오기
            list = await selectQuery_Postgre.GetMultiFireGatewayDataListAsync(CurrentPage, _listOrderColumn, _listOrderState, TxtMacAndNameSearch, SelectedDeviceTypeSearch, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, 10);
            SetDevices(list);
        }
        // 객체 세팅
        private void SetDevices(List<SOLDERAGatewayDataObject> gatewayDataList)
        {
            // The page count and button layout are rebuilt only after a re-count. Examples: Total
            // 23 gives LastPage 3, Total 20 gives 2, and Total 0 gives 0.
            if (_totalRefresh == true)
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

                // After a re-count the list is on page 1, so the first button is marked as
                // current.
                IsCheckPageBtn1 = true;
            }

            // The same Devices collection is cleared and refilled, so the grid's binding stays
            // attached and only the rows change.
            Devices.Clear();
            for (int i = 0; i < gatewayDataList.Count; i++)
            {
                // Each row is a new object holding only the displayed fields. SequenceNum counts
                // across pages: on page 3, the first row (i = 0) gets 3*10-10+0+1 = 21.
                Devices.Add(new SOLDERAGatewayDataObject(gatewayDataList[i].mac, gatewayDataList[i].type, gatewayDataList[i].create_date)
                {
                    SequenceNum = CurrentPage * 10 - 10 + i + 1,
                    name = gatewayDataList[i].name,
                    site_name = gatewayDataList[i].site_name,
                    building_name = gatewayDataList[i].building_name,
                    floor_name = gatewayDataList[i].floor_name,
                    update_date = gatewayDataList[i].update_date
                });
            }
        }

        // 쿼리 실행 여부 메세지 박스
        private bool InsertResult(int result)
        {
            // A result of zero or less counts as failure. Either way the user sees a message, and
            // the bool tells the caller whether to continue.
            if (result <= 0)
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("에러", "신규저장을 실패하였습니다.", "");
                messageDialog.ShowDialog();
                return false;
            }
            else
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("알림", "신규저장을 완료하였습니다.", "");
                messageDialog.ShowDialog();
                return true;
            }
        }
        /// <summary>
        /// Same rule as InsertResult: zero or less means the update failed, and the caller stops on
        /// false.
        /// </summary>
        private bool UpdateResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("에러", "저장을 실패하였습니다.", "");
                messageDialog.ShowDialog();
                return false;
            }
            else
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("알림", "저장을 완료하였습니다.", "");
                messageDialog.ShowDialog();
                return true;
            }
        }
        /// <summary>
        /// Same rule for deletes: zero or less means failure.
        /// </summary>
        private bool DeleteResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("에러", "삭제를 실패하였습니다.", "");
                messageDialog.ShowDialog();
                return false;
            }
            else
            {
                MessageBoxWindow messageDialog = new MessageBoxWindow("알림", "삭제를 완료하였습니다.", "");
                messageDialog.ShowDialog();
                return true;
            }
        }

        // 페이지 초기화
        private void PageClear()
        {
            // The thresholds nest. Level 1 clears floor, building and site; level 2 clears floor
            // and building; level 3 clears only the floor; higher levels keep all three.
            // Selections fixed by a user's role are kept this way.
            if (_mainWindowViewModel.user.level <= 3)
                SelectedFloor = null;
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
        private void SearchClear()
        {
            // Uses the same level thresholds as PageClear, but for the search selectors, so
            // role-fixed search filters survive a reset.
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

            TxtMacAndNameSearch = "";
            // The type filter is set to "전체", and that value is what the count and list queries
            // receive until another type is chosen.
            SelectedDeviceTypeSearch = "전체";

        }
        internal void ListPaginationReset()
        {
            // Restores the first group's numbering and page 1. Callers invoke it before GetDevices
            // whenever the filter or row count changes.
            NumPageBtn1 = 1;
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;
            _pageBtnGroupCount = 1;

            CurrentPage = 1;
            // Setting this makes the next GetDevices re-count and SetDevices rebuild LastPage and
            // the button layout.
            _totalRefresh = true;
        }

        // 페이지 번호 디자인 보여주기 여부
        public void getPageVisibility()
        {
            // Only the group that holds the last page can be partial. For example, LastPage 13 in
            // group 3 (13 < 15) shows 13 % 5 = 3 buttons, while any earlier group shows all five.
            if (LastPage < (_pageBtnGroupCount) * 5)
            {
                // LastPage 0 (no rows) also shows one button, numbered with the current page.
                if ((LastPage % 5) == 1 || LastPage == 0)
                {
                    NumPageBtn1 = CurrentPage;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Collapsed;
                    VISI_PageBtn3 = Visibility.Collapsed;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                    return;
                }
                else if ((LastPage % 5) == 2)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Collapsed;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                    return;
                }
                else if ((LastPage % 5) == 3)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Visible;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                    return;
                }
                else if ((LastPage % 5) == 4)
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
                    return;
                }
                else
                {
                    // This branch covers a remainder of 0 while LastPage is still below the
                    // group's end, and it shows all five buttons.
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
                return;
            }

            // Any group that ends at or before LastPage shows all five buttons. Their numbers are
            // set by the caller, not here.
            VISI_PageBtn1 = Visibility.Visible;
            VISI_PageBtn2 = Visibility.Visible;
            VISI_PageBtn3 = Visibility.Visible;
            VISI_PageBtn4 = Visibility.Visible;
            VISI_PageBtn5 = Visibility.Visible;

        }
    }
}
