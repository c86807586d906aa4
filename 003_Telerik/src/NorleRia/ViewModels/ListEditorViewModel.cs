using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.Messages;
using NorleRia.Models;
using NorleRia.Services;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;

namespace NorleRia.ViewModels;

/// <summary>
/// The list editor behind the Ports List and the Software List: a JSON file of entries (New,
/// Load, recent files, auto-load on startup) or the list of the baseline open in Files &gt;
/// Baseline (Use Baseline); the loaded scans' add and remove flags and reviews; the edit drawer;
/// bulk update; mark removed, restore and delete. Every edit is saved at once.
/// </summary>
public abstract partial class ListEditorViewModel<TEntry> : BaseViewModel where TEntry : ObservableObject, IListEntry, new()
{
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    private readonly ISettingsService _settings;
    private readonly IFileService _files;
    private readonly IBaselineDialogService _dialogs;
    private readonly IInventoryScanProvider _scans;
    protected readonly BaselineEditorViewModel Baseline;
    // Set while entries are loaded or edited in a batch, so each change doesn't save on its own.
    private bool _quiet;

    protected ListEditorViewModel(ISettingsService settings, IFileService files, IBaselineDialogService dialogs,
        IInventoryScanProvider scans, BaselineEditorViewModel baseline)
    {
        _settings = settings;
        _files = files;
        _dialogs = dialogs;
        _scans = scans;
        Baseline = baseline;
        Entries.CollectionChanged += OnEntriesChanged;
        baseline.PropertyChanged += (_, _) => OnOptionsChanged();
        SelectedEntries.CollectionChanged += (_, _) => { OpenBulkUpdateCommand.NotifyCanExecuteChanged(); RemoveCheckedCommand.NotifyCanExecuteChanged(); };
        PropertyChanged += (_, e) => { if (e.PropertyName == nameof(IsBusy)) OnPropertyChanged(nameof(FileControlsEnabled)); };
        // The scans behind the flags change with the vulnerabilities table (the messenger holds this weakly).
        WeakReferenceMessenger.Default.Register<TableUpdatedMessage>(this, (_, m) =>
        {
            if (m.TableName == "_dtVulns") MainThread.BeginInvokeOnMainThread(RecomputeFlags);
        });

        _quiet = true;
        LoadOnStartup = settings.GetLoadOnStartup(ListKey);
        _quiet = false;
        RefreshRecentFiles();
        // Auto-load opens the most recent list again, as a new start would.
        if (LoadOnStartup && RecentFiles.FirstOrDefault() is { } last)
            LoadFile(last);
        RecomputeFlags();
    }

    /// <summary>The settings key of the list's recent files and auto-load switch.</summary>
    protected abstract string ListKey { get; }
    protected abstract string DefaultFileName { get; }
    /// <summary>The entry noun, singular and plural ("port entry", "port entries").</summary>
    protected abstract (string One, string Many) Noun { get; }
    /// <summary>The name shown for an entry; blank when it has none.</summary>
    protected abstract string NameOf(TEntry entry);
    /// <summary>The key an entry and a scanned item are matched on.</summary>
    protected abstract string KeyOf(TEntry entry);
    /// <summary>The loaded scans' items as new entries.</summary>
    protected abstract IEnumerable<TEntry> Scanned(IInventoryScanProvider scans);
    protected abstract IEnumerable<TEntry> ReadBaseline(BaselineDocument document);
    protected abstract void WriteBaseline(BaselineDocument document, IEnumerable<TEntry> entries);
    protected abstract IEnumerable<BulkFieldViewModel> BulkFields();
    protected abstract void ApplyBulkField(TEntry entry, BulkFieldViewModel field);
    /// <summary>The drawer's choices may have changed: the entries loaded or changed, the baseline changed, or an entry opens.</summary>
    protected virtual void OnOptionsChanged() { }

    public ObservableCollection<TEntry> Entries { get; } = [];
    /// <summary>The checked entries the bulk actions work on, apart from the one in the drawer.</summary>
    public ObservableCollection<object> SelectedEntries { get; } = [];
    public ObservableCollection<string> RecentFiles { get; } = [];

