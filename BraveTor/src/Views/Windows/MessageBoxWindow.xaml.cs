/*
 * Shows a modal message with a title, a main line and an optional second line. OK reports true
 * through DialogResult.
 */
using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Windows
{
    public partial class MessageBoxWindow : Window
    {
        public MessageBoxWindow(string title, string msg1, string msg2 = "")
        {
            InitializeComponent();
            tbTitle.Text = title;
            MsgText1.Text = msg1;
            // A null or empty msg2 collapses the second line so that it takes no layout space.
            if (string.IsNullOrEmpty(msg2))
            {
                MsgText2.Visibility = Visibility.Collapsed;
            }
            else
            {
                MsgText2.Text = msg2;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // On a modal window, setting DialogResult also closes it.
            DialogResult = true;
        }
    }
}
