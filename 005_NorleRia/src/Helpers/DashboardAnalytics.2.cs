/*
 * Turns a table of vulnerability rows and an optional scan-status table into one DashboardSummary
 * of counts, chart segments, aging and EPSS grids, top-ten lists and asset, patch and scan
 * roll-ups. Build is the entry point: it runs ComputeMode once over every row and once over one
 * row per plugin, then fills the top findings and patch figures from all rows, and the top hosts
 * and asset figures from the rows AssetScans.BestScanRows returns. Hosts are keyed by
 * AssetScans.AssetOf, compared case-insensitively. BuildPatchSummary(DataTable) is a separate
 * public entry that returns a per-plugin table rather than filling the summary.
 */
using System.Data;
using System.Globalization;

namespace NorleRia.Helpers
{
    /// <summary>
    /// Dashboard metrics computed over the whole vulnerability table.
    ///
    /// VULNERABILITY MODE counts one row per plugin occurrence: 1000 rows of the same plugin on
    /// 1000 hosts is 1000 findings. PLUGIN MODE counts one row per distinct plugin.
    ///
    /// TOP FINDINGS deduplicates hosts per plugin, because its column is "Hosts".
    ///
    /// Everything is computed into a <see cref="DashboardSummary"/> and handed to the
    /// view as a single object.
    /// </summary>
    public static class DashboardAnalytics
    {
        // EPSS percentage at or above which a finding counts as likely exploited.
        public const double LikelyExploitedEpss = 10.0;

        /// <summary>
        /// Groups rows by ID, name, severity, publication date and day count together, so one
        /// plugin whose rows disagree on any of these yields more than one output row.
        /// </summary>
        public static DataTable BuildPatchSummary(DataTable vulns)
        {
            DataTable result = new DataTable();
            result.Columns.Add("Plugin ID", typeof(string));
            result.Columns.Add("Plugin Name", typeof(string));
            result.Columns.Add("Severity", typeof(string));
            result.Columns.Add("Affected Hosts", typeof(int));
            result.Columns.Add("Publication Date", typeof(string));
            result.Columns.Add("Days Since Publication", typeof(int));

            var grouped = vulns
                .AsEnumerable()
                .GroupBy(row => new
                {
                    ID = row["PluginID"]?.ToString() ?? "Unknown",
                    Name = row["Plugin Name"]?.ToString() ?? "Unknown",
                    Severity = row["Nessus Severity"]?.ToString() ?? "Unknown",
                    PubDate = row["Publication Date"]?.ToString() ?? "Unknown",
                    DaysSincePub = row["Days Since Publication"] != DBNull.Value
                        ? Convert.ToInt32(row["Days Since Publication"]) : 0
                });

            foreach (var group in grouped)
            {
                // Counts distinct assets, not rows: three rows for one host, differing only in
                // letter case, give 1.
                int uniqueHosts = group.Select(AssetScans.AssetOf)
                                       .Distinct(StringComparer.OrdinalIgnoreCase).Count();
                result.Rows.Add(group.Key.ID, group.Key.Name, group.Key.Severity,
                                uniqueHosts, group.Key.PubDate, group.Key.DaysSincePub);
            }
            return result;
        }

        public static DashboardSummary Build(DataTable vulns, DataTable scanStatus)
        {
            var s = new DashboardSummary();
            // With no vulnerability rows, only the scan-status figures are filled; every other
            // metric keeps its default.
            if (vulns.Rows.Count == 0) { BuildScanStatusSummary(s, scanStatus); return s; }

            // Materialised once because the rows are enumerated by several passes below.
            var rows = vulns.AsEnumerable().ToList();
            // Keeps the first row of each PluginIDNoURL group; rows with a null ID all fall into
            // the single "" group, so they count as one plugin.
            var byPlugin = rows
                .GroupBy(r => r.Field<string>("PluginIDNoURL") ?? "")
                .Select(g => g.First())
                .ToList();

            // Both modes share ComputeMode; only the list of rows differs, e.g. 1000 rows of one
            // plugin give Total 1000 here and 1 in ByPlugin.
            s.ByOccurrence = ComputeMode(rows);
            s.ByPlugin = ComputeMode(byPlugin);

            BuildTopFindings(s, rows);
            var bestRows = AssetScans.BestScanRows(rows, scanStatus);
            BuildTopHosts(s, bestRows);
            BuildAssetSummary(s, bestRows);
            BuildPatchSummary(s, rows);
            BuildScanStatusSummary(s, scanStatus);
            return s;
        }

