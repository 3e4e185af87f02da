using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Windows;
/// <summary>
/// TagUserListWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class TagUserListWindow : Window
{
    /// <summary>
    /// Only loads the XAML layout; any list data must come from elsewhere, since nothing is set
    /// here.
    /// </summary>
    public TagUserListWindow()
    {
        InitializeComponent();
    }
}
