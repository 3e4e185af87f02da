/*
 * Shows the tag location window. Only the XAML is loaded, and no DataContext is assigned in this
 * code.
 */
using BraveTor.ViewModels.Windows;
using System.Windows;
using System.Windows.Controls;
using BraveTor.Views.UserControls;
using Wpf.Ui.Appearance;
using static BraveTor.Views.UserControls.PageUserControl;
using CheckBox = System.Windows.Controls.CheckBox;

namespace BraveTor.Views.Windows
{
    public partial class TagLocationWindow : Window
    {
        public TagLocationWindow()
        {
            InitializeComponent();
        }
    }
}
