using System.Windows.Controls;


namespace BraveTor.Views.Pages
{
    /// <summary>
    /// TagSensorSearchPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TagSensorSearchPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// InitializeComponent creates Tag_DeviceList; it is null before this call.
        /// </summary>
        public TagSensorSearchPage()
        {
            InitializeComponent();
        }
    }
}
