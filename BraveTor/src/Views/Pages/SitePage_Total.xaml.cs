/*
 * Loads the page markup and passes mouse-wheel input from an inner control up to that control's
 * parent.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// SitePage_Total.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SitePage_Total
    {
        public SitePage_Total()
        {
            InitializeComponent();
        }

        private void lvContact_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Skipped when an earlier handler has already consumed the wheel turn.
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                // Raised as the bubbling wheel event starting at the parent, so an outer scroller
                // handles it instead of the sender.
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;

                parent.RaiseEvent(eventArg);

            }
        }
    }
}
