/*
 * Code-behind for a page whose content and layout come entirely from its XAML.
 */
using BraveTor.ViewModels;
using System.Windows.Controls;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;


namespace BraveTor.Views.Pages.Blank
{
    /// <summary>
    /// HomeNullPage_MultiFire.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class HomeNullPage_MultiFire : Page
    {
        public HomeNullPage_MultiFire()
        {
            // Builds the element tree defined in XAML, the page's only setup step.
            InitializeComponent();
            
        }

       
    }
}
