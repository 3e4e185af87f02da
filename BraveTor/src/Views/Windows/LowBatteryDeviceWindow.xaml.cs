using System.Windows;

namespace BraveTor.Views.Windows;
/// <summary>
/// LowBatteryDeviceWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class LowBatteryDeviceWindow : Window
{
    public LowBatteryDeviceWindow()
    {
        InitializeComponent();
    }
}
