/*
 * Builds a registry of report sections, each a delegate from a ReportScope to KPIs, chart bars, a
 * table or narrative, run against the Nessus store's tables. Findings applies a scope to the
 * vulnerability table. Most sections read it directly, while inventory sections widen the scope to
 * informational rows with no severity floor. Host-information and software sections filter their
 * own tables by the IPs found in that widened set. Select copies chosen rows into a clone of the
 * source table and projects columns; Metrics, Trend and ByHost summarise rows.
 */
using System.Data;
using NorleRia.DataStores;
using NorleRia.Helpers;
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Sections;
using VelriLio.ReportKit.Writers;
using static NorleRia.Reporting.ReportSectionKeys;

namespace NorleRia.Reporting;

/// <summary>
/// The report section catalog: one section per <see cref="ReportSectionKeys"/> key, each reading
/// the loaded scans cut to the report's <see cref="ReportScope"/>.
/// </summary>
public static class ReportSectionCatalog
{
    /// <summary>Severity floors, lowest first; a floor keeps its own severity and those above it.</summary>
    public static readonly string[] SeverityFloors = ["All", "Low", "Medium", "High", "Critical"];

    /// <summary>
    /// This order sets KPI rows, chart bars and ByHost columns; Information is absent from
    /// SeverityFloors, so its index there is -1.
    /// </summary>
    static readonly string[] Severities = ["Critical", "High", "Medium", "Low", "Information"];

    /// <summary>What the loader writes in the remediation columns while no plan is loaded.</summary>
    internal const string NoRemediationPlanLoaded = "No Remediation Plan Loaded";

    /// <summary>
    /// Column subsets Select projects to; each name must exist in the vulnerability table, or
    /// DataView.ToTable throws.
    /// </summary>
    static readonly string[] FindingColumns =
    [
        VulnColumns.Hostname, VulnColumns.HostIP, VulnColumns.PluginIdNoUrl, VulnColumns.PluginName,
        VulnColumns.NessusSeverity, VulnColumns.Port, VulnColumns.Protocol, VulnColumns.Cve, VulnColumns.Solution,
    ];

    static readonly string[] HostColumns =
    [
        VulnColumns.Hostname, VulnColumns.HostIP, VulnColumns.OS, VulnColumns.HostDescription, VulnColumns.DnsName,
        VulnColumns.MacAddress,
    ];

