using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingTag_Company.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingTag_Company : Page
    {
        public SettingTag_Company()
        {
            InitializeComponent();
        }
    }
}
