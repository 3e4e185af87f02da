// A stand-in for the WPF-UI library (NuGet does not serve it here): the page provider the app implements.
namespace Wpf.Ui.Abstractions;

/// <summary>
/// Gives the page object that a navigation view shows for a page type.
/// </summary>
public interface INavigationViewPageProvider
{
    object? GetPage(Type pageType);
}
