/*
 * Turns a finding-history result into the counts, percentages and chart data for a remediation
 * view. RemediationAnalytics.Build walks each finding once. It gathers per-severity fix durations,
 * on-time and overdue counts, aging buckets and per-month new/fixed tallies in local dictionaries.
 * It then folds these into a RemediationSummary with one row per severity plus a Total row.
 * Severity labels come from a caller-supplied lookup and deadlines from PoamAgingRules, so
 * findings without one of the four known labels add nothing.
 */
namespace NorleRia.Helpers;

/// <summary>The detected remediation-tracking picture of the shown history
/// (chips + severity table).</summary>
public sealed class RemediationSummary
{
    /// <summary>
    /// Build returns this shared instance when the history holds no findings, so HasHistory is
    /// false and every list is empty.
    /// </summary>
    public static readonly RemediationSummary Empty = new();

    public bool HasHistory { get; set; }
    public int FixedTotal { get; set; }       // remediations with a fix date
    public int Open { get; set; }
    public int Overdue { get; set; }
    public int Recurred { get; set; }
    public int Intermittent { get; set; }
    public int FixedLast90 { get; set; }
    /// <summary>
    /// Null when no fix date fell on or after the date 90 days before today.
    /// </summary>
    public int? MedianFixDays90 { get; set; }
    public int? OnTimePercent { get; set; }   // fixed within the POA&M deadline
    public int? RegressionPercent { get; set; }
    public List<RemediationSeverityRow> BySeverity { get; } = new();
    public List<AgingRow> Backlog { get; } = new();              // Severity rows + Total
    public List<MonthFlow> Months { get; } = new();              // last 12 months, capped bars
}

public sealed class RemediationSeverityRow
{
    public string Severity { get; set; } = "";
    /// <summary>
    /// Null when PoamAgingRules gives no threshold for the severity; the row's OnTime then shows a
    /// dash.
    /// </summary>
    public int? DeadlineDays { get; set; }
    public int Fixed { get; set; }
    public string OnTime { get; set; } = "—";
    public string MedianDays { get; set; } = "—";
    public string P90Days { get; set; } = "—";
    public int Open { get; set; }
    public int Overdue { get; set; }
    public bool IsTotalRow { get; set; }
}

public sealed class AgingRow
{
    public string Severity { get; set; } = "";
    /// <summary>
    /// Counts per age bucket, in the order of the eight slots Build fills through
    /// DashboardAnalytics.BucketIndex.
    /// </summary>
    public int Days7, Days14, Days21, Days30, Days60, Days90, Days180, DaysOver;
    public int Total { get; set; }
    public bool IsTotalRow { get; set; }
}

/// <summary>New-vs-fixed counts for one calendar month, with the chart widths
/// (capped at 220px) already resolved for binding.</summary>
public sealed class MonthFlow
{
    public string Month { get; set; } = "";   // yyyy-MM
    public int New { get; set; }
    public int Fixed { get; set; }
    public double NewWidth { get; set; }
    public double FixedWidth { get; set; }
}

/// <summary>Pure analytics over <see cref="FindingHistoryResult"/> — everything
/// that depends only on the remediation-ticket history (no scan XML).</summary>
public static class RemediationAnalytics
{
    static readonly string[] Severities = { "Critical", "High", "Medium", "Low" };

