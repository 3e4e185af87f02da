// A stand-in for the WPF-UI library (NuGet does not serve it here): the controls that XAML and code name, as the plain WPF controls.
using System.Windows.Controls.Primitives;

namespace Wpf.Ui.Controls;

public class Button : System.Windows.Controls.Button
{
}

public class ListView : System.Windows.Controls.ListView
{
}

public class ListViewItem : System.Windows.Controls.ListViewItem
{
}

public class DataGrid : System.Windows.Controls.DataGrid
{
}

public class MenuItem : System.Windows.Controls.MenuItem
{
}

public class TextBox : System.Windows.Controls.TextBox
{
}

public class PasswordBox : TextBox
{
    public static readonly System.Windows.DependencyProperty PasswordProperty = System.Windows.DependencyProperty.Register(
        nameof(Password), typeof(string), typeof(PasswordBox),
        new System.Windows.FrameworkPropertyMetadata("", System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, e) => ((PasswordBox)d).Text = (string)e.NewValue));

    // The text typed, bindable like WPF-UI's Password (the stand-in does not mask it).
    public string Password
    {
        get => (string)GetValue(PasswordProperty);
        set => SetValue(PasswordProperty, value);
    }

    protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        Password = Text;
    }
}

public class RichTextBox : System.Windows.Controls.RichTextBox
{
}

public class ToggleSwitch : ToggleButton
{
}
