using System.Data;
using System.Globalization;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.DataStores;
using NorleRia.Helpers;
using NorleRia.Messages;
using VelriLio.Maui.EmassKit;
using VelriLio.Maui.EmassKit.Abstractions;

namespace NorleRia.Services;

/// <summary>
/// The loaded scans' findings, as the eMASS kit reads checklist rows: one row per finding, keyed by
/// its plugin id (the id an eMASS POA&amp;M's Security Checks names for a scan finding). A finding is
/// Open unless Nessus rates it Information, which reports no weakness.
/// </summary>
public sealed class NessusChecklistProvider : IChecklistDataProvider
{
    private readonly NessusDataStore _store;

    public NessusChecklistProvider(NessusDataStore store)
    {
        _store = store;
        // Held weakly by the messenger; the kit keeps this provider as a singleton.
        WeakReferenceMessenger.Default.Register<TableUpdatedMessage>(this, (_, m) =>
        {
            if (m.TableName == nameof(NessusDataStore._dtVulns)) DataChanged?.Invoke(this, EventArgs.Empty);
        });
    }

    public bool IsAvailable => _store._dtVulns.Rows.Count > 0;
    public bool CanEverBeAvailable => true;
    public bool CanShowChecklist => false;
    public event EventHandler? DataChanged;

    public Task<IReadOnlyList<ChecklistRuleRow>> GetRowsAsync(CancellationToken ct = default) =>
        Task.FromResult<IReadOnlyList<ChecklistRuleRow>>(_store._dtVulns.AsEnumerable()
            .Where(r => r.RowState != DataRowState.Deleted).Select(ToRow).ToList());

    public Task ShowChecklistAsync(IReadOnlyList<string> ruleIds) => Task.CompletedTask;

    /// <summary>Each scanned host with its credentialed flag and scan status (Scan Status table).</summary>
    public IReadOnlyList<ScannedHost> ScannedHosts() => _store._dtScanStatus.AsEnumerable()
        .Select(r => new ScannedHost(r.Field<string>("Host") ?? "", r.Field<string>("Credentialed Scan") == "true",
            (r.Field<string>("Scan Status") ?? "").StartsWith("Good", StringComparison.OrdinalIgnoreCase)))
        .ToList();

    private static ChecklistRuleRow ToRow(DataRow r)
    {
        string? Text(string column) => r[column] as string is { Length: > 0 } s ? s : null;
        // The CCI cell may carry the default marker; the CCIs' controls and APs come from the CCI list.
        var ccis = CciData.SplitCcis(Text(VulnColumns.Cci)?.Replace(CciData.DefaultMarker, "")).ToList();
        return new ChecklistRuleRow
        {
            VulnId = Text(VulnColumns.PluginIdNoUrl),
            Source = Text(VulnColumns.ReportName),
            Title = Text(VulnColumns.PluginName),
            Status = Text(VulnColumns.NessusSeverity) == "Information" ? "NotAFinding" : "Open",
            Severity = Text(VulnColumns.DodSeverity),
            Control = string.Join(", ", ccis.Select(c => CciData.Get(c)?.Control).Where(c => !string.IsNullOrEmpty(c)).Distinct()),
            Cci = ccis.Count > 0 ? string.Join(", ", ccis) : null,
            Rev5Ap = CciData.ApText(ccis),
            Hostname = Text(VulnColumns.Hostname),
            HostIp = Text(VulnColumns.HostIP),
            Discussion = Text(VulnColumns.Description) ?? Text(VulnColumns.Synopsis),
            FindingDetails = Text(VulnColumns.PluginOutput),
            Mitigation = Text(VulnColumns.Mitigation),
            Fix = Text(VulnColumns.Solution),
            PoamRequired = Text(VulnColumns.PoamRequired) switch { PoamAgingRules.Required => true, PoamAgingRules.NotRequired => false, _ => null },
            DaysSincePublication = r[VulnColumns.DaysSincePublication] as int?,
            PublicationDate = Date(Text(VulnColumns.PublicationDate)),
            FirstIdentified = Date(Text(VulnColumns.FirstIdentified)),
            ScanDate = r[VulnColumns.ScanDate] as DateTime?,
            PoamStatus = Text(VulnColumns.EmassPoamStatus),
            HasVendorPatch = Text(VulnColumns.PatchPublicationDate) is null ? null : true,
            UnsupportedByVendor = Text(VulnColumns.UnsupportedByVendor) == "Yes" ? true : null,
        };
    }

    /// <summary>A Nessus (yyyy/MM/dd) or history (yyyy-MM-dd) date; null when absent.</summary>
    private static DateTime? Date(string? text) =>
        DateTime.TryParseExact(text, ["yyyy/MM/dd", "yyyy-MM-dd"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
}
