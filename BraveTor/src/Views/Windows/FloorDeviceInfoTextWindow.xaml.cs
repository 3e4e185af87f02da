using System.Windows;

namespace BraveTor.Views.Windows;
/// <summary>
/// FloorDeviceInfoTextWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class FloorDeviceInfoTextWindow : Window
{
    public FloorDeviceInfoTextWindow()
    {
        InitializeComponent();
    }
}
