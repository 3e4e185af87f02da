using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingPage_User.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingPage_User : Page
    {
        public SettingPage_User()
        {
            InitializeComponent();
        }
    }
}
