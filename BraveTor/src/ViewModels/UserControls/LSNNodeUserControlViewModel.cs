/*
 * Drives one sensor node drawn on a floor map, exposing bindable colors, brushes, overlay
 * opacities and alarm-icon visibilities for the node control, and placing the control with a
 * scale/skew/rotate/translate transform group. All three constructors share InitNodePlacement,
 * which converts the sensor's stored x/y position into pixel translation through the ARX/ARY
 * ratios. Only the monitoring-page constructor keeps the page view model, so dragging of other
 * selected nodes, the selection buffers and the event window act only there. Status updates choose
 * an error, normal, alarm or drop paint scheme and start or stop a looping scale pulse. On mouse
 * release the pixel position is divided back into stored units, written to sensorData and saved
 * through UpdateQuery_Postgre.
 */
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;
using System;
using System.Net.Http;
using System.Windows.Media.Animation;
using BraveTor.ViewModels.Pages;
using BraveTor.Commons;
using BraveTor.Models;
using BraveTor.Views.UserControls;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Views.Windows;
using BraveTor.ViewModels.Windows;
using BraveTor.ViewModels.Pages.Settings;

namespace BraveTor.ViewModels.UserControls
{
    /// <summary>
    /// One instance backs one node control; X and Y hold the position in stored units while tt.X
    /// and tt.Y hold it in pixels, and the two are kept related by ARX and ARY in every move and
    /// release handler.
    /// </summary>
    internal class LSNNodeUserControlViewModel : NotifyPropertyChanged, IDisposable
    {
        private bool disposed;

        private Visibility _VISIBILITY_ICON;
        /// <summary>
        /// Unlike most properties below, this setter raises a change notification even when the
        /// value is unchanged.
        /// </summary>
        public Visibility VISIBILITY_ICON
        {
            get => _VISIBILITY_ICON;
            set
            {
                _VISIBILITY_ICON = value;
                OnPropertyChanged(nameof(VISIBILITY_ICON));
            }
        }

        /// <summary>
        /// The initial paint is read from application resources at construction, so
        /// Application.Current must already hold "GrayColor" and "DimGrayBrush"; a missing key
        /// yields null, and unboxing null to Color throws.
        /// </summary>
        private Color _LSN_MEDIUM_COLOR = (Color)System.Windows.Application.Current.Resources["GrayColor"];
        public Color LSN_MEDIUM_COLOR
        {
            get => _LSN_MEDIUM_COLOR;
            set
            {
                _LSN_MEDIUM_COLOR = value;
                OnPropertyChanged(nameof(LSN_MEDIUM_COLOR));
            }
        }
        private System.Windows.Media.Brush _LSN_DARK_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["DimGrayBrush"];
        public System.Windows.Media.Brush LSN_DARK_BRUSH
        {
            get => _LSN_DARK_BRUSH;
            set
            {
                _LSN_DARK_BRUSH = value;
                OnPropertyChanged(nameof(LSN_DARK_BRUSH));
            }
        }
        private System.Windows.Media.Brush _LSN_OUTLINE_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["DimGrayBrush"];
        public System.Windows.Media.Brush LSN_OUTLINE_BRUSH
        {
            get => _LSN_OUTLINE_BRUSH;
            set
            {
                _LSN_OUTLINE_BRUSH = value;
                OnPropertyChanged(nameof(LSN_OUTLINE_BRUSH));
            }
        }

        private string _ScheduleOpacity = "0";
        /// <summary>
        /// Opacities are kept as strings ("0" or "1") and compared by value, so repeated writes of
        /// the same text raise no notification.
        /// </summary>
        public string ScheduleOpacity
        {
            get => _ScheduleOpacity;
            set
            {
                if (_ScheduleOpacity != value)
                {
                    _ScheduleOpacity = value;
                    OnPropertyChanged(nameof(ScheduleOpacity));
                }
            }
        }

        private string _DropOpacity = "0";

