/*
 * Warns that the session is timing out and holds the MainWindowViewModel that tracks activity. OK
 * resets the activity clock and clears the warning flag, then closes the window. Any other way of
 * closing the window, whether the Close button, the title bar or a keyboard shortcut, shuts the
 * application down.
 */
using BraveTor.ViewModels.Windows;
using System;
using System.ComponentModel;
using System.Windows;

namespace BraveTor.Views.Windows
{
    public partial class SessionTimeOutWindow : Window
    {
        private MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Stays false unless OK is pressed, and the Closing handler reads it to decide whether to
        /// shut down.
        /// </summary>
        bool bExtend = false;

        public SessionTimeOutWindow(MainWindowViewModel mainWindowViewModel)
        {
            InitializeComponent();
            _mainWindowViewModel = mainWindowViewModel;
            this.Closing += SessionTimeOutWindow_Closing;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            _mainWindowViewModel.LastActivityTime = DateTime.Now;
            _mainWindowViewModel.isWarningShown = false;

            // This must be set before Close, because Close raises Closing synchronously and would
            // otherwise end the application.
            bExtend = true;

            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void SessionTimeOutWindow_Closing(object? sender, CancelEventArgs e)
        {
            if (!bExtend)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }
    }
}
