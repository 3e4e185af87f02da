/*
 * Shows a coordinate label for one clicked point on the zone settings canvas. The constructor
 * converts the canvas point back to area coordinates with the page's area scales and sizes the
 * label by the page's node scale. It pins the label just above the point and makes a click raise
 * it above overlapping labels.
 */
using BraveTor.Commons;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.Views.UserControls;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BraveTor.ViewModels.UserControls
{
    public class TagAreaPointUserControlViewModel : NotifyPropertyChanged
    {
        private string _POINT;
        public string POINT
        {
            get { return _POINT; }
            set { _POINT = value; OnPropertyChanged("POINT"); }
        }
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

        private SettingPageViewModel_Zone _settingPageViewModel_Zone;
        private TagAreaPointUserControl _tagAreaPointUserControl;
        public TagAreaPointUserControlViewModel(SettingPageViewModel_Zone settingPageViewModel_Zone, TagAreaPointUserControl tagAreaPointUserControl, System.Windows.Point point)
        {
            _settingPageViewModel_Zone = settingPageViewModel_Zone;
            _tagAreaPointUserControl = tagAreaPointUserControl;
            // Dividing by the area scales undoes the canvas scaling: point (100, 50) with both
            // scales 0.5 gives "200.00,100.00". "N2" keeps two decimals and uses the current
            // culture.
            POINT = (point.X / _settingPageViewModel_Zone.areaScaleX).ToString("N2") + "," + (point.Y / _settingPageViewModel_Zone.areaScaleY).ToString("N2");
            FONT_SIZE = 13 * _settingPageViewModel_Zone.nodeScale;
            CORNERRADIUS = 5 * _settingPageViewModel_Zone.nodeScale;

            // Width is measured at size 15 even though the label font is 13 times nodeScale; the
            // result is then padded by 20 and scaled.
            FormattedText nameText = new FormattedText(POINT, CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                             new Typeface("Helvetica"), 15, (Brush)Application.Current.Resources["WhiteBrush"]);
            WIDTH = (nameText.Width + 20) * _settingPageViewModel_Zone.nodeScale;
            HEIGHT = 22 * _settingPageViewModel_Zone.nodeScale;

            // Centred horizontally on the point, with the bottom edge at point.Y, so the label
            // sits above the point.
            Canvas.SetLeft(_tagAreaPointUserControl, point.X - WIDTH / 2);
            Canvas.SetTop(_tagAreaPointUserControl, point.Y - HEIGHT);

            _tagAreaPointUserControl.MouseLeftButtonDown += new MouseButtonEventHandler(this.TagAreaPointUserControl_MouseLeftButtonDown);
        }

        private void TagAreaPointUserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The event is left unhandled, so it still bubbles up to the parent.
            BringToFront(_tagAreaPointUserControl);
        }


        /// <summary>
        /// Uses the same z-index rule as the area bubble: one above the highest sibling. It is
        /// skipped when there is no Panel parent or no sibling, which also keeps Max off an empty
        /// sequence.
        /// </summary>
        private void BringToFront(FrameworkElement element)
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
