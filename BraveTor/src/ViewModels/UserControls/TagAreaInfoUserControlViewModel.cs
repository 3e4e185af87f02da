/*
 * Drives a small area bubble shown over a map. It copies one area's counts and bubble position
 * into bound properties, sizes the bubble from its name, and places it with a scale-then-translate
 * transform on the control. Three constructors accept different owning view models, and each reads
 * that owner's node and area scales. The first two also wire clicks: the count buttons open a tag
 * user list through the main window view model, and the name button loads a building or floor map
 * into the monitoring page. Clicking the background toggles the detail panel and lifts the control
 * above its siblings.
 */
using BraveTor.Commons;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.UserControls;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BraveTor.ViewModels.UserControls
{
    public class TagAreaInfoUserControlViewModel : NotifyPropertyChanged
    {
        private double _XPOS;
        public double XPOS
        {
            get { return _XPOS; }
            set { _XPOS = value; OnPropertyChanged("XPOS"); }
        }
        private double _YPOS;
        public double YPOS
        {
            get { return _YPOS; }
            set { _YPOS = value; OnPropertyChanged("YPOS"); }
        }
        private int _LEVEL;
        public int LEVEL
        {
            get { return _LEVEL; }
            set { _LEVEL = value; OnPropertyChanged("LEVEL"); }
        }
        private int _ID;
        public int ID
        {
            get { return _ID; }
            set { _ID = value; OnPropertyChanged("ID"); }
        }

        private string _NAME;
        public string NAME
        {
            get { return _NAME; }
            set { _NAME = value; OnPropertyChanged("NAME"); }
        }
        private string _MAP_NAME;
        public string MAP_NAME
        {
            get { return _MAP_NAME; }
            set { _MAP_NAME = value; OnPropertyChanged("MAP_NAME"); }
        }
        private int _TOTAL;
        public int TOTAL
        {
            get { return _TOTAL; }
            set { _TOTAL = value; OnPropertyChanged("TOTAL"); }
        }
        private int _INDOOR;
        public int INDOOR
        {
            get { return _INDOOR; }
            set { _INDOOR = value; OnPropertyChanged("INDOOR"); }
        }
        private int _OUTDOOR;
        public int OUTDOOR
        {
            get { return _OUTDOOR; }
            set { _OUTDOOR = value; OnPropertyChanged("OUTDOOR"); }
        }
        private int _ALARM;
        public int ALARM
        {
            get { return _ALARM; }
            set { _ALARM = value; OnPropertyChanged("ALARM"); }
        }
        private int _DROP;
        public int DROP
        {
            get { return _DROP; }
            set { _DROP = value; OnPropertyChanged("DROP"); }
        }
        private bool _ALARM_YN;
        public bool ALARM_YN
        {
            get { return _ALARM_YN; }
            set { _ALARM_YN = value; OnPropertyChanged("ALARM_YN"); }
        }
        /// <summary>
        /// Starts hidden, and the background click handler flips it between Visible and Hidden, so
        /// the detail panel appears only after a first click.
        /// </summary>
        private Visibility _VISI_AREA = Visibility.Hidden;
        public Visibility VISI_AREA
        {
            get { return _VISI_AREA; }
            set { _VISI_AREA = value; OnPropertyChanged("VISI_AREA"); }
        }
        /// <summary>
        /// WIDTH and HEIGHT start at 50, but every constructor calls setPosition, which overwrites
        /// both, so these defaults matter only before that call.
        /// </summary>
        private double _WIDTH = 50;
        public double WIDTH
        {
            get { return _WIDTH; }
            set { _WIDTH = value; OnPropertyChanged("WIDTH"); }
        }
        private double _HEIGHT = 50;
        public double HEIGHT
        {
            get { return _HEIGHT; }
            set { _HEIGHT = value; OnPropertyChanged("HEIGHT"); }
        }
        /// <summary>
        /// Default offset for the detail panel. setPosition recomputes its left part from WIDTH and
        /// keeps the top at -142.
        /// </summary>
        private Thickness _PANEL_MARGIN = new Thickness(-125, -142, 0, 0);
        public Thickness PANEL_MARGIN
        {
            get { return _PANEL_MARGIN; }
            set { _PANEL_MARGIN = value; OnPropertyChanged("PANEL_MARGIN"); }
        }

        /// <summary>
        /// Taken from the owner in the first two constructors and used by every count button
        /// handler. The tag location constructor leaves it null and attaches no handlers.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        private TagAreaInfoUserControl _tagAreaInfoUserControl;
        /// <summary>
        /// Each constructor sets only one owner reference: the monitoring page, the alarm confirm
        /// window or the tag location window. The others stay null unless assigned from outside,
        /// which is why Bt_name_Click checks the monitoring page for null.
        /// </summary>
        internal MonitoringPageViewModel_Total _monitoringPageViewModel_Total;
        internal AlarmConfirmWindowViewModel _alarmConfirmWindowViewModel;
        internal TagLocationWindowViewModel _tagLocationWindowViewModel;
        internal TagAreaDataObject _tagAreaData;

        /// <summary>
        /// Copied from the owner at construction. setPosition reads areaScaleX and areaScaleY,
        /// while the node scale actually applied to the control lives in sct.
        /// </summary>
        double nodeScale = 0;
        double areaScaleX = 0;
        double areaScaleY = 0;


        /// <summary>
        /// Holds sct and then tt in that order, so the control is first scaled about its top-left
        /// corner and then moved. The translation itself is not scaled.
        /// </summary>
        TransformGroup group;
        internal ScaleTransform sct; //크기를 처리
        internal TranslateTransform tt; //이동을 처리

        internal TagAreaInfoUserControlViewModel(MonitoringPageViewModel_Total monitoringPageViewModel_Total, TagAreaInfoUserControl tagAreaInfoUserControl, TagAreaDataObject tagAreaData)
        {

            // The transform must exist and be attached before setPosition runs, because
            // setPosition reads sct.ScaleX and writes tt.
            group = new TransformGroup();
            sct = new ScaleTransform();
            group.Children.Add(sct);
            tt = new TranslateTransform();
            group.Children.Add(tt);

            tagAreaInfoUserControl.RenderTransform = group;
            tagAreaInfoUserControl.RenderTransformOrigin = new Point(0, 0);

            _mainWindowViewModel = monitoringPageViewModel_Total.mainWindowViewModel;
            _tagAreaInfoUserControl = tagAreaInfoUserControl;
            _monitoringPageViewModel_Total = monitoringPageViewModel_Total;
            _tagAreaData = tagAreaData;
            // Scales the whole control uniformly by the owner's node scale. setPosition uses this
            // value to centre the scaled bubble.
            sct.ScaleX = _monitoringPageViewModel_Total.nodeScale;
            sct.ScaleY = _monitoringPageViewModel_Total.nodeScale;

            nodeScale = _monitoringPageViewModel_Total.nodeScale;
            areaScaleX = _monitoringPageViewModel_Total.areaScaleX;
            areaScaleY = _monitoringPageViewModel_Total.areaScaleY;

            ID = tagAreaData.id;
            NAME = tagAreaData.name;
            LEVEL = tagAreaData.level;
            TOTAL = tagAreaData.total_num;
            INDOOR = tagAreaData.in_num;
            OUTDOOR = tagAreaData.out_num;
            ALARM = tagAreaData.alarm_num;
            DROP = tagAreaData.drop_num;
            XPOS = tagAreaData.tag_bubble_xpos;
            YPOS = tagAreaData.tag_bubble_ypos;
            // The alarm flag is derived from the count: any positive count, such as alarm_num 3,
            // sets it true, and zero leaves it false.
            ALARM_YN = tagAreaData.alarm_num > 0;
            // Must come after the NAME, XPOS and YPOS assignments, since setPosition measures the
            // name and reads the position.
            setPosition();
            // Wires the background toggle, the name button and the four count buttons to this view
            // model.
            if (tagAreaInfoUserControl != null)
            {
                tagAreaInfoUserControl.bg_Area.MouseLeftButtonDown += Bg_Area_MouseLeftButtonDown;
                tagAreaInfoUserControl.bt_name.Click += Bt_name_Click;
                tagAreaInfoUserControl.bt_total.Click += bt_Total_Click;
                tagAreaInfoUserControl.bt_normal.Click += bt_Normal_Click;
                tagAreaInfoUserControl.bt_alarm.Click += bt_Alarm_Click;
                tagAreaInfoUserControl.bt_drop.Click += bt_Drop_Click;
            }
        }
        /// <summary>
        /// Same setup as the monitoring constructor, but the owner is the alarm confirm window.
        /// Here _monitoringPageViewModel_Total stays null, so for building or floor areas the name
        /// button still downloads the image but applies nothing.
        /// </summary>
        internal TagAreaInfoUserControlViewModel(AlarmConfirmWindowViewModel alarmConfirmWindowViewModel, TagAreaInfoUserControl tagAreaInfoUserControl, TagAreaDataObject tagAreaData)
        {
            group = new TransformGroup();
            sct = new ScaleTransform();
            group.Children.Add(sct);
            tt = new TranslateTransform();
            group.Children.Add(tt);

            tagAreaInfoUserControl.RenderTransform = group;
            tagAreaInfoUserControl.RenderTransformOrigin = new Point(0, 0);

            _alarmConfirmWindowViewModel = alarmConfirmWindowViewModel;
            _mainWindowViewModel = _alarmConfirmWindowViewModel.mainWindowViewModel;
            _tagAreaInfoUserControl = tagAreaInfoUserControl;
            _tagAreaData = tagAreaData;
            sct.ScaleX = _alarmConfirmWindowViewModel.nodeScale;
            sct.ScaleY = _alarmConfirmWindowViewModel.nodeScale;

            nodeScale = _alarmConfirmWindowViewModel.nodeScale;
            areaScaleX = _alarmConfirmWindowViewModel.areaScaleX;
            areaScaleY = _alarmConfirmWindowViewModel.areaScaleY;

            ID = tagAreaData.id;
            NAME = tagAreaData.name;
            LEVEL = tagAreaData.level;
            TOTAL = tagAreaData.total_num;
            INDOOR = tagAreaData.in_num;
            OUTDOOR = tagAreaData.out_num;
            ALARM = tagAreaData.alarm_num;
            DROP = tagAreaData.drop_num;
            XPOS = tagAreaData.tag_bubble_xpos;
            YPOS = tagAreaData.tag_bubble_ypos;
            ALARM_YN = tagAreaData.alarm_num > 0;
            setPosition();
            if (tagAreaInfoUserControl != null)
            {
                tagAreaInfoUserControl.bg_Area.MouseLeftButtonDown += Bg_Area_MouseLeftButtonDown;
                tagAreaInfoUserControl.bt_name.Click += Bt_name_Click;
                tagAreaInfoUserControl.bt_total.Click += bt_Total_Click;
                tagAreaInfoUserControl.bt_normal.Click += bt_Normal_Click;
                tagAreaInfoUserControl.bt_alarm.Click += bt_Alarm_Click;
                tagAreaInfoUserControl.bt_drop.Click += bt_Drop_Click;
            }
        }

        /// <summary>
        /// Display-only variant. It sets the alarm flag false whatever alarm_num is and attaches no
        /// handlers, so the bubble cannot open lists or toggle its panel.
        /// </summary>
        internal TagAreaInfoUserControlViewModel(TagLocationWindowViewModel tagLocationWindowViewModel, TagAreaInfoUserControl tagAreaInfoUserControl, TagAreaDataObject tagAreaData)
        {
            group = new TransformGroup();
            sct = new ScaleTransform();
            group.Children.Add(sct);
            tt = new TranslateTransform();
            group.Children.Add(tt);

            tagAreaInfoUserControl.RenderTransform = group;
            tagAreaInfoUserControl.RenderTransformOrigin = new Point(0, 0);

            _tagLocationWindowViewModel = tagLocationWindowViewModel;
            _tagAreaInfoUserControl = tagAreaInfoUserControl;
            _tagAreaData = tagAreaData;

            sct.ScaleX = _tagLocationWindowViewModel.nodeScale;
            sct.ScaleY = _tagLocationWindowViewModel.nodeScale;

            nodeScale = _tagLocationWindowViewModel.nodeScale;
            areaScaleX = _tagLocationWindowViewModel.areaScaleX;
            areaScaleY = _tagLocationWindowViewModel.areaScaleY;

            ID = tagAreaData.id;
            NAME = tagAreaData.name;
            LEVEL = tagAreaData.level;
            TOTAL = tagAreaData.total_num;
            INDOOR = tagAreaData.in_num;
            OUTDOOR = tagAreaData.out_num;
            ALARM = tagAreaData.alarm_num;
            DROP = tagAreaData.drop_num;
            XPOS = tagAreaData.tag_bubble_xpos;
            YPOS = tagAreaData.tag_bubble_ypos;
            ALARM_YN = false;
            setPosition();
        }

        /// <summary>
        /// The four count handlers differ only in the category string they pass to
        /// openTagUserListWindow along with this view model: Total, Indoor (from the normal
        /// button), Alarm and Drop.
        /// </summary>
        private void bt_Total_Click(object sender, RoutedEventArgs e)
        {
            _mainWindowViewModel.openTagUserListWindow(this, "Total");
        }

        private void bt_Normal_Click(object sender, RoutedEventArgs e)
        {
            _mainWindowViewModel.openTagUserListWindow(this, "Indoor");
        }

        private void bt_Alarm_Click(object sender, RoutedEventArgs e)
        {
            _mainWindowViewModel.openTagUserListWindow(this, "Alarm");
        }

        private void bt_Drop_Click(object sender, RoutedEventArgs e)
        {
            _mainWindowViewModel.openTagUserListWindow(this, "Drop");
        }

        /// <summary>
        /// Toggles the detail panel. When opening, it first raises the z-index so the panel draws
        /// above neighbouring bubbles. Marking the event handled stops it from bubbling up to the
        /// parent map.
        /// </summary>
        private void Bg_Area_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (VISI_AREA != Visibility.Visible)
            {
                BringToFront(_tagAreaInfoUserControl);
                VISI_AREA = Visibility.Visible;
            }
            else
            {
                VISI_AREA = Visibility.Hidden;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Only building or floor areas react. The map image at _tagAreaData.uri is downloaded and
        /// decoded, and any failure leaves img null, so nothing changes. On success the monitoring
        /// page receives the image, ids, uris, icon size, device info, root level and name, and
        /// PageInitMonitoring is called only after all of them are assigned.
        /// </summary>
        private async void Bt_name_Click(object sender, RoutedEventArgs e)
        {
            if (LEVEL == AreaLevel.Building || LEVEL == AreaLevel.Floor)
            {
                byte[] bytes = null;
                ImageBrush img = null;
                using HttpClient client = new();

                // A failed request, for example an unreachable uri, is swallowed and turned into a
                // null byte array.
                try
                {
                    bytes = await client.GetByteArrayAsync(_tagAreaData.uri);
                }
                catch
                {
                    bytes = null;
                }
                if(bytes != null)
                {
                    try
                    {
                        BitmapImage bit = new();
                        bit.BeginInit();
                        // Decoding happens around the downloaded bytes. Problems surface at
                        // EndInit and are caught below, leaving img null.
                        bit.StreamSource = new System.IO.MemoryStream(bytes);
                        bit.EndInit();
                        img = new ImageBrush(bit);
                        // Fill stretches the image to the target area without keeping its aspect
                        // ratio.
                        img.Stretch = System.Windows.Media.Stretch.Fill;
                    }
                    catch (Exception)
                    {
                    }
                }
                
                if(img != null && _monitoringPageViewModel_Total != null)
                {
                    _monitoringPageViewModel_Total.img = img;
                    _monitoringPageViewModel_Total.root_id = _tagAreaData.id;

                    _monitoringPageViewModel_Total.site_id = _tagAreaData.site_id;
                    _monitoringPageViewModel_Total.building_id = _tagAreaData.building_id;
                    _monitoringPageViewModel_Total.floor_id = _tagAreaData.floor_id;

                    _monitoringPageViewModel_Total.site_uri = _tagAreaData.site_uri;
                    _monitoringPageViewModel_Total.building_uri = _tagAreaData.building_uri;
                    _monitoringPageViewModel_Total.floor_uri = _tagAreaData.floor_uri;

                    _monitoringPageViewModel_Total.IconSizeValue = _tagAreaData.floor_icon_size;
                    _monitoringPageViewModel_Total.deviceInfoText = _tagAreaData.floor_device_info;

                    _monitoringPageViewModel_Total.ROOT_LEVEL = _tagAreaData.level;
                    // LEVEL has already been checked to be Building or Floor, so the else branch
                    // is the floor case.
                    if (LEVEL == AreaLevel.Building)
                    {
                        _monitoringPageViewModel_Total.BUILDING_NAME = _tagAreaData.name;
                    }
                    else
                    {
                        _monitoringPageViewModel_Total.FLOOR_NAME = _tagAreaData.name;
                    }
                    _monitoringPageViewModel_Total.PageInitMonitoring();
                }
                

            }
            else
            {
                e.Handled = true;
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// The name is measured at font size 15 in the current culture and padded by 20, with a
        /// minimum of 70. A 30-pixel name gives WIDTH 70, and an 80-pixel name gives 100. The
        /// panel's left margin becomes -150 + WIDTH/2, so WIDTH 70 gives -115.
        /// </summary>
        public void setPosition()
        {
            FormattedText nameText = new FormattedText(NAME, CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                            new Typeface("Helvetica"), 15, (Brush)Application.Current.Resources["WhiteBrush"]);
            if (nameText.Width < 50)
            {
                WIDTH = 70;
            }
            else
            {
                WIDTH = nameText.Width + 20;
            }

            HEIGHT = 22;

            PANEL_MARGIN = new Thickness(-150 + WIDTH / 2, -142, 0, 0);

            // Centres the scaled bubble on the area point. With XPOS 200, areaScaleX 0.5, WIDTH 70
            // and scale 1, tt.X = 100 - 35 = 65. Multiplying WIDTH by sct.ScaleX accounts for the
            // scale applied before the translation.
            tt.X = XPOS * areaScaleX - WIDTH * sct.ScaleX / 2;
            tt.Y = YPOS * areaScaleY - HEIGHT * sct.ScaleY / 2;
        }


        /// <summary>
        /// Gives the element a z-index one above the highest among its siblings; with siblings at 0
        /// and 4 it becomes 5. Returning early when the parent is not a Panel or holds only this
        /// element keeps Max from running on an empty sequence, which would throw.
        /// </summary>
        public void BringToFront(FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }
            var panel = element.Parent as Panel;
            if (panel == null || panel.Children.Count == 1)
            {
                return;
            }

            var leastTopmostZIndex = panel.Children.OfType<UIElement>()
                .Where(x => x != element).Select(x => Panel.GetZIndex(x)).Max();

            Panel.SetZIndex(element, leastTopmostZIndex + 1);
        }
    }
}
