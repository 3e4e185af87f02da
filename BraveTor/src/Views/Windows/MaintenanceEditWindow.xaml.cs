using System.Windows;

namespace BraveTor.Views.Windows;
/// <summary>
/// MaintenanceEditWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class MaintenanceEditWindow : Window
{
    public MaintenanceEditWindow()
    {
        InitializeComponent();
    }
}
