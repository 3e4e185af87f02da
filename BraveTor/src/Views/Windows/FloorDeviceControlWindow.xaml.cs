using System.Windows;

namespace BraveTor.Views.Windows;
/// <summary>
/// FloorDeviceControlWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class FloorDeviceControlWindow : Window
{
    public FloorDeviceControlWindow()
    {
        InitializeComponent();
    }
}
