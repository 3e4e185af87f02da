// A stand-in for the WPF-UI library (NuGet does not serve it here): the message box types that `using` aliases name.
namespace Wpf.Ui.Controls;

public class MessageBox : System.Windows.Window
{
}

public enum MessageBoxButton
{
}

public enum MessageBoxImage
{
}

public enum MessageBoxResult
{
}
