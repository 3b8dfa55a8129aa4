using System.Diagnostics;

namespace Runtime.App.Controls;

/// One clock for every animated control, so the spectrum and the waves move in step.
public static class WaveClock
{
    static readonly Stopwatch _watch = Stopwatch.StartNew();

    /// Seconds since the first control asked.
    public static double Seconds => _watch.Elapsed.TotalSeconds;
}
