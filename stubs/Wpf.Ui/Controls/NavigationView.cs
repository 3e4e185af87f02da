// A stand-in for the WPF-UI library (NuGet does not serve it here): a navigation control that shows the page it navigates to.
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Abstractions;

namespace Wpf.Ui.Controls;

public interface INavigationView
{
    bool Navigate(Type pageType, object? dataContext = null);

    void SetPageProviderService(INavigationViewPageProvider navigationViewPageProvider);
}

public class NavigationView : ContentControl, INavigationView
{
    private INavigationViewPageProvider? _pageProvider;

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
}
