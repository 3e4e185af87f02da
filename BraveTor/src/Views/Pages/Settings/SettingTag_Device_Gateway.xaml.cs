/*
 * WPF page whose content is declared in SettingTag_Device_Gateway.xaml; the constructor only loads
 * that markup.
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
    /// SettingTag_Device_Gateway.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingTag_Device_Gateway : Page
    {

        public SettingTag_Device_Gateway()
        {
            // Builds the XAML controls; named elements are null until this call returns.
            InitializeComponent();
        }
    }
}
