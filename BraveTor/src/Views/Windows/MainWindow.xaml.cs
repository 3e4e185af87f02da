/*
 * Hosts the main navigation shell. The constructor passes the injected navigation, theme, taskbar,
 * snackbar and dialog services to a MainWindowViewModel, takes that view model's root navigation
 * control, registers it with the navigation service, and then binds the window to the view model.
 * The INavigationWindow members forward either to the window or to that navigation control. Mouse
 * handling lets the user drag the window from anywhere except a button, and closing asks for
 * confirmation before the application shuts down.
 */
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Wpf.Ui;
using Wpf.Ui.Abstractions;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace BraveTor.Views.Windows
{
    public partial class MainWindow : FluentWindow, INavigationWindow
    {
        private readonly INavigationService _navigationService;
        private IServiceProvider _serviceProvider;
        private readonly IThemeService _themeService;
        private readonly ITaskBarService _taskBarService;
        private readonly ISnackbarService _snackbarService;
        private readonly IContentDialogService _contentDialogService;
        private INavigationView _navigationView;
        private MainWindowViewModel _mainWindowViewModel;

        public MainWindow(
            INavigationService navigationService,
            IThemeService themeService,
            ITaskBarService taskBarService,
            ISnackbarService snackbarService,
            IContentDialogService contentDialogService)
        {
            _navigationService = navigationService;
            _themeService = themeService;
            _taskBarService = taskBarService;
            _snackbarService = snackbarService;
            _contentDialogService = contentDialogService;

            // InitializeComponent must run first, because MainSnackbar and the other named
            // controls exist only after the XAML is loaded.
            InitializeComponent();
            _snackbarService.SetSnackbarPresenter(MainSnackbar);

            _mainWindowViewModel = new MainWindowViewModel(this, _navigationService, _themeService, _taskBarService, _snackbarService, _contentDialogService);
            // The navigation control comes from the view model rather than from this window's
            // fields, so this line has to follow the view model's construction.
            _navigationView = _mainWindowViewModel._rootNavigation;

            _navigationService.SetNavigationControl(_navigationView);

            this.DataContext = _mainWindowViewModel;
        }

        #region INavigationWindow methods

        void INavigationWindow.ShowWindow() => Show();
        void INavigationWindow.CloseWindow() => Close();
        INavigationView INavigationWindow.GetNavigation() => _navigationView;
        bool INavigationWindow.Navigate(Type pageType) => _navigationView.Navigate(pageType, null);
        void INavigationWindow.SetPageService(INavigationViewPageProvider navigationViewPageProvider) => _navigationView.SetPageProviderService(navigationViewPageProvider);
        void INavigationWindow.SetServiceProvider(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

        #endregion INavigationWindow methods

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Check if the clicked element is within a Button
            DependencyObject? originalSource = e.OriginalSource as DependencyObject;
            // Walks up the visual tree from the clicked element. A press anywhere inside a Button
            // or ToggleButton, such as on its text, then still counts as a button press and does
            // not start a drag.
            while (originalSource != null)
            {
                if (originalSource is System.Windows.Controls.Button || originalSource is System.Windows.Controls.Primitives.ToggleButton)
                {
                    // Ignore the drag operation if the Button is clicked
                    return;
                }

                originalSource = VisualTreeHelper.GetParent(originalSource);
            }

            // DragMove throws unless the left button is down, which is why the button state is
            // checked first.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                // 마우스 왼쪽 버튼이 눌려 있으면 창을 끌 수 있도록 함
                DragMove();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            tgUserEdit.IsChecked = false;
        }

        private void FluentWindow_Closing(object sender, CancelEventArgs e)
        {
            MessageBoxYesNoWindow yesNoWindow = new MessageBoxYesNoWindow("알림", "프로그램을 종료하시겠습니까?", "");
            // Any result other than an explicit true keeps the window open.
            if (yesNoWindow.ShowDialog() != true)
            {
                e.Cancel = true;
                return;
            }
            // Shutdown ends the whole application, not just this window, so a confirmed close also
            // closes every other open window.
            System.Windows.Application.Current.Shutdown();
        }
    }
}
