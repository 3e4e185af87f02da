using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingPage_Conn.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingPage_Conn : Page
    {
        public SettingPage_Conn()
        {
            InitializeComponent();
        }
    }
}
