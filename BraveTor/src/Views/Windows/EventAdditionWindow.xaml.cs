/*
 * Loads the window's XAML layout and lets the user drag the window with the left mouse button.
 */
#region

using System.Windows;
using System.Windows.Input;

#endregion

namespace BraveTor.Views.Windows;

public partial class EventAdditionWindow : Window
{
    public EventAdditionWindow()
    {
        InitializeComponent();
    }

    public void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // The pressed state is checked because DragMove throws when the left button is up.
        if (e.ButtonState == MouseButtonState.Pressed) DragMove();
    }
}
