using System;
using System.Data;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.FileLoading;
using NorleRia.FileLoading.Loaders;
using NorleRia.Helpers;
using NorleRia.Messages;
using NorleRia.Services;

namespace NorleRia.DataStores
{
    /// <summary>
    /// Coordinator for inter-table dependencies.
    /// </summary>
    public class DataTableCoordinator
    {
        private readonly IUiDispatcher _ui;

        public NessusDataStore Nessus { get; }
        public ReportDataStore Reports { get; }

        public UserSettings Settings { get; }

        public DataTableCoordinator(NessusDataStore nessus, ReportDataStore reports, IUiDispatcher ui, UserSettings settings)
        {
            Nessus   = nessus;
            Reports  = reports;
            Settings = settings;
            _ui      = ui;

            // Settings changes rewrite the derived _dtVulns / _dtFilesNessus
            // columns in place for the whole dataset. The recompute runs on
            // the UI dispatcher.
            WeakReferenceMessenger.Default.Register<SeverityOptionsChangedMessage>(this, (_, _) =>
                _ui.BeginInvoke(RecomputeDodSeverity));

            // Each handler is posted to the UI dispatcher, so the table writes happen on the UI
            // thread and not on the sender's.
            WeakReferenceMessenger.Default.Register<EpssChangedMessage>(this, (_, _) =>
                _ui.BeginInvoke(RecomputeEpss));

            WeakReferenceMessenger.Default.Register<CciChangedMessage>(this, (_, _) =>
                _ui.BeginInvoke(RecomputeCci));

            WeakReferenceMessenger.Default.Register<BusinessRulesChangedMessage>(this, (_, _) =>
                _ui.BeginInvoke(() => { RecomputeCompliance(); RecomputePoamRequired(notify: true); }));
        }

        private static void Notify(string tableName) =>
            WeakReferenceMessenger.Default.Send(new TableUpdatedMessage(tableName));

        /// <summary>
        /// Recompute Calculated Severity on every _dtVulns row from the CURRENT
        /// settings. Pure function of settings + the row's three score fields.
        /// </summary>
        public void RecomputeDodSeverity()
        {
            var vulns = Nessus._dtVulns;
            if (vulns.Rows.Count == 0)
                return;

            var options = Settings.Severity;
            vulns.BeginLoadData();
            try
            {
                foreach (DataRow row in vulns.Rows)
                {
                    row["Calculated Severity"] = PluginData.RecomputeDodSeverity(
                        row["Nessus Severity"] as string,
                        row["CVSS3 Base Score"] as string,
                        row["STIG Severity"] as string,
                        options);
                }

                // The aging rule reads Calculated Severity, so it follows.
                FillPoamRequired(vulns, Settings.PoamAging);
            }
            finally
            {
                vulns.EndLoadData();
            }

            Notify(nameof(NessusDataStore._dtVulns));
        }

        /// <summary>
        /// Re-resolve EPSS on every _dtVulns row from the CURRENT data set.
        /// Same shape as RecomputeDodSeverity.
        /// </summary>
        public void RecomputeEpss()
        {
            var vulns = Nessus._dtVulns;
            if (vulns.Rows.Count == 0)
                return;

            vulns.BeginLoadData();
            try
            {
                foreach (DataRow row in vulns.Rows)
                {
                    // Missing or non-string CVE cells reach SplitCves as null.
                    var (score, percentile, date) = EpssData.Cells(EpssData.SplitCves(row["CVE"] as string));
                    row["EPSS Score"] = score;
                    row["EPSS Percentile"] = percentile;
                    row["EPSS Date"] = date;
                }
            }
            finally
            {
                vulns.EndLoadData();
            }

            Notify(nameof(NessusDataStore._dtVulns));
        }

