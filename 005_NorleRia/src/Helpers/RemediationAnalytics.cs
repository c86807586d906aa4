using System;
using System.Collections.Generic;
using System.Linq;

namespace NorleRia.Helpers
{
    /// <summary>
    /// Compliance analytics across the findings history store for the staff dashboard.
    /// Pure aggregation: it consumes the older-scans analysis (<see cref="FindingHistoryResult"/>)
    /// plus a criticality lookup (<c>severityOf</c>), so the same
    /// <c>Critical/High/Medium/Low</c> classification is reused. Nothing here is network- or
    /// UI-bound: it is a testable function of the loaded history, with the deadlines and the
    /// clock passed in.
    /// </summary>
    /// <remarks>
    /// <para>Remediation is timed by the time a finding was <i>actually observed open</i> — its
    /// own in-history occurrences (first seen to the scan where it stopped appearing). Open
    /// findings are aged from when they were first identified.</para>
    /// <para>On-time is scored over resolved findings only; open findings feed the backlog/aging
    /// picture instead. A 0-day fix scores as on time.</para>
    /// </remarks>
    public static class RemediationAnalytics
    {
        static readonly string[] Severities = { "Critical", "High", "Medium", "Low" };

        /// <summary>Builds the dashboard analytics from the findings store.</summary>
        /// <param name="history">The older-scans analysis.</param>
        /// <param name="severityOf">Criticality label of a recorded plugin id; it must return
        /// exactly <c>Critical</c>/<c>High</c>/<c>Medium</c>/<c>Low</c>. A blank or unmatched
        /// label is skipped outright — not counted in any severity row and not as a regression
        /// signal.</param>
        /// <param name="deadlines">Severity → remediation-deadline days.</param>
        /// <param name="today">The clock, injected so tests are deterministic.</param>
        public static RemediationSummary Build(
            FindingHistoryResult history,
            Func<string, string> severityOf,
            PoamAgingOptions deadlines,
            DateTime today)
        {
            // An empty store returns the shared Empty summary, which has HasHistory unset and no
            // rows.
            if (history.Findings.Count == 0) return RemediationSummary.Empty;

            var summary = new RemediationSummary { HasHistory = true };
            var last90 = today.AddDays(-90);

            var fixDaysOf = Severities.ToDictionary(s => s, _ => new List<int>(), StringComparer.Ordinal);
            var metDeadline = Severities.ToDictionary(s => s, _ => 0, StringComparer.Ordinal);
            var openBy = Severities.ToDictionary(s => s, _ => 0, StringComparer.Ordinal);
            var overdueBy = Severities.ToDictionary(s => s, _ => 0, StringComparer.Ordinal);
            var bucketsBy = Severities.ToDictionary(s => s, _ => new int[8], StringComparer.Ordinal);
            var fixed90 = new List<int>();

            // month → flow counts, sorted; built from the occurrence starts/remediations.
            var months = new SortedDictionary<string, MonthFlow>(StringComparer.Ordinal);
            MonthFlow Month(DateTimeOffset when)
            {
                // Months are keyed by local time, matching the local-day arithmetic above, so a
                // UTC event near midnight on month end lands in the local month.
                string key = when.LocalDateTime.ToString("yyyy-MM", System.Globalization.CultureInfo.InvariantCulture);
                if (!months.TryGetValue(key, out var m))
                {
                    m = new MonthFlow { Month = key };
                    months[key] = m;
                }
                return m;
            }

            int eligibleForRegression = 0, regressed = 0;
            foreach (var finding in history.Findings.Values)
            {
                string s = severityOf(finding.PluginId) ?? string.Empty;
                // Membership gate: an unmapped or misspelled severity (" Critical", "crit",
                // an "Info" stray) is skipped outright, so it can't leak into the regression
                // rates either.
                if (!fixDaysOf.ContainsKey(s)) continue;
                var deadline = PoamAgingRules.ThresholdDays(s, deadlines);

                if (finding.Recurred) summary.Recurred++;
                if (finding.Intermittent) summary.Intermittent++;
                // The regression denominator counts findings that recurred, flickered, or are no
                // longer open. A finding open since its first sighting with no repeat is left out.
                if (finding.Recurred || finding.Intermittent || !finding.IsOpen) eligibleForRegression++;
                // A finding that both recurred and flickered counts once here too.
                if (finding.Recurred || finding.Intermittent) regressed++;

                foreach (var occ in finding.Occurrences)
                {
                    Month(occ.Start).New++;
                    if (occ.Remediated is { } remediated)
                    {
                        Month(remediated).Fixed++;
                        // Observed days-to-fix in local calendar days.
                        // Math.Max guards a same-day or odd (clock-skew) inversion into 0.
                        int days = Math.Max(0, (remediated.LocalDateTime.Date - occ.Start.LocalDateTime.Date).Days);
                        fixDaysOf[s].Add(days);
                        // A severity with no deadline never counts as on time. Its row shows "—",
                        // yet its fixes still enter the overall on-time denominator.
                        if (deadline is { } d && days <= d) metDeadline[s]++;
                        // The 90-day window is tested on the local fix date against today - 90.
                        // The bound is inclusive, and it assumes today carries no time-of-day.
                        if (remediated.LocalDateTime.Date >= last90) fixed90.Add(days);
                    }
                }

                if (finding.IsOpen)
                {
                    // The age uses the local date of first identification against today. Negative
                    // ages, as with a future first-seen date, clamp to 0.
                    int age = Math.Max(0, (today - finding.FirstIdentified.LocalDateTime.Date).Days);
                    openBy[s]++;
                    // An open finding is overdue once its age reaches the deadline. A resolved
                    // finding is on time when its days are at or under it, so day N counts as
                    // overdue when open but on time when fixed.
                    if (deadline is { } d2 && age >= d2) overdueBy[s]++;
                    bucketsBy[s][DashboardAnalytics.BucketIndex(age)]++;
                }
            }

            foreach (string s in Severities)
            {
                var fixDays = fixDaysOf[s];
                int? deadline = PoamAgingRules.ThresholdDays(s, deadlines);
                var row = new RemediationSeverityRow
                {
                    Severity = s,
                    DeadlineDays = deadline,
                    Fixed = fixDays.Count,
                    OnTime = fixDays.Count > 0 && deadline != null ? $"{Percent(metDeadline[s], fixDays.Count)}%" : "—",
                    MedianDays = fixDays.Count > 0 ? $"{Percentile(fixDays, 0.5)}" : "—",
                    P90Days = fixDays.Count > 0 ? $"{Percentile(fixDays, 0.9)}" : "—",
                    Open = openBy[s],
                    Overdue = overdueBy[s],
                };
                summary.BySeverity.Add(row);
            }

            // The Total percentiles come from the pooled samples of all severities, not from the
            // per-row figures.
            var allFixDays = fixDaysOf.Values.SelectMany(d => d).ToList();
            int metDeadlineTotal = metDeadline.Values.Sum();
            summary.FixedTotal = allFixDays.Count;
            summary.OnTimePercent = allFixDays.Count > 0 ? Percent(metDeadlineTotal, allFixDays.Count) : null;
            summary.Open = openBy.Values.Sum();
            summary.Overdue = overdueBy.Values.Sum();
            summary.FixedLast90 = fixed90.Count;
            summary.MedianFixDays90 = fixed90.Count > 0 ? Percentile(fixed90, 0.5) : null;
            summary.RegressionPercent = eligibleForRegression > 0
                ? Percent(regressed, eligibleForRegression)
                : null;
            summary.BySeverity.Add(new RemediationSeverityRow
            {
                Severity = "Total",
                IsTotalRow = true,
                Fixed = allFixDays.Count,
                OnTime = summary.OnTimePercent is { } p ? $"{p}%" : "—",
                MedianDays = allFixDays.Count > 0 ? $"{Percentile(allFixDays, 0.5)}" : "—",
                P90Days = allFixDays.Count > 0 ? $"{Percentile(allFixDays, 0.9)}" : "—",
                Open = summary.Open,
                Overdue = summary.Overdue,
            });

            // The eight buckets follow the AgingRow columns in order, from 7 days through to over
            // 180. Total is the column-wise sum.
            var total = new int[8];
            foreach (string s in Severities)
            {
                var b = bucketsBy[s];
                for (int k = 0; k < 8; k++) total[k] += b[k];
                summary.Backlog.Add(AgingRowOf(s, b, isTotal: false));
            }
            summary.Backlog.Add(AgingRowOf("Total", total, isTotal: true));

            // Only the 12 latest months with any activity are kept. The sorted "yyyy-MM" keys
            // order months in time, and months without events are absent, not shown as zero.
            var recentMonths = months.Values.TakeLast(12).ToList();
            // The larger of New and Fixed across the shown months sets the 220-unit bar scale. The
            // floor of 1 avoids dividing by zero when every count is 0. Example: a peak of 40 and
            // New = 10 gives a width of 55.
            int peak = Math.Max(1, recentMonths.Select(m => Math.Max(m.New, m.Fixed)).DefaultIfEmpty(1).Max());
            foreach (var m in recentMonths)
            {
                m.NewWidth = 220.0 * m.New / peak;
                m.FixedWidth = 220.0 * m.Fixed / peak;
                summary.Months.Add(m);
            }
            return summary;
        }

