using System.Windows.Controls;

namespace BraveTor.Views.Pages.Settings
{
    /// <summary>
    /// SettingHybridFire_Schedule.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingHybridFire_Schedule : Page
    {
        public SettingHybridFire_Schedule()
        {
            InitializeComponent();
        }
    }
}
