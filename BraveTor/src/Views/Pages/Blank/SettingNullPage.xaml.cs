using BraveTor.ViewModels;
using System.Windows.Controls;

namespace BraveTor.Views.Pages.Blank
{
    /// <summary>
    /// SettingNullPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingNullPage : Page
    {
        /// <summary>
        /// Placeholder page shown when the settings view has no data to display.
        /// </summary>
        public SettingNullPage()
        {
            InitializeComponent();
        }
    }
}
