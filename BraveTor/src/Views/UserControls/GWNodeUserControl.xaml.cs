using System.Windows.Controls;

namespace BraveTor.Views.UserControls;
/// <summary>
/// GWNodeUserControl.xaml에 대한 상호 작용 논리
/// </summary>
public partial class GWNodeUserControl : UserControl
{
    public GWNodeUserControl()
    {
        InitializeComponent();
    }
}
