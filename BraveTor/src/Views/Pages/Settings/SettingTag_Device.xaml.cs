using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingTag_Device.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingTag_Device : Page
    {
        public SettingTag_Device()
        {
            InitializeComponent();
        }
    }
}
