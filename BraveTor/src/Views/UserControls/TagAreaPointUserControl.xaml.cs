using System.Windows.Controls;

namespace BraveTor.Views.UserControls;
/// <summary>
/// TagAreaPointUserControl.xaml에 대한 상호 작용 논리
/// </summary>
public partial class TagAreaPointUserControl : UserControl
{
    public TagAreaPointUserControl()
    {
        InitializeComponent();
    }
}
