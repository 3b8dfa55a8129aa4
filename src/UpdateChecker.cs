using System;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Runtime.App;

/// <summary>
/// Asks whether a newer Audio Total Runtime release exists: a JSON manifest
/// lists the current version and the URL of the latest Windows archive.
///
/// An unreachable or malformed manifest is never reported as an error by the
/// quiet check; the interactive check says it couldn't check.
/// </summary>
public static class UpdateChecker
{
    public const string AppName = "Audio Total Runtime";

    public static Uri ManifestUrl => new(Environment.GetEnvironmentVariable("RUNTIME_UPDATE_MANIFEST") ??
        "https://updates.example/audio-total-runtime-windows.json");

    static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };
    /// <summary>
    /// One day in seconds (86 400), the same unit as the timestamps from Now() and the stored
    /// "updateLastCheck".
    /// </summary>
    const double CheckInterval = 24 * 60 * 60;

    /// The running build's version (strips any "+revision" tag),
    /// so it lines up with the manifest's "version" field.
    public static string CurrentVersion
    {
        get
        {
            var s = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                         ?.InformationalVersion ?? "";
            // Cuts any build tag after '+', e.g. "1.4.2+abc123" becomes "1.4.2", so it compares
            // cleanly with the manifest.
            var plus = s.IndexOf('+');
            if (plus >= 0) s = s[..plus];
            s = s.Trim();
            // With no version attribute this returns "0", so any real manifest version counts as
            // newer.
            return s.Length > 0 ? s : "0";
        }
    }

    public enum UpdateKind { Unreachable, UpToDate, Available }

    public sealed record Release(string Version, Uri Url, string? Notes);

    public sealed record UpdateOutcome(UpdateKind Kind, string Title, string Body, Uri? Download);

    /// Fetches the manifest. null if unreachable or malformed.
    public static async Task<Release?> LatestAsync()
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, ManifestUrl);
            // Asks any cache along the way for a fresh copy, so a new release shows up as soon as
            // the manifest changes.
            request.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
            { NoCache = true, NoStore = true };
            request.Headers.Pragma.Add(new System.Net.Http.Headers.NameValueHeaderValue("no-cache"));
            using var response = await Http.SendAsync(request).ConfigureAwait(false);
            // The status code is not checked. An error page that is not JSON makes Parse throw,
            // and the catch turns that into null.
            using var doc = JsonDocument.Parse(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return null;
            if (!root.TryGetProperty("version", out var vEl) || vEl.ValueKind != JsonValueKind.String) return null;
            if (!root.TryGetProperty("url", out var uEl) || uEl.ValueKind != JsonValueKind.String) return null;
            // Only absolute URLs are accepted, because the link is offered for download as it
            // stands.
            if (!Uri.TryCreate(uEl.GetString(), UriKind.Absolute, out var uri)) return null;
            var notes = root.TryGetProperty("notes", out var nEl) && nEl.ValueKind == JsonValueKind.String
                ? nEl.GetString() : null;
            return new Release((vEl.GetString() ?? "").Trim(), uri, notes);
        }
        catch
        {
            return null;
        }
    }

    /// True when `a` is strictly newer than `b` (dotted-numeric compare, so
    /// "0.3.10" does NOT compare less than "0.3.9").
    public static bool IsNewer(string a, string b)
    {
        var p = Parts(a);
        var q = Parts(b);
        var n = Math.Max(p.Length, q.Length);
        for (int i = 0; i < n; i++)
        {
            // Missing segments count as 0, so "1.2" equals "1.2.0" and neither is newer.
            var x = i < p.Length ? p[i] : 0;
            var y = i < q.Length ? q[i] : 0;
            if (x != y) return x > y;
        }
        return false;
    }

    static int[] Parts(string s)
    {
        // A segment that is not a whole number parses as 0, e.g. "2-beta" in "1.2-beta" gives 1.0.
        var segs = s.Split('.', StringSplitOptions.RemoveEmptyEntries);
        var result = new int[segs.Length];
        for (int i = 0; i < segs.Length; i++)
            result[i] = int.TryParse(segs[i], System.Globalization.NumberStyles.AllowLeadingSign,
                System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : 0;
        return result;
    }

    /// Interactive check for "Check for Updates…": always answers.
    public static async Task<UpdateOutcome> CheckInteractivelyAsync()
    {
        // Ignores the daily limit and leaves "updateLastCheck" alone, so a manual check never
        // delays the next quiet one.
        var r = await LatestAsync();
        if (r is null)
            return new UpdateOutcome(UpdateKind.Unreachable,
                "Couldn't check for updates", "Check your internet connection and try again.", null);

        if (IsNewer(r.Version, CurrentVersion))
            return Offer(r);

        return new UpdateOutcome(UpdateKind.UpToDate,
            "You're up to date", $"Audio Total Runtime {CurrentVersion} is the latest version.", null);
    }

    /// Startup check (throttled to once a day). null when up to date, when it's
    /// too soon, or when offline: silence is correct in all three.
    public static async Task<UpdateOutcome?> CheckQuietlyAsync(StateStore store)
    {
        var last = store.GetDouble("updateLastCheck", 0);
        // A missing timestamp defaults to 0, so the first launch always checks.
        if (Now() - last <= CheckInterval) return null;

        var r = await LatestAsync();
        if (r is null) return null;   // don't consume interval, retry next launch
        store.Set("updateLastCheck", Now());   // remember even a negative answer

        return IsNewer(r.Version, CurrentVersion) ? Offer(r) : null;
    }

    static UpdateOutcome Offer(Release r)
    {
        var body = $"You have {CurrentVersion}. Version {r.Version} is available.";
        if (!string.IsNullOrEmpty(r.Notes)) body += "\n\n" + r.Notes;
        return new UpdateOutcome(UpdateKind.Available,
            $"Audio Total Runtime {r.Version} is available", body, r.Url);
    }

    static double Now() => (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
}
