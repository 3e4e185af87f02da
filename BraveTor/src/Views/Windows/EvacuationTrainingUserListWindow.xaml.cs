/*
 * Code-behind for a WPF window that only loads its XAML-defined layout.
 */
#region

using System.Windows;

#endregion

namespace BraveTor.Views.Windows;

public partial class EvacuationTrainingUserListWindow : Window
{
    public EvacuationTrainingUserListWindow()
    {
        InitializeComponent();
    }
}
