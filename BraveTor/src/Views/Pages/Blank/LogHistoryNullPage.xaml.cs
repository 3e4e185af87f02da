using BraveTor.ViewModels;
using System.Windows.Controls;


namespace BraveTor.Views.Pages.Blank
{
    /// <summary>
    /// LogHistoryNullPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LogHistoryNullPage : Page
    {
        /// <summary>
        /// Placeholder page shown when the log history has no entries to list.
        /// </summary>
        public LogHistoryNullPage()
        {
            InitializeComponent();
        }

        
    }
}
