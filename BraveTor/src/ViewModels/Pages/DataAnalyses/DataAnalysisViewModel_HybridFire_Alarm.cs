/*
 * Drives a page that counts alarm records in a date range, filtered by site, building and floor,
 * and shows the counts as a sortable table (AlarmCountInfo) and as a stacked column chart. Page
 * load fills the site list by user level, and the selection setters cascade: a site loads its
 * buildings and re-queries, a building loads its floors and re-queries, a floor re-queries. Each
 * query goes through GetAlarmCountInfo, whose version counter lets only the most recently started
 * query reach SetAlarmCountInfo. SetAlarmCountInfo groups the rows by the checked X option,
 * rebuilds series, labels and visibilities, and renumbers the rows. The two sort commands reorder
 * the same AlarmCountInfo collection, each with its own sort state, and the chart one also
 * rebuilds the series.
 */
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.WPF;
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
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LiveChartsCore.Defaults;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using Axis = LiveChartsCore.SkiaSharpView.Axis;

namespace BraveTor.ViewModels.Pages.DataAnalyses
{
    /// <summary>
    /// Every setter raises OnPropertyChanged from the NotifyPropertyChanged base. Some compare with
    /// the old value first and some raise on every assignment, so assigning the same value can
    /// still refresh bindings.
    /// </summary>
    internal class DataAnalysisViewModel_HybridFire_Alarm : NotifyPropertyChanged
    {
        /// <summary>
        /// Both dates are kept as text and passed as text to the query. Each starts as today in
        /// yyyy-MM-dd form, and the commands rewrite them into that form through
        /// IsValidDateFormatRetStr before a query runs.
        /// </summary>
        private string _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        public string StartDate
        {
            get => _StartDate;
            set
            {
                if (_StartDate != value)
                {
                    _StartDate = value;
                    OnPropertyChanged(nameof(StartDate));
                }
            }
        }


        private string _EndDate = DateTime.Now.ToString("yyyy-MM-dd");
        public string EndDate
        {
            get => _EndDate;
            set
            {
                if (_EndDate != value)
                {
                    _EndDate = value;
                    OnPropertyChanged(nameof(EndDate));
                }
            }
        }


        /// <summary>
        /// Table column visibilities, set at the end of SetAlarmCountInfo from the X option. Before
        /// the first query they hold default(Visibility), which is Visible.
        /// </summary>
        private Visibility _Visi_Mac_Column;
        public Visibility Visi_Mac_Column
        {
            get => _Visi_Mac_Column;
            set
            {
                _Visi_Mac_Column = value;
                OnPropertyChanged(nameof(Visi_Mac_Column));
            }
        }

        private Visibility _Visi_Name_Column;
        public Visibility Visi_Name_Column
        {
            get => _Visi_Name_Column;
            set
            {
                _Visi_Name_Column = value;
                OnPropertyChanged(nameof(Visi_Name_Column));
            }
        }

        private Visibility _Visi_Building_Column;
        public Visibility Visi_Building_Column
        {
            get => _Visi_Building_Column;
            set
            {
                _Visi_Building_Column = value;
                OnPropertyChanged(nameof(Visi_Building_Column));
            }
        }

        private Visibility _Visi_Floor_Column;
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
        /// Follow the three Y checkboxes, but only at the end of SetAlarmCountInfo. Ticking a box
        /// changes nothing until the next query completes.
        /// </summary>
        private Visibility _Visi_Y_Smoke;
        public Visibility Visi_Y_Smoke
        {
            get => _Visi_Y_Smoke;
            set
            {
                _Visi_Y_Smoke = value;
                OnPropertyChanged(nameof(Visi_Y_Smoke));
            }
        }

        private Visibility _Visi_Y_Temper;
        public Visibility Visi_Y_Temper
        {
            get => _Visi_Y_Temper;
            set
            {
                _Visi_Y_Temper = value;
                OnPropertyChanged(nameof(Visi_Y_Temper));
            }
        }

        private Visibility _Visi_Y_DiffTemper;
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
        /// Grouping options for the table and the chart. The code reads them in the order Sensor,
        /// Site, Building, Floor and acts on the first one that is true, so Sensor wins whenever it
        /// is set. Sensor starts checked.
        /// </summary>
        private bool _isChecked_X_Sensor = true;
        public bool IsChecked_X_Sensor
        {
            get => _isChecked_X_Sensor;
            set
            {
                _isChecked_X_Sensor = value;
                OnPropertyChanged(nameof(IsChecked_X_Sensor));
            }
        }

        private bool _isChecked_X_Site = false;
        public bool IsChecked_X_Site
        {
            get => _isChecked_X_Site;
            set
            {
                _isChecked_X_Site = value;
                OnPropertyChanged(nameof(IsChecked_X_Site));
            }
        }

        private bool _isChecked_X_Building = false;
        public bool IsChecked_X_Building
        {
            get => _isChecked_X_Building;
            set
            {
                _isChecked_X_Building = value;
                OnPropertyChanged(nameof(IsChecked_X_Building));
            }
        }

        private bool _IsChecked_X_Floor = false;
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
        /// Choose which per-kind series are added to the chart. The total series is added
        /// regardless of these flags. They are read only when the chart is rebuilt, by a query or
        /// by a chart sort.
        /// </summary>
        private bool _isChecked_Y_Smoke = true;
        public bool IsChecked_Y_Smoke
        {
            get => _isChecked_Y_Smoke;
            set
            {
                _isChecked_Y_Smoke = value;
                OnPropertyChanged(nameof(IsChecked_Y_Smoke));
            }
        }

