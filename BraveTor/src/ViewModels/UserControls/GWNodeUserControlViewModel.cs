/*
 * Keeps a gateway marker on a floor map positioned, labelled and editable, and keeps its gateway
 * data object in sync with it. The constructor attaches a scale and translate transform and places
 * the marker at its stored position multiplied by the area scales. A drag runs in this order:
 * SelectSingleNodeMove(Point) records the origin; SelectSingleCaptureMouse registers the gateway's
 * mac in the page's selection buffers; SelectSingleNodeMove(Vector) moves this and the other
 * selected nodes; SelectReleaseCaptureMouse saves the position. gwNodeUserControl_Update picks the
 * label text from the page's deviceInfoText mode and centres it. SelectSingleNode opens or
 * retargets the shared gateway event window.
 */
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.UserControls;
using BraveTor.Views.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BraveTor.ViewModels.UserControls
{
    /// <summary>
    /// Selection is keyed by the gateway mac in the same page lists that other marker types use
    /// with their own ids.
    /// </summary>
    internal class GWNodeUserControlViewModel : BraveTor.Commons.NotifyPropertyChanged, System.IDisposable
    {
        #region dispose
        /// <summary>
        /// Set by the first Dispose so that later calls return at once.
        /// </summary>
        private bool disposed;

        #endregion

        private System.Windows.Visibility _VISIBILITY_ICON;
        private double _XPOS;
        private double _YPOS;
        private int _STATUS;
        private bool _isSelected;

        /// <summary>
        /// Horizontal label offset, computed in gwNodeUserControl_Update from the measured width of
        /// the text.
        /// </summary>
        private double _NodeText_Xpos;

        private GWNodeUserControl gwNodeUserControl;
        private MonitoringPageViewModel_Total monitoringPageViewModel_Total;

        /// <summary>
        /// The XPOS/YPOS setters do not write back to this object; the move and selection methods
        /// copy the values across explicitly.
        /// </summary>
        internal BraveTor.Models.SOLDERAGatewayDataObject gatewayData;

        public System.Windows.Visibility VISIBILITY_ICON
        {
            get
            {
                return _VISIBILITY_ICON;
            }
            set
            {
                _VISIBILITY_ICON = value;
                OnPropertyChanged("VISIBILITY_ICON");
            }
        }

        /// <summary>
        /// Position in map units; the setter always notifies, even when the value is unchanged.
        /// </summary>
        public double XPOS
        {
            get
            {
                return _XPOS;
            }
            set
            {
                _XPOS = value;
                OnPropertyChanged("XPOS");
            }
        }
        public double YPOS
        {
            get
            {
                return _YPOS;
            }
            set
            {
                _YPOS = value;
                OnPropertyChanged("YPOS");
            }
        }
        public int STATUS
        {
            get
            {
                return _STATUS;
            }
            set
            {
                _STATUS = value;
                OnPropertyChanged("STATUS");
            }
        }
        public bool isSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged("isSelected");
            }
        }
        public string NodeText
        {
            get
            {
                return _NodeText;
            }
            set
            {
                if (_NodeText != value)
                {
                    _NodeText = value;
                    OnPropertyChanged("NodeText");
                }
            }
        }

        public double NodeText_Xpos
        {
            get
            {
                return this._NodeText_Xpos;
            }
            set
            {
                if (_NodeText_Xpos != value)
                {
                    _NodeText_Xpos = value;
                    OnPropertyChanged("NodeText_Xpos");
                }
            }
        }

        #region for node position editable
        internal System.Windows.Point origin;
        internal System.Windows.Point start;
        private System.Windows.Media.TransformGroup group;
        internal System.Windows.Media.ScaleTransform sct;
        internal System.Windows.Media.TranslateTransform tt;
        private double contentWidth;
        private double contentHeight;
        /// <summary>
        /// nodeScale sets the ScaleTransform. areaScaleX/Y convert map units to a translate offset
        /// and are divided by on every sync, so they must be non-zero.
        /// </summary>
        internal double nodeScale;
        internal double areaScaleX;
        internal double areaScaleY;
        #endregion

        #region for query
        private string _NodeText = "";
        private BraveTor.DataBaseQueryBuilding.UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        #endregion

        /// <summary>
        /// Stores the references before the position is set, because setPosition relies on
        /// areaScaleX/Y, which are assigned just before it.
        /// </summary>
        internal GWNodeUserControlViewModel(MonitoringPageViewModel_Total _monitoringPageViewModel_Total, GWNodeUserControl _gwNodeUserControl, BraveTor.Models.SOLDERAGatewayDataObject _gatewayData, double w, double h, double r, double arx, double ary)
        {
            // The scale is applied before the translation, so the offset is not scaled by
            // nodeScale.
            group = new System.Windows.Media.TransformGroup();
            sct = new System.Windows.Media.ScaleTransform();
            group.Children.Add(sct);
            tt = new System.Windows.Media.TranslateTransform();
            group.Children.Add(tt);

            gatewayData = _gatewayData;

            gwNodeUserControl = _gwNodeUserControl;
            monitoringPageViewModel_Total = _monitoringPageViewModel_Total;

            _gwNodeUserControl.RenderTransform = group;
            _gwNodeUserControl.RenderTransformOrigin = new System.Windows.Point(0.0, 0.0);

            nodeScale = r;

            sct.ScaleX = nodeScale;
            sct.ScaleY = nodeScale;

            areaScaleX = arx;
            areaScaleY = ary;
            contentWidth = w;
            contentHeight = h;

            // Goes through the properties so that bindings are notified of the initial position.
            XPOS = _gatewayData.x_pos;
            YPOS = _gatewayData.y_pos;

            setPosition();
        }

        /// <summary>
        /// Screen offset = map position × area scale, e.g. XPOS = 300 with areaScaleX = 0.4 gives
        /// tt.X = 120.
        /// </summary>
        public void setPosition()
        {
            tt.X = XPOS * areaScaleX;
            tt.Y = YPOS * areaScaleY;
        }

        /// <summary>
        /// STATUS is always refreshed. The label is then set from deviceInfoText: 0 clears it, 1
        /// uses the name, 2 uses the mac. Any other value returns before the label or its offset
        /// changes.
        /// </summary>
        internal void gwNodeUserControl_Update()
        {
            STATUS = gatewayData.status;
            if (monitoringPageViewModel_Total.deviceInfoText == 0)
            {
                NodeText = "";
            }
            else if (monitoringPageViewModel_Total.deviceInfoText == 1)
            {
                NodeText = gatewayData.name;
            }
            else if (monitoringPageViewModel_Total.deviceInfoText == 2)
            {
                NodeText = gatewayData.mac.ToString();
            }
            else
            {
                return;
            }

            // The text is measured at the main window's DPI with the same face and size
            // (Helvetica, 13), so the width matches the pixels shown.
            var dpiInfo = VisualTreeHelper.GetDpi(Application.Current.MainWindow);
            FormattedText formattedText = new FormattedText(NodeText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Helvetica"), 13, (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["WhiteBrush"], dpiInfo.PixelsPerDip);

            // Centres a label of width + 4 on x = 19. Example: width 60 gives -(64/2 - 19) = -13;
            // width 20 gives +7.
            NodeText_Xpos = -((formattedText.Width +4)/ 2- 19);

        }

        /// <summary>
        /// Resets both the drag start and the origin to the current offset, with no pointer
        /// position, and copies the map position into gatewayData. Nothing happens without a
        /// FrameworkElement parent.
        /// </summary>
        internal void SelectSingleNodeMove()
        {
            if (gwNodeUserControl.Parent is FrameworkElement c)
            {
                //위치 정지
                start.X = tt.X;
                start.Y = tt.Y;

                origin.X = tt.X;
                origin.Y = tt.Y;

                XPOS = tt.X / areaScaleX;
                YPOS = tt.Y / areaScaleY;

                gatewayData.x_pos = XPOS;
                gatewayData.y_pos = YPOS;

            }
        }
        /// <summary>
        /// Drag start: it fixes origin at the current offset, syncs the map position, shows the
        /// hand cursor and stores this control as the page's drag element for mouse capture.
        /// </summary>
        internal void SelectSingleNodeMove(System.Windows.Point position)
        {
            if (gwNodeUserControl.Parent is FrameworkElement c)
            {
                start = c.TranslatePoint(position, c);

                //위치 정지
                origin.X = tt.X;
                origin.Y = tt.Y;

                XPOS = tt.X / areaScaleX;
                YPOS = tt.Y / areaScaleY;

                gatewayData.x_pos = XPOS;
                gatewayData.y_pos = YPOS;

                c.Cursor = Cursors.Hand;

                if (monitoringPageViewModel_Total != null)
                {
                    monitoringPageViewModel_Total.buf_frameworkElement = gwNodeUserControl;
                }
            }

            // Without Ctrl and with exactly one buffered node, the page reloads its selection;
            // with Ctrl held, the multi-selection is left as it is.
            if (Keyboard.Modifiers != ModifierKeys.Control && monitoringPageViewModel_Total != null)
            {
                if (monitoringPageViewModel_Total.buf_mac_list.Count == 1)
                {
                    monitoringPageViewModel_Total.SelectedReload();
                }
            }

        }
        /// <summary>
        /// Moves by subtracting the vector from the origin and not from the last position, so
        /// repeated calls with growing vectors do not add up. Example: origin.X = 120 and v.X = 20
        /// give tt.X = 100.
        /// </summary>
        internal void SelectSingleNodeMove(System.Windows.Vector v)
        {
            tt.X = origin.X - v.X;
            tt.Y = origin.Y - v.Y;

            XPOS = tt.X / areaScaleX;
            YPOS = tt.Y / areaScaleY;

            gatewayData.x_pos = XPOS;
            gatewayData.y_pos = YPOS;

            int n = 0;
            if (monitoringPageViewModel_Total != null)
            {
                n = monitoringPageViewModel_Total.buf_mac_list.Count;
                if (n > 0)
                {
                    // Iterates by index from the end, passing each index with the same vector;
                    // this gateway's own mac is skipped because it has already moved.
                    for (int c = n - 1; c >= 0; c--)
                    {
                        if (monitoringPageViewModel_Total.buf_mac_list[c] != gatewayData.mac)
                        {
                            monitoringPageViewModel_Total.MoveMultipleNodes(c, v);
                        }
                    }
                }
            }
        }

        #region for event window
        /// <summary>
        /// Closes the event windows of other kinds first. It then either creates the gateway window
        /// once with this mac, the page names/ids and the user id, or points the existing window at
        /// this gateway with OpenForGateway.
        /// </summary>
        internal void SelectSingleNode()
        {
            if (monitoringPageViewModel_Total != null)
            {
                monitoringPageViewModel_Total.CloseOtherEventWindows(MonitoringPageViewModel_Total.EventWindowKind.GW); 

                if (monitoringPageViewModel_Total.eventGW_Window == null)
                {
                    monitoringPageViewModel_Total.eventGW_Window = new EventGWWindow();
                    monitoringPageViewModel_Total.eventGW_WindowViewModel = new EventGWWindowViewModel(monitoringPageViewModel_Total.eventGW_Window, gatewayData.mac, monitoringPageViewModel_Total.SITE_NAME, monitoringPageViewModel_Total.BUILDING_NAME, monitoringPageViewModel_Total.FLOOR_NAME, monitoringPageViewModel_Total.site_id, monitoringPageViewModel_Total.building_id, monitoringPageViewModel_Total.floor_id, monitoringPageViewModel_Total.mainWindowViewModel.user.id);
                    monitoringPageViewModel_Total.eventGW_Window.DataContext = monitoringPageViewModel_Total.eventGW_WindowViewModel;
                    monitoringPageViewModel_Total.eventGW_Window.Owner = monitoringPageViewModel_Total.mainWindowViewModel._mainWindow;
                    monitoringPageViewModel_Total.eventGW_Window.Show();
                }
                else
                {
                    monitoringPageViewModel_Total.eventGW_WindowViewModel.OpenForGateway(gatewayData.mac, monitoringPageViewModel_Total.SITE_NAME, monitoringPageViewModel_Total.BUILDING_NAME, monitoringPageViewModel_Total.FLOOR_NAME, monitoringPageViewModel_Total.floor_id);
                }

                monitoringPageViewModel_Total.SelectedReload();
            }
        }
        #endregion
        /// <summary>
        /// Sets isSelected. The mac is added to the list and the dictionary only when it is not yet
        /// a dictionary key, so the two stay free of duplicates. Unlike the CCTV marker, no outline
        /// brush is set here.
        /// </summary>
        internal void SelectSingleCaptureMouse()
        {
            isSelected = true;
            if (monitoringPageViewModel_Total != null)
            {
                if (!monitoringPageViewModel_Total.buf_frameworkElement_dic.ContainsKey(gatewayData.mac))
                {
                    monitoringPageViewModel_Total.buf_mac_list.Add(gatewayData.mac);
                    monitoringPageViewModel_Total.buf_frameworkElement_dic.Add(gatewayData.mac, gwNodeUserControl);
                }

                // Captures on the element that SelectSingleNodeMove(Point) stored for the page.
                if (monitoringPageViewModel_Total.buf_frameworkElement != null)
                {
                    monitoringPageViewModel_Total.buf_frameworkElement.CaptureMouse();
                }
            }
        }
        /// <summary>
        /// Finishes a drag: it fixes the origin, syncs the map position and restores the arrow
        /// cursor. It then starts saving the position by mac (not awaited) and calls
        /// UpdateMultipleSensors for each other buffered index.
        /// </summary>
        internal void SelectReleaseCaptureMouse()
        {
            var parent = gwNodeUserControl.Parent as FrameworkElement;
            origin.X = tt.X;
            origin.Y = tt.Y;

            XPOS = tt.X / areaScaleX;
            YPOS = tt.Y / areaScaleY;

            gatewayData.x_pos = XPOS;
            gatewayData.y_pos = YPOS;

            parent.Cursor = Cursors.Arrow;

            updateQuery_Postgre.SetGWPosAsync(gatewayData.x_pos, gatewayData.y_pos, gatewayData.mac);

            int n = 0;
            if (monitoringPageViewModel_Total != null)
            {
                n = monitoringPageViewModel_Total.buf_mac_list.Count;
                if (n > 0)
                {
                    for (int c = n - 1; c >= 0; c--)
                    {
                        if (monitoringPageViewModel_Total.buf_mac_list[c] != gatewayData.mac)
                        {
                            monitoringPageViewModel_Total.UpdateMultipleSensors(c);
                        }
                    }
                }
            }
        }

        #region dispose
        /// <summary>
        /// Only drops references; the control's RenderTransform is left in place. Members that read
        /// gatewayData or the page view model must not be called afterwards.
        /// </summary>
        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            // The flag is set before the fields are cleared, so a repeated call returns
            // immediately.
            this.disposed = true;
            gwNodeUserControl = null;
            monitoringPageViewModel_Total = null;
            gatewayData = null;
            group = null;
        }
        #endregion
    }
}
