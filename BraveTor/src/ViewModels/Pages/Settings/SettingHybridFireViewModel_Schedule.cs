/*
 * Runs a settings page for editing per-sensor smoke and temperature schedule filters. The user
 * narrows a site, building and floor cascade, picks a sensor from the resulting list, sets weekday
 * checkboxes and start/end times, then saves or deletes schedules through the Postgre query
 * helpers. The site, building and floor selection setters start async handlers that reload the
 * next level's choices and the sensor list, so assigning them from code has the same effect as a
 * user pick. Choosing a sensor unpacks its stored week bitmask and byte times into the bound
 * properties, and saving packs them back, writes the update and records a log row with the user's
 * memo. After each successful change the list is re-queried with the current sort column and
 * direction, and the editors are reset.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Markup;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Windows;

namespace BraveTor.ViewModels.Pages.Settings;

/// <summary>
/// Every setter below raises OnPropertyChanged only when the new value differs from the stored one.
/// Re-assigning an equal value therefore neither updates the UI nor starts the selection cascade
/// that some setters trigger.
/// </summary>
internal class SettingHybridFireViewModel_Schedule : NotifyPropertyChanged
{
    /// <summary>
    /// Source of the logged-in user (level, site, building, names, id), which scopes the site and
    /// building queries and stamps log rows. It also owns FramePage, which is used to navigate back
    /// to the settings page.
    /// </summary>
    private MainWindowViewModel _mainWindowViewModel;
    #region PROPERTY

    //Search
    private bool _enableSiteSearch = true;
    /// <summary>
    /// The building and floor pickers start disabled. The site and building selection handlers
    /// enable them, and SearchClear disables them again depending on the user level.
    /// </summary>
    private bool _enableBuildingSearch;
    private bool _enableFloorSearch;

    /// <summary>
    /// GetSiteInfo replaces this collection with a new instance rather than editing it in place, so
    /// the setter's change notification is what refreshes the bound list.
    /// </summary>
    private ObservableCollection<SiteDataObject> _siteCategories;
    /// <summary>
    /// Null means no site restriction. The value, null or not, goes straight into the sensor list
    /// query in GetFilteredSensors.
    /// </summary>
    private SiteDataObject _selectedSiteSearch;

    private ObservableCollection<BuildingDataObject> _buildingCategories;
    /// <summary>
    /// Null means no building restriction and is passed as-is to the sensor query. The site handler
    /// resets it to null before reloading buildings.
    /// </summary>
    private BuildingDataObject _selectedBuildingSearch;

    private ObservableCollection<FloorDataObject> _floorCategories;
    /// <summary>
    /// Null means no floor restriction. Both the site and building handlers reset it before
    /// reloading the level below.
    /// </summary>
    private FloorDataObject _selectedFloorSearch;

    //Flame Filter
    private bool _enable_FlameFilterSwitch;

    /// <summary>
    /// The Grid flags are what save validation and packing read, while the IsCheck flags hold the
    /// toggle state itself. A filter counts as active on save only when its Grid flag is true.
    /// </summary>
    private bool _enable_FlameFilterGrid;

    /// <summary>
    /// Toggle state for the flame switch. CmdFilterSwitch handles only the smoke and temper
    /// switches, so nothing in this class reacts to changes here.
    /// </summary>
    private bool _isCheck_FlameFilterSwitch;

    private bool _flame_Mon;
    private bool _flame_Tue;
    private bool _flame_Wed;
    private bool _flame_Thu;
    private bool _flame_Fri;
    private bool _flame_Sat;
    private bool _flame_Sun;

    /// <summary>
    /// Flame times are held here, but the save path writes zero for every flame time and week value
    /// regardless of these strings.
    /// </summary>
    private string _flame_StartHour = "0";
    private string _flame_StartMinute = "0";

    private string _flame_EndHour = "0";
    private string _flame_EndMinute = "0";

    //Smoke Filter
    private bool _enable_SmokeFilterSwitch = true;

    /// <summary>
    /// Set true by CmdFilterSwitch when the smoke switch is on, set false by ClearSmokeFilter, or
    /// copied from the chosen sensor's filter_smoke in CmdFilteredSensorChanged.
    /// </summary>
    private bool _enable_SmokeFilterGrid;

    /// <summary>
    /// Smoke switch state read by CmdFilterSwitch. PageClear and the temperature-only sensor branch
    /// force it to false.
    /// </summary>
    private bool _isCheck_SmokeFilterSwitch;

    /// <summary>
    /// Day flags map to bits of the stored smoke week byte: Mon is 1, Tue 2, Wed 4, Thu 8, Fri 16,
    /// Sat 32 and Sun 64.
    /// </summary>
    private bool _smoke_Mon;
    private bool _smoke_Tue;
    private bool _smoke_Wed;
    private bool _smoke_Thu;
    private bool _smoke_Fri;
    private bool _smoke_Sat;
    private bool _smoke_Sun;

    /// <summary>
    /// The times are numeric strings, converted with Convert.ToByte on save. The "0" default is
    /// also what ClearSmokeFilter restores, and a start and end hour both equal to "0" fail save
    /// validation.
    /// </summary>
    private string _smoke_StartHour = "0";
    private string _smoke_StartMinute = "0";

    private string _smoke_EndHour = "0";
    private string _smoke_EndMinute = "0";

    //Temper Filter
    private bool _enable_TemperFilterSwitch = true;

    /// <summary>
    /// Same roles as the smoke grid flag, but for the temperature filter. It is checked on save and
    /// filled from filter_temper when a sensor is chosen.
    /// </summary>
    private bool _enable_TemperFilterGrid;

    private bool _isCheck_TemperFilterSwitch;

    /// <summary>
    /// Packed into and unpacked from the temperature week byte with the same bit layout as the
    /// smoke days.
    /// </summary>
    private bool _temper_Mon;
    private bool _temper_Tue;
    private bool _temper_Wed;
    private bool _temper_Thu;
    private bool _temper_Fri;
    private bool _temper_Sat;
    private bool _temper_Sun;

    /// <summary>
    /// Parsed with Convert.ToByte on save. "0" is the default and the value ClearTemperFilter
    /// restores.
    /// </summary>
    private string _temper_StartHour = "0";
    private string _temper_StartMinute = "0";

    private string _temper_EndHour = "0";
    private string _temper_EndMinute = "0";

    //List
    private ObservableCollection<FilterDataObject> _filteredSensors;
    /// <summary>
    /// Rebuilt from the view's multi-selection each time save or delete runs. Its count picks
    /// between rejecting, single delete and bulk delete.
    /// </summary>
    private ObservableCollection<FilterDataObject> _selectedFilteredSensors_List;
    /// <summary>
    /// The list item whose schedule is loaded into the editors. Save edits this sensor, single
    /// delete removes it, and PageClear sets it back to null.
    /// </summary>
    private FilterDataObject _selectedFilteredSensor;
    #endregion
    #region BIND

    //Search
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
    public bool EnableBuildingSearch
    {
        get => _enableBuildingSearch;
        set 
        { 
            if(_enableBuildingSearch != value)
            {
                _enableBuildingSearch = value;
                OnPropertyChanged(nameof(EnableBuildingSearch));
            }
        }
    }
    public bool EnableFloorSearch
    {
        get => _enableFloorSearch;
        set 
        { 
            if(_enableFloorSearch != value)
            {
                _enableFloorSearch = value;
                OnPropertyChanged(nameof(EnableFloorSearch));
            }
        }
    }

    /// <summary>
    /// The bound site list; replaced only by GetSiteInfo.
    /// </summary>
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
    /// After notifying, the setter starts CmdSiteSearchChanged, which is async void and not
    /// awaited. Any assignment therefore runs the cascade: a user pick, the auto-selection in
    /// GetSiteInfo, or SearchClear setting it to null.
    /// </summary>
    public SiteDataObject SelectedSiteSearch
    {
        get => _selectedSiteSearch;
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
    /// The bound building list; replaced only by GetBuildingInfo, and only when a site is selected.
    /// </summary>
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
    /// The setter also starts CmdBuildingSearchChanged. The auto-selection that GetBuildingInfo
    /// makes for higher user levels goes through here, so it loads floors and the sensor list as
    /// well.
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
                CmdBuildingSearchChanged();
            }
        }
    }

    /// <summary>
    /// The bound floor list. It is never emptied when the site or building is cleared; only
    /// GetFloorInfo replaces it.
    /// </summary>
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
    /// The setter starts CmdFloorSearchChanged, which queries only for a non-null floor, so
    /// clearing the floor alone does not refresh the sensor list.
    /// </summary>
    public FloorDataObject SelectedFloorSearch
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
    //Flame Filter
    public bool Enable_FlameFilterSwitch
    {
        get => _enable_FlameFilterSwitch;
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
    /// Flipped only by assignment here and never by CmdFilterSwitch, so it stays at its default
    /// unless bound code sets it. It still counts toward the "at least one active filter" check on
    /// save.
    /// </summary>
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
    /// Kept only for display and clearing; the save path writes zero for every flame time.
    /// </summary>
    public string Flame_StartHour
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
    public string Flame_StartMinute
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
    public string Flame_EndHour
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
    public string Flame_EndMinute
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

    //Smoke Filter
    public bool Enable_SmokeFilterSwitch
    {
        // Defaults to true and is turned off only by CmdFilteredSensorChanged for sensors in the
        // temperature-only MAC range.
        get => _enable_SmokeFilterSwitch;
        set
        {
            if (_enable_SmokeFilterSwitch != value)
            {
                _enable_SmokeFilterSwitch = value;
                OnPropertyChanged(nameof(Enable_SmokeFilterSwitch));
            }
        }
    }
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
    public string Smoke_StartHour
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
    public string Smoke_StartMinute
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
    public string Smoke_EndHour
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
    public string Smoke_EndMinute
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
    //Temper Filter
    public bool Enable_TemperFilterSwitch
    {
        // Defaults to true and is turned off only by CmdFilteredSensorChanged for sensors in the
        // smoke-only MAC range.
        get => _enable_TemperFilterSwitch;
        set
        {
            if (_enable_TemperFilterSwitch != value)
            {
                _enable_TemperFilterSwitch = value;
                OnPropertyChanged(nameof(Enable_TemperFilterSwitch));
            }
        }
    }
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
    public bool IsCheck_TemperFilterSwitch
    {
        get => _isCheck_TemperFilterSwitch;
        set
        {
            if(_isCheck_TemperFilterSwitch != value)
            {
                _isCheck_TemperFilterSwitch = value;
                OnPropertyChanged(nameof(IsCheck_TemperFilterSwitch));
            }
        }
    }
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
    public bool Temper_Sat
    {
        get => _temper_Sat;
        set 
        { 
            if(_temper_Sat != value)
            {
                _temper_Sat = value;
                OnPropertyChanged(nameof(Temper_Sat));
            }
        }
    }
    public bool Temper_Sun
    {
        get => _temper_Sun;
        set
        {
            if(_temper_Sun != value)
            {
                _temper_Sun = value;
                OnPropertyChanged(nameof(Temper_Sun));
            }
        }
    }
    public string Temper_StartHour
    {
        get => _temper_StartHour;
        set
        {
            if(_temper_StartHour != value)
            {
                _temper_StartHour = value;
                OnPropertyChanged(nameof(Temper_StartHour));
            }
        }
    }
    public string Temper_StartMinute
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
    public string Temper_EndHour
    {
        get => _temper_EndHour;
        set
        {
            if( _temper_EndHour != value)
            {
                _temper_EndHour = value;
                OnPropertyChanged(nameof(Temper_EndHour));
            }
        }
    }
    public string Temper_EndMinute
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

    //List
    public ObservableCollection<FilterDataObject> FilteredSensors
    {
        // Replaced with a new collection on every query by SetFilteredSensors. References to old
        // items, such as SelectedFilteredSensor, then point to objects no longer in this list.
        get => _filteredSensors;
        set
        {
            if (_filteredSensors != value)
            {
                _filteredSensors = value;
                OnPropertyChanged(nameof(FilteredSensors));
            }
        }
    }
    public ObservableCollection<FilterDataObject> SelectedFilteredSensors_List
    {
        get => _selectedFilteredSensors_List;
        set
        {
            if(_selectedFilteredSensors_List != value)
            {
                _selectedFilteredSensors_List = value;
                OnPropertyChanged(nameof(SelectedFilteredSensors_List));
            }
        }
    }
    public FilterDataObject SelectedFilteredSensor
    {
        get => _selectedFilteredSensor; 
        set
        {
            if(_selectedFilteredSensor != value)
            {
                _selectedFilteredSensor = value;
                OnPropertyChanged(nameof(SelectedFilteredSensor));
            }
        }
    }

    #endregion
    #region 커맨드
    //페이지 이동
    public ICommand NavigationPageCommand { get; set; }

    //Filter ListBox Command
    public ICommand FilterSwitchCommand { get; }
    /// <summary>
    /// The three day-preset commands take "Smoke" or "Temper" as their parameter. Any other string
    /// leaves every day flag unchanged.
    /// </summary>
    public ICommand CheckAllWeekCommand { get; }
    public ICommand CheckWeekdaysCommand { get; }
    public ICommand CheckWeekendsCommand { get; }

    //수정 초기화, 페이지 로딩
    public ICommand SearchResetCommand { get; }
    /// <summary>
    /// Runs CmdPageLoaded, which resets the page and reloads the search choices and sensor list.
    /// </summary>
    public ICommand PageLoadedCommand { get; }
    /// <summary>
    /// Opens the add-schedule dialog modally; see CmdCreateSchedule.
    /// </summary>
    public ICommand CreateScheduleCommand { get; }

    //일괄 변경, 일괄 삭제
    public ICommand SaveUpdateScheduleCommand { get; }
    /// <summary>
    /// Receives the view's selected items and deletes one schedule or several after confirmation.
    /// </summary>
    public ICommand DeleteScheduleCommand { get; }

    /// <summary>
    /// Runs when the list selection changes. It reads SelectedFilteredSensor, so that property must
    /// already hold the new item when the command executes.
    /// </summary>
    public ICommand FilteredSensorChangedCommand { get; }
    /// <summary>
    /// Its parameter is a column number string from "1" to "5". Each valid value toggles the sort
    /// direction and re-queries.
    /// </summary>
    public ICommand ListOrderChangeCommand { get; }
    #endregion
    #region 생성자
    /// <summary>
    /// Only wires commands to handlers; no data is loaded until CmdPageLoaded runs through
    /// PageLoadedCommand or a non-Back navigation parameter.
    /// </summary>
    public SettingHybridFireViewModel_Schedule(MainWindowViewModel mainWindowViewModel)
    {
        _mainWindowViewModel = mainWindowViewModel;
        #region 커맨드 할당
        NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
        FilterSwitchCommand = new RelayCommand<string>(CmdFilterSwitch);
        CheckAllWeekCommand = new RelayCommand<string>(CmdCheckAllWeek);
        CheckWeekdaysCommand = new RelayCommand<string>(CmdCheckWeekdays);
        CheckWeekendsCommand = new RelayCommand<string>(CmdCheckWeekends);

        SearchResetCommand = new RelayCommand(CmdSearchReset);
        PageLoadedCommand = new RelayCommand(CmdPageLoaded);
        CreateScheduleCommand = new RelayCommand(CmdCreateSchedule);

        // Save and delete receive the selected items as a non-generic IEnumerable, and only
        // FilterDataObject items among them are kept.
        SaveUpdateScheduleCommand = new RelayCommand<IEnumerable>(CmdSaveUpdateSchedule);
        DeleteScheduleCommand = new RelayCommand<IEnumerable>(CmdDeleteSchedule);

        FilteredSensorChangedCommand = new RelayCommand(CmdFilteredSensorChanged);
        ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
        #endregion
    }
    #endregion
    #region 메서드
    /// <summary>
    /// Reads the IsCheck flag rather than a parameter value, so the toggle state must already be
    /// written to it when the command runs. Switching on only enables the grid and leaves its
    /// values alone. Switching off clears every day and time through ClearSmokeFilter or
    /// ClearTemperFilter.
    /// </summary>
    private void CmdFilterSwitch(string par)
    {
        //스모크 
        if (par == "Smoke")
        {
            if (IsCheck_SmokeFilterSwitch)
            { 
                Enable_SmokeFilterGrid = true;
            }
            else
            {
                //스모크 초기화
                ClearSmokeFilter();
            }
        }else if(par == "Temper")
        {
            if (IsCheck_TemperFilterSwitch)
            {
                Enable_TemperFilterGrid = true;
            }
            else
            {
                //템퍼 초기화
                ClearTemperFilter();
            }
        }
        
    }
    /// <summary>
    /// Acts as a toggle. If none of the seven days is checked, all become checked; if any is
    /// checked, all are cleared. For example, with only Wed checked, one press clears Wed instead
    /// of filling the week.
    /// </summary>
    private void CmdCheckAllWeek(string par)
    {
        if (par == "Smoke")
        {
            if (!Smoke_Mon && !Smoke_Tue && !Smoke_Wed && !Smoke_Thu && !Smoke_Fri && !Smoke_Sat && !Smoke_Sun)
            {
                Smoke_Mon = true; Smoke_Tue = true; Smoke_Wed = true; Smoke_Thu = true; Smoke_Fri = true; Smoke_Sat = true; Smoke_Sun = true;
            }
            else
            {
                Smoke_Mon = false; Smoke_Tue = false; Smoke_Wed = false; Smoke_Thu = false; Smoke_Fri = false; Smoke_Sat = false; Smoke_Sun = false;
            }
        } else if (par == "Temper")
        {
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
    /// Toggles only Mon to Fri and never touches Sat or Sun. With Sat and Sun checked and no
    /// weekday checked, a press checks Mon to Fri and keeps the weekend, giving all seven days.
    /// </summary>
    private void CmdCheckWeekdays(string par)
    {
        if (par == "Smoke")
        {
            if (!Smoke_Mon && !Smoke_Tue && !Smoke_Wed && !Smoke_Thu && !Smoke_Fri)
            {
                Smoke_Mon = true; Smoke_Tue = true; Smoke_Wed = true; Smoke_Thu = true; Smoke_Fri = true;
            }
            else
            {
                Smoke_Mon = false; Smoke_Tue = false; Smoke_Wed = false; Smoke_Thu = false; Smoke_Fri = false;
            }
        }
        else if(par == "Temper")
        {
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
    /// Toggles the Sat and Sun pair by the same rule. If either is checked, both are cleared;
    /// otherwise both are checked. Weekdays are not touched.
    /// </summary>
    private void CmdCheckWeekends(string par)
    {
        if (par == "Smoke")
        {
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
    /// Disables the smoke grid and restores every day and time to its default. It leaves
    /// IsCheck_SmokeFilterSwitch as it is, so callers that need the switch off (PageClear and
    /// CmdFilteredSensorChanged) set it themselves.
    /// </summary>
    private void ClearSmokeFilter()
    {
        Enable_SmokeFilterGrid = false;
        Smoke_Mon = false; Smoke_Tue = false; Smoke_Wed = false; Smoke_Thu = false; Smoke_Fri = false; Smoke_Sat = false; Smoke_Sun = false;
        Smoke_StartHour = "0"; Smoke_StartMinute = "0"; Smoke_EndHour = "0"; Smoke_EndMinute = "0";
    }
    /// <summary>
    /// The temperature counterpart of ClearSmokeFilter, with the same rule that the switch flag is
    /// left for the caller.
    /// </summary>
    private void ClearTemperFilter()
    {
        Enable_TemperFilterGrid = false;
        Temper_Mon = false; Temper_Tue = false; Temper_Wed = false; Temper_Thu = false; Temper_Fri = false; Temper_Sat = false; Temper_Sun = false;
        Temper_StartHour = "0"; Temper_StartMinute = "0"; Temper_EndHour = "0"; Temper_EndMinute = "0";
    }

    /// <summary>
    /// For a non-null site it clears building and floor first, so stale child choices never go into
    /// the next queries. Those null assignments start handlers that do nothing on null. It then
    /// enables the building picker, reloads buildings and re-queries sensors, all in that order.
    /// </summary>
    private async void CmdSiteSearchChanged() //CmdSiteSearchChanged
    {
       
        if(SelectedSiteSearch != null)
        {
            //아래쪽 리셋
            SelectedBuildingSearch = null;
            SelectedFloorSearch = null;
            EnableBuildingSearch = true;

            await GetBuildingInfo();
            await GetFilteredSensors();
        }
        // This check also runs when the site was set to null. With the building now null, the
        // floor picker is disabled whether the site was cleared or newly picked at levels 1 and 2.
        if(SelectedBuildingSearch == null)
        {
            EnableFloorSearch = false;
        }
    }
    /// <summary>
    /// For a non-null building it clears the floor, enables the floor picker, then loads floors
    /// before re-querying sensors. A null building, as set by the site handler or SearchClear, does
    /// nothing here.
    /// </summary>
    private async void CmdBuildingSearchChanged() //CmdBuildingSearchChanged
    {
        if(SelectedBuildingSearch != null)
        {
            //아래쪽 리셋
            SelectedFloorSearch = null;
            EnableFloorSearch = true;
            await GetFloorInfo();
            await GetFilteredSensors();
        }
    }
    /// <summary>
    /// Re-queries sensors only for a real floor. Clearing the floor leaves the current list until
    /// another query runs.
    /// </summary>
    private async void CmdFloorSearchChanged() //CmdFloorSearchChanged
    {
        if (SelectedFloorSearch != null)
            await GetFilteredSensors();
    }

    /// <summary>
    /// The null assignments inside SearchClear do not query for a null site, building or floor, so
    /// this explicit call is what refreshes the list after a reset.
    /// </summary>
    private async void CmdSearchReset()
    {
        SearchClear();
        await GetFilteredSensors();
    }
    /// <summary>
    /// Level 1 users get every site from the database and pick one themselves. Every other level
    /// gets a single-item list built from the user's own site, which is selected at once. That
    /// selection runs the site cascade, so buildings and the sensor list load without further
    /// calls.
    /// </summary>
    private async Task GetSiteInfo()
    {
        SiteCategories = new ObservableCollection<SiteDataObject>();
        if (_mainWindowViewModel.user.level == 1)
        {
            List<SiteDataObject> siteDataObjects = await selectQuery_Postgre.GetSiteDataListAsync();

            SiteCategories = new ObservableCollection<SiteDataObject>(
                from x in siteDataObjects
                select new SiteDataObject(x.id)
                {
                    name = x.name
                }
            );
        }
        else if (_mainWindowViewModel.user.level == 2)
        {
            // Setting SelectedSiteSearch to a new instance starts CmdSiteSearchChanged, but only
            // if the instance compares unequal to the current value.
            SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
            SelectedSiteSearch = SiteCategories[0];
        }
        else
        {
            SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.site_name });
            SelectedSiteSearch = SiteCategories[0];
        }
    }
    /// <summary>
    /// Does nothing when no site is selected, and then keeps the previous building list. Levels 1
    /// and 2 load the selected site's buildings. Other levels get only the user's own building,
    /// auto-selected, which runs the building cascade to load floors and sensors.
    /// </summary>
    private async Task GetBuildingInfo()
    {
        if (SelectedSiteSearch != null)
        {
            BuildingCategories = new ObservableCollection<BuildingDataObject>();
            if (_mainWindowViewModel.user.level == 1)
            {
                List<BuildingDataObject> buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                BuildingCategories = new ObservableCollection<BuildingDataObject>(
                    from x in buildingDataObjects
                    select new BuildingDataObject(x.id, x.site_id)
                    {
                        name = x.name
                    }
                );
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                List<BuildingDataObject> buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                BuildingCategories = new ObservableCollection<BuildingDataObject>(
                    from x in buildingDataObjects
                    select new BuildingDataObject(x.id, x.site_id)
                    {
                        name = x.name
                    }
                );
            }
            else
            {
                // The user's building id and site id form the single entry; selecting it at once
                // starts CmdBuildingSearchChanged.
                BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                SelectedBuildingSearch = BuildingCategories[0];
            }
        }
    }
    /// <summary>
    /// Loads the floors of the selected building, passing both building and site ids. A null
    /// building leaves the existing floor list untouched.
    /// </summary>
    private async Task GetFloorInfo()
    {
        if (SelectedBuildingSearch != null)
        {
            List<FloorDataObject> floorDataObjects = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);

            // This empty collection is immediately replaced by the filled one below, so bound
            // views see two notifications in a row.
            FloorCategories = new ObservableCollection<FloorDataObject>();

            FloorCategories = new ObservableCollection<FloorDataObject>(
                from x in floorDataObjects
                select new FloorDataObject(x.site_id, x.building_id, x.id)
                {
                    name = x.name,
                    no = x.no
                }
            );
        }
    }

    /// <summary>
    /// Resets the editors and the level-dependent search fields first, so no stale selection leaks
    /// into the new queries. Level 1 starts with no site chosen and queries sensors directly. Other
    /// levels rely on GetSiteInfo's auto-selection to start the sensor query through the site
    /// handler.
    /// </summary>
    private async void CmdPageLoaded()
    {
        PageClear();
        SearchClear();
        if (_mainWindowViewModel.user.level == 1) 
        { 
            await GetSiteInfo();
            await GetFilteredSensors();
        }
        else
        {
            //Site 설정 재귀 -> 줄이 되면 building 설정
            await GetSiteInfo();
           
        }
    }    

    /// <summary>
    /// Each query helper is created once per view model instance and reused by every handler.
    /// </summary>
    private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
    private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
    private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
    private DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();
    /// <summary>
    /// Converts the parameter to an int and compares it with NavigationFlag.Back. A match returns
    /// the frame to the settings page, and any other value reloads this page. A parameter that
    /// cannot convert makes Convert.ToInt32 throw.
    /// </summary>
    private void CmdNavigateCommand(object para)
    {
        if (Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
            _mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
        else
            CmdPageLoaded();
    }

    /// <summary>
    /// Passes the same category string that GetFilteredSensors queries with. CloseAction is set
    /// only when the dialog's view model has none, so an action supplied there wins. PageClear runs
    /// before the blocking ShowDialog, and the list is not re-queried here after the dialog closes.
    /// </summary>
    private void CmdCreateSchedule()
    {
        AddScheduleWindow addScheduleWindow = new AddScheduleWindow();
        AddScheduleWindowViewModel viewModel = new AddScheduleWindowViewModel(_mainWindowViewModel, "유무선화재");
        addScheduleWindow.DataContext = viewModel;
        if (viewModel.CloseAction == null)
            viewModel.CloseAction = new Action(() => addScheduleWindow.Close());
        PageClear();
        addScheduleWindow.ShowDialog();
    }

    #region Save or Delete Schedule
    /// <summary>
    /// The sort state is read by GetFilteredSensors on every query and changed only by
    /// CmdListOrderChange. It starts as the MAC column in ascending order.
    /// </summary>
    public string _listOrderColumn = "mac";
    public string _listOrderState = "ASC";
    /// <summary>
    /// Collects the selected items, checks the selection and filter settings in a fixed order, and
    /// asks for confirmation and a memo. It then packs the editor values into a new
    /// FilterDataObject for SelectedFilteredSensor. Any failed check shows an error dialog and
    /// returns before anything is written.
    /// </summary>
    private async void CmdSaveUpdateSchedule(IEnumerable selectedItems)
    {
        SelectedFilteredSensors_List = new ObservableCollection<FilterDataObject>();
        foreach (var item in selectedItems)
        {
            if(item is FilterDataObject filteredSensor)
            {
                SelectedFilteredSensors_List.Add(filteredSensor);
            }
        }
        // Two or more passed items are rejected. Zero passed items still proceed if
        // SelectedFilteredSensor is set, because the sensor being edited is
        // SelectedFilteredSensor, not an item of this list.
        if(SelectedFilteredSensors_List.Count >= 2)
        {
            MessageBoxWindow messageWindow = new MessageBoxWindow("에러", "2개 이상의 스케줄을 동시에 수정할 수 없습니다.");
            messageWindow.ShowDialog();
            return;
        }
        if (SelectedFilteredSensor == null)
        {
            MessageBoxWindow messageWindow = new MessageBoxWindow("에러", "수정할 스케줄을 선택해주세요.");
            messageWindow.ShowDialog();
            return;
        }

        FilterDataObject filterDataObject;

        // At least one Grid flag must be on. Each enabled smoke or temperature grid then needs at
        // least one day and a non-zero hour, and the first failing rule is the one reported.
        if(Enable_FlameFilterGrid == false && Enable_SmokeFilterGrid == false && Enable_TemperFilterGrid == false)
        {
            MessageBoxWindow mesageWindow = new MessageBoxWindow("에러", "불꽃, 연기, 온도 중 활성화된 필터가 존재해야 합니다.");
            mesageWindow.ShowDialog();
            return;
        }
        if (Enable_SmokeFilterGrid)
        {
            if (!Smoke_Mon && !Smoke_Tue && !Smoke_Wed && !Smoke_Thu && !Smoke_Fri && !Smoke_Sat && !Smoke_Sun)
            {
                MessageBoxWindow mesageWindow = new MessageBoxWindow("에러", "연기 필터의 요일을 선택해주세요.");
                mesageWindow.ShowDialog();
                return;
            }
            // Only the hours are compared. An entry of 00:30 to 00:45 is rejected, but 00:00 to
            // 01:00 passes. Minutes are never checked here.
            if (Smoke_StartHour == "0" && Smoke_EndHour == "0")
            {
                MessageBoxWindow mesageWindow = new MessageBoxWindow("에러", "연기 필터의 시작시간과 종료시간을 선택해주세요.");
                mesageWindow.ShowDialog();
                return;
            }
        }
        if (Enable_TemperFilterGrid)
        {
            if (!Temper_Mon && !Temper_Tue && !Temper_Wed && !Temper_Thu && !Temper_Fri && !Temper_Sat && !Temper_Sun)
            {
                MessageBoxWindow mesageWindow = new MessageBoxWindow("에러", "온도 필터의 요일을 선택해주세요.");
                mesageWindow.ShowDialog();
                return;
            }
            if (Temper_StartHour == "0" && Temper_EndHour == "0")
            {
                MessageBoxWindow mesageWindow = new MessageBoxWindow("에러", "온도 필터의 시작시간과 종료시간을 선택해주세요.");
                mesageWindow.ShowDialog();
                return;
            }
        }

        // Both the yes/no dialog and the memo dialog must return true. Cancelling either one
        // writes nothing and leaves the editors as they are.
        MessageBoxYesNoWindow yesNoWindow = new MessageBoxYesNoWindow("", "해당 스케줄로 저장하시겠습니까?");
        if (yesNoWindow.ShowDialog() == true)
        {
            MemoNoteWindow memoWindow = new MemoNoteWindow();
            if (memoWindow.ShowDialog() == true)
            {
                // The new object carries only the MAC, the name and the filter values set below.
                // It does not copy the site, building or floor fields of the selected sensor.
                filterDataObject = new FilterDataObject(SelectedFilteredSensor.mac);

                filterDataObject.name = SelectedFilteredSensor.name;

                filterDataObject.filter_flame = Enable_FlameFilterGrid;
                // Flame times and week are always written as zero, whatever the flame editors
                // hold.
                filterDataObject.filter_flame_set_time = 00;
                filterDataObject.filter_flame_set_min = 00;
                filterDataObject.filter_flame_rel_time = 00;
                filterDataObject.filter_flame_rel_min = 00;
                filterDataObject.filter_flame_week = 00;

                // Sums one bit per checked day. For example, Mon, Wed and Sat give 1 + 4 + 32 =
                // 37, and all seven days give 127.
                int smoke_week = 0;
                if (Smoke_Mon) smoke_week = smoke_week + 1;
                if (Smoke_Tue) smoke_week = smoke_week + 2;
                if (Smoke_Wed) smoke_week = smoke_week + 4;
                if (Smoke_Thu) smoke_week = smoke_week + 8;
                if (Smoke_Fri) smoke_week = smoke_week + 16;
                if (Smoke_Sat) smoke_week = smoke_week + 32;
                if (Smoke_Sun) smoke_week = smoke_week + 64;

                filterDataObject.filter_smoke = Enable_SmokeFilterGrid;
                // With the grid off, only the false flag is set; the smoke times and week are not
                // assigned here.
                if (Enable_SmokeFilterGrid)
                {
                    // Each string goes through Convert.ToByte. A non-numeric string or one above
                    // 255 throws instead of saving.
                    filterDataObject.filter_smoke_set_time = Convert.ToByte(Smoke_StartHour);
                    filterDataObject.filter_smoke_set_min = Convert.ToByte(Smoke_StartMinute);
                    filterDataObject.filter_smoke_rel_time = Convert.ToByte(Smoke_EndHour);
                    filterDataObject.filter_smoke_rel_min = Convert.ToByte(Smoke_EndMinute);
                    filterDataObject.filter_smoke_week = Convert.ToByte(smoke_week);
                }
                
                // Packed with the same day-to-bit layout as smoke_week, so a sensor with all seven
                // days checked also gives 127 here.
                int temper_week = 0;
                if (Temper_Mon) temper_week = temper_week + 1;
                if (Temper_Tue) temper_week = temper_week + 2;
                if (Temper_Wed) temper_week = temper_week + 4;
                if (Temper_Thu) temper_week = temper_week + 8;
                if (Temper_Fri) temper_week = temper_week + 16;
                if (Temper_Sat) temper_week = temper_week + 32;
                if (Temper_Sun) temper_week = temper_week + 64;
                
                filterDataObject.filter_temper = Enable_TemperFilterGrid;
                if (Enable_TemperFilterGrid)
                {
                    filterDataObject.filter_temper_set_time = Convert.ToByte(Temper_StartHour);
                    filterDataObject.filter_temper_set_min = Convert.ToByte(Temper_StartMinute);
                    filterDataObject.filter_temper_rel_time = Convert.ToByte(Temper_EndHour);
                    filterDataObject.filter_temper_rel_min = Convert.ToByte(Temper_EndMinute);
                    filterDataObject.filter_temper_week = Convert.ToByte(temper_week);
                }

                // UpdateResult shows a success or failure dialog. On failure it returns before the
                // log row is written. The log call passes 2 and 2 as its numeric arguments here,
                // while the delete paths pass 2 and 3.
                int result = await updateQuery_Postgre.UpdateFilterDataAsync(filterDataObject);
                if (!UpdateResult(result)) return;
                await insertQuery_Postgre.InsertFilterLogAsync(filterDataObject, 2, 2, _mainWindowViewModel.user.id, memoWindow.MemoContent);

                // The list is re-queried before PageClear, and PageClear then drops the selection,
                // which would point to an object from the replaced list.
                await this.GetFilteredSensors();
                PageClear();
            }
        }
    }
    /// <summary>
    /// Collects the selected items like the save path, but a null SelectedFilteredSensor is
    /// rejected first. One item deletes SelectedFilteredSensor, two or more delete every collected
    /// item, and zero items do nothing after the null check.
    /// </summary>
    private async void CmdDeleteSchedule(IEnumerable selectedItems)
    {       
        SelectedFilteredSensors_List = new ObservableCollection<FilterDataObject>();
        foreach (var item in selectedItems)
        {
            if (item is FilterDataObject filteredSensor)
            {
                SelectedFilteredSensors_List.Add(filteredSensor);
            }
        }
        if (SelectedFilteredSensor == null)
        {
            MessageBoxWindow messageWindow = new MessageBoxWindow("에러", "삭제할 스케줄을 선택해주세요.");
            messageWindow.ShowDialog();
            return;
        }
        
        if(SelectedFilteredSensors_List.Count == 1)
        {
            // The confirmation text is built from the sensor's name followed by its MAC in
            // parentheses.
            MessageBoxYesNoWindow messageWindow = new MessageBoxYesNoWindow("", SelectedFilteredSensor.name + "(" + SelectedFilteredSensor.mac.ToString() + ")의", "스케줄을 삭제하시겠습니까?");
            if (messageWindow.ShowDialog() == true)
            {
                MemoNoteWindow memoWindow = new MemoNoteWindow();
                if (memoWindow.ShowDialog() == true)
                {
                    // DeleteResult shows the outcome. A count of zero or less stops before the log
                    // row and the refresh.
                    int result = await deleteQuery_Postgre.DeleteFilterDataAsync(SelectedFilteredSensor);
                    if (!DeleteResult(result)) return;
                    await insertQuery_Postgre.InsertFilterLogAsync(SelectedFilteredSensor, 2, 3, _mainWindowViewModel.user.id, memoWindow.MemoContent);
                    await this.GetFilteredSensors();
                    PageClear();
                }
            }
        }
        else if(SelectedFilteredSensors_List.Count >= 2)
        {
            // The confirmation text starts with the number of selected schedules.
            MessageBoxYesNoWindow messageWindow = new MessageBoxYesNoWindow("", SelectedFilteredSensors_List.Count.ToString() + "개 스케줄들을 삭제하시겠습니까?");
            if (messageWindow.ShowDialog() == true)
            {
                MemoNoteWindow memoWindow = new MemoNoteWindow();
                if(memoWindow.ShowDialog() == true)
                {
                    // Deletes and logs each item in sequence with the same memo. Per-item result
                    // counts are not inspected, and one completion dialog follows the whole loop.
                    foreach(var filteredSensor in SelectedFilteredSensors_List)
                    {
                        await deleteQuery_Postgre.DeleteFilterDataAsync(filteredSensor);
                        await insertQuery_Postgre.InsertFilterLogAsync(filteredSensor, 2, 3, _mainWindowViewModel.user.id, memoWindow.MemoContent);
                    }
                    MessageBoxWindow resultWindow = new MessageBoxWindow("알림", "일괄 삭제를 완료하였습니다.");
                    resultWindow.ShowDialog();
                    await this.GetFilteredSensors();
                    PageClear();
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Loads the chosen sensor's stored schedule into the editors, picking which filters apply from
    /// the MAC range. A null selection, as set by PageClear, changes nothing.
    /// </summary>
    private void CmdFilteredSensorChanged()
    {
        if (SelectedFilteredSensor != null)
        {
            // MACs from 40600000 to 40699999 get only the smoke filter. The temperature switch is
            // disabled and its editors and toggle are cleared before the smoke values are loaded.
            if (SelectedFilteredSensor.mac >= 40600000 && SelectedFilteredSensor.mac <= 40699999)
            {
                Enable_SmokeFilterSwitch = true;
                Enable_TemperFilterSwitch = false;
                this.ClearTemperFilter();
                IsCheck_TemperFilterSwitch = false;
                
                // The stored smoke flag sets both the toggle and the grid, so a sensor saved with
                // smoke off shows the toggle off and the grid disabled.
                IsCheck_SmokeFilterSwitch = SelectedFilteredSensor.filter_smoke;
                Enable_SmokeFilterGrid = SelectedFilteredSensor.filter_smoke;
                Smoke_StartHour = (SelectedFilteredSensor.filter_smoke_set_time).ToString();
                Smoke_StartMinute = (SelectedFilteredSensor.filter_smoke_set_min) .ToString();
                Smoke_EndHour = (SelectedFilteredSensor.filter_smoke_rel_time).ToString();
                Smoke_EndMinute = (SelectedFilteredSensor.filter_smoke_rel_min).ToString();
                // Each shift-and-mask reads one day bit, undoing the packing in the save path. For
                // example, a byte of 37 sets Mon (bit 0), Wed (37 >> 2 & 1 = 1) and Sat (37 >> 5 &
                // 1 = 1).
                byte temp = SelectedFilteredSensor.filter_smoke_week;
                Smoke_Mon = (temp & 0x01) == 1;
                Smoke_Tue = (temp >> 1 & 0x01) == 1;
                Smoke_Wed = (temp >> 2 & 0x01) == 1;
                Smoke_Thu = (temp >> 3 & 0x01) == 1;
                Smoke_Fri = (temp >> 4 & 0x01) == 1;
                Smoke_Sat = (temp >> 5 & 0x01) == 1;
                Smoke_Sun = (temp >> 6 & 0x01) == 1;
            }
            else if (SelectedFilteredSensor.mac >= 40400000 && SelectedFilteredSensor.mac <= 40599999)
            {
                // MACs from 40400000 to 40599999 get only the temperature filter; the smoke side
                // is disabled and cleared.
                Enable_SmokeFilterSwitch = false;
                Enable_TemperFilterSwitch = true;
                this.ClearSmokeFilter();
                IsCheck_SmokeFilterSwitch = false;

                IsCheck_TemperFilterSwitch = SelectedFilteredSensor.filter_temper;
                Enable_TemperFilterGrid = SelectedFilteredSensor.filter_temper;
                Temper_StartHour = (SelectedFilteredSensor.filter_temper_set_time).ToString();
                Temper_StartMinute = (SelectedFilteredSensor.filter_temper_set_min).ToString();
                Temper_EndHour = (SelectedFilteredSensor.filter_temper_rel_time).ToString();
                Temper_EndMinute = (SelectedFilteredSensor.filter_temper_rel_min).ToString();
                // Decoded bit by bit like the smoke week, for example 96 (32 + 64) checks only Sat
                // and Sun.
                byte temp = SelectedFilteredSensor.filter_temper_week;
                Temper_Mon = (temp & 0x01) == 1;
                Temper_Tue = (temp >> 1 & 0x01) == 1;
                Temper_Wed = (temp >> 2 & 0x01) == 1;
                Temper_Thu = (temp >> 3 & 0x01) == 1;
                Temper_Fri = (temp >> 4 & 0x01) == 1;
                Temper_Sat = (temp >> 5 & 0x01) == 1;
                Temper_Sun = (temp >> 6 & 0x01) == 1;
            }
            else
            {
                // Any other MAC first shows a notice dialog. It then loads both smoke and
                // temperature values, and the two Enable switch flags keep whatever values an
                // earlier selection left.
                MessageBoxWindow messageWindow = new MessageBoxWindow("알림", "올바르지 않은 MAC입니다.", "삭제를 권장합니다.");
                messageWindow.ShowDialog();
                //Smoke 세팅
                IsCheck_SmokeFilterSwitch = SelectedFilteredSensor.filter_smoke;
                Enable_SmokeFilterGrid = SelectedFilteredSensor.filter_smoke;
                Smoke_StartHour = (SelectedFilteredSensor.filter_smoke_set_time).ToString();
                Smoke_StartMinute = (SelectedFilteredSensor.filter_smoke_set_min).ToString();
                Smoke_EndHour = (SelectedFilteredSensor.filter_smoke_rel_time).ToString();
                Smoke_EndMinute = (SelectedFilteredSensor.filter_smoke_rel_min).ToString();
                byte temp = SelectedFilteredSensor.filter_smoke_week;
                Smoke_Mon = (temp & 0x01) == 1;
                Smoke_Tue = (temp >> 1 & 0x01) == 1;
                Smoke_Wed = (temp >> 2 & 0x01) == 1;
                Smoke_Thu = (temp >> 3 & 0x01) == 1;
                Smoke_Fri = (temp >> 4 & 0x01) == 1;
                Smoke_Sat = (temp >> 5 & 0x01) == 1;
                Smoke_Sun = (temp >> 6 & 0x01) == 1;

                //Temper 세팅
                IsCheck_TemperFilterSwitch = SelectedFilteredSensor.filter_temper;
                Enable_TemperFilterGrid = SelectedFilteredSensor.filter_temper;
                Temper_StartHour = (SelectedFilteredSensor.filter_temper_set_time).ToString();
                Temper_StartMinute = (SelectedFilteredSensor.filter_temper_set_min).ToString();
                Temper_EndHour = (SelectedFilteredSensor.filter_temper_rel_time).ToString();
                Temper_EndMinute = (SelectedFilteredSensor.filter_temper_rel_min).ToString();
                byte temp1 = SelectedFilteredSensor.filter_temper_week;
                Temper_Mon = (temp1 & 0x01) == 1;
                Temper_Tue = (temp1 >> 1 & 0x01) == 1;
                Temper_Wed = (temp1 >> 2 & 0x01) == 1;
                Temper_Thu = (temp1 >> 3 & 0x01) == 1;
                Temper_Fri = (temp1 >> 4 & 0x01) == 1;
                Temper_Sat = (temp1 >> 5 & 0x01) == 1;
                Temper_Sun = (temp1 >> 6 & 0x01) == 1;
            }
        }
    }
    /// <summary>
    /// Only the values "1" to "5" choose a column (mac, name, site_name, building_name,
    /// floor_name). Every valid value flips the direction, even when the column changes. A value
    /// that cannot convert makes Convert.ToInt32 throw.
    /// </summary>
    private async void CmdListOrderChange(string parameter)
    {
        int number = Convert.ToInt32(parameter);

        switch (number)
        {
            case 1:
                _listOrderColumn = "mac";
                // For example, from mac ASC, pressing 1 gives mac DESC, and then pressing 2 gives
                // name ASC, not name DESC.
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
                break;
            case 2:
                _listOrderColumn = "name";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
                break;
            case 3:
                _listOrderColumn = "site_name";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
                break;
            case 4:
                _listOrderColumn = "building_name";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
                break;
            case 5:
                _listOrderColumn = "floor_name";
                _listOrderState = _listOrderState == "ASC" ? "DESC" : "ASC";
                break;
            // Unknown numbers leave the sort state unchanged and skip the query.
            default:
                return;
        }
        await GetFilteredSensors();
        return;
    }

    #region 오버로딩
    /// <summary>
    /// Passes the current site, building and floor selections, any of which may be null, along with
    /// the sort column and direction. The result replaces the bound list through
    /// SetFilteredSensors.
    /// </summary>
    internal async Task GetFilteredSensors()
    {      
        List<FilterDataObject> filterDataList = new List<FilterDataObject>();
        filterDataList = await selectQuery_Postgre.GetFilterSensorZoneDataListAsync("유무선화재", _listOrderColumn, _listOrderState, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
        SetFilteredSensors(filterDataList);
    }
    /// <summary>
    /// Copies each row into a new FilterDataObject and assigns SequenceNum from 1 upward in query
    /// order. For example, the third row gets 3. The collection is rebuilt, never merged, so an
    /// empty result simply gives an empty list.
    /// </summary>
    private void SetFilteredSensors(List<FilterDataObject> filterDataList)
    {
        FilteredSensors = new ObservableCollection<FilterDataObject>();
        for (int i = 0; i < filterDataList.Count; i++)
        {
            FilteredSensors.Add(new FilterDataObject((filterDataList[i].mac))
            {
                site_id = filterDataList[i].site_id,
                building_id = filterDataList[i].building_id,
                floor_id = filterDataList[i].floor_id,
                floor_no = filterDataList[i].floor_no,

                SequenceNum = i+1,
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
    /// Treats a count of zero or less as failure and any positive count as success. It shows the
    /// matching dialog and returns the outcome for the caller to stop on.
    /// </summary>
    private bool UpdateResult(int result)//수정 성공여부
    {
        if (result <= 0)
        {
            MessageBoxWindow messageWindow = new MessageBoxWindow("에러", "저장을 실패하였습니다.");
            messageWindow.ShowDialog();
            return false;
        }
        else
        {
            MessageBoxWindow messageWindow = new MessageBoxWindow("알림", "저장을 완료하였습니다.");
            messageWindow.ShowDialog();
            return true;
        }
    }
    /// <summary>
    /// Same rule as UpdateResult for delete counts: zero or less is failure, any positive count is
    /// success.
    /// </summary>
    private bool DeleteResult(int result)//삭제 성공여부
    {
        if (result <= 0)
        {
            MessageBoxWindow messageWindow = new MessageBoxWindow("에러", "삭제를 실패하였습니다.");
            messageWindow.ShowDialog();
            return false;
        }
        else
        {
            MessageBoxWindow messageWindow = new MessageBoxWindow("알림", "삭제를 완료하였습니다.");
            messageWindow.ShowDialog();
            return true;
        }      
    }

    /// <summary>
    /// Resets the smoke and temperature editors, turns their toggles off and drops the list
    /// selection. The flame fields and the Enable switch flags are left as they are.
    /// </summary>
    private void PageClear()
    {
        this.ClearSmokeFilter();
        IsCheck_SmokeFilterSwitch = false;
        this.ClearTemperFilter();
        IsCheck_TemperFilterSwitch = false;
        SelectedFilteredSensor = null;
    }
    /// <summary>
    /// Clears more the lower the user level. Level 3 loses only the floor, level 2 also loses the
    /// building and the floor picker, and level 1 also loses the site and the building picker.
    /// Levels above 3 clear nothing, and each null assignment runs its selection handler.
    /// </summary>
    private void SearchClear()
    {
        if (_mainWindowViewModel.user.level <= 3)
        {
            SelectedFloorSearch = null;
        }
        if(_mainWindowViewModel.user.level <= 2)
        {
            EnableFloorSearch = false;
            SelectedBuildingSearch = null;
        }
        if (_mainWindowViewModel.user.level <= 1)
        {
            EnableBuildingSearch = false;
            SelectedSiteSearch = null;
        }
    }
    #endregion
    #endregion
}
