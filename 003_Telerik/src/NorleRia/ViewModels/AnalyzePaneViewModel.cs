using System.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.DataStores;
using NorleRia.Helpers;
using NorleRia.Messages;
using NorleRia.Services;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.RemediationPlan.ViewModels;

namespace NorleRia.ViewModels;

/// <summary>
/// One findings view of the Analyze page: the loaded scans' findings in a grid whose layout is
/// saved under <see cref="PersistenceKey"/>, and a row's detail drawer, whose Remediation and
/// Exceptions tabs edit the row's finding in the plan and the baseline open on the Files page.
/// </summary>
public partial class AnalyzePaneViewModel : ObservableObject, IAnalyzeTab
{
    private readonly DataTableCoordinator _coordinator;
    private readonly ISettingsService _settings;
    private readonly ViewRefresh _refresh;
    private readonly BaselineEditorViewModel _baseline;
    /// <summary>The open row's plugin ID, the key of its plan entry and exception.</summary>
    private string? _findingId;
    /// <summary>The open row, which the drawer's tabs show.</summary>
    private DataRowView? _openRow;
    private bool _openingRow;
    private static readonly string[] ExceptionTypeValues = [ExceptionTypes.Documented, ExceptionTypes.FalsePositive, ExceptionTypes.Misleading, ExceptionTypes.NotDefined];

