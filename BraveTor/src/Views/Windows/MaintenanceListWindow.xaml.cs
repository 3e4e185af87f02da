/*
 * Shows the maintenance list window. Only the XAML is loaded here, and no DataContext is assigned
 * in this code, so its bindings and behaviour come from the markup.
 */
using BraveTor.ViewModels.Windows;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using BraveTor.Views.UserControls;
using Wpf.Ui;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using static BraveTor.Views.UserControls.PageUserControl;


namespace BraveTor.Views.Windows
{
    /// <summary>
    /// MaintenanceListWindow.xaml 에 대한 상호 작용 논리
    /// </summary>
    public partial class MaintenanceListWindow : Window
    {
        public MaintenanceListWindow()
        {
            InitializeComponent();
        }

    }
}
