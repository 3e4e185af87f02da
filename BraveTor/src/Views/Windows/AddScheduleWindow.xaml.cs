/*
 * Code-behind for a WPF window that only loads its XAML-defined layout when constructed.
 */
#region

using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

#endregion

namespace BraveTor.Views.Windows;

public partial class AddScheduleWindow : Window
{
    public AddScheduleWindow()
    {
        InitializeComponent();
    }
}
