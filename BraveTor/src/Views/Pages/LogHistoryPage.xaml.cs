using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// LogHistoryPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LogHistoryPage : Page
    {
        public LogHistoryPage()
        {
            InitializeComponent();
        }
    }
}