        public string DropOpacity
        {
            get => _DropOpacity;
            set
            {
                if (_DropOpacity != value)
                {
                    _DropOpacity = value;
                    OnPropertyChanged(nameof(DropOpacity));
                }
            }
        }

        private string _RawBatteryOpacity = "0";
        public string RawBatteryOpacity
        {
            get => _RawBatteryOpacity;
            set
            {
                if (_RawBatteryOpacity != value)
                {
                    _RawBatteryOpacity = value;
                    OnPropertyChanged(nameof(RawBatteryOpacity));
                }
            }
        }

        /// <summary>
        /// All three alarm icons start collapsed and are shown only by the byte-code or alarm-join
        /// status updates.
        /// </summary>
        private Visibility _SmokeAlarmVisibility = Visibility.Collapsed;
        public Visibility SmokeAlarmVisibility
        {
            get => _SmokeAlarmVisibility;
            set
            {
                if (_SmokeAlarmVisibility != value)
                {
                    _SmokeAlarmVisibility = value;
                    OnPropertyChanged(nameof(SmokeAlarmVisibility));
                }
            }
        }
        private Visibility _TemperAlarmVisibility = Visibility.Collapsed;
        public Visibility TemperAlarmVisibility
        {
            get => _TemperAlarmVisibility;
            set
            {
                if (_TemperAlarmVisibility != value)
                {
                    _TemperAlarmVisibility = value;
                    OnPropertyChanged(nameof(TemperAlarmVisibility));
                }
            }
        }

        private Visibility _DiffTemperAlarmVisibility = Visibility.Collapsed;
        public Visibility DiffTemperAlarmVisibility
        {
            get => _DiffTemperAlarmVisibility;
            set
            {
                if (_DiffTemperAlarmVisibility != value)
                {
                    _DiffTemperAlarmVisibility = value;
                    OnPropertyChanged(nameof(DiffTemperAlarmVisibility));
                }
            }
        }

        private string _NodeText = "";
        public string NodeText
        {
            get => _NodeText;
            set
            {
                if (_NodeText != value)
                {
                    _NodeText = value;
                    OnPropertyChanged(nameof(NodeText));
                }
            }
        }

        /// <summary>
        /// Each node creates its own query object, used only to save the position when the mouse
        /// button is released.
        /// </summary>
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        internal SOLDERASensorDataObject sensorData;

        private LSNNodeUserControl lsnNodeUserControl;
        private MonitoringPageViewModel_Total monitoringPageViewModel_Total;

        /// <summary>
        /// origin is the pixel translation at the last press, move or release; the Vector drag
        /// overload offsets from it, so it must be refreshed before a drag begins.
        /// </summary>
        internal Point origin;
        internal Point start;

        internal ScaleTransform sct;
        internal SkewTransform skt;
        internal RotateTransform rt;
        internal TranslateTransform tt;
        private TransformGroup group;
        /// <summary>
        /// W and H are the unscaled control size, multiplied by R when the control is sized.
        /// </summary>
        private double W, H;
        internal double R; // Ratio R
        internal double X, Y; // Translate x, y
        internal double ARX, ARY; // AnimationRatio (필름 분할 비율)
        internal bool isSelected = false;
        internal bool isErrored = false;
        /// <summary>
        /// Center of the alert pulse (0.9x to 1.1x) and the value StopScaleAlertAnimation restores;
        /// it starts at 1.0 regardless of R.
        /// </summary>
        private double originalScale = 1.0d;

        public double OriginalScale
        {
            get { return originalScale; }
            set { originalScale = value; }
        }

