/*
 * Collects assessment-procedure results from five sources through a picker dialog and feeds the
 * chosen ones into one shared TrComposition. The visible Entries are rebuilt from that composition
 * whenever priorities, filters, the character limit or membership change. Opening a source first
 * checks its preconditions, parses a CSV when needed, fills Candidates and then opens the picker.
 * Committing hands the pending source, the chosen records, the checklist statuses and the current
 * priority order to the composition. Priority rows are saved to settings and trigger a rebuild on
 * each change, except while they are being loaded.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>
/// Create TR Import tab: composes a `TestResultImport.xlsx` from several
/// sources following the configured AP priority order.
/// </summary>
public partial class CreateTrImportViewModel : ObservableObject
{
    private readonly TestResultDataService _trData;
    private readonly ApOfflineFileService _offlineFiles;
    private readonly IEmassKitSettings _settings;
    private readonly IFileDialogService _dialogs;
    private readonly ChecklistDataAccess _checklist;

    public ObservableCollection<TrImportEntry> Entries { get; } = new();
    /// <summary>
    /// Typed as object so a multi-select binding can fill it; RemoveSelected takes only the
    /// TrImportEntry items out of it.
    /// </summary>
    public ObservableCollection<object> SelectedEntries { get; } = new();

    /// <summary>
    /// The order of these rows becomes the PriorityConfig that is saved to settings and passed to
    /// the composition on every commit, rebuild and recalculation.
    /// </summary>
    public ObservableCollection<PriorityRow> Priorities { get; } = new();

    /// <summary>Candidate assessment procedures shown in the source picker dialog.</summary>
    public ObservableCollection<TrCandidateItem> Candidates { get; } = new();

    /// <summary>The currently-highlighted rows in the picker (multi-select).</summary>
    public ObservableCollection<object> CandidateSelection { get; } = new();

    [ObservableProperty] private string? _testedBy;
    [ObservableProperty] private DateTime _dateTested = DateTime.Today;
    /// <summary>
    /// Held as text; only a positive integer updates the composition (see
    /// OnCharacterLimitTextChanged), so other input leaves the previous limit in force.
    /// </summary>
    [ObservableProperty] private string _characterLimitText = "4000";
    [ObservableProperty] private bool _excludeInherited;
    [ObservableProperty] private DashboardState _charLimitDashboard;
    [ObservableProperty] private string _charLimitDetail = "Add records to compose test results.";

    [ObservableProperty] private bool _isPickerOpen;
    [ObservableProperty] private string _pickerTitle = string.Empty;
    [ObservableProperty] private string _pickerHeading = string.Empty;
    [ObservableProperty] private bool _pickerExcludeInherited;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private TrImportEntry? _selectedEntry;
    /// <summary>
    /// Source label of the open picker, or null when none is pending; while it is null
    /// CommitPickerAsync does nothing.
    /// </summary>
    private string? _pendingSource;
    /// <summary>
    /// Rows from the last successfully parsed CSV, kept so that re-populating CSV candidates (for
    /// example when the picker's inherited filter toggles) does not re-read the file.
    /// </summary>
    private IReadOnlyList<TrCandidateBuilder.CsvResultRow> _csvRows = Array.Empty<TrCandidateBuilder.CsvResultRow>();
    /// <summary>
    /// Holds which procedures are included; Entries is only a rebuilt view of it.
    /// </summary>
    private readonly TrComposition _composition = new();

    public CreateTrImportViewModel(
        TestResultDataService trData,
        ApOfflineFileService offlineFiles,
        IEmassKitSettings settings,
        IFileDialogService dialogs,
        ChecklistDataAccess checklist)
    {
        _trData = trData;
        _offlineFiles = offlineFiles;
        _settings = settings;
        _dialogs = dialogs;
        _checklist = checklist;
        // Rows are loaded under the save guard, so building the view model does not write settings
        // back.
        LoadPriorities(settings.LoadPriorityConfig());
    }
    /// <summary>
    /// True only while LoadPriorities adds rows, so property changes raised during setup neither
    /// save settings nor rebuild entries.
    /// </summary>
    private bool _suppressPrioritySave;

    private void LoadPriorities(PriorityConfig config)
    {
        _suppressPrioritySave = true;
        try
        {
            Priorities.Clear();
            foreach (var item in config.PriorityItems)
            {
                var row = new PriorityRow(item);
                // Each row's changes are forwarded to PriorityRowChanged, which saves the whole
                // order and rebuilds.
                row.PropertyChanged += PriorityRowChanged;
                Priorities.Add(row);
            }
        }
        finally { _suppressPrioritySave = false; }
    }

    private void PriorityRowChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_suppressPrioritySave)
        {
            return;
        }
        // Saves before rebuilding, so the stored config and the composition's view stay in step.
        SavePriorityConfig();
        RebuildEntries();
    }

    private PriorityConfig BuildPriorityConfig() => new()
    {
        PriorityItems = Priorities.Select(p => p.ToItem()).ToList(),
    };

    private void SavePriorityConfig() => _settings.SavePriorityConfig(BuildPriorityConfig());

    [RelayCommand] private void MovePriorityUp(PriorityRow row) => MovePriority(row, -1);
    [RelayCommand] private void MovePriorityDown(PriorityRow row) => MovePriority(row, 1);

    private void MovePriority(PriorityRow row, int direction)
    {
        var index = Priorities.IndexOf(row);
        var target = index + direction;
        // Example with three rows: moving the first row up gives target -1 and moving the last row
        // down gives target 3, equal to Count; both return unchanged. A row not in the list gives
        // index -1.
        if (index < 0 || target < 0 || target >= Priorities.Count)
        {
            return;
        }
        // Move, then save, then rebuild, so the new order is both persisted and applied to the
        // entries.
        Priorities.Move(index, target);
        SavePriorityConfig();
        RebuildEntries();
    }

    /// <summary>Invokes the appropriate source picker.</summary>
    [RelayCommand] private Task AddNonCompliantAsync() => OpenPickerAsync("Non-Compliant - Technical");
    [RelayCommand] private Task AddCompliantAsync() => OpenPickerAsync("Compliant - Technical");
    [RelayCommand] private Task AddApOfflineAsync() => OpenPickerAsync("AP Offline File");
    [RelayCommand] private Task AddPreviousAsync() => OpenPickerAsync("Previous - From TRExport");
    [RelayCommand] private Task AddCsvAsync() => OpenPickerAsync("CSV - Latest Results");

    private async Task OpenPickerAsync(string source)
    {
        // Per-source preconditions: the compliance sources need checklist data, AP Offline needs
        // loaded TR items and a configured path, and Previous/CSV need TR items. Any other label
        // passes straight through.
        switch (source)
        {
            case "Compliant - Technical":
            case "Non-Compliant - Technical":
                if (!_checklist.IsAvailable)
                {
                    await KitAlerts.ShowAsync("Checklist data not available", "Compliant/Non-Compliant sources are derived from checklist (CKL/CKLB) results, which this application has not provided.");
                    return;
                }
                break;
            case "AP Offline File":
                if (_trData.Items.Count == 0)
                {
                    await KitAlerts.ShowAsync("No AP Offline Data", "No AP data loaded. Please load a TR export and an AP Offline file before adding AP offline data.");
                    return;
                }
                if (string.IsNullOrEmpty(_settings.ApOfflinePath))
                {
                    await KitAlerts.ShowAsync("No AP Offline Data", "No AP Offline file is loaded. Please load an AP Offline file first.");
                    return;
                }
                break;
            case "Previous - From TRExport":
            case "CSV - Latest Results":
                if (_trData.Items.Count == 0)
                {
                    await KitAlerts.ShowAsync("No TR export loaded", "Load an eMASS TR export first.");
                    return;
                }
                break;
        }

        if (source == "CSV - Latest Results")
        {
            // A cancelled dialog returns without opening the picker.
            var path = await _dialogs.PickCsvFileAsync("Select results CSV");
            if (path is null)
            {
                return;
            }
            // _csvRows is assigned only when parsing succeeds, so a failed parse keeps the
            // previous rows and the picker stays closed.
            try { _csvRows = await CsvResultParser.ParseFileAsync(path); } catch (Exception ex) { await KitAlerts.ShowAsync("Error reading CSV", ex.Message); return; }
        }

        // The pending source is set only after every check has passed.
        _pendingSource = source;
        PickerTitle = "Add " + source;
        PickerHeading = source switch
        {
            "Compliant - Technical" => "A list of compliant assessment procedures based on loaded test results",
            "Non-Compliant - Technical" => "A list of non-compliant assessment procedures based on loaded test results",
            "AP Offline File" => "Results from the AP Offline file",
            "Previous - From TRExport" => "Results from previous assessments",
            "CSV - Latest Results" => "CSV assessment procedure results",
            _ => string.Empty,
        };

        // Candidates are filled before the picker opens, so it never shows an empty list first.
        await PopulateCandidatesAsync(source);
        IsPickerOpen = true;
    }

    private async Task PopulateCandidatesAsync(string source)
    {
        IsBusy = true;
        try
        {
            // Each builder gets the TR items and the picker's own inherited flag; the AP Offline
            // file is loaded again from its path on every populate.
            var list = source switch
            {
                "Compliant - Technical" => TrCandidateBuilder.FromComplianceStatus("Compliant", await _checklist.GetApRuleStatusesAsync(), _trData.Items, PickerExcludeInherited),
                "Non-Compliant - Technical" => TrCandidateBuilder.FromComplianceStatus("Non-Compliant", await _checklist.GetApRuleStatusesAsync(), _trData.Items, PickerExcludeInherited),
                "AP Offline File" => TrCandidateBuilder.FromApOffline(await _offlineFiles.LoadAsync(_settings.ApOfflinePath), _trData.Items, PickerExcludeInherited),
                "Previous - From TRExport" => TrCandidateBuilder.FromPrevious(_trData.Items, PickerExcludeInherited),
                "CSV - Latest Results" => TrCandidateBuilder.FromCsv(_csvRows, _trData.Items, PickerExcludeInherited),
                _ => new List<TrCandidateItem>(),
            };
            Candidates.Clear();
            foreach (var c in list)
            {
                Candidates.Add(c);
            }
            // The old selection refers to items no longer in Candidates, so it is cleared.
            CandidateSelection.Clear();
        }
        finally
        {
            // Resets busy even when a loader throws; the exception still reaches the caller.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Copies Candidates into a list, so later changes to the collection do not affect the records
    /// being committed.
    /// </summary>
    [RelayCommand] private Task PickerAddAllAsync() => CommitPickerAsync(Candidates.ToList());
    [RelayCommand] private Task PickerAddSelectedAsync()
    {
        // OfType skips any selection entry that is not a candidate item.
        var selected = CandidateSelection.OfType<TrCandidateItem>().ToList();
        return CommitPickerAsync(selected);
    }

    [RelayCommand]
    private void PickerCancel()
    {
        IsPickerOpen = false;
        // Only the pending source is cleared; Candidates stay until the next populate replaces
        // them.
        _pendingSource = null;
    }

    private async Task CommitPickerAsync(List<TrCandidateItem> records)
    {
        if (_pendingSource is null)
        {
            return;
        }
        // Without checklist data an empty status list is passed, and the records are still
        // committed.
        var statuses = _checklist.IsAvailable ? await _checklist.GetApRuleStatusesAsync() : Array.Empty<VelriLio.Maui.EmassKit.Abstractions.ApRuleStatus>();
        _composition.AddOrReplace(_pendingSource, records, statuses, BuildPriorityConfig());
        IsPickerOpen = false;
        _pendingSource = null;
        RebuildEntries();
    }

    /// <summary>
    /// Re-materialises <see cref="Entries"/> from the current composition,
    /// applying the "Exclude inherited records" filter and
    /// refreshing the brevity dashboard.
    /// </summary>
    private void RebuildEntries()
    {
        // The composition builds every entry; the inherited filter below applies only to what is
        // displayed.
        var all = _composition.BuildEntries(_trData.Items, BuildPriorityConfig(), TestedBy, DateTested);

        Entries.Clear();
        foreach (var e in all)
        {
            // Any Inherited value other than "Local" is hidden when the filter is on.
            if (ExcludeInherited && e.Inherited != "Local")
            {
                continue;
            }
            Entries.Add(e);
        }
        // The dashboard is given the unfiltered list, so hidden entries over the limit are still
        // reported.
        UpdateCharLimitDashboard(all);
    }

    private async Task RecalculateAsync()
    {
        var statuses = _checklist.IsAvailable ? await _checklist.GetApRuleStatusesAsync() : Array.Empty<VelriLio.Maui.EmassKit.Abstractions.ApRuleStatus>();
        // Re-evaluates the composition under the current limit and statuses before rebuilding the
        // view.
        _composition.Recalculate(statuses, BuildPriorityConfig());
        RebuildEntries();
    }

    private void UpdateCharLimitDashboard(List<TrImportEntry> allEntries)
    {
        if (allEntries.Count == 0)
        {
            CharLimitDashboard = DashboardState.None;
            CharLimitDetail = "Add records to compose test results.";
            return;
        }

        // Uses a strict comparison: with a limit of 4000, an entry of 4000 characters fits and one
        // of 4001 is listed.
        var over = allEntries.Where(e => e.CharacterCount > _composition.CharacterLimit).Select(e => e.ApAcronym).ToList();
        CharLimitDashboard = over.Count == 0 ? DashboardState.Compliant : DashboardState.NotCompliant;
        CharLimitDetail = over.Count == 0
            ? $"All test results fit within {_composition.CharacterLimit} characters."
            : "Over the character limit: " + string.Join(", ", over);
    }

    /// <summary>Removes a single row.</summary>
    [RelayCommand]
    private void RemoveEntry(TrImportEntry entry)
    {
        // An entry with no acronym removes nothing, but the view is still rebuilt.
        if (entry.ApAcronym is not null)
        {
            _composition.RemoveAp(entry.ApAcronym);
        }
        RebuildEntries();
    }

    [RelayCommand]
    private void RemoveSelected()
    {
        // Takes a snapshot first because the selection is cleared afterwards.
        foreach (var e in SelectedEntries.OfType<TrImportEntry>().ToList())
        {
            if (e.ApAcronym is not null)
            {
                _composition.RemoveAp(e.ApAcronym);
            }
        }
        SelectedEntries.Clear();
        RebuildEntries();
    }

    /// <summary>
    /// Writes the composed rows to a `.xlsx` file via
    /// <see cref="TrExportWriter"/> and saves it through the
    /// platform file-save picker.
    /// </summary>
    [RelayCommand]
    private async Task ExportAsync()
    {
        // This checks the displayed Entries, so when the inherited filter hides every row the
        // export stops here.
        if (Entries.Count == 0)
        {
            await KitAlerts.ShowAsync("Nothing to export", "Compose at least one test result first.");
            return;
        }

        IsBusy = true;
        try
        {
            // Rows are rebuilt from the composition without the display filter, so inherited
            // entries hidden on screen are still written.
            var rows = _composition.BuildEntries(_trData.Items, BuildPriorityConfig(), TestedBy, DateTested);
            // The stream is disposed once the save dialog has finished with it.
            using var stream = await TrExportWriter.WriteAsync(rows);
            await _dialogs.SaveFileAsync("TestResultImport.xlsx", stream);
        }
        catch (Exception ex)
        {
            await KitAlerts.ShowAsync("Export failed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    // ---- change forwarding --------------------------------------------

    partial void OnTestedByChanged(string? value)
    {
        // Only the displayed entries are updated here; later rebuilds take TestedBy from the
        // property, which includes any hidden entries.
        foreach (var e in Entries)
        {
            e.TestedBy = value;
        }
    }

    partial void OnDateTestedChanged(DateTime value)
    {
        // As with TestedBy, this updates only displayed rows, and each rebuild passes DateTested
        // in again.
        foreach (var e in Entries)
        {
            e.DateTested = value;
        }
    }

    partial void OnCharacterLimitTextChanged(string value)
    {
        // Example: "0", "-5" or "abc" are ignored and the previous limit stays.
        if (!int.TryParse(value, out var limit) || limit <= 0)
        {
            return;
        }
        _composition.CharacterLimit = limit;
        // Started without awaiting because the change hook is synchronous; the rebuild happens
        // when the statuses arrive.
        _ = RecalculateAsync();
    }

    partial void OnExcludeInheritedChanged(bool value) => RebuildEntries();

    partial void OnPickerExcludeInheritedChanged(bool value)
    {
        if (IsPickerOpen && _pendingSource is not null)
        {
            // Candidates are re-queried only while a picker is open for a known source.
            _ = PopulateCandidatesAsync(_pendingSource);
        }
    }
}
