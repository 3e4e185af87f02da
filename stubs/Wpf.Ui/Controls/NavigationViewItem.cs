// A stand-in for the WPF-UI library (NuGet does not serve it here): a NavigationView's menu item.
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Controls;

/// <summary>
/// A button in NavigationView.MenuItems. A click navigates the NavigationView it sits in to TargetPageType, when
/// set, and then raises Command with CommandParameter, in WPF-UI's order.
/// </summary>
public class NavigationViewItem : System.Windows.Controls.Button
{
    public static readonly DependencyProperty TargetPageTypeProperty = DependencyProperty.Register(
        nameof(TargetPageType), typeof(Type), typeof(NavigationViewItem));

    public Type? TargetPageType
    {
        get => (Type?)GetValue(TargetPageTypeProperty);
        set => SetValue(TargetPageTypeProperty, value);
    }

    protected override void OnClick()
    {
        if (TargetPageType != null)
        {
            DependencyObject? parent = VisualTreeHelper.GetParent(this);
            while (parent != null && parent is not NavigationView)
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            (parent as NavigationView)?.Navigate(TargetPageType);
        }

        base.OnClick();
    }
}
