/*
 * Settings page code-behind that does nothing but load its markup on construction.
 */
using BraveTor.Views.Pages.Settings;
using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingAddition_Device.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingAddition_Device : System.Windows.Controls.Page
    {
        public SettingAddition_Device()
        {
            // Loads the markup; the page runs no other code of its own here.
            InitializeComponent();
        }
    }
}
