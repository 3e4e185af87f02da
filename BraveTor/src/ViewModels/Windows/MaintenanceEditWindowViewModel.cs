/*
 * Backs a window for adding or editing one maintenance record tied to a site, building, floor and
 * device. It is built by one of five constructors, each naming the window that opened it, and that
 * opener decides how the location lists are filled when the window finishes loading. Choosing a
 * site, building or floor through the selection setters clears the lists below it and reloads
 * them, so an edit record's stored ids are restored one level at a time. On save, the inputs are
 * checked in a fixed order, the record is inserted or updated, the opener is refreshed and the
 * window closes.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// Each setter assigns and raises a change notification only when the new value differs, so
    /// setting a property to its current value has no side effects.
    /// </summary>
    internal class MaintenanceEditWindowViewModel : NotifyPropertyChanged
    {
        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }


        public string ClientName
        {
            get => _clientName;
            set
            {
                if (_clientName != value)
                {
                    _clientName = value;
                    OnPropertyChanged(nameof(ClientName));
                }
            }
        }

        public string WorkerName
        {
            get => _workerName;
            set
            {
                if (_workerName != value)
                {
                    _workerName = value;
                    OnPropertyChanged(nameof(WorkerName));
                }
            }
        }


        public DateTime MaintenanceDate
        {
            get => _maintenanceDate;
            set
            {
                if (_maintenanceDate != value)
                {
                    _maintenanceDate = value;
                    OnPropertyChanged(nameof(MaintenanceDate));
                }
            }
        }

        public string MaintenanceItem
        {
            get => _maintenanceItem;
            set
            {
                if (_maintenanceItem != value)
                {
                    _maintenanceItem = value;
                    OnPropertyChanged(nameof(MaintenanceItem));
                }
            }
        }

        public string MaintenanceResult
        {
            get => _maintenanceResult;
            set
            {
                if (_maintenanceResult != value)
                {
                    _maintenanceResult = value;
                    OnPropertyChanged(nameof(MaintenanceResult));
                }
            }
        }

        public string MaintenanceAction
        {
            get => _maintenanceAction;
            set
            {
                if (_maintenanceAction != value)
                {
                    _maintenanceAction = value;
                    OnPropertyChanged(nameof(MaintenanceAction));
                }
            }
        }

        public string Note
        {
            get => _note;
            set
            {
                if (_note != value)
                {
                    _note = value;
                    OnPropertyChanged(nameof(Note));
                }
            }
        }

        public ObservableCollection<SiteDataObject> SiteCategories
        {
            get => _siteCategories;
            set
            {
                if(_siteCategories != value)
                {
                    _siteCategories = value;
                    OnPropertyChanged(nameof(SiteCategories));
                }
            }
        }

        /// <summary>
        /// Setting a different site starts the cascade: the building, floor and device lists are
        /// cleared and the buildings are reloaded for the new site.
        /// </summary>
        public SiteDataObject? SelectedSiteSearch
        {
            get => _selectedSiteSearch;
            set
            {
                if(_selectedSiteSearch != value)
                {
                    _selectedSiteSearch = value;
                    OnPropertyChanged(nameof(SelectedSiteSearch));
                    // Called after the notification and only on a real change, so assigning the
                    // same site again does not reload the lists below it.
                    CmdSiteSearchChanged();
                }
            }
        }

        public string TxtSiteSearch
        {
            get { return _txtSiteSearch; }
            set {
                if(_txtSiteSearch != value)
                {
                    _txtSiteSearch = value;
                    OnPropertyChanged(nameof(TxtSiteSearch));
                }
            }
        }

        public ObservableCollection<BuildingDataObject> BuildingCategories
        {
            get => _buildingCategories;
            set
            {
                if (_buildingCategories != value)
                {
                    _buildingCategories = value;
                    OnPropertyChanged(nameof(BuildingCategories));
                }
            }
        }

        /// <summary>
        /// A new building clears the floor and device lists and reloads the floors for it.
        /// </summary>
        public BuildingDataObject? SelectedBuildingSearch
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

        public ObservableCollection<FloorDataObject> FloorCategories
        {
            get => _floorCategories;
            set
            {
                if (_floorCategories != value)
                {
                    _floorCategories = value;
                    OnPropertyChanged(nameof(FloorCategories));
                }
            }
        }

        /// <summary>
        /// A new floor clears the device list and reloads the devices on it.
        /// </summary>
        public FloorDataObject? SelectedFloorSearch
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

        public ObservableCollection<DeviceListDataObject> DeviceCategories
        {
            get => _deviceCategories;
            set
            {
                if (_deviceCategories != value)
                {
                    _deviceCategories = value;
                    OnPropertyChanged(nameof(DeviceCategories));
                }
            }
        }

        /// <summary>
        /// The last level of the cascade: changing the device triggers no reload.
        /// </summary>
        public DeviceListDataObject? SelectedDeviceSearch
        {
            get => _selectedDeviceSearch;
            set
            {
                if (_selectedDeviceSearch != value)
                {
                    _selectedDeviceSearch = value;
                    OnPropertyChanged(nameof(SelectedDeviceSearch));
                }
            }
        }

        /// <summary>
        /// Set to false when an existing record is edited; it starts as true for a new record.
        /// </summary>
        public bool IsEnableCombobox
        {
            get => _isEnableCombobox;
            set
            {
                if(_isEnableCombobox != value)
                {
                    _isEnableCombobox = value;
                    OnPropertyChanged(nameof(IsEnableCombobox));
                }
            }
        }

        /// <summary>
        /// Both commands are created in every constructor; saving closes the window only after a
        /// successful write.
        /// </summary>
        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        private string _title;
        private string _clientName = "";
        private string _workerName = "";
        /// <summary>
        /// Taken once, when the view model is constructed, so a new record defaults to that moment.
        /// </summary>
        private DateTime _maintenanceDate = DateTime.Now;
        private string _maintenanceItem = "";
        private string _maintenanceResult = "";
        private string _maintenanceAction = "";
        private string _note = "";

        private ObservableCollection<SiteDataObject> _siteCategories = new ObservableCollection<SiteDataObject>();
        private SiteDataObject? _selectedSiteSearch;
        private string _txtSiteSearch = "";

        private ObservableCollection<BuildingDataObject> _buildingCategories = new ObservableCollection<BuildingDataObject>();
        private BuildingDataObject? _selectedBuildingSearch;

        private ObservableCollection<FloorDataObject> _floorCategories = new ObservableCollection<FloorDataObject> ();
        private FloorDataObject ?_selectedFloorSearch;


        private ObservableCollection<DeviceListDataObject> _deviceCategories = new ObservableCollection<DeviceListDataObject>();
        private DeviceListDataObject? _selectedDeviceSearch;

        private bool _isEnableCombobox = true;


        /// <summary>
        /// Each constructor sets exactly one of these opener references. GetSiteInfo and CmdSave
        /// test them in the same order to decide where the location data comes from and which
        /// opener to refresh after an insert.
        /// </summary>
        private MaintenanceListWindowViewModel? _maintenanceListWindowViewModel = null;

        private EventASNWindowViewModel ?_eventASNWindowViewModel;
        private EventLSNWindowViewModel? _eventLSNWindowViewModel;
        private EventAdditionWindowViewModel? _eventAdditionWindowViewModel;
        private EventGWWindowViewModel? _eventGWWindowViewModel;

        private MaintenanceEditWindow? _maintenanceEditWindow;
        /// <summary>
        /// Non-null only when the list constructor is given an existing record; null means a new
        /// record is being added.
        /// </summary>
        private MaintenanceDataObject? _maintenanceDataObject = null;
        /// <summary>
        /// 0 for adding and 1 for editing, set in the Loaded handler from whether a record was
        /// supplied.
        /// </summary>
        private int nType;

        private string _login_id;
        /// <summary>
        /// Only the list constructor sets the level; the event constructors leave it at 0, which is
        /// harmless because the level is read only in branches that need the list view model.
        /// </summary>
        private int _user_level;


        /// <summary>
        /// Each query object is created with the view model, so every instance has its own.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();

        /// <summary>
        /// The list-window constructor, and the only one that can open a record for editing.
        /// Loading is deferred to the window's Loaded event, so the bindings exist before the
        /// selections start their cascade.
        /// </summary>
        public MaintenanceEditWindowViewModel(MaintenanceListWindowViewModel maintenanceListWindowViewModel, MaintenanceEditWindow maintenanceEditWindow, MaintenanceDataObject maintenanceDataObject, UserDataObject user)
        {
            _maintenanceListWindowViewModel = maintenanceListWindowViewModel;
            _maintenanceEditWindow = maintenanceEditWindow;
            _maintenanceDataObject = maintenanceDataObject;

            _login_id = user.id;
            _user_level = user.level;

            SaveCommand = new RelayCommand(CmdSave);
            CancelCommand = new RelayCommand(CmdCancel);

            _maintenanceEditWindow.Loaded += _maintenanceEditWindow_Loaded;
        }

        /// <summary>
        /// Opened from a sensor event window: only the login id is kept, no record is given, so the
        /// window always starts in add mode with its location fixed to that event's device.
        /// </summary>
        public MaintenanceEditWindowViewModel(EventASNWindowViewModel eventASNWindowViewModel, MaintenanceEditWindow maintenanceEditWindow, string login_id)
        {
            _eventASNWindowViewModel = eventASNWindowViewModel;
            _maintenanceEditWindow = maintenanceEditWindow;

            _login_id = login_id;

            SaveCommand = new RelayCommand(CmdSave);
            CancelCommand = new RelayCommand(CmdCancel);

            _maintenanceEditWindow.Loaded += _maintenanceEditWindow_Loaded;
        }

        public MaintenanceEditWindowViewModel(EventLSNWindowViewModel eventLSNWindowViewModel, MaintenanceEditWindow maintenanceEditWindow, string login_id)
        {
            _eventLSNWindowViewModel = eventLSNWindowViewModel;
            _maintenanceEditWindow = maintenanceEditWindow;

            _login_id = login_id;

            SaveCommand = new RelayCommand(CmdSave);
            CancelCommand = new RelayCommand(CmdCancel);

            _maintenanceEditWindow.Loaded += _maintenanceEditWindow_Loaded;
        }

        public MaintenanceEditWindowViewModel(EventGWWindowViewModel eventGWWindowViewModel, MaintenanceEditWindow maintenanceEditWindow, string login_id)
        {
            _eventGWWindowViewModel = eventGWWindowViewModel;
            _maintenanceEditWindow = maintenanceEditWindow;

            _login_id = login_id;

            SaveCommand = new RelayCommand(CmdSave);
            CancelCommand = new RelayCommand(CmdCancel);

            _maintenanceEditWindow.Loaded += _maintenanceEditWindow_Loaded;
        }

        public MaintenanceEditWindowViewModel(EventAdditionWindowViewModel eventAdditionWindowViewModel, MaintenanceEditWindow maintenanceEditWindow, string login_id)
        {
            _eventAdditionWindowViewModel = eventAdditionWindowViewModel;
            _maintenanceEditWindow = maintenanceEditWindow;

            _login_id = login_id;

            SaveCommand = new RelayCommand(CmdSave);
            CancelCommand = new RelayCommand(CmdCancel);

            _maintenanceEditWindow.Loaded += _maintenanceEditWindow_Loaded;
        }

        /// <summary>
        /// Picks add or edit mode, copies the record's text and date fields into the bound
        /// properties, and then fills the location lists. GetSiteInfo contains no await, so its
        /// selections and their cascade start synchronously inside this handler.
        /// </summary>
        private void _maintenanceEditWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if(_maintenanceDataObject == null)
            {
                Title = "점검이력 추가";
                nType = 0;
            }
            else
            {
                Title = "점검이력 편집";
                nType = 1;

                // In edit mode the location and device come from the stored record and are then
                // restored by the cascade.
                IsEnableCombobox = false;

                WorkerName = _maintenanceDataObject.WorkerName;
                ClientName = _maintenanceDataObject.ClientName;
                MaintenanceDate = _maintenanceDataObject.MaintenanceDate;
                MaintenanceItem= _maintenanceDataObject.MaintenanceItem;
                MaintenanceResult = _maintenanceDataObject.MaintenanceResult;
                MaintenanceAction = _maintenanceDataObject.MaintenanceAction;
                Note = _maintenanceDataObject.Note;
                
            }

            GetSiteInfo();
        }

        /// <summary>
        /// Used by the site setter. It is async void so a setter can start it; the lists are
        /// cleared synchronously before the first await, so any stale buildings, floors and devices
        /// are gone before new ones arrive.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {

            if (SelectedSiteSearch != null)
            {
                BuildingCategories.Clear();
                FloorCategories.Clear();
                DeviceCategories.Clear();

                await GetBuildingInfo();
            }
        }
        private async void CmdBuildingSearchChanged()
        {

            if (SelectedBuildingSearch != null)
            {
                FloorCategories.Clear();
                DeviceCategories.Clear();

                await GetFloorInfo();
            }
        }
        /// <summary>
        /// A floor with no selection leaves the device list unchanged, because the clear happens
        /// only inside the null check.
        /// </summary>
        private async void CmdFloorSearchChanged()
        {

            if (SelectedFloorSearch != null)
            {
                DeviceCategories.Clear();

                await GetDeviceInfo();
            }
        }

        /// <summary>
        /// Fills the site list from the opener. For the list window, the user level decides the
        /// selection: level 1 picks the record's site only when editing, while levels 2 and 3
        /// always take the first site. For an event window, a single site, building, floor and
        /// device are built from the event's values and each one is selected.
        /// </summary>
        private async Task GetSiteInfo()
        {
            if (_maintenanceListWindowViewModel != null)
            {
                // The list window's collection is shared by reference, not copied, so both view
                // models see the same site instances.
                SiteCategories = _maintenanceListWindowViewModel.SiteCategories; ;

                if (_user_level == 1)
                {
                    if(nType == 1)
                    {
                        if (SiteCategories.Count > 0)
                        {
                            // With no matching id, FirstOrDefault returns null, the setter sees no
                            // real change, and no buildings are loaded.
                            SelectedSiteSearch = SiteCategories.FirstOrDefault(x => x.id == _maintenanceDataObject.SiteID);
                        }
                    }
                }
                else if (_user_level == 2)
                {
                    // Expects the shared list to hold at least one site; selecting it triggers the
                    // building load for that site.
                    SelectedSiteSearch = SiteCategories[0];
                }
                else if (_user_level == 3)
                {
                    SelectedSiteSearch = SiteCategories[0];
                }
                else
                {
                    // Any other level leaves the lists empty with no site selected.
                    return;
                }


            }
            else if(_eventASNWindowViewModel != null)
            {
                // Order matters here: selecting the site clears the building, floor and device
                // lists, so each child is added only after its parent is selected. GetBuildingInfo
                // and the other loaders return at once because there is no list view model, so
                // these single entries are not replaced.
                SiteCategories.Add(new SiteDataObject(_eventASNWindowViewModel._site_id) { name = _eventASNWindowViewModel._site_name });
                SelectedSiteSearch = SiteCategories[0];

                BuildingCategories.Add(new BuildingDataObject(_eventASNWindowViewModel._building_id, _eventASNWindowViewModel._site_id) { name = _eventASNWindowViewModel._building_name });
                SelectedBuildingSearch = BuildingCategories[0];

                FloorCategories.Add(new FloorDataObject(_eventASNWindowViewModel._site_id, _eventASNWindowViewModel._building_id, _eventASNWindowViewModel._floor_id) { name = _eventASNWindowViewModel._floor_name });
                SelectedFloorSearch = FloorCategories[0];

                // The event's device identifier is converted to an int to fill DeviceMac, which
                // the edit path also uses to match devices.
                DeviceCategories.Add(new DeviceListDataObject() { DeviceMac = Convert.ToInt32(_eventASNWindowViewModel.sensorData.mac), DeviceName = _eventASNWindowViewModel.sensorData.name, DeviceType = _eventASNWindowViewModel.sensorData.type });
                SelectedDeviceSearch = DeviceCategories[0];
            }
            else if(_eventLSNWindowViewModel != null)
            {
                SiteCategories.Add(new SiteDataObject(_eventLSNWindowViewModel._site_id) { name = _eventLSNWindowViewModel._site_name });
                SelectedSiteSearch = SiteCategories[0];

                BuildingCategories.Add(new BuildingDataObject(_eventLSNWindowViewModel._building_id, _eventLSNWindowViewModel._site_id) { name = _eventLSNWindowViewModel._building_name });
                SelectedBuildingSearch = BuildingCategories[0];

                FloorCategories.Add(new FloorDataObject(_eventLSNWindowViewModel._site_id, _eventLSNWindowViewModel._building_id, _eventLSNWindowViewModel._floor_id) { name = _eventLSNWindowViewModel._floor_name });
                SelectedFloorSearch = FloorCategories[0];

                DeviceCategories.Add(new DeviceListDataObject() { DeviceMac = Convert.ToInt32(_eventLSNWindowViewModel.SensorMAC), DeviceName = _eventLSNWindowViewModel.SensorName, DeviceType = _eventLSNWindowViewModel.SensorType });
                SelectedDeviceSearch = DeviceCategories[0];
            }
            else if (_eventGWWindowViewModel != null)
            {
                SiteCategories.Add(new SiteDataObject(_eventGWWindowViewModel._site_id) { name = _eventGWWindowViewModel._site_name });
                SelectedSiteSearch = SiteCategories[0];

                BuildingCategories.Add(new BuildingDataObject(_eventGWWindowViewModel._building_id, _eventGWWindowViewModel._site_id) { name = _eventGWWindowViewModel._building_name });
                SelectedBuildingSearch = BuildingCategories[0];

                FloorCategories.Add(new FloorDataObject(_eventGWWindowViewModel._site_id, _eventGWWindowViewModel._building_id, _eventGWWindowViewModel._floor_id) { name = _eventGWWindowViewModel._floor_name });
                SelectedFloorSearch = FloorCategories[0];

                DeviceCategories.Add(new DeviceListDataObject() { DeviceMac = Convert.ToInt32(_eventGWWindowViewModel.GateWayMAC), DeviceName = _eventGWWindowViewModel.GateWayName, DeviceType = _eventGWWindowViewModel.GateWayType });
                SelectedDeviceSearch = DeviceCategories[0];
            }
            else if(_eventAdditionWindowViewModel != null)
            {
                SiteCategories.Add(new SiteDataObject(_eventAdditionWindowViewModel._site_id) { name = _eventAdditionWindowViewModel._site_name });
                SelectedSiteSearch = SiteCategories[0];

                BuildingCategories.Add(new BuildingDataObject(_eventAdditionWindowViewModel._building_id, _eventAdditionWindowViewModel._site_id) { name = _eventAdditionWindowViewModel._building_name });
                SelectedBuildingSearch = BuildingCategories[0];

                FloorCategories.Add(new FloorDataObject(_eventAdditionWindowViewModel._site_id, _eventAdditionWindowViewModel._building_id, _eventAdditionWindowViewModel._floor_id) { name = _eventAdditionWindowViewModel._floor_name });
                SelectedFloorSearch = FloorCategories[0];

                DeviceCategories.Add(new DeviceListDataObject() { DeviceMac = Convert.ToInt32(_eventAdditionWindowViewModel.AdditionMAC), DeviceName = _eventAdditionWindowViewModel.AdditionName, DeviceType = _eventAdditionWindowViewModel.AdditionType });
                SelectedDeviceSearch = DeviceCategories[0];
            }
        }

        /// <summary>
        /// Loads buildings for the selected site, only when the window was opened from the list.
        /// Level 1 queries the database, levels 2 and 3 reuse the list window's collection, and
        /// level 3 always takes the first building.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (_maintenanceListWindowViewModel == null) return;

            if (SelectedSiteSearch != null)
            {


                var result = new List<BuildingDataObject>();

                if (_user_level == 1)
                {
                    // Query results are copied into new BuildingDataObject instances and placed in
                    // a new collection, replacing the one just cleared by the site setter.
                    result = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        result.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));

                    if(nType == 1)
                    {
                        // Selecting the record's building continues the cascade into the floor
                        // load.
                        SelectedBuildingSearch = BuildingCategories.FirstOrDefault(x => x.id == _maintenanceDataObject.BuildingID);
                    }

                }
                else if (_user_level == 2)
                {
                    // As with sites, the list window's building collection is shared by reference,
                    // not reloaded.
                    BuildingCategories = _maintenanceListWindowViewModel.BuildingCategories;

                    if(nType == 1)
                    {
                        SelectedBuildingSearch = BuildingCategories.FirstOrDefault(x => x.id == _maintenanceDataObject.BuildingID);
                    }
                }
                else if(_user_level == 3)
                {
                    BuildingCategories = _maintenanceListWindowViewModel.BuildingCategories;

                    // Expects at least one building in the shared list; selecting it triggers the
                    // floor load.
                    SelectedBuildingSearch = BuildingCategories[0];
                }
                              
            }
        }

        /// <summary>
        /// Queries the floors for the selected building, using both its id and its site id, for
        /// every user level; in edit mode it reselects the record's floor.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (_maintenanceListWindowViewModel == null) return;

            if (SelectedBuildingSearch != null)
            {

                var result = new List<FloorDataObject>();

                result = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>(
                    result.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));

                if (nType == 1)
                {
                    // If the stored floor id is not found, the selection stays null and no devices
                    // are loaded.
                    SelectedFloorSearch = FloorCategories.FirstOrDefault(x => x.id == _maintenanceDataObject.FloorID);
                }
            }
        }

        /// <summary>
        /// Queries the devices for the selected floor and, in edit mode, reselects the record's
        /// device by DeviceMac, which completes the restore chain begun in GetSiteInfo.
        /// </summary>
        private async Task GetDeviceInfo()
        {
            if (_maintenanceListWindowViewModel == null) return;

            if (SelectedFloorSearch != null)
            {

                DeviceCategories = new ObservableCollection<DeviceListDataObject>();
                // The query result replaces the collection wholesale and raises one change
                // notification for DeviceCategories.
                DeviceCategories = await selectQuery_Postgre.getMaintenanceDeviceListAsync(SelectedFloorSearch.id);

                if(nType == 1)
                {
                    SelectedDeviceSearch = DeviceCategories.FirstOrDefault(x => x.DeviceMac == _maintenanceDataObject.DeviceMac);
                }
            }
        }
        /// <summary>
        /// Validates in a fixed order and stops at the first failure with a message, keeping the
        /// window open. The order is site, building, floor, device, requester, worker, item,
        /// result, action, then note; only after every check passes is the user asked to confirm.
        /// </summary>
        private async void CmdSave()
        {
            if(SelectedSiteSearch == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "사이트를 선택해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            if (SelectedBuildingSearch == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "시설을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            if (SelectedFloorSearch == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "층을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            if (SelectedDeviceSearch == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "디바이스를 선택해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            if (ClientName == "")
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "요청자를 입력해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            // The limit counts UTF-8 bytes, not characters: a Hangul syllable takes 3 bytes, so 10
            // of them make 30 and pass, while 11 make 33 and fail; 30 ASCII letters also pass.
            if (Encoding.UTF8.GetBytes(ClientName).Length > 30)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "요청자는 30Byte 이하로 입력이 가능합니다.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            if (WorkerName == "")
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "담당자를 입력해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            if (Encoding.UTF8.GetBytes(WorkerName).Length > 30)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "담당자는 30Byte 이하로 입력이 가능합니다.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            // Item and result only have to be non-empty; no length check follows for either.
            if (MaintenanceItem == "")
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "점검 항목를 선택해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            if (MaintenanceResult == "")
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "점검 결과를 선택해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            if (MaintenanceAction == "")
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "점검 내용를 입력해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            // The same byte rule at 400: 133 Hangul syllables take 399 bytes and pass, while 134
            // take 402 and fail.
            if (Encoding.UTF8.GetBytes(MaintenanceAction).Length > 400)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "점검 내용은 400Byte 이하로 입력이 가능합니다.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            // The note may be empty; only its UTF-8 length is checked.
            if (Encoding.UTF8.GetBytes(Note).Length > 400)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "비고는 400Byte 이하로 입력이 가능합니다.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            
            // Nothing is written unless the user confirms; declining leaves the window open with
            // its input intact.
            MessageBoxYesNoWindow messageBoxYesNoWindow = new MessageBoxYesNoWindow("", "저장하시겠습니까?", "");
            if (messageBoxYesNoWindow.ShowDialog() == true)
            {
                if (nType == 0)
                {
                    // The insert is given this view model and the login id, so the values it
                    // writes are read from the bound properties at this moment.
                    var result = await insertQuery_Postgre.InsertMaintenanceDataAsync(this, _login_id);

                    // On failure the method returns before any refresh or close, so the user can
                    // retry.
                    if (!resultMessage(result, Title))
                        return;

                    // Only the opener that was given to the constructor is refreshed, checked in
                    // the same order as in GetSiteInfo.
                    if (_maintenanceListWindowViewModel != null)
                    {
                        _maintenanceListWindowViewModel.GetMaintenances();
                    }
                    else if (_eventASNWindowViewModel != null)
                    {
                        await _eventASNWindowViewModel.GetRecentMaintenanceData(_eventASNWindowViewModel.sensorData.mac, _eventASNWindowViewModel.sensorData.type);
                    }
                    else if(_eventLSNWindowViewModel != null)
                    {
                        await _eventLSNWindowViewModel.GetRecentMaintenanceData(_eventLSNWindowViewModel.sensorData.mac, _eventLSNWindowViewModel.sensorData.type);
                    }
                    else if (_eventGWWindowViewModel != null)
                    {
                        await _eventGWWindowViewModel.GetRecentMaintenanceData(_eventGWWindowViewModel.gatewayData.mac, _eventGWWindowViewModel.gatewayData.type);
                    }
                    else if (_eventAdditionWindowViewModel != null)
                    {
                        await _eventAdditionWindowViewModel.GetRecentMaintenanceData(_eventAdditionWindowViewModel.additionData.mac, _eventAdditionWindowViewModel.additionData.type);
                    }


                }
                else
                {
                    // Edit mode arises only through the list constructor with a record, so the
                    // record's LogID names the row to update.
                    var result = await updateQuery_Postgre.UpdateMaintenanaceDataAsync(this, _maintenanceDataObject.LogID, _login_id);

                    if (!resultMessage(result, Title))
                        return;

                    // The list view model is set in this branch because only the list constructor
                    // supplies a record.
                    _maintenanceListWindowViewModel.GetMaintenances();
                }

                // Closing is reused as the final step after a successful save.
                CmdCancel();
            }

        }

        /// <summary>
        /// The null-conditional call makes closing a no-op when no window is held.
        /// </summary>
        private void CmdCancel()
        {
            _maintenanceEditWindow?.Close();
        }
        /// <summary>
        /// Treats a result above zero as success. For example, 1 shows a completion notice and
        /// returns true, while 0 or -1 shows an error and returns false; both messages include the
        /// given text, here the window title, so they name the add or edit action.
        /// </summary>
        private bool resultMessage(int result, string what)
        {
            if (result <= 0)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", what + "을(를) 실패하였습니다.", "");
                messageBoxWindow.ShowDialog();

                return false;
            }
            else
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", what + "을(를) 완료하였습니다.", "");
                messageBoxWindow.ShowDialog();
            }

            return true;
        }


    }
}
