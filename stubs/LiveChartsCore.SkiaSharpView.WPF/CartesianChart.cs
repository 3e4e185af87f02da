// A stand-in for LiveCharts' WPF control (LiveChartsCore.SkiaSharpView.WPF, which NuGet does not serve here): holds the chart settings the app sets.
using System.Windows.Controls;
using LiveChartsCore.Measure;
using LiveChartsCore.Painting;

namespace LiveChartsCore.SkiaSharpView.WPF;

public class CartesianChart : UserControl
{
    public LegendPosition LegendPosition { get; set; }

    public Paint? LegendTextPaint { get; set; }

    public double? LegendTextSize { get; set; }

    public Paint? TooltipTextPaint { get; set; }
}
