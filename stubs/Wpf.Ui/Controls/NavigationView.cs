// A stand-in for the WPF-UI library (NuGet does not serve it here): a navigation control that shows the page it navigates to.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Abstractions;

// The NavigationView's default template lies in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Wpf.Ui.Controls;

public interface INavigationView
{
    bool Navigate(Type pageType, object? dataContext = null);

    void SetPageProviderService(INavigationViewPageProvider navigationViewPageProvider);
}

/// <summary>
/// Its template (Themes/Generic.xaml) lists the MenuItems on the left and shows, right of them, the navigated page
/// in a Frame with the ContentOverlay over it, as WPF-UI's NavigationView does.
/// </summary>
public class NavigationView : ContentControl, INavigationView
{
    public static readonly DependencyProperty ContentOverlayProperty = DependencyProperty.Register(
        nameof(ContentOverlay), typeof(object), typeof(NavigationView));

    private INavigationViewPageProvider? _pageProvider;

    static NavigationView()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationView), new FrameworkPropertyMetadata(typeof(NavigationView)));
    }

    /// <summary>The menu's items, NavigationViewItems as a rule.</summary>
    public ObservableCollection<object> MenuItems { get; } = new ObservableCollection<object>();

    /// <summary>Shown over the navigated page.</summary>
    public object? ContentOverlay
    {
        get => GetValue(ContentOverlayProperty);
        set => SetValue(ContentOverlayProperty, value);
    }

    public void SetPageProviderService(INavigationViewPageProvider navigationViewPageProvider)
    {
        _pageProvider = navigationViewPageProvider;
    }

    /// <summary>
    /// Asks the page provider for the page and shows it; false when there is no page.
    /// A data context, when given, is set on the page.
    /// </summary>
    public bool Navigate(Type pageType, object? dataContext = null)
    {
        object? page = _pageProvider?.GetPage(pageType);
        if (page == null)
        {
            return false;
        }

        if (dataContext != null && page is FrameworkElement element)
        {
            element.DataContext = dataContext;
        }

        Content = page;
        return true;
    }

    /// <summary>
    /// The page is not made a logical child here: the template's Frame shows it, since a Page may only sit in a
    /// Frame or a Window.
    /// </summary>
    protected override void OnContentChanged(object oldContent, object newContent)
    {
    }
}
