using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// EnterLogPage_Tag.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EnterLogPage_Tag : Page
    {
        public EnterLogPage_Tag()
        {
            InitializeComponent();
        }
    }
}