        /// <summary>
        /// The only constructor that keeps the page view model, so selection, multi-node moves and
        /// the event window work only for nodes created here.
        /// </summary>
        internal LSNNodeUserControlViewModel(MonitoringPageViewModel_Total _monitoringPageViewModel_Total, LSNNodeUserControl _lsnNodeUserControl, SOLDERASensorDataObject _sensorData, double w, double h, double r, double arx, double ary)
        {
            InitNodePlacement(_lsnNodeUserControl, _sensorData, w, h, r, arx, ary);
            monitoringPageViewModel_Total = _monitoringPageViewModel_Total;
        }
        /// <summary>
        /// The owner argument is not stored, so monitoringPageViewModel_Total stays null and every
        /// page-dependent branch below is skipped.
        /// </summary>
        internal LSNNodeUserControlViewModel(SettingPageViewModel_UI _settingPageViewModel_UI, LSNNodeUserControl _lsnNodeUserControl, SOLDERASensorDataObject _sensorData, double w, double h, double r, double arx, double ary)
        {
            InitNodePlacement(_lsnNodeUserControl, _sensorData, w, h, r, arx, ary);
        }
        internal LSNNodeUserControlViewModel(AlarmConfirmWindowViewModel _alarmConfrimWindowViewModel, LSNNodeUserControl _lsnNodeUserControl, SOLDERASensorDataObject _sensorData, double w, double h, double r, double arx, double ary)
        {
            InitNodePlacement(_lsnNodeUserControl, _sensorData, w, h, r, arx, ary);
        }
        /// <summary>
        /// WPF applies TransformGroup children in order, so scaling happens before translation and
        /// tt moves the node by unscaled pixels. With origin (0,0) scaling grows from the top-left
        /// corner. Example: W=40, R=0.5 gives Width 20 and ScaleX 0.5; x_pos=100, ARX=1.5 gives
        /// tt.X=150.
        /// </summary>
        private void InitNodePlacement(LSNNodeUserControl _lsnNodeUserControl, SOLDERASensorDataObject _sensorData, double w, double h, double r, double arx, double ary)
        {
            group = new TransformGroup();
            sct = new ScaleTransform(); group.Children.Add(sct);
            skt = new SkewTransform(); group.Children.Add(skt);
            rt = new RotateTransform(); group.Children.Add(rt);
            tt = new TranslateTransform(); group.Children.Add(tt);
            _lsnNodeUserControl.RenderTransform = group;
            _lsnNodeUserControl.RenderTransformOrigin = new Point(0, 0);
            R = r; ARX = arx; ARY = ary;
            W = w; H = h; X = _sensorData.x_pos; Y = _sensorData.y_pos;
            sct.ScaleX = R; sct.ScaleY = R;
            _lsnNodeUserControl.Width = W * R;
            _lsnNodeUserControl.Height = H * R;
            tt.X = X * ARX;
            tt.Y = Y * ARY;
            this.sensorData = _sensorData;
            this.lsnNodeUserControl = _lsnNodeUserControl;
        }
        /// <summary>
        /// Bit values match the masks tested against lsnl_range_over in getErrorStatus.
        /// </summary>
        private enum LSN_ERROR_FLAG // LSN_STATUS_RAW_FLAG
        {
            SENSOR_ROW = 0x01,// LSN_STATUS_SENSOR_ROW
            SENSOR_HIGH = 0x02,// LSN_STATUS_SENSOR_HIGH
            VOLTAGE_ROW = 0x04, // LSN_STATUS_VOLTAGE_ROW
            VOLTAGE_HIGH = 0x08, // LSN_STATUS_VOLTAGE_HIGH
            BAT_ROW = 0x10, // LSN_STATUS_BAT_ROW
            LINE_VOLT_ROW = 0x20, // LSN_STATUS_LINE_VOLT_ROW
        }
        private enum LSN_VOLTAGE_FLAG
        {
            VOLTAGE_DROP = 0x20,
            SENSOR_NORMAL = 0x40,
            VOLTAGE_EMER = 0x80,
        }

