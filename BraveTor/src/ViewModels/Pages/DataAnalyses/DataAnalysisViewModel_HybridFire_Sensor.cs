/*
 * Backs a sensor analysis page. A cascading site, building and floor filter narrows a paged list
 * of sensors. Picking a sensor loads its log rows for a date range and plots smoke, temperature
 * and battery lines. Filter setters start async handlers that reset the pager and call GetSensors,
 * which hands each page of rows to SetSensors. Five pager buttons cover groups of five pages, kept
 * in step through CurrentPage, LastPage and _pageBtnGroupCount. The user's level decides which
 * filters come from the database, which are fixed to the user, and which a reset clears.
 */
using FFmpeg.AutoGen;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Extensions;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.DataAnalyses;
using BraveTor.Views.Windows;
using SkiaSharp;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DateTimePoint = LiveChartsCore.Defaults.DateTimePoint;
using Image = System.Drawing.Image;

namespace BraveTor.ViewModels.Pages.DataAnalyses
{
    internal class DataAnalysisViewModel_HybridFire_Sensor : NotifyPropertyChanged
    {

        #region Fields
        /// <summary>
        /// The chart area stays collapsed until CmdSensorChanged receives a non-null sensor. It
        /// collapses again when the selection is cleared.
        /// </summary>
        private Visibility _Visi_ChartUI = Visibility.Collapsed;

        /// <summary>
        /// Free-text filter passed unchanged to both the count query and the list query.
        /// CmdPageLoaded and CmdSearchReset set it back to empty.
        /// </summary>
        private string _txtMacAndNameSearch = "";

        private SOLDERASensorDataObject _selectedSensor;

        /// <summary>
        /// Rows shown in the sensor list. SetSensors clears and refills this same instance, so
        /// paging never goes through the Sensors setter.
        /// </summary>
        private ObservableCollection<SOLDERASensorDataObject> _sensors = new ObservableCollection<SOLDERASensorDataObject>();

        /// <summary>
        /// 1-based index of the group of five pages the buttons currently show. Group g covers
        /// pages 5g-4 to 5g, so group 3 covers pages 11 to 15. getPageVisibility compares LastPage
        /// with group*5 to decide whether this is the last, shorter group.
        /// </summary>
        private int _pageBtnGroupCount = 1;
        /// <summary>
        /// Page numbers printed on the five pager buttons. They start at 1 to 5 and are rewritten
        /// whenever the group changes or the pager jumps to the last page.
        /// </summary>
        private int _numPageBtn1 = 1;
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;

        /// <summary>
        /// 1-based page of the sensor list. It is sent to the list query and used by SetSensors to
        /// number rows.
        /// </summary>
        private int _currentPage = 1;

        /// <summary>
        /// Query helper used for sites, buildings, floors, sensor counts, sensor pages and the log
        /// rows drawn in the chart.
        /// </summary>
        private readonly SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private readonly SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();


        /// <summary>
        /// When true, GetSensors re-runs the count query and SetSensors recomputes LastPage and
        /// button visibility and checks button 1. ListPaginationReset sets it true. Page moves and
        /// sort changes set it false so the pager layout is kept.
        /// </summary>
        private bool _totalRefresh = true;
        /// <summary>
        /// Sort column and direction sent to the list query. The direction flips on every accepted
        /// CmdListOrderChange call, whichever column is chosen. It starts at DESC, so the first
        /// click gives ASC.
        /// </summary>
        private string _listOrderColumn = "mac";
        private string _listOrderState = "DESC";


        /// <summary>
        /// Site, building and floor filter state. Null selections are passed to both sensor queries
        /// as they are. The Enable flags gate the building and floor pickers.
        /// </summary>
        private ObservableCollection<SiteDataObject> _siteCategories;
        private SiteDataObject _selectedSiteSearch;

        private ObservableCollection<BuildingDataObject> _buildingCategories;
        private BuildingDataObject _selectedBuildingSearch;
        private bool _enableBuildingSearch;

        private ObservableCollection<FloorDataObject> _floorCategories;
        private FloorDataObject _selectedFloorSearch;
        private bool _enableFloorSearch;

        /// <summary>
        /// Visibility of the five pager buttons. getPageVisibility sets it so that, in the last
        /// group, only pages up to LastPage get a button.
        /// </summary>
        private Visibility _visi_PageBtn1;
        private Visibility _visi_PageBtn2;
        private Visibility _visi_PageBtn3;
        private Visibility _visi_PageBtn4;
        private Visibility _visi_PageBtn5;

        /// <summary>
        /// Checked state of the five pager buttons. This class only ever assigns true to them. The
        /// else-if chains in CmdListPageControl act on the first flag that reads true.
        /// </summary>
        private bool _isCheckPageBtn1;
        private bool _isCheckPageBtn2;
        private bool _isCheckPageBtn3;
        private bool _isCheckPageBtn4;
        private bool _isCheckPageBtn5;

        /// <summary>
        /// Row count from the count query, and the page count SetSensors derives from it by
        /// dividing by 5 and rounding up.
        /// </summary>
        private int _total;
        private int _lastPage;

        /// <summary>
        /// Chart bindings. SetData_LiveChart rebuilds the series on each load. The single X axis
        /// and single Y axis built in the constructor are reused and always indexed as [0].
        /// </summary>
        private ObservableCollection<ISeries> _hybridFireSensor_Series = new ObservableCollection<ISeries>();
        private ObservableCollection<Axis> _hybridFireSensor_XAxes = new ObservableCollection<Axis>();
        private ObservableCollection<Axis> _hybridFireSensor_YAxes = new ObservableCollection<Axis>();

