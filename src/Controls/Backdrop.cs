using System.Windows;
using System.Windows.Media;

namespace Runtime.App.Controls;

/// Fixed full-window atmosphere: deep violet dusk, a violet wash toward
/// the top-left, an indigo glow bottom-right, a faint indigo grid and a
/// vignette. No signal, no clock.
public sealed class Backdrop : FrameworkElement
{
    public Backdrop() => IsHitTestVisible = false;

    protected override void OnRender(DrawingContext dc)
    {
        double w = RenderSize.Width, h = RenderSize.Height;
        // Before layout, or when collapsed, there is nothing to paint.
        if (w < 1 || h < 1) return;
        var full = new Rect(0, 0, w, h);

        // Relative mapping runs the gradient corner to corner for any window size.
        var body = new LinearGradientBrush(new GradientStopCollection
        {
            new(Neon.BgTop, 0), new(Neon.BgMid, 0.5), new(Neon.BgBottom, 1),
        }, new Point(0, 0), new Point(1, 1));
        // All brushes are rebuilt on every render and frozen so WPF doesn't track them for
        // changes.
        body.Freeze();
        dc.DrawRectangle(body, null, full);

        // The radius is in absolute pixels, so the glows keep their size when the window is
        // resized.
        dc.DrawRectangle(Radial(Neon.WithAlpha(Neon.Violet, 0.16),
            new Point(w * 0.14, h * 0.10), 620), null, full);
        dc.DrawRectangle(Radial(Neon.WithAlpha(Neon.Indigo, 0.18),
            new Point(w * 0.88, h * 0.94), 660), null, full);

        // Faint Indigo grid floor
        var grid = new Pen(Neon.Solid(Neon.Indigo, 0.045), 0.5);
        grid.Freeze();
        var gf = new StreamGeometry();
        // Open figures with no fill draw only the stroked lines. Lines start at 0, every 34px, and
        // the last one lands on the edge only when the size divides evenly.
        using (var gc = gf.Open())
        {
            for (double x = 0; x <= w; x += 34)
            { gc.BeginFigure(new Point(x, 0), false, false); gc.LineTo(new Point(x, h), true, false); }
            for (double y = 0; y <= h; y += 34)
            { gc.BeginFigure(new Point(0, y), false, false); gc.LineTo(new Point(w, y), true, false); }
        }
        gf.Freeze();
        dc.DrawGeometry(null, grid, gf);

        // Vignette to black
        var vig = new RadialGradientBrush
        {
            MappingMode = BrushMappingMode.Absolute,
            Center = new Point(w / 2, h / 2),
            GradientOrigin = new Point(w / 2, h / 2),
            RadiusX = 780, RadiusY = 780,
            GradientStops = new GradientStopCollection
            {
                new(Colors.Transparent, 220.0 / 780),
                new(Color.FromArgb(140, 0, 0, 0), 1),
            },
        };
        vig.Freeze();
        dc.DrawRectangle(vig, null, full);
    }

    static RadialGradientBrush Radial(Color c, Point centre, double radius)
    {
        var b = new RadialGradientBrush
        {
            MappingMode = BrushMappingMode.Absolute,
            Center = centre, GradientOrigin = centre,
            RadiusX = radius, RadiusY = radius,
            GradientStops = new GradientStopCollection
            {
                new(c, 0), new(Neon.WithAlpha(c, 0), 1),
            },
        };
        b.Freeze();
        return b;
    }
}
