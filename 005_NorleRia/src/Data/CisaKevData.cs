using System.Text.Json;
using System.Text.Json.Serialization;
using NorleRia.Services;

namespace NorleRia.Data;

/// <summary>A CISA Known Exploited Vulnerabilities catalog entry, as the row enrichment uses it.</summary>
public sealed class KevEntry
{
    [JsonPropertyName("cveID")] public string Cve { get; set; } = "";
    [JsonPropertyName("dueDate")] public string Due { get; set; } = "";
    [JsonPropertyName("knownRansomwareCampaignUse")] public string Ransomware { get; set; } = "";
}

/// <summary>
/// The CISA KEV catalog (CISA's known_exploited_vulnerabilities.json), keyed by CVE. The app-data
/// copy wins over a packaged one; with neither, no CVE matches.
/// </summary>
public static class CisaKevData
{
    public const string FileName = "known_exploited_vulnerabilities.json";

    private static Dictionary<string, KevEntry> _byCve = new(StringComparer.OrdinalIgnoreCase);

    private sealed class KevFile
    {
        [JsonPropertyName("vulnerabilities")] public List<KevEntry>? Vulnerabilities { get; set; }
    }

    /// <summary>Loads the catalog; a missing or unreadable file leaves the current one in place.</summary>
    public static async Task LoadAsync(IResourceLoader res)
    {
        try
        {
            string path = Path.Combine(res.AppDataDirectory, FileName);
            await using Stream s = File.Exists(path) ? File.OpenRead(path) : await res.OpenPackagedFileAsync(FileName);
            var file = await JsonSerializer.DeserializeAsync<KevFile>(s);
            if (file?.Vulnerabilities is { } items)
                _byCve = items.Where(e => e.Cve.Length > 0).GroupBy(e => e.Cve.Trim(), StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        }
        catch { /* reference data, not startup's problem */ }
    }

    /// <summary>
    /// Copies a picked catalog over the app-data copy and loads it. The file is read first, so one
    /// with no KEV entries throws and the stored catalog stays.
    /// </summary>
    public static async Task ImportAsync(IResourceLoader res, string sourcePath)
    {
        KevFile? file;
        await using (Stream s = File.OpenRead(sourcePath))
            file = await JsonSerializer.DeserializeAsync<KevFile>(s);
        if (file?.Vulnerabilities?.Any(e => e.Cve.Length > 0) != true)
            throw new InvalidDataException("No KEV entries found — is this CISA's known_exploited_vulnerabilities.json?");
        File.Copy(sourcePath, Path.Combine(res.AppDataDirectory, FileName), overwrite: true);
        await LoadAsync(res);
    }

    /// <summary>The first listed CVE in the catalog, or null.</summary>
    public static KevEntry? Match(List<string> cves)
    {
        foreach (var cve in cves)
            if (_byCve.TryGetValue(cve.Trim(), out var entry)) return entry;
        return null;
    }
}
