/*
 * Status window whose one text line is replaced, not appended, on each SetStatus call.
 */
using System.Windows;

namespace BraveTor.Views.Windows;
public partial class UpdateWindow : Window
{
    public UpdateWindow()
    {
        InitializeComponent();
    }

    public void SetStatus(string message)
    {
        txtStatus.Text = message;
    }
}
