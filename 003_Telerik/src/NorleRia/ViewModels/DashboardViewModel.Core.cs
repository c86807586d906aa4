/*
 * Keeps the dashboard's shared state and refresh cycle. The constructor reads the count mode from
 * settings and builds a refresh through ViewActivity. It requests that refresh once, then again on
 * every TableUpdatedMessage. A refresh rebuilds the IAVM summary table from the non-deleted
 * findings, then populates the summary, then loads remediation data, in that order; history
 * changes reload only the remediation part. ApplyCountMode turns the stored summary into card
 * values, using one count set for the headline and the other for each sub-line. The drill-down
 * helpers choose the rows, noun, label and description for a card key, and the drawer methods copy
 * a clicked row's cells into drawer properties.
 */
using System.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.DataStores;
using NorleRia.Helpers;
using NorleRia.Messages;
using NorleRia.Services;

namespace NorleRia.ViewModels;

/// <summary>
/// The dashboard's start and state: the services its other parts read, the drill-down dialog, the
/// count mode and the drawers' derived flags. It refreshes when the tables change and the page is
/// shown.
/// </summary>
public partial class DashboardViewModel : BaseViewModel
{
    /// <summary>
    /// Shared empty lists; Array.Empty returns one cached instance per element type, so no list is
    /// allocated each time one is needed.
    /// </summary>
    private static readonly IReadOnlyList<ScanPluginDetail> NoPlugins = Array.Empty<ScanPluginDetail>();
    private static readonly IReadOnlyList<ScanInfoField> NoInfoFields = Array.Empty<ScanInfoField>();

    private readonly DataTableCoordinator _coordinator;
    private readonly ISettingsService _settings;
    private readonly FindingHistoryService _history;
    /// <summary>
    /// One slot, so at most one holder at a time.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly ViewRefresh _refresh;
    /// <summary>
    /// Null until a summary has been computed; while it is null, ApplyCountMode only sets the mode
    /// label.
    /// </summary>
    private DashboardSummary? _summary;
    private int _drillDownGeneration;
    private int _remediationGeneration;

    /// <summary>Asks the page to select the tab with this header.</summary>
    public event Action<string>? DashboardTabRequested;

    /// <summary>Raised when the drill-down dialog opens, so the page gives it fresh content.</summary>
    public event Action? DrillDownOpening;

    [ObservableProperty] public partial DataView? DrillDownView { get; set; }
    [ObservableProperty] public partial string DrillDownTitle { get; set; } = "";
    [ObservableProperty] public partial string DrillDownDetail { get; set; } = "";
    [ObservableProperty] public partial string DrillDownExcelName { get; set; } = "dashboard.xlsx";
    [ObservableProperty] public partial string DrillDownCsvName { get; set; } = "dashboard.csv";
    [ObservableProperty] public partial List<KeyValuePair<string, string>> DrillDownExportInfo { get; set; } = [];
    [ObservableProperty] public partial bool IsDrillDownOpen { get; set; }

    public DashboardViewModel(DataTableCoordinator coordinator, ISettingsService settings,
        FindingHistoryService history, ViewActivity activity)
    {
        _coordinator = coordinator;
        _settings = settings;
        _history = history;
        // The mode must be set before ApplyCountMode runs; at this point _summary is still null,
        // so only CountModeLabel is filled.
        CountByUniquePlugin = settings.DashboardCountByUniquePlugin;
        ApplyCountMode();
        // _refresh is assigned before the handlers below are registered, because the message
        // handler calls _refresh.Request and would find the field null otherwise.
        _refresh = activity.Create("Dashboard", RefreshAsync);
        // WeakReferenceMessenger keeps only a weak reference to this recipient, so the
        // registration does not keep the view model alive.
        WeakReferenceMessenger.Default.Register<TableUpdatedMessage>(this, (_, _) => _refresh.Request());
        // The history event may be raised off the UI thread, so the reload is marshalled to the
        // main thread; the returned task is discarded.
        _history.Changed += (_, _) => MainThread.BeginInvokeOnMainThread(() => _ = LoadRemediationAsync());
        // Queues the first refresh so the tiles are filled when the page first opens.
        _refresh.Request();
    }

