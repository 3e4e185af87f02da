using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingHybridFire_Device_Gateway.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingHybridFire_Device_Gateway : Page
    {
        public SettingHybridFire_Device_Gateway()
        {
            InitializeComponent();
        }
    }
}
