/*
 * Drives one device node drawn on a floor map: the constructor builds a scale, skew, rotate and
 * translate transform on its user control and maps the device's stored map coordinates to screen
 * offsets through ARX and ARY. Status codes on the data object pick one of three colour palettes,
 * exposed through notifying properties, and errors add a pulsing scale animation. Mouse handlers
 * select the node, open or retarget the page's shared event window, capture the mouse and drag
 * this node together with the other nodes listed in the page view model's buf_mac_list. On
 * release, the new position is written back to the data object and the database. A drag expects a
 * press to set start and origin before any move, because each move is computed relative to them.
 */
using LiveChartsCore.Defaults;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.UserControls;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BraveTor.ViewModels.UserControls
{
    internal class AdditionNodeUserControlViewModel : NotifyPropertyChanged
    {
        #region VISIBILITY ONE
        /// <summary>
        /// The setter raises a notification on every assignment, including the same value, unlike
        /// DropOpacity and NodeText below.
        /// </summary>
        private Visibility _VISIBILITY_ICON;
        public Visibility VISIBILITY_ICON
        {
            get { return _VISIBILITY_ICON; }
            set { _VISIBILITY_ICON = value; OnPropertyChanged("VISIBILITY_ICON"); }
        }
        #endregion

        #region Color, Brush Values(One Side)

        /// <summary>
        /// These start values match the palette DropUpdateUI applies, but the drop overlay stays
        /// hidden until a status update sets DropOpacity.
        /// </summary>
        private Color _Addition_MEDIUM_COLOR = (Color)Application.Current.Resources["GrayColor"];
        public Color Addition_MEDIUM_COLOR
        {
            get { return _Addition_MEDIUM_COLOR; }
            set { _Addition_MEDIUM_COLOR = value; OnPropertyChanged("Addition_MEDIUM_COLOR"); }
        }

        private Brush _Addition_DARK_BRUSH = (Brush)Application.Current.Resources["DimGrayBrush"];
        public Brush Addition_DARK_BRUSH
        {
            get { return _Addition_DARK_BRUSH; }
            set { _Addition_DARK_BRUSH = value; OnPropertyChanged("Addition_DARK_BRUSH"); }
        }

        private Brush _Addition_OUTLINE_BRUSH = (Brush)Application.Current.Resources["DimGrayBrush"];
        public Brush Addition_OUTLINE_BRUSH
        {
            get { return _Addition_OUTLINE_BRUSH; }
            set { _Addition_OUTLINE_BRUSH = value; OnPropertyChanged("Addition_OUTLINE_BRUSH"); }
        }
        /// <summary>
        /// The value is held as a string, and the update methods only ever write "0" or "1" to it.
        /// The equality check skips notifications for repeated writes.
        /// </summary>
        private string _DropOpacity = "0";
        public string DropOpacity
        {
            get { return _DropOpacity; }
            set
            {
                if (_DropOpacity != value)
                {
                    _DropOpacity = value;
                    OnPropertyChanged("DropOpacity");
                }
            }
        }
        private string _NodeText = "";
        public string NodeText
        {
            get { return _NodeText; }
            set
            {
                if (_NodeText != value)
                {
                    _NodeText = value;
                    OnPropertyChanged("NodeText");
                }
            }
        }
        #endregion

        #region Default+DB Query

        MonitoringPageViewModel_Total _monitoringPageViewModel_Total;

        AdditionNodeUserControl _additionNodeUserControl;

        internal SOLDERAAdditionDeviceDataObject _additionData;

        UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();

        #endregion

        /// <summary>
        /// This is the base scale that the alert animation pulses around and that
        /// StopScaleAlertAnimation restores.
        /// </summary>
        private double originalScale = 1.0; // 원래 스케일 값 저장

        public double OriginalScale
        {
            get { return originalScale; }
            set { originalScale = value; }
        }

        /// <summary>
        /// origin is the translate offset when a drag starts, and start is the pointer position at
        /// the press, in parent coordinates. A move passes v = start - pointer, and the node goes
        /// to origin - v. For example, with origin (100,50), start (200,200) and the pointer at
        /// (230,190), v is (-30,10) and the node moves to (130,40).
        /// </summary>
        internal Point origin;
        internal Point start;
        internal ScaleTransform sct;
        internal SkewTransform skt;
        internal RotateTransform rt;
        internal TranslateTransform tt;
        TransformGroup group;
        /// <summary>
        /// W and H are the unscaled size and R is the scale. X and Y are map coordinates, and ARX
        /// and ARY convert them to screen pixels.
        /// </summary>
        double W;
        double H;
        internal double R;
        internal double X;
        internal double Y;
        internal double ARX;
        internal double ARY;
        /// <summary>
        /// When this is false, a press selects the node and opens the event window instead of
        /// starting a drag.
        /// </summary>
        internal bool NodeMove;
        internal bool isSelected;
        internal bool isErrored;
        /// <summary>
        /// The translate is added last, so tt offsets are plain parent pixels that scale and
        /// rotation do not change. With the origin at (0,0), scaling grows from the top-left
        /// corner.
        /// </summary>
        internal AdditionNodeUserControlViewModel(MonitoringPageViewModel_Total monitoringPageViewModel_Total, AdditionNodeUserControl additionNodeUserControl, SOLDERAAdditionDeviceDataObject additionData, double w, double h, double r, double arx, double ary)
        {
            group = new TransformGroup();
            sct = new ScaleTransform();
            group.Children.Add(sct);
            skt = new SkewTransform();
            group.Children.Add(skt);
            rt = new RotateTransform();
            group.Children.Add(rt);
            tt = new TranslateTransform();
            group.Children.Add(tt);
            additionNodeUserControl.RenderTransform = group;
            additionNodeUserControl.RenderTransformOrigin = new Point(0, 0);

            R = r;
            ARX = arx;
            ARY = ary;
            W = w;
            H = h;
            X = additionData.x_pos;
            Y = additionData.y_pos;

            sct.ScaleX = R;
            sct.ScaleY = R;

            originalScale = R; // 스케일 초기화

            additionNodeUserControl.Width = W * R;
            additionNodeUserControl.Height = H * R;
            // The mapping is from map to screen. For example, x_pos 10 with ARX 2.5 gives tt.X 25.
            tt.X = (X) * ARX;
            tt.Y = (Y) * ARY;

            _additionData = additionData;

            _additionNodeUserControl = additionNodeUserControl;

            _monitoringPageViewModel_Total = monitoringPageViewModel_Total;
        }
        /// <summary>
        /// The code argument is not read. This overload only starts the pulse.
        /// </summary>
        internal void additionNodeUserControl_StatusUpdate(byte code)
        {
            StartScaleAlertAnimation();
        }
        /// <summary>
        /// Status 0 gives normal, 1 gives error and 99 gives drop. Any other value leaves the
        /// current colours unchanged.
        /// </summary>
        internal void additionNodeUserControl_StatusUpdate()
        {
            if (_additionData.status == 0) // 정상
            {
                NormalUpdateUI();
            }
            else if (_additionData.status == 1) // 이상
            {
                ErrorUpdateUI();
            }
            else if (_additionData.status == 99) // 드롭
            {
                DropUpdateUI();
            }
        }
        /// <summary>
        /// This applies the error palette and pulse whatever the stored status is.
        /// </summary>
        internal void additionNodeUserControl_StatusUpdate_View(AlarmJoinDataObject alarmJoinDataObject)
        {
            ErrorUpdateUI();
            StartScaleAlertAnimation();
        }

        #region View UI Update

        private void NormalUpdateUI()
        {
            Addition_MEDIUM_COLOR = (Color)Application.Current.Resources["SensorBackgroundColor"];
            Addition_DARK_BRUSH = (Brush)Application.Current.Resources["GatewayBorderBrush"];

            // A selected node keeps its yellow outline, so a status refresh does not hide the
            // selection.
            if (isSelected)
            {
                Addition_OUTLINE_BRUSH = (Brush)Application.Current.Resources["YellowBrush"];
            }
            else
            {
                Addition_OUTLINE_BRUSH = (Brush)Application.Current.Resources["GatewayBorderBrush"];
            }

            DropOpacity = "0";

            // The pulse is stopped only when an earlier start set isErrored, which avoids
            // resetting the scale needlessly.
            if (isErrored)
            {
                StopScaleAlertAnimation();
            }
        }
        /// <summary>
        /// This method does not start the pulse itself. The callers that want one pair it with
        /// StartScaleAlertAnimation.
        /// </summary>
        internal void ErrorUpdateUI()
        {
            Addition_MEDIUM_COLOR = (Color)Application.Current.Resources["AlarmBorderColor"];
            Addition_DARK_BRUSH = (Brush)Application.Current.Resources["AlarmTextBrush"];

            if (isSelected)
            {
                Addition_OUTLINE_BRUSH = (Brush)Application.Current.Resources["YellowBrush"];
            }
            else
            {
                Addition_OUTLINE_BRUSH = (Brush)Application.Current.Resources["AlarmTextBrush"];
            }

            DropOpacity = "0";
        }

        public void StartScaleAlertAnimation()
        {
            // isErrored is set before the null checks, so a later normal or drop update will try
            // to stop the pulse even if none was started.
            isErrored = true;
            if (_additionNodeUserControl != null)
            {
                if (sct == null)
                    return;

                // The node pulses between 0.9 and 1.1 times the base scale every 0.4 seconds, back
                // and forth without end. For example, R = 0.8 pulses between 0.72 and 0.88.
                DoubleAnimation scaleAnimation = new DoubleAnimation
                {
                    From = OriginalScale * 0.9,
                    To = OriginalScale * 1.1,
                    Duration = TimeSpan.FromSeconds(0.4),
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever
                };
                sct.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnimation);
                sct.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnimation);
            }
        }

        public void StopScaleAlertAnimation()
        {
            isErrored = false;
            // 스케일 애니메이션 정지
            if (sct == null)
                return;

            // Passing null removes the animation. Without this step the animated value would keep
            // hiding the local ScaleX and ScaleY set below.
            sct.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            sct.BeginAnimation(ScaleTransform.ScaleYProperty, null);

            // 원래 크기로 복원
            sct.ScaleX = OriginalScale;
            sct.ScaleY = OriginalScale;
        }

        private void DropUpdateUI()
        {
            Addition_MEDIUM_COLOR = (Color)Application.Current.Resources["GrayColor"];
            Addition_DARK_BRUSH = (Brush)Application.Current.Resources["DimGrayBrush"];

            if (isSelected)
            {
                Addition_OUTLINE_BRUSH = (Brush)Application.Current.Resources["YellowBrush"];
            }
            else
            {
                Addition_OUTLINE_BRUSH = (Brush)Application.Current.Resources["DimGrayBrush"];
            }

            // The drop overlay is the only visual that differs from the initial state.
            DropOpacity = "1";

            if (isErrored)
            {
                StopScaleAlertAnimation();
            }
        }

        #endregion

        #region Mouse Event
        /// <summary>
        /// In move mode the press records the drag start, and otherwise it selects the node and
        /// opens the event window. Both paths then mark the node selected and capture the mouse.
        /// </summary>
        private void NodeUserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement frameworkElement = (FrameworkElement)_additionNodeUserControl.Parent;

            if (NodeMove)
            {
                if (frameworkElement != null)
                {
                    SelectSingleNodeMove(e.GetPosition(frameworkElement));
                }
            }
            else
            {
                SelectSingleNode();
            }

            // This also runs when the parent is null, so selection state is still recorded.
            SelectSingleCaptureMouse();
        }

        private void NodeUserControl_MouseMove(object sender, MouseEventArgs e)
        {
            FrameworkElement frameworkElement = (FrameworkElement)_additionNodeUserControl.Parent;

            if (frameworkElement != null && NodeMove)
            {
                if (_additionNodeUserControl.IsMouseCaptured)
                {
                    // The argument is the displacement from the press point, so the node is not
                    // moved by an accumulated delta.
                    SelectSingleNodeMove(start - e.GetPosition(frameworkElement));
                }
            }
        }

        /// <summary>
        /// Only move mode ends a drag. In select mode the release does nothing here.
        /// </summary>
        private void NodeUserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((FrameworkElement)_additionNodeUserControl.Parent != null)
            {
                if (NodeMove)
                {
                    SelectReleaseCaptureMouse();
                }
            }
        }
        #endregion

        #region Method
        /// <summary>
        /// This sets start and origin to the current offset and copies the screen-derived
        /// coordinates into the data object. For example, tt.X 25 with ARX 2.5 gives x_pos 10.
        /// </summary>
        internal void SelectSingleNodeMove()
        {
            var p = (FrameworkElement)_additionNodeUserControl.Parent;
            if (p != null)
            {
                start = new Point(tt.X, tt.Y);
                origin = new Point(tt.X, tt.Y);

                X = tt.X / ARX;
                Y = tt.Y / ARY;

                _additionData.x_pos = X;
                _additionData.y_pos = Y;
            }
        }
        internal void SelectSingleNodeMove(Point p)
        {
            var parent = (FrameworkElement)_additionNodeUserControl.Parent;

            if (parent != null)
            {
                // Translating a point from the parent to the parent itself leaves it unchanged, so
                // start is the press position in parent coordinates.
                start = parent.TranslatePoint(p, parent);
                origin = new Point(tt.X, tt.Y);

                X = tt.X / ARX;
                Y = tt.Y / ARY;

                _additionData.x_pos = X;
                _additionData.y_pos = Y;

                parent.Cursor = Cursors.Hand;

                if (_monitoringPageViewModel_Total != null)
                {
                    // Storing this control makes SelectSingleCaptureMouse capture it.
                    _monitoringPageViewModel_Total.buf_frameworkElement = _additionNodeUserControl;
                }
            }
            // A plain click with exactly one selected node refreshes the page's selection. Ctrl
            // keeps a multi-selection as it is.
            if (Keyboard.Modifiers != ModifierKeys.Control && _monitoringPageViewModel_Total != null)
            {
                if (_monitoringPageViewModel_Total.buf_mac_list.Count == 1)
                {
                    _monitoringPageViewModel_Total.SelectedReload();
                }
            }
        }
        /// <summary>
        /// This moves this node, stores its map position, and then asks the page view model to move
        /// every other listed node by the same displacement. Entries with this node's mac are
        /// skipped so it does not move twice.
        /// </summary>
        internal void SelectSingleNodeMove(Vector v)
        {
            tt.X = origin.X - v.X;
            tt.Y = origin.Y - v.Y;

            X = tt.X / ARX;
            Y = tt.Y / ARY;

            _additionData.x_pos = X;
            _additionData.y_pos = Y;

            if (_monitoringPageViewModel_Total != null)
            {
                int c = _monitoringPageViewModel_Total.buf_mac_list.Count;

                if (c > 0)
                {
                    // The list is walked backwards by index. Each index is passed to the page view
                    // model, which locates the node to move by that index.
                    for (int i = c - 1; i >= 0; i--)
                    {
                        if (_monitoringPageViewModel_Total.buf_mac_list[i] != _additionData.mac)
                        {
                            _monitoringPageViewModel_Total.MoveMultipleNodes(i, v);
                        }
                    }
                }
            }
        }

        internal void SelectSingleNode()
        {
            if (_monitoringPageViewModel_Total != null)
            {
                // Other kinds of event window are closed first. The addition window is created
                // once and afterwards retargeted with OpenForAddition.
                _monitoringPageViewModel_Total.CloseOtherEventWindows(MonitoringPageViewModel_Total.EventWindowKind.Addition);

                if (_monitoringPageViewModel_Total.eventAddition_Window == null) // 없으면
                {
                    _monitoringPageViewModel_Total.eventAddition_Window = new Views.Windows.EventAdditionWindow();
                    _monitoringPageViewModel_Total.eventAddition_WindowViewModel = new EventAdditionWindowViewModel(_monitoringPageViewModel_Total.eventAddition_Window, _additionData.mac, _monitoringPageViewModel_Total.SITE_NAME, _monitoringPageViewModel_Total.BUILDING_NAME, _monitoringPageViewModel_Total.FLOOR_NAME, _monitoringPageViewModel_Total.site_id, _monitoringPageViewModel_Total.building_id, _monitoringPageViewModel_Total.floor_id, _monitoringPageViewModel_Total.mainWindowViewModel.user.id);
                    _monitoringPageViewModel_Total.eventAddition_Window.DataContext = _monitoringPageViewModel_Total.eventAddition_WindowViewModel;
                    _monitoringPageViewModel_Total.eventAddition_Window.Owner = _monitoringPageViewModel_Total.mainWindowViewModel._mainWindow;
                    _monitoringPageViewModel_Total.eventAddition_Window.Show();
                }
                else
                {
                    _monitoringPageViewModel_Total.eventAddition_WindowViewModel.OpenForAddition(_additionData.mac, _monitoringPageViewModel_Total.SITE_NAME, _monitoringPageViewModel_Total.BUILDING_NAME, _monitoringPageViewModel_Total.FLOOR_NAME, _monitoringPageViewModel_Total.floor_id);
                }

                _monitoringPageViewModel_Total.SelectedReload();
            }
        }
        /// <summary>
        /// This expects the page view model to be set, because it is used here without a null
        /// check.
        /// </summary>
        internal void SelectSingleCaptureMouse()
        {
            isSelected = true;

            // A node that is already selected only gets its outline repainted, so the mac is not
            // added to the list or map twice.
            if (_monitoringPageViewModel_Total.buf_frameworkElement_dic.ContainsKey(_additionData.mac))
            {
                Addition_OUTLINE_BRUSH = (Brush)Application.Current.Resources["YellowBrush"];
            }
            else
            {
                _monitoringPageViewModel_Total.buf_mac_list.Add(_additionData.mac);
                Addition_OUTLINE_BRUSH = (Brush)Application.Current.Resources["YellowBrush"];

                _monitoringPageViewModel_Total.buf_frameworkElement_dic.Add(_additionData.mac, _additionNodeUserControl);
            }

            if (_monitoringPageViewModel_Total.buf_frameworkElement != null)
            {
                // Capture goes to whatever element the page view model holds, which
                // SelectSingleNodeMove(Point) sets in move mode.
                _monitoringPageViewModel_Total.buf_frameworkElement.CaptureMouse();
            }
        }
        /// <summary>
        /// This needs a non-null parent for the cursor reset. The mouse-up handler checks for one
        /// before calling.
        /// </summary>
        internal void SelectReleaseCaptureMouse()
        {
            FrameworkElement p = (FrameworkElement)_additionNodeUserControl.Parent;

            origin = new Point(tt.X, tt.Y);

            X = tt.X / ARX;
            Y = tt.Y / ARY;

            _additionData.x_pos = X;
            _additionData.y_pos = Y;

            p.Cursor = Cursors.Arrow;

            // The call is not awaited, so the drag ends without waiting for the database write.
            updateQuery_Postgre.SetAdditionPosAsync(_additionData.x_pos, _additionData.y_pos, _additionData.mac);

            // The other selected nodes are passed by index so the page view model can update them.
            // This node's mac is skipped because it was handled above.
            int c = _monitoringPageViewModel_Total.buf_mac_list.Count;

            if (c > 0)
            {
                for (int i = c - 1; i >= 0; i--)
                {
                    if (_monitoringPageViewModel_Total.buf_mac_list[i] != _additionData.mac)
                    {
                        _monitoringPageViewModel_Total.UpdateMultipleSensors(i);
                    }
                }
            }
        }
        #endregion
    }
}
