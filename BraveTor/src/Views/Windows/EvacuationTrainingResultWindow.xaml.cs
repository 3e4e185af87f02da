/*
 * Code-behind for a WPF window that only loads its XAML layout.
 */
#region

using System.Windows;

#endregion

namespace BraveTor.Views.Windows;

public partial class EvacuationTrainingResultWindow : Window
{
    public EvacuationTrainingResultWindow()
    {
        InitializeComponent();
    }
}
