/*
 * Loads the window's XAML layout and lets the user move the window by dragging it with the left
 * mouse button.
 */
#region

using System.Windows;
using System.Windows.Input;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

#endregion

namespace BraveTor.Views.Windows;

public partial class EventASNWindow : Window
{
    public EventASNWindow()
    {
        InitializeComponent();
    }

    public void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove throws unless the left button is down, so the pressed state is checked first.
        if (e.ButtonState == MouseButtonState.Pressed) DragMove();
    }
}