        /// <summary>Re-resolve CCI on every _dtVulns row - the RecomputeDodSeverity shape.</summary>
        public void RecomputeCci()
        {
            var vulns = Nessus._dtVulns;
            if (vulns.Rows.Count == 0)
                return;

            vulns.BeginLoadData();
            try
            {
                foreach (DataRow row in vulns.Rows)
                {
                    var (cci, _, details) = CciData.CellsOrDefault(CciData.SplitCwes(row["CWE"] as string), row["Patch Publication Date"] as string);
                    row["CCI"] = cci;
                    row["CCI Details"] = details;
                }
            }
            finally
            {
                vulns.EndLoadData();
            }

            Notify(nameof(NessusDataStore._dtVulns));
        }

        /// <summary>
        /// Recompute "POA&amp;M Required" on every _dtVulns row from
        /// the CURRENT dataset + options, optionally announcing _dtVulns.
        /// </summary>
        public void RecomputePoamRequired(bool notify = true)
        {
            var vulns = Nessus._dtVulns;
            if (vulns.Rows.Count == 0)
                return;

            vulns.BeginLoadData();
            try
            {
                // Runs inside the caller's load bracket so the whole pass is written while
                // notifications are suspended.
                FillPoamRequired(vulns, Settings.PoamAging);
            }
            finally
            {
                vulns.EndLoadData();
            }

            if (notify)
                Notify(nameof(NessusDataStore._dtVulns));
        }

        private void FillPoamRequired(DataTable vulns, PoamAgingOptions options)
        {
            // Read once, so every row is aged against the same day even if the pass crosses
            // midnight.
            var today = DateTime.Today;
            foreach (DataRow row in vulns.Rows)
            {
                row["POA&M Required"] = PoamAgingRules.Evaluate(
                    row["Calculated Severity"] as string, AgeOf(row, options, today), options);
            }
            // The POA&M status cells fold in the verdicts just written.
            FillTracking?.Invoke(vulns);
        }

        /// <summary>
        /// Writes the findings' POA&amp;M and remediation columns from the loaded POA&amp;M and the open
        /// plans, true when a cell changed; the program's start sets it.
        /// </summary>
        public Func<DataTable, bool>? FillTracking { get; set; }

        /// <summary>
        /// Rewrite the POA&amp;M and remediation columns on every _dtVulns row, announcing _dtVulns
        /// only when a cell changed: the POA&amp;M refresh that follows the announce then ends here.
        /// </summary>
        public void RecomputeTracking()
        {
            var vulns = Nessus._dtVulns;
            bool changed;
            vulns.BeginLoadData();
            try
            {
                changed = FillTracking?.Invoke(vulns) == true;
            }
            finally
            {
                vulns.EndLoadData();
            }

            if (changed)
                Notify(nameof(NessusDataStore._dtVulns));
        }

        private static object AgeOf(DataRow row, PoamAgingOptions options, DateTime today)
        {
            // An unparsable or absent First Identified date falls back to publication age rather
            // than failing the row.
            if (options.FromFirstIdentified
                && DateTime.TryParseExact(row["First Identified"] as string, "yyyy-MM-dd",
                       System.Globalization.CultureInfo.InvariantCulture,
                       System.Globalization.DateTimeStyles.None, out var first))
            {
                // Clamped so a future date gives age 0; e.g. first identified tomorrow gives -1
                // days, reported as 0.
                return Math.Max(0, (today - first).Days);
            }

            // Passed through as the raw cell, which may be DBNull; the rules decide how to treat
            // it.
            return row["Days Since Publication"];
        }

