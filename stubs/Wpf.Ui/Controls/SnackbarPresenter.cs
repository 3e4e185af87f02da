// A stand-in for the WPF-UI library (NuGet does not serve it here): the place where the snackbar service shows its notice.
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

public class SnackbarPresenter : ContentPresenter
{
}

public enum ControlAppearance
{
    Danger,
}