        // Nessus's five severities, in the legend's order. Anything outside this set is counted in no bar.
        private static ModeMetrics ComputeMode(List<DataRow> units)
        {
            var m = new ModeMetrics { Total = units.Count };
            // Keys are matched case-sensitively, so "critical" in lowercase lands in no bar but
            // still counts toward Total.
            var counts = NessusOrder.ToDictionary(k => k, _ => 0);

            foreach (var row in units)
            {
                string sev = row.Field<string>("Nessus Severity") ?? "";
                if (counts.ContainsKey(sev)) counts[sev]++;
            }

            m.Critical = counts["Critical"];
            m.High = counts["High"];
            m.Medium = counts["Medium"];
            m.Low = counts["Low"];
            m.Info = counts["Information"];

            // Only the exact words "true" or "Yes", ignoring case, count; blanks and other values
            // do not.
            m.Exploitable = units.Count(r => string.Equals(r.Field<string>("Exploit Available"), "true", StringComparison.OrdinalIgnoreCase));
            m.Kev = units.Count(r => string.Equals(r.Field<string>("CISA KEV"), "Yes", StringComparison.OrdinalIgnoreCase));
            m.Eol = units.Count(r => string.Equals(r.Field<string>("Unsupported by Vendor"), "Yes", StringComparison.OrdinalIgnoreCase));

            // Only rows with a non-blank Publication Date contribute, so undated rows do not pull
            // the average toward zero.
            var ages = units.Where(HasPubDate).Select(r => r.Field<int>("Days Since Publication")).ToList();
            // Math.Round uses banker's rounding by default: ages 10 and 11 average 10.5 and give
            // 10.
            m.AvgAgeDays = ages.Count > 0 ? (int)Math.Round(ages.Average()) : 0;

            // The Nessus chart has four segments; Information is counted in Info but not drawn.
            foreach (string lbl in NessusOrder.Where(l => l != "Information"))
                m.NessusSeverity.Add(new ChartSegment { Label = lbl, Value = counts[lbl] });

            BuildDodSeverity(m, units);
            BuildAging(m, units);
            BuildEpss(m, units);
            return m;
        }

        private static bool HasPubDate(DataRow r) => !string.IsNullOrWhiteSpace(r.Field<string>("Publication Date"));

        /// <summary>Nessus's severity order with "Critical" first; unknown values sort last.</summary>
        private static int SeverityRank(string sev) => sev switch
        {
            "Critical" => 0,
            "High" => 1,
            "Medium" => 2,
            "Low" => 3,
            "Information" => 4,
            _ => 5,
        };

        /// <summary>
        /// DoD ratings: Critical→Very High, High→CAT I, Medium→CAT II, Low→CAT III.
        /// If any value starts with "CAT" the CAT labels are used, otherwise
        /// Very High / High / Moderate / Low. Info and unrecognised values are counted in no bar.
        /// </summary>
        private static void BuildDodSeverity(ModeMetrics m, List<DataRow> units)
        {
            var tier = new int[4]; // Very High, High, Moderate, Low
            bool isCat = false;

            foreach (var row in units)
            {
                string raw = (row.Field<string>("DOD Severity") ?? "").Trim();
                // A single CAT-style value anywhere switches the labels for the whole chart.
                if (raw.StartsWith("CAT", StringComparison.OrdinalIgnoreCase)) isCat = true;

                int t = DodTier(raw);
                // Turns tier 4..1 into index 0..3: "CAT I" gives tier 3 and index 1, "critical"
                // gives 4 and index 0; tiers 0 and -1 are dropped.
                if (t >= 1) tier[4 - t]++;
            }

            string[] labels = isCat
                ? ["Very High", "CAT I", "CAT II", "CAT III"]
                : ["Very High", "High", "Moderate", "Low"];

            for (int i = 0; i < 4; i++)
                m.DodSeverity.Add(new ChartSegment { Label = labels[i], Value = tier[i] });

            m.DodTier1 = tier[0];
            m.DodTier2 = tier[1];
            m.DodTier3 = tier[2];
            m.DodTier4 = tier[3];
            m.DodTierLabels = labels;
        }

