/*
 * Keeps a node's label panel horizontally centred on its anchor whenever the panel's width
 * changes.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace BraveTor.Views.UserControls;
/// <summary>
/// ASNNodeUserControl.xaml에 대한 상호 작용 논리
/// </summary>
public partial class ASNNodeUserControl : UserControl
{
    public ASNNodeUserControl()
    {
        InitializeComponent();
    }

    private void nodeText_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
        // Moving left by half the width centres it: a panel 80 wide gives X = -40.
        if (sender is StackPanel panel &&
            panel.RenderTransform is TranslateTransform translate)
            translate.X = -panel.ActualWidth / 2;
    }
}