    /// <summary>
    /// Sections hold delegates, so the store is read again each time a section is rendered, not
    /// when Build runs; with no history, Trend shows only the current count.
    /// </summary>
    public static ReportSectionRegistry Build(DataTableCoordinator data, ReportHistoryStore? history = null)
    {
        var store = data.Nessus;
        // Each call re-runs the Findings filter; the Executive Summary calls it three times per
        // render.
        IEnumerable<DataRow> rows(ReportScope s) => Findings(store, s);
        // The inventory comes from the port-scanner and host plugins, which are informational, so
        // the inventory sections keep the scope's scans and hosts but not its severity floor.
        IEnumerable<DataRow> inventory(ReportScope s) => Findings(store, s with { SeverityFloor = null, IncludeInformational = true });
        // By IP: the host-info rows may name a host by its NetBIOS name, the findings by its resolved name.
        HashSet<string> inventoryHosts(ReportScope s) => inventory(s).Select(r => Text(r, VulnColumns.HostIP)).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return new ReportSectionRegistry()
            .Add(new KpiSection(KeyExecutiveSummary, "Executive Summary", "Overview", s => Metrics(rows(s)),
                s => $"{rows(s).Count()} findings across {Hosts(rows(s))} hosts.", "Hosts, findings and the severity split."))
            .Add(new BarChartSection(KeySeverityChart, "Findings by Severity", "Overview",
                s => Severities.Select(v => new ChartBar(v, rows(s).Count(r => Severity(r) == v))).Where(b => b.Value > 0).ToList()))
            .Add(new KpiSection(KeyTrend, "Trend", "Overview", s => Trend(history, s, rows(s)),
                description: "Findings now against the last report of the same scope."))
            .Add(new BarChartSection(KeyTopHosts, "Top Hosts", "Overview",
                s => rows(s).GroupBy(r => Text(r, VulnColumns.Hostname)).OrderByDescending(g => g.Count()).Take(10)
                    .Select(g => new ChartBar(g.Key, g.Count())).ToList()))
            .Add(new TabularSection(KeyScanInventory, "Scan Inventory", "Scans",
                s => Select(store._dtFilesNessus, store._dtFilesNessus.AsEnumerable()
                    .Where(r => s.ScanFiles.Count == 0 || s.ScanFiles.Contains(Text(r, VulnColumns.FilenamePath))))))
            .Add(new TabularSection(KeyFindings, "Findings", "Findings", s => Select(store._dtVulns, rows(s), FindingColumns), pdfMaxRows: 200))
            .Add(new TabularSection(KeyFindingsByHost, "Findings by Host", "Findings", s => ByHost(rows(s))))
            .Add(new TabularSection(KeyPatchSummary, "Patch Summary", "Findings", s => DashboardAnalytics.BuildPatchSummary(Select(store._dtVulns, rows(s)))))
            .Add(new TabularSection(KeyIavm, "IAVM", "Findings", s =>
            {
                var iavm = IavmSummary.NewTable();
                // The separator is read from the current settings at render time, so a grouping
                // change applies to the next render.
                IavmSummary.Fill(iavm, rows(s), data.Settings.Grouping.Separator);
                return iavm;
            }))
            .Add(new TabularSection(KeyHardware, "Hardware", "Inventory", s => Select(store._dtVulns, inventory(s), HostColumns, distinct: true)))
            .Add(new TabularSection(KeyHostInfo, "Host Information", "Inventory", s =>
            {
                // The host set is built once per render, so each host-info row costs one hash
                // lookup, not a fresh Findings pass.
                var hosts = inventoryHosts(s);
                return Select(store._dtHostInfo, store._dtHostInfo.AsEnumerable().Where(r => hosts.Contains(Text(r, VulnColumns.HostIP))));
            }))
            .Add(new TabularSection(KeySoftware, "Software", "Inventory", s =>
            {
                var hosts = inventoryHosts(s);
                // A software row must both come from a scoped scan file (any, when none are set)
                // and have an IP in the inventory hosts.
                return Select(store._dtHostCpe, store._dtHostCpe.AsEnumerable()
                    .Where(r => (s.ScanFiles.Count == 0 || s.ScanFiles.Contains(Text(r, VulnColumns.FilenamePath))) && hosts.Contains(Text(r, VulnColumns.HostIP))));
            }))
            .Add(new TabularSection(KeyPortsByHost, "Ports by Host", "Inventory",
                s => PortAggregator.ByHost(Select(store._dtVulns, inventory(s)), false, data.Settings.Grouping)))
            .Add(new TabularSection(KeyPortsByPort, "Ports by Port", "Inventory",
                s => PortAggregator.ByPort(Select(store._dtVulns, inventory(s)), false, data.Settings.Grouping)))
            .Add(new TabularSection(KeyPoam, "POA&M Status", "Compliance", s => Select(store._dtVulns,
                rows(s).Where(r => PoamStatusText.BaseOf(Text(r, VulnColumns.EmassPoamStatus)) is not ("" or PoamStatusText.NoPoamLoaded)),
                [VulnColumns.Hostname, VulnColumns.PluginIdNoUrl, VulnColumns.PluginName, VulnColumns.EmassPoamStatus, VulnColumns.EmassPoamItemId])))
            .Add(new TabularSection(KeyRemediation, "Remediation Plan", "Compliance", s => Select(store._dtVulns,
                rows(s).Where(r => Text(r, VulnColumns.RemediationAction) is not ("" or NoRemediationPlanLoaded)
                    || Text(r, VulnColumns.RemediationCategory) is not ("" or NoRemediationPlanLoaded)),
                [VulnColumns.Hostname, VulnColumns.PluginIdNoUrl, VulnColumns.PluginName, VulnColumns.RemediationAction,
                 VulnColumns.RemediationCategory, VulnColumns.RemediationEcd, VulnColumns.RemediationPoc])))
            .Add(new NarrativeSection(KeyMethodology, "Methodology", "Appendix", s =>
            [
                ("Source", $"Nessus results from {store.Observations.Count()} loaded scan file(s)."),
                ("Scope", string.Join("; ", s.Describe().Where(d => d.Label.Length > 0).Select(d => $"{d.Label}: {d.Value}"))),
            ]));
    }

