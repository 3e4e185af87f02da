using System.Windows;

namespace BraveTor.Views.Windows;
/// <summary>
/// FloorDeviceScheduleWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class FloorDeviceScheduleWindow : Window
{
    public FloorDeviceScheduleWindow()
    {
        InitializeComponent();
    }
}
