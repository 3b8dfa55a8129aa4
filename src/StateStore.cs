using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Runtime.App;

/// <summary>
/// User preferences in a single JSON file. Read and write by the same typed
/// get/set methods, so nothing in the app knows the format or parses strings.
///
/// The value names are load-bearing: they persist on every machine the client
/// has ever run on, and renaming one would orphan the saved state for that name.
/// </summary>
public sealed class StateStore
{
    /// <summary>
    /// The path is static, so every StateStore instance reads and writes the same file.
    /// </summary>
    private static readonly string path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Audio Total Runtime", "state.json");

    /// <summary>
    /// Guards <see cref="values"/> end to end — no caller ever holds the lock
    /// across more than its own statement, so there is no ordering to get wrong.
    /// </summary>
    private readonly object gate = new();

    /// <summary>
    /// Kind-preserving store: each JsonElement came from this same file, so its
    /// kind is already whatever was written. A bool stays a bool and a number
    /// stays a number; the typed getters only read what is declared and fall
    /// back to their default otherwise.
    /// </summary>
    private readonly Dictionary<string, JsonElement> values =
        new(StringComparer.Ordinal);

    public StateStore() => Load();

    public string? GetString(string key)
    {
        lock (gate)
        {
            if (!values.TryGetValue(key, out var value)) return null;
            // Other kinds come back as raw JSON text. Example: a stored 5 reads as "5", and true
            // reads as "true".
            return value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Null or JsonValueKind.Undefined => null,
                _ => value.GetRawText(),
            };
        }
    }

    /// <summary>
    /// Falls back to <paramref name="def"/> whenever the value isn't an integer
    /// it can be read as — a hand-edited state file must never be able to throw.
    /// </summary>
    public int GetInt(string key, int def = 0)
    {
        lock (gate)
        {
            if (!values.TryGetValue(key, out var value)) return def;
            switch (value.ValueKind)
            {
                case JsonValueKind.Number:
                    if (value.TryGetInt32(out int n)) return n;
                    // Example: 3.7 reads as 3, because the cast truncates toward zero; 1e12 is out
                    // of range and gives def.
                    if (value.TryGetDouble(out double d) && d >= int.MinValue && d <= int.MaxValue)
                        return (int)d;
                    return def;
                case JsonValueKind.String:
                    // Example: "7" reads as 7, while "7.5" is not an integer string and gives def.
                    return int.TryParse(value.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int s)
                        ? s : def;
                case JsonValueKind.True:
                    // Booleans map to 1 and 0, the same as GetDouble and the reverse of GetBool's
                    // number rule.
                    return 1;
                case JsonValueKind.False:
                    return 0;
                default:
                    return def;
            }
        }
    }

    public double GetDouble(string key, double def = 0)
    {
        lock (gate)
        {
            if (!values.TryGetValue(key, out var value)) return def;
            switch (value.ValueKind)
            {
                case JsonValueKind.Number:
                    return value.TryGetDouble(out double n) ? n : def;
                case JsonValueKind.String:
                    return double.TryParse(value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double s)
                        ? s : def;
                case JsonValueKind.True:
                    return 1;
                case JsonValueKind.False:
                    return 0;
                default:
                    return def;
            }
        }
    }

    public bool GetBool(string key, bool def = false)
    {
        lock (gate)
        {
            if (!values.TryGetValue(key, out var value)) return def;
            switch (value.ValueKind)
            {
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Number:
                    // Zero is false and any other number is true. Strings go through
                    // bool.TryParse, which accepts "true" and "False" in any case.
                    return value.TryGetDouble(out double n) ? n != 0 : def;
                case JsonValueKind.String:
                    return bool.TryParse(value.GetString(), out bool s) ? s : def;
                default:
                    return def;
            }
        }
    }

    public void Set(string key, string value) => Put(key, value);
    public void Set(string key, int value) => Put(key, value);
    public void Set(string key, double value) => Put(key, value);
    public void Set(string key, bool value) => Put(key, value);

    /// <summary>No-op when the key isn't present — a removal that changes nothing must not cost a disk write.</summary>
    public void Remove(string key)
    {
        lock (gate)
        {
            // Only an actual removal triggers a save.
            if (values.Remove(key)) Save();
        }
    }

    private void Put<T>(string key, T value)
    {
        // A null key throws here, before the lock is taken or anything is saved.
        ArgumentNullException.ThrowIfNull(key);
        lock (gate)
        {
            // SerializeToElement keeps the written kind, so a bool comes back as True or False.
            // Every Set rewrites the whole file while holding the lock, so concurrent writers are
            // serialized.
            values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }
    }

    private void Load()
    {
        try
        {
            if (!File.Exists(path)) return;
            // An empty or invalid file throws here and lands in the catch, which starts from empty
            // state.
            using var doc = JsonDocument.Parse(File.ReadAllBytes(path));
            // A state file that is somehow just "null" parses cleanly to a
            // JsonValueKind.Null root — EnumerateObject() throws on that.
            if (doc.RootElement.ValueKind != JsonValueKind.Object) return;
            foreach (var prop in doc.RootElement.EnumerateObject())
                values[prop.Name] = prop.Value.Clone();
        }
        catch
        {
            // An unreadable file starts from empty state rather than stopping
            // the launch.
            values.Clear();
        }
    }

    /// <summary>
    /// Write-then-rename so a kill mid-write can no longer truncate state.json
    /// to a half-written document the next Load silently treats as empty. The
    /// replace is atomic on one volume, and a half-written sibling is the worst
    /// a kill in the middle of it can leave.
    /// </summary>
    private void Save()
    {
        string dir = Path.GetDirectoryName(path)!;
        // Unique per write: two processes sharing a %APPDATA% must not
        // truncate each other's temp file.
        string tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            // The dictionary is serialized under the caller's lock, so the file always holds one
            // consistent snapshot.
            string json = JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(tmp, json);
            // If the move fails, state.json keeps its previous content, and the catch removes the
            // temp file.
            File.Move(tmp, path, overwrite: true);
        }
        catch
        {
            // A locked or unwritable file loses this save, and the caller must
            // not fail for it; the leftover temp file is removed if possible.
            try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
        }
    }
}
