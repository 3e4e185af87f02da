using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// FireGateWaySearchPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FireGateWaySearchPage : Page
    {
        public FireGateWaySearchPage()
        {
            InitializeComponent();
        }
    }
}
