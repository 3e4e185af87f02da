using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Pages.Blank
{
    /// <summary>
    /// FireMonitoringNullPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FireMonitoringNullPage : Page
    {
        /// <summary>
        /// Shows an empty grid where no fire monitoring view is selected.
        /// </summary>
        public FireMonitoringNullPage()
        {
            // Loads the empty grid from the markup.
            InitializeComponent();
        }
    }
}
