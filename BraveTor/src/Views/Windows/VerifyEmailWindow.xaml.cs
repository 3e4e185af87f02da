/*
 * Email-verification dialog that builds its view model from the given user data and limits the
 * code box MsgText2 to digits. Typed text and pasted text are filtered separately. The view model
 * closes the dialog through CloseAction, which sets DialogResult, while the OK and close buttons
 * set it directly.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;

namespace BraveTor.Views.Windows;
/// <summary>
/// VerifyEmailWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class VerifyEmailWindow : Window
{
    public VerifyEmailWindow( UserDataObject userData )
    {
        InitializeComponent();
        // Pasting does not go through PreviewTextInput, so it needs its own handler to keep
        // non-digits out.
        DataObject.AddPastingHandler(MsgText2, MsgText2_Pasting);

        var vm = new VerifyEmailWindowViewModel( this, userData )
        {
            CloseAction = result => DialogResult = result
        };
        DataContext = vm;
    }


    /// <summary>
    /// Matches any run of non-digits, so typed text containing one is rejected.
    /// </summary>
    private static readonly Regex _numericRegex = new Regex("[^0-9]+");

    private void MsgText2_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        e.Handled = _numericRegex.IsMatch(e.Text);
    }

    private void MsgText2_Pasting(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            string pastedText = (string)e.DataObject.GetData(typeof(string));
            // A single non-digit cancels the whole paste, so "12a4" inserts nothing. Pastes with
            // no text data are cancelled as well.
            if (!pastedText.All(char.IsDigit))
            {
                e.CancelCommand();
            }
        }
        else
        {
            e.CancelCommand();
        }
    }

    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }
    
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

}
