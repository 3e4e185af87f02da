using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// EvacuationTrainingLogPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EvacuationTrainingLogPage : Page
    {
        public EvacuationTrainingLogPage()
        {
            InitializeComponent();
        }
    }
}
