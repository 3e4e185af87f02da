using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Pages.Blank
{
    /// <summary>
    /// DashboardNullPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DashboardNullPage : Page
    {
        /// <summary>
        /// Shows an empty grid where no dashboard is selected.
        /// </summary>
        public DashboardNullPage()
        {
            // Loads the empty grid from the markup.
            InitializeComponent();
        }
    }
}
