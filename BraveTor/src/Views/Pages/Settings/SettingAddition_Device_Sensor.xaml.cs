/*
 * Settings page code-behind; constructing it loads the XAML layout, and nothing else runs here.
 */
using BraveTor.Views.Pages;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingAddition_Device_Sensor.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingAddition_Device_Sensor : System.Windows.Controls.Page
    {
        public SettingAddition_Device_Sensor()
        {
            // Creates the controls and bindings that the markup declares.
            InitializeComponent();
        }      
    }
}
