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
}

public class RichTextBox : System.Windows.Controls.RichTextBox
{
}

public class ToggleSwitch : ToggleButton
{
}
