using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// PendingLogPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PendingLogPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// InitializeComponent creates the site, building and floor boxes; until it runs they are
        /// null.
        /// </summary>
        public PendingLogPage()
        {
            InitializeComponent();
        }

    }
}
