using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingMultiFire_Device.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingMultiFire_Device : Page
    {
        public SettingMultiFire_Device()
        {
            InitializeComponent();
        }
    }
}