        /// <summary>4 Very High, 3 High, 2 Moderate, 1 Low. 0 Info/"" − not a DoD rating.
        /// −1 unrecognised.</summary>
        private static int DodTier(string v) => v.ToLowerInvariant() switch
        {
            "very high" or "critical" => 4,
            "high" or "cat i" => 3,
            "moderate" or "medium" or "cat ii" => 2,
            "low" or "cat iii" => 1,
            "info" or "information" or "" => 0,
            _ => -1,
        };

        /// <summary>Age buckets per severity. Rows without a publication date are skipped.</summary>
        private static void BuildAging(ModeMetrics m, List<DataRow> units)
        {
            // One eight-bucket array per Nessus severity, Information included, indexed by
            // BucketIndex.
            var grid = NessusOrder.ToDictionary(k => k, _ => new int[8]);
            foreach (var row in units.Where(HasPubDate))
            {
                // Rows whose severity is not one of the five names are skipped entirely, including
                // from the Total row.
                if (!grid.TryGetValue(row.Field<string>("Nessus Severity") ?? "", out var b)) continue;
                b[BucketIndex(row.Field<int>("Days Since Publication"))]++;
            }

            var total = new int[8];
            foreach (var sev in NessusOrder)
            {
                var b = grid[sev];
                for (int i = 0; i < 8; i++) total[i] += b[i];
                m.Aging.Add(MakeAgingRow(sev, b, false));
            }
            // The Total row is added last and sums each bucket across the five severity rows.
            m.Aging.Add(MakeAgingRow("Total", total, true));
        }

        /// <summary>EPSS buckets per severity. A missing or unparseable EPSS Score
        /// has its own bucket rather than vanishing.</summary>
        private static void BuildEpss(ModeMetrics m, List<DataRow> units)
        {
            // Information gets no EPSS row, unlike the aging grid.
            var grid = NessusOrder.Where(l => l != "Information").ToDictionary(k => k, _ => new int[5]);
            foreach (var row in units)
            {
                double? epss = EpssPercent(row.Field<string>("EPSS Score"));
                // A null score compares false here; this count is taken before the severity check,
                // so Information rows and unknown severities can still count as likely exploited.
                if (epss >= LikelyExploitedEpss) m.LikelyExploited++;
                if (!grid.TryGetValue(row.Field<string>("Nessus Severity") ?? "", out var b)) continue;
                // Buckets: no score 4, below 1 is 0, below 10 is 1, below 50 is 2, else 3; e.g.
                // "0.5%" gives 0, 5 gives 1, 30 gives 2, 75 gives 3.
                b[epss is null ? 4 : epss < 1 ? 0 : epss < LikelyExploitedEpss ? 1 : epss < 50 ? 2 : 3]++;
            }

            var total = new int[5];
            foreach (var (sev, b) in grid)
            {
                for (int i = 0; i < 5; i++) total[i] += b[i];
                m.Epss.Add(EpssRowOf(sev, b, false));
            }
            m.Epss.Add(EpssRowOf("Total", total, true));
        }

        /// <summary>
        /// Total includes the no-score bucket, so it equals every row placed in this severity.
        /// </summary>
        private static EpssRow EpssRowOf(string severity, int[] b, bool isTotal) => new()
        {
            Severity = severity, Under1 = b[0], Under10 = b[1], Under50 = b[2],
            Over50 = b[3], NoScore = b[4], Total = b.Sum(), IsTotalRow = isTotal,
        };

        // Trailing '%' and spaces are trimmed; empty or unparseable → null
        internal static double? EpssPercent(string? cell)
            => double.TryParse((cell ?? "").TrimEnd('%', ' '),
                NumberStyles.Float, CultureInfo.InvariantCulture, out var p) ? p : null;

        /// <summary>
        /// The eight array slots map in order to BucketIndex's buckets; Total is their sum.
        /// </summary>
        private static AgingRow MakeAgingRow(string sev, int[] b, bool isTotal) => new()
        {
            Severity = sev, Days7 = b[0], Days14 = b[1], Days21 = b[2], Days30 = b[3],
            Days60 = b[4], Days90 = b[5], Days180 = b[6], DaysOver = b[7],
            Total = b.Sum(), IsTotalRow = isTotal,
        };

