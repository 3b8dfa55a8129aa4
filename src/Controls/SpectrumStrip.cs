using System;
using System.Windows;
using System.Windows.Media;

namespace Runtime.App.Controls;

/// Decorative ambient bar strip: one 3px violet-to-indigo bar every 7px,
/// heights from slow sine waves only (no signal). Intensity scales how far
/// the bars rise.
public sealed class SpectrumStrip : FrameworkElement
{
    public static readonly DependencyProperty IntensityProperty =
        DependencyProperty.Register(nameof(Intensity), typeof(double), typeof(SpectrumStrip),
            new PropertyMetadata(0.44));

    public double Intensity
    {
        get => (double)GetValue(IntensityProperty);
        set => SetValue(IntensityProperty, value);
    }

    public SpectrumStrip()
    {
        IsHitTestVisible = false;
        // Subscribes to the per-frame event only while loaded. The static event would otherwise
        // keep the strip alive and redrawing after removal.
        Loaded += (_, _) => CompositionTarget.Rendering += OnFrame;
        Unloaded += (_, _) => CompositionTarget.Rendering -= OnFrame;
    }

    void OnFrame(object? sender, EventArgs e) => InvalidateVisual();

    protected override void OnRender(DrawingContext dc)
    {
        var size = RenderSize;
        // Bars sit 7px apart, 3px wide with 4px gaps. A strip 100px wide fits 14 bars.
        int count = (int)(size.Width / 7);
        if (count <= 0 || size.Height < 2) return;
        double t = WaveClock.Seconds;
        var deep = Neon.Violet;
        var bright = Neon.Indigo;
        for (int i = 0; i < count; i++)
        {
            // Runs from 0 to 1 across the strip. Max keeps a single bar from dividing by zero.
            double prog = (double)i / Math.Max(count - 1, 1);
            double mag = Math.Abs(Math.Sin(prog * 9.1 + t * 1.9))
                       * Math.Abs(Math.Cos(prog * 4.3 - t * 1.1))
                       * (0.35 + 0.65 * Math.Abs(Math.Sin(prog * 21.0 + t * 3.2)));
            // Every bar keeps at least 18% of the height and never less than 2px. Intensity is
            // floored at 0.16. For example, with height 100, mag 1 and intensity 0.44 the bar is
            // 18 + 36.08 = 54.08px.
            double height = Math.Max(2, size.Height * (0.18 + mag * 0.82 * Math.Max(0.16, Intensity)));
            double x = i * 7;
            var c = Neon.Mix(deep, bright, prog);
            // Alpha runs from 0.3 for a quiet bar up to 0.85 at full magnitude.
            var barBrush = new SolidColorBrush(Neon.WithAlpha(c, 0.3 + 0.55 * mag));
            barBrush.Freeze();
            dc.DrawRoundedRectangle(
                barBrush, null,
                new Rect(x, size.Height - height, 3, height), 1.5, 1.5);
        }
    }
}
