using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Pages.Blank
{
    /// <summary>
    /// HomeNullPage_Addition.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class HomeNullPage_Addition : Page
    {
        /// <summary>
        /// The XAML for this page holds only an empty grid.
        /// </summary>
        public HomeNullPage_Addition()
        {
            // Loads the empty grid from the markup.
            InitializeComponent();
        }
    }
}
