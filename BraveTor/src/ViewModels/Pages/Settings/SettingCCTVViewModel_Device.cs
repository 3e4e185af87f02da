/*
 * Runs a WPF settings page that lists, registers, edits and deletes CCTV devices through the
 * Postgre query objects. Each time the view raises Loaded, the page clears the edit form and the
 * search bar, fills the fixed list of directions and loads sites. Property setters start async
 * handlers that build two site→building→floor cascades, one for the edit form and one for the
 * search bar. Every list refresh goes through GetDevices, which reads the search choices, the
 * current page and the sort state, then through SetDevices, which rebuilds CCTVs and, when
 * _totalRefresh is set, the five-button pager. The user's level decides which location choices are
 * fixed and which are cleared.
 */
using BraveTor.Commons;
using BraveTor.Models;
using BraveTor.Views.Pages.Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using BraveTor.Views.Windows;
using System.Windows.Data;
using BraveTor.ViewModels.Windows;
using BraveTor.DataBaseQueryBuilding;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// Bound to a SettingCCTV_Device view whose Sensor_CCTVList control supplies the selected rows
    /// for save and delete.
    /// </summary>
    internal class SettingCCTVViewModel_Device : NotifyPropertyChanged
    {
        #region Binding
        /// <summary>
        /// 리스트 하단 페이지 Button에 보일지 말지 여부 판단
        /// </summary>

        private Visibility _visi_PageBtn1;  //페이지 번호 Btn1
        public Visibility VISI_PageBtn1
        {
            get { return _visi_PageBtn1; }
            set { _visi_PageBtn1 = value; OnPropertyChanged("VISI_PageBtn1"); }
        }

        private Visibility _visi_PageBtn2;  //페이지 번호 Btn2
        public Visibility VISI_PageBtn2
        {
            get { return _visi_PageBtn2; }
            set { _visi_PageBtn2 = value; OnPropertyChanged("VISI_PageBtn2"); }
        }

        private Visibility _visi_PageBtn3;  //페이지 번호 Btn3
        public Visibility VISI_PageBtn3
        {
            get { return _visi_PageBtn3; }
            set { _visi_PageBtn3 = value; OnPropertyChanged("VISI_PageBtn3"); }
        }

        private Visibility _visi_PageBtn4;  //페이지 번호 Btn4
        public Visibility VISI_PageBtn4
        {
            get { return _visi_PageBtn4; }
            set { _visi_PageBtn4 = value; OnPropertyChanged("VISI_PageBtn4"); }
        }

        private Visibility _visi_PageBtn5;  //페이지 번호 Btn5
        public Visibility VISI_PageBtn5
        {
            get { return _visi_PageBtn5; }
            set { _visi_PageBtn5 = value; OnPropertyChanged("VISI_PageBtn5"); }
        }

        /// <summary>
        /// 리스트 하단 페이지 버튼 이벤트
        /// </summary>

        private int _numPageBtn1 = 1; //페이지 버튼 텍스트(첫페이지)
        public int NumPageBtn1
        {
            get { return _numPageBtn1; }
            set { _numPageBtn1 = value; OnPropertyChanged("NumPageBtn1"); }
        }

        private int _numPageBtn2 = 2; //페이지 버튼 텍스트+1
        public int NumPageBtn2
        {
            get { return _numPageBtn2; }
            set { _numPageBtn2 = value; OnPropertyChanged("NumPageBtn2"); }
        }

        private int _numPageBtn3 = 3; //페이지 버튼 텍스트+2
        public int NumPageBtn3
        {
            get { return _numPageBtn3; }
            set { _numPageBtn3 = value; OnPropertyChanged("NumPageBtn3"); }
        }

        private int _numPageBtn4 = 4; //페이지 버튼 텍스트+3
        public int NumPageBtn4
        {
            get { return _numPageBtn4; }
            set { _numPageBtn4 = value; OnPropertyChanged("NumPageBtn4"); }
        }

        private int _numPageBtn5 = 5; //페이지 버튼 텍스트+4
        public int NumPageBtn5
        {
            get { return _numPageBtn5; }
            set { _numPageBtn5 = value; OnPropertyChanged("NumPageBtn5"); }
        }

        //리스트 하단 페이지 버튼 선택여부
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


        /// <summary>
        /// 전체 개수
        /// </summary>
        private int _total;
        public int Total
        {
            get { return _total; }
            set { _total = value; OnPropertyChanged("Total"); }
        }

        /// <summary>
        /// 현재 페이지
        /// </summary>
        private int _currentPage = 1;
        public int CurrentPage
        {
            get { return _currentPage; }
            set { _currentPage = value; OnPropertyChanged("CurrentPage"); }
        }

        /// <summary>
        /// 마지막 페이지
        /// </summary>
        private int _lastPage;
        public int LastPage
        {
            get { return _lastPage; }
            set { _lastPage = value; OnPropertyChanged("LastPage"); }
        }

        /// <summary>
        /// Text fields of the edit form. deviceSave rejects blank values and converts port and
        /// channel to int. CmdDeviceChanged fills them from the chosen row and PageClear blanks
        /// them.
        /// </summary>
        private string _txtDeviceName = "";
        public string TxtDeviceName 
        {
            get { return _txtDeviceName; }
            set
            {
                _txtDeviceName = value;
                OnPropertyChanged("TxtDeviceName");
            }
        }

        private string _txtDeviceIP = "";
        public string TxtDeviceIP
        {
            get { return _txtDeviceIP; }
            set
            {
                _txtDeviceIP = value;
                OnPropertyChanged("TxtDeviceIP");
            }
        }

        private string _txtDevicePort = "";
        public string TxtDevicePort
        {
            get { return _txtDevicePort; }
            set
            {
                _txtDevicePort = value;
                OnPropertyChanged("TxtDevicePort");
            }
        }

        private string _txtDeviceChannel = "";
        public string TxtDeviceChannel
        {
            get { return _txtDeviceChannel; }
            set
            {
                _txtDeviceChannel = value;
                OnPropertyChanged("TxtDeviceChannel");
            }
        }

        private string _txtDeviceAccount = "";
        public string TxtDeviceAccount
        {
            get { return _txtDeviceAccount; }
            set
            {
                _txtDeviceAccount = value;
                OnPropertyChanged("TxtDeviceAccount");
            }
        }

        private string _txtDevicePassword = "";
        public string TxtDevicePassword
        {
            get { return _txtDevicePassword; }
            set
            {
                _txtDevicePassword = value;
                OnPropertyChanged("TxtDevicePassword");
            }
        }

        /// <summary>
        /// Direction choices, refilled on each Loaded with eight angles from 0 to 315 in steps of
        /// 45. A CCTV's stored position is matched to one of them by angle.
        /// </summary>
        private ObservableCollection<CCTVPositionDataObject> _positionCategories = new ObservableCollection<CCTVPositionDataObject>();
        public ObservableCollection<CCTVPositionDataObject> PositionCategories
        {
            get { return _positionCategories; }
            set
            {
                if(_positionCategories != value)
                {
                    _positionCategories = value;
                    OnPropertyChanged("PositionCategories");
                }
            }
        }

        private CCTVPositionDataObject? _selectedPostion;
        public CCTVPositionDataObject? SelectedPosition
        {
            get { return _selectedPostion; }
            set
            {
                if (_selectedPostion != value)
                {
                    _selectedPostion = value;
                    OnPropertyChanged("SelectedPosition");
                }
            }
        }

        private string _txtDeviceCompany = "";
        public string TxtDeviceCompany
        {
            get { return _txtDeviceCompany; }
            set
            {
                _txtDeviceCompany = value;
                OnPropertyChanged("TxtDeviceCompany");
            }
        }

        /// <summary>
        /// Flipped by CmdShowDetailSearch, which sets EnableMacAndNameSearch to the opposite value.
        /// </summary>
        private bool _showDetailSearch;
        public bool ShowDetailSearch
        {
            get { return _showDetailSearch; }
            set
            {
                _showDetailSearch = value;
                OnPropertyChanged("ShowDetailSearch");
            }
        }

        /// <summary>
        /// Free-text term passed to both the count query and the list query. SearchClear resets it
        /// to empty.
        /// </summary>
        private string _txtMacAndNameSearch = "";
        public string TxtMacAndNameSearch
        {
            get { return _txtMacAndNameSearch; }
            set 
            {
                _txtMacAndNameSearch = value;
                OnPropertyChanged("TxtMacAndNameSearch");
            }
        }

        private bool _enableMacAndNameSearch = true;
        public bool EnableMacAndNameSearch
        {
            get { return _enableMacAndNameSearch; }
            set
            {
                _enableMacAndNameSearch = value;
                OnPropertyChanged("EnableMacAndNameSearch");
            }
        }

        /// <summary>
        /// Set to false by CmdDeviceChanged while an existing CCTV is loaded, and back to true by
        /// PageClear.
        /// </summary>
        private bool _enableDeviceMac = true;
        public bool EnableDeviceMac
        {
            get { return _enableDeviceMac; }
            set
            {
                _enableDeviceMac = value;
                OnPropertyChanged("EnableDeviceMac");
            }
        }

        /// <summary>
        /// These location switches start disabled. PageClear and the site and building handlers
        /// turn them on as the level and the selections allow, and CmdDeviceChanged turns them off
        /// for an existing CCTV.
        /// </summary>
        private bool _enableSite = false;
        public bool EnableSite
        {
            get { return _enableSite; }
            set
            {
                _enableSite = value;
                OnPropertyChanged("EnableSite");
            }
        }

        private bool _enableBuilding = false;
        public bool EnableBuilding
        {
            get { return _enableBuilding; }
            set
            {
                _enableBuilding = value;
                OnPropertyChanged("EnableBuilding");
            }
        }

        private bool _enableFloor = false;
        public bool EnableFloor
        {
            get { return _enableFloor; }
            set
            {
                _enableFloor = value;
                OnPropertyChanged("EnableFloor");
            }
        }

        private bool _enableBuildingSearch = false;
        public bool EnableBuildingSearch
        {
            get { return _enableBuildingSearch; }
            set
            {
                _enableBuildingSearch = value;
                OnPropertyChanged("EnableBuildingSearch");
            }
        }

        private bool _enableFloorSearch = false;
        public bool EnableFloorSearch
        {
            get { return _enableFloorSearch; }
            set
            {
                _enableFloorSearch = value;
                OnPropertyChanged("EnableFloorSearch");
            }
        }

        /// <summary>
        /// Rows for the current page. SetDevices clears and refills this same collection rather
        /// than replacing it.
        /// </summary>
        private ObservableCollection<CCTVDataObject> _cctvs = new ObservableCollection<CCTVDataObject>();
        public ObservableCollection<CCTVDataObject> CCTVs
        {
            get { return _cctvs; }
            set
            {
                if(_cctvs != value)
                {
                    _cctvs = value;
                    OnPropertyChanged("CCTVs");
                }
            }
        }

        /// <summary>
        /// Rebuilt from the list control's SelectedItems at the start of deviceSave and
        /// deviceDelete. Items that are not CCTVDataObject are skipped.
        /// </summary>
        private ObservableCollection<CCTVDataObject>? _selectedCCTV_List;
        public ObservableCollection<CCTVDataObject>? SelectedCCTV_List
        {
            get { return _selectedCCTV_List; }
            set
            {
                if(_selectedCCTV_List != value)
                {
                    _selectedCCTV_List = value;
                    OnPropertyChanged("SelectedCCTV_List");
                }
            }
        }

        /// <summary>
        /// The row being edited. When null, deviceSave inserts a new CCTV; otherwise it updates the
        /// row with this id. PageClear resets it to null.
        /// </summary>
        private CCTVDataObject? _selectedCCTV;
        public CCTVDataObject? SelectedCCTV
        {
            get { return _selectedCCTV; }
            set
            {
                if (_selectedCCTV != value)
                {
                    _selectedCCTV = value;
                    OnPropertyChanged("SelectedCCTV");
                }
            }
        }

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
                OnPropertyChanged("SiteCategories");
            }
        }

        /// <summary>
        /// This setter has no equality check, unlike the search setters. Assigning the same site
        /// again still runs CmdSiteChanged and reloads the building list.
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
                OnPropertyChanged("SelectedSite");
                CmdSiteChanged();
            }
        }

        private SiteDataObject _selectedSiteSearch;
        public SiteDataObject SelectedSiteSearch
        {
            get
            {
                return _selectedSiteSearch;
            }
            set
            {
                // Returning on an unchanged value keeps a repeated assignment from resetting the
                // pager and querying the list again.
                if (_selectedSiteSearch == value)
                {
                    return;
                }

                _selectedSiteSearch = value;
                OnPropertyChanged("SelectedSiteSearch");
                CmdSiteSearchChanged();
            }
        }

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
        /// Each assignment runs CmdBuildingChanged. For a building that is not null, that handler
        /// clears the floor and reloads the floors.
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
                OnPropertyChanged("SelectedBuilding");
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
                OnPropertyChanged("SelectedBuildingSearch");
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
        /// No handler runs when this changes. The floor only supplies floor_id when saving.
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
                OnPropertyChanged("SelectedFloor");
            }
        }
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
                OnPropertyChanged("SelectedFloorSearch");
                CmdFloorSearchChanged();
            }
        }

        /// <summary>
        /// ListPageControlCommand and ListOrderChangeCommand receive a string code that is parsed
        /// to int. ListPageChangeCommand and NavigationPageCommand receive an object that goes
        /// through Convert.ToInt32.
        /// </summary>
        public ICommand NavigationPageCommand { get; set; }
        public ICommand PageLoadedCommand { get; }
        public ICommand DeviceCreateCommand { get; }
        public ICommand DeviceSaveCommand { get; }
        public ICommand DeviceDeleteCommand { get; }
        public ICommand DeviceChangedCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ShowDetailSearchCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }
        public ICommand ListPageControlCommand { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }
        #endregion

        #region GlobalVariables
        /// <summary>
        /// One query object of each kind serves this view model for its whole lifetime.
        /// </summary>
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();

        /// <summary>
        /// 1-based index of the current group of five pager buttons. Group g covers pages 5g-4 to
        /// 5g, so page 7 lies in group 2.
        /// </summary>
        int _pageBtnGroupCount = 1;    //페이지 그룹 카운트
        /// <summary>
        /// When true, the next GetDevices recounts rows, recomputes LastPage, lays out the pager
        /// again and checks button 1. Only ListPaginationReset sets it to true. Page moves, sorting
        /// and updates set it to false so that the pager stays as it is.
        /// </summary>
        bool _totalRefresh = true;
        /// <summary>
        /// Sort column and direction passed to the list query. The default is id descending, and
        /// CmdListOrderChange restores it when given an unknown code.
        /// </summary>
        string _listOrderColumn = "id";
        string _listOrderState = "DESC";
        #endregion

        #region Constructor

        internal MainWindowViewModel _mainWindowViewModel;
        SettingCCTV_Device _settingCCTV_Device;
        /// <summary>
        /// Keeps the main window view model, whose user record drives the level rules, and the
        /// view, whose list control supplies the selected rows. No data is loaded here; loading
        /// waits for the view's Loaded event.
        /// </summary>
        public SettingCCTVViewModel_Device(MainWindowViewModel mainWindowViewModel, SettingCCTV_Device settingCCTV_Device)
        {
            //메인 윈도우뷰모델 입력
            _mainWindowViewModel = mainWindowViewModel;
            _settingCCTV_Device = settingCCTV_Device;

            //커맨드 바인딩
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand); // 페이지 이동
            DeviceCreateCommand = new RelayCommand(CmdDeviceCreate);
            DeviceSaveCommand = new RelayCommand(CmdDeviceSave);
            DeviceDeleteCommand = new RelayCommand(CmdDeviceDelete);
            DeviceChangedCommand = new RelayCommand(CmdDeviceChanged);
            SearchCommand = new RelayCommand(CmdSearch);
            ShowDetailSearchCommand = new RelayCommand(CmdShowDetailSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            // The handler runs each time the view raises Loaded, so each visit to the page starts
            // with a cleared form and a cleared search bar.
            settingCCTV_Device.Loaded += _settingCCTV_Device_Loaded;
        }
        private async void _settingCCTV_Device_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing runs before the site list is loaded. With null selections, the site and
            // building handlers start no queries.
            PageClear();
            SearchClear();

            // The list is cleared before it is refilled, so repeated Loaded events do not
            // duplicate the eight angles.
            PositionCategories.Clear();
            PositionCategories.Add(new CCTVPositionDataObject { angle = 0 });
            PositionCategories.Add(new CCTVPositionDataObject { angle = 45 });
            PositionCategories.Add(new CCTVPositionDataObject { angle = 90 });
            PositionCategories.Add(new CCTVPositionDataObject { angle = 135 });
            PositionCategories.Add(new CCTVPositionDataObject { angle = 180 });
            PositionCategories.Add(new CCTVPositionDataObject { angle = 225 });
            PositionCategories.Add(new CCTVPositionDataObject { angle = 270 });
            PositionCategories.Add(new CCTVPositionDataObject { angle = 315 });

            // Level 1 gets no automatic site, so the list is loaded here starting from page 1. For
            // other levels, GetSiteInfo assigns SelectedSiteSearch; when that value changes, its
            // handler resets the pager and loads the list, so no explicit GetDevices call is made.
            if(_mainWindowViewModel.user.level == 1)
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

        #region Commands
        private void CmdNavigateCommand(object para)
        {
            // Only the Back flag is handled, and any other value does nothing. Convert.ToInt32
            // throws for a parameter that cannot be converted to int.
            if (Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
            }
        }

        /// <summary>
        /// 사이트 선택시 시설리스트 갱신
        /// </summary>
        private async void CmdSiteChanged()
        {
            // Started from the SelectedSite setter without an await, so the setter returns at the
            // first await while the building query is still running. The building and floor are
            // cleared before the new site's buildings load.
            if(SelectedSite != null)
            {
                SelectedBuilding = null;
                SelectedFloor = null;
                EnableBuilding = true;
                await GetBuildingInfo();
            }
            // With a null site the block above is skipped and only this step runs, for example
            // when PageClear clears the site for level 1.
            if(SelectedBuilding == null)
            {
                EnableFloor = false;
            }
        }

        /// <summary>
        /// 시설 선택시 층리스트 갱신
        /// </summary>
        private async void CmdBuildingChanged()
        {
            // Choosing a building clears the floor, enables the floor box and reloads the floors
            // for the new building. A null building does nothing.
            if(SelectedBuilding != null)
            {
                SelectedFloor = null;
                EnableFloor = true;
                await GetFloorInfo();
            }
        }

        private async void CmdSiteSearchChanged()
        {
            // Choosing a search site clears the narrower search choices and returns to page 1 with
            // a recount. It then queries buildings and the device list, in that order. The null
            // assignments run their own handlers, which do nothing for null.
            if (SelectedSiteSearch != null)
            {
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;
                ListPaginationReset();
                await GetBuildingSearchInfo();
                await GetDevices();
            }
            if(SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }

        private async void CmdBuildingSearchChanged()
        {
            // Choosing a search building clears the floor filter, enables the floor box and
            // returns to page 1 with a recount. It then loads the floors and refreshes the list
            // filtered by the building.
            if(SelectedBuildingSearch != null)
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
            // Picking a search floor filters the list starting from page 1. Setting it to null
            // starts no query.
            if (SelectedFloorSearch != null)
            {
                ListPaginationReset();
                await GetDevices();
            }
        }
        /// <summary>
        /// 사이트 리스트 가져오기
        /// </summary>
        private async System.Threading.Tasks.Task GetSiteInfo()
        {
            // SiteCategories is replaced before any query runs, so levels other than 1 add to an
            // empty list and index 0 is the user's own site.
            SiteCategories = new ObservableCollection<SiteDataObject>();

            if (_mainWindowViewModel.user.level == 1)
            {
                List<SiteDataObject> getSiteDataList = await selectQuery_Postgre.GetSiteDataListAsync();

                SiteCategories = new ObservableCollection<SiteDataObject>(
                    getSiteDataList.Select(x => new SiteDataObject(x.id)
                    {
                        name = x.name
                    })
                );
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                // Levels other than 1 get exactly one site, built from the user's record, and it
                // is selected for both the form and the search bar. These two assignments start
                // both cascades and, through the search handler, the first list load. The level 2
                // branch and the last branch do the same thing.
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site)
                {
                    name = _mainWindowViewModel.user.site_name
                });
                SelectedSite = SiteCategories[0];
                SelectedSiteSearch = SiteCategories[0];
            }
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

        /// <summary>
        /// 시설 리스트 가져오기
        /// </summary>
        private async System.Threading.Tasks.Task GetBuildingInfo()
        {
            if (SelectedSite != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();

                // Levels 1 and 2 query all buildings of the selected site. Any other level gets
                // only the user's own building.
                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> getBuildingDataList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);

                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        getBuildingDataList.Select(x => new BuildingDataObject(x.id, x.site_id)
                        {
                            name = x.name
                        })
                    );
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> getBuildingDataList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSite.id);

                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        getBuildingDataList.Select(x => new BuildingDataObject(x.id, x.site_id)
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
                    // Selecting the single building here runs CmdBuildingChanged, which loads that
                    // building's floors.
                    SelectedBuilding = BuildingCategories[0];
                }
            }
        }

        /// <summary>
        /// 층 리스트 가져오기
        /// </summary>
        private async System.Threading.Tasks.Task GetFloorInfo()
        {
            if(SelectedBuilding != null)
            {
                // Floors are looked up by both the building id and the site id of the selected
                // building. A null building leaves the current floor list unchanged.
                List<FloorDataObject> getFloorDataList = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuilding.id, SelectedBuilding.site_id);

                FloorCategories = new ObservableCollection<FloorDataObject>();

                FloorCategories = new ObservableCollection<FloorDataObject>(
                        getFloorDataList.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id)
                        {
                            name = x.name,
                            no = x.no,
                        })
                    );
            }
        }

        /// <summary>
        /// 시설 리스트 가져오기
        /// </summary>
        private async System.Threading.Tasks.Task GetBuildingSearchInfo()
        {
            // Works like GetBuildingInfo but fills the search bar's list. For levels above 2,
            // selecting the user's building runs CmdBuildingSearchChanged, which loads the floors
            // and the device list.
            if (SelectedSiteSearch != null)
            {
                BuildingSearchCategories = new ObservableCollection<BuildingDataObject>();

                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> getBuildingDataList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(
                        getBuildingDataList.Select(x => new BuildingDataObject(x.id, x.site_id)
                        {
                            name = x.name
                        })
                    );
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> getBuildingDataList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                    BuildingSearchCategories = new ObservableCollection<BuildingDataObject>(
                        getBuildingDataList.Select(x => new BuildingDataObject(x.id, x.site_id)
                        {
                            name = x.name
                        })
                    );
                }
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

        /// <summary>
        /// 층 리스트 가져오기
        /// </summary>
        private async System.Threading.Tasks.Task GetFloorSearchInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                // Floors for the search bar are looked up by the id and site id of the chosen
                // search building.
                List<FloorDataObject> getFloorDataList = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);

                FloorSearchCategories = new ObservableCollection<FloorDataObject>();

                FloorSearchCategories = new ObservableCollection<FloorDataObject>(
                        getFloorDataList.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id)
                        {
                            name = x.name,
                            no = x.no,
                        })
                    );
            }
        }

        //디바이스 생성 : 초기화
        internal void deviceCreate()
        {
            // Clearing the form also clears SelectedCCTV, so the next save inserts.
            PageClear();
        }

        //디바이스 저장
        internal async void deviceSave(IEnumerable selectedItems)
        {
            #region 1. 유효성 체크
            // The selected rows are copied first. Saving is refused for two or more rows. With
            // zero or one row, SelectedCCTV decides between insert and update, not this list.
            SelectedCCTV_List = new ObservableCollection<CCTVDataObject>();

            foreach (var item in selectedItems)
            {
                CCTVDataObject? data = item as CCTVDataObject;

                if (data != null)
                {
                    SelectedCCTV_List.Add(data);
                }
            }
            if (SelectedCCTV_List.Count >= 2)
            {
                new MessageBoxWindow("에러", "2개 이상의 CCTV를 동시에 수정할 수 없습니다.", "").ShowDialog();
                return;
            }
            else
            {
                // The checks run in a fixed order and stop at the first failure, each showing one
                // modal message. The order is name, IP, port, channel, account, password,
                // direction, maker, site, building and floor, then the IP format, then numeric
                // port and channel.
                if (string.IsNullOrWhiteSpace(TxtDeviceName))
                {
                    new MessageBoxWindow("에러", "CCTV 이름을 입력해주세요.", "").ShowDialog();
                    return;
                }

                if (string.IsNullOrWhiteSpace(TxtDeviceIP))
                {
                    new MessageBoxWindow("에러", "IP를 입력해주세요.", "").ShowDialog();
                    return;
                }

                if (string.IsNullOrWhiteSpace(TxtDevicePort))
                {
                    new MessageBoxWindow("에러", "PORT를 입력해주세요.", "").ShowDialog();
                    return;
                }

                if (string.IsNullOrWhiteSpace(TxtDeviceChannel))
                {
                    new MessageBoxWindow("에러", "채널을 입력해주세요.", "").ShowDialog();
                    return;
                }

                if (string.IsNullOrWhiteSpace(TxtDeviceAccount))
                {
                    new MessageBoxWindow("에러", "Account를 입력해주세요.", "").ShowDialog();
                    return;
                }

                if (string.IsNullOrWhiteSpace(TxtDevicePassword))
                {
                    new MessageBoxWindow("에러", "Password를 입력해주세요.", "").ShowDialog();
                    return;
                }

                if (SelectedPosition == null)
                {
                    new MessageBoxWindow("에러", "방향를 선택해주세요.", "").ShowDialog();
                    return;
                }

                if (string.IsNullOrWhiteSpace(TxtDeviceCompany))
                {
                    new MessageBoxWindow("에러", "제조사를 선택해주세요.", "").ShowDialog();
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

                IPAddress ip;
                // IPAddress.TryParse accepts both IPv4 and IPv6 text. The string TxtDeviceIP is
                // what gets stored.
                if (!IPAddress.TryParse(TxtDeviceIP, out ip))
                {
                    new MessageBoxWindow("에러", "IP가 올바르게 입력되었는지 확인해주세요.", "").ShowDialog();
                    return;
                }

                int _port = 0;
                try
                {
                    // Convert.ToInt32 follows int.Parse rules: surrounding spaces and a sign are
                    // accepted, so " 80" or "-1" pass. Non-integer or out-of-range text throws,
                    // and the catch turns that into a message.
                    _port = Convert.ToInt32(TxtDevicePort);
                }
                catch
                {
                    new MessageBoxWindow("에러", "PORT은 숫자만 들어갈수 있습니다.", "").ShowDialog();
                    return;
                }

                int _channel = 0;
                try
                {
                    _channel = Convert.ToInt32(TxtDeviceChannel);
                }
                catch
                {
                    new MessageBoxWindow("에러", "채널은 숫자만 들어갈수 있습니다.", "").ShowDialog();
                    return;
                }
            #endregion

            #region 2. 저장 작업
            // Nothing is written unless the user confirms the dialog.
            if (new MessageBoxYesNoWindow("", "해당 디바이스를 저장하시겠습니까?", "").ShowDialog() == true)
            {
                if (SelectedCCTV == null) // 단일 데이터 등록
                {
                    // An insert sets site_id and floor_id from the selected site and floor, and
                    // create_id from the logged-in user's id.
                    CCTVDataObject dataobject = new CCTVDataObject();
                    dataobject.name = TxtDeviceName;
                    dataobject.ip = TxtDeviceIP;
                    dataobject.port = _port;
                    dataobject.channel = _channel;
                    dataobject.account = TxtDeviceAccount;
                    dataobject.password = TxtDevicePassword;
                    dataobject.position = SelectedPosition.angle;
                    dataobject.company = TxtDeviceCompany;
                    dataobject.create_id = _mainWindowViewModel.user.id;
                    dataobject.site_id = SelectedSite.id;
                    dataobject.floor_id = SelectedFloor.id;

                    int result = await insertQuery_Postgre.InsertCCTVDataAsync(dataobject);
                    // On failure InsertResult has already shown a message, and the form and list
                    // are left as they were.
                    if (!InsertResult(result))
                    {
                        return;
                    }

                    // After a successful insert the pager returns to page 1 with a recount. Only
                    // the device fields are blanked; the site, building and floor stay selected
                    // for the next entry.
                    ListPaginationReset();
                    TxtDeviceName = "";
                    TxtDeviceIP = "";
                    TxtDevicePort = "";
                    TxtDeviceChannel = "";
                    TxtDeviceAccount = "";
                    TxtDevicePassword = "";
                    SelectedPosition = null;
                    TxtDeviceCompany = "";
                }
                else
                {
                    //단일 데이터 업데이트
                    CCTVDataObject dataobject = new CCTVDataObject();
                    // An update carries the row id and update_id, and floor_id is its only
                    // location field.
                    dataobject.id = SelectedCCTV.id;
                    dataobject.name = TxtDeviceName;
                    dataobject.ip = TxtDeviceIP;
                    dataobject.port = _port;
                    dataobject.channel = _channel;
                    dataobject.account = TxtDeviceAccount;
                    dataobject.password = TxtDevicePassword;
                    dataobject.position = SelectedPosition.angle;
                    dataobject.company = TxtDeviceCompany;
                    dataobject.update_id = _mainWindowViewModel.user.id;
                    dataobject.floor_id = SelectedFloor.id;

                    int result = await updateQuery_Postgre.UpdateCCTVDataAsync(dataobject);
                    if (!UpdateResult(result))
                    {
                        return;
                    }

                    // Setting this before PageClear keeps the current page and the pager layout
                    // for the refresh that follows.
                    _totalRefresh = false;
                    PageClear();
                }

                // Reached only after a successful insert or update, because a failed save returns
                // earlier.
                await GetDevices();
            }
                #endregion
            }
        }

        //디바이스 삭제
        internal async void deviceDelete(IEnumerable selectedItems)
        {
            // The selection is copied the same way as in deviceSave.
            SelectedCCTV_List = new ObservableCollection<CCTVDataObject>();

            foreach (var item in selectedItems)
            {
                CCTVDataObject? data = item as CCTVDataObject;

                if (data != null)
                {
                    SelectedCCTV_List.Add(data);
                }
            }

            // Deleting needs SelectedCCTV even when several rows are selected. If SelectedCCTV is
            // set but no rows were collected, neither branch below runs.
            if (SelectedCCTV == null)
            {
                new MessageBoxWindow("에러", "삭제할 CCTV를 선택해주세요.", "").ShowDialog();
                return;
            }

            // For a single selected row, the record deleted is SelectedCCTV, and DeleteResult
            // checks the result.
            if (SelectedCCTV_List.Count == 1)
            {
                if (new MessageBoxYesNoWindow("", "'" + SelectedCCTV.name + "' CCTV를 삭제하시겠습니까?", "매핑된 디바이스는 모두 해제됩니다.").ShowDialog() == true)
                {
                    int result = await deleteQuery_Postgre.DeleteCCTVDataAsync(SelectedCCTV);

                    if (!DeleteResult(result))
                    {
                        return;
                    }

                    // After a deletion the form is cleared and the list reloads from page 1 with a
                    // recount, since the total has dropped.
                    PageClear();
                    ListPaginationReset();
                    await GetDevices();
                }
            }
            else if (SelectedCCTV_List.Count >= 2)
            {
                if (new MessageBoxYesNoWindow("", SelectedCCTV_List.Count.ToString() + "개의 CCTV를 삭제하시겠습니까?", "매핑된 디바이스는 모두 해제됩니다.").ShowDialog() == true)
                {
                    // Rows are deleted one at a time in selection order, each awaited before the
                    // next. One completion message follows the loop.
                    foreach (CCTVDataObject data in SelectedCCTV_List)
                    {
                        await deleteQuery_Postgre.DeleteCCTVDataAsync(data);
                    }
                    new MessageBoxWindow("알림", "일괄 삭제를 완료하였습니다.", "").ShowDialog();

                    PageClear();
                    ListPaginationReset();
                    await GetDevices();
                }
            }

        }

        /// <summary>
        /// CCTV 리스트에서 항목을 선택하면, 선택된 항목을 수정하기 위해 좌측 입력 Textbox에 자동 매칭!
        /// </summary>
        private async void CmdDeviceChanged()
        {
            // Fills the edit form from the chosen row. Site, building and floor are matched by
            // name, so with duplicate names the first match wins and an unmatched name gives null.
            // The direction is matched by angle, and an angle outside the eight choices also gives
            // null.
            if (SelectedCCTV != null)
            {
                TxtDeviceName = SelectedCCTV.name;
                TxtDeviceIP = SelectedCCTV.ip;
                TxtDevicePort = SelectedCCTV.port.ToString();
                TxtDeviceChannel = SelectedCCTV.channel.ToString();
                TxtDeviceAccount = SelectedCCTV.account;
                TxtDevicePassword = SelectedCCTV.password;                
                SelectedPosition = PositionCategories.FirstOrDefault(x => x.angle == SelectedCCTV.position);
                TxtDeviceCompany = SelectedCCTV.company;
                // Assigning the site starts CmdSiteChanged without waiting for it. Awaiting
                // GetBuildingInfo here makes sure BuildingCategories holds this site's buildings
                // before the building is matched. Awaiting GetFloorInfo does the same for the
                // floors.
                SelectedSite = SiteCategories.FirstOrDefault(x => x.name == SelectedCCTV.site_name);
                await GetBuildingInfo();
                SelectedBuilding = BuildingCategories.FirstOrDefault(x => x.name == SelectedCCTV.building_name);
                await GetFloorInfo();
                SelectedFloor = FloorCategories.FirstOrDefault(x => x.name == SelectedCCTV.floor_name);

                // After an existing CCTV is loaded, the location and device fields are locked.
                // PageClear unlocks them.
                EnableDeviceMac = false;
                EnableSite = false;
                EnableBuilding = false;
                EnableFloor = false;
            }
        }

        private async void CmdSearch()
        {
            // A search restarts at page 1 and recounts the rows.
            ListPaginationReset();
            await GetDevices();
        }

        private void CmdShowDetailSearch()
        {
            // Opening the detail search disables the free-text box, and closing it enables the box
            // again.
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

        private async void CmdSearchReset()
        {
            // The pager is reset first so that the reload after clearing recounts rows.
            // SearchClear's null assignments start no queries, so GetDevices is the only load.
            ListPaginationReset();
            SearchClear();
            await GetDevices();
        }

        private async void CmdListPageControl(string parameter)
        {
            // The codes are 1 for the first page, 2 for previous, 3 for next and 4 for last. Any
            // other number returns without querying, and non-numeric text throws.
            int i = Convert.ToInt32(parameter);

            if (i == 1) //양끝 페이지 버튼(처음)
            {
                if (CurrentPage == 1)
                {
                    return;
                }

                // Going to page 1 sets group 1 and lets getPageVisibility pick the visible buttons
                // from LastPage. It then labels buttons 1 to 5 and checks button 1.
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
            else if (i == 2) //이전 버튼(<)
            {
                if (CurrentPage == 1)
                {
                    return;
                }
                else
                {
                    // Going back from button 1 moves to the previous group. For example, from page
                    // 6 in group 2, CurrentPage becomes 5, the group becomes 1, the labels become
                    // 1 to 5 and button 5 is checked. The labels that getPageVisibility writes are
                    // overwritten by the assignments that follow it.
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
                        // Inside a group, going back only moves the check one button to the left
                        // and lowers CurrentPage by one. The labels stay the same.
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
            else if (i == 3) //다음 버튼(>)
            {
                // Next does nothing on the last page, and also when LastPage is 0.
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
                        // Going forward from button 5 opens the next group. For example, from page
                        // 5 with LastPage 8, CurrentPage becomes 6 and the group becomes 2.
                        // getPageVisibility shows three buttons because 8 % 5 is 3, and the labels
                        // are then set to 6 through 10, with the last two hidden.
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
            }
            else if (i == 4) //양끝 페이지 버튼(마지막)
            {
                if (CurrentPage >= LastPage)
                {
                    return;
                }
                CurrentPage = LastPage;

                // The group that holds LastPage is LastPage / 5 rounded up. LastPage 13 gives 13 /
                // 5 = 2, plus 1 for the remainder, so group 3; LastPage 10 gives group 2.
                if (LastPage % 5 > 0)
                {
                    _pageBtnGroupCount = (LastPage / 5) + 1;
                }
                else
                {
                    _pageBtnGroupCount = (LastPage / 5);
                }

                // When LastPage is 5 or less, the visibility set by the last recount is kept.
                if (LastPage > 5)
                {
                    getPageVisibility();
                }

                // The highest visible button takes LastPage and the buttons before it count down.
                // With LastPage 13, buttons 4 and 5 are hidden, so button 3 is checked and
                // labelled 13, button 2 shows 12 and button 1 shows 11.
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

            // Page moves keep the count and the pager as they are and only fetch the rows again.
            _totalRefresh = false;
            await GetDevices();
        }

        private async void CmdListPageChange(object parameter)
        {
            // Called with the number of a clicked pager button. Clicking the current page does
            // nothing, and the check flags are not changed here.
            if (Convert.ToInt32(parameter) == CurrentPage)
            {
                return;
            }

            CurrentPage = Convert.ToInt32(parameter);

            _totalRefresh = false;
            await GetDevices();
        }

        /// <summary>
        /// 리스트 컬럼 정렬 버튼
        /// </summary>
        private async void CmdListOrderChange(string parameter)
        {
            // Codes 1 to 10 pick a sort column and flip one shared direction on every click, so a
            // new column continues from the previous direction. For example, from DESC, clicking
            // name gives ASC and then clicking IP gives DESC. Any other code restores id DESC. The
            // column text is passed unchanged to the list query, and the last three columns carry
            // a vf. prefix.
            int i = Convert.ToInt32(parameter);

            if (i == 1) // 제조사
            {
                _listOrderColumn = "company";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (i == 2) // 이름
            {
                _listOrderColumn = "name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (i == 3) // IP
            {
                _listOrderColumn = "ip";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (i == 4) // PORT
            {
                _listOrderColumn = "port";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (i == 5) // CHANNEL
            {
                _listOrderColumn = "channel";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (i == 6) // 사이트
            {
                _listOrderColumn = "vf.site_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            } 
            else if (i == 7) // 시설
            {
                _listOrderColumn = "vf.building_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (i == 8) // 층
            {
                _listOrderColumn = "vf.floor_name";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (i == 9) // 생성날짜
            {
                _listOrderColumn = "create_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else if (i == 10) // 수정날짜
            {
                _listOrderColumn = "update_date";
                _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
            }
            else // order by 초기화
            {
                _listOrderColumn = "id";
                _listOrderState = "DESC";
            }

            // Sorting keeps the current page and the total and only fetches the rows again.
            _totalRefresh = false;
            await GetDevices();
        }
        #endregion

        #region 내부함수

        /// <summary>
        /// 디바이스 리스트 갱신
        /// </summary>
        internal async System.Threading.Tasks.Task GetDevices()
        {
            // 전체 카운트
            if (_totalRefresh)
            {
                // The count uses the same search text and search selections as the list query, so
                // Total matches the rows being paged. Null selections are passed through as they
                // are.
                Total = await selectQuery_Postgre.GetCCTVCountAsync(TxtMacAndNameSearch, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
            }

            List<CCTVDataObject> cctvDataList = new List<CCTVDataObject>();

            // The page size of 10 is also written into SetDevices, for LastPage and for the row
            // numbers, so all of these must change together.
            int itemsCount = 10; //한 페이지의 아이템 갯수

            // Passes the 1-based CurrentPage, the sort state from CmdListOrderChange, the search
            // filters and the page size.
            cctvDataList = await selectQuery_Postgre.GetCCTVDataListAsync(CurrentPage, _listOrderColumn, _listOrderState, TxtMacAndNameSearch, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, itemsCount);

            SetDevices(cctvDataList);
        }

        private void SetDevices(List<CCTVDataObject> cctvDataList)
        {
            // On a recount, the last page is Total / 10 rounded up, the pager is laid out again
            // for the current group and button 1 is checked. When _totalRefresh is false, the
            // pager is left as it is.
            if (_totalRefresh)
            {
                if (Total % 10 > 0)
                {
                    LastPage = (Total / 10) + 1;
                }
                else
                {
                    LastPage = (Total / 10);
                }

                getPageVisibility();
                IsCheckPageBtn1 = true;
            }

            // The bound collection is cleared and refilled item by item, with each row copied into
            // a new object.
            CCTVs.Clear();

            for (int i = 0; i < cctvDataList.Count; i++)
            {
                CCTVs.Add(
                    new CCTVDataObject
                    {
                        SequenceNum = CurrentPage * 10 - 10 + i + 1,
                        id = cctvDataList[i].id,
                        name = cctvDataList[i].name,
                        ip = cctvDataList[i].ip,
                        port = cctvDataList[i].port,
                        channel = cctvDataList[i].channel,
                        account = cctvDataList[i].account,
                        password = cctvDataList[i].password,
                        position = cctvDataList[i].position,
                        company = cctvDataList[i].company,
                        site_name = cctvDataList[i].site_name,
                        building_name = cctvDataList[i].building_name,
                        floor_name = cctvDataList[i].floor_name,
                        create_date = cctvDataList[i].create_date,
                        update_date = cctvDataList[i].update_date
                    }
                );
            }
        }

        /// <summary>
        /// 저장 함수 리턴값 확인: Insert
        /// </summary>
        private bool InsertResult(int result)
        {
            // A result of zero or less counts as failure and a positive result counts as success.
            // Both paths show a modal message before returning.
            if (result <= 0)
            {
                new MessageBoxWindow("에러", "신규저장을 실패하였습니다.", "").ShowDialog();
                return false;
            }
            else
            {
                new MessageBoxWindow("알림", "신규저장을 완료하였습니다.", "").ShowDialog();
                return true;
            }
        }

        /// <summary>
        /// 저장 함수 리턴값 확인: Update
        /// </summary>
        private bool UpdateResult(int result)
        {
            // Same rule as InsertResult, with the messages for an update.
            if (result <= 0)
            {
                new MessageBoxWindow("에러", "저장을 실패하였습니다.", "").ShowDialog();
                return false;
            }
            else
            {
                new MessageBoxWindow("알림", "저장을 완료하였습니다.", "").ShowDialog();
                return true;
            }
        }

        /// <summary>
        /// 삭제 함수 리턴값 확인
        /// </summary>
        private bool DeleteResult(int result)
        {
            // Same rule as InsertResult, with the messages for a delete.
            if (result <= 0)
            {
                new MessageBoxWindow("에러", "삭제를 실패하였습니다.", "").ShowDialog();
                return false;
            }
            else
            {
                new MessageBoxWindow("알림", "삭제를 완료하였습니다.", "").ShowDialog();
                return true;
            }
        }

        //페이지 초기화
        private void PageClear()
        {
            // All three location boxes are enabled first, then narrowed by level, with lower
            // levels clearing more. Level 3 clears only the floor. Level 2 also clears the
            // building and disables the floor. Level 1 also clears the site and disables the
            // building. Levels above 3 keep all three choices.
            EnableSite = true;
            EnableBuilding = true;
            EnableFloor = true;

            if (_mainWindowViewModel.user.level <= 3)
            {
                // These null assignments run the building and site handlers, which start no query
                // for null. For level 1, clearing the site also disables the floor through
                // CmdSiteChanged.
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

            TxtDeviceName = "";
            TxtDeviceIP = "";
            TxtDevicePort = "";
            TxtDeviceChannel = "";
            TxtDeviceAccount = "";
            TxtDevicePassword = "";
            TxtDeviceCompany = "";
            EnableDeviceMac = true;
            SelectedPosition = null;
            // Clearing SelectedCCTV makes the next save an insert.
            SelectedCCTV = null;
        }

        //검색라인 초기화
        private void SearchClear()
        {
            // Follows the same level rule as PageClear, applied to the search choices. Level 2
            // keeps the site chosen by GetSiteInfo, and level 3 also keeps the building. No list
            // load happens here.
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
        }

        //리스트 페이지네이션 카운트 초기화
        internal void ListPaginationReset()
        {
            // Returns the pager to group 1 and page 1 with labels 1 to 5, and sets _totalRefresh
            // so that the next GetDevices recounts and lays out the buttons again. It runs no
            // query itself.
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
        /// 페이지그룹 판단해서 페이지 버튼 그룹 보임여부 변경
        /// </summary>
        public void getPageVisibility()
        {
            //페이지 그룹 : 1,2,3,4,5 -> 6,7,8,9,10 -> 11,12,13,14,15 -> ...
            //마지막 페이지 표시
            if (LastPage < _pageBtnGroupCount * 5)
            {
                // If LastPage is below the end of the current group (5 × group), that group is
                // partial and LastPage % 5 buttons show; for example, LastPage 8 in group 2 shows
                // 3. LastPage 0 is treated like a remainder of 1, showing one button. Labels start
                // from CurrentPage, so callers either call this with CurrentPage at the start of a
                // group or overwrite the labels afterwards.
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
                    // A remainder of 0 leaves all five buttons showing.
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
                // When LastPage reaches or passes the end of the group, all five buttons show and
                // the labels are left to the caller.
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }
            return;
        }
        #endregion

        #region Command모음
        private void CmdDeviceCreate()
        {
            // The create button only clears the form, the same as deviceCreate.
            PageClear();
        }

        private void CmdDeviceSave()
        {
            // Passes the list control's current selection, which deviceSave copies before its
            // first await.
            deviceSave(_settingCCTV_Device.Sensor_CCTVList.SelectedItems);
        }

        private void CmdDeviceDelete()
        {
            // Passes the same selection source to deviceDelete, which copies it before anything
            // else.
            deviceDelete(_settingCCTV_Device.Sensor_CCTVList.SelectedItems);
        }
        #endregion
    }
}
