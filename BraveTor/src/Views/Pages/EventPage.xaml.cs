using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// EventPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EventPage : Page
    {
        public EventPage()
        {
            InitializeComponent();
        }
    }
}
