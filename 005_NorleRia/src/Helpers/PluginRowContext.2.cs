namespace NorleRia.Helpers;

/// <summary>
/// Per-file precompute context for building rows. Memoizes the lookup-derived cell strings
/// (CWE label/detail, CCI list, CVE label, KEV due/ransomware, EPSS triple) by their underlying
/// input key (the joined CWE id list / CVE id list), so findings that all carry the same
/// cwe="79" compute CweData.Label("79") only once.
///
/// Instance fields are not synchronized; an instance is meant to be used by a single thread.
/// </summary>
internal sealed class PluginRowContext
{
    private readonly Dictionary<string, CweCellSet> _cwe;
    private readonly Dictionary<string, CveCellSet> _cve;

    public PluginRowContext(string filePath, SeverityOptions severity, StringPool pool)
    {
        FilePath = filePath;
        Severity = severity;
        Pool = pool;
        // Ordinal comparison: ID keys are matched exactly, with no culture or case folding.
        _cwe = new Dictionary<string, CweCellSet>(StringComparer.Ordinal);
        _cve = new Dictionary<string, CveCellSet>(StringComparer.Ordinal);
    }

    public string FilePath { get; }
    public SeverityOptions Severity { get; }
    public StringPool Pool { get; }

    /// <summary>CWE label + detail + CCI list + CCI detail for a finding's CWE id list. Memoized per distinct cwe input string.</summary>
    public CweCellSet CweCells(List<string> cweIds)
    {
        var key = string.Join("\u0001", cweIds);
        if (_cwe.TryGetValue(key, out var existing))
            return existing;

        var (ccis, cciDetails) = CciData.Cells(cweIds);
        var set = new CweCellSet(
            Label: Pool.Intern(string.Join(", ", cweIds.Select(CweData.Label))),
            Detail: Pool.Intern(cweIds.Count > 0 ? CweData.Detail(cweIds) : ""),
            Ccis: Pool.Intern(ccis),
            CciDetails: Pool.Intern(cciDetails));
        // Plain indexer store; the instance is single-threaded, so no concurrent insert can race
        // the lookup above.
        _cwe[key] = set;
        return set;
    }

    /// <summary>CVE label + KEV (due/ransomware) + EPSS triple for a finding's CVE id list. Memoized per distinct cves input string.</summary>
    public CveCellSet CveCells(List<string> cveList)
    {
        var key = string.Join("\u0001", cveList);
        if (_cve.TryGetValue(key, out var existing))
            return existing;

        var kev = CisaKevData.Match(cveList);
        var (epssScore, epssPctl, epssDate) = EpssData.Cells(cveList);
        var set = new CveCellSet(
            Cves: Pool.Intern(string.Join(", ", cveList)),
            KevMatched: kev is not null,
            KevDue: Pool.Intern(kev?.Due ?? ""),
            KevRansomware: string.Equals(kev?.Ransomware, "Known", StringComparison.OrdinalIgnoreCase) ? "Known" : "",
            EpssScore: Pool.Intern(epssScore),
            EpssPercentile: Pool.Intern(epssPctl),
            EpssDate: Pool.Intern(epssDate));
        _cve[key] = set;
        return set;
    }

    public sealed record CweCellSet(
        string Label,
        string Detail,
        string Ccis,
        string CciDetails);

    public sealed record CveCellSet(
        string Cves,
        bool KevMatched,
        string KevDue,
        string KevRansomware,
        string EpssScore,
        string EpssPercentile,
        string EpssDate);
}
