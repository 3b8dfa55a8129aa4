using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Runtime.App;

/// <summary>
/// Licence key handling.
///
/// This product's model: free to download and install, limited to five runs without a key.
/// The client calls Lemon Squeezy's public licence API directly — there is no private
/// endpoint and no licence server to run.
///
/// The persisted value names (<c>licenceKey</c>, <c>licenceInstanceId</c>,
/// <c>licenceInstanceName</c>, <c>licenceCustomer</c>, <c>licenceLastCheck</c>,
/// <c>licensed</c>, <c>trialRuns</c>) are load-bearing: renaming any of them on updated builds would orphan
/// keys already stored on machines where the client was already running.
/// </summary>
public sealed class LicenceManager : INotifyPropertyChanged
{
    /// <summary>
    /// This product — matched case-insensitively against the purchased product's name.
    /// A key bought for another product is recognised but refused.
    /// </summary>
    public const string ProductMatch = "runtime";

    /// <summary>Free runs before a key is required.</summary>
    public const int TrialRunLimit = 5;

    /// <summary>
    /// Shown anywhere the licence price needs to appear as text, so it is said
    /// once.
    /// </summary>
    public const string PriceLabel = "£4.99";

    // Public licence API only — no secret is embedded, no private endpoint exists.
    private static string Api => System.Environment.GetEnvironmentVariable("RUNTIME_LICENCE_API") ?? "https://api.lemonsqueezy.com/v1/licenses/";
    /// <summary>
    /// The interval is 24 × 3600 = 86,400 seconds, one day, in the same unit as Now().
    /// </summary>
    private const double RecheckInterval = 24 * 3600.0;

    /// <summary>
    /// One client is shared by every call. Its 20 second timeout bounds each request.
    /// </summary>
    private static readonly HttpClient Http = MakeClient();

    /// <summary>Where a licence is bought.</summary>
    public static readonly System.Uri BuyUrl = new System.Uri("https://shop.example/checkout/buy/YOUR-CHECKOUT-ID");

    private readonly StateStore store;
    public event PropertyChangedEventHandler? PropertyChanged;

    private bool isLicensed;
    private int trialRunsUsed;
    private string? customer;
    private bool activating;
    private string message = "";
    private bool messageIsError;

    public LicenceManager(StateStore store)
    {
        this.store = store;
        isLicensed = store.GetBool("licensed", false);
        trialRunsUsed = store.GetInt("trialRuns", 0);
        // A missing customer reads as "" rather than null, matching what ClearLicence sets.
        customer = store.GetString("licenceCustomer") ?? "";
    }

    public bool IsLicensed
    {
        get => isLicensed;
        // CanRun is derived from this value, so its change is raised too.
        private set { if (isLicensed == value) return; isLicensed = value; Raise(); Raise(nameof(CanRun)); }
    }

    /// <summary>How many of the free runs have been used. Meaningless while licensed.</summary>
    public int TrialRunsUsed
    {
        get => trialRunsUsed;
        private set
        {
            if (trialRunsUsed == value) return;
            trialRunsUsed = value;
            // TrialRunsLeft and CanRun are both derived from the count, so bindings on them are
            // told as well.
            Raise(); Raise(nameof(TrialRunsLeft)); Raise(nameof(CanRun));
        }
    }

    public string? Customer { get => customer; private set { if (customer == value) return; customer = value; Raise(); } }
    public bool Activating { get => activating; set { if (activating == value) return; activating = value; Raise(); } }
    public string Message { get => message; set { if (message == value) return; message = value; Raise(); } }
    public bool MessageIsError { get => messageIsError; set { if (messageIsError == value) return; messageIsError = value; Raise(); } }

    /// <summary>
    /// Free runs remaining, and whether another run is allowed.
    /// </summary>
    public int TrialRunsLeft => System.Math.Max(0, TrialRunLimit - TrialRunsUsed);
    /// <summary>
    /// Example: after 5 runs, TrialRunsLeft = max(0, 5 − 5) = 0, and CanRun is false unless
    /// licensed. A hand-edited count of 9 still gives 0, not −4.
    /// </summary>
    public bool CanRun => IsLicensed || TrialRunsLeft > 0;

    /// <summary>
    /// The key as it is shown back — never the whole of it, so a screenshot or window share never carries a live key. Computed rather than
    /// stored so the shape is never persisted worse than the key itself (a mask
    /// persisted first would come back to screen as the mask for good).
    /// </summary>
    public string MaskedKey
    {
        get
        {
            string? key = store.GetString("licenceKey");
            // A key of 8 characters or fewer shows as empty, because the first four plus the last
            // four would reveal all of it. Example: "ABCD1234WXYZ" shows as "ABCD-••••-••••-WXYZ".
            return key == null || key.Length <= 8 ? "" : key[..4] + "-••••-••••-" + key[^4..];
        }
    }

