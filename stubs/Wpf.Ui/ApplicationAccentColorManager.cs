// A stand-in for the WPF-UI library (NuGet does not serve it here): the accent colour the app sets at start.
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Appearance;

public enum ApplicationTheme
{
    Light,
}

public static class ApplicationAccentColorManager
{
    /// <summary>
    /// Puts the accent colour and a brush of it into the application resources under
    /// "AccentColor" and "AccentBrush", where XAML can take them as dynamic resources.
    /// </summary>
    public static void Apply(Color color, ApplicationTheme theme, bool systemAccent)
    {
        Application.Current.Resources["AccentColor"] = color;
        Application.Current.Resources["AccentBrush"] = new SolidColorBrush(color);
    }
}