        /// <summary>
        /// The main window view model supplies the logged-in user, whose level, site and building
        /// drive the filters. The view reference gives the constructor direct access to the chart
        /// control for styling.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        private DataAnalysis_HybridFire_Sensor _dataAnalysis_HybridFire_Sensor;

        private DataAnalysisPageViewModel _dataAnalysisPageViewModel;


        /// <summary>
        /// Date range held as yyyy-MM-dd text, initialised to today. The strings are passed as they
        /// are to the log query.
        /// </summary>
        private string _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        private string _EndDate = DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>
        /// The Checked flags choose which series SetData_LiveChart adds. CmdSensorChanged switches
        /// the Enable flags by sensor type. Battery has no Enable flag and is never changed in this
        /// class.
        /// </summary>
        private bool _IsChecked_SmokeChart = true;
        private bool _IsEnable_SmokeChart = true;
        private bool _IsChecked_TemperChart = true;
        private bool _IsEnable_TemperChart = true;
        private bool _IsChecked_BatteryChart = true;

        /// <summary>
        /// Loaded once for the type from Resources/Fonts under the application base directory.
        /// Every instance shares it for its tooltip and legend paints.
        /// </summary>
        private static readonly SKTypeface _pretendard = SKTypeface.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Fonts", "Pretendard-SemiBold.ttf"));

        /// <summary>
        /// Last log rows fetched for the selected sensor. GetData_LiveChart replaces the list with
        /// each query result.
        /// </summary>
        internal List<LSNLogDataObject> _lsnLogDataList { get; set; } = new List<LSNLogDataObject>();

        /// <summary>
        /// Chart points reused across loads. SetData_LiveChart clears and refills them, and every
        /// series gets this list as Values, so all three lines read the same rows.
        /// </summary>
        private List<ChartDataObject> _data_list = new List<ChartDataObject>();

        #endregion


        #region Properties
        public Visibility Visi_ChartUI
        {
            get { return _Visi_ChartUI; }
            set
            {
                _Visi_ChartUI = value;
                OnPropertyChanged("Visi_ChartUI");
            }
        }

        public string TxtMacAndNameSearch
        {
            get { return _txtMacAndNameSearch; }
            set
            {
                _txtMacAndNameSearch = value;
                OnPropertyChanged("TxtMacAndNameSearch");
            }
        }

        public ObservableCollection<SOLDERASensorDataObject> Sensors
        {
            get { return _sensors; }
            set
            {
                if (_sensors != value)
                {
                    _sensors = value;
                    OnPropertyChanged("Sensors");
                }
            }
        }

        public SOLDERASensorDataObject SelectedSensor
        {
            get { return _selectedSensor; }
            // The setter only stores and notifies. Loading the chart for a new sensor happens in
            // CmdSensorChanged.
            set
            {
                if (_selectedSensor != value)
                {
                    _selectedSensor = value;
                    OnPropertyChanged("SelectedSensor");
                }
            }
        }

        public ObservableCollection<SiteDataObject> SiteCategories
        {
            get { return _siteCategories; }
            set
            {
                _siteCategories = value;
                OnPropertyChanged("SiteCategories");
            }
        }

        /// <summary>
        /// 선택된 사이트
        /// </summary>
        public SiteDataObject SelectedSiteSearch
        {
            get { return _selectedSiteSearch; }
            set
            {
                // The equality guard stops a re-selection of the same site from re-running the
                // cascade. CmdSiteSearchChanged is async void, so the setter returns before
                // buildings and sensors have loaded.
                if (_selectedSiteSearch == value) { return; }
                _selectedSiteSearch = value;
                OnPropertyChanged("SelectedSiteSearch");
                CmdSiteSearchChanged();
            }
        }

        public ObservableCollection<BuildingDataObject> BuildingCategories
        {
            get { return _buildingCategories; }
            set
            {
                _buildingCategories = value;
                OnPropertyChanged("BuildingCategories");
            }
        }

        /// <summary>
        /// 선택된 건물
        /// </summary>
        public BuildingDataObject SelectedBuildingSearch
        {
            get { return _selectedBuildingSearch; }
            set
            {
                // Same guard as the site setter. When the site handler sets this to null,
                // CmdBuildingSearchChanged still runs but does nothing for null.
                if (_selectedBuildingSearch == value) { return; }
                _selectedBuildingSearch = value;
                OnPropertyChanged("SelectedBuildingSearch");
                CmdBuildingSearchChanged();
            }
        }

        /// <summary>
        /// 건물 검색 활성화
        /// </summary>
        public bool EnableBuildingSearch
        {
            get { return _enableBuildingSearch; }
            set
            {
                _enableBuildingSearch = value;
                OnPropertyChanged("EnableBuildingSearch");
            }
        }

        public ObservableCollection<FloorDataObject> FloorCategories
        {
            get { return _floorCategories; }
            set
            {
                _floorCategories = value;
                OnPropertyChanged("FloorCategories");
            }
        }

        /// <summary>
        /// 선택된 층
        /// </summary>
        public FloorDataObject SelectedFloorSearch
        {
            get { return _selectedFloorSearch; }
            set
            {
                // Null is assigned here by the site and building handlers and by reset. It reaches
                // CmdFloorSearchChanged, which ignores null, so clearing a floor does not reload
                // the list by itself.
                if (_selectedFloorSearch == value) { return; }
                _selectedFloorSearch = value;
                OnPropertyChanged("SelectedFloorSearch");
                CmdFloorSearchChanged();
            }
        }

