/*
 * Keeps a picker slot's selected path and recent-path list in step with state read and changed
 * through the delegates passed to the constructor. Refresh reads the current path and history,
 * drops blank entries, trims and de-duplicates them case-insensitively, puts the current path
 * first if it is missing, then edits History in place and sets Current. Choosing a path through
 * Current loads it on the main thread, while Unload unloads. Both run Refresh in a finally block,
 * so the slot rereads state even when the delegate throws.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;

namespace NorleRia.ViewModels;

/// <summary>
/// One reference file picker slot: the current file plus its history
/// of recently used paths, with load and unload actions.
/// </summary>
public sealed partial class ReferenceFileSlot : ObservableObject
{
    private readonly Func<string?> _readCurrent;
    private readonly Func<IEnumerable<string>> _readHistory;
    private readonly Func<string, Task> _load;
    private readonly Func<Task> _unload;
    /// <summary>
    /// True only while Refresh runs, so its own assignment to Current does not start a load.
    /// </summary>
    private bool _syncing;

    public ObservableCollection<string> History { get; } = new();

    public ReferenceFileSlot(
        string title,
        Func<string?> readCurrent,
        Func<IEnumerable<string>> readHistory,
        Func<string, Task> load,
        Func<Task> unload)
    {
        Title = title;
        _readCurrent = readCurrent;
        _readHistory = readHistory;
        _load = load;
        _unload = unload;
    }

    public string Title { get; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanUnload))]
    private string? _current;

    [RelayCommand]
    private async Task Unload()
    {
        try { await _unload(); }
        finally { Refresh(); }
    }

    public bool CanUnload => !string.IsNullOrWhiteSpace(Current);

    /// <summary>Pull the current path and history into the slot.</summary>
    public void Refresh()
    {
        _syncing = true;
        try
        {
            var path = Normalize(_readCurrent());
            var mru = _readHistory()
                .Select(Normalize).Where(p => p != null).Select(p => p!)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // Example: current " b " and history ["a", "A", ""] give mru ["a"]; "b" is absent, so
            // the list becomes ["b", "a"].
            if (path != null
                && !mru.Contains(path, StringComparer.OrdinalIgnoreCase))
            {
                mru.Insert(0, path);
            }

            SyncHistory(mru);
            Current = path;
        }
        finally { _syncing = false; }
    }

    /// <summary>
    /// Changes History with Remove, Insert and Move rather than replacing it, so bound views get
    /// item-level change notifications.
    /// </summary>
    private void SyncHistory(IReadOnlyList<string> desired)
    {
        // Remove stale.
        for (var i = History.Count - 1; i >= 0; i--)
        {
            if (!desired.Contains(History[i], StringComparer.OrdinalIgnoreCase))
            {
                History.RemoveAt(i);
            }
        }

        // Reorder / insert to match desired.
        for (var i = 0; i < desired.Count; i++)
        {
            var idx = History.IndexOf(desired[i]);
            if (idx < 0)
            {
                // Clamped because History can be shorter than i while items are still being added.
                History.Insert(Math.Min(i, History.Count), desired[i]);
            }
            else if (idx != i)
            {
                History.Move(idx, Math.Min(i, History.Count - 1));
            }
        }
    }

    private static string? Normalize(string? path) =>
        string.IsNullOrWhiteSpace(path) ? null : path.Trim();

    partial void OnCurrentChanged(string? value)
    {
        // Ignores the assignment made by Refresh itself.
        if (_syncing) return;

        if (string.IsNullOrWhiteSpace(value))
        {
            // A cleared selection does not call unload; it only rereads the slot's state.
            MainThread.BeginInvokeOnMainThread(Refresh);
            return;
        }

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try { await _load(value!); }
            finally { Refresh(); }
        });
    }
}
