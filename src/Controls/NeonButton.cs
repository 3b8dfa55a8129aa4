using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Runtime.App.Controls;

/// Outlined tinted button: a 10% tint fill and a half-strength tint line.
/// Not focusable.
public class NeonButton : Button
{
    public static readonly DependencyProperty TintProperty =
        DependencyProperty.Register(nameof(Tint), typeof(Color), typeof(NeonButton),
            new PropertyMetadata(Neon.Violet, OnTintChanged));

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(NeonButton),
            new PropertyMetadata(""));

    // Resolved once at tint-change time rather than re-allocated on every
    // MouseEnter (the XAML triggers fire per hover).
    public static readonly DependencyProperty TintBrushProperty =
        DependencyProperty.Register(nameof(TintBrush), typeof(Brush), typeof(NeonButton),
            new PropertyMetadata(Neon.Solid(Neon.Violet)));

    public static readonly DependencyProperty FillBrushProperty =
        DependencyProperty.Register(nameof(FillBrush), typeof(Brush), typeof(NeonButton),
            new PropertyMetadata(Neon.Solid(Neon.Violet, 0.1)));

    public static readonly DependencyProperty LineBrushProperty =
        DependencyProperty.Register(nameof(LineBrush), typeof(Brush), typeof(NeonButton),
            new PropertyMetadata(Neon.Solid(Neon.Violet, 0.5)));

    public Color Tint
    {
        get => (Color)GetValue(TintProperty);
        set => SetValue(TintProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public Brush TintBrush
    {
        get => (Brush)GetValue(TintBrushProperty);
        set => SetValue(TintBrushProperty, value);
    }

    public Brush FillBrush
    {
        get => (Brush)GetValue(FillBrushProperty);
        set => SetValue(FillBrushProperty, value);
    }

    public Brush LineBrush
    {
        get => (Brush)GetValue(LineBrushProperty);
        set => SetValue(LineBrushProperty, value);
    }

    /// <summary>
    /// The button never takes keyboard focus, so clicking it leaves focus where it was.
    /// </summary>
    public NeonButton() => Focusable = false;

    /// <summary>
    /// Each tint change builds new brushes, so hover triggers in XAML only read properties and
    /// allocate nothing.
    /// </summary>
    static void OnTintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var b = (NeonButton)d;
        var tint = (Color)e.NewValue;
        b.TintBrush = Neon.Solid(tint);
        b.FillBrush = Neon.Solid(tint, 0.1);
        // A pill's line is 0.45 of the tint and a button's line is 0.5.
        b.LineBrush = Neon.Solid(tint, b is NeonPill ? 0.45 : 0.5);
    }
}

/// Same chrome as NeonButton with a slightly softer line.
public sealed class NeonPill : NeonButton
{
    /// A pill left at the default tint never runs OnTintChanged, so its default line is the
    /// pill's own 0.45 too.
    static NeonPill() => LineBrushProperty.OverrideMetadata(typeof(NeonPill),
        new PropertyMetadata(Neon.Solid(Neon.Violet, 0.45)));
}
