using System;
using System.Collections.Generic;
using System.Linq;
using NorleRia.Data;
using NorleRia.Helpers;

namespace NorleRia.Helpers;

/// <summary>
/// Per-scan-session memoization for the per-row enrichment loop.
/// Running the CWE-classify, CCI-lookup, KEV/EPSS parsing and string-interning work for EVERY row is wasteful
/// when the underlying inputs are identical to ones already processed.
///
/// One PluginRowContext exists per file. CWE cells are cached keyed on the row's CWE id list plus whether a patch
/// publication date is known; CVE cells are cached keyed on the row's CVE list. Because the COLUMN CONFIG is
/// identical across rows in a file (same severity arrays, same file path), the cache key does NOT need to encode
/// those — it's safe to share one cached value across every row with the same key within this file.
///
/// Net effect: the parse for a given key runs once instead of once per row that references it.
/// </summary>
internal sealed class PluginRowContext
{
    /// <summary>
    /// Ordinal keys: ids that differ only in case, or are listed in another order, get separate
    /// entries.
    /// </summary>
    private readonly Dictionary<string, CweCellSet> _cwe = new(StringComparer.Ordinal);
    private readonly Dictionary<string, CveCellSet> _cve = new(StringComparer.Ordinal);

    public PluginRowContext(string filePath, SeverityOptions severity, StringPool pool)
    {
        FilePath = filePath;
        Severity = severity;
        Pool = pool;
    }

    public string FilePath { get; }
    public SeverityOptions Severity { get; }
    /// <summary>
    /// Per-session string pool that de-dupes the cell-value strings (CWE display labels, CVE lists, KEV due
    /// dates, EPSS formatted strings) so all rows sharing a value share ONE instance of it.
    /// </summary>
    public StringPool Pool { get; }

    public CweCellSet CweCells(List<string> cweIds, string? patchPublicationDate)
    {
        bool patchKnown = !string.IsNullOrWhiteSpace(patchPublicationDate);
        // Example: ids ["79","89"] with a date give "79\x0189\x02p", and without one give
        // "79\x0189\x02". Only whether a date is present enters the key, not its value.
        string key = string.Join("\x01", cweIds) + (patchKnown ? "\x02p" : "\x02");
        // A hit returns the same record instance, shared by every row with this key.
        if (_cwe.TryGetValue(key, out CweCellSet? cached)) return cached;
        var (cciLabel, cciDetail, cciDetails) = CciData.CellsOrDefault(cweIds, patchPublicationDate);
        var built = new CweCellSet(
            Pool.Intern(string.Join(", ", cweIds.Select(CweData.Label))),
            Pool.Intern(cweIds.Count > 0 ? CweData.Detail(cweIds) : ""),
            Pool.Intern(cciLabel),
            Pool.Intern(cciDetail),
            Pool.Intern(cciDetails));
        _cwe[key] = built;
        return built;
    }

    public CveCellSet CveCells(List<string> cveList)
    {
        // An empty CVE list yields the key "", so all CVE-less rows share one entry.
        string key = string.Join("\x01", cveList);
        if (_cve.TryGetValue(key, out CveCellSet? cached)) return cached;
        KevEntry? kev = CisaKevData.Match(cveList);
        var (score, percentile, epssDate) = EpssData.Cells(cveList);
        // KevRansomware is "Known" only for a case-insensitive "Known" match. Any other value
        // becomes "", and it is not pooled.
        var built = new CveCellSet(
            Cves: Pool.Intern(string.Join(", ", cveList)),
            KevMatched: kev is not null,
            KevDue: Pool.Intern(kev?.Due ?? ""),
            KevRansomware: string.Equals(kev?.Ransomware, "Known", StringComparison.OrdinalIgnoreCase) ? "Known" : "",
            EpssScore: Pool.Intern(score),
            EpssPercentile: Pool.Intern(percentile),
            EpssDate: Pool.Intern(epssDate));
        _cve[key] = built;
        return built;
    }

    public sealed record CweCellSet(string Label, string Detail, string Ccis, string Aps, string CciDetails);
    public sealed record CveCellSet(string Cves, bool KevMatched, string KevDue, string KevRansomware,
        string EpssScore, string EpssPercentile, string EpssDate);
}