    /// <summary>
    /// Records a start. Only a trial run counts — a licensed user is never
    /// touching this store, so there is no number to keep honest for them.
    /// </summary>
    public void RecordRun()
    {
        if (IsLicensed) return;
        // This is the only place the count grows. It is raised in memory first and then persisted.
        TrialRunsUsed += 1;
        store.Set("trialRuns", TrialRunsUsed);
    }

    // ---- Activation ----

    /// <summary>
    /// Validates the pasted key and activates this PC in one step.
    ///
    /// A key for the wrong product is released again before this returns.
    /// </summary>
    public async Task ActivateAsync(string raw)
    {
        string key = (raw ?? "").Trim();
        // Empty or whitespace-only input fails here, before any network call is made.
        if (key.Length == 0) { Fail("Paste the licence key from your purchase email."); return; }

        Activating = true;
        Message = "";
        MessageIsError = false;
        try
        {
            JsonElement? resp = await Call("activate", new Dictionary<string, string>
            {
                ["license_key"] = key,
                ["instance_name"] = InstanceName(),
            });

            // Null means a transport or parse failure. An error reply that has a body still
            // arrives here as non-null.
            if (resp == null) { Fail("Couldn't reach the licence server. Check your connection and try again."); return; }

            // Anything but an explicit true, including an absent field, is treated as a refusal.
            if (GetBool(resp.Value, "activated") != true)
            {
                Fail(Friendly(GetString(resp.Value, "error")));
                return;
            }

            JsonElement meta = GetObject(resp.Value, "meta");
            string productName = GetString(meta, "product_name") ?? "";
            string instanceId = GetString(GetObject(resp.Value, "instance"), "id") ?? "";

            // Ordinal substring test on the lowercased name, so any product name containing
            // "runtime" is accepted.
            if (!productName.ToLowerInvariant().Contains(ProductMatch, System.StringComparison.Ordinal))
            {
                // The outcome of the release is not checked; the refusal message is shown either
                // way.
                await Call("deactivate", new Dictionary<string, string>
                {
                    ["license_key"] = key,
                    ["instance_id"] = instanceId,
                });
                Fail("That key is for " + (productName.Length == 0 ? "a different product" : productName) + ", not Audio Total Runtime.");
                return;
            }

            string? nameForUi = GetString(meta, "customer_name");
            // The customer's name is preferred, with the email as fallback, and "" when neither is
            // present.
            string customer = string.IsNullOrEmpty(nameForUi)
                ? (GetString(meta, "customer_email") ?? "")
                : nameForUi;

            // Each Set rewrites the file. "licensed" goes last, so an interrupted sequence cannot
            // leave this call's true without the key and instance beside it. The store is written
            // before the properties change, so anything reacting to IsLicensed reads a saved key.
            store.Set("licenceKey", key);
            store.Set("licenceInstanceId", instanceId);
            store.Set("licenceCustomer", customer);
            store.Set("licenceLastCheck", Now());
            store.Set("licensed", true);

            Customer = customer;
            IsLicensed = true;
            // MaskedKey is computed from the store, so its change is raised by hand after the key
            // is written.
            Raise(nameof(MaskedKey));
            Message = "Activated — thank you.";
            MessageIsError = false;
        }
        finally
        {
            Activating = false;
        }
    }

    /// <summary>
    /// Frees this PC's slot on the account. Local state is cleared whether or not the call lands — a user who is deliberately letting go must not be held as licensed
    /// by a slot they could not release.
    /// </summary>
    public async Task DeactivateAsync()
    {
        Activating = true;
        try
        {
            string? key = store.GetString("licenceKey");
            string? instance = store.GetString("licenceInstanceId");
            // With no stored key or instance, nothing is sent, and local state is still cleared
            // below.
            if (key != null && instance != null)
            {
                await Call("deactivate", new Dictionary<string, string>
                {
                    ["license_key"] = key,
                    ["instance_id"] = instance,
                });
            }
            ClearLicence();
            Message = "This PC has been released from the licence.";
            MessageIsError = false;
        }
        finally
        {
            Activating = false;
        }
    }

    /// <summary>
    /// Re-checks the stored licence at most once a day, against the instance this PC already holds — it never takes a second slot.
    ///
    /// Advisory: a recheck that fails must never ground anyone, so a failed request changes
    /// nothing. Only an explicit "this key is no longer valid" clears the licence.
    /// </summary>
    public async Task RevalidateIfDueAsync()
    {
        if (!IsLicensed) return;
        string? key = store.GetString("licenceKey");
        string? instance = store.GetString("licenceInstanceId");
        if (key == null || instance == null) return;

        double last = store.GetDouble("licenceLastCheck", 0);
        // A missing check time reads as 0, which makes a licence without one due at once. Example:
        // last check at 1,000,000 s and now 1,086,401 s gives 86,401 > 86,400, so it is due.
        if (!(Now() - last > RecheckInterval)) return;

        JsonElement? resp = await Call("validate", new Dictionary<string, string>
        {
            ["license_key"] = key,
            ["instance_id"] = instance,
        });
        // An unreachable server leaves licenceLastCheck untouched, so the next call tries again.
        if (resp == null) return;

        // Any reply with a body counts as a check, whatever it says.
        store.Set("licenceLastCheck", Now());

        // Only an explicit false clears the licence. An absent field leaves it as it is.
        if (GetBool(resp.Value, "valid") == false)
        {
            ClearLicence();
            Fail("Your licence is no longer active — " + Friendly(GetString(resp.Value, "error")) + ".");
        }
    }

