using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingMultiFire_Control.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingMultiFire_Control : Page
    {
        public SettingMultiFire_Control()
        {
            InitializeComponent();
        }
    }
}
