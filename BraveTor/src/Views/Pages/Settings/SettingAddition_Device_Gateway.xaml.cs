using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingAddition_Device_Gateway.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingAddition_Device_Gateway : System.Windows.Controls.Page
    {
        /// <summary>
        /// InitializeComponent creates the site, building and floor boxes and Gateway_DeviceList.
        /// </summary>
        public SettingAddition_Device_Gateway()
        {
            InitializeComponent();
        }
    }
}
