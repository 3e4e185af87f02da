/*
 * Code-behind for the WPF page defined by SettingTag_Visitor.xaml; its constructor hands all setup
 * to the generated InitializeComponent and adds nothing of its own.
 */
using BraveTor.Models;
using BraveTor.Services;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using ListViewItem = Wpf.Ui.Controls.ListViewItem;
using MessageBox = Wpf.Ui.Controls.MessageBox;
using MessageBoxResult = Wpf.Ui.Controls.MessageBoxResult;
using Page = System.Windows.Controls.Page;
using Application = System.Windows.Application;
using MessageBoxButton = Wpf.Ui.Controls.MessageBoxButton;
using MessageBoxImage = Wpf.Ui.Controls.MessageBoxImage;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingTag_Visitor.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingTag_Visitor : Page
    {
        public SettingTag_Visitor()
        {
            // Instantiates the XAML-defined controls; without this call the page would render
            // empty and named fields would stay null.
            InitializeComponent();
        }
    }
}
