/*
 * Keeps a CCTV marker on a floor map positioned, highlighted and editable, and keeps its data
 * object in sync with it. The constructor attaches a render transform to the control. The marker's
 * on-screen offset is always the stored map position multiplied by the area ratios ARX and ARY. A
 * drag runs in this order: SelectSingleNodeMove(Point) records the drag origin;
 * SelectSingleCaptureMouse registers the node in the page's selection buffers and captures the
 * mouse; SelectSingleNodeMove(Vector) moves the node and the other selected nodes;
 * SelectReleaseCaptureMouse saves the position. SelectSingleNode opens the CCTV event window, or
 * reuses it if it is already open. All selection state lives in the shared page view model, not in
 * this class.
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
using System.Windows.Media.Animation;

namespace BraveTor.ViewModels.UserControls
{
    /// <summary>
    /// Holds per-marker view state; the page view model passed to the constructor owns the
    /// selection lists that every marker reads and writes.
    /// </summary>
    internal class CCTVUserControlViewModel : BraveTor.Commons.NotifyPropertyChanged
    {
        /// <summary>
        /// The CCTV record this marker shows; its xpos/ypos are rewritten in map units whenever the
        /// drag position is synced back.
        /// </summary>
        private BraveTor.Models.CCTVDataObject _cctvData;
        private CCTVUserControl cctvUserControl;
        private MonitoringPageViewModel_Total monitoringPageViewModel_Total;
        public string NodeText
        {
            get
            {
                return this._NodeText;
            }
            set
            {
                if (this._NodeText != value)
                {
                    this._NodeText = value;
                    this.OnPropertyChanged("NodeText");
                }
            }
        }
        public CCTVDataObject cctvData
        {
            get
            {
                return this._cctvData;
            }
            set
            {
                if (this._cctvData != value)
                {
                    this._cctvData = value;
                    this.OnPropertyChanged("cctvData");
                }
            }
        }
        /// <summary>
        /// Unlike NodeText, this setter raises a notification even when the same brush is assigned
        /// again.
        /// </summary>
        public System.Windows.Media.Brush CCTV_OUTLINE_BRUSH
        {
            get
            {
                return this._CCTV_OUTLINE_BRUSH;
            }
            set
            {
                this._CCTV_OUTLINE_BRUSH = value;
                this.OnPropertyChanged("CCTV_OUTLINE_BRUSH");
            }
        }

        private int _POSITION_ANGLE;
        /// <summary>
        /// Set from cctvData.position in the constructor.
        /// </summary>
        public int POSITION_ANGLE
        {
            get
            {
                return _POSITION_ANGLE;
            }
            set
            {
                _POSITION_ANGLE = value;
                OnPropertyChanged("POSITION_ANGLE");
            }
        }
        #region for node position editable
        /// <summary>
        /// origin is the translate offset at the start of a drag; each Vector move is measured from
        /// it, not from the previous frame.
        /// </summary>
        internal System.Windows.Point origin;
        internal System.Windows.Point start;
        internal System.Windows.Media.ScaleTransform sct;
        internal System.Windows.Media.SkewTransform skt;
        internal System.Windows.Media.RotateTransform rt;
        internal System.Windows.Media.TranslateTransform tt;
        private TransformGroup group;
        /// <summary>
        /// W and H are the unscaled content size; the control's size is set to these multiplied by
        /// R.
        /// </summary>
        private double W;
        private double H;
        /// <summary>
        /// R is the node scale, ARX/ARY convert map units to screen offset, and X/Y are the current
        /// position in map units.
        /// </summary>
        internal double R;
        internal double X;
        internal double Y;
        internal double ARX;
        internal double ARY;
        internal bool isSelected;
        internal bool isErrored;
        /// <summary>
        /// Keeps the scale R given at construction; only the OriginalScale property reads or writes
        /// it afterwards.
        /// </summary>
        private double originalScale = 1;

        public double OriginalScale
        {
            get
            {
                return this.originalScale;
            }
            set
            {
                this.originalScale = value;
            }
        }
        #endregion


        #region for query
        private string _NodeText = "";
        private System.Windows.Media.Brush _CCTV_OUTLINE_BRUSH = Brushes.Transparent;
        /// <summary>
        /// Each marker creates its own query builders and uses them for its own reloads and
        /// position saves.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        #endregion

        /// <summary>
        /// Builds the transform chain, then sizes and places the control from the data. Example:
        /// with r = 0.8, w = 40, arx = 0.5 and xpos = 200, the control is 32 wide and tt.X = 100.
        /// </summary>
        internal CCTVUserControlViewModel(MonitoringPageViewModel_Total _monitoringPageViewModel_Total, CCTVUserControl _cctvUserControl, BraveTor.Models.CCTVDataObject _cctvData, double w, double h, double r, double arx, double ary)
        {
            // TransformGroup applies its children in order, so the translation comes last and its
            // offset is not affected by the scale.
            group = new System.Windows.Media.TransformGroup();
            sct = new System.Windows.Media.ScaleTransform();
            group.Children.Add(sct);
            skt = new System.Windows.Media.SkewTransform();
            group.Children.Add(skt);
            rt = new System.Windows.Media.RotateTransform();
            group.Children.Add(rt);
            tt = new System.Windows.Media.TranslateTransform();
            group.Children.Add(tt);
            _cctvUserControl.RenderTransform = group;
            // The origin is at the top-left, so scaling leaves the translate offset as the
            // position of the control's corner.
            _cctvUserControl.RenderTransformOrigin = new System.Windows.Point(0.0, 0.0);

            R = r;
            ARX = arx;
            ARY = ary;
            W = w;
            H = h;

            X = _cctvData.xpos;
            Y = _cctvData.ypos;

            sct.ScaleX = R;
            sct.ScaleY = R;

            originalScale = R;

            // The size is multiplied by R here and the ScaleTransform also applies R.
            _cctvUserControl.Width = W * R;
            _cctvUserControl.Height = H * R;
            // Map position to screen offset; every later sync divides by ARX/ARY to go back, so
            // both must be non-zero.
            tt.X = X * ARX;
            tt.Y = Y * ARY;

            cctvData = _cctvData;
            cctvUserControl = _cctvUserControl;
            monitoringPageViewModel_Total = _monitoringPageViewModel_Total;

            // Initialised last, after cctvData has been assigned.
            this.POSITION_ANGLE = this.cctvData.position;
        }

        /// <summary>
        /// Without a pointer position, resets both the drag start and the origin to the current
        /// offset and writes that offset back to the data. It does nothing if the control has no
        /// FrameworkElement parent.
        /// </summary>
        internal void SelectSingleNodeMove()
        {
            if (cctvUserControl.Parent is FrameworkElement c)
            {
                //위치 정지
                start.X = tt.X;
                start.Y = tt.Y;

                origin.X = tt.X;
                origin.Y = tt.Y;

                // Converts from screen offset to map units, e.g. tt.X = 100 with ARX = 0.5 gives X
                // = 200.
                X = tt.X / ARX;
                Y = tt.Y / ARY;

                cctvData.xpos = X;
                cctvData.ypos = Y;
            }
        }

        /// <summary>
        /// Marks this node as selected and gives it the yellow outline in both branches. The node
        /// is added to the id list and the element dictionary only when its id is not already a
        /// key, so the two stay free of duplicates.
        /// </summary>
        internal async void SelectSingleCaptureMouse()
        {
            this.isSelected = true;
            if(monitoringPageViewModel_Total != null)
            {
                if (monitoringPageViewModel_Total.buf_frameworkElement_dic.ContainsKey(cctvData.id))
                {
                    CCTV_OUTLINE_BRUSH = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["YellowBrush"];
                }
                else
                {
                    monitoringPageViewModel_Total.buf_mac_list.Add(cctvData.id);
                    CCTV_OUTLINE_BRUSH = (System.Windows.Media.Brush)Application.Current.Resources["YellowBrush"];
                    monitoringPageViewModel_Total.buf_frameworkElement_dic.Add(cctvData.id, cctvUserControl);
                }


                // Captures on whichever element the page last stored, which
                // SelectSingleNodeMove(Point) sets to this control.
                if(monitoringPageViewModel_Total.buf_frameworkElement != null)
                {
                    monitoringPageViewModel_Total.buf_frameworkElement.CaptureMouse();
                }
            } 
        }

        /// <summary>
        /// Starts a drag: it stores the press point and the current offset as the origin, syncs the
        /// data, shows the hand cursor and makes this control the page's drag element.
        /// </summary>
        internal async void SelectSingleNodeMove(System.Windows.Point position)
        {
            if (cctvUserControl.Parent is FrameworkElement c)
            {
                start = c.TranslatePoint(position, c);

                //위치 정지
                origin.X = tt.X;
                origin.Y = tt.Y;

                X = tt.X / ARX;
                Y = tt.Y / ARY;

                cctvData.xpos = X;
                cctvData.ypos = Y;

                c.Cursor = Cursors.Hand;

                if (monitoringPageViewModel_Total != null)
                {
                    monitoringPageViewModel_Total.buf_frameworkElement = cctvUserControl;
                }
            }

            // A press without Ctrl reloads the selection only when exactly one node is buffered;
            // with Ctrl held, the existing multi-selection is left as it is.
            if (Keyboard.Modifiers != ModifierKeys.Control && monitoringPageViewModel_Total != null)
            {
                if (monitoringPageViewModel_Total.buf_mac_list.Count == 1)
                {
                    monitoringPageViewModel_Total.SelectedReload();
                }
            }
        }

        /// <summary>
        /// Places this node at the origin minus the drag vector. Example: origin.X = 100 and v.X =
        /// -30 give tt.X = 130, which is X = 260 with ARX = 0.5. The same vector is then passed to
        /// every other buffered node.
        /// </summary>
        internal async void SelectSingleNodeMove(System.Windows.Vector v)
        {
            tt.X = origin.X - v.X;
            tt.Y = origin.Y - v.Y;

            X = tt.X / ARX;
            Y = tt.Y / ARY;

            cctvData.xpos = X;
            cctvData.ypos = Y;

            if(monitoringPageViewModel_Total!=null)
            {
                int n = monitoringPageViewModel_Total.buf_mac_list.Count;
                if (n > 0)
                {
                    // Walks the list from the end and passes the list index, not the id, to
                    // MoveMultipleNodes; this node's own entry is skipped because it has already
                    // moved.
                    for (int c = n - 1; c >= 0; c--)
                    {
                        if (monitoringPageViewModel_Total.buf_mac_list[c] != cctvData.id)
                        {
                            monitoringPageViewModel_Total.MoveMultipleNodes(c, v);
                        }
                    }
                }
            }
        }

        #region for event window
        /// <summary>
        /// Closes the event windows of other kinds first. It then creates the CCTV event window
        /// once, with this node's id, the page's site/building/floor, and the user id. Later calls
        /// reuse that window.
        /// </summary>
        internal async void SelectSingleNode()
        {
            if (monitoringPageViewModel_Total != null)
            {
                monitoringPageViewModel_Total.CloseOtherEventWindows(MonitoringPageViewModel_Total.EventWindowKind.CCTV);
                if (monitoringPageViewModel_Total.eventCCTV_Window == null)
                {
                    monitoringPageViewModel_Total.eventCCTV_Window = new EventCCTVWindow();
                    monitoringPageViewModel_Total.eventCCTV_WindowViewModel = new EventCCTVWindowViewModel(monitoringPageViewModel_Total.eventCCTV_Window, cctvData.id, monitoringPageViewModel_Total.SITE_NAME, monitoringPageViewModel_Total.BUILDING_NAME, monitoringPageViewModel_Total.FLOOR_NAME, monitoringPageViewModel_Total.site_id, monitoringPageViewModel_Total.building_id, monitoringPageViewModel_Total.floor_id, monitoringPageViewModel_Total.mainWindowViewModel.user.id);
                    monitoringPageViewModel_Total.eventCCTV_Window.DataContext = monitoringPageViewModel_Total.eventCCTV_WindowViewModel;
                    monitoringPageViewModel_Total.eventCCTV_Window.Owner = monitoringPageViewModel_Total.mainWindowViewModel._mainWindow;
                    monitoringPageViewModel_Total.eventCCTV_Window.Show();
                }
                else
                {
                    monitoringPageViewModel_Total.eventCCTV_WindowViewModel.VISI_EventCCTVWindow = Visibility.Visible;
                    // Not awaited, so the SelectedReload below can run before the refresh
                    // finishes.
                    Modal_UpdateAsync(cctvData.id, monitoringPageViewModel_Total.floor_id);
                }

                monitoringPageViewModel_Total.SelectedReload();
            }
        }

        /// <summary>
        /// Reloads the data for the given id from the database into the view model bound to
        /// buf_Nodes[id]. It stops there if the event window already shows that id; otherwise it
        /// passes the new data and the names to the window and refreshes it.
        /// </summary>
        private async void Modal_UpdateAsync(uint id, int floor_id)
        {
            if(monitoringPageViewModel_Total!=null)
            {
                // buf_Nodes must contain the id, and nothing happens if that control's DataContext
                // is not a CCTV view model.
                var obj = monitoringPageViewModel_Total.buf_Nodes[id].DataContext;
                if (obj is CCTVUserControlViewModel outViewmodel)
                {
                    outViewmodel.cctvData = await selectQuery_Postgre.GetCCTVDataAsync(floor_id, id);
                    // The comparison uses the freshly loaded record, so clicking the CCTV already
                    // on display does not refresh the window.
                    if (outViewmodel.cctvData.id == monitoringPageViewModel_Total.eventCCTV_WindowViewModel.cctvData.id)
                    {
                        return;
                    }
                    monitoringPageViewModel_Total.eventCCTV_WindowViewModel.cctvData = outViewmodel.cctvData;
                    monitoringPageViewModel_Total.eventCCTV_WindowViewModel.site_name = monitoringPageViewModel_Total.SITE_NAME;
                    monitoringPageViewModel_Total.eventCCTV_WindowViewModel.building_name = monitoringPageViewModel_Total.BUILDING_NAME;
                    monitoringPageViewModel_Total.eventCCTV_WindowViewModel.floor_name = monitoringPageViewModel_Total.FLOOR_NAME;
                    monitoringPageViewModel_Total.eventCCTV_WindowViewModel._floor_id = floor_id;
                    monitoringPageViewModel_Total.eventCCTV_WindowViewModel.getCameraView();
                    await monitoringPageViewModel_Total.eventCCTV_WindowViewModel.EventCCTV_WindowUpdate();
                    // Assigns the same view model back as the DataContext once the window update
                    // has completed.
                    monitoringPageViewModel_Total.buf_Nodes[id].DataContext = outViewmodel;
                } 
            }
        }
        #endregion

        /// <summary>
        /// Ends a drag: it fixes origin at the final offset, syncs map units, restores the arrow
        /// cursor and starts saving this node's position (not awaited). Each other buffered node,
        /// by index, then gets UpdateMultipleSensors.
        /// </summary>
        internal void SelectReleaseCaptureMouse()
        {
            var parent = cctvUserControl.Parent as FrameworkElement;
            origin.X = tt.X;
            origin.Y = tt.Y;

            X = tt.X / ARX;
            Y = tt.Y / ARY;

            cctvData.xpos = X;
            cctvData.ypos = Y;

            parent.Cursor = Cursors.Arrow;

            // Saves the position in map units, not the screen offset, together with the page's
            // LoginID.
            updateQuery_Postgre.SetCCTVPosAsync(cctvData.xpos, cctvData.ypos, cctvData.id, monitoringPageViewModel_Total.LoginID);

            if (monitoringPageViewModel_Total != null)
            {
                int n = monitoringPageViewModel_Total.buf_mac_list.Count;
                if (n > 0)
                {
                    for (int c = n - 1; c >= 0; c--)
                    {
                        if (monitoringPageViewModel_Total.buf_mac_list[c] != cctvData.id)
                        {
                            monitoringPageViewModel_Total.UpdateMultipleSensors(c);
                        }
                    }
                }
            }
        }
    }
}
