using System.Windows.Controls;

namespace BraveTor.Views.UserControls;
/// <summary>
/// MemoUserControl.xaml에 대한 상호 작용 논리
/// </summary>
public partial class MemoUserControl : UserControl
{
    public MemoUserControl()
    {
        InitializeComponent();
    }
}
