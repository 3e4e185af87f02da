/*
 * Drives a page that lists multi-fire sensors in pages of five, narrowed by cascading site,
 * building and floor choices and a search text, and charts one selected sensor's log for a date
 * range. Choosing a site, building or floor runs its handler, which resets paging and calls
 * GetSensors, which hands the rows to SetSensors. Moving between pages or changing the sort order
 * also calls GetSensors, but with _totalRefresh cleared so the stored count and page buttons stay
 * as they are. Selecting a sensor or changing the chart options calls GetData_LiveChart, which
 * fetches the log and rebuilds the series and axis limits in SetData_LiveChart. CurrentPage,
 * _pageBtnGroupCount, _totalRefresh and the sort fields are state shared by every list command.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Pages.DataAnalyses;
using BraveTor.Views.Windows;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using System.Windows;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.WPF;
using static NPOI.HSSF.Util.HSSFColor;
using System.Text.Json;
using System.Windows.Controls;
using static System.Net.Mime.MediaTypeNames;

namespace BraveTor.ViewModels.Pages.DataAnalyses
{
    /// <summary>
    /// Holds the view it serves so that the constructor can set the chart control's tooltip and
    /// legend paint directly on that control, while series and axes reach the chart through the
    /// bound collections below.
    /// </summary>
    internal class DataAnalysisViewModel_MultiFire_Sensor : NotifyPropertyChanged
    {
        #region UI Design Property
        /// <summary>
        /// Starts collapsed so no chart shows before a sensor is picked; CmdSensorChanged is the
        /// only code here that switches it.
        /// </summary>
        private Visibility _Visi_ChartUI = Visibility.Collapsed;
        public Visibility Visi_ChartUI
        {
            get
            {
                return _Visi_ChartUI;
            }

            set
            {
                _Visi_ChartUI = value;
                OnPropertyChanged(nameof(Visi_ChartUI));
            }
        }

        #region Search Field
        /// <summary>
        /// Passed to both the count query and the list query. Changing it only notifies the view;
        /// the list reloads when CmdSearch or CmdSearchReset runs.
        /// </summary>
        private string _txtMacAndNameSearch = "";
        public string TxtMacAndNameSearch
        {
            get
            {
                return _txtMacAndNameSearch;
            }
            set
            {
                _txtMacAndNameSearch = value;
                OnPropertyChanged(nameof(TxtMacAndNameSearch));
            }
        }
        #endregion

        #region Sensor
        /// <summary>
        /// The same instance stays bound for the page's lifetime, because SetSensors clears and
        /// refills it instead of assigning a new collection.
        /// </summary>
        private ObservableCollection<SOLDERASensorDataObject> _sensors = new ObservableCollection<SOLDERASensorDataObject>();
        public ObservableCollection<SOLDERASensorDataObject> Sensors
        {
            get { return _sensors; }
            set
            {
                if (_sensors != value)
                {
                    _sensors = value;
                    OnPropertyChanged(nameof(Sensors));
                }
            }
        }
        private SOLDERASensorDataObject _selectedSensor;
        /// <summary>
        /// Setting this only notifies the view. Log loading and chart visibility are handled by
        /// CmdSensorChanged through SensorChangedCommand.
        /// </summary>
        public SOLDERASensorDataObject SelectedSensor
        {
            get { return _selectedSensor; }
            set
            {
                if (_selectedSensor != value)
                {
                    _selectedSensor = value;
                    OnPropertyChanged(nameof(SelectedSensor));
                }
            }
        }
        #endregion

        #region Site
        private ObservableCollection<SiteDataObject> _siteCategories;
        public ObservableCollection<SiteDataObject> SiteCategories
        {
            get { return _siteCategories; }
            set
            {
                _siteCategories = value;
                OnPropertyChanged(nameof(SiteCategories));
            }
        }
        private SiteDataObject _selectedSiteSearch;
        /// <summary>
        /// The equality guard keeps a repeated selection from reloading. Setting null still runs
        /// CmdSiteSearchChanged, which then only turns floor search off.
        /// </summary>
        public SiteDataObject SelectedSiteSearch
        {
            get { return _selectedSiteSearch; }
            set
            {
                if (_selectedSiteSearch == value)
                    return;

                _selectedSiteSearch = value;
                OnPropertyChanged(nameof(SelectedSiteSearch));
                CmdSiteSearchChanged();
            }
        }
        #endregion

        #region Building
        private ObservableCollection<BuildingDataObject> _buildingCategories;
        public ObservableCollection<BuildingDataObject> BuildingCategories
        {
            get { return _buildingCategories; }
            set
            {
                _buildingCategories = value;
                OnPropertyChanged(nameof(BuildingCategories));
            }
        }
        private BuildingDataObject _selectedBuildingSearch;
        /// <summary>
        /// Setting a building runs CmdBuildingSearchChanged, which loads floors and reloads the
        /// sensor list; setting null runs the handler but it does nothing.
        /// </summary>
        public BuildingDataObject SelectedBuildingSearch
        {
            get { return _selectedBuildingSearch; }
            set
            {
                if (_selectedBuildingSearch == value)
                    return;

                _selectedBuildingSearch = value;
                OnPropertyChanged(nameof(SelectedBuildingSearch));
                CmdBuildingSearchChanged();
            }
        }
        private bool _enableBuildingSearch;
        /// <summary>
        /// Turned on when a site is chosen and turned off by CmdSearchReset for level 1 users,
        /// whose site is cleared as well.
        /// </summary>
        public bool EnableBuildingSearch
        {
            get
            {
                return _enableBuildingSearch;
            }
            set
            {
                _enableBuildingSearch = value;
                OnPropertyChanged(nameof(EnableBuildingSearch));
            }
        }
        #endregion

        #region Floor
        private ObservableCollection<FloorDataObject> _floorCategories;
        public ObservableCollection<FloorDataObject> FloorCategories
        {
            get { return _floorCategories; }
            set
            {
                _floorCategories = value;
                OnPropertyChanged(nameof(FloorCategories));
            }
        }
        private FloorDataObject _selectedFloorSearch;
        /// <summary>
        /// Same guard as the other filters. A non-null floor reloads the list from page 1 with a
        /// fresh count.
        /// </summary>
        public FloorDataObject SelectedFloorSearch
        {
            get { return _selectedFloorSearch; }
            set
            {
                if (_selectedFloorSearch == value)
                    return;

                _selectedFloorSearch = value;
                OnPropertyChanged(nameof(SelectedFloorSearch));
                CmdFloorSearchChanged();
            }
        }

        private bool _enableFloorSearch;
        public bool EnableFloorSearch
        {
            get
            {
                return _enableFloorSearch;
            }
            set
            {
                _enableFloorSearch = value;
                OnPropertyChanged(nameof(EnableFloorSearch));
            }
        }
        #endregion

        #endregion

        #region Page Button
        /// <summary>
        /// The five page-button visibilities are set by getPageVisibility from LastPage and the
        /// current button group.
        /// </summary>
        private Visibility _visi_PageBtn1;
        public Visibility Visi_PageBtn1
        {
            get
            {
                return _visi_PageBtn1;
            }
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged(nameof(Visi_PageBtn1));
            }
        }

        private Visibility _visi_PageBtn2;
        public Visibility Visi_PageBtn2
        {
            get
            {
                return _visi_PageBtn2;
            }
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged(nameof(Visi_PageBtn2));
            }
        }

        private Visibility _visi_PageBtn3;
        public Visibility Visi_PageBtn3
        {
            get
            {
                return _visi_PageBtn3;
            }
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged(nameof(Visi_PageBtn3));
            }
        }

        private Visibility _visi_PageBtn4;
        public Visibility Visi_PageBtn4
        {
            get
            {
                return _visi_PageBtn4;
            }
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged(nameof(Visi_PageBtn4));
            }
        }

        private Visibility _visi_PageBtn5;
        public Visibility Visi_PageBtn5
        {
            get
            {
                return _visi_PageBtn5;
            }
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged(nameof(Visi_PageBtn5));
            }
        }

        /// <summary>
        /// CmdListPageControl checks these flags in order 1 to 5 to find which slot holds the
        /// current page. The code sets the new slot to true and never sets the others to false
        /// itself.
        /// </summary>
        private bool _isCheckPageBtn1;
        public bool IsCheckPageBtn1
        {
            get
            {
                return _isCheckPageBtn1;
            }
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn1));
            }
        }

        private bool _isCheckPageBtn2;
        public bool IsCheckPageBtn2
        {
            get
            {
                return _isCheckPageBtn2;
            }
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn2));
            }
        }

        private bool _isCheckPageBtn3;
        public bool IsCheckPageBtn3
        {
            get
            {
                return _isCheckPageBtn3;
            }
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn3));
            }
        }

        private bool _isCheckPageBtn4;
        public bool IsCheckPageBtn4
        {
            get
            {
                return _isCheckPageBtn4;
            }
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn4));
            }
        }

        private bool _isCheckPageBtn5;
        public bool IsCheckPageBtn5
        {
            get
            {
                return _isCheckPageBtn5;
            }
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn5));
            }
        }

        /// <summary>
        /// Labels of the five page buttons. The defaults 1 to 5 match what ListPaginationReset
        /// restores.
        /// </summary>
        private int _numPageBtn1 = 1;
        public int NumPageBtn1
        {
            get
            {
                return _numPageBtn1;
            }
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged(nameof(NumPageBtn1));
            }
        }

        private int _numPageBtn2 = 2;
        public int NumPageBtn2
        {
            get
            {
                return _numPageBtn2;
            }
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged(nameof(NumPageBtn2));
            }
        }

        private int _numPageBtn3 = 3;
        public int NumPageBtn3
        {
            get
            {
                return _numPageBtn3;
            }
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged(nameof(NumPageBtn3));
            }
        }

        private int _numPageBtn4 = 4;
        public int NumPageBtn4
        {
            get
            {
                return _numPageBtn4;
            }
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged(nameof(NumPageBtn4));
            }
        }

        private int _numPageBtn5 = 5;
        public int NumPageBtn5
        {
            get
            {
                return _numPageBtn5;
            }
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged(nameof(NumPageBtn5));
            }
        }

        /// <summary>
        /// Count of sensors matching the current filters. It is fetched again only while
        /// _totalRefresh is true.
        /// </summary>
        private int _total;
        public int Total
        {
            get
            {
                return _total;
            }
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }

        /// <summary>
        /// One-based page number. It is sent to the list query and used to number the rows in
        /// SetSensors.
        /// </summary>
        private int _currentPage = 1;
        public int CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        /// <summary>
        /// Set in SetSensors as Total divided by five, rounded up. For example, a Total of 12 gives
        /// 3, and a Total of 0 gives 0.
        /// </summary>
        private int _lastPage;
        public int LastPage
        {
            get
            {
                return _lastPage;
            }
            set
            {
                _lastPage = value;
                OnPropertyChanged(nameof(LastPage));
            }
        }
        #endregion

        /// <summary>
        /// Cleared and refilled on every chart load, with one line per checked measurement.
        /// </summary>
        private ObservableCollection<ISeries> _multiFireSensor_Series = new ObservableCollection<ISeries>();
        public ObservableCollection<ISeries> MultiFireSensor_Series
        {
            get => _multiFireSensor_Series;
            set
            {
                if (_multiFireSensor_Series != value)
                {
                    _multiFireSensor_Series = value;
                    OnPropertyChanged(nameof(MultiFireSensor_Series));
                }
            }
        }

        /// <summary>
        /// Holds one X axis. Its values are DateTime ticks, which SetData_LiveChart uses as X
        /// coordinates.
        /// </summary>
        private ObservableCollection<Axis> _multiFireSensor_XAxes = new ObservableCollection<Axis>();
        public ObservableCollection<Axis> MultiFireSensor_XAxes
        {
            get => _multiFireSensor_XAxes;
            set
            {
                if (_multiFireSensor_XAxes != value)
                {
                    _multiFireSensor_XAxes = value;
                    OnPropertyChanged(nameof(MultiFireSensor_XAxes));
                }
            }
        }

        /// <summary>
        /// Index 0 is the left axis used by smoke, temperature and battery. Index 1, at the end, is
        /// used by flame, and SetData_LiveChart rescales it.
        /// </summary>
        private ObservableCollection<Axis> _multiFireSensor_YAxes = new ObservableCollection<Axis>();
        public ObservableCollection<Axis> MultiFireSensor_YAxes
        {
            get => _multiFireSensor_YAxes;
            set
            {
                if (_multiFireSensor_YAxes != value)
                {
                    _multiFireSensor_YAxes = value;
                    OnPropertyChanged(nameof(MultiFireSensor_YAxes));
                }
            }
        }

        // Data Analysis Page
        private string _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        /// <summary>
        /// Kept as yyyy-MM-dd text, starting at today, and passed to the log query as a string.
        /// CmdChartChanged and CmdPageLoaded normalize it through IsValidDateFormatRetStr.
        /// </summary>
        public string StartDate
        {
            get
            {
                return _StartDate;
            }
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
            get
            {
                return _EndDate;
            }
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
        /// Loaded once per process from the font file under the application base directory, and
        /// shared by the tooltip and legend paints.
        /// </summary>
        private static readonly SKTypeface _pretendard = SKTypeface.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Fonts", "Pretendard-SemiBold.ttf"));

        private bool _IsChecked_FlameChart = true;
        /// <summary>
        /// These four toggles are read only when SetData_LiveChart builds the series, so flipping
        /// one has no effect until the next chart load.
        /// </summary>
        public bool IsChecked_FlameChart
        {
            get
            {
                return _IsChecked_FlameChart;
            }
            set
            {
                _IsChecked_FlameChart = value;
                OnPropertyChanged(nameof(IsChecked_FlameChart));
            }
        }

        private bool _IsChecked_SmokeChart = true;
        public bool IsChecked_SmokeChart
        {
            get
            {
                return _IsChecked_SmokeChart;
            }
            set
            {
                _IsChecked_SmokeChart = value;
                OnPropertyChanged(nameof(IsChecked_SmokeChart));
            }
        }

        private bool _IsChecked_TemperChart = true;
        public bool IsChecked_TemperChart
        {
            get
            {
                return _IsChecked_TemperChart;
            }
            set
            {
                _IsChecked_TemperChart = value;
                OnPropertyChanged(nameof(IsChecked_TemperChart));
            }
        }

        private bool _IsChecked_BatteryChart = true;
        public bool IsChecked_BatteryChart
        {
            get
            {
                return _IsChecked_BatteryChart;
            }
            set
            {
                _IsChecked_BatteryChart = value;
                OnPropertyChanged(nameof(IsChecked_BatteryChart));
            }
        }

        /// <summary>
        /// Last raw log result for the selected sensor, replaced on every fetch.
        /// </summary>
        internal List<ASNLogDataObject> _asnLogDataList { get; set; } = new List<ASNLogDataObject> { };
        /// <summary>
        /// Converted points shared as Values by every line series. Each load clears and refills
        /// this one list.
        /// </summary>
        private List<ChartDataObject> _data_list = new List<ChartDataObject>();

        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();

        /// <summary>
        /// One-based index of the block of five pages shown on the buttons: group g covers pages
        /// 5g-4 to 5g. For example, group 2 covers 6 to 10.
        /// </summary>
        private int _pageBtnGroupCount = 1;
        /// <summary>
        /// When true, the next GetSensors fetches Total again and SetSensors recomputes LastPage,
        /// the button visibility and the checked slot. Page moves and sort changes clear it so the
        /// count is kept.
        /// </summary>
        private bool _totalRefresh = true;
        /// <summary>
        /// Sort column and direction sent to the list query. The default is mac in descending
        /// order.
        /// </summary>
        private string _listOrderColumn = "mac";
        private string _listOrderState = "DESC";

        // 감지기 조회에 사용되는 커맨드
        public ICommand PageLoadedCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand SearchResetCommand { get; }
        public ICommand SensorChangedCommand { get; }
        // 데이터 조회에 사용되는 커맨드
        public ICommand ChartChangedCommand { get; }
        // Sensor List 관련 커맨드
        public ICommand ListPageControlCommand { get; }
        /// <summary>
        /// Receives the page number of the clicked page button.
        /// </summary>
        public ICommand ListPageChangeCommand { get; }
        public ICommand ListOrderChangeCommand { get; }


        // Data Analysis는 DataAnalysisPageViewModel 의 서브뷰모델 역할을 한다.
        // 파일에서 뷰모델 간 참조 시 안정성 확보를 위하여 참조 대상을 생성자 주입 방식으로 사용하도록 한다.
        private DataAnalysisPageViewModel _dataAnalysisPageViewModel;
        private BraveTor.ViewModels.Windows.MainWindowViewModel _mainWindowViewModel;
        private DataAnalysis_MultiFire_Sensor _dataAnalysis_MultiFire_Sensor;
        /// <summary>
        /// Only wires commands, styles the chart and builds the axes. No data is loaded here;
        /// CmdPageLoaded does the first load.
        /// </summary>
        public DataAnalysisViewModel_MultiFire_Sensor(DataAnalysisPageViewModel dataAnalysisPageViewModel, BraveTor.ViewModels.Windows.MainWindowViewModel mainWindowViewModel, DataAnalysis_MultiFire_Sensor dataAnalysis_MultiFire_Sensor)
        {
            // 생성자 주입을 통한 의존성 주입 및 파일간 의존성 강결합 이슈 해결.
            _dataAnalysisPageViewModel = dataAnalysisPageViewModel;
            _mainWindowViewModel = mainWindowViewModel;
            _dataAnalysis_MultiFire_Sensor = dataAnalysis_MultiFire_Sensor;

            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            SearchCommand = new RelayCommand(CmdSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            SensorChangedCommand = new RelayCommand(CmdSensorChanged);
            ChartChangedCommand = new RelayCommand(CmdChartChanged);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            // Tooltip and legend text share the loaded typeface. The legend is hidden, so series
            // are told apart only by colour.
            _dataAnalysis_MultiFire_Sensor.MultiFireSensor_Chart.TooltipTextPaint = new SolidColorPaint { Color = SKColors.Black, SKTypeface = _pretendard };
            _dataAnalysis_MultiFire_Sensor.MultiFireSensor_Chart.LegendTextPaint = new SolidColorPaint { Color = SKColors.Black, SKTypeface = _pretendard };
            _dataAnalysis_MultiFire_Sensor.MultiFireSensor_Chart.LegendPosition = LiveChartsCore.Measure.LegendPosition.Hidden;
            _dataAnalysis_MultiFire_Sensor.MultiFireSensor_Chart.LegendTextSize = 13;
            // The X axis limits start unset and are set per load to the first and last log time.
            MultiFireSensor_XAxes = new ObservableCollection<Axis>
            {
                new Axis
                {
                    // The labeler turns a tick count back into a month/day time string.
                    IsVisible = false,
                    Labeler = value => new DateTime((long)value).ToString("MM/dd HH:mm:ss"),
                    Padding = new LiveChartsCore.Drawing.Padding(0)
                }
            };

            // The left axis runs from -20 to 100 in steps of 20. The second axis starts at 0 to 60
            // in steps of 10, and SetData_LiveChart can widen it.
            MultiFireSensor_YAxes = new ObservableCollection<Axis>
            {
                new Axis
                {
                    MinStep = 20,
                    MinLimit = -20,
                    MaxLimit = 100
                },

                new Axis
                {
                    Position = AxisPosition.End,
                    MinStep = 10,
                    MinLimit = 0,
                    MaxLimit = 60
                }
            };
        }

        /// <summary>
        /// Fills the site list according to user level. Level 1 gets every site from the database
        /// and nothing is selected. Other levels get only their own site, which is then selected.
        /// </summary>
        private async Task GetSiteInfo()
        {
            // A new empty collection is assigned first so the bound list is emptied while the
            // query is awaited.
            SiteCategories = new ObservableCollection<SiteDataObject>();

            if (_mainWindowViewModel.user.level == 1)
            {
                var siteList = await selectQuery_Postgre.GetSiteDataListAsync();

                SiteCategories = new ObservableCollection<SiteDataObject>(siteList.Select(x => new SiteDataObject(x.id)
                {
                    name = x.name,
                }));
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site)
                {
                    name = _mainWindowViewModel.user.site_name,
                });

                // Assigning the selection runs CmdSiteSearchChanged through the setter, which
                // loads the buildings and the sensor list for this site.
                SelectedSiteSearch = SiteCategories[0];
            }
            else
            {
                SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site)
                {
                    name = _mainWindowViewModel.user.site_name,
                });

                SelectedSiteSearch = SiteCategories[0];

            }

        }

        /// <summary>
        /// Does nothing without a site. Levels 1 and 2 query every building of the selected site;
        /// other levels get only their own building, which is then selected.
        /// </summary>
        private async Task GetBuildingInfo()
        {
            if (SelectedSiteSearch != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();

                if (_mainWindowViewModel.user.level == 1)
                {
                    var buildingList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingList.Select(x => new BuildingDataObject(x.id, x.site_id)
                    {
                        name = x.name,
                    }));
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    var buildingList = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                    BuildingCategories = new ObservableCollection<BuildingDataObject>(buildingList.Select(x => new BuildingDataObject(x.id, x.site_id)
                    {
                        name = x.name,
                    }));
                }

                else
                {
                    BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site)
                    {
                        name = _mainWindowViewModel.user.building_name,
                    });

                    // This selection runs CmdBuildingSearchChanged, which in turn loads the floors
                    // and reloads the sensors.
                    SelectedBuildingSearch = BuildingCategories[0];
                }
            }
        }

        /// <summary>
        /// Loads the floors of the selected building by building and site id. No floor is selected,
        /// so the list stays at building level until the user picks one.
        /// </summary>
        private async Task GetFloorInfo()
        {
            if (SelectedBuildingSearch != null)
            {
                var floorList = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();

                FloorCategories = new ObservableCollection<FloorDataObject>(floorList.Select(x => new FloorDataObject(x.site_id, x.building_id, x.id)
                {
                    name = x.name,
                    no = x.no
                }));
            }
        }

        /// <summary>
        /// Clears the building and floor first. Their setters run their handlers with null, which
        /// do nothing. Paging is then reset so the reload starts at page 1 with a fresh count, and
        /// the building list is loaded before the sensor query.
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            if (SelectedSiteSearch != null)
            {
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;

                EnableBuildingSearch = true;

                ListPaginationReset();

                await GetBuildingInfo();
                await GetSensors();
            }

            // Floor search stays off until a building is chosen, including after the site is
            // cleared.
            if (SelectedBuildingSearch == null)
                EnableFloorSearch = false;
        }
        /// <summary>
        /// Clears the floor, enables floor choice, and returns the list to page 1 with a fresh
        /// count before loading the floors and then the sensors.
        /// </summary>
        private async void CmdBuildingSearchChanged()
        {
            if (SelectedBuildingSearch != null)
            {
                SelectedFloorSearch = null;

                EnableFloorSearch = true;

                ListPaginationReset();

                await GetFloorInfo();
                await GetSensors();
            }
        }

        private async void CmdFloorSearchChanged()
        {
            if (SelectedFloorSearch != null)
            {
                ListPaginationReset();
                await GetSensors();
            }
        }

        #region 데이터 조회 및 라이브 챠트 설정
        /// <summary>
        /// Does nothing without a selected sensor. Otherwise it fetches the normal log by MAC and
        /// the two date strings, then rebuilds the chart from it.
        /// </summary>
        private async Task GetData_LiveChart()
        {
            if (SelectedSensor != null)
            {
                _asnLogDataList.Clear();
                _asnLogDataList = await selectQuery_Postgre.GetASNData_NormalLog(SelectedSensor.mac, StartDate, EndDate);

                SetData_LiveChart(_asnLogDataList);
            }
        }

        /// <summary>
        /// Rebuilds everything the chart shows: it clears the series and X limits, converts the log
        /// rows, adds one line per checked toggle, rescales the flame axis, and fits the X axis to
        /// the data.
        /// </summary>
        private void SetData_LiveChart(List<ASNLogDataObject> logDataObjectList)
        {
            MultiFireSensor_Series.Clear();
            // Clearing the limits keeps an empty result from showing the previous sensor's time
            // span.
            MultiFireSensor_XAxes[0].MinLimit = null;
            MultiFireSensor_XAxes[0].MaxLimit = null;

            _data_list.Clear();
            // Each row's recv_date is parsed with Convert.ToDateTime, and bat is copied into
            // battery.
            for (int i = 0; i < logDataObjectList.Count; i++)
            {
                _data_list.Add(new ChartDataObject()
                {
                    recv_date = Convert.ToDateTime(logDataObjectList[i].recv_date),
                    flame = logDataObjectList[i].flame,
                    smoke = logDataObjectList[i].smoke,
                    temper = logDataObjectList[i].temper,
                    battery = logDataObjectList[i].bat
                });
            }

            // Each series maps a point to (recv_date ticks, reading). Flame alone uses axis index
            // 1; the others use index 0. LineSmoothness 0 draws straight segments, and the null
            // fills hide area and point markers.
            if (IsChecked_FlameChart)
            {
                var fireLine = new LineSeries<ChartDataObject>
                {
                    Values = _data_list,
                    Mapping = (item, index) => new Coordinate(item.recv_date.Ticks, item.flame),
                    Name = "불꽃",
                    Stroke = new SolidColorPaint(new SKColor(243, 67, 54), 2),
                    Fill = null,
                    GeometryFill = null,
                    GeometryStroke = null,
                    ScalesYAt = 1,
                    LineSmoothness = 0
                };
                MultiFireSensor_Series.Add(fireLine);
            }

            // 연기
            if (IsChecked_SmokeChart)
            {
                var smokeLine = new LineSeries<ChartDataObject>
                {
                    Values = _data_list,
                    Mapping = (item, index) => new Coordinate(item.recv_date.Ticks, item.smoke),
                    Name = "연기",
                    Stroke = new SolidColorPaint(new SKColor(66, 165, 244), 2),
                    Fill = null,
                    GeometryFill = null,
                    GeometryStroke = null,
                    ScalesYAt = 0,
                    LineSmoothness = 0
                };
                MultiFireSensor_Series.Add(smokeLine);
            }

            // 온도
            if (IsChecked_TemperChart)
            {
                var temperLine = new LineSeries<ChartDataObject>
                {
                    Values = _data_list,
                    Mapping = (item, index) => new Coordinate(item.recv_date.Ticks, item.temper),
                    Name = "온도",
                    Stroke = new SolidColorPaint(new SKColor(254, 192, 7), 2),
                    Fill = null,
                    GeometryFill = null,
                    GeometryStroke = null,
                    ScalesYAt = 0,
                    LineSmoothness = 0
                };
                MultiFireSensor_Series.Add(temperLine);
            }

            // 배터리
            if (IsChecked_BatteryChart)
            {
                var batteryLine = new LineSeries<ChartDataObject>
                {
                    Values = _data_list,
                    Mapping = (item, index) => new Coordinate(item.recv_date.Ticks, item.battery),
                    Name = "배터리",
                    Stroke = new SolidColorPaint(new SKColor(29, 219, 22), 2),
                    Fill = null,
                    GeometryFill = null,
                    GeometryStroke = null,
                    ScalesYAt = 0,
                    LineSmoothness = 0
                };
                MultiFireSensor_Series.Add(batteryLine);
            }

            // If any flame reading is 60 or more, axis 1 becomes 0 to 300 in steps of 50;
            // otherwise it stays at 0 to 60 in steps of 10. For example, readings 12 and 75 select
            // 75, which passes the test. With no reading at 60 or above, FirstOrDefault gives the
            // default value, which fails the test.
            if (_data_list.Where(x => x.flame >= 60).Select(x => x.flame).FirstOrDefault() >= 60)
            {
                MultiFireSensor_YAxes[1].MinStep = 50;
                MultiFireSensor_YAxes[1].MaxLimit = 300;
            }
            else
            {
                MultiFireSensor_YAxes[1].MinStep = 10;
                MultiFireSensor_YAxes[1].MaxLimit = 60;
            }

            // Fits the X axis exactly from the earliest to the latest log time. With no rows, the
            // limits stay null.
            if (_data_list.Any())
            {
                long _min = _data_list.Min(x => x.recv_date).Ticks;
                long _max = _data_list.Max(x => x.recv_date).Ticks;
                MultiFireSensor_XAxes[0].MinLimit = _min;
                MultiFireSensor_XAxes[0].MaxLimit = _max;
            }
        }
        #endregion

        #region 데이터 분석 및 라이브 챠트 관련 커맨드 함수
        // 감지기 조회에 사용되는 커맨드 함수 영역
        private async void CmdPageLoaded()
        {
            // The stored dates are normalized first. If either turns out blank, an error dialog is
            // shown and loading stops. After that both dates are reset to today anyway.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.").ShowDialog();
                return;
            }

            //리스트 페이지네이션 다시 설정
            ListPaginationReset();

            SelectedBuildingSearch = null;
            SelectedFloorSearch = null;

            TxtMacAndNameSearch = "";
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");

            // 권한이 최고 관리자라면 바로 감지기 목록을 불러오도록 한다.
            if (_mainWindowViewModel.user.level == 1)
            {
                // A level 1 user has no site selected after GetSiteInfo, so sensors across all
                // sites are loaded here. Other levels get their list through the site selection
                // cascade inside GetSiteInfo.
                await GetSiteInfo();
                await GetSensors();
            }
            else
                await GetSiteInfo();
        }

        /// <summary>
        /// Returns to page 1 and requests a fresh count, so a new search text or filter also
        /// updates Total and the page buttons.
        /// </summary>
        private async void CmdSearch()
        {
            ListPaginationReset();
            await GetSensors();
        }

        /// <summary>
        /// Clears filters by rank. Level 3 and below clears the floor, level 2 and below also the
        /// building, and level 1 also the site. For example, a level 2 user keeps the site but
        /// loses the building and floor. Higher levels keep all filters. Then it returns to page 1,
        /// empties the text, resets dates and reloads.
        /// </summary>
        private async void CmdSearchReset()
        {
            if (_mainWindowViewModel.user.level <= 3)
                SelectedFloorSearch = null;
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

            //리스트 페이지네이션 다시 설정
            ListPaginationReset();

            TxtMacAndNameSearch = "";
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");

            await GetSensors();
        }

        /// <summary>
        /// A null selection only hides the chart. A real selection shows it, resets the range to
        /// today and loads that day's log.
        /// </summary>
        private async void CmdSensorChanged()
        {
            if (SelectedSensor == null)
            {
                Visi_ChartUI = Visibility.Collapsed;
            }
            else
            {
                Visi_ChartUI = Visibility.Visible;
                // The range is reset before loading, so each newly selected sensor starts with
                // today's data.
                EndDate = DateTime.Now.ToString("yyyy-MM-dd");
                StartDate = DateTime.Now.ToString("yyyy-MM-dd");

                await GetData_LiveChart();
            }
        }

        /// <summary>
        /// Checks the date text in order: blank, unparseable, then start later than end. For the
        /// last case it shows an error, resets both dates to today and still goes on to load.
        /// </summary>
        private async void CmdChartChanged()
        {
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.").ShowDialog();
                return;
            }

            // Text that is not blank but cannot be parsed shows the same error and stops here.
            if (!DateTime.TryParse(StartDate, out DateTime _startDate) || !DateTime.TryParse(EndDate, out DateTime _endDate))
            {
                new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.").ShowDialog();
                return;
            }

            // This branch does not return, so today's data is charted after the dialog closes.
            if (_startDate > _endDate)
            {
                new MessageBoxWindow("에러", "시작일이 종료일보다 이후입니다.").ShowDialog();
                EndDate = DateTime.Now.ToString("yyyy-MM-dd");
                StartDate = DateTime.Now.ToString("yyyy-MM-dd");
            }

            // Any parseable entry is rewritten in yyyy-MM-dd form before it is sent to the query.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            await GetData_LiveChart();
        }

        /// <summary>
        /// Parameter 1 goes to the first page, 2 to the previous, 3 to the next and 4 to the last;
        /// any other number returns without a query. Only moves across a group boundary relabel the
        /// buttons; moves within a group only move the checked slot.
        /// </summary>
        private async void CmdListPageControl(string parameter)
        {
            int _command = Convert.ToInt32(parameter);
            if (_command == 1)
            {
                if (CurrentPage == 1) { return; }
                // Returns to group 1 with labels 1 to 5 and the first slot checked.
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
            else if (_command == 2) // prev button clicked
            {
                if (CurrentPage == 1) { return; }
                // Leaving slot 1 crosses into the previous group. For example, page 6 in group 2
                // becomes page 5 in group 1, with labels 1 to 5 and slot 5 checked. The labels are
                // set after getPageVisibility, so these values replace any it wrote.
                if (IsCheckPageBtn1 == true)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage = CurrentPage - 1;
                    _pageBtnGroupCount--;
                    getPageVisibility();
                    NumPageBtn5 = CurrentPage;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn1 = CurrentPage - 4;

                }
                else if (IsCheckPageBtn2 == true)
                {
                    IsCheckPageBtn1 = true;
                    CurrentPage = CurrentPage - 1;
                }
                else if (IsCheckPageBtn3 == true)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage = CurrentPage - 1;
                }
                else if (IsCheckPageBtn4 == true)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage = CurrentPage - 1;
                }
                else if (IsCheckPageBtn5 == true)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage = CurrentPage - 1;

                }
            }
            else if (_command == 3) // next button clicked
            {
                // The last page is the limit. Within a group the check moves one slot right. From
                // slot 5 the next group starts; for example, page 5 becomes page 6 in group 2 with
                // labels 6 to 10.
                if (CurrentPage >= LastPage) { return; }
                if (IsCheckPageBtn1 == true)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn2 == true)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn3 == true)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn4 == true)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn5 == true)
                {
                    IsCheckPageBtn1 = true;
                    CurrentPage = CurrentPage + 1;
                    _pageBtnGroupCount++;
                    getPageVisibility();
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;


                }
            }
            else if (_command == 4) //last button clicked
            {
                if (CurrentPage >= LastPage) { return; }
                CurrentPage = LastPage;
                // The group is LastPage divided by five, rounded up. Example: LastPage 12 gives
                // group 3. Since 12 is below 15, getPageVisibility shows two buttons, and the
                // branch below checks slot 2 with labels 11 and 12. With five pages or fewer, the
                // visibility from the last recount is kept.
                if (LastPage % 5 > 0) { _pageBtnGroupCount = (LastPage / 5) + 1; } else { _pageBtnGroupCount = LastPage / 5; }
                if (LastPage > 5) { getPageVisibility(); }
                // The rightmost visible button gets the last page, and the buttons to its left
                // count down from it.
                if (Visi_PageBtn5 == Visibility.Visible)
                {
                    IsCheckPageBtn5 = true;
                    NumPageBtn5 = CurrentPage;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn1 = CurrentPage - 4;
                }
                else if (Visi_PageBtn4 == Visibility.Visible)
                {
                    IsCheckPageBtn4 = true;
                    NumPageBtn4 = CurrentPage;
                    NumPageBtn3 = CurrentPage - 1;
                    NumPageBtn2 = CurrentPage - 2;
                    NumPageBtn1 = CurrentPage - 3;
                }
                else if (Visi_PageBtn3 == Visibility.Visible)
                {
                    IsCheckPageBtn3 = true;
                    NumPageBtn3 = CurrentPage;
                    NumPageBtn2 = CurrentPage - 1;
                    NumPageBtn1 = CurrentPage - 2;

                }
                else if (Visi_PageBtn2 == Visibility.Visible)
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
            else { return; }

            // The count and LastPage are kept; only the rows of the new page are fetched.
            _totalRefresh = false;
            await GetSensors();
        }

        private async void CmdListPageChange(object parameter)
        {
            // The parameter is the clicked button's page number. Clicking the current page does
            // nothing.
            if (Convert.ToInt32(parameter) != CurrentPage)
            {
                CurrentPage = Convert.ToInt32(parameter);
                _totalRefresh = false;
                await GetSensors();
            }
        }

        private async void CmdListOrderChange(string parameter)
        {
            // Codes 1 to 5 pick the sort column; other codes return. The direction flips on every
            // click, even when the column changes. For example, starting from mac DESC, clicking
            // name gives name ASC. The current page is kept.
            switch (Convert.ToInt32(parameter))
            {
                case 1:
                    _listOrderColumn = "mac";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 2:
                    _listOrderColumn = "name";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 3:
                    _listOrderColumn = "site_name";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 4:
                    _listOrderColumn = "building_name";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                case 5:
                    _listOrderColumn = "floor_name";
                    _listOrderState = _listOrderState == "DESC" ? "ASC" : "DESC";
                    break;
                default:
                    return;
            }
            _totalRefresh = false;
            await GetSensors();
        }
        #endregion

        /// <summary>
        /// Fetches the count only while _totalRefresh is true, then fetches one page of rows. The
        /// final argument 5 is the page size used throughout. The fixed text argument is passed to
        /// both queries in the same position.
        /// </summary>
        private async Task GetSensors()
        {
            if (_totalRefresh)
                Total = await selectQuery_Postgre.GetMultiFireSensorCountAsync(TxtMacAndNameSearch, "전체", SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);

            var liteSensorList = new List<SOLDERASensorDataObject>();
            liteSensorList = await selectQuery_Postgre.GetMultiFireSensorDataListAsync(CurrentPage, _listOrderColumn, _listOrderState, TxtMacAndNameSearch, "전체", SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, 5);

            SetSensors(liteSensorList);
        }

        /// <summary>
        /// On a recount, LastPage is Total divided by five, rounded up, and the buttons return to
        /// slot 1. _totalRefresh is not cleared here, so repeated searches each fetch the count
        /// again.
        /// </summary>
        private void SetSensors(List<SOLDERASensorDataObject> sensorDataList)
        {
            if (_totalRefresh)
            {
                // For example, a Total of 10 gives 2 pages, and a Total of 11 gives 3.
                if (Total % 5 == 0)
                    LastPage = Total / 5;
                else
                    LastPage = (Total / 5) + 1;

                getPageVisibility();
                IsCheckPageBtn1 = true;
            }

            Sensors.Clear();
            for (int i = 0; i < sensorDataList.Count; i++)
            {
                // Rows are copied into new objects with a running number of (CurrentPage - 1) * 5
                // + i + 1. For example, the first row on page 3 is 11.
                Sensors.Add(new SOLDERASensorDataObject(sensorDataList[i].mac, sensorDataList[i].type, sensorDataList[i].create_date)
                {
                    SequenceNum = CurrentPage * 5 - 5 + i + 1,
                    name = sensorDataList[i].name,
                    site_name = sensorDataList[i].site_name,
                    building_name = sensorDataList[i].building_name,
                    floor_name = sensorDataList[i].floor_name,
                    update_date = sensorDataList[i].update_date
                });
            }
        }

        /// <summary>
        /// Restores the labels, the group and page 1, and requests a recount. Visibility and the
        /// checked slot are left alone until SetSensors runs after the next count.
        /// </summary>
        internal void ListPaginationReset()
        {
            NumPageBtn1 = 1;
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;
            _pageBtnGroupCount = 1; // reset pagination button group
            CurrentPage = 1;        // start from the first page
            _totalRefresh = true;
        }

        /// <summary>
        /// Shows all five buttons when LastPage reaches the end of the current group (LastPage
        /// &gt;= 5 * group). Otherwise LastPage % 5 decides how many show, labelled upward from
        /// CurrentPage. For example, LastPage 7 in group 2 shows two buttons. A remainder of 0,
        /// including LastPage 0, reaches the final branch and shows five.
        /// </summary>
        internal void getPageVisibility()
        {
            if (LastPage >= _pageBtnGroupCount * 5)
            {
                Visi_PageBtn1 = Visibility.Visible;
                Visi_PageBtn2 = Visibility.Visible;
                Visi_PageBtn3 = Visibility.Visible;
                Visi_PageBtn4 = Visibility.Visible;
                Visi_PageBtn5 = Visibility.Visible;
            }
            else
            {
                if (LastPage % 5 == 1)
                {
                    NumPageBtn1 = CurrentPage;
                    Visi_PageBtn1 = Visibility.Visible;
                    Visi_PageBtn2 = Visibility.Collapsed;
                    Visi_PageBtn3 = Visibility.Collapsed;
                    Visi_PageBtn4 = Visibility.Collapsed;
                    Visi_PageBtn5 = Visibility.Collapsed;
                }
                else if (LastPage % 5 == 2)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    Visi_PageBtn1 = Visibility.Visible;
                    Visi_PageBtn2 = Visibility.Visible;
                    Visi_PageBtn3 = Visibility.Collapsed;
                    Visi_PageBtn4 = Visibility.Collapsed;
                    Visi_PageBtn5 = Visibility.Collapsed;
                }
                else if (LastPage % 5 == 3)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    Visi_PageBtn1 = Visibility.Visible;
                    Visi_PageBtn2 = Visibility.Visible;
                    Visi_PageBtn3 = Visibility.Visible;
                    Visi_PageBtn4 = Visibility.Collapsed;
                    Visi_PageBtn5 = Visibility.Collapsed;
                }
                else if (LastPage % 5 == 4)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    Visi_PageBtn1 = Visibility.Visible;
                    Visi_PageBtn2 = Visibility.Visible;
                    Visi_PageBtn3 = Visibility.Visible;
                    Visi_PageBtn4 = Visibility.Visible;
                    Visi_PageBtn5 = Visibility.Collapsed;
                }
                else
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                    Visi_PageBtn1 = Visibility.Visible;
                    Visi_PageBtn2 = Visibility.Visible;
                    Visi_PageBtn3 = Visibility.Visible;
                    Visi_PageBtn4 = Visibility.Visible;
                    Visi_PageBtn5 = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Parses with DateTime.TryParse under the current culture and returns the date as
        /// yyyy-MM-dd, or an empty string when parsing fails. Callers treat the empty string as
        /// invalid.
        /// </summary>
        private string IsValidDateFormatRetStr(string input)
        {
            DateTime parsedDateInput;
            if (DateTime.TryParse(input, out parsedDateInput))
            {
                return parsedDateInput.ToString("yyyy-MM-dd");
            }
            else
                return "";
        }
    }
}
