/*
 * Tests the audio engine on real files written into a per-test temporary folder: gathering audio
 * from folders and zips, probing lengths of generated WAVs, formatting times and sizes, zipping
 * output and sweeping the temp registry. xUnit builds a new instance for each test, so every test
 * gets its own folder, and Dispose cleans it up.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Runtime.Engine;
using Xunit;

namespace Runtime.Tests;

public sealed class EngineTests : IDisposable
{
    readonly string _dir = Directory.CreateTempSubdirectory("runtime-engine-").FullName;

    public void Dispose()
    {
        // Releases registry folders even when a test fails before reaching its own ReleaseAll.
        TempRegistry.ReleaseAll();
        Directory.Delete(_dir, recursive: true);
    }

    string Write(string relative, string text = "x")
    {
        string path = Path.Combine(_dir, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>A PCM WAV of silence: 8 kHz, 8-bit mono, so a second is 8000 bytes.</summary>
    string WriteWav(string name, int seconds)
    {
        string path = Path.Combine(_dir, name);
        // Bytes of audio: 8000 one-byte samples per second, so 2 seconds gives 16000 and 0 gives
        // an empty data chunk.
        int data = 8000 * seconds;
        using var w = new BinaryWriter(File.Create(path));
        // The RIFF size is 36 + data: 4 bytes for WAVE, 24 for the fmt chunk and 8 for the data
        // chunk header.
        w.Write("RIFF"u8); w.Write(36 + data); w.Write("WAVE"u8);
        w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
        w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
        w.Write("data"u8); w.Write(data); w.Write(new byte[data]);
        return path;
    }

    [Fact]
    public void Collect_walks_folders_and_zips_in_order_with_relative_names()
    {
        Write("drop/Album/cd1/b.flac");
        Write("drop/Album/cd1/a.MP3");
        Write("drop/Album/c.Wav");
        Write("drop/Album/notes.txt");
        Write("drop/Album/fake.zip", "not a zip");
        string inner = Write("zipsrc/extra/d.ogg");
        Write("zipsrc/readme.txt");
        ZipFile.CreateFromDirectory(Path.Combine(_dir, "zipsrc"), Path.Combine(_dir, "drop/Album/bonus.zip"));
        string single = Write("elsewhere/single.m4a");

        var files = Collector.Collect(new[] { Path.Combine(_dir, "drop/Album"), single }, CancellationToken.None);

        // Names are relative to the given folder's parent, or are the bare name for a single file;
        // extensions match in any case, text files are dropped, a valid zip's entries appear under
        // its name without .zip, and the broken zip is kept as a file.
        Assert.Equal(new[]
        {
            "Album/bonus/extra/d.ogg", "Album/c.Wav", "Album/cd1/a.MP3", "Album/cd1/b.flac", "Album/fake.zip", "single.m4a",
        }, files.Select(f => f.Name));
        // The zip's audio is read from its unpacked copy, and the broken zip stays as it is.
        string unpacked = Path.Combine(Path.GetTempPath(), "AudioTotalRuntime");
        Assert.StartsWith(unpacked, files[0].Path);
        Assert.Equal(File.ReadAllText(inner), File.ReadAllText(files[0].Path));
        Assert.Equal(Path.Combine(_dir, "drop/Album/fake.zip"), files[4].Path);
        Assert.Equal(single, files[5].Path);
    }

    [Fact]
    public void Collect_stops_when_cancelled()
    {
        Write("drop/a.mp3");
        // The token is cancelled before the call, so the walk must throw even with only one file
        // present.
        Assert.ThrowsAny<OperationCanceledException>(() =>
            Collector.Collect(new[] { Path.Combine(_dir, "drop") }, new CancellationToken(canceled: true)));
    }

    [Fact]
    public void Probe_reads_lengths_and_refuses_what_is_not_audio()
    {
        Assert.Equal(2.0, Probe.Seconds(WriteWav("two.wav", 2))!.Value, 2);
        Assert.Equal(3.0, Probe.Seconds(WriteWav("three.wav", 3))!.Value, 2);
        // Text under an .mp3 name gives null, so the extension alone doesn't decide.
        Assert.Null(Probe.Seconds(Write("text.mp3", "this is not audio")));
        Assert.Null(Probe.Seconds(WriteWav("empty.wav", 0)));
    }

    [Fact]
    public void Format_rounds_to_the_second_and_names_each_unit()
    {
        // 186.5 rounds up to 187 s (3:07) and 186.4 down to 186 s (3:06); hours don't wrap at 24.
        Assert.Equal("0:03:07", Format.Hms(186.5));
        Assert.Equal("0:03:06", Format.Hms(186.4));
        Assert.Equal("26:00:00", Format.Hms(26 * 3600));
        // Zero units are left out and 1 takes the singular; 0.6 rounds to 1 second, while 0.2
        // rounds to 0 and still prints seconds.
        Assert.Equal("1 hour 2 minutes 3 seconds", Format.LongForm(3723));
        Assert.Equal("2 hours 1 minute", Format.LongForm(7260));
        Assert.Equal("1 second", Format.LongForm(0.6));
        Assert.Equal("0 seconds", Format.LongForm(0.2));
        // Units step by 1024: 1536 gives 1.5 KB, 3355443 / 1048576 ≈ 3.2 MB, and GB is the top
        // unit, so 2^41 bytes prints as 2048.0 GB.
        Assert.Equal("512 B", Format.PrettyBytes(512));
        Assert.Equal("1.5 KB", Format.PrettyBytes(1536));
        Assert.Equal("3.2 MB", Format.PrettyBytes(3355443));
        Assert.Equal("1.1 GB", Format.PrettyBytes(1181116006));
        Assert.Equal("2048.0 GB", Format.PrettyBytes(2L << 40));
    }

    [Fact]
    public void Zipper_stores_every_file_and_numbers_repeated_names()
    {
        var files = new[]
        {
            new AudioFile(Write("a/x.mp3", "one"), "x.mp3"),
            new AudioFile(Write("b/x.mp3", "two"), "x.mp3"),
            new AudioFile(Write("c/x.mp3", "three"), "Disc/x.mp3"),
        };
        string dest = Path.Combine(_dir, "out.zip");
        var done = new System.Collections.Generic.List<int>();

        Zipper.Write(files, dest, done.Add, CancellationToken.None);

        using var zip = ZipFile.OpenRead(dest);
        // The second x.mp3 becomes x (2).mp3, while Disc/x.mp3 differs by folder and is not
        // renamed; entries keep input order.
        Assert.Equal(new[] { "x.mp3", "x (2).mp3", "Disc/x.mp3" }, zip.Entries.Select(e => e.FullName));
        Assert.Equal("two", new StreamReader(zip.Entries[1].Open()).ReadToEnd());
        // Progress reports the count stored so far after each file.
        Assert.Equal(new[] { 1, 2, 3 }, done);
    }

    [Fact]
    public void Zipper_leaves_no_half_zip_and_keeps_an_old_one()
    {
        var good = new AudioFile(Write("a.mp3"), "a.mp3");
        string dest = Write("old.zip", "old");
        var cancel = new CancellationTokenSource();

        // Cancelled after the first entry.
        Assert.ThrowsAny<OperationCanceledException>(() =>
            Zipper.Write(new[] { good, good }, dest, _ => cancel.Cancel(), cancel.Token));
        // A cancelled write leaves the existing dest untouched.
        Assert.Equal("old", File.ReadAllText(dest));

        // Failing on a file that has gone.
        string fresh = Path.Combine(_dir, "new.zip");
        Assert.ThrowsAny<IOException>(() =>
            Zipper.Write(new[] { good, new AudioFile(Path.Combine(_dir, "gone.mp3"), "gone.mp3") }, fresh, _ => { }, CancellationToken.None));
        Assert.False(File.Exists(fresh));
        // Only this test's two files remain, so no partial or temporary file is left behind.
        Assert.Equal(new[] { "a.mp3", "old.zip" }, Directory.GetFiles(_dir).Select(Path.GetFileName).Order());
    }

    [Fact]
    public void TempRegistry_sweeps_dead_processes_and_releases_its_own()
    {
        string own = TempRegistry.Create();
        // No process can have this id: the largest pid Linux allows is far below it.
        string stale = Path.Combine(Path.GetDirectoryName(own)!, $"{int.MaxValue}-left");
        Directory.CreateDirectory(stale);

        // The stale folder's leading number is read as a process id; no such process runs, so the
        // folder is removed, while this process's folder stays.
        TempRegistry.SweepStale();
        Assert.False(Directory.Exists(stale));
        Assert.True(Directory.Exists(own));

        TempRegistry.ReleaseAll();
        Assert.False(Directory.Exists(own));
    }
}
