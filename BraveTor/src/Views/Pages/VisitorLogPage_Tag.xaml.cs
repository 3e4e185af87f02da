using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// VisitorLogPage_tag.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class VisitorLogPage_Tag : Page
    {
        /// <summary>
        /// InitializeComponent builds the page content from the XAML, which here is one empty grid.
        /// </summary>
        public VisitorLogPage_Tag()
        {
            InitializeComponent();
        }
    }
}
