/*
 * Runs a page that imports an eMASS TR Export workbook, can lay an AP Offline JSON file over it,
 * and compares the results against checklist and POA&M data. Imports go through
 * TestResultDataService, whose DataChanged event rebuilds the filtered Items list and refreshes
 * both dashboards. POA&M changes refresh only the dashboards, and checklist changes ask the TR
 * service to recompute its fields. Settings hold the current paths, the recent-file lists and the
 * UI toggles. A successful TR import reapplies the saved offline file, and the offline editor
 * writes each row edit straight back to that file, then reapplies it when closed. Suppression
 * flags keep programmatic property writes from being handled as user actions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;
using System.Collections.ObjectModel;

namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>TR Export module: import TR Export + optional APOffline, compliance/POAM dashboards, status editing, drawer.</summary>
public partial class TrExportViewModel : ObservableObject {
    /// <summary>
    /// Shared store of imported test results. Items in this view model is only a filtered copy of
    /// its Items.
    /// </summary>
    private readonly TestResultDataService _trData;
    private readonly PoamDataService _poam;
    private readonly ApOfflineFileService _offlineFiles;
    private readonly IEmassKitSettings _settings;
    private readonly IFileDialogService _dialogs;
    private readonly ChecklistDataAccess _checklist;
    private readonly EmassKitOptions _options;

    /// <summary>
    /// Makes InitializeAsync do its work once per instance, so showing the tab again neither
    /// reloads nor re-reads recents.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Stays true while ReloadOfflineRowsAsync builds rows, so filling a row does not write it back
    /// to the file.
    /// </summary>
    private bool _suppressOfflinePersist;
    /// <summary>
    /// Both recent-picker flags are true only inside SetSelectedTrSuppressed and
    /// SetSelectedOfflineSuppressed. That tells the picker change hooks the value came from code.
    /// </summary>
    private bool _suppressTrRecentSelection;
    private bool _suppressOfflineRecentSelection;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _hasTrData;
    [ObservableProperty] private TestResultItem? _selectedItem;
    /// <summary>
    /// Set only in RefreshDashboardsAsync, to None, Ok or Warning.
    /// </summary>
    [ObservableProperty] private DashboardState _statusDashboard;
    [ObservableProperty] private DashboardState _poamDashboard;
    [ObservableProperty] private bool _isOfflineEditorOpen;
    [ObservableProperty] private bool _isAddApsOpen;
    [ObservableProperty] private bool _excludeInherited;
    [ObservableProperty] private bool _offlineSectionExpanded;

    // Recent-file picker bindings. Set programmatically by clear/new/auto-load (setting these is a no-op —
    // those paths call the load/clear commands directly); user picks of a recent drive the handlers below.
    [ObservableProperty] private string? _selectedRecentTrFile;
    [ObservableProperty] private string? _selectedRecentOfflineFile;

    public ObservableCollection<TestResultItem> Items { get; } = new();
    public ObservableCollection<string> TrRecentFiles { get; } = new();
    public ObservableCollection<string> ApOfflineRecentFiles { get; } = new();
    public ObservableCollection<ApOfflineEditorRow> OfflineRows { get; } = new();
    public ObservableCollection<TestResultItem> AddApCandidates { get; } = new();
    /// <summary>
    /// Typed as object to suit a multi-select binding. ConfirmAddApsAsync keeps only the
    /// TestResultItem entries.
    /// </summary>
    public ObservableCollection<object> AddApSelection { get; } = new();

    public static string[] FrequencyOptions { get; } = ApOfflineFileService.FrequencyOptions.ToArray();
    public static string[] StatusOptions { get; } = ApOfflineFileService.StatusOptions.ToArray();

    [ObservableProperty] private string _drawerTitle = string.Empty;
    [ObservableProperty] private string _statusDashboardDetail = "Load a TR export and checklist data to compare compliance statuses.";
    [ObservableProperty] private string _poamDashboardDetail = "Load a TR export and a POA&M to compare against POA&M state.";

    public TrExportViewModel(TestResultDataService trData, PoamDataService poam, ApOfflineFileService offlineFiles,
        IEmassKitSettings settings, IFileDialogService dialogs, ChecklistDataAccess checklist, EmassKitOptions options) {
        _trData = trData; _poam = poam; _offlineFiles = offlineFiles;
        _settings = settings; _dialogs = dialogs; _checklist = checklist; _options = options;
        // Writing the backing fields skips OnExcludeInheritedChanged and
        // OnOfflineSectionExpandedChanged. Construction therefore neither writes settings back nor
        // rebuilds Items before any data exists.
        _excludeInherited = settings.ExcludeInherited;
        _offlineSectionExpanded = settings.OfflineSectionExpanded;

        // The three drawer tabs share one settings object, each under its own key string.
        CurrentTab = new DrawerFieldsViewModel(settings, "tr.current");
        PreviousTab = new DrawerFieldsViewModel(settings, "tr.previous");
        OfflineTab = new DrawerFieldsViewModel(settings, "tr.offline");

        // The POA&M refresh is fired without awaiting it. The checklist change awaits the TR
        // service's recomputation instead of touching this view model.
        _trData.DataChanged += (_, _) => OnDataChanged();
        _poam.DataChanged += (_, _) => _ = RefreshDashboardsAsync();
        _checklist.DataChanged += async (_, _) => await _trData.RefreshComputedFieldsAsync();
    }

    public DrawerFieldsViewModel CurrentTab { get; }
    public DrawerFieldsViewModel PreviousTab { get; }
    public DrawerFieldsViewModel OfflineTab { get; }

    /// <summary>Programmatic recent-file selection — must not trigger the reload handler.</summary>
    private void SetSelectedTrSuppressed(string? path) {
        // The changed hook runs inside the property setter, so the flag must be raised before the
        // assignment and lowered after it.
        _suppressTrRecentSelection = true;
        SelectedRecentTrFile = path;
        _suppressTrRecentSelection = false;
    }

    private void SetSelectedOfflineSuppressed(string? path) {
        _suppressOfflineRecentSelection = true;
        SelectedRecentOfflineFile = path;
        _suppressOfflineRecentSelection = false;
    }

    public async Task InitializeAsync() {
        if (_initialized) return;
        _initialized = true;

        RefreshRecentFiles();

        // Data imported elsewhere before this tab was first shown is already in memory — just reflect it here.
        if (_trData.Items.Count > 0) {
            // Syncs the picker with the already-loaded file without reloading it.
            SetSelectedTrSuppressed(_trData.LoadedFilePath);
            OnDataChanged();
            return;
        }

        var path = _settings.TrExportPath;
        // Auto-load needs the setting on, a non-empty path and a file that still exists. Otherwise
        // the tab stays empty until the user picks a file.
        if (_settings.TrExportAutoLoad && !string.IsNullOrEmpty(path) && File.Exists(path))
            await LoadTrFileAsync(path);
    }

    private void OnDataChanged() {
        // Uses the unfiltered count, so HasTrData stays true even when ExcludeInherited hides
        // every row.
        HasTrData = _trData.Items.Count > 0;
        RebuildItems();
        _ = RefreshDashboardsAsync();
    }

    private void RebuildItems() {
        Items.Clear();
        foreach (var item in _trData.Items) {
            // The comparison is exact and ordinal: only items whose Inherited is "Local" survive
            // the filter. For example "local", "Inherited" or null are all dropped.
            if (ExcludeInherited && item.Inherited != "Local") continue;
            Items.Add(item);
        }
    }

    [RelayCommand] private async Task BrowseTrExportAsync() {
        var path = await _dialogs.PickExcelFileAsync("Import eMASS TR Export");
        if (path is null) return;
        await LoadTrFileAsync(path);
    }

    /// <summary>
    /// IsBusy covers both the import and the offline overlay, and the finally block clears it even
    /// when either throws.
    /// </summary>
    [RelayCommand] private async Task LoadTrFileAsync(string path) {
        IsBusy = true;
        try {
            var result = await _trData.ImportFromExcelAsync(path);
            if (!result.Success) {
                // A failed import forgets the path and removes it from the recent list, so the
                // same file is neither auto-loaded nor offered again.
                _settings.TrExportPath = string.Empty;
                _settings.RemoveTrRecentFile(path);
                RefreshRecentFiles();
                SetSelectedTrSuppressed(null);
                await KitAlerts.ShowAsync("Error loading eMASS TR Export",
                    result.Error ?? "Failed to load the Excel file. Please check the file and try again.");
                return;
            }

            // On success the path is recorded before the overlay, so a saved AP Offline file is
            // reapplied on top of the new import.
            _settings.TrExportPath = path;
            _settings.AddTrRecentFile(path);
            RefreshRecentFiles();
            SetSelectedTrSuppressed(path);

            // Auto-apply the most recently used APOffline file, if any.
            await ApplyApOfflineFromSettingsAsync();
        } finally { IsBusy = false; }
    }

    [RelayCommand] private void ClearTrExport() {
        // Only the current TR path is cleared. The recent list and the AP Offline path stay, so
        // the next import reapplies the overlay.
        _trData.Unload();
        _settings.TrExportPath = string.Empty;
        SetSelectedTrSuppressed(null);
    }

    [RelayCommand] private async Task BrowseApOfflineAsync() {
        var path = await _dialogs.PickJsonFileAsync("Select AP Offline file");
        if (path is null) return;
        await LoadApOfflineFileAsync(path);
    }

    [RelayCommand] private async Task LoadApOfflineFileAsync(string path) {
        // The path is saved and added to recents before existence is checked.
        // ApplyApOfflineFromSettingsAsync then shows an alert if the file is missing.
        _settings.ApOfflinePath = path;
        _settings.AddApOfflineRecentFile(path);
        RefreshRecentFiles();
        SetSelectedOfflineSuppressed(path);
        await ApplyApOfflineFromSettingsAsync();
    }

    [RelayCommand] private async Task ClearApOfflineAsync() {
        _settings.ApOfflinePath = string.Empty;
        SetSelectedOfflineSuppressed(null);
        // Revert to the master default values — restores the prior defaults that the offline file superseded.
        var trPath = _settings.TrExportPath;
        // Re-imports the TR file from disk. ApOfflinePath is now empty, so
        // ApplyApOfflineFromSettingsAsync returns early and no overlay is applied. If the TR file
        // is gone, the current data is left as it is.
        if (!string.IsNullOrEmpty(trPath) && File.Exists(trPath))
            await LoadTrFileAsync(trPath);
    }

    [RelayCommand] private async Task NewApOfflineFileAsync() {
        // The save dialog is given an empty stream only to choose a location. CreateNewAsync then
        // writes the file using the configured system name and ID, and the file loads like any
        // user-picked one.
        using var empty = new MemoryStream();
        var path = await _dialogs.SaveFileAsync("APOffline.json", empty);
        if (path is null) return;
        await _offlineFiles.CreateNewAsync(path, _options.SystemName, _options.EmassSystemId);
        await LoadApOfflineFileAsync(path);
    }

    private async Task ApplyApOfflineFromSettingsAsync() {
        var path = _settings.ApOfflinePath;
        // An empty path means no overlay and raises no alert. A missing file shows an alert but
        // leaves the setting in place.
        if (string.IsNullOrEmpty(path)) return;
        if (!File.Exists(path)) {
            await KitAlerts.ShowAsync("AP Offline file not found", path);
            return;
        }

        // Re-syncs the picker here because this method also runs after every TR import.
        SetSelectedOfflineSuppressed(path);
        var offlineData = await _offlineFiles.LoadAsync(path);
        _trData.ApplyApOffline(offlineData);
    }

    [RelayCommand] private async Task OpenOfflineEditorAsync() {
        // Every row edit writes to ApOfflinePath, so the editor cannot open without one.
        if (string.IsNullOrEmpty(_settings.ApOfflinePath)) {
            await KitAlerts.ShowAsync("No Offline File Loaded", "No offline file loaded. Please load an offline file to edit.");
            return;
        }
        await ReloadOfflineRowsAsync();
        IsOfflineEditorOpen = true;
    }

    [RelayCommand] private async Task CloseOfflineEditorAsync() {
        IsOfflineEditorOpen = false;
        OfflineRows.Clear();
        // Reapplying the file after closing makes the TR items reflect the edits made in the
        // editor.
        await ApplyApOfflineFromSettingsAsync();
    }

    private async Task ReloadOfflineRowsAsync() {
        _suppressOfflinePersist = true;
        try {
            OfflineRows.Clear();
            var entries = await _offlineFiles.LoadAsync(_settings.ApOfflinePath);
            // Maps each AP acronym to the first TR item carrying it, with ordinal matching. When
            // no item matches, the row gets a null linked item.
            var itemByAp = _trData.Items.Where(i => i.ApAcronym is not null)
                .GroupBy(i => i.ApAcronym!, StringComparer.Ordinal).ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);
            foreach (var entry in entries) {
                itemByAp.TryGetValue(entry.Ap ?? string.Empty, out var linked);
                var row = new ApOfflineEditorRow(entry, linked);
                // Subscribed here and removed in RemoveOfflineRowAsync.
                row.PropertyChanged += OfflineRowChanged;
                OfflineRows.Add(row);
            }
        } finally { _suppressOfflinePersist = false; }
    }

    private async void OfflineRowChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
        // Every property change on a row rewrites its whole entry in the file at once.
        if (_suppressOfflinePersist || sender is not ApOfflineEditorRow row) return;
        await _offlineFiles.AddOrUpdateAsync(_settings.ApOfflinePath, row.ToEntry());
    }

    [RelayCommand] private async Task RemoveOfflineRowAsync(ApOfflineEditorRow row) {
        // RemoveAsync is keyed by AP, so a row without one is left in place.
        if (row.Ap is null) return;
        await _offlineFiles.RemoveAsync(_settings.ApOfflinePath, row.Ap);
        row.PropertyChanged -= OfflineRowChanged;
        OfflineRows.Remove(row);
    }

    [RelayCommand] private void OpenAddAps() {
        // Candidates are TR items whose acronym is not yet an editor row. Items sharing an acronym
        // each appear: with items AC-1, AC-1 and AC-2 and an existing AC-2 row, both AC-1 items
        // are offered.
        var existing = new HashSet<string>(OfflineRows.Select(r => r.Ap).Where(ap => ap is not null)!, StringComparer.Ordinal);
        AddApCandidates.Clear();
        foreach (var item in _trData.Items)
            if (item.ApAcronym is not null && !existing.Contains(item.ApAcronym))
                AddApCandidates.Add(item);
        AddApSelection.Clear();
        IsAddApsOpen = true;
    }

    [RelayCommand] private async Task ConfirmAddApsAsync() {
        // New entries are seeded from the item's frequency, previous compliance status and
        // previous test results. The editor is then rebuilt so they show up with their linked
        // items.
        foreach (var item in AddApSelection.OfType<TestResultItem>().ToList()) {
            await _offlineFiles.AddOrUpdateAsync(_settings.ApOfflinePath, new ApOfflineEntry {
                Ap = item.ApAcronym, Frequency = item.Frequency, Status = item.PreviousComplianceStatus, DefaultResult = item.PreviousTestResults
            });
        }
        IsAddApsOpen = false;
        await ReloadOfflineRowsAsync();
    }

    [RelayCommand] private void CancelAddAps() => IsAddApsOpen = false;

    /// <summary>Compare current compliance vs previous results, and current compliance vs POA&M status.</summary>
    public async Task RefreshDashboardsAsync() {
        // Needs both TR items and checklist availability. The detail text says which one is
        // missing.
        if (_trData.Items.Count == 0 || !_checklist.IsAvailable) {
            StatusDashboard = DashboardState.None;
            StatusDashboardDetail = _checklist.IsAvailable ? "Load a TR export to compare compliance statuses." : "Checklist data is not available in this application.";
        } else {
            var mismatches = TrStatusChecks.ComplianceMismatches(_trData.Items);
            // No mismatches gives Ok. Otherwise it gives Warning, with the mismatches joined by
            // comma and space into the detail text.
            StatusDashboard = mismatches.Count == 0 ? DashboardState.Ok : DashboardState.Warning;
            StatusDashboardDetail = mismatches.Count == 0
                ? "All current compliance statuses match the previous results."
                : "Compliance status changed for: " + string.Join(", ", mismatches);
        }

        // Judged separately from the status check: it needs TR items and loaded POA&M data.
        if (_trData.Items.Count == 0 || !_poam.HasData) {
            PoamDashboard = DashboardState.None;
            PoamDashboardDetail = "Load a TR export and a POA&M to compare against POA&M state.";
        } else {
            var conflicts = TrStatusChecks.PoamMismatches(_trData.Items, _poam);
            PoamDashboard = conflicts.Count == 0 ? DashboardState.Ok : DashboardState.Warning;
            PoamDashboardDetail = conflicts.Count == 0
                ? "No conflicts between previous compliance and POA&M status."
                : "POA&M state conflicts with previous compliance for: " + string.Join(", ", conflicts);
        }

        await Task.CompletedTask;
    }

    public void PopulateDrawer(TestResultItem item) {
        // The title shows the AP acronym followed by the CCI in parentheses.
        DrawerTitle = $"{item.ApAcronym}  ({item.Cci})";

        // Each tab gets label and value pairs. Dates use the M/d/yyyy format, and a null date
        // passes null.
        CurrentTab.SetFields(new[] {
            ("AP Acronym", item.ApAcronym), ("Control Acronym", item.ControlAcronym), ("Control Family", item.ControlFamily),
            ("CCI", item.Cci), ("Inherited", item.Inherited), ("Compliance Status", item.ComplianceStatus),
            ("Date Tested", item.DateTested?.ToString("M/d/yyyy")), ("Tested By", item.TestedBy), ("Test Results", item.TestResults),
            ("POA&M Status", item.PoamStatus), ("Matches Previous?", item.ComplianceMatchesPrevious),
            ("Control Information", item.ControlInformation), ("Control Implementation Status", item.ControlImplementationStatus),
            ("Security Control Designation", item.SecurityControlDesignation), ("Control Implementation Narrative", item.ControlImplementationNarrative),
            ("CCI Definition", item.CciDefinition), ("Implementation Guidance", item.ImplementationGuidance),
            ("Assessment Procedures", item.AssessmentProcedures),
        });

        PreviousTab.SetFields(new[] {
            ("(Previous) Compliance Status", item.PreviousComplianceStatus), ("(Previous) Date Tested", item.PreviousDateTested?.ToString("M/d/yyyy")),
            ("(Previous) Tested By", item.PreviousTestedBy), ("(Previous) Test Results", item.PreviousTestResults),
        });

        OfflineTab.SetFields(new[] {
            ("Frequency", item.Frequency), ("Offline Status", item.OfflineStatus), ("Offline Default Test Result", item.OfflineDefaultTestResult),
            ("Due for Test?", item.DueForTest), ("Offline Comments", item.OfflineComments),
        });
    }

    [RelayCommand] private Task ShowStatusDetailAsync() => KitAlerts.ShowAsync("Compliance Status Check", StatusDashboardDetail);

    [RelayCommand] private Task ShowPoamDetailAsync() => KitAlerts.ShowAsync("POA&M Check", PoamDashboardDetail);

    /// <summary>
    /// Only raises CreateTestResultsRequested; whatever subscribes does the actual work.
    /// </summary>
    [RelayCommand] private void CreateTestResults() => CreateTestResultsRequested?.Invoke(this, EventArgs.Empty);
    public event EventHandler? CreateTestResultsRequested;

    /// <summary>
    /// Rebuilds both picker lists from settings in the order settings returns them.
    /// </summary>
    private void RefreshRecentFiles() {
        TrRecentFiles.Clear();
        foreach (var path in _settings.TrRecentFiles) TrRecentFiles.Add(path);
        ApOfflineRecentFiles.Clear();
        foreach (var path in _settings.ApOfflineRecentFiles) ApOfflineRecentFiles.Add(path);
    }

    partial void OnExcludeInheritedChanged(bool value) {
        // Saves the toggle and refilters Items. The dashboards are not recomputed because they
        // read the unfiltered data.
        _settings.ExcludeInherited = value;
        RebuildItems();
    }
    partial void OnOfflineSectionExpandedChanged(bool value) => _settings.OfflineSectionExpanded = value;

    partial void OnSelectedRecentTrFileChanged(string? value) {
        // Null or empty values are ignored, so clearing the picker never starts a load.
        if (_suppressTrRecentSelection || string.IsNullOrEmpty(value)) return;
        var path = value;
        // Copies the value into a local, then queues the load on the main thread instead of
        // awaiting it inside the setter.
        MainThread.BeginInvokeOnMainThread(async () => await LoadTrFileAsync(path));
    }

    partial void OnSelectedRecentOfflineFileChanged(string? value) {
        // Same guard as the TR picker: code-driven or empty values do not trigger a load.
        if (_suppressOfflineRecentSelection || string.IsNullOrEmpty(value)) return;
        var path = value;
        MainThread.BeginInvokeOnMainThread(async () => await LoadApOfflineFileAsync(path));
    }
}
