using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Pages.Blank
{
    /// <summary>
    /// DataAnalysisNullPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DataAnalysisNullPage : Page
    {
        /// <summary>
        /// Shows an empty grid where no analysis is selected.
        /// </summary>
        public DataAnalysisNullPage()
        {
            // Loads the empty grid from the markup.
            InitializeComponent();
        }
    }
}