    /// <summary>Shows a message as an error.</summary>
    public void Fail(string text)
    {
        Message = text;
        MessageIsError = true;
    }

    private void ClearLicence()
    {
        // The instance name, trial count and last check time are kept, so a later activation
        // reuses the same instance name.
        foreach (string k in new[] { "licenceKey", "licenceInstanceId", "licenceCustomer", "licensed" })
            store.Remove(k);
        IsLicensed = false;
        Customer = "";
        Raise(nameof(MaskedKey));
    }

    /// <summary>
    /// Maps Lemon Squeezy's error strings to something a user can act on. The
    /// slot arm is tested first; anything unrecognised is shown as it came.
    /// </summary>
    private static string Friendly(string? error)
    {
        if (string.IsNullOrEmpty(error)) return "the key wasn't recognised";
        string lower = error.ToLowerInvariant();
        // The order of the tests matters: an error mentioning both the activation limit and
        // "invalid" gets the slot text.
        if (lower.Contains("activation limit", System.StringComparison.Ordinal))
            return "this key is already active on 3 devices — deactivate one of them first";
        if (lower.Contains("not found", System.StringComparison.Ordinal) || lower.Contains("invalid", System.StringComparison.Ordinal))
            return "that key wasn't recognised — check it for typos";
        if (lower.Contains("disabled", System.StringComparison.Ordinal))
            return "this key has been disabled";
        if (lower.Contains("expired", System.StringComparison.Ordinal))
            return "this key has expired";
        return error;
    }

    /// <summary>The name this PC registers under on the account. Persisted once so the instance survives relaunches — re-admitting under a fresh random name on every launch would strand an activation slot per launch.</summary>
    private string InstanceName()
    {
        string? existing = store.GetString("licenceInstanceName");
        if (existing != null) return existing;
        var builder = new StringBuilder();
        string machine;
        // MachineName can throw; the fallback is "", which becomes "PC" below.
        try { machine = System.Environment.MachineName; } catch { machine = ""; }
        foreach (char c in machine)
            if (char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '\'') builder.Append(c);
        // Example: machine "DESK_01" gives "DESK01 (3F9A0C1B)". The eight GUID characters tell
        // apart PCs that share a name.
        string name = (builder.Length == 0 ? "PC" : builder.ToString()) + " (" +
                      System.Guid.NewGuid().ToString("N")[..8].ToUpperInvariant() + ")";
        store.Set("licenceInstanceName", name);
        return name;
    }

    /// <summary>Unix time in seconds.</summary>
    private static double Now() => (System.DateTime.UtcNow - System.DateTime.UnixEpoch).TotalSeconds;

    private static HttpClient MakeClient() => new HttpClient
    {
        Timeout = System.TimeSpan.FromSeconds(20),
        DefaultRequestHeaders = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } },
    };

    /// <summary>
    /// Form-encoded POST, returning the top-level JSON object or null on any transport/parse failure.
    /// The response is parsed whatever its status code —
    /// Lemon Squeezy returns HTTP 400 with the reason in the body, and
    /// treating that as "could not check" would hide exactly the message a user needs.
    /// </summary>
    private static async Task<JsonElement?> Call(string endpoint, Dictionary<string, string> fields)
    {
        try
        {
            using var content = new FormUrlEncodedContent(fields);
            // The endpoint is appended straight to the base, so the base must end with '/'.
            // ConfigureAwait(false) affects only this method; the caller's own await still resumes
            // on its own context.
            using var response = await Http.PostAsync(new System.Uri(Api + endpoint), content).ConfigureAwait(false);
            byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            using var doc = JsonDocument.Parse(body);
            // Clone is needed because doc is disposed on return. A non-object root reads as null,
            // the same as a failure.
            return doc.RootElement.ValueKind == JsonValueKind.Object ? doc.RootElement.Clone() : null;
        }
        catch
        {
            return null;
        }
    }

    // JSON accessors: each distinguishes "absent" from any present kind, so a
    // present-but-unexpected kind reads as absent rather than throwing.

    private static bool? GetBool(JsonElement obj, string name) =>
        obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(name, out var v) && v.ValueKind is JsonValueKind.True or JsonValueKind.False
            ? v.GetBoolean() : null;

    private static string? GetString(JsonElement obj, string name) =>
        obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() : null;

    /// <summary>
    /// The fallback is a default JsonElement of kind Undefined. Chained lookups on it, such as the
    /// "id" inside "instance", return null rather than throwing.
    /// </summary>
    private static JsonElement GetObject(JsonElement obj, string name) =>
        obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Object
            ? v : default;

    private void Raise([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
