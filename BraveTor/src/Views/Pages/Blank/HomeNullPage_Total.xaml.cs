/*
 * Code-behind for a page that only loads its XAML layout when constructed.
 */
using BraveTor.ViewModels;
using System.Windows.Controls;

namespace BraveTor.Views.Pages.Blank
{

    public partial class HomeNullPage_Total : Page
    {
        public HomeNullPage_Total()
        {
            InitializeComponent();
            
        }

      
    }
}
