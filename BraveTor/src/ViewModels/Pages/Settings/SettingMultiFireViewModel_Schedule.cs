/*
 * Backs a settings page that lists "복합화재" sensors and lets the user edit or delete each one's
 * flame, smoke and temperature time filters. Site, building and floor selections cascade through
 * their setters: a site loads buildings, a building loads floors, and each change re-runs one
 * query with the current sort column and direction. Choosing a row copies its stored times and
 * 7-bit weekday masks into three sets of bindable fields; saving packs them back, writes the
 * record, logs it with a memo and reloads the grid. The user level held by the main window view
 * model decides which selections are fixed and which are queried.
 */
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Views.Windows;
using System.Windows.Documents;
using Microsoft.Extensions.Hosting;
using BraveTor.Views.Pages;
using System.Printing.IndexedProperties;
using System.Windows.Media.Media3D;
using Microsoft.Extensions.Logging;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// View model for the schedule page. Each filter kind (Flame, Smoke, Temper) has a parallel set
    /// of members: a switch flag, a panel enable flag, seven day flags and four time strings. The
    /// command handlers below treat the three sets with matching branches keyed by those same
    /// strings.
    /// </summary>
    internal class SettingMultiFireViewModel_Schedule : NotifyPropertyChanged
    {
        #region 메인윈도우 ViewModel
        /// <summary>
        /// Supplies the signed-in user (level, site, building, their names and id), the navigation
        /// frame, and the settings page that the Back navigation returns to.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        #endregion

        #region 검색조건
        /// <summary>
        /// Starts true, and nothing in this class changes it, so the site selector stays enabled at
        /// every user level.
        /// </summary>
        private bool _enableSiteSearch = true;
        public bool EnableSiteSearch
        {
            get => _enableSiteSearch;
            set
            {
                if (_enableSiteSearch != value)
                {
                    _enableSiteSearch = value;
                    OnPropertyChanged(nameof(EnableSiteSearch));
                }
            }
        }

        /// <summary>
        /// Turned on by CmdSiteSearchChanged once a site is chosen. SearchClear turns it off for
        /// users of level 1.
        /// </summary>
        private bool _enableBuildingSearch;
        public bool EnableBuildingSearch
        {
            get => _enableBuildingSearch;
            set
            {
                if (_enableBuildingSearch != value)
                {
                    _enableBuildingSearch = value;
                    OnPropertyChanged(nameof(EnableBuildingSearch));
                }
            }
        }

        /// <summary>
        /// Turned on when a building is chosen. It is turned off by SearchClear for levels up to 2,
        /// and by CmdSiteSearchChanged whenever no building is selected once that handler has
        /// finished its work.
        /// </summary>
        private bool _enableFloorSearch;
        public bool EnableFloorSearch
        {
            get => _enableFloorSearch;
            set
            {
                if (_enableFloorSearch != value)
                {
                    _enableFloorSearch = value;
                    OnPropertyChanged(nameof(EnableFloorSearch));
                }
            }
        }

        /// <summary>
        /// Replaced as a whole by GetSiteInfo. It holds every site for level 1 and only the user's
        /// own site for other levels.
        /// </summary>
        private ObservableCollection<SiteDataObject> _siteCategories;
        public ObservableCollection<SiteDataObject> SiteCategories
        {
            get => _siteCategories;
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
        /// Head of the selection cascade: a change here clears building and floor, loads buildings
        /// and reloads the grid.
        /// </summary>
        private SiteDataObject _selectedSiteSearch;
        public SiteDataObject SelectedSiteSearch
        {
            get => _selectedSiteSearch;
            set
            {
                if (_selectedSiteSearch != value)
                {
                    _selectedSiteSearch = value;
                    OnPropertyChanged(nameof(SelectedSiteSearch));
                    // Runs after the change notification. The handler is async void, so this
                    // setter returns while its building and grid queries may still be running.
                    // Setting null here only disables floor search.
                    CmdSiteSearchChanged();
                }
            }
        }

        /// <summary>
        /// Replaced by GetBuildingInfo each time a site is chosen; for levels above 2 it holds only
        /// the user's own building.
        /// </summary>
        private ObservableCollection<BuildingDataObject> _buildingCategories;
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

        private BuildingDataObject _selectedBuildingSearch;
        /// <summary>
        /// Any change runs CmdBuildingSearchChanged. Both GetBuildingInfo and SearchClear assign
        /// this directly and so trigger that handler.
        /// </summary>
        public BuildingDataObject SelectedBuildingSearch
        {
            get => _selectedBuildingSearch;
            set
            {
                if (_selectedBuildingSearch != value)
                {
                    _selectedBuildingSearch = value;
                    OnPropertyChanged(nameof(SelectedBuildingSearch));
                    // As with the site, the handler runs without being awaited. A null building
                    // skips the floor and grid reload.
                    CmdBuildingSearchChanged();
                }
            }
        }

        /// <summary>
        /// Replaced by GetFloorInfo whenever a non-null building is chosen; it keeps its old
        /// contents while no building is selected.
        /// </summary>
        private ObservableCollection<FloorDataObject> _floorCategories;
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

        private FloorDataObject _selectedFloorSearch;
        public FloorDataObject SelectedFloorSearch
        {
            get => _selectedFloorSearch;
            set
            {
                if (_selectedFloorSearch != value)
                {
                    _selectedFloorSearch = value;
                    OnPropertyChanged(nameof(SelectedFloorSearch));
                    // A floor change only reloads the grid; clearing the floor to null does
                    // nothing further.
                    CmdFloorSearchChanged();
                }
            }
        }
        #endregion

        #region 필터 목록
        /// <summary>
        /// Decides whether the Flame panel is editable and whether its values are written on save.
        /// CmdFilterSwitch, the Clear methods and CmdFilteredSensorChanged keep it in line with the
        /// switch.
        /// </summary>
        private bool _enable_FlameFilterGrid;
        public bool Enable_FlameFilterGrid
        {
            get => _enable_FlameFilterGrid;
            set
            {
                if (_enable_FlameFilterGrid != value)
                {
                    _enable_FlameFilterGrid = value;
                    OnPropertyChanged(nameof(Enable_FlameFilterGrid));
                }
            }
        }

        /// <summary>
        /// The on/off switch state read by CmdFilterSwitch. PageClear and CmdFilteredSensorChanged
        /// also set it directly.
        /// </summary>
        private bool _isCheck_FlameFilterSwitch;
        public bool IsCheck_FlameFilterSwitch
        {
            get => _isCheck_FlameFilterSwitch;
            set
            {
                if (_isCheck_FlameFilterSwitch != value)
                {
                    _isCheck_FlameFilterSwitch = value;
                    OnPropertyChanged(nameof(IsCheck_FlameFilterSwitch));
                }
            }
        }

        /// <summary>
        /// One flag per weekday. On save they become bits 0 (Mon) through 6 (Sun) of
        /// filter_flame_week, and CmdFilteredSensorChanged reads them back the same way.
        /// </summary>
        private bool _flame_Mon;
        public bool Flame_Mon
        {
            get => _flame_Mon;
            set
            {
                if (_flame_Mon != value)
                {
                    _flame_Mon = value;
                    OnPropertyChanged(nameof(Flame_Mon));
                }
            }
        }

        private bool _flame_Tue;
        public bool Flame_Tue
        {
            get => _flame_Tue;
            set
            {
                if (_flame_Tue != value)
                {
                    _flame_Tue = value;
                    OnPropertyChanged(nameof(Flame_Tue));
                }
            }
        }

        private bool _flame_Wed;
        public bool Flame_Wed
        {
            get => _flame_Wed;
            set
            {
                if (_flame_Wed != value)
                {
                    _flame_Wed = value;
                    OnPropertyChanged(nameof(Flame_Wed));
                }
            }
        }

        private bool _flame_Thu;
        public bool Flame_Thu
        {
            get => _flame_Thu;
            set
            {
                if (_flame_Thu != value)
                {
                    _flame_Thu = value;
                    OnPropertyChanged(nameof(Flame_Thu));
                }
            }
        }

        private bool _flame_Fri;
        public bool Flame_Fri
        {
            get => _flame_Fri;
            set
            {
                if (_flame_Fri != value)
                {
                    _flame_Fri = value;
                    OnPropertyChanged(nameof(Flame_Fri));
                }
            }
        }

        private bool _flame_Sat;
        public bool Flame_Sat
        {
            get => _flame_Sat;
            set
            {
                if (_flame_Sat != value)
                {
                    _flame_Sat = value;
                    OnPropertyChanged(nameof(Flame_Sat));
                }
            }
        }

        private bool _flame_Sun;
        public bool Flame_Sun
        {
            get => _flame_Sun;
            set
            {
                if (_flame_Sun != value)
                {
                    _flame_Sun = value;
                    OnPropertyChanged(nameof(Flame_Sun));
                }
            }
        }

        /// <summary>
        /// Times are held as text for binding and are parsed with Convert.ToByte only on save. "0"
        /// is both the default and the reset value written by ClearFlameFilter.
        /// </summary>
        private String _flame_StartHour = "0";
        public String Flame_StartHour
        {
            get => _flame_StartHour;
            set
            {
                if (_flame_StartHour != value)
                {
                    _flame_StartHour = value;
                    OnPropertyChanged(nameof(Flame_StartHour));
                }
            }
        }

        private String _flame_StartMinute = "0";
        public String Flame_StartMinute
        {
            get => _flame_StartMinute;
            set
            {
                if (_flame_StartMinute != value)
                {
                    _flame_StartMinute = value;
                    OnPropertyChanged(nameof(Flame_StartMinute));
                }
            }
        }

        /// <summary>
        /// Together with the start hour, this feeds the save check that refuses a Flame filter
        /// whose two hour strings are both "0".
        /// </summary>
        private String _flame_EndHour = "0";
        public String Flame_EndHour
        {
            get => _flame_EndHour;
            set
            {
                if (_flame_EndHour != value)
                {
                    _flame_EndHour = value;
                    OnPropertyChanged(nameof(Flame_EndHour));
                }
            }
        }

        private String _flame_EndMinute = "0";
        public String Flame_EndMinute
        {
            get => _flame_EndMinute;
            set
            {
                if (_flame_EndMinute != value)
                {
                    _flame_EndMinute = value;
                    OnPropertyChanged(nameof(Flame_EndMinute));
                }
            }
        }

        /// <summary>
        /// Smoke counterpart of Enable_FlameFilterGrid, with the same save and reset behaviour.
        /// </summary>
        private bool _enable_SmokeFilterGrid;
        public bool Enable_SmokeFilterGrid
        {
            get => _enable_SmokeFilterGrid;
            set
            {
                if (_enable_SmokeFilterGrid != value)
                {
                    _enable_SmokeFilterGrid = value;
                    OnPropertyChanged(nameof(Enable_SmokeFilterGrid));
                }
            }
        }

        /// <summary>
        /// Smoke switch state, read by CmdFilterSwitch("Smoke") and set by PageClear and
        /// CmdFilteredSensorChanged.
        /// </summary>
        private bool _isCheck_SmokeFilterSwitch;
        public bool IsCheck_SmokeFilterSwitch
        {
            get => _isCheck_SmokeFilterSwitch;
            set
            {
                if (_isCheck_SmokeFilterSwitch != value)
                {
                    _isCheck_SmokeFilterSwitch = value;
                    OnPropertyChanged(nameof(IsCheck_SmokeFilterSwitch));
                }
            }
        }

        /// <summary>
        /// Smoke weekday flags share the Flame bit layout (Mon = 1 … Sun = 64) and are packed into
        /// filter_smoke_week.
        /// </summary>
        private bool _smoke_Mon;
        public bool Smoke_Mon
        {
            get => _smoke_Mon;
            set
            {
                if (_smoke_Mon != value)
                {
                    _smoke_Mon = value;
                    OnPropertyChanged(nameof(Smoke_Mon));
                }
            }
        }

        private bool _smoke_Tue;
        public bool Smoke_Tue
        {
            get => _smoke_Tue;
            set
            {
                if (_smoke_Tue != value)
                {
                    _smoke_Tue = value;
                    OnPropertyChanged(nameof(Smoke_Tue));
                }
            }
        }

        private bool _smoke_Wed;
        public bool Smoke_Wed
        {
            get => _smoke_Wed;
            set
            {
                if (_smoke_Wed != value)
                {
                    _smoke_Wed = value;
                    OnPropertyChanged(nameof(Smoke_Wed));
                }
            }
        }

        private bool _smoke_Thu;
        public bool Smoke_Thu
        {
            get => _smoke_Thu;
            set
            {
                if (_smoke_Thu != value)
                {
                    _smoke_Thu = value;
                    OnPropertyChanged(nameof(Smoke_Thu));
                }
            }
        }

        private bool _smoke_Fri;
        public bool Smoke_Fri
        {
            get => _smoke_Fri;
            set
            {
                if (_smoke_Fri != value)
                {
                    _smoke_Fri = value;
                    OnPropertyChanged(nameof(Smoke_Fri));
                }
            }
        }

        private bool _smoke_Sat;
        public bool Smoke_Sat
        {
            get => _smoke_Sat;
            set
            {
                if (_smoke_Sat != value)
                {
                    _smoke_Sat = value;
                    OnPropertyChanged(nameof(Smoke_Sat));
                }
            }
        }

        private bool _smoke_Sun;
        public bool Smoke_Sun
        {
            get => _smoke_Sun;
            set
            {
                if (_smoke_Sun != value)
                {
                    _smoke_Sun = value;
                    OnPropertyChanged(nameof(Smoke_Sun));
                }
            }
        }

        /// <summary>
        /// Smoke times follow the Flame rules: text "0" by default and after a reset, parsed to
        /// bytes on save.
        /// </summary>
        private String _smoke_StartHour = "0";
        public String Smoke_StartHour
        {
            get => _smoke_StartHour;
            set
            {
                if (_smoke_StartHour != value)
                {
                    _smoke_StartHour = value;
                    OnPropertyChanged(nameof(Smoke_StartHour));
                }
            }
        }

        private String _smoke_StartMinute = "0";
        public String Smoke_StartMinute
        {
            get => _smoke_StartMinute;
            set
            {
                if (_smoke_StartMinute != value)
                {
                    _smoke_StartMinute = value;
                    OnPropertyChanged(nameof(Smoke_StartMinute));
                }
            }
        }

        private String _smoke_EndHour = "0";
        public String Smoke_EndHour
        {
            get => _smoke_EndHour;
            set
            {
                if (_smoke_EndHour != value)
                {
                    _smoke_EndHour = value;
                    OnPropertyChanged(nameof(Smoke_EndHour));
                }
            }
        }

        private String _smoke_EndMinute = "0";
        public String Smoke_EndMinute
        {
            get => _smoke_EndMinute;
            set
            {
                if (_smoke_EndMinute != value)
                {
                    _smoke_EndMinute = value;
                    OnPropertyChanged(nameof(Smoke_EndMinute));
                }
            }
        }

        /// <summary>
        /// Temperature counterpart of Enable_FlameFilterGrid; it gates both editing and which
        /// temperature fields the save writes.
        /// </summary>
        private bool _enable_TemperFilterGrid;
        public bool Enable_TemperFilterGrid
        {
            get => _enable_TemperFilterGrid;
            set
            {
                if (_enable_TemperFilterGrid != value)
                {
                    _enable_TemperFilterGrid = value;
                    OnPropertyChanged(nameof(Enable_TemperFilterGrid));
                }
            }
        }

        /// <summary>
        /// Temperature switch state, read by CmdFilterSwitch("Temper").
        /// </summary>
        private bool _isCheck_TemperFilterSwitch;
        public bool IsCheck_TemperFilterSwitch
        {
            get => _isCheck_TemperFilterSwitch;
            set
            {
                if (_isCheck_TemperFilterSwitch != value)
                {
                    _isCheck_TemperFilterSwitch = value;
                    OnPropertyChanged(nameof(IsCheck_TemperFilterSwitch));
                }
            }
        }

        /// <summary>
        /// Temperature weekday flags, packed into filter_temper_week with Monday as bit 0 and
        /// Sunday as bit 6.
        /// </summary>
        private bool _temper_Mon;
        public bool Temper_Mon
        {
            get => _temper_Mon;
            set
            {
                if (_temper_Mon != value)
                {
                    _temper_Mon = value;
                    OnPropertyChanged(nameof(Temper_Mon));
                }
            }
        }

        private bool _temper_Tue;
        public bool Temper_Tue
        {
            get => _temper_Tue;
            set
            {
                if (_temper_Tue != value)
                {
                    _temper_Tue = value;
                    OnPropertyChanged(nameof(Temper_Tue));
                }
            }
        }

        private bool _temper_Wed;
        public bool Temper_Wed
        {
            get => _temper_Wed;
            set
            {
                if (_temper_Wed != value)
                {
                    _temper_Wed = value;
                    OnPropertyChanged(nameof(Temper_Wed));
                }
            }
        }

        private bool _temper_Thu;
        public bool Temper_Thu
        {
            get => _temper_Thu;
            set
            {
                if (_temper_Thu != value)
                {
                    _temper_Thu = value;
                    OnPropertyChanged(nameof(Temper_Thu));
                }
            }
        }

        private bool _temper_Fri;
        public bool Temper_Fri
        {
            get => _temper_Fri;
            set
            {
                if (_temper_Fri != value)
                {
                    _temper_Fri = value;
                    OnPropertyChanged(nameof(Temper_Fri));
                }
            }
        }

        private bool _temper_Sat;
        public bool Temper_Sat
        {
            get => _temper_Sat;
            set
            {
                if (_temper_Sat != value)
                {
                    _temper_Sat = value;
                    OnPropertyChanged(nameof(Temper_Sat));
                }
            }
        }

        private bool _temper_Sun;
        public bool Temper_Sun
        {
            get => _temper_Sun;
            set
            {
                if (_temper_Sun != value)
                {
                    _temper_Sun = value;
                    OnPropertyChanged(nameof(Temper_Sun));
                }
            }
        }

        /// <summary>
        /// Temperature times are stored as text like the other two panels and must parse as a byte
        /// when the Temper filter is saved.
        /// </summary>
        private String _temper_StartHour = "0";
        public String Temper_StartHour
        {
            get => _temper_StartHour;
            set
            {
                if (_temper_StartHour != value)
                {
                    _temper_StartHour = value;
                    OnPropertyChanged(nameof(Temper_StartHour));
                }
            }
        }

        private String _temper_StartMinute = "0";
        public String Temper_StartMinute
        {
            get => _temper_StartMinute;
            set
            {
                if (_temper_StartMinute != value)
                {
                    _temper_StartMinute = value;
                    OnPropertyChanged(nameof(Temper_StartMinute));
                }
            }
        }

        private String _temper_EndHour = "0";
        public String Temper_EndHour
        {
            get => _temper_EndHour;
            set
            {
                if (_temper_EndHour != value)
                {
                    _temper_EndHour = value;
                    OnPropertyChanged(nameof(Temper_EndHour));
                }
            }
        }

        private String _temper_EndMinute = "0";
        public String Temper_EndMinute
        {
            get => _temper_EndMinute;
            set
            {
                if (_temper_EndMinute != value)
                {
                    _temper_EndMinute = value;
                    OnPropertyChanged(nameof(Temper_EndMinute));
                }
            }
        }
        #endregion

        #region 필터 DataGrid 아이템
        /// <summary>
        /// Grid rows are rebuilt from scratch by SetFilteredSensors after every query, so after a
        /// reload the rows are new objects.
        /// </summary>
        private ObservableCollection<FilterDataObject> _filteredSensors;
        public ObservableCollection<FilterDataObject> FilteredSensors
        {
            get { return _filteredSensors; }
            set
            {
                if (_filteredSensors != value)
                {
                    _filteredSensors = value;
                    OnPropertyChanged(nameof(FilteredSensors));
                }
            }
        }

        /// <summary>
        /// Filled on save or delete from the grid's selected items, because those commands receive
        /// them as a plain IEnumerable. Its count chooses between the single and batch paths.
        /// </summary>
        private ObservableCollection<FilterDataObject> _selectedFilteredSensors_List;
        public ObservableCollection<FilterDataObject> SelectedFilteredSensors_List
        {
            get => _selectedFilteredSensors_List;
            set
            {
                if (_selectedFilteredSensors_List != value)
                {
                    _selectedFilteredSensors_List = value;
                    OnPropertyChanged(nameof(SelectedFilteredSensors_List));
                }
            }
        }

        /// <summary>
        /// The row whose values fill the filter panels and which save and single delete act on.
        /// PageClear sets it to null, and this setter does not refill the panels itself.
        /// </summary>
        private FilterDataObject _selectedFilteredSensor;
        public FilterDataObject SelectedFilteredSensor //DataGrid 아이템 단일 선택
        {
            get => _selectedFilteredSensor;
            set
            {
                if (_selectedFilteredSensor != value)
                {
                    _selectedFilteredSensor = value;
                    OnPropertyChanged(nameof(SelectedFilteredSensor));
                }
            }
        }
        #endregion

        #region 커맨드
        /// <summary>
        /// Only NavigationPageCommand has a setter; every command is assigned once in the
        /// constructor.
        /// </summary>
        public ICommand NavigationPageCommand { get; set; }
        public ICommand FilterSwitchCommand { get; }
        public ICommand CheckAllWeekCommand { get; }
        public ICommand CheckWeekdaysCommand { get; }
        public ICommand CheckWeekendsCommand { get; }
        public ICommand SearchResetCommand { get; }
        public ICommand PageLoadedCommand { get; }
        public ICommand CreateScheduleCommand { get; }
        public ICommand SaveUpdateScheduleCommand { get; }
        public ICommand DeleteScheduleCommand { get; }
        public ICommand FilteredSensorChangedCommand { get; }
        public ICommand ListOrderChangeCommand { get; }
        #endregion

        #region  쿼리 객체
        /// <summary>
        /// One query helper per kind of statement. Each is created with the view model and reused
        /// for all its calls.
        /// </summary>
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();
        #endregion

        #region 리스트 정렬 필드
        /// <summary>
        /// Sort column and direction passed as text to every grid query. CmdListOrderChange
        /// switches the column and flips the direction; the starting state is mac ascending.
        /// </summary>
        public string _listOrderColumn = "mac";
        public string _listOrderState = "ASC";
        #endregion

        /// <summary>
        /// Only wires commands to handlers. No data is loaded until PageLoadedCommand, or a
        /// navigation other than Back, runs CmdPageLoaded.
        /// </summary>
        public SettingMultiFireViewModel_Schedule(MainWindowViewModel mainWindowViewModel)
        {
            _mainWindowViewModel = mainWindowViewModel;
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            FilterSwitchCommand = new RelayCommand<string>(CmdFilterSwitch);
            CheckAllWeekCommand = new RelayCommand<string>(CmdCheckAllWeek);
            CheckWeekdaysCommand = new RelayCommand<string>(CmdCheckWeekdays);
            CheckWeekendsCommand = new RelayCommand<string>(CmdCheckWeekends);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            CreateScheduleCommand = new RelayCommand(CmdCreateSchedule);
            // Save and delete receive the grid's selected items as a non-generic IEnumerable, so
            // their handlers filter them by type.
            SaveUpdateScheduleCommand = new RelayCommand<IEnumerable>(CmdSaveUpdateSchedule);
            DeleteScheduleCommand = new RelayCommand<IEnumerable>(CmdDeleteSchedule);
            FilteredSensorChangedCommand = new RelayCommand(CmdFilteredSensorChanged);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
        }

        /// <summary>
        /// Applies the switch state for the filter named by par: on enables that panel, off clears
        /// it through the matching Clear method, which also disables it. Any other string does
        /// nothing.
        /// </summary>
        private void CmdFilterSwitch(string par)
        {
            if(par == "Flame")
            {
                if (IsCheck_FlameFilterSwitch == true)
                {
                    Enable_FlameFilterGrid = true;
                }
                else
                {
                    // Turning a switch off wipes that panel's days and times as well, so switching
                    // it back on starts from all days off and "0" times.
                    ClearFlameFilter();
                }
            }
            else if(par == "Smoke")
            {
                if (IsCheck_SmokeFilterSwitch == true)
                {
                    Enable_SmokeFilterGrid = true;
                }
                else
                {
                    ClearSmokeFilter();
                }
            }
            else if (par == "Temper")
            {
                if (IsCheck_TemperFilterSwitch == true)
                {
                    Enable_TemperFilterGrid = true;
                }
                else
                {
                    ClearTemperFilter();
                }
            }
        }

        /// <summary>
        /// Toggles all seven days for the named filter. If none is checked, every day is turned on;
        /// otherwise every day is turned off. With only Monday checked, a press clears Monday
        /// instead of checking the other days.
        /// </summary>
        private void CmdCheckAllWeek(string par)
        {
            if (par == "Flame")
            {
                if (Flame_Mon == false && Flame_Tue == false && Flame_Wed == false && Flame_Thu == false && Flame_Fri == false && Flame_Sat == false && Flame_Sun == false)
                {
                    Flame_Mon = true;
                    Flame_Tue = true;
                    Flame_Wed = true;
                    Flame_Thu = true;
                    Flame_Fri = true;
                    Flame_Sat = true;
                    Flame_Sun = true;
                }
                else
                {
                    Flame_Mon = false;
                    Flame_Tue = false;
                    Flame_Wed = false;
                    Flame_Thu = false;
                    Flame_Fri = false;
                    Flame_Sat = false;
                    Flame_Sun = false;
                }
            }
            else if (par == "Smoke")
            {
                if (Smoke_Mon == false && Smoke_Tue == false && Smoke_Wed == false && Smoke_Thu == false && Smoke_Fri == false && Smoke_Sat == false && Smoke_Sun == false)
                {
                    Smoke_Mon = true;
                    Smoke_Tue = true;
                    Smoke_Wed = true;
                    Smoke_Thu = true;
                    Smoke_Fri = true;
                    Smoke_Sat = true;
                    Smoke_Sun = true;
                }
                else
                {
                    Smoke_Mon = false;
                    Smoke_Tue = false;
                    Smoke_Wed = false;
                    Smoke_Thu = false;
                    Smoke_Fri = false;
                    Smoke_Sat = false;
                    Smoke_Sun = false;
                }
            }
            else if (par == "Temper")
            {
                if (Temper_Mon == false && Temper_Tue == false && Temper_Wed == false && Temper_Thu == false && Temper_Fri == false && Temper_Sat == false && Temper_Sun == false)
                {
                    Temper_Mon = true;
                    Temper_Tue = true;
                    Temper_Wed = true;
                    Temper_Thu = true;
                    Temper_Fri = true;
                    Temper_Sat = true;
                    Temper_Sun = true;
                }
                else
                {
                    Temper_Mon = false;
                    Temper_Tue = false;
                    Temper_Wed = false;
                    Temper_Thu = false;
                    Temper_Fri = false;
                    Temper_Sat = false;
                    Temper_Sun = false;
                }
            }
        }

        /// <summary>
        /// Works like CmdCheckAllWeek but looks only at Monday to Friday and leaves Saturday and
        /// Sunday unchanged. With only Tuesday checked, a press turns all five weekdays off.
        /// </summary>
        private void CmdCheckWeekdays(string par)
        {
            if (par == "Flame")
            {
                if (Flame_Mon == false && Flame_Tue == false && Flame_Wed == false && Flame_Thu == false && Flame_Fri == false)
                {
                    Flame_Mon = true;
                    Flame_Tue = true;
                    Flame_Wed = true;
                    Flame_Thu = true;
                    Flame_Fri = true;
                }
                else
                {
                    Flame_Mon = false;
                    Flame_Tue = false;
                    Flame_Wed = false;
                    Flame_Thu = false;
                    Flame_Fri = false;
                }
            }
            else if (par == "Smoke")
            {
                if (Smoke_Mon == false && Smoke_Tue == false && Smoke_Wed == false && Smoke_Thu == false && Smoke_Fri == false)
                {
                    Smoke_Mon = true;
                    Smoke_Tue = true;
                    Smoke_Wed = true;
                    Smoke_Thu = true;
                    Smoke_Fri = true;
                }
                else
                {
                    Smoke_Mon = false;
                    Smoke_Tue = false;
                    Smoke_Wed = false;
                    Smoke_Thu = false;
                    Smoke_Fri = false;
                }
            }
            else if (par == "Temper")
            {
                if (Temper_Mon == false && Temper_Tue == false && Temper_Wed == false && Temper_Thu == false && Temper_Fri == false)
                {
                    Temper_Mon = true;
                    Temper_Tue = true;
                    Temper_Wed = true;
                    Temper_Thu = true;
                    Temper_Fri = true;
                }
                else
                {
                    Temper_Mon = false;
                    Temper_Tue = false;
                    Temper_Wed = false;
                    Temper_Thu = false;
                    Temper_Fri = false;
                }
            }
        }

        /// <summary>
        /// Same toggle for Saturday and Sunday only: both are set when neither is checked, and
        /// otherwise both are cleared. With only Sunday checked, a press clears it.
        /// </summary>
        private void CmdCheckWeekends(string par)
        {
            if (par == "Flame")
            {
                if (Flame_Sat == false && Flame_Sun == false)
                {
                    Flame_Sat = true;
                    Flame_Sun = true;
                }
                else
                {
                    Flame_Sat = false;
                    Flame_Sun = false;
                }
            }
            else if (par == "Smoke")
            {
                if (Smoke_Sat == false && Smoke_Sun == false)
                {
                    Smoke_Sat = true;
                    Smoke_Sun = true;
                }
                else
                {
                    Smoke_Sat = false;
                    Smoke_Sun = false;
                }
            }
            else if (par == "Temper")
            {
                if (Temper_Sat == false && Temper_Sun == false)
                {
                    Temper_Sat = true;
                    Temper_Sun = true;
                }
                else
                {
                    Temper_Sat = false;
                    Temper_Sun = false;
                }
            }
        }

        /// <summary>
        /// Resets the Flame panel to its defaults and disables it, but leaves
        /// IsCheck_FlameFilterSwitch alone; PageClear clears that switch separately.
        /// </summary>
        private void ClearFlameFilter()
        {
            Enable_FlameFilterGrid = false;
            Flame_Mon = false;
            Flame_Tue = false;
            Flame_Wed = false;
            Flame_Thu = false;
            Flame_Fri = false;
            Flame_Sat = false;
            Flame_Sun = false;
            Flame_StartHour = "0";
            Flame_StartMinute = "0";
            Flame_EndHour = "0";
            Flame_EndMinute = "0";
        }

        /// <summary>
        /// Smoke counterpart of ClearFlameFilter; the smoke switch flag is likewise left as it is.
        /// </summary>
        private void ClearSmokeFilter()
        {
            Enable_SmokeFilterGrid = false;
            Smoke_Mon = false;
            Smoke_Tue = false;
            Smoke_Wed = false;
            Smoke_Thu = false;
            Smoke_Fri = false;
            Smoke_Sat = false;
            Smoke_Sun = false;
            Smoke_StartHour = "0";
            Smoke_StartMinute = "0";
            Smoke_EndHour = "0";
            Smoke_EndMinute = "0";
        }

        /// <summary>
        /// Temperature counterpart of ClearFlameFilter, with the same defaults: all days off and
        /// every time "0".
        /// </summary>
        private void ClearTemperFilter()
        {
            Enable_TemperFilterGrid = false;
            Temper_Mon = false;
            Temper_Tue = false;
            Temper_Wed = false;
            Temper_Thu = false;
            Temper_Fri = false;
            Temper_Sat = false;
            Temper_Sun = false;
            Temper_StartHour = "0";
            Temper_StartMinute = "0";
            Temper_EndHour = "0";
            Temper_EndMinute = "0";
        }

        #region 검색 커맨드
        /// <summary>
        /// Reacts to a new site. It clears building and floor so later queries use the new site
        /// only, enables the building selector, loads buildings and then reloads the grid.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            if (SelectedSiteSearch != null)
            {
                // These null assignments fire their own handlers, which return at once because
                // they act only on a non-null value.
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;

                EnableBuildingSearch = true;
                // For users above level 2, GetBuildingInfo also selects the user's building. That
                // starts CmdBuildingSearchChanged, with its own floor load and grid reload.
                await GetBuildingInfo();

                // For levels 1 and 2 no building is selected yet, so this query is narrowed by
                // site alone.
                await GetFilteredSensors();
            }
            
            // Runs whether or not a site is selected, so clearing the site also disables floor
            // search. After a non-null site, floor search stays enabled only if a building was
            // selected during the awaits above.
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }

        /// <summary>
        /// Reacts to a new building: it clears the floor, enables the floor selector, loads that
        /// building's floors and then reloads the grid. A null building does nothing here.
        /// </summary>
        private async void CmdBuildingSearchChanged()
        {
            if(SelectedBuildingSearch != null)
            {
                SelectedFloorSearch = null;

                EnableFloorSearch = true;
                await GetFloorInfo();

                await GetFilteredSensors();
            }
        }

        /// <summary>
        /// A non-null floor narrows the grid query further; the floor list itself is not reloaded.
        /// </summary>
        private async void CmdFloorSearchChanged()
        {
            if(SelectedFloorSearch != null)
            {
                await GetFilteredSensors();
            }
        }

        /// <summary>
        /// Clears the search selections the user's level allows, then reloads the grid with
        /// whatever selections remain.
        /// </summary>
        private async void CmdSearchReset()
        {
            SearchClear();

            await GetFilteredSensors();
        }

        //사이트 정보 불러오기 (권한별 처리)
        private async Task GetSiteInfo()
        {
            // Starts from an empty list so the branches for level 2 and other levels can add one
            // entry; the level 1 branch replaces the list with the query result.
            SiteCategories = new ObservableCollection<SiteDataObject>();

            if (_mainWindowViewModel.user.level == 1)//슈퍼관리자
            {
                // Level 1 gets every site from the database with nothing selected, so the grid is
                // not narrowed by site until the user picks one.
                var response = await selectQuery_Postgre.GetSiteDataListAsync();

                // Each result is copied into a new SiteDataObject built from its id and name only.
                SiteCategories = new ObservableCollection<SiteDataObject>(
                    response.Select(x => new SiteDataObject(x.id)
                    {
                        name = x.name
                    })
                );
            }
            else if (_mainWindowViewModel.user.level == 2)//대행사 관리자
            {
                // Level 2 sees only its own site, built from the user record instead of a query.
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site)
                {
                    name = _mainWindowViewModel.user.site_name
                });

                // Selecting the single entry starts CmdSiteSearchChanged, which loads buildings
                // and the grid. GetSiteInfo does not wait for that chain to finish.
                SelectedSiteSearch = SiteCategories[0];
            }
            else//일반 사용자, 디바이스 어드민, 기본 어드민
            {
                // Levels other than 1 and 2 go through the same steps as level 2: one entry from
                // the user record, selected at once.
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site)
                {
                    name = _mainWindowViewModel.user.site_name
                });

                SelectedSiteSearch = SiteCategories[0];
            }
        }

        //빌딩 정보 불러오기 (권한별 처리)
        private async Task GetBuildingInfo()
        {
            // Does nothing without a selected site; otherwise it replaces BuildingCategories.
            if (SelectedSiteSearch != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();

                if (_mainWindowViewModel.user.level == 1)//슈퍼관리자
                {
                    // Levels 1 and 2 both query every building of the selected site; the two
                    // branches run the same steps.
                    List<BuildingDataObject> buildingData = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        buildingData.Select(x => new BuildingDataObject(x.id, x.site_id)
                        {
                            name = x.name,
                        })
                    );
                }
                else if (_mainWindowViewModel.user.level == 2)//대행사 관리자
                {
                    List<BuildingDataObject> buildingData = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        buildingData.Select(x => new BuildingDataObject(x.id, x.site_id)
                        {
                            name = x.name,
                        })
                    );
                }
                else//일반 사용자, 디바이스 어드민, 기본 어드민
                {
                    // Other levels see only their own building, taken from the user record.
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site)
                    {
                        name = _mainWindowViewModel.user.building_name
                    });

                    // Selecting the building at once triggers the floor load and grid reload in
                    // CmdBuildingSearchChanged.
                    SelectedBuildingSearch = BuildingCategories[0];
                }
            }
        }

        //층 정보 불러오기
        private async Task GetFloorInfo()
        {
            // Without a selected building, the floor list keeps its previous contents.
            if (SelectedBuildingSearch != null)
            {
                // Floors are looked up by the building id together with that building's site id.
                List<FloorDataObject> floorData = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();
                // The list is first set to an empty collection and then to the mapped result, so
                // bindings see two replacements. Each copy keeps id, name and no.
                FloorCategories = new ObservableCollection<FloorDataObject>(
                    floorData.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id)
                    {
                        name = x.name,
                        no = x.no
                    })
                );
            }
        }
        #endregion
        /// <summary>
        /// Resets the filter panels and search selections, then loads sites. Level 1 users also get
        /// an explicit grid load, because no site is selected for them automatically; for other
        /// levels, selecting their site inside GetSiteInfo starts the grid load.
        /// </summary>
        private async void CmdPageLoaded()
        {
            PageClear();
            SearchClear();
            if (_mainWindowViewModel.user.level == 1)
            {
                await GetSiteInfo();
                
                // Runs with site, building and floor all null after SearchClear.
                await GetFilteredSensors();
            }
            else
            {
                await GetSiteInfo();
            }
        }

        /// <summary>
        /// Returns to the settings page when the parameter converts to the Back flag; any other
        /// value reloads this page. Convert.ToInt32 throws if the parameter cannot be converted to
        /// an int.
        /// </summary>
        private void CmdNavigateCommand(Object para)
        {
            if(Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
            {
                // Swaps the main frame to the stored settings page and leaves this view model's
                // state as it is.
                _mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
            }
            else
            {
                // Treats any other navigation as a fresh page load: panels cleared, selections
                // cleared by level, sites reloaded.
                CmdPageLoaded();
            }
        }

        /// <summary>
        /// Clears the current panels, then opens the add-schedule dialog modally for the "복합화재"
        /// category, the same category the grid query uses.
        /// </summary>
        private void CmdCreateSchedule()
        {
            AddScheduleWindow addScheduleWindow = new AddScheduleWindow();
            AddScheduleWindowViewModel viewModel = new AddScheduleWindowViewModel(_mainWindowViewModel, "복합화재");
            addScheduleWindow.DataContext = viewModel;
            // Gives the dialog's view model a way to close its window, unless it already has one.
            if (viewModel.CloseAction == null)
                viewModel.CloseAction = () => addScheduleWindow.Close();
            this.PageClear();
            // ShowDialog blocks until the dialog closes.
            addScheduleWindow.ShowDialog();
        }

        /// <summary>
        /// Saves the current row's filter settings. Checks run in this order: fewer than two
        /// collected rows, a current row, at least one enabled filter, and for each enabled filter
        /// at least one day and not both hours "0". The first check that fails shows its message
        /// and returns. After a yes/no confirmation and a memo, the values are packed, updated,
        /// logged and the grid is reloaded.
        /// </summary>
        private async void CmdSaveUpdateSchedule(IEnumerable selectedItems)
        {
            // Rebuilt on each call so it holds only this call's selection.
            SelectedFilteredSensors_List = new ObservableCollection<FilterDataObject>();

            //선택된 아이템들을 데이터그리드 아이템 컬렉션 객체로 수동 저장
            foreach (var item in selectedItems)
            {
                // Items of any other type are skipped.
                if (item is FilterDataObject filteredSensor)
                    SelectedFilteredSensors_List.Add(filteredSensor);
            }

            // Two or more collected rows stop the save; editing works on one row at a time.
            if (SelectedFilteredSensors_List.Count >= 2)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "2개 이상의 스케줄을 동시에 수정할 수 없습니다.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            // An empty selection passes the check above with a count of 0, so the save then
            // depends on SelectedFilteredSensor alone.
            if(SelectedFilteredSensor == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "수정할 스케줄을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            // A row with all three filters off cannot be saved through this command.
            if (Enable_FlameFilterGrid == false && Enable_SmokeFilterGrid == false && Enable_TemperFilterGrid == false)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "불꽃, 연기, 온도 중 활성화된 필터가 존재해야 합니다.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            if(Enable_FlameFilterGrid == true)
            {
                // An enabled filter needs at least one weekday, otherwise its mask would be 0.
                if (Flame_Mon == false && Flame_Tue == false && Flame_Wed == false && Flame_Thu == false && Flame_Fri == false && Flame_Sat == false && Flame_Sun == false)
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "불꽃 필터의 요일을 선택해주세요.", "");
                    messageBoxWindow.ShowDialog();
                    return;
                }

                // Compares text, not numbers, and stops only when both hour strings are exactly
                // "0", whatever the minutes. Start 0:30 and end 0:45 are refused; start 0:00 and
                // end 5:00 pass.
                if(Flame_StartHour == "0" && Flame_EndHour == "0")
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "불꽃 필터의 시작시간과 종료시간을 선택해주세요.", "");
                    messageBoxWindow.ShowDialog();
                    return;
                }
            }

            // Smoke gets the same two checks as Flame, with its own messages.
            if (Enable_SmokeFilterGrid == true)
            {
                if (Smoke_Mon == false && Smoke_Tue == false && Smoke_Wed == false && Smoke_Thu == false && Smoke_Fri == false && Smoke_Sat == false && Smoke_Sun == false)
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "연기 필터의 요일을 선택해주세요.", "");
                    messageBoxWindow.ShowDialog();
                    return;
                }

                if (Smoke_StartHour == "0" && Smoke_EndHour == "0")
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "연기 필터의 시작시간과 종료시간을 선택해주세요.", "");
                    messageBoxWindow.ShowDialog();
                    return;
                }
            }

            // Temperature gets the same checks last, so a Flame or Smoke error is reported before
            // a temperature one.
            if (Enable_TemperFilterGrid == true)
            {
                if (Temper_Mon == false && Temper_Tue == false && Temper_Wed == false && Temper_Thu == false && Temper_Fri == false && Temper_Sat == false && Temper_Sun == false)
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "온도 필터의 요일을 선택해주세요.", "");
                    messageBoxWindow.ShowDialog();
                    return;
                }

                if (Temper_StartHour == "0" && Temper_EndHour == "0")
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "온도 필터의 시작시간과 종료시간을 선택해주세요.", "");
                    messageBoxWindow.ShowDialog();
                    return;
                }
            }

            // ShowDialog returns bool?, so a closed or cancelled dialog (false or null) ends the
            // command without saving.
            var result = new MessageBoxYesNoWindow("", "해당 스케줄로 저장하시겠습니까?", "").ShowDialog();
            if (result == true)
            {
                // The memo typed here is stored with the log entry; cancelling it also cancels the
                // save.
                MemoNoteWindow memoWindow = new MemoNoteWindow();
                var memoResult = memoWindow.ShowDialog();

                if (memoResult == true)
                {
                    // The record sent to the update carries the current row's mac and name, plus
                    // the filter fields set below.
                    FilterDataObject resultData = new FilterDataObject(SelectedFilteredSensor.mac);
                    resultData.name = SelectedFilteredSensor.name;

                    // Packs the weekday flags into a bit mask, from Monday 1 up to Sunday 64.
                    // Monday, Wednesday and Friday give 1 + 4 + 16 = 21; all seven days give 127,
                    // which fits in a byte.
                    byte flame_week = 0;
                    if (Flame_Mon) { flame_week += 1; }
                    if (Flame_Tue) { flame_week += 2; }
                    if (Flame_Wed) { flame_week += 4; }
                    if (Flame_Thu) { flame_week += 8; }
                    if (Flame_Fri) { flame_week += 16; }
                    if (Flame_Sat) { flame_week += 32; }
                    if (Flame_Sun) { flame_week += 64; }
                    // The on/off flag is always stored. Times and mask are set only when the
                    // filter is on; otherwise those fields keep whatever the FilterDataObject
                    // constructor gave them.
                    resultData.filter_flame = Enable_FlameFilterGrid;
                    if (Enable_FlameFilterGrid == true)
                    {
                        // Convert.ToByte parses the text, so "7" becomes 7. Non-numeric text
                        // throws a FormatException, and a number above 255 throws an
                        // OverflowException.
                        resultData.filter_flame_set_time = Convert.ToByte(Flame_StartHour);
                        resultData.filter_flame_set_min = Convert.ToByte(Flame_StartMinute);
                        resultData.filter_flame_rel_time = Convert.ToByte(Flame_EndHour);
                        resultData.filter_flame_rel_min = Convert.ToByte(Flame_EndMinute);
                        resultData.filter_flame_week = Convert.ToByte(flame_week);
                    }

                    // Same packing for smoke: Saturday and Sunday alone give 32 + 64 = 96.
                    byte smoke_week = 0;
                    if (Smoke_Mon) { smoke_week += 1; }
                    if (Smoke_Tue) { smoke_week += 2; }
                    if (Smoke_Wed) { smoke_week += 4; }
                    if (Smoke_Thu) { smoke_week += 8; }
                    if (Smoke_Fri) { smoke_week += 16; }
                    if (Smoke_Sat) { smoke_week += 32; }
                    if (Smoke_Sun) { smoke_week += 64; }
                    resultData.filter_smoke = Enable_SmokeFilterGrid;
                    if (Enable_SmokeFilterGrid == true)
                    {
                        resultData.filter_smoke_set_time = Convert.ToByte(Smoke_StartHour);
                        resultData.filter_smoke_set_min = Convert.ToByte(Smoke_StartMinute);
                        resultData.filter_smoke_rel_time = Convert.ToByte(Smoke_EndHour);
                        resultData.filter_smoke_rel_min = Convert.ToByte(Smoke_EndMinute);
                        resultData.filter_smoke_week = Convert.ToByte(smoke_week);
                    }

                    // Same packing for temperature: Monday to Friday give 1 + 2 + 4 + 8 + 16 = 31.
                    byte temper_week = 0;
                    if (Temper_Mon) { temper_week += 1; }
                    if (Temper_Tue) { temper_week += 2; }
                    if (Temper_Wed) { temper_week += 4; }
                    if (Temper_Thu) { temper_week += 8; }
                    if (Temper_Fri) { temper_week += 16; }
                    if (Temper_Sat) { temper_week += 32; }
                    if (Temper_Sun) { temper_week += 64; }
                    resultData.filter_temper = Enable_TemperFilterGrid;
                    if (Enable_TemperFilterGrid == true)
                    {
                        resultData.filter_temper_set_time = Convert.ToByte(Temper_StartHour);
                        resultData.filter_temper_set_min = Convert.ToByte(Temper_StartMinute);
                        resultData.filter_temper_rel_time = Convert.ToByte(Temper_EndHour);
                        resultData.filter_temper_rel_min = Convert.ToByte(Temper_EndMinute);
                        resultData.filter_temper_week = Convert.ToByte(temper_week);
                    }

                    // The update returns an int that UpdateResult treats as success only when it
                    // is above zero.
                    int updateResult = await updateQuery_Postgre.UpdateFilterDataAsync(resultData);

                    // On failure nothing is logged and the grid is not reloaded; UpdateResult has
                    // already shown the error.
                    if (UpdateResult(updateResult) == false)
                    { return; }

                    // Writes a log entry for the saved record with the user id and the memo. The
                    // delete paths call the same method with a different second number.
                    await insertQuery_Postgre.InsertFilterLogAsync(resultData, 1, 2, _mainWindowViewModel.user.id, memoWindow.MemoContent);

                    // The reload followed by PageClear leaves a fresh grid and empty panels, with
                    // no current row.
                    await GetFilteredSensors();

                    PageClear();
                }
            }
        }

        /// <summary>
        /// Deletes one or more schedules. A current row is required. Then a single collected item
        /// deletes the current row, and two or more collected items are each deleted. With no
        /// collected items, neither branch runs and nothing happens.
        /// </summary>
        private async void CmdDeleteSchedule(IEnumerable selectedItems)
        {
            SelectedFilteredSensors_List = new ObservableCollection<FilterDataObject>();

            //선택된 아이템들을 데이터그리드 아이템 컬렉션 객체로 수동 저장
            foreach (var item in selectedItems)
            {
                if (item is FilterDataObject filterData)
                    SelectedFilteredSensors_List.Add(filterData);
            }

            // Checked before the count, so a delete needs a current row even when several rows are
            // selected.
            if (SelectedFilteredSensor == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "삭제할 스케줄을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            if (SelectedFilteredSensors_List.Count == 1)
            {
                // The single-row confirmation names the current row, not the collected item, and
                // splits its text over the dialog's two message arguments.
                var result = new MessageBoxYesNoWindow("", $"{SelectedFilteredSensor.name}({SelectedFilteredSensor.mac.ToString()})의", "스케줄을 삭제하시겠습니까?").ShowDialog();
                if (result == true)
                {
                    MemoNoteWindow memoWindow = new MemoNoteWindow();
                    var memoResult = memoWindow.ShowDialog();

                    if (memoResult == true)
                    {
                        // The delete's row count goes to DeleteResult, which shows the outcome; on
                        // failure the method stops before logging.
                        int deleteResult = await deleteQuery_Postgre.DeleteFilterDataAsync(SelectedFilteredSensor);

                        if (DeleteResult(deleteResult) == false)
                        { return; }

                        // Logged with the same user id and memo handling as the save.
                        await insertQuery_Postgre.InsertFilterLogAsync(SelectedFilteredSensor, 1, 3, _mainWindowViewModel.user.id, memoWindow.MemoContent);

                        await GetFilteredSensors();

                        PageClear();
                    }
                }
            }
            else if (SelectedFilteredSensors_List.Count >= 2)
            {
                // The batch confirmation shows only the number of collected rows.
                var result = new MessageBoxYesNoWindow("", $"{SelectedFilteredSensors_List.Count.ToString()}개 스케줄들을 삭제하시겠습니까?", "").ShowDialog();
                if (result == true)
                {
                    MemoNoteWindow memoWindow = new MemoNoteWindow();
                    var memoResult = memoWindow.ShowDialog();

                    if (memoResult == true)
                    {
                        // Deletes and logs rows one after another, awaiting each before the next.
                        // The single memo is attached to every log entry.
                        foreach (FilterDataObject filteredSensor in SelectedFilteredSensors_List)
                        {
                            await deleteQuery_Postgre.DeleteFilterDataAsync(filteredSensor);
                            await insertQuery_Postgre.InsertFilterLogAsync(filteredSensor, 1, 3, _mainWindowViewModel.user.id, memoWindow.MemoContent);
                        }

                        // One completion notice is shown for the whole batch, after the loop ends.
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "일괄 삭제를 완료하였습니다.", "");
                        messageBoxWindow.ShowDialog();

                        await GetFilteredSensors();

                        PageClear();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the current row into the three panels. For each filter, the switch and the panel
        /// enable both take the stored flag, the times become text, and the week byte is split into
        /// days by shifting: 21 (binary 0010101) gives Monday, Wednesday and Friday. Bit 7 is never
        /// read. A null current row leaves the panels as they are.
        /// </summary>
        private void CmdFilteredSensorChanged()
        {
            if(SelectedFilteredSensor != null)
            {
                // A row with Flame off therefore shows the switch off and a disabled panel, but
                // its stored times and days are still loaded.
                IsCheck_FlameFilterSwitch = SelectedFilteredSensor.filter_flame;
                Enable_FlameFilterGrid = SelectedFilteredSensor.filter_flame;

                // Stored bytes become text, for example 7 becomes "7", the form the time fields
                // bind to and that Convert.ToByte parses back on save.
                Flame_StartHour = SelectedFilteredSensor.filter_flame_set_time.ToString();
                Flame_StartMinute = SelectedFilteredSensor.filter_flame_set_min.ToString();
                Flame_EndHour = SelectedFilteredSensor.filter_flame_rel_time.ToString();
                Flame_EndMinute = SelectedFilteredSensor.filter_flame_rel_min.ToString();

                byte flame_week_Flag = SelectedFilteredSensor.filter_flame_week;
                // Bit 0 is Monday; each later day shifts the byte one more place before masking
                // with 1.
                Flame_Mon = (flame_week_Flag & 0b0000_0001) == 0b0000_0001;
                Flame_Tue = ((flame_week_Flag >> 1) & 0b0000_0001) == 0b0000_0001;
                Flame_Wed = ((flame_week_Flag >> 2) & 0b0000_0001) == 0b0000_0001;
                Flame_Thu = ((flame_week_Flag >> 3) & 0b0000_0001) == 0b0000_0001;
                Flame_Fri = ((flame_week_Flag >> 4) & 0b0000_0001) == 0b0000_0001;
                Flame_Sat = ((flame_week_Flag >> 5) & 0b0000_0001) == 0b0000_0001;
                Flame_Sun = ((flame_week_Flag >> 6) & 0b0000_0001) == 0b0000_0001;

                // Smoke values are copied the same way, with the same bit layout.
                IsCheck_SmokeFilterSwitch = SelectedFilteredSensor.filter_smoke;
                Enable_SmokeFilterGrid = SelectedFilteredSensor.filter_smoke;

                Smoke_StartHour = SelectedFilteredSensor.filter_smoke_set_time.ToString();
                Smoke_StartMinute = SelectedFilteredSensor.filter_smoke_set_min.ToString();
                Smoke_EndHour = SelectedFilteredSensor.filter_smoke_rel_time.ToString();
                Smoke_EndMinute = SelectedFilteredSensor.filter_smoke_rel_min.ToString();

                byte smoke_week_Flag = SelectedFilteredSensor.filter_smoke_week;
                Smoke_Mon = (smoke_week_Flag & 0b0000_0001) == 0b0000_0001;
                Smoke_Tue = ((smoke_week_Flag >> 1) & 0b0000_0001) == 0b0000_0001;
                Smoke_Wed = ((smoke_week_Flag >> 2) & 0b0000_0001) == 0b0000_0001;
                Smoke_Thu = ((smoke_week_Flag >> 3) & 0b0000_0001) == 0b0000_0001;
                Smoke_Fri = ((smoke_week_Flag >> 4) & 0b0000_0001) == 0b0000_0001;
                Smoke_Sat = ((smoke_week_Flag >> 5) & 0b0000_0001) == 0b0000_0001;
                Smoke_Sun = ((smoke_week_Flag >> 6) & 0b0000_0001) == 0b0000_0001;

                // Temperature values are copied last, in the same way as the other two.
                IsCheck_TemperFilterSwitch = SelectedFilteredSensor.filter_temper;
                Enable_TemperFilterGrid = SelectedFilteredSensor.filter_temper;

                Temper_StartHour = SelectedFilteredSensor.filter_temper_set_time.ToString();
                Temper_StartMinute = SelectedFilteredSensor.filter_temper_set_min.ToString();
                Temper_EndHour = SelectedFilteredSensor.filter_temper_rel_time.ToString();
                Temper_EndMinute = SelectedFilteredSensor.filter_temper_rel_min.ToString();

                byte temper_week_Flag = SelectedFilteredSensor.filter_temper_week;
                Temper_Mon = (temper_week_Flag & 0b0000_0001) == 0b0000_0001;
                Temper_Tue = ((temper_week_Flag >> 1) & 0b0000_0001) == 0b0000_0001;
                Temper_Wed = ((temper_week_Flag >> 2) & 0b0000_0001) == 0b0000_0001;
                Temper_Thu = ((temper_week_Flag >> 3) & 0b0000_0001) == 0b0000_0001;
                Temper_Fri = ((temper_week_Flag >> 4) & 0b0000_0001) == 0b0000_0001;
                Temper_Sat = ((temper_week_Flag >> 5) & 0b0000_0001) == 0b0000_0001;
                Temper_Sun = ((temper_week_Flag >> 6) & 0b0000_0001) == 0b0000_0001;
            }
        }

        /// <summary>
        /// Picks the sort column from a code of 1 to 5 (mac, name, site_name, building_name,
        /// floor_name) and flips between ASC and DESC on every valid call, even when the column
        /// changes. Starting from ASC, pressing 2 sorts name DESC, and pressing 3 next sorts
        /// site_name ASC. Any other number returns without reloading.
        /// </summary>
        private async void CmdListOrderChange(string parameter)
        {
            // Convert.ToInt32 turns null into 0, which falls through to the final return;
            // non-numeric text throws a FormatException.
            int para = Convert.ToInt32(parameter);

            if (para == 1)
            {
                _listOrderColumn = "mac";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
            }
            else if (para == 2)
            {
                _listOrderColumn = "name";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
            }
            else if (para == 3)
            {
                _listOrderColumn = "site_name";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
            }
            else if (para == 4)
            {
                _listOrderColumn = "building_name";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
            }
            else if (para == 5)
            {
                _listOrderColumn = "floor_name";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
            }
            else
            {
                return;
            }

            // The grid reloads in the new order, and the site, building and floor selections are
            // kept.
            await GetFilteredSensors();
        }

        #region 메서드
        /// <summary>
        /// Runs the grid query for "복합화재" with the current sort column and direction and the
        /// selected site, building and floor, any of which may be null. It then rebuilds the grid
        /// from the result.
        /// </summary>
        internal async Task GetFilteredSensors()
        {
            List<FilterDataObject> resultData = new List<FilterDataObject>();

            // Every reload in this class goes through this call, so sort order and search
            // selections always apply together.
            resultData = await selectQuery_Postgre.GetFilterSensorZoneDataListAsync("복합화재", _listOrderColumn, _listOrderState, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

            SetFilteredSensors(resultData);
        }

        /// <summary>
        /// Copies each returned record into a new collection and numbers rows by position: the
        /// first result gets SequenceNum 1 and the tenth gets 10. An empty result gives an empty
        /// grid.
        /// </summary>
        private void SetFilteredSensors(List<FilterDataObject> filterDataList)
        {
            // Assigned before it is filled, so the property raises its change once; the adds that
            // follow are reported by the collection itself.
            FilteredSensors = new ObservableCollection<FilterDataObject>();

            for (int i = 0; i < filterDataList.Count; i++)
            {
                // The copy keeps location ids and names together with every filter field, so
                // CmdFilteredSensorChanged can read them from the row.
                FilteredSensors.Add(new FilterDataObject(filterDataList[i].mac)
                {
                    site_id = filterDataList[i].site_id,
                    building_id = filterDataList[i].building_id,
                    floor_id = filterDataList[i].floor_id,
                    floor_no = filterDataList[i].floor_no,
                    SequenceNum = i + 1,
                    name = filterDataList[i].name,
                    site_name = filterDataList[i].site_name,
                    building_name = filterDataList[i].building_name,
                    floor_name = filterDataList[i].floor_name,

                    filter_flame = filterDataList[i].filter_flame,
                    filter_flame_set_time = filterDataList[i].filter_flame_set_time,
                    filter_flame_set_min = filterDataList[i].filter_flame_set_min,
                    filter_flame_rel_time = filterDataList[i].filter_flame_rel_time,
                    filter_flame_rel_min = filterDataList[i].filter_flame_rel_min,
                    filter_flame_week = filterDataList[i].filter_flame_week,

                    filter_smoke = filterDataList[i].filter_smoke,
                    filter_smoke_set_time = filterDataList[i].filter_smoke_set_time,
                    filter_smoke_set_min = filterDataList[i].filter_smoke_set_min,
                    filter_smoke_rel_time = filterDataList[i].filter_smoke_rel_time,
                    filter_smoke_rel_min = filterDataList[i].filter_smoke_rel_min,
                    filter_smoke_week = filterDataList[i].filter_smoke_week,

                    filter_temper = filterDataList[i].filter_temper,
                    filter_temper_set_time = filterDataList[i].filter_temper_set_time,
                    filter_temper_set_min = filterDataList[i].filter_temper_set_min,
                    filter_temper_rel_time = filterDataList[i].filter_temper_rel_time,
                    filter_temper_rel_min = filterDataList[i].filter_temper_rel_min,
                    filter_temper_week = filterDataList[i].filter_temper_week
                });
            }
        }

        /// <summary>
        /// Shows an error and returns false when the count is zero or negative; otherwise it shows
        /// a success notice and returns true. A count of 1 succeeds and 0 fails.
        /// </summary>
        private bool UpdateResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "저장을 실패하였습니다.", "");
                messageBoxWindow.ShowDialog();
                return false;
            }

            MessageBoxWindow messageBoxWindow2 = new MessageBoxWindow("알림", "저장을 완료하였습니다.", "");
            messageBoxWindow2.ShowDialog();
            return true;
        }

        /// <summary>
        /// Same rule as UpdateResult, with delete wording: above zero succeeds, zero or below
        /// fails.
        /// </summary>
        private bool DeleteResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "삭제를 실패하였습니다.", "");
                messageBoxWindow.ShowDialog();
                return false;
            }

            MessageBoxWindow messageBoxWindow2 = new MessageBoxWindow("알림", "삭제를 완료하였습니다.", "");
            messageBoxWindow2.ShowDialog();
            return true;
        }

        /// <summary>
        /// Empties all three panels, turns all three switches off and drops the current row. The
        /// search selections and the grid are left as they are.
        /// </summary>
        private void PageClear()
        {
            ClearFlameFilter();
            IsCheck_FlameFilterSwitch = false;

            ClearSmokeFilter();
            IsCheck_SmokeFilterSwitch = false;

            ClearTemperFilter();
            IsCheck_TemperFilterSwitch = false;

            // Setting this to null does not run CmdFilteredSensorChanged, so the reset values
            // above stay on screen.
            SelectedFilteredSensor = null;
        }

        /// <summary>
        /// Clears search selections by level and keeps the ones fixed for the user. Level 3 or
        /// below drops the floor; level 2 or below also drops the building and disables floor
        /// search; level 1 also drops the site and disables building search. A level 2 user keeps
        /// the site, and level 4 and above keep everything.
        /// </summary>
        private void SearchClear()
        {
            if (_mainWindowViewModel.user.level <= 3)
            {
                // The floor is cleared before the building and the site. Each null assignment
                // fires a handler that runs no query for null.
                SelectedFloorSearch = null;
            }

            if (_mainWindowViewModel.user.level <= 2)
            {
                EnableFloorSearch = false;
                // Clearing the building leaves the building list loaded; only the selection is
                // removed.
                SelectedBuildingSearch = null;
            }

            if (_mainWindowViewModel.user.level <= 1)
            {
                EnableBuildingSearch = false;
                // Clearing the site also runs CmdSiteSearchChanged, which disables floor search
                // because no building is selected.
                SelectedSiteSearch = null;
            }
        }
        #endregion
    }
}
