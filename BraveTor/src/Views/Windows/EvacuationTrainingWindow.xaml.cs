/*
 * Code-behind for a WPF window that only loads its XAML-defined layout.
 */
#region

using System.Windows;
using System.Windows.Controls;

#endregion

namespace BraveTor.Views.Windows;

public partial class EvacuationTrainingWindow : Window
{
    public EvacuationTrainingWindow()
    {
        InitializeComponent();
    }
}
