/*
 * Page code-behind whose constructor does nothing except load the XAML markup.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Wpf.Ui.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// SitePage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SitePage : System.Windows.Controls.Page
    {       
        public SitePage()
        {
            // Named elements stay unset until this call finishes.
            InitializeComponent();
        }
    }
}