        /// <summary>
        /// 층 검색 활성화
        /// </summary>
        public bool EnableFloorSearch
        {
            get { return _enableFloorSearch; }
            set
            {
                _enableFloorSearch = value;
                OnPropertyChanged("EnableFloorSearch");
            }
        }

        public Visibility Visi_PageBtn1
        {
            get { return _visi_PageBtn1; }
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged("Visi_PageBtn1");
            }
        }
        public Visibility Visi_PageBtn2
        {
            get { return _visi_PageBtn2; }
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged("Visi_PageBtn2");
            }
        }
        public Visibility Visi_PageBtn3
        {
            get { return _visi_PageBtn3; }
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged("Visi_PageBtn3");
            }
        }
        public Visibility Visi_PageBtn4
        {
            get { return _visi_PageBtn4; }
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged("Visi_PageBtn4");
            }
        }
        public Visibility Visi_PageBtn5
        {
            get { return _visi_PageBtn5; }
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged("Visi_PageBtn5");
            }
        }
        public bool IsCheckPageBtn1
        {
            get { return _isCheckPageBtn1; }
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged("IsCheckPageBtn1");
            }
        }
        public bool IsCheckPageBtn2
        {
            get { return _isCheckPageBtn2; }
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged("IsCheckPageBtn2");
            }
        }
        public bool IsCheckPageBtn3
        {
            get { return _isCheckPageBtn3; }
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged("IsCheckPageBtn3");
            }
        }
        public bool IsCheckPageBtn4
        {
            get { return _isCheckPageBtn4; }
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged("IsCheckPageBtn4");
            }
        }
        public bool IsCheckPageBtn5
        {
            get { return _isCheckPageBtn5; }
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged("IsCheckPageBtn5");
            }
        }
        public int NumPageBtn1
        {
            get { return _numPageBtn1; }
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged("NumPageBtn1");
            }
        }
        public int NumPageBtn2
        {
            get { return _numPageBtn2; }
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged("NumPageBtn2");
            }
        }
        public int NumPageBtn3
        {
            get { return _numPageBtn3; }
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged("NumPageBtn3");
            }
        }
        public int NumPageBtn4
        {
            get { return _numPageBtn4; }
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged("NumPageBtn4");
            }
        }
        public int NumPageBtn5
        {
            get { return _numPageBtn5; }
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged("NumPageBtn5");
            }
        }

        /// <summary>
        /// 데이터 총 개수
        /// </summary>
        public int Total
        {
            get { return _total; }
            set
            {
                _total = value;
                OnPropertyChanged("Total");
            }
        }

        /// <summary>
        /// 현재 페이지
        /// </summary>
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        /// <summary>
        /// 마지막 페이지
        /// </summary>
        public int LastPage
        {
            get { return _lastPage; }
            set
            {
                _lastPage = value;
                OnPropertyChanged("LastPage");
            }
        }

        public ObservableCollection<ISeries> HybridFireSensor_Series
        {
            get { return _hybridFireSensor_Series; }
            set
            {
                if (_hybridFireSensor_Series != value)
                {
                    _hybridFireSensor_Series = value;
                    OnPropertyChanged("HybridFireSensor_Series");
                }
            }
        }

        public ObservableCollection<Axis> HybridFireSensor_XAxes
        {
            get { return _hybridFireSensor_XAxes; }
            set
            {
                if (_hybridFireSensor_XAxes != value)
                {
                    _hybridFireSensor_XAxes = value;
                    OnPropertyChanged("HybridFireSensor_XAxes");
                }
            }
        }

        public ObservableCollection<Axis> HybridFireSensor_YAxes
        {
            get { return _hybridFireSensor_YAxes; }
            set
            {
                if (_hybridFireSensor_YAxes != value)
                {
                    _hybridFireSensor_YAxes = value;
                    OnPropertyChanged("HybridFireSensor_YAxes");
                }
            }
        }


        public string StartDate
        {
            get { return _StartDate; }
            set
            {
                if (_StartDate != value)
                {
                    _StartDate = value;
                    OnPropertyChanged("StartDate");
                }
            }
        }

        public string EndDate
        {
            get { return _EndDate; }
            set
            {
                if (_EndDate != value)
                {
                    _EndDate = value;
                    OnPropertyChanged("EndDate");
                }
            }
        }

        public bool IsChecked_SmokeChart
        {
            get { return _IsChecked_SmokeChart; }
            set
            {
                _IsChecked_SmokeChart = value;
                OnPropertyChanged("IsChecked_SmokeChart");
            }
        }

        public bool IsEnable_SmokeChart
        {
            get { return _IsEnable_SmokeChart; }
            set
            {
                _IsEnable_SmokeChart = value;
                OnPropertyChanged("IsEnable_SmokeChart");
            }
        }

        public bool IsChecked_TemperChart
        {
            get { return _IsChecked_TemperChart; }
            set
            {
                _IsChecked_TemperChart = value;
                OnPropertyChanged("IsChecked_TemperChart");
            }
        }

        public bool IsEnable_TemperChart
        {
            get { return _IsEnable_TemperChart; }
            set
            {
                _IsEnable_TemperChart = value;
                OnPropertyChanged("IsEnable_TemperChart");
            }
        }

        public bool IsChecked_BatteryChart
        {
            get { return _IsChecked_BatteryChart; }
            set
            {
                _IsChecked_BatteryChart = value;
                OnPropertyChanged("IsChecked_BatteryChart");
            }
        }
        /// <summary>
        /// Commands bound by the view. Page control and order change take numeric strings; page
        /// change takes an object. Each converts its argument with Convert.ToInt32.
        /// </summary>
        public ICommand PageLoadedCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand SearchResetCommand { get; }
        public ICommand SensorChangedCommand { get; }
        public ICommand ChartChangedCommand { get; }
        public ICommand ListPageControlCommand { get; }
        public ICommand ListPageChangeCommand { get; }
        public ICommand ListOrderChangeCommand { get; }
        #endregion


        #region Constructors
        /// <summary>
        /// Wires the commands and styles the chart control directly through the view passed in. The
        /// view's chart must already exist here, or the property accesses throw.
        /// </summary>
        public DataAnalysisViewModel_HybridFire_Sensor(DataAnalysisPageViewModel dataAnalysisPageViewModel, MainWindowViewModel mainWindowViewModel, DataAnalysis_HybridFire_Sensor dataAnalysis_HybridFire_Sensor)
        {
            _dataAnalysisPageViewModel = dataAnalysisPageViewModel;
            _mainWindowViewModel = mainWindowViewModel;
            _dataAnalysis_HybridFire_Sensor = dataAnalysis_HybridFire_Sensor;

            // Every handler is async void, so Execute returns at the handler's first await, before
            // its query finishes.
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            SearchCommand = new RelayCommand(CmdSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            SensorChangedCommand = new RelayCommand(CmdSensorChanged);
            ChartChangedCommand = new RelayCommand(CmdChartChanged);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            // Tooltip and legend text use the shared typeface in black. These are set on the
            // control itself, not through bindings.
            _dataAnalysis_HybridFire_Sensor.HybridFireSensor_Chart.TooltipTextPaint = new SolidColorPaint(SKColors.Black)
            {
                SKTypeface = _pretendard
            };

            _dataAnalysis_HybridFire_Sensor.HybridFireSensor_Chart.LegendTextPaint = new SolidColorPaint(SKColors.Black)
            {
                SKTypeface = _pretendard
            };

            _dataAnalysis_HybridFire_Sensor.HybridFireSensor_Chart.LegendPosition = LegendPosition.Top;
            _dataAnalysis_HybridFire_Sensor.HybridFireSensor_Chart.LegendTextSize = 13;

            // Replacing the axis collections goes through the setters, which notify the view. X
            // values are DateTime ticks, so the labeler turns a tick count back into month/day
            // time text. The axis itself is hidden and has no padding.
            HybridFireSensor_XAxes = new ObservableCollection<Axis>
            {
                new Axis
                {
                    IsVisible = false,
                    Labeler = (value) => new DateTime((long)value).ToString("MM/dd HH:mm:ss"),
                    Padding = new Padding(0)
                }
            };

            // One fixed Y scale from -20 to 100, with steps of at least 20. All three series use
            // it through ScalesYAt = 0, so the range does not follow the data.
            HybridFireSensor_YAxes = new ObservableCollection<Axis>
            {
                new Axis
                {
                    MinStep = 20,
                    MinLimit = -20, //최소 표시 값
                    MaxLimit = 100, //최대 표시 값
                }
            };
        }
        #endregion

        #region Methods
        /// <summary>
        /// 사이트 정보 가져오기
        /// </summary>
        private async Task GetSiteInfo()
        {
            // Starts from an empty collection. Level 1 gets every site from the database with
            // nothing preselected. Every other level gets only the user's own site, and selecting
            // it starts CmdSiteSearchChanged, which loads buildings and sensors.
            SiteCategories = new ObservableCollection<SiteDataObject>();

            if (_mainWindowViewModel.user.level == 1)
            {
                var site_list = await selectQuery_Postgre.GetSiteDataListAsync();

                SiteCategories = new ObservableCollection<SiteDataObject>(
                    site_list.Select(x =>
                        new SiteDataObject(x.id)
                        {
                            name = x.name
                        }
                    )
                );
            }
            else if (_mainWindowViewModel.user.level == 2)
            {
                SiteCategories.Add(
                    new SiteDataObject(_mainWindowViewModel.user.site)
                    {
                        name = _mainWindowViewModel.user.site_name
                    }
                );

                // Auto-selecting the only entry drives the building load and the first sensor
                // query for users above level 1. CmdPageLoaded relies on this instead of calling
                // GetSensors for those levels.
                SelectedSiteSearch = SiteCategories[0];
            }
            else
            {
                SiteCategories.Add(
                    new SiteDataObject(_mainWindowViewModel.user.site)
                    {
                        name = _mainWindowViewModel.user.site_name
                    }
                );

                SelectedSiteSearch = SiteCategories[0];
            }
        }

        /// <summary>
        /// 건물 정보 가져오기
        /// </summary>
        private async Task GetBuildingInfo()
        {
            // Runs only when a site is chosen. Levels 1 and 2 query the buildings of that site by
            // its id. Any other level gets just the user's own building, paired with the user's
            // site.
            if (SelectedSiteSearch != null)
            {
                BuildingCategories = new ObservableCollection<BuildingDataObject>();

                if (_mainWindowViewModel.user.level == 1)
                {
                    var building_list = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        building_list.Select(x =>
                            new BuildingDataObject(x.id, x.site_id)
                            {
                                name = x.name
                            }
                        )
                    );
                }
                else if (_mainWindowViewModel.user.level == 2)
                {
                    var building_list = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

                    BuildingCategories = new ObservableCollection<BuildingDataObject>(
                        building_list.Select(x =>
                            new BuildingDataObject(x.id, x.site_id)
                            {
                                name = x.name
                            }
                        )
                    );
                }
                else
                {
                    BuildingCategories.Add(
                        new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site)
                        {
                            name = _mainWindowViewModel.user.building_name
                        }
                    );

                    // Selecting the single building starts CmdBuildingSearchChanged, so floors and
                    // another sensor query follow. This happens while the site handler is still
                    // running its own GetSensors.
                    SelectedBuildingSearch = BuildingCategories[0];
                }
            }
        }

        /// <summary>
        /// 층 정보 가져오기
        /// </summary>
        private async Task GetFloorInfo()
        {
            // Floors are queried by the selected building's id and site id. Unlike sites and
            // buildings, no floor is preselected for any level.
            if (SelectedBuildingSearch != null)
            {
                var floor_list = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);
                FloorCategories = new ObservableCollection<FloorDataObject>();

                FloorCategories = new ObservableCollection<FloorDataObject>(
                    floor_list.Select(x =>
                        new FloorDataObject(x.site_id, x.building_id, x.id)
                        {
                            name = x.name,
                            no = x.no
                        }
                    )
                );
            }
        }

        /// <summary>
        /// 페이지 버튼 숫자 리스트 초기화
        /// </summary>
        internal void ListPaginationReset()
        {
            // Puts the pager back to the first group with pages 1 to 5. It also marks the next
            // GetSensors as a full refresh, so the count, LastPage, button visibility and checked
            // button are recomputed. Call it before any query whose filters changed.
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
        /// 사이트 선택 변화
        /// </summary>
        private async void CmdSiteSearchChanged()
        {
            // Building and floor are cleared first so stale lower filters stay out of the sensor
            // query. Buildings are awaited before sensors, so for users with a fixed building the
            // auto-selected building is already set when GetSensors reads it.
            if (SelectedSiteSearch != null)
            {
                SelectedBuildingSearch = null;
                SelectedFloorSearch = null;

                EnableBuildingSearch = true;

                ListPaginationReset();
                await GetBuildingInfo();
                await GetSensors();
            }

            // Also reached when the site is set to null. With no building chosen, the floor picker
            // is disabled.
            if (SelectedBuildingSearch == null)
            {
                EnableFloorSearch = false;
            }
        }

        /// <summary>
        /// 건물 선택 변화
        /// </summary>
        private async void CmdBuildingSearchChanged()
        {
            // Only a non-null building triggers work. The handler clears the floor, enables floor
            // picking, resets the pager, then loads floors and the building's sensors.
            if (SelectedBuildingSearch != null)
            {
                SelectedFloorSearch = null;

                EnableFloorSearch = true;

                ListPaginationReset();
                await GetFloorInfo();
                await GetSensors();
            }
        }

        /// <summary>
        /// 층 선택 변화
        /// </summary>
        private async void CmdFloorSearchChanged()
        {
            // Every clearing path assigns a null floor. Skipping null keeps those paths from
            // triggering an extra reload.
            if (SelectedFloorSearch != null)
            {
                ListPaginationReset();
                await GetSensors();
            }
        }

        /// <summary>
        /// 데이터 가져오기
        /// </summary>
        /// <returns></returns>
        private async Task GetData_LiveChart()
        {
            // Nothing is fetched without a selected sensor, so the chart keeps its previous
            // series. The query takes the sensor mac and the raw StartDate and EndDate strings.
            if (SelectedSensor != null)
            {
                _lsnLogDataList.Clear();
                _lsnLogDataList = await selectQuery_Postgre.GetLSNData_NormalLog(SelectedSensor.mac, StartDate, EndDate);

                // SetData_LiveChart also runs for an empty result, which leaves the chart with no
                // points.
                SetData_LiveChart(_lsnLogDataList);
            }
        }

        /// <summary>
        /// 데이터 셋팅
        /// </summary>
        /// <param name="logDataObjectList"></param>
        private void SetData_LiveChart(List<LSNLogDataObject> logDataObjectList)
        {
            // Clearing the series and nulling the X limits first lets the axis fall back to
            // automatic limits while the new points are added.
            HybridFireSensor_Series.Clear();

            HybridFireSensor_XAxes[0].MinLimit = null;
            HybridFireSensor_XAxes[0].MaxLimit = null;

            _data_list.Clear();

            // Each log row becomes one chart point. Convert.ToDateTime turns recv_date into a
            // DateTime whose Ticks are the X value of every series.
            for (int i = 0; i < logDataObjectList.Count; i++)
            {
                _data_list.Add(new ChartDataObject()
                {
                    recv_date = Convert.ToDateTime(logDataObjectList[i].recv_date),
                    smoke = logDataObjectList[i].smoke,
                    temper = logDataObjectList[i].temper,
                    battery = logDataObjectList[i].bat
                });
            }

            // Each checked flag adds one line over the same _data_list, mapped to ticks and one
            // field. All lines share Y axis 0, with no point markers and no area fill. A flag
            // change only shows after the next load.
            if (IsChecked_SmokeChart)
            {
                var SmokeSeries = new LineSeries<ChartDataObject>
                {
                    Values = _data_list,
                    Mapping = (item, index) => new Coordinate(item.recv_date.Ticks, item.smoke),

                    Name = "연기",
                    Stroke = new SolidColorPaint(new SKColor(66, 165, 244), 2),

                    Fill = null,
                    GeometryFill = null,
                    GeometryStroke = null,

                    ScalesYAt = 0
                };

                HybridFireSensor_Series.Add(SmokeSeries);
            }


            if (IsChecked_TemperChart)
            {
                var TemperSeries = new LineSeries<ChartDataObject>
                {
                    Values = _data_list,
                    Mapping = (item, index) => new Coordinate(item.recv_date.Ticks, item.temper),

                    Name = "온도",
                    Stroke = new SolidColorPaint(new SKColor(254, 192, 7), 2),

                    Fill = null,
                    GeometryFill = null,
                    GeometryStroke = null,

                    ScalesYAt = 0
                };

                HybridFireSensor_Series.Add(TemperSeries);
            }


            if (IsChecked_BatteryChart)
            {
                var BatterySeries = new LineSeries<ChartDataObject>
                {
                    Values = _data_list,
                    Mapping = (item, index) => new Coordinate(item.recv_date.Ticks, item.battery),

                    Name = "배터리",
                    Stroke = new SolidColorPaint(new SKColor(29, 219, 22), 2),

                    Fill = null,
                    GeometryFill = null,
                    GeometryStroke = null,

                    ScalesYAt = 0
                };

                HybridFireSensor_Series.Add(BatterySeries);
            }

            // With rows present, the X range is pinned to the earliest and latest receive times,
            // so the lines span the full width. With no rows the limits stay null.
            if (_data_list.Any())
            {
                var minTick = _data_list.Min(x => x.recv_date).Ticks;
                var maxTick = _data_list.Max(x => x.recv_date).Ticks;

                HybridFireSensor_XAxes[0].MinLimit = minTick;
                HybridFireSensor_XAxes[0].MaxLimit = maxTick;
            }
        }

        /// <summary>
        /// 페이지 로드
        /// </summary>
        private async void CmdPageLoaded()
        {
            // The dates currently held are normalised and checked first. If either fails to parse,
            // an error is shown and nothing loads, even though both would be reset to today
            // further down.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow msgbox1 = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                msgbox1.ShowDialog();
                return;
            }

            ListPaginationReset();

            // Clearing building and floor and resetting the text and dates to today gives every
            // page load the same starting filter.
            SelectedBuildingSearch = null;
            SelectedFloorSearch = null;
            TxtMacAndNameSearch = "";
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");

            // Level 1 has no preselected site, so it loads the sensor list directly. Other levels
            // get their list through the site auto-selection inside GetSiteInfo.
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
        /// 검색 버튼 클릭
        /// </summary>
        private async void CmdSearch()
        {
            ListPaginationReset();
            await GetSensors();
        }

        /// <summary>
        /// 검색 초기화 버튼 클릭
        /// </summary>
        private async void CmdSearchReset()
        {
            // Higher levels keep more of their fixed filters. Level 3 clears only the floor. Level
            // 2 also clears the building and disables floors. Level 1 also clears the site and
            // disables buildings. Levels above 3 clear none of the three.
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

            // The list is reloaded with whatever filters remain. The chart is not refreshed here.
            ListPaginationReset();
            TxtMacAndNameSearch = "";
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");

            await GetSensors();
        }







        /// <summary>
        /// 센서 목록 리스트(라이브차트 미표출)
        /// </summary>
        private async void CmdSensorChanged()
        {
            if (SelectedSensor == null)
            {
                // A null selection only hides the chart. The last series stay in the collection.
                Visi_ChartUI = Visibility.Collapsed;
            }
            else
            {
                // The sensor type sets which of smoke and temperature can be shown. LSN-404L and
                // LSN-405L lock smoke off and temperature on; LSN-406L does the reverse. Other
                // types keep the previous flags, and battery is never touched.
                switch (SelectedSensor.type)
                {
                    case "LSN-404L":
                    case "LSN-405L":
                        //차트 셋팅
                        IsChecked_SmokeChart = false;
                        IsEnable_SmokeChart = false;

                        IsChecked_TemperChart = true;
                        IsEnable_TemperChart = true;
                        break;
                    case "LSN-406L":
                        IsChecked_SmokeChart = true;
                        IsEnable_SmokeChart = true;

                        IsChecked_TemperChart = false;
                        IsEnable_TemperChart = false;
                        break;
                }

                Visi_ChartUI = Visibility.Visible;

                // Each newly selected sensor starts with today's date as both start and end before
                // its logs are loaded.
                EndDate = DateTime.Now.ToString("yyyy-MM-dd");
                StartDate = DateTime.Now.ToString("yyyy-MM-dd");

                await GetData_LiveChart();
            }
        }

        /// <summary>
        /// 연기 체크박스 클릭
        /// </summary>
        private async void CmdChartChanged()
        {
            // Blank dates are rejected first. Text that is not blank but also not a date is
            // rejected by TryParse with the same message.
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow msgbox1 = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                msgbox1.ShowDialog();
                return;
            }

            if (!DateTime.TryParse(StartDate, out DateTime sdate) || !DateTime.TryParse(EndDate, out DateTime edate))
            {
                MessageBoxWindow msgbox2 = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                msgbox2.ShowDialog();
                return;
            }

            // A start after the end shows an error and resets both dates to today. There is no
            // return, so the chart still reloads with today's range.
            if (sdate > edate)
            {
                MessageBoxWindow msgbox1 = new MessageBoxWindow("에러", "시작일이 종료일보다 이후입니다.", "");
                msgbox1.ShowDialog();
                EndDate = DateTime.Now.ToString("yyyy-MM-dd");
                StartDate = DateTime.Now.ToString("yyyy-MM-dd");
            }

            // 1. UI에 보여줄 스트링
            StartDate = IsValidDateFormatRetStr(StartDate);
            // EndDate, like StartDate just above, is rewritten as yyyy-MM-dd so the fields and the
            // query use the same form. Both already parsed above, so neither becomes empty.
            EndDate = IsValidDateFormatRetStr(EndDate);

            // 1. LiveChart 데이터 가져오기 및 세팅
            await GetData_LiveChart();
        }


        /// <summary>
        /// 센서 리스트 페이지 컨트롤
        /// </summary>
        /// <param name="parameter"></param>
        private async void CmdListPageControl(string parameter)
        {
            // 1 jumps to the first page, 2 steps back, 3 steps forward and 4 jumps to the last
            // page. Convert.ToInt32 turns a null parameter into 0, which matches no branch and
            // returns below. Text that is not a number throws.
            int num = Convert.ToInt32(parameter);

            // |<<<
            if (num == 1)
            {
                // Already on page 1: return without reloading. Otherwise go back to group 1, let
                // getPageVisibility size it, and number the buttons 1 to 5.
                if (CurrentPage == 1) { return; }
                else
                {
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
            }

            // <
            if (num == 2)
            {
                // Page 1 has nothing before it, so there is no change and no reload.
                if (CurrentPage == 1) { return; }
                else
                {
                    // On button 1 the step back crosses into the previous group: button 5 is
                    // checked and the buttons are numbered down from the new page. For example,
                    // page 11 in group 3 becomes page 10 in group 2, with buttons 6 to 10. On any
                    // other button only the check moves one button left.
                    if (IsCheckPageBtn1)
                    {
                        IsCheckPageBtn5 = true;

                        CurrentPage -= 1;
                        _pageBtnGroupCount--;
                        getPageVisibility();
                        NumPageBtn5 = CurrentPage;
                        NumPageBtn4 = CurrentPage - 1;
                        NumPageBtn3 = CurrentPage - 2;
                        NumPageBtn2 = CurrentPage - 3;
                        NumPageBtn1 = CurrentPage - 4;
                    }
                    else if (IsCheckPageBtn2) { IsCheckPageBtn1 = true; CurrentPage -= 1; }
                    else if (IsCheckPageBtn3) { IsCheckPageBtn2 = true; CurrentPage -= 1; }
                    else if (IsCheckPageBtn4) { IsCheckPageBtn3 = true; CurrentPage -= 1; }
                    else if (IsCheckPageBtn5) { IsCheckPageBtn4 = true; CurrentPage -= 1; }
                }
            }

            // >
            if (num == 3)
            {
                // Already on or past the last page: no move and no reload.
                if (CurrentPage >= LastPage) { return; }
                else
                {
                    // Within a group, only the check moves one button right. From button 5 the
                    // page enters the next group: getPageVisibility hides buttons past LastPage,
                    // then the numbers run up from the new page. For example, page 10 in group 2
                    // with LastPage 12 moves to page 11 in group 3, with buttons 11 and 12
                    // visible.
                    if (IsCheckPageBtn1) { IsCheckPageBtn2 = true; CurrentPage += 1; }
                    else if (IsCheckPageBtn2) { IsCheckPageBtn3 = true; CurrentPage += 1; }
                    else if (IsCheckPageBtn3) { IsCheckPageBtn4 = true; CurrentPage += 1; }
                    else if (IsCheckPageBtn4) { IsCheckPageBtn5 = true; CurrentPage += 1; }
                    else if (IsCheckPageBtn5)
                    {
                        IsCheckPageBtn1 = true;

                        CurrentPage += 1;
                        _pageBtnGroupCount++;
                        getPageVisibility();
                        NumPageBtn1 = CurrentPage;
                        NumPageBtn2 = CurrentPage + 1;
                        NumPageBtn3 = CurrentPage + 2;
                        NumPageBtn4 = CurrentPage + 3;
                        NumPageBtn5 = CurrentPage + 4;
                    }
                }
            }

            // >>>
            if (num == 4)
            {
                if (CurrentPage >= LastPage) { return; }
                else
                {
                    // Jump to the last page and to the group holding it, which is LastPage divided
                    // by 5 rounded up. LastPage 12 gives 12/5 + 1 = 3; LastPage 10 gives 2.
                    CurrentPage = LastPage;

                    if (LastPage % 5 > 0)
                    {
                        _pageBtnGroupCount = LastPage / 5 + 1;
                    }
                    else
                    {
                        _pageBtnGroupCount = LastPage / 5;
                    }

                    // With five pages or fewer the group stays the first. The visibility already
                    // set by SetSensors is kept.
                    if (LastPage > 5) { getPageVisibility(); }

                    // The right-most visible button holds the last page and the others count down
                    // from it. For LastPage 12, buttons 1 and 2 are visible, so button 2 shows 12,
                    // button 1 shows 11, and button 2 is checked. For LastPage 10, the test 10 <
                    // 10 fails, so all five show 6 to 10.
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
            }

            // Any other number leaves without a reload. Moves that get this far keep the count and
            // pager layout, so _totalRefresh is cleared before fetching the new page.
            if (num < 1 || num > 4)
            {
                return;
            }

            _totalRefresh = false;
            await GetSensors();
        }

        /// <summary>
        /// 센서 리스트 페이지 변화
        /// </summary>
        /// <param name="parameter"></param>
        private async void CmdListPageChange(object parameter) // 1, 2, 3, 4, 5 - page buttons
        {
            // The parameter is used as the page number itself: it is compared with CurrentPage and
            // then assigned to it. Choosing the page already shown does nothing; otherwise the new
            // page is fetched without re-counting.
            if (Convert.ToInt32(parameter) == CurrentPage) { return; }

            CurrentPage = Convert.ToInt32(parameter);
            _totalRefresh = false;
            await GetSensors();
        }

        /// <summary>
        /// 센서 리스트 정렬 변화
        /// </summary>
        /// <param name="parameter"></param>
        private async void CmdListOrderChange(string parameter) // order changed
        {
            // Codes 1 to 5 pick mac, name, site, building or floor name as the sort column; any
            // other code returns without reloading. The direction toggles on every accepted call,
            // so switching to a new column also reverses it. CurrentPage is kept, so the same page
            // number reloads in the new order.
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

        /// <summary>
        /// 센서 가져오기
        /// </summary>
        private async Task GetSensors() // 센서 목록 불러오기
        {
            // The count runs only on a full refresh. It uses the same text, fixed "전체" value and
            // site, building and floor arguments as the list query below.
            if (_totalRefresh)
            {
                Total = await selectQuery_Postgre.GetHybridFireSensorCountAsync(
                    TxtMacAndNameSearch, "전체",
                    SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch);
            }

            var sensors = new List<SOLDERASensorDataObject>();

            // Fetches one page using CurrentPage, the sort column and direction, the same filters,
            // and a page size of 5. That 5 matches the page size hard-coded in SetSensors and
            // getPageVisibility, so all must change together.
            sensors = await selectQuery_Postgre.GetHybridFireSensorDataListAsync(CurrentPage, _listOrderColumn, _listOrderState, TxtMacAndNameSearch, "전체", SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, 5);

            SetSensors(sensors);
        }

        /// <summary>
        /// 센서 정보 리스트 셋
        /// </summary>
        /// <param name="sensorDataList">센서 정보</param>
        private void SetSensors(List<SOLDERASensorDataObject> sensorDataList)
        {
            if (_totalRefresh)
            {
                // On a full refresh, LastPage is Total divided by 5, rounded up: 12 rows give 3
                // pages, 10 rows give 2, 0 rows give 0. Visibility is then set for group 1 and
                // button 1 is checked, matching CurrentPage 1 from ListPaginationReset.
                if (Total % 5 > 0)
                {
                    LastPage = Total / 5 + 1;
                }
                else
                {
                    LastPage = Total / 5;
                }

                getPageVisibility();
                IsCheckPageBtn1 = true;
            }

            // The list is rebuilt from new objects. SequenceNum is the row's position across all
            // pages, so rows 0 to 4 of page 3 are numbered 11 to 15.
            Sensors.Clear();

            for (int i = 0; i < sensorDataList.Count; i++)
            {
                Sensors.Add(
                    new SOLDERASensorDataObject(sensorDataList[i].mac, sensorDataList[i].type, sensorDataList[i].create_date)
                    {
                        SequenceNum = CurrentPage * 5 - 5 + i + 1,
                        name = sensorDataList[i].name,
                        site_name = sensorDataList[i].site_name,
                        building_name = sensorDataList[i].building_name,
                        floor_name = sensorDataList[i].floor_name,
                        update_date = sensorDataList[i].update_date,
                    }
                );
            }
        }

        /// <summary>
        /// Sets which buttons show for the current group. When the group is the last one, it also
        /// numbers the visible buttons upward from CurrentPage, so callers must have CurrentPage on
        /// the group's first page or renumber afterwards, as the last-page jump does.
        /// </summary>
        internal void getPageVisibility()
        {
            // LastPage below group*5 means this is the last group, and LastPage % 5 gives how many
            // of its pages exist. For example, LastPage 13 in group 3 leaves three visible buttons
            // for pages 11 to 13.
            if (LastPage < _pageBtnGroupCount * 5)
            {
                if (LastPage % 5 == 1)
                {
                    NumPageBtn1 = CurrentPage;

                    Visi_PageBtn1 = Visibility.Visible;
                    Visi_PageBtn2 = Visibility.Collapsed;
                    Visi_PageBtn3 = Visibility.Collapsed;
                    Visi_PageBtn4 = Visibility.Collapsed;
                    Visi_PageBtn5 = Visibility.Collapsed;
                    return;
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
                    return;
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
                    return;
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
                    return;
                }
                else
                {
                    // A remainder of 0 reaches this branch and shows all five buttons, numbered
                    // from CurrentPage.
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
                    return;
                }
            }
            else
            {
                // The group lies fully within LastPage, so all five buttons show and the numbers
                // are left to the caller.
                Visi_PageBtn1 = Visibility.Visible;
                Visi_PageBtn2 = Visibility.Visible;
                Visi_PageBtn3 = Visibility.Visible;
                Visi_PageBtn4 = Visibility.Visible;
                Visi_PageBtn5 = Visibility.Visible;
            }
        }

        /// <summary>
        /// Parses with DateTime.TryParse under the current culture and returns the date part as
        /// yyyy-MM-dd, dropping any time of day. Text that does not parse comes back empty, which
        /// callers treat as an invalid date.
        /// </summary>
        private string IsValidDateFormatRetStr(string input)
        {
            if (DateTime.TryParse(input, out DateTime dtime))
            {
                return dtime.ToString("yyyy-MM-dd");
            }
            else { return ""; }
        }
        #endregion
    }
}