        /// <summary>
        /// Bit 0x01 drives the smoke icon, 0x02 the temperature icon and 0x10 the differential
        /// icon; other bits are ignored. Example: code 0x03 shows smoke and temperature and hides
        /// differential. The pulse starts even when code is 0.
        /// </summary>
        internal void lsnNodeUserControl_StatusUpdate(byte code)
        {
            this.DiffTemperAlarmVisibility = (code & 0x10) != 0 ? Visibility.Visible : Visibility.Collapsed;
            this.TemperAlarmVisibility      = (code & 0x02) != 0 ? Visibility.Visible : Visibility.Collapsed;
            this.SmokeAlarmVisibility       = (code & 0x01) != 0 ? Visibility.Visible : Visibility.Collapsed;
            StartScaleAlertAnimation();
        }
        /// <summary>
        /// The error check runs first, so an error overrides statuses 0, 1 and 99; any other status
        /// value leaves the current paint untouched. No await occurs, so the chosen update runs
        /// synchronously.
        /// </summary>
        internal async void lsnNodeUserControl_StatusUpdate()
        {
            if (getErrorStatus())
            {
                ErrorUpdateUI();
            }
            else if (sensorData.status == 0)
            {
                NormalUpdateUI();
            }
            else if (sensorData.status == 1)
            {
                AlarmUpdateUI();
            }
            else if (sensorData.status == 99)
            {
                DropUpdateUI();
            }
        }
        /// <summary>
        /// Icons are set from the three flags before AlarmUpdateUI, which never changes icon
        /// visibility, so the flags survive; the pulse then starts unconditionally.
        /// </summary>
        internal async void lsnNodeUserControl_StatusUpdate_View(AlarmJoinDataObject alarmJoinDataObject)
        {
            if (alarmJoinDataObject.CodeSmokeBitFlag)
            {
                SmokeAlarmVisibility = Visibility.Visible;
            }
            else
            {
                SmokeAlarmVisibility = Visibility.Collapsed;
            }
            if (alarmJoinDataObject.CodeTemperBitFlag)
            {
                TemperAlarmVisibility = Visibility.Visible;
            }
            else
            {
                TemperAlarmVisibility = Visibility.Collapsed;
            }
            if (alarmJoinDataObject.CodeDiffTemperBitFlag)
            {
                DiffTemperAlarmVisibility = Visibility.Visible;
            }
            else
            {
                DiffTemperAlarmVisibility = Visibility.Collapsed;
            }
            AlarmUpdateUI();
            StartScaleAlertAnimation();
        }
        /// <summary>
        /// 정상 
        /// </summary>
        private async void NormalUpdateUI()
        {
            LSN_MEDIUM_COLOR = (Color)System.Windows.Application.Current.Resources["SensorBackgroundColor"];
            LSN_DARK_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["GatewayBorderBrush"];
            if (isSelected)
            {
                LSN_OUTLINE_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["YellowBrush"];
            }
            else
            {
                LSN_OUTLINE_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["GatewayBorderBrush"];
            }
            SmokeAlarmVisibility = Visibility.Collapsed;
            TemperAlarmVisibility = Visibility.Collapsed;
            DiffTemperAlarmVisibility = Visibility.Collapsed;
            DropOpacity = "0";
            if (isErrored)
            {
                StopScaleAlertAnimation();
            }
        }
        /// <summary>
        /// 에러
        /// </summary>
        private async void ErrorUpdateUI()
        {
            LSN_MEDIUM_COLOR = (Color)System.Windows.Application.Current.Resources["ErrorBackgroundColor"];
            LSN_DARK_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["ErrorBorderBrush"];
            if (isSelected)
            {
                LSN_OUTLINE_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["YellowBrush"];
            }
            else
            {
                LSN_OUTLINE_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["ErrorBorderBrush"];
            }
            SmokeAlarmVisibility = Visibility.Collapsed;
            TemperAlarmVisibility = Visibility.Collapsed;
            DiffTemperAlarmVisibility = Visibility.Collapsed;
            DropOpacity = "0";
        }
        /// <summary>
        /// 알람
        /// </summary>
        internal async void AlarmUpdateUI()
        {
            LSN_MEDIUM_COLOR = (Color)System.Windows.Application.Current.Resources["AlarmBorderColor"];
            LSN_DARK_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["AlarmTextBrush"];
            if (isSelected)
            {
                LSN_OUTLINE_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["YellowBrush"];
            }
            else
            {
                LSN_OUTLINE_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["AlarmTextBrush"];
            }
            DropOpacity = "0";
        }

