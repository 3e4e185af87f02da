/*
 * Shows the password reset dialog with a PasswordResetWindowViewModel as its binding source.
 */
using BraveTor.ViewModels.Windows;
using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Windows
{
    public partial class PasswordResetWindow : Window
    {
        public PasswordResetWindow()
        {
            InitializeComponent();
            PasswordResetWindowViewModel viewModel = new PasswordResetWindowViewModel(this);
            // Gives the view model a way to end the dialog. Setting DialogResult closes it and
            // sets the ShowDialog result.
            viewModel.CloseAction = (result) => this.DialogResult = result;
            DataContext = viewModel;
        }
    }
}
