using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingPage_SiteAlarm.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingPage_SiteAlarm : Page
    {
        public SettingPage_SiteAlarm()
        {
            InitializeComponent();
        }
    }
}
