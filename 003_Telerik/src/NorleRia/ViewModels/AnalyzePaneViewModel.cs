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
/// One findings view of the Analyze page: the loaded scans' findings in a grid whose layout is
/// saved under <see cref="PersistenceKey"/>, and a row's detail drawer.
/// </summary>
public partial class AnalyzePaneViewModel : ObservableObject, IAnalyzeTab
{
    private readonly DataTableCoordinator _coordinator;
    private readonly ISettingsService _settings;
    private readonly ViewRefresh _refresh;

    [ObservableProperty] private string _displayName;
    [ObservableProperty] private bool _isPoppedOut;
    [ObservableProperty] private bool _isAggregated;
    [ObservableProperty] private bool _drawerEnabled;
    [ObservableProperty] private DataView? _findingsView;
    [ObservableProperty] private bool _isDrawerOpen;
    [ObservableProperty] private string? _drawerTitle;

    public string PersistenceKey { get; }
    public bool IsClosable { get; }
    public HostnameFqdnShortener FqdnShortener { get; }

    public DrawerTabViewModel VulnerabilityTab { get; }
    public DrawerTabViewModel RiskTab { get; }
    public DrawerTabViewModel PoamTab { get; }

    /// <summary>Saves the grid's layout changes not yet written; set by the view when it can.</summary>
    public Func<CancellationToken, Task>? FlushLayout { get; set; }
    public Action? RequestClose { get; set; }
    public Func<Task>? RequestRename { get; set; }

    public AnalyzePaneViewModel(DataTableCoordinator coordinator, ISettingsService settings, string key, string name, ViewActivity activity, bool closable, HostnameFqdnShortener fqdnShortener)
    {
        _coordinator = coordinator;
        _settings = settings;
        PersistenceKey = key;
        _displayName = name;
        IsClosable = closable;
        FqdnShortener = fqdnShortener;
        _drawerEnabled = settings.GetOpenDetailsOnClick("analyze");
        // The drawer tabs' keys are the ones the stored field choices go by (drawer.vuln.*, ...).
        string[] Group(params string[] names) => NessusDataStore.ColumnGroups.Where(g => names.Contains(g.Name)).SelectMany(g => g.Columns).ToArray();
        VulnerabilityTab = new DrawerTabViewModel("Vulnerability", "vuln", settings) { Columns = Group("Host", "Plugin", "Dates") };
        RiskTab = new DrawerTabViewModel("Risk", "risk", settings) { Columns = Group("Severity", "Threat", "Compliance") };
        PoamTab = new DrawerTabViewModel("POA&M", "poam", settings) { Columns = Group("POA&M and remediation") };
        // A popped-out view is on screen in its own window, whichever page the main window shows.
        _refresh = activity.Create("Analyze", RefreshAsync, () => IsPoppedOut);
        WeakReferenceMessenger.Default.Register<TableUpdatedMessage>(this, (_, m) => { if (m.TableName == "_dtVulns") _refresh.Request(); });
        _refresh.Request();
    }

    private Task RefreshAsync()
    {
        FindingsView = new DataView(_coordinator.Nessus._dtVulns);
        return Task.CompletedTask;
    }

    /// <summary>Opens the drawer on <paramref name="row"/> when opening details on click is on.</summary>
    public void OpenRow(DataRowView row)
    {
        if (!DrawerEnabled)
            return;
        VulnerabilityTab.SetRow(row);
        RiskTab.SetRow(row);
        PoamTab.SetRow(row);
        string? G(string c) => row.Row.Table.Columns.Contains(c) ? row[c]?.ToString() : null;
        var host = G(VulnColumns.Hostname) is { Length: > 0 } h ? h : G(VulnColumns.HostIP);
        DrawerTitle = string.IsNullOrWhiteSpace(host) ? G(VulnColumns.PluginName) : $"{host} — {G(VulnColumns.PluginName)}";
        IsDrawerOpen = true;
    }

    [RelayCommand]
    private void CloseDrawer() => IsDrawerOpen = false;

    [RelayCommand]
    private void Close() => RequestClose?.Invoke();

    [RelayCommand]
    private Task Rename() => RequestRename?.Invoke() ?? Task.CompletedTask;

    public void Cleanup() => WeakReferenceMessenger.Default.UnregisterAll(this);

    partial void OnDrawerEnabledChanged(bool value)
    {
        _settings.SetOpenDetailsOnClick("analyze", value);
        if (!value) IsDrawerOpen = false;
    }
}
