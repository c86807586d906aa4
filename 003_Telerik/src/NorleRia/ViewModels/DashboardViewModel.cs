using System.Data;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NESSviewer.Core.Models;
using NESSviewer.Core.Services;
using NorleRia.Helpers;
using System.ComponentModel;
using NorleRia.Services;
using VelriLio.Maui.DragDrop.MVVM;
using VelriLio.Maui.EmassKit.Services;

namespace NorleRia.ViewModels;

public partial class DashboardViewModel : BaseViewModel
{
    /// <summary>
    /// Plugin / Description / Output text for the IAVM drawer: the
    /// description carried in the vuln row at import plus the raw plugin
    /// output for the selected IAVM's plugin.
    /// </summary>
    public string BuildIavmDrawerText()
    {
        return BuildPluginDrawerText(
            IavmDrawerTitle,
            ("External Reference", IavmDrawerRef),
            ("Plugin ID", IavmDrawerPluginId),
            IavmDrawerDescription,
            IavmDrawerOutput);
    }

    private System.Data.DataRow? FindVulnByPluginId(string pluginId)
    {
        if (string.IsNullOrEmpty(pluginId)) return null;
        // Returns the first row across all hosts and scans whose PluginID text matches exactly.
        return _coordinator.Nessus._dtVulns.AsEnumerable()
            .FirstOrDefault(v => v["PluginID"]?.ToString() == pluginId);
    }

    private static string BuildPluginDrawerText(string title, (string Label, string Value) meta1, (string Label, string Value) meta2, string description, string output)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine(title);
        // The title is always written. Each metadata line appears only when its value is
        // non-blank.
        if (!string.IsNullOrWhiteSpace(meta1.Value))
            sb.AppendLine($"{meta1.Label}: {meta1.Value}");
        if (!string.IsNullOrWhiteSpace(meta2.Value))
            sb.AppendLine($"{meta2.Label}: {meta2.Value}");
        if (!string.IsNullOrWhiteSpace(description))
        {
            sb.AppendLine();
            sb.AppendLine("Description");
            sb.AppendLine(description);
        }
        if (!string.IsNullOrWhiteSpace(output))
        {
            sb.AppendLine();
            sb.AppendLine("Plugin Output");
            sb.AppendLine(output);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Scan Status drawer: title + credentialed flag from the clicked row,
    /// status-meaning corpus, troubleshooting plugins for this host, and
    /// scan-info fields.
    /// </summary>
    public void PopulateScanStatusDrawer(System.Data.DataRowView row)
    {
        var table = row.Row.Table;
        // Missing columns and null cells both come back as "", so every caller below can trim,
        // compare or test for blank without null checks.
        string Field(string name) => (table.Columns.Contains(name) ? row[name]?.ToString() : "") ?? "";

        string host = Field("Host"), hostIp = Field("HostIP");
        ScanStatusDrawerTitle = string.IsNullOrWhiteSpace(host) ? hostIp
            : string.IsNullOrWhiteSpace(hostIp) ? host : $"{host}  ({hostIp})";
        ScanStatusName = Field("Scan Status");
        // Only a trimmed, case-insensitive "true" counts as credentialed. Blank or any other text
        // is false.
        ScanStatusCredentialedTrue = Field("Credentialed Scan").Trim()
            .Equals("true", StringComparison.OrdinalIgnoreCase);

        // This summary row's own instance only — plugin records carry the
        // same Filename/Path + HostIP keys.
        string scanKey = HostIdentityRules.InstanceKey(Field("Filename/Path"), hostIp);
        // Both builders take this filter so they only see plugin rows from the same file and host
        // IP as the clicked summary row. Other scans of the same host are left out.
        bool ofScan(System.Data.DataRow v) =>
            HostIdentityRules.InstanceKey(v["Filename/Path"]?.ToString(), v["HostIP"]?.ToString()) == scanKey;
        var vulns = _coordinator.Nessus._dtVulns;

        var def = ScanStatusCatalog.Find(ScanStatusName);
        ScanStatusDescription = def?.Description ?? "";
        ScanStatusLogic = def?.Logic ?? "";
        ScanStatusPlugins = BuildStatusPlugins(def, vulns, ofScan);

        ScanStatusTroubleshooting = BuildTroubleshooting(vulns, ofScan);

        string info = Field("Scan Info");
        ScanStatusInfoRaw = info;
        ScanStatusInfoFields = ScanInfoAnalytics.FieldsFor(info);
        // Opening a new row always starts with the raw scan info collapsed.
        ScanStatusInfoExpanded = false;
    }

    /// <summary>Copy-ready text for the Scan Status drawer copy button.</summary>
    public string BuildScanStatusDrawerText()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine(ScanStatusDrawerTitle);
        sb.AppendLine(ScanStatusCredentialedLabel);
        if (!string.IsNullOrWhiteSpace(ScanStatusName)) sb.AppendLine($"Scan Status: {ScanStatusName}");

        if (HasScanStatusDescription) { sb.AppendLine(); sb.AppendLine(ScanStatusDescription); }
        if (HasScanStatusLogic) sb.AppendLine($"Logic: {ScanStatusLogic}");

        if (HasScanStatusPlugins)
        {
            sb.AppendLine(); sb.AppendLine("Plugins for this status");
            foreach (var p in ScanStatusPlugins)
            {
                sb.AppendLine($"  [{p.InScanLabel}] {p.Name}  ({p.Meta})");
                if (!string.IsNullOrWhiteSpace(p.Output)) sb.AppendLine($"      {p.Output}");
            }
        }
        if (HasScanStatusTroubleshooting)
        {
            sb.AppendLine(); sb.AppendLine("Troubleshooting plugins on this host");
            foreach (var p in ScanStatusTroubleshooting)
            {
                sb.AppendLine($"  {p.Name}  ({p.Meta})");
                if (!string.IsNullOrWhiteSpace(p.Output)) sb.AppendLine($"      {p.Output}");
            }
        }
        if (HasScanStatusInfo)
        {
            sb.AppendLine(); sb.AppendLine("Scan Information");
            foreach (var f in ScanStatusInfoFields) sb.AppendLine($"  {f.Label}: {f.Value}");
            if (!string.IsNullOrWhiteSpace(ScanStatusInfoRaw)) { sb.AppendLine(); sb.AppendLine(ScanStatusInfoRaw); }
        }
        return sb.ToString();
    }

