/*
 * Fills the dashboard's remediation panel from the finding history. It takes the current history
 * result, builds a plugin-id-to-severity lookup, and computes a remediation summary on a
 * background task, using the POA&M aging deadlines and today's date. A generation counter discards
 * results from a load that a newer load has overtaken. Without history, the tiles show a dash and
 * a hint that depends on whether a Baseline is open; otherwise they show formatted counts,
 * percentages and medians.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorleRia.Helpers;
using NorleRia.Views;

namespace NorleRia.ViewModels
{
    public partial class DashboardViewModel : BaseViewModel
    {
        private async Task LoadRemediationAsync()
        {
            // Incremented before the await so that the check after it can tell whether another
            // call started meanwhile.
            int generation = ++_remediationGeneration;
            FindingHistoryResult result = _history.Result;
            // When History is null the dictionary is empty, so the lookup passed to Build returns
            // null for every id.
            Dictionary<string, string> severities = _history.History?.Plugins
                .ToDictionary(kv => kv.Key, kv => kv.Value.Severity)
                ?? new Dictionary<string, string>();
            PoamAgingOptions deadlines = _coordinator.Settings.PoamAging;
            // Build runs off the calling thread; it works only on the values captured above.
            RemediationSummary summary = await Task.Run(() =>
                RemediationAnalytics.Build(result, id => severities.TryGetValue(id, out string severity) ? severity : null,
                    deadlines, DateTime.Today));
            // If calls with generations 3 and 4 overlap and 3 finishes last, 3 returns here,
            // leaving 4's results in place.
            if (generation != _remediationGeneration)
                return;

            HasRemediationHistory = summary.HasHistory;
            RemediationSeverityRows = summary.BySeverity;
            BacklogRows = summary.Backlog;
            MonthRows = summary.Months;

            if (!summary.HasHistory)
            {
                string unavailable = "—";
                string none = !_history.HasBaseline ? "open a Baseline" : "no history yet";
                OverdueValue = unavailable;
                OverdueSub = none;
                MedianFixValue = unavailable;
                MedianFixSub = none;
                OnTimeValue = unavailable;
                OnTimeSub = "";
                RegressionValue = unavailable;
                RegressionSub = "";
                RemediationTitle = !_history.HasBaseline ? "No Baseline open" : "No finding history yet";
                RemediationDetail = !_history.HasBaseline
                    ? "Remediation numbers come from the finding history kept in the system's Baseline. Open it on Files → Baseline; the scans loaded now are recorded straight away."
                    : "Scans loaded while this Baseline is open are recorded in it. Load your scans (oldest first is fine, any order works) to build the history.";
                return;
            }

            OverdueValue = summary.Overdue.ToString("N0");
            OverdueSub = $"of {summary.Open:N0} open";
            MedianFixValue = summary.MedianFixDays90?.ToString() ?? "—";
            // A count of zero or below shows text instead of "days".
            MedianFixSub = summary.FixedLast90 <= 0 ? "none fixed in 90 days"
                : $"days · {summary.FixedLast90:N0} fixed, 90 d";
            // A null percentage shows a dash instead of "%".
            OnTimeValue = summary.OnTimePercent is { } onTime ? $"{onTime}%" : "—";
            OnTimeSub = $"of {summary.FixedTotal:N0} fixed";
            RegressionValue = summary.RegressionPercent is { } back ? $"{back}%" : "—";
            RegressionSub = $"{summary.Recurred:N0} recurred · {summary.Intermittent:N0} intermittent";
            RemediationTitle = $"Finding history from {(_history.History?.Scans.Count ?? 0):N0} recorded scans ({_history.BaselineName})";
            RemediationDetail = "Deadlines are the POA&M aging thresholds (Options → POA&M Rules), by the scan's own severity. Time to fix runs from when a finding was identified to the Good scan that showed it fixed. The first month recorded counts everything already open as new.";
        }
    }
}
