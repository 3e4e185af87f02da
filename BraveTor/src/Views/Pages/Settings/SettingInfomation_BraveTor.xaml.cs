using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingInfomation_BraveTor.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingInfomation_BraveTor : Page
    {
        public SettingInfomation_BraveTor()
        {
            InitializeComponent();
        }
    }
}
