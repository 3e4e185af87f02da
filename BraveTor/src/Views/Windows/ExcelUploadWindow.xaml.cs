using System.Windows;

namespace BraveTor.Views.Windows;
/// <summary>
/// ExcelUploadWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class ExcelUploadWindow : Window
{
    public ExcelUploadWindow()
    {
        InitializeComponent();
    }
}
