// A stand-in for WPF-UI's tray icon (NuGet does not serve WPF-UI here). It puts no icon in the OS tray: it shows its
// TooltipText where it sits in the window and opens its Menu there on a right click.
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

public class NotifyIcon : TextBlock
{
    public static readonly DependencyProperty TooltipTextProperty = DependencyProperty.Register(
        nameof(TooltipText), typeof(string), typeof(NotifyIcon),
        new PropertyMetadata("", (d, e) => ((NotifyIcon)d).Text = (string)e.NewValue));

    public static readonly DependencyProperty MenuProperty = DependencyProperty.Register(
        nameof(Menu), typeof(ContextMenu), typeof(NotifyIcon),
        new PropertyMetadata(null, (d, e) => ((NotifyIcon)d).ContextMenu = (ContextMenu)e.NewValue));

    public string TooltipText
    {
        get => (string)GetValue(TooltipTextProperty);
        set => SetValue(TooltipTextProperty, value);
    }

    public ContextMenu? Menu
    {
        get => (ContextMenu?)GetValue(MenuProperty);
        set => SetValue(MenuProperty, value);
    }
}