        // Integer percent using Math.Round's default (to-even) midpoint rounding.
        static int Percent(int part, int whole) => (int)Math.Round(100.0 * part / whole);

        // Nearest-rank percentile: the smallest value with at least p of the sample at or below it.
        internal static int Percentile(List<int> values, double p)
        {
            var sorted = values.Order().ToList();
            // Nearest-rank example: for 10 sorted values and p = 0.9, rank = ceil(9.0) = 9, so the
            // 9th value is returned. For p = 0.5 over 4 values, rank is 2, so the lower middle
            // value is returned and nothing is averaged.
            int rank = (int)Math.Ceiling(p * sorted.Count);
            // The clamp keeps p = 0 at index 0. An empty list still throws here, so callers only
            // pass non-empty samples.
            return sorted[Math.Clamp(rank - 1, 0, sorted.Count - 1)];
        }

        static AgingRow AgingRowOf(string severity, int[] b, bool isTotal) => new()
        {
            Severity = severity,
            Days7 = b[0],
            Days14 = b[1],
            Days21 = b[2],
            Days30 = b[3],
            Days60 = b[4],
            Days90 = b[5],
            Days180 = b[6],
            DaysOver = b[7],
            Total = b.Sum(),
            IsTotalRow = isTotal,
        };
    }
}
