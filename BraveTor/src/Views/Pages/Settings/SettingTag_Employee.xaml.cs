/*
 * WPF page laid out in SettingTag_Employee.xaml; the code-behind keeps no state and only loads the
 * markup when the page is constructed.
 */
using LiveChartsCore.SkiaSharpView.Extensions;
using BraveTor.Models;
using BraveTor.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using Page = System.Windows.Controls.Page;
using Application = System.Windows.Application;
using Wpf.Ui.Controls;
using MessageBoxResult = Wpf.Ui.Controls.MessageBoxResult;
using System.Windows.Threading;
using ListViewItem = Wpf.Ui.Controls.ListViewItem;


namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingTag_Employee.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingTag_Employee : Page
    {
        public SettingTag_Employee()
        {
            // Loads the XAML controls and hooks up declared events, so later code can reach named
            // elements only after this call.
            InitializeComponent();
        }
    }
}
