/*
 * Keeps delivered-report records as one JSON array in a single file and reads them back,
 * optionally filtered by scope fingerprint with the newest first. Append reads every entry, adds
 * one, and rewrites the whole file indented. Both Append and Read swallow IO, access and JSON
 * errors; a failed read yields an empty list, so a later Append writes a file holding only the new
 * entry.
 */
using System.Text.Json;

namespace VelriLio.ReportKit.Model;

/// <summary>One delivered report, for the current versus previous comparison.
/// Only the scope fingerprint decides comparability, never the raw scope values.</summary>
public sealed record ReportHistoryEntry
{
    public DateTime GeneratedUtc { get; init; }
    public string ScopeFingerprint { get; init; } = "";
    public string TemplateName { get; init; } = "";
    public IReadOnlyDictionary<string, string> Metrics { get; init; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}

/// <summary>Append-only JSON history.</summary>
public sealed class ReportHistoryStore
{
    private readonly string _path;

    public ReportHistoryStore(string path) => _path = path;

    public void Append(ReportHistoryEntry entry)
    {
        try
        {
            var all = Read().ToList();
            all.Add(entry);
            var dir = Path.GetDirectoryName(_path);
            // A bare file name gives an empty directory, meaning the current one, so creation is
            // skipped.
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(_path, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // Best effort — a history write failure is non-fatal.
        }
    }

    public IReadOnlyList<ReportHistoryEntry> Read()
    {
        try
        {
            if (!File.Exists(_path)) return Array.Empty<ReportHistoryEntry>();
            // A file whose content is the JSON literal null deserializes to null, which becomes an
            // empty list.
            return JsonSerializer.Deserialize<List<ReportHistoryEntry>>(File.ReadAllText(_path)) ?? new List<ReportHistoryEntry>();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return Array.Empty<ReportHistoryEntry>();
        }
    }

    /// <summary>Entries whose scope fingerprint matches, newest first.</summary>
    public IReadOnlyList<ReportHistoryEntry> ForScope(string fingerprint) =>
        Read().Where(e => string.Equals(e.ScopeFingerprint, fingerprint, StringComparison.Ordinal))
              .OrderByDescending(e => e.GeneratedUtc)
              .ToList();
}
