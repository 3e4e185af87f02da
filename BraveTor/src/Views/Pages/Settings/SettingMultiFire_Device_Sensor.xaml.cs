using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingMultiFire_Device_Sensor.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingMultiFire_Device_Sensor : Page
    {
        public SettingMultiFire_Device_Sensor()
        {
            InitializeComponent();
        }
    }
}