        private bool _isChecked_Y_Temper = true;
        public bool IsChecked_Y_Temper
        {
            get => _isChecked_Y_Temper;
            set
            {
                _isChecked_Y_Temper = value;
                OnPropertyChanged(nameof(IsChecked_Y_Temper));
            }
        }

        private bool _isChecked_Y_DiffTemper = true;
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
        /// Replaced as a whole on every query and every sort, never edited item by item. The setter
        /// therefore sees a new instance and the view rebinds. The no field of the items carries
        /// the displayed row number.
        /// </summary>
        private ObservableCollection<AlarmCountInfoObject> _alarmCountInfo = new ObservableCollection<AlarmCountInfoObject>();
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
        /// Filled by GetSiteInfo: all sites for level 1, otherwise a single entry built from the
        /// user's own site.
        /// </summary>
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
        /// After raising the change, the setter runs CmdSiteSearchChanged. That handler is async
        /// void, so the setter returns at its first await, and code that sets this property carries
        /// on before the buildings and the counts have loaded.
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

        private BuildingDataObject _selectedBuildingSearch;
        /// <summary>
        /// Setting a non-null building starts CmdBuildingSearchChanged the same way: floors load
        /// and the counts re-query in the background. Setting it to null runs the handler, which
        /// then does nothing.
        /// </summary>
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
        /// Enables the building picker. It is switched on when a site is chosen and off only by a
        /// level 1 reset.
        /// </summary>
        private bool _enableBuildingSearch;
        public bool EnableBuildingSearch
        {
            get => _enableBuildingSearch;
            set
            {
                _enableBuildingSearch = value;
                OnPropertyChanged(nameof(EnableBuildingSearch));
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

        private FloorDataObject _selectedFloorSearch;
        /// <summary>
        /// A non-null floor re-queries the counts through CmdFloorSearchChanged. Clearing it to
        /// null does not re-query.
        /// </summary>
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

        /// <summary>
        /// Enables the floor picker. It is switched on when a building is chosen and off when the
        /// site handler ends with no building selected, or on a reset at level 2 or lower.
        /// </summary>
        private bool _enableFloorSearch;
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
        /// After each chart rebuild exactly one of the four X sort buttons is Visible, matching the
        /// X option in effect. The three per-kind buttons follow the Y flags.
        /// </summary>
        private Visibility _Visi_ChartOrderBtn_Mac;
        public Visibility Visi_ChartOrderBtn_Mac
        {
            get => _Visi_ChartOrderBtn_Mac;
            set
            {
                _Visi_ChartOrderBtn_Mac = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_Mac));
            }
        }

