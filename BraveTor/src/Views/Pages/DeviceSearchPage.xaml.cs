using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// DeviceSearchPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DeviceSearchPage : Page
    {
        public DeviceSearchPage()
        {
            InitializeComponent();
        }
    }
}
