using System.Windows.Controls;

namespace BraveTor.Views.UserControls;
/// <summary>
/// CCTVUserControl.xaml에 대한 상호 작용 논리
/// </summary>
public partial class CCTVUserControl : UserControl
{
    public CCTVUserControl()
    {
        InitializeComponent();
    }
}