        /// <summary>
        /// Recompute per-report Compliance/Issues on _dtFilesNessus from the
        /// CURRENT business rules + live clock, in place, and announce
        /// "_dtFilesNessus". Pure - no parse-time cache involved.
        /// </summary>
        public void RecomputeCompliance()
        {
            var filesNessus = Nessus._dtFilesNessus;
            if (filesNessus.Rows.Count == 0)
                return;

            var rules = Settings.BusinessRules;
            // One clock reading for every report keeps the time-based checks consistent across
            // rows.
            var now = DateTime.Now;
            // Both maps are built once from _dtVulns and looked up per report by Filename/Path.
            var hostFlags = ScanComplianceRules.ComputeHostFlags(Nessus._dtVulns);
            var missingAttrs = ScanComplianceRules.ComputeMissingPluginAttributes(Nessus._dtVulns);

            filesNessus.BeginLoadData();
            try
            {
                foreach (DataRow row in filesNessus.Rows)
                {
                    var pathKey = (row["Filename/Path"] as string) ?? "";
                    // A missing key leaves flags at its default, so both host flags read as false.
                    hostFlags.TryGetValue(pathKey, out var flags);
                    missingAttrs.TryGetValue(pathKey, out var missingPlugins);
                    var (compliance, issues) = ScanComplianceRules.Evaluate(rules,
                        row["Port Range"] as string,
                        row["Scan Date"] as DateTime? is { } sd && sd > DateTime.MinValue ? sd : null,
                        row["Plugin Date"] as DateTime? is { } pd && pd > DateTime.MinValue ? pd : null,
                        now,
                        flags.Item1,
                        flags.Item2,
                        missingPlugins);
                    row["Compliance"] = compliance;
                    row["Issues"] = issues;
                }
            }
            finally
            {
                filesNessus.EndLoadData();
            }

            Notify(nameof(NessusDataStore._dtFilesNessus));
        }

        /// <summary>
        /// Recompute Asset ID on every _dtVulns row from the CURRENT host
        /// identity rows. Pure derivation.
        /// </summary>
        public void AssignAssetIds()
        {
            var vulns = Nessus._dtVulns;
            // Built before any row is touched, from the current host identity rows.
            var assets = HostIdentityRules.ResolveAssets(Nessus.Hosts, null);

            vulns.BeginLoadData();
            try
            {
                foreach (DataRow row in vulns.Rows)
                {
                    if (row.RowState == DataRowState.Deleted) continue;
                    var key = HostIdentityRules.InstanceKey(
                        row["Filename/Path"] as string, row["Host IP"] as string);
                    // Unmatched instances get a synthetic "scan:" ID so every row keeps an asset
                    // key.
                    var id = assets.TryGetValue(key, out var a) ? a : "scan:" + key;
                    // Ordinal comparison, so a change in case alone still rewrites the ID.
                    if (!string.Equals(row["Asset ID"] as string, id, StringComparison.Ordinal))
                        row["Asset ID"] = id;
                }
            }
            finally
            {
                // This method announces nothing; RaiseTableUpdatedAsync notifies after the
                // dependent tables are rebuilt.
                vulns.EndLoadData();
            }
        }

        /// <summary>
        /// Keep _dtScanStatus host names in step with _dtVulns after host
        /// values were rewritten post-parse.
        /// </summary>
        public void RefreshScanStatusNames() =>
            ScanStatusLoader.RefreshHostNames(this);

        /// <summary>
        /// Called after any table is mutated.
        /// When _dtVulns changes, Asset IDs are reassigned, _dtScanStatus is
        /// regenerated from _dtVulns, and compliance and POA&amp;M columns are
        /// recomputed before both tables are announced.
        /// </summary>
        public async Task RaiseTableUpdatedAsync(string tableName)
        {
            if (tableName == nameof(NessusDataStore._dtVulns))
            {
                // Order matters: status rows are grouped by Asset ID, so IDs must be assigned
                // first; compliance and POA&M then read the refreshed vulns.
                AssignAssetIds();
                await ScanStatusLoader.GenerateScanStatusFromVulns(this);
                RecomputeCompliance();
                // notify is false here because _dtVulns is announced once below, after
                // _dtScanStatus.
                RecomputePoamRequired(notify: false);
                Notify(nameof(NessusDataStore._dtScanStatus));
                Notify(nameof(NessusDataStore._dtVulns));
            }
            else
            {
                Notify(tableName);
            }
        }
    }
}
