/*
 * Code-behind for a WPF window whose constructor only builds the XAML-defined content and adds no
 * behaviour of its own.
 */
#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveChartsCore.Drawing;
using Brush = System.Windows.Media.Brush;

#endregion

namespace BraveTor.Views.Windows;

public partial class AlarmConfirmWindow : Window
{
    public AlarmConfirmWindow()
    {
        InitializeComponent();
    }
}
