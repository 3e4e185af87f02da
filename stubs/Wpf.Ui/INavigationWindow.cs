// A stand-in for the WPF-UI library (NuGet does not serve it here): the window that hosts navigation.
using Wpf.Ui.Abstractions;
using Wpf.Ui.Controls;

namespace Wpf.Ui;

public interface INavigationWindow
{
    void ShowWindow();

    void CloseWindow();

    INavigationView GetNavigation();

    bool Navigate(Type pageType);

    void SetPageService(INavigationViewPageProvider navigationViewPageProvider);

    void SetServiceProvider(IServiceProvider serviceProvider);
}
