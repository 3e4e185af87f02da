using System.Windows;

namespace BraveTor.Views.Windows;
/// <summary>
/// FloorDeviceSearchWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class FloorDeviceSearchWindow : Window
{
    public FloorDeviceSearchWindow()
    {
        InitializeComponent();
    }
}
