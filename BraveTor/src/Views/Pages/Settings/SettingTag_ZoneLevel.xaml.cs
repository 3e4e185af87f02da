/*
 * Code-behind for the WPF page in SettingTag_ZoneLevel.xaml, limited to loading that markup at
 * construction.
 */
using BraveTor.Models;
using BraveTor.Services;
using System.Windows;
using System.Windows.Controls;
using MessageBoxResult = Wpf.Ui.Controls.MessageBoxResult;
using Page = System.Windows.Controls.Page;
using TextBox = System.Windows.Controls.TextBox;
using Wpf.Ui.Controls;
using ListViewItem = Wpf.Ui.Controls.ListViewItem;
namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingTag_ZoneLevel.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingTag_ZoneLevel : Page
    {
        public SettingTag_ZoneLevel()
        {
            // Creates the XAML controls and assigns named fields, which stay null before this
            // call.
            InitializeComponent();
        }
    }
}
