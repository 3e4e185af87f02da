using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// AlarmLogPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AlarmLogPage : Page
    {
        public AlarmLogPage()
        {
            InitializeComponent();
        }
    }
}
