using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingMultiFire_Device_Gateway.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingMultiFire_Device_Gateway : Page
    {
        public SettingMultiFire_Device_Gateway()
        {
            InitializeComponent();
        }
    }
}
