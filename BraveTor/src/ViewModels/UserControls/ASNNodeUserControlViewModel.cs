/*
 * Drives one sensor node drawn on a floor map. It exposes bindable colors, opacities and
 * alarm-icon visibilities, and attaches a scale/skew/rotate/translate TransformGroup to the node
 * control to size and place it. A status bit code, the sensor's status field or an alarm record
 * picks a color scheme and starts or stops a looping pulse on the scale transform. Moving a node
 * expects SelectSingleNodeMove(Point) first to record the origin, then
 * SelectSingleNodeMove(Vector) for each step, then SelectReleaseCaptureMouse, which converts the
 * translation back to stored coordinates and saves them. Selection, multi-node moves and the event
 * window work only when a monitoring page view model was passed in.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.UserControls;
using BraveTor.Views.Windows;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BraveTor.ViewModels.UserControls
{
    /// <summary>
    /// Bindable state for one node; change notifications come from the NotifyPropertyChanged base,
    /// and Dispose detaches the animation and references.
    /// </summary>
    internal class ASNNodeUserControlViewModel : NotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Makes Dispose run its cleanup only once.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Raises change notification on every set, even when the value is unchanged, unlike the
        /// opacity and visibility properties further down.
        /// </summary>
        public Visibility VISIBILITY_ICON
        {
            get { return _VISIBILITY_ICON; }
            set { _VISIBILITY_ICON = value; OnPropertyChanged("VISIBILITY_ICON"); }
        } private Visibility _VISIBILITY_ICON;

        /// <summary>
        /// The initializer reads GrayColor from the application resources, so a running Application
        /// holding that key must exist when the view model is built; the gray starting look matches
        /// the one DropUpdateUI sets.
        /// </summary>
        public Color ASN_MEDIUM_COLOR
        {
            get { return _ASN_MEDIUM_COLOR; }
            set { _ASN_MEDIUM_COLOR = value; OnPropertyChanged("ASN_MEDIUM_COLOR"); }
        } private Color _ASN_MEDIUM_COLOR = (Color)Application.Current.Resources["GrayColor"];

        public Brush ASN_DARK_BRUSH
        {
            get { return _ASN_DARK_BRUSH; }
            set { _ASN_DARK_BRUSH = value; OnPropertyChanged("ASN_DARK_BRUSH"); }
        } private Brush _ASN_DARK_BRUSH = (Brush)Application.Current.Resources["DimGrayBrush"];

        public Brush ASN_OUTLINE_BRUSH
        {
            get { return _ASN_OUTLINE_BRUSH; }
            set { _ASN_OUTLINE_BRUSH = value; OnPropertyChanged("ASN_OUTLINE_BRUSH"); }
        } private Brush _ASN_OUTLINE_BRUSH = (Brush)Application.Current.Resources["DimGrayBrush"];

        /// <summary>
        /// Opacities are held as strings ("0" hidden, "1" shown) for binding; the setter skips
        /// notification when the new string equals the old one.
        /// </summary>
        public string ScheduleOpacity
        {
            get { return _ScheduleOpacity; }
            set
            {
                if (_ScheduleOpacity == value) return;
                _ScheduleOpacity = value;
                OnPropertyChanged(nameof(ScheduleOpacity));
            }
        } private string _ScheduleOpacity = "0";

        /// <summary>
        /// Set to "1" only by DropUpdateUI and back to "0" by the normal and error updates.
        /// </summary>
        public string DropOpacity
        {
            get { return _DropOpacity; }
            set
            {
                if (_DropOpacity == value) return;
                _DropOpacity = value;
                OnPropertyChanged(nameof(DropOpacity));
            }
        } private string _DropOpacity = "0";

        public string RawBatteryOpacity
        {
            get { return _RawBatteryOpacity; }
            set
            {
                if (_RawBatteryOpacity == value) return;
                _RawBatteryOpacity = value;
                OnPropertyChanged(nameof(RawBatteryOpacity));
            }
        } private string _RawBatteryOpacity = "0";

        public string MaintenanceOpacity
        {
            get { return _MaintenanceOpacity; }
            set
            {
                if (_MaintenanceOpacity == value) return;
                _MaintenanceOpacity = value;
                OnPropertyChanged(nameof(MaintenanceOpacity));
            }
        } private string _MaintenanceOpacity = "0";

        /// <summary>
        /// The four alarm icons start collapsed and are switched by the bit-code update, by the
        /// alarm-record update, or collapsed together by NormalUpdateUI and
        /// StopScaleAlertAnimation.
        /// </summary>
        public Visibility SmokeAlarmVisibility
        {
            get { return _SmokeAlarmVisibility; }
            set
            {
                if (_SmokeAlarmVisibility == value) return;
                _SmokeAlarmVisibility = value;
                OnPropertyChanged(nameof(SmokeAlarmVisibility));
            }
        } private Visibility _SmokeAlarmVisibility = Visibility.Collapsed;

        public Visibility FlameAlarmVisibility
        {
            get { return _FlameAlarmVisibility; }
            set
            {
                if (_FlameAlarmVisibility == value) return;
                _FlameAlarmVisibility = value;
                OnPropertyChanged(nameof(FlameAlarmVisibility));
            }
        } private Visibility _FlameAlarmVisibility = Visibility.Collapsed;

        public Visibility TemperAlarmVisibility
        {
            get { return _TemperAlarmVisibility; }
            set
            {
                if (_TemperAlarmVisibility == value) return;
                _TemperAlarmVisibility = value;
                OnPropertyChanged(nameof(TemperAlarmVisibility));
            }
        } private Visibility _TemperAlarmVisibility = Visibility.Collapsed;

        public Visibility DiffTemperAlarmVisibility
        {
            get { return _DiffTemperAlarmVisibility; }
            set
            {
                if (_DiffTemperAlarmVisibility == value) return;
                _DiffTemperAlarmVisibility = value;
                OnPropertyChanged(nameof(DiffTemperAlarmVisibility));
            }
        } private Visibility _DiffTemperAlarmVisibility = Visibility.Collapsed;

        public string NodeText
        {
            get { return _NodeText; }
            set
            {
                if (_NodeText == value) return;
                _NodeText = value;
                OnPropertyChanged(nameof(NodeText));
            }
        } private string _NodeText = "";

        // Sensor 좌표를 저장할 때 사용
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();

        /// <summary>
        /// Source of x_pos, y_pos, status and mac; drag methods write the node's new position back
        /// into it. The setter compares references, so assigning the same object raises no
        /// notification.
        /// </summary>
        public SOLDERASensorDataObject sensorData
        {
            get { return _sensorData; }
            set
            {
                if (_sensorData == value) return;
                _sensorData = value;
                OnPropertyChanged(nameof(sensorData));
            }
        } private SOLDERASensorDataObject _sensorData;

        /// <summary>
        /// Resting scale, equal to R after placement; the pulse animates around it and
        /// StopScaleAlertAnimation restores it.
        /// </summary>
        public double OriginalScale
        {
            get => originalScale;
            set => originalScale = value;
        } private double originalScale = 1;

        private ASNNodeUserControl asnNodeUserControl = null;
        private MonitoringPageViewModel_Total monitoringPageViewModel_Total = null;
        /// <summary>
        /// origin holds the translation at the start of a drag; the Vector overload offsets from
        /// it, so it must be set before any move step.
        /// </summary>
        internal Point origin, start;
        internal ScaleTransform sct;
        internal SkewTransform skt;
        internal RotateTransform rt;
        internal TranslateTransform tt;
        private TransformGroup group;
        /// <summary>
        /// Unscaled node size; the control's width and height are these times R.
        /// </summary>
        private double W;
        private double H;
        /// <summary>
        /// R is the display scale, X and Y the stored sensor coordinates, and ARX and ARY the
        /// factors that turn stored coordinates into translation pixels. For example, x_pos 100
        /// with ARX 2.5 gives tt.X 250, and 250 / 2.5 gives back 100.
        /// </summary>
        internal double R;
        internal double X;
        internal double Y;
        internal double ARX;
        internal double ARY;
        /// <summary>
        /// isSelected makes every color update keep the yellow outline; isErrored is true while the
        /// pulse runs, and the normal and drop updates stop the animation only when it is set.
        /// </summary>
        internal bool isSelected = false;
        internal bool isErrored = false;

        #region ViewModel 구분에 따라 다른 생성자 호출
        /// <summary>
        /// Only this constructor keeps the monitoring page view model, which enables selection
        /// buffers, multi-node moves and the event window.
        /// </summary>
        internal ASNNodeUserControlViewModel(MonitoringPageViewModel_Total _monitoringPageViewModel_Total, ASNNodeUserControl _asnNodeUserControl, SOLDERASensorDataObject _sensorData, double w, double h, double r, double arx, double ary)
        {
            InitNodePlacement(_asnNodeUserControl, _sensorData, w, h, r, arx, ary);
            this.monitoringPageViewModel_Total = _monitoringPageViewModel_Total;
        }
        /// <summary>
        /// The owner argument is not stored, so every branch that needs the monitoring page view
        /// model is skipped for nodes built here.
        /// </summary>
        internal ASNNodeUserControlViewModel(SettingPageViewModel_UI _settingPageViewMidel_UI, ASNNodeUserControl _asnNodeUserControl, SOLDERASensorDataObject _sensorData, double w, double h, double r, double arx, double ary)
        {
            InitNodePlacement(_asnNodeUserControl, _sensorData, w, h, r, arx, ary);
        }
        internal ASNNodeUserControlViewModel(AlarmConfirmWindowViewModel _alarmConfirmWindowViewModel, ASNNodeUserControl _asnNodeUserControl, SOLDERASensorDataObject _sensorData, double w, double h, double r, double arx, double ary)
        {
            InitNodePlacement(_asnNodeUserControl, _sensorData, w, h, r, arx, ary);
        }
        /// <summary>
        /// The children are added as scale, skew, rotate, then translate, so the translation is
        /// applied last and is not itself scaled. A render origin of (0,0) makes scaling grow from
        /// the top-left corner, matching the top-left placement by tt. The parameter is read for
        /// x_pos and y_pos before it is stored, so it must not be null. Example: W 40 and R 0.5
        /// give Width 20 plus a 0.5 scale.
        /// </summary>
        private void InitNodePlacement(ASNNodeUserControl _asnNodeUserControl, SOLDERASensorDataObject _sensorData, double w, double h, double r, double arx, double ary)
        {
            #region 노드 Scale, Move 초기화

            group = new TransformGroup();
            sct = new ScaleTransform();
            group.Children.Add(sct);
            skt = new SkewTransform();
            group.Children.Add(skt);
            rt = new RotateTransform();
            group.Children.Add(rt);
            tt = new TranslateTransform();
            group.Children.Add(tt);

            // Attaching the group lets later changes to sct and tt show on the control at once
            // without reassigning the transform.
            _asnNodeUserControl.RenderTransform = group;
            _asnNodeUserControl.RenderTransformOrigin = new Point(0, 0);

            this.R = r;
            this.ARX = arx;
            this.ARY = ary;
            this.W = w;
            this.H = h;
            this.X = _sensorData.x_pos;
            this.Y = _sensorData.y_pos;

            sct.ScaleX = this.R;
            sct.ScaleY = this.R;
            this.originalScale = this.R;
            _asnNodeUserControl.Width = this.W * this.R;
            _asnNodeUserControl.Height = this.H * this.R;
            tt.X = this.X * this.ARX;
            tt.Y = this.Y * this.ARY;

            #endregion

            sensorData = _sensorData;
            asnNodeUserControl = _asnNodeUserControl;
        }

        /// <summary>
        /// Bit 0x10 maps to differential temperature, 0x04 to flame, 0x02 to temperature and 0x01
        /// to smoke; bit 0x08 is not read. Example: code 0x05 shows flame and smoke and collapses
        /// the other two. The pulse starts whatever the code is, so code 0 hides every icon but
        /// still pulses.
        /// </summary>
        internal void asnNodeUserControl_StatusUpdate(byte code) 
        {
            if ((code & 0x10) != 0) DiffTemperAlarmVisibility = Visibility.Visible;
            else DiffTemperAlarmVisibility = Visibility.Collapsed;

            if ((code & 0x04) != 0) FlameAlarmVisibility = Visibility.Visible;
            else FlameAlarmVisibility = Visibility.Collapsed;

            if ((code & 0x02) != 0) TemperAlarmVisibility = Visibility.Visible;
            else TemperAlarmVisibility = Visibility.Collapsed;

            if ((code & 0x01) != 0) SmokeAlarmVisibility = Visibility.Visible;
            else SmokeAlarmVisibility = Visibility.Collapsed;

            StartScaleAlertAnimation();
        }
        /// <summary>
        /// Status 0 applies the normal look, 1 the error colors and 99 the drop look; any other
        /// value leaves the node unchanged. The error branch changes colors only and does not start
        /// the pulse.
        /// </summary>
        internal void asnNodeUserControl_StatusUpdate() 
        {
            if (sensorData.status == 0)
            {
                NormalUpdateUI();
            }
            else if (sensorData.status == 1)
            {
                ErrorUpdateUI();
            }
            else if (sensorData.status == 99)
            {
                DropUpdateUI();
            }
        }
        /// <summary>
        /// Icons follow the alarm record's flags, then error colors are applied and the pulse
        /// starts, so a viewed alarm always looks like an active fault.
        /// </summary>
        internal void asnNodeUserControl_StatusUpdate_View(AlarmJoinDataObject alarmJoinDataObject)
        {
            if (alarmJoinDataObject.CodeFlameBitFlag)
            {
                FlameAlarmVisibility = Visibility.Visible;
            }
            else
            {
                FlameAlarmVisibility = Visibility.Collapsed;
            }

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

            ErrorUpdateUI();
            StartScaleAlertAnimation();
        }

        /// <summary>
        /// Besides restoring the normal colors, it collapses all icons and hides the drop overlay;
        /// stopping a running pulse also puts the scale back to OriginalScale.
        /// </summary>
        private void NormalUpdateUI()
        {
            #region 기본

            ASN_MEDIUM_COLOR = (Color)Application.Current.Resources["SensorBackgroundColor"];
            ASN_DARK_BRUSH = (Brush)Application.Current.Resources["GatewayBorderBrush"];

            if (isSelected == true)
                ASN_OUTLINE_BRUSH = (Brush)Application.Current.Resources["YellowBrush"];
            else
                ASN_OUTLINE_BRUSH = (Brush)Application.Current.Resources["GatewayBorderBrush"];

            // 화재 계통 기본 설정
            FlameAlarmVisibility = Visibility.Collapsed;
            SmokeAlarmVisibility = Visibility.Collapsed;
            TemperAlarmVisibility = Visibility.Collapsed;
            DiffTemperAlarmVisibility = Visibility.Collapsed;
            DropOpacity = "0";

            if (isErrored == true) StopScaleAlertAnimation();

            #endregion
        }
        /// <summary>
        /// Changes colors and the drop overlay only; icons and the pulse are left as they are, so
        /// callers wanting a pulse start it separately.
        /// </summary>
        internal void ErrorUpdateUI()
        {
            #region 일반 센서 운영 중 장애

            ASN_MEDIUM_COLOR = (Color)Application.Current.Resources["AlarmTextColor"];
            ASN_DARK_BRUSH = (Brush)Application.Current.Resources["AlarmBorderBrush"];

            if (isSelected == true)
                ASN_OUTLINE_BRUSH = (Brush)Application.Current.Resources["YellowBrush"];
            else
                ASN_OUTLINE_BRUSH = (Brush)Application.Current.Resources["AlarmBorderBrush"];

            DropOpacity = "0";

            #endregion
        }

        /// <summary>
        /// isErrored is set before the null check, so the flag reads true even when no animation
        /// can be attached. The scale runs from 0.9 to 1.1 times OriginalScale over 0.4 s, reverses
        /// and repeats forever; with R 0.5 it swings between 0.45 and 0.55, one full cycle every
        /// 0.8 s. Sharing one animation for X and Y keeps them in step, and BeginAnimation replaces
        /// any running animation, so repeated calls do not stack.
        /// </summary>
        public void StartScaleAlertAnimation()
        {
            isErrored = true;

            if (asnNodeUserControl == null || sct == null)
                return;

            // Scale 변경 Animation 생성
            DoubleAnimation animation = new DoubleAnimation
            {
                From = OriginalScale * 0.9,
                To = OriginalScale * 1.1,
                Duration = TimeSpan.FromSeconds(0.4),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
            };

            // Scale 으로 변경
            sct.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
            sct.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
        }
        // Scale Animation 중지
        public void StopScaleAlertAnimation()
        {
            // Passing null to BeginAnimation removes the animation; the scale is then set to
            // OriginalScale so the node comes back to its resting size.
            isErrored = false;

            FlameAlarmVisibility = Visibility.Collapsed;
            SmokeAlarmVisibility = Visibility.Collapsed;
            TemperAlarmVisibility = Visibility.Collapsed;
            DiffTemperAlarmVisibility = Visibility.Collapsed;

            // Scale 변경 Animation 중지
            if (sct == null) return;

            sct.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            sct.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            sct.ScaleX = OriginalScale;
            sct.ScaleY = OriginalScale;
        }

        /// <summary>
        /// Gray colors with the drop overlay fully shown; a running pulse is stopped, which also
        /// hides the alarm icons.
        /// </summary>
        private void DropUpdateUI()
        {
            #region 장애

            ASN_MEDIUM_COLOR = (Color)Application.Current.Resources["GrayColor"];
            ASN_DARK_BRUSH = (Brush)Application.Current.Resources["DimGrayBrush"];

            if (isSelected == true)
                ASN_OUTLINE_BRUSH = (Brush)Application.Current.Resources["YellowBrush"];
            else
                ASN_OUTLINE_BRUSH = (Brush)Application.Current.Resources["DimGrayBrush"];

            DropOpacity = "1";

            if (isErrored == true) StopScaleAlertAnimation();

            #endregion
        }
        #endregion

        #region 좌표 변경에 따른 함수
        /// <summary>
        /// Returns early when the control has no FrameworkElement parent. Otherwise it takes the
        /// current translation as both start and origin and converts it back into the sensor's
        /// stored coordinates.
        /// </summary>
        internal void SelectSingleNodeMove()
        {
            if (asnNodeUserControl.Parent as FrameworkElement == null) return;
            start = new Point(tt.X, tt.Y);
            origin = new Point(tt.X, tt.Y);
            X = tt.X / ARX;
            Y = tt.Y / ARY;
            sensorData.x_pos = X;
            sensorData.y_pos = Y;
        }
        /// <summary>
        /// Translating p within the same element leaves it unchanged, so start is p as given.
        /// Buffering this control lets SelectSingleCaptureMouse capture the mouse on it. Without
        /// Ctrl held, and with exactly one buffered mac, the page reloads its selection.
        /// </summary>
        internal void SelectSingleNodeMove(Point p)
        {
            FrameworkElement parent = asnNodeUserControl.Parent as FrameworkElement;
            if (parent != null)
            {
                start = parent.TranslatePoint(p, parent);
                origin = new Point(tt.X, tt.Y);
                X = tt.X / ARX;
                Y = tt.Y / ARY;
                sensorData.x_pos = X;
                sensorData.y_pos = Y;
                parent.Cursor = Cursors.Hand;
                if (monitoringPageViewModel_Total != null) 
                { 
                    monitoringPageViewModel_Total.buf_frameworkElement = asnNodeUserControl; // 선택된 객체 버퍼에 저장
                }
            }
                
            // 단일 이벤트 클릭시
            if (Keyboard.Modifiers != ModifierKeys.Control && monitoringPageViewModel_Total != null)
            {
           
                // 중복 이벤트 클릭시
                if (monitoringPageViewModel_Total.buf_mac_list.Count == 1)
                {
                    monitoringPageViewModel_Total.SelectedReload();
                }
            }
        }
        /// <summary>
        /// The new translation is origin minus v, so v points from the new position back to the
        /// start. Example: origin (300,200) and v (-20,10) give tt (320,190); with ARX 2 the stored
        /// X becomes 160. Every other buffered node, found by its index, is moved by the same
        /// vector, and this node's own mac is skipped so it is not moved twice.
        /// </summary>
        internal void SelectSingleNodeMove(Vector v)
        {
            tt.X = origin.X - v.X;
            tt.Y = origin.Y - v.Y;
            this.X = tt.X / ARX;
            this.Y = tt.Y / ARY;
            sensorData.x_pos = this.X;
            sensorData.y_pos = this.Y;

            // 다중 이벤트 클릭시
         
            if (monitoringPageViewModel_Total != null)
            {
                int buf_list_count = monitoringPageViewModel_Total.buf_mac_list.Count;
                if (buf_list_count > 0)
                {
                    for (int i = buf_list_count - 1; i >= 0; i--)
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
        /// Other event windows are closed first. The ASN event window is created and owned by the
        /// main window once, then reused through OpenForSensor with this sensor's mac, and the
        /// selection is reloaded afterwards.
        /// </summary>
        internal void SelectSingleNode()
        {
            if (monitoringPageViewModel_Total != null)
            {
                monitoringPageViewModel_Total.CloseOtherEventWindows(MonitoringPageViewModel_Total.EventWindowKind.ASN);
                if (monitoringPageViewModel_Total.eventASN_Window == null)
                {
                    monitoringPageViewModel_Total.eventASN_Window = new EventASNWindow();
                    monitoringPageViewModel_Total.eventASN_WindowViewModel = new EventASNWindowViewModel(monitoringPageViewModel_Total.eventASN_Window, monitoringPageViewModel_Total.SITE_NAME, monitoringPageViewModel_Total.BUILDING_NAME, monitoringPageViewModel_Total.FLOOR_NAME,
                                                                                                monitoringPageViewModel_Total.site_id, monitoringPageViewModel_Total.building_id, monitoringPageViewModel_Total.floor_id, sensorData.mac, monitoringPageViewModel_Total.mainWindowViewModel.user.id, monitoringPageViewModel_Total.UserLevel);
                    monitoringPageViewModel_Total.eventASN_Window.DataContext = monitoringPageViewModel_Total.eventASN_WindowViewModel;
                    monitoringPageViewModel_Total.eventASN_Window.Owner = monitoringPageViewModel_Total.mainWindowViewModel._mainWindow;
                    monitoringPageViewModel_Total.eventASN_Window.Show();
                }
                else
                {
                    monitoringPageViewModel_Total.eventASN_WindowViewModel.OpenForSensor(sensorData.mac, monitoringPageViewModel_Total.SITE_NAME, monitoringPageViewModel_Total.BUILDING_NAME, monitoringPageViewModel_Total.FLOOR_NAME, monitoringPageViewModel_Total.floor_id);
                }
                monitoringPageViewModel_Total.SelectedReload();
            }
        }

        /// <summary>
        /// The mac is added to both the list and the dictionary only when the dictionary lacks it,
        /// so clicking the same node again creates no duplicate entries. Capturing the mouse on the
        /// buffered element keeps move events coming when the cursor leaves the node.
        /// </summary>
        internal void SelectSingleCaptureMouse()
        {
            isSelected = true;

            if (monitoringPageViewModel_Total != null)
            {
                if (monitoringPageViewModel_Total.buf_frameworkElement_dic.ContainsKey(sensorData.mac))
                {
                    this.ASN_OUTLINE_BRUSH = (Brush)Application.Current.Resources["YellowBrush"];
                }
                else
                {
                    monitoringPageViewModel_Total.buf_mac_list.Add(sensorData.mac);
                    ASN_OUTLINE_BRUSH = (Brush)Application.Current.Resources["YellowBrush"];
                    monitoringPageViewModel_Total.buf_frameworkElement_dic.Add(sensorData.mac, asnNodeUserControl);

                }

                if (monitoringPageViewModel_Total.buf_frameworkElement != null) monitoringPageViewModel_Total.buf_frameworkElement.CaptureMouse();
            }
        }
        /// <summary>
        /// The parent is used without a null check, so the control must sit inside a
        /// FrameworkElement when this runs.
        /// </summary>
        internal void SelectReleaseCaptureMouse()
        {
            FrameworkElement parent = asnNodeUserControl.Parent as FrameworkElement;

            origin = new Point(tt.X, tt.Y);
            X = tt.X / ARX;
            Y = tt.Y / ARY;
            sensorData.x_pos = X;
            sensorData.y_pos = Y;
            parent.Cursor = Cursors.Arrow;

            // Called without awaiting, so the method goes on before the position is stored.
            updateQuery_Postgre.SetSensorPosAsync(sensorData.x_pos, sensorData.y_pos, sensorData.mac);

            // Each other buffered sensor is passed by index to UpdateMultipleSensors, skipping
            // this node's mac, which was already saved above.
            if (monitoringPageViewModel_Total != null)
            {
                int buf_list_count = monitoringPageViewModel_Total.buf_mac_list.Count;
                if (buf_list_count > 0)
                {
                    for (int i = buf_list_count - 1; i >= 0; i--)
                    {
                        if (monitoringPageViewModel_Total.buf_mac_list[i] != sensorData.mac)
                        {
                            monitoringPageViewModel_Total.UpdateMultipleSensors(i);
                        }
                    }
                }
            }
        }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Removing the animations stops their repeating clocks; the references are then dropped,
        /// and the null sensorData assignment goes through the setter and raises a change
        /// notification.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;

            if (sct != null)
            {
                sct.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                sct.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            }

            asnNodeUserControl = null;
            monitoringPageViewModel_Total = null;
            sensorData = null;
        }
        #endregion
    }
}
