/*
 * Page code-behind with no logic beyond loading its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// NormalLogPage_Addition.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NormalLogPage_Addition : System.Windows.Controls.Page
    {
        public NormalLogPage_Addition()
        {
            // Connects named elements and markup-declared handlers to this instance.
            InitializeComponent();            
        }
    }
}
