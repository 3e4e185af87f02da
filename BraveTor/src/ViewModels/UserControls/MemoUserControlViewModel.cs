/*
 * Drives a movable, zoomable text memo on a monitoring page. The constructor gives the control a
 * scale-then-translate render transform, copies the page's scale factors and loads text, font,
 * colours and position from the memo record. XPOS/YPOS hold the memo's centre in area coordinates.
 * They are mapped to the screen by multiplying by the area scale and subtracting half the scaled
 * size. The drag handlers move the translate, write the new centre back into the memo record,
 * share the selection through the page's buffers and, on release, save the position with the
 * update query.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;
using BraveTor.Views.UserControls;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BraveTor.ViewModels.UserControls
{
    public class MemoUserControlViewModel : NotifyPropertyChanged
    {
        //Draggable + Zooming
        private double _XPOS;
        /// <summary>
        /// The centre of the memo in area coordinates, not pixels. The screen offset is XPOS *
        /// areaScaleX minus half the scaled width.
        /// </summary>
        public double XPOS { get { return _XPOS; } set { _XPOS = value; OnPropertyChanged(nameof(XPOS)); } }

        private double _YPOS;
        public double YPOS { get { return _YPOS; } set { _YPOS = value; OnPropertyChanged(nameof(YPOS)); } }

        /// <summary>
        /// WIDTH and HEIGHT hold defaults only until setPosition or memoUserControl_Update measures
        /// the text.
        /// </summary>
        private double _WIDTH = 50;
        public double WIDTH { get { return _WIDTH; } set { _WIDTH = value; OnPropertyChanged(nameof(WIDTH)); } }

        private double _HEIGHT = 22;
        public double HEIGHT { get { return _HEIGHT; } set { _HEIGHT = value; OnPropertyChanged(nameof(HEIGHT)); } }

        private double _FONT_SIZE;

        public double FONT_SIZE { get { return _FONT_SIZE; } set { _FONT_SIZE = value; OnPropertyChanged(nameof(FONT_SIZE)); } }

        private FontWeight _FONT_WEIGHT;

        public FontWeight FONT_WEIGHT { get { return _FONT_WEIGHT; } set { _FONT_WEIGHT = value; OnPropertyChanged(nameof(FONT_WEIGHT)); } }

        private System.Windows.Media.Brush _FONT_COLOR;
        public System.Windows.Media.Brush FONT_COLOR { get { return _FONT_COLOR; } set { _FONT_COLOR = value; OnPropertyChanged(nameof(FONT_COLOR)); } }

        private System.Windows.Media.Brush _BACK_COLOR;
        public System.Windows.Media.Brush BACK_COLOR { get { return _BACK_COLOR; } set { _BACK_COLOR = value; OnPropertyChanged(nameof(BACK_COLOR)); } }

        private string _TEXT;

        public string TEXT { get { return _TEXT; } set { _TEXT = value; OnPropertyChanged(nameof(TEXT)); } }

        private bool _isSelected;
        public bool isSelected { get { return _isSelected; } set { _isSelected = value; OnPropertyChanged(nameof(isSelected)); } }

        /// <summary>
        /// Saves the memo position when a drag is released.
        /// </summary>
        private BraveTor.DataBaseQueryBuilding.UpdateQuery_Postgre updateQuery_Postgre = new DataBaseQueryBuilding.UpdateQuery_Postgre();

        private MemoUserControl _memoUserControl;

        /// <summary>
        /// Provides the scales, the selection buffers, the edit panel visibility and the user id
        /// used when saving.
        /// </summary>
        internal MonitoringPageViewModel_Total _monitoringPageViewModel_Total;

        /// <summary>
        /// The drag handlers write xpos/ypos straight into this record, so it always holds the
        /// latest centre.
        /// </summary>
        internal MemoDataObject _memoData;

        private double nodeScale = 0;

        /// <summary>
        /// These are copied by value at construction, so later changes to the page's area scale are
        /// not seen here.
        /// </summary>
        internal double areaScaleX = 0;
        internal double areaScaleY = 0;

        /// <summary>
        /// origin is the translate at drag start. The vector overload of SelectSingleNodeMove
        /// offsets from it.
        /// </summary>
        internal Point origin, start;
        private TransformGroup group;
        internal System.Windows.Media.ScaleTransform sct;
        internal TranslateTransform tt;

        internal MemoUserControlViewModel(MonitoringPageViewModel_Total monitoringPageViewModel_Total, MemoUserControl memoUserControl, MemoDataObject memoData)
        {
            // Scale is added before translate, so the translate moves the control in unscaled page
            // units. With origin (0,0) the scaling happens about the top-left corner.
            group = new TransformGroup();
            sct = new ScaleTransform();
            group.Children.Add(sct);
            tt = new TranslateTransform();
            group.Children.Add(tt);
            memoUserControl.RenderTransform = group;
            memoUserControl.RenderTransformOrigin = new Point(0.0, 0.0);

            _memoUserControl = memoUserControl;

            _monitoringPageViewModel_Total = monitoringPageViewModel_Total;

            _memoData = memoData;

            sct.ScaleX = _monitoringPageViewModel_Total.nodeScale;
            sct.ScaleY = _monitoringPageViewModel_Total.nodeScale;

            this.nodeScale = _monitoringPageViewModel_Total.nodeScale;

            this.areaScaleX = _monitoringPageViewModel_Total.areaScaleX;
            this.areaScaleY = _monitoringPageViewModel_Total.areaScaleY;

            this.TEXT = memoData.text;
            this.FONT_SIZE = memoData.font_size;
            this.FONT_WEIGHT = this.getFontWeight(memoData.font_weight);
            this.FONT_COLOR = this.getColor(memoData.font_color);
            this.BACK_COLOR = this.getColor(memoData.back_color);
            this.XPOS = memoData.xpos;
            this.YPOS = memoData.ypos;
            // This must run after TEXT, FONT_SIZE and XPOS/YPOS are set, because it reads all of
            // them.
            this.setPosition();
        }

        public void setPosition()
        {
            // The text is measured in Helvetica at FONT_SIZE, and the brush does not change the
            // measured size. FormattedText throws on null text, so the memo text must not be null.
            FormattedText formatted_text = new FormattedText(this.TEXT, CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight, new Typeface("Helvetica"), this.FONT_SIZE, (System.Windows.Media.Brush)Application.Current.Resources["WhiteBrush"]);

            // The width has a floor of 70. Text 40 wide gives 70 and text 80 wide gives 100. The
            // two branches meet at 70 when the text is 50 wide.
            if (formatted_text.Width < 50)
            {
                this.WIDTH = 70;
            }
            else
            {
                this.WIDTH = formatted_text.Width + 20;
            }
            this.HEIGHT = formatted_text.Height + 6;

            // set translate transform
            tt.X = this.XPOS * this.areaScaleX - (this.WIDTH * sct.ScaleX / 2);
            // The translate puts the memo's centre on its area point. For example, XPOS 100,
            // areaScaleX 2, WIDTH 70 and scale 1 give tt.X = 200 - 35 = 165. Y is computed the
            // same way.
            tt.Y = this.YPOS * this.areaScaleY - (this.HEIGHT * sct.ScaleY / 2);
        }

        /// <summary>
        /// Reloads the fields and the size from _memoData but does not touch tt, so the control
        /// stays where it is until setPosition runs.
        /// </summary>
        internal void memoUserControl_Update()
        {
            this.TEXT = _memoData.text;
            this.FONT_SIZE = _memoData.font_size;
            this.FONT_WEIGHT = this.getFontWeight(_memoData.font_weight);
            this.FONT_COLOR = this.getColor(_memoData.font_color);
            this.BACK_COLOR = this.getColor(_memoData.back_color);
            this.XPOS = _memoData.xpos;
            this.YPOS = _memoData.ypos;

            FormattedText formatted_text = new FormattedText(this.TEXT, CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight, new Typeface("Helvetica"), this.FONT_SIZE, (System.Windows.Media.Brush)Application.Current.Resources["WhiteBrush"]);

            if (formatted_text.Width < 50)
            {
                this.WIDTH = 70;
            }
            else
            {
                this.WIDTH = formatted_text.Width + 20;
            }
            this.HEIGHT = formatted_text.Height + 6;
        }

        //------------------------------------------------------------------------------------------------------
        //DraggedSingle_Start
        //------------------------------------------------------------------------------------------------------
        internal async void SelectSingleNode()
        {
            // Reloads the page selection first, then shows the memo edit panel.
            _monitoringPageViewModel_Total.SelectedReload();

            _monitoringPageViewModel_Total.VISI_MEMO_EDIT = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Starts a drag at the press point. Translating a point from the page to the page itself
        /// leaves it unchanged, so start is the press position.
        /// </summary>
        internal async void SelectSingleNodeMove(System.Windows.Point position)
        {
            FrameworkElement _page = _memoUserControl.Parent as FrameworkElement;

            if (_page != null)
            {
                start = _page.TranslatePoint(position, _page);
                origin = new Point(tt.X, tt.Y);
                // This is the inverse of setPosition. With tt.X 165, WIDTH 70, scale 1 and
                // areaScaleX 2, the centre is (165 + 35) / 2 = 100.
                this.XPOS = (tt.X + this.WIDTH * sct.ScaleX/2) / this.areaScaleX;
                this.YPOS = (tt.Y + this.HEIGHT * sct.ScaleY/2) / this.areaScaleY;

                _memoData.xpos = this.XPOS;
                _memoData.ypos = this.YPOS;

                _page.Cursor = System.Windows.Input.Cursors.Hand;
                if (_monitoringPageViewModel_Total != null)
                {
                    // Marks this control as the element that SelectSingleCaptureMouse will
                    // capture.
                    _monitoringPageViewModel_Total.buf_frameworkElement = _memoUserControl;
                }

            }

            // SelectedReload runs only on a press without Control while exactly one item is
            // buffered. With Control held, the buffer is left as it is.
            if(System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Control)
            {
                if(_monitoringPageViewModel_Total != null)
                {
                    if (_monitoringPageViewModel_Total.buf_mac_list.Count == 1)
                    {
                        _monitoringPageViewModel_Total.SelectedReload();
                    }
                }
            }
        }

        /// <summary>
        /// v is subtracted from origin, so the caller passes the press point minus the current
        /// point. For origin (165,80) and v (-10,5), tt becomes (175,75).
        /// </summary>
        internal async void SelectSingleNodeMove(System.Windows.Vector v)
        {
            tt.X = origin.X - (v.X);
            tt.Y = origin.Y - (v.Y);
            this.XPOS = (tt.X + this.WIDTH * sct.ScaleX / 2) / this.areaScaleX;
            this.YPOS = (tt.Y + this.HEIGHT * sct.ScaleY / 2) / this.areaScaleY;

            _memoData.xpos = this.XPOS;
            _memoData.ypos = this.YPOS;

            int cnt = 0;

            if (_monitoringPageViewModel_Total != null)
            {
                cnt = _monitoringPageViewModel_Total.buf_mac_list.Count;

                if (cnt > 0)
                {
                    // Moves every other buffered item by its index with the same vector. This memo
                    // is skipped by id because its own translate is already set. The loop runs
                    // backwards over the list.
                    for (int i = cnt - 1; i >= 0; i--)
                    {
                        if (_monitoringPageViewModel_Total.buf_mac_list[i] != _memoData.id)
                        {
                            _monitoringPageViewModel_Total.MoveMultipleNodes(i, v);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-bases start and origin on the current translate, so the next vector move begins from
        /// here. This only happens when the control has a FrameworkElement parent.
        /// </summary>
        internal async void SelectSingleNodeMove()
        {
            FrameworkElement _page = _memoUserControl.Parent as FrameworkElement;

            if (_page != null)
            {
                start = new Point(tt.X, tt.Y);
                origin = new Point(tt.X, tt.Y);
                this.XPOS = (tt.X + this.WIDTH * sct.ScaleX / 2) / this.areaScaleX;
                this.YPOS = (tt.Y + this.HEIGHT * sct.ScaleY / 2) / this.areaScaleY;

                _memoData.xpos = this.XPOS;
                _memoData.ypos = this.YPOS;
            }
        }

        internal async void SelectSingleCaptureMouse()
        {
            this.isSelected = true;

            if (_monitoringPageViewModel_Total != null)
            {
                // The dictionary key check keeps the id out of both buffers the second time, so
                // buf_mac_list gets no duplicates either.
                if (_monitoringPageViewModel_Total.buf_frameworkElement_dic.ContainsKey(_memoData.id) == false)
                {
                    _monitoringPageViewModel_Total.buf_mac_list.Add(_memoData.id);
                    _monitoringPageViewModel_Total.buf_frameworkElement_dic.Add(_memoData.id, _memoUserControl);
                }

                if (_monitoringPageViewModel_Total.buf_frameworkElement != null)
                {
                    // This captures buf_frameworkElement, which is the element last set by a
                    // press, and not necessarily this control.
                    _monitoringPageViewModel_Total.buf_frameworkElement.CaptureMouse();
                }
            }
        }

        /// <summary>
        /// Ends a drag. It fixes origin and the centre at the final translate, restores the cursor,
        /// saves this memo's position and then updates each other buffered item.
        /// </summary>
        internal async void SelectReleaseCaptureMouse()
        {
            FrameworkElement _page = _memoUserControl.Parent as FrameworkElement;

            origin = new Point(tt.X, tt.Y);
            this.XPOS = (tt.X + this.WIDTH * sct.ScaleX / 2) / this.areaScaleX;
            this.YPOS = (tt.Y + this.HEIGHT * sct.ScaleY / 2) / this.areaScaleY;

            _memoData.xpos = this.XPOS;
            _memoData.ypos = this.YPOS;

            _page.Cursor = System.Windows.Input.Cursors.Arrow;

            // The returned task is not awaited, so the loop below runs while the save is still
            // pending.
            updateQuery_Postgre.SetMemoPosAsync(_memoData.xpos, _memoData.ypos, _memoData.id, _monitoringPageViewModel_Total.mainWindowViewModel.user.id);

            int cnt = 0;

            if (_monitoringPageViewModel_Total != null)
            {
                cnt = _monitoringPageViewModel_Total.buf_mac_list.Count;

                if (cnt > 0)
                {
                    for (int i = cnt - 1; i >= 0; i--)
                    {
                        if (_monitoringPageViewModel_Total.buf_mac_list[i] != _memoData.id)
                        {
                            _monitoringPageViewModel_Total.UpdateMultipleSensors(i);
                        }
                    }
                }
            }
        }

        //------------------------------------------------------------------------------------------------------
        //DraggedSingle_End
        //------------------------------------------------------------------------------------------------------

        private FontWeight getFontWeight(string weight)
        {
            // Any other value, null included, gives Bold.
            if (weight == "Light")
                return FontWeights.Light;
            else if (weight == "Normal")
                return FontWeights.Normal;

            return FontWeights.Bold;
        }

        private System.Windows.Media.Brush getColor(string color)
        {
            // Unknown or null names give Transparent. DimBlue builds a new brush on each call,
            // while the other names return the shared brushes from Brushes.
            if (color == "Black")
                return System.Windows.Media.Brushes.Black;
            else if (color == "White")
                return System.Windows.Media.Brushes.White;
            else if (color == "Red")
                return System.Windows.Media.Brushes.Red;
            else if (color == "Orange")
                return System.Windows.Media.Brushes.Orange;
            else if (color == "Yellow")
                return System.Windows.Media.Brushes.Yellow;
            else if (color == "Green")
                return System.Windows.Media.Brushes.Green;
            else if (color == "Blue")
                return System.Windows.Media.Brushes.Blue;
            else if (color == "DimBlue")
                return new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x00, 0x20, 0x60));
            else if (color == "Purple")
                return System.Windows.Media.Brushes.Purple;
            else
                return System.Windows.Media.Brushes.Transparent;


        }
    }
}
