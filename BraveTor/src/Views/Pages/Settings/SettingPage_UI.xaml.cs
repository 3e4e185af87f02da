using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingPage_UI.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingPage_UI : Page
    {
        public SettingPage_UI()
        {
            InitializeComponent();
        }
    }
}