        private Visibility _Visi_ChartOrderBtn_Site;
        public Visibility Visi_ChartOrderBtn_Site
        {
            get => _Visi_ChartOrderBtn_Site;
            set
            {
                _Visi_ChartOrderBtn_Site = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_Site));
            }
        }

        private Visibility _Visi_ChartOrderBtn_Building;
        public Visibility Visi_ChartOrderBtn_Building
        {
            get => _Visi_ChartOrderBtn_Building;
            set
            {
                _Visi_ChartOrderBtn_Building = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_Building));
            }
        }

        private Visibility _Visi_ChartOrderBtn_Floor;
        public Visibility Visi_ChartOrderBtn_Floor
        {
            get => _Visi_ChartOrderBtn_Floor;
            set
            {
                _Visi_ChartOrderBtn_Floor = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_Floor));
            }
        }

        private Visibility _Visi_ChartOrderBtn_SmokeAlarmCount;
        public Visibility Visi_ChartOrderBtn_SmokeAlarmCount
        {
            get => _Visi_ChartOrderBtn_SmokeAlarmCount;
            set
            {
                _Visi_ChartOrderBtn_SmokeAlarmCount = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_SmokeAlarmCount));
            }
        }

        private Visibility _Visi_ChartOrderBtn_TemperAlarmCount;
        public Visibility Visi_ChartOrderBtn_TemperAlarmCount
        {
            get => _Visi_ChartOrderBtn_TemperAlarmCount;
            set
            {
                _Visi_ChartOrderBtn_TemperAlarmCount = value;
                OnPropertyChanged(nameof(Visi_ChartOrderBtn_TemperAlarmCount));
            }
        }

        private Visibility _Visi_ChartOrderBtn_DiffTemperAlarmCount;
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
        /// The chart's series collection. It is cleared and refilled in place, so the chart
        /// receives Clear and Add notifications rather than a new collection.
        /// </summary>
        private ObservableCollection<ISeries> _hybridFireAlarm_Series = new ObservableCollection<ISeries>();
        public ObservableCollection<ISeries> HybridFireAlarm_Series
        {
            get => _hybridFireAlarm_Series;
            set
            {
                if (_hybridFireAlarm_Series != value)
                {
                    _hybridFireAlarm_Series = value;
                    OnPropertyChanged(nameof(HybridFireAlarm_Series));
                }
            }
        }

        /// <summary>
        /// Holds a single axis. The rebuild code indexes [0] and swaps its Labels collection for
        /// the current category names.
        /// </summary>
        private ObservableCollection<Axis> _hybridFireAlarm_XAxes = new ObservableCollection<Axis>();
        public ObservableCollection<Axis> HybridFireAlarm_XAxes
        {
            get => _hybridFireAlarm_XAxes;
            set
            {
                if (_hybridFireAlarm_XAxes != value)
                {
                    _hybridFireAlarm_XAxes = value;
                    OnPropertyChanged(nameof(HybridFireAlarm_XAxes));
                }
            }
        }

        private ObservableCollection<Axis> _hybridFireAlarm_YAxes = new ObservableCollection<Axis>();
        public ObservableCollection<Axis> HybridFireAlarm_YAxes
        {
            get => _hybridFireAlarm_YAxes;
            set
            {
                if (_hybridFireAlarm_YAxes != value)
                {
                    _hybridFireAlarm_YAxes = value;
                    OnPropertyChanged(nameof(HybridFireAlarm_YAxes));
                }
            }
        }

        /// <summary>
        /// One int per AlarmCountInfo row, in the same order as the table, used as the Values of
        /// the four series. _x_axes_list holds the matching category labels. Both are shared by
        /// SetAlarmCountInfo and CmdChartOrderChanged and rebuilt by either.
        /// </summary>
        List<int> _total_alarm_list = new List<int>();
        List<int> _smoke_list = new List<int>();
        List<int> _temper_list = new List<int>();
        List<int> _diffTemper_list = new List<int>();

        List<string> _x_axes_list = new List<string>();


        /// <summary>
        /// Loaded once per process from Resources/Fonts under the application base directory, and
        /// shared by every paint on the chart.
        /// </summary>
        static readonly SKTypeface _pretendard = SKTypeface.FromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Fonts", "Pretendard-SemiBold.ttf"));


        /// <summary>
        /// The two sort states start on the total-count column of each view: index 6 in the table
        /// numbering and index 5 in the chart numbering. Both start descending, matching the order
        /// SetAlarmCountInfo produces, so the first click on that column flips it to ascending.
        /// </summary>
        int currentSortedIndex_Table = 6;
        int currentSortedIndex_Chart = 5;

        bool isAscending_Table = false;
        bool isAscending_Chart = false;
        /// <summary>
        /// Incremented at the start of each GetAlarmCountInfo call. A finished query compares its
        /// own number with this field to tell whether a newer query has started since.
        /// </summary>
        int alarmQueryVersion = 0;


        /// <summary>
        /// Supplies the site, building, floor and alarm lists used by this page.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();

        /// <summary>
        /// The view that owns the chart. Paints, the legend and the chart width are set on its
        /// controls directly rather than through bindings.
        /// </summary>
        private DataAnalysis_HybridFire_Alarm _dataAnalysis_HybridFire_Alarm;
        private MainWindowViewModel _mainWindowViewModel;
        private DataAnalysisPageViewModel _dataAnalysisPageViewModel;

        public ICommand PageLoadedCommand { get; }
        public ICommand SearchResetCommand { get; }
        public ICommand ChartChangedCommand { get; }
        public ICommand ListOrderChangeCommand { get; }
        public ICommand ChartOrderChangedCommand { get; }


        /// <summary>
        /// Wires the five commands and prepares the chart. No data is loaded here; that waits for
        /// PageLoadedCommand.
        /// </summary>
        public DataAnalysisViewModel_HybridFire_Alarm(DataAnalysisPageViewModel dataAnalysisPageViewModel, MainWindowViewModel mainWindowViewModel, DataAnalysis_HybridFire_Alarm dataAnalysis_HybridFire_Alarm)
        {
            _dataAnalysisPageViewModel = dataAnalysisPageViewModel;
            _mainWindowViewModel = mainWindowViewModel;
            _dataAnalysis_HybridFire_Alarm = dataAnalysis_HybridFire_Alarm;

            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ChartChangedCommand = new RelayCommand(CmdChartChanged);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
            ChartOrderChangedCommand = new RelayCommand<string>(CmdChartOrderChanged);

            // Tooltip and legend text use the shared typeface. The legend is hidden, so the series
            // names appear only in tooltips.
            _dataAnalysis_HybridFire_Alarm.HybridFireAlarm_Chart.TooltipTextPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard };
            _dataAnalysis_HybridFire_Alarm.HybridFireAlarm_Chart.LegendTextPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard };
            _dataAnalysis_HybridFire_Alarm.HybridFireAlarm_Chart.LegendPosition = LegendPosition.Hidden;

            // The X axis starts with an empty label list. Each rebuild replaces that list, and
            // UpdateChartWidth reads its count.
            HybridFireAlarm_XAxes = new ObservableCollection<Axis>
            {
                new Axis {
                    Labels= new ObservableCollection<string>(),
                    TextSize = 14,
                    LabelsPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard } // XAxis
                }
            };

            // Counts are whole numbers, so the Y axis is pinned at 0 and its step is kept at no
            // less than 1. This avoids fractional ticks on small counts.
            HybridFireAlarm_YAxes = new ObservableCollection<Axis>
            {
                new Axis {
                    MinLimit = 0,
                    MinStep = 1,
                }
            };
        }

        /// <summary>
        /// Builds the site list for the logged-in user's level. At levels other than 1 it also
        /// selects the only entry, and through the setter that starts loading buildings and counts.
        /// </summary>
        private async Task GetSiteInfo()
        {
            SiteCategories = new ObservableCollection<SiteDataObject>();

            ///condition level(1 : administrator, 2: manager, 3 : user)
            if (_mainWindowViewModel.user.level == 1)
            {
                // Level 1 gets every site from the database, but none is selected. The list of
                // buildings and the site filter stay empty until the user picks one.
                var siteList = await this.selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(siteList.Select(x => new SiteDataObject(x.id) { name = x.name }));
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                // Level 2 and every other level get one entry built from the user's own site and
                // name. Assigning it to SelectedSiteSearch runs CmdSiteSearchChanged.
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
        /// Loads buildings for the selected site. With no site selected it returns and leaves
        /// BuildingCategories as it was.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSiteSearch != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();

                // Levels 1 and 2 load every building of the selected site and leave the choice to
                // the user.
                if (_mainWindowViewModel.user.level == 1)
                {
                    var buildingList = await this.selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    var buildingList = await this.selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingList.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else
                {
                    // Any other level gets one entry from the user's own building and site,
                    // selected at once. This runs CmdBuildingSearchChanged, which loads floors and
                    // starts its own count query.
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site) { name = _mainWindowViewModel.user.building_name });
                    SelectedBuildingSearch = BuildingCategories[0];
                }
            }
        }

        /// <summary>
        /// Loads floors for the selected building, keyed by the building id and its site id. With
        /// no building selected, FloorCategories is left unchanged.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuildingSearch != null)
            {

                var floorList = await this.selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);

                FloorCategories = new ObservableCollection<FloorDataObject>();
                FloorCategories = new ObservableCollection<FloorDataObject>(floorList.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }

        /// <summary>
        /// Handles a site change, run by the SelectedSiteSearch setter.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            if (SelectedSiteSearch != null)
            {
                // Clears the lower selections first. Their setters run their own handlers, which
                // do nothing for null, so no extra query starts here.
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;

                // Buildings load before the query runs. At the single-building level,
                // GetBuildingInfo also selects a building, which starts a second query. Whichever
                // of the two starts last is the one applied, through the version check in
                // GetAlarmCountInfo.
                await GetBuildingInfo();
                await GetAlarmCountInfo();
            }

            // Runs whether or not a site is set. It disables the floor picker when no building
            // ended up selected, for example after a reset clears the site.
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }

        /// <summary>
        /// Handles a building change. It clears the floor without re-querying, enables the floor
        /// picker, loads floors and then re-queries with the new building as filter.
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
        /// Only a non-null floor re-queries. Clearing the floor keeps the current counts.
        /// </summary>
        private async void CmdFloorSearchChanged()
        {
            if (SelectedFloorSearch != null)
            {
                await GetAlarmCountInfo();
            }
        }

        /// <summary>
        /// Runs when the page loads. It checks the date strings, clears the lower filters, resets
        /// both dates to today, then loads sites. At level 1 it queries directly; at other levels
        /// the query starts from the SelectedSiteSearch setter inside GetSiteInfo.
        /// </summary>
        private async void CmdPageLoaded()
        {


            // A date that does not parse becomes an empty string, which the next check reports in
            // an error dialog before returning.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow msg = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                msg.ShowDialog();

                return;
            }

            // Clearing the selections here runs their setters, but their handlers do nothing for
            // null.
            SelectedBuildingSearch = null;
            SelectedFloorSearch = null;

            // Both dates are set back to today after the check, so a page load always queries a
            // single day.
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");

            // Level 1 has no site selected after GetSiteInfo, so its first query runs with no site
            // filter. Other levels skip this call because selecting their site already started a
            // query.
            if (_mainWindowViewModel.user.level == 1)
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
        /// Clears only the filters the user's level lets them change, then restores the checkbox
        /// and date defaults. No query runs here, and the table and chart keep their data until the
        /// next search.
        /// </summary>
        private void CmdSearchReset()
        {
            // The tests cascade. Level 3 clears only the floor, level 2 clears floor and building,
            // level 1 clears all three. The order, floor then building then site, means each clear
            // happens after the levels below it are already empty.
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

            // Sets Sensor and all three Y options back to true. The other X options are not
            // changed here, but Sensor takes precedence whenever it is true.
            IsChecked_X_Sensor = true;
            IsChecked_Y_Smoke = true;
            IsChecked_Y_Temper = true;
            IsChecked_Y_DiffTemper = true;

            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Search command. It rejects empty or unparsable dates and a start after the end, then
        /// normalizes both strings and runs the query.
        /// </summary>
        private async void CmdChartChanged()
        {
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate)
                || !DateTime.TryParse(StartDate, out DateTime startDate) || !DateTime.TryParse(EndDate, out DateTime endDate))
            {
                MessageBoxWindow msg = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                msg.ShowDialog();

                return;
            }

            // When the start is later than the end, the user sees an error and both dates go back
            // to today without querying. For example, start on the 10th and end on the 5th of the
            // same month stops here.
            if (startDate > endDate)
            {
                MessageBoxWindow msg = new MessageBoxWindow("에러", "시작일이 종료일보다 이후입니다.", "");
                msg.ShowDialog();

                EndDate = DateTime.Now.ToString("yyyy-MM-dd");
                StartDate = DateTime.Now.ToString("yyyy-MM-dd");
                return;
            }

            // Rewrites both strings into yyyy-MM-dd, so a parsable entry with a one-digit month or
            // day reaches the query zero-padded.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            await GetAlarmCountInfo();
        }

        /// <summary>
        /// Sorts the table by the column number passed as a string from the view. Clicking the same
        /// column again flips the direction; a new column starts ascending.
        /// </summary>
        private void CmdListOrderChange(string parameter)
        {
            // Convert.ToInt32 returns 0 for a null string, which falls to the default case. Text
            // that is not a number throws a FormatException.
            int param = Convert.ToInt32(parameter);

            // The column number and direction are stored before the switch, so even an unknown
            // number becomes the current column with ascending order.
            if (currentSortedIndex_Table == param)
            {
                isAscending_Table = !isAscending_Table;
            }
            else
            {
                isAscending_Table = true;
                currentSortedIndex_Table = param;
            }

            // Table numbering: 1 mac, 2 device name, 3 site, 4 building, 5 floor, 6 total, 7
            // smoke, 8 temper, 9 diffTemper. For example, from the initial state, a click on 6
            // gives ascending totals, and a click on 2 then gives ascending names.
            switch (param)
            {
                case 1:
                    var sorted_mac = isAscending_Table ? AlarmCountInfo.OrderBy(x => x.dev_mac) : AlarmCountInfo.OrderByDescending(x => x.dev_mac);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_mac);
                    break;
                case 2:
                    var sorted_devName = isAscending_Table ? AlarmCountInfo.OrderBy(x => x.dev_name) : AlarmCountInfo.OrderByDescending(x => x.dev_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_devName);
                    break;
                case 3:
                    var sorted_site = isAscending_Table ? AlarmCountInfo.OrderBy(x => x.site_name) : AlarmCountInfo.OrderByDescending(x => x.site_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_site);
                    break;
                case 4:
                    var sorted_building = isAscending_Table ? AlarmCountInfo.OrderBy(x => x.building_name) : AlarmCountInfo.OrderByDescending(x => x.building_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_building);
                    break;
                case 5:
                    var sorted_floor = isAscending_Table ? AlarmCountInfo.OrderBy(x => x.floor_name) : AlarmCountInfo.OrderByDescending(x => x.floor_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_floor);
                    break;
                case 6:
                    var sorted_totalAlarm = isAscending_Table ? AlarmCountInfo.OrderBy(x => x.total_alarm_count) : AlarmCountInfo.OrderByDescending(x => x.total_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_totalAlarm);
                    break;
                case 7:
                    var sorted_smokeAlarm = isAscending_Table ? AlarmCountInfo.OrderBy(x => x.smoke_alarm_count) : AlarmCountInfo.OrderByDescending(x => x.smoke_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_smokeAlarm);
                    break;
                case 8:
                    var sorted_temperAlarm = isAscending_Table ? AlarmCountInfo.OrderBy(x => x.temper_alarm_count) : AlarmCountInfo.OrderByDescending(x => x.temper_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_temperAlarm);
                    break;
                case 9:
                    var sorted_diffTemperAlarm = isAscending_Table ? AlarmCountInfo.OrderBy(x => x.diffTemper_alarm_count) : AlarmCountInfo.OrderByDescending(x => x.diffTemper_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_diffTemperAlarm);
                    break;
                default:
                    // An unknown column returns before renumbering, so the table is left as it
                    // was.
                    return;
            }

            // Row numbers follow the new order, starting at 1.
            for (int i = 0; i < AlarmCountInfo.Count; i++)
            {
                AlarmCountInfo[i].no = i + 1;
            }
        }

        /// <summary>
        /// Sorts for the chart with a numbering that has no device-name column. Because it replaces
        /// the same AlarmCountInfo the table shows, the table takes the chart's order too. The
        /// series are then rebuilt the same way as in SetAlarmCountInfo.
        /// </summary>
        private void CmdChartOrderChanged(string parameter)
        {
            int param = Convert.ToInt32(parameter);

            if (currentSortedIndex_Chart == param)
            {
                isAscending_Chart = !isAscending_Chart;
            }
            else
            {
                // Unlike the table sort, a new chart column starts descending, so its largest
                // values come first.
                isAscending_Chart = false;
                currentSortedIndex_Chart = param;
            }

            // Chart numbering: 1 mac, 2 site, 3 building, 4 floor, 5 total, 6 smoke, 7 temper, 8
            // diffTemper. An unknown number returns without touching the chart.
            switch (param)
            {
                case 1:
                    var sorted_mac = isAscending_Chart ? AlarmCountInfo.OrderBy(x => x.dev_mac) : AlarmCountInfo.OrderByDescending(x => x.dev_mac);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_mac);
                    break;
                case 2:
                    var sorted_site = isAscending_Chart ? AlarmCountInfo.OrderBy(x => x.site_name) : AlarmCountInfo.OrderByDescending(x => x.site_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_site);
                    break;
                case 3:
                    var sorted_building = isAscending_Chart ? AlarmCountInfo.OrderBy(x => x.building_name) : AlarmCountInfo.OrderByDescending(x => x.building_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_building);
                    break;
                case 4:
                    var sorted_floor = isAscending_Chart ? AlarmCountInfo.OrderBy(x => x.floor_name) : AlarmCountInfo.OrderByDescending(x => x.floor_name);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_floor);
                    break;
                case 5:
                    var sorted_totalAlarm = isAscending_Chart ? AlarmCountInfo.OrderBy(x => x.total_alarm_count) : AlarmCountInfo.OrderByDescending(x => x.total_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_totalAlarm);
                    break;
                case 6:
                    var sorted_smokeAlarm = isAscending_Chart ? AlarmCountInfo.OrderBy(x => x.smoke_alarm_count) : AlarmCountInfo.OrderByDescending(x => x.smoke_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_smokeAlarm);
                    break;
                case 7:
                    var sorted_temperAlarm = isAscending_Chart ? AlarmCountInfo.OrderBy(x => x.temper_alarm_count) : AlarmCountInfo.OrderByDescending(x => x.temper_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_temperAlarm);
                    break;
                case 8:
                    var sorted_diffTemperAlarm = isAscending_Chart ? AlarmCountInfo.OrderBy(x => x.diffTemper_alarm_count) : AlarmCountInfo.OrderByDescending(x => x.diffTemper_alarm_count);
                    AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(sorted_diffTemperAlarm);
                    break;
                default:
                    return;
            }

            // Old series are removed before the value lists are emptied and refilled in the new
            // order. New series are then built over the refilled lists.
            HybridFireAlarm_Series.Clear();

            _total_alarm_list.Clear();
            _smoke_list.Clear();
            _temper_list.Clear();
            _diffTemper_list.Clear();

            if (AlarmCountInfo.Count > 0)
            {
                for (int i = 0; i < AlarmCountInfo.Count; i++)
                {
                    _total_alarm_list.Add(AlarmCountInfo[i].total_alarm_count);
                    _smoke_list.Add(AlarmCountInfo[i].smoke_alarm_count);
                    _temper_list.Add(AlarmCountInfo[i].temper_alarm_count);
                    _diffTemper_list.Add(AlarmCountInfo[i].diffTemper_alarm_count);
                }
            }
            else
            {
                // With no rows, each list becomes a single 0. The chart then draws one zero-height
                // point whose label the formatter leaves blank, while the X labels stay empty.
                _total_alarm_list = new List<int> { 0 };
                _smoke_list = new List<int> { 0 };
                _temper_list = new List<int> { 0 };
                _diffTemper_list = new List<int> { 0 };
            }
            _x_axes_list.Clear();

            // The X option in effect picks both the visible sort button and the text used as each
            // column's label.
            if (IsChecked_X_Sensor == true)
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
            else if (IsChecked_X_Site == true)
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
            else if (IsChecked_X_Building == true)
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
            else if (IsChecked_X_Floor == true)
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

            // A new Labels collection replaces the old one, so the axis picks up the reordered
            // names.
            HybridFireAlarm_XAxes[0].Labels = new ObservableCollection<string>(_x_axes_list);

            // The total series is always drawn in its own stack group beside the per-kind stack.
            // Zero values get no data label.
            var latest_total_alarm = new StackedColumnSeries<int>
            {
                Values = _total_alarm_list,
                Name = "종합",
                Fill = new SolidColorPaint(new SKColor(255, 230, 230)),  // red
                DataLabelsPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard },
                DataLabelsPosition = DataLabelsPosition.Bottom,
                DataLabelsFormatter = point =>
                point.Coordinate.PrimaryValue == 0 ? string.Empty : $"{point.Coordinate.PrimaryValue}",
                StackGroup = 1
            };
            HybridFireAlarm_Series.Add(latest_total_alarm);

            // Each ticked Y kind adds a series in stack group 2, and its sort button is shown or
            // hidden to match.
            if (IsChecked_Y_Smoke == true)
            {
                Visi_ChartOrderBtn_SmokeAlarmCount = Visibility.Visible;
                var latest_smoke_alarm = new StackedColumnSeries<int>
                {
                    Values = _smoke_list,
                    Name = "연기",
                    Fill = new SolidColorPaint(new SKColor(66, 165, 244)),   // 연기 blue
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Bottom,
                    DataLabelsFormatter = point =>
                    point.Coordinate.PrimaryValue == 0 ? string.Empty : $"{point.Coordinate.PrimaryValue}",
                    StackGroup = 2
                };
                HybridFireAlarm_Series.Add(latest_smoke_alarm);
            }
            else
            {
                Visi_ChartOrderBtn_SmokeAlarmCount = Visibility.Collapsed;
            }

            if (IsChecked_Y_Temper == true)
            {
                Visi_ChartOrderBtn_TemperAlarmCount = Visibility.Visible;
                var latest_temper_alarm = new StackedColumnSeries<int>
                {
                    Values = _temper_list,
                    Name = "정온식 온도",
                    Fill = new SolidColorPaint(new SKColor(254, 192, 7)),    // 정온식 amber
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Bottom,
                    DataLabelsFormatter = point =>
                    point.Coordinate.PrimaryValue == 0 ? string.Empty : $"{point.Coordinate.PrimaryValue}",
                    StackGroup = 2
                };
                HybridFireAlarm_Series.Add(latest_temper_alarm);
            }
            else
            {
                Visi_ChartOrderBtn_TemperAlarmCount = Visibility.Collapsed;
            }

            if (IsChecked_Y_DiffTemper == true)
            {
                Visi_ChartOrderBtn_DiffTemperAlarmCount = Visibility.Visible;
                var latest_diffTemper_alarm = new StackedColumnSeries<int>
                {
                    Values = _diffTemper_list,
                    Name = "차동식 온도",
                    Fill = new SolidColorPaint(new SKColor(169, 33, 207)),   // 차동식 purple
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Bottom,
                    DataLabelsFormatter = point =>
                    point.Coordinate.PrimaryValue == 0 ? string.Empty : $"{point.Coordinate.PrimaryValue}",
                    StackGroup = 2
                };
                HybridFireAlarm_Series.Add(latest_diffTemper_alarm);
            }
            else
            {
                Visi_ChartOrderBtn_DiffTemperAlarmCount = Visibility.Collapsed;
            }

            // Resizes the chart to the new label count.
            UpdateChartWidth();
        }

        /// <summary>
        /// Runs one count query with the current filters, user and date strings, and applies the
        /// result only if no newer query started meanwhile.
        /// </summary>
        private async Task GetAlarmCountInfo()
        {
            List<AlarmJoinDataObject> alarmJoinDataList = new List<AlarmJoinDataObject>();
            // Taking the version before the await matters. If query A takes version 1 and query B
            // takes version 2 while A is still pending, then A finds the counter at 2 when it
            // returns and drops its rows.
            int queryVersion = ++alarmQueryVersion;

            alarmJoinDataList = await selectQuery_Postgre.GetAlarmCountInfo(2, SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, _mainWindowViewModel.user, StartDate, EndDate);

            // Only the most recently started query sets the results; older ones are dropped.
            if (queryVersion != alarmQueryVersion)
            {
                return;
            }
            SetAlarmCountInfo(alarmJoinDataList);
        }

        /// <summary>
        /// Turns the joined alarm rows into table rows grouped by the X option, sorted by total
        /// count descending, then rebuilds the chart, sets the visibilities and numbers the rows.
        /// If no X option is checked, AlarmCountInfo keeps its previous contents.
        /// </summary>
        private void SetAlarmCountInfo(List<AlarmJoinDataObject> alarmJoinDataList)
        {

            if (IsChecked_X_Sensor == true)
            {
                // Sensor mode groups on mac, name, type, site, building and floor together. The
                // total is the number of rows in the group, and each kind counts the rows whose
                // flag is set. A group of 5 rows, 3 with the smoke flag and 2 with the temper
                // flag, gives total 5, smoke 3, temper 2, diffTemper 0.
                AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(
                    alarmJoinDataList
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
                            smoke_alarm_count = g.Count(x => x.CodeSmokeBitFlag),
                            temper_alarm_count = g.Count(x => x.CodeTemperBitFlag),
                            diffTemper_alarm_count = g.Count(x => x.CodeDiffTemperBitFlag)
                        })
                        .OrderByDescending(x => x.total_alarm_count)
                );
            }
            else if (IsChecked_X_Site == true)
            {
                // Site mode merges all devices of a site into one row, and only site_name and the
                // counts are filled in. Null names become empty strings here and in the other
                // modes.
                AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(
                    alarmJoinDataList
                        .GroupBy(x => new { x.site_name })
                        .Select(g => new AlarmCountInfoObject
                        {
                            site_name = g.Key.site_name ?? "",
                            total_alarm_count = g.Count(),
                            smoke_alarm_count = g.Count(x => x.CodeSmokeBitFlag),
                            temper_alarm_count = g.Count(x => x.CodeTemperBitFlag),
                            diffTemper_alarm_count = g.Count(x => x.CodeDiffTemperBitFlag)
                        })
                        .OrderByDescending(x => x.total_alarm_count)
                );

            }
            else if (IsChecked_X_Building == true)
            {
                // Grouping by site and building keeps buildings with the same name in different
                // sites apart.
                AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(
                    alarmJoinDataList
                        .GroupBy(x => new { x.site_name, x.building_name })
                        .Select(g => new AlarmCountInfoObject
                        {
                            site_name = g.Key.site_name ?? "",
                            building_name = g.Key.building_name ?? "",
                            total_alarm_count = g.Count(),
                            smoke_alarm_count = g.Count(x => x.CodeSmokeBitFlag),
                            temper_alarm_count = g.Count(x => x.CodeTemperBitFlag),
                            diffTemper_alarm_count = g.Count(x => x.CodeDiffTemperBitFlag)
                        })
                        .OrderByDescending(x => x.total_alarm_count)
                );
            }
            else if (IsChecked_X_Floor == true)
            {
                // Floor mode groups on site, building and floor, so each floor becomes its own row
                // and column.
                AlarmCountInfo = new ObservableCollection<AlarmCountInfoObject>(
                    alarmJoinDataList
                        .GroupBy(x => new { x.site_name, x.building_name, x.floor_name })
                        .Select(g => new AlarmCountInfoObject
                        {
                            site_name = g.Key.site_name ?? "",
                            building_name = g.Key.building_name ?? "",
                            floor_name = g.Key.floor_name ?? "",
                            total_alarm_count = g.Count(),
                            smoke_alarm_count = g.Count(x => x.CodeSmokeBitFlag),
                            temper_alarm_count = g.Count(x => x.CodeTemperBitFlag),
                            diffTemper_alarm_count = g.Count(x => x.CodeDiffTemperBitFlag)
                        })
                        .OrderByDescending(x => x.total_alarm_count)
                );
            }

            // The chart is rebuilt the same way as in CmdChartOrderChanged, but from the freshly
            // grouped rows.
            HybridFireAlarm_Series.Clear();

            _total_alarm_list.Clear();
            _smoke_list.Clear();
            _temper_list.Clear();
            _diffTemper_list.Clear();

            if (AlarmCountInfo.Count > 0)
            {
                for (int i = 0; i < AlarmCountInfo.Count; i++)
                {
                    _total_alarm_list.Add(AlarmCountInfo[i].total_alarm_count);
                    _smoke_list.Add(AlarmCountInfo[i].smoke_alarm_count);
                    _temper_list.Add(AlarmCountInfo[i].temper_alarm_count);
                    _diffTemper_list.Add(AlarmCountInfo[i].diffTemper_alarm_count);
                }
            }
            else
            {
                // With no rows, each value list is replaced by a new list holding a single 0. The
                // series built below take these new instances as their Values.
                _total_alarm_list = new List<int> { 0 };
                _smoke_list = new List<int> { 0 };
                _temper_list = new List<int> { 0 };
                _diffTemper_list = new List<int> { 0 };
            }
            _x_axes_list.Clear();
            // One label per row, taken from the field that matches the X option, in the same order
            // as the value lists.
            if (IsChecked_X_Sensor == true)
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
            else if (IsChecked_X_Site == true)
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
            else if (IsChecked_X_Building == true)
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
            else if (IsChecked_X_Floor == true)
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

            HybridFireAlarm_XAxes[0].Labels = new ObservableCollection<string>(_x_axes_list);

            // Kinds are counted separately per row. A row with no flag set counts only in the
            // total, and a row with two flags counts in both kinds, so the group 2 stack can be
            // lower or higher than the total column.
            var latest_total_alarm = new StackedColumnSeries<int>
            {
                Values = _total_alarm_list,
                Name = "종합",
                Fill = new SolidColorPaint(new SKColor(255, 230, 230)),  // red
                DataLabelsPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard },
                DataLabelsPosition = DataLabelsPosition.Bottom,
                DataLabelsFormatter = point =>
                point.Coordinate.PrimaryValue == 0 ? string.Empty : $"{point.Coordinate.PrimaryValue}",
                StackGroup = 1
            };
            HybridFireAlarm_Series.Add(latest_total_alarm);

            if (IsChecked_Y_Smoke == true)
            {
                Visi_ChartOrderBtn_SmokeAlarmCount = Visibility.Visible;
                var latest_smoke_alarm = new StackedColumnSeries<int>
                {
                    Values = _smoke_list,
                    Name = "연기",
                    Fill = new SolidColorPaint(new SKColor(66, 165, 244)),   // 연기 blue
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Bottom,
                    DataLabelsFormatter = point =>
                    point.Coordinate.PrimaryValue == 0 ? string.Empty : $"{point.Coordinate.PrimaryValue}",
                    StackGroup = 2
                };
                HybridFireAlarm_Series.Add(latest_smoke_alarm);
            }
            else
            {
                Visi_ChartOrderBtn_SmokeAlarmCount = Visibility.Collapsed;
            }

            if (IsChecked_Y_Temper == true)
            {
                Visi_ChartOrderBtn_TemperAlarmCount = Visibility.Visible;
                var latest_temper_alarm = new StackedColumnSeries<int>
                {
                    Values = _temper_list,
                    Name = "정온식 온도",
                    Fill = new SolidColorPaint(new SKColor(254, 192, 7)),    // 정온식 amber
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Bottom,
                    DataLabelsFormatter = point =>
                    point.Coordinate.PrimaryValue == 0 ? string.Empty : $"{point.Coordinate.PrimaryValue}",
                    StackGroup = 2
                };
                HybridFireAlarm_Series.Add(latest_temper_alarm);
            }
            else
            {
                Visi_ChartOrderBtn_TemperAlarmCount = Visibility.Collapsed;
            }

            if (IsChecked_Y_DiffTemper == true)
            {
                Visi_ChartOrderBtn_DiffTemperAlarmCount = Visibility.Visible;
                var latest_diffTemper_alarm = new StackedColumnSeries<int>
                {
                    Values = _diffTemper_list,
                    Name = "차동식 온도",
                    Fill = new SolidColorPaint(new SKColor(169, 33, 207)),   // 차동식 purple
                    DataLabelsPaint = new SolidColorPaint(SKColors.White) { SKTypeface = _pretendard },
                    DataLabelsPosition = DataLabelsPosition.Bottom,
                    DataLabelsFormatter = point =>
                    point.Coordinate.PrimaryValue == 0 ? string.Empty : $"{point.Coordinate.PrimaryValue}",
                    StackGroup = 2
                };
                HybridFireAlarm_Series.Add(latest_diffTemper_alarm);
            }
            else
            {
                Visi_ChartOrderBtn_DiffTemperAlarmCount = Visibility.Collapsed;
            }

            UpdateChartWidth();


            // Set after the chart is rebuilt, so these visibilities reflect the Y options as they
            // were when this result arrived.
            if (IsChecked_Y_Smoke == true)
            {
                Visi_Y_Smoke = Visibility.Visible;
            }
            else
            {
                Visi_Y_Smoke = Visibility.Collapsed;
            }

            if (IsChecked_Y_Temper == true)
            {
                Visi_Y_Temper = Visibility.Visible;
            }
            else
            {
                Visi_Y_Temper = Visibility.Collapsed;

            }

            if (IsChecked_Y_DiffTemper == true)
            {
                Visi_Y_DiffTemper = Visibility.Visible;
            }
            else
            {
                Visi_Y_DiffTemper = Visibility.Collapsed;

            }

            // Sensor shows all four columns. Site hides all four, Building shows only the building
            // column, and Floor shows the building and floor columns.
            if (IsChecked_X_Sensor == true)
            {
                Visi_Mac_Column = Visibility.Visible;
                Visi_Name_Column = Visibility.Visible;
                Visi_Building_Column = Visibility.Visible;
                Visi_Floor_Column = Visibility.Visible;

            }
            else if (IsChecked_X_Site == true)
            {
                Visi_Mac_Column = Visibility.Collapsed;
                Visi_Name_Column = Visibility.Collapsed;
                Visi_Building_Column = Visibility.Collapsed;
                Visi_Floor_Column = Visibility.Collapsed;
            }
            else if (IsChecked_X_Building == true)
            {
                Visi_Mac_Column = Visibility.Collapsed;
                Visi_Name_Column = Visibility.Collapsed;
                Visi_Building_Column = Visibility.Visible;
                Visi_Floor_Column = Visibility.Collapsed;
            }
            else if (IsChecked_X_Floor == true)
            {
                Visi_Mac_Column = Visibility.Collapsed;
                Visi_Name_Column = Visibility.Collapsed;
                Visi_Building_Column = Visibility.Visible;
                Visi_Floor_Column = Visibility.Visible;
            }

            // Rows are numbered from 1 in the descending-total order set above.
            for (int i = 0; i < AlarmCountInfo.Count; i++)
            {
                AlarmCountInfo[i].no = i + 1;
            }
        }

        /// <summary>
        /// Sets the chart's pixel width from the number of X labels so that each column gets room.
        /// </summary>
        private void UpdateChartWidth()
        {

            int labelCount = HybridFireAlarm_XAxes.FirstOrDefault()?.Labels?.Count ?? 0;
            int minWidthPerItem = 200;
            // Despite its name, this value is the total width: 200 per label, with at least 6
            // labels counted. 3 labels give 6 × 200 = 1200, and 10 labels give 2000. With no
            // labels the width is 1200.
            int minWidthPerLabel = Math.Max(labelCount, 6) * minWidthPerItem;

            _dataAnalysis_HybridFire_Alarm.Chart_HybridFire_Alarm.Width = minWidthPerLabel;
        }

        /// <summary>
        /// Parses with DateTime.TryParse under the current culture and returns the date as
        /// yyyy-MM-dd, or an empty string when it does not parse. Any time part is dropped.
        /// </summary>
        private string IsValidDateFormatRetStr(string input)
        {
            if (DateTime.TryParse(input, out DateTime parsedDate))
            {
                return parsedDate.ToString("yyyy-MM-dd");
            }
            else
            {
                return "";
            }
        }
    }
}
