using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// ControlLogPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ControlLogPage : Page
    {
        public ControlLogPage()
        {
            InitializeComponent();
        }
    }
}
