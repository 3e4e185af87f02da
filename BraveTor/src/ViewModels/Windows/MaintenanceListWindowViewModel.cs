/*
 * Backs a window that lists maintenance records and lets the user filter, sort, add, edit and
 * delete them. Site, building, floor and device pickers form a cascade: choosing a site clears the
 * lower lists and loads buildings, a building loads floors, and a floor loads devices. What the
 * user may pick depends on the user's level: 1 sees every site, 2 is fixed to its own site, and 3
 * to its own site and building. The list itself is loaded by GetMaintenances, which hands this
 * view model and the current sortQuery fragment to the select query. Every sort, search, reset and
 * successful delete ends by calling it.
 */
using HtmlAgilityPack;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// Property setters raise change notifications through the base class. The site, building and
    /// floor selection setters also start the next step of the picker cascade, so setting them in
    /// code has the same effect as a user pick.
    /// </summary>
    internal class MaintenanceListWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// GetMaintenances replaces this collection as a whole rather than editing it in place, so
        /// the setter's notification is what refreshes the bound list.
        /// </summary>
        private ObservableCollection<MaintenanceDataObject> _maintenances = new ObservableCollection<MaintenanceDataObject>();
        public ObservableCollection<MaintenanceDataObject> Maintenances
        {
            get { return _maintenances; }
            set
            {
                if (_maintenances != value)
                {
                    _maintenances = value;
                    OnPropertyChanged(nameof(Maintenances));
                }
            }
        }

        /// <summary>
        /// The row that Edit and Delete act on; both commands stop with an error dialog while it is
        /// null.
        /// </summary>
        private MaintenanceDataObject _selectedMaintenance = null;
        public MaintenanceDataObject SelectedMaintenance
        {
            get { return _selectedMaintenance; }
            set
            {
                if (_selectedMaintenance != value)
                {
                    _selectedMaintenance = value;
                    OnPropertyChanged(nameof(SelectedMaintenance));
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one notifies even when the value is unchanged.
        /// GetMaintenances sets it from the count of the list it has just loaded.
        /// </summary>
        private int _total = 0;
        public int Total
        {
            get
            { return _total; }
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }

        private ObservableCollection<SiteDataObject> _siteCategories = new ObservableCollection<SiteDataObject>();
        public ObservableCollection<SiteDataObject> SiteCategories
        {
            get
            {
                return _siteCategories;
            }
            set
            {
                if (_siteCategories != value)
                {
                    _siteCategories = value;
                    OnPropertyChanged(nameof(SiteCategories));
                }
            }
        }

        /// <summary>
        /// A changed value notifies first and then calls CmdSiteSearchChanged. Setting it to null
        /// also reaches that handler, but the handler ignores null, so the building, floor and
        /// device lists keep their contents.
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
                if (_selectedSiteSearch != value)
                {
                    _selectedSiteSearch = value;
                    OnPropertyChanged(nameof(SelectedSiteSearch));

                    CmdSiteSearchChanged();
                }
            }
        }

        /// <summary>
        /// Only stored and announced; nothing in this class reads it or reacts to a change.
        /// </summary>
        private string _txtSiteSearch = "";
        public string TxtSiteSearch
        {
            get
            {
                return _txtSiteSearch;
            }

            set
            {
                if (_txtSiteSearch != value)
                {
                    _txtSiteSearch = value;
                    OnPropertyChanged(nameof(TxtSiteSearch));

                }
            }
        }
        private ObservableCollection<BuildingDataObject> _buildingCategories = new ObservableCollection<BuildingDataObject>();
        public ObservableCollection<BuildingDataObject> BuildingCategories
        {
            get
            {
                return _buildingCategories;
            }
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
        /// Same pattern as the site selection: a changed value leads to CmdBuildingSearchChanged,
        /// which reloads floors only when the new value is not null.
        /// </summary>
        private BuildingDataObject _selectedBuildingSearch;
        public BuildingDataObject SelectedBuildingSearch
        {
            get
            {
                return _selectedBuildingSearch;
            }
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

        private ObservableCollection<FloorDataObject> _floorCategories = new ObservableCollection<FloorDataObject>();
        public ObservableCollection<FloorDataObject> FloorCategories
        {
            get
            {
                return _floorCategories;
            }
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
        /// A changed, non-null floor leads through CmdFloorSearchChanged to a device reload.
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
                if (_selectedFloorSearch != value)
                {
                    _selectedFloorSearch = value;
                    OnPropertyChanged(nameof(SelectedFloorSearch));
                    CmdFloorSearchChanged();
                }
            }
        }

        private ObservableCollection<DeviceListDataObject> _deviceCategories = new ObservableCollection<DeviceListDataObject>();
        public ObservableCollection<DeviceListDataObject> DeviceCategories
        {
            get
            {
                return _deviceCategories;
            }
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
        /// Last step of the cascade: changing the device only notifies and loads nothing further.
        /// </summary>
        private DeviceListDataObject _selectedDeviceSearch;
        public DeviceListDataObject SelectedDeviceSearch
        {
            get
            {
                return _selectedDeviceSearch;
            }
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
        /// The initial text is the same value CmdSearchReset writes back, here and in
        /// MaintenanceResult. Strings compare by value, so assigning identical text raises no
        /// notification.
        /// </summary>
        private string _maintenanceItem = "전체";
        public string MaintenanceItem
        {
            get
            {
                return _maintenanceItem;
            }
            set
            {
                if (_maintenanceItem != value)
                {
                    _maintenanceItem = value;
                    OnPropertyChanged(nameof(MaintenanceItem));
                }
            }
        }
        private string _maintenanceResult = "전체";
        public string MaintenanceResult
        {
            get
            {
                return _maintenanceResult;
            }
            set
            {
                if (_maintenanceResult != value)
                {
                    _maintenanceResult = value;
                    OnPropertyChanged(nameof(MaintenanceResult));
                }
            }
        }

        /// <summary>
        /// StartDate and EndDate both start at construction time, including the time of day.
        /// CmdSearch rejects an EndDate earlier than StartDate but allows the two to be equal.
        /// </summary>
        private DateTime _startDate = DateTime.Now;
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    OnPropertyChanged(nameof(StartDate));
                }
            }
        }

        private DateTime _endDate = DateTime.Now;
        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                    OnPropertyChanged(nameof(EndDate));
                }
            }
        }

        /// <summary>
        /// Starts true, and CmdSearchReset sets it back to true. This class never reads it; it
        /// reaches the list query only as part of the view model passed to it.
        /// </summary>
        private bool _check_Period = true;
        public bool Check_Period
        {
            get
            {
                return _check_Period;
            }
            set
            {
                if (_check_Period != value)
                {
                    _check_Period = value;
                    OnPropertyChanged(nameof(Check_Period));
                }
            }
        }

        /// <summary>
        /// All six commands are assigned in the constructor and are not replaced afterwards.
        /// </summary>
        public ICommand AddCommand { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }

        /// <summary>
        /// The owning window, kept so the constructor can subscribe to its Loaded event.
        /// </summary>
        private MaintenanceListWindow _maintenanceListWindow;
        /// <summary>
        /// One select helper and one update helper serve every load and the delete for the lifetime
        /// of this view model.
        /// </summary>
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();

        /// <summary>
        /// Add and Edit share this field. The Closed handler sets it back to null, so a non-null,
        /// loaded window means an edit window is already open.
        /// </summary>
        private MaintenanceEditWindow maintenanceEditWindow;
        private MaintenanceEditWindowViewModel maintenanceEditWindowViewModel;
        /// <summary>
        /// The user's level selects the picker behaviour and what reset clears. Its id is sent with
        /// deletes.
        /// </summary>
        private UserDataObject _userData;

        /// <summary>
        /// A flag is true when the last click on that column produced ascending order. Every branch
        /// of CmdListOrderChange clears the other seven flags, so at most one flag is true at a
        /// time.
        /// </summary>
        private bool _isAscending_TypeColumn = false;
        private bool _isAscending_NameColumn = false;
        private bool _isAscending_MacColumn = false;
        private bool _isAscending_DateColumn = false;
        private bool _isAscending_ClientColumn = false;
        private bool _isAscending_WorkerColumn = false;
        private bool _isAscending_MaintenanceItemColumn = false;
        private bool _isAscending_MaintenanceResultColumn = false;
        /// <summary>
        /// Empty until the first header click. Each value holds a column name, a direction and a
        /// trailing comma, so it is a leading ordering term that the query must follow with more
        /// ordering text.
        /// </summary>
        string sortQuery = "";
        /// <summary>
        /// Wires the commands and the Loaded handler only. No data is fetched until the window has
        /// loaded.
        /// </summary>
        public MaintenanceListWindowViewModel(MaintenanceListWindow maintenanceListWindow, UserDataObject user)
        {
            _maintenanceListWindow = maintenanceListWindow;
            _userData = user;

            SearchResetCommand = new RelayCommand(CmdSearchReset);
            SearchCommand = new RelayCommand(CmdSearch);
            AddCommand = new RelayCommand(CmdAddMaintenance);
            EditCommand = new RelayCommand(CmdEditMaintenance);
            DeleteCommand = new RelayCommand(CmdDeleteMaintenance);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            _maintenanceListWindow.Loaded += _maintenanceListWindow_Loaded;
        }
        /// <summary>
        /// The site load's task is discarded, so sites and the maintenance list load at the same
        /// time. The list does not wait for the pickers.
        /// </summary>
        private void _maintenanceListWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _ = GetSiteInfo();
            GetMaintenances();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and carry on before the list arrives.
        /// Total is read from the newly assigned collection, after the await.
        /// </summary>
        public async void GetMaintenances()
        {
            Maintenances = await selectQuery_Postgre.GetMaintenanceListAsync(this, sortQuery);
            Total = Maintenances.Count;
        }

        /// <summary>
        /// The parameter is a column number from 1 to 8 as text. For example, clicking column 4
        /// with its flag false sets the flag and " maintenance_date asc, ". A second click clears
        /// the flag and switches to desc. Clicking another column clears flag 4 again, so the next
        /// click on column 4 starts at ascending. A null parameter converts to 0, and a non-numeric
        /// one makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        private void CmdListOrderChange(string parameter)
        {

            switch (Convert.ToInt32(parameter))
            {
                case 1:
                    {
                        if (_isAscending_TypeColumn == true)
                        {
                            _isAscending_TypeColumn = false;
                            sortQuery = " device_type desc, ";
                        }
                        else
                        {
                            _isAscending_TypeColumn = true;
                            sortQuery = " device_type asc, ";
                        }
                        _isAscending_NameColumn = false;
                        _isAscending_MacColumn = false;
                        _isAscending_DateColumn = false;
                        _isAscending_ClientColumn = false;
                        _isAscending_WorkerColumn = false;
                        _isAscending_MaintenanceItemColumn = false;
                        _isAscending_MaintenanceResultColumn = false;
                        break;
                    }
                case 2:
                    {
                        if (_isAscending_NameColumn == true)
                        {
                            _isAscending_NameColumn = false;
                            sortQuery = " name desc, ";
                        }
                        else
                        {
                            _isAscending_NameColumn = true;
                            sortQuery = " name asc, ";
                        }

                        _isAscending_TypeColumn = false;
                        _isAscending_MacColumn = false;
                        _isAscending_DateColumn = false;
                        _isAscending_ClientColumn = false;
                        _isAscending_WorkerColumn = false;
                        _isAscending_MaintenanceItemColumn = false;
                        _isAscending_MaintenanceResultColumn = false;
                        break;
                    }
                case 3:
                    {
                        if (_isAscending_MacColumn == true)
                        {
                            _isAscending_MacColumn = false;
                            sortQuery = " device_mac desc, ";
                        }
                        else
                        {
                            _isAscending_MacColumn = true;
                            sortQuery = " device_mac asc, ";
                        }

                        _isAscending_TypeColumn = false;
                        _isAscending_NameColumn = false;
                        _isAscending_DateColumn = false;
                        _isAscending_ClientColumn = false;
                        _isAscending_WorkerColumn = false;
                        _isAscending_MaintenanceItemColumn = false;
                        _isAscending_MaintenanceResultColumn = false;
                        break;
                    }
                case 4:
                    {
                        if (_isAscending_DateColumn == true)
                        {
                            _isAscending_DateColumn = false;
                            sortQuery = " maintenance_date desc, ";
                        }
                        else
                        {
                            _isAscending_DateColumn = true;
                            sortQuery = " maintenance_date asc, ";
                        }

                        _isAscending_TypeColumn = false;
                        _isAscending_NameColumn = false;
                        _isAscending_MacColumn = false;
                        _isAscending_ClientColumn = false;
                        _isAscending_WorkerColumn = false;
                        _isAscending_MaintenanceItemColumn = false;
                        _isAscending_MaintenanceResultColumn = false;
                        break;
                    }
                case 5:
                    {
                        if (_isAscending_ClientColumn == true)
                        {
                            _isAscending_ClientColumn = false;
                            sortQuery = " client_name desc, ";
                        }
                        else
                        {
                            _isAscending_ClientColumn = true;
                            sortQuery = " client_name asc, ";
                        }

                        _isAscending_TypeColumn = false;
                        _isAscending_NameColumn = false;
                        _isAscending_MacColumn = false;
                        _isAscending_DateColumn = false;
                        _isAscending_WorkerColumn = false;
                        _isAscending_MaintenanceItemColumn = false;
                        _isAscending_MaintenanceResultColumn = false;
                        break;
                    }
                case 6:
                    {
                        if (_isAscending_WorkerColumn == true)
                        {
                            _isAscending_WorkerColumn = false;
                            sortQuery = " worker_name desc, ";
                        }
                        else
                        {
                            _isAscending_WorkerColumn = true;
                            sortQuery = " worker_name asc, ";
                        }

                        _isAscending_TypeColumn = false;
                        _isAscending_NameColumn = false;
                        _isAscending_MacColumn = false;
                        _isAscending_DateColumn = false;
                        _isAscending_ClientColumn = false;
                        _isAscending_MaintenanceItemColumn = false;
                        _isAscending_MaintenanceResultColumn = false;
                        break;
                    }
                case 7:
                    {
                        if (_isAscending_MaintenanceItemColumn == true)
                        {
                            _isAscending_MaintenanceItemColumn = false;
                            sortQuery = " maintenance_item desc, ";
                        }
                        else
                        {
                            _isAscending_MaintenanceItemColumn = true;
                            sortQuery = " maintenance_item asc, ";
                        }

                        _isAscending_TypeColumn = false;
                        _isAscending_NameColumn = false;
                        _isAscending_MacColumn = false;
                        _isAscending_DateColumn = false;
                        _isAscending_ClientColumn = false;
                        _isAscending_WorkerColumn = false;
                        _isAscending_MaintenanceResultColumn = false;
                        break;
                    }
                case 8:
                    {
                        if (_isAscending_MaintenanceResultColumn == true)
                        {
                            _isAscending_MaintenanceResultColumn = false;
                            sortQuery = " maintenance_result desc, ";
                        }
                        else
                        {
                            _isAscending_MaintenanceResultColumn = true;
                            sortQuery = " maintenance_result asc, ";
                        }

                        _isAscending_TypeColumn = false;
                        _isAscending_NameColumn = false;
                        _isAscending_MacColumn = false;
                        _isAscending_DateColumn = false;
                        _isAscending_ClientColumn = false;
                        _isAscending_WorkerColumn = false;
                        _isAscending_MaintenanceItemColumn = false;
                        break;
                    }
                // An unknown number leaves sortQuery and every flag untouched, but the list is
                // still reloaded below.
                default: break;
            }
            // Reloads with the new ordering fragment; filter values are whatever the view model
            // currently holds.
            GetMaintenances();
        }

        /// <summary>
        /// Clears the three lower lists in place before buildings load. For levels 1 and 2,
        /// GetBuildingInfo then swaps in a new BuildingCategories collection. Level 3 adds into the
        /// collection cleared here.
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

        /// <summary>
        /// Clears floors and devices but keeps the building list, then loads floors for the new
        /// building.
        /// </summary>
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
        /// Only the device list depends on the floor, so only it is cleared before reloading.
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
        /// Level 1 gets every site with nothing preselected. Levels 2 and 3 get just the user's own
        /// site, preselected. Any other level leaves the list empty.
        /// </summary>
        private async Task GetSiteInfo()
        {
            List<SiteDataObject> Sites = new List<SiteDataObject>();
            // A fresh collection is bound before the query, so stale sites disappear even if the
            // query returns nothing.
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if (_userData.level == 1)
            {
                Sites = await selectQuery_Postgre.GetSiteDataListAsync();
                if (Sites.Count > 0)
                {
                    for (int i = 0; i < Sites.Count; i++)
                    {
                        // Only id and name are copied into the picker entries.
                        var siteCategory = new SiteDataObject(Sites[i].id) { name = Sites[i].name };
                        SiteCategories.Add(siteCategory);
                    }
                }
            }
            else if (_userData.level == 2)
            {
                SiteCategories.Add(new SiteDataObject(_userData.site) { name = _userData.site_name });
                // Assigning the selection runs the cascade at once: buildings load, and for level
                // 3 that in turn selects the building and loads its floors.
                SelectedSiteSearch = SiteCategories[0]; // 기본 선택 옵션 초기화
            }
            else if (_userData.level == 3)
            {
                SiteCategories.Add(new SiteDataObject(_userData.site) { name = _userData.site_name });
                SelectedSiteSearch = SiteCategories[0]; // 기본 선택 옵션 초기화
            }

        }

        /// <summary>
        /// Does nothing without a selected site. Levels other than 1 to 3 leave the list as
        /// CmdSiteSearchChanged cleared it.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSiteSearch != null)
            {
                List<BuildingDataObject> buildings = new List<BuildingDataObject>();
                if (_userData.level == 1)
                {
                    buildings = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    // The new collection is bound before filling, so an empty query result shows
                    // an empty list.
                    BuildingCategories = new ObservableCollection<BuildingDataObject>();
                    if (buildings.Count > 0)

                    {
                        for (int i = 0; i < buildings.Count; i++)
                        {
                            var buildingCategory = new BuildingDataObject(buildings[i].id, buildings[i].site_id) { name = buildings[i].name };
                            BuildingCategories.Add(buildingCategory);
                        }

                    }
                }
                else if (_userData.level == 2)
                {
                    // Uses the user's own site id. For level 2 that is the only site offered, so
                    // it matches the selection.
                    buildings = await selectQuery_Postgre.GetBuildingDataListAsync(_userData.site);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>();
                    if (buildings.Count > 0)

                    {
                        for (int i = 0; i < buildings.Count; i++)
                        {
                            var buildingCategory = new BuildingDataObject(buildings[i].id, buildings[i].site_id) { name = buildings[i].name };
                            BuildingCategories.Add(buildingCategory);
                        }

                    }
                }
                else if (_userData.level == 3)
                {
                    // No query: a level 3 user sees only their own building, added into the list
                    // CmdSiteSearchChanged has just cleared.
                    BuildingCategories.Add(new BuildingDataObject(_userData.building, _userData.site) { name = _userData.building_name });
                    // Selecting it runs CmdBuildingSearchChanged, which loads the floors of that
                    // building.
                    SelectedBuildingSearch = BuildingCategories[0]; // 기본 선택 옵션 초기화
                }
            }
        }

        /// <summary>
        /// Floors are looked up by both building id and site id, taken from the selected building
        /// entry.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                List<FloorDataObject> floors = new List<FloorDataObject>();
                floors = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);

                FloorCategories = new ObservableCollection<FloorDataObject>();
                if (floors.Count > 0)
                {
                    for (int i = 0; i < floors.Count; i++)
                    {
                        // Copies site id, building id, id, name and no; nothing else from the
                        // query result reaches the picker.
                        var floorCategory = new FloorDataObject(floors[i].site_id, floors[i].building_id, floors[i].id) { name = floors[i].name, no = floors[i].no };
                        FloorCategories.Add(floorCategory);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while no floor is selected.
        /// </summary>
        private async Task GetDeviceInfo()
        {
            if (SelectedFloorSearch != null)
            {
                // Binding an empty collection first empties the device list while the query runs.
                // The query's result object is then bound directly, without copying.
                DeviceCategories = new ObservableCollection<DeviceListDataObject>();

                DeviceCategories = await selectQuery_Postgre.getMaintenanceDeviceListAsync(SelectedFloorSearch.id);
            }
        }

        /// <summary>
        /// Clears only the pickers the user's level lets them change, from the bottom up. For
        /// example, level 2 clears floor, device and building but keeps its fixed site, and level 3
        /// keeps site and building. Null selections do not trigger reloads, so the floor and device
        /// lists keep their old entries. A level above 3 clears no picker.
        /// </summary>
        private void CmdSearchReset()
        {
            if(_userData.level <= 3)
            {
                SelectedFloorSearch = null;
                SelectedDeviceSearch = null;
            }
            if (_userData.level <= 2)
            {
                SelectedBuildingSearch = null;
            }
            if (_userData.level <= 1)
            {
                SelectedSiteSearch = null;
            }
            
            // Restores the default filter text that the fields started with.
            MaintenanceItem = "전체";
            MaintenanceResult = "전체";

            // Resets to the current moment, time of day included, so a later search covers a
            // zero-length period until the dates are changed.
            StartDate = DateTime.Now;
            EndDate = DateTime.Now;
            Check_Period = true;

            // Reloads immediately with the reset filters; sortQuery is left as it was.
            GetMaintenances();
        }

        /// <summary>
        /// Validates the period before reloading. The error dialog is modal, and the list stays
        /// unchanged when EndDate is earlier.
        /// </summary>
        private void CmdSearch()
        {
            if (EndDate < StartDate)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "검색기간을 확인해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            GetMaintenances();
        }

        /// <summary>
        /// Opens the edit window for a new record, or reports that one is already open.
        /// </summary>
        private void CmdAddMaintenance()
        {
            // The IsLoaded check also lets a new window replace one that exists but was never
            // shown or has already closed.
            if (maintenanceEditWindow == null || !maintenanceEditWindow.IsLoaded)
            {
                maintenanceEditWindow = new MaintenanceEditWindow();
                // Passing null instead of a record is what separates adding from editing. This
                // view model is handed over as well.
                maintenanceEditWindowViewModel = new MaintenanceEditWindowViewModel(this, maintenanceEditWindow, null, _userData);
                maintenanceEditWindow.DataContext = maintenanceEditWindowViewModel;
                maintenanceEditWindow.Topmost = true;

                // Clearing the field on close is what allows the next Add or Edit to open a
                // window.
                maintenanceEditWindow.Closed += (s, e) =>
                {
                    maintenanceEditWindow = null;
                };

                // Show is non-modal, and Topmost keeps the edit window above the list while both
                // stay usable.
                maintenanceEditWindow.Show();
            }
            else
            {
                // Shown when the shared window is open, whether Add or Edit opened it.
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                messageBoxWindow.ShowDialog();
            }

        }

        /// <summary>
        /// Same single-window rule as Add, but it requires a selected row first.
        /// </summary>
        private void CmdEditMaintenance()
        {
            if (SelectedMaintenance == null)
            {
                
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "점검이력을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            if (maintenanceEditWindow == null || !maintenanceEditWindow.IsLoaded)
            {
                maintenanceEditWindow = new MaintenanceEditWindow();
                // The selected record object itself is passed, not a copy made here.
                maintenanceEditWindowViewModel = new MaintenanceEditWindowViewModel(this, maintenanceEditWindow, SelectedMaintenance, _userData);
                maintenanceEditWindow.DataContext = maintenanceEditWindowViewModel;
                maintenanceEditWindow.Topmost = true;

                maintenanceEditWindow.Closed += (s, e) =>
                {
                    maintenanceEditWindow = null;
                };

                maintenanceEditWindow.Show();
            }
            else
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                messageBoxWindow.ShowDialog();
            }


        }

        /// <summary>
        /// Requires a selected row, asks for confirmation, deletes by log id, then reloads only on
        /// success.
        /// </summary>
        private async void CmdDeleteMaintenance()
        {
            if (SelectedMaintenance == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "점검이력을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            MessageBoxYesNoWindow yesnoPop = new MessageBoxYesNoWindow("", "삭제하시겠습니까?", "");
            // ShowDialog returns a nullable bool, and only true proceeds. False or null cancels
            // without any message.
            if (yesnoPop.ShowDialog() == true)
            {
                // The current user's id is sent along with the record's LogID.
                int res = await updateQuery_Postgre.DeleteMaintenanaceDataAsync(SelectedMaintenance.LogID, _userData.id);
                // A failed delete shows its error dialog and returns, leaving the list as it was.
                if (resultMessage(res, "삭제") == false)
                    return;

                GetMaintenances();
            }
        }



        /// <summary>
        /// Any result of zero or below counts as failure; a positive count counts as success.
        /// Either way a modal dialog is shown with the given action text inserted into it. For
        /// example, 0 gives the failure dialog and returns false, and 1 gives the completion dialog
        /// and returns true.
        /// </summary>
        private bool resultMessage(int result, string what)
        {
            if (result <= 0)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", $"{what}을(를) 실패하였습니다.", "");
                messageBoxWindow.ShowDialog();
                return false;
            }
            MessageBoxWindow messageBoxWindow2 = new MessageBoxWindow("알림", $"{what}을(를) 완료하였습니다.", "");
            messageBoxWindow2.ShowDialog();
            return true;
        }
    }
}
