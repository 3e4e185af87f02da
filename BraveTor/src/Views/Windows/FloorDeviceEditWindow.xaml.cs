using System.Windows;

namespace BraveTor.Views.Windows;
/// <summary>
/// FloorDeviceEditWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class FloorDeviceEditWindow : Window
{
    public FloorDeviceEditWindow()
    {
        InitializeComponent();
    }
}
