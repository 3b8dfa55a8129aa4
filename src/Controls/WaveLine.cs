using System;
using System.Windows;
using System.Windows.Media;

namespace Runtime.App.Controls;

/// Decorative moving sine line across the window, violet to indigo, from slow waves only (no
/// signal), like SpectrumStrip. Intensity scales how far the line swings.
public sealed class WaveLine : FrameworkElement
{
    public static readonly DependencyProperty IntensityProperty =
        DependencyProperty.Register(nameof(Intensity), typeof(double), typeof(WaveLine),
            new PropertyMetadata(0.44));

    public double Intensity
    {
        get => (double)GetValue(IntensityProperty);
        set => SetValue(IntensityProperty, value);
    }

    public WaveLine()
    {
        IsHitTestVisible = false;
        // Subscribed only while loaded, as in SpectrumStrip, so a removed line stops redrawing.
        Loaded += (_, _) => CompositionTarget.Rendering += OnFrame;
        Unloaded += (_, _) => CompositionTarget.Rendering -= OnFrame;
    }

    void OnFrame(object? sender, EventArgs e) => InvalidateVisual();

    protected override void OnRender(DrawingContext dc)
    {
        var size = RenderSize;
        if (size.Width < 2 || size.Height < 2) return;
        double t = WaveClock.Seconds;
        double mid = size.Height / 2;
        // Intensity is floored at 0.16 like the spectrum's, so the line never lies flat.
        double swing = mid * 0.9 * Math.Clamp(Intensity, 0.16, 1);
        var line = new StreamGeometry();
        using (var gc = line.Open())
        {
            // One point every 4px is smooth at any window width.
            for (double x = 0; x <= size.Width; x += 4)
            {
                double prog = x / size.Width;
                double y = mid + swing * (0.6 * Math.Sin(prog * 7.0 + t * 1.3)
                                        + 0.4 * Math.Sin(prog * 13.0 - t * 0.8));
                if (x == 0) gc.BeginFigure(new Point(x, y), false, false);
                else gc.LineTo(new Point(x, y), true, true);
            }
        }
        line.Freeze();
        var pen = new Pen(Neon.Gradient(0.8), 2) { LineJoin = PenLineJoin.Round };
        pen.Freeze();
        dc.DrawGeometry(null, pen, line);
    }
}
