using System.Windows.Controls;

namespace BraveTor.Views.UserControls
{
    /// <summary>
    /// TagAreaInfoUserControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TagAreaInfoUserControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout.
        /// </summary>
        public TagAreaInfoUserControl()
        {
            InitializeComponent();
        }
    }
}
