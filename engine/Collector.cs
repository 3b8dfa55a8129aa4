using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;

namespace Runtime.Engine;

/// <summary>
/// Turns dropped or chosen paths into the audio files in them: folders are walked, zips are
/// unpacked into a <see cref="TempRegistry"/> folder and walked the same way.
/// </summary>
public static class Collector
{
    /// <summary>The formats TagLibSharp reads a length from, lower case and without the dot.</summary>
    public static readonly IReadOnlySet<string> AudioExts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "mp3", "m4a", "m4b", "aac", "flac", "wav", "aif", "aiff", "ogg", "oga", "opus", "wma", "ape", "wv", "mpc",
    };

    public static readonly IReadOnlySet<string> ArchiveExts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "zip",
    };

    /// <summary>
    /// The audio files in <paramref name="paths"/>, in the order of the paths, each item's
    /// files sorted by name.
    /// </summary>
    public static IReadOnlyList<AudioFile> Collect(IEnumerable<string> paths, CancellationToken ct)
    {
        var result = new List<AudioFile>();
        foreach (string path in paths)
        {
            ct.ThrowIfCancellationRequested();
            var found = new List<AudioFile>();
            // Names start with the dropped item's own name, so the list reads as the user sees it.
            string name = Path.GetFileName(Path.TrimEndingDirectorySeparator(path));
            if (Directory.Exists(path)) Walk(path, name, found, ct);
            else if (File.Exists(path)) Add(path, name, found, ct);
            result.AddRange(found.OrderBy(f => f.Name, StringComparer.Ordinal));
        }
        return result;
    }

    static void Walk(string folder, string prefix, List<AudioFile> found, CancellationToken ct)
    {
        // Unreadable subfolders are skipped rather than ending the whole scan.
        var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
        foreach (string file in Directory.EnumerateFiles(folder, "*", options))
        {
            ct.ThrowIfCancellationRequested();
            string relative = Path.GetRelativePath(folder, file).Replace('\\', '/');
            Add(file, prefix + "/" + relative, found, ct);
        }
    }

    static void Add(string file, string name, List<AudioFile> found, CancellationToken ct)
    {
        string ext = Path.GetExtension(file).TrimStart('.');
        if (AudioExts.Contains(ext))
        {
            found.Add(new AudioFile(file, name));
        }
        else if (ArchiveExts.Contains(ext))
        {
            string folder = TempRegistry.Create();
            try
            {
                ZipFile.ExtractToDirectory(file, folder, overwriteFiles: true);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Left as it is, its probe fails, so it counts as a file that could not be read.
                found.Add(new AudioFile(file, name));
                return;
            }
            // The zip's name without extension stands for the zip inside the names.
            Walk(folder, name[..^(ext.Length + 1)], found, ct);
        }
    }
}
