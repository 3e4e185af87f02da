using System.Windows.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// HomePage_Total.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class HomePage_Total : Page
    {
        public HomePage_Total()
        {
            InitializeComponent();
        }
    }
}
