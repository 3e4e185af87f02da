/*
 * Shows the tag-to-employee mapping window. Only the XAML is loaded here, and no code-behind logic
 * is attached.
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
    public partial class TagEmployeeMappingWindow : Window
    {
        public TagEmployeeMappingWindow()
        {
            InitializeComponent();
        }

    }
}
