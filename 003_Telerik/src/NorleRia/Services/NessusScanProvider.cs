using System.Data;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.DataStores;
using NorleRia.Helpers;
using NorleRia.Messages;
using VelriLio.Maui.Baseline;
using VelriLio.Maui.Baseline.Services;

namespace NorleRia.Services;

/// <summary>
/// The loaded scans as the baseline kit sees them: the scanned hosts for ACAS sync, and the
/// software (application CPEs) and open ports for the software and ports lists, and the findings
/// the exceptions are picked from.
/// </summary>
public sealed class NessusScanProvider : IAcasDataProvider, IInventoryScanProvider
{
    private readonly NessusDataStore _store;

    public NessusScanProvider(NessusDataStore store)
    {
        _store = store;
        // The messenger holds this registration weakly; the kit keeps the provider as a singleton.
        WeakReferenceMessenger.Default.Register<TableUpdatedMessage>(this, (_, m) =>
        {
            if (m.TableName == nameof(NessusDataStore._dtVulns)) Changed?.Invoke(this, EventArgs.Empty);
        });
    }

    public event EventHandler? Changed;

    /// <summary>One host per scan-status row (one per asset), its FQDN from the host properties.</summary>
    public Task<IReadOnlyList<AcasScannedHost>> GetScannedHostsAsync(CancellationToken cancellationToken = default)
    {
        var fqdns = Live(_store._dtHostInfo)
            .Where(r => r.Field<string>("Field") == "host-fqdn")
            .GroupBy(r => (r.Field<string>("Filename/Path") ?? "", r.Field<string>("Host IP") ?? ""))
            .ToDictionary(g => g.Key, g => g.First().Field<string>("Value") ?? "");

        IReadOnlyList<AcasScannedHost> hosts = Live(_store._dtScanStatus).Select(r =>
        {
            string ip = r.Field<string>("HostIP") ?? "", name = r.Field<string>("Host") ?? "";
            string status = r.Field<string>("Scan Status") ?? "";
            return new AcasScannedHost
            {
                // An unresolved name (blank or the IP) is left empty, so the kit names the host by its IP.
                Hostname = HostIdentityRules.IsUnresolvedName(name, ip) ? "" : name,
                Ip = ip,
                Mac = r.Field<string>("MAC Address") ?? "",
                Fqdn = fqdns.GetValueOrDefault((r.Field<string>("Filename/Path") ?? "", ip), ""),
                Os = r.Field<string>("OS") ?? "",
                Credentialed = bool.TryParse(r.Field<string>("Credentialed Scan"), out var credentialed) ? credentialed : null,
                GoodStatus = status.StartsWith("Good", StringComparison.OrdinalIgnoreCase) ? true
                    : status.StartsWith("Bad", StringComparison.OrdinalIgnoreCase) ? false : null,
            };
        }).ToList();
        return Task.FromResult(hosts);
    }

    /// <summary>
    /// Each application named by a host CPE (the enriched one when the scan gave it), once, with
    /// the hosts that have it.
    /// </summary>
    public IReadOnlyList<ScannedSoftwareItem> GetScannedSoftware() =>
        Live(_store._dtHostCpe)
            .Select(r => (Cpe: CpeSoftware.Parse(r.Field<string>("Enriched CPE") is { Length: > 0 } enriched ? enriched : r.Field<string>("CPE")),
                Host: r.Field<string>("Hostname") is { Length: > 0 } host ? host : r.Field<string>("Host IP")))
            .Where(p => p.Cpe is not null)
            .GroupBy(p => p.Cpe!.Value.Product, StringComparer.OrdinalIgnoreCase)
            .Select(g => new ScannedSoftwareItem(g.Key, g.First().Cpe!.Value.Version, StableOrder.SortedDistinct(g.Select(p => p.Host))))
            .ToList();

    /// <summary>Each open port / protocol / service the port plugins report, once, with the hosts that report it.</summary>
    public IReadOnlyList<ScannedPortItem> GetScannedPorts() =>
        PortAggregator.ByPort(_store._dtVulns, false, new GroupingOptions("\n")).AsEnumerable()
            .Select(r => new ScannedPortItem(r.Field<int>("Port").ToString(), r.Field<string>("Protocol") ?? "", r.Field<string>("Service") ?? "",
                (r.Field<string>("Hostnames") ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries)))
            .ToList();

    /// <summary>Each plugin of the loaded findings (informational ones left out), once, for the Add Exception picker.</summary>
    public IReadOnlyList<ExceptionFindingOption> FindingCatalog() =>
        Live(_store._dtVulns)
            .Where(r => r.Field<string>(VulnColumns.NessusSeverity) != "Information" && !string.IsNullOrEmpty(r.Field<string>(VulnColumns.PluginIdNoUrl)))
            .DistinctBy(r => r.Field<string>(VulnColumns.PluginIdNoUrl))
            .Select(r => new ExceptionFindingOption(r.Field<string>(VulnColumns.PluginIdNoUrl)!, r.Field<string>(VulnColumns.PluginName) ?? "",
                r.Field<string>(VulnColumns.DodSeverity) ?? ""))
            .ToList();

    /// <summary>The exception drawer's severity, plugin name and output of a plugin's first finding.</summary>
    public ExceptionFindingInfo? Finding(string id) =>
        Live(_store._dtVulns).FirstOrDefault(r => r.Field<string>(VulnColumns.PluginIdNoUrl) == id.Trim()) is { } r
            ? new ExceptionFindingInfo(r.Field<string>(VulnColumns.DodSeverity) ?? "", r.Field<string>(VulnColumns.PluginName) ?? "",
                r.Field<string>(VulnColumns.PluginOutput) ?? "")
            : null;

    private static IEnumerable<DataRow> Live(DataTable table) =>
        table.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted);
}