    /// <summary>The loaded findings the scope keeps: its scans, severity floor, informational choice and host filter.</summary>
    public static IEnumerable<DataRow> Findings(NessusDataStore store, ReportScope scope)
    {
        // A null or "All" floor gives index 0, keeping every severity; "High" gives 3, keeping
        // only High and Critical. Information's index -1 is below any positive floor, so a set
        // floor drops informational rows even with IncludeInformational. An unrecognised floor
        // gives -1 and keeps all.
        var floor = Array.IndexOf(SeverityFloors, scope.SeverityFloor ?? "All");
        // The filter is lazy and re-runs on each enumeration. The host filter is a trimmed,
        // case-insensitive substring match on either the name or the IP.
        return store._dtVulns.AsEnumerable().Where(r =>
            (scope.ScanFiles.Count == 0 || scope.ScanFiles.Contains(Text(r, VulnColumns.FilenamePath), StringComparer.OrdinalIgnoreCase))
            && (scope.IncludeInformational || Severity(r) != "Information")
            && (floor <= 0 || Array.IndexOf(SeverityFloors, Severity(r)) >= floor)
            && (string.IsNullOrWhiteSpace(scope.HostFilter)
                || Text(r, VulnColumns.Hostname).Contains(scope.HostFilter.Trim(), StringComparison.OrdinalIgnoreCase)
                || Text(r, VulnColumns.HostIP).Contains(scope.HostFilter.Trim(), StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Null and DBNull cells both become "", so blank and missing values compare equal.
    /// </summary>
    static string Text(DataRow row, string column) => row[column]?.ToString() ?? "";

    static string Severity(DataRow row) => Text(row, VulnColumns.NessusSeverity);

    /// <summary>
    /// Hosts are counted by hostname; all rows with a blank name count as a single host.
    /// </summary>
    static int Hosts(IEnumerable<DataRow> rows) => rows.Select(r => Text(r, VulnColumns.Hostname)).Distinct(StringComparer.OrdinalIgnoreCase).Count();

    static IReadOnlyList<(string Label, string Value)> Metrics(IEnumerable<DataRow> rows)
    {
        var list = rows.ToList();
        // An empty scope gives no KPI rows rather than a list of zeros.
        if (list.Count == 0)
            return [];
        return [("Hosts", Hosts(list).ToString()), ("Findings", list.Count.ToString()),
            .. Severities.Select(v => (v, list.Count(r => Severity(r) == v).ToString()))];
    }

    static IReadOnlyList<(string Label, string Value)> Trend(ReportHistoryStore? history, ReportScope scope, IEnumerable<DataRow> rows)
    {
        var last = history?.ForScope(scope.Fingerprint()).FirstOrDefault();
        var now = rows.Count().ToString();
        // The comparison with true is needed because the ?. chain yields bool?; with no history,
        // no entry or no "Findings" metric, only the current count is shown.
        return last?.Metrics.TryGetValue("Findings", out var before) == true
            ? [("Findings now", now), ($"Findings on {last.GeneratedUtc:yyyy-MM-dd}", before)]
            : [("Findings now", now)];
    }

    static DataTable ByHost(IEnumerable<DataRow> rows)
    {
        var table = new DataTable();
        table.Columns.Add(VulnColumns.Hostname);
        foreach (var severity in Severities)
            table.Columns.Add(severity, typeof(int));
        // Total counts every row of a host, so it exceeds the sum of the severity columns when
        // rows have a blank or other severity.
        table.Columns.Add("Total", typeof(int));
        // Hosts are grouped case-insensitively, so "WEB01" and "web01" share one row keyed by the
        // first spelling seen.
        foreach (var host in rows.GroupBy(r => Text(r, VulnColumns.Hostname), StringComparer.OrdinalIgnoreCase).OrderBy(g => g.Key))
            table.Rows.Add([host.Key, .. Severities.Select(v => (object)host.Count(r => Severity(r) == v)), host.Count()]);
        return table;
    }

    /// <summary>The rows of <paramref name="source"/>, cut to <paramref name="columns"/> (all when none).</summary>
    static DataTable Select(DataTable source, IEnumerable<DataRow> rows, string[]? columns = null, bool distinct = false)
    {
        // Clone copies the schema only; ImportRow then adds the chosen rows, so the source table
        // is not changed.
        var copy = source.Clone();
        foreach (var row in rows)
            copy.ImportRow(row);
        // With no columns given, all source columns are kept in order; distinct collapses
        // identical projected rows, giving Hardware one line for each distinct host record.
        return new DataView(copy).ToTable(distinct, columns ?? source.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
    }
}