        /// <summary>
        /// isErrored is set even when no control or scale transform exists, so a later normal or
        /// drop update will still call StopScaleAlertAnimation.
        /// </summary>
        public void StartScaleAlertAnimation()
        {
            isErrored = true;
            if (lsnNodeUserControl != null)
            {
                if (sct == null)
                {
                    return;
                }
                // AutoReverse makes one cycle 0.8 s; with OriginalScale 1.0 the node swings
                // between 0.9 and 1.1. BeginAnimation replaces any running animation on the
                // property, so repeated calls do not stack.
                var animation = new DoubleAnimation
                {
                    From = OriginalScale * 0.9,
                    To = OriginalScale * 1.1,
                    Duration = TimeSpan.FromSeconds(0.4),
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever
                };
                // The same animation drives both axes so the node keeps its aspect ratio while
                // pulsing.
                sct.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
                sct.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
            }
        }

        /// <summary>
        /// Also hides all three alarm icons, so normal and drop updates clear them again here.
        /// </summary>
        public void StopScaleAlertAnimation()
        {
            isErrored = false;
            SmokeAlarmVisibility = Visibility.Collapsed;
            TemperAlarmVisibility = Visibility.Collapsed;
            DiffTemperAlarmVisibility = Visibility.Collapsed;
            if (sct == null)
            {
                return;
            }
            // Passing null removes the animation, after which the property reverts to its base
            // value; the explicit assignments then pin it to OriginalScale.
            sct.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            sct.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            sct.ScaleX = OriginalScale;
            sct.ScaleY = OriginalScale;
        }
        /// <summary>
        /// 통신 두절
        /// </summary>
        private async void DropUpdateUI()
        {
            LSN_MEDIUM_COLOR = (Color)System.Windows.Application.Current.Resources["GrayColor"];
            LSN_DARK_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["DimGrayBrush"];
            if (isSelected)
            {
                LSN_OUTLINE_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["YellowBrush"];
            }
            else
            {
                LSN_OUTLINE_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["DimGrayBrush"];
            }
            DropOpacity = "1";
            if (isErrored)
            {
                StopScaleAlertAnimation();
            }
        }

