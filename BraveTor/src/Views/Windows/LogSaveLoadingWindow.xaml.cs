using System.Windows;

namespace BraveTor.Views.Windows;
/// <summary>
/// LogSaveLoadingWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class LogSaveLoadingWindow : Window
{
    public LogSaveLoadingWindow()
    {
        InitializeComponent();
    }
}
