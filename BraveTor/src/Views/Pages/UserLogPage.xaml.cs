/*
 * Page code-behind with nothing beyond a constructor that loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using System.Data.Common;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// UserLogPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UserLogPage : System.Windows.Controls.Page
    {
        public UserLogPage()
        {
            // Builds the page's visual tree from its XAML.
            InitializeComponent();            
        }                
    }
}
