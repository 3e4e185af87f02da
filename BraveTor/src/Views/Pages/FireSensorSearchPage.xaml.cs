using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// FireSensorSearchPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FireSensorSearchPage : Page
    {
        public FireSensorSearchPage()
        {
            InitializeComponent();
        }
    }
}
