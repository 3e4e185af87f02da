/*
 * Centres a node's label panel on its anchor whenever the panel resizes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BraveTor.Views.UserControls;
/// <summary>
/// LSNNodeUserControl.xaml에 대한 상호 작용 논리
/// </summary>
public partial class LSNNodeUserControl : UserControl
{
    public LSNNodeUserControl()
    {
        InitializeComponent();
    }

    private void nodeText_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The width comes from the event's new size and is written to tb_transform. The panel's
        // own transform only decides whether the shift happens.
        if (sender is StackPanel sp && sp.RenderTransform is TranslateTransform)
            tb_transform.X = -e.NewSize.Width / 2;
    }

}
