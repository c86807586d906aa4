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
        partial void OnCountByUniquePluginChanged(bool value)
        {
            // The choice is saved to settings before the count mode is reapplied.
            _settings.DashboardCountByUniquePlugin = value;
            ApplyCountMode();
        }

        /// <summary>
        /// Builds the dashboard tables and totals from the in-memory scan data,
        /// running the heavy work off the UI thread.
        /// </summary>
        private async Task BuildTablesAsync()
        {
            // These references are read on the UI thread before the background work starts. The
            // tables are shared with the coordinator, not copied.
            MauiConductor coordinator = _coordinator;
            DataTable vulns = coordinator.Nessus._dtVulns;
            DataTable scanStatus = coordinator.Nessus._dtScanStatus;
            BusinessRuleOptions businessRules = coordinator.BusinessRuleOptions;
            DataTable iavTable = coordinator.Reports._dtIAVs;

            // The four builds run one after another inside a single background task. Only the
            // results are handed back to the UI thread.
            var (asset, patch, summary, scanInfo) = await Task.Run(() => (
                CreateAssetTotals(vulns, scanStatus),
                CreatePatchSummary(vulns),
                DashboardAnalytics.Build(vulns, scanStatus),
                ScanInfoAnalytics.Build(vulns, businessRules)));

            int scans = summary.ByOccurrence.Scans;
            // Integer percentage, truncated. For example, 7 hosts with a critical over 30 scans
            // gives 700 / 30 = 23. Zero scans gives 0 rather than dividing by zero.
            int iavms = scans <= 0 ? 0 : summary.HostsWithCritical * 100 / scans;
            // Counts distinct non-blank External Reference values, ignoring case both in the
            // prefix match and in de-duplication. A null prefix counts every reference. A missing
            // table or column gives 0.
            int CountFromPrefix(string prefix)
            {
                if (iavTable == null || !iavTable.Columns.Contains("External Reference")) return 0;
                return iavTable.AsEnumerable()
                    .Select(r => r["External Reference"]?.ToString())
                    .Where(x => !string.IsNullOrWhiteSpace(x)
                        && (prefix == null || x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Count();
            }
            int iavmAdvisories = CountFromPrefix(null);
            int iava = CountFromPrefix("IAVA");
            int iavb = CountFromPrefix("IAVB");
            int iavt = CountFromPrefix("IAVT");

            AssetTotalsView = new DataView(asset) { Sort = "[Total] DESC" };
            PatchSummaryView = new DataView(patch) { Sort = "[Severity] DESC, [Affected Hosts] DESC" };
            PatchFilter = null;

            ScanStatusView = new DataView(_coordinator.Nessus._dtScanStatus);
            ScanStatusFilter = null;

            ScanInfoView = new DataView(scanInfo.Table) { Sort = "[Scan Date] DESC" };
            ScanDateRange = scanInfo.Range;

            // Only the exact, case-sensitive string "Issues" counts. DBNull or any other value
            // counts as not violating.
            int violatingScans = scanInfo.Table.AsEnumerable()
                .Count(row => row["Compliance"] as string == "Issues");
            int totalRows = scanInfo.Table.Rows.Count;
            ViolatingScansCount = violatingScans;
            HasViolations = violatingScans > 0;
            // Empty when nothing violates. Otherwise it reads, for example, "2 of 5 scans" or "1
            // of 1 scan".
            ViolationsSummary = violatingScans <= 0
                ? ""
                : $"{violatingScans} of {totalRows} scan{(totalRows == 1 ? "" : "s")} violate scan policy — see the Scan Information tab.";
            RecomputeListHealth();

            ScanFindingsTotal = summary.ByOccurrence.Total;
            IavmSummaryView = new DataView(_coordinator.Reports._dtIAVs);
            IavmFilter = null;

            TotalScans = scans;
            TotalHosts = summary.TotalHosts;
            CredentialedPercent = summary.CredentialedPercent;
            TotalIAVMs = iavms;

            TopFindings = summary.TopFindings;
            TopHosts = summary.TopHosts;
            _summary = summary;
            ApplyCountMode();

            AssetHostCount = summary.AssetHostCount;
            AssetHostsWithCritical = summary.AssetHostsWithCritical;
            AssetTopHost = summary.AssetTopHost;

            AssetVeryHigh = summary.ByOccurrence.Critical;
            AssetHigh = summary.ByOccurrence.High;
            AssetMedium = summary.ByOccurrence.Medium;
            AssetLow = summary.ByOccurrence.Low;
            // Summed from the four severities shown here, not taken from ByOccurrence.Total.
            AssetTotal = AssetVeryHigh + AssetHigh + AssetMedium + AssetLow;

            AssetVeryHighUnique = summary.ByPlugin.Critical;
            AssetHighUnique = summary.ByPlugin.High;
            AssetMediumUnique = summary.ByPlugin.Medium;
            AssetLowUnique = summary.ByPlugin.Low;
            AssetTotalUnique = AssetVeryHighUnique + AssetHighUnique + AssetMediumUnique + AssetLowUnique;

            // Patch summary numbers
            PatchUniquePlugins = summary.PatchUniquePlugins;
            PatchOldestDays = summary.PatchOldestDays;
            PatchTotalFindings = summary.PatchTotalFindings;
            PatchVeryHigh = summary.PatchCritical;
            PatchHigh = summary.PatchHigh;
            PatchMedium = summary.PatchMedium;
            PatchLow = summary.PatchLow;

            // IAVM aggregate numbers
            IavmAdvisories = iavmAdvisories;
            IavaCount = iava;
            IavbCount = iavb;
            IavtCount = iavt;

            ScanGood = summary.ScanGood;
            ScanBad = summary.ScanBad;
            ScanOther = summary.ScanOther;
            ScanCredentialed = summary.ScanCredentialed;
            ScanNonCredentialed = summary.ScanNonCredentialed;
        }

        private async Task LoadRemediationAsync()
        {
            // Each call takes a new generation number, so a slower earlier run that finishes after
            // a newer one is dropped at the check below instead of overwriting newer numbers.
            int generation = ++_remediationGeneration;
            FindingHistoryResult result = _history.Result;
            // The severity map is built here, before Task.Run, so the lookup passed in never
            // touches _history off the UI thread. With no history it is empty, and every lookup
            // yields null.
            Dictionary<string, string> severities = _history.History?.Plugins
                .ToDictionary(kv => kv.Key, kv => kv.Value.Severity)
                ?? new Dictionary<string, string>();
            PoamAgingOptions deadlines = _coordinator.Settings.PoamAging;
            RemediationSummary summary = await Task.Run(() =>
                RemediationAnalytics.Build(result, id => severities.TryGetValue(id, out string severity) ? severity : null,
                    deadlines, DateTime.Today));
            // A newer call has started since this one, so its result is discarded.
            if (generation != _remediationGeneration)
                return;

            HasRemediationHistory = summary.HasHistory;
            RemediationSeverityRows = summary.BySeverity;
            BacklogRows = summary.Backlog;
            MonthRows = summary.Months;

            // Without history every headline shows a dash. The subtitle says whether a Baseline
            // must be opened or just has no recorded scans yet.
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
            // Shows a dash when there is no median to report.
            MedianFixValue = summary.MedianFixDays90?.ToString() ?? "—";
            MedianFixSub = summary.FixedLast90 <= 0 ? "none fixed in 90 days"
                : $"days · {summary.FixedLast90:N0} fixed, 90 d";
            OnTimeValue = summary.OnTimePercent is { } onTime ? $"{onTime}%" : "—";
            OnTimeSub = $"of {summary.FixedTotal:N0} fixed";
            RegressionValue = summary.RegressionPercent is { } back ? $"{back}%" : "—";
            RegressionSub = $"{summary.Recurred:N0} recurred · {summary.Intermittent:N0} intermittent";
            RemediationTitle = $"Finding history from {(_history.History?.Scans.Count ?? 0):N0} recorded scans ({_history.BaselineName})";
            RemediationDetail = "Deadlines are the POA&M aging thresholds (Options → POA&M Rules), by the scan's own severity. Time to fix runs from when a finding was identified to the Good scan that showed it fixed. The first month recorded counts everything already open as new.";
        }
    }
}
