using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using BraveTor.Views.Windows;
using System.Windows;
using Wpf.Ui;

namespace BraveTor.Services
{
    /// <summary>
    /// Hosted service that opens the main navigation window when the generic host starts; it has
    /// nothing to release on shutdown.
    /// </summary>
    public class ApplicationHostService : IHostedService
    {

        private readonly IServiceProvider _serviceProvider;
        private readonly INavigationService _navigationService;
        private readonly IThemeService _themeService;
        private readonly ITaskBarService _taskBarService;

        private INavigationWindow _navigationWindow;

        public ApplicationHostService(IServiceProvider serviceProvider, INavigationService navigationService, IThemeService themeService, ITaskBarService taskBarService)
        {
            _serviceProvider = serviceProvider;
            _navigationService = navigationService;
            _themeService = themeService;
            _taskBarService = taskBarService;
        }

        /// <summary>
        /// Triggered when the application host is ready to start the service.
        /// </summary>
        /// <param name="cancellationToken">Indicates that the start process has been aborted.</param>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            await HandleActivationAsync();
        }

        /// <summary>
        /// Triggered when the application host is performing a graceful shutdown.
        /// </summary>
        /// <param name="cancellationToken">Indicates that the shutdown process should no longer be graceful.</param>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            await Task.CompletedTask;
        }

        private async Task HandleActivationAsync()
        {
            await Task.CompletedTask;

            // Opens a window only if no MainWindow exists yet, so a repeated start does not create
            // a second main window.
            if (!Application.Current.Windows.OfType<MainWindow>().Any())
            {
                // INavigationWindow must be registered in the container; a missing registration
                // leaves null here and ShowWindow then throws NullReferenceException.
                _navigationWindow = (_serviceProvider.GetService(typeof(INavigationWindow)) as INavigationWindow)!;
                _navigationWindow!.ShowWindow();

                // The window is shown before navigating, and HomeNullPage_Total is always the
                // first page.
                _navigationWindow.Navigate(typeof(Views.Pages.Blank.HomeNullPage_Total));
            }

            await Task.CompletedTask;
        }
    }
}
