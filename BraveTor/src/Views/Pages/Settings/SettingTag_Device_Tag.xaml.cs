/*
 * Code-behind for the WPF page in SettingTag_Device_Tag.xaml; constructing it only loads the
 * markup.
 */
using BraveTor.Models;
using BraveTor.Services;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using ListViewItem = Wpf.Ui.Controls.ListViewItem;
using MessageBoxResult = Wpf.Ui.Controls.MessageBoxResult;
using Page = System.Windows.Controls.Page;
using Application = System.Windows.Application;
namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingTag_Device_Tag.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingTag_Device_Tag : Page
    {
        public SettingTag_Device_Tag()
        {
            // Creates the markup's element tree and sets the named element fields.
            InitializeComponent();
        }
    }
}
