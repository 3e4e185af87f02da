using System.Windows;

namespace BraveTor.Views.Windows;
/// <summary>
/// FloorMemoEditWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class FloorMemoEditWindow : Window
{
    public FloorMemoEditWindow()
    {
        InitializeComponent();
    }
}