    /// <summary>Build the history-only picture. <paramref name="severityOf"/>
    /// maps a finding's plugin id to a severity label; unmapped findings are skipped.</summary>
    public static RemediationSummary Build(
        FindingHistoryResult history,
        Func<string, string> severityOf,
        PoamAgingOptions deadlines,
        DateTime today)
    {
        if (history.Findings.Count == 0) return RemediationSummary.Empty;

        var s = new RemediationSummary { HasHistory = true };
        // The dictionary keys are exactly the four labels, compared case-sensitively, and they act
        // as the filter for which findings are counted.
        var fixDaysBySev = Severities.ToDictionary(k => k, _ => new List<int>());
        var onTimeBySev = Severities.ToDictionary(k => k, _ => 0);
        var openBySev = Severities.ToDictionary(k => k, _ => 0);
        var overdueBySev = Severities.ToDictionary(k => k, _ => 0);
        var backlogBySev = Severities.ToDictionary(k => k, _ => new int[8]);
        var fixDays90 = new List<int>();
        var cutoff90 = today.AddDays(-90);
        // Keys are yyyy-MM strings, which sort chronologically under ordinal comparison, so
        // TakeLast later yields the latest months.
        var months = new SortedDictionary<string, MonthFlow>(StringComparer.Ordinal);
        MonthFlow month(DateTimeOffset when)
        {
            var key = when.LocalDateTime.ToString("yyyy-MM", System.Globalization.CultureInfo.InvariantCulture);
            if (!months.TryGetValue(key, out var m)) months[key] = m = new MonthFlow { Month = key };
            return m;
        }
        int regressed = 0, flagged = 0;

        foreach (var f in history.Findings.Values)
        {
            // A null label becomes the empty string, which no dictionary holds, so the finding is
            // skipped.
            var sev = severityOf(f.PluginId) ?? "";
            if (!fixDaysBySev.ContainsKey(sev)) continue;
            int? deadline = PoamAgingRules.ThresholdDays(sev, deadlines);
            if (f.Recurred) s.Recurred++;
            if (f.Intermittent) s.Intermittent++;
            // Regressed counts findings that recurred, are intermittent or are closed; flagged
            // counts only the first two, and the pair feeds RegressionPercent.
            if (f.Recurred || f.Intermittent || !f.IsOpen) regressed++;
            if (f.Recurred || f.Intermittent) flagged++;
            // Each occurrence is counted on its own, so one finding can add several new entries,
            // fixes and durations.
            foreach (var o in f.Occurrences)
            {
                // New per month = occurrence start month; a fix is credited to its fix month.
                month(o.Start).New++;
                if (o.Remediated is { } fix)
                {
                    month(fix).Fixed++;
                    // Whole local calendar days from start to fix, clamped to zero if the fix date
                    // precedes the start.
                    int days = Math.Max(0, (fix.LocalDateTime.Date - o.Start.LocalDateTime.Date).Days);
                    fixDaysBySev[sev].Add(days);
                    // The deadline day itself is on time: with a 30-day deadline, a fix after
                    // exactly 30 days counts.
                    if (deadline is { } dl && days <= dl) onTimeBySev[sev]++;
                    if (fix.LocalDateTime.Date >= cutoff90) fixDays90.Add(days);
                }
            }
            if (f.IsOpen)
            {
                int age = Math.Max(0, (today - f.FirstIdentified.LocalDateTime.Date).Days);
                openBySev[sev]++;
                // Overdue starts on the deadline day: with a 30-day deadline, an open finding aged
                // 30 days is overdue.
                if (deadline is { } dl2 && age >= dl2) overdueBySev[sev]++;
                backlogBySev[sev][DashboardAnalytics.BucketIndex(age)]++;
            }
        }

        // Per-severity remediation performance (fixed window = all-time).
        foreach (var sev in Severities)
        {
            var list = fixDaysBySev[sev];
            int? deadline = PoamAgingRules.ThresholdDays(sev, deadlines);
            s.BySeverity.Add(new RemediationSeverityRow
            {
                Severity = sev,
                DeadlineDays = deadline,
                Fixed = list.Count,
                OnTime = list.Count <= 0 || deadline is null ? "—"
                    : Percent(onTimeBySev[sev], list.Count) + "%",
                MedianDays = list.Count <= 0 ? "—" : Percentile(list, 0.5).ToString(),
                P90Days = list.Count <= 0 ? "—" : Percentile(list, 0.9).ToString(),
                Open = openBySev[sev],
                Overdue = overdueBySev[sev]
            });
        }
        var all = fixDaysBySev.Values.SelectMany(d => d).ToList();
        int totalOnTime = onTimeBySev.Values.Sum();
        s.FixedTotal = all.Count;
        s.OnTimePercent = all.Count <= 0 ? null : Percent(totalOnTime, all.Count);
        s.Open = openBySev.Values.Sum();
        s.Overdue = overdueBySev.Values.Sum();
        s.FixedLast90 = fixDays90.Count;
        s.MedianFixDays90 = fixDays90.Count <= 0 ? null : Percentile(fixDays90, 0.5);
        // Example: 8 closed findings with no flags and 2 that recurred give regressed 10 and
        // flagged 2, so 20.
        s.RegressionPercent = regressed <= 0 ? null : Percent(flagged, regressed);
        s.BySeverity.Add(new RemediationSeverityRow
        {
            Severity = "Total",
            Fixed = all.Count,
            OnTime = s.OnTimePercent is int tp ? tp + "%" : "—",
            MedianDays = all.Count <= 0 ? "—" : Percentile(all, 0.5).ToString(),
            P90Days = all.Count <= 0 ? "—" : Percentile(all, 0.9).ToString(),
            Open = s.Open,
            Overdue = s.Overdue,
            IsTotalRow = true
        });

        // Backlog aging table — history open findings, same 7/14/21/30/60/90/180/Over shape.
        var total = new int[8];
        foreach (var sev in Severities)
        {
            var b = backlogBySev[sev];
            for (int i = 0; i < 8; i++) total[i] += b[i];
            s.Backlog.Add(AgingRowOf(sev, b, false));
        }
        s.Backlog.Add(AgingRowOf("Total", total, true));

        // Last 12 months of new vs fixed, capped bars.
        var monthList = months.Values.TakeLast(12).ToList();
        // The floor of 1 keeps the width division from dividing by zero.
        int max = Math.Max(1, monthList.Select(m => Math.Max(m.New, m.Fixed)).DefaultIfEmpty(1).Max());
        foreach (var m in monthList)
        {
            // Widths scale against the busiest month: with max 40, New 10 gives 220 × 10 / 40 =
            // 55.
            m.NewWidth = BarMax * m.New / max;
            m.FixedWidth = BarMax * m.Fixed / max;
            s.Months.Add(m);
        }
        return s;
    }

    private const double BarMax = 220;

    /// <summary>
    /// The caller must pass a non-zero whole; Math.Round uses its default midpoint rounding here.
    /// </summary>
    private static int Percent(int part, int whole) => (int)Math.Round(100.0 * part / whole);

    /// <summary>Nearest-rank percentile.</summary>
    internal static int Percentile(List<int> values, double p)
    {
        var sorted = values.Order().ToList();
        // Example: for 5 values, p 0.5 gives ceil(2.5) − 1 = 2, the third smallest, and p 0.9
        // gives ceil(4.5) − 1 = 4, the largest.
        int index = (int)Math.Ceiling(p * sorted.Count) - 1;
        return sorted[Math.Clamp(index, 0, sorted.Count - 1)];
    }

    /// <summary>
    /// Copies the eight bucket counts into their named fields, and Total is their sum.
    /// </summary>
    private static AgingRow AgingRowOf(string severity, int[] b, bool isTotal) => new()
    {
        Severity = severity,
        Days7 = b[0], Days14 = b[1], Days21 = b[2], Days30 = b[3],
        Days60 = b[4], Days90 = b[5], Days180 = b[6], DaysOver = b[7],
        Total = b.Sum(),
        IsTotalRow = isTotal
    };
}
