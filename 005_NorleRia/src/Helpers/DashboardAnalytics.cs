using System.Data;
using System.Globalization;

namespace NorleRia.Helpers;

/// <summary>
/// Builds the dashboard model from the raw Nessus vulnerability and scan-status tables.
///
/// UI-free on purpose: no MAUI, Telerik, or Syncfusion types.
///
/// Dataset (from Nessus CSV):
///   vulns      Nessus results CSV (one row per plugin x host)
///   scanStatus scan status CSV (one row per scanned IP)
/// </summary>
public static class DashboardAnalytics
{
    /// <summary>EPSS at or above this (percent) counts as likely exploited.</summary>
    public const double LikelyExploitedEpss = 10;

    /// <summary>The five Nessus severities, ordered most- to least-severe.</summary>
    internal static readonly string[] NessusOrder = ["Critical", "High", "Medium", "Low", "Information"];

    /// <summary>
    /// Patch Summary: one row per unique plugin, plugin details plus hosts affected.
    /// </summary>
    public static DataTable BuildPatchSummary(DataTable vulns)
    {
        DataTable patch = new DataTable();
        patch.Columns.Add("Plugin ID", typeof(string));
        patch.Columns.Add("Plugin Name", typeof(string));
        patch.Columns.Add("Severity", typeof(string));
        patch.Columns.Add("Affected Hosts", typeof(int));
        patch.Columns.Add("Publication Date", typeof(string));
        patch.Columns.Add("Days Since Publication", typeof(int));

        foreach (IGrouping<(string Id, string Name, string Severity, string Pub, int Days), DataRow> vuln in
            vulns.AsEnumerable().GroupBy(PatchKey))
        {
            // Ports on one asset count once, and asset keys compare ignoring case.
            int hosts = vuln.Select(AssetScans.AssetOf).Distinct(StringComparer.OrdinalIgnoreCase).Count();
            patch.Rows.Add(vuln.Key.Id, vuln.Key.Name, vuln.Key.Severity, hosts, vuln.Key.Pub, vuln.Key.Days);
        }

        return patch;
    }

    /// <summary>Row count a Patch Summary built from the filtered view would have.</summary>
    public static int PatchSummaryRowCount(IEnumerable<DataRow> rows)
    {
        // Uses the same PatchKey as BuildPatchSummary, so this count always equals that table's
        // row count for the same rows.
        return rows.Select(PatchKey).Distinct().Count();
    }

    /// <summary>
    /// The key includes the age, so one plugin whose rows carry different Days Since Publication
    /// values yields more than one Patch Summary row; a blank age becomes 0.
    /// </summary>
    private static (string Id, string Name, string Severity, string Pub, int Days) PatchKey(DataRow row) =>
        (row["PluginID"]?.ToString() ?? "Unknown",
         row["Plugin Name"]?.ToString() ?? "Unknown",
         row["Nessus Severity"]?.ToString() ?? "Unknown",
         row["Publication Date"]?.ToString() ?? "Unknown",
         row["Days Since Publication"] != DBNull.Value
             ? Convert.ToInt32(row["Days Since Publication"])
             : 0);

    public static DashboardSummary Build(DataTable vulns, DataTable scanStatus)
    {
        DashboardSummary summary = new DashboardSummary();
        // Scan status is still filled in when there are no findings, so the scan card does not go
        // blank.
        if (vulns.Rows.Count == 0)
        {
            BuildScanStatusSummary(summary, scanStatus);
            return summary;
        }

        // Materialised once because the rows are enumerated many times below.
        List<DataRow> occurrences = vulns.AsEnumerable().ToList();

        // Plugin units: one row per distinct plugin, metadata taken from its first occurrence.
        List<DataRow> plugins = occurrences.GroupBy(r => r.Field<string>("PluginIDNoURL") ?? "")
                                           .Select(g => g.First())
                                           .ToList();

        // ByOccurrence counts every plugin x host row. ByPlugin counts each plugin once, and rows
        // without a PluginIDNoURL collapse into one unit.
        summary.ByOccurrence = ComputeMode(occurrences);
        summary.ByPlugin = ComputeMode(plugins);
        BuildTopFindings(summary, occurrences);

        // Host ranking and the asset summary both count the latest scan per asset.
        List<DataRow> latest = AssetScans.BestScanRows(occurrences, scanStatus);
        // Only host ranking and the asset summary use the latest-scan rows; findings and patch
        // figures count every occurrence.
        BuildTopHosts(summary, latest);
        BuildAssetSummary(summary, latest);

        // Patch Summary: unique plugins that need remediation.
        BuildPatchSummary(summary, occurrences);

        BuildScanStatusSummary(summary, scanStatus);
        return summary;
    }

