// A stand-in for the WPF-UI library (NuGet does not serve it here): maps its XAML namespace to the controls below.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
