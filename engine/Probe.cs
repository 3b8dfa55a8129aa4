using System;

namespace Runtime.Engine;

/// <summary>Reads an audio file's running time.</summary>
public static class Probe
{
    /// <summary>
    /// The file's length in seconds, or null when it can't be read or has no positive length,
    /// so a broken file counts as unreadable rather than as silence.
    /// </summary>
    public static double? Seconds(string path)
    {
        try
        {
            using var file = TagLib.File.Create(path);
            double seconds = file.Properties?.Duration.TotalSeconds ?? 0;
            return seconds > 0 ? seconds : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