    // ------------------------------------------------------------------
    // Mode computation (occurrences or unique plugins)
    // ------------------------------------------------------------------

    private static ModeMetrics ComputeMode(List<DataRow> units)
    {
        ModeMetrics m = new ModeMetrics();
        m.Total = units.Count;

        // Start every severity at zero so that missing severities read as 0 instead of failing the
        // lookup below.
        Dictionary<string, int> nessusCounts = NessusOrder.ToDictionary(k => k, _ => 0);
        foreach (DataRow row in units)
        {
            string sev = row.Field<string>("Nessus Severity") ?? "";
            // Keys match exactly and case-sensitively; any other severity counts in Total but in
            // none of the five, so the five can sum to less than Total.
            if (nessusCounts.ContainsKey(sev)) { nessusCounts[sev]++; }
        }

        m.Critical = nessusCounts["Critical"];
        m.High = nessusCounts["High"];
        m.Medium = nessusCounts["Medium"];
        m.Low = nessusCounts["Low"];
        m.Info = nessusCounts["Information"];

        // These tallies cover all units, Information included.
        m.Exploitable = units.Count(IsExploitable);
        m.Kev = units.Count(IsKev);
        m.Eol = units.Count(IsEol);

        // Average face-value age, over units that actually have a publication date.
        List<int> ages = units.Where(HasPubDate).Select(r => r.Field<int>("Days Since Publication")).ToList();
        // Math.Round rounds midpoints to even by default, so ages 10 and 11 average 10.5 and show
        // as 10. Any row with a publication date must also have a non-null Days Since Publication,
        // or Field<int> throws.
        m.AvgAgeDays = ages.Count > 0 ? (int)Math.Round(ages.Average()) : 0;

        // Nessus severity distribution; Information is left out of the chart.
        foreach (string lbl in NessusOrder.Where(l => l != "Information"))
        {
            m.NessusSeverity.Add(new ChartSegment { Label = lbl, Value = nessusCounts[lbl] });
        }

        // DoD ACAS equivalents from the Calculated Severity column.
        BuildDodSeverity(m, units);

        // Vulnerability aging by days since publication.
        BuildAging(m, units);

        // EPSS exploitation-likelihood distribution.
        BuildEpss(m, units);

        return m;
    }

    // Row predicates shared with the Dashboard page's control-panel filters,
    // so a filter and its chart card can never disagree about which rows count.
    internal static bool HasPubDate(DataRow r) =>
        !string.IsNullOrWhiteSpace(r.Field<string>("Publication Date"));

    internal static bool IsExploitable(DataRow r) =>
        string.Equals(r.Field<string>("Exploit Available"), "true", StringComparison.OrdinalIgnoreCase);

    // Nessus CSV shows "Yes" for KEV / EOL, "true" for exploit.
    internal static bool IsKev(DataRow r) =>
        string.Equals(r.Field<string>("CISA KEV"), "Yes", StringComparison.OrdinalIgnoreCase);

    internal static bool IsEol(DataRow r) =>
        string.Equals(r.Field<string>("Unsupported by Vendor"), "Yes", StringComparison.OrdinalIgnoreCase);

    internal static bool IsLikelyExploited(DataRow r)
    {
        double? epss = EpssPercent(r.Field<string>("EPSS Score"));
        // A missing or unparsable score is never likely exploited; exactly 10 counts.
        return epss is >= LikelyExploitedEpss;
    }

