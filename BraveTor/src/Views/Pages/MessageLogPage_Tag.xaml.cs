using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// MessageLogPage_Tag.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MessageLogPage_Tag : Page
    {
        public MessageLogPage_Tag()
        {
            InitializeComponent();
        }
    }
}
