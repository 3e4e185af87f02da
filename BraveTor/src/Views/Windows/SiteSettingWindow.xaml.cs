/*
 * Shows the site setting window. All of its content and behaviour come from the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using MessageBox = System.Windows.MessageBox;

namespace BraveTor.Views.Windows
{
    public partial class SiteSettingWindow : Window
    {
        public SiteSettingWindow()
        {
            InitializeComponent();
        }
    }
}