    /// <summary>
    /// Unrecognised severities sort after Information.
    /// </summary>
    internal static int SeverityRank(string sev) => sev switch
    {
        "Critical" => 0, "High" => 1, "Medium" => 2, "Low" => 3, "Information" => 4, _ => 5
    };

    /// <summary>
    /// Rank of a "Calculated Severity" label: Very High / Critical = 4, High / CAT I = 3,
    /// Moderate / Medium / CAT II = 2, Low / CAT III = 1, Information or blank = 0.
    /// </summary>
    internal static int DodTier(string v) => v.ToLowerInvariant() switch
    {
        "very high" or "critical" => 4,
        "high" or "cat i" => 3,
        "moderate" or "medium" or "cat ii" => 2,
        "low" or "cat iii" => 1,
        "info" or "information" or "" => 0,
        _ => -1    // unrecognised export value -- omitted, not silently binned as Information
    };

    /// <summary>
    /// Tiers counts the way DoD ACAS does, with display names per scanner era:
    /// CAT labels when the export carries them, otherwise the plain severity names.
    /// </summary>
    private static void BuildDodSeverity(ModeMetrics m, List<DataRow> units)
    {
        // Tier rank 4 (Very High) maps to index 0 and rank 1 (Low) maps to index 3.
        int[] tierCounts = new int[4];   // [0]=Very High ... [3]=Low
        bool catLabels = false;

        foreach (DataRow row in units)
        {
            string v = (row.Field<string>("Calculated Severity") ?? "").Trim();
            // One CAT-labelled row anywhere switches every label to the CAT set; "Very High" stays
            // the same in both sets.
            if (v.StartsWith("CAT", StringComparison.OrdinalIgnoreCase)) { catLabels = true; }
            int t = DodTier(v);
            // Example: "CAT I" has tier 3 and lands in tierCounts[1]; tiers 0 and -1 (Information,
            // blank, unrecognised) are never counted.
            if (t >= 1) { tierCounts[4 - t]++; }   // rank -> bar row (Low at bottom)
        }

        string[] labels = catLabels
            ? ["Very High", "CAT I", "CAT II", "CAT III"]
            : ["Very High", "High", "Moderate", "Low"];

        for (int i = 0; i < 4; i++)
        {
            m.DodSeverity.Add(new ChartSegment { Label = labels[i], Value = tierCounts[i] });
        }

        m.DodTier1 = tierCounts[0];
        m.DodTier2 = tierCounts[1];
        m.DodTier3 = tierCounts[2];
        m.DodTier4 = tierCounts[3];
        // Label order matches DodTier1..DodTier4.
        m.DodTierLabels = labels;
    }

    /// <summary>
    /// Vulnerability age: days since the plugin's Nessus publication date. Grouped by Nessus
    /// severity band, age-range columns 0-7 / 8-14 / 15-21 / 22-30 / 31-60 / 61-90 / 91-180 /
    /// Over 180, rows Critical/High/Medium/Low/Information plus a Total row.
    /// </summary>
    private static void BuildAging(ModeMetrics m, List<DataRow> units)
    {
        // Per Nessus severity -> 8 bucket counters.
        Dictionary<string, int[]> bySev = NessusOrder.ToDictionary(k => k, _ => new int[8]);

        foreach (DataRow row in units.Where(HasPubDate))
        {
            string sev = row.Field<string>("Nessus Severity") ?? "";
            // Rows whose severity is not one of the five are skipped, so the aging Total row can
            // be smaller than the unit count.
            if (!bySev.TryGetValue(sev, out int[]? buckets)) { continue; }
            int days = row.Field<int>("Days Since Publication");
            buckets[BucketIndex(days)]++;
        }

        int[] totalBuckets = new int[8];
        foreach (string sev in NessusOrder)
        {
            int[] b = bySev[sev];
            for (int i = 0; i < 8; i++) { totalBuckets[i] += b[i]; }
            m.Aging.Add(MakeAgingRow(sev, b, false));
        }
        m.Aging.Add(MakeAgingRow("Total", totalBuckets, true));
    }

