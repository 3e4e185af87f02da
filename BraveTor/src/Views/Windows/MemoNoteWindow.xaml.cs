/*
 * Provides a memo editor window that acts as its own binding source. DataContext points at the
 * window itself, and MemoContent raises PropertyChanged so that bound controls refresh. The OK and
 * Close buttons set DialogResult, which becomes the ShowDialog return value.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Windows
{
    public partial class MemoNoteWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _memoContent = "";
        public string MemoContent
        {
            get { return _memoContent; }
            set
            {
                _memoContent = value;
                // Raises the change notification on every assignment, even when the value is the
                // same.
                OnPropertyChanged(nameof(MemoContent));
            }
        }

        public MemoNoteWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws unless the window was opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
