// A stand-in for the WPF-UI library (NuGet does not serve it here): joins the registered page provider to the navigation control.
using Wpf.Ui.Abstractions;
using Wpf.Ui.Controls;

namespace Wpf.Ui;

public interface INavigationService
{
    void SetNavigationControl(INavigationView navigation);
}

public class NavigationService : INavigationService
{
    private readonly INavigationViewPageProvider _pageProvider;

    public NavigationService(INavigationViewPageProvider pageProvider)
    {
        _pageProvider = pageProvider;
    }

    /// <summary>
    /// The control then asks the provider for each page it navigates to.
    /// </summary>
    public void SetNavigationControl(INavigationView navigation)
    {
        navigation.SetPageProviderService(_pageProvider);
    }
}
