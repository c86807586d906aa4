/*
 * Builds a grid view of port data from the coordinator's vulnerability table, reshaped by the
 * selected mode and listener toggle, and derives a drawer title from a chosen row. Rebuilds go
 * through RefreshAsync, which a one-slot semaphore serializes so overlapping requests wait their
 * turn. Table-update and bulk-load messages request refreshes, while mode and listener changes
 * start one directly.
 */
using System.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.DataStores;
using NorleRia.Helpers;
using NorleRia.Messages;
using NorleRia.Services;

namespace NorleRia.ViewModels;

public partial class PortsViewModel : BaseViewModel
{
    private readonly DataTableCoordinator _coordinator;
    [ObservableProperty] private int _modeIndex;
    [ObservableProperty] private bool _showListener;
    [ObservableProperty] private DataView? _portsView;
    [ObservableProperty] private string? _drawerTitle;
    private readonly ISettingsService _settings;
    private bool _rebindAfterBulk;
    private readonly ViewRefresh _refresh;
    public DrawerTabViewModel PortTab { get; }

    private readonly SemaphoreSlim _gate = new(1, 1);

    [ObservableProperty] private bool _drawerEnabled = true;
    public PortsViewModel(DataTableCoordinator coordinator, ISettingsService settings, ViewActivity activity)
    {
        Title = "Ports";
        _coordinator = coordinator;
        _refresh = activity.Create("Ports", RefreshAsync);
        _settings = settings;
        DrawerEnabled = settings.GetOpenDetailsOnClick("ports");
        PortTab = new DrawerTabViewModel("Port", "ports", settings);
        WeakReferenceMessenger.Default.Register<TableUpdatedMessage>(this, (_, m) => { if (m.TableName == "_dtVulns") _refresh.Request(); });
        WeakReferenceMessenger.Default.Register<DataBulkLoadMessage>(this, (_, m) =>
        { if (m.SoftwareOnly) return; if (m.IsActive) { _rebindAfterBulk |= PortsView != null; PortsView = null; } else if (_rebindAfterBulk) { _rebindAfterBulk = false; _refresh.Request(); } });
        _refresh.Request();
    }

    public void PopulateDrawer(DataRowView row)
    {
        PortTab.SetRow(row);
        var table = row.Row.Table;
        // Returns null for absent columns, so rows from any aggregation mode can be read.
        string? G(string c) => table.Columns.Contains(c) ? row[c]?.ToString() : null;
        var port = G("Port");
        var proto = G("Protocol");
        var host = G("Hostname");
        if (string.IsNullOrWhiteSpace(host)) host = G("Host IP");
        var protocolSuffix = string.IsNullOrWhiteSpace(proto) ? string.Empty : "/" + proto;
        // Port "443", protocol "tcp", host "web01" gives "web01 — 443/tcp"; a blank or "0" port
        // falls back to the host, then "Row details".
        DrawerTitle = !string.IsNullOrWhiteSpace(port) && port != "0"
            ? string.IsNullOrWhiteSpace(host) ? $"Port {port}{protocolSuffix}" : $"{host} — {port}{protocolSuffix}"
            : string.IsNullOrWhiteSpace(host) ? "Row details" : host;
    }

    private async Task RefreshAsync()
    {
        // The finally block releases the gate and clears IsBusy even if aggregation throws.
        await _gate.WaitAsync();
        try
        {
            IsBusy = true;
            // Unbinding first keeps the grid from showing stale rows while the table is rebuilt.
            await MainThread.InvokeOnMainThreadAsync(() => PortsView = null);
            var vulns = _coordinator.Nessus._dtVulns;
            // Inputs are read before Task.Run so the background work sees one consistent set.
            var listeners = ShowListener;
            var mode = ModeIndex;
            var grouping = _coordinator.Settings.Grouping;
            var table = await Task.Run(() => mode switch
            {
                1 => PortAggregator.ByPort(vulns, listeners, grouping),
                2 => PortAggregator.ByHost(vulns, listeners, grouping),
                _ => PortAggregator.Raw(vulns, listeners, grouping),
            });
            await MainThread.InvokeOnMainThreadAsync(() => PortsView = new DataView(table));
        }
        finally { await MainThread.InvokeOnMainThreadAsync(() => IsBusy = false); _gate.Release(); }
    }

    partial void OnModeIndexChanged(int value) => _ = RefreshAsync();
    partial void OnShowListenerChanged(bool value) => _ = RefreshAsync();
    /// <summary>
    /// Stored under the same "ports" key the constructor reads.
    /// </summary>
    partial void OnDrawerEnabledChanged(bool value) => _settings.SetOpenDetailsOnClick("ports", value);
}
