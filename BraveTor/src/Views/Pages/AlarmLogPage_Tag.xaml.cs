using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// AlarmLogPage_Tag.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AlarmLogPage_Tag : Page
    {
        public AlarmLogPage_Tag()
        {
            InitializeComponent();
        }
    }
}
