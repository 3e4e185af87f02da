// A stand-in for the WPF-UI library (NuGet does not serve it here): an icon drawn as a Unicode sign.
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

public enum SymbolRegular
{
    AddSquare24,
    ArrowLeft24,
    Delete24,
    Edit24,
    LeafOne16,
    LeafOne24,
    TagAdd24,
}

public class SymbolIcon : TextBlock
{
    public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register(
        nameof(Symbol), typeof(SymbolRegular), typeof(SymbolIcon),
        new PropertyMetadata(SymbolRegular.AddSquare24, (d, e) => ((SymbolIcon)d).Text = Glyph((SymbolRegular)e.NewValue)));

    public SymbolIcon()
    {
        Text = Glyph(Symbol);
    }

    public SymbolRegular Symbol
    {
        get => (SymbolRegular)GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }

    /// <summary>
    /// Stored but ignored: the sign stays the same, unlike WPF-UI, where Filled draws the filled
    /// glyph.
    /// </summary>
    public bool Filled { get; set; }

    private static string Glyph(SymbolRegular symbol) => symbol switch
    {
        SymbolRegular.AddSquare24 => "\u229E",
        SymbolRegular.ArrowLeft24 => "\u2190",
        SymbolRegular.Delete24 => "\u2715",
        SymbolRegular.Edit24 => "\u270E",
        SymbolRegular.LeafOne16 or SymbolRegular.LeafOne24 => "\u2618",
        SymbolRegular.TagAdd24 => "\u2295",
        _ => "",
    };
}
