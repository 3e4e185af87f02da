// A stand-in for the WPF-UI library (NuGet does not serve it here): the main window's base class.
using System.Windows;

namespace Wpf.Ui.Controls;

public class FluentWindow : Window
{
}