    private async Task RefreshAsync()
    {
        var nessus = _coordinator.Nessus;
        // The IAVM summary table is rebuilt from the loaded findings before the tiles read it.
        var iavs = _coordinator.Reports._dtIAVs;
        // Cleared first so rows from an earlier refresh do not stay alongside the new ones.
        iavs.Clear();
        // Deleted rows are skipped because reading the fields of a DataRow in the Deleted state
        // throws.
        IavmSummary.Fill(iavs, nessus._dtVulns.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted), "; ");
        // The summary is awaited before remediation loads, so the two never run interleaved within
        // one refresh.
        await PopulateSummary(nessus._dtVulns, nessus._dtScanStatus);
        await LoadRemediationAsync();
    }

    /// <summary>True while no scan is loaded; the page then shows its empty state.</summary>
    public bool HasNoScans => TotalScans == 0;

    /// <summary>
    /// HasNoScans has no backing field, so its change is raised here each time TotalScans changes.
    /// </summary>
    partial void OnTotalScansChanged(int value) => OnPropertyChanged(nameof(HasNoScans));

    [RelayCommand]
    private void CloseDrillDown() => IsDrillDownOpen = false;

    /// <summary>Fills the severity cards, their sub-lines and the charts from the counting mode chosen.</summary>
    private void ApplyCountMode()
    {
        CountModeLabel = CountByUniquePlugin ? "Counting by unique plugins" : "Counting every occurrence";
        if (_summary is not { } s) return;
        // In unique-plugin mode the headline uses ByPlugin and each sub-line uses ByOccurrence;
        // for example, a sub-line then reads "1,234 occurrences" because N0 adds group separators.
        var m = CountByUniquePlugin ? s.ByPlugin : s.ByOccurrence;
        var other = CountByUniquePlugin ? s.ByOccurrence : s.ByPlugin;
        var otherNoun = CountByUniquePlugin ? "occurrences" : "unique plugins";
        var dod = _coordinator.Settings.UseDodSeverity;
        // In DoD mode the four labels come from the summary; otherwise they are the fixed Nessus
        // names. Index 0 to 3 feeds cards 1 to 4 below.
        string[] labels = dod ? m.DodTierLabels : ["Critical", "High", "Medium", "Low"];
        int[] counts = dod ? [m.DodTier1, m.DodTier2, m.DodTier3, m.DodTier4] : [m.Critical, m.High, m.Medium, m.Low];
        int[] others = dod ? [other.DodTier1, other.DodTier2, other.DodTier3, other.DodTier4] : [other.Critical, other.High, other.Medium, other.Low];

        PrimaryFindings = m.Total;
        SubFindings = $"{other.Total:N0} {otherNoun}";
        (PrimaryCritical, SevLabel1, SubCritical) = (counts[0], labels[0], $"{others[0]:N0} {otherNoun}");
        (PrimaryHigh, SevLabel2, SubHigh) = (counts[1], labels[1], $"{others[1]:N0} {otherNoun}");
        (PrimaryMedium, SevLabel3, SubMedium) = (counts[2], labels[2], $"{others[2]:N0} {otherNoun}");
        (PrimaryLow, SevLabel4, SubLow) = (counts[3], labels[3], $"{others[3]:N0} {otherNoun}");
        (PrimaryExploitable, SubExploitable) = (m.Exploitable, $"{other.Exploitable:N0} {otherNoun}");
        (PrimaryKev, SubKev) = (m.Kev, $"{other.Kev:N0} {otherNoun}");
        (PrimaryLikelyExploited, SubLikelyExploited) = (m.LikelyExploited, $"{other.LikelyExploited:N0} {otherNoun}");
        (PrimaryEol, SubEol) = (m.Eol, $"{other.Eol:N0} {otherNoun}");
        (PrimaryAvgAge, SubAvgAge) = (m.AvgAgeDays, $"{other.AvgAgeDays:N0} days by {otherNoun}");
        // The charts and the aging and EPSS rows follow the headline set only; the other set
        // appears only in the sub-lines.
        NessusSeverityChart = m.NessusSeverity;
        DodSeverityChart = m.DodSeverity;
        AgingRows = m.Aging;
        EpssRows = m.Epss;
    }

    /// <summary>Clears any drill-down criteria, so the tables show the whole dataset again.</summary>
    private void ClearConfig()
    {
        // Chained assignment sets all five filters to null.
        FilteredSeverity = FilteredFamily = FilteredHost = FilteredAssessmentObjective = FilteredPluginId = null;
        DashboardFilterDescription = null;
    }

    /// <summary>Assets tab: one row per asset with its Critical to Low finding counts and their total.</summary>
    private static DataTable CreateAssetTotals(DataTable vulns, DataTable scanStatus)
    {
        var table = new DataTable("AssetTotals");
        table.Columns.Add("Hostname", typeof(string));
        table.Columns.Add("Host IP", typeof(string));
        table.Columns.Add("OS", typeof(string));
        string[] severities = ["Critical", "High", "Medium", "Low"];
        // One int column per severity, in the same order as the counts added to each row below.
        foreach (var s in severities) table.Columns.Add(s, typeof(int));
        table.Columns.Add(Localization.ColumnNames.Total, typeof(int));

        // Rows are grouped by AssetScans.AssetOf with a case-insensitive comparer, so "HOST1" and
        // "host1" make one row; deleted rows are skipped because their fields cannot be read.
        foreach (var asset in vulns.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted)
                     .GroupBy(AssetScans.AssetOf, StringComparer.OrdinalIgnoreCase))
        {
            // Hostname, IP and OS come from the first row of the group.
            var first = asset.First();
            // Each count matches the exact Nessus Severity string, so rows with any other value
            // fall in no column. For example, counts 2, 0, 5 and 1 give a Total of 8.
            int[] counts = severities.Select(s => asset.Count(r => r.Field<string>("Nessus Severity") == s)).ToArray();
            table.Rows.Add([first["Hostname"], first["Host IP"], first["OS"], .. counts.Cast<object>(), counts.Sum()]);
        }
        return table;
    }

    private static DataTable CreatePatchSummary(DataTable vulns) => DashboardAnalytics.BuildPatchSummary(vulns);

    /// <summary>The Software and Ports list cards: how many loaded findings each list covers.</summary>
    private void RecomputeListHealth()
    {
        // A table with no rows shows a dash and marks the card as not OK.
        var softwareRows = _coordinator.Nessus._dtHostCpe.Rows.Count;
        SoftwareListValue = softwareRows == 0 ? "—" : softwareRows.ToString("N0");
        SoftwareListDetail = softwareRows == 0 ? "No software found in the scans" : "software entries in the scans";
        SoftwareListOk = softwareRows > 0;
        // Only ports stored as an int above zero count, so DBNull and port 0 are left out;
        // Distinct compares boxed ints by value, so each port counts once.
        var ports = _coordinator.Nessus._dtVulns.AsEnumerable()
            .Where(r => r.RowState != DataRowState.Deleted && r["Port"] is int p && p > 0)
            .Select(r => r["Port"]).Distinct().Count();
        SetDashboardPortsList(ports == 0 ? "—" : ports.ToString("N0"), false, ports == 0 ? "No open ports found" : "open ports in the scans");
        PortsListOk = ports > 0;
    }

    /// <summary>The rows behind one card, and the noun that counts them.</summary>
    private (DataTable Table, string Noun) BuildDrillDownTable(string key, bool unique, bool dod,
        FindingHistoryResult history, Dictionary<string, (string Severity, string Name)>? plugins, PoamAgingOptions deadlines)
    {
        var nessus = _coordinator.Nessus;
        // An id missing from the lookup, or a null lookup, gives a null severity and an empty
        // name.
        string? SeverityOf(string id) => plugins != null && plugins.TryGetValue(id, out var p) ? p.Severity : null;
        string NameOf(string id) => plugins != null && plugins.TryGetValue(id, out var p) ? p.Name : "";
        // These four keys have their own row builders; every other key falls through to the
        // finding filter below.
        switch (key)
        {
            case DashboardDrillDown.Hosts:
                return (DashboardDrillDown.HostRows(nessus._dtScanStatus, false), "hosts");
            case DashboardDrillDown.Credentialed:
                return (DashboardDrillDown.HostRows(nessus._dtScanStatus, true), "hosts");
            case DashboardDrillDown.Overdue:
                return (DashboardDrillDown.OverdueRows(history, SeverityOf, NameOf, deadlines, DateTime.Today), "overdue findings");
            case DashboardDrillDown.MedianFix:
                return (DashboardDrillDown.FixedRows(history, SeverityOf, NameOf, DateTime.Today), "fixes");
        }
        // A key with no filter gets a predicate that matches nothing, which yields an empty table.
        var filter = DashboardDrillDown.FindingFilter(key, dod) ?? (_ => false);
        var table = DashboardDrillDown.FindingRows(nessus._dtVulns, filter, unique,
            oldestFirst: key == DashboardDrillDown.AvgAge, pluginOutput: DashboardDrillDown.ShowsPluginOutput(key));
        // The noun follows the unique flag, so the count reads as plugins or findings.
        return (table, unique ? "plugins" : "findings");
    }

    /// <summary>
    /// The severity labels are read from the SevLabel properties that ApplyCountMode sets, so they
    /// follow DoD mode; an unknown key is shown as it stands.
    /// </summary>
    private string CardLabel(string key) => key switch
    {
        DashboardDrillDown.Findings => "Overall Vulnerabilities",
        DashboardDrillDown.Severity1 => SevLabel1,
        DashboardDrillDown.Severity2 => SevLabel2,
        DashboardDrillDown.Severity3 => SevLabel3,
        DashboardDrillDown.Severity4 => SevLabel4,
        DashboardDrillDown.Kev => "KEV",
        DashboardDrillDown.LikelyExploited => "Likely Exploited",
        DashboardDrillDown.Eol => "EOL or Outdated",
        DashboardDrillDown.AvgAge => "Average Age",
        DashboardDrillDown.MedianFix => "Median Fix (90 d)",
        _ => key,
    };

    /// <summary>
    /// An unknown key falls back to the card label.
    /// </summary>
    private static string CardDescription(string key, string label, bool dod) => key switch
    {
        DashboardDrillDown.Findings => "Every finding, informational ones included.",
        DashboardDrillDown.Severity1 or DashboardDrillDown.Severity2 or DashboardDrillDown.Severity3 or DashboardDrillDown.Severity4
            => $"Findings rated {label} by {(dod ? "Calculated" : "Nessus")} severity.",
        DashboardDrillDown.Exploitable => "Findings with a known exploit.",
        DashboardDrillDown.Kev => "Findings on CISA's Known Exploited Vulnerabilities list.",
        DashboardDrillDown.LikelyExploited => $"Findings with an EPSS score of {DashboardAnalytics.LikelyExploitedEpss}% or more.",
        DashboardDrillDown.Eol => "Findings for software its vendor no longer supports.",
        DashboardDrillDown.AvgAge => "Findings with a publication date, oldest first.",
        DashboardDrillDown.Hosts => "Every scanned host.",
        DashboardDrillDown.Credentialed => "Every scanned host, uncredentialed hosts first.",
        DashboardDrillDown.Overdue => "Open findings past their POA&M deadline, most days overdue first.",
        DashboardDrillDown.MedianFix => "Findings fixed in the last 90 days.",
        _ => label,
    };

    /// <summary>IAVM drawer: the advisory row, with the description and output of its first plugin's finding.</summary>
    public void PopulateIavmDrawer(DataRowView row)
    {
        // Returns an empty string when the column is absent or the value is null.
        string Cell(string column) => row.Row.Table.Columns.Contains(column) ? row[column]?.ToString() ?? "" : "";
        // The cell may list several ids separated by ';' or ','; only the first, trimmed, is
        // looked up. For example, "12345; 67890" gives "12345".
        var pluginId = Cell("PluginID").Split(';', ',')[0].Trim();
        var vuln = FindVulnByPluginId(pluginId);
        // The external reference becomes the title when the plugin name is blank.
        IavmDrawerTitle = string.IsNullOrWhiteSpace(Cell("Plugin Name")) ? Cell("External Reference") : Cell("Plugin Name");
        IavmDrawerRef = Cell("External Reference");
        IavmDrawerPluginId = Cell("PluginID");
        // Description and output are empty when no finding with that plugin id is found.
        IavmDrawerDescription = vuln?["Description"]?.ToString() ?? "";
        IavmDrawerOutput = vuln?["PluginOutput"]?.ToString() ?? "";
    }

    /// <summary>Scan Information drawer: the clicked scan's counts, policy issues and scan parameters.</summary>
    public void PopulateScanInfoDrawer(DataRowView row)
    {
        string Cell(string column) => row.Row.Table.Columns.Contains(column) ? row[column]?.ToString() ?? "" : "";
        // An empty or non-numeric cell counts as 0.
        int Count(string column) => int.TryParse(Cell(column), out var n) ? n : 0;
        ScanInfoDrawerTitle = Cell("Scan Name");
        ScanInfoDrawerFile = Cell("Filename/Path");
        (SiHosts, SiFindings, SiCritical, SiHigh) = (Count("Hosts"), Count("Findings"), Count("Critical"), Count("High"));
        ScanIssues = Cell("Issues");
        ScanHasIssues = !string.IsNullOrWhiteSpace(ScanIssues);
        ScanInfoRaw = Cell("Scan Info");
        // The labelled fields are parsed from the same raw text that is kept in ScanInfoRaw.
        ScanInfoFields = ScanInfoAnalytics.FieldsFor(ScanInfoRaw);
    }

    /// <summary>Copy-ready text for the Scan Information drawer copy button.</summary>
    public string BuildScanInfoDrawerText()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine(ScanInfoDrawerTitle);
        if (!string.IsNullOrWhiteSpace(ScanInfoDrawerFile)) sb.AppendLine(ScanInfoDrawerFile);
        sb.AppendLine($"Hosts: {SiHosts}  Findings: {SiFindings}  Critical: {SiCritical}  High: {SiHigh}");
        // The policy issues section is added only when there are issues.
        if (ScanHasIssues) { sb.AppendLine(); sb.AppendLine("Policy issues"); sb.AppendLine(ScanIssues); }
        sb.AppendLine();
        sb.AppendLine("Scan parameters");
        foreach (var f in ScanInfoFields) sb.AppendLine($"  {f.Label}: {f.Value}");
        // The raw scan info follows the parsed fields when it is not blank.
        if (HasScanInfoRaw) { sb.AppendLine(); sb.AppendLine(ScanInfoRaw); }
        return sb.ToString();
    }

    /// <summary>
    /// These get-only properties do not raise change notifications themselves; a view sees new
    /// values only when a change is raised under their names.
    /// </summary>
    public bool HasScanStatusDescription => !string.IsNullOrWhiteSpace(ScanStatusDescription);
    public bool HasScanStatusLogic => !string.IsNullOrWhiteSpace(ScanStatusLogic);
    public bool HasScanStatusPlugins => ScanStatusPlugins.Count > 0;
    public bool HasScanStatusTroubleshooting => ScanStatusTroubleshooting.Count > 0;
    public bool HasScanStatusInfo => ScanStatusInfoFields.Count > 0 || !string.IsNullOrWhiteSpace(ScanStatusInfoRaw);
    public bool HasScanInfoRaw => !string.IsNullOrWhiteSpace(ScanInfoRaw);
    public string ScanStatusCredentialedLabel => ScanStatusCredentialedTrue ? "Credentialed scan" : "Not credentialed";
    public string ScanInfoToggleGlyph => ScanStatusInfoExpanded ? "▾" : "▸";

    public bool ScanStatusFilterActive => !string.IsNullOrEmpty(ScanStatusFilter);
    public string ScanStatusFilterText => $"Filtered: {ScanStatusFilter}";
    public bool ShowScanStatusFilterHint => !ScanStatusFilterActive;
    public bool PatchFilterActive => !string.IsNullOrEmpty(PatchFilter);
    public string PatchFilterText => $"Filtered: {PatchFilter}";
    public bool ShowPatchFilterHint => !PatchFilterActive;
    public bool IavmFilterActive => !string.IsNullOrEmpty(IavmFilter);
    public string IavmFilterText => $"Filtered: {IavmFilter}";
    public bool ShowIavmFilterHint => !IavmFilterActive;

    private sealed partial class PluginNameLookup
    {
        internal Dictionary<string, (string Severity, string Name)>? plugins;
    }
}
