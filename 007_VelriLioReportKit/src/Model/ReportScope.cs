using System.Security.Cryptography;
using System.Text;

namespace VelriLio.ReportKit.Model;

/// <summary>The scope a report is cut for.</summary>
public sealed record ReportScope
{
    /// <summary>Which loaded scan files are included; empty means all loaded scans.</summary>
    public IReadOnlyList<string> ScanFiles { get; init; } = Array.Empty<string>();

    public string? SeverityFloor { get; init; }

    public bool IncludeInformational { get; init; }

    public string? HostFilter { get; init; }

    /// <summary>Date range.</summary>
    public DateTime? From { get; init; }

    public DateTime? To { get; init; }

    /// <summary>Operator choices the renderers need but the query does not, keyed
    /// by a well-known key.</summary>
    public IReadOnlyDictionary<string, string?> Extras { get; init; } = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);

    /// <summary>The scope as label/value rows: the fixed scope fields in a fixed
    /// sequence, then any <see cref="Extras"/>.</summary>
    public IEnumerable<(string Label, string Value)> Describe()
    {
        yield return ("Scan files", ScanFiles.Count == 0 ? "All loaded scans" : $"{ScanFiles.Count} selected");
        // Each selected file gets its own row with a blank label beneath the count row.
        foreach (var f in ScanFiles) yield return ("", Path.GetFileName(f));
        yield return ("Severity floor", string.IsNullOrWhiteSpace(SeverityFloor) ? "All severities" : SeverityFloor!);
        yield return ("Informational", IncludeInformational ? "Included" : "Excluded");
        if (!string.IsNullOrWhiteSpace(HostFilter)) yield return ("Host filter", HostFilter!);
        if (From is not null || To is not null)
            yield return ("Date range", $"{From?.ToString("yyyy-MM-dd") ?? "—"} to {To?.ToString("yyyy-MM-dd") ?? "—"}");
        // Null Extras values are yielded as null despite the non-null tuple type.
        foreach (var kv in Extras) yield return (kv.Key, kv.Value!);
    }

    /// <summary>A fingerprint of the scope for the trend comparison.</summary>
    public string Fingerprint()
    {
        // Extras are not part of the fingerprint, so scopes differing only in renderer choices
        // compare as the same scope.
        var parts = new List<string> { SeverityFloor ?? "", IncludeInformational ? "info" : "noinfo", HostFilter ?? "" };
        // Dates keep only the day, so times on the same day give equal fingerprints.
        parts.Add(From?.ToString("yyyyMMdd") ?? "");
        parts.Add(To?.ToString("yyyyMMdd") ?? "");
        // File names are sorted case-insensitively and directories dropped, so reordering or
        // moving the same scans keeps the fingerprint; an empty list and selecting nothing add no
        // parts.
        parts.AddRange(ScanFiles.Select(f => Path.GetFileName(f) ?? "").OrderBy(x => x, StringComparer.OrdinalIgnoreCase));
        // Fields are joined with "|" and not escaped, so a "|" inside a value can make two
        // different scopes produce the same string.
        var bytes = Encoding.UTF8.GetBytes(string.Join("|", parts));
        // Only the first 16 hex characters, 64 bits of the SHA-256, are kept.
        return Convert.ToHexString(SHA256.HashData(bytes))[..16];
    }
}
