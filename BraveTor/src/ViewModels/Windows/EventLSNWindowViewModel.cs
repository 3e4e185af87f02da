/*
 * Shows one line sensor's details, filter settings, recent alarms, recent maintenance and a live
 * chart in a WPF window, and keeps them current while the window is shown. The Loaded event and
 * OpenForSensor both run LoadAndConfigureLSN, which fetches data through GetEventLSNData, fills
 * the bound properties in EventLSN_WindowUpdate, reloads chart history in ResetLiveChart_LSN and
 * starts the 2-second timer for the current sensor type. Each timer tick fetches again and slides
 * one new temperature or smoke point into the chart. _sensorRequestVersion is shared by the async
 * loads so that a result fetched for a previously opened sensor is dropped. Dispose stops the
 * timers and detaches the handlers.
 */
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.WPF;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Windows;
using SkiaSharp;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace BraveTor.ViewModels.Windows
{
    internal class EventLSNWindowViewModel : NotifyPropertyChanged
    {
        // UI Property
        #region UI_Property
        private static readonly SKTypeface _pretendard = SKTypeface.FromFile(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Fonts", "Pretendard-SemiBold.ttf"), 0);

        /// <summary>
        /// Single-bit masks tested against sensorData.lsnl_range_over in getErrorStatus, so one
        /// value can raise several error properties at once.
        /// </summary>
        enum LSN_ERROR_FLAG
        {
            SENSOR_ROW    = 0x01,
            SENSOR_HIGH   = 0x02,
            VOLTAGE_ROW   = 0x04,
            VOLTAGE_HIGH  = 0x08,
            BAT_ROW       = 0x10,
            LINE_VOLT_ROW = 0x20
        };

        enum LSN_VOLTAGE_FLAG
        {
            VOLTAGE_DROP = 0x20,
            SENSOR_NORMAL = 0x40,
            VOLTAGE_EMER = 0x80
        };
        private Visibility _VISI_EventLSNWindow;
        /// <summary>
        /// Shown or hidden by OpenForSensor and CmdCloseButtonClick; CmdWindowVisibilityChanged
        /// reads it and stops the timers whenever it is anything but Visible.
        /// </summary>
        public Visibility VISI_EventLSNWindow
        {
            get { return _VISI_EventLSNWindow; }
            set
            {
                if (_VISI_EventLSNWindow != value)
                {
                    _VISI_EventLSNWindow = value;
                   OnPropertyChanged("VISI_EventLSNWindow");
                }
            }
        }
        private bool _IsExpandBoard = false;
        /// <summary>
        /// Kept in step with VISI_ExpandButton and VISI_CollapseButton by the expand and collapse
        /// commands, so only one of the two buttons is visible at a time.
        /// </summary>
        public bool IsExpandBoard
        {
            get { return _IsExpandBoard; }
            set
            {
                if (_IsExpandBoard != value)
                {
                    _IsExpandBoard = value;
                   OnPropertyChanged("IsExpandBoard");
                }
            }
        }
        /// <summary>
        /// Has no initializer, so it starts as Visible (the enum's zero value), which is the
        /// opposite of VISI_CollapseButton and matches the collapsed board.
        /// </summary>
        private Visibility _VISI_ExpandButton;
        public Visibility VISI_ExpandButton
        {
            get { return _VISI_ExpandButton; }
            set
            {
                if (_VISI_ExpandButton != value)
                {
                    _VISI_ExpandButton = value;
                   OnPropertyChanged("VISI_ExpandButton");
                }
            }
        }
        private Visibility _VISI_CollapseButton = Visibility.Collapsed;
        public Visibility VISI_CollapseButton
        {
            get { return _VISI_CollapseButton; }
            set
            {
                if (_VISI_CollapseButton != value)
                {
                    _VISI_CollapseButton = value;
                   OnPropertyChanged("VISI_CollapseButton");
                }
            }
        }

        private string _StatusMsg = "";
        public string StatusMsg
        {
            get { return _StatusMsg; }
            set
            {
                if (_StatusMsg != value)
                {
                    _StatusMsg = value;
                   OnPropertyChanged("StatusMsg");
                }
            }
        }

        private string _SensorMAC = "";
        public string SensorMAC
        {
            get { return _SensorMAC; }
            set
            {
                if (_SensorMAC != value)
                {
                    _SensorMAC = value;
                   OnPropertyChanged("SensorMAC");
                }
            }
        }

        private string _CreateDate = "";
        public string CreateDate
        {
            get { return _CreateDate; }
            set
            {
                if (_CreateDate != value)
                {
                    _CreateDate = value;
                   OnPropertyChanged("CreateDate");
                }
            }
        }

        private string _SensorType = "";
        public string SensorType
        {
            get { return _SensorType; }
            set
            {
                if (_SensorType != value)
                {
                    _SensorType = value;
                   OnPropertyChanged("SensorType");
                }
            }
        }

        private string _SensorName = "";
        public string SensorName
        {
            get { return _SensorName; }
            set
            {
                if (_SensorName != value)
                {
                    _SensorName = value;
                   OnPropertyChanged("SensorName");
                }
            }
        }

        private string _SensorXPos = "";
        public string SensorXPos
        {
            get { return _SensorXPos; }
            set
            {
                if (_SensorXPos != value)
                {
                    _SensorXPos = value;
                   OnPropertyChanged("SensorXPos");
                }
            }
        }

        private string _SensorYPos = "";
        public string SensorYPos
        {
            get { return _SensorYPos; }
            set
            {
                if (_SensorYPos != value)
                {
                    _SensorYPos = value;
                   OnPropertyChanged("SensorYPos");
                }
            }
        }

        private string _SensorGMAC = "";
        public string SensorGMAC
        {
            get { return _SensorGMAC; }
            set
            {
                if (_SensorGMAC != value)
                {
                    _SensorGMAC = value;
                   OnPropertyChanged("SensorGMAC");
                }
            }
        }

        private string _UpdateDate = "";
        public string UpdateDate
        {
            get { return _UpdateDate; }
            set
            {
                if (_UpdateDate != value)
                {
                    _UpdateDate = value;
                   OnPropertyChanged("UpdateDate");
                }
            }
        }

        private string _SensorVersion = "";
        public string SensorVersion
        {
            get { return _SensorVersion; }
            set
            {
                if (_SensorVersion != value)
                {
                    _SensorVersion = value;
                   OnPropertyChanged("SensorVersion");
                }
            }
        }

        private string _SensorSite = "";
        public string SensorSite
        {
            get { return _SensorSite; }
            set
            {
                if (_SensorSite != value)
                {
                    _SensorSite = value;
                   OnPropertyChanged("SensorSite");
                }
            }
        }

        private string _SensorBuilding = "";
        public string SensorBuilding
        {
            get { return _SensorBuilding; }
            set
            {
                if (_SensorBuilding != value)
                {
                    _SensorBuilding = value;
                   OnPropertyChanged("SensorBuilding");
                }
            }
        }

        private string _SensorFloor = "";
        public string SensorFloor
        {
            get { return _SensorFloor; }
            set
            {
                if (_SensorFloor != value)
                {
                    _SensorFloor = value;
                   OnPropertyChanged("SensorFloor");
                }
            }
        }

        /// <summary>
        /// Placeholder text shown until the first EventLSN_WindowUpdate replaces it; RecvDate
        /// likewise starts as "-".
        /// </summary>
        private string _SensorBattery = "0";
        public string SensorBattery
        {
            get { return _SensorBattery; }
            set
            {
                if (_SensorBattery != value)
                {
                    _SensorBattery = value;
                   OnPropertyChanged("SensorBattery");
                }
            }
        }

        private string _RecvDate = "-";
        public string RecvDate
        {
            get { return _RecvDate; }
            set
            {
                if (_RecvDate != value)
                {
                    _RecvDate = value;
                   OnPropertyChanged("RecvDate");
                }
            }
        }

        private string _SensorSmoke = "";
        public string SensorSmoke
        {
            get { return _SensorSmoke; }
            set
            {
                if (_SensorSmoke != value)
                {
                    _SensorSmoke = value;
                   OnPropertyChanged("SensorSmoke");
                }
            }
        }

        /// <summary>
        /// Written from sensorData.temper on each update, and the 404L and 405L timer ticks parse
        /// it back to a number for the chart, so it must stay a plain numeric string.
        /// </summary>
        private string _SensorTemp = "";
        public string SensorTemp
        {
            get { return _SensorTemp; }
            set
            {
                if (_SensorTemp != value)
                {
                    _SensorTemp = value;
                   OnPropertyChanged("SensorTemp");
                }
            }
        }

        private string _SensorDifftemp = "";
        public string SensorDifftemp
        {
            get { return _SensorDifftemp; }
            set
            {
                if (_SensorDifftemp != value)
                {
                    _SensorDifftemp = value;
                   OnPropertyChanged("SensorDifftemp");
                }
            }
        }

        private string _SensorRSSI = "";
        public string SensorRSSI
        {
            get { return _SensorRSSI; }
            set
            {
                if (_SensorRSSI != value)
                {
                    _SensorRSSI = value;
                   OnPropertyChanged("SensorRSSI");
                }
            }
        }

        private string _SensorFlameThresh = "";
        public string SensorFlameThresh
        {
            get { return _SensorFlameThresh; }
            set
            {
                if (_SensorFlameThresh != value)
                {
                    _SensorFlameThresh = value;
                   OnPropertyChanged("SensorFlameThresh");
                }
            }
        }

        private string _SensorFlameKeepThresh = "";
        public string SensorFlameKeepThresh
        {
            get { return _SensorFlameKeepThresh; }
            set
            {
                if (_SensorFlameKeepThresh != value)
                {
                    _SensorFlameKeepThresh = value;
                   OnPropertyChanged("SensorFlameKeepThresh");
                }
            }
        }

        private string _SensorSmokeThresh = "";
        public string SensorSmokeThresh
        {
            get { return _SensorSmokeThresh; }
            set
            {
                if (_SensorSmokeThresh != value)
                {
                    _SensorSmokeThresh = value;
                   OnPropertyChanged("SensorSmokeThresh");
                }
            }
        }

        private string _SensorTempThresh = "";
        public string SensorTempThresh
        {
            get { return _SensorTempThresh; }
            set
            {
                if (_SensorTempThresh != value)
                {
                    _SensorTempThresh = value;
                   OnPropertyChanged("SensorTempThresh");
                }
            }
        }

        private string _SensorDifftempThresh = "";
        public string SensorDifftempThresh
        {
            get { return _SensorDifftempThresh; }
            set
            {
                if (_SensorDifftempThresh != value)
                {
                    _SensorDifftempThresh = value;
                   OnPropertyChanged("SensorDifftempThresh");
                }
            }
        }

        private string _SeqCurrent = "";
        public string SeqCurrent
        {
            get { return _SeqCurrent; }
            set
            {
                if (_SeqCurrent != value)
                {
                    _SeqCurrent = value;
                   OnPropertyChanged("SeqCurrent");
                }
            }
        }

        private string _SeqRecvNum = "";
        public string SeqRecvNum
        {
            get { return _SeqRecvNum; }
            set
            {
                if (_SeqRecvNum != value)
                {
                    _SeqRecvNum = value;
                   OnPropertyChanged("SeqRecvNum");
                }
            }
        }

        /// <summary>
        /// Percentage of expected sequence numbers actually received, formatted with no decimals;
        /// see EventLSN_WindowUpdate for the calculation.
        /// </summary>
        private string _SeqRate = "";
        public string SeqRate
        {
            get { return _SeqRate; }
            set
            {
                if (_SeqRate != value)
                {
                    _SeqRate = value;
                   OnPropertyChanged("SeqRate");
                }
            }
        }

        private bool _mapping_cctv_yn = false;
        public bool Mapping_cctv_yn
        {
            get { return _mapping_cctv_yn; }
            set
            {
                if (_mapping_cctv_yn != value)
                {
                    _mapping_cctv_yn = value;
                   OnPropertyChanged("Mapping_cctv_yn");
                }
            }
        }

        private string _mapping_cctv_name = "";
        public string Mapping_cctv_name
        {
            get { return _mapping_cctv_name; }
            set
            {
                if (_mapping_cctv_name != value)
                {
                    _mapping_cctv_name = value;
                   OnPropertyChanged("Mapping_cctv_name");
                }
            }
        }

        /// <summary>
        /// Cleared and refilled in place by SetRecentAlarmDataList, so the bound list keeps the
        /// same collection instance.
        /// </summary>
        private ObservableCollection<AlarmDataObject> _recentAlarms_LSN = new ObservableCollection<AlarmDataObject>();
        public ObservableCollection<AlarmDataObject> RecentAlarms_LSN
        {
            get { return _recentAlarms_LSN; }
            set
            {
                if (_recentAlarms_LSN != value)
                {
                    _recentAlarms_LSN = value;
                   OnPropertyChanged("RecentAlarms_LSN");
                }
            }
        }

        /// <summary>
        /// Unlike the alarm list, this collection is replaced wholesale by
        /// GetRecentMaintenanceData, and the setter raises the change so bindings pick up the new
        /// instance.
        /// </summary>
        private ObservableCollection<MaintenanceDataObject> _recentMaintenance = new ObservableCollection<MaintenanceDataObject>();
        public ObservableCollection<MaintenanceDataObject> RecentMaintenance
        {
            get { return _recentMaintenance; }
            set
            {
                if (_recentMaintenance != value)
                {
                    _recentMaintenance = value;
                   OnPropertyChanged("RecentMaintenance");
                }
            }
        }

        private string _SensorVoltage = "";
        public string SensorVoltage
        {
            get { return _SensorVoltage; }
            set
            {
                if (_SensorVoltage != value)
                {
                    _SensorVoltage = value;
                   OnPropertyChanged("SensorVoltage");
                }
            }
        }

        private string _SensorADC = "";
        public string SensorADC
        {
            get { return _SensorADC; }
            set
            {
                if (_SensorADC != value)
                {
                    _SensorADC = value;
                   OnPropertyChanged("SensorADC");
                }
            }
        }

        private string _SensorADCHigh = "";
        public string SensorADCHigh
        {
            get { return _SensorADCHigh; }
            set
            {
                if (_SensorADCHigh != value)
                {
                    _SensorADCHigh = value;
                   OnPropertyChanged("SensorADCHigh");
                }
            }
        }

        private string _SensorADCLow = "";
        public string SensorADCLow
        {
            get { return _SensorADCLow; }
            set
            {
                if (_SensorADCLow != value)
                {
                    _SensorADCLow = value;
                   OnPropertyChanged("SensorADCLow");
                }
            }
        }

        private string _Sensor24VADC = "";
        public string Sensor24VADC
        {
            get { return _Sensor24VADC; }
            set
            {
                if (_Sensor24VADC != value)
                {
                    _Sensor24VADC = value;
                   OnPropertyChanged("Sensor24VADC");
                }
            }
        }

        private string _Sensor24VADCHigh = "";
        public string Sensor24VADCHigh
        {
            get { return _Sensor24VADCHigh; }
            set
            {
                if (_Sensor24VADCHigh != value)
                {
                    _Sensor24VADCHigh = value;
                   OnPropertyChanged("Sensor24VADCHigh");
                }
            }
        }

        private string _Sensor24VADCLow = "";
        public string Sensor24VADCLow
        {
            get { return _Sensor24VADCLow; }
            set
            {
                if (_Sensor24VADCLow != value)
                {
                    _Sensor24VADCLow = value;
                   OnPropertyChanged("Sensor24VADCLow");
                }
            }
        }

        /// <summary>
        /// These error flags are recomputed together by getErrorStatus on every update that has
        /// sensor data.
        /// </summary>
        private bool _error_type = false;
        public bool Error_type
        {
            get { return _error_type; }
            set
            {
                if (_error_type != value)
                {
                    _error_type = value;
                   OnPropertyChanged("Error_type");
                }
            }
        }

        private bool _error_voltage = false;
        public bool Error_voltage
        {
            get { return _error_voltage; }
            set
            {
                if (_error_voltage != value)
                {
                    _error_voltage = value;
                   OnPropertyChanged("Error_voltage");
                }
            }
        }

        private bool _error_lineVoltage = false;
        public bool Error_lineVoltage
        {
            get { return _error_lineVoltage; }
            set
            {
                if (_error_lineVoltage != value)
                {
                    _error_lineVoltage = value;
                   OnPropertyChanged("Error_lineVoltage");
                }
            }
        }

        private bool _error_battery = false;
        public bool Error_battery
        {
            get { return _error_battery; }
            set
            {
                if (_error_battery != value)
                {
                    _error_battery = value;
                   OnPropertyChanged("Error_battery");
                }
            }
        }

        private bool _error_24v = false;
        public bool Error_24v
        {
            get { return _error_24v; }
            set
            {
                if (_error_24v != value)
                {
                    _error_24v = value;
                   OnPropertyChanged("Error_24v");
                }
            }
        }

        private bool _error_adc = false;
        public bool Error_adc
        {
            get { return _error_adc; }
            set
            {
                if (_error_adc != value)
                {
                    _error_adc = value;
                   OnPropertyChanged("Error_adc");
                }
            }
        }

        // 연기 진동/설정
        private string _SmokeSetTime = "";
        /// <summary>
        /// The smoke and temperature filter setters raise a change on every assignment, with no
        /// equality check, and are filled with two-digit strings by EventLSN_WindowUpdate.
        /// </summary>
        public string SmokeSetTime
        {
            get { return _SmokeSetTime; }
            set
            {
                _SmokeSetTime = value;
               OnPropertyChanged("SmokeSetTime");
            }
        }

        private string _SmokeSetMin = "";
        public string SmokeSetMin
        {
            get { return _SmokeSetMin; }
            set
            {
                _SmokeSetMin = value;
               OnPropertyChanged("SmokeSetMin");
            }
        }

        private string _SmokeRelTime = "";
        public string SmokeRelTime
        {
            get { return _SmokeRelTime; }
            set
            {
                _SmokeRelTime = value;
               OnPropertyChanged("SmokeRelTime");
            }
        }

        private string _SmokeRelMin = "";
        public string SmokeRelMin
        {
            get { return _SmokeRelMin; }
            set
            {
                _SmokeRelMin = value;
               OnPropertyChanged("SmokeRelMin");
            }
        }

        // 온도 진동/설정
        private string _TemperSetTime = "";
        public string TemperSetTime
        {
            get { return _TemperSetTime; }
            set
            {
                _TemperSetTime = value;
               OnPropertyChanged("TemperSetTime");
            }
        }
        private string _TemperSetMin = "";
        public string TemperSetMin
        {
            get { return _TemperSetMin; }
            set
            {
                _TemperSetMin = value;
               OnPropertyChanged("TemperSetMin");
            }
        }
        private string _TemperRelTime = "";
        public string TemperRelTime
        {
            get { return _TemperRelTime; }
            set
            {
                _TemperRelTime = value;
               OnPropertyChanged("TemperRelTime");
            }
        }
        private string _TemperRelMin = "";
        public string TemperRelMin
        {
            get { return _TemperRelMin; }
            set
            {
                _TemperRelMin = value;
               OnPropertyChanged("TemperRelMin");
            }
        }

        public ICommand WindowVisibilityChangedCommand { get; }
        public ICommand CloseButtonClickCommand { get; }
        public ICommand ExpandButtonClickCommand { get; }
        public ICommand CollapseButtonClickCommand { get; }
        public ICommand MaintenanceAddCommand { get; set; }
        /// <summary>
        /// Points at whichever of the three per-model collections matches SensorType;
        /// LoadAndConfigureLSN and LSN_CheckType choose it.
        /// </summary>
        private ObservableCollection<ISeries> _LSN_Series;
        public ObservableCollection<ISeries> LSN_Series
        {
            get => _LSN_Series;
            set
            {
                _LSN_Series = value;
               OnPropertyChanged("LSN_Series");
            }
        }
        /// <summary>
        /// Has no initializer and is assigned only by LSN404L_SetLiveChart in the constructor.
        /// </summary>
        private ObservableCollection<ISeries> _LSN404_Series;
        public ObservableCollection<ISeries> LSN404_Series
        {
            get => _LSN404_Series;
            set
            {
                _LSN404_Series = value;
               OnPropertyChanged("LSN404_Series");
            }
        }
        private ObservableCollection<ISeries> _LSN405_Series = new ObservableCollection<ISeries>();
        public ObservableCollection<ISeries> LSN405_Series
        {
            get => _LSN405_Series;
            set
            {
                _LSN405_Series = value;
               OnPropertyChanged("LSN405_Series");
            }
        }
        private ObservableCollection<ISeries> _LSN406_Series = new ObservableCollection<ISeries>();
        public ObservableCollection<ISeries> LSN406_Series
        {
            get => _LSN406_Series;
            set
            {
                _LSN406_Series = value;
               OnPropertyChanged("LSN406_Series");
            }
        }
        /// <summary>
        /// Only element 0 is used; its Labels hold one time string per plotted point, and MaxLimit
        /// is kept equal to the label count.
        /// </summary>
        private ObservableCollection<Axis> _LSN_Series_XAxes = new ObservableCollection<Axis>();
        public ObservableCollection<Axis> LSN_Series_XAxes
        {
            get { return _LSN_Series_XAxes; }
            set
            {
                if (_LSN_Series_XAxes != value)
                {
                    _LSN_Series_XAxes = value;
                   OnPropertyChanged("LSN_Series_XAxes");
                }
            }
        }
        private ObservableCollection<Axis> _LSN_Series_YAxes = new ObservableCollection<Axis>();
        public ObservableCollection<Axis> LSN_Series_YAxes
        {
            get { return _LSN_Series_YAxes; }
            set
            {
                if (_LSN_Series_YAxes != value)
                {
                    _LSN_Series_YAxes = value;
                   OnPropertyChanged("LSN_Series_YAxes");
                }
            }
        }
        private Visibility _VISI_SmokeUI = Visibility.Collapsed;
        public Visibility VISI_SmokeUI 
        { 
            get => _VISI_SmokeUI;
            set 
            {
                _VISI_SmokeUI = value;
               OnPropertyChanged("VISI_SmokeUI");
            }
        }
        private Visibility _VISI_TemperUI = Visibility.Collapsed;
        public Visibility VISI_TemperUI 
        {
            get => _VISI_TemperUI;
            set 
            { 
                _VISI_TemperUI = value;
               OnPropertyChanged("VISI_TemperUI");
            }
        }

        /// <summary>
        /// Both value lists are shared by the series: the 404L and 405L series both plot
        /// _temperValues, and the 406L series plots _smokeValues, so switching between 404L and
        /// 405L keeps the same points until ResetLiveChart_LSN refills them.
        /// </summary>
        private ObservableCollection<double> _smokeValues = new ObservableCollection<double>();
        private ObservableCollection<double> _temperValues = new ObservableCollection<double>();

        /// <summary>
        /// Every database read in this class goes through this one query object.
        /// </summary>
        private readonly SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        private EventLSNWindow _eventLSN_Window;
        internal string _site_name = "";
        internal string _building_name = "";
        internal string _floor_name = "";
        public string _login_id = "";
        public int _site_id = 0;
        public int _building_id = 0;
        internal int _floor_id = 0;
        /// <summary>
        /// The sensor being shown; set by the constructor and OpenForSensor, then overwritten from
        /// sensorData.mac on each successful update, and used by the chart, sensor and filter
        /// queries.
        /// </summary>
        internal uint _mac = 0;

        /// <summary>
        /// Latest sensor row; GetEventLSNData replaces it, possibly with null, and most bound
        /// properties are copied from it in EventLSN_WindowUpdate.
        /// </summary>
        private SOLDERASensorDataObject _sensorData;
        public SOLDERASensorDataObject sensorData
        {
            get { return _sensorData; }
            set
            {
                _sensorData = value;
               OnPropertyChanged("sensorData");
            }
        }
        private FilterDataObject _filterDataObject;
        public FilterDataObject filterDataObject
        {
            get { return _filterDataObject; }
            set
            {
                _filterDataObject = value;
               OnPropertyChanged("filterDataObject");
            }
        }

        /// <summary>
        /// One timer per model; none of them has an interval or tick handler until the matching
        /// WorkLiveChart method runs on the first StartTimer call.
        /// </summary>
        private DispatcherTimer _lsn404L_timer = new DispatcherTimer();
        private DispatcherTimer _lsn405L_timer = new DispatcherTimer();
        private DispatcherTimer _lsn406L_timer = new DispatcherTimer();
        /// <summary>
        /// Record whether the matching timer's Tick handler is already attached, so it is added
        /// only once and repeated starts don't stack handlers.
        /// </summary>
        private bool _lsn404L_IsTimerTick = false;
        private bool _lsn405L_IsTimerTick = false;
        private bool _lsn406L_IsTimerTick = false;
        /// <summary>
        /// Raised by OpenForSensor, so a load that started for the previous sensor drops its
        /// result.
        /// </summary>
        private int _sensorRequestVersion;

        // 연기
        private SolidColorPaint smokePaint = new SolidColorPaint(
            new SKColor(
                ((SolidColorBrush)Application.Current.Resources["GatewayBorderBrush"]).Color.R,
                ((SolidColorBrush)Application.Current.Resources["GatewayBorderBrush"]).Color.G,
                ((SolidColorBrush)Application.Current.Resources["GatewayBorderBrush"]).Color.B,
                ((SolidColorBrush)Application.Current.Resources["GatewayBorderBrush"]).Color.A), 2);
        // 온도
        private SolidColorPaint temperPaint = new SolidColorPaint(
            new SKColor(
                ((SolidColorBrush)Application.Current.Resources["TagAlarmTextBrush"]).Color.R,
                ((SolidColorBrush)Application.Current.Resources["TagAlarmTextBrush"]).Color.G,
                ((SolidColorBrush)Application.Current.Resources["TagAlarmTextBrush"]).Color.B,
                ((SolidColorBrush)Application.Current.Resources["TagAlarmTextBrush"]).Color.A), 2);
        /// <summary>
        /// Construction reads brush resources from Application.Current, so these keys must exist as
        /// SolidColorBrush before an instance is created.
        /// </summary>
        private SolidColorPaint axisPaint = new SolidColorPaint(new SKColor(
            ((SolidColorBrush)Application.Current.Resources["GrayBrush"]).Color.R,
            ((SolidColorBrush)Application.Current.Resources["GrayBrush"]).Color.G,
            ((SolidColorBrush)Application.Current.Resources["GrayBrush"]).Color.B,
            ((SolidColorBrush)Application.Current.Resources["GrayBrush"]).Color.A)) { SKTypeface = _pretendard, };
        /// <summary>
        /// Holds the maintenance editor while it is open; its Closed handler clears it so a new one
        /// can be opened.
        /// </summary>
        private MaintenanceEditWindow maintenanceEditWindow;
        private MaintenanceEditWindowViewModel maintenanceEditWindowViewModel;
        #endregion

        /// <summary>
        /// Stores the sensor and location identifiers, wires the commands and builds the axes and
        /// all three series up front; no data is loaded until the window's Loaded event.
        /// </summary>
        public EventLSNWindowViewModel(EventLSNWindow eventLSN_Window, uint mac, string site_name, string building_name, string floor_name, int site_id, int building_id, int floor_id, string login_id)
        {
            _eventLSN_Window = eventLSN_Window;
            _mac = mac;
            _site_name = site_name;
            _building_name = building_name;
            _floor_name = floor_name;
            _site_id = site_id;
            _building_id = building_id;
            _floor_id = floor_id;
            this._login_id = login_id;

            eventLSN_Window.Loaded += EventLSN_WindowLoaded;
            // Commands 초기화
            WindowVisibilityChangedCommand = new RelayCommand(CmdWindowVisibilityChanged);
            CloseButtonClickCommand = new RelayCommand(CmdCloseButtonClick);
            ExpandButtonClickCommand = new RelayCommand(CmdExpandButtonClick);
            CollapseButtonClickCommand = new RelayCommand(CmdCollapseButtonClick);
            MaintenanceAddCommand = new RelayCommand(CmdMaintenanceAdd);

            // Tooltip 컬러
            _eventLSN_Window.lsn_chart.TooltipTextPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard, };
            _eventLSN_Window.lsn_chart.LegendTextPaint = new SolidColorPaint(SKColors.Black) { SKTypeface = _pretendard, };

            // Axes are built before the series so that the chart code can index
            // LSN_Series_XAxes[0] from the first load onward.
            setAxis();
            LSN404L_SetLiveChart();
            LSN405L_SetLiveChart();
            LSN406L_SetLiveChart();
        }
        /// <summary>
        /// async void because it is an event handler; the try/catch keeps a failed load from
        /// escaping to the dispatcher and only logs the message.
        /// </summary>
        private async void EventLSN_WindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await LoadAndConfigureLSN();
            }
            catch (Exception ex)
            {
                UpdateLogger.AppError("EventLSN EventLSN_WindowLoaded 실패: " + ex.Message);
            }
        }

        /// <summary>
        /// Window 활성화/비활성화 시 타이머 제어
        /// </summary>
        private void CmdWindowVisibilityChanged()
        {
            // Only stops the timers; they are started again through LoadAndConfigureLSN when the
            // window is opened for a sensor.
            if (VISI_EventLSNWindow != Visibility.Visible)
            {
                StopTimer();
            }
        }
        // 데이터 로드 및 UI 전환 템플릿 메서드
        private async Task LoadAndConfigureLSN()
        {
            // Fetching first sets SensorType, which both the history reload and the switch below
            // depend on.
            await GetEventLSNData();
            // ResetLiveChart_LSN is async void, so the switch below runs without waiting for the
            // history query to finish.
            ResetLiveChart_LSN();

            // A type other than the three models leaves the visibilities and series unchanged and
            // starts no timer.
            switch (SensorType)
            {
                case "LSN-404L":
                    VISI_SmokeUI = Visibility.Collapsed;
                    VISI_TemperUI = Visibility.Visible;
                    LSN_Series = LSN404_Series;
                    LSN404L_StartTimer();
                    break;
                case "LSN-405L":
                    VISI_SmokeUI = Visibility.Collapsed;
                    VISI_TemperUI = Visibility.Visible;
                    LSN_Series = LSN405_Series;
                    LSN405L_StartTimer();
                    break;
                case "LSN-406L":
                    VISI_SmokeUI = Visibility.Visible;
                    VISI_TemperUI = Visibility.Collapsed;
                    LSN_Series = LSN406_Series;
                    LSN406L_StartTimer();
                    break;
            }
        }
        /// <summary>
        /// 라인 센서 창 열기
        /// </summary>
        internal async Task OpenForSensor(uint mac, string site_name, string building_name, string floor_name, int floor_id)
        {
            // The new identifiers are stored before the load, because GetEventLSNData reads _mac
            // and _floor_id.
            try
            {
                _mac = mac;
                _site_name = site_name;
                _building_name = building_name;
                _floor_name = floor_name;
                _floor_id = floor_id;
                // Bumping the version makes any fetch that is still running for the previous
                // sensor discard its result when it completes.
                _sensorRequestVersion++;

                await LoadAndConfigureLSN();
                // The window becomes visible only after a load that did not throw; on an exception
                // it is logged and visibility is left as it was.
                VISI_EventLSNWindow = Visibility.Visible;
            }
            catch (Exception ex)
            {
                UpdateLogger.AppError("EventLSN OpenForSensor 실패: " + ex.Message);
            }
        }

        // LSN-404L
        private void LSN404L_StartTimer()
        {
            // First call attaches the Tick handler and sets the interval, then starts; later calls
            // only restart the timer that is already configured.
            if (!_lsn404L_IsTimerTick)
            {
                LSN404L_WorkLiveChart();
                _lsn404L_timer.Start();
                _lsn404L_IsTimerTick = true;
            }
            else
            {
                _lsn404L_timer.Start();
            }
        }
        // LSN-405L
        private void LSN405L_StartTimer()
        {
            if (!_lsn405L_IsTimerTick)
            {
                LSN405L_WorkLiveChart();
                _lsn405L_timer.Start();
                _lsn405L_IsTimerTick = true;
            }
            else
            {
                _lsn405L_timer.Start();
            }
        }
        // LSN-406L
        private void LSN406L_StartTimer()
        {
            if (!_lsn406L_IsTimerTick)
            {
                LSN406L_WorkLiveChart();
                _lsn406L_timer.Start();
                _lsn406L_IsTimerTick = true;
            }
            else
            {
                _lsn406L_timer.Start();
            }
        }
        /// <summary>
        /// The null checks let this run after Dispose has cleared the timer fields.
        /// </summary>
        private void StopTimer()
        {
            if (_lsn404L_timer != null && _lsn404L_timer.IsEnabled)
                _lsn404L_timer.Stop();
            if (_lsn405L_timer != null && _lsn405L_timer.IsEnabled)
                _lsn405L_timer.Stop();
            if (_lsn406L_timer != null && _lsn406L_timer.IsEnabled)
                _lsn406L_timer.Stop();
        }

        /// <summary>
        /// Replaces both axis collections; the X axis is hidden and shows a window sized by label
        /// count, and the Y axis spans -20 to 100 to fit values clamped at 100.
        /// </summary>
        private void setAxis()
        {
            LSN_Series_XAxes = new ObservableCollection<Axis>
            {
                new Axis
                {
                    MinLimit = 0,
                    MaxLimit = 50,
                    Labels = new ObservableCollection<string>(),
                    IsVisible = false
                }
            };

            LSN_Series_YAxes = new ObservableCollection<Axis>
            {
                new Axis
                {
                    MinStep = 20,
                    MinLimit = -20,
                    MaxLimit = 100,
                    TextSize = 10,
                    ForceStepToMin = true,
                    LabelsPaint = axisPaint,
                }
            };
        }
        // LSN-404L
        private void LSN404L_SetLiveChart()
        {
            // The series binds directly to _temperValues, so later Add and RemoveAt calls on that
            // list redraw the chart without rebuilding the series.
            LSN404_Series = new ObservableCollection<ISeries>
            {
                new LineSeries<double>
                {
                    Name = "TEMPER",
                    ScalesYAt = 0,
                    Values = _temperValues,
                    Stroke = temperPaint,
                    LineSmoothness = 0, // 0 will render a sharp line
                    GeometrySize = 0, // 0 will not draw the "dots" at the data points
                    Fill = null // Remove the area below the line
                },
            };
        }
        // LSN-405L
        private void LSN405L_SetLiveChart()
        {
            LSN405_Series = new ObservableCollection<ISeries>
            {
                new LineSeries<double>
                {
                    Name = "TEMPER",
                    ScalesYAt = 0,
                    Values = _temperValues,
                    Stroke = temperPaint,
                    LineSmoothness = 0,
                    GeometrySize = 0,
                    Fill = null
                },
            };
        }
        // LSN-406L
        private void LSN406L_SetLiveChart()
        {
            LSN406_Series = new ObservableCollection<ISeries>
            {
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
            };
        }

        /// <summary>
        /// Reloads recent history into the value lists for the current SensorType; a model value of
        /// 0 queries the "asn" device type instead of "lsn".
        /// </summary>
        internal async void ResetLiveChart_LSN()
        {
            string device_type = "lsn";
            if (sensorData != null && sensorData.lsnl_model == 0)
            {
                device_type = "asn";
            }
            // 60개의 최근 생성된 로그 데이터 가져오기
            List<SOLDERASensorDataObject> log_dataList = await selectQuery_Postgre.GetSensorChartLogDataAsync(device_type, 60, 2, _mac);
            // Both lists and the labels are cleared even for an unknown type, which leaves an
            // empty chart.
            _smokeValues.Clear();
            _temperValues.Clear();
            LSN_Series_XAxes[0].Labels.Clear();
            switch (SensorType)
            {
                case "LSN-404L":
                case "LSN-405L":
                    for (int i = 0; i < log_dataList.Count; i++)
                    {
                        // 온도 데이터
                        double temper_tmpValue = Convert.ToDouble(log_dataList[i].temper);
                        // Values over 100 are capped, e.g. a reading of 135 is plotted as 100,
                        // matching the Y axis maximum.
                        if (temper_tmpValue > 100)
                            temper_tmpValue = 100;
                        _temperValues.Add(temper_tmpValue);
                        LSN_Series_XAxes[0].Labels.Add(Convert.ToDateTime(log_dataList[i].recv_date).ToString("HH:mm:ss"));
                        // Keeping MaxLimit equal to the label count makes the visible window grow
                        // with the history, e.g. 60 rows give a 0 to 60 range.
                        LSN_Series_XAxes[0].MaxLimit = LSN_Series_XAxes[0].Labels.Count;
                    }
                    break;
                case "LSN-406L":
                    for (int i = 0; i < log_dataList.Count; i++)
                    {
                        // 연기 데이터
                        double smoke_tmpValue = Convert.ToDouble(log_dataList[i].smoke);
                        if (smoke_tmpValue > 100)
                            smoke_tmpValue = 100;
                        _smokeValues.Add(smoke_tmpValue);
                        LSN_Series_XAxes[0].Labels.Add(Convert.ToDateTime(log_dataList[i].recv_date).ToString("HH:mm:ss"));
                        LSN_Series_XAxes[0].MaxLimit = LSN_Series_XAxes[0].Labels.Count;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets a 2-second interval and attaches the tick handler; LSN404L_StartTimer guards this
        /// so it runs only once per timer.
        /// </summary>
        private void LSN404L_WorkLiveChart()
        {
            // 스톱워치 시간 간격 설정 (2초 간격)
            _lsn404L_timer.Interval = TimeSpan.FromSeconds(2);
            // 시간 간격 도래 시 이벤트 등록
            _lsn404L_timer.Tick += OnLsn404TimerTick;
        }
        private void LSN405L_WorkLiveChart()
        {
            // 스톱워치 시간 간격 설정 (2초 간격)
            _lsn405L_timer.Interval = TimeSpan.FromSeconds(2);
            // 시간 간격 도래 시 이벤트 등록
            _lsn405L_timer.Tick += OnLsn405TimerTick;
        }
        private void LSN406L_WorkLiveChart()
        {
            // 스톱워치 시간 간격 설정 (2초 간격)
            _lsn406L_timer.Interval = TimeSpan.FromSeconds(2);
            // 시간 간격 도래 시 이벤트 등록
            _lsn406L_timer.Tick += OnLsn406TimerTick;
        }
        /// <summary>
        /// Each tick re-fetches the sensor, then appends the latest temperature and drops the
        /// oldest point, keeping the point count fixed.
        /// </summary>
        private async void OnLsn404TimerTick(object sender, EventArgs e)
        {
            try
            {
                await GetEventLSNData();

                // SensorTemp is the string written by EventLSN_WindowUpdate from sensorData.temper. If
                // sensorData was null on this fetch, the previous value is parsed again. An empty
                // string, which is the initial value, adds no point.
                if (!double.TryParse(SensorTemp, out double temper_tmpValue))
                {
                    return;
                }
                if (temper_tmpValue > 100)
                    temper_tmpValue = 100;
                // Adding before removing keeps the window length: 60 points become 61 and then 60
                // again. With an empty history the new point is the one removed, so the chart
                // stays empty.
                _temperValues.Add(temper_tmpValue);
                LSN_Series_XAxes[0].Labels.Add(DateTime.Now.ToString("HH:mm:ss"));
                _temperValues.RemoveAt(0);
                LSN_Series_XAxes[0].Labels.RemoveAt(0);
                // The label count equals the point count after the shift, so the X range stays the
                // same width.
                LSN_Series_XAxes[0].MaxLimit = LSN_Series_XAxes[0].Labels.Count;
            }
            catch (Exception ex)
            {
                UpdateLogger.AppError("EventLSN OnLsn404TimerTick 실패: " + ex.Message);
            }
        }
        /// <summary>
        /// Same flow as the 404L tick: fetch, parse SensorTemp, clamp at 100, then slide the
        /// temperature window by one point.
        /// </summary>
        private async void OnLsn405TimerTick(object sender, EventArgs e)
        {
            try
            {
                await GetEventLSNData();

                if (!double.TryParse(SensorTemp, out double temper_tmpValue))
                {
                    return;
                }
                if (temper_tmpValue > 100)
                    temper_tmpValue = 100;
                _temperValues.Add(temper_tmpValue);
                LSN_Series_XAxes[0].Labels.Add(DateTime.Now.ToString("HH:mm:ss"));
                _temperValues.RemoveAt(0);
                LSN_Series_XAxes[0].Labels.RemoveAt(0);
                LSN_Series_XAxes[0].MaxLimit = LSN_Series_XAxes[0].Labels.Count;
            }
            catch (Exception ex)
            {
                UpdateLogger.AppError("EventLSN OnLsn405TimerTick 실패: " + ex.Message);
            }
        }
        /// <summary>
        /// Same shift as the temperature ticks, but on _smokeValues and SensorSmoke.
        /// </summary>
        private async void OnLsn406TimerTick(object sender, EventArgs e)
        {
            try
            {
                await GetEventLSNData();

                // This plots smoke, not temperature, because LSN-406L binds LSN406_Series to
                // _smokeValues. An empty SensorSmoke adds no point.
                if (!double.TryParse(SensorSmoke, out double smoke_tmpValue))
                {
                    return;
                }
                if (smoke_tmpValue > 100)
                    smoke_tmpValue = 100;
                _smokeValues.Add(smoke_tmpValue);
                LSN_Series_XAxes[0].Labels.Add(DateTime.Now.ToString("HH:mm:ss"));
                _smokeValues.RemoveAt(0);
                LSN_Series_XAxes[0].Labels.RemoveAt(0);
                LSN_Series_XAxes[0].MaxLimit = LSN_Series_XAxes[0].Labels.Count;
            }
            catch (Exception ex)
            {
                UpdateLogger.AppError("EventLSN OnLsn406TimerTick 실패: " + ex.Message);
            }
        }

        /// <summary>
        /// Fetches recent alarms for the given MAC and copies them into the bound list.
        /// </summary>
        private async Task GetRecentAlarmData(uint recentMac)
        {
            List<AlarmDataObject>? recentAlarmList = new List<AlarmDataObject>();
            recentAlarmList = await selectQuery_Postgre.GetRecentAlarmMacDataAsync(recentMac);
            SetRecentAlarmDataList(recentAlarmList);
        }
        /// <summary>
        /// Rebuilds each alarm as a new object carrying only id, mac, start_date, code and
        /// confirm_id, so other fields of the query result are not shown.
        /// </summary>
        private void SetRecentAlarmDataList(List<AlarmDataObject>? recentAlarmList)
        {
            RecentAlarms_LSN.Clear();
            for (int i = 0; i < recentAlarmList.Count; i++)
            {
                RecentAlarms_LSN.Add(
                    new AlarmDataObject(recentAlarmList[i].id, recentAlarmList[i].mac)
                    {
                        start_date = recentAlarmList[i].start_date,
                        code = recentAlarmList[i].code,
                        confirm_id = recentAlarmList[i].confirm_id,
                    }
                );
            }
        }
        /// <summary>
        /// Assigns the query result directly, replacing the bound collection.
        /// </summary>
        internal async Task GetRecentMaintenanceData(uint mac, string device_type)
        {
            RecentMaintenance = await selectQuery_Postgre.GetRecentMaintenanceDataAsync(mac, device_type);
        }

        /// <summary>
        /// Both queries run one after the other; the version taken before them is compared
        /// afterward so a sensor switch in between discards both results.
        /// </summary>
        private async Task GetEventLSNData()
        {
            int version = _sensorRequestVersion;
            var data = await selectQuery_Postgre.GetSensorDataAsync(_floor_id, _mac);
            var filter = await selectQuery_Postgre.GetFilterDataListAsync(_mac);
            if (version != _sensorRequestVersion)
            {
                return;
            }
            // A null sensor row is stored as-is; EventLSN_WindowUpdate then skips the sensor
            // fields and keeps their previous values.
            sensorData = data;
            filterDataObject = filter;

            await EventLSN_WindowUpdate();
        }

        /// <summary>
        /// Copies sensorData and filterDataObject into the bound string and flag properties, then
        /// lets LSN_CheckType react if the sensor type changed.
        /// </summary>
        internal async Task EventLSN_WindowUpdate()
        {
            // Captured before SensorType is overwritten below, so LSN_CheckType can detect a model
            // change.
            string BeforeType = SensorType;
            if (sensorData != null)
            {
                // The alarm and maintenance queries are awaited, so the version and the null check
                // are repeated afterward in case another load replaced the sensor in the meantime.
                int version = _sensorRequestVersion;
                await GetRecentAlarmData(sensorData.mac);
                await GetRecentMaintenanceData(sensorData.mac, sensorData.type);
                if (version != _sensorRequestVersion || sensorData == null)
                {
                    return;
                }

                // _mac follows the fetched row, so later chart and sensor queries use the MAC
                // returned by the database.
                _mac = sensorData.mac;
                SensorMAC = sensorData.mac.ToString();
                // CreateDate, UpdateDate and RecvDate change only when the text parses; otherwise
                // the previous value stays shown.
                if (DateTime.TryParse(sensorData.create_date, out DateTime convertTime))
                {
                    CreateDate = convertTime.ToString("yyyy-MM-dd");
                }

                SensorType = sensorData.type;
                SensorName = sensorData.name;

                SensorXPos = sensorData.x_pos.ToString();
                SensorYPos = sensorData.y_pos.ToString();
                SensorGMAC = sensorData.gwmac.ToString();

                if (DateTime.TryParse(sensorData.update_date, out DateTime convertUpdateTime))
                {
                    UpdateDate = convertUpdateTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                SensorVersion = sensorData.ver;

                // Location names are shown only for a positive floor id; otherwise the earlier
                // site, building and floor texts remain.
                if (_floor_id > 0)
                {
                    SensorSite = _site_name;
                    SensorBuilding = _building_name;
                    SensorFloor = _floor_name;
                }

                SensorBattery = sensorData.bat.ToString();
                if (DateTime.TryParse(sensorData.recv_date, out DateTime convertRecvTime))
                {
                    // A receive time that formats to exactly this fixed value is shown as an empty
                    // string rather than as a date.
                    if (convertRecvTime.ToString("yyyy-MM-dd HH:mm:ss") == "2000-01-01 00:00:00")
                    {
                        RecvDate = "";
                    }
                    else
                    {
                        RecvDate = convertRecvTime.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
                // Any nonzero mapped CCTV id counts as mapped.
                Mapping_cctv_yn = sensorData.mapping_cctv_id != 0 ? true : false;
                Mapping_cctv_name = sensorData.mapping_cctv_name;

                SensorSmoke = sensorData.smoke.ToString();
                SensorTemp = sensorData.temper.ToString();
                SensorRSSI = sensorData.rssi.ToString();

                SeqCurrent = sensorData.seq_current.ToString();
                SeqRecvNum = sensorData.seq_recv_num.ToString();
                // Counts the sequence numbers expected from seq_start through seq_current
                // inclusive, e.g. start 1 and current 100 give 100.
                double SeqAllNum = (sensorData.seq_current - sensorData.seq_start) + 1;
                // A zero received count or zero expected count shows "0", which avoids dividing by
                // zero.
                if (sensorData.seq_recv_num == 0 || SeqAllNum == 0)
                {
                    SeqRate = "0";
                }
                else
                {
                    // SeqAllNum is a double, so the division keeps the fraction, e.g. 95 received
                    // of 100 expected gives "95".
                    SeqRate = ((sensorData.seq_recv_num / SeqAllNum) * 100).ToString("N0");
                }

                if (sensorData.lsnl_24v_value == 0)
                {
                    SensorVoltage = "0";
                }
                else
                {
                    SensorVoltage = sensorData.lsnl_24v_value.ToString();
                }
                SensorADC = sensorData.lsnl_sen_adc.ToString();
                SensorADCHigh = sensorData.lsnl_sen_ran_h.ToString();
                SensorADCLow = sensorData.lsnl_sen_ran_l.ToString();

                Sensor24VADC = sensorData.lsnl_24v_adc.ToString();
                Sensor24VADCHigh = sensorData.lsnl_24v_ran_h.ToString();
                Sensor24VADCLow = sensorData.lsnl_24v_ran_l.ToString();

                // Runs only when sensorData is non-null, because getErrorStatus reads its fields
                // directly.
                getErrorStatus();
            }

            // A disabled filter shows "00" in all four fields; an enabled one pads each number to
            // two digits, e.g. 5 becomes "05".
            if (filterDataObject != null)
            {
                if (filterDataObject.filter_smoke == true)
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

                if (filterDataObject.filter_temper == true)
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

            // Runs even when sensorData was null; in that case SensorType is unchanged and nothing
            // happens.
            LSN_CheckType(BeforeType);
        }

        /// <summary>
        /// On a type change, stops every timer, selects the matching visibilities and series,
        /// reloads history and starts that model's timer; an unknown new type leaves all timers
        /// stopped.
        /// </summary>
        private void LSN_CheckType(string lsnBeforeType)
        {
            string lsnSensorType = SensorType;
            if (lsnBeforeType != lsnSensorType)
            {
                // Stopping all three first ensures that only the new model's timer runs afterward.
                StopTimer();

                switch (lsnSensorType)
                {
                    case "LSN-404L":
                        VISI_SmokeUI = Visibility.Collapsed;
                        VISI_TemperUI = Visibility.Visible;
                        LSN_Series = LSN404_Series;
                        ResetLiveChart_LSN();
                        LSN404L_StartTimer();
                        break;
                    case "LSN-405L":
                        VISI_SmokeUI = Visibility.Collapsed;
                        VISI_TemperUI = Visibility.Visible;
                        LSN_Series = LSN405_Series;
                        ResetLiveChart_LSN();
                        LSN405L_StartTimer();
                        break;
                    case "LSN-406L":
                        VISI_SmokeUI = Visibility.Visible;
                        VISI_TemperUI = Visibility.Collapsed;
                        LSN_Series = LSN406_Series;
                        ResetLiveChart_LSN();
                        LSN406L_StartTimer();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Recomputes each error flag from sensorData; every flag is set either true or false on
        /// each call, so no stale flag survives a change.
        /// </summary>
        private void getErrorStatus()
        {
            // 장비 타입이 서로 다를 때,
            if (sensorData.type != getModel(Convert.ToInt32(sensorData.lsnl_model)))
            {
                Error_type = true;
            }
            else
            {
                Error_type = false;
            }

            // lsnl_range_over is tested bit by bit, e.g. a value of 0x05 sets Error_adc through
            // SENSOR_ROW and Error_24v through VOLTAGE_ROW while the battery and line flags stay
            // false.
            if ((Convert.ToInt32(sensorData.lsnl_range_over) & (int)LSN_ERROR_FLAG.SENSOR_ROW) > 0 ||
                    (sensorData.lsnl_range_over & (int)LSN_ERROR_FLAG.SENSOR_HIGH) > 0)
            {
                Error_adc = true;
            }
            else
            {
                Error_adc = false;
            }

            // Either of the two voltage bits (0x04 or 0x08) alone is enough to set Error_24v.
            if ((Convert.ToInt32(sensorData.lsnl_range_over) & (int)LSN_ERROR_FLAG.VOLTAGE_ROW) > 0 ||
                    (sensorData.lsnl_range_over & (int)LSN_ERROR_FLAG.VOLTAGE_HIGH) > 0)
            {
                Error_24v = true;
            }
            else
            {
                Error_24v = false;
            }

            if ((Convert.ToInt32(sensorData.lsnl_range_over) & (int)LSN_ERROR_FLAG.BAT_ROW) > 0)
            {
                Error_battery = true;
            }
            else
            {
                Error_battery = false;
            }

            if ((Convert.ToInt32(sensorData.lsnl_range_over) & (int)LSN_ERROR_FLAG.LINE_VOLT_ROW) > 0)
            {
                Error_lineVoltage = true;
            }
            else
            {
                Error_lineVoltage = false;
            }

            // Error_voltage depends on two fields together: status must be 0 and lsnl_24v_status
            // must be 1.
            if (sensorData.status == 0
                && Convert.ToInt32(sensorData.lsnl_24v_status) == 1)
            {
                Error_voltage = true;
            }
            else
            {
                Error_voltage = false;
            }
        }

        /// <summary>
        /// Model codes 4, 5 and 6 map to the three type names; any other code returns
        /// sensorData.type itself, so an unknown code never sets Error_type.
        /// </summary>
        private string getModel(int model)
        {
            switch (model)
            {
                case 4:
                    return "LSN-404L";
                case 5:
                    return "LSN-405L";
                case 6:
                    return "LSN-406L";
                default:
                    return sensorData.type;
            }
        }
        /// <summary>
        /// The window is hidden only when the main window is a MainWindow whose DataContext is a
        /// MainWindowViewModel; otherwise the click does nothing.
        /// </summary>
        private void CmdCloseButtonClick()
        {
            if (Application.Current.MainWindow is MainWindow mainWindow && mainWindow.DataContext is MainWindowViewModel mainWindowViewModel)
            {
                VISI_EventLSNWindow = Visibility.Collapsed;
            }
        }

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
        /// Passes this view model to the editor; ShowDialog blocks until the editor closes.
        /// </summary>
        private void CmdMaintenanceAdd()
        {
            // IsLoaded also catches an instance whose Closed handler has not yet cleared the
            // field.
            if (maintenanceEditWindow == null || !maintenanceEditWindow.IsLoaded)
            {
                maintenanceEditWindow = new MaintenanceEditWindow();
                maintenanceEditWindowViewModel = new MaintenanceEditWindowViewModel(this, maintenanceEditWindow, _login_id);
                maintenanceEditWindow.DataContext = maintenanceEditWindowViewModel;
                maintenanceEditWindow.Topmost = true;
                maintenanceEditWindow.Closed += (s, e) => { maintenanceEditWindow = null; };
                maintenanceEditWindow.ShowDialog();
            }
            else
            {
                // Reached only when an editor is still open and loaded.
                new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "").ShowDialog();
            }
        }
        /// <summary>
        /// After this, the timer fields are null, so the StartTimer methods and any reload that
        /// starts a timer must not run on this instance again.
        /// </summary>
        public void Dispose()
        {
            // 1) 시리즈 클리어
            LSN_Series?.Clear();

            // 2) ObservableCollection 클리어
            _smokeValues.Clear();
            // Clearing the shared value lists empties every series that binds to them.
            _temperValues.Clear();

            // 3) 타이머 중지 및 이벤트 해제
            StopTimer();
            // Handlers are detached before the fields are nulled, so the timers no longer
            // reference this instance.
            _lsn404L_timer.Tick -= OnLsn404TimerTick;
            _lsn405L_timer.Tick -= OnLsn405TimerTick;
            _lsn406L_timer.Tick -= OnLsn406TimerTick;
            _lsn404L_timer = null;
            _lsn405L_timer = null;
            _lsn406L_timer = null;
            _lsn404L_IsTimerTick = false;
            _lsn405L_IsTimerTick = false;
            _lsn406L_IsTimerTick = false;

            // 4) 이벤트 핸들러 해제
            _eventLSN_Window.MouseLeftButtonDown -= _eventLSN_Window.Window_MouseLeftButtonDown;
            _eventLSN_Window.Loaded -= EventLSN_WindowLoaded;
        }
    }
}
