/*
 * Window that the user can drag around with the left mouse button.
 */
using System.Windows;
using System.Windows.Input;

namespace BraveTor.Views.Windows;
/// <summary>
/// EventCCTVWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class EventCCTVWindow : Window
{
    public EventCCTVWindow()
    {
        InitializeComponent();
    }

    public void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove throws unless the left button is down.
        if (e.ButtonState == MouseButtonState.Pressed) DragMove();
    }
}
