using System.Windows.Controls;

namespace BraveTor.Views.UserControls;
/// <summary>
/// TagGatewayUserControl.xaml에 대한 상호 작용 논리
/// </summary>
public partial class TagGatewayUserControl : UserControl
{
    public TagGatewayUserControl()
    {
        InitializeComponent();
    }
}
