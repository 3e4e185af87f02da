/*
 * Drives a window in which an operator reviews one alarm and then confirms or dismisses it. The
 * constructor picks the title and chart layout from the device type. On Loaded, the floor map is
 * drawn with area overlays and the alarmed device, a camera stream starts if one is mapped, chart
 * history loads, and a two-second timer refreshes the overlays, other alarmed sensors and the
 * chart. The Sensor properties carry values from database queries to the timer tick that plots
 * them. Confirm stores a memo, updates the main window's lists and, for ASN and LSN devices, sends
 * a packet; confirming, cancelling or closing then stops the timer and decoder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FFmpeg.AutoGen;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using Microsoft.Extensions.Primitives;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.UserControls;
using BraveTor.Views.UserControls;
using BraveTor.Views.Windows;
using SkiaSharp;
using BraveTor.Commons;
using BraveTor.FFmpeg.Decoder;
using BraveTor.FFmpeg;
using BraveTor.ZoomAndPan;
using Point = System.Windows.Point;

namespace BraveTor.ViewModels.Windows
{
    class AlarmConfirmWindowViewModel : NotifyPropertyChanged
    {
        #region 속성
        /// <summary>
        /// Passed to SetAlarmData as the third value when an ASN or LSN alarm is confirmed; nothing
        /// else in this class reads it.
        /// </summary>
        private int _SelectedIndex = new int();
        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set
            {
                if (_SelectedIndex != value)
                {
                    _SelectedIndex = value;
                    OnPropertyChanged("SelectedIndex");
                }
            }
        }

        /// <summary>
        /// Stays empty unless getTitleAndChartType matches the device type (and, for the two tag
        /// types, also a code from 1 to 4).
        /// </summary>
        private string _TITLE = new string("");
        public string TITLE
        {
            get { return _TITLE; }
            set
            {
                if (_TITLE != value)
                {
                    _TITLE = value;
                    OnPropertyChanged("TITLE");
                }
            }
        }

        /// <summary>
        /// Starts as Visible, the zero value of Visibility. setNode keeps it Visible for ASN and
        /// LSN devices and sets Hidden for tag devices.
        /// </summary>
        private Visibility _Visible_Cause = new Visibility();
        public Visibility Visible_Cause
        {
            get { return _Visible_Cause; }
            set
            {
                if (_Visible_Cause != value)
                {
                    _Visible_Cause = value;
                    OnPropertyChanged("Visible_Cause");
                }
            }
        }

        /// <summary>
        /// Latest flame reading. It is set from the last history row in resetLiveChart and from
        /// each GetEventLiveChartData query, and the tick plots it capped at 50 while the property
        /// keeps the raw value.
        /// </summary>
        private double _SensorFlame = new double();
        public double SensorFlame
        {
            get { return _SensorFlame; }
            set
            {
                if (_SensorFlame != value)
                {
                    _SensorFlame = value;
                    OnPropertyChanged("SensorFlame");
                }
            }
        }

        /// <summary>
        /// Latest smoke reading, written in the same places as SensorFlame and plotted capped at
        /// 100.
        /// </summary>
        private double _SensorSmoke = new double();
        public double SensorSmoke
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
        /// Latest temperature reading, written in the same places as SensorFlame and plotted capped
        /// at 100.
        /// </summary>
        private double _SensorTemp = new double();
        public double SensorTemp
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

        /// <summary>
        /// Acceleration level decoded from the tag's bit field, so it is only ever 0, 1, 2 or 4.
        /// </summary>
        private double _SensorAccel = new double();
        public double SensorAccel
        {
            get { return _SensorAccel; }
            set
            {
                if (_SensorAccel != value)
                {
                    _SensorAccel = value;
                    OnPropertyChanged("SensorAccel");
                }
            }
        }
        /// <summary>
        /// Code from the latest sensor row. checkAroundEmergency turns any nonzero value into
        /// CHECK_REALTIME_EMER = true. For tag alarms nothing writes it, so it keeps 0 from
        /// construction.
        /// </summary>
        private byte _SensorCode = new byte();
        public byte SensorCode
        {
            get { return _SensorCode; }
            set
            {
                if (_SensorCode != value)
                {
                    _SensorCode = value;
                    OnPropertyChanged("SensorCode");
                }
            }
        }
        /// <summary>
        /// The six CHECK_ flags are outputs of checkAroundEmergency: each is true exactly when its
        /// counter (or SensorCode) is above zero, and all are recomputed on every tick.
        /// </summary>
        private bool _CHECK_AROUND_PEOPLE = new bool();
        public bool CHECK_AROUND_PEOPLE
        {
            get { return _CHECK_AROUND_PEOPLE; }
            set
            {
                if (_CHECK_AROUND_PEOPLE != value)
                {
                    _CHECK_AROUND_PEOPLE = value;
                    OnPropertyChanged("CHECK_AROUND_PEOPLE");
                }
            }
        }

        private bool _CHECK_AROUND_HAZMAT = new bool();
        public bool CHECK_AROUND_HAZMAT
        {
            get { return _CHECK_AROUND_HAZMAT; }
            set
            {
                if (_CHECK_AROUND_HAZMAT != value)
                {
                    _CHECK_AROUND_HAZMAT = value;
                    OnPropertyChanged("CHECK_AROUND_HAZMAT");
                }
            }
        }

        private bool _CHECK_POST_119 = new bool();
        public bool CHECK_POST_119
        {
            get { return _CHECK_POST_119; }
            set
            {
                if (_CHECK_POST_119 != value)
                {
                    _CHECK_POST_119 = value;
                    OnPropertyChanged("CHECK_POST_119");
                }
            }
        }

        private bool _CHECK_REALTIME_EMER = new bool();
        public bool CHECK_REALTIME_EMER
        {
            get { return _CHECK_REALTIME_EMER; }
            set
            {
                if (_CHECK_REALTIME_EMER != value)
                {
                    _CHECK_REALTIME_EMER = value;
                    OnPropertyChanged("CHECK_REALTIME_EMER");
                }
            }
        }

        private bool _CHECK_EMER_AROUND_4IN1 = new bool();
        public bool CHECK_EMER_AROUND_4IN1
        {
            get { return _CHECK_EMER_AROUND_4IN1; }
            set
            {
                if (_CHECK_EMER_AROUND_4IN1 != value)
                {
                    _CHECK_EMER_AROUND_4IN1 = value;
                    OnPropertyChanged("CHECK_EMER_AROUND_4IN1");
                }
            }
        }

        private bool _CHECK_EMER_AROUND_HYBRID = new bool();
        public bool CHECK_EMER_AROUND_HYBRID
        {
            get { return _CHECK_EMER_AROUND_HYBRID; }
            set
            {
                if (_CHECK_EMER_AROUND_HYBRID != value)
                {
                    _CHECK_EMER_AROUND_HYBRID = value;
                    OnPropertyChanged("CHECK_EMER_AROUND_HYBRID");
                }
            }
        }

        /// <summary>
        /// The alarm being confirmed, given by the caller. Its device type, mac, floor, position
        /// and camera fields drive every query and layout choice here, and Confirm removes this
        /// same instance from the event collections.
        /// </summary>
        private AlarmJoinDataObject _alarmJoinDataObject = new AlarmJoinDataObject();
        public AlarmJoinDataObject alarmJoinDataObject
        {
            get { return _alarmJoinDataObject; }
            set
            {
                if (_alarmJoinDataObject != value)
                {
                    _alarmJoinDataObject = value;
                    OnPropertyChanged("alarmJoinDataObject");
                }
            }
        }

        /// <summary>
        /// Raises a change notification on every set, with no equality check. It is set to the
        /// WriteableBitmap once the stream's frame size is known and to null when decoding stops or
        /// fails; frames are drawn into that bitmap in place, so no set happens per frame.
        /// </summary>
        private ImageSource _CAMERAIMAGE = new BitmapImage();
        public ImageSource CAMERAIMAGE
        {
            get => _CAMERAIMAGE;
            set
            {
                _CAMERAIMAGE = value;
                OnPropertyChanged("CAMERAIMAGE");
            }
        }

        /// <summary>
        /// RelayCommands created in the constructor. ConfirmCommand returns before its database
        /// work ends, because Confirm is async void.
        /// </summary>
        public ICommand ConfirmCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand FullScreenCommand { get; set; }

        /// <summary>
        /// Replaced as a whole by setLiveChart. Each line series holds a reference to one of the
        /// value collections below, so later Add and RemoveAt on those collections redraw the chart
        /// without touching this property.
        /// </summary>
        private ObservableCollection<ISeries> _Alarm_Series = new ObservableCollection<ISeries>();
        public ObservableCollection<ISeries> Alarm_Series
        {
            get { return _Alarm_Series; }
            set
            {
                _Alarm_Series = value;
                OnPropertyChanged("Alarm_Series");
            }
        }

        /// <summary>
        /// A single hidden axis whose Labels are time strings kept in step with the value
        /// collections. After each change its MaxLimit is reset to the label count, so the x range
        /// covers exactly the current window.
        /// </summary>
        private ObservableCollection<LiveChartsCore.SkiaSharpView.Axis> _alarm_Series_XAxes;
        public ObservableCollection<LiveChartsCore.SkiaSharpView.Axis> Alarm_Series_XAxes
        {
            get { return _alarm_Series_XAxes; }
            set
            {
                if (_alarm_Series_XAxes != value)
                {
                    _alarm_Series_XAxes = value;
                    OnPropertyChanged("Alarm_Series_XAxes");
                }
            }
        }

        /// <summary>
        /// Built by setLiveChart: axis 0 on the left for every layout, and axis 1 on the right that
        /// is shown only for the three-line layout.
        /// </summary>
        private ObservableCollection<LiveChartsCore.SkiaSharpView.Axis> _alarm_Series_YAxes;
        public ObservableCollection<LiveChartsCore.SkiaSharpView.Axis> Alarm_Series_YAxes
        {
            get { return _alarm_Series_YAxes; }
            set
            {
                if (_alarm_Series_YAxes != value)
                {
                    _alarm_Series_YAxes = value;
                    OnPropertyChanged("Alarm_Series_YAxes");
                }
            }
        }
        /// <summary>
        /// Selects the layout. 0 plots flame, smoke and temperature; 1 and 2 plot temperature; 3
        /// plots smoke; 4 plots acceleration. getTitleAndChartType sets it, and the chart builder,
        /// loaders and tick all branch on it.
        /// </summary>
        private int _ChartType = new int();
        public int ChartType
        {
            get { return _ChartType; }
            set
            {
                _ChartType = value;
                OnPropertyChanged("ChartType");
            }
        }

        /// <summary>
        /// Sliding windows of chart points. resetLiveChart fills them from history, and each tick
        /// appends one point and drops the oldest, so their length stays what the history load
        /// produced.
        /// </summary>
        public ObservableCollection<double> FlameValues { get; set; } = new ObservableCollection<double>();

        public ObservableCollection<double> SmokeValues { get; set; } = new ObservableCollection<double>();

        public ObservableCollection<double> TempValues { get; set; } = new ObservableCollection<double>();

        public ObservableCollection<double> AccelValues { get; set; } = new ObservableCollection<double>();

        /// <summary>
        /// nAlarm_4in1 and nAlarm_hybrid count the extra alarmed-sensor markers that
        /// refreshAlarmSensor has on the map, rising on add and falling on removal. nAroundPeople
        /// is first summed by setNode and later overwritten by refreshMonitoring.
        /// </summary>
        private int nAlarm_4in1;
        private int nAlarm_hybrid;
        private int nAroundPeople;
        private int nAroundHazmat;
        private int nPost119;

        /// <summary>
        /// Line and axis-label paints built in the constructor from application brush resources;
        /// the acceleration series reuses flamePaint.
        /// </summary>
        private SolidColorPaint flamePaint;
        private SolidColorPaint smokePaint;
        private SolidColorPaint temperPaint;
        private SolidColorPaint axisPaint;

        #endregion

        #region CCTV
        private Dispatcher dispatcher;
        /// <summary>
        /// Cancellation source and task of the one running decode loop. StartDecodeAsync replaces
        /// them; StopDecode cancels, waits for and clears them.
        /// </summary>
        private CancellationTokenSource? cts;
        private Task? decodeTask;
        /// <summary>
        /// Target surface for camera frames. It is created on the UI thread with the stream's frame
        /// size and then overwritten in place for every decoded frame.
        /// </summary>
        private WriteableBitmap? _writeableBitmap;

        /// <summary>
        /// Camera stream address set by getCameraView. The full-screen window receives the same
        /// value, which is still null when the alarm has no mapped camera.
        /// </summary>
        public string url;

        /// <summary>
        /// The owning main view model. Its alarmConfirmWindow field is what the close paths test
        /// and clear, so it must refer to this same window.
        /// </summary>
        internal MainWindowViewModel mainWindowViewModel;

        AlarmConfirmWindow _alarmConfirmWindow;
        ASNNodeUserControlViewModel asnNodeUserControlViewModel;
        LSNNodeUserControlViewModel lsnNodeUserControlViewModel;

        /// <summary>
        /// Holds at most one full-screen camera window; the window's Closed handler sets it back to
        /// null.
        /// </summary>
        BraveTor.Views.Windows.CCTVFullScreenWindow cctvFullScreenWindow = null;

        /// <summary>
        /// Floor plan brush from the caller. Its image size sets the map's aspect ratio in setMap,
        /// and it becomes the canvas background.
        /// </summary>
        private ImageBrush img;

        /// <summary>
        /// Panning state. The mode becomes Panning on a Shift plus left press, and
        /// origContentMouseDownPoint is the last pointer position in zoomAndPanControl coordinates,
        /// moved forward on every pan step.
        /// </summary>
        private MouseButton mouseButtonDown;
        private MouseHandlingMode mouseHandlingMode = MouseHandlingMode.None;
        private Point origContentMouseDownPoint;
        /// <summary>
        /// Canvas size chosen by setMap after fitting the floor image. It is passed to the gateway
        /// marker and used to derive the area scales.
        /// </summary>
        private double contentWidth = new double();
        private double contentHeight = new double();
        Canvas content;

        /// <summary>
        /// pageScaleX/Y are canvas-to-image ratios. nodeScale and areaScaleX/Y are
        /// canvas-to-reference ratios against 1547 by 989. All are set in setMap and handed to the
        /// overlay view models, which is why the latter three are internal.
        /// </summary>
        private double pageScaleX = new double();
        private double pageScaleY = new double();
        internal double nodeScale = new double();
        internal double areaScaleX = new double();
        internal double areaScaleY = new double();
        /// <summary>
        /// The content scale right after ScaleToFit. ZoomOut stops at it and ZoomIn stops at twice
        /// it.
        /// </summary>
        private double zoomScale = new double();

        #endregion

        #region DB
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        #endregion

        /// <summary>
        /// Sets the title and chart layout from the alarm's device type, builds the chart and wires
        /// the window, map and camera handlers. The map, camera and history load on Loaded.
        /// </summary>
        public AlarmConfirmWindowViewModel(MainWindowViewModel _mainWindowViewModel, AlarmConfirmWindow alarmConfirmWindow, ImageBrush _img, AlarmJoinDataObject _alarmJoinData)
        {
            // Captured here on the UI thread because the decode loop later needs it from a worker
            // thread to reach the bitmap.
            dispatcher = Application.Current.Dispatcher;
            mainWindowViewModel = _mainWindowViewModel;
            _alarmConfirmWindow = alarmConfirmWindow;
            img = _img;
            alarmJoinDataObject = _alarmJoinData;

            ConfirmCommand = new RelayCommand(OnConfirmCommand);
            CancelCommand = new RelayCommand(OnCancelCommand);
            FullScreenCommand = new RelayCommand(CmdFullScreenClick);

            // FFmpeg 라이브러리 path 등록
            FFmpegBinariesHelper.RegisterFFmpegBinaries();

            // Chart colours come from the application brushes, as in the sensor detail windows.
            SKColor BrushColor(string resourceKey)
            {
                // The resource must exist and be a SolidColorBrush, otherwise the cast throws and
                // the window is never built. Each WPF colour channel maps one to one onto SKColor.
                var color = ((SolidColorBrush)Application.Current.Resources[resourceKey]).Color;
                return new SKColor(color.R, color.G, color.B, color.A);
            }
            flamePaint = new SolidColorPaint(BrushColor("AlarmTextBrush"), 2f);
            smokePaint = new SolidColorPaint(BrushColor("GatewayBorderBrush"), 2f);
            temperPaint = new SolidColorPaint(BrushColor("TagAlarmTextBrush"), 2f);
            // The typeface field is static, so it is already loaded when this instance constructor
            // runs, even though it is declared at the end of the class.
            axisPaint = new SolidColorPaint(BrushColor("GrayBrush")) { SKTypeface = _pretendard };

            // ChartType must be known before the axes and series are built.
            getTitleAndChartType(alarmJoinDataObject.device_type, alarmJoinDataObject.code, alarmJoinDataObject.lsn_model);
            // Builds the axes and series against the still-empty value collections; resetLiveChart
            // fills them after the window loads.
            setLiveChart();

            // The map canvas is the first child of the Grid inside zoomAndPanControl.
            System.Windows.Controls.Grid contentGrid = _alarmConfirmWindow.zoomAndPanControl.Content as System.Windows.Controls.Grid;
            // Without a Canvas in that slot, content stays null. In that case the map mouse
            // handlers are not attached, and the Loaded handler skips the map, camera, chart
            // history and timer.
            if (contentGrid != null && contentGrid.Children.Count > 0)
            {
                content = contentGrid.Children[0] as Canvas;
            }

            // The map, camera and history work waits for Loaded, which runs after the window's
            // visual tree is built, so ScaleToFit and node placement see a laid-out
            // zoomAndPanControl.
            _alarmConfirmWindow.Loaded += Frist_AlarmConfirmWindow_Loaded;
            _alarmConfirmWindow.Closing += AlarmConfirmWindow_Closing;
            _alarmConfirmWindow.PreviewMouseWheel += _alarmConfirmWindow_PreviewMouseWheel; // Shift + wheel = zoom
            _alarmConfirmWindow.zoomAndPanControl.SizeChanged += ZoomAndPanControl_SizeChanged;
            if (content is not null)
            {
                // A Shift press only sets the panning mode in the canvas preview handler and is
                // not marked handled, so it still bubbles here and can close popups.
                _alarmConfirmWindow.zoomAndPanControl.MouseLeftButtonDown += Content_MouseLeftButtonDown;
                content.PreviewMouseLeftButtonDown += Content_PreviewMouseLeftButtonDown; // Shift + drag = pan
                content.PreviewMouseMove += Content_PreviewMouseMove;
                content.PreviewMouseLeftButtonUp += Content_PreviewMouseLeftButtonUp;
            }

            // A Button marks its own left-button down/up as handled, so the drag handle listens to
            // the preview events.
            _alarmConfirmWindow.btDragCCTV.PreviewMouseLeftButtonDown += btDragCCTV_MouseLeftButtonDown;
            // Moves keep arriving here even outside the small handle, because the press handler
            // captures the mouse.
            _alarmConfirmWindow.btDragCCTV.MouseMove += btDragCCTV_MouseMove;
            _alarmConfirmWindow.btDragCCTV.PreviewMouseLeftButtonUp += btDragCCTV_MouseLeftButtonUp;
        }

        private async void Frist_AlarmConfirmWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters. setMap must run before anything that reads the canvas children or the
            // scales, and the history load comes before the timer so the first tick slides an
            // already filled window.
            if (content is not null)
            {
                setMap();
                // With mapping_cctv_id 0, no stream is opened and url stays null.
                if(alarmJoinDataObject.mapping_cctv_id != 0)
                {
                    getCameraView();
                }
                
                await resetLiveChart();
                refreshTimerStart();

            }

            // The handler is removed from mainWindowViewModel.alarmConfirmWindow. It therefore
            // runs only once when that reference is the same window this view model was built
            // with.
            mainWindowViewModel.alarmConfirmWindow.Loaded -= new RoutedEventHandler(Frist_AlarmConfirmWindow_Loaded);
        }

        #region 타이머
        /// <summary>
        /// Refresh timer, plus a flag recording that its interval and Tick handler are already set
        /// up, so a restart does not subscribe twice.
        /// </summary>
        private DispatcherTimer _refresh_timer = new DispatcherTimer();
        private bool _refresh_IsTimerTick = false;

        private void refreshTimerStart()
        {
            if (_refresh_IsTimerTick == false)
            {
                WorkLiveChartTimer();
                _refresh_timer.Start();
                _refresh_IsTimerTick = true;
            }
            else
            {
                _refresh_timer.Start();
            }
        }

        private void StopTimer()
        {
            // Acts only while the timer is running, so a second call from another close path does
            // nothing. Afterwards the timer field is null, and the series and value collections
            // are emptied so the chart clears.
            if (_refresh_timer != null && _refresh_timer.IsEnabled)
            {
                _refresh_timer.Stop();
                _refresh_timer.Tick -= OnRefreshTimerTick;
                _refresh_timer = null;
                _refresh_IsTimerTick = false;
                Alarm_Series.Clear();
                FlameValues.Clear();
                SmokeValues.Clear();
                TempValues.Clear();
                AccelValues.Clear();
            }
        }

        #region 지도 확대/이동
        private void Content_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Panning needs Shift held; plain presses fall through to Content_MouseLeftButtonDown.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                content.Focus();
                Keyboard.Focus(content);
                mouseButtonDown = e.ChangedButton;
                // The start point is taken relative to zoomAndPanControl, the same frame the move
                // handler uses, so differences come out in viewport pixels.
                origContentMouseDownPoint = e.GetPosition(_alarmConfirmWindow.zoomAndPanControl);

                if (mouseButtonDown == MouseButton.Left)
                {
                    mouseHandlingMode = MouseHandlingMode.Panning;
                }
                else if (mouseHandlingMode != MouseHandlingMode.None)
                {
                    _alarmConfirmWindow.zoomAndPanControl.CaptureMouse();
                    e.Handled = true;
                }
            }
        }

        private void Content_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Shift is checked on every move too. Letting go of Shift therefore pauses panning,
            // even though the mode stays Panning until a Shift-held release.
            if (Keyboard.Modifiers == ModifierKeys.Shift && mouseHandlingMode == MouseHandlingMode.Panning)
            {
                Point curContentMousePoint = e.GetPosition(_alarmConfirmWindow.zoomAndPanControl);
                // The offset is the motion since the last move event, not since the press, because
                // the reference point is moved forward at the end.
                Vector dragOffset = curContentMousePoint - origContentMouseDownPoint;

                double contentScale = _alarmConfirmWindow.zoomAndPanControl.ContentScale;
                double viewportWidth = _alarmConfirmWindow.zoomAndPanControl.ViewportWidth;
                double viewportHeight = _alarmConfirmWindow.zoomAndPanControl.ViewportHeight;

                double scaledContentWidth = content.RenderSize.Width * contentScale;
                double scaledContentHeight = content.RenderSize.Height * contentScale;

                // Example: a 2000-wide canvas at scale 0.5 is 1000 scaled pixels; with an
                // 800-pixel viewport, maxOffsetX is 200. Dragging right by 30 from offset 10 gives
                // -20, which is clamped to 0. When the map is smaller than the viewport, the
                // maximum is 0 and that axis cannot pan.
                double maxOffsetX = Math.Max(0, scaledContentWidth - viewportWidth);
                double maxOffsetY = Math.Max(0, scaledContentHeight - viewportHeight);

                // The offset moves opposite to the pointer so the map follows the drag.
                double newOffsetX = _alarmConfirmWindow.zoomAndPanControl.ContentOffsetX - dragOffset.X;
                double newOffsetY = _alarmConfirmWindow.zoomAndPanControl.ContentOffsetY - dragOffset.Y;

                // 지도 경계를 넘지 않도록 제한
                newOffsetX = Math.Max(0, Math.Min(newOffsetX, maxOffsetX));
                newOffsetY = Math.Max(0, Math.Min(newOffsetY, maxOffsetY));

                _alarmConfirmWindow.zoomAndPanControl.ContentOffsetX = newOffsetX;
                _alarmConfirmWindow.zoomAndPanControl.ContentOffsetY = newOffsetY;

                origContentMouseDownPoint = curContentMousePoint;
                e.Handled = true;
            }
        }

        private void Content_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a Shift-held single click ends panning and releases capture; the cursor is
            // reset to Arrow in that case even if no pan was running.
            if (Keyboard.Modifiers == ModifierKeys.Shift && e.ClickCount == 1)
            {
                if (mouseHandlingMode != MouseHandlingMode.None)
                {
                    _alarmConfirmWindow.zoomAndPanControl.ReleaseMouseCapture();
                    mouseHandlingMode = MouseHandlingMode.None;
                    e.Handled = true;
                }

                _alarmConfirmWindow.Cursor = Cursors.Arrow;
            }
        }

        private void _alarmConfirmWindow_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // Marking the event handled stops the wheel from also scrolling the window;
                // without Shift, the wheel is left alone.
                e.Handled = true;

                // Zoom centres on the middle of the canvas, not on the pointer; content.Width and
                // Height were fixed by setMap.
                Point contentZoomCenter = new Point(content.Width / 2, content.Height / 2);

                if (e.Delta > 0)
                {
                    ZoomIn(contentZoomCenter);
                }
                else if (e.Delta < 0)
                {
                    ZoomOut(contentZoomCenter);
                }
            }
        }

        private void Content_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking a node, bubble or gateway keeps popups open. Clicking an area shape or the
            // empty map collapses every info bubble and gateway popup. Every pressed click ends up
            // marked handled.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                for (int i = 0; i < content.Children.Count; i++)
                {
                    if (content.Children[i].IsMouseOver)
                    {
                        if (content.Children[i].GetType().Equals(typeof(TagAreaUserControl)))
                        {
                            contentChildrenAllClose();
                        }

                        e.Handled = true;
                        return;
                    }
                }

                contentChildrenAllClose();
                e.Handled = true;
            }
        }

        private void contentChildrenAllClose()
        {
            // Area shapes and device nodes are left alone. Only TagAreaInfoUserControl and
            // TagGatewayUserControl popups are collapsed, and only when currently Visible. The
            // DataContext casts rely on the view model types assigned when those popups were
            // created.
            for (int i = 0; i < content.Children.Count; i++)
            {
                if (content.Children[i].GetType().Equals(typeof(TagAreaUserControl)))
                {
                    continue;
                }

                if (content.Children[i].GetType().Equals(typeof(TagAreaInfoUserControl)))
                {
                    if (content.Children[i] is TagAreaInfoUserControl tagAreaInfoUserControl)
                    {
                        TagAreaInfoUserControlViewModel infoViewModel = (TagAreaInfoUserControlViewModel)tagAreaInfoUserControl.DataContext;
                        if (infoViewModel.VISI_AREA == Visibility.Visible)
                        {
                            infoViewModel.VISI_AREA = Visibility.Collapsed;
                        }
                    }
                }
                else if (content.Children[i].GetType().Equals(typeof(TagGatewayUserControl)))
                {
                    if (content.Children[i] is TagGatewayUserControl tagGatewayUserControl)
                    {
                        TagGatewayUserControlViewModel gatewayViewModel = (TagGatewayUserControlViewModel)tagGatewayUserControl.DataContext;
                        if (gatewayViewModel.VISI_AP == Visibility.Visible)
                        {
                            gatewayViewModel.VISI_AP = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Command-style handlers that zoom about zoomAndPanControl's current zoom focus instead of
        /// the canvas centre.
        /// </summary>
        private void ZoomIn_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomIn(new Point(_alarmConfirmWindow.zoomAndPanControl.ContentZoomFocusX, _alarmConfirmWindow.zoomAndPanControl.ContentZoomFocusY));
        }

        private void ZoomOut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomOut(new Point(_alarmConfirmWindow.zoomAndPanControl.ContentZoomFocusX, _alarmConfirmWindow.zoomAndPanControl.ContentZoomFocusY));
        }

        private void ZoomOut(Point contentZoomCenter)
        {
            // Steps the scale by 0.02, with the bound checked before the step. Example: with
            // zoomScale 0.6, a scale of 0.61 is still above the bound, so it steps to 0.59 and
            // then stops.
            if (_alarmConfirmWindow.zoomAndPanControl.ContentScale > zoomScale)
            {
                _alarmConfirmWindow.zoomAndPanControl.ZoomAboutPoint(_alarmConfirmWindow.zoomAndPanControl.ContentScale - 0.02, contentZoomCenter);
            }
        }

        private void ZoomIn(Point contentZoomCenter)
        {
            // Upper bound is twice the fitted scale. With zoomScale 0.6, a scale of 1.19 is below
            // 1.2, so it can still step to 1.21.
            if (_alarmConfirmWindow.zoomAndPanControl.ContentScale < zoomScale * 2)
            {
                _alarmConfirmWindow.zoomAndPanControl.ZoomAboutPoint(_alarmConfirmWindow.zoomAndPanControl.ContentScale + 0.02, contentZoomCenter);
            }
        }
        #endregion

        private void WorkLiveChartTimer()
        {
            // Called once from refreshTimerStart. A second call would add OnRefreshTimerTick again
            // and double the work per tick.
            _refresh_timer.Interval = TimeSpan.FromSeconds(2);
            _refresh_timer.Tick += OnRefreshTimerTick;
        }

        private async void OnRefreshTimerTick(Object sender, EventArgs e)
        {
            // refreshMonitoring and GetEventLiveChartData return tasks that are not awaited, and
            // refreshAlarmSensor is async void, so all three queries run on. The Sensor values and
            // counters read below may therefore still be the ones left by an earlier tick.
            refreshMonitoring();
            refreshAlarmSensor();

            GetEventLiveChartData();

            checkAroundEmergency();

            if (ChartType == 0)
            {
                double sensorFlame, sensorSmoke, sensorTemp;
                sensorFlame = SensorFlame;
                sensorSmoke = SensorSmoke;
                sensorTemp = SensorTemp;

                // The caps match the axes: flame 50 on the right-hand axis, smoke and temperature
                // 100 on the left. Example: a temperature of 130 is plotted as 100 while
                // SensorTemp itself keeps 130.
                sensorFlame = Math.Min(sensorFlame, 50);
                sensorSmoke = Math.Min(sensorSmoke, 100);
                sensorTemp = Math.Min(sensorTemp, 100);

                FlameValues.Add(sensorFlame);
                SmokeValues.Add(sensorSmoke);
                TempValues.Add(sensorTemp);

                // Adding first and removing index 0 afterwards keeps the label and value counts
                // unchanged. If history returned nothing, the entry just added is removed again
                // and the chart stays empty.
                Alarm_Series_XAxes[0].Labels.Add(DateTime.Now.ToString("HH:mm:ss"));
                Alarm_Series_XAxes[0].Labels.RemoveAt(0);
                Alarm_Series_XAxes[0].MaxLimit = Alarm_Series_XAxes[0].Labels.Count;

                FlameValues.RemoveAt(0);
                SmokeValues.RemoveAt(0);
                TempValues.RemoveAt(0);
            }
            else if (ChartType == 1 || ChartType == 2)
            {
                // LSN-404L and LSN-405L both plot temperature only, with the same cap of 100.
                double sensorTemp;
                sensorTemp = SensorTemp;

                sensorTemp = Math.Min(sensorTemp, 100);

                TempValues.Add(sensorTemp);

                Alarm_Series_XAxes[0].Labels.Add(DateTime.Now.ToString("HH:mm:ss"));
                Alarm_Series_XAxes[0].Labels.RemoveAt(0);
                Alarm_Series_XAxes[0].MaxLimit = Alarm_Series_XAxes[0].Labels.Count;

                TempValues.RemoveAt(0);
            }
            else if (ChartType == 3)
            {
                // Smoke only, capped at 100 as in the three-line layout.
                double sensorSmoke;
                sensorSmoke = SensorSmoke;

                sensorSmoke = Math.Min(sensorSmoke, 100);

                SmokeValues.Add(sensorSmoke);

                Alarm_Series_XAxes[0].Labels.Add(DateTime.Now.ToString("HH:mm:ss"));
                Alarm_Series_XAxes[0].Labels.RemoveAt(0);
                Alarm_Series_XAxes[0].MaxLimit = Alarm_Series_XAxes[0].Labels.Count;

                SmokeValues.RemoveAt(0);
            }
            else if (ChartType == 4)
            {
                double sensorAccel;
                sensorAccel = SensorAccel;

                // The level is 0, 1, 2 or 4 from the bit decoding, so the cap of 5 matches the
                // axis maximum and never changes a value.
                sensorAccel = Math.Min(sensorAccel, 5);

                AccelValues.Add(sensorAccel);

                Alarm_Series_XAxes[0].Labels.Add(DateTime.Now.ToString("HH:mm:ss"));
                Alarm_Series_XAxes[0].Labels.RemoveAt(0);
                Alarm_Series_XAxes[0].MaxLimit = Alarm_Series_XAxes[0].Labels.Count;
                AccelValues.RemoveAt(0);
            }
        }

        /// <summary>
        /// Each flag is set from its current counter or code. Setting through the properties raises
        /// a notification only when a value flips.
        /// </summary>
        private void checkAroundEmergency()
        {
            if (SensorCode == 0)
            {
                CHECK_REALTIME_EMER = false;
            }
            else
            {
                CHECK_REALTIME_EMER = true;
            }

            if (nAlarm_4in1 > 0)
            {
                CHECK_EMER_AROUND_4IN1 = true;
            }
            else
            {
                CHECK_EMER_AROUND_4IN1 = false;
            }

            if (nAlarm_hybrid > 0)
            {
                CHECK_EMER_AROUND_HYBRID = true;
            }
            else
            {
                CHECK_EMER_AROUND_HYBRID = false;
            }

            if (nAroundPeople > 0)
            {
                CHECK_AROUND_PEOPLE = true;
            }
            else
            {
                CHECK_AROUND_PEOPLE = false;
            }

            if (nAroundHazmat > 0)
            {
                CHECK_AROUND_HAZMAT = true;
            }
            else
            {
                CHECK_AROUND_HAZMAT = false;
            }

            if (nPost119 > 0)
            {
                CHECK_POST_119 = true;
            }
            else
            {
                CHECK_POST_119 = false;
            }
        }


        private void setLiveChart()
        {
            // The x axis starts at 0 to 50 and is hidden; the loaders and the tick replace
            // MaxLimit with the real point count.
            Alarm_Series_XAxes = new ObservableCollection<Axis>
            {
                new Axis
                {
                    MinLimit = 0,
                    MaxLimit = 50,

                    Labels = new ObservableCollection<string>(),
                    IsVisible = false
                }
            };

            Alarm_Series_YAxes = new ObservableCollection<Axis>
            {
                new Axis
                {
                  // Axis 0 spans 0 to 5 in steps of 1 for acceleration (values 0 to 4), and
                  // otherwise -20 to 100 in steps of 20 for smoke and temperature. Axis 1, on the
                  // right and shown only for ChartType 0, spans -10 to 50 in steps of 10 for
                  // flame.
                  MinStep = ChartType == 4 ? 1 : 20,
                  MinLimit = ChartType == 4 ? 0 : -20,
                  MaxLimit = ChartType == 4 ? 5 : 100,
                  TextSize = 10,
                  ForceStepToMin = true,
                  LabelsPaint = axisPaint,
                },
                new Axis
                {
                  IsVisible = ChartType == 0 ? true : false,
                  Position = AxisPosition.End,
                  MinStep = 10,
                  MinLimit = -10,
                  MaxLimit = 50,
                  TextSize = 10,
                  ForceStepToMin = true,
                  LabelsPaint = axisPaint,
                  ShowSeparatorLines = false,
                }
            };


            // A new collection instance is assigned, so the setter raises its notification and the
            // chart binds to the fresh series set.
            Alarm_Series = new ObservableCollection<ISeries>();

            if (ChartType == 0)
            {
                // FLAME scales on axis 1, so its 0 to 50 range uses the full chart height while
                // smoke and temperature share axis 0. LineSmoothness 0 and GeometrySize 0 draw
                // straight segments without point markers, and a null Fill leaves the area under
                // each line empty.
                Alarm_Series.Add(new LineSeries<double>
                {
                    Name = "FLAME",
                    ScalesYAt = 1,
                    Values = FlameValues,
                    Stroke = flamePaint,
                    LineSmoothness = 0,
                    GeometrySize = 0,
                    Fill = null
                });

                Alarm_Series.Add(new LineSeries<double>
                {
                    Name = "SMOKE",
                    ScalesYAt = 0,
                    Values = SmokeValues,
                    Stroke = smokePaint,
                    LineSmoothness = 0,
                    GeometrySize = 0,
                    Fill = null
                });

                Alarm_Series.Add(new LineSeries<double>
                {
                    Name = "TEMPER",
                    ScalesYAt = 0,
                    Values = TempValues,
                    Stroke = temperPaint,
                    LineSmoothness = 0,
                    GeometrySize = 0,
                    Fill = null
                });
            }
            else if (ChartType == 1 || ChartType == 2)
            {
                Alarm_Series.Add(new LineSeries<double>
                {
                    Name = "TEMPER",
                    ScalesYAt = 0,
                    Values = TempValues,
                    Stroke = temperPaint,
                    LineSmoothness = 0,
                    GeometrySize = 0,
                    Fill = null
                });
            }
            else if (ChartType == 3)
            {
                Alarm_Series.Add(new LineSeries<double>
                {
                    Name = "SMOKE",
                    ScalesYAt = 0,
                    Values = SmokeValues,
                    Stroke = smokePaint,
                    LineSmoothness = 0,
                    GeometrySize = 0,
                    Fill = null
                });
            }
            else if (ChartType == 4)
            {
                // The acceleration line reuses the flame paint and scales on axis 0, which
                // setLiveChart sized to 0 to 5 for this layout.
                Alarm_Series.Add(new LineSeries<double>
                {
                    Name = "ACCEL",
                    ScalesYAt = 0,
                    Values = AccelValues,
                    Stroke = flamePaint,
                    LineSmoothness = 0,
                    GeometrySize = 0,
                    Fill = null
                });
            }
        }


        /// <summary>
        /// The load is queued at ApplicationIdle priority, after pending layout and rendering. Each
        /// branch clears its collections and labels, refills them in returned row order and copies
        /// the last row into the Sensor properties, so the tick starts from the latest reading.
        /// </summary>
        internal async Task resetLiveChart()
        {
            //현재 시간에서 몇 분 전까지 보여줄 지, 표시할 갯수
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(async () =>
            {
                if (ChartType == 0)
                {
                    List<SOLDERASensorDataObject> sensorDataList = await selectQuery_Postgre.GetSensorChartLogDataAsync("asn", 60, 2, alarmJoinDataObject.mac);
                    FlameValues.Clear();
                    SmokeValues.Clear();
                    TempValues.Clear();
                    Alarm_Series_XAxes[0].Labels.Clear();

                    // These hold the last row after the loop. With no rows they stay 0, so the
                    // Sensor values and SensorCode become 0 and CHECK_REALTIME_EMER clears.
                    double flame = 0, smoke = 0, temper = 0;
                    byte code = 0;
                    for (int i = 0; i < sensorDataList.Count; i++)
                    {
                        flame = Convert.ToDouble(sensorDataList[i].flame);
                        smoke = Convert.ToDouble(sensorDataList[i].smoke);
                        temper = Convert.ToDouble(sensorDataList[i].temper);
                        code = sensorDataList[i].code;

                        // Same caps as the tick, so history and live points share one scale.
                        if (flame > 50)
                            flame = 50;

                        if (smoke > 100)
                            smoke = 100;

                        if (temper > 100)
                            temper = 100;

                        FlameValues.Add(flame);
                        SmokeValues.Add(smoke);
                        TempValues.Add(temper);


                        // Labels are recv_date formatted as time of day. Convert.ToDateTime throws
                        // on text it cannot parse, which ends this load part-way.
                        Alarm_Series_XAxes[0].Labels.Add(Convert.ToDateTime(sensorDataList[i].recv_date).ToString("HH:mm:ss"));
                        Alarm_Series_XAxes[0].MaxLimit = Alarm_Series_XAxes[0].Labels.Count;
                    }

                    SensorFlame = flame;
                    SensorSmoke = smoke;
                    SensorTemp = temper;
                    SensorCode = code;
                }
                else if (ChartType == 1 || ChartType == 2)
                {
                    // The query type is "lsn" when lsn_model is above zero and "asn" otherwise;
                    // mac and the other arguments match the three-line branch.
                    string type = alarmJoinDataObject.lsn_model > 0 ? "lsn" : "asn";
                    List<SOLDERASensorDataObject> sensorDataList = await selectQuery_Postgre.GetSensorChartLogDataAsync(type, 60, 2, alarmJoinDataObject.mac);

                    TempValues.Clear();
                    Alarm_Series_XAxes[0].Labels.Clear();

                    double temper = 0;
                    byte code = 0;
                    for (int i = 0; i < sensorDataList.Count; i++)
                    {
                        temper = Convert.ToDouble(sensorDataList[i].temper);
                        code = sensorDataList[i].code;

                        if (temper > 100)
                            temper = 100;

                        TempValues.Add(temper);
                        Alarm_Series_XAxes[0].Labels.Add(Convert.ToDateTime(sensorDataList[i].recv_date).ToString("HH:mm:ss"));
                        Alarm_Series_XAxes[0].MaxLimit = Alarm_Series_XAxes[0].Labels.Count;
                    }
                    SensorTemp = temper;
                    SensorCode = code;
                }
                else if (ChartType == 3)
                {
                    string type = alarmJoinDataObject.lsn_model > 0 ? "lsn" : "asn";
                    List<SOLDERASensorDataObject> sensorDataList = await selectQuery_Postgre.GetSensorChartLogDataAsync(type, 60, 2, alarmJoinDataObject.mac);

                    SmokeValues.Clear();
                    Alarm_Series_XAxes[0].Labels.Clear();

                    double smoke = 0;
                    byte code = 0;
                    for (int i = 0; i < sensorDataList.Count; i++)
                    {
                        smoke = Convert.ToDouble(sensorDataList[i].smoke);
                        code = sensorDataList[i].code;

                        if (smoke > 100)
                            smoke = 100;

                        SmokeValues.Add(smoke);
                        Alarm_Series_XAxes[0].Labels.Add(Convert.ToDateTime(sensorDataList[i].recv_date).ToString("HH:mm:ss"));
                        Alarm_Series_XAxes[0].MaxLimit = Alarm_Series_XAxes[0].Labels.Count;
                    }
                    SensorSmoke = smoke;
                    SensorCode = code;
                }
                else if (ChartType == 4)
                {
                    // Tags read from a separate tag log and label by insert_date, which is already
                    // a DateTime.
                    List<TagNormalLogDataObject> sensorDataList = await selectQuery_Postgre.GetTagChartLogDataAsync(10, 2, alarmJoinDataObject.mac);

                    AccelValues.Clear();
                    Alarm_Series_XAxes[0].Labels.Clear();

                    int accel = 0;
                    for (int i = 0; i < sensorDataList.Count; i++)
                    {
                        // Later bits override earlier ones, so the highest of the three set bits
                        // wins. Examples: 0x1 gives 1, 0x3 gives 2, 0x5 or 0x6 gives 4, and 0x8
                        // alone gives 0.
                        accel = 0;
                        if ((sensorDataList[i].accel & 0x1) != 0)
                            accel = 1;
                        if ((sensorDataList[i].accel & 0x2) != 0)
                            accel = 2;
                        if ((sensorDataList[i].accel & 0x4) != 0)
                            accel = 4;

                        AccelValues.Add(accel);
                        Alarm_Series_XAxes[0].Labels.Add(sensorDataList[i].insert_date.ToString("HH:mm:ss"));
                        Alarm_Series_XAxes[0].MaxLimit = Alarm_Series_XAxes[0].Labels.Count;
                    }
                    SensorAccel = accel;
                }
            }));
            // Flags are recomputed as soon as the load request returns; the tick recomputes them
            // again every two seconds.
            checkAroundEmergency();
        }

        /// <summary>
        /// Reads one current row per tick. A null result leaves the previous Sensor values, so the
        /// next point repeats the last reading instead of leaving a gap.
        /// </summary>
        private async Task GetEventLiveChartData()
        {
            if (ChartType == 0)
            {
                SOLDERASensorDataObject sensorData = await selectQuery_Postgre.GetSensorDataAsync(alarmJoinDataObject.floor_id, alarmJoinDataObject.mac);

                if (sensorData is not null)
                {
                    SensorFlame = Convert.ToDouble(sensorData.flame);
                    SensorSmoke = Convert.ToDouble(sensorData.smoke);
                    SensorTemp = Convert.ToDouble(sensorData.temper);
                    SensorCode = sensorData.code;
                }
            }
            else if (ChartType == 1 || ChartType == 2)
            {
                SOLDERASensorDataObject sensorData = await selectQuery_Postgre.GetSensorDataAsync(alarmJoinDataObject.floor_id, alarmJoinDataObject.mac);

                if (sensorData is not null)
                {
                    SensorTemp = Convert.ToDouble(sensorData.temper);
                    SensorCode = sensorData.code;
                }
            }
            else if (ChartType == 3)
            {
                SOLDERASensorDataObject sensorData = await selectQuery_Postgre.GetSensorDataAsync(alarmJoinDataObject.floor_id, alarmJoinDataObject.mac);

                if (sensorData is not null)
                {
                    SensorSmoke = Convert.ToDouble(sensorData.smoke);
                    SensorCode = sensorData.code;
                }
            }
            else if (ChartType == 4)
            {
                // Tags are looked up by mac alone, without floor_id; acceleration is decoded
                // exactly as in resetLiveChart.
                TagNormalLogDataObject sensorData = await selectQuery_Postgre.GetTagDataAsync(alarmJoinDataObject.mac);

                if (sensorData is not null)
                {
                    int accel = 0;
                    if ((sensorData.accel & 0x1) != 0)
                        accel = 1;
                    if ((sensorData.accel & 0x2) != 0)
                        accel = 2;
                    if ((sensorData.accel & 0x4) != 0)
                        accel = 4;

                    SensorAccel = accel;
                }
            }
        }
        #endregion

        #region 지도데이터

        /// <summary>
        /// Re-reads the floor's areas and updates the existing overlays in place, matched by view
        /// model ID. Areas missing from the result keep their old state, and new areas get no
        /// overlay. Of the sums, only the indoor total leaves the method.
        /// </summary>
        private async Task refreshMonitoring()
        {
            int nTotal = 0;
            int nIndoor = 0;
            int nOutDoor = 0;
            int nAlarm = 0;
            int nDrop = 0;

            List<TagAreaDataObject> tagAreaDataObjectList = await selectQuery_Postgre.GetTagAreaInfoDataListAsync(alarmJoinDataObject.floor_id, AreaLevel.Floor);

            for (int i = 0; i < content.Children.Count; i++)
            {
                if (content.Children[i] is TagAreaUserControl tagAreaUserControl)
                {
                    var dataContext = tagAreaUserControl.DataContext;

                    if (dataContext is TagAreaUserControlViewModel viewModel)
                    {
                        // tagAreaDataObject.id가 viewModel.ID와 일치하는 객체 찾기
                        var matchingItem = tagAreaDataObjectList.FindIndex(item => item.id.Equals(viewModel.ID));

                        // FindIndex gives -1 when no row has this ID; the overlay is then left
                        // unchanged.
                        if (matchingItem >= 0)
                        {
                            viewModel.POSITION = viewModel.getAreaPosition(tagAreaDataObjectList[matchingItem].tag_strct_layout);
                            viewModel.ALARM = tagAreaDataObjectList[matchingItem].alarm_num > 0;
                            viewModel.tagAreaData = tagAreaDataObjectList[matchingItem];

                        }
                    }
                }
                else if (content.Children[i] is TagAreaInfoUserControl tagAreaInfoUserControl)
                {
                    var dataContext = tagAreaInfoUserControl.DataContext;

                    if (dataContext is TagAreaInfoUserControlViewModel infoViewModel)
                    {
                        var matchingItem = tagAreaDataObjectList.FindIndex(item => item.id.Equals(infoViewModel.ID));

                        if (matchingItem >= 0)
                        {
                            infoViewModel.NAME = tagAreaDataObjectList[matchingItem].name;
                            infoViewModel.TOTAL = tagAreaDataObjectList[matchingItem].total_num;
                            infoViewModel.INDOOR = tagAreaDataObjectList[matchingItem].in_num;
                            infoViewModel.OUTDOOR = tagAreaDataObjectList[matchingItem].out_num;
                            infoViewModel.ALARM = tagAreaDataObjectList[matchingItem].alarm_num;
                            infoViewModel.DROP = tagAreaDataObjectList[matchingItem].drop_num;
                            infoViewModel.XPOS = tagAreaDataObjectList[matchingItem].tag_bubble_xpos;
                            infoViewModel.YPOS = tagAreaDataObjectList[matchingItem].tag_bubble_ypos;
                            infoViewModel.ALARM_YN = tagAreaDataObjectList[matchingItem].alarm_num > 0;
                            infoViewModel._tagAreaData = tagAreaDataObjectList[matchingItem];

                            // setPosition runs after XPOS and YPOS are replaced, so the bubble
                            // moves with the new data.
                            infoViewModel.setPosition();

                            nTotal += infoViewModel.TOTAL;
                            nIndoor += infoViewModel.INDOOR;
                            nOutDoor += infoViewModel.OUTDOOR;
                            nAlarm += infoViewModel.ALARM;
                            nDrop += infoViewModel.DROP;
                        }
                    }
                }
            }


            // This replaces, rather than adds to, the count that setNode accumulated at load.
            nAroundPeople = nIndoor;
        }


        /// <summary>
        /// Sizes the canvas to the work area less fixed margins, shrinks one side to the floor
        /// image's aspect ratio, derives scales against a 1547 by 989 reference and then fits the
        /// view.
        /// </summary>
        private void setMap()
        {
            double imgNormalWidth = 1547;
            double imgNormalHeight = 989;

            // Example: a 1920 by 1040 work area gives a 1547 by 997 canvas before aspect
            // correction.
            contentWidth = SystemParameters.WorkArea.Width - 373;
            contentHeight = SystemParameters.WorkArea.Height - 43;
            content.Width = contentWidth;
            content.Height = contentHeight;

            PageUserControlViewModel selectPageUserControlViewModel = new PageUserControlViewModel(_alarmConfirmWindow.zoomAndPanControl);

            //기준을 넓이로 둠.
            if (img is not null)
            {
                // For a landscape or square image, the width is kept and the height derived.
                // Example: a 3000 by 2000 image gives pageScaleX 1547/3000 ≈ 0.516, height 2000 ×
                // 0.516 ≈ 1031.3 and nodeScale ≈ 1031.3/989 ≈ 1.043. A portrait image keeps the
                // height and derives the width, and its nodeScale follows width.
                pageScaleX = content.Width / img.ImageSource.Width;
                pageScaleY = content.Height / img.ImageSource.Height;

                if (img.ImageSource.Height > img.ImageSource.Width)//세로로 긴 맵.
                {
                    content.Width = img.ImageSource.Width * pageScaleY;
                    contentWidth = content.Width;
                    nodeScale = contentWidth / imgNormalWidth;
                }
                else//가로로 긴 맵. 높이를 기준으로 채움.
                {
                    content.Height = img.ImageSource.Height * pageScaleX;
                    contentHeight = content.Height;
                    nodeScale = contentHeight / imgNormalHeight;
                }
            }

            // The area scales use both final canvas sides: in the example above, areaScaleX is 1
            // and areaScaleY about 1.043. With no image, the canvas keeps the work-area size and
            // nodeScale stays 0.
            areaScaleX = contentWidth / imgNormalWidth;
            areaScaleY = contentHeight / imgNormalHeight;


            _alarmConfirmWindow.zoomAndPanControl.DataContext = selectPageUserControlViewModel;
            // zoomScale is read after ScaleToFit, making the fitted scale the lower zoom bound and
            // twice it the upper.
            _alarmConfirmWindow.zoomAndPanControl.ScaleToFit(content, contentWidth, contentHeight);
            zoomScale = _alarmConfirmWindow.zoomAndPanControl.ContentScale;
            content.Background = img;
            // setNode is async void and not awaited, so setMap returns before the overlays appear.
            setNode();
        }

        private async void setNode()
        {
            // The icon size rate from the settings page multiplies each device marker's scale.
            double scaleRate = mainWindowViewModel.settingPageViewModel_UI.icon_size_rate;
            List<TagAreaDataObject> tagAreaDataObjectList = await selectQuery_Postgre.GetTagAreaInfoDataListAsync(alarmJoinDataObject.floor_id, AreaLevel.Floor);

            for (int i = 0; i < tagAreaDataObjectList.Count; i++)
            {
                TagAreaUserControl tagAreaUserControl = new TagAreaUserControl();
                // Each area gets a shape control and an info bubble; refreshMonitoring later finds
                // both by their view model ID.
                TagAreaUserControlViewModel tagAreaUserControlViewModel = new TagAreaUserControlViewModel(this, tagAreaUserControl, tagAreaDataObjectList[i], areaScaleX, areaScaleY);
                tagAreaUserControlViewModel.ALARM = tagAreaDataObjectList[i].alarm_num > 0 ? true : false;
                tagAreaUserControl.DataContext = tagAreaUserControlViewModel;
                content.Children.Add(tagAreaUserControl);


                TagAreaInfoUserControl tagAreaInfoUserControl = new TagAreaInfoUserControl();
                TagAreaInfoUserControlViewModel tagAreaInfoUserControlViewModel = new TagAreaInfoUserControlViewModel(this, tagAreaInfoUserControl, tagAreaDataObjectList[i]);
                tagAreaInfoUserControl.DataContext = tagAreaInfoUserControlViewModel;
                content.Children.Add(tagAreaInfoUserControl);

                // Seeds nAroundPeople with the indoor counts at load; the first refreshMonitoring
                // replaces this sum.
                nAroundPeople += tagAreaInfoUserControlViewModel.INDOOR;
            }

            // The alarmed device is placed from the alarm's own x_pos and y_pos rather than a
            // database lookup, and its status view is built from the alarm record.
            if (alarmJoinDataObject.device_type.StartsWith("ASN"))
            {
                Visible_Cause = Visibility.Visible;

                SOLDERASensorDataObject sensorData = new SOLDERASensorDataObject(alarmJoinDataObject.mac, "", "");

                sensorData.x_pos = alarmJoinDataObject.x_pos;
                sensorData.y_pos = alarmJoinDataObject.y_pos;

                ASNNodeUserControl asnNodeUserControl = new ASNNodeUserControl();
                asnNodeUserControlViewModel = new ASNNodeUserControlViewModel(this, asnNodeUserControl, sensorData, 50, 50, nodeScale, areaScaleX, areaScaleY);

                // Both axes of the marker's scale are multiplied by the same rate. Example: a rate
                // of 1.5 turns a scale of 0.8 into 1.2.
                asnNodeUserControlViewModel.sct.ScaleX *= scaleRate;
                asnNodeUserControlViewModel.sct.ScaleY *= scaleRate;

                asnNodeUserControl.DataContext = asnNodeUserControlViewModel;

                asnNodeUserControlViewModel.asnNodeUserControl_StatusUpdate_View(alarmJoinDataObject);

                content.Children.Add(asnNodeUserControl);
            }
            else if (alarmJoinDataObject.device_type.StartsWith("LSN"))
            {
                Visible_Cause = Visibility.Visible;

                SOLDERASensorDataObject sensorData = new SOLDERASensorDataObject(alarmJoinDataObject.mac, "", "");

                sensorData.x_pos = alarmJoinDataObject.x_pos;
                sensorData.y_pos = alarmJoinDataObject.y_pos;

                LSNNodeUserControl lsnNodeUserControl = new LSNNodeUserControl();
                lsnNodeUserControlViewModel = new LSNNodeUserControlViewModel(this, lsnNodeUserControl, sensorData, 50, 50, nodeScale, areaScaleX, areaScaleY);

                lsnNodeUserControlViewModel.sct.ScaleX *= scaleRate;
                lsnNodeUserControlViewModel.sct.ScaleY *= scaleRate;

                lsnNodeUserControl.DataContext = lsnNodeUserControlViewModel;

                lsnNodeUserControlViewModel.lsnNodeUserControl_StatusUpdate_View(alarmJoinDataObject);

                content.Children.Add(lsnNodeUserControl);
            }
            else if (alarmJoinDataObject.device_type.Contains("태그"))
            {
                Visible_Cause = Visibility.Hidden;
                // A gateway marker is shown only when area_id is above zero, positioned from the
                // alarm's x_pos and y_pos.
                if (alarmJoinDataObject.area_id > 0)
                {
                    TagGatewayUserControl tagGatewayUserControl = new TagGatewayUserControl();
                    TagGatewayUserControlViewModel tagGatewayUserControlViewModel = new TagGatewayUserControlViewModel(tagGatewayUserControl, alarmJoinDataObject.gateway_name, alarmJoinDataObject.gateway_type, alarmJoinDataObject.x_pos, alarmJoinDataObject.y_pos,
                                                                                                               contentWidth, contentHeight, areaScaleX, areaScaleY, nodeScale);
                    tagGatewayUserControl.DataContext = tagGatewayUserControlViewModel;

                    content.Children.Add(tagGatewayUserControl);
                }

            }
            
            // Adds the floor's other alarmed sensors once the alarmed device's own marker is in
            // place.
            refreshAlarmSensor();

        }


        #endregion

        #region 추가알람센서 추가
        /// <summary>
        /// Reconciles the map's extra sensor markers with the database list by mac. Example:
        /// database {A, B} and screen {B, C} adds A and removes C, while B is untouched. Markers
        /// are only added or removed, never updated.
        /// </summary>
        private async void refreshAlarmSensor()
        {
            //해당 층 알람 센서 가져오기(본인 제외)
            List<SOLDERASensorDataObject> alarmSensorDataList = await selectQuery_Postgre.GetAlarmSensorDataNotMeAsync(alarmJoinDataObject.floor_id, alarmJoinDataObject.mac);

            //화면에 있는 센서 맥 리스트 생성(본인 제외)
            List<uint> screenSensorMacList = new List<uint>();
            for (int i = 0; i < content.Children.Count; i++)
            {
                if (content.Children[i] is ASNNodeUserControl asnUserControl)
                {
                    var dataContext = asnUserControl.DataContext;

                    if (dataContext is ASNNodeUserControlViewModel viewModel)
                    {
                        // The alarm's own marker is never listed, so it can never be removed by
                        // this method.
                        if (viewModel.sensorData.mac != alarmJoinDataObject.mac)
                            screenSensorMacList.Add(viewModel.sensorData.mac);
                    }
                }
                else if (content.Children[i] is LSNNodeUserControl lsnUserControl)
                {
                    var dataContext = lsnUserControl.DataContext;

                    if (dataContext is LSNNodeUserControlViewModel viewModel)
                    {
                        if (viewModel.sensorData.mac != alarmJoinDataObject.mac)
                            screenSensorMacList.Add(viewModel.sensorData.mac);
                    }
                }
            }

            //화면에 새로 추가할 센서
            List<SOLDERASensorDataObject> notscreenSensorData = alarmSensorDataList
                                    .Where(x => !screenSensorMacList.Contains(x.mac))
                                    .ToList();

            //알람이 해제되어 화면에서 제거할 센서
            List<SOLDERASensorDataObject> notscreenSensorMacList = screenSensorMacList.Where(mac => alarmSensorDataList.All(x => x.mac != mac))
                                                                     .Select(mac => new SOLDERASensorDataObject { mac = mac }) // 맥을 SOLDERASensorDataObject로 변환
                                                                     .ToList();



            double scaleRate = mainWindowViewModel.settingPageViewModel_UI.icon_size_rate;

            //리스트에서 추가될수 있는것
            //새로들어온거
            foreach (var sensorData in notscreenSensorData)
            {
                // ASN-400M gets an ASN marker and counts toward nAlarm_4in1. Any other type,
                // including an empty one, gets an LSN marker and counts toward nAlarm_hybrid.
                // These counters feed the two CHECK_EMER_AROUND flags.
                if (sensorData.type == "ASN-400M")
                {
                    ASNNodeUserControl asnNodeUserControl = new ASNNodeUserControl();
                    asnNodeUserControlViewModel = new ASNNodeUserControlViewModel(this, asnNodeUserControl, sensorData, 50, 50, nodeScale, areaScaleX, areaScaleY);

                    asnNodeUserControlViewModel.sct.ScaleX *= scaleRate;
                    asnNodeUserControlViewModel.sct.ScaleY *= scaleRate;

                    asnNodeUserControl.DataContext = asnNodeUserControlViewModel;

                    asnNodeUserControlViewModel.asnNodeUserControl_StatusUpdate();

                    content.Children.Add(asnNodeUserControl);
                    nAlarm_4in1 += 1;
                }
                else
                {
                    LSNNodeUserControl lsnNodeUserControl = new LSNNodeUserControl();
                    lsnNodeUserControlViewModel = new LSNNodeUserControlViewModel(this, lsnNodeUserControl, sensorData, 50, 50, nodeScale, areaScaleX, areaScaleY);

                    lsnNodeUserControlViewModel.sct.ScaleX *= scaleRate;
                    lsnNodeUserControlViewModel.sct.ScaleY *= scaleRate;

                    lsnNodeUserControl.DataContext = lsnNodeUserControlViewModel;

                    lsnNodeUserControlViewModel.lsnNodeUserControl_StatusUpdate();

                    content.Children.Add(lsnNodeUserControl);
                    nAlarm_hybrid += 1;
                }
            }

            foreach (var sensorData in notscreenSensorMacList)
            {
                // The loop runs backwards so RemoveAt does not shift children not yet visited.
                // Every child with a matching mac is removed and decrements its counter.
                for (int i = content.Children.Count - 1; i >= 0; i--)
                {
                    if (content.Children[i] is ASNNodeUserControl asnUserControl)
                    {
                        var dataContext = asnUserControl.DataContext;

                        if (dataContext is ASNNodeUserControlViewModel viewModel)
                        {
                            if (viewModel.sensorData.mac == sensorData.mac)
                            {
                                content.Children.RemoveAt(i);
                                nAlarm_4in1 -= 1;
                            }
                        }
                    }
                    else if (content.Children[i] is LSNNodeUserControl lsnUserControl)
                    {
                        var dataContext = lsnUserControl.DataContext;

                        if (dataContext is LSNNodeUserControlViewModel viewModel)
                        {
                            if (viewModel.sensorData.mac == sensorData.mac)
                            {
                                content.Children.RemoveAt(i);
                                nAlarm_hybrid -= 1;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region 커맨드
        /// <summary>
        /// Mapping: ASN-400M → 0, LSN-404L → 1, LSN-405L → 2, LSN-406L → 3, the two tag types → 4.
        /// An unmatched type leaves TITLE empty and ChartType 0, the three-line layout. A tag type
        /// with a code outside 1 to 4 gets ChartType 4 and no title.
        /// </summary>
        private void getTitleAndChartType(string type, int code, int lsn_model)
        {
            //화재 지도 및 화재 진압 차트
            if (type == "ASN-400M")
            {
                TITLE = "화재 알람 확인(Oblalix 4-in-1)";
                ChartType = 0;
            }
            else if (type == "LSN-404L")
            {
                TITLE = "화재 알람 확인(Oblalix Hybrid)";
                ChartType = 1;
            }
            else if (type == "LSN-405L")
            {
                TITLE = "화재 알람 확인(Oblalix Hybrid)";
                ChartType = 2;
            }
            else if (type == "LSN-406L")
            {
                TITLE = "화재 알람 확인(Oblalix Hybrid)";
                ChartType = 3;
            }
            //태그 지도 및 차트
            else if (type == "신분증 태그" || type == "헬멧형 태그")
            {
                if (code == 1)
                {
                    TITLE = "작업자 태그 응급 알람 확인(작업자 안전)";
                }
                else if (code == 2)
                {
                    TITLE = "낙상사고 알람 확인(작업자 안전)";
                }
                else if (code == 3)
                {
                    TITLE = "비인가구역 진입 알람 확인(작업자 안전)";
                }
                else if (code == 4)
                {
                    TITLE = "Person Down 알람 확인(작업자 안전)";
                }

                ChartType = 4;
            }

        }

        /// <summary>
        /// Refits only when the sender is a PageUserControl; for any other sender, the handler does
        /// nothing.
        /// </summary>
        private void ZoomAndPanControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is PageUserControl pageUserControl)
            {
                pageUserControl.ScaleToFit();
            }
        }

        private async void Confirm()
        {
            string text_message = new TextRange(mainWindowViewModel.alarmConfirmWindow.richTextBox.Document.ContentStart, mainWindowViewModel.alarmConfirmWindow.richTextBox.Document.ContentEnd).Text;

            // The memo is the plain text of the whole rich text box. Trimming means a memo of only
            // spaces or line breaks is rejected before any dialog or write.
            if (text_message.Trim().Equals(""))
            {
                new MessageBoxWindow("실패", "메모(확인내용)을 입력하세요.", "").ShowDialog();
                return;
            }

            var result_message_window = new MessageBoxYesNoWindow("", alarmJoinDataObject.device_name + "(" + alarmJoinDataObject.mac + ") ", "응급 알람을 확인하시겠습니까?").ShowDialog();

            if (result_message_window == false)
            {
                return;
            }

            // The rest runs only while the main view model still holds a window reference; once
            // that is null, nothing is written or closed.
            if (mainWindowViewModel.alarmConfirmWindow is not null)
            {
                //화재 화면일 때
                if (alarmJoinDataObject.device_type.StartsWith("ASN") || alarmJoinDataObject.device_type.StartsWith("LSN"))
                {
                    // For ASN and LSN alarms, the sensor row is updated by mac first. Then the
                    // alarm row gets the user number, SelectedIndex and memo, and the alarm object
                    // is removed from both event collections if present.
                    await updateQuery_Postgre.SetSensorDataAsyncRet(alarmJoinDataObject.mac);
                    await updateQuery_Postgre.SetAlarmData(alarmJoinDataObject.id, mainWindowViewModel.user.no, SelectedIndex, text_message);

                    if (mainWindowViewModel.eventPageViewModel.Events_ALL.Contains(alarmJoinDataObject))
                    {
                        mainWindowViewModel.eventPageViewModel.Events_ALL.Remove(alarmJoinDataObject);
                    }

                    if (mainWindowViewModel.eventPageViewModel.Events_Fire.Contains(alarmJoinDataObject))
                    {
                        mainWindowViewModel.eventPageViewModel.Events_Fire.Remove(alarmJoinDataObject);
                    }

                    // Device status and the event list are reloaded after the writes, so the main
                    // window reflects the confirmation.
                    await mainWindowViewModel.GetDeviceStatusData();
                    await mainWindowViewModel.eventPageViewModel.ListViewUpdate();

                    //화재관리
                    MonitoringPageViewModel_Total monitoringPageViewModel = mainWindowViewModel.FramePage.DataContext as MonitoringPageViewModel_Total;

                    // The alert animation is stopped on whichever monitoring page is reachable:
                    // the frame's own page, or the one embedded in the home page. buf_Nodes is
                    // keyed by mac, and the node's DataContext is tried as ASN first, then LSN.
                    if (monitoringPageViewModel is not null)
                    {
                        if (monitoringPageViewModel.buf_Nodes.ContainsKey(alarmJoinDataObject.mac))
                        {
                            var asnViewModel = monitoringPageViewModel.buf_Nodes[alarmJoinDataObject.mac].DataContext as ASNNodeUserControlViewModel;
                            if (asnViewModel is not null)
                            {
                                asnViewModel.StopScaleAlertAnimation();
                            }
                            else
                            {
                                var lsnViewModel = monitoringPageViewModel.buf_Nodes[alarmJoinDataObject.mac].DataContext as LSNNodeUserControlViewModel;
                                if (lsnViewModel is not null)
                                {
                                    lsnViewModel.StopScaleAlertAnimation();
                                }
                            }
                        }

                        await monitoringPageViewModel.FastPageNodeUpdate();
                    }
                    else
                    {
                        HomePageViewModel_Total homePageViewModel_Total = mainWindowViewModel.FramePage.DataContext as HomePageViewModel_Total;
                        if (homePageViewModel_Total is not null)
                        {
                            MonitoringPageViewModel_Total monitoringPageViewModel_Total = homePageViewModel_Total.monitoringPageViewModel_Total;
                            if (monitoringPageViewModel_Total is not null)
                            {
                                if (monitoringPageViewModel_Total.buf_Nodes.ContainsKey(alarmJoinDataObject.mac))
                                {
                                    var asnViewModel = monitoringPageViewModel_Total.buf_Nodes[alarmJoinDataObject.mac].DataContext as ASNNodeUserControlViewModel;
                                    if (asnViewModel is not null)
                                    {
                                        asnViewModel.StopScaleAlertAnimation();
                                    }
                                    else
                                    {
                                        var lsnViewModel = monitoringPageViewModel_Total.buf_Nodes[alarmJoinDataObject.mac].DataContext as LSNNodeUserControlViewModel;
                                        if (lsnViewModel is not null)
                                        {
                                            lsnViewModel.StopScaleAlertAnimation();
                                        }
                                    }
                                }

                                await monitoringPageViewModel_Total.FastPageNodeUpdate();
                            }
                        }
                    }



                    // Layout: bytes 0 to 3 are fixed, 4 to 7 are the mac with the most significant
                    // byte first, 8 to 11 are the alarm id the same way, and byte 12 is a check
                    // byte. Example: mac 0x12345678 fills bytes 4 to 7 with 12 34 56 78.
                    byte[] buffer = new byte[13] { 0xA7, 0xCA, 0xA1, 0x09,
                                                (byte)((alarmJoinDataObject.mac >> 24) & 0xFF),
                                                (byte)((alarmJoinDataObject.mac >> 16) & 0xFF),
                                                (byte)((alarmJoinDataObject.mac >> 8) & 0xFF),
                                                (byte)((alarmJoinDataObject.mac >> 0) & 0xFF),
                                                (byte)((alarmJoinDataObject.id >> 24) & 0xFF),
                                                (byte)((alarmJoinDataObject.id >> 16) & 0xFF),
                                                (byte)((alarmJoinDataObject.id >> 8) & 0xFF),
                                                (byte)((alarmJoinDataObject.id >> 0) & 0xFF),
                                                0x00};
                    // The check byte covers the first 12 bytes only, so it is written after every
                    // other byte is set.
                    buffer[buffer.Length - 1] = mainWindowViewModel.TcpAsyncClient.CalcFCS(buffer, buffer.Length - 1);
                    mainWindowViewModel.TcpAsyncClient.SendFromClient(buffer, buffer.Length);

                }
                else if (alarmJoinDataObject.device_type.Contains("태그")) //태그 화면일 때
                {
                    // Tag alarms store the user id rather than the user number, skip the
                    // event-collection removal and send no packet.
                    await updateQuery_Postgre.SetTagAlarmData(alarmJoinDataObject.id, alarmJoinDataObject.mac, mainWindowViewModel.user.id, text_message);
                    await mainWindowViewModel.GetDeviceStatusData();
                    await mainWindowViewModel.eventPageViewModel.ListViewUpdate();
                }
                
                // The timer and decoder are stopped before the window closes, so no tick or frame
                // touches a closed window.
                StopTimer();
                StopDecode();
                // Closing is detached before Close so AlarmConfirmWindow_Closing does not repeat
                // this cleanup. Nulling the main view model's reference marks the window as gone.
                mainWindowViewModel.alarmConfirmWindow.Closing -= AlarmConfirmWindow_Closing;
                mainWindowViewModel.alarmConfirmWindow.zoomAndPanControl.SizeChanged -= ZoomAndPanControl_SizeChanged;
                mainWindowViewModel.alarmConfirmWindow.Close();
                mainWindowViewModel.alarmConfirmWindow = null;
            }

            
        }

        /// <summary>
        /// Same teardown as Confirm, without any database write or packet.
        /// </summary>
        private void Cancel()
        {
            if (mainWindowViewModel.alarmConfirmWindow is not null)
            {
                StopTimer();
                StopDecode();
                mainWindowViewModel.alarmConfirmWindow.Closing -= AlarmConfirmWindow_Closing;
                mainWindowViewModel.alarmConfirmWindow.zoomAndPanControl.SizeChanged -= ZoomAndPanControl_SizeChanged;
                mainWindowViewModel.alarmConfirmWindow.Close();
                mainWindowViewModel.alarmConfirmWindow = null;
            }
        }



        /// <summary>
        /// Handles a close that does not come from the commands, for example the window's own close
        /// button. Close is not called again because the window is already closing, and clearing
        /// the reference keeps the cleanup to one run.
        /// </summary>
        private void AlarmConfirmWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mainWindowViewModel.alarmConfirmWindow is not null)
            {
                StopTimer();
                StopDecode();
                mainWindowViewModel.alarmConfirmWindow.Closing -= AlarmConfirmWindow_Closing;
                mainWindowViewModel.alarmConfirmWindow.zoomAndPanControl.SizeChanged -= ZoomAndPanControl_SizeChanged;
                mainWindowViewModel.alarmConfirmWindow = null;
            }
        }

        private void CmdFullScreenClick()
        {
            // Only one full-screen camera window may be open at a time; a second click while it is
            // open shows an error instead.
            if (cctvFullScreenWindow == null || !cctvFullScreenWindow.IsLoaded)
            {
                cctvFullScreenWindow = new BraveTor.Views.Windows.CCTVFullScreenWindow();

                CCTVFullScreenWindowViewModel cctvFullScreenWindowViewModel = new CCTVFullScreenWindowViewModel(cctvFullScreenWindow, url);
                cctvFullScreenWindow.DataContext = cctvFullScreenWindowViewModel;

                cctvFullScreenWindow.Topmost = true;
                // Resetting the field on Closed lets the next click open a fresh window.
                cctvFullScreenWindow.Closed += (s, e) => cctvFullScreenWindow = null;

                cctvFullScreenWindow.Show();
            }
            else
            {
                new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "").ShowDialog();
            }
        }

        private bool isDragging = false;
        private Point clickPosition;

        private void btDragCCTV_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps move and release events coming to the handle while the pointer is
            // outside it. Positions are measured in canvasCCTV coordinates.
            isDragging = true;
            clickPosition = e.GetPosition(_alarmConfirmWindow.canvasCCTV); // Canvas 기준 클릭 위치 저장
            ((UIElement)sender).CaptureMouse();
        }

        private void btDragCCTV_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isDragging)
                return;

            _alarmConfirmWindow.btDragCCTV.Cursor = Cursors.Hand;

            Point currentPosition = e.GetPosition(_alarmConfirmWindow.canvasCCTV); // Canvas 기준 현재 위치
            double dx = currentPosition.X - clickPosition.X;
            double dy = currentPosition.Y - clickPosition.Y;

            double currentLeft = Canvas.GetLeft(_alarmConfirmWindow.bdCCTV);
            double currentTop = Canvas.GetTop(_alarmConfirmWindow.bdCCTV);

            double newLeft = currentLeft + dx;
            double newTop = currentTop + dy;

            // 캔버스 경계를 넘지 않도록 제한
            double maxLeft = _alarmConfirmWindow.canvasCCTV.ActualWidth - _alarmConfirmWindow.bdCCTV.ActualWidth;
            double maxTop = _alarmConfirmWindow.canvasCCTV.ActualHeight - _alarmConfirmWindow.bdCCTV.ActualHeight;

            newLeft = Math.Max(0, Math.Min(maxLeft, newLeft));
            newTop = Math.Max(0, Math.Min(maxTop, newTop));

            Canvas.SetLeft(_alarmConfirmWindow.bdCCTV, newLeft);
            Canvas.SetTop(_alarmConfirmWindow.bdCCTV, newTop);

            clickPosition = currentPosition; // 다음 이동 계산을 위해 업데이트
        }

        private void btDragCCTV_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture ends the drag even when the button comes up outside the handle.
            isDragging = false;
            ((UIElement)sender).ReleaseMouseCapture();
        }
        #endregion 

        #region CCTV
        /// <summary>
        /// Builds the stream URL from the alarm's mapped camera fields and starts decoding. The
        /// method is async void, so the Loaded handler continues at once.
        /// </summary>
        public async void getCameraView()
        {
            url = FFmpeg.FFmpegBinariesHelper.getCameraUrl(alarmJoinDataObject.mapping_cctv_account, alarmJoinDataObject.mapping_cctv_password, alarmJoinDataObject.mapping_cctv_ip, alarmJoinDataObject.mapping_cctv_port, alarmJoinDataObject.mapping_cctv_channel, alarmJoinDataObject.mapping_cctv_company);
            await StartDecodeAsync();
        }

        private async Task StartDecodeAsync()
        {
            // Any previous loop is cancelled first, so only one decode task writes to the bitmap.
            StopDecode(); // 기존 작업 정리


            cts = new CancellationTokenSource();
            decodeTask = Task.Run(() =>
            {
                // The task copies url when it starts, so later changes to the field do not reach a
                // running loop.
                string url = this.url;
                DecodeLoop(url, cts.Token);
            });

            // Awaiting a completed task is a no-op; the method returns as soon as the decode task
            // is queued.
            await Task.CompletedTask; // GUI에서는 바로 넘길 수 있음
        }

        private void StopDecode()
        {
            try
            {
                // Waits at most one second for the loop to notice cancellation. Exceptions from
                // Wait, such as a faulted task, are swallowed, and the finally block still clears
                // the fields and the image.
                cts?.Cancel();
                decodeTask?.Wait(1000);
            }
            catch { }
            finally
            {
                decodeTask = null;
                cts?.Dispose();
                cts = null;

                // 초기화
                CAMERAIMAGE = null;
            }
        }

        private unsafe void DecodeLoop(string currentUrl, CancellationToken token)
        {
            // An empty or blank URL ends the loop at once and leaves the image as it is.
            if (string.IsNullOrWhiteSpace(currentUrl))
                return;

            try
            {
                // The decoder and converter are disposed when the method leaves, whether through
                // cancellation or an error.
                using var decoder = new VideoStreamDecoder(currentUrl);

                var frameSize = decoder.FrameSize;
                // The bitmap is sized from the stream's frame size before the first frame; Invoke
                // blocks this thread until the bitmap exists.
                Application.Current.Dispatcher.Invoke(() => InitWriteableBitmap((int)frameSize.Width, (int)frameSize.Height));

                // Frames are converted to BGR24 at the same size, matching the Bgr24
                // WriteableBitmap. GDI+'s Format24bppRgb also stores bytes as blue, green, red, so
                // no channel swap happens on the way.
                using var converter = new VideoFrameConverter(frameSize, decoder.PixelFormat, frameSize, AVPixelFormat.AV_PIX_FMT_BGR24);

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // When no frame is ready, the loop sleeps 1 ms and polls again rather than
                        // spinning.
                        if (!decoder.TryDecodeNextFrame(out var frame))
                        {
                            Thread.Sleep(1); // CPU 폭주 방지
                            continue;
                        }

                        var convertedFrame = converter.Convert(frame);

                        // The Bitmap wraps the converted frame's first plane with that plane's
                        // stride. It is disposed at the end of the iteration, after
                        // BitmapToImageSource's synchronous Invoke has copied the pixels.
                        using var bitmap = new Bitmap(convertedFrame.width, convertedFrame.height, convertedFrame.linesize[0], System.Drawing.Imaging.PixelFormat.Format24bppRgb, (nint)convertedFrame.data[0]);
                        BitmapToImageSource(bitmap);
                    }
                    catch
                    {
                        // A failed frame is skipped after 10 ms. The loop ends only on
                        // cancellation or on an exception outside this inner try.
                        Thread.Sleep(10);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Errors after cancellation are ignored. Otherwise the failure is logged and the
                // image cleared on the UI thread, and the loop is not restarted.
                if (token.IsCancellationRequested) return;

                UpdateLogger.AppError($"AlarmConfirm CCTV DecodeLoop 실패: {ex.Message}");

                try
                {
                    // UI 지우기
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CAMERAIMAGE = null;
                    });
                }
                catch { }
            }
        }

        private void InitWriteableBitmap(int width, int height)
        {
            // Reached from inside a Dispatcher.Invoke, so this nested Invoke runs directly on the
            // UI thread. 96 DPI makes one bitmap pixel equal one device-independent unit.
            dispatcher.Invoke(() =>
            {
                _writeableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr24, null);
                CAMERAIMAGE = _writeableBitmap;
            });
        }

        private void BitmapToImageSource(Bitmap bitmap)
        {
            dispatcher.Invoke(() =>
            {
                // Copies one frame into the WriteableBitmap. The byte count is stride times
                // height: for 1920 by 1080 at 3 bytes per pixel, the stride is at least 5760,
                // giving 5760 × 1080 = 6,220,800 bytes. Passing the source stride lets padded rows
                // copy correctly.
                Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                Int32Rect int32Rect = new Int32Rect(0, 0, bitmap.Width, bitmap.Height);
                var bitmapData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                _writeableBitmap.Lock();
                _writeableBitmap.WritePixels(int32Rect, bitmapData.Scan0, bitmapData.Stride * bitmap.Height, bitmapData.Stride);
                _writeableBitmap.Unlock();
                bitmap.UnlockBits(bitmapData);
            });
        }
        #endregion

        /// <summary>
        /// Loaded once per process from Resources/Fonts under the application directory, and shared
        /// by every instance for the axis labels.
        /// </summary>
        private static readonly SKTypeface _pretendard =
            SKTypeface.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Fonts", "Pretendard-SemiBold.ttf"));

        /// <summary>
        /// Confirm is async void, so this returns at Confirm's first await, and any exception
        /// thrown later is not returned to the command.
        /// </summary>
        private void OnConfirmCommand()
        {
            Confirm();
        }

        private void OnCancelCommand()
        {
            Cancel();
        }
    }

}
