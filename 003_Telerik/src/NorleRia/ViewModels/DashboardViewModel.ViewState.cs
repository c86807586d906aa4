/*
 * Partial DashboardViewModel that keeps the dashboard's bindable summary tables, its three filter
 * strings, and the state of the scan-status drawer. PopulateScanStatusDrawer reads the tapped
 * row's cells and builds a scan key with HostIdentityRules.InstanceKey. That key selects rows of
 * the coordinator's vulnerability table, which BuildStatusPlugins and BuildTroubleshooting turn
 * into plugin detail lists. BuildScanStatusDrawerText only reads back what the last populate call
 * stored, so it must run after PopulateScanStatusDrawer. The generated property setters re-raise
 * change notifications for the dependent labels and Has* flags that the views bind.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorleRia.Services;
using System.Data;
using NorleRia.Helpers;

namespace NorleRia.ViewModels;

/// <summary>
/// Holds the dashboard's view-scoped state: the summary table views, the dashboard's own filter
/// text, and the scan-status drawer populated when a tile row is tapped.
/// </summary>
public partial class DashboardViewModel : BaseViewModel
{
    // Table-construction data the views bind.
    [ObservableProperty] public partial DataView? ScanInfoView { get; set; }
    [ObservableProperty] public partial DataView? ScanStatusView { get; set; }
    [ObservableProperty] public partial DataView? AssetTotalsView { get; set; }
    [ObservableProperty] public partial DataView? PatchSummaryView { get; set; }
    [ObservableProperty] public partial DataView? IavmSummaryView { get; set; }

    // The dashboard's own view-scoped filter text.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ScanStatusFilterActive))]
    [NotifyPropertyChangedFor(nameof(ScanStatusFilterText))]
    [NotifyPropertyChangedFor(nameof(ShowScanStatusFilterHint))]
    public partial string ScanStatusFilter { get; set; } = "";
    /// <summary>
    /// Each filter string also raises change notifications for its Active, Text and hint
    /// properties, so bindings on those refresh whenever the filter text changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PatchFilterActive))]
    [NotifyPropertyChangedFor(nameof(PatchFilterText))]
    [NotifyPropertyChangedFor(nameof(ShowPatchFilterHint))]
    public partial string PatchFilter { get; set; } = "";
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IavmFilterActive))]
    [NotifyPropertyChangedFor(nameof(IavmFilterText))]
    [NotifyPropertyChangedFor(nameof(ShowIavmFilterHint))]
    public partial string IavmFilter { get; set; } = "";

    // Scan-status tile drawer state.
    [ObservableProperty] public partial string ScanStatusDrawerTitle { get; set; } = "";
    [ObservableProperty] public partial string ScanStatusName { get; set; } = "";
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ScanStatusCredentialedLabel))]
    public partial bool ScanStatusCredentialedTrue { get; set; }
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasScanStatusDescription))]
    public partial string ScanStatusDescription { get; set; } = "";
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasScanStatusLogic))]
    public partial string ScanStatusLogic { get; set; } = "";
    /// <summary>
    /// Both plugin lists start as NoPlugins rather than null, so the drawer text builder can
    /// enumerate them before any row has been tapped.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasScanStatusPlugins))]
    public partial IReadOnlyList<ScanPluginDetail> ScanStatusPlugins { get; set; }
        = NoPlugins;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasScanStatusTroubleshooting))]
    public partial IReadOnlyList<ScanPluginDetail> ScanStatusTroubleshooting { get; set; }
        = NoPlugins;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasScanStatusInfo))]
    public partial IReadOnlyList<ScanInfoField> ScanStatusInfoFields { get; set; }
        = NoInfoFields;
    /// <summary>
    /// Both the parsed fields and the raw text raise change notifications for HasScanStatusInfo, so
    /// a change to either one refreshes that flag.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasScanStatusInfo))]
    public partial string ScanStatusInfoRaw { get; set; } = "";
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ScanInfoToggleGlyph))]
    public partial bool ScanStatusInfoExpanded { get; set; }

    /// <summary>
    /// The total-scans tile title-bar readout.
    /// </summary>
    [ObservableProperty] public partial int TotalScans { get; set; }

    /// <summary>
    /// Populates the scan-status drawer for one tapped tile row, reading the row's host identity
    /// and the coordinator's vulnerability table.
    /// </summary>
    public void PopulateScanStatusDrawer(DataRowView row)
    {
        var table = row.Row.Table;
        // Returns "" when the row's table lacks the column or the cell holds null or DBNull, so
        // every later string check works on "" instead of null.
        string Cell(string column) => table.Columns.Contains(column) ? row.Row[column]?.ToString() ?? "" : "";

        var host = Cell("Host");
        var hostIp = Cell("HostIP");
        var statusName = Cell("Scan Status");
        ScanStatusDrawerTitle = string.IsNullOrWhiteSpace(host) ? hostIp
            : string.IsNullOrWhiteSpace(hostIp) ? host
            : $"{host}  ({hostIp})";
        ScanStatusName = statusName;
        // Only the text "true", in any letter case and with surrounding whitespace ignored, counts
        // as credentialed; "yes", "1" or an empty cell give false.
        ScanStatusCredentialedTrue = Cell("Credentialed Scan").Trim().Equals("true", StringComparison.OrdinalIgnoreCase);

        // The key is built once from the tapped row. The vulnerability rows read their IP from a
        // column named "Host IP", while the tile row uses "HostIP", so the two lookups use
        // different column names.
        var scanKey = HostIdentityRules.InstanceKey(Cell("Filename/Path"), hostIp);
        bool OfScan(DataRow v)
        {
            string VulnCell(string column) => v.Table.Columns.Contains(column) ? v[column]?.ToString() ?? "" : "";
            return HostIdentityRules.InstanceKey(VulnCell("Filename/Path"), VulnCell("Host IP")) == scanKey;
        }
        // The same vulnerability table and the OfScan predicate are passed to both builders, and
        // each builder filters the rows on its own.
        var vulns = _coordinator.Nessus._dtVulns;

        // What the selected status means, and the tools behind it.
        var def = ScanStatusCatalog.Find(statusName);
        // An unknown status makes Find's result null, so description and logic become "" and
        // BuildStatusPlugins returns an empty list.
        ScanStatusDescription = def?.Description ?? "";
        ScanStatusLogic = def?.Logic ?? "";
        ScanStatusPlugins = BuildStatusPlugins(def, vulns, OfScan);

        // The troubleshooting tooling that shipped in the scan.
        ScanStatusTroubleshooting = BuildTroubleshooting(vulns, OfScan);

        // Scan Info (collapsed by default; raw .nessus text is the fallback).
        var scanInfo = Cell("Scan Info");
        // Scan Info is stored twice: as raw text for the fallback display and as the fields
        // ScanInfoAnalytics parses from it.
        ScanStatusInfoRaw = scanInfo;
        ScanStatusInfoFields = ScanInfoAnalytics.FieldsFor(scanInfo);
        // The expanded flag is reset on every populate call, so each newly tapped row opens with
        // Scan Info collapsed.
        ScanStatusInfoExpanded = false;
    }

    /// <summary>
    /// Plain-text drawer content assembly. Pure: reads only the VM's populated properties,
    /// never mutates.
    /// </summary>
    public string BuildScanStatusDrawerText()
    {
        // Sections are appended in this fixed order: title, credentialed label, status,
        // description and logic, status plugins, troubleshooting, scan info. Sections whose Has*
        // flag is false are left out.
        var sb = new System.Text.StringBuilder();
        sb.AppendLine(ScanStatusDrawerTitle);
        sb.AppendLine(ScanStatusCredentialedLabel);
        if (!string.IsNullOrWhiteSpace(ScanStatusName)) sb.AppendLine($"Scan Status: {ScanStatusName}");

        if (HasScanStatusDescription) { sb.AppendLine(); sb.AppendLine(ScanStatusDescription); }
        if (HasScanStatusLogic) sb.AppendLine($"Logic: {ScanStatusLogic}");

        if (HasScanStatusPlugins)
        {
            sb.AppendLine();
            sb.AppendLine("Plugins for this status");
            foreach (var p in ScanStatusPlugins)
            {
                // For example, an entry prints as "  [InScanLabel] Name  (Plugin 12345  ·
                // requirement)", and any output follows on the next line with six spaces of
                // indentation.
                sb.AppendLine($"  [{p.InScanLabel}] {p.Name}  ({p.Meta})");
                if (!string.IsNullOrWhiteSpace(p.Output))
                    sb.AppendLine($"      {p.Output}");
            }
        }

        if (HasScanStatusTroubleshooting)
        {
            sb.AppendLine();
            sb.AppendLine("Troubleshooting plugins on this host");
            foreach (var p in ScanStatusTroubleshooting)
            {
                sb.AppendLine($"  {p.Name}  ({p.Meta})");
                if (!string.IsNullOrWhiteSpace(p.Output))
                    sb.AppendLine($"      {p.Output}");
            }
        }

        if (HasScanStatusInfo)
        {
            sb.AppendLine();
            sb.AppendLine("Scan Information");
            foreach (var f in ScanStatusInfoFields)
                sb.AppendLine($"  {f.Label}: {f.Value}");
            // When raw Scan Info text is present, it is appended after the parsed fields, so both
            // appear in the text.
            if (!string.IsNullOrWhiteSpace(ScanStatusInfoRaw))
            {
                sb.AppendLine();
                sb.AppendLine(ScanStatusInfoRaw);
            }
        }

        return sb.ToString();
    }

    // The status's tools, in definition order, annotated with whether this scan contains
    // each — so a host that ran them shows its plugin outputs.
    private static List<ScanPluginDetail> BuildStatusPlugins(ScanStatusDefinition? def,
        System.Data.DataTable vulns, Func<DataRow, bool> ofScan)
    {
        var details = new List<ScanPluginDetail>();
        // With no status definition there are no tools to list, so the drawer shows no status
        // plugins.
        if (def == null) return details;

        // Rows are grouped by plugin ID and only the first row of each group is kept. When a
        // plugin has several rows for this scan, only the first row's output is shown. A null ID
        // is grouped under "".
        var inScan = vulns.AsEnumerable()
            .Where(ofScan)
            .GroupBy(v => v.Field<string>("PluginIDNoURL") ?? "")
            .ToDictionary(g => g.Key, g => g.First());

        foreach (var p in def.Plugins)
        {
            // Each defined tool gets exactly one entry, in definition order. Tools absent from
            // this scan still appear, with InScan false and the text "Plugin was not in scan".
            bool present = inScan.TryGetValue(p.Id, out var hit);
            details.Add(new ScanPluginDetail
            {
                Name = p.Name,
                Meta = $"Plugin {p.Id}  ·  {p.Requirement}",
                ShowInScan = true,
                InScan = present,
                Output = present ? hit!["PluginOutput"]?.ToString() ?? "" : "Plugin was not in scan",
            });
        }
        return details;
    }

    // The troubleshooting plugin output for this host, joined from the category map.
    private List<ScanPluginDetail> BuildTroubleshooting(System.Data.DataTable vulns, Func<DataRow, bool> ofScan)
    {
        // The scan's rows are filtered once into a list, which the join then matches against the
        // category map.
        var scanRows = vulns.AsEnumerable().Where(ofScan).ToList();
        var catMap = _coordinator.Nessus._dtScanTroubleshooting;

        // This is an inner join: category IDs with no matching row in this scan yield nothing. An
        // ID with several matching rows yields one entry per row, and results follow the category
        // map's order.
        return (from c in catMap.AsEnumerable()
                join v in scanRows on c.Field<string>("id") equals v.Field<string>("PluginIDNoURL")
                select new ScanPluginDetail
                {
                    // ShowInScan is false and InScan is left unset, so troubleshooting entries
                    // carry no in-scan marker, and the text builder omits the bracketed label for
                    // them.
                    Name = v.Field<string>("Plugin Name") ?? "",
                    Meta = $"{c.Field<string>("category")}  ·  Plugin {v.Field<string>("PluginIDNoURL")}",
                    ShowInScan = false,
                    Output = v.Field<string>("PluginOutput") ?? "",
                }).ToList();
    }
}
