using System.Windows;

namespace BraveTor.Views.Windows;
/// <summary>
/// IndividualInformationConfirmWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class IndividualInformationConfirmWindow : Window
{
    public IndividualInformationConfirmWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The caller records the consent only when ShowDialog returns true.
    /// </summary>
    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
