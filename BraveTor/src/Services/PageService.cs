using System;
using System.Windows;

namespace BraveTor.Services
{
    /// <summary>
    /// Resolves pages from the DI container and accepts only FrameworkElement types.
    /// </summary>
    public class PageService
    {
        #region Property

        private readonly IServiceProvider _serviceProvider;
        #endregion

        #region Constructor
        public PageService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Returns the page if the instance of the page exists otherwise returns null.
        /// </summary>
        /// <typeparam name="T">Type of page to get</typeparam>
        /// <returns></returns>
        public T? GetPage<T>() where T : class
        {
            // The type check runs before resolving, so a non-WPF type throws even if it is
            // registered.
            if (!typeof(FrameworkElement).IsAssignableFrom(typeof(T)))
            {
                throw new InvalidOperationException("The page should be a WPF control.");
            }

            // Returns null when T is not registered.
            return (T?)_serviceProvider.GetService(typeof(T));
        }

        /// <summary>
        /// Returns the page if the instance of the page exists otherwise returns null.
        /// </summary>
        /// <param name="pageType">Tyoe of page to get</param>
        /// <returns></returns>
        public FrameworkElement? GetPage(Type pageType)
        {
            if (!typeof(FrameworkElement).IsAssignableFrom(pageType))
            {
                throw new InvalidOperationException("The page should be a WPF control.");
            }

            // Returns null when pageType is not registered, since the as cast passes null through.
            return _serviceProvider.GetService(pageType) as FrameworkElement;
        }
        #endregion
    }
}
