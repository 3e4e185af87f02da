/*
 * A view model that places one tag gateway marker on a monitoring canvas, exposes its data as
 * bindable properties, and handles selecting and dragging it. Position is kept in area units in
 * XPOS/YPOS and turned into pixels by multiplying by per-axis area scales into a translate
 * transform; dragging reverses this by dividing the translate offset and writes the result back
 * into the shared gateway data object. Multi-node dragging works through selection state on the
 * monitoring page view model, a MAC list and a control dictionary, which this model joins on
 * capture and walks on move and release. The vector move overload offsets from origin, so one of
 * the other move overloads or a release must record origin before a drag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BraveTor.Commons;
using BraveTor.Models;
using BraveTor.Views.UserControls;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.Windows;

namespace BraveTor.ViewModels.UserControls
{
    

    public class TagGatewayUserControlViewModel : NotifyPropertyChanged
    {
        #region private variable area

        /// <summary>
        /// Backing value for INFO_SCALE, which the first constructor sets to the reciprocal of the
        /// node scale.
        /// </summary>
        private double _INFO_SCALE;

        /// <summary>
        /// Horizontal label offset that gwNodeUserControl_Update computes from the measured width
        /// of NodeText.
        /// </summary>
        private double _NodeText_Xpos;

        private double _contentWidth;
        private double _contentHeight;

        private double _nodeScale;

        /// <summary>
        /// Pixels per area unit on each axis: setPosition multiplies by these, and the drag methods
        /// divide by them, so a zero scale gives infinite or NaN area positions.
        /// </summary>
        internal double _areaScaleX;
        internal double _areaScaleY;

        /// <summary>
        /// Translate offset at the start of the current drag; SelectSingleNodeMove(Vector) computes
        /// new offsets relative to it.
        /// </summary>
        internal Point origin;
        internal Point start;

        /// <summary>
        /// Holds the scale first and the translate second, so the translate offset is applied in
        /// parent pixels and is not multiplied by the node scale.
        /// </summary>
        private TransformGroup group;
        internal ScaleTransform sct;
        internal TranslateTransform tt;

        /// <summary>
        /// Raises a change notification only when the text actually differs.
        /// </summary>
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

        private MainWindowViewModel _mainWindowViewModel;

        private TagGatewayUserControl _tagGatewayUserControl;

        /// <summary>
        /// Left null by the second constructor; several methods check it before using the page's
        /// selection state.
        /// </summary>
        internal MonitoringPageViewModel_Total _monitoringPageViewModel_Total;

        /// <summary>
        /// Gateway data shared with the page; every drag step writes the converted area position
        /// back into its xpos and ypos.
        /// </summary>
        internal TagGatewayDataObject _tagGatewayData;

        #endregion


        #region public variable area

        private Visibility _VISIBILITY_ICON;
        public Visibility VISIBILITY_ICON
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

        private double _XPOS;
        public double XPOS
        {
            get { return _XPOS; }
            set
            {
                _XPOS = value;
                OnPropertyChanged("XPOS");
            }
        }
        private double _YPOS;
        public double YPOS
        {
            get { return _YPOS; }
            set
            {
                _YPOS = value;
                OnPropertyChanged("YPOS");
            }
        }

        private string _SETUP_ID;
        public string SETUP_ID
        {
            get { return _SETUP_ID; }
            set
            {
                _SETUP_ID = value;
                OnPropertyChanged("SETUP_ID");
            }
        }

        private string _ID;
        public string ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }

        private string _USE_YN;
        public string USE_YN
        {
            get { return _USE_YN; }
            set
            {
                _USE_YN = value;
                OnPropertyChanged("USE_YN");
            }
        }

        private string _TYPE;
        public string TYPE
        {
            get { return _TYPE; }
            set
            {
                _TYPE = value;
                OnPropertyChanged("TYPE");
            }
        }

        private string _STRCT_NAME;
        public string STRCT_NAME
        {
            get { return _STRCT_NAME; }
            set
            {
                _STRCT_NAME = value;
                OnPropertyChanged("STRCT_NAME");
            }
        }

        private string _DEVICE_SE;
        public string DEVICE_SE
        {
            get { return _DEVICE_SE; }
            set
            {
                _DEVICE_SE = value;
                OnPropertyChanged("DEVICE_SE");
            }
        }

        private string _CODE;
        public string CODE
        {
            get { return _CODE; }
            set
            {
                _CODE = value;
                OnPropertyChanged("CODE");
            }
        }

        private string _TYPE_NAME;
        public string TYPE_NAME
        {
            get { return _TYPE_NAME; }
            set
            {
                _TYPE_NAME = value;
                OnPropertyChanged("TYPE_NAME");
            }
        }

        private string _MAC;
        public string MAC
        {
            get { return _MAC; }
            set
            {
                _MAC = value;
                OnPropertyChanged("MAC");
            }
        }

        private string _NAME;
        public string NAME
        {
            get { return _NAME; }
            set
            {
                _NAME = value;
                OnPropertyChanged("NAME");
            }
        }

        private int _TOTAL;
        public int TOTAL
        {
            get { return _TOTAL; }
            set
            {
                _TOTAL = value;
                OnPropertyChanged("TOTAL");
            }
        }
        private int _INDOOR;
        public int INDOOR
        {
            get { return _INDOOR; }
            set
            {
                _INDOOR = value;
                OnPropertyChanged("INDOOR");
            }
        }
        private int _OUTDOOR;
        public int OUTDOOR
        {
            get { return _OUTDOOR; }
            set
            {
                _OUTDOOR = value;
                OnPropertyChanged("OUTDOOR");
            }
        }

        private int _ALARM;
        public int ALARM
        {
            get { return _ALARM; }
            set
            {
                _ALARM = value;
                OnPropertyChanged("ALARM");
            }
        }

        private int _DROP;
        public int DROP
        {
            get { return _DROP; }
            set
            {
                _DROP = value;
                OnPropertyChanged("DROP");
            }
        }

        private int _STATUS;
        public int STATUS
        {
            get { return _STATUS; }
            set
            {
                _STATUS = value;
                OnPropertyChanged("STATUS");
            }
        }

        private bool _isSelected;
        public bool isSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("isSelected");
            }
        }

        public double INFO_SCALE
        {
            get
            {
                return _INFO_SCALE;
            }
            set
            {
                _INFO_SCALE = value;
                OnPropertyChanged("INFO_SCALE");
            }
        }

        /// <summary>
        /// The default equals what the constructor computes for a node scale of 1: -150 + 38 * 1 /
        /// 2 = -131.
        /// </summary>
        private Thickness _INFO_MARGIN = new Thickness(-131, -170, 0, 0);
        public Thickness INFO_MARGIN
        {
            get
            {
                return _INFO_MARGIN;
            }
            set
            {
                _INFO_MARGIN = value;
                OnPropertyChanged("INFO_MARGIN");
            }
        }

        /// <summary>
        /// Toggled between Hidden and Visible by SelectSingleNode.
        /// </summary>
        private Visibility _VISI_AP = Visibility.Hidden;
        public Visibility VISI_AP
        {
            get
            {
                return _VISI_AP;
            }
            set
            {
                _VISI_AP = value;
                OnPropertyChanged("VISI_AP");
            }
        }

        /// <summary>
        /// Hidden unless the second constructor makes it visible.
        /// </summary>
        private Visibility _VISI_NAME = Visibility.Hidden;
        public Visibility VISI_NAME
        {
            get
            {
                return _VISI_NAME;
            }
            set
            {
                _VISI_NAME = value;
                OnPropertyChanged("VISI_NAME");
            }
        }

        public double NodeText_Xpos
        {
            get { return _NodeText_Xpos; }
            set
            {
                if (_NodeText_Xpos != value)
                {
                    _NodeText_Xpos = value;
                    OnPropertyChanged("NodeText_Xpos");
                }
            }
        }

        private string _NodeText = "";

        /// <summary>
        /// Used on mouse release to store this gateway's position by MAC.
        /// </summary>
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();

        public ICommand DeviceStatusCommand { get; set; }

        #endregion
        /// <summary>
        /// Builds a marker from a gateway data object: it attaches the transforms, applies the node
        /// scale, copies the data into bindable properties and places the marker; STATUS and
        /// NodeText are filled in later by gwNodeUserControl_Update.
        /// </summary>
        public TagGatewayUserControlViewModel(
                                              MonitoringPageViewModel_Total monitoringPageViewModel_Total,
                                              TagGatewayUserControl tagGatewayUserControl,
                                              TagGatewayDataObject tagGatewayData,
                                              double contentWidth,
                                              double contentHeight,
                                              double nodeScale,
                                              double areaScaleX,
                                              double areaScaleY)
        {
            group = new TransformGroup();
            sct = new ScaleTransform();
            group.Children.Add(sct);
            tt = new TranslateTransform();
            group.Children.Add(tt);
            tagGatewayUserControl.RenderTransform = group;
            // Scaling about the top-left corner keeps that corner at the translate offset whatever
            // the node scale is.
            tagGatewayUserControl.RenderTransformOrigin = new System.Windows.Point(0.0, 0.0);

            _mainWindowViewModel = monitoringPageViewModel_Total.mainWindowViewModel;

            _tagGatewayUserControl = tagGatewayUserControl;
            _monitoringPageViewModel_Total = monitoringPageViewModel_Total;
            _tagGatewayData = tagGatewayData;

            DeviceStatusCommand = new RelayCommand<object>(CmdDeviceStatusList, null);

            _contentWidth = contentWidth;
            _contentHeight = contentHeight;

            sct.ScaleX = nodeScale;
            sct.ScaleY = nodeScale;
            // The reciprocal of the node scale, e.g. a scale of 2 gives 0.5.
            INFO_SCALE = (1 / sct.ScaleX);
            // The left margin grows by half of 38 times the scale, e.g. a scale of 2 gives -150 +
            // 38 = -112; the top stays -170.
            INFO_MARGIN = new Thickness((-150 + ((36 + 2) * sct.ScaleX / 2)), -170, 0, 0);
            
            _nodeScale = nodeScale;


            _areaScaleX = areaScaleX;
            _areaScaleY = areaScaleY;

            NAME = tagGatewayData.name;
            MAC = tagGatewayData.mac.ToString();
            TYPE = tagGatewayData.type;
            XPOS = tagGatewayData.xpos;
            YPOS = tagGatewayData.ypos;
            INDOOR = tagGatewayData.indoor;
            ALARM = tagGatewayData.alarm;
            DROP = tagGatewayData.drop;

            // Must run after XPOS, YPOS and both area scales are set, since it reads all four.
            setPosition();
        }

        /// <summary>
        /// Builds a marker from plain values without a page or a data object, so the command
        /// handler, which needs the main window model, does nothing, and the methods that touch the
        /// gateway data are not usable on this instance; the name label is made visible.
        /// </summary>
        public TagGatewayUserControlViewModel(
                TagGatewayUserControl tagGatewayUserControl,
                string name,
                string type,
                double xpos,
                double ypos,
                double contentWidth,
                double contentHeight,
                double areaScaleX,
                double areaScaleY,
                double nodeScale)
        {
            group = new TransformGroup();
            sct = new ScaleTransform();
            group.Children.Add(sct);
            tt = new TranslateTransform();
            group.Children.Add(tt);
            tagGatewayUserControl.RenderTransform = group;
            tagGatewayUserControl.RenderTransformOrigin = new System.Windows.Point(0.0, 0.0);

            _tagGatewayUserControl = tagGatewayUserControl;

            _contentWidth = contentWidth;
            _contentHeight = contentHeight;

            sct.ScaleX = nodeScale;
            sct.ScaleY = nodeScale;

            _nodeScale = nodeScale;


            _areaScaleX = areaScaleX;
            _areaScaleY = areaScaleY;

            NAME = name;
            TYPE = type;
            XPOS = xpos;
            YPOS = ypos;

            setPosition();

            VISI_NAME = Visibility.Visible;
        }

        #region for Command
        /// <summary>
        /// Maps the command parameter to a list kind: 1 Normal, 2 Indoor, 3 Drop, 4 Alarm.
        /// Convert.ToInt32 turns null into 0 and parses numeric strings such as "3", so null and
        /// any other number open nothing; a non-numeric string throws a FormatException.
        /// </summary>
        private void CmdDeviceStatusList(object para)
        {
            if (_mainWindowViewModel != null)
            {
                int paraN = Convert.ToInt32(para);
                
                if (paraN == 1)
                {
                    _mainWindowViewModel.openTagUserListWindow(this, "Normal");
                }
                else if (paraN == 2)
                {
                    _mainWindowViewModel.openTagUserListWindow(this, "Indoor");
                }
                else if (paraN == 3)
                {
                    _mainWindowViewModel.openTagUserListWindow(this, "Drop");
                }
                else if (paraN == 4)
                {
                    _mainWindowViewModel.openTagUserListWindow(this, "Alarm");
                }
            }
        }
        #endregion

        /// <summary>
        /// Converts area units to pixels, e.g. XPOS 100 with an X area scale of 1.5 puts the marker
        /// at 150.
        /// </summary>
        public void setPosition()
        {
            tt.X = XPOS * _areaScaleX;
            tt.Y = YPOS * _areaScaleY;
        }

        /// <summary>
        /// Refreshes STATUS and chooses the label from the page's display mode: 0 shows none, 1
        /// shows the name and 2 the MAC. Any other mode returns before the label text and its
        /// offset change, although STATUS is still updated.
        /// </summary>
        internal void gwNodeUserControl_Update()
        {
            STATUS = _tagGatewayData.status;
            if (_monitoringPageViewModel_Total.deviceInfoText == 0)
            {
                NodeText = "";
            }
            else if (_monitoringPageViewModel_Total.deviceInfoText == 1)
            {
                NodeText = _tagGatewayData.name;
            }
            else if (_monitoringPageViewModel_Total.deviceInfoText == 2)
            {
                NodeText = _tagGatewayData.mac.ToString();
            }
            else
            {
                return;
            }
            // Measures the label with the same font and size the label is expected to use, so that
            // the width below matches what is drawn.
            var formattedText = new FormattedText(
                NodeText,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface("Helvetica"), // 사용할 폰트 설정
                13, // 폰트 크기 설정
                (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["WhiteBrush"] // 텍스트 색상 설정
            );

            // Centres the label around 19 pixels from the left, with 2 pixels of padding on each
            // side, e.g. a width of 50 gives -(54 / 2) + 19 = -8.
            NodeText_Xpos = -((formattedText.Width + 4) / 2) + 19;
        }

        /// <summary>
        /// Raises the element above all its siblings by setting its Z index to one more than the
        /// highest sibling index, e.g. siblings at 0 and 3 give 4.
        /// </summary>
        private void BringToFront(FrameworkElement element)
        {
            if (element == null) return;
            var parent = element.Parent as Panel;
            // With a single child the sibling set is empty, and Max would throw on an empty
            // sequence.
            if (parent == null || parent.Children.Count == 1) return;

            var maxZIndex = parent.Children
                                 .OfType<UIElement>()
                                 .Where(x => x != element)
                                 .Select(x => Panel.GetZIndex(x))
                                 .Max() + 1;

            Panel.SetZIndex(element, maxZIndex);
        }

        /// <summary>
        /// Starts a drag from the current offset without a pointer position: it sets start and
        /// origin to the translate offset and syncs the area position from it.
        /// </summary>
        internal void SelectSingleNodeMove()
        {
            if ((FrameworkElement)_tagGatewayUserControl.Parent != null)
            {
                start = new Point(tt.X, tt.Y);
                origin = new Point(tt.X, tt.Y);

                // Pixels back to area units, e.g. 150 / 1.5 = 100.
                XPOS = tt.X / _areaScaleX;
                YPOS = tt.Y / _areaScaleY;
                _tagGatewayData.xpos = XPOS;
                _tagGatewayData.ypos = YPOS;
            }
        }

        /// <summary>
        /// Toggles the selection overlay, bringing the marker to the top only when it is being
        /// shown, and then lets the page reload its selection view in both cases.
        /// </summary>
        internal void SelectSingleNode()
        {
            if (VISI_AP != Visibility.Visible)
            {
                BringToFront(_tagGatewayUserControl);
                VISI_AP = Visibility.Visible;
            }
            else
            {
                VISI_AP = Visibility.Hidden;
            }
            _monitoringPageViewModel_Total.SelectedReload();
        }

        /// <summary>
        /// Starts a pointer drag: it records the offset that the vector overload moves from, shows
        /// the hand cursor and registers this control as the page's buffered element, which
        /// SelectSingleCaptureMouse later captures the mouse for.
        /// </summary>
        internal void SelectSingleNodeMove(Point position)
        {
            var f = (FrameworkElement)_tagGatewayUserControl.Parent;
            if (f != null)
            {
                // The source and target of TranslatePoint are the same element, so start equals
                // the given position.
                start = f.TranslatePoint(position, f);
                origin = new Point(tt.X, tt.Y);

                XPOS = tt.X / _areaScaleX;
                YPOS = tt.Y / _areaScaleY;
                _tagGatewayData.xpos = XPOS;
                _tagGatewayData.ypos = YPOS;

                f.Cursor = Cursors.Hand;

                if (_monitoringPageViewModel_Total != null)
                {
                    _monitoringPageViewModel_Total.buf_frameworkElement = _tagGatewayUserControl;

                }
            }

            //아무것도 안누르고, 이동만 한 경우
            if (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Control)
            {
                // Reached for any modifier state other than Control alone, Ctrl+Shift included;
                // the reload happens only when the selection holds exactly one MAC.
                if (_monitoringPageViewModel_Total != null)
                {
                    if (_monitoringPageViewModel_Total.buf_mac_list.Count == 1)
                    {
                        _monitoringPageViewModel_Total.SelectedReload();
                    }
                }
            }
        }

        /// <summary>
        /// Moves this marker to origin minus v, e.g. origin (200, 100) with v (-30, 10) gives (230,
        /// 90). It then asks the page to move every other selected node by index with the same
        /// vector, skipping the entry that matches this gateway's MAC.
        /// </summary>
        internal void SelectSingleNodeMove(Vector v)
        {
            tt.X = this.origin.X - v.X;
            tt.Y = this.origin.Y - v.Y;

            XPOS = tt.X / _areaScaleX;
            YPOS = tt.Y / _areaScaleY;
            _tagGatewayData.xpos = XPOS;
            _tagGatewayData.ypos = YPOS;

            int cnt = 0;
            if (_monitoringPageViewModel_Total != null)
            {
                cnt = _monitoringPageViewModel_Total.buf_mac_list.Count;
                if (cnt > 0)
                {
                    for (int i = cnt - 1; i >= 0; i--)
                    {
                        if (_monitoringPageViewModel_Total.buf_mac_list[i] != _tagGatewayData.mac)
                        {
                            _monitoringPageViewModel_Total.MoveMultipleNodes(i, v);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the node as selected and adds it to the page selection. The MAC and the control
        /// are added together only when the MAC is not yet a key, which keeps the list and the
        /// dictionary in step and avoids the duplicate-key exception that Dictionary.Add throws.
        /// </summary>
        internal void SelectSingleCaptureMouse()
        {
            isSelected = true;

            if (_monitoringPageViewModel_Total != null)
            {
                if (!_monitoringPageViewModel_Total.buf_frameworkElement_dic.ContainsKey(_tagGatewayData.mac))
                {
                    _monitoringPageViewModel_Total.buf_mac_list.Add(_tagGatewayData.mac);
                    _monitoringPageViewModel_Total.buf_frameworkElement_dic.Add(_tagGatewayData.mac, _tagGatewayUserControl);
                }

                // Captures the mouse for whatever element was last buffered by
                // SelectSingleNodeMove(Point), so that call must come first for this node to
                // receive the capture.
                if (_monitoringPageViewModel_Total.buf_frameworkElement != null)
                {
                    _monitoringPageViewModel_Total.buf_frameworkElement.CaptureMouse();
                }
            }
            
        }

        /// <summary>
        /// Ends a drag: it fixes origin at the final offset, syncs the area position, restores the
        /// arrow cursor and sends the new position to the database by MAC. It then asks the page to
        /// update each other selected node by its index in the selection list.
        /// </summary>
        internal void SelectReleaseCaptureMouse()
        {
            FrameworkElement f = (FrameworkElement)_tagGatewayUserControl.Parent;
            origin = new Point(tt.X, tt.Y);

            XPOS = tt.X / _areaScaleX;
            YPOS = tt.Y / _areaScaleY;
            _tagGatewayData.xpos = XPOS;
            _tagGatewayData.ypos = YPOS;

            f.Cursor = Cursors.Arrow;
            updateQuery_Postgre.SetTagGWPosAsync(_tagGatewayData.xpos, _tagGatewayData.ypos, _tagGatewayData.mac);

            int cnt = 0;
            if (_monitoringPageViewModel_Total != null)
            {
                cnt = _monitoringPageViewModel_Total.buf_mac_list.Count;

                if (cnt > 0)
                {
                    for (int i = cnt - 1; i >= 0; i--)
                    {
                        if (_monitoringPageViewModel_Total.buf_mac_list[i] != _tagGatewayData.mac)
                        {
                            _monitoringPageViewModel_Total.UpdateMultipleSensors(i);
                        }
                    }
                }
            }
        }
    }
}
