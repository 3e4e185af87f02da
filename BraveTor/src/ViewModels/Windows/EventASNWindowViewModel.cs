/*
 * Shows one sensor's details in a WPF panel. It loads the sensor's current reading, filter
 * settings, recent alarms and maintenance records through a database query helper and exposes them
 * as bindable strings and collections. A LiveCharts line chart of flame, smoke and temperature is
 * filled with history by ResetLiveChart_ASN. A two-second DispatcherTimer then scrolls it: each
 * tick re-queries the sensor, appends one point and drops the oldest. Loads run from the window's
 * Loaded event or OpenForSensor through GetEventASNData into EventASN_WindowUpdate, and a shared
 * request counter lets a load started for an earlier sensor drop its result. The timer's Tick
 * handler is attached on the first start; the visibility command stops the timer and Dispose
 * detaches the handler.
 */
using FFmpeg.AutoGen;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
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
using System.Windows.Threading;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// Created together with its window and the location and login context; OpenForSensor reuses
    /// the same instance to show a different sensor.
    /// </summary>
    class EventASNWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every instance; the typeface is read once from the font file under the
        /// application's base directory and used for axis labels, tooltips and legend text.
        /// </summary>
        private static readonly SKTypeface _pretendard =
            SKTypeface.FromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Fonts", "Pretendard-SemiBold.ttf"));

        /// <summary>
        /// Bound visibility of the whole panel; it defaults to Visible because that is the enum's
        /// zero value, and CmdWindowVisibilityChanged starts or stops the chart timer from it.
        /// </summary>
        private Visibility _VISI_EventASNWindow;
        public Visibility VISI_EventASNWindow
        {
            get => _VISI_EventASNWindow;
            set
            {
                // Setters with this check raise PropertyChanged only on a real change, so repeated
                // refreshes with equal strings do not make the view re-render; strings compare by
                // value.
                if (_VISI_EventASNWindow != value)
                {
                    _VISI_EventASNWindow = value;
                    OnPropertyChanged(nameof(VISI_EventASNWindow));
                }
            }
        }

        /// <summary>
        /// Toggled by the expand and collapse commands together with the two button visibilities
        /// below.
        /// </summary>
        private bool _IsExpandBoard;
        public bool IsExpandBoard
        {
            get => _IsExpandBoard;
            set
            {
                if (_IsExpandBoard != value)
                {
                    _IsExpandBoard = value;
                    OnPropertyChanged(nameof(IsExpandBoard));
                }
            }
        }

        /// <summary>
        /// Starts as Visible, the enum's zero value, while the constructor sets VISI_CollapseButton
        /// to Collapsed, so exactly one of the two buttons shows; the two commands keep that
        /// pairing.
        /// </summary>
        private Visibility _VISI_ExpandButton;
        public Visibility VISI_ExpandButton
        {
            get => _VISI_ExpandButton;
            set
            {
                if (_VISI_ExpandButton != value)
                {
                    _VISI_ExpandButton = value;
                    OnPropertyChanged(nameof(VISI_ExpandButton));
                }
            }
        }

        private Visibility _VISI_CollapseButton;
        public Visibility VISI_CollapseButton
        {
            get => _VISI_CollapseButton;
            set
            {
                if (_VISI_CollapseButton != value)
                {
                    _VISI_CollapseButton = value;
                    OnPropertyChanged(nameof(VISI_CollapseButton));
                }
            }
        }

        private string _StatusMsg;
        public string StatusMsg
        {
            get => _StatusMsg;
            set
            {
                if (_StatusMsg != value)
                {
                    _StatusMsg = value;
                    OnPropertyChanged(nameof(StatusMsg));
                }
            }
        }

        private string _CreateDate;
        public string CreateDate
        {
            get => _CreateDate;
            set
            {
                if (_CreateDate != value) 
                {
                    _CreateDate = value;
                    OnPropertyChanged(nameof(CreateDate));
                }
            }
        }

        private string _UpdateDate;
        public string UpdateDate
        {
            get => _UpdateDate;
            set
            {
                if (_UpdateDate != value)
                {
                    _UpdateDate = value;
                    OnPropertyChanged(nameof(UpdateDate));
                }
            }
        }

        private string _SensorVersion;
        public string SensorVersion
        {
            get => _SensorVersion;
            set
            {
                if (_SensorVersion != value)
                {
                    _SensorVersion = value;
                    OnPropertyChanged(nameof(SensorVersion));
                }
            }
        }

        private string _SensorSite;
        public string SensorSite
        {
            get => _SensorSite;
            set
            {
                if (_SensorSite != value)
                {
                    _SensorSite = value;
                    OnPropertyChanged(nameof(SensorSite));
                }
            }
        }

        private string _SensorBuilding;
        public string SensorBuilding
        {
            get => _SensorBuilding;
            set
            {
                if (_SensorBuilding != value)
                {
                    _SensorBuilding = value;
                    OnPropertyChanged(nameof(SensorBuilding));
                }
            }
        }

        private string _SensorFloor;
        public string SensorFloor
        {
            get => _SensorFloor;
            set
            {
                if (_SensorFloor != value)
                {
                    _SensorFloor = value;
                    OnPropertyChanged(nameof(SensorFloor));
                }
            }
        }

        /// <summary>
        /// Initialized to "0" rather than empty; EventASN_WindowUpdate overwrites it with the
        /// battery value's ToString.
        /// </summary>
        private string _SensorBattery;
        public string SensorBattery
        {
            get => _SensorBattery;
            set
            {
                if (_SensorBattery != value)
                {
                    _SensorBattery = value;
                    OnPropertyChanged(nameof(SensorBattery));
                }
            }
        }

        /// <summary>
        /// Shows "-" until a parsable receive time arrives; a receive time equal to the fixed
        /// timestamp compared in EventASN_WindowUpdate is shown as an empty string instead.
        /// </summary>
        private string _RecvDate;
        public string RecvDate
        {
            get => _RecvDate;
            set
            {
                if (_RecvDate != value)
                {
                    _RecvDate = value;
                    OnPropertyChanged(nameof(RecvDate));
                }
            }
        }

        /// <summary>
        /// The flame, smoke and temperature strings are also what OnAsn400mTimerTick parses back
        /// into numbers to extend the chart, so their format must stay parsable by double.TryParse
        /// in the current culture.
        /// </summary>
        private string _SensorFlame;
        public string SensorFlame
        {
            get => _SensorFlame;
            set
            {
                if (_SensorFlame != value)
                {
                    _SensorFlame = value;
                    OnPropertyChanged(nameof(SensorFlame));
                }
            }
        }

        private string _SensorSmoke;
        public string SensorSmoke
        {
            get => _SensorSmoke;
            set
            {
                if (_SensorSmoke != value)
                {
                    _SensorSmoke = value;
                    OnPropertyChanged(nameof(SensorSmoke));
                }
            }
        }

        private string _SensorTemp;
        public string SensorTemp
        {
            get => _SensorTemp;
            set
            {
                if (_SensorTemp != value)
                {
                    _SensorTemp = value;
                    OnPropertyChanged(nameof(SensorTemp));
                }
            }
        }

        private string _SensorDifftemp;
        public string SensorDifftemp
        {
            get => _SensorDifftemp;
            set
            {
                if (_SensorDifftemp != value)
                {
                    _SensorDifftemp = value;
                    OnPropertyChanged(nameof(SensorDifftemp));
                }
            }
        }

        private string _SensorRSSI;
        public string SensorRSSI
        {
            get => _SensorRSSI;
            set
            {
                if (_SensorRSSI != value)
                {
                    _SensorRSSI = value;
                    OnPropertyChanged(nameof(SensorRSSI));
                }
            }
        }

        /// <summary>
        /// Threshold strings come straight from the sensor row through ToString, with no padding or
        /// rounding.
        /// </summary>
        private string _SensorFlameThresh;
        public string SensorFlameThresh
        {
            get => _SensorFlameThresh;
            set
            {
                if (_SensorFlameThresh != value)
                {
                    _SensorFlameThresh = value;
                    OnPropertyChanged(nameof(SensorFlameThresh));
                }
            }
        }

        private string _SensorFlameKeepThresh;
        public string SensorFlameKeepThresh
        {
            get => _SensorFlameKeepThresh;
            set
            {
                if (_SensorFlameKeepThresh != value)
                {
                    _SensorFlameKeepThresh = value;
                    OnPropertyChanged(nameof(SensorFlameKeepThresh));
                }
            }
        }

        private string _SensorSmokeThresh;
        public string SensorSmokeThresh
        {
            get => _SensorSmokeThresh;
            set
            {
                if (_SensorSmokeThresh != value)
                {
                    _SensorSmokeThresh = value;
                    OnPropertyChanged(nameof(SensorSmokeThresh));
                }
            }
        }

        private string _SensorTempThresh;
        public string SensorTempThresh
        {
            get => _SensorTempThresh;
            set
            {
                if (_SensorTempThresh != value)
                {
                    _SensorTempThresh = value;
                    OnPropertyChanged(nameof(SensorTempThresh));
                }
            }
        }
        private string _SensorDifftempThresh;
        public string SensorDifftempThresh
        {
            get => _SensorDifftempThresh;
            set
            {
                if (_SensorDifftempThresh != value)
                {
                    _SensorDifftempThresh = value;
                    OnPropertyChanged(nameof(SensorDifftempThresh));
                }
            }
        }

        private string _SeqCurrent;
        public string SeqCurrent
        {
            get => _SeqCurrent;
            set
            {
                if (_SeqCurrent != value)
                {
                    _SeqCurrent = value;
                    OnPropertyChanged(nameof(SeqCurrent));
                }
            }
        }

        private string _SeqRecvNum;
        public string SeqRecvNum
        {
            get => _SeqRecvNum;
            set
            {
                if (_SeqRecvNum != value)
                {
                    _SeqRecvNum = value;
                    OnPropertyChanged(nameof(SeqRecvNum));
                }
            }
        }

        /// <summary>
        /// Receive rate as a whole-number percentage string; the calculation is in
        /// EventASN_WindowUpdate.
        /// </summary>
        private string _SeqRate;
        public string SeqRate
        {
            get => _SeqRate;
            set
            {
                if (_SeqRate != value)
                {
                    _SeqRate = value;
                    OnPropertyChanged(nameof(SeqRate));
                }
            }
        }

        /// <summary>
        /// True when the sensor row's mapping_cctv_id is nonzero.
        /// </summary>
        private bool _mapping_cctv_yn;
        public bool Mapping_cctv_yn
        {
            get => _mapping_cctv_yn;
            set
            {
                if (_mapping_cctv_yn != value)
                {
                    _mapping_cctv_yn = value;
                    OnPropertyChanged(nameof(Mapping_cctv_yn));
                }
            }
        }

        private string _mapping_cctv_name;
        public string Mapping_cctv_name
        {
            get => _mapping_cctv_name;
            set
            {
                if (_mapping_cctv_name != value)
                {
                    _mapping_cctv_name = value;
                    OnPropertyChanged(nameof(Mapping_cctv_name));
                }
            }
        }

        /// <summary>
        /// The refresh path never calls this setter; SetRecentAlarmDataList clears and refills the
        /// existing instance, so a binding to the original collection keeps working.
        /// </summary>
        private ObservableCollection<AlarmDataObject> _recentAlarms_ASN;
        public ObservableCollection<AlarmDataObject> RecentAlarms_ASN
        {
            get => _recentAlarms_ASN;
            set
            {
                if (_recentAlarms_ASN != value)
                {
                    _recentAlarms_ASN = value;
                    OnPropertyChanged(nameof(RecentAlarms_ASN));
                }
            }
        }

        /// <summary>
        /// Unlike the alarm list, this collection is replaced as a whole by
        /// GetRecentMaintenanceData; the reference comparison raises PropertyChanged whenever a new
        /// list object arrives.
        /// </summary>
        private ObservableCollection<MaintenanceDataObject> _recentMaintenance;
        public ObservableCollection<MaintenanceDataObject> RecentMaintenance
        {
            get => _recentMaintenance;
            set
            {
                if (_recentMaintenance != value)
                {
                    _recentMaintenance = value;
                    OnPropertyChanged(nameof(RecentMaintenance));
                }
            }
        }

        /// <summary>
        /// The filter time strings have no equality check and notify on every assignment, and
        /// EventASN_WindowUpdate assigns them on every refresh that has a filter row.
        /// </summary>
        private string _FlameSetTime;
        public string FlameSetTime
        {
            get => _FlameSetTime;
            set
            {
                _FlameSetTime = value;
                OnPropertyChanged(nameof(FlameSetTime));
            }
        }

        private string _FlameSetMin;
        public string FlameSetMin
        {
            get => _FlameSetMin;
            set
            {
                _FlameSetMin = value;
                OnPropertyChanged(nameof(FlameSetMin));
            }
        }

        private string _FlameRelTime;
        public string FlameRelTime
        {
            get => _FlameRelTime;
            set
            {
                _FlameRelTime = value;
                OnPropertyChanged(nameof(FlameRelTime));
            }
        }

        private string _FlameRelMin;
        public string FlameRelMin
        {
            get => _FlameRelMin;
            set
            {
                _FlameRelMin = value;
                OnPropertyChanged(nameof(FlameRelMin));
            }
        }

        private string _SmokeSetTime;
        public string SmokeSetTime
        {
            get => _SmokeSetTime;
            set
            {
                _SmokeSetTime = value;
                OnPropertyChanged(nameof(SmokeSetTime));
            }
        }

        private string _SmokeSetMin;
        public string SmokeSetMin
        {
            get => _SmokeSetMin;
            set
            {
                _SmokeSetMin = value;
                OnPropertyChanged(nameof(SmokeSetMin));
            }
        }

        private string _SmokeRelTime;
        public string SmokeRelTime
        {
            get => _SmokeRelTime;
            set
            {
                _SmokeRelTime = value;
                OnPropertyChanged(nameof(SmokeRelTime));
            }
        }

        private string _SmokeRelMin;
        public string SmokeRelMin
        {
            get => _SmokeRelMin;
            set
            {
                _SmokeRelMin = value;
                OnPropertyChanged(nameof(SmokeRelMin));
            }
        }

        private string _TemperSetTime;
        public string TemperSetTime
        {
            get => _TemperSetTime;
            set
            {
                _TemperSetTime = value;
                OnPropertyChanged(nameof(TemperSetTime));
            }
        }

        private string _TemperSetMin;
        public string TemperSetMin
        {
            get => _TemperSetMin;
            set
            {
                _TemperSetMin = value;
                OnPropertyChanged(nameof(TemperSetMin));
            }
        }
        private string _TemperRelTime;
        public string TemperRelTime
        {
            get => _TemperRelTime;
            set
            {
                _TemperRelTime = value;
                OnPropertyChanged(nameof(TemperRelTime));
            }
        }

        private string _TemperRelMin;
        public string TemperRelMin
        {
            get => _TemperRelMin;
            set
            {
                _TemperRelMin = value;
                OnPropertyChanged(nameof(TemperRelMin));
            }
        }

        /// <summary>
        /// All commands are created in the constructor with RelayCommand; only
        /// MaintenanceAddCommand has a public setter.
        /// </summary>
        public ICommand WindowVisibilityChangedCommand { get; }
        public ICommand CloseButtonClickCommand { get; }
        public ICommand ExpandButtonClickCommand { get; }
        public ICommand CollapseButtonClickCommand { get; }
        public ICommand MaintenanceAddCommand { get; set; }
        /// <summary>
        /// Set once by ASN400M_SetLiveChart. Its three LineSeries hold references to _flameValues,
        /// _smokeValues and _temperValues, so edits to those lists redraw the chart without
        /// replacing this collection.
        /// </summary>
        private ObservableCollection<ISeries> _ASN_Series;
        public ObservableCollection<ISeries> ASN_Series
        {
            get => _ASN_Series;
            set
            {
                _ASN_Series = value;
                OnPropertyChanged(nameof(ASN_Series));
            }
        }
        /// <summary>
        /// Index 0 is the only X axis. Its Labels collection gets one time string per point, and
        /// its MaxLimit is reset to the label count after each change, so labels and points stay
        /// aligned.
        /// </summary>
        private ObservableCollection<Axis> _ASN_Series_XAxes = new ObservableCollection<Axis>();
        public ObservableCollection<Axis> ASN_Series_XAxes
        {
            get => _ASN_Series_XAxes;
            set
            {
                if (_ASN_Series_XAxes != value)
                {
                    _ASN_Series_XAxes = value;
                    OnPropertyChanged(nameof(ASN_Series_XAxes));
                }
            }
        }
        /// <summary>
        /// Two Y axes: index 0 on the left for smoke and temperature, index 1 on the right for
        /// flame, matching each series' ScalesYAt.
        /// </summary>
        private ObservableCollection<Axis> _ASN_Series_YAxes = new ObservableCollection<Axis>();
        public ObservableCollection<Axis> ASN_Series_YAxes
        {
            get => _ASN_Series_YAxes;
            set
            {
                if (_ASN_Series_YAxes != value)
                {
                    _ASN_Series_YAxes = value;
                    OnPropertyChanged(nameof(ASN_Series_YAxes));
                }
            }
        }

        /// <summary>
        /// Point lists for the chart; ResetLiveChart_ASN and the timer tick change all three and
        /// the X labels together, so their counts stay equal.
        /// </summary>
        private ObservableCollection<double> _flameValues = new ObservableCollection<double>();
        private ObservableCollection<double> _smokeValues = new ObservableCollection<double>();
        private ObservableCollection<double> _temperValues = new ObservableCollection<double>();

        /// <summary>
        /// The single query object behind every database read in this class.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private EventASNWindow _eventASN_Window;

        /// <summary>
        /// Public location and login fields. OpenForSensor overwrites the three names and the floor
        /// id, while site id, building id and login id keep their constructor values.
        /// </summary>
        public string _site_name;
        public string _building_name;
        public string _floor_name;
        public string _login_id;
        public int _site_id;
        public int _building_id;
        public int _floor_id;
        /// <summary>
        /// MAC of the sensor shown; GetEventASNData and ResetLiveChart_ASN query by it, and
        /// EventASN_WindowUpdate replaces it with the MAC of the loaded row.
        /// </summary>
        public uint _mac;
        /// <summary>
        /// Latest sensor row; only GetEventASNData assigns it, after its version check, and it may
        /// be null when the query returns nothing.
        /// </summary>
        private SOLDERASensorDataObject _sensorData;
        public SOLDERASensorDataObject sensorData
        {
            get => _sensorData;
            set
            {
                _sensorData = value;
                OnPropertyChanged(nameof(sensorData));
            }
        }
        /// <summary>
        /// Latest filter row for the MAC; when it is null, EventASN_WindowUpdate leaves the filter
        /// strings as they were.
        /// </summary>
        private FilterDataObject _filterDataObject;
        public FilterDataObject filterDataObject
        {
            get => _filterDataObject;
            set
            {
                _filterDataObject = value;
                OnPropertyChanged(nameof(filterDataObject));
            }
        }
        

        private int _userLevel;
        public int UserLevel
        {
            get => _userLevel;
            set
            {
                _userLevel = value;
                OnPropertyChanged(nameof(UserLevel));
            }
        }
        /// <summary>
        /// Drives the live chart; ASN400M_WorkLiveChart gives it a two-second interval and its Tick
        /// handler, and Dispose sets the field to null.
        /// </summary>
        private DispatcherTimer _asn400m_timer = new DispatcherTimer();
        /// <summary>
        /// Set on the first start so the Tick handler is attached only once; without it each
        /// showing of the panel would add another subscription, and each tick would append several
        /// points.
        /// </summary>
        private bool _asn400m_IsTimerTick = false;
        /// <summary>
        /// Raised by OpenForSensor, so a load that started for the previous sensor drops its
        /// result.
        /// </summary>
        private int _sensorRequestVersion;

        /// <summary>
        /// Line paints with a stroke width of 2, colored from application brush resources; these
        /// field initializers run before the constructor body, so the resources must already exist
        /// when the view model is created.
        /// </summary>
        private SolidColorPaint flamePaint = new SolidColorPaint(GetBrushColor("AlarmTextBrush"), 2f);
        private SolidColorPaint smokePaint = new SolidColorPaint(GetBrushColor("GatewayBorderBrush"), 2f);
        private SolidColorPaint temperPaint = new SolidColorPaint(GetBrushColor("TagAlarmTextBrush"), 2f);
        /// <summary>
        /// One label paint shared by both Y axes, using the shared typeface.
        /// </summary>
        private SolidColorPaint axisPaint = new SolidColorPaint(GetBrushColor("GrayBrush")) { SKTypeface = _pretendard };  //x, y 축
        /// <summary>
        /// Tracks the open maintenance editor so CmdMaintenanceAdd does not create a second one;
        /// the window's Closed handler resets it to null.
        /// </summary>
        private MaintenanceEditWindow maintenanceEditWindow;
        private MaintenanceEditWindowViewModel maintenanceEditWindowViewModel;

        /// <summary>
        /// Looks up a brush in the application resources, casts it to SolidColorBrush and copies
        /// its red, green, blue and alpha bytes into a SkiaSharp color. A missing key or a brush of
        /// another type throws, which fails construction.
        /// </summary>
        private static SKColor GetBrushColor(string resourceKey)
        {
            var color = ((SolidColorBrush)Application.Current.Resources[resourceKey]).Color;
            return new SKColor(color.R, color.G, color.B, color.A);
        }

        /// <summary>
        /// Fields are set directly rather than through the properties, so no change notifications
        /// fire during construction; only UserLevel goes through its setter. The window must
        /// already contain asn_chart, whose tooltip and legend paints are set here. The axes and
        /// series are built before any data arrives.
        /// </summary>
        public EventASNWindowViewModel(EventASNWindow eventASN_Window, string site_name, string building_name, string floor_name, int site_id, int building_id, int floor_id, uint mac, string login_id, int user_level)
        {
            // The expand button keeps its default Visible, so the panel starts with the board not
            // expanded.
            _VISI_CollapseButton = Visibility.Collapsed;

            _StatusMsg = "";
            _CreateDate = "";
            _UpdateDate = "";
            _SensorVersion = "";
            _SensorSite = "";
            _SensorBuilding = "";
            _SensorFloor = "";
            _SensorBattery = "0";
            _RecvDate = "-";

            _SensorFlame = "";
            _SensorSmoke = "";
            _SensorTemp = "";
            _SensorDifftemp = "";

            _SensorRSSI = "";

            _SensorFlameThresh = "";
            _SensorFlameKeepThresh = "";
            _SensorSmokeThresh = "";
            _SensorTempThresh = "";
            _SensorDifftempThresh = "";

            _SeqCurrent = "";
            _SeqRecvNum = "";
            _SeqRate = "";

            _mapping_cctv_name = "";

            _recentAlarms_ASN = new ObservableCollection<AlarmDataObject>();
            _recentMaintenance = new ObservableCollection<MaintenanceDataObject>();

            _FlameSetTime = "";
            _FlameSetMin = "";
            _FlameRelTime = "";
            _FlameRelMin = "";
            _SmokeSetTime = "";
            _SmokeSetMin = "";
            _SmokeRelTime = "";
            _SmokeRelMin = "";
            _TemperSetTime = "";
            _TemperSetMin = "";
            _TemperRelTime = "";
            _TemperRelMin = "";

            _eventASN_Window = eventASN_Window;

            _mac = mac;

            _site_name = site_name;
            _building_name = building_name;
            _floor_name = floor_name;
            _site_id = site_id;
            _building_id = building_id;
            _floor_id = floor_id;

            _login_id = login_id;

            UserLevel = user_level;

            // The first data load waits for the window's Loaded event, since a constructor cannot
            // await.
            eventASN_Window.Loaded += EventASN_WindowLoaded;

            WindowVisibilityChangedCommand = new RelayCommand(CmdWindowVisibilityChanged);
            CloseButtonClickCommand = new RelayCommand(CmdCloseButtonClick);
            ExpandButtonClickCommand = new RelayCommand(CmdExpandButtonClick);
            CollapseButtonClickCommand = new RelayCommand(CmdCollapseButtonClick);
            MaintenanceAddCommand = new RelayCommand(CmdMaintenanceAdd);

            _eventASN_Window.asn_chart.TooltipTextPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard };
            _eventASN_Window.asn_chart.LegendTextPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard };

            // Builds the axes and the empty series bound to the value lists; ResetLiveChart_ASN
            // fills them later.
            ASN400M_SetLiveChart();
        }

        /// <summary>
        /// async void because it is an event handler. The try covers only the data load, so a
        /// failed load is logged and the chart history and timer still start.
        /// </summary>
        private async void EventASN_WindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await GetEventASNData();
            }
            catch (Exception ex)
            {
                UpdateLogger.AppError("EventASN EventASN_WindowLoaded 실패: " + ex.Message);
            }
            // Not awaited, because ResetLiveChart_ASN is async void, so the timer can start while
            // the history query is still running.
            ResetLiveChart_ASN();
            ASN400M_StartTimer();
        }

        /// <summary>
        /// Keeps the refresh timer in step with the panel: Visible starts or resumes it, and any
        /// other visibility stops it so no queries run while hidden.
        /// </summary>
        private void CmdWindowVisibilityChanged()
        {
            if (VISI_EventASNWindow == Visibility.Visible)
            {
                ASN400M_StartTimer();
            }
            else
            {
                StopTimer();
            }
        }

        /// <summary>
        /// Switches this view model to another sensor. The request counter is raised before
        /// loading, so any GetEventASNData or EventASN_WindowUpdate still running for the previous
        /// sensor discards its result when it compares versions after its awaits.
        /// </summary>
        internal async Task OpenForSensor(uint mac, string site_name, string building_name, string floor_name, int floor_id)
        {
            try
            {
                _mac = mac;
                _site_name = site_name;
                _building_name = building_name;
                _floor_name = floor_name;
                _floor_id = floor_id;
                _sensorRequestVersion++;

                // The data load is awaited before the chart reset and before the panel is shown,
                // so the panel's fields show the new sensor when it appears.
                await GetEventASNData();
                ResetLiveChart_ASN();
                ASN400M_StartTimer();

                // The panel is shown last; if an earlier step throws, its visibility stays as it
                // was and the error is logged.
                VISI_EventASNWindow = Visibility.Visible;
            }
            catch (Exception ex)
            {

                UpdateLogger.AppError("EventASN OpenForSensor 실패: " + ex.Message);
            }
        }

        /// <summary>
        /// The first call sets the interval and attaches the Tick handler before starting; later
        /// calls only call Start again.
        /// </summary>
        private void ASN400M_StartTimer()
        {
            if (_asn400m_IsTimerTick == false)
            {
                ASN400M_WorkLiveChart();
                _asn400m_timer.Start();
                _asn400m_IsTimerTick = true;
            }
            else
            {
                _asn400m_timer.Start();
            }
        }
        /// <summary>
        /// The null check guards calls made after Dispose has set the timer field to null.
        /// </summary>
        private void StopTimer()
        {
            if (_asn400m_timer != null && _asn400m_timer.IsEnabled)
            {
                _asn400m_timer.Stop();
            }
        }

        /// <summary>
        /// The hidden X axis starts at 0 to 50, and ResetLiveChart_ASN replaces the upper limit
        /// with the point count. The left Y axis spans -20 to 100 in steps of 20 for smoke and
        /// temperature. The right Y axis spans -10 to 50 in steps of 10, without separator lines,
        /// for flame.
        /// </summary>
        private void ASN400M_SetLiveChart()
        {
            //x축
            ASN_Series_XAxes = new ObservableCollection<Axis>()
            {
                new Axis
                {
                // Labels must be a mutable collection, because ResetLiveChart_ASN and the timer
                // tick call Clear, Add and RemoveAt on it through ASN_Series_XAxes[0].
                MinLimit = 0,
                MaxLimit = 50,
                Labels = new ObservableCollection<string>(),
                IsVisible = false
                }
            };
            //y축
            ASN_Series_YAxes = new ObservableCollection<Axis>()
            {
                new Axis
                {
                    // ForceStepToMin holds the step at exactly 20, giving labels at -20, 0, 20 and
                    // so on up to 100.
                    MinStep = 20,
                    MinLimit = -20,
                    MaxLimit = 100,

                    TextSize=10,
                    ForceStepToMin = true,
                    LabelsPaint = axisPaint,
                },
                new Axis
                {
                    Position = LiveChartsCore.Measure.AxisPosition.End,
                    MinStep = 10,
                    MinLimit = -10,
                    MaxLimit = 50,

                    TextSize=10,
                    ForceStepToMin = true,
                    LabelsPaint = axisPaint,
                    ShowSeparatorLines = false,
                }
            };

            // Zero smoothness draws straight segments, zero geometry size hides point markers, and
            // a null fill leaves the area under each line empty. FLAME uses ScalesYAt 1, so it is
            // drawn against the right-hand axis.
            ASN_Series = new ObservableCollection<ISeries>
            {
                new LineSeries<double>
                {
                    Name = "FLAME",
                    ScalesYAt = 1,
                    Values = _flameValues,
                    Stroke = flamePaint,

                    LineSmoothness = 0,
                    GeometrySize = 0,
                    Fill = null
                },
                new LineSeries<double>
                {
                    Name = "SMOKE",
                    ScalesYAt = 0,
                    Values = _smokeValues,
                    Stroke = smokePaint,

                    LineSmoothness = 0,
                    GeometrySize = 0,
                    Fill = null

                },
                new LineSeries<double>
                {
                    Name = "TEMPER",
                    ScalesYAt = 0,
                    Values = _temperValues,
                    Stroke = temperPaint,

                    LineSmoothness = 0,
                    GeometrySize = 0,
                    Fill = null
                }
            };
        }

        /// <summary>
        /// Reloads chart history for the current MAC and replaces all points and labels. Values are
        /// capped at the top of their axis: flame above 50 becomes 50, and smoke and temperature
        /// above 100 become 100. Lower values, including negatives, pass unchanged. For example, a
        /// row with flame 73, smoke 12 and temperature 105 plots 50, 12 and 100.
        /// </summary>
        internal async void ResetLiveChart_ASN()
        {
            // The query finishes before anything is cleared, so the old points stay visible until
            // the new rows are ready.
            List<SOLDERASensorDataObject> sensorLogDatas = await selectQuery_Postgre.GetSensorChartLogDataAsync("asn", 60, 2, _mac);

            //기존 저장된 chart 내용 초기화
            _flameValues.Clear();
            _smokeValues.Clear();
            _temperValues.Clear();

            //기존 저장된 xAxes Labels 내용 초기화
            ASN_Series_XAxes[0].Labels.Clear();

            // Each row adds one value to every series and one label, keeping the four collections
            // the same length; the label is the row's recv_date as hours, minutes and seconds.
            for (int i = 0; i < sensorLogDatas.Count; i++)
            {
                double flame = Convert.ToDouble(sensorLogDatas[i].flame);
                double smoke = Convert.ToDouble(sensorLogDatas[i].smoke);
                double temper = Convert.ToDouble(sensorLogDatas[i].temper);
                if (flame > 50)
                {
                    flame = 50;
                }
                if (smoke > 100)
                {
                    smoke = 100;
                }
                if (temper > 100)
                {
                    temper = 100;
                }
                _flameValues.Add(flame);
                _smokeValues.Add(smoke);
                _temperValues.Add(temper);

                ASN_Series_XAxes[0].Labels.Add(Convert.ToDateTime(sensorLogDatas[i].recv_date).ToString("HH:mm:ss"));
            }
            // With 30 rows, MaxLimit becomes 30, so the X range covers exactly the loaded points;
            // an empty result gives 0.
            ASN_Series_XAxes[0].MaxLimit = ASN_Series_XAxes[0].Labels.Count;
        }

        /// <summary>
        /// Called only from the first ASN400M_StartTimer, which keeps the handler attached once.
        /// </summary>
        private void ASN400M_WorkLiveChart()
        {
            _asn400m_timer.Interval = TimeSpan.FromSeconds(2); // 2초마다 x축 label 갱신
            _asn400m_timer.Tick += OnAsn400mTimerTick; // 이벤트 등록
        }

        /// <summary>
        /// Each tick reloads the sensor and all panel fields, then slides the chart by one point.
        /// It appends the new reading and label and drops the oldest, so the point count stays what
        /// ResetLiveChart_ASN loaded; with 30 points the lists reach 31 and return to 30. If the
        /// lists are empty, the added point is the one removed, so the chart stays empty until a
        /// reset loads history.
        /// </summary>
        private async void OnAsn400mTimerTick(object? sender, EventArgs e)
        {
            try
            {
                // If the version check drops this load, the strings still hold the previous
                // values, and those are plotted again.
                await GetEventASNData();

                // The readings are parsed back from the display strings. If the sensor row was null,
                // the constructor's empty strings are still in place and this tick adds no point.
                if (!double.TryParse(SensorFlame, out double flame) ||
                    !double.TryParse(SensorSmoke, out double smoke) ||
                    !double.TryParse(SensorTemp, out double temper))
                {
                    return;
                }

                // Same caps as ResetLiveChart_ASN, so live points match the axis ranges.
                flame = Math.Min(flame, 50);
                smoke = Math.Min(smoke, 100);
                temper = Math.Min(temper, 100);

                _flameValues.Add(flame);
                _smokeValues.Add(smoke);
                _temperValues.Add(temper);

                // Live points are labeled with the local clock at the tick, not with the sensor
                // receive time used for history points.
                ASN_Series_XAxes[0].Labels.Add(DateTime.Now.ToString("HH:mm:ss"));

                // Removal follows the add, so index 0 exists even when the lists started empty.
                _flameValues.RemoveAt(0);
                _smokeValues.RemoveAt(0);
                _temperValues.RemoveAt(0);

                ASN_Series_XAxes[0].Labels.RemoveAt(0);
                ASN_Series_XAxes[0].MaxLimit = ASN_Series_XAxes[0].Labels.Count;
            }
            catch (Exception ex)
            {
                UpdateLogger.AppError("EventASN OnAsn400mTimerTick 실패: " + ex.Message);
            }
        }

        /// <summary>
        /// Fetches the recent alarms for a MAC and copies them into the bound list; the empty list
        /// created here is replaced by the query result before use.
        /// </summary>
        private async Task GetRecentAlarmData(uint recentMac)
        {
            List<AlarmDataObject> alarmDataObjects = new List<AlarmDataObject>();
            alarmDataObjects = await selectQuery_Postgre.GetRecentAlarmMacDataAsync(recentMac);
            SetRecentAlarmDataList(alarmDataObjects);
        }
        /// <summary>
        /// Copies each alarm into a new AlarmDataObject with only id, mac, start_date, code and
        /// confirm_id, so other properties of the query result are not carried over. Clearing and
        /// refilling the existing collection keeps the view bound to the same instance.
        /// </summary>
        private void SetRecentAlarmDataList(List<AlarmDataObject> recentAlarmList)
        {
            RecentAlarms_ASN.Clear();
            for (int i = 0; i < recentAlarmList.Count; i++)
            {
                RecentAlarms_ASN.Add(new AlarmDataObject(recentAlarmList[i].id, recentAlarmList[i].mac)
                {
                    start_date = recentAlarmList[i].start_date,
                    code = recentAlarmList[i].code,
                    confirm_id = recentAlarmList[i].confirm_id
                });
            }
        }

        /// <summary>
        /// Replaces RecentMaintenance with the query result; EventASN_WindowUpdate passes the MAC
        /// and device type from the sensor row.
        /// </summary>
        internal async Task GetRecentMaintenanceData(uint mac, string device_type)
        {
            RecentMaintenance = await selectQuery_Postgre.GetRecentMaintenanceDataAsync(mac, device_type);
        }

        /// <summary>
        /// Loads the sensor row and filter for the current floor id and MAC, then fills the panel.
        /// The counter is read before the first await; if OpenForSensor raises it while the queries
        /// run, both results are thrown away and the panel keeps its current values.
        /// </summary>
        private async Task GetEventASNData()
        {
            int version = _sensorRequestVersion;
            var data = await selectQuery_Postgre.GetSensorDataAsync(_floor_id, _mac);

            //필터
            var filter = await selectQuery_Postgre.GetFilterDataListAsync(_mac);
            if (version != _sensorRequestVersion)
            {
                return;
            }
            // Both fields are assigned even when a query returned null; EventASN_WindowUpdate then
            // skips the matching section.
            sensorData = data;
            filterDataObject = filter;

            // This call is awaited, so the alarm and maintenance lists and the readings are set
            // before this method returns.
            await EventASN_WindowUpdate();
        }

        /// <summary>
        /// Turns sensorData and filterDataObject into display strings. The alarm and maintenance
        /// lists load first, then the counter is checked again, so a sensor switch during those
        /// queries stops the field updates. Dates that fail to parse leave their previous text in
        /// place.
        /// </summary>
        internal async Task EventASN_WindowUpdate()
        {
            if (sensorData != null)
            {
                int version = _sensorRequestVersion;
                await GetRecentAlarmData(sensorData.mac);
                await GetRecentMaintenanceData(sensorData.mac, sensorData.type);
                // sensorData is checked again because another load can reassign it while the list
                // queries are awaited.
                if (version != _sensorRequestVersion || sensorData == null)
                {
                    return;
                }
                // The row's MAC becomes the current one, so later chart and tick queries use it.
                _mac = sensorData.mac;
                if (DateTime.TryParse(sensorData.create_date, out DateTime create_date))
                {
                    CreateDate = create_date.ToString("yyyy-MM-dd");
                }
                if (DateTime.TryParse(sensorData.update_date, out DateTime update_date))
                {
                    UpdateDate = update_date.ToString("yyyy-MM-dd HH:mm:ss");
                }
                SensorVersion = sensorData.ver;


                // Location names are copied only for a positive floor id; otherwise the previous
                // texts remain, which are empty right after construction.
                if (_floor_id > 0)
                {
                    SensorSite = _site_name;
                    SensorBuilding = _building_name;
                    SensorFloor = _floor_name;
                }

                SensorBattery = sensorData.bat.ToString();

                if (DateTime.TryParse(sensorData.recv_date, out DateTime recv_date))
                {
                    // The comparison is on formatted text, so only that exact second matches, and
                    // it is shown blank rather than as a date.
                    if (recv_date.ToString("yyyy-MM-dd HH:mm:ss") == "2000-01-01 00:00:00")
                    {
                        RecvDate = "";
                    }
                    else
                    {
                        RecvDate = recv_date.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }

                // mapping_cctv_id가 0이 아닐 때 true로 표시
                Mapping_cctv_yn = sensorData.mapping_cctv_id != 0;
                Mapping_cctv_name = sensorData.mapping_cctv_name;

                // Readings use their type's default ToString in the current culture, which is the
                // format OnAsn400mTimerTick parses back.
                SensorFlame = sensorData.flame.ToString();
                SensorSmoke = sensorData.smoke.ToString();
                SensorTemp = sensorData.temper.ToString();
                SensorRSSI = sensorData.rssi.ToString();

                SensorFlameThresh = sensorData.flame_thresh.ToString();
                SensorFlameKeepThresh = sensorData.flame_keep_thresh.ToString();
                SensorSmokeThresh = sensorData.smoke_thresh.ToString();
                SensorTempThresh = sensorData.temper_thresh.ToString();
                SensorDifftempThresh = sensorData.difftemper_thresh.ToString();

                SeqCurrent = sensorData.seq_current.ToString();
                SeqRecvNum = sensorData.seq_recv_num.ToString();
                // Counts the sequence numbers from seq_start to seq_current inclusive, computed
                // before the cast. For example, seq_start 1 and seq_current 200 give 200; with
                // seq_recv_num 150 the rate is 150 / 200 × 100 = 75, shown as "75".
                double SeqAllNum = (double)(sensorData.seq_current - sensorData.seq_start + 1);
                // A zero received count or a zero range yields "0" and avoids dividing by zero.
                if (sensorData.seq_recv_num == 0 || SeqAllNum == 0)
                {
                    SeqRate = "0";
                }
                else
                {
                    double rate = (sensorData.seq_recv_num / SeqAllNum) * 100;
                    // N0 rounds to a whole number and uses the current culture's group separator;
                    // 1234.6 becomes "1,235" in an English culture.
                    SeqRate = rate.ToString("N0");
                }
            }

            //필터
            if (filterDataObject != null)
            {
                //불꽃 필터 SET
                if (filterDataObject.filter_flame)
                {
                    // D2 pads integers to at least two digits, so 5 becomes "05" and 12 stays
                    // "12"; a disabled filter shows "00" in all four fields instead.
                    FlameSetTime = filterDataObject.filter_flame_set_time.ToString("D2");
                    FlameSetMin = filterDataObject.filter_flame_set_min.ToString("D2");
                    FlameRelTime = filterDataObject.filter_flame_rel_time.ToString("D2");
                    FlameRelMin = filterDataObject.filter_flame_rel_min.ToString("D2");
                }
                else
                {
                    FlameSetTime = "00";
                    FlameSetMin = "00";
                    FlameRelTime = "00";
                    FlameRelMin = "00";
                }

                //연기 필터 SET
                if (filterDataObject.filter_smoke)
                {
                    SmokeSetTime = filterDataObject.filter_smoke_set_time.ToString("D2");
                    SmokeSetMin = filterDataObject.filter_smoke_set_min.ToString("D2");
                    SmokeRelTime = filterDataObject.filter_smoke_rel_time.ToString("D2");
                    SmokeRelMin = filterDataObject.filter_smoke_rel_min.ToString("D2");
                }
                else
                {
                    SmokeSetTime = "00";
                    SmokeSetMin = "00";
                    SmokeRelTime = "00";
                    SmokeRelMin = "00";
                }

                //온도 필터 SET
                if (filterDataObject.filter_temper)
                {
                    TemperSetTime = filterDataObject.filter_temper_set_time.ToString("D2");
                    TemperSetMin = filterDataObject.filter_temper_set_min.ToString("D2");
                    TemperRelTime = filterDataObject.filter_temper_rel_time.ToString("D2");
                    TemperRelMin = filterDataObject.filter_temper_rel_min.ToString("D2");
                }
                else
                {
                    TemperSetTime = "00";
                    TemperSetMin = "00";
                    TemperRelTime = "00";
                    TemperRelMin = "00";
                }
            }
        }

        /// <summary>
        /// Hides the panel only when the application main window is a MainWindow whose DataContext
        /// is a MainWindowViewModel; otherwise the click does nothing. Hiding here does not stop
        /// the timer; CmdWindowVisibilityChanged does that when it is invoked.
        /// </summary>
        private void CmdCloseButtonClick()
        {

            MainWindow? mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow != null && mainWindow.DataContext is MainWindowViewModel mainWindowViewModel)
            {
                VISI_EventASNWindow = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Expand and collapse mirror each other: each sets the board flag and swaps which of the
        /// two buttons is visible.
        /// </summary>
        private void CmdExpandButtonClick()
        {
            IsExpandBoard = true;
            VISI_ExpandButton = Visibility.Collapsed;
            VISI_CollapseButton = Visibility.Visible;
        }

        private void CmdCollapseButtonClick()
        {
            IsExpandBoard = false;
            VISI_ExpandButton = Visibility.Visible;
            VISI_CollapseButton = Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the maintenance editor modally and passes this view model and the login id to the
        /// editor's view model. ShowDialog blocks until the editor closes, and the Closed handler
        /// clears the reference, so the next click creates a fresh window.
        /// </summary>
        private void CmdMaintenanceAdd()
        {
            if (maintenanceEditWindow == null || !maintenanceEditWindow.IsLoaded)  // 창이 아직 열리지 않았거나 닫혀있는 경우
            {
                maintenanceEditWindow = new MaintenanceEditWindow();
                maintenanceEditWindowViewModel = new MaintenanceEditWindowViewModel(this, maintenanceEditWindow, _login_id);
                maintenanceEditWindow.DataContext = maintenanceEditWindowViewModel;
                maintenanceEditWindow.Topmost = true;
                maintenanceEditWindow.Closed += (s, e) =>
                {
                    maintenanceEditWindow = null;  // 창이 닫히면 null로 설정
                };
                maintenanceEditWindow.ShowDialog();
            }
            else
            {
                // Shown when the stored editor is still loaded.
                new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "").ShowDialog();
            }
        }

        /// <summary>
        /// 리소스 해제
        /// </summary>
        public void Dispose()
        {
            // Removes the series and empties their point lists; the chart control itself stays
            // attached to the window.
            ASN_Series.Clear();
            _flameValues.Clear();
            _smokeValues.Clear();
            _temperValues.Clear();

            // StopTimer runs while the timer field is still set.
            StopTimer();
            // The Tick handler is detached before the field is nulled, because the timer would
            // otherwise keep referencing this view model. Resetting the flag means the next start
            // would attach a handler again.
            _asn400m_timer.Tick -= OnAsn400mTimerTick;
            _asn400m_timer = null;
            _asn400m_IsTimerTick = false;

            // Detaches the window's own mouse handler and the Loaded handler that the constructor
            // attached.
            _eventASN_Window.MouseLeftButtonDown -= _eventASN_Window.Window_MouseLeftButtonDown;
            _eventASN_Window.Loaded -= EventASN_WindowLoaded;
        }
    }
}
