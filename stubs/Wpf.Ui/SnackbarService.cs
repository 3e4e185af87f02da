// A stand-in for the WPF-UI library (NuGet does not serve it here): shows a notice in the snackbar presenter.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Wpf.Ui.Controls;

namespace Wpf.Ui;

public interface ISnackbarService
{
    void SetSnackbarPresenter(SnackbarPresenter contentPresenter);

    void Show(string title, string message, ControlAppearance appearance, UIElement? icon, TimeSpan timeout);
}

public class SnackbarService : ISnackbarService
{
    private SnackbarPresenter? _presenter;

    public void SetSnackbarPresenter(SnackbarPresenter contentPresenter)
    {
        _presenter = contentPresenter;
    }

    /// <summary>
    /// A new notice replaces the one shown; it goes when clicked or when the timeout ends.
    /// </summary>
    public void Show(string title, string message, ControlAppearance appearance, UIElement? icon, TimeSpan timeout)
    {
        SnackbarPresenter? presenter = _presenter;
        // With no presenter set, the notice is dropped silently here, whereas WPF-UI's service
        // throws InvalidOperationException.
        if (presenter == null)
        {
            return;
        }

        StackPanel text = new StackPanel();
        text.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, Foreground = Brushes.White });
        text.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White });

        DockPanel row = new DockPanel();
        if (icon != null)
        {
            DockPanel.SetDock(icon, Dock.Left);
            row.Children.Add(icon);
        }
        row.Children.Add(text);

        Border notice = new Border
        {
            Child = row,
            Padding = new Thickness(12),
            Margin = new Thickness(12),
            CornerRadius = new CornerRadius(4),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Bottom,
            Background = appearance == ControlAppearance.Danger ? Brushes.Firebrick : Brushes.DimGray,
        };

        DispatcherTimer timer = new DispatcherTimer { Interval = timeout };
        void Hide()
        {
            timer.Stop();
            if (presenter.Content == notice)
            {
                presenter.Content = null;
            }
        }
        timer.Tick += (s, e) => Hide();
        notice.MouseLeftButtonUp += (s, e) => Hide();

        presenter.Content = notice;
        timer.Start();
    }
}
