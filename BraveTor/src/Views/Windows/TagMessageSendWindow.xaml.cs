using System.Windows;
using System.Windows.Controls;

namespace BraveTor.Views.Windows;
/// <summary>
/// TagMessageSendWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class TagMessageSendWindow : Window
{
    /// <summary>
    /// InitializeComponent must run first; it builds the named elements from the XAML that any
    /// handler here would touch.
    /// </summary>
    public TagMessageSendWindow()
    {
        InitializeComponent();
    }
}