    /// <summary>
    /// EPSS buckets: &lt; 1%, 1-10%, 10-50%, 50% and over, then No data.
    /// Rows by Nessus severity, plus a Total row.
    /// </summary>
    private static void BuildEpss(ModeMetrics m, List<DataRow> units)
    {
        // Information is left out of the rows.
        Dictionary<string, int[]> bySev = NessusOrder.Where(l => l != "Information")
            .ToDictionary(k => k, _ => new int[5]);

        foreach (DataRow row in units)
        {
            double? epss = EpssPercent(row.Field<string>("EPSS Score"));
            // Counted before the severity lookup, so Information and unknown-severity rows still
            // add to LikelyExploited even though they get no table row.
            if (epss is >= LikelyExploitedEpss) { m.LikelyExploited++; }

            if (!bySev.TryGetValue(row.Field<string>("Nessus Severity") ?? "", out int[]? b)) { continue; }
            // Bounds are exclusive above: 0.4 goes to bucket 0, exactly 1 to bucket 1, exactly 10
            // to bucket 2 and exactly 50 to bucket 3.
            int bucket = epss switch
            {
                null => 4,          // No data
                < 1 => 0,
                < LikelyExploitedEpss => 1,
                < 50 => 2,
                _ => 3
            };
            b[bucket]++;
        }

        int[] totals = new int[5];
        foreach ((string sev, int[] b) in bySev)
        {
            for (int i = 0; i < 5; i++) { totals[i] += b[i]; }
            m.Epss.Add(EpssRowOf(sev, b, false));
        }
        m.Epss.Add(EpssRowOf("Total", totals, true));
    }

    private static EpssRow EpssRowOf(string severity, int[] b, bool isTotal) => new()
    {
        Severity = severity, Under1 = b[0], Under10 = b[1], Under50 = b[2],
        Over50 = b[3], NoScore = b[4], Total = b.Sum(), IsTotalRow = isTotal
    };

    /// <summary>EPSS prose ("7%", "0.4%") as a percent number (7, 0.4); null when blank/unparsable.</summary>
    internal static double? EpssPercent(string? cell)
    {
        // Only trailing '%' and spaces are stripped, and parsing uses the invariant culture: "7%"
        // gives 7, while "0,4" fails and gives null.
        return double.TryParse((cell ?? "").TrimEnd('%', ' '),
                               NumberStyles.Float, CultureInfo.InvariantCulture, out double d)
            ? d
            : null;
    }

    private static AgingRow MakeAgingRow(string sev, int[] b, bool isTotal) => new()
    {
        Severity = sev,
        Days7 = b[0], Days14 = b[1], Days21 = b[2], Days30 = b[3],
        Days60 = b[4], Days90 = b[5], Days180 = b[6],
        DaysOver = b[7], Total = b.Sum(), IsTotalRow = isTotal
    };

    /// <summary>
    /// Age bucket by days since publication: &lt;= 7 / 14 / 21 / 30 / 60 / 90 / 180, then older.
    /// </summary>
    internal static int BucketIndex(int days)
    {
        // Upper bounds are inclusive: 7 gives 0, 8 gives 1, 180 gives 6 and 181 gives 7. Negative
        // ages fall into the first bucket.
        if (days <= 7) { return 0; }     // up to 7 Days
        if (days <= 14) { return 1; }    // 8 - 14 Days
        if (days <= 21) { return 2; }    // 15 - 21 Days
        if (days <= 30) { return 3; }    // 22 - 30 Days
        if (days <= 60) { return 4; }    // 31 - 60 Days
        if (days <= 90) { return 5; }    // 61 - 90 Days
        if (days <= 180) { return 6; }   // 91 - 180 Days
        return 7;                        // Over 180 Days
    }

    // ------------------------------------------------------------------
    // Top tables
    // ------------------------------------------------------------------

