/*
 * Settings page code-behind that loads its markup and offers no other logic.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingHybridFire_Device.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingHybridFire_Device : System.Windows.Controls.Page
    {
        /// <summary>
        /// Internal, so only code in this assembly can construct the page.
        /// </summary>
        internal SettingHybridFire_Device()
        {
            InitializeComponent();
        }
    }
}
