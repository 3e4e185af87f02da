using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// TagGateWaySearchPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TagGateWaySearchPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// InitializeComponent creates Gateway_DeviceList, which stays null until this call has
        /// run.
        /// </summary>
        public TagGateWaySearchPage()
        {
            InitializeComponent();
        }       
    }
}