    private static void BuildTopFindings(DashboardSummary s, List<DataRow> rows)
    {
        // Information rows and rows without a plugin ID are dropped. Name and severity come from
        // each plugin's first row. Ties on host count go to the more severe plugin.
        var hosts = rows.Where(r => (r.Field<string>("Nessus Severity") ?? "") != "Information")
                        .GroupBy(r => r.Field<string>("PluginIDNoURL") ?? "")
                        .Where(g => !string.IsNullOrEmpty(g.Key))
                        .Select(g => new
                        {
                            Id = g.Key,
                            Name = g.First().Field<string>("Plugin Name") ?? "",
                            Severity = g.First().Field<string>("Nessus Severity") ?? "",
                            Hosts = g.Select(AssetScans.AssetOf).Distinct(StringComparer.OrdinalIgnoreCase).Count()
                        })
                        .OrderByDescending(x => x.Hosts)
                        .ThenBy(x => SeverityRank(x.Severity))
                        .Take(10)
                        .Select((x, i) => new TopFinding
                        {
                            Rank = (i + 1).ToString(),
                            PluginId = x.Id,
                            Name = x.Name,
                            Severity = x.Severity,
                            Hosts = x.Hosts
                        });
        s.TopFindings.AddRange(hosts);
    }

    /// <summary>
    /// Total counts every row of the asset, Information included. The label falls back to the IP
    /// when the hostname is blank, and the detail falls back to the IP when the OS is blank.
    /// </summary>
    private static void BuildTopHosts(DashboardSummary s, List<DataRow> rows)
    {
        // Asset identity -- not per-port rows.
        var hosts = rows.GroupBy(AssetScans.AssetOf, StringComparer.OrdinalIgnoreCase)
                        .Select(g => new
                        {
                            Key = (Host: g.First().Field<string>("Hostname") ?? "",
                                   Ip: g.First().Field<string>("Host IP") ?? "",
                                   Os: g.First().Field<string>("OS") ?? ""),
                            Critical = g.Count(r => (r.Field<string>("Nessus Severity") ?? "") == "Critical"),
                            High = g.Count(r => (r.Field<string>("Nessus Severity") ?? "") == "High"),
                            Total = g.Count()
                        })
                        .OrderByDescending(x => x.Critical)
                        .ThenByDescending(x => x.High)
                        .ThenByDescending(x => x.Total)
                        .Take(10)
                        .Select((x, i) => new TopHost
                        {
                            Rank = (i + 1).ToString(),
                            Host = !string.IsNullOrWhiteSpace(x.Key.Host) ? x.Key.Host : x.Key.Ip,
                            Detail = string.IsNullOrWhiteSpace(x.Key.Os) ? x.Key.Ip : x.Key.Os,
                            Critical = x.Critical,
                            High = x.High,
                            Total = x.Total
                        });
        s.TopHosts.AddRange(hosts);
    }

    // ------------------------------------------------------------------
    // Asset Summary / Patch Summary cards
    // ------------------------------------------------------------------

    private static void BuildAssetSummary(DashboardSummary s, List<DataRow> rows)
    {
        // Same asset identity rule as the host ranking (one shared
        // AssetScans.AssetOf key), so every host count agrees across tabs.
        var hosts = rows.GroupBy(AssetScans.AssetOf, StringComparer.OrdinalIgnoreCase)
                        .Select(g => new
                        {
                            Key = (Ip: g.First().Field<string>("Host IP") ?? "",   // kept for the Top-Host fallback below
                                   Host: g.First().Field<string>("Hostname") ?? ""),
                            Critical = g.Count(r => (r.Field<string>("Nessus Severity") ?? "") == "Critical"),
                            High = g.Count(r => (r.Field<string>("Nessus Severity") ?? "") == "High")
                        })
                        .ToList();

        // Only assets with at least one finding row in the latest scans are counted.
        s.AssetHostCount = hosts.Count;
        s.AssetHostsWithCritical = hosts.Count(h => h.Critical > 0);

        // Top host: most critical, then most high.
        var top = hosts.OrderByDescending(h => h.Critical).ThenByDescending(h => h.High).FirstOrDefault();
        // With no Critical or High anywhere, AssetTopHost is left as it was. Example text: "web01
        // (3C / 5H)".
        if (top is not null && (top.Critical > 0 || top.High > 0))
        {
            string who = !string.IsNullOrWhiteSpace(top.Key.Host) ? top.Key.Host : top.Key.Ip;
            s.AssetTopHost = $"{who} ({top.Critical}C / {top.High}H)";
        }
    }

