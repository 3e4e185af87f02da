/*
 * Settings page code-behind holding just a constructor that loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingCCTV_DeviceMapping.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingCCTV_DeviceMapping : System.Windows.Controls.Page
    {
        public SettingCCTV_DeviceMapping()
        {
            // Wires the markup's event handlers and element names to this page.
            InitializeComponent();
        }
    }
}
