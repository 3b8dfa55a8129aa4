using System;
using System.Collections.Generic;
using System.Globalization;

namespace Runtime.Engine;

/// <summary>How running times and sizes are written on screen and on the clipboard.</summary>
public static class Format
{
    /// <summary>"H:MM:SS", rounded to the second; hours are not capped, so a day reads "24:00:00".</summary>
    public static string Hms(double seconds)
    {
        long total = Whole(seconds);
        return string.Create(CultureInfo.InvariantCulture, $"{total / 3600}:{total / 60 % 60:00}:{total % 60:00}");
    }

    /// <summary>"1 hour 2 minutes 3 seconds": zero parts are left out, and nothing is "0 seconds".</summary>
    public static string LongForm(double seconds)
    {
        long total = Whole(seconds);
        var parts = new List<string>();
        foreach (var (count, unit) in new[] { (total / 3600, "hour"), (total / 60 % 60, "minute"), (total % 60, "second") })
            if (count > 0) parts.Add(Plural(count, unit));
        return parts.Count == 0 ? "0 seconds" : string.Join(" ", parts);
    }

    /// <summary>"512 B", "1.5 KB", "3.2 MB", "1.1 GB": 1024 steps, one decimal.</summary>
    public static string PrettyBytes(long bytes)
    {
        if (bytes < 1024) return string.Create(CultureInfo.InvariantCulture, $"{bytes} B");
        string[] units = { "KB", "MB", "GB" };
        double size = bytes / 1024.0;
        int step = 0;
        while (size >= 1024 && step < units.Length - 1) { size /= 1024; step++; }
        return string.Create(CultureInfo.InvariantCulture, $"{size:0.0} {units[step]}");
    }

    static long Whole(double seconds) => (long)Math.Round(Math.Max(0, seconds), MidpointRounding.AwayFromZero);

    static string Plural(long count, string unit) =>
        string.Create(CultureInfo.InvariantCulture, $"{count} {unit}{(count == 1 ? "" : "s")}");
}