    [ObservableProperty] private string _displayName;
    [ObservableProperty] private bool _isPoppedOut;
    [ObservableProperty] private bool _isAggregated;
    [ObservableProperty] private bool _drawerEnabled;
    [ObservableProperty] private DataView? _findingsView;
    [ObservableProperty] private bool _isDrawerOpen;
    [ObservableProperty] private string? _drawerTitle;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowAddToPlan), nameof(ShowPlanFields), nameof(PlanSaveHint))]
    private RemediationItemRow? _planItem;
    [ObservableProperty] private string? _exceptionId;
    [ObservableProperty] private string? _exceptionType;
    [ObservableProperty] private string? _exceptionComment;
    [ObservableProperty] private string? _exceptionStatus;

    public string PersistenceKey { get; }
    public bool IsClosable { get; }
    public HostnameFqdnShortener FqdnShortener { get; }

    public DrawerTabViewModel VulnerabilityTab { get; }
    public DrawerTabViewModel RiskTab { get; }
    public DrawerTabViewModel PoamTab { get; }

    /// <summary>The Remediation Plan kit's editor: the plan loaded in Files › Remediation Plan.</summary>
    public RemediationPlanEditorViewModel PlanKit { get; }
    public bool ShowPlanHint => !PlanKit.HasFiles;
    public bool ShowAddToPlan => PlanKit.HasFiles && PlanItem is null;
    public bool ShowPlanFields => PlanItem is not null;
    public string PlanSaveHint => PlanItem is null ? "" : $"Edits save automatically to {PlanItem.FileName}.";
    /// <summary>The baseline editor's exception types.</summary>
    public IReadOnlyList<string> ExceptionTypeOptions => _baseline.ExceptionTypeDisplayOptions;

    /// <summary>Saves the grid's layout changes not yet written; set by the view when it can.</summary>
    public Func<CancellationToken, Task>? FlushLayout { get; set; }
    public Action? RequestClose { get; set; }
    public Func<Task>? RequestRename { get; set; }

    public AnalyzePaneViewModel(DataTableCoordinator coordinator, ISettingsService settings, string key, string name, ViewActivity activity, bool closable, HostnameFqdnShortener fqdnShortener,
        RemediationPlanEditorViewModel planKit, BaselineEditorViewModel baseline)
    {
        _coordinator = coordinator;
        _settings = settings;
        PersistenceKey = key;
        _displayName = name;
        IsClosable = closable;
        FqdnShortener = fqdnShortener;
        PlanKit = planKit;
        _baseline = baseline;
        // A plan loaded, closed or added to changes the entry the Remediation tab shows.
        planKit.PlansChanged += OnPlansChanged;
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
        // The open drawer's tabs show the row's values as they now stand; a row a reload dropped keeps its last ones.
        if (IsDrawerOpen && _openRow is { Row.RowState: not DataRowState.Detached } row) SetTabRows(row);
        return Task.CompletedTask;
    }

    private void SetTabRows(DataRowView row)
    {
        _openRow = row;
        VulnerabilityTab.SetRow(row);
        RiskTab.SetRow(row);
        PoamTab.SetRow(row);
    }

    /// <summary>Opens the drawer on <paramref name="row"/> when opening details on click is on.</summary>
    public void OpenRow(DataRowView row)
    {
        if (!DrawerEnabled)
            return;
        SetTabRows(row);
        string? G(string c) => row.Row.Table.Columns.Contains(c) ? row[c]?.ToString() : null;
        var host = G(VulnColumns.Hostname) is { Length: > 0 } h ? h : G(VulnColumns.HostIP);
        DrawerTitle = string.IsNullOrWhiteSpace(host) ? G(VulnColumns.PluginName) : $"{host} — {G(VulnColumns.PluginName)}";
        _findingId = G(VulnColumns.PluginIdNoUrl);
        RefreshPlanItem();
        // The Exceptions tab starts from the baseline's exception for the plugin, when it has one.
        var entry = _baseline.Document?.Exceptions.FirstOrDefault(e => string.Equals(e.Id?.Trim(), _findingId, StringComparison.OrdinalIgnoreCase));
        _openingRow = true;
        ExceptionId = _findingId;
        ExceptionType = entry is null ? null : ExceptionTypes.ToDisplay(entry.Type);
        ExceptionComment = entry?.Comment ?? "";
        _openingRow = false;
        ExceptionStatus = !_baseline.HasDocument ? NoBaseline : entry is null ? "" : $"Recorded in {_baseline.FileName}.";
        IsDrawerOpen = true;
    }

    private const string NoBaseline = "Open a baseline in Files > Baseline to record an exception.";

    private void OnPlansChanged(object? sender, PlansChangedEventArgs e)
    {
        if (e.Structural) RefreshPlanItem();
    }

    /// <summary>The plan's entry for <paramref name="id"/>, the one in the plan marked for new items first.</summary>
    internal static RemediationItemRow? PlanItemFor(RemediationPlanEditorViewModel planKit, string? id)
    {
        var rows = planKit.GetItemsForVulnId(id);
        return rows.FirstOrDefault(r => r.File.IsSaveTarget) ?? rows.FirstOrDefault();
    }

    /// <summary>The plan's entry for the row's finding.</summary>
    private void RefreshPlanItem()
    {
        PlanItem = PlanItemFor(PlanKit, _findingId);
        OnPropertyChanged(nameof(ShowPlanHint));
        OnPropertyChanged(nameof(ShowAddToPlan));
    }

    /// <summary>Creates the finding's entry in the plan marked 'New items here'; the kit saves it.</summary>
    [RelayCommand]
    private void AddToPlan() => PlanItem = PlanKit.GetOrCreateItem(_findingId);

    partial void OnExceptionTypeChanged(string? value) => SaveException();
    partial void OnExceptionCommentChanged(string? value) => SaveException();

    /// <summary>Records the exception in the open baseline, which saves itself.</summary>
    private void SaveException()
    {
        if (_openingRow || string.IsNullOrWhiteSpace(ExceptionId)) return;
        var type = ExceptionTypeValues.FirstOrDefault(t => ExceptionTypes.ToDisplay(t) == ExceptionType) ?? ExceptionTypes.NotDefined;
        ExceptionStatus = _baseline.AddException(new ExceptionEntry { Id = ExceptionId.Trim(), Type = type, Comment = ExceptionComment ?? "" })
            ? _baseline.StatusMessage
            : NoBaseline;
    }

    [RelayCommand]
    private void CloseDrawer() => IsDrawerOpen = false;

    [RelayCommand]
    private void Close() => RequestClose?.Invoke();

    [RelayCommand]
    private Task Rename() => RequestRename?.Invoke() ?? Task.CompletedTask;

    public void Cleanup()
    {
        WeakReferenceMessenger.Default.UnregisterAll(this);
        PlanKit.PlansChanged -= OnPlansChanged;
    }

    partial void OnDrawerEnabledChanged(bool value)
    {
        _settings.SetOpenDetailsOnClick("analyze", value);
        if (!value) IsDrawerOpen = false;
    }
}
