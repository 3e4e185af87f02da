using System.Windows.Controls;

namespace BraveTor.Views.UserControls;
/// <summary>
/// TagAreaNameUserControl.xaml에 대한 상호 작용 논리
/// </summary>
public partial class TagAreaNameUserControl : UserControl
{
    public TagAreaNameUserControl()
    {
        InitializeComponent();
    }
}
