using System;
using System.Windows;
using System.Windows.Media;

namespace Runtime.App.Controls;

/// The one palette every control draws from: a deep violet dusk behind, violet and indigo neon
/// in front, a warm red for alerts and a dim ink for secondary text.
public static class Neon
{
    public static readonly Color BgTop = Color.FromRgb(0x1E, 0x10, 0x38);
    public static readonly Color BgMid = Color.FromRgb(0x12, 0x0A, 0x24);
    public static readonly Color BgBottom = Color.FromRgb(0x08, 0x06, 0x12);
    public static readonly Color Violet = Color.FromRgb(0xB4, 0x6C, 0xFF);
    public static readonly Color Indigo = Color.FromRgb(0x5E, 0x6B, 0xFF);
    public static readonly Color Alert = Color.FromRgb(0xFF, 0x5C, 0x6C);
    public static readonly Color InkDim = Color.FromRgb(0x8E, 0x86, 0xAA);

    /// The colour with its alpha set to <paramref name="a"/> of full, e.g. 0.5 gives 128.
    public static Color WithAlpha(Color c, double a) =>
        Color.FromArgb((byte)Math.Round(Math.Clamp(a, 0, 1) * 255), c.R, c.G, c.B);

    /// Frozen, so it can be shared between controls and threads without WPF tracking it.
    public static SolidColorBrush Solid(Color c, double a = 1)
    {
        var brush = new SolidColorBrush(WithAlpha(c, a));
        brush.Freeze();
        return brush;
    }

    /// The violet-to-indigo neon, left to right, or top to bottom with
    /// <paramref name="verticalStops"/>.
    public static LinearGradientBrush Gradient(double opacity = 1, bool verticalStops = false)
    {
        var brush = new LinearGradientBrush(Violet, Indigo,
            new Point(0, 0), verticalStops ? new Point(0, 1) : new Point(1, 0)) { Opacity = opacity };
        brush.Freeze();
        return brush;
    }

    /// The colour <paramref name="t"/> of the way from <paramref name="a"/> to <paramref name="b"/>.
    public static Color Mix(Color a, Color b, double t)
    {
        t = Math.Clamp(t, 0, 1);
        byte Lerp(byte x, byte y) => (byte)Math.Round(x + (y - x) * t);
        return Color.FromArgb(Lerp(a.A, b.A), Lerp(a.R, b.R), Lerp(a.G, b.G), Lerp(a.B, b.B));
    }
}
