/*
 * Places an area's name label on the zone settings canvas and selects that area when the label is
 * clicked. Font size, corner radius and label size are multiplied directly by the node scale
 * rather than applied through a render transform. The position is parsed from an "x,y" centre
 * string and scaled by the area scales. The first constructor ties the label to the zone settings
 * page and attaches the click handler; the second takes name, centre and scales directly and
 * attaches nothing.
 */
using BraveTor.Commons;
using BraveTor.Models;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.Views.UserControls;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BraveTor.ViewModels.UserControls
{
    public class TagAreaNameUserControlViewModel : NotifyPropertyChanged
    {
        private double _WIDTH;
        public double WIDTH
        {
            get { return _WIDTH; }
            set { _WIDTH = value; OnPropertyChanged("WIDTH"); }
        }

        private double _HEIGHT;
        public double HEIGHT
        {
            get { return _HEIGHT; }
            set { _HEIGHT = value; OnPropertyChanged("HEIGHT"); }
        }

        private double _FONT_SIZE;
        public double FONT_SIZE
        {
            get { return _FONT_SIZE; }
            set { _FONT_SIZE = value; OnPropertyChanged("FONT_SIZE"); }
        }

        private double _CORNERRADIUS;
        public double CORNERRADIUS
        {
            get { return _CORNERRADIUS; }
            set { _CORNERRADIUS = value; OnPropertyChanged("CORNERRADIUS"); }
        }

        private string _NAME;

        public string NAME
        {
            get { return _NAME; }
            set { _NAME = value; OnPropertyChanged("NAME"); }
        }
        private bool _SELECTED;
        public bool SELECTED
        {
            get { return _SELECTED; }
            set { _SELECTED = value; OnPropertyChanged("SELECTED"); }
        }

        private TagAreaNameUserControl tagAreaNameUserControl;
        /// <summary>
        /// The second constructor leaves this and tagAreaData null. The click handler needs both,
        /// but that constructor never attaches it.
        /// </summary>
        private SettingPageViewModel_Zone _settingPageViewModel_Zone;
        internal TagAreaDataObject tagAreaData;
        double _nodeScale;
        double _areaScaleX;
        double _areaScaleY;
        internal TagAreaNameUserControlViewModel(SettingPageViewModel_Zone settingPageViewModel_Zone, TagAreaNameUserControl _tagAreaNameUserControl, TagAreaDataObject _tagAreaData)
        {
            tagAreaNameUserControl = _tagAreaNameUserControl;
            _settingPageViewModel_Zone = settingPageViewModel_Zone;
            tagAreaData = _tagAreaData;
            _nodeScale = _settingPageViewModel_Zone.nodeScale;
            _areaScaleX = _settingPageViewModel_Zone.areaScaleX;
            _areaScaleY = _settingPageViewModel_Zone.areaScaleY;

            NAME = tagAreaData.name;

            // setSize must run before setPosition, because positioning subtracts half of WIDTH and
            // HEIGHT.
            setSize();
            // The centre is formatted with the invariant culture so setPosition can parse it back
            // with the same culture, whatever the user's decimal separator.
            setPosition(tagAreaData.tag_bubble_xpos.ToString(CultureInfo.InvariantCulture) + "," + tagAreaData.tag_bubble_ypos.ToString(CultureInfo.InvariantCulture));


            tagAreaNameUserControl.MouseLeftButtonDown += new MouseButtonEventHandler(this.TagAreaNameUserControl_MouseLeftButtonDown);
        }

        internal TagAreaNameUserControlViewModel(TagAreaNameUserControl _tagAreaNameUserControl, string name, double xpos, double ypos, double areaScaleX, double areaScaleY, double nodeScale)
        {
            tagAreaNameUserControl = _tagAreaNameUserControl;
            _nodeScale = nodeScale;
            _areaScaleX = areaScaleX;
            _areaScaleY = areaScaleY;

            NAME = name;

            setSize();
            setPosition(xpos.ToString(CultureInfo.InvariantCulture) + "," + ypos.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Copies the area's name, layout and centre into the settings page fields and clears the
        /// page's point and name controls. It then marks as selected every area shape on the canvas
        /// whose NAME equals this label's; if several match, the last one becomes the page's
        /// current area. Finally this label becomes the page's selected name.
        /// </summary>
        private async void TagAreaNameUserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            _settingPageViewModel_Zone.changeTrue = false;

            _settingPageViewModel_Zone.TxtAreaName = tagAreaData.name;

            _settingPageViewModel_Zone.TxtAreaPoints = tagAreaData.tag_strct_layout;
            _settingPageViewModel_Zone.TxtAreaCenter = tagAreaData.tag_bubble_xpos.ToString(CultureInfo.InvariantCulture) + "," + tagAreaData.tag_bubble_ypos.ToString(CultureInfo.InvariantCulture);

            _settingPageViewModel_Zone.clearAreaPointUserControl();
            _settingPageViewModel_Zone.clearAreaNameUserControl();

            foreach (FrameworkElement ui in _settingPageViewModel_Zone.content.Children)
            {
                TagAreaUserControlViewModel tagAreaUserControlViewModel = ui.DataContext as TagAreaUserControlViewModel;
                if (tagAreaUserControlViewModel != null)
                {
                    if (tagAreaUserControlViewModel.NAME == NAME)
                    {
                        _settingPageViewModel_Zone.tagAreaUserControlViewModel = tagAreaUserControlViewModel;
                        _settingPageViewModel_Zone.tagAreaUserControlViewModel.SELECTED = true;
                    }
                }
            }

            _settingPageViewModel_Zone.tagAreaNameUserControlViewModel = this;
            _settingPageViewModel_Zone.tagAreaNameUserControlViewModel.SELECTED = true;

            e.Handled = true;
        }

        /// <summary>
        /// Measures the name at a fixed size of 15, then scales. A name 80 wide with nodeScale 0.5
        /// gives WIDTH (80+20)*0.5 = 50 and HEIGHT 11. Names narrower than 50 get 70*nodeScale.
        /// </summary>
        public void setSize()
        {
            FONT_SIZE = 15 * _nodeScale;
            CORNERRADIUS = 5 * _nodeScale;
            FormattedText nameText = new FormattedText(NAME, CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                             new Typeface("Helvetica"), 15, (Brush)Application.Current.Resources["WhiteBrush"]);
            if (nameText.Width < 50)
            {
                WIDTH = 70 * _nodeScale;
            }
            else
            {
                WIDTH = (nameText.Width + 20) * _nodeScale;
            }

            HEIGHT = 22 * _nodeScale;
        }


        /// <summary>
        /// Blank input, a string without a comma, or an empty x or y part puts the label at 0,0.
        /// Otherwise only the text before the first '|' is parsed. For example, "120.5,80" with
        /// areaScaleX 2 and WIDTH 140 gives left 241 - 70 = 171, centring the label on the point.
        /// </summary>
        public void setPosition(string center)
        {
            if (center.Trim().Equals(""))
            {
                Canvas.SetLeft(tagAreaNameUserControl, 0);
                Canvas.SetTop(tagAreaNameUserControl, 0);
            }
            else
            {
                if (center.Contains(","))
                {
                    if (center.Split(',')[0] == "" || center.Split(',')[1] == "")
                    {
                        Canvas.SetLeft(tagAreaNameUserControl, 0);
                        Canvas.SetTop(tagAreaNameUserControl, 0);
                    }
                    else
                    {
                        Canvas.SetLeft(tagAreaNameUserControl, Convert.ToDouble(center.Split('|')[0].Split(',')[0], CultureInfo.InvariantCulture) * _areaScaleX - WIDTH / 2);
                        Canvas.SetTop(tagAreaNameUserControl, Convert.ToDouble(center.Split('|')[0].Split(',')[1], CultureInfo.InvariantCulture) * _areaScaleY - HEIGHT / 2);
                    }
                }
                else
                {
                    Canvas.SetLeft(tagAreaNameUserControl, 0);
                    Canvas.SetTop(tagAreaNameUserControl, 0);
                }
            }
        }
    }
}
