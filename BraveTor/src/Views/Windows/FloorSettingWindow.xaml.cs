using System.Windows;

namespace BraveTor.Views.Windows;
/// <summary>
/// FloorSettingWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class FloorSettingWindow : Window
{
    public FloorSettingWindow()
    {
        InitializeComponent();
    }
}