    [ObservableProperty] private string? _currentFile;
    [ObservableProperty] private string? _selectedRecentFile;
    [ObservableProperty] private bool _loadOnStartup;
    [ObservableProperty] private bool _useBaseline;
    [ObservableProperty] private string _status = string.Empty;
    [ObservableProperty] private string _addFlagText = string.Empty;
    [ObservableProperty] private bool _addFlagVisible;
    [ObservableProperty] private string _removeFlagText = string.Empty;
    [ObservableProperty] private bool _removeFlagVisible;
    [ObservableProperty] private bool _drawerOpen;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(MarkRemovedCommand), nameof(RestoreSelectedCommand), nameof(DeleteSelectedCommand))]
    private TEntry? _selectedEntry;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BulkUpdateOpen))]
    private ListBulkUpdateViewModel? _bulkUpdate;

    public bool BulkUpdateOpen => BulkUpdate is not null;
    public bool FileControlsEnabled => !IsBusy;

    /// <summary>True when edits have somewhere to go: a list file, or the open baseline.</summary>
    private bool HasList => UseBaseline ? Baseline.Document is not null : CurrentFile is not null;
    private bool HasSelection() => SelectedEntries.Count > 0;
    private bool HasEntry() => SelectedEntry is not null;
    private string Count(int n) => $"{n} {(n == 1 ? Noun.One : Noun.Many)}";

    [RelayCommand]
    private async Task NewListAsync()
    {
        var path = await _files.SaveJsonAsync(DefaultFileName, "[]"u8.ToArray());
        if (string.IsNullOrEmpty(path)) return;
        UseBaseline = false;
        LoadFile(path);
    }

    [RelayCommand]
    private async Task LoadAsync()
    {
        var path = await _files.PickJsonFileAsync();
        if (string.IsNullOrEmpty(path)) return;
        UseBaseline = false;
        LoadFile(path);
    }

    /// <summary>Opens a list file; one that can't be read leaves the list as it was.</summary>
    public void LoadFile(string path)
    {
        List<TEntry> entries;
        try
        {
            entries = JsonSerializer.Deserialize<List<TEntry>>(File.ReadAllText(path), Json) ?? [];
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            Status = $"Could not read {Path.GetFileName(path)}: {ex.Message}";
            return;
        }
        CurrentFile = path;
        Replace(entries);
        _settings.AddRecentFile(ListKey, path);
        RefreshRecentFiles();
        Status = $"{Count(entries.Count)} in {Path.GetFileName(path)}";
    }

    private void RefreshRecentFiles()
    {
        _quiet = true;
        RecentFiles.Clear();
        foreach (var path in _settings.GetRecentFiles(ListKey)) RecentFiles.Add(path);
        SelectedRecentFile = CurrentFile;
        _quiet = false;
    }

    partial void OnSelectedRecentFileChanged(string? value)
    {
        if (!_quiet && value is not null && value != CurrentFile) LoadFile(value);
    }

    partial void OnLoadOnStartupChanged(bool value)
    {
        if (!_quiet) _settings.SetLoadOnStartup(ListKey, value);
    }

    partial void OnUseBaselineChanged(bool value)
    {
        if (!value)
        {
            if (CurrentFile is { } path) LoadFile(path); else Replace([]);
            return;
        }
        if (Baseline.Document is not { } document)
        {
            Status = "Open a baseline in Files > Baseline to use its list.";
            Replace([]);
            return;
        }
        Replace(ReadBaseline(document));
        Status = $"{Count(Entries.Count)} in the baseline";
    }

    private void Replace(IEnumerable<TEntry> entries)
    {
        _quiet = true;
        CloseDrawer();
        SelectedEntries.Clear();
        Entries.Clear();
        foreach (var entry in entries) Entries.Add(entry);
        _quiet = false;
        RecomputeFlags();
        OnOptionsChanged();
    }

    private void OnEntriesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (INotifyPropertyChanged entry in e.OldItems ?? Array.Empty<object>()) entry.PropertyChanged -= OnEntryChanged;
        foreach (INotifyPropertyChanged entry in e.NewItems ?? Array.Empty<object>()) entry.PropertyChanged += OnEntryChanged;
        Save();
    }

    private void OnEntryChanged(object? sender, PropertyChangedEventArgs e) => Save();

    /// <summary>Writes the list to its file, or into the baseline, which saves itself.</summary>
    private void Save()
    {
        if (_quiet) return;
        if (UseBaseline)
        {
            if (Baseline.Document is not { } document) return;
            WriteBaseline(document, Entries);
            Baseline.IsDirty = true;
            _ = Baseline.FlushPendingSaveAsync();
        }
        else if (CurrentFile is { } path)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(Entries, Json));
        }
        RecomputeFlags();
        OnOptionsChanged();
    }

    /// <summary>Runs a change to many entries, then saves once.</summary>
    private void Batch(Action change)
    {
        _quiet = true;
        try { change(); }
        finally { _quiet = false; }
        Save();
    }

    /// <summary>Counts the scanned items the list lacks and the scan-found entries the scans no longer report.</summary>
    private void RecomputeFlags()
    {
        var scanned = Scanned(_scans).Select(KeyOf).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var listed = Entries.Select(KeyOf).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var add = HasList ? scanned.Count(k => !listed.Contains(k)) : 0;
        var remove = scanned.Count == 0 ? 0 : GoneFromScans(scanned).Count;
        AddFlagText = $"{add} new in scans";
        AddFlagVisible = add > 0;
        RemoveFlagText = $"{remove} gone from scans";
        RemoveFlagVisible = remove > 0;
    }

    private List<TEntry> GoneFromScans(HashSet<string> scanned) =>
        Entries.Where(e => e.IdentifiedByScan && !e.DateRemoved.HasValue && !scanned.Contains(KeyOf(e))).ToList();

    /// <summary>
    /// Adds the scanned items the list lacks, after a review of them unless
    /// <paramref name="skipReview"/>.
    /// </summary>
    [RelayCommand]
    private async Task AddItemsAsync(bool skipReview)
    {
        if (!HasList) { Status = "Create or load a list first."; return; }
        var listed = Entries.Select(KeyOf).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var candidates = Scanned(_scans).Where(e => !listed.Contains(KeyOf(e))).ToList();
        if (candidates.Count == 0) { Status = "Everything scanned is already on the list."; return; }
        if (!skipReview && !await _dialogs.ConfirmAsync("Add from Scan",
                $"{Count(candidates.Count)} in the loaded scans are not on the list: {string.Join(", ", candidates.Select(NameOf))}. Add them?",
                "Add", "Cancel"))
            return;
        var today = DateTime.Today;
        Batch(() =>
        {
            foreach (var entry in candidates)
            {
                entry.IdentifiedByScan = true;
                entry.DateAdded = today;
                Entries.Add(entry);
            }
        });
        Status = $"Added {Count(candidates.Count)} from the scans.";
    }

    /// <summary>Marks removed the scan-found entries the loaded scans no longer report.</summary>
    [RelayCommand]
    private async Task RemoveItemsAsync()
    {
        if (!HasList) { Status = "Create or load a list first."; return; }
        var scanned = Scanned(_scans).Select(KeyOf).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var gone = scanned.Count == 0 ? [] : GoneFromScans(scanned);
        if (gone.Count == 0) { Status = "Nothing to remove — all scan-identified entries are still present."; return; }
        if (!await _dialogs.ConfirmAsync("Remove from Scan",
                $"{Count(gone.Count)} are no longer in the loaded scans: {string.Join(", ", gone.Select(NameOf))}. Mark them removed?",
                "Mark Removed", "Cancel"))
            return;
        var today = DateTime.Today;
        Batch(() => { foreach (var entry in gone) entry.DateRemoved = today; });
        Status = $"Marked {Count(gone.Count)} removed.";
    }

    [RelayCommand]
    private async Task AddBlankRowAsync()
    {
        if (!HasList) { Status = "Create or load a list first."; return; }
        var entry = NewBlank();
        entry.DateAdded = DateTime.Today;
        Entries.Add(entry);
        await OpenItem(entry);
    }

    /// <summary>A hand-added entry: not found by a scan, its text fields blank to fill in.</summary>
    protected abstract TEntry NewBlank();

    /// <summary>Shows <paramref name="entry"/> in the edit drawer.</summary>
    public Task OpenItem(TEntry entry)
    {
        OnOptionsChanged();
        SelectedEntry = entry;
        DrawerOpen = true;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void CloseDrawer()
    {
        DrawerOpen = false;
        SelectedEntry = null;
    }

    /// <summary>Copies the grid's selection into <paramref name="target"/>.</summary>
    public void SetSelectedEntries(IList target, IList source)
    {
        foreach (var item in target.Cast<object>().Where(i => !source.Contains(i)).ToList()) target.Remove(item);
        foreach (var item in source.Cast<object>().Where(i => !target.Contains(i)).ToList()) target.Add(item);
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void OpenBulkUpdate()
    {
        var rows = SelectedEntries.OfType<TEntry>().ToList();
        if (rows.Count == 0) return;
        BulkUpdate = new ListBulkUpdateViewModel($"Update {Noun.Many}", $"{rows.Count} selected", BulkFields(),
            fields =>
            {
                Batch(() => { foreach (var row in rows) foreach (var field in fields) ApplyBulkField(row, field); });
                Status = $"Updated {Count(rows.Count)}.";
            },
            () => BulkUpdate = null);
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task RemoveCheckedAsync()
    {
        var rows = SelectedEntries.OfType<TEntry>().ToList();
        if (rows.Count == 0) return;
        if (!await _dialogs.ConfirmAsync("Remove", $"Remove {Count(rows.Count)} from the list? This deletes them outright — use the drawer's Mark Removed to keep the history instead.",
                "Remove", "Cancel"))
            return;
        if (SelectedEntry is { } open && rows.Contains(open)) CloseDrawer();
        SelectedEntries.Clear();
        Batch(() => { foreach (var row in rows) Entries.Remove(row); });
        Status = $"Removed {Count(rows.Count)}.";
    }

    [RelayCommand(CanExecute = nameof(HasEntry))]
    private void MarkRemoved() => SelectedEntry!.DateRemoved = DateTime.Today;

    [RelayCommand(CanExecute = nameof(HasEntry))]
    private void RestoreSelected() => SelectedEntry!.DateRemoved = null;

    [RelayCommand(CanExecute = nameof(HasEntry))]
    private async Task DeleteSelectedAsync()
    {
        var entry = SelectedEntry!;
        // A blank name falls back to a generic label so the prompt never reads with an empty name.
        var name = NameOf(entry);
        var label = string.IsNullOrWhiteSpace(name) ? "this entry" : name;
        if (!await _dialogs.ConfirmAsync("Delete Entry", $"Permanently delete {label} from the list?", "Yes", "No"))
            return;
        CloseDrawer();
        SelectedEntries.Remove(entry);
        Entries.Remove(entry);
    }
}
