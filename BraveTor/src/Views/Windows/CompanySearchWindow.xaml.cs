/*
 * Code-behind for a WPF window that only loads its XAML layout.
 */
#region

using System.Windows;
using Wpf.Ui.Controls;

#endregion

namespace BraveTor.Views.Windows;

public partial class CompanySearchWindow : Window
{
    public CompanySearchWindow()
    {
        InitializeComponent();
    }
}
