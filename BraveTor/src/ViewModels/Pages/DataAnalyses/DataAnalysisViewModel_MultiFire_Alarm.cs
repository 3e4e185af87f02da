/*
 * Backs a fire-alarm analysis page: it loads alarm rows for a date range, counts them per sensor,
 * site, building or floor, and shows the counts both as a sortable table and as a stacked column
 * chart. Site, building and floor selections cascade: each selection setter runs a handler that
 * reloads the next level's choices and starts a new alarm query, and the user's level decides
 * whether the choices come from the database or are fixed to the user's own site or building.
 * GetAlarmCountInfo fetches rows and hands them to SetAlarmCountInfo, which groups them into
 * AlarmCountInfo, rebuilds the chart series, axis labels and width, and sets the visibility flags
 * the page binds to. The table and chart sort commands both reorder AlarmCountInfo, so each view
 * sees the other's order, and the chart sort also rebuilds the series. A version counter lets only
 * the most recently started query write results.
 */
#region
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.DataAnalyses;
using BraveTor.Views.Windows;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
#endregion
namespace BraveTor.ViewModels.Pages.DataAnalyses
{
    /// <summary>
    /// Inherits change notification from NotifyPropertyChanged: every public property setter here
    /// calls OnPropertyChanged so the bound page refreshes. Some setters skip the notification when
    /// the value is unchanged and some raise it on every assignment.
    /// </summary>
    internal class DataAnalysisViewModel_MultiFire_Alarm : NotifyPropertyChanged
    {
        #region 맴버 변수 선언부
        /// <summary>
        /// Date text bound to the page. string.Equals keeps an unchanged assignment from raising a
        /// notification. Before each query the text is rewritten to yyyy-MM-dd form by
        /// IsValidDateFormatRetStr and then passed to the alarm query as a string.
        /// </summary>
        public string? StartDate
        {
            get => _StartDate;
            set
            {
                if (!string.Equals(_StartDate, value))
                {
                    _StartDate = value;
                    OnPropertyChanged(nameof(StartDate));
                }
            }
        }
        /// <summary>
        /// End of the queried date range, in the same text form as StartDate; CmdChartChanged
        /// rejects a start later than this end.
        /// </summary>
        public string? EndDate
        {
            get => _EndDate;
            set
            {
                if (!string.Equals(_EndDate, value))
                {
                    _EndDate = value;
                    OnPropertyChanged(nameof(EndDate));
                }
            }
        }
        /// <summary>
        /// Table column visibility flags, set at the end of SetAlarmCountInfo from the X grouping.
        /// Sensor grouping shows all four, Site grouping hides all four, Building shows only the
        /// building column, and Floor shows building and floor.
        /// </summary>
        public Visibility Visi_Mac_Column
        {
            get => _Visi_Mac_Column;
            set
            {
                _Visi_Mac_Column = value;
                OnPropertyChanged(nameof(Visi_Mac_Column));
            }
        }
        public Visibility Visi_Name_Column
        {
            get => _Visi_Name_Column;
            set
            {
                _Visi_Name_Column = value;
                OnPropertyChanged(nameof(Visi_Name_Column));
            }
        }
        public Visibility Visi_Building_Column
        {
            get => _Visi_Building_Column;
            set
            {
                _Visi_Building_Column = value;
                OnPropertyChanged(nameof(Visi_Building_Column));
            }
        }
        public Visibility Visi_Floor_Column
        {
            get => _Visi_Floor_Column;
            set
            {
                _Visi_Floor_Column = value;
                OnPropertyChanged(nameof(Visi_Floor_Column));
            }
        }
        /// <summary>
        /// Visibility of the per-category count columns, copied from the matching IsChecked_Y_*
        /// flag after each query, so ticking a box has no effect until the next query.
        /// </summary>
        public Visibility Visi_Y_Flame
        {
            get => _Visi_Y_Flame;
            set
            {
                _Visi_Y_Flame = value;
                OnPropertyChanged(nameof(Visi_Y_Flame));
            }
        }
        public Visibility Visi_Y_Smoke
        {
            get => _Visi_Y_Smoke;
            set
            {
                _Visi_Y_Smoke = value;
                OnPropertyChanged(nameof(Visi_Y_Smoke));
            }
        }
        public Visibility Visi_Y_Temper
        {
            get => _Visi_Y_Temper;
            set
            {
                _Visi_Y_Temper = value;
                OnPropertyChanged(nameof(Visi_Y_Temper));
            }
        }
        public Visibility Visi_Y_DiffTemper
        {
            get => _Visi_Y_DiffTemper;
            set
            {
                _Visi_Y_DiffTemper = value;
                OnPropertyChanged(nameof(Visi_Y_DiffTemper));
            }
        }
        /// <summary>
        /// X grouping flags. SetAlarmCountInfo and CmdChartOrderChanged test them in the order
        /// Sensor, Site, Building, Floor and act on the first true one. Setting a flag starts no
        /// query by itself; the new grouping applies the next time a query finishes.
        /// </summary>
        public bool IsChecked_X_Sensor
        {
            get => _isChecked_X_Sensor;
            set
            {
                _isChecked_X_Sensor = value;
                OnPropertyChanged(nameof(IsChecked_X_Sensor));
            }
        }
        public bool IsChecked_X_Site
        {
            get => _isChecked_X_Site;
            set
            {
                _isChecked_X_Site = value;
                OnPropertyChanged(nameof(IsChecked_X_Site));
            }
        }
        public bool IsChecked_X_Building
        {
            get => _isChecked_X_Building;
            set
            {
                _isChecked_X_Building = value;
                OnPropertyChanged(nameof(IsChecked_X_Building));
            }
        }
        public bool IsChecked_X_Floor
        {
            get => _IsChecked_X_Floor;
            set
            {
                _IsChecked_X_Floor = value;
                OnPropertyChanged(nameof(IsChecked_X_Floor));
            }
        }
        /// <summary>
        /// Category flags that choose which stacked series are added to the chart and which count
        /// columns and chart sort buttons show. The total series is added whatever these flags
        /// hold.
        /// </summary>
        public bool IsChecked_Y_Flame
        {
            get => _isChecked_Y_Flame;
            set
            {
                _isChecked_Y_Flame = value;
                OnPropertyChanged(nameof(IsChecked_Y_Flame));
            }
        }
        public bool IsChecked_Y_Smoke
        {
            get => _isChecked_Y_Smoke;
            set
            {
                _isChecked_Y_Smoke = value;
                OnPropertyChanged(nameof(IsChecked_Y_Smoke));
            }
        }
        public bool IsChecked_Y_Temper
        {
            get => _isChecked_Y_Temper;
            set
            {
                _isChecked_Y_Temper = value;
                OnPropertyChanged(nameof(IsChecked_Y_Temper));
            }
        }
        public bool IsChecked_Y_DiffTemper
        {
            get => _isChecked_Y_DiffTemper;
            set
            {
                _isChecked_Y_DiffTemper = value;
                OnPropertyChanged(nameof(IsChecked_Y_DiffTemper));
            }
        }
        /// <summary>
        /// Aggregated rows shared by the table and the chart. Every query and every sort assigns a
        /// new collection instead of moving items in place, so the reference check always passes
        /// and the bound views rebind.
        /// </summary>
        public ObservableCollection<AlarmCountInfoObject> AlarmCountInfo
        {
            get => _alarmCountInfo;
            set
            {
                if (_alarmCountInfo != value)
                {
                    _alarmCountInfo = value;
                    OnPropertyChanged(nameof(AlarmCountInfo));
                }
            }
        }
        /// <summary>
        /// Site choices. GetSiteInfo replaces the whole collection, and for users above level 1 it
        /// holds only the user's own site.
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
        /// Runs CmdSiteSearchChanged only when a different value is assigned. That handler is async
        /// void, so this setter returns before the building list and the alarm query have finished.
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
                    CmdSiteSearchChanged();
                }
            }
        }
        /// <summary>
        /// Building choices for the selected site, replaced by GetBuildingInfo each time the site
        /// changes.
        /// </summary>
        public ObservableCollection<BuildingDataObject> BuildingCategories
        {
            get => _buildingCategories;
            set
            {
                _buildingCategories = value;
                OnPropertyChanged(nameof(BuildingCategories));
            }
        }
        /// <summary>
        /// A new non-null building loads its floors and starts a query through
        /// CmdBuildingSearchChanged. Assigning null runs the handler too, but the handler does
        /// nothing for null.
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
        /// <summary>
        /// Enabled once a site is chosen and turned off again only by CmdSearchReset for level 1
        /// users.
        /// </summary>
        public bool EnableBuildingSearch
        {
            get => _enableBuildingSearch;
            set
            {
                _enableBuildingSearch = value;
                OnPropertyChanged(nameof(EnableBuildingSearch));
            }
        }
        /// <summary>
        /// Floor choices for the selected building, replaced by GetFloorInfo.
        /// </summary>
        public ObservableCollection<FloorDataObject> FloorCategories
        {
            get => _floorCategories;
            set
            {
                _floorCategories = value;
                OnPropertyChanged(nameof(FloorCategories));
            }
        }
        /// <summary>
        /// A new non-null floor starts a query. Clearing the floor starts none, so the results keep
        /// the old floor filter until the next query.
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
        /// <summary>
        /// Disabled whenever no building is selected after a site change, and enabled when a
        /// building is picked.
        /// </summary>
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
        /// Chart sort buttons for the grouping fields. After each chart rebuild, the one matching
        /// the first true X flag is made Visible and the other three are Collapsed.
        /// </summary>
        public Visibility Visi_ChartOrderBtn_Mac
        {
            get => _Visi_ChartOrderBtn_Mac;
            set
            {
                _Visi_ChartOrderBtn_Mac = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_Mac));
            }
        }
        public Visibility Visi_ChartOrderBtn_Site
        {
            get => _Visi_ChartOrderBtn_Site;
            set
            {
                _Visi_ChartOrderBtn_Site = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_Site));
            }
        }
        public Visibility Visi_ChartOrderBtn_Building
        {
            get => _Visi_ChartOrderBtn_Building;
            set
            {
                _Visi_ChartOrderBtn_Building = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_Building));
            }
        }
        public Visibility Visi_ChartOrderBtn_Floor
        {
            get => _Visi_ChartOrderBtn_Floor;
            set
            {
                _Visi_ChartOrderBtn_Floor = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_Floor));
            }
        }
        /// <summary>
        /// Chart sort buttons for the category counts, Visible exactly when the matching
        /// IsChecked_Y_* flag was set at the last chart rebuild.
        /// </summary>
        public Visibility Visi_ChartOrderBtn_FlameAlarmCount
        {
            get => _Visi_ChartOrderBtn_FlameAlarmCount;
            set
            {
                _Visi_ChartOrderBtn_FlameAlarmCount = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_FlameAlarmCount));
            }
        }
        public Visibility Visi_ChartOrderBtn_SmokeAlarmCount
        {
            get => _Visi_ChartOrderBtn_SmokeAlarmCount;
            set
            {
                _Visi_ChartOrderBtn_SmokeAlarmCount = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_SmokeAlarmCount));
            }
        }
        public Visibility Visi_ChartOrderBtn_TemperAlarmCount
        {
            get => _Visi_ChartOrderBtn_TemperAlarmCount;
            set
            {
                _Visi_ChartOrderBtn_TemperAlarmCount = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_TemperAlarmCount));
            }
        }
        public Visibility Visi_ChartOrderBtn_DiffTemperAlarmCount
        {
            get => _Visi_ChartOrderBtn_DiffTemperAlarmCount;
            set
            {
                _Visi_ChartOrderBtn_DiffTemperAlarmCount = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_DiffTemperAlarmCount));
            }
        }
        /// <summary>
        /// Series bound to the chart. The rebuild code clears and refills this same instance
        /// instead of assigning a new one, so the chart is told about removals and additions
        /// through the collection itself.
        /// </summary>
        public ObservableCollection<ISeries> MultiFireAlarm_Series
        {
            get => _multiFireAlarm_Series;
            set
            {
                if (_multiFireAlarm_Series != value)
                {
                    _multiFireAlarm_Series = value;
                    OnPropertyChanged(nameof(MultiFireAlarm_Series));
                }
            }
        }
        /// <summary>
        /// Holds the single axis created in the constructor. The rebuild code reads index 0 and
        /// replaces its Labels, so the collection must never be emptied.
        /// </summary>
        public ObservableCollection<Axis> MultiFireAlarm_XAxes
        {
            get => _multiFireAlarm_XAxes;
            set
            {
                if (_multiFireAlarm_XAxes != value)
                {
                    _multiFireAlarm_XAxes = value;
                    OnPropertyChanged(nameof(MultiFireAlarm_XAxes));
                }
            }
        }
        /// <summary>
        /// Y axis settings from the constructor, left untouched afterwards.
        /// </summary>
        public ObservableCollection<Axis> MultiFireAlarm_YAxes
        {
            get => _multiFireAlarm_YAxes;
            set
            {
                if (_multiFireAlarm_YAxes != value)
                {
                    _multiFireAlarm_YAxes = value;
                    OnPropertyChanged(nameof(MultiFireAlarm_YAxes));
                }
            }
        }
        #endregion

        #region 커맨드 선언부
        /// <summary>
        /// The list and chart order commands receive the column number as a string CommandParameter
        /// and parse it with Convert.ToInt32.
        /// </summary>
        public ICommand PageLoadedCommand { get; }
        public ICommand SearchResetCommand { get; }
        public ICommand ChartChangedCommand { get; }
        public ICommand ListOrderChangeCommand { get; }
        public ICommand ChartOrderChangedCommand { get; }
        #endregion
        #region 맴버 변수
        private Visibility _Visi_Mac_Column;
        private Visibility _Visi_Name_Column;
        private Visibility _Visi_Building_Column;
        private Visibility _Visi_Floor_Column;
        private Visibility _Visi_Y_Flame;
        private Visibility _Visi_Y_Smoke;
        private Visibility _Visi_Y_Temper;
        private Visibility _Visi_Y_DiffTemper;
        private bool _isChecked_X_Site;
        private bool _isChecked_X_Building;
        private bool _IsChecked_X_Floor;
        private ObservableCollection<SiteDataObject> _siteCategories = new ObservableCollection<SiteDataObject>();
        private SiteDataObject? _selectedSiteSearch;
        private ObservableCollection<BuildingDataObject> _buildingCategories = new ObservableCollection<BuildingDataObject>();
        private BuildingDataObject? _selectedBuildingSearch;
        private bool _enableBuildingSearch;
        private ObservableCollection<FloorDataObject> _floorCategories = new ObservableCollection<FloorDataObject>();
        private FloorDataObject? _selectedFloorSearch;
        private bool _enableFloorSearch;
        private Visibility _Visi_ChartOrderBtn_Mac;
        private Visibility _Visi_ChartOrderBtn_Site;
        private Visibility _Visi_ChartOrderBtn_Building;
        private Visibility _Visi_ChartOrderBtn_Floor;
        private Visibility _Visi_ChartOrderBtn_FlameAlarmCount;
        private Visibility _Visi_ChartOrderBtn_SmokeAlarmCount;
        private Visibility _Visi_ChartOrderBtn_TemperAlarmCount;
        private Visibility _Visi_ChartOrderBtn_DiffTemperAlarmCount;
        /// <summary>
        /// Both dates start as today's date in yyyy-MM-dd form, the same form
        /// IsValidDateFormatRetStr produces.
        /// </summary>
        private string? _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        private string? _EndDate = DateTime.Now.ToString("yyyy-MM-dd");
        /// <summary>
        /// The first query groups by sensor and shows all four categories, because these flags
        /// start true while the other X flags start false.
        /// </summary>
        private bool _isChecked_X_Sensor = true;
        private bool _isChecked_Y_Flame = true;
        private bool _isChecked_Y_Smoke = true;
        private bool _isChecked_Y_Temper = true;
        private bool _isChecked_Y_DiffTemper = true;
        private ObservableCollection<AlarmCountInfoObject> _alarmCountInfo = new ObservableCollection<AlarmCountInfoObject>();
        private ObservableCollection<ISeries> _multiFireAlarm_Series = new ObservableCollection<ISeries>();
        private ObservableCollection<Axis> _multiFireAlarm_XAxes = new ObservableCollection<Axis>();
        private ObservableCollection<Axis> _multiFireAlarm_YAxes = new ObservableCollection<Axis>();
        /// <summary>
        /// Loaded once per application domain from the Resources/Fonts folder under the base
        /// directory, and shared by the tooltip, legend, axis labels and data labels of every
        /// instance.
        /// </summary>
        private static readonly SKTypeface _pretendard = SKTypeface.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Fonts", "Pretendard-SemiBold.ttf"));
        /// <summary>
        /// Values lists the chart series point at. They are cleared and refilled on each rebuild,
        /// or replaced by one-zero lists when there are no rows.
        /// </summary>
        private List<int> _total_alarm_list = new List<int>();
        private List<int> _flame_list = new List<int>();
        private List<int> _smoke_list = new List<int>();
        private List<int> _temper_list = new List<int>();
        private List<int> _diffTemper_list = new List<int>();
        /// <summary>
        /// Scratch list for the X labels. A new ObservableCollection is copied from it, so clearing
        /// it later does not change labels already shown.
        /// </summary>
        private List<string> _x_axes_list = new List<string>();
        /// <summary>
        /// Starts at 6 (total count) with isAscending_Table false, which matches the
        /// descending-by-total order SetAlarmCountInfo gives, so the first click on the total
        /// column flips it to ascending.
        /// </summary>
        private int currentSortedIndex_Table = 6; // Orders by alarm count initially
        /// <summary>
        /// Same scheme for the chart, where total is index 5. A first click on the chart's total
        /// button also flips to ascending.
        /// </summary>
        private int currentSortedIndex_Chart = 5; // Orders by alarm count initially
        /// <summary>
        /// Default false means descending; the table and chart directions are tracked separately.
        /// </summary>
        private bool isAscending_Table;
        private bool isAscending_Chart;
        /// <summary>
        /// Incremented at the start of every GetAlarmCountInfo call. A call writes its results only
        /// if no later call has started while it was awaiting.
        /// </summary>
        private int _alarmQueryVersion;

        /// <summary>
        /// Page view whose chart controls the constructor and UpdateChartWidth set directly,
        /// besides the bound properties.
        /// </summary>
        private DataAnalysis_MultiFire_Alarm _dataAnalysis_MultiFire_Alarm;
        private MainWindowViewModel _mainWindowViewModel;
        private DataAnalysisPageViewModel _dataAnalysisPageViewModel;
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();
        #endregion
        #region 생성자
        /// <summary>
        /// Wires the commands and sets chart paints, legend and axes before any data arrives. Both
        /// axis collections must exist here, because later code indexes MultiFireAlarm_XAxes[0]
        /// without checking.
        /// </summary>
        public DataAnalysisViewModel_MultiFire_Alarm(DataAnalysisPageViewModel dataAnalysisPageViewModel, MainWindowViewModel mainWindowViewModel, DataAnalysis_MultiFire_Alarm dataAnalysis_MultiFire_Alarm)
        {
            _dataAnalysisPageViewModel = dataAnalysisPageViewModel;
            _mainWindowViewModel = mainWindowViewModel;
            _dataAnalysis_MultiFire_Alarm = dataAnalysis_MultiFire_Alarm;

            // 커맨드
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ChartChangedCommand = new RelayCommand(CmdChartChanged);
            // The generic RelayCommand passes the command parameter text to the handler.
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
            ChartOrderChangedCommand = new RelayCommand<string>(CmdChartOrderChanged);

            // 초기 차트 설정
            _dataAnalysis_MultiFire_Alarm.MultiFireAlarm_Chart.TooltipTextPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard };
            _dataAnalysis_MultiFire_Alarm.MultiFireAlarm_Chart.LegendTextPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard };
            // The legend is hidden; the series names still feed the tooltip.
            _dataAnalysis_MultiFire_Alarm.MultiFireAlarm_Chart.LegendPosition = LegendPosition.Hidden;
            // One X axis with an empty label list; SetAlarmCountInfo and CmdChartOrderChanged swap
            // in a new label list later.
            MultiFireAlarm_XAxes = new ObservableCollection<Axis>
            {
                new Axis
                {
                    Labels = new ObservableCollection<string>(),
                    TextSize = 14,
                    LabelsPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard }
                }
            };
            // Alarm counts are whole numbers, so MinStep 1 keeps fractional ticks off the axis and
            // MinLimit 0 keeps its bottom at zero.
            MultiFireAlarm_YAxes = new ObservableCollection<Axis>
            {
                new Axis
                {
                    MinLimit = 0,
                    MinStep = 1,
                }
            };
        }
        #endregion
        #region 비동기
        /// <summary>
        /// Fills the site choices according to user level. Level 1 gets every site from the
        /// database. Any other level gets only the user's own site, and it is selected at once,
        /// which starts the whole cascade of building load and query.
        /// </summary>
        private async Task GetSiteInfo()
        {
            // Starting from an empty collection lets the branches for other levels Add one item;
            // the level 1 branch replaces it again.
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if (_mainWindowViewModel.user!.level == 1)
            {
                List<SiteDataObject> siteObject = await selectQuery_Postgre.GetSiteDataListAsync();
                // Copies only id and name into new SiteDataObject instances for binding.
                SiteCategories = new ObservableCollection<SiteDataObject>(siteObject.Select(x => new SiteDataObject(x.id) { name = x.name }));
            }
            else if (_mainWindowViewModel.user!.level == 2)
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user!.site) { name = _mainWindowViewModel.user!.site_name });
                // Assigning here runs CmdSiteSearchChanged, so users above level 1 get their
                // buildings loaded and a query started without any further call from
                // CmdPageLoaded.
                SelectedSiteSearch = SiteCategories[0];
            }
            else
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user!.site) { name = _mainWindowViewModel.user!.site_name });
                SelectedSiteSearch = SiteCategories[0];
            }
        }
        /// <summary>
        /// Fills the building choices for the selected site. Levels 1 and 2 query the database,
        /// while other levels get only the user's own building, which is selected at once. With no
        /// site selected it does nothing and the old choices stay.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSiteSearch != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user!.level == 1)
                {
                    // Buildings are looked up by the selected site's id and copied with id,
                    // site_id and name.
                    List<BuildingDataObject> buildingObject = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingObject.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else if (_mainWindowViewModel.user!.level == 2)
                {
                    List<BuildingDataObject> buildingObject = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingObject.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else
                {
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user!.building, _mainWindowViewModel.user!.site) { name = _mainWindowViewModel.user.building_name });
                    // Selecting the only building runs CmdBuildingSearchChanged, which loads
                    // floors and starts a query while CmdSiteSearchChanged is still awaiting here.
                    SelectedBuildingSearch = BuildingCategories[0];
                }
            }
        }
        /// <summary>
        /// Loads the floors of the selected building by building id and site id and copies the
        /// site, building, floor ids, name and number. With no building selected it does nothing.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                List<FloorDataObject> floorObject = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(floorObject.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }
        /// <summary>
        /// Cascade handler for a site change: clears the lower selections, reloads the buildings
        /// and queries. For users above level 2 this runs two queries, one from the building
        /// auto-select and one here, and the version check in GetAlarmCountInfo keeps the later
        /// one.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            if (SelectedSiteSearch != null)
            {
                // Cleared before loading, so the query below does not send a building or floor of
                // the previous site.
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;
                await GetBuildingInfo();
                await GetAlarmCountInfo();
            }
            // Also reached when the site is cleared to null. Levels 1 and 2 get no building
            // auto-selected, so the floor box stays disabled until one is picked.
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }
        /// <summary>
        /// Cascade handler for a building change: clears the floor, enables floor selection,
        /// reloads the floors, then queries with the new building.
        /// </summary>
        private async void CmdBuildingSearchChanged()
        {
            if (SelectedBuildingSearch != null)
            {
                SelectedFloorSearch = null;
                EnableFloorSearch = true;
                await GetFloorInfo();
                await GetAlarmCountInfo();
            }
        }
        /// <summary>
        /// Only a chosen floor triggers a query; clearing the floor leaves the current results in
        /// place.
        /// </summary>
        private async void CmdFloorSearchChanged()
        {
            if (SelectedFloorSearch != null)
            {
                await GetAlarmCountInfo();
            }
        }
        /// <summary>
        /// Page load handler. It first rejects date text that does not parse, then clears building
        /// and floor, resets both dates to today and loads the sites.
        /// </summary>
        private async void CmdPageLoaded()
        {
            // Normalizing turns unparsable text into an empty string, which the check below
            // catches.
            StartDate = IsValidDateFormatRetStr(StartDate!);
            EndDate = IsValidDateFormatRetStr(EndDate!);
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow errorWindow = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                errorWindow.ShowDialog();
                return;
            }
            // Cleared before sites load so that a level 1 query does not carry a stale building or
            // floor. Both setters' handlers ignore null.
            SelectedBuildingSearch = null;
            SelectedFloorSearch = null;
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");
            // Level 1 has no site auto-selected, so the query is started here. For other levels,
            // selecting their site inside GetSiteInfo already starts it.
            if (_mainWindowViewModel.user!.level == 1)
            {
                await GetSiteInfo();
                await GetAlarmCountInfo();
            }
            else
            {
                await GetSiteInfo();
            }
        }
        /// <summary>
        /// Clears filters by level, cumulatively: level 3 or lower clears the floor, level 2 or
        /// lower also clears the building, and level 1 also clears the site. For example, a level 2
        /// user keeps the site but loses building and floor. No query is started, because the
        /// handlers return early on null.
        /// </summary>
        private void CmdSearchReset()
        {
            if (_mainWindowViewModel.user!.level <= 3)
            {
                SelectedFloorSearch = null;
            }
            if (_mainWindowViewModel.user!.level <= 2)
            {
                EnableFloorSearch = false;
                SelectedBuildingSearch = null;
            }
            if (_mainWindowViewModel.user!.level <= 1)
            {
                EnableBuildingSearch = false;
                SelectedSiteSearch = null;
            }
            // Grouping and categories return to their defaults, sensor and all four, but take
            // effect only at the next query.
            IsChecked_X_Sensor = true;
            IsChecked_Y_Flame = true;
            IsChecked_Y_Smoke = true;
            IsChecked_Y_Temper = true;
            IsChecked_Y_DiffTemper = true;
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        }
        /// <summary>
        /// Search handler. It validates the dates, rejects a start after the end, normalizes both
        /// to yyyy-MM-dd and queries with the current selections and flags.
        /// </summary>
        private async void CmdChartChanged()
        {
            // TryParse uses the current culture's rules. Empty or unparsable text shows an error
            // and stops before any query.
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate) || !DateTime.TryParse(StartDate, out _) || !DateTime.TryParse(EndDate, out _))
            {
                MessageBoxWindow errorWindow = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                errorWindow.ShowDialog();
                return;
            }
            DateTime dtStart = DateTime.Parse(StartDate);
            DateTime dtEnd = DateTime.Parse(EndDate);
            // The comparison includes any time part in the text; equal dates pass, so a single day
            // is a valid range.
            if (dtStart > dtEnd)
            {
                MessageBoxWindow errorWindow = new MessageBoxWindow("에러", "시작일이 종료일보다 이후입니다.", "");
                errorWindow.ShowDialog();
                // After the error both dates are reset to today, and no query runs until the user
                // searches again.
                EndDate = DateTime.Now.ToString("yyyy-MM-dd");
                StartDate = DateTime.Now.ToString("yyyy-MM-dd");
                return;
            }
            // Text that parsed above is rewritten here in yyyy-MM-dd form, so the query always
            // receives dates of one shape.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);
            await GetAlarmCountInfo();
        }
        /// <summary>
        /// Table header sort. A click on the same column flips the direction, and a click on a new
        /// column starts ascending. For example, after the initial total order, clicking 2 sorts by
        /// name ascending and clicking 2 again sorts it descending. Row numbers are then rewritten
        /// to follow the new order.
        /// </summary>
        private void CmdListOrderChange(string parameter)
        {
            // Convert.ToInt32 throws FormatException on non-numeric text, so the page must pass a
            // number as the parameter.
            int sortColumnIndex = Convert.ToInt32(parameter);

            if (currentSortedIndex_Table == sortColumnIndex)
            {
                isAscending_Table = !isAscending_Table;
            }
            else
            {
                isAscending_Table = true;
                currentSortedIndex_Table = sortColumnIndex;
            }

            // Table columns: 1 mac, 2 name, 3 site, 4 building, 5 floor, 6 total, 7 flame, 8
            // smoke, 9 temper, 10 diffTemper. OrderBy is a stable sort, so rows with equal keys
            // keep their previous relative order.
            switch (sortColumnIndex)
            {
                case 1:
                    var sortedByMac = isAscending_Table
                        ? AlarmCountInfo.OrderBy(x => x.dev_mac)
                        : AlarmCountInfo.OrderByDescending(x => x.dev_mac);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByMac);
                    break;
                case 2:
                    var sortedByName = isAscending_Table
                        ? AlarmCountInfo.OrderBy(x => x.dev_name)
                        : AlarmCountInfo.OrderByDescending(x => x.dev_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByName);
                    break;
                case 3:
                    var sortedBySite = isAscending_Table
                        ? AlarmCountInfo.OrderBy(x => x.site_name)
                        : AlarmCountInfo.OrderByDescending(x => x.site_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedBySite);
                    break;
                case 4:
                    var sortedByBuilding = isAscending_Table
                        ? AlarmCountInfo.OrderBy(x => x.building_name)
                        : AlarmCountInfo.OrderByDescending(x => x.building_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByBuilding);
                    break;
                case 5:
                    var sortedByFloor = isAscending_Table
                        ? AlarmCountInfo.OrderBy(x => x.floor_name)
                        : AlarmCountInfo.OrderByDescending(x => x.floor_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByFloor);
                    break;
                case 6:
                    var sortedByAlarmCount = isAscending_Table
                        ? AlarmCountInfo.OrderBy(x => x.total_alarm_count)
                        : AlarmCountInfo.OrderByDescending(x => x.total_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByAlarmCount);
                    break;
                case 7:
                    var sortedByFlameAlarm = isAscending_Table
                        ? AlarmCountInfo.OrderBy(x => x.flame_alarm_count)
                        : AlarmCountInfo.OrderByDescending(x => x.flame_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByFlameAlarm);
                    break;
                case 8:
                    var sortedBySmokeAlarm = isAscending_Table
                        ? AlarmCountInfo.OrderBy(x => x.smoke_alarm_count)
                        : AlarmCountInfo.OrderByDescending(x => x.smoke_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedBySmokeAlarm);
                    break;
                case 9:
                    var sortedByTemperAlarm = isAscending_Table
                        ? AlarmCountInfo.OrderBy(x => x.temper_alarm_count)
                        : AlarmCountInfo.OrderByDescending(x => x.temper_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByTemperAlarm);
                    break;
                case 10:
                    var sortedByDiffTemperAlarm = isAscending_Table
                        ? AlarmCountInfo.OrderBy(x => x.diffTemper_alarm_count)
                        : AlarmCountInfo.OrderByDescending(x => x.diffTemper_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByDiffTemperAlarm);
                    break;
                // An unknown index returns before renumbering, so the rows keep their order and
                // numbers.
                default:
                    return;
            }
            // The no field is 1-based and follows the displayed order; it is written into the
            // existing row objects after the new collection is built.
            for(int i = 0; i < AlarmCountInfo.Count; i ++)
            {
                AlarmCountInfo[i].no = i + 1;
            }
        }
        /// <summary>
        /// Chart sort button handler. It reorders AlarmCountInfo, which also reorders the table,
        /// then rebuilds the series and labels from the new order. Unlike the table, a new column
        /// starts descending. For example, from the initial index 5, clicking 5 gives ascending
        /// total and clicking 6 then gives descending flame.
        /// </summary>
        private void CmdChartOrderChanged(string parameter)
        {
            int orderConstants = Convert.ToInt32(parameter);
            if (currentSortedIndex_Chart == orderConstants)
            {
                isAscending_Chart = !isAscending_Chart;
            }
            else
            {
                isAscending_Chart = false;
                currentSortedIndex_Chart = orderConstants;
            }

            // Chart indexes differ from the table's because there is no name button: 1 mac, 2
            // site, 3 building, 4 floor, 5 total, 6 flame, 7 smoke, 8 temper, 9 diffTemper.
            switch (orderConstants)
            {
                case 1:
                    var sortedByMac = isAscending_Chart
                        ? AlarmCountInfo.OrderBy(x => x.dev_mac)
                        : AlarmCountInfo.OrderByDescending(x => x.dev_mac);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByMac);
                    break;
                case 2:
                    var sortedBySite = isAscending_Chart
                        ? AlarmCountInfo.OrderBy(x => x.site_name)
                        : AlarmCountInfo.OrderByDescending(x => x.site_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedBySite);
                    break;
                case 3:
                    var sortedByBuilding = isAscending_Chart
                        ? AlarmCountInfo.OrderBy(x => x.building_name)
                        : AlarmCountInfo.OrderByDescending(x => x.building_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByBuilding);
                    break;
                case 4:
                    var sortedByFloor = isAscending_Chart
                        ? AlarmCountInfo.OrderBy(x => x.floor_name)
                        : AlarmCountInfo.OrderByDescending(x => x.floor_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByFloor);
                    break;
                case 5:
                    var sortedByAlarmCount = isAscending_Chart
                        ? AlarmCountInfo.OrderBy(x => x.total_alarm_count)
                        : AlarmCountInfo.OrderByDescending(x => x.total_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByAlarmCount);
                    break;
                case 6:
                    var sortedByFlameAlarm = isAscending_Chart
                        ? AlarmCountInfo.OrderBy(x => x.flame_alarm_count)
                        : AlarmCountInfo.OrderByDescending(x => x.flame_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByFlameAlarm);
                    break;
                case 7:
                    var sortedBySmokeAlarm = isAscending_Chart
                        ? AlarmCountInfo.OrderBy(x => x.smoke_alarm_count)
                        : AlarmCountInfo.OrderByDescending(x => x.smoke_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedBySmokeAlarm);
                    break;
                case 8:
                    var sortedByTemperAlarm = isAscending_Chart
                        ? AlarmCountInfo.OrderBy(x => x.temper_alarm_count)
                        : AlarmCountInfo.OrderByDescending(x => x.temper_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByTemperAlarm);
                    break;
                case 9:
                    var sortedByDiffTemperAlarm = isAscending_Chart
                        ? AlarmCountInfo.OrderBy(x => x.diffTemper_alarm_count)
                        : AlarmCountInfo.OrderByDescending(x => x.diffTemper_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sortedByDiffTemperAlarm);
                    break;
                default:
                    return;
            }

            // From here on the chart is rebuilt with the same steps as in SetAlarmCountInfo, so a
            // change to the series, colors or labels must be made in both places.
            ObservableCollection<ISeries> series = new ObservableCollection<ISeries>();
            MultiFireAlarm_Series.Clear();

            _total_alarm_list.Clear();
            _flame_list.Clear();
            _smoke_list.Clear();
            _temper_list.Clear();
            _diffTemper_list.Clear();
            // Each values list gets one entry per row in the current order, so index i in every
            // series lines up with label i.
            if (AlarmCountInfo.Count > 0)
            {
                for (int i = 0; i < AlarmCountInfo.Count; i++)
                {
                    _total_alarm_list.Add(AlarmCountInfo[i].total_alarm_count);
                    _flame_list.Add(AlarmCountInfo[i].flame_alarm_count);
                    _smoke_list.Add(AlarmCountInfo[i].smoke_alarm_count);
                    _temper_list.Add(AlarmCountInfo[i].temper_alarm_count);
                    _diffTemper_list.Add(AlarmCountInfo[i].diffTemper_alarm_count);
                }
            }
            else
            {
                // New one-zero lists replace the cleared ones when there are no rows, as the
                // Korean note in SetAlarmCountInfo explains.
                _total_alarm_list = new List<int> { 0 };
                _flame_list = new List<int> { 0 };
                _smoke_list = new List<int> { 0 };
                _temper_list = new List<int> { 0 };
                _diffTemper_list = new List<int> { 0 };
            }

            // The labels come from the field of the first true X flag. Sensor labels use
            // dev_mac.ToString(), so they follow whatever string form that type gives.
            _x_axes_list.Clear();
            if (IsChecked_X_Sensor)
            {
                Visi_ChartOrderBtn_Mac = Visibility.Visible;
                Visi_ChartOrderBtn_Site = Visibility.Collapsed;
                Visi_ChartOrderBtn_Building = Visibility.Collapsed;
                Visi_ChartOrderBtn_Floor = Visibility.Collapsed;
                for (int i = 0; i < AlarmCountInfo.Count; i++)
                {
                    _x_axes_list.Add(AlarmCountInfo[i].dev_mac.ToString());
                }
            }
            else if (IsChecked_X_Site)
            {
                Visi_ChartOrderBtn_Site = Visibility.Visible;
                Visi_ChartOrderBtn_Mac = Visibility.Collapsed;
                Visi_ChartOrderBtn_Building = Visibility.Collapsed;
                Visi_ChartOrderBtn_Floor = Visibility.Collapsed;
                for (int i = 0; i < AlarmCountInfo.Count; i++)
                {
                    _x_axes_list.Add(AlarmCountInfo[i].site_name);
                }
            }
            else if (IsChecked_X_Building)
            {
                Visi_ChartOrderBtn_Building = Visibility.Visible;
                Visi_ChartOrderBtn_Mac = Visibility.Collapsed;
                Visi_ChartOrderBtn_Site = Visibility.Collapsed;
                Visi_ChartOrderBtn_Floor = Visibility.Collapsed;
                for (int i = 0; i < AlarmCountInfo.Count; i++)
                {
                    _x_axes_list.Add(AlarmCountInfo[i].building_name);
                }
            }
            else if (IsChecked_X_Floor)
            {
                Visi_ChartOrderBtn_Floor = Visibility.Visible;
                Visi_ChartOrderBtn_Mac = Visibility.Collapsed;
                Visi_ChartOrderBtn_Site = Visibility.Collapsed;
                Visi_ChartOrderBtn_Building = Visibility.Collapsed;
                for (int i = 0; i < AlarmCountInfo.Count; i++)
                {
                    _x_axes_list.Add(AlarmCountInfo[i].floor_name);
                }
            }
            // A new label collection is assigned so the axis rebinds. UpdateChartWidth below reads
            // its count.
            MultiFireAlarm_XAxes[0].Labels = new ObservableCollection<string>(_x_axes_list);

            // StackGroup 1 gives the total its own column next to the group 2 stack of enabled
            // categories. A zero value gets an empty data label so zero segments show no number.
            series.Add(new StackedColumnSeries<int>
            {
                Values = _total_alarm_list,
                Name = "종합",
                Fill = new SolidColorPaint(new SKColor(255, 230, 230)),
                DataLabelsPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard },
                DataLabelsPosition = DataLabelsPosition.Middle,
                DataLabelsFormatter = point => point.Coordinate.PrimaryValue != 0 ? point.Coordinate.PrimaryValue.ToString() : string.Empty,
                StackGroup = 1
            });
            MultiFireAlarm_Series.Add(series[0]);
            // Each enabled category adds a series to StackGroup 2, stacking in the order flame,
            // smoke, temper, diffTemper. series[series.Count - 1] is the series just added.
            if (IsChecked_Y_Flame)
            {
                Visi_ChartOrderBtn_FlameAlarmCount = Visibility.Visible;
                series.Add(new StackedColumnSeries<int>
                {
                    Values = _flame_list,
                    Name = "불꽃",
                    Fill = new SolidColorPaint(new SKColor(243, 67, 54)),
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Middle,
                    DataLabelsFormatter = point => point.Coordinate.PrimaryValue != 0 ? point.Coordinate.PrimaryValue.ToString() : string.Empty,
                    StackGroup = 2
                });
                MultiFireAlarm_Series.Add(series[series.Count - 1]);
            }
            else
            {
                Visi_ChartOrderBtn_FlameAlarmCount = Visibility.Collapsed;
            }
            if (IsChecked_Y_Smoke)
            {
                Visi_ChartOrderBtn_SmokeAlarmCount = Visibility.Visible;
                series.Add(new StackedColumnSeries<int>
                {
                    Values = _smoke_list,
                    Name = "연기",
                    Fill = new SolidColorPaint(new SKColor(66, 165, 244)),
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Middle,
                    DataLabelsFormatter = point => point.Coordinate.PrimaryValue != 0 ? point.Coordinate.PrimaryValue.ToString() : string.Empty,
                    StackGroup = 2
                });
                MultiFireAlarm_Series.Add(series[series.Count - 1]);
            }
            else
            {
                Visi_ChartOrderBtn_SmokeAlarmCount = Visibility.Collapsed;
            }
            if (IsChecked_Y_Temper)
            {
                Visi_ChartOrderBtn_TemperAlarmCount = Visibility.Visible;
                series.Add(new StackedColumnSeries<int>
                {
                    Values = _temper_list,
                    Name = "정온식 온도",
                    Fill = new SolidColorPaint(new SKColor(254, 192, 7)),
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Middle,
                    DataLabelsFormatter = point => point.Coordinate.PrimaryValue != 0 ? point.Coordinate.PrimaryValue.ToString() : string.Empty,
                    StackGroup = 2
                });
                MultiFireAlarm_Series.Add(series[series.Count - 1]);
            }
            else
            {
                Visi_ChartOrderBtn_TemperAlarmCount = Visibility.Collapsed;
            }
            if (IsChecked_Y_DiffTemper)
            {
                Visi_ChartOrderBtn_DiffTemperAlarmCount = Visibility.Visible;
                series.Add(new StackedColumnSeries<int>
                {
                    Values = _diffTemper_list,
                    Name = "차동식 온도",
                    Fill = new SolidColorPaint(new SKColor(169, 33, 207)),
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Middle,
                    DataLabelsFormatter = point => point.Coordinate.PrimaryValue != 0 ? point.Coordinate.PrimaryValue.ToString() : string.Empty,
                    StackGroup = 2
                });
                MultiFireAlarm_Series.Add(series[series.Count - 1]);
            }
            else
            {
                Visi_ChartOrderBtn_DiffTemperAlarmCount = Visibility.Collapsed;
            }
            // Called after the labels are replaced, because the width comes from their count.
            UpdateChartWidth();
        }
        /// <summary>
        /// Runs the alarm query for the current selections, user and dates, and passes the rows to
        /// SetAlarmCountInfo. If two calls overlap, for example numbers 1 and 2, call 1 sees the
        /// counter at 2 when its await returns and drops its rows, so only call 2 updates the page.
        /// </summary>
        private async Task GetAlarmCountInfo()
        {
            List<AlarmJoinDataObject> alarmJoinDataList = new List<AlarmJoinDataObject>();
            // The counter is taken before the await; comparing it afterwards tells whether a newer
            // call has started in the meantime.
            int queryVersion = ++_alarmQueryVersion;
            // Selections may be null here; the null-forgiving operators only silence the compiler
            // and pass null through to the query.
            alarmJoinDataList = await selectQuery_Postgre.GetAlarmCountInfo(1, SelectedSiteSearch!, SelectedBuildingSearch!, SelectedFloorSearch!, _mainWindowViewModel.user!, StartDate!, EndDate!);
            // Only the most recently started query sets the results; older ones are dropped.
            // Selection changes can start several queries one after another.
            if (queryVersion != _alarmQueryVersion)
            {
                return;
            }
            SetAlarmCountInfo(alarmJoinDataList);
        }
        #endregion
        #region 메소드
        /// <summary>
        /// Groups raw alarm rows by the chosen X field, counts totals and per-category flags,
        /// orders the groups by total descending, then rebuilds the series, labels, chart width,
        /// sort buttons, column visibility and row numbers. It must run on the thread that owns the
        /// bound collections.
        /// </summary>
        private void SetAlarmCountInfo(List<AlarmJoinDataObject> alarmJoinDataList)
        {
            // 리스트가 비어있으면 해당 차트 표시 안됨 그래서 평소에는 0초과
            // 0이면 차트에 데이터가 표시되진 않지만 0으로 표시됨 그래서 0이하는 0으로 표시
            if (IsChecked_X_Sensor) // 센서 기준 검색
            {
                // Sensor grouping keys on mac, name, type, site, building and floor together, so
                // one mac with two different names becomes two rows. Each flag is counted on its
                // own: three rows, one with flame and smoke set and two with smoke only, give
                // total 3, flame 1, smoke 3.
                AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(alarmJoinDataList
                    .GroupBy(x => new { x.mac, x.device_name, x.device_type, x.site_name, x.building_name, x.floor_name })
                    .Select(g => new AlarmCountInfoObject
                    {
                        dev_mac = g.Key.mac,
                        dev_name = g.Key.device_name ?? "",
                        dev_type = g.Key.device_type ?? "",
                        site_name = g.Key.site_name ?? "",
                        building_name = g.Key.building_name ?? "",
                        floor_name = g.Key.floor_name ?? "",
                        total_alarm_count = g.Count(),
                        flame_alarm_count = g.Count(x => x.CodeFlameBitFlag),
                        smoke_alarm_count = g.Count(x => x.CodeSmokeBitFlag),
                        temper_alarm_count = g.Count(x => x.CodeTemperBitFlag),
                        diffTemper_alarm_count = g.Count(x => x.CodeDiffTemperBitFlag)
                    })
                    .OrderByDescending(x => x.total_alarm_count));
            }
            else if (IsChecked_X_Site) // 장소 기준 검색
            {
                // Site grouping fills only site_name and counts, leaving the other name fields at
                // their defaults.
                AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(alarmJoinDataList
                    .GroupBy(x => new { x.site_name })
                    .Select(g => new AlarmCountInfoObject
                    {
                        site_name = g.Key.site_name ?? "",
                        total_alarm_count = g.Count(),
                        flame_alarm_count = g.Count(x => x.CodeFlameBitFlag),
                        smoke_alarm_count = g.Count(x => x.CodeSmokeBitFlag),
                        temper_alarm_count = g.Count(x => x.CodeTemperBitFlag),
                        diffTemper_alarm_count = g.Count(x => x.CodeDiffTemperBitFlag)
                    })
                    .OrderByDescending(x => x.total_alarm_count));
            }
            else if (IsChecked_X_Building) // 건물 기준 검색
            {
                // Grouped on site and building together, so buildings with the same name at
                // different sites stay separate rows.
                AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(alarmJoinDataList
                    .GroupBy(x => new { x.site_name, x.building_name })
                    .Select(g => new AlarmCountInfoObject
                    {
                        site_name = g.Key.site_name ?? "",
                        building_name = g.Key.building_name ?? "",
                        total_alarm_count = g.Count(),
                        flame_alarm_count = g.Count(x => x.CodeFlameBitFlag),
                        smoke_alarm_count = g.Count(x => x.CodeSmokeBitFlag),
                        temper_alarm_count = g.Count(x => x.CodeTemperBitFlag),
                        diffTemper_alarm_count = g.Count(x => x.CodeDiffTemperBitFlag)
                    })
                    .OrderByDescending(x => x.total_alarm_count));
            }
            else if (IsChecked_X_Floor) // 단층 기준 검색
            {
                // Grouped on site, building and floor names together; a missing name becomes an
                // empty string in the row.
                AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(alarmJoinDataList
                    .GroupBy(x => new { x.site_name, x.building_name, x.floor_name })
                    .Select(g => new AlarmCountInfoObject
                    {
                        site_name = g.Key.site_name ?? "",
                        building_name = g.Key.building_name ?? "",
                        floor_name = g.Key.floor_name ?? "",
                        total_alarm_count = g.Count(),
                        flame_alarm_count = g.Count(x => x.CodeFlameBitFlag),
                        smoke_alarm_count = g.Count(x => x.CodeSmokeBitFlag),
                        temper_alarm_count = g.Count(x => x.CodeTemperBitFlag),
                        diffTemper_alarm_count = g.Count(x => x.CodeDiffTemperBitFlag)
                    })
                    .OrderByDescending(x => x.total_alarm_count));
            }

            // The series rebuild starts here and matches CmdChartOrderChanged step by step; here
            // the order comes from the descending total sort above.
            ObservableCollection<ISeries> series = new ObservableCollection<ISeries>();
            MultiFireAlarm_Series.Clear();

            _total_alarm_list.Clear();
            _flame_list.Clear();
            _smoke_list.Clear();
            _temper_list.Clear();
            _diffTemper_list.Clear();
            // For example, two grouped rows give each values list two entries in the same order as
            // AlarmCountInfo.
            if (AlarmCountInfo.Count > 0)
            {
                for (int i = 0; i < AlarmCountInfo.Count; i++)
                {
                    _total_alarm_list.Add(AlarmCountInfo[i].total_alarm_count);
                    _flame_list.Add(AlarmCountInfo[i].flame_alarm_count);
                    _smoke_list.Add(AlarmCountInfo[i].smoke_alarm_count);
                    _temper_list.Add(AlarmCountInfo[i].temper_alarm_count);
                    _diffTemper_list.Add(AlarmCountInfo[i].diffTemper_alarm_count);
                }
            }
            else
            {
                _total_alarm_list = new List<int> { 0 };
                _flame_list = new List<int> { 0 };
                _smoke_list = new List<int> { 0 };
                _temper_list = new List<int> { 0 };
                _diffTemper_list = new List<int> { 0 };
            }

            // The labels follow the same first-true X flag as the grouping above, so the label
            // count equals the row count.
            _x_axes_list.Clear();
            if (IsChecked_X_Sensor)
            {
                Visi_ChartOrderBtn_Mac = Visibility.Visible;
                Visi_ChartOrderBtn_Site = Visibility.Collapsed;
                Visi_ChartOrderBtn_Building = Visibility.Collapsed;
                Visi_ChartOrderBtn_Floor = Visibility.Collapsed;
                for (int i = 0; i < AlarmCountInfo.Count; i++)
                {
                    _x_axes_list.Add(AlarmCountInfo[i].dev_mac.ToString());
                }
            }
            else if (IsChecked_X_Site)
            {
                Visi_ChartOrderBtn_Site = Visibility.Visible;
                Visi_ChartOrderBtn_Mac = Visibility.Collapsed;
                Visi_ChartOrderBtn_Building = Visibility.Collapsed;
                Visi_ChartOrderBtn_Floor = Visibility.Collapsed;
                for (int i = 0; i < AlarmCountInfo.Count; i++)
                {
                    _x_axes_list.Add(AlarmCountInfo[i].site_name);
                }
            }
            else if (IsChecked_X_Building)
            {
                Visi_ChartOrderBtn_Building = Visibility.Visible;
                Visi_ChartOrderBtn_Mac = Visibility.Collapsed;
                Visi_ChartOrderBtn_Site = Visibility.Collapsed;
                Visi_ChartOrderBtn_Floor = Visibility.Collapsed;
                for (int i = 0; i < AlarmCountInfo.Count; i++)
                {
                    _x_axes_list.Add(AlarmCountInfo[i].building_name);
                }
            }
            else if (IsChecked_X_Floor)
            {
                Visi_ChartOrderBtn_Floor = Visibility.Visible;
                Visi_ChartOrderBtn_Mac = Visibility.Collapsed;
                Visi_ChartOrderBtn_Site = Visibility.Collapsed;
                Visi_ChartOrderBtn_Building = Visibility.Collapsed;
                for (int i = 0; i < AlarmCountInfo.Count; i++)
                {
                    _x_axes_list.Add(AlarmCountInfo[i].floor_name);
                }
            }
            // Replaced before UpdateChartWidth reads the label count. With no rows the list is
            // empty even though the values lists hold one zero.
            MultiFireAlarm_XAxes[0].Labels = new ObservableCollection<string>(_x_axes_list);

            // The total series is always the first item and uses a light fill with black labels;
            // the category series use white labels on darker fills.
            series.Add(new StackedColumnSeries<int>
            {
                Values = _total_alarm_list,
                Name = "종합",
                Fill = new SolidColorPaint(new SKColor(255, 230, 230)),
                DataLabelsPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard },
                DataLabelsPosition = DataLabelsPosition.Middle,
                DataLabelsFormatter = point => point.Coordinate.PrimaryValue != 0 ? point.Coordinate.PrimaryValue.ToString() : string.Empty,
                StackGroup = 1
            });
            MultiFireAlarm_Series.Add(series[0]);
            // A category series is added only when its flag is set. Its chart sort button follows
            // the same flag, so a hidden series cannot be chosen for ordering.
            if (IsChecked_Y_Flame)
            {
                Visi_ChartOrderBtn_FlameAlarmCount = Visibility.Visible;
                series.Add(new StackedColumnSeries<int>
                {
                    Values = _flame_list,
                    Name = "불꽃",
                    Fill = new SolidColorPaint(new SKColor(243, 67, 54)),
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Middle,
                    DataLabelsFormatter = point => point.Coordinate.PrimaryValue != 0 ? point.Coordinate.PrimaryValue.ToString() : string.Empty,
                    StackGroup = 2
                });
                MultiFireAlarm_Series.Add(series[series.Count-1]);
            }
            else
            {
                Visi_ChartOrderBtn_FlameAlarmCount = Visibility.Collapsed;
            }
            if (IsChecked_Y_Smoke)
            {
                Visi_ChartOrderBtn_SmokeAlarmCount = Visibility.Visible;
                series.Add(new StackedColumnSeries<int>
                {
                    Values = _smoke_list,
                    Name = "연기",
                    Fill = new SolidColorPaint(new SKColor(66, 165, 244)),
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Middle,
                    DataLabelsFormatter = point => point.Coordinate.PrimaryValue != 0 ? point.Coordinate.PrimaryValue.ToString() : string.Empty,
                    StackGroup = 2
                });
                MultiFireAlarm_Series.Add(series[series.Count - 1]);
            }
            else
            {
                Visi_ChartOrderBtn_SmokeAlarmCount = Visibility.Collapsed;
            }
            if (IsChecked_Y_Temper)
            {
                Visi_ChartOrderBtn_TemperAlarmCount = Visibility.Visible;
                series.Add(new StackedColumnSeries<int>
                {
                    Values = _temper_list,
                    Name = "정온식 온도",
                    Fill = new SolidColorPaint(new SKColor(254, 192, 7)),
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Middle,
                    DataLabelsFormatter = point => point.Coordinate.PrimaryValue != 0 ? point.Coordinate.PrimaryValue.ToString() : string.Empty,
                    StackGroup = 2
                });
                MultiFireAlarm_Series.Add(series[series.Count - 1]);
            }
            else
            {
                Visi_ChartOrderBtn_TemperAlarmCount = Visibility.Collapsed;
            }
            if (IsChecked_Y_DiffTemper)
            {
                Visi_ChartOrderBtn_DiffTemperAlarmCount = Visibility.Visible;
                series.Add(new StackedColumnSeries<int>
                {
                    Values = _diffTemper_list,
                    Name = "차동식 온도",
                    Fill = new SolidColorPaint(new SKColor(169, 33, 207)),
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Middle,
                    DataLabelsFormatter = point => point.Coordinate.PrimaryValue != 0 ? point.Coordinate.PrimaryValue.ToString() : string.Empty,
                    StackGroup = 2
                });
                MultiFireAlarm_Series.Add(series[series.Count - 1]);
            }
            else
            {
                Visi_ChartOrderBtn_DiffTemperAlarmCount = Visibility.Collapsed;
            }
            // Label count at this point sets the width, for example 10 rows give 2000.
            UpdateChartWidth();

            // Count column visibility is set here from the same flags, so the table and chart
            // agree after each query.
            if (IsChecked_Y_Flame)
            {
                Visi_Y_Flame = Visibility.Visible;
            }
            else
            {
                Visi_Y_Flame = Visibility.Collapsed;
            }
            if (IsChecked_Y_Smoke)
            {
                Visi_Y_Smoke = Visibility.Visible;
            }
            else
            {
                Visi_Y_Smoke = Visibility.Collapsed;
            }
            if (IsChecked_Y_Temper)
            {
                Visi_Y_Temper = Visibility.Visible;
            }
            else
            {
                Visi_Y_Temper = Visibility.Collapsed;
            }
            if (IsChecked_Y_DiffTemper)
            {
                Visi_Y_DiffTemper = Visibility.Visible;
            }
            else
            {
                Visi_Y_DiffTemper = Visibility.Collapsed;
            }

            // Columns match the grouping: fields that are not part of the group key are hidden
            // because those rows leave them empty.
            if (IsChecked_X_Sensor)
            {
                Visi_Mac_Column = Visibility.Visible;
                Visi_Name_Column = Visibility.Visible;
                Visi_Building_Column = Visibility.Visible;
                Visi_Floor_Column = Visibility.Visible;
            }
            else if (IsChecked_X_Site)
            {
                Visi_Mac_Column = Visibility.Collapsed;
                Visi_Name_Column = Visibility.Collapsed;
                Visi_Building_Column = Visibility.Collapsed;
                Visi_Floor_Column = Visibility.Collapsed;
            }
            else if (IsChecked_X_Building)
            {
                Visi_Mac_Column = Visibility.Collapsed;
                Visi_Name_Column = Visibility.Collapsed;
                Visi_Building_Column = Visibility.Visible;
                Visi_Floor_Column = Visibility.Collapsed;
            }
            else if (IsChecked_X_Floor)
            {
                Visi_Mac_Column = Visibility.Collapsed;
                Visi_Name_Column = Visibility.Collapsed;
                Visi_Building_Column = Visibility.Visible;
                Visi_Floor_Column = Visibility.Visible;
            }
            // Row numbers follow the descending total order, starting at 1.
            for(int i = 0; i < AlarmCountInfo.Count; i ++)
            {
                AlarmCountInfo[i].no = i + 1;
            }
        }
        /// <summary>
        /// Sizes the chart control to 200 per X label with a floor of six labels, so a few columns
        /// do not stretch wide. For example 3 labels give 1200, 10 give 2000, and none gives 1200.
        /// </summary>
        private void UpdateChartWidth()
        {
            // Each null on the path falls back to a count of 0, which the floor of six then
            // covers.
            int entryCount = MultiFireAlarm_XAxes.FirstOrDefault()?.Labels?.Count ?? 0;
            _dataAnalysis_MultiFire_Alarm.Chart_MultiFire_Alarm.Width = Math.Max(entryCount, 6) * 200;
        }
        /// <summary>
        /// Parses the text with the current culture and returns it as yyyy-MM-dd, dropping any time
        /// part. Text that does not parse gives an empty string, which the callers treat as
        /// invalid.
        /// </summary>
        private string IsValidDateFormatRetStr(string input)
        {
            if (DateTime.TryParse(input, out DateTime result))
            {
                return result.ToString("yyyy-MM-dd"); // 원하는 형식으로 반환
            }
            else
            {
                // Empty result signals failure; CmdPageLoaded checks for it with
                // IsNullOrWhiteSpace.
                return "";
            }
        }
        #endregion
    }
}
