using Wpf.Ui;
using Wpf.Ui.Abstractions;

namespace BraveTor.Services
{
    /// <summary>
    /// Builds pages by calling their parameterless constructors, not from the DI container.
    /// </summary>
    public class NavigationViewPageProvider : INavigationViewPageProvider
    {
        /// <summary>
        /// Returns view for specified <see cref="Type"/>.
        /// </summary>
        /// <param name="pageType">Type for which we want to return the view.</param>
        /// <returns></returns>
        public object? GetPage(Type pageType)
        {
            if (pageType == null)
            {
                return null;
            }

            // A type without a usable constructor, or one whose constructor throws, yields null
            // instead of an exception.
            try
            {
                return Activator.CreateInstance(pageType);
            }
            catch(System.Exception)
            {
                return null;
            }
        }
    }
}
