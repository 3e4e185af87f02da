/*
 * Shows the schedule device list window. Only the XAML is loaded here, and any DataContext and
 * behaviour come from the markup.
 */
using BraveTor.ViewModels.Windows;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using BraveTor.Views.UserControls;
using Wpf.Ui;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using CheckBox = System.Windows.Controls.CheckBox;
using DataGrid = System.Windows.Controls.DataGrid;
using static BraveTor.Views.UserControls.PageUserControl;

namespace BraveTor.Views.Windows
{
    public partial class ScheduleDeviceListWindow : Window
    {
        public ScheduleDeviceListWindow()
        {
            InitializeComponent();
        }

    }
}
