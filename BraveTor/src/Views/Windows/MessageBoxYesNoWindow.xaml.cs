/*
 * Asks a yes-or-no question in a modal window. OK makes ShowDialog return true and Close makes it
 * return false. MainWindow relies on this to confirm an exit.
 */
using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Windows
{
    public partial class MessageBoxYesNoWindow : Window
    {
        public MessageBoxYesNoWindow(string title, string msg1, string msg2 = "")
        {
            InitializeComponent();
            tbTitle.Text = title;
            MsgText1.Text = msg1;
            // A null or empty msg2 collapses the second line instead of showing an empty row.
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
            DialogResult = true;
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
