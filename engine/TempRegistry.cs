using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Runtime.Engine;

/// <summary>
/// The folders zips are unpacked into: one folder of the program's own under the temp folder,
/// holding a <c>&lt;pid&gt;-&lt;random&gt;</c> folder per use, so each process can clear its own
/// and the next launch can clear what a crashed one left. Best-effort throughout: never throws.
/// </summary>
public static class TempRegistry
{
    static readonly string Root = Path.Combine(Path.GetTempPath(), "AudioTotalRuntime");
    static readonly List<string> Created = new();

    /// <summary>A new empty folder, remembered so <see cref="ReleaseAll"/> removes it.</summary>
    public static string Create()
    {
        string folder = Path.Combine(Root, $"{Environment.ProcessId}-{Guid.NewGuid():N}");
        lock (Created) Created.Add(folder);
        try { Directory.CreateDirectory(folder); } catch { }
        return folder;
    }

    /// <summary>Deletes the folders this process made.</summary>
    public static void ReleaseAll()
    {
        string[] folders;
        lock (Created) { folders = Created.ToArray(); Created.Clear(); }
        foreach (string folder in folders) Delete(folder);
    }

    /// <summary>Deletes the folders of processes that are no longer running.</summary>
    public static void SweepStale()
    {
        try
        {
            if (!Directory.Exists(Root)) return;
            foreach (string folder in Directory.GetDirectories(Root))
            {
                string name = Path.GetFileName(folder);
                int dash = name.IndexOf('-');
                if (dash > 0 && int.TryParse(name[..dash], out int pid) && !Running(pid)) Delete(folder);
            }
        }
        catch { }
    }

    static bool Running(int pid)
    {
        if (pid == Environment.ProcessId) return true;
        try
        {
            using var process = Process.GetProcessById(pid);
            return !process.HasExited;
        }
        catch
        {
            return false;
        }
    }

    static void Delete(string folder)
    {
        try { Directory.Delete(folder, recursive: true); } catch { }
    }
}
