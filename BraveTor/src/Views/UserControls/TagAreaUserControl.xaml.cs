using System.Windows.Controls;

namespace BraveTor.Views.UserControls;
/// <summary>
/// Interaction logic for TagAreaUserControl.xaml
/// </summary>
public partial class TagAreaUserControl : UserControl
{
    public TagAreaUserControl()
    {
        InitializeComponent();
    }
}
