/*
 * Drives a window in which sensors are picked from a grid and given a weekly flame, smoke or
 * temperature filter schedule that is saved to the database. Site, building and floor selections
 * form a cascade: each selection setter calls a change handler that resets the levels below, loads
 * their choices and reloads the sensor grid. The user's level decides which levels arrive
 * preselected and which a reset clears. WindowLoadedCommand has to run first, since it is what
 * fills the site list. Opening the save board copies the grid selection and turns filter sections
 * on or off by mac range; saving checks the enabled sections, packs the day flags into a bitmask,
 * writes a filter row and a log row per sensor, refreshes the main window's schedule page and
 * closes through CloseAction.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.Views.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// Bound as the data context of the add-schedule window; every property setter raises
    /// PropertyChanged through the NotifyPropertyChanged base so bindings refresh. Most setters
    /// compare first and stay silent when the value is unchanged, which also keeps the selection
    /// setters from rerunning their cascades when the same item is picked again.
    /// </summary>
    internal class AddScheduleWindowViewModel : NotifyPropertyChanged
    {
        #region 변수 선언부
        private bool _enableSiteSearch = true;
        public bool EnableSiteSearch
        {
            get
            {
                return _enableSiteSearch;
            }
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
        /// Building combo starts disabled; CmdSiteSearchChanged enables it once a site is chosen,
        /// and SearchClear disables it again for level 1 users.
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
                if (_enableBuildingSearch != value)
                {
                    _enableBuildingSearch = value;
                    OnPropertyChanged(nameof(EnableBuildingSearch));
                }
            }
        }
        /// <summary>
        /// Floor combo starts disabled; CmdBuildingSearchChanged enables it when a building is
        /// chosen, while CmdSiteSearchChanged and SearchClear turn it off whenever no building is
        /// selected.
        /// </summary>
        private bool _enableFloorSearch = false;
        public bool EnableFloorSearch
        {
            get
            {
                return _enableFloorSearch;
            }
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
        /// Filled by GetSiteInfo: the full site list for level 1 users, otherwise a single entry
        /// built from the user's own site.
        /// </summary>
        private ObservableCollection<SiteDataObject> _siteCategories;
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
        /// Choosing a site runs CmdSiteSearchChanged right after notifying, which resets building
        /// and floor and reloads buildings and sensors. The handler is async void, so the setter
        /// returns once the handler reaches its first await and the lists fill in later.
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
        /// Replaced as a whole by GetBuildingInfo rather than edited in place, so bindings see a
        /// new collection each time the site changes.
        /// </summary>
        private ObservableCollection<BuildingDataObject> _buildingCategories;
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
        /// Setting a building runs CmdBuildingSearchChanged, which loads floors and sensors;
        /// setting it to null runs the handler too, but the handler does nothing for null.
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
        /// <summary>
        /// Rebuilt by GetFloorInfo each time a building is chosen; no floor is preselected.
        /// </summary>
        private ObservableCollection<FloorDataObject> _floorCategories;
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
        /// A non-null floor reloads the sensor grid through CmdFloorSearchChanged; clearing it to
        /// null leaves the grid as it is.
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

        // 불꽃 필터
        private bool _enable_FlameFilterSwitch = true;
        /// <summary>
        /// Each filter section has three flags: Enable_*Switch lets the user touch the switch,
        /// IsCheck_* is the switch state, and Enable_*Grid decides whether the day and time inputs
        /// are active and whether the section is saved. CmdOpenSaveBoard sets all three by sensor
        /// kind, and CmdFilterSwitch follows the user's toggles.
        /// </summary>
        public bool Enable_FlameFilterSwitch
        {
            get
            {
                return _enable_FlameFilterSwitch;
            }
            set
            {
                if (_enable_FlameFilterSwitch != value)
                {
                    _enable_FlameFilterSwitch = value;
                    OnPropertyChanged(nameof(Enable_FlameFilterSwitch));
                }
            }
        }
        /// <summary>
        /// Save only writes flame times and days when this is true, and CmdSaveAddSchedule also
        /// requires at least one of the three grid flags to be true.
        /// </summary>
        private bool _enable_FlameFilterGrid;
        public bool Enable_FlameFilterGrid
        {
            get
            {
                return _enable_FlameFilterGrid;
            }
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
        /// Read by CmdFilterSwitch after the bound switch has changed it: on turns the grid on, off
        /// clears the whole section.
        /// </summary>
        private bool _isCheck_FlameFilterSwitch;
        public bool IsCheck_FlameFilterSwitch
        {
            get
            {
                return _isCheck_FlameFilterSwitch;
            }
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
        /// The seven Flame_ day flags feed the bitmask built in CmdSaveAddSchedule, Monday being
        /// value 1 and each later day doubling up to Sunday at 64.
        /// </summary>
        private bool _flame_Mon;
        public bool Flame_Mon
        {
            get
            {
                return _flame_Mon;
            }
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
            get
            {
                return _flame_Tue;
            }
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
            get
            {
                return _flame_Wed;
            }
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
            get
            {
                return _flame_Thu;
            }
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
            get
            {
                return _flame_Fri;
            }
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
            get
            {
                return _flame_Sat;
            }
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
            get
            {
                return _flame_Sun;
            }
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
        /// Hours and minutes are kept as strings and turned into bytes with Convert.ToByte on save;
        /// "0" is the reset value written by ClearFlameFilter and also what the save check treats
        /// as an unchosen hour.
        /// </summary>
        private string _flame_StartHour = "0";
        public string Flame_StartHour
        {
            get
            {
                return _flame_StartHour;
            }
            set
            {
                if (_flame_StartHour != value)
                {
                    _flame_StartHour = value;
                    OnPropertyChanged(nameof(Flame_StartHour));
                }
            }
        }
        private string _flame_StartMinute = "0";
        public string Flame_StartMinute
        {
            get
            {
                return _flame_StartMinute;
            }
            set
            {
                if (_flame_StartMinute != value)
                {
                    _flame_StartMinute = value;
                    OnPropertyChanged(nameof(Flame_StartMinute));
                }
            }
        }
        private string _flame_EndHour = "0";
        public string Flame_EndHour
        {
            get
            {
                return _flame_EndHour;
            }
            set
            {
                if (_flame_EndHour != value)
                {
                    _flame_EndHour = value;
                    OnPropertyChanged(nameof(Flame_EndHour));
                }
            }
        }
        private string _flame_EndMinute = "0";
        public string Flame_EndMinute
        {
            get
            {
                return _flame_EndMinute;
            }
            set
            {
                if (_flame_EndMinute != value)
                {
                    _flame_EndMinute = value;
                    OnPropertyChanged(nameof(Flame_EndMinute));
                }
            }
        }

        // 연기 필터
        private bool _enable_SmokeFilterSwitch = true;
        /// <summary>
        /// Same three-flag layout as the flame section; when CmdOpenSaveBoard finds a smoke sensor
        /// and no temperature sensor, this is the only section left on.
        /// </summary>
        public bool Enable_SmokeFilterSwitch
        {
            get
            {
                return _enable_SmokeFilterSwitch;
            }
            set
            {
                if (_enable_SmokeFilterSwitch != value)
                {
                    _enable_SmokeFilterSwitch = value;
                    OnPropertyChanged(nameof(Enable_SmokeFilterSwitch));
                }
            }
        }
        private bool _enable_SmokeFilterGrid;
        public bool Enable_SmokeFilterGrid
        {
            get
            {
                return _enable_SmokeFilterGrid;
            }
            set
            {
                if (_enable_SmokeFilterGrid != value)
                {
                    _enable_SmokeFilterGrid = value;
                    OnPropertyChanged(nameof(Enable_SmokeFilterGrid));
                }
            }
        }
        private bool _isCheck_SmokeFilterSwitch;
        public bool IsCheck_SmokeFilterSwitch
        {
            get
            {
                return _isCheck_SmokeFilterSwitch;
            }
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
        /// Smoke days use the same weights as the flame days: Mon 1, Tue 2, Wed 4, Thu 8, Fri 16,
        /// Sat 32, Sun 64.
        /// </summary>
        private bool _smoke_Mon;
        public bool Smoke_Mon
        {
            get
            {
                return _smoke_Mon;
            }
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
            get
            {
                return _smoke_Tue;
            }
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
            get
            {
                return _smoke_Wed;
            }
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
            get
            {
                return _smoke_Thu;
            }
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
            get
            {
                return _smoke_Fri;
            }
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
            get
            {
                return _smoke_Sat;
            }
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
            get
            {
                return _smoke_Sun;
            }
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
        /// Defaults to "0"; parsed with Convert.ToByte only when Enable_SmokeFilterGrid is true at
        /// save time.
        /// </summary>
        private string _smoke_StartHour = "0";
        public string Smoke_StartHour
        {
            get
            {
                return _smoke_StartHour;
            }
            set
            {
                if (_smoke_StartHour != value)
                {
                    _smoke_StartHour = value;
                    OnPropertyChanged(nameof(Smoke_StartHour));
                }
            }
        }
        private string _smoke_StartMinute = "0";
        public string Smoke_StartMinute
        {
            get
            {
                return _smoke_StartMinute;
            }
            set
            {
                if (_smoke_StartMinute != value)
                {
                    _smoke_StartMinute = value;
                    OnPropertyChanged(nameof(Smoke_StartMinute));
                }
            }
        }
        private string _smoke_EndHour = "0";
        public string Smoke_EndHour
        {
            get
            {
                return _smoke_EndHour;
            }
            set
            {
                if (_smoke_EndHour != value)
                {
                    _smoke_EndHour = value;
                    OnPropertyChanged(nameof(Smoke_EndHour));
                }
            }
        }
        private string _smoke_EndMinute = "0";
        public string Smoke_EndMinute
        {
            get
            {
                return _smoke_EndMinute;
            }
            set
            {
                if (_smoke_EndMinute != value)
                {
                    _smoke_EndMinute = value;
                    OnPropertyChanged(nameof(Smoke_EndMinute));
                }
            }
        }

        // 온도 필터
        private bool _enable_TemperFilterSwitch = true;
        /// <summary>
        /// Temperature section with the same layout; it is the only section left on when the
        /// selection holds temperature sensors and no smoke sensors.
        /// </summary>
        public bool Enable_TemperFilterSwitch
        {
            get
            {
                return _enable_TemperFilterSwitch;
            }
            set
            {
                if (_enable_TemperFilterSwitch != value)
                {
                    _enable_TemperFilterSwitch = value;
                    OnPropertyChanged(nameof(Enable_TemperFilterSwitch));
                }
            }
        }
        private bool _enable_TemperFilterGrid;
        public bool Enable_TemperFilterGrid
        {
            get
            {
                return _enable_TemperFilterGrid;
            }
            set
            {
                if (_enable_TemperFilterGrid != value)
                {
                    _enable_TemperFilterGrid = value;
                    OnPropertyChanged(nameof(Enable_TemperFilterGrid));
                }
            }
        }
        private bool _isCheck_TemperFilterSwitch;
        public bool IsCheck_TemperFilterSwitch
        {
            get
            {
                return _isCheck_TemperFilterSwitch;
            }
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
        /// Temperature days use the same 1-to-64 weights when packed into filter_temper_week.
        /// </summary>
        private bool _temper_Mon;
        public bool Temper_Mon
        {
            get
            {
                return _temper_Mon;
            }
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
            get
            {
                return _temper_Tue;
            }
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
            get
            {
                return _temper_Wed;
            }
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
            get
            {
                return _temper_Thu;
            }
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
            get
            {
                return _temper_Fri;
            }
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
            get
            {
                return _temper_Sat;
            }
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
            get
            {
                return _temper_Sun;
            }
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
        /// Parsed into filter_temper_set_time on save; together with Temper_EndHour, a pair of "0"
        /// values blocks saving while this grid is on.
        /// </summary>
        private string _temper_StartHour = "0";
        public string Temper_StartHour
        {
            get
            {
                return _temper_StartHour;
            }
            set
            {
                if (_temper_StartHour != value)
                {
                    _temper_StartHour = value;
                    OnPropertyChanged(nameof(Temper_StartHour));
                }
            }
        }
        private string _temper_StartMinute = "0";
        public string Temper_StartMinute
        {
            get
            {
                return _temper_StartMinute;
            }
            set
            {
                if (_temper_StartMinute != value)
                {
                    _temper_StartMinute = value;
                    OnPropertyChanged(nameof(Temper_StartMinute));
                }
            }
        }
        private string _temper_EndHour = "0";
        public string Temper_EndHour
        {
            get
            {
                return _temper_EndHour;
            }
            set
            {
                if (_temper_EndHour != value)
                {
                    _temper_EndHour = value;
                    OnPropertyChanged(nameof(Temper_EndHour));
                }
            }
        }
        private string _temper_EndMinute = "0";
        public string Temper_EndMinute
        {
            get
            {
                return _temper_EndMinute;
            }
            set
            {
                if (_temper_EndMinute != value)
                {
                    _temper_EndMinute = value;
                    OnPropertyChanged(nameof(Temper_EndMinute));
                }
            }
        }
        /// <summary>
        /// Set from SelectedSensors_List.Count when the save board opens. Unlike most setters here
        /// it always notifies, even if the count is unchanged.
        /// </summary>
        private int _selectedSensorCount;
        public int SelectedSensorCount
        {
            get
            {
                return _selectedSensorCount;
            }
            set
            {
                _selectedSensorCount = value;
                OnPropertyChanged(nameof(SelectedSensorCount));
            }
        }
        /// <summary>
        /// Opens and closes the floating save panel; set true by CmdOpenSaveBoard and false by
        /// CmdCloseSaveBoard, and always notifies.
        /// </summary>
        private bool _isOpenSaveBoard;
        public bool IsOpenSaveBoard
        {
            get
            {
                return _isOpenSaveBoard;
            }
            set
            {
                _isOpenSaveBoard = value;
                OnPropertyChanged(nameof(IsOpenSaveBoard));
            }
        }
        // 그리드 데이터
        private ObservableCollection<SOLDERASensorDataObject> _sensors;
        /// <summary>
        /// Grid source, replaced with a new collection by SetSensors on every reload instead of
        /// being cleared and refilled.
        /// </summary>
        public ObservableCollection<SOLDERASensorDataObject> Sensors
        {
            get
            {
                return _sensors;
            }
            set
            {
                if (_sensors != value)
                {
                    _sensors = value;
                    OnPropertyChanged(nameof(Sensors));
                }
            }
        }
        // 선택된 센서 목록
        private ObservableCollection<SOLDERASensorDataObject> _selectedSensors_List;
        /// <summary>
        /// Sensors taken from the grid selection by CmdOpenSaveBoard; CmdSaveAddSchedule writes one
        /// filter row and at most one log row per entry.
        /// </summary>
        public ObservableCollection<SOLDERASensorDataObject> SelectedSensors_List
        {
            get
            {
                return _selectedSensors_List;
            }
            set
            {
                if (_selectedSensors_List != value)
                {
                    _selectedSensors_List = value;
                    OnPropertyChanged(nameof(SelectedSensors_List));
                }
            }
        }
        #endregion

        #region Command
        /// <summary>
        /// Parameterised section commands receive the section name as a string; the handlers react
        /// only to "Flame", "Smoke" and "Temper" and ignore anything else.
        /// </summary>
        public ICommand FilterSwitchCommand { get; }
        public ICommand CheckAllWeekCommand { get; }
        public ICommand CheckWeekdaysCommand { get; }
        public ICommand CheckWeekendsCommand { get; }
        public ICommand SearchResetCommand { get; }
        /// <summary>
        /// Must run when the window loads: it is what fills the site list and, for level 1 users,
        /// the first sensor grid.
        /// </summary>
        public ICommand WindowLoadedCommand { get; }
        public ICommand SaveAddScheduleCommand { get; }
        public ICommand OpenSaveBoardCommand { get; }
        public ICommand CloseSaveBoardCommand { get; }
        public ICommand CloseWindowCommand { get; }
        /// <summary>
        /// Takes the column number 1 to 5 as a string from the grid header.
        /// </summary>
        public ICommand ListOrderChangeCommand { get; }
        #endregion

        /// <summary>
        /// Set by the owning window to close it; both the save path and CmdCloseWindow call it with
        /// ?.Invoke, so an unset action does nothing.
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// One query helper of each kind per view model, reused by every load and by the save.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        /// <summary>
        /// Sort column and direction passed to the sensor query; they start as mac ascending and
        /// are changed only by CmdListOrderChange.
        /// </summary>
        public string _listOrderColumn = "mac";
        public string _listOrderState = "ASC";

        /// <summary>
        /// Source of the logged-in user (level, site, building, id) and of the schedule pages
        /// refreshed after saving.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Passed to the sensor query and used after saving to pick the log type and which schedule
        /// page to refresh.
        /// </summary>
        private string _typeDivision;

        /// <summary>
        /// Only stores its arguments and wires the commands; no data is loaded until
        /// WindowLoadedCommand runs.
        /// </summary>
        public AddScheduleWindowViewModel(MainWindowViewModel mainWindowViewModel, string typeDivision)
        {
            // 생성자
            this._mainWindowViewModel       = mainWindowViewModel;
            this._typeDivision              = typeDivision;

            this.FilterSwitchCommand        = new RelayCommand<string>(CmdFilterSwitch);
            this.CheckAllWeekCommand        = new RelayCommand<string>(CmdCheckAllWeek);
            this.CheckWeekdaysCommand       = new RelayCommand<string>(CmdCheckWeekdays);
            this.CheckWeekendsCommand       = new RelayCommand<string>(CmdCheckWeekends);
            this.SearchResetCommand         = new RelayCommand(CmdSearchReset);
            this.WindowLoadedCommand        = new RelayCommand(CmdWindowLoaded);
            this.SaveAddScheduleCommand     = new RelayCommand(CmdSaveAddSchedule);
            this.OpenSaveBoardCommand       = new RelayCommand<IEnumerable>(CmdOpenSaveBoard);
            this.CloseSaveBoardCommand      = new RelayCommand(CmdCloseSaveBoard);
            this.CloseWindowCommand         = new RelayCommand(CmdCloseWindow);
            this.ListOrderChangeCommand     = new RelayCommand<string>(CmdListOrderChange);
        }

        /// <summary>
        /// Handles the switch of one section. Turning it on only enables the grid, so the inputs
        /// keep whatever they held, which after an earlier switch-off is the cleared state. Turning
        /// it off calls the section's Clear method, resetting days to false and times to "0".
        /// </summary>
        private void CmdFilterSwitch(string par)
        {
            if (par == "Flame")
            {
                // 불꽃 필터 스위치 변경
                if (IsCheck_FlameFilterSwitch == true)
                {
                    Enable_FlameFilterGrid = true;
                }
                else
                {
                    ClearFlameFilter();
                }
            }
            else if (par == "Smoke")
            {
                // 연기 필터 스위치 변경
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
                // 온도 필터 스위치 변경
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
        /// Toggles all seven days of one section as a group: if none are checked all become
        /// checked, otherwise all are unchecked. With only Monday checked, a click clears Monday
        /// instead of filling the week.
        /// </summary>
        private void CmdCheckAllWeek(string par)
        {
            if (par == "Flame")
            {
                // 불꽃 모든 요일 활성화
                if (!Flame_Mon && !Flame_Tue && !Flame_Wed && !Flame_Thu && !Flame_Fri && !Flame_Sat && !Flame_Sun)
                {
                    Flame_Mon = true; Flame_Tue = true; Flame_Wed = true; Flame_Thu = true; Flame_Fri = true; Flame_Sat = true; Flame_Sun = true;
                }
                else
                {
                    Flame_Mon = false; Flame_Tue = false; Flame_Wed = false; Flame_Thu = false; Flame_Fri = false; Flame_Sat = false; Flame_Sun = false;
                }
            }
            else if (par == "Smoke")
            {
                // 연기 모든 요일 활성화
                if (!Smoke_Mon && !Smoke_Tue && !Smoke_Wed && !Smoke_Thu && !Smoke_Fri && !Smoke_Sat && !Smoke_Sun)
                {
                    Smoke_Mon = true; Smoke_Tue = true; Smoke_Wed = true; Smoke_Thu = true; Smoke_Fri = true; Smoke_Sat = true; Smoke_Sun = true;
                }
                else
                {
                    Smoke_Mon = false; Smoke_Tue = false; Smoke_Wed = false; Smoke_Thu = false; Smoke_Fri = false; Smoke_Sat = false; Smoke_Sun = false;
                }
            }
            else if (par == "Temper")
            {
                // 온도 모든 요일 활성화
                if (!Temper_Mon && !Temper_Tue && !Temper_Wed && !Temper_Thu && !Temper_Fri && !Temper_Sat && !Temper_Sun)
                {
                    Temper_Mon = true; Temper_Tue = true; Temper_Wed = true; Temper_Thu = true; Temper_Fri = true; Temper_Sat = true; Temper_Sun = true;
                }
                else
                {
                    Temper_Mon = false; Temper_Tue = false; Temper_Wed = false; Temper_Thu = false; Temper_Fri = false; Temper_Sat = false; Temper_Sun = false;
                }
            }
        }
        /// <summary>
        /// Same toggle over Monday to Friday only, leaving the weekend flags untouched; if any
        /// weekday is checked, all five are cleared.
        /// </summary>
        private void CmdCheckWeekdays(string par)
        {
            if (par == "Flame")
            {
                // 불꽃 주중 모든 요일 활성화
                if (!Flame_Mon && !Flame_Tue && !Flame_Wed && !Flame_Thu && !Flame_Fri)
                {
                    Flame_Mon = true; Flame_Tue = true; Flame_Wed = true; Flame_Thu = true; Flame_Fri = true;
                }
                else
                {
                    Flame_Mon = false; Flame_Tue = false; Flame_Wed = false; Flame_Thu = false; Flame_Fri = false;
                }
            }
            else if (par == "Smoke")
            {
                // 연기 주중 모든 요일 활성화
                if (!Smoke_Mon && !Smoke_Tue && !Smoke_Wed && !Smoke_Thu && !Smoke_Fri)
                {
                    Smoke_Mon = true; Smoke_Tue = true; Smoke_Wed = true; Smoke_Thu = true; Smoke_Fri = true;
                }
                else
                {
                    Smoke_Mon = false; Smoke_Tue = false; Smoke_Wed = false; Smoke_Thu = false; Smoke_Fri = false;
                }
            }
            else if (par == "Temper")
            {
                // 온도 주중 모든 요일 활성화
                if (!Temper_Mon && !Temper_Tue && !Temper_Wed && !Temper_Thu && !Temper_Fri)
                {
                    Temper_Mon = true; Temper_Tue = true; Temper_Wed = true; Temper_Thu = true; Temper_Fri = true;
                }
                else
                {
                    Temper_Mon = false; Temper_Tue = false; Temper_Wed = false; Temper_Thu = false; Temper_Fri = false;
                }
            }
        }
        /// <summary>
        /// Toggles Saturday and Sunday together: both are set when neither is checked, otherwise
        /// both are cleared.
        /// </summary>
        private void CmdCheckWeekends(string par)
        {
            if (par == "Flame")
            {
                // 불꽃 주말 모든 요일 활성화
                if (!Flame_Sat && !Flame_Sun)
                {
                    Flame_Sat = true; Flame_Sun = true;
                }
                else
                {
                    Flame_Sat = false; Flame_Sun = false;
                }
            }
            else if (par == "Smoke")
            {
                // 연기 주말 활성화
                if (!Smoke_Sat && !Smoke_Sun)
                {
                    Smoke_Sat = true; Smoke_Sun = true;
                }
                else
                {
                    Smoke_Sat = false; Smoke_Sun = false;
                }
            }
            else if (par == "Temper")
            {
                // 온도 주말 활성화
                if (!Temper_Sat && !Temper_Sun)
                {
                    Temper_Sat = true; Temper_Sun = true;
                }
                else
                {
                    Temper_Sat = false; Temper_Sun = false;
                }
            }
        }

        /// <summary>
        /// Disables the flame grid and returns every flame input to its default, so a later
        /// switch-on starts from no days and "0" times.
        /// </summary>
        private void ClearFlameFilter()
        {
            Enable_FlameFilterGrid = false;
            Flame_Mon = false; Flame_Tue = false; Flame_Wed = false; Flame_Thu = false; Flame_Fri = false; Flame_Sat = false; Flame_Sun = false;
            Flame_StartHour = "0"; Flame_StartMinute = "0"; Flame_EndHour = "0"; Flame_EndMinute = "0";
        }
        /// <summary>
        /// Smoke counterpart of ClearFlameFilter, used when the smoke switch goes off.
        /// </summary>
        private void ClearSmokeFilter()
        {
            Enable_SmokeFilterGrid = false;
            Smoke_Mon = false; Smoke_Tue = false; Smoke_Wed = false; Smoke_Thu = false; Smoke_Fri = false; Smoke_Sat = false; Smoke_Sun = false;
            Smoke_StartHour = "0"; Smoke_StartMinute = "0"; Smoke_EndHour = "0"; Smoke_EndMinute = "0";
        }
        /// <summary>
        /// Temperature counterpart of ClearFlameFilter, used when the temperature switch goes off.
        /// </summary>
        private void ClearTemperFilter()
        {
            Enable_TemperFilterGrid = false;
            Temper_Mon = false; Temper_Tue = false; Temper_Wed = false; Temper_Thu = false; Temper_Fri = false; Temper_Sat = false; Temper_Sun = false;
            Temper_StartHour = "0"; Temper_StartMinute = "0"; Temper_EndHour = "0"; Temper_EndMinute = "0";
        }

        /// <summary>
        /// Fills the site combo by user level. Level 1 gets every site from the database and
        /// nothing is preselected. Any other level gets one entry built from the user's own site id
        /// and name, which is selected at once; that selection runs CmdSiteSearchChanged and so the
        /// rest of the cascade.
        /// </summary>
        private async Task GetSiteInfo()
        {
            // Starts from an empty collection so the other branches can Add to it; the level 1
            // branch replaces it again with the query result.
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if (_mainWindowViewModel.user.level == 1)
            {
                List<SiteDataObject> siteData = await selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(
                    siteData.Select(x => new SiteDataObject(x.id) { name = x.name })
                );
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name});
                // Selecting here is what loads buildings and sensors for users above level 1;
                // CmdWindowLoaded relies on it instead of calling GetSensors itself.
                SelectedSiteSearch = SiteCategories[0];
            }
            else
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
                SelectedSiteSearch = SiteCategories[0];
            }
        }

        /// <summary>
        /// Needs a selected site and does nothing without one. Levels 1 and 2 query the buildings
        /// of that site; higher levels get only the user's own building, which is selected at once
        /// and so runs CmdBuildingSearchChanged.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSiteSearch != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();

                if (_mainWindowViewModel.user.level == 1)
                {
                    List<BuildingDataObject> buildingData = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        buildingData.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name })
                    );
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    List<BuildingDataObject> buildingData = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        buildingData.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name })
                    );
                }
                else
                {
                    // Built from the user's building and site ids, so the entry carries the
                    // site_id that the floor query in GetFloorInfo needs.
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                    SelectedBuildingSearch = BuildingCategories[0];
                }
            }
        }
        /// <summary>
        /// Needs a selected building. Queries floors by building id and site id and copies id, name
        /// and no into a fresh collection; the user's level plays no part here.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                List<FloorDataObject> floorData = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(
                    floorData.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no })
                );
            }
        }

        /// <summary>
        /// Runs from the SelectedSiteSearch setter. For a non-null site it first clears building
        /// and floor, so the old building's floors and sensors are not used, then enables the
        /// building combo, loads buildings and reloads sensors for the new site.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            if (this.SelectedSiteSearch != null)
            {
                // Clearing these runs their own setters; both handlers ignore null, so no extra
                // query starts here.
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;
                await GetBuildingInfo();

                await GetSensors();
            }

            // Checked after the loads so that, unless GetBuildingInfo preselected a building, the
            // floor combo stays disabled until one is chosen; a null site reaches this check
            // directly.
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }
        /// <summary>
        /// Runs from the SelectedBuildingSearch setter. Clears the floor, enables the floor combo,
        /// loads the building's floors and then reloads sensors narrowed to site and building.
        /// </summary>
        private async void CmdBuildingSearchChanged()
        {
            if (this.SelectedBuildingSearch != null)
            {
                SelectedFloorSearch = null;
                EnableFloorSearch = true;
                await GetFloorInfo();

                await GetSensors();
            }
        }
        /// <summary>
        /// Only reloads sensors; the floor is the last level of the cascade, so nothing below it
        /// needs resetting.
        /// </summary>
        private async void CmdFloorSearchChanged()
        {
            if (this.SelectedFloorSearch != null)
            {
                await GetSensors();
            }
        }
        /// <summary>
        /// Clears the selections the user's level allows and reloads the grid with whatever
        /// selections remain.
        /// </summary>
        private async void CmdSearchReset()
        {
            this.SearchClear();
            await GetSensors();
        }
        /// <summary>
        /// Bound to the window's load event. SearchClear runs first so the combos start from the
        /// level's reset state. Level 1 users have no site preselected, so sensors are fetched at
        /// once with no site, building or floor; other levels get their sensors through the cascade
        /// started by GetSiteInfo.
        /// </summary>
        private async void CmdWindowLoaded()
        {
            this.SearchClear();
            if (_mainWindowViewModel.user.level == 1)
            {
                await GetSiteInfo();
                await GetSensors();
            }
            else
            {
                await GetSiteInfo();
            }
        }
        /// <summary>
        /// Passes the type division, the current sort and the three selections, any of which may be
        /// null, to the query, then rebuilds the grid from the result.
        /// </summary>
        private async Task GetSensors()
        {
            List<SOLDERASensorDataObject> sensorDataList = new List<SOLDERASensorDataObject>();
            sensorDataList = await selectQuery_Postgre.GetAddScheduleSensorDataListAsync(
                this._typeDivision, _listOrderColumn, _listOrderState, this.SelectedSiteSearch, this.SelectedBuildingSearch, this.SelectedFloorSearch
                );
            this.SetSensors(sensorDataList);
        }
        /// <summary>
        /// Copies each query row into a new grid object and numbers the rows from 1 in the order
        /// returned, so SequenceNum follows the requested sort: with mac descending, the highest
        /// mac would get 1. Only the fields listed here are carried over.
        /// </summary>
        private void SetSensors(List<SOLDERASensorDataObject> sensorZoneDataList)
        {
            Sensors = new ObservableCollection<SOLDERASensorDataObject>();
            for (int i = 0; i < sensorZoneDataList.Count; i++)
            {
                Sensors.Add(new SOLDERASensorDataObject(sensorZoneDataList[i].mac, sensorZoneDataList[i].type, sensorZoneDataList[i].create_date)
                {
                    SequenceNum = i + 1,
                    floor_id = sensorZoneDataList[i].floor_id,
                    name = sensorZoneDataList[i].name,
                    site_name = sensorZoneDataList[i].site_name,
                    building_name = sensorZoneDataList[i].building_name,
                    floor_name = sensorZoneDataList[i].floor_name
                });
            }
        }
        /// <summary>
        /// Builds the selection for the save panel from the grid's selected items and decides which
        /// filter sections are offered. Items that are not SOLDERASensorDataObject are skipped.
        /// Temperature and smoke sensors may not be saved together. If both kinds are found, a
        /// message is shown and the panel stays closed. SelectedSensors_List has already been
        /// replaced by then, so it still holds that mixed selection.
        /// </summary>
        private void CmdOpenSaveBoard(IEnumerable selectedItems)
        {
            bool isTemperature = false;
            bool isSmoke = false;

            // 선택 목록 초기화
            SelectedSensors_List = new ObservableCollection<SOLDERASensorDataObject>();

            foreach (var item in selectedItems)
            {
                if (item is SOLDERASensorDataObject sensorData)
                {
                    // The two mac ranges do not overlap, so a sensor sets at most one flag; a mac
                    // in neither range sets none, and if every selected sensor is like that, all
                    // three sections stay on.
                    if (sensorData.mac >= 40400000 && sensorData.mac <= 40599999)
                    {
                        // 온도 감지기
                        isTemperature = true;
                    }
                    if (sensorData.mac >= 40600000 && sensorData.mac <= 40699999)
                    {
                        // 연기 감지기
                        isSmoke = true;
                    }

                    SelectedSensors_List.Add(sensorData); // 리스트에 추가
                }
            }

            // Four outcomes: smoke together with temperature is refused; smoke without temperature
            // leaves only the smoke section; temperature without smoke leaves only the temperature
            // section; anything else, an empty selection included, offers all three.
            if (isSmoke)
            {
                // 선택한 감지기 중 연기가 하나라도 있다면
                if (isTemperature)
                {
                    // Returning here keeps the save board closed and leaves the section flags as a
                    // previous opening set them.
                    MessageBoxWindow window = new MessageBoxWindow("알림", "온도 감지기와 연기 감지기가 동시에 선택될 수 없습니다.", "");
                    window.ShowDialog(); 
                    return;
                }
                else
                {
                    // 불꽃 필터 비활성화 처리
                    Enable_FlameFilterSwitch = false;
                    // These are plain property writes, so CmdFilterSwitch does not run and the
                    // disabled sections keep their earlier day and time values; save skips them
                    // because their grid flag is false.
                    IsCheck_FlameFilterSwitch = false;
                    Enable_FlameFilterGrid = false;

                    // 연기 필터 활성화 처리
                    Enable_SmokeFilterSwitch = true;
                    IsCheck_SmokeFilterSwitch = true;
                    Enable_SmokeFilterGrid = true;

                    // 온도 필터 비활성화 처리
                    Enable_TemperFilterSwitch = false;
                    IsCheck_TemperFilterSwitch = false;
                    Enable_TemperFilterGrid = false;
                }
            }
            else if (!isSmoke && isTemperature)
            {
                // 선택한 감지기 중 온도가 하나라도 있다면
                // 불꽃 필터 비활성화 처리
                Enable_FlameFilterSwitch = false;
                // Temperature-only selection: flame and smoke are locked off and temperature is
                // switched on.
                IsCheck_FlameFilterSwitch = false;
                Enable_FlameFilterGrid = false;

                // 연기 필터 비활성화 처리
                Enable_SmokeFilterSwitch = false;
                IsCheck_SmokeFilterSwitch = false;
                Enable_SmokeFilterGrid = false;

                // 온도 필터 활성화 처리
                Enable_TemperFilterSwitch = true;
                IsCheck_TemperFilterSwitch = true;
                Enable_TemperFilterGrid = true;
            }
            else
            {
                // 불꽃 필터 활성화 처리
                Enable_FlameFilterSwitch = true;
                // No recognised kind: all three sections are switched on, so save checks every one
                // of them, each needing at least one day and not both hours at "0".
                IsCheck_FlameFilterSwitch = true;
                Enable_FlameFilterGrid = true;

                // 연기 필터 활성화 처리
                Enable_SmokeFilterSwitch = true;
                IsCheck_SmokeFilterSwitch = true;
                Enable_SmokeFilterGrid = true;

                // 온도 필터 활성화 처리
                Enable_TemperFilterSwitch = true;
                IsCheck_TemperFilterSwitch = true;
                Enable_TemperFilterGrid = true;
            }

            // 플로팅 저장 pop-up 표시
            SelectedSensorCount = SelectedSensors_List.Count;
            // Opens even for an empty selection, showing a count of 0; CmdSaveAddSchedule then
            // refuses to save.
            IsOpenSaveBoard = true;
        }
        /// <summary>
        /// Checks the input, asks for confirmation and a memo, then writes one filter row and, for
        /// the two known divisions, one log row per selected sensor, refreshes the matching
        /// schedule page and closes the window. Every failed check shows a message and returns
        /// before anything is written.
        /// </summary>
        private async void CmdSaveAddSchedule()
        {
            // Null is covered because SelectedSensors_List is only created when the save board is
            // first opened.
            if (SelectedSensors_List == null || SelectedSensors_List.Count < 1)
            {
                MessageBoxWindow window = new MessageBoxWindow("에러", "스케줄에 등록할 센서가 선택되지 않았습니다.", "");
                window.ShowDialog();
                return;
            }
            // At least one section must be on; a section's grid flag, not its switch, decides
            // whether it counts.
            if (!Enable_FlameFilterGrid && !Enable_SmokeFilterGrid && !Enable_TemperFilterGrid)
            {
                MessageBoxWindow window = new MessageBoxWindow("에러", "불꽃, 연기, 온도 중 활성화된 필터가 존재해야 합니다.", "");
                window.ShowDialog();
                return;
            }
            else
            {
                if (Enable_FlameFilterGrid == true)
                {
                    // An enabled section needs at least one day.
                    if (!Flame_Mon && !Flame_Tue && !Flame_Wed && !Flame_Thu && !Flame_Fri && !Flame_Sat && !Flame_Sun)
                    {
                        MessageBoxWindow window = new MessageBoxWindow("에러", "불꽃 필터의 요일을 선택해주세요.", "");
                        window.ShowDialog();
                        return;
                    }
                    // Only the hours are compared, so a window from 0:15 to 0:45 is refused, while
                    // 0:00 to 6:00 passes because the end hour is "6".
                    if (Flame_StartHour == "0" && Flame_EndHour == "0")
                    {
                        MessageBoxWindow window = new MessageBoxWindow("에러", "불꽃 필터의 시작시간과 종료시간을 선택해주세요.", "");
                        window.ShowDialog();
                        return;
                    }
                }
                if (Enable_SmokeFilterGrid == true)
                {
                    if (!Smoke_Mon && !Smoke_Tue && !Smoke_Wed && !Smoke_Thu && !Smoke_Fri && !Smoke_Sat && !Smoke_Sun)
                    {
                        MessageBoxWindow window = new MessageBoxWindow("에러", "연기 필터의 요일을 선택해주세요.", "");
                        window.ShowDialog();
                        return;
                    }
                    // Same hour-only rule as the flame check.
                    if (Smoke_StartHour == "0" && Smoke_EndHour == "0")
                    {
                        MessageBoxWindow window = new MessageBoxWindow("에러", "연기 필터의 시작시간과 종료시간을 선택해주세요.", "");
                        window.ShowDialog();
                        return;
                    }
                }
                if (Enable_TemperFilterGrid == true)
                {

                    if (!Temper_Mon && !Temper_Tue && !Temper_Wed && !Temper_Thu && !Temper_Fri && !Temper_Sat && !Temper_Sun)
                    {
                        MessageBoxWindow window = new MessageBoxWindow("에러", "온도 필터의 요일을 선택해주세요.", "");
                        window.ShowDialog();
                        return;
                    }
                    // Same hour-only rule for temperature.
                    if (Temper_StartHour == "0" && Temper_EndHour == "0")
                    {
                        MessageBoxWindow window = new MessageBoxWindow("에러", "온도 필터의 시작시간과 종료시간을 선택해주세요.", "");
                        window.ShowDialog();
                        return;
                    }
                }
            }

            // Answering anything but yes ends here without writing; the save board and window stay
            // open.
            MessageBoxYesNoWindow messageBoxYesNoWindow = new MessageBoxYesNoWindow("", "해당 스케줄로 저장하시겠습니까?", "");
            if (messageBoxYesNoWindow.ShowDialog() == true)
            {
                // 메모 입력 창 열기
                MemoNoteWindow memoWindow = new MemoNoteWindow();
                // Closing the memo window without confirming also cancels the save; MemoContent is
                // read later for every log row.
                bool? memo_result = memoWindow.ShowDialog();
                if (memo_result == true)
                {
                    // foreach문을 통해 SelectedSensors_List의 모든 항목 순회
                    foreach (var sensorData in SelectedSensors_List)
                    {
                        // A fresh filter object per sensor, keyed by its mac, so every selected
                        // sensor gets the same schedule values.
                        FilterDataObject filterData = new FilterDataObject(sensorData.mac);
                        // Day flags become a weekly bitmask, Monday 1 doubling up to Sunday 64.
                        // Monday, Wednesday and Friday give 1 + 4 + 16 = 21; all seven give 127,
                        // which fits the byte written below.
                        int requestWeekData_Flame = 0;
                        if (Flame_Mon == true) { requestWeekData_Flame++; }
                        if (Flame_Tue == true) { requestWeekData_Flame = requestWeekData_Flame + 2; }
                        if (Flame_Wed == true) { requestWeekData_Flame = requestWeekData_Flame + 4; }
                        if (Flame_Thu == true) { requestWeekData_Flame = requestWeekData_Flame + 8; }
                        if (Flame_Fri == true) { requestWeekData_Flame = requestWeekData_Flame + 16; }
                        if (Flame_Sat == true) { requestWeekData_Flame = requestWeekData_Flame + 32; }
                        if (Flame_Sun == true) { requestWeekData_Flame = requestWeekData_Flame + 64; }
                        // The enabled flag is always written, but times and days are assigned only
                        // when the grid is on, so a disabled section's fields are not set here.
                        filterData.filter_flame = Enable_FlameFilterGrid;
                        if (Enable_FlameFilterGrid)
                        {
                            // Convert.ToByte parses the string and throws for text that is not a
                            // number or lies outside 0 to 255; nothing here catches it, so the
                            // save stops at that sensor.
                            filterData.filter_flame_set_time = Convert.ToByte(Flame_StartHour);
                            filterData.filter_flame_set_min = Convert.ToByte(Flame_StartMinute);
                            filterData.filter_flame_rel_time = Convert.ToByte(Flame_EndHour);
                            filterData.filter_flame_rel_min = Convert.ToByte(Flame_EndMinute);
                            filterData.filter_flame_week = Convert.ToByte(requestWeekData_Flame);
                        }
                        // Computed even when the smoke grid is off; the result is only used inside
                        // the branch below.
                        int requestWeekData_Smoke = 0;
                        if (Smoke_Mon == true) { requestWeekData_Smoke++; }
                        if (Smoke_Tue == true) { requestWeekData_Smoke = requestWeekData_Smoke + 2; }
                        if (Smoke_Wed == true) { requestWeekData_Smoke = requestWeekData_Smoke + 4; }
                        if (Smoke_Thu == true) { requestWeekData_Smoke = requestWeekData_Smoke + 8; }
                        if (Smoke_Fri == true) { requestWeekData_Smoke = requestWeekData_Smoke + 16; }
                        if (Smoke_Sat == true) { requestWeekData_Smoke = requestWeekData_Smoke + 32; }
                        if (Smoke_Sun == true) { requestWeekData_Smoke = requestWeekData_Smoke + 64; }
                        filterData.filter_smoke = Enable_SmokeFilterGrid;
                        if (Enable_SmokeFilterGrid)
                        {
                            filterData.filter_smoke_set_time = Convert.ToByte(Smoke_StartHour);
                            filterData.filter_smoke_set_min = Convert.ToByte(Smoke_StartMinute);
                            filterData.filter_smoke_rel_time = Convert.ToByte(Smoke_EndHour);
                            filterData.filter_smoke_rel_min = Convert.ToByte(Smoke_EndMinute);
                            filterData.filter_smoke_week = Convert.ToByte(requestWeekData_Smoke);
                        }
                        // Temperature mask, built with the same weights as the flame and smoke
                        // masks.
                        int requestWeekData_Temper = 0;
                        if (Temper_Mon == true) { requestWeekData_Temper++; }
                        if (Temper_Tue == true) { requestWeekData_Temper = requestWeekData_Temper + 2; }
                        if (Temper_Wed == true) { requestWeekData_Temper = requestWeekData_Temper + 4; }
                        if (Temper_Thu == true) { requestWeekData_Temper = requestWeekData_Temper + 8; }
                        if (Temper_Fri == true) { requestWeekData_Temper = requestWeekData_Temper + 16; }
                        if (Temper_Sat == true) { requestWeekData_Temper = requestWeekData_Temper + 32; }
                        if (Temper_Sun == true) { requestWeekData_Temper = requestWeekData_Temper + 64; }
                        filterData.filter_temper = Enable_TemperFilterGrid;
                        if (Enable_TemperFilterGrid)
                        {
                            filterData.filter_temper_set_time = Convert.ToByte(Temper_StartHour);
                            filterData.filter_temper_set_min = Convert.ToByte(Temper_StartMinute);
                            filterData.filter_temper_rel_time = Convert.ToByte(Temper_EndHour);
                            filterData.filter_temper_rel_min = Convert.ToByte(Temper_EndMinute);
                            filterData.filter_temper_week = Convert.ToByte(requestWeekData_Temper);
                        }
                        // Inserts are awaited one sensor at a time, filter row before log row; if
                        // one fails part-way, the rows already written for earlier sensors stay in
                        // place.
                        await insertQuery_Postgre.InsertFilterDataAsync(filterData);

                        // Log type 1 for "복합화재" and 2 for "유무선화재", both with 1 as the following
                        // argument, the user id and the memo; any other division writes the filter
                        // row with no log.
                        switch (_typeDivision)
                        {
                            case "복합화재":
                                await insertQuery_Postgre.InsertFilterLogAsync(filterData, 1, 1, _mainWindowViewModel.user.id, memoWindow.MemoContent);
                                break;
                            case "유무선화재":
                                await insertQuery_Postgre.InsertFilterLogAsync(filterData, 2, 1, _mainWindowViewModel.user.id, memoWindow.MemoContent);
                                break;
                        }
                    }

                    // Refreshes the schedule page of the same division through its DataContext; if
                    // that DataContext is not the expected view model type, the refresh is
                    // skipped.
                    switch (_typeDivision)
                    {
                        case "복합화재":
                            // 스케줄 등록 완료 시 복합화재 리스트 재갱신
                            SettingMultiFireViewModel_Schedule settingMultiFireViewModel_Schedule = _mainWindowViewModel.settingMultiFire_Schedule.DataContext as SettingMultiFireViewModel_Schedule;
                            if (settingMultiFireViewModel_Schedule != null)
                            {
                                await settingMultiFireViewModel_Schedule.GetFilteredSensors();
                            }
                            break;
                        case "유무선화재":
                            // 스케줄 등록 완료 시 유무선화재 리스트 재갱신
                            SettingHybridFireViewModel_Schedule settingHybridFireViewModel_Schedule = _mainWindowViewModel.settingHybridFire_Schedule.DataContext as SettingHybridFireViewModel_Schedule;
                            if (settingHybridFireViewModel_Schedule != null)
                            {
                                await settingHybridFireViewModel_Schedule.GetFilteredSensors();
                            }
                            break;
                    }

                    // Shown only after every insert and the refresh have finished; the window then
                    // closes through CloseAction.
                    MessageBoxWindow window = new MessageBoxWindow("알림", "신규 스케줄 저장이 완료되었습니다.", "");
                    window.ShowDialog();

                    this.CloseAction?.Invoke();
                }
            }
        }
        /// <summary>
        /// Only hides the panel; the selection and filter inputs stay as they were for the next
        /// opening.
        /// </summary>
        private void CmdCloseSaveBoard()
        {
            IsOpenSaveBoard = false;
        }
        /// <summary>
        /// Closes without saving, so nothing is written.
        /// </summary>
        private void CmdCloseWindow()
        {
            this.CloseAction?.Invoke();
        }
        /// <summary>
        /// Column numbers 1 to 5 pick mac, name, site_name, building_name or floor_name. The
        /// direction flips on every recognised click, even when the column changes: from mac ASC,
        /// clicking 2 sorts by name DESC. Other numbers keep the sort as it is and only reload.
        /// Convert.ToInt32 throws on text that is not a number.
        /// </summary>
        private async void CmdListOrderChange(string parameter)
        {
            int getListOrder = Convert.ToInt32(parameter);
            if (getListOrder == 1)
            {
                _listOrderColumn = "mac";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
            }
            else if (getListOrder == 2)   // 장치명
            {
                _listOrderColumn = "name";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
            }
            else if (getListOrder == 3)   // 사업장
            {
                _listOrderColumn = "site_name";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
            }
            else if (getListOrder == 4)   // 건물명
            {
                _listOrderColumn = "building_name";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
            }
            else if (getListOrder == 5)   // 층명
            {
                _listOrderColumn = "floor_name";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
            }

            // Runs for every click, unrecognised numbers included, so the grid is rebuilt and
            // renumbered each time.
            await this.GetSensors();
        }

        /// <summary>
        /// Clears selections from the bottom of the cascade up to the user's level, keeping the
        /// levels fixed for that user. Level 1 clears floor, building and site; level 2 clears
        /// floor and building and keeps its site; level 3 clears only the floor; higher levels
        /// clear nothing.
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
                // Setting the site to null runs CmdSiteSearchChanged, which only disables the
                // floor combo because the building is already null.
                SelectedSiteSearch = null;
            }
        }
    }
}
