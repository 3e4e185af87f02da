/*
 * Window code-behind that loads its XAML layout and filters text-box input so that only digit
 * characters are accepted.
 */
#region

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace BraveTor.Views.Windows;

public partial class AlarmTestWindow : Window
{
    public AlarmTestWindow()
    {
        InitializeComponent();
    }

    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Setting Handled cancels the typed text, so any non-digit character, as in "4a", rejects
        // the whole chunk.
        e.Handled = !e.Text.All(char.IsDigit);
    }

    private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Backspace is left unhandled so that it still deletes characters.
        if (e.Key == Key.Back) e.Handled = false;
    }
}