    private static void BuildPatchSummary(DashboardSummary s, List<DataRow> rows)
    {
        // One unit per unique plugin; severity taken from its first occurrence, oldest age
        // over the occurrences that carry a publication date.
        var plugins = rows.GroupBy(r => r.Field<string>("PluginIDNoURL") ?? "")
                          .Where(g => !string.IsNullOrEmpty(g.Key))
                          .Select(g => new
                          {
                              Severity = g.First().Field<string>("Nessus Severity") ?? "",
                              OldestDays = g.Where(HasPubDate)
                                            .Select(r => r.Field<int>("Days Since Publication"))
                                            .DefaultIfEmpty(0)
                                            .Max(),
                              AffectedHosts = g.Select(AssetScans.AssetOf)
                                               .Distinct(StringComparer.OrdinalIgnoreCase).Count()
                          })
                          .ToList();

        s.PatchUniquePlugins = plugins.Count;
        s.PatchCriticalHighPlugins = plugins.Count(p => p.Severity is "Critical" or "High");
        // A plugin with no publication date contributes 0 through DefaultIfEmpty.
        s.PatchOldestDays = plugins.Count > 0 ? plugins.Max(p => p.OldestDays) : 0;
        // Findings = plugin x affected host pairs; the plugin count above stays a separate tile.
        s.PatchTotalFindings = plugins.Sum(p => p.AffectedHosts);

        // Patch urgency by severity: unique plugins the remediation team can act on.
        s.PatchCritical = plugins.Count(p => p.Severity == "Critical");
        s.PatchHigh = plugins.Count(p => p.Severity == "High");
        s.PatchMedium = plugins.Count(p => p.Severity == "Medium");
        s.PatchLow = plugins.Count(p => p.Severity == "Low");
    }

    private static void BuildScanStatusSummary(DashboardSummary s, DataTable? scanStatus)
    {
        // A null or empty table leaves every scan figure at its default.
        if (scanStatus is null || scanStatus.Rows.Count == 0) { return; }

        List<DataRow> rows = scanStatus.AsEnumerable().ToList();
        s.ScanHostCount = rows.Count;
        // This is the scan-status row count, not the asset count from the findings.
        s.TotalHosts = rows.Count;

        foreach (DataRow row in rows)
        {
            // Matching is on the leading word and ignores case; blank or any other status counts
            // as Other.
            string status = (Col(row, "Scan Status") ?? "").TrimStart();
            if (status.StartsWith("Good", StringComparison.OrdinalIgnoreCase)) { s.ScanGood++; }
            else if (status.StartsWith("Bad", StringComparison.OrdinalIgnoreCase)) { s.ScanBad++; }
            else { s.ScanOther++; }

            // Only "true", ignoring case, counts as credentialed; blank, "false" or a missing
            // column count as non-credentialed.
            if (string.Equals(Col(row, "Credentialed Scan"), "true", StringComparison.OrdinalIgnoreCase))
            {
                s.ScanCredentialed++;
            }
            else
            {
                s.ScanNonCredentialed++;
            }
        }

        // Example: 2 credentialed of 3 hosts gives 66.7, shown as 67.
        s.CredentialedPercent = s.ScanHostCount > 0 ? (int)Math.Round(100.0 * s.ScanCredentialed / s.ScanHostCount) : 0;
    }

    /// <summary>
    /// Returns null for an absent column instead of throwing as Field does, so a scan export
    /// without these columns still builds.
    /// </summary>
    private static string? Col(DataRow r, string name) =>
        r.Table.Columns.Contains(name) ? r[name]?.ToString() : null;
}