        // upper bounds, inclusive: 7, 14, 21, 30, 60, 90, 180 (>180 rest)
        internal static int BucketIndex(int days) => days switch
        {
            <= 7 => 0, <= 14 => 1, <= 21 => 2, <= 30 => 3,
            <= 60 => 4, <= 90 => 5, <= 180 => 6, _ => 7,
        };

        /// <summary>
        /// Top ten non-informational plugins, descending by distinct affected hosts,
        /// then by severity.
        /// </summary>
        private static void BuildTopFindings(DashboardSummary s, List<DataRow> rows)
        {
            // Information rows are removed before grouping, so a plugin's severity and name come
            // from its first non-informational row; blank plugin IDs are dropped. Ties on hosts
            // and severity keep grouping order because LINQ ordering is stable.
            s.TopFindings.AddRange(
                rows.Where(r => (r.Field<string>("Nessus Severity") ?? "") != "Information")
                    .GroupBy(r => r.Field<string>("PluginIDNoURL") ?? "")
                    .Where(g => !string.IsNullOrEmpty(g.Key))
                    .Select(g => new
                    {
                        Id = g.Key,
                        Name = g.First().Field<string>("Plugin Name") ?? "",
                        Severity = g.First().Field<string>("Nessus Severity") ?? "",
                        Hosts = g.Select(AssetScans.AssetOf)
                                 .Distinct(StringComparer.OrdinalIgnoreCase).Count(),
                    })
                    .OrderByDescending(x => x.Hosts)
                    .ThenBy(x => SeverityRank(x.Severity))
                    .Take(10)
                    .Select((x, i) => new TopFinding
                    {
                        Rank = (i + 1).ToString(), PluginId = x.Id, Name = x.Name,
                        Severity = x.Severity, Hosts = x.Hosts,
                    }));
        }

        /// <summary>
        /// Top ten hosts, descending by Critical findings, then High, then Total.
        /// Host falls back to the IP when the hostname is blank; Detail is the OS,
        /// or the IP when the OS is blank.
        /// </summary>
        private static void BuildTopHosts(DashboardSummary s, List<DataRow> rows)
        {
            // Ranks are strings "1" to "10". Hostname, IP and OS are read from each host group's
            // first row only.
            s.TopHosts.AddRange(
                rows.GroupBy(AssetScans.AssetOf, StringComparer.OrdinalIgnoreCase)
                    .Select(g =>
                    {
                        var f = g.First();
                        return new
                        {
                            Key = (Host: f.Field<string>("Hostname") ?? "", Ip: f.Field<string>("Host IP") ?? "",
                                   Os: f.Field<string>("OS") ?? ""),
                            Critical = g.Count(r => (r.Field<string>("Nessus Severity") ?? "") == "Critical"),
                            High = g.Count(r => (r.Field<string>("Nessus Severity") ?? "") == "High"),
                            Total = g.Count(),
                        };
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
                        Critical = x.Critical, High = x.High, Total = x.Total,
                    }));
        }

        /// <summary>Asset roll-up: host count, hosts with Critical findings and the worst host.</summary>
        private static void BuildAssetSummary(DashboardSummary s, List<DataRow> rows)
        {
            // One entry per asset key; the name fields come from each group's first row.
            var hosts = rows.GroupBy(AssetScans.AssetOf, StringComparer.OrdinalIgnoreCase)
                .Select(g =>
                {
                    var f = g.First();
                    return new { Key = (Ip: f.Field<string>("Host IP") ?? "", Host: f.Field<string>("Hostname") ?? ""),
                        Critical = g.Count(r => (r.Field<string>("Nessus Severity") ?? "") == "Critical"),
                        High = g.Count(r => (r.Field<string>("Nessus Severity") ?? "") == "High") };
                })
                .ToList();

            s.AssetHostCount = hosts.Count;
            s.AssetHostsWithCritical = hosts.Count(h => h.Critical > 0);
            // FirstOrDefault returns null when there are no rows.
            var worst = hosts.OrderByDescending(h => h.Critical).ThenByDescending(h => h.High).FirstOrDefault();
            // AssetTopHost is set only when the worst host has at least one Critical or High
            // finding, e.g. "web01 (3C / 5H)"; otherwise it keeps its default.
            if (worst is not null && (worst.Critical > 0 || worst.High > 0))
            {
                string name = !string.IsNullOrWhiteSpace(worst.Key.Host) ? worst.Key.Host : worst.Key.Ip;
                s.AssetTopHost = $"{name} ({worst.Critical}C / {worst.High}H)";
            }
        }


