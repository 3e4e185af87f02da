/*
 * WPF page described by SettingTag_VisitorTagMapping.xaml; the code-behind has no fields and, on
 * construction, only builds the markup.
 */
using System.Windows;
using System.Windows.Controls;
using BraveTor.Models;
using BraveTor.Services;
using Application = System.Windows.Application;
using ListViewItem = Wpf.Ui.Controls.ListViewItem;
using MessageBox = Wpf.Ui.Controls.MessageBox;
using MessageBoxButton = Wpf.Ui.Controls.MessageBoxButton;
using MessageBoxImage = Wpf.Ui.Controls.MessageBoxImage;
using MessageBoxResult = Wpf.Ui.Controls.MessageBoxResult;
using Page = System.Windows.Controls.Page;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingTag_VisitorTagMapping.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingTag_VisitorTagMapping : Page
    {
        public SettingTag_VisitorTagMapping()
        {
            // Builds the element tree from XAML and wires declared handlers; any setup touching
            // named controls has to come after this call.
            InitializeComponent();
        }
    }
}