        /// <summary>
        /// Reports an error when the model-derived type disagrees with the stored type, when any of
        /// the low six bits of lsnl_range_over is set, or when status is 0 while lsnl_24v_status is
        /// 1. Example: range_over 0x40 alone passes these checks.
        /// </summary>
        private bool getErrorStatus()
        {
            if (sensorData.type != getModel(Convert.ToInt32(sensorData.lsnl_model)))
            {
                return true;
            }
            if ((Convert.ToInt32(sensorData.lsnl_range_over) & 0x01) > 0 || (sensorData.lsnl_range_over & 0x02) > 0)
            {
                return true;
            }
            if ((Convert.ToInt32(sensorData.lsnl_range_over) & 0x04) > 0 || (sensorData.lsnl_range_over & 0x08) > 0)
            {
                return true;
            }
            if ((Convert.ToInt32(sensorData.lsnl_range_over) & 0x10) > 0)
            {
                return true;
            }
            if ((Convert.ToInt32(sensorData.lsnl_range_over) & 0x20) > 0)
            {
                return true;
            }
            // This check applies only to status 0, so it can turn a normal reading into an error
            // but cannot override an alarm or drop.
            if (sensorData.status == 0 && Convert.ToInt32(sensorData.lsnl_24v_status) == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Models 4, 5 and 6 map to fixed type names; any other model returns the current type, so
        /// it can never count as a mismatch.
        /// </summary>
        private string getModel(int model)
        {
            return model switch
            {
                4 => "LSN-404L",
                5 => "LSN-405L",
                6 => "LSN-406L",
                _ => sensorData.type,
            };
        }

        /// <summary>
        /// Resyncs start, origin and the stored position from the current translation, and only
        /// when the control sits inside a FrameworkElement.
        /// </summary>
        internal async void SelectSingleNodeMove()
        {
            if (lsnNodeUserControl.Parent is FrameworkElement)
            {
                start = new Point(tt.X, tt.Y);
                origin = new Point(tt.X, tt.Y);
                X = tt.X / ARX;
                Y = tt.Y / ARY;
                sensorData.x_pos = X;
                sensorData.y_pos = Y;
            }
        }
        /// <summary>
        /// TranslatePoint to the same element returns the point unchanged, so start is the pointer
        /// position in the parent. The control is stored as the page's buf_frameworkElement, which
        /// SelectSingleCaptureMouse later captures.
        /// </summary>
        internal async void SelectSingleNodeMove(Point position) // mousemove
        {
            var parent = lsnNodeUserControl.Parent as FrameworkElement;
            if (parent != null)
            {
                start = parent.TranslatePoint(position, parent);
                origin = new Point(tt.X, tt.Y);
                X = tt.X / ARX;
                Y = tt.Y / ARY;
                sensorData.x_pos = X;
                sensorData.y_pos = Y;
                parent.Cursor = Cursors.Hand;
                if (monitoringPageViewModel_Total != null)
                {
                    monitoringPageViewModel_Total.buf_frameworkElement = lsnNodeUserControl;
                }

            }
            // Runs even without a parent: with Ctrl not held and exactly one node buffered, the
            // page reloads its selection.
            if (Keyboard.Modifiers != ModifierKeys.Control && monitoringPageViewModel_Total != null && monitoringPageViewModel_Total.buf_mac_list.Count == 1)
            {
                monitoringPageViewModel_Total.SelectedReload();
            }
        }
        /// <summary>
        /// The new position is origin minus v. Example: origin (200,100), v (-30,10) gives tt
        /// (230,90), and ARX 2 gives X 115.
        /// </summary>
        internal async void SelectSingleNodeMove(Vector v) // alt mousemove
        {
            tt.X = origin.X - v.X;
            tt.Y = origin.Y - v.Y;
            X = tt.X / ARX;
            Y = tt.Y / ARY;

            sensorData.x_pos = X;
            sensorData.y_pos = Y;
            if (monitoringPageViewModel_Total != null)
            {
                int len = monitoringPageViewModel_Total.buf_mac_list.Count;
                if (len > 0)
                {
                    // Walks the buffered MACs from the end and moves every other selected node by
                    // the same vector, skipping this node, which is already moved above.
                    for (int i = len - 1; i >= 0; i--)
                    {
                        if (monitoringPageViewModel_Total.buf_mac_list[i] != sensorData.mac)
                        {
                            monitoringPageViewModel_Total.MoveMultipleNodes(i, v);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Closes the page's other event windows, then creates the LSN event window once, owned by
        /// the main window, and afterwards reuses it by retargeting it to this sensor.
        /// </summary>
        internal async void SelectSingleNode() // mousedoubleclick
        {
            if (monitoringPageViewModel_Total != null)
            {
                monitoringPageViewModel_Total.CloseOtherEventWindows(MonitoringPageViewModel_Total.EventWindowKind.LSN);

                if (monitoringPageViewModel_Total.eventLSN_Window == null)
                {
                    monitoringPageViewModel_Total.eventLSN_Window = new();
                    monitoringPageViewModel_Total.eventLSN_WindowViewModel = new(monitoringPageViewModel_Total.eventLSN_Window, sensorData.mac, monitoringPageViewModel_Total.SITE_NAME, monitoringPageViewModel_Total.BUILDING_NAME, monitoringPageViewModel_Total.FLOOR_NAME, monitoringPageViewModel_Total.site_id, monitoringPageViewModel_Total.building_id, monitoringPageViewModel_Total.floor_id, monitoringPageViewModel_Total.mainWindowViewModel.user.id);
                    monitoringPageViewModel_Total.eventLSN_Window.DataContext = monitoringPageViewModel_Total.eventLSN_WindowViewModel;
                    monitoringPageViewModel_Total.eventLSN_Window.Owner = monitoringPageViewModel_Total.mainWindowViewModel._mainWindow;
                    monitoringPageViewModel_Total.eventLSN_Window.Show();
                }
                else
                {
                    monitoringPageViewModel_Total.eventLSN_WindowViewModel.OpenForSensor(sensorData.mac, monitoringPageViewModel_Total.SITE_NAME, monitoringPageViewModel_Total.BUILDING_NAME, monitoringPageViewModel_Total.FLOOR_NAME, monitoringPageViewModel_Total.floor_id);
                }

                monitoringPageViewModel_Total.SelectedReload();
            }
        }
        /// <summary>
        /// The dictionary keyed by MAC keeps a node from being added twice to the selection
        /// buffers; either way the outline turns yellow.
        /// </summary>
        internal async void SelectSingleCaptureMouse() // leftbuttondown
        {
            isSelected = true;
            if (monitoringPageViewModel_Total != null)
            {
                if(monitoringPageViewModel_Total.buf_frameworkElement_dic.ContainsKey(sensorData.mac))
                {
                    LSN_OUTLINE_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["YellowBrush"];
                }
                else
                {
                    monitoringPageViewModel_Total.buf_mac_list.Add(sensorData.mac);
                    LSN_OUTLINE_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["YellowBrush"];
                    monitoringPageViewModel_Total.buf_frameworkElement_dic.Add(sensorData.mac, lsnNodeUserControl);
                }

                // Captures whichever element the page last stored in buf_frameworkElement, which
                // the Point move overload sets.
                if (monitoringPageViewModel_Total.buf_frameworkElement != null)
                {
                    monitoringPageViewModel_Total.buf_frameworkElement.CaptureMouse();
                }
            }
        }
        /// <summary>
        /// The control must still have a FrameworkElement parent here, since its Cursor is set
        /// without a null check.
        /// </summary>
        internal async void SelectReleaseCaptureMouse() // leftbuttonup
        {
            var parent = lsnNodeUserControl.Parent as FrameworkElement;
            origin = new Point(tt.X, tt.Y);
            X = tt.X / ARX;
            Y = tt.Y / ARY;

            sensorData.x_pos = X;
            sensorData.y_pos = Y;
            parent.Cursor = Cursors.Arrow;
            // The save is not awaited, so the handler continues while the position is written.
            updateQuery_Postgre.SetSensorPosAsync(sensorData.x_pos, sensorData.y_pos, sensorData.mac);
            if (monitoringPageViewModel_Total != null)
            {
                int len = monitoringPageViewModel_Total.buf_mac_list.Count;
                if (len > 0)
                {
                    // Every other buffered node gets its own position update, in reverse buffer
                    // order, skipping this node, which was saved above.
                    for (int i = len - 1; i >= 0; i--)
                    {
                        if (monitoringPageViewModel_Total.buf_mac_list[i] != sensorData.mac)
                        {
                            monitoringPageViewModel_Total.UpdateMultipleSensors(i);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The disposed flag makes repeated calls do nothing. Animations are removed and references
        /// dropped, so the move, selection and status methods must not run afterwards.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            if (sct is not null)
            {
                sct.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                sct.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            }
            lsnNodeUserControl = null;
            monitoringPageViewModel_Total = null;
            sensorData = null;
        }
    }
}
