/*
 * Backs a WPF settings page for tag gateway devices. It lists gateway rows from a PostgreSQL
 * database one page at a time, filters them by text, site, building, floor, area and type, and
 * inserts, updates or deletes a device using SQL strings built here. There are two parallel
 * site→building→floor→area selection chains: one for the edit form (SelectedSite and the others)
 * and one for the search bar (the …Search properties). In each chain a setter runs a Cmd…Changed
 * handler that clears the lower levels and loads the next list. The device list is loaded by
 * GetDevices, which reads the search selections, sortQuery and CurrentPage, and then by
 * SetDevices. The paging state is shared by the page commands, getPageVisibility and
 * ListPaginationReset, and the user's level decides which sites and buildings are offered and
 * whether rows are limited to one site.
 */
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Services;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.Windows;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// Takes the main window view model from the parent SettingTagViewModel_Device and waits for
    /// the view's Loaded event, so nothing is fetched from the database until the control is shown.
    /// </summary>
    class SettingTagViewModel_Device_Gateway : NotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the logged-in user (level, site, building and their names). Every combo-filling
        /// branch, PageClear, SearchClear and the site restriction in GetDevices read this user.
        /// </summary>
        private MainWindowViewModel mainWindowViewModel;
        private SettingTagViewModel_Device settingTagViewModel_Device;
        /// <summary>
        /// The view this model serves; the only thing used from it here is its Loaded event.
        /// </summary>
        private SettingTag_Device_Gateway settingTag_Device_Gateway;

        /// <summary>
        /// Loads the site, building, floor and area lists. The device list and all writes go
        /// through the shared query client instance instead.
        /// </summary>
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        #region Public 변수

        // Visibility 위치 바인딩
        private Visibility _visi_PageBtn1 = Visibility.Visible;
        /// <summary>
        /// Visibility of the five numbered page buttons. getPageVisibility collapses the trailing
        /// ones when the current five-page group goes past LastPage.
        /// </summary>
        public Visibility VISI_PageBtn1 { get => this._visi_PageBtn1; set { this._visi_PageBtn1 = value; OnPropertyChanged("VISI_PageBtn1"); } }
        private Visibility _visi_PageBtn2 = Visibility.Visible;
        public Visibility VISI_PageBtn2 { get => this._visi_PageBtn2; set { this._visi_PageBtn2 = value; OnPropertyChanged("VISI_PageBtn2"); } }
        private Visibility _visi_PageBtn3 = Visibility.Visible;
        public Visibility VISI_PageBtn3 { get => this._visi_PageBtn3; set { this._visi_PageBtn3 = value; OnPropertyChanged("VISI_PageBtn3"); } }
        private Visibility _visi_PageBtn4 = Visibility.Visible;
        public Visibility VISI_PageBtn4 { get => this._visi_PageBtn4; set { this._visi_PageBtn4 = value; OnPropertyChanged("VISI_PageBtn4"); } }
        private Visibility _visi_PageBtn5 = Visibility.Visible;
        public Visibility VISI_PageBtn5 { get => this._visi_PageBtn5; set { this._visi_PageBtn5 = value; OnPropertyChanged("VISI_PageBtn5"); } }

        private bool _isCheckPageBtn1 = true;
        /// <summary>
        /// Marks which of the five page buttons is checked. The setters do not clear the other four
        /// flags. The Prev/Next chains in CmdListPageControl test them from button 1 upward and act
        /// on the first one that is true.
        /// </summary>
        public bool IsCheckPageBtn1 { get => this._isCheckPageBtn1; set { this._isCheckPageBtn1 = value; OnPropertyChanged("IsCheckPageBtn1"); } } 
        private bool _isCheckPageBtn2 = false;
        public bool IsCheckPageBtn2 { get => this._isCheckPageBtn2; set { this._isCheckPageBtn2 = value; OnPropertyChanged("IsCheckPageBtn2"); } }
        private bool _isCheckPageBtn3 = false;
        public bool IsCheckPageBtn3 { get => this._isCheckPageBtn3; set { this._isCheckPageBtn3 = value; OnPropertyChanged("IsCheckPageBtn3"); } }
        private bool _isCheckPageBtn4 = false;
        public bool IsCheckPageBtn4 { get => this._isCheckPageBtn4; set { this._isCheckPageBtn4 = value; OnPropertyChanged("IsCheckPageBtn4"); } }
        private bool _isCheckPageBtn5 = false;
        public bool IsCheckPageBtn5 { get => this._isCheckPageBtn5; set { this._isCheckPageBtn5 = value; OnPropertyChanged("IsCheckPageBtn5"); } }

        private int _numPageBtn1 = 1;
        /// <summary>
        /// Page numbers shown on the five buttons. The defaults 1 to 5 are the first group, and
        /// ListPaginationReset restores them.
        /// </summary>
        public int NumPageBtn1 { get => this._numPageBtn1; set { this._numPageBtn1 = value; OnPropertyChanged("NumPageBtn1"); } }
        private int _numPageBtn2 = 2;
        public int NumPageBtn2 { get => this._numPageBtn2; set { this._numPageBtn2 = value; OnPropertyChanged("NumPageBtn2"); } }
        private int _numPageBtn3 = 3;
        public int NumPageBtn3 { get => this._numPageBtn3; set { this._numPageBtn3 = value; OnPropertyChanged("NumPageBtn3"); } }
        private int _numPageBtn4 = 4;
        public int NumPageBtn4 { get => this._numPageBtn4; set { this._numPageBtn4 = value; OnPropertyChanged("NumPageBtn4"); } }
        private int _numPageBtn5 = 5;
        public int NumPageBtn5 { get => this._numPageBtn5; set { this._numPageBtn5 = value; OnPropertyChanged("NumPageBtn5"); } }

        /// <summary>
        /// 총 페이지 수
        /// </summary>
        private int _total = 0;
        /// <summary>
        /// Row count from the COUNT(*) query. SetDevices recomputes it, and LastPage from it, only
        /// when mTotalRefresh is true.
        /// </summary>
        public int Total { get => this._total; set { this._total = value; OnPropertyChanged("Total"); } }

        /// <summary>
        /// 현재 선택된 페이지
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// One-based page number. GetDevices turns it into OFFSET (CurrentPage - 1) * mListPageRow,
        /// so page 3 with 10 rows per page starts at row offset 20.
        /// </summary>
        public int CurrentPage { get => this._currentPage; set { this._currentPage = value; OnPropertyChanged("CurrentPage"); } }

        /// <summary>
        /// 마지막 페이지
        /// </summary>
        private int _lastPage = 0;
        /// <summary>
        /// Ceiling of Total / mListPageRow, computed in SetDevices: 23 rows give 3 pages, 20 rows
        /// give 2, and 0 rows would give 0. Next and End stop here.
        /// </summary>
        public int LastPage { get => this._lastPage; set { this._lastPage = value; OnPropertyChanged("LastPage"); } }

        /// <summary>
        /// 상세검색 펼치기 여부
        /// </summary>
        private bool _showDetailSearch = false;
        /// <summary>
        /// CmdShowDetailSearch flips this flag together with EnableMacAndNameSearch, so after each
        /// toggle the two hold opposite values.
        /// </summary>
        public bool ShowDetailSearch { get => this._showDetailSearch; set { this._showDetailSearch = value; OnPropertyChanged("ShowDetailSearch"); } }

        /// <summary>
        /// 시설 Combo 활성화 여부
        /// </summary>
        private bool _enableBuilding = false;
        /// <summary>
        /// Enable flags for the edit form's building, floor and area combos. The Cmd…Changed
        /// handlers turn them on when a parent is chosen, and off again when the child is still
        /// null after loading.
        /// </summary>
        public bool EnableBuilding { get => this._enableBuilding; set { this._enableBuilding = value; OnPropertyChanged("EnableBuilding"); } }

        /// <summary>
        /// 층 Combo 활성화 여부
        /// </summary>
        private bool _enableFloor = false;
        public bool EnableFloor { get => this._enableFloor; set { this._enableFloor = value; OnPropertyChanged("EnableFloor"); } }

        /// <summary>
        /// 구역 Combo 활성화 여부
        /// </summary>
        private bool _enableArea = false;
        public bool EnableArea { get => this._enableArea; set { this._enableArea = value; OnPropertyChanged("EnableArea"); } }

        // 검색부분

        /// <summary>
        /// 시설 Combo 활성화 여부
        /// </summary>
        private bool _enableBuildingSearch = false;
        /// <summary>
        /// Search-bar counterparts of the form enable flags, driven by the Cmd…SearchChanged
        /// handlers and by SearchClear.
        /// </summary>
        public bool EnableBuildingSearch { get => this._enableBuildingSearch; set { this._enableBuildingSearch = value; OnPropertyChanged("EnableBuildingSearch"); } }

        /// <summary>
        /// 층 Combo 활성화 여부
        /// </summary>
        private bool _enableFloorSearch = false;
        public bool EnableFloorSearch { get => this._enableFloorSearch; set { this._enableFloorSearch = value; OnPropertyChanged("EnableFloorSearch"); } }

        /// <summary>
        /// 구역 Combo 활성화 여부
        /// </summary>
        private bool _enableAreaSearch = false;
        public bool EnableAreaSearch { get => this._enableAreaSearch; set { this._enableAreaSearch = value; OnPropertyChanged("EnableAreaSearch"); } }

        private string? _txtDeviceMac = "";
        /// <summary>
        /// The MAC typed in the form. deviceSave rejects it when empty. UpdateDevice uses it as the
        /// WHERE key, which is why EnableDeviceMac is turned off while an existing row is being
        /// edited.
        /// </summary>
        public string? TxtDeviceMac { get => this._txtDeviceMac; set { this._txtDeviceMac = value; OnPropertyChanged("TxtDeviceMac"); } }

        private string? _txtDeviceName = "";
        public string? TxtDeviceName { get => this._txtDeviceName; set { this._txtDeviceName = value; OnPropertyChanged("TxtDeviceName"); } }

        private string? _txtDeviceType = "";
        /// <summary>
        /// The type value that deviceSave requires and that InsertDevice and UpdateDevice write to
        /// the type column. CmdDeviceChanged fills it from the selected row, and PageClear empties
        /// it.
        /// </summary>
        public string? TxtDeviceType { get => this._txtDeviceType; set { this._txtDeviceType = value; OnPropertyChanged("TxtDeviceType"); } }

        private string? _selectedDeviceType = "";
        /// <summary>
        /// Read only by CmdDeviceTypeChanged: exactly "LF" enables the gate choice, and any other
        /// value, including null, disables it.
        /// </summary>
        public string? SelectedDeviceType { get => this._selectedDeviceType; set { this._selectedDeviceType = value; OnPropertyChanged("SelectedDeviceType"); } }

        // 검색부분

        private string? _selectedDeviceTypeSearch = "";
        /// <summary>
        /// Type filter. Only the exact string "전체", which SearchClear sets, skips the type
        /// condition. Any other value adds type = value to the query.
        /// </summary>
        public string? SelectedDeviceTypeSearch { get => this._selectedDeviceTypeSearch; set { this._selectedDeviceTypeSearch = value; OnPropertyChanged("SelectedDeviceTypeSearch"); } }

        private string? _txtMacAndNameSearch = "";
        /// <summary>
        /// Always inserted into the query as an ILIKE '%text%' match against both the MAC (cast to
        /// text) and the name. An empty string matches every row, so no text means no filter.
        /// </summary>
        public string? TxtMacAndNameSearch { get => this._txtMacAndNameSearch; set { this._txtMacAndNameSearch = value; OnPropertyChanged("TxtMacAndNameSearch"); } }

        private bool _enableMacAndNameSearch = true;
        public bool EnableMacAndNameSearch { get => this._enableMacAndNameSearch; set { this._enableMacAndNameSearch = value; OnPropertyChanged("EnableMacAndNameSearch"); } }

        private bool _enableDeviceMac = true;
        /// <summary>
        /// True while the form is in new-device mode. CmdDeviceChanged sets it false so the key
        /// used by UpdateDevice cannot be edited, and PageClear sets it back.
        /// </summary>
        public bool EnableDeviceMac { get => this._enableDeviceMac; set { this._enableDeviceMac = value; OnPropertyChanged("EnableDeviceMac"); } }

        private bool _enableGate = false;
        /// <summary>
        /// Set by CmdDeviceTypeChanged; true only when SelectedDeviceType is "LF".
        /// </summary>
        public bool EnableGate { get => this._enableGate; set { this._enableGate = value; OnPropertyChanged("EnableGate"); } }

        private bool _Gate_y = false;
        /// <summary>
        /// Gate_y and Gate_n form a yes/no pair. Only Gate_y is read when writing, giving gate_yn
        /// 'Y' when true and 'N' otherwise. The code here only ever sets one side to true and never
        /// clears the other itself.
        /// </summary>
        public bool Gate_y { get => this._Gate_y; set { this._Gate_y = value; OnPropertyChanged("Gate_y"); } }

        private bool _Gate_n = true;
        public bool Gate_n { get => this._Gate_n; set { this._Gate_n = value; OnPropertyChanged("Gate_n"); } }

        /// <summary>
        /// 장비 정보 리스트
        /// </summary>
        private ObservableCollection<TagSettingDeviceDataObject>? _devices;
        /// <summary>
        /// Rows of the current page. SetDevices replaces the whole collection on each load. The
        /// setter raises a change only when a different collection reference is assigned.
        /// </summary>
        public ObservableCollection<TagSettingDeviceDataObject>? Devices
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
        /// 장비 중복 선택 리스트
        /// </summary>
        private ObservableCollection<TagSettingDeviceDataObject>? _selectedDevice_List;
        /// <summary>
        /// Rebuilt from the view's selected items at the start of deviceSave and deviceDelete. The
        /// save path uses it only to count the selection, and the delete path deletes every entry
        /// in it.
        /// </summary>
        public ObservableCollection<TagSettingDeviceDataObject>? SelectedDevice_List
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
        /// 장비 단일
        /// </summary>
        private TagSettingDeviceDataObject? _selectedDevice;
        /// <summary>
        /// Null means the form is in new-device mode. deviceSave inserts when it is null and
        /// updates when it is set. GetAreaInfo preselects the first area only when it is null, and
        /// otherwise matches the area by name.
        /// </summary>
        public TagSettingDeviceDataObject? SelectedDevice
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

        //사업장 선택 Combo 
        private ObservableCollection<SiteDataObject>? _siteCategories;
        /// <summary>
        /// A single list feeds both SelectedSite and SelectedSiteSearch. For users above level 1 it
        /// holds just the user's own site.
        /// </summary>
        public ObservableCollection<SiteDataObject>? SiteCategories { get => _siteCategories; set { _siteCategories = value; OnPropertyChanged(nameof(SiteCategories)); } }

        private SiteDataObject? _selectedSite;
        /// <summary>
        /// Unlike the search setters, this setter has no equality guard. Every assignment,
        /// including the same value or null, raises the change and runs CmdSiteChanged. That
        /// handler only adjusts enable flags when the value is null.
        /// </summary>
        public SiteDataObject? SelectedSite
        {
            get => _selectedSite;
            set
            {
                _selectedSite = value;
                OnPropertyChanged(nameof(SelectedSite));

                // 시설 Combo값 변경 이벤트
                CmdSiteChanged();
            }
        }

        private SiteDataObject? _selectedSiteSearch;
        /// <summary>
        /// The equality guard means assigning the same site again does not reload the buildings or
        /// the device list.
        /// </summary>
        public SiteDataObject? SelectedSiteSearch
        {
            get => _selectedSiteSearch;
            set
            {
                if (_selectedSiteSearch != value)
                {
                    _selectedSiteSearch = value;
                    OnPropertyChanged(nameof(SelectedSiteSearch));

                    // 시설 Combo값 변경 이벤트
                    CmdSiteSearchChanged();
                }
            }
        }

        //시설 선택 Combo 
        private ObservableCollection<BuildingDataObject>? _buildingCategories;
        public ObservableCollection<BuildingDataObject>? BuildingCategories { get => _buildingCategories; set { _buildingCategories = value; OnPropertyChanged(nameof(BuildingCategories)); } }

        //검색부분
        //시설 선택 Combo 
        private ObservableCollection<BuildingDataObject>? _buildingSearchCategories;
        public ObservableCollection<BuildingDataObject>? BuildingSearchCategories { get => _buildingSearchCategories; set { _buildingSearchCategories = value; OnPropertyChanged(nameof(BuildingSearchCategories)); } }

        private BuildingDataObject? _selectedBuilding;
        /// <summary>
        /// No equality guard, so each assignment runs CmdBuildingChanged. This includes the null
        /// that CmdSiteChanged and PageClear assign; for null the handler only switches the area
        /// combo off when no floor is selected.
        /// </summary>
        public BuildingDataObject? SelectedBuilding
        {
            get => _selectedBuilding;
            set
            {
                _selectedBuilding = value;
                OnPropertyChanged(nameof(SelectedBuilding));

                // 층 Combo값 변경 이벤트
                CmdBuildingChanged();
            }
        }

        private BuildingDataObject? _selectedBuildingSearch;
        public BuildingDataObject? SelectedBuildingSearch
        {
            get => _selectedBuildingSearch;
            set
            {
                if (_selectedBuildingSearch != value)
                {
                    _selectedBuildingSearch = value;
                    OnPropertyChanged(nameof(SelectedBuildingSearch));

                    // 층 Combo값 변경 이벤트
                    CmdBuildingSearchChanged();
                }
            }
        }

        //플로어 선택 Combo 
        private ObservableCollection<FloorDataObject>? _floorCategories;
        public ObservableCollection<FloorDataObject>? FloorCategories { get => _floorCategories; set { _floorCategories = value; OnPropertyChanged(nameof(FloorCategories)); } }

        //검색부분
        //플로어 선택 Combo 
        private ObservableCollection<FloorDataObject>? _floorSearchCategories;
        public ObservableCollection<FloorDataObject>? FloorSearchCategories { get => _floorSearchCategories; set { _floorSearchCategories = value; OnPropertyChanged(nameof(FloorSearchCategories)); } }

        private FloorDataObject? _selectedFloor;
        /// <summary>
        /// Each assignment runs CmdFloorChanged, which loads the areas and auto-selects one when
        /// the value is non-null.
        /// </summary>
        public FloorDataObject? SelectedFloor
        {
            get => _selectedFloor;
            set
            {
                _selectedFloor = value;
                OnPropertyChanged(nameof(SelectedFloor));

                // 구역 Combo값 변경 이벤트
                CmdFloorChanged();
            }
        }

        private FloorDataObject? _selectedFloorSearch;
        public FloorDataObject? SelectedFloorSearch
        {
            get => _selectedFloorSearch;
            set
            {
                if (_selectedFloorSearch != value)
                {
                    _selectedFloorSearch = value;
                    OnPropertyChanged(nameof(SelectedFloorSearch));

                    // 구역 Combo값 변경 이벤트
                    CmdFloorSearchChanged();
                }
            }
        }

        //구역 선택 Combo 
        private ObservableCollection<AreaDataObject>? _AreaCategories;
        public ObservableCollection<AreaDataObject>? AreaCategories { get => _AreaCategories; set { _AreaCategories = value; OnPropertyChanged(nameof(AreaCategories)); } }

        //검색부분
        //구역 선택 Combo 
        private ObservableCollection<AreaDataObject>? _AreaSearchCategories;
        public ObservableCollection<AreaDataObject>? AreaSearchCategories { get => _AreaSearchCategories; set { _AreaSearchCategories = value; OnPropertyChanged(nameof(AreaSearchCategories)); } }

        private AreaDataObject? _selectedArea;
        /// <summary>
        /// Bottom of the form chain, so nothing cascades from it. deviceSave requires it, and its
        /// id becomes mapping_area_id.
        /// </summary>
        public AreaDataObject? SelectedArea
        {
            get => _selectedArea;
            set
            {
                _selectedArea = value;
                OnPropertyChanged(nameof(SelectedArea));
            }
        }

        private AreaDataObject? _selectedAreaSearch;
        /// <summary>
        /// Changing the area filter to a non-null value resets to page 1 and reloads the list.
        /// Setting it to null does not trigger a reload.
        /// </summary>
        public AreaDataObject? SelectedAreaSearch
        {
            get => _selectedAreaSearch;
            set
            {
                if (_selectedAreaSearch != value)
                {
                    _selectedAreaSearch = value;
                    OnPropertyChanged(nameof(SelectedAreaSearch));

                    // 구역 Combo값 변경 이벤트
                    CmdAreaSearchChanged();
                }
            }
        }

        private ObservableCollection<string> _deviceTypes;
        /// <summary>
        /// Filled once per Loaded event with the two type codes. "LF" is the value
        /// CmdDeviceTypeChanged checks for.
        /// </summary>
        public ObservableCollection<string> DeviceTypes { get => this._deviceTypes; set { this._deviceTypes = value; OnPropertyChanged(nameof(DeviceTypes)); } }

        public ICommand ShowExcelUploadWindowCommand { get; set; }
        public ICommand DeviceChangedCommand { get; set; }
        public ICommand DeviceTypeChangedCommand { get; set; }
        public ICommand DeviceTypeSearchChangedCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ShowDetailSearchCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }
        /// <summary>
        /// ListPageControl receives "1" to "4" for first, previous, next and end. ListPageChange
        /// receives the clicked button's page number. ListOrderChange receives a column index from
        /// 1 to 9.
        /// </summary>
        public ICommand ListPageControlCommand { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }
        #endregion

        /// <summary>
        /// Rows per page. It is used for OFFSET and LIMIT in GetDevices, for LastPage in SetDevices
        /// and for the running SequenceNum.
        /// </summary>
        public int mListPageRow = 10;
        /// <summary>
        /// One-based index of the current five-button group: group g covers pages 5g-4 to 5g, so
        /// group 2 holds pages 6 to 10.
        /// </summary>
        public int mPageBtnGroupCount = 1;    //페이지 번호 버튼 그룹 개수

        /// <summary>
        /// When true, the next GetDevices also runs the COUNT query, and SetDevices recomputes
        /// Total and LastPage and checks button 1. Page moves and in-place edits set it false so
        /// the button state survives. ListPaginationReset sets it back to true.
        /// </summary>
        public bool mTotalRefresh = true;
        /// <summary>
        /// Placed verbatim after ORDER BY in the page query. The default keeps rows in ascending
        /// creation order until a column header is clicked.
        /// </summary>
        private string sortQuery = "create_date asc";

        /// <summary>
        /// Raw result of the page query. Each inner list holds the columns in SELECT order (mac,
        /// name, type, gate_yn, site_id, site_name, building_name, floor_name, area_name,
        /// create_date, update_date). SetDevices reads them by position, so the order must not
        /// change.
        /// </summary>
        List<List<string>> lstDevices = new List<List<string>>();  //select 값 저장용
        /// <summary>
        /// Result of the COUNT query: one row with one cell. It keeps its previous value whenever
        /// mTotalRefresh is false, and SetDevices still requires it to be non-empty.
        /// </summary>
        List<List<string>> lstDeviceTotal = new List<List<string>>();

        /// <summary>
        /// Only wires the commands and the Loaded handler; no data is loaded here. The generic
        /// RelayCommands receive the view's CommandParameter.
        /// </summary>
        public SettingTagViewModel_Device_Gateway(SettingTagViewModel_Device _settingTagViewModel_Device, SettingTag_Device_Gateway _settingTag_Device_Gateway)
        {
            settingTagViewModel_Device = _settingTagViewModel_Device;
            settingTag_Device_Gateway = _settingTag_Device_Gateway;
            mainWindowViewModel = settingTagViewModel_Device.mainWindowViewModel;

            DeviceChangedCommand = new RelayCommand(CmdDeviceChanged);
            DeviceTypeChangedCommand = new RelayCommand(CmdDeviceTypeChanged);
            DeviceTypeSearchChangedCommand = new RelayCommand(CmdDeviceTypeSearchChanged);
            SearchCommand = new RelayCommand(CmdSearch);
            ShowDetailSearchCommand = new RelayCommand(CmdShowDetailSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            // UserControl이 Load된 후 초기화 실행
            settingTag_Device_Gateway.Loaded += SettingTag_Device_Gateway_Loaded;
        }

        /// <summary>
        /// WPF raises Loaded again whenever the control re-enters a visual tree, so this reset and
        /// reload repeat each time. SearchClear runs first so the search selections are empty
        /// before GetSiteInfo. For users above level 1, GetSiteInfo assigns SelectedSiteSearch,
        /// whose handler starts its own reset and device load without being awaited here.
        /// </summary>
        private async void SettingTag_Device_Gateway_Loaded(object sender, RoutedEventArgs e)
        {
            // 검색 조건 초기화
            SearchClear();

            // The type list is created here rather than in the constructor, so it is rebuilt on
            // each Loaded event.
            DeviceTypes = new ObservableCollection<string> { "AP", "LF" };

            await GetSiteInfo();
            // Resets paging and turns on mTotalRefresh so the first load also fetches the total
            // count and sets up the page buttons.
            ListPaginationReset();
            await GetDevices();
        }

        #region Public 함수


        /// <summary>
        /// 사이트 변경 이벤트
        /// </summary>
        private async void CmdSiteChanged()
        {
            // Clearing the lower selections re-enters CmdBuildingChanged and CmdFloorChanged
            // through their setters, and both do nothing for null. All three combos are enabled
            // before the await, and the checks below switch floor and area back off unless
            // GetBuildingInfo picked a building, which only the branch for levels above 2 does.
            if (SelectedSite != null)
            {
                SelectedBuilding = null;
                SelectedFloor = null;
                SelectedArea = null;
                EnableBuilding = true;
                EnableFloor = true;
                EnableArea = true;
                await GetBuildingInfo();
            }
            // Also runs when the site is null, so clearing the site leaves the floor and area
            // combos disabled.
            if (SelectedBuilding == null) { EnableFloor = false; }
            if (SelectedFloor == null) { EnableArea = false; }
        }

        /// <summary>
        /// 시설변경 이벤트
        /// </summary>
        private async void CmdBuildingChanged()
        {
            // Clears floor and area first. GetFloorInfo only fills the list and picks no floor, so
            // the area combo ends up disabled again until a floor is chosen.
            if (SelectedBuilding != null)
            {
                SelectedFloor = null;
                SelectedArea = null;
                EnableFloor = true;
                EnableArea = true;
                await GetFloorInfo();
            }
            if (SelectedFloor == null) { EnableArea = false; }
        }

        /// <summary>
        /// 층 변경 이벤트
        /// </summary>
        private async void CmdFloorChanged()
        {
            // Only a non-null floor does work. GetAreaInfo then also preselects an area, either
            // the first one or the one matching the device being edited.
            if (SelectedFloor != null)
            {
                SelectedArea = null;
                EnableArea = true;
                await GetAreaInfo();
            }
        }

        /// <summary>
        /// 검색 - 사이트 변경 이벤트
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            // Mirrors CmdSiteChanged for the search bar, and also resets paging and reloads the
            // list filtered by the new site. For levels above 2, GetBuildingSearchInfo assigns
            // SelectedBuildingSearch, whose handler starts a second device load of its own.
            if (SelectedSiteSearch != null)
            {
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                SelectedAreaSearch = null;
                EnableBuildingSearch = true;
                EnableFloorSearch = true;
                EnableAreaSearch = true;
                ListPaginationReset();
                await GetBuildingSearchInfo();
                await GetDevices();
            }
            // These run whatever the outcome above, so a null site or a level with no preselected
            // building leaves the lower search combos disabled.
            if (SelectedBuildingSearch == null) { EnableFloorSearch = false; }
            if (SelectedFloorSearch == null) { EnableAreaSearch = false; }
        }

        /// <summary>
        /// 검색 -시설변경 이벤트
        /// </summary>
        private async void CmdBuildingSearchChanged()
        {
            // Clearing the floor and area through their guarded setters calls their handlers only
            // when they held a value, and for null those handlers return without loading.
            if (SelectedBuildingSearch != null)
            {
                SelectedFloorSearch = null;
                SelectedAreaSearch = null;
                EnableFloorSearch = true;
                EnableAreaSearch = true;
                ListPaginationReset();
                await GetFloorSearchInfo();
                await GetDevices();
            }
            if (SelectedFloorSearch == null) { EnableAreaSearch = false; }
        }

        /// <summary>
        /// 검색 - 층 변경 이벤트
        /// </summary>
        private async void CmdFloorSearchChanged()
        {
            // Reloads the area list for the search bar and the device list filtered down to this
            // floor. No area is preselected here.
            if (SelectedFloorSearch != null)
            {
                SelectedAreaSearch = null;
                EnableAreaSearch = true;
                ListPaginationReset();
                await GetAreaSearchInfo();
                await GetDevices();
            }
        }

        /// <summary>
        /// 검색 - 구역 변경 이벤트
        /// </summary>
        private async void CmdAreaSearchChanged()
        {
            // A null area skips the reload. The next search, reset or paging action picks up the
            // cleared filter.
            if (SelectedAreaSearch != null)
            {
                ListPaginationReset();
                await GetDevices();
            }
        }

        /// <summary>
        /// 검색 - 장비 타입 변경 이벤트
        /// </summary>
        private async void CmdDeviceTypeSearchChanged()
        {
            // Runs through DeviceTypeSearchChangedCommand rather than the property setter, so a
            // type change reloads only when the view executes the command.
            if (SelectedDeviceTypeSearch != null)
            {
                ListPaginationReset();
                await GetDevices();
            }
        }


        /// <summary>
        /// 사업장 정보 불러오기
        /// </summary>
        private async Task GetSiteInfo()
        {
            // 초기화
            SiteCategories = new ObservableCollection<SiteDataObject>();

            //사업장 리스트 전체 정보 읽어오기
            if (mainWindowViewModel.user.level == 1)
            {
                // Level 1 gets every site and no preselection. Both site selections stay null, so
                // neither chain loads buildings and GetDevices adds no site filter. Only id and
                // name are copied into the new objects.
                List<SiteDataObject> siteDatas = await selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(siteDatas.Select(x => new SiteDataObject(x.id) { name = x.name }));
            }
            else if (mainWindowViewModel.user.level == 2)
            {
                // Level 2 gets a one-entry list built from the user's own site. Assigning it to
                // both selections starts both chains: CmdSiteChanged loads the form's buildings,
                // and CmdSiteSearchChanged resets paging, loads the search buildings and reloads
                // the list.
                SiteCategories.Add(new SiteDataObject(mainWindowViewModel.user.site) { name = mainWindowViewModel.user.site_name });
                SelectedSite = SiteCategories[0];
                SelectedSiteSearch = SiteCategories[0];
            }
            else
            {
                // The same single-site list as level 2. The two levels differ one step down, in
                // GetBuildingInfo and GetBuildingSearchInfo.
                SiteCategories.Add(new SiteDataObject(mainWindowViewModel.user.site) { name = mainWindowViewModel.user.site_name });
                SelectedSite = SiteCategories[0];
                SelectedSiteSearch = SiteCategories[0];
            }
        }

        /// <summary>
        /// 시설 정보 불러오기
        /// </summary>
        private async Task GetBuildingInfo()
        {
            //시설 리스트 전체 정보 읽어오기
            if (SelectedSite != null)
            {
                // 초기화
                BuildingCategories = new ObservableCollection<BuildingDataObject>();

                // Levels 1 and 2 query every building of the selected site, and both branches
                // build the same list.
                if (mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> buildingDatas = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingDatas.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else if (mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> buildingDatas = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingDatas.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else
                {
                    // Other levels see only the user's own building. Selecting it at once cascades
                    // through the SelectedBuilding setter into CmdBuildingChanged, which loads
                    // that building's floors.
                    BuildingCategories.Add(new BuildingDataObject(mainWindowViewModel.user.building, mainWindowViewModel.user.site) { name = mainWindowViewModel.user.building_name });
                    SelectedBuilding = BuildingCategories[0];
                }
            }
        }

        /// <summary>
        /// 플로어 정보 불러오기
        /// </summary>
        private async Task GetFloorInfo()
        {
            //플로어 리스트 전체 정보 읽어오기
            if (SelectedBuilding != null)
            {
                // Floors are looked up by building id together with site id. The copies keep name
                // and no along with the three ids, since GetAreaInfo needs site and building ids
                // from the chosen floor.
                List<FloorDataObject> floorDatas = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuilding.id, SelectedBuilding.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(floorDatas.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }

        /// <summary>
        /// 구역 정보 불러오기
        /// </summary>
        private async Task GetAreaInfo()
        {
            //구역 리스트 전체 정보 읽어오기
            if (SelectedFloor != null)
            {
                AreaCategories = new ObservableCollection<AreaDataObject>();

                // The query result collection itself becomes the area list, so the empty
                // collection assigned just above is replaced at once.
                AreaCategories = await selectQuery_Postgre.GetAreaDataListAsync(SelectedFloor.id, SelectedFloor.site_id, SelectedFloor.building_id);
                if (AreaCategories.Count > 0)
                {
                    // With no device being edited, the first area is chosen. While editing, the
                    // area whose name equals the row's Area text is chosen. For example, a row
                    // with Area "B-2" selects the entry named "B-2", and FirstOrDefault gives null
                    // when no name matches.
                    if (SelectedDevice == null) { SelectedArea = AreaCategories[0]; }
                    else { SelectedArea = AreaCategories.Where(z => z.name == SelectedDevice.Area).FirstOrDefault(); }
                }
            }
        }

        /// <summary>
        /// 검색 - 시설 정보 불러오기
        /// </summary>
        private async Task GetBuildingSearchInfo()
        {
            //시설 리스트 전체 정보 읽어오기
            if (SelectedSiteSearch != null)
            {
                // 초기화
                BuildingSearchCategories = new ObservableCollection<BuildingDataObject>();

                // Same level rules as GetBuildingInfo, applied to the search chain.
                if (mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> buildingDatas = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(buildingDatas.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else if (mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> buildingDatas = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(buildingDatas.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else
                {
                    // Selecting the user's building runs CmdBuildingSearchChanged, which loads
                    // floors and reloads the device list.
                    BuildingSearchCategories.Add(new BuildingDataObject(mainWindowViewModel.user.building, mainWindowViewModel.user.site) { name = mainWindowViewModel.user.building_name });
                    SelectedBuildingSearch = BuildingSearchCategories[0];
                }
            }
        }

        /// <summary>
        /// 검색 - 플로어 정보 불러오기
        /// </summary>
        private async Task GetFloorSearchInfo()
        {
            //플로어 리스트 전체 정보 읽어오기
            if (SelectedBuildingSearch != null)
            {
                // Search counterpart of GetFloorInfo; no floor is preselected.
                List<FloorDataObject> floorDatas = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorSearchCategories = new ObservableCollection<FloorDataObject>();
                FloorSearchCategories = new ObservableCollection<FloorDataObject>(floorDatas.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }

        /// <summary>
        /// 검색 - 구역 정보 불러오기
        /// </summary>
        private async Task GetAreaSearchInfo()
        {
            //구역 리스트 전체 정보 읽어오기
            if (SelectedFloorSearch != null)
            {
                AreaSearchCategories = new ObservableCollection<AreaDataObject>();
                // Unlike GetAreaInfo, nothing is preselected, so the area filter stays empty until
                // the user picks one.
                AreaSearchCategories = await selectQuery_Postgre.GetAreaDataListAsync(SelectedFloorSearch.id, SelectedFloorSearch.site_id, SelectedFloorSearch.building_id);
            }
        }

        private void CmdDeviceTypeChanged()
        {
            // AP일때 gate 비활성화
            if(SelectedDeviceType == "LF")
            {
                // Only "LF" reaches this branch; "AP", null and the empty string all take the else
                // branch.
                EnableGate = true;
            }
            else
            {
                EnableGate = false;
                // Sets only Gate_n; Gate_y is not touched here.
                Gate_n = true;
            }
        }

        /// <summary>
        /// 장비 업로드 윈도우 보여주기
        /// </summary>
        private async void CmdShowExcelUploadWindow()
        {
            // The upload window runs modally. Only an explicit true result resets to page 1 and
            // reloads with a recount; false or null, for example a closed window, leaves the list
            // as it is.
            var excelUploadWindow = new ExcelUploadWindow();
            bool? dialogResult = excelUploadWindow.ShowDialog();

            if (dialogResult == true)
            {
                ListPaginationReset();
                await GetDevices();
            }
        }

        /// <summary>
        /// Puts the form into new-device mode. PageClear nulls SelectedDevice, so the next
        /// deviceSave inserts instead of updating.
        /// </summary>
        internal void deviceCreate()
        {
            PageClear();
        }

        /// <summary>
        /// The items come from the view's selection, and only TagSettingDeviceDataObject entries
        /// are kept. Whether this inserts or updates depends on SelectedDevice, not on this
        /// selection.
        /// </summary>
        internal async void deviceSave(IEnumerable selectedItems)
        {
            SelectedDevice_List = new ObservableCollection<TagSettingDeviceDataObject>();
            foreach (var item in selectedItems)
            {
                if (item is TagSettingDeviceDataObject selectedDevice)
                {
                    SelectedDevice_List.Add(selectedDevice);
                }
            }

            // Two or more selected rows stop the save; zero or one row passes on to the field
            // checks.
            if (SelectedDevice_List.Count >= 2)
            {
                new MessageBoxWindow("에러", "2개 이상의 디바이스를 동시에 수정할 수 없습니다.").ShowDialog();
                return;
            }

            // The checks run in form order, and the first empty field shows its message and
            // returns before any confirmation or database call.
            if (string.IsNullOrEmpty(TxtDeviceMac))
            {
                new MessageBoxWindow("에러", "MAC을 입력해주세요.").ShowDialog();
                return;
            }

            if (string.IsNullOrEmpty(TxtDeviceName))
            {
                new MessageBoxWindow("에러", "장비명을 입력해주세요.").ShowDialog();
                return;
            }

            if (string.IsNullOrEmpty(TxtDeviceType))
            {
                new MessageBoxWindow("에러", "장비타입을 선택해주세요.").ShowDialog();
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

            if (SelectedArea == null)
            {
                new MessageBoxWindow("에러", "구역을 선택해주세요.").ShowDialog();
                return;
            }

            // Nothing is written unless the user answers yes in this confirmation dialog.
            MessageBoxYesNoWindow messageWindow = new MessageBoxYesNoWindow("", "해당 장비를 저장하시겠습니까?");
            if (messageWindow.ShowDialog() == true)
            {
                // Null SelectedDevice means a new device, so an INSERT keyed by the typed MAC is
                // used; otherwise an UPDATE of the row with the same MAC.
                if (SelectedDevice == null)
                {
                    //신규저장
                    int result = await InsertDevice();
                    // On failure the method returns before the reset and reload, so the list and
                    // the form stay as they were.
                    if (!InsertResult(result)) { return; }
                    // After an insert the list returns to page 1 with a fresh count. Only MAC and
                    // name are cleared; type, gate and the site-to-area selections stay for the
                    // next entry.
                    ListPaginationReset();

                    TxtDeviceMac = "";
                    TxtDeviceName = "";
                }
                else
                {
                    //수정
                    int result = await UpdateDevice();
                    if (!UpdateResult(result)) { return; }

                    // After an edit the current page is kept: mTotalRefresh false preserves Total,
                    // LastPage and the checked button. PageClear then returns the form to
                    // new-device mode.
                    mTotalRefresh = false;
                    PageClear();
                }

                //리스트 가져오기
                await GetDevices();
            }
        }

        /// <summary>
        /// Builds the list of rows to delete from the view's selection. The confirmation text and
        /// the guard below still depend on the single SelectedDevice.
        /// </summary>
        internal async void deviceDelete(IEnumerable selectedItems)
        {
            SelectedDevice_List = new ObservableCollection<TagSettingDeviceDataObject>();
            foreach (var item in selectedItems)
            {
                if (item is TagSettingDeviceDataObject selectedDevice)
                {
                    SelectedDevice_List.Add(selectedDevice);
                }
            }

            // Deletion requires a current single selection even when several rows are selected;
            // without one, nothing is deleted.
            if (SelectedDevice == null)
            {
                new MessageBoxWindow("에러", "삭제할 디바이스를 선택해주세요.").ShowDialog();
                return;
            }

            MessageBoxYesNoWindow messageWindow;
            // With one selected row the prompt names that device and its MAC. Otherwise it states
            // how many rows will be deleted.
            if (SelectedDevice_List.Count == 1)
            {
                messageWindow = new MessageBoxYesNoWindow("", SelectedDevice.DeviceName + "(" + SelectedDevice.DeviceMac + ") 장비를 삭제하시겠습니까?");
            }
            else
            {
                messageWindow = new MessageBoxYesNoWindow("", SelectedDevice_List.Count.ToString() + "개 디바이스를 삭제하시겠습니까?");
            }

            if (messageWindow.ShowDialog() == true)
            {
                //삭제
                int result = await DeleteDevice(SelectedDevice_List);
                // The result comes from running one batch of DELETE statements, one per selected
                // row. A value of zero or less counts as failure and skips the reload.
                if (!DeleteResult(result)) { return; }
                PageClear();
                // The list returns to page 1 with a recount, so LastPage shrinks when the deleted
                // rows emptied a page.
                ListPaginationReset();

                //리스트 가져오기
                await GetDevices();
            }
        }

        /// <summary>
        /// 장비 단일 정보 수정 윈도우 보여주기
        /// </summary>
        private async void CmdDeviceChanged()
        {
            // The grid row stores only names for site, building, floor and area. For each level
            // this method reloads the combo lists and finds each selection by matching its name
            // against the row.
            if (SelectedDevice != null)
            {
                TxtDeviceMac = this.SelectedDevice.DeviceMac;
                TxtDeviceName = SelectedDevice.DeviceName;
                TxtDeviceType = SelectedDevice.DeviceType;
                // Only one side of the gate pair is set to true; the other flag is not cleared
                // here.
                if (SelectedDevice.Gate_yn == true) { Gate_y = true; }
                else { Gate_n = true; }
                // The MAC is locked while editing because UpdateDevice uses it to find the row.
                EnableDeviceMac = false;

                if (mainWindowViewModel.user.level == 1)
                {
                    SiteCategories.Add(new SiteDataObject(0) { name = "전체" });
                    List<SiteDataObject> siteDatas = await selectQuery_Postgre.GetSiteDataListAsync();
                    // Rebuilds the site list from the database; the entry added just above is not
                    // carried into the new collection.
                    SiteCategories = new ObservableCollection<SiteDataObject>(siteDatas.Select(x => new SiteDataObject(x.id) { name = x.name }));
                    if (SelectedDevice.Site != "")
                    {
                        // Setting SelectedSite runs CmdSiteChanged, which clears the lower
                        // selections and starts its own unawaited GetBuildingInfo, while this
                        // method also loads the buildings below. A name with no match gives null.
                        SelectedSite = SiteCategories.Where(x => x.name == SelectedDevice.Site).FirstOrDefault();
                    }
                    else { SelectedSite = SiteCategories[0]; }

                    // Buildings are loaded for the matched site so that the row's building name
                    // can be looked up next.
                    List<BuildingDataObject> buildingDatas = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingDatas.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));

                    if (SelectedDevice.Building != "")
                    {
                        // Setting SelectedBuilding runs CmdBuildingChanged, which clears floor and
                        // area and loads floors on its own before this method assigns them here.
                        SelectedBuilding = BuildingCategories.Where(x => x.name == SelectedDevice.Building).FirstOrDefault();
                    }
                    else { SelectedBuilding = null; }

                    List<FloorDataObject> floorDatas = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuilding.id, SelectedBuilding.site_id);
                    FloorCategories = new ObservableCollection<FloorDataObject>(floorDatas.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
                    if (SelectedDevice.Floor != "")
                    {
                        SelectedFloor = FloorCategories.Where(x => x.name == SelectedDevice.Floor).FirstOrDefault();
                    }
                    else { SelectedFloor = null; }

                    // Areas for the matched floor. The row's area is then picked by name, and
                    // setting SelectedArea starts no further cascade.
                    AreaCategories = await selectQuery_Postgre.GetAreaDataListAsync(SelectedFloor.id, SelectedFloor.site_id, SelectedFloor.building_id);
                    if (SelectedDevice.Area != "")
                    {
                        SelectedArea = AreaCategories.Where(x => x.name == SelectedDevice.Area).FirstOrDefault();
                    }
                    else { SelectedArea = null; }
                    // Level 1 may change every level of the location, so all three combos are
                    // enabled.
                    EnableBuilding = true;
                    EnableFloor = true;
                    EnableArea = true;
                }
                else if (mainWindowViewModel.user.level == 2)
                {
                    // Level 2 gets a list with "전체" at index 0 and the user's own site at index 1,
                    // and the user's site is selected.
                    SiteCategories = new ObservableCollection<SiteDataObject>();
                    SiteCategories.Add(new SiteDataObject(0) { name = "전체" });
                    SiteCategories.Add(new SiteDataObject(mainWindowViewModel.user.site) { name = mainWindowViewModel.user.site_name });
                    SelectedSite = SiteCategories[1];

                    List<BuildingDataObject> buildingDatas = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingDatas.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                    if (SelectedDevice.Building != "")
                    {
                        SelectedBuilding = BuildingCategories.Where(x => x.name == SelectedDevice.Building).FirstOrDefault();
                    }
                    else
                    {
                        // A row with no building name falls back to the first building of the
                        // user's site.
                        SelectedBuilding = BuildingCategories[0];
                    }

                    List<FloorDataObject> floorDatas = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuilding.id, SelectedBuilding.site_id);
                    FloorCategories = new ObservableCollection<FloorDataObject>(floorDatas.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
                    if (SelectedDevice.Floor != "")
                    {
                        SelectedFloor = FloorCategories.Where(x => x.name == SelectedDevice.Floor).FirstOrDefault();
                    }
                    else { SelectedFloor = null; }

                    AreaCategories = await selectQuery_Postgre.GetAreaDataListAsync(SelectedFloor.id, SelectedFloor.site_id, SelectedFloor.building_id);
                    if (SelectedDevice.Area != "")
                    {
                        SelectedArea = AreaCategories.Where(x => x.name == SelectedDevice.Area).FirstOrDefault();
                    }
                    else { SelectedArea = null; }
                    EnableFloor = true;
                    EnableArea = true;
                }
                else if (mainWindowViewModel.user.level == 3)
                {
                    // Level 3 appends the user's building to the current list and selects index 0.
                    // Levels above 3 get only the text fields, gate flags and MAC lock set above.
                    BuildingCategories.Add(new BuildingDataObject(mainWindowViewModel.user.building, mainWindowViewModel.user.site) { name = mainWindowViewModel.user.building_name });
                    SelectedBuilding = BuildingCategories[0];

                    FloorCategories = new ObservableCollection<FloorDataObject>();
                    FloorCategories.Add(new FloorDataObject(0, 0, 0) { name = "전체" });
                    List<FloorDataObject> floorDatas = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuilding.id, SelectedBuilding.site_id);
                    // Replaces the list (the "전체" entry above is dropped), so the first floor
                    // loaded from the database is index 0.
                    FloorCategories = new ObservableCollection<FloorDataObject>(floorDatas.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
                    if (SelectedDevice.Floor != "")
                    {
                        SelectedFloor = FloorCategories.Where(x => x.name == SelectedDevice.Floor).FirstOrDefault();
                    }
                    else
                    {
                        // A row with no floor name falls back to the first floor loaded from the
                        // database.
                        SelectedFloor = FloorCategories[0];
                    }

                    AreaCategories = await selectQuery_Postgre.GetAreaDataListAsync(SelectedFloor.id, SelectedFloor.site_id, SelectedFloor.building_id);
                    if (SelectedDevice.Area != "")
                    {
                        SelectedArea = AreaCategories.Where(x => x.name == SelectedDevice.Area).FirstOrDefault();
                    }
                    else { SelectedArea = null; }
                    EnableFloor = true;
                    EnableArea = true;
                }
            }
        }

        /// <summary>
        /// 검색 버튼 이벤트
        /// </summary>
        private async void CmdSearch()
        {
            // A search always starts again from page 1 and recounts the total, since the filters
            // can change the number of pages.
            ListPaginationReset();
            await GetDevices();
        }

        /// <summary>
        /// 상세검색 영역 보여주기
        /// </summary>
        private void CmdShowDetailSearch()
        {
            // While the detail panel is open the MAC/name box is disabled. GetDevices still adds
            // its current text to the query.
            if (ShowDetailSearch)
            {
                ShowDetailSearch = false;
                EnableMacAndNameSearch = true;
            }
            else
            {
                ShowDetailSearch = true;
                EnableMacAndNameSearch = false;
            }
        }

        /// <summary>
        /// 검색조건 초기화
        /// </summary>
        private async void CmdSearchReset()
        {
            // SearchClear nulls the search selections through guarded setters, and their handlers
            // do nothing for null, so this GetDevices is the only reload that follows.
            ListPaginationReset();
            SearchClear();

            //리스트 가져오기
            await GetDevices();
        }

        private async void CmdListPageControl(string parameter)
        {
            // A null parameter converts to 0 and falls through to the final return. A non-numeric
            // string makes Convert.ToInt32 throw.
            int i = Convert.ToInt32(parameter);
            /// 1 = First
            /// 2 = Prev
            /// 3 = Next
            /// 4 = End

            if (i == 1)
            {
                // First: returns to group 1. getPageVisibility runs before the numbers 1 to 5 are
                // assigned and button 1 is checked.
                if (CurrentPage == 1) { return; }
                else
                {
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
            else if (i == 2)
            {
                if (CurrentPage == 1) { return; }
                else
                {
                    // Previous from button 1 crosses into the previous group. For example, from
                    // page 6 in group 2 the page becomes 5 and the group 1, buttons 1 to 5 show
                    // pages 1 to 5, and button 5 is checked.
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
                        // Inside a group, Previous only moves the check one button left and
                        // decrements the page; the button numbers stay the same.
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
            else if (i == 3)
            {
                // Next stops at LastPage. Inside a group it only moves the check one button to the
                // right.
                if (CurrentPage >= LastPage) { return; }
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
                        // Next from button 5 opens the following group. For example, with LastPage
                        // 7, page 5 becomes 6 and the group 2. getPageVisibility leaves two
                        // buttons, and the five numbers are then set to 6 through 10, with 8 to 10
                        // on hidden buttons.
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
            }
            else if (i == 4)
            {
                if (CurrentPage >= LastPage) { return; }
                else
                {
                    // End jumps to the group holding LastPage. For LastPage 12 the group becomes
                    // 12/5+1 = 3, only buttons 1 and 2 stay visible, and they show 11 and 12 with
                    // button 2 checked. At five or fewer pages the visibility from the last count
                    // is reused.
                    CurrentPage = LastPage;
                    mPageBtnGroupCount = (LastPage / 5) + 1;
                    if (LastPage > 5) { getPageVisibility(); }

                    // The last visible button receives LastPage, and the buttons before it count
                    // down from there.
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
            else { return; }

            // Only handled moves reach this point. Skipping the recount keeps Total, LastPage and
            // the checked button as set above.
            mTotalRefresh = false;
            await GetDevices();
        }

        private async void CmdListPageChange(object parameter)
        {
            // The parameter is the clicked button's page number. The current page returns without
            // a query; any other page loads with mTotalRefresh false, so the button state is kept.
            int clickedPage = Convert.ToInt32(parameter);
            if (clickedPage == CurrentPage) { return; }
            CurrentPage = clickedPage;

            mTotalRefresh = false;
            await GetDevices();
        }

        private int _listOrderColumnIndex = 0;
        /// <summary>
        /// At most one flag is true at a time, because every click first calls initSortingFlag. A
        /// true flag means that column is currently sorted ascending.
        /// </summary>
        private bool _isAscending_TypeColumn = false;
        private bool _isAscending_MacColumn = false;
        private bool _isAscending_NameColumn = false;
        private bool _isAscending_SiteColumn = false;
        private bool _isAscending_BuildingColumn = false;
        private bool _isAscending_FloorColumn = false;
        private bool _isAscending_AreaColumn = false;
        private bool _isAscending_CreateDateColumn = false;
        private bool _isAscending_UpdateDateColumn = false;

        private void CmdListOrderChange(string parameter)
        {
            int clickedColumnIndex = Convert.ToInt32(parameter);
            _listOrderColumnIndex = Convert.ToInt32(parameter); //기억해놨다가, 최신 새로고침 시 해당 컬럼으로 정렬

            // A first click on a column sorts it ascending and sets its flag. A second click sorts
            // it descending and clears every flag, so a third click sorts ascending again.
            // Clicking another column always starts ascending. Every order ends with create_date
            // asc as a tie-breaker, and an index outside 1 to 9 leaves sortQuery unchanged.
            switch (clickedColumnIndex)
            {
                case 1:         //type column
                    if (_isAscending_TypeColumn)
                    {
                        initSortingFlag();
                        sortQuery = "type desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_TypeColumn = true;
                        sortQuery = " type asc, create_date asc ";
                    }
                    break;
                case 2:         //MAC column
                    if (_isAscending_MacColumn)
                    {
                        initSortingFlag();
                        sortQuery = "mac desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_MacColumn = true;
                        sortQuery = " mac asc, create_date asc ";
                    }
                    break;
                case 3:             //name column
                    if (_isAscending_NameColumn)
                    {
                        initSortingFlag();
                        sortQuery = "name desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_NameColumn = true;
                        sortQuery = " name asc, create_date asc ";
                    }
                    break;
                case 4:         //Site column
                    if (_isAscending_SiteColumn)
                    {
                        initSortingFlag();
                        sortQuery = "site_name desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_SiteColumn = true;
                        sortQuery = " site_name asc, create_date asc ";
                    }
                    break;
                case 5:         //Building column
                    if (_isAscending_BuildingColumn)
                    {
                        initSortingFlag();
                        sortQuery = "building_name desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_BuildingColumn = true;
                        sortQuery = " building_name asc, create_date asc ";
                    }
                    break;
                case 6:             //floor column
                    if (_isAscending_FloorColumn)
                    {
                        initSortingFlag();
                        sortQuery = "floor_name desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_FloorColumn = true;
                        sortQuery = " floor_name asc, create_date asc ";
                    }
                    break;
                case 7:             //area column
                    if (_isAscending_AreaColumn)
                    {
                        initSortingFlag();
                        sortQuery = "area_name desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_AreaColumn = true;
                        sortQuery = " area_name asc, create_date asc ";
                    }
                    break;
                case 8:         //create_date column
                    if (_isAscending_CreateDateColumn)
                    {
                        initSortingFlag();
                        sortQuery = "create_date desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_CreateDateColumn = true;
                        sortQuery = " create_date asc, create_date asc ";
                    }
                    break;
                case 9:         //update_date column
                    if (_isAscending_UpdateDateColumn)
                    {
                        initSortingFlag();
                        sortQuery = "update_date desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_UpdateDateColumn = true;
                        sortQuery = " update_date asc, create_date asc ";
                    }
                    break;
                default:
                    break;
            }

            //리스트 가져오기
            if (Devices.Count > 0)
            {
                // Reloads only when the current page has rows. CurrentPage and mTotalRefresh are
                // left as they are, so the new order appears on the same page number.
                GetDevices();
            }
        }

        // 현장장비리스트 불러오기
        private async Task GetDevices()
        {
            /// 파라미터 세팅
            // 검색파라미터 세팅
            string searchQuery = $" AND ( mac::text ILIKE '%{EscapeSql(TxtMacAndNameSearch)}%' OR name ILIKE '%{EscapeSql(TxtMacAndNameSearch)}%' ) ";
            // The filters are joined with AND against the name columns of the inner subquery, not
            // against ids. Each value goes through EscapeSql, so a name like O'Hara becomes
            // 'O''Hara' inside the literal.
            if (SelectedSiteSearch != null)
            {
                searchQuery += " AND site_name = '" + EscapeSql(SelectedSiteSearch.name) + "' ";
            }
            if (SelectedBuildingSearch != null)
            {
                searchQuery += " AND building_name = '" + EscapeSql(SelectedBuildingSearch.name) + "' ";
            }
            if (SelectedFloorSearch != null)
            {
                searchQuery += " AND floor_name = '" + EscapeSql(SelectedFloorSearch.name) + "' ";
            }
            if (SelectedAreaSearch != null)
            {
                searchQuery += " AND area_name = '" + EscapeSql(SelectedAreaSearch.name) + "' ";
            }
            // Only the exact string "전체" skips this condition.
            if (SelectedDeviceTypeSearch != "전체")
            {
                searchQuery += " AND type = '" + EscapeSql(SelectedDeviceTypeSearch) + "' ";
            }

            // User_lavel에 따라 보여주기 구분 쿼리
            string userLevelDivisionQuery = "";
            // Every level except 1 is limited to the user's own site by its numeric id, in both
            // the count query and the page query.
            if (mainWindowViewModel.user.level != 1)
            {
                userLevelDivisionQuery += $" AND site_id = {mainWindowViewModel.user.site} ";
            }

            /// 전체 정보개수 세팅
            if (mTotalRefresh)
            {
                /// 전체 개수
                string strTagQuery_Total = $@"
                                    SELECT COUNT(*) AS ""TotalRows""
                                    FROM (
                                        SELECT 
                                            gw.mac, gw.name, gw.type, gw.gate_yn,
                                            s.site_id, s.site_name,
                                            b.building_name, f.floor_name, a.area_name,
                                            gw.create_date, gw.update_date
                                        FROM ds_tag_gateway gw
                                        JOIN ds_area a ON gw.mapping_area_id = a.area_id
                                        JOIN ds_floor f ON a.floor_id = f.floor_id
                                        JOIN ds_building b ON f.building_id = b.building_id
                                        JOIN ds_site s ON b.site_id = s.site_id
                                        WHERE 1=1
                                    ) AS ""TagGatewayDevice""
                                    WHERE 1=1 {userLevelDivisionQuery} {searchQuery};
                                    ";
                // The count uses the same joins and filters as the page query, so Total matches
                // what paging walks through. Because of the inner joins, a gateway without a full
                // area-floor-building-site link is counted in neither query.
                lstDeviceTotal = await SOLDERAQueryClient.Instance.TrySelectQuery(strTagQuery_Total);
            }

            /// 페이징 쿼리 부분
            int offset = (CurrentPage - 1) * mListPageRow;
            // Offset and limit come from the current page. For example, page 4 with 10 rows gives
            // OFFSET 30 LIMIT 10, and PostgreSQL accepts OFFSET written before LIMIT.
            int limit = mListPageRow;

            /// 리스트 표시
            string strTagQuery = $@"
                               SELECT 
                                   mac, name, type, gate_yn,
                                   site_id, site_name,
                                   building_name, floor_name, area_name,
                                   create_date, update_date
                               FROM (
                                   SELECT 
                                       gw.mac, gw.name, gw.type, gw.gate_yn,
                                       s.site_id, s.site_name,
                                       b.building_name, f.floor_name, a.area_name,
                                       gw.create_date, gw.update_date
                                   FROM ds_tag_gateway gw
                                   JOIN ds_area a ON gw.mapping_area_id = a.area_id
                                   JOIN ds_floor f ON a.floor_id = f.floor_id
                                   JOIN ds_building b ON f.building_id = b.building_id
                                   JOIN ds_site s ON b.site_id = s.site_id
                                   WHERE 1=1
                               ) AS ""TagGatewayDevice""
                               WHERE 1=1 {userLevelDivisionQuery} {searchQuery}
                               ORDER BY {sortQuery} OFFSET {offset.ToString()} LIMIT {limit.ToString()};";

            // The rows come back in the column order of the outer SELECT, which SetDevices relies
            // on by index.
            lstDevices = await SOLDERAQueryClient.Instance.TrySelectQuery(strTagQuery);

            /// 리스트에 뿌림
            SetDevices();
        }

        private void SetDevices()
        {
            // Both the count and the page must be non-empty. Otherwise the grid is emptied, and
            // Total, LastPage and the buttons keep their earlier values.
            if (lstDeviceTotal.Count > 0 && lstDevices.Count > 0)
            {
                if (mTotalRefresh)
                {
                    // LastPage is the ceiling of Total divided by the page size. For example, 23
                    // rows give 23/10 + 1 = 3 pages, while 30 rows give exactly 3.
                    this.Total = Convert.ToInt32(lstDeviceTotal[0][0]);
                    if (this.Total % mListPageRow > 0) { LastPage = (Total / mListPageRow) + 1; }
                    else { LastPage = Total / mListPageRow; }
                    // Visibility is set for the current group and button 1 is checked, which
                    // matches CurrentPage after ListPaginationReset put it back to 1.
                    getPageVisibility();
                    IsCheckPageBtn1 = true;
                }

                Devices = new ObservableCollection<TagSettingDeviceDataObject>();
                for (int i = 0; i < lstDevices.Count; i++)
                {
                    // SequenceNum counts across pages: page 3 with 10 rows gives 3*10-10+i+1, so
                    // the first row is 21. Column 4 (site_id) is skipped. gate_yn maps "Y" to true
                    // and anything else to false. An empty date stays empty; any other value is
                    // reformatted as yyyy-MM-dd HH:mm:ss.
                    Devices.Add(new TagSettingDeviceDataObject
                    {
                        SequenceNum = CurrentPage * mListPageRow - mListPageRow + i + 1,
                        DeviceMac = lstDevices[i][0].ToString(),
                        DeviceName = lstDevices[i][1].ToString(),
                        DeviceType = lstDevices[i][2].ToString(),
                        Gate_yn = lstDevices[i][3].ToString() == "Y" ? true : false,
                        Site = lstDevices[i][5].ToString(),
                        Building = lstDevices[i][6].ToString(),
                        Floor = lstDevices[i][7].ToString(),
                        Area = lstDevices[i][8].ToString(),
                        CreateDate = lstDevices[i][9].ToString() != "" ? Convert.ToDateTime(lstDevices[i][9]).ToString("yyyy-MM-dd HH:mm:ss") : "",
                        UpdateDate = lstDevices[i][10].ToString() != "" ? Convert.ToDateTime(lstDevices[i][10]).ToString("yyyy-MM-dd HH:mm:ss") : "",
                    });
                }

            }
            else
            {
                Devices = new ObservableCollection<TagSettingDeviceDataObject>();
            }
        }

        private async Task<int> InsertDevice()
        {
            string query = "";
            if (SelectedFloor != null)
            {
                // Text values are escaped and the floor and area ids are inserted as numbers.
                // gate_yn follows Gate_y, and both timestamps come from the database clock.
                // deviceSave has already checked that the floor and area are set before this runs.
                query = "INSERT INTO ds_tag_gateway ( mac, name, type, floor_id, mapping_area_id, gate_yn, create_date, update_date ) VALUES ( '" + EscapeSql(TxtDeviceMac) + "', '" + EscapeSql(TxtDeviceName) + "', '" + EscapeSql(TxtDeviceType) + "', " + SelectedFloor.id.ToString() + ", " + SelectedArea.id.ToString() + ", '" + (Gate_y ? "Y" : "N") + "', NOW(), NOW() ); ";
            }
            // When no floor is selected the query stays an empty string and is still passed on;
            // the returned count decides success.
            return await SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        private bool InsertResult(int result)
        {
            // A count of zero or less is treated as a failed insert. The message asks the user to
            // check for a duplicate MAC, since the MAC identifies the row in updates and deletes.
            if (result <= 0)
            {
                MessageBoxWindow messageWindow = new MessageBoxWindow("에러", "신규저장을 실패하였습니다.", "중복된 MAC이 있는지 확인해주세요.");
                messageWindow.ShowDialog();
                return false;
            }

            MessageBoxWindow messageWindow2 = new MessageBoxWindow("알림", "신규저장을 완료하였습니다.");
            messageWindow2.ShowDialog();
            return true;
        }

        private async Task<int> UpdateDevice()
        {
            string query = "";
            if (SelectedFloor != null)
            {
                // The row is found by MAC, and the MAC itself is never changed. Name, type, floor,
                // area and gate are overwritten, update_date is refreshed, and create_date is left
                // alone.
                query = "Update ds_tag_gateway SET name = '" + EscapeSql(TxtDeviceName) + "', type = '" + EscapeSql(TxtDeviceType) + "', floor_id = " + SelectedFloor.id.ToString() + ", gate_yn = '" + (Gate_y ? "Y" : "N") + "', mapping_area_id = " + SelectedArea.id.ToString() + ", update_date = NOW() WHERE mac = '" + EscapeSql(TxtDeviceMac) + "'; ";
            }

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        private bool UpdateResult(int result)
        {
            // Zero or less affected rows means the MAC matched nothing or the statement failed.
            // The caller then stops before clearing the form.
            if (result <= 0)
            {
                MessageBoxWindow messageWindow = new MessageBoxWindow("에러", "저장을 실패하였습니다.");
                messageWindow.ShowDialog();
                return false;
            }

            MessageBoxWindow messageWindow2 = new MessageBoxWindow("알림", "저장을 완료하였습니다.");
            messageWindow2.ShowDialog();
            return true;
        }

        private async Task<int> DeleteDevice(ObservableCollection<TagSettingDeviceDataObject> devices)
        {
            string query = "";
            // One DELETE per selected row is concatenated into a single batch, so two selected
            // devices produce two statements sent in one call.
            for (int i = 0; i < devices.Count; i++)
            {
                query += "delete from ds_tag_gateway WHERE mac = '" + EscapeSql(devices[i].DeviceMac) + "'; ";
            }
            return await SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        private bool DeleteResult(int result)
        {
            // Same zero-or-less rule as the insert and update results. On success the caller
            // clears the form and reloads from page 1.
            if (result <= 0)
            {
                MessageBoxWindow messageWindow = new MessageBoxWindow("에러", "삭제를 실패하였습니다.");
                messageWindow.ShowDialog();
                return false;
            }

            MessageBoxWindow messageWindow2 = new MessageBoxWindow("알림", "삭제를 완료하였습니다.");
            messageWindow2.ShowDialog();
            return true;
        }

        /// <summary>
        /// SQL 문자열 리터럴용 이스케이프
        /// </summary>
        private static string EscapeSql(string? value)
        {
            // Doubles every single quote so the value can sit inside a quoted SQL literal; null
            // becomes an empty string.
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// 장비 정보 입력 페이지 클리어
        /// </summary>
        private void PageClear()
        {
            // How far up the chain is cleared depends on the user's level. Level 1 clears area,
            // floor, building and site. Level 2 keeps its site, level 3 keeps site and building,
            // and higher levels clear only the area. These kept levels are the ones GetSiteInfo
            // and GetBuildingInfo fixed for that user.
            SelectedArea = null;
            if (mainWindowViewModel.user.level <= 3) { SelectedFloor = null; }
            if (mainWindowViewModel.user.level <= 2)
            {
                EnableFloor = false;
                SelectedBuilding = null;
            }
            if (mainWindowViewModel.user.level <= 1)
            {
                EnableBuilding = false;
                SelectedSite = null;
            }
            TxtDeviceMac = "";
            TxtDeviceName = "";
            TxtDeviceType = "";
            EnableDeviceMac = true;
            // SelectedDevice is nulled last, which puts the form back into new-device mode for
            // deviceSave and GetAreaInfo.
            SelectedDevice = null;
        }

        /// <summary>
        /// 장비 검색 페이지 클리어
        /// </summary>
        private void SearchClear()
        {
            // Uses the same level rule as PageClear. For example, a level 2 user keeps the site
            // filter but loses building, floor and area.
            SelectedAreaSearch = null;
            if (mainWindowViewModel.user.level <= 3) { SelectedFloorSearch = null; }
            if (mainWindowViewModel.user.level <= 2)
            {
                EnableFloorSearch = false;
                SelectedBuildingSearch = null;
            }
            if (mainWindowViewModel.user.level <= 1)
            {
                EnableBuildingSearch = false;
                SelectedSiteSearch = null;
            }
            TxtMacAndNameSearch = "";
            // "전체" is the value GetDevices treats as no type filter.
            SelectedDeviceTypeSearch = "전체";
        }

        /// <summary>
        /// 리스트 페이지 초기화
        /// </summary>
        private void ListPaginationReset()
        {
            // Does not touch visibility or the checked button. Because mTotalRefresh is set,
            // SetDevices rebuilds those once the next count arrives.
            NumPageBtn1 = 1;
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;
            mPageBtnGroupCount = 1;
            CurrentPage = 1;
            mTotalRefresh = true;
        }

        /// <summary>
        /// 리스트 페이지 숨기기 유뮤 설정
        /// </summary>
        public void getPageVisibility()
        {
            // When LastPage falls inside the current group (below group*5), only LastPage % 5
            // buttons are shown, numbered upward from CurrentPage. For example, LastPage 7 in
            // group 2 gives 7 < 10 and 7 % 5 = 2, so two buttons. LastPage 0 shows one button.
            // Otherwise all five are shown, and their numbers are left to the caller.
            if (LastPage < mPageBtnGroupCount * 5)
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
                    // This branch covers LastPage % 5 == 0, so all five buttons stay visible.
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
                // Reached when the group ends at or before LastPage. For example, LastPage 10 in
                // group 2 gives 10 < 10 false, so all five buttons show and keep their numbers.
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }
        }

        /// <summary>
        /// 정렬정보 초기화
        /// </summary>
        private void initSortingFlag()
        {
            // Clears every column's ascending flag, so the next click on any column, including the
            // one just sorted, starts from ascending.
            _isAscending_TypeColumn = false;
            _isAscending_MacColumn = false;
            _isAscending_NameColumn = false;
            _isAscending_SiteColumn = false;
            _isAscending_BuildingColumn = false;
            _isAscending_FloorColumn = false;
            _isAscending_AreaColumn = false;
            _isAscending_CreateDateColumn = false;
            _isAscending_UpdateDateColumn = false;
        }
        #endregion
    }
}