    private static List<ScanPluginDetail> BuildStatusPlugins(ScanStatusDefinition? def, System.Data.DataTable vulns, Func<System.Data.DataRow, bool> ofScan)
    {
        var list = new List<ScanPluginDetail>();
        // An unknown status lists no plugins at all, not even "not in scan" placeholders.
        if (def == null) return list;
        // Grouping before ToDictionary keeps only the first row per plugin id, because
        // ToDictionary throws on duplicate keys. Rows without a PluginIDNoURL all share the ""
        // key.
        var pluginRow = vulns.AsEnumerable().Where(ofScan)
            .GroupBy(v => v.Field<string>("PluginIDNoURL") ?? "")
            .ToDictionary(g => g.Key, g => g.First());
        foreach (var sp in def.Plugins)
        {
            // The row is null when the plugin is absent, so it is dereferenced only when present.
            bool present = pluginRow.TryGetValue(sp.Id, out var row);
            list.Add(new ScanPluginDetail
            {
                Name = sp.Name,
                Meta = $"Plugin {sp.Id}  ·  {sp.Requirement}",
                ShowInScan = true,
                InScan = present,
                Output = present
                    ? row!["PluginOutput"]?.ToString() ?? ""
                    : "Plugin was not in scan"
            });
        }
        return list;
    }

    /// <summary>Troubleshooting plugins the scan ran on this host, keyed by id.</summary>
    private List<ScanPluginDetail> BuildTroubleshooting(System.Data.DataTable vulns, Func<System.Data.DataRow, bool> ofScan)
    {
        var ids = vulns.AsEnumerable().Where(ofScan).ToList();
        // Each troubleshooting id that matches a plugin row of this instance gives one entry per
        // matching row. Entries follow the troubleshooting table's order.
        return _coordinator.Nessus._dtScanTroubleshooting.AsEnumerable()
            .Join(ids, c => c.Field<string>("id"),
                v => v.Field<string>("PluginIDNoURL"),
                (c, v) => new ScanPluginDetail
                {
                    Name = v.Field<string>("Plugin Name") ?? "",
                    Meta = $"{c.Field<string>("category")}  ·  Plugin {v.Field<string>("PluginIDNoURL")}",
                    ShowInScan = false,
                    Output = v.Field<string>("PluginOutput") ?? ""
                })
            .ToList();
    }
}
