/*
 * Code-behind for a settings page that only loads its markup when it is created.
 */
using BraveTor.Views.Windows;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingCCTV_Device.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingCCTV_Device : System.Windows.Controls.Page
    {
        public SettingCCTV_Device()
        {
            // Instantiates the controls described in the page's XAML.
            InitializeComponent();
        }
    }    
}
