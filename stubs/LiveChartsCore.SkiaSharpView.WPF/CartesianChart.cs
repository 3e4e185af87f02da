// A stand-in for LiveCharts' WPF control (LiveChartsCore.SkiaSharpView.WPF, which NuGet does not serve here): holds the chart settings the app sets and the series and axes its views bind; it draws no chart.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.Painting;

namespace LiveChartsCore.SkiaSharpView.WPF;

public class CartesianChart : UserControl
{
    public static readonly DependencyProperty SeriesProperty =
        DependencyProperty.Register(nameof(Series), typeof(IEnumerable<ISeries>), typeof(CartesianChart));

    public static readonly DependencyProperty XAxesProperty =
        DependencyProperty.Register(nameof(XAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart));

    public static readonly DependencyProperty YAxesProperty =
        DependencyProperty.Register(nameof(YAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart));

    public IEnumerable<ISeries>? Series
    {
        get => (IEnumerable<ISeries>?)GetValue(SeriesProperty);
        set => SetValue(SeriesProperty, value);
    }

    public IEnumerable<ICartesianAxis>? XAxes
    {
        get => (IEnumerable<ICartesianAxis>?)GetValue(XAxesProperty);
        set => SetValue(XAxesProperty, value);
    }

    public IEnumerable<ICartesianAxis>? YAxes
    {
        get => (IEnumerable<ICartesianAxis>?)GetValue(YAxesProperty);
        set => SetValue(YAxesProperty, value);
    }

    public LegendPosition LegendPosition { get; set; }

    public Paint? LegendTextPaint { get; set; }

    public double? LegendTextSize { get; set; }

    public Paint? TooltipTextPaint { get; set; }
}
