using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingPage_Local.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingPage_Local : Page
    {
        public SettingPage_Local()
        {
            InitializeComponent();
        }
    }
}
