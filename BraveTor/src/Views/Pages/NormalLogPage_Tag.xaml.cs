using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// NormalLogPage_Tag.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NormalLogPage_Tag : Page
    {
        /// <summary>
        /// InitializeComponent builds the page content from the XAML, which here is one empty grid.
        /// </summary>
        public NormalLogPage_Tag()
        {
            InitializeComponent();
        }
    }
}