        private static void BuildPatchSummary(DashboardSummary s, List<DataRow> rows)
        {
            // Blank plugin IDs are excluded. A plugin whose rows have no publication date gets
            // OldestDays 0 through DefaultIfEmpty.
            var plugins = rows.GroupBy(r => r.Field<string>("PluginIDNoURL") ?? "")
                .Where(g => !string.IsNullOrEmpty(g.Key))
                .Select(g => new
                {
                    Severity = g.First().Field<string>("Nessus Severity") ?? "",
                    OldestDays = g.Where(HasPubDate).Select(r => r.Field<int>("Days Since Publication")).DefaultIfEmpty(0).Max(),
                    AffectedHosts = g.Select(AssetScans.AssetOf).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
                }).ToList();

            s.PatchUniquePlugins = plugins.Count;
            s.PatchCriticalHighPlugins = plugins.Count(
                p => p.Severity is "Critical" or "High");
            // Guarded because Max on an empty sequence throws.
            s.PatchOldestDays = plugins.Count > 0 ? plugins.Max(p => p.OldestDays) : 0;
            // Sums distinct hosts per plugin: plugin A on 3 hosts and plugin B on 2 give 5, even
            // if the hosts overlap.
            s.PatchTotalFindings = plugins.Sum(p => p.AffectedHosts);
            // Informational and unrecognised severities add to PatchUniquePlugins but to none of
            // these four counts.
            s.PatchCritical = plugins.Count(p => p.Severity == "Critical");
            s.PatchHigh = plugins.Count(p => p.Severity == "High");
            s.PatchMedium = plugins.Count(p => p.Severity == "Medium");
            s.PatchLow = plugins.Count(p => p.Severity == "Low");
        }

        // ══ Scan Status totals — all rows of the scan status table ══

        private static void BuildScanStatusSummary(DashboardSummary s, DataTable scanStatus)
        {
            // Called from both paths of Build, so a null or empty scan-status table simply leaves
            // these figures at their defaults.
            if (scanStatus == null || scanStatus.Rows.Count == 0) return;
            var hosts = scanStatus.AsEnumerable().ToList();
            s.ScanHostCount = hosts.Count;
            // Both counts are the number of scan-status rows, one per row whatever its content.
            s.TotalHosts = hosts.Count;
            foreach (var h in hosts)
            {
                // Col returns null when the column is missing, so every row then counts as other
                // and non-credentialed.
                string status = (Col(h, "Scan Status") ?? "").TrimStart();
                // Any Good* prefix is good; any Bad* prefix is bad.
                if (status.StartsWith("Good", StringComparison.OrdinalIgnoreCase)) s.ScanGood++;
                else if (status.StartsWith("Bad", StringComparison.OrdinalIgnoreCase)) s.ScanBad++;
                else s.ScanOther++;
                // Anything but "true", ignoring case, including blanks, counts as
                // non-credentialed, so the two counts always add up to the row count.
                if (string.Equals(Col(h, "Credentialed Scan"), "true", StringComparison.OrdinalIgnoreCase))
                    s.ScanCredentialed++;
                else
                    s.ScanNonCredentialed++;
            }
            // Rounded to a whole percent: 2 credentialed out of 3 hosts gives 66.67, shown as 67.
            s.CredentialedPercent = s.ScanHostCount > 0
                ? (int)Math.Round(100.0 * s.ScanCredentialed / s.ScanHostCount) : 0;
        }

        /// <summary>
        /// Lets a scan-status table without a given column be read without throwing.
        /// </summary>
        private static string? Col(DataRow r, string name) =>
            r.Table.Columns.Contains(name) ? r[name]?.ToString() : null;

        /// <summary>
        /// Exact, case-sensitive severity names, used both as dictionary keys and as the row order
        /// of the aging grid.
        /// </summary>
        private static readonly string[] NessusOrder = ["Critical", "High", "Medium", "Low", "Information"];
    }
}
