/*
 * User edit dialog whose phone-number box accepts only digit keys and Backspace.
 */
using BraveTor.Models;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.Views.Windows;
public partial class UserEditWindow : Window
{
    public UserEditWindow()
    {
        InitializeComponent();
    }

    private void TxtPhoneNumber_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Both digit rows and Backspace pass through. Any other key is marked handled and never
        // reaches the box.
        if ((e.Key >= Key.D0 && e.Key <= Key.D9) ||
            (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
            (e.Key == Key.Back))
        {
            return;
        }
        
        e.Handled = true; 
    }
}
