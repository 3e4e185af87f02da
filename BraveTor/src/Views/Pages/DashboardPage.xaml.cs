using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// DashboardPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DashboardPage : Page
    {
        public DashboardPage()
        {
            InitializeComponent();
        }
    }
}
