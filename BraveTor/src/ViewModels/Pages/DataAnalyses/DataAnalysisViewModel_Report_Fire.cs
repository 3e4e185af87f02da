/*
 * Drives the fire report page through a chain of selections. Page load fills the site list, and
 * each Selected*Search setter that sees a new value calls its handler. For a non-null site or
 * building, that handler clears the selections below, loads the next list and reruns the alarm
 * query; a non-null floor only reruns the query. Every query path ends in GetAlarmReport, which
 * stamps the call with _alarmQueryVersion so that only the latest result reaches SetAlarmReport.
 * SetAlarmReport tallies one 7-by-24 weekday-hour grid and derives the heat map, hourly and daily
 * columns from it, while the type columns count code bit flags.
 */
#region
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView;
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
using System.Windows.Input;
#endregion
namespace BraveTor.ViewModels.Pages.DataAnalyses
{
    /// <summary>
    /// This is the view model for the fire alarm report page. It loads site, building and floor
    /// choices by user level, queries the fire alarms of both detector families for a date range,
    /// and counts them four ways: a weekday-by-hour heat map, by alarm type, by hour and by
    /// weekday.
    /// </summary>
    internal class DataAnalysisViewModel_Report_Fire : NotifyPropertyChanged
    {
        #region 맴버 변수 선언부
        /// <summary>
        /// Held as yyyy-MM-dd text. The setter skips equal strings, so writing the same date again
        /// raises no change; CmdChartChanged parses and normalizes it before a query.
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
        /// Same rules as StartDate; GetAlarmReport passes both texts to the query as they stand.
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
        /// GetSiteInfo swaps in a new collection rather than clearing this one, and the setter
        /// raises the change so bindings pick up the new instance.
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
        /// Setting a different site, including from code in GetSiteInfo, calls CmdSiteSearchChanged
        /// at once. Setting null skips the reload and, with no building chosen, turns the floor box
        /// off.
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
                    // Runs as async void, so the setter returns before the building list and the
                    // query finish.
                    CmdSiteSearchChanged();
                }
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
        /// <summary>
        /// Clearing it to null, as CmdSiteSearchChanged and CmdPageLoaded do, runs
        /// CmdBuildingSearchChanged with no effect; a new building reloads the floors and reruns
        /// the query.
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
        public bool EnableBuildingSearch
        {
            get => _enableBuildingSearch;
            set
            {
                _enableBuildingSearch = value;
                OnPropertyChanged(nameof(EnableBuildingSearch));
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
        /// <summary>
        /// A null floor runs no query; a chosen floor is passed to GetAlarmCountInfo with the site
        /// and building.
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
        /// Set true once a building is chosen, and false by CmdSiteSearchChanged when no building
        /// remains selected.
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

        // The chart collections are created once; each query refills them.
        public ObservableCollection<ISeries> FireAlarm_HeatMap_Series { get; } = new ObservableCollection<ISeries>();
        /// <summary>
        /// Set only in the constructor because their labels are fixed; the heat map has hours
        /// across and weekdays down.
        /// </summary>
        public ObservableCollection<Axis> FireAlarm_HeatMap_XAxes { get; }
        public ObservableCollection<Axis> FireAlarm_HeatMap_YAxes { get; }
        public ObservableCollection<ISeries> FireAlarm_StatusByType_Series { get; } = new ObservableCollection<ISeries>();
        /// <summary>
        /// The four labels line up by index with the counts SetAlarmReport passes
        /// (CodeFlameBitFlag, CodeSmokeBitFlag, CodeTemperBitFlag, CodeDiffTemperBitFlag), so both
        /// lists must change together.
        /// </summary>
        public ObservableCollection<Axis> FireAlarm_StatusByType_XAxes { get; }
        public ObservableCollection<Axis> FireAlarm_StatusByType_YAxes { get; }
        public ObservableCollection<ISeries> FireAlarm_StatusByTime_Series { get; } = new ObservableCollection<ISeries>();
        public ObservableCollection<Axis> FireAlarm_StatusByTime_XAxes { get; }
        public ObservableCollection<Axis> FireAlarm_StatusByTime_YAxes { get; }
        public ObservableCollection<ISeries> FireAlarm_StatusByDay_Series { get; } = new ObservableCollection<ISeries>();
        public ObservableCollection<Axis> FireAlarm_StatusByDay_XAxes { get; }
        public ObservableCollection<Axis> FireAlarm_StatusByDay_YAxes { get; }
        #endregion

        #region 커맨드 선언부
        /// <summary>
        /// Runs CmdPageLoaded, which resets building, floor and both dates to today each time it
        /// fires.
        /// </summary>
        public ICommand PageLoadedCommand { get; }
        /// <summary>
        /// Runs CmdChartChanged, which checks the dates before any query runs.
        /// </summary>
        public ICommand ChartChangedCommand { get; }
        #endregion

        #region 내부 변수
        /// <summary>
        /// Both dates start as today's date in yyyy-MM-dd form.
        /// </summary>
        private string? _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        private string? _EndDate = DateTime.Now.ToString("yyyy-MM-dd");
        private ObservableCollection<SiteDataObject> _siteCategories = new ObservableCollection<SiteDataObject>();
        private SiteDataObject? _selectedSiteSearch;
        private ObservableCollection<BuildingDataObject> _buildingCategories = new ObservableCollection<BuildingDataObject>();
        private BuildingDataObject? _selectedBuildingSearch;
        private bool _enableBuildingSearch;
        private ObservableCollection<FloorDataObject> _floorCategories = new ObservableCollection<FloorDataObject>();
        private FloorDataObject? _selectedFloorSearch;
        private bool _enableFloorSearch;
        /// <summary>
        /// Counts the queries started. A query whose stamp no longer matches when its rows arrive
        /// is dropped. Example: queries 1 and 2 start and query 1 returns last; since 1 != 2, its
        /// rows are ignored.
        /// </summary>
        private int _alarmQueryVersion;

        /// <summary>
        /// Loaded once for all instances from the app folder, and shared by the label axes and
        /// chart tooltips.
        /// </summary>
        private static readonly SKTypeface _pretendard = SKTypeface.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Fonts", "Pretendard-SemiBold.ttf"));
        // DayOfWeek order: Sunday is 0.
        private static readonly string[] _dayLabels = { "일", "월", "화", "수", "목", "금", "토" };
        /// <summary>
        /// Index h holds the label for hour h, 0 to 23, matching the heat map x values and the
        /// second index of dayHour.
        /// </summary>
        private static readonly string[] _hourLabels = Enumerable.Range(0, 24).Select(h => h + "시").ToArray();

        private DataAnalysis_Report_Fire _dataAnalysis_Report_Fire;
        private MainWindowViewModel _mainWindowViewModel;
        private DataAnalysisPageViewModel _dataAnalysisPageViewModel;
        /// <summary>
        /// One query object serves every list load and report call of this view model.
        /// </summary>
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        #endregion

        #region 생성자
        /// <summary>
        /// The view's four charts must already exist, since their tooltip paints are set here; the
        /// axes are also built here, once, because their labels never change.
        /// </summary>
        public DataAnalysisViewModel_Report_Fire(DataAnalysis_Report_Fire dataAnalysis_Report_Fire, MainWindowViewModel mainWindowViewModel, DataAnalysisPageViewModel dataAnalysisPageViewModel)
        {
            _dataAnalysis_Report_Fire = dataAnalysis_Report_Fire;
            _mainWindowViewModel = mainWindowViewModel;
            _dataAnalysisPageViewModel = dataAnalysisPageViewModel;

            // 커맨드
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            ChartChangedCommand = new RelayCommand(CmdChartChanged);

            // 초기 차트 설정
            _dataAnalysis_Report_Fire.FireAlarm_HeatMap_Chart.TooltipTextPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard };
            _dataAnalysis_Report_Fire.FireAlarm_StatusByType_Chart.TooltipTextPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard };
            _dataAnalysis_Report_Fire.FireAlarm_StatusByTime_Chart.TooltipTextPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard };
            _dataAnalysis_Report_Fire.FireAlarm_StatusByDay_Chart.TooltipTextPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard };

            // Hours run along x and weekdays along y, matching WeightedPoint(hour, day, count) in
            // SetAlarmReport.
            FireAlarm_HeatMap_XAxes = new ObservableCollection<Axis> { LabelAxis(_hourLabels) };
            FireAlarm_HeatMap_YAxes = new ObservableCollection<Axis> { LabelAxis(_dayLabels) };
            FireAlarm_StatusByType_XAxes = new ObservableCollection<Axis> { LabelAxis(new[] { "불꽃", "연기", "정온식 온도", "차동식 온도" }) };
            FireAlarm_StatusByType_YAxes = new ObservableCollection<Axis> { CountAxis() };
            FireAlarm_StatusByTime_XAxes = new ObservableCollection<Axis> { LabelAxis(_hourLabels) };
            FireAlarm_StatusByTime_YAxes = new ObservableCollection<Axis> { CountAxis() };
            FireAlarm_StatusByDay_XAxes = new ObservableCollection<Axis> { LabelAxis(_dayLabels) };
            FireAlarm_StatusByDay_YAxes = new ObservableCollection<Axis> { CountAxis() };
        }
        #endregion

        #region 비동기
        /// <summary>
        /// Level 1 gets every site from the database and selects none. Any other level gets only
        /// its own site, which is selected at once and so runs CmdSiteSearchChanged. Each listed
        /// site is copied to an object holding only its id and name.
        /// </summary>
        private async Task GetSiteInfo()
        {
            SiteCategories = new ObservableCollection<SiteDataObject>();
            if (_mainWindowViewModel.user!.level == 1)
            {
                List<SiteDataObject> siteObject = await selectQuery_Postgre.GetSiteDataListAsync();
                SiteCategories = new ObservableCollection<SiteDataObject>(siteObject.Select(x => new SiteDataObject(x.id) { name = x.name }));
            }
            else
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user!.site) { name = _mainWindowViewModel.user!.site_name });
                SelectedSiteSearch = SiteCategories[0];
            }
        }
        /// <summary>
        /// Levels 1 and 2 load all buildings of the chosen site. Level 3 gets only its own
        /// building, selected at once, which loads the floors and starts a query. Without a site,
        /// the list is left as it was.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSiteSearch != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();
                if (_mainWindowViewModel.user!.level <= 2)
                {
                    List<BuildingDataObject> buildingObject = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);
                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingObject.Select(x => new BuildingDataObject(x.id, x.site_id) { name = x.name }));
                }
                else
                {
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user!.building, _mainWindowViewModel.user!.site) { name = _mainWindowViewModel.user.building_name });
                    SelectedBuildingSearch = BuildingCategories[0];
                }
            }
        }
        /// <summary>
        /// Loads floors by both building and site id; without a building, the old floor list stays.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                List<FloorDataObject> floorObject = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>(floorObject.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id) { name = x.name, no = x.no }));
            }
        }
        /// <summary>
        /// Clears building and floor first, so the query below covers the whole site. Clearing them
        /// runs their handlers, which do nothing for null.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            if (SelectedSiteSearch != null)
            {
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;
                EnableBuildingSearch = true;
                await GetBuildingInfo();
                // At level 3 the building handler also starts a query, and whichever starts last
                // wins through the version check.
                await GetAlarmReport();
            }
            // Also reached when the site is set to null; with no building left, the floor box is
            // turned off.
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }
        private async void CmdBuildingSearchChanged()
        {
            if (SelectedBuildingSearch != null)
            {
                SelectedFloorSearch = null;
                EnableFloorSearch = true;
                await GetFloorInfo();
                await GetAlarmReport();
            }
        }
        private async void CmdFloorSearchChanged()
        {
            if (SelectedFloorSearch != null)
            {
                await GetAlarmReport();
            }
        }
        /// <summary>
        /// At level 1 the earlier site choice is kept and used by the query below, even though the
        /// site list is replaced.
        /// </summary>
        private async void CmdPageLoaded()
        {
            SelectedBuildingSearch = null;
            SelectedFloorSearch = null;
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");
            // For levels above 1, GetSiteInfo selects the user's site, whose handler runs the
            // query.
            await GetSiteInfo();
            if (_mainWindowViewModel.user!.level == 1)
            {
                await GetAlarmReport();
            }
        }
        /// <summary>
        /// Blank or unparsable dates show a message and run nothing. A start after the end shows an
        /// error and resets both dates to today without querying. Valid dates are rewritten in
        /// yyyy-MM-dd form, so any parsable form is normalized before the query.
        /// </summary>
        private async void CmdChartChanged()
        {
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate) || !DateTime.TryParse(StartDate, out DateTime dtStart) || !DateTime.TryParse(EndDate, out DateTime dtEnd))
            {
                new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.").ShowDialog();
                return;
            }
            if (dtStart > dtEnd)
            {
                new MessageBoxWindow("에러", "시작일이 종료일보다 이후입니다.").ShowDialog();
                EndDate = DateTime.Now.ToString("yyyy-MM-dd");
                StartDate = DateTime.Now.ToString("yyyy-MM-dd");
                return;
            }
            StartDate = dtStart.ToString("yyyy-MM-dd");
            EndDate = dtEnd.ToString("yyyy-MM-dd");
            await GetAlarmReport();
        }
        /// <summary>
        /// Device type 0 adds no family filter, so the report covers 4-in-1 and hybrid alarms.
        /// </summary>
        private async Task GetAlarmReport()
        {
            // The stamp is taken before the await, so comparing it afterwards shows whether a
            // newer query started in the meantime.
            int queryVersion = ++_alarmQueryVersion;
            // Building and floor are often null here, and the site may be too at a first level-1
            // load; the ! marks do not check this.
            List<AlarmJoinDataObject> alarmJoinDataList = await selectQuery_Postgre.GetAlarmCountInfo(0, SelectedSiteSearch!, SelectedBuildingSearch!, SelectedFloorSearch!, _mainWindowViewModel.user!, StartDate!, EndDate!);
            // Only the most recently started query sets the results; older ones are dropped.
            if (queryVersion != _alarmQueryVersion)
            {
                return;
            }
            SetAlarmReport(alarmJoinDataList);
        }
        #endregion

        #region 메소드
        /// <summary>
        /// Counts the alarms by weekday and hour of their start time, and by the type bits of their
        /// code, then rebuilds the four charts. Rows without a start time count only by type.
        /// </summary>
        private void SetAlarmReport(List<AlarmJoinDataObject> alarmJoinDataList)
        {
            // Indexed [weekday, hour] with Sunday as 0. Example: an alarm starting on a Monday at
            // 14:30 adds 1 to dayHour[1, 14]. The heat map and both sums below read this one grid,
            // so they always agree.
            int[,] dayHour = new int[7, 24];
            foreach (AlarmJoinDataObject alarm in alarmJoinDataList)
            {
                // Uses the current culture. A row whose start_date fails to parse adds nothing
                // here but still counts by type. Also, an alarm with several type bits counts once
                // per bit, so the type chart total can differ from the time chart totals.
                if (DateTime.TryParse(alarm.start_date, out DateTime start))
                {
                    dayHour[(int)start.DayOfWeek, start.Hour]++;
                }
            }

            List<WeightedPoint> heatPoints = new List<WeightedPoint>();
            for (int day = 0; day < 7; day++)
            {
                for (int hour = 0; hour < 24; hour++)
                {
                    // x is the hour and y the weekday, to match the axes. Every cell is added,
                    // zeros included, so the map always has 7 × 24 = 168 cells.
                    heatPoints.Add(new WeightedPoint(hour, day, dayHour[day, hour]));
                }
            }
            FireAlarm_HeatMap_Series.Clear();
            // The gradient runs from white at the lowest count to red at the highest.
            FireAlarm_HeatMap_Series.Add(new HeatSeries<WeightedPoint>
            {
                Values = heatPoints,
                Name = "알람",
                HeatMap = new[] { new LvcColor(255, 255, 255), new LvcColor(243, 67, 54) },
            });

            // This order must match the x labels set in the constructor.
            SetColumnSeries(FireAlarm_StatusByType_Series, new List<int>
            {
                alarmJoinDataList.Count(x => x.CodeFlameBitFlag),
                alarmJoinDataList.Count(x => x.CodeSmokeBitFlag),
                alarmJoinDataList.Count(x => x.CodeTemperBitFlag),
                alarmJoinDataList.Count(x => x.CodeDiffTemperBitFlag),
            });
            // Hour totals sum each grid column over all seven days. Example: 2 alarms at 9 on
            // Monday and 1 at 9 on Friday give 3 for hour 9.
            SetColumnSeries(FireAlarm_StatusByTime_Series, Enumerable.Range(0, 24).Select(hour => Enumerable.Range(0, 7).Sum(day => dayHour[day, hour])).ToList());
            // Weekday totals sum each grid row over 24 hours; index 0 is Sunday, as in _dayLabels.
            SetColumnSeries(FireAlarm_StatusByDay_Series, Enumerable.Range(0, 7).Select(day => Enumerable.Range(0, 24).Sum(hour => dayHour[day, hour])).ToList());
        }
        /// <summary>
        /// Clears and refills the existing collection rather than replacing it, because the chart
        /// collection properties are get-only.
        /// </summary>
        private void SetColumnSeries(ObservableCollection<ISeries> target, List<int> values)
        {
            target.Clear();
            target.Add(new ColumnSeries<int>
            {
                Values = values,
                Name = "알람",
                Fill = new SolidColorPaint(new SKColor(243, 67, 54)),
            });
        }
        /// <summary>
        /// Each call builds a new Axis and paint, so no two charts share a paint instance; only the
        /// typeface is shared.
        /// </summary>
        private static Axis LabelAxis(string[] labels)
        {
            return new Axis
            {
                Labels = labels,
                TextSize = 12,
                LabelsPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard }
            };
        }
        private static Axis CountAxis()
        {
            // Counts are whole numbers, so the axis starts at 0 and steps by at least 1.
            return new Axis
            {
                MinLimit = 0,
                MinStep = 1,
            };
        }
        #endregion
    }
}
