/*
 * Keeps a node's label text horizontally centred on its anchor whenever the text's width changes.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace BraveTor.Views.UserControls;
/// <summary>
/// AdditionNodeUserControl.xaml에 대한 상호 작용 논리
/// </summary>
public partial class AdditionNodeUserControl : UserControl
{
    public AdditionNodeUserControl()
    {
        InitializeComponent();
    }

    private void nodeText_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
          // Moving left by half the rendered width centres it: text 60 wide gives X = -30.
          if (sender is TextBlock tb &&
                tb.RenderTransform is TranslateTransform translate)
                translate.X = -tb.ActualWidth / 2;
    }

}
