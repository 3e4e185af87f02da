using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Pages.Blank
{
    /// <summary>
    /// DeviceSearchNullPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DeviceSearchNullPage : Page
    {
        /// <summary>
        /// Shows an empty grid where no device search is selected.
        /// </summary>
        public DeviceSearchNullPage()
        {
            // Loads the empty grid from the markup.
            InitializeComponent();
        }
    }
}
