// A stand-in for the WPF-UI library (NuGet does not serve it here): services the app registers and hands on but never calls.
namespace Wpf.Ui;

public interface IThemeService
{
}

public class ThemeService : IThemeService
{
}

public interface ITaskBarService
{
}

public class TaskBarService : ITaskBarService
{
}

public interface IContentDialogService
{
}

public class ContentDialogService : IContentDialogService
{
}
