/*
 * Drives UpdateChecker through a manifest file served by the local test server, rewriting or
 * deleting that file to produce each outcome. The constructor runs before every test and sets the
 * manifest address, and Serve decides what that address returns.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Runtime.App;
using Xunit;

namespace Runtime.Tests;

public sealed class UpdateTests
{
    const string Name = "manifest.json";

    public UpdateTests() =>
        Environment.SetEnvironmentVariable("RUNTIME_UPDATE_MANIFEST", TestSetup.Prefix + Name);

    static void Serve(string? json)
    {
        string path = Path.Combine(TestSetup.Served, Name);
        if (json is null) File.Delete(path);
        else File.WriteAllText(path, json);
    }

    /// <summary>
    /// Only the version varies; url and notes are fixed so the offer can be checked against them.
    /// </summary>
    static string Manifest(string version) =>
        $"{{\"version\":\"{version}\",\"url\":\"http://127.0.0.1/get.zip\",\"notes\":\"Faster.\"}}";

    [Fact]
    public void IsNewer_compares_dotted_numbers()
    {
        // Parts compare as numbers, so 10 beats 9; neither of 1.2 and 1.2.0 is newer than the
        // other, and a plain version beats the same one with a suffix.
        Assert.True(UpdateChecker.IsNewer("0.3.10", "0.3.9"));
        Assert.False(UpdateChecker.IsNewer("0.3.9", "0.3.10"));
        Assert.False(UpdateChecker.IsNewer("1.2", "1.2.0"));
        Assert.False(UpdateChecker.IsNewer("1.2.0", "1.2"));
        Assert.True(UpdateChecker.IsNewer("1.2", "1.2-beta"));
    }

    [Fact]
    public async Task Interactive_check_answers_every_case()
    {
        Serve(Manifest("999.0"));
        var offer = await UpdateChecker.CheckInteractivelyAsync();
        Assert.Equal(UpdateChecker.UpdateKind.Available, offer.Kind);
        Assert.Equal(new Uri("http://127.0.0.1/get.zip"), offer.Download);
        Assert.Contains("Faster.", offer.Body);

        Serve(Manifest(UpdateChecker.CurrentVersion));
        Assert.Equal(UpdateChecker.UpdateKind.UpToDate, (await UpdateChecker.CheckInteractivelyAsync()).Kind);

        // Truncated JSON is reported as Unreachable, the same as a missing file.
        Serve("{\"version\":\"999.0\"");
        Assert.Equal(UpdateChecker.UpdateKind.Unreachable, (await UpdateChecker.CheckInteractivelyAsync()).Kind);

        Serve(null);
        Assert.Equal(UpdateChecker.UpdateKind.Unreachable, (await UpdateChecker.CheckInteractivelyAsync()).Kind);
    }

    [Fact]
    public async Task Quiet_check_runs_once_a_day()
    {
        Serve(Manifest("999.0"));
        var store = TestSetup.FreshStore();

        Assert.Equal(UpdateChecker.UpdateKind.Available, (await UpdateChecker.CheckQuietlyAsync(store))?.Kind);
        // The first quiet check stores updateLastCheck, so a second one within a day returns null.
        Assert.Null(await UpdateChecker.CheckQuietlyAsync(store));

        // Moving the stamp back by a day plus one second lets the next check run.
        store.Set("updateLastCheck", store.GetDouble("updateLastCheck") - 24 * 3600 - 1);
        Assert.NotNull(await UpdateChecker.CheckQuietlyAsync(store));
    }
}
