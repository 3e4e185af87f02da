using System.Windows.Controls;
using System.Data.Common;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// NormalLogPage_LSN.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NormalLogPage_LSN : System.Windows.Controls.Page
    {        
        /// <summary>
        /// InitializeComponent creates the site, building and floor boxes; until it runs they are
        /// null.
        /// </summary>
        public NormalLogPage_LSN()
        {
            InitializeComponent();
        }
    }
}
