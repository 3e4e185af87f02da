using BraveTor.ZoomAndPan;

namespace BraveTor.Views.UserControls;
/// <summary>
/// PageUserControl.xaml에 대한 상호 작용 논리
/// </summary>
public partial class PageUserControl : ZoomAndPanControl
{
    /// <summary>
    /// The base class is ZoomAndPanControl, so the XAML root has to be that type as well.
    /// </summary>
    public PageUserControl()
    {
        InitializeComponent();
    }
}
