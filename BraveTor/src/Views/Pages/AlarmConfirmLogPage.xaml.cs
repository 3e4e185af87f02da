using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// AlarmConfirmLogPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AlarmConfirmLogPage : Page
    {
        public AlarmConfirmLogPage()
        {
            InitializeComponent();
        }
    }
}
