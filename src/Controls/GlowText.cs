using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Runtime.App.Controls;

/// Tinted text with a blurred duplicate behind for a soft outer halo.
public sealed class GlowText : Grid
{
    readonly BlurEffect _blur = new() { KernelType = KernelType.Gaussian };
    readonly TrackedText _glow = new() { Opacity = 0.85 };
    /// <summary>
    /// The face keeps its fixed gradient. Tint only colours the blurred halo.
    /// </summary>
    readonly TrackedText _face = new() { Foreground = Neon.Gradient(1, verticalStops: true) };

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(GlowText),
            new PropertyMetadata("", (d, _) => ((GlowText)d).ApplyText()));

    public static readonly DependencyProperty SizeProperty =
        DependencyProperty.Register(nameof(Size), typeof(double), typeof(GlowText),
            new PropertyMetadata(44.0, (d, _) => ((GlowText)d).ApplySize()));

    public static readonly DependencyProperty TintProperty =
        DependencyProperty.Register(nameof(Tint), typeof(Color), typeof(GlowText),
            new PropertyMetadata(Neon.Violet, (d, _) => ((GlowText)d).ApplyTint()));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public double Size
    {
        get => (double)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    public Color Tint
    {
        get => (Color)GetValue(TintProperty);
        set => SetValue(TintProperty, value);
    }

    public GlowText()
    {
        _glow.Effect = _blur;
        // The halo is added first so it draws behind the face.
        Children.Add(_glow);
        Children.Add(_face);
        HorizontalAlignment = HorizontalAlignment.Center;
        foreach (var t in new TrackedText[] { _glow, _face })
        {
            t.FontWeight = FontWeights.Bold;
            t.HorizontalAlignment = HorizontalAlignment.Center;
            t.VerticalAlignment = VerticalAlignment.Center;
        }
        // Property callbacks don't run for default values, so size and tint are applied here. The
        // default Text "" needs no call.
        ApplySize();
        ApplyTint();
    }

    /// <summary>
    /// Both layers always carry the same text so the halo lines up under the face.
    /// </summary>
    void ApplyText() => _glow.Text = _face.Text = Text;

    void ApplySize()
    {
        _glow.FontSize = _face.FontSize = Size;
        // Letter spacing is 3% of size, e.g. 44 gives 1.32.
        _glow.Tracking = _face.Tracking = Size * 0.03;
        // A size of 44 gives a blur radius of about 14.1.
        _blur.Radius = Size * 0.32;   // about an 8px halo at a 24px font
    }

    void ApplyTint() => _glow.Foreground = Neon.Solid(Tint);
}
