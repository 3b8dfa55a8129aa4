using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace Runtime.Engine;

/// <summary>Saves measured audio files into one zip.</summary>
public static class Zipper
{
    /// <summary>
    /// Writes <paramref name="files"/> into a zip at <paramref name="dest"/>, each entry named by
    /// its Name. Audio is compressed already, so entries are stored. The zip is written beside
    /// dest and moved over it only when whole, so a failure or cancel leaves no half zip and an
    /// old file is only ever replaced by a complete one. <paramref name="done"/> gets the count
    /// after each entry.
    /// </summary>
    public static void Write(IReadOnlyList<AudioFile> files, string dest, Action<int> done, CancellationToken ct)
    {
        string temp = dest + "." + Guid.NewGuid().ToString("N")[..8] + ".part";
        try
        {
            using (var zip = ZipFile.Open(temp, ZipArchiveMode.Create))
            {
                var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < files.Count; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    zip.CreateEntryFromFile(files[i].Path, Unique(files[i].Name, used), CompressionLevel.NoCompression);
                    done(i + 1);
                }
            }
            File.Move(temp, dest, overwrite: true);
        }
        catch
        {
            try { File.Delete(temp); } catch { }
            throw;
        }
    }

    /// <summary>A repeated name gets " (2)", " (3)"… before its extension, so no entry hides another.</summary>
    static string Unique(string name, HashSet<string> used)
    {
        string ext = Path.GetExtension(name), stem = name[..^ext.Length];
        string candidate = name;
        for (int n = 2; !used.Add(candidate); n++) candidate = $"{stem} ({n}){ext}";
        return candidate;
    }
}
