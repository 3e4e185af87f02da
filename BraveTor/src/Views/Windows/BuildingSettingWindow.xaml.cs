/*
 * Code-behind for a WPF window whose constructor only builds its XAML-defined content.
 */
#region

using System.Windows;
using System.Windows.Controls;
using ListBox = System.Windows.Controls.ListBox;

#endregion

namespace BraveTor.Views.Windows;

public partial class BuildingSettingWindow : Window
{
    public BuildingSettingWindow()
    {
        InitializeComponent();
    }
}
