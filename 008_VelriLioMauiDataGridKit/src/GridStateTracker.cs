using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.Data;
using Telerik.Maui.Controls.DataGrid;
using VelriLio.Maui.DataGridKit.Models;
using VelriLio.Maui.DataGridKit.Stores;

namespace VelriLio.Maui.DataGridKit;

/// <summary>Attaches profile save/load behavior to a single Telerik DataGrid (Maui adapter).</summary>
internal sealed class GridStateTracker : IDisposable
{
    /// <summary>
    /// Debounce window for auto-saves: a burst of column width changes within 500 ms produces a
    /// single save, because each new change cancels the pending delay and restarts it.
    /// </summary>
    private static readonly TimeSpan DebounceDelay = TimeSpan.FromMilliseconds(500);
    /// <summary>
    /// Delay between the first and second apply of a profile, giving the grid time to finish
    /// regenerating or laying out columns before the state is applied again.
    /// </summary>
    private static readonly TimeSpan SettleAfterApply = TimeSpan.FromMilliseconds(600);

    private readonly RadDataGrid _grid;
    private readonly IGridStateStore _store;
    private readonly string _key;
    private System.Threading.CancellationTokenSource? _debounceCts;
    private bool _suspendCapture;
    private bool _initialLoadDone;
    private bool _initialLoadStarted;
    private bool _disposed;

    /// <summary>
    /// True while a rebind cycle is in flight. The save paths
    /// (<see cref="OnColumnPropertyChanged"/>, <see cref="OnDescriptorChanged"/>, <see cref="ScheduleSave"/>)
    /// are no-ops while this is set, preventing a transient empty snapshot (0 columns) from
    /// being captured immediately after ItemsSource is cleared and before the new source
    /// re-generates columns. The re-apply step calls ApplyProfileAsync once the grid
    /// columns are back, so the rebind cycle owns persistence until it settles.
    /// </summary>
    private volatile bool _rebinding;
    /// <summary>True once the first Apply pass has finished and change-tracking subscriptions are live.</summary>
    private volatile bool _initialApplyDone;
    /// <summary>
    /// Monotonic generation counter. Every new rebind cycle increments this; only the latest
    /// cycle's background task is allowed to call
    /// <see cref="ApplyProfileAsync(string,System.Threading.CancellationToken)"/>. Earlier
    /// background tasks notice a newer generation and bail out.
    /// </summary>
    private int _rebindGeneration;
    /// <summary>
    /// Set to true when a column or descriptor change has been recorded. OnGridUnloaded checks
    /// this instead of re-saving unconditionally, which prevents a redundant write when nothing
    /// has changed since the last save.
    /// </summary>
    private volatile bool _savePending;

    /// <summary>Snapshot of the grid's initial layout. Used by ResetToFactoryDefaultAsync.</summary>
    private GridState? _factoryDefault;

    /// <summary>
    /// The layout counts as settled only after the first apply pass has subscribed to changes and
    /// while no rebind cycle is running.
    /// </summary>
    internal bool IsLayoutSettled => _initialApplyDone && !_rebinding;

    public GridStateTracker(RadDataGrid grid, string key, IGridStateStore store)
    {
        _grid = grid ?? throw new ArgumentNullException(nameof(grid));
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _key = key ?? throw new ArgumentNullException(nameof(key));
        // Named profiles are stored under LayoutGroupKey, so several grids that are given the same
        // group key share their named profiles, while "__auto__" always stays under the per-grid
        // key.
        LayoutGroupKey = key;

        _grid.Loaded += OnGridLoaded;
        _grid.Unloaded += OnGridUnloaded;
        // When the grid is already inside a window, Loaded may have fired before this constructor
        // ran, so the initial load is started here; OnGridLoaded and this path both check
        // _initialLoadDone.
        if (IsAttachedToWindow(_grid))
        {
            // Do NOT subscribe in the constructor — the grid's own binding setters
            // may fire PropertyChanged before the first Apply pass, causing the tracker
            // to save a snapshot that the re-apply then loads back.
            _ = TryInitialLoadAsync();
        }
    }

    public RadDataGrid Grid => _grid;
    public string Key => _key;

    /// <summary>Stable id for cross-grid layout groups. Defaults to <see cref="Key"/>.</summary>
    public string LayoutGroupKey { get; set; }

    /// <summary>Optional provider of page-specific state, merged into the profile's <see cref="GridState.Extras"/> on save.</summary>
    public Func<IReadOnlyDictionary<string, string>?>? CaptureExtras { get; set; }

    /// <summary>Optional consumer of page-specific state. When set, replaces the generic grid apply for named profiles and is followed by a delayed grid apply.</summary>
    public Action<IReadOnlyDictionary<string, string>>? ApplyExtras { get; set; }

    /// <summary>
    /// Resolve the persistence key for a named profile. "__auto__" is per-grid (each grid owns its
    /// own working-state slot); fixed names are shared across all grids in the same container.
    /// </summary>
    private string KeyFor(string profile)
        => profile == "__auto__" ? _key : LayoutGroupKey;

    public async Task SaveProfileAsync(string profile, CancellationToken ct = default)
    {
        if (profile == "__auto__")
        {
            // The pending flag is cleared before the global suspend check, so a suspended
            // auto-save also stops OnGridUnloaded from flushing again.
            _savePending = false;
            if (GridPersistence.SuspendAutoSave)
                return;
        }
        var state = TelerikStateMapper.Capture(_grid);
        // Named profiles carry the captured grid state plus the page-specific extras.
        if (profile != "__auto__")
        {
            // Merge page-specific extras provided by the page.
            var pageExtras = CaptureExtras?.Invoke();
            // Page extras overwrite captured extras that have the same key; a null provider result
            // leaves the captured extras as they are.
            if (pageExtras != null)
                foreach (var kv in pageExtras)
                    state.Extras[kv.Key] = kv.Value;
        }
        await _store.SaveAsync(KeyFor(profile), profile, state, ct).ConfigureAwait(false);
    }

    public async Task ApplyProfileAsync(string profile, CancellationToken ct = default)
    {
        // While restore is suspended the grid keeps the layout it was built with.
        if (profile == "__auto__" && GridPersistence.SuspendRestore)
            return;
        var state = await _store.LoadAsync(KeyFor(profile), profile, ct).ConfigureAwait(false);
        if (state is null)
            return;

        // Only named profiles route through ApplyExtras; the "__auto__" working state always uses
        // the generic grid apply.
        var hasExtras = profile != "__auto__" && ApplyExtras is not null;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            try
            {
                // Setting _suspendCapture during the apply keeps the change events raised by the
                // apply itself from scheduling a save of the state being loaded.
                _suspendCapture = true;
                if (hasExtras)
                    ApplyExtras!(state.Extras);
                else
                    TelerikStateMapper.Apply(_grid, state);
            }
            finally
            {
                _suspendCapture = false;
            }
        }).ConfigureAwait(false);

        if (hasExtras)
        {
            // After the page has applied its extras, which may rebuild columns, the grid state is
            // applied again once things settle so that widths and descriptors land on the final
            // columns.
            await Task.Delay(SettleAfterApply, ct).ConfigureAwait(false);
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    _suspendCapture = true;
                    TelerikStateMapper.Apply(_grid, state);
                }
                finally
                {
                    _suspendCapture = false;
                }
            }).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Forces any pending debounced save to flush immediately. Cancels the pending
    /// debounce and saves the current grid state.
    /// </summary>
    public Task FlushAsync(CancellationToken ct = default)
    {
        // Cancelling only stops the delayed save from running; the save below captures the current
        // state right away.
        _debounceCts?.Cancel();
        return SaveProfileAsync("__auto__", ct);
    }

    /// <summary>
    /// Restore the RadDataGrid to the state it was in after the first initial binding
    /// (i.e. programmatic defaults before any user changes). Pauses change-tracking while
    /// applying so the reset itself doesn't enqueue a spurious save.
    /// </summary>
    public async Task ResetToFactoryDefaultAsync(CancellationToken ct = default)
    {
        // There is nothing to reset to until the initial load has taken a snapshot.
        if (_factoryDefault is null)
            return;

        var snapshot = _factoryDefault;
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            try
            {
                _suspendCapture = true;
                TelerikStateMapper.Apply(_grid, snapshot);
            }
            finally
            {
                _suspendCapture = false;
            }
        }).ConfigureAwait(false);

        // The stored working state is deleted after the reset, so the next load falls back to the
        // grid's own defaults instead of restoring the old layout.
        _debounceCts?.Cancel();
        await _store.DeleteAsync(_key, "__auto__", ct).ConfigureAwait(false);
    }

    private async void OnGridLoaded(object? sender, EventArgs e)
    {
        if (_initialLoadDone)
            return;

        // async void event handler: an exception thrown here cannot be caught by the caller.
        await TryInitialLoadAsync().ConfigureAwait(false);
    }

    private async Task TryInitialLoadAsync()
    {
        if (_initialLoadDone || _initialLoadStarted)
            return;
        _initialLoadStarted = true;

        // Columns may register after the Loaded event, so wait for the first column
        // (up to ~500ms) before capturing the factory default.
        for (int attempt = 0; attempt < 20 && _grid.Columns.Count == 0; attempt++)
            await Task.Delay(25).ConfigureAwait(false);

        // The flag is set before any await that touches the store, so a Loaded event that arrives
        // meanwhile returns early and does not start a second load.
        _initialLoadDone = true;

        // Capture the factory default BEFORE Apply so it reflects the grid's own defaults.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            try { _factoryDefault = TelerikStateMapper.Capture(_grid); }
            catch (Exception) { /* best-effort */ }
        }).ConfigureAwait(false);

        await ApplyProfileAsync("__auto__").ConfigureAwait(false);
        await Task.Delay(SettleAfterApply).ConfigureAwait(false);
        // Applied twice with a settle delay between, so columns that are generated late still
        // receive their saved widths and order.
        await ApplyProfileAsync("__auto__").ConfigureAwait(false);

        // Subscriptions are made only after both applies, so changes caused by restoring the
        // layout are never saved back.
        await MainThread.InvokeOnMainThreadAsync(SubscribeAll).ConfigureAwait(false);
        _initialApplyDone = true;
    }

    private async void OnGridUnloaded(object? sender, EventArgs e)
    {
        // Flushes only when a change is recorded and no apply or rebind owns the grid; otherwise a
        // half-built layout could be written on navigation.
        if (!_initialLoadDone || _suspendCapture || _rebinding || !_savePending)
            return;

        try { await FlushAsync().ConfigureAwait(false); }
        catch { /* best-effort */ }
    }

    private void SubscribeAll()
    {
        _grid.PropertyChanging += OnGridPropertyChanging;
        _grid.PropertyChanged += OnGridPropertyChanged;
        _grid.Columns.CollectionChanged += OnColumnsCollectionChanged;
        _grid.SortDescriptors.CollectionChanged += OnDescriptorChanged;
        _grid.GroupDescriptors.CollectionChanged += OnDescriptorChanged;
        _grid.FilterDescriptors.CollectionChanged += OnDescriptorChanged;
        if (_grid.SearchSettings is INotifyPropertyChanged search)
            search.PropertyChanged += OnSearchSettingsPropertyChanged;

        foreach (var col in _grid.Columns)
            HookColumn(col);
    }

    private void UnsubscribeAll()
    {
        _grid.PropertyChanging -= OnGridPropertyChanging;
        _grid.PropertyChanged -= OnGridPropertyChanged;
        _grid.Columns.CollectionChanged -= OnColumnsCollectionChanged;
        _grid.SortDescriptors.CollectionChanged -= OnDescriptorChanged;
        _grid.GroupDescriptors.CollectionChanged -= OnDescriptorChanged;
        _grid.FilterDescriptors.CollectionChanged -= OnDescriptorChanged;
        if (_grid.SearchSettings is INotifyPropertyChanged search)
            search.PropertyChanged -= OnSearchSettingsPropertyChanged;

        foreach (var col in _grid.Columns)
            UnhookColumn(col);
    }

    private void OnSearchSettingsPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(DataGridSearchSettings.ApplyFilter))
            OnDescriptorChanged(sender, null!);
    }

    private void HookColumn(DataGridColumn col)
    {
        if (col is INotifyPropertyChanged np)
            np.PropertyChanged += OnColumnPropertyChanged;
    }

    private void UnhookColumn(DataGridColumn col)
    {
        if (col is INotifyPropertyChanged np)
            np.PropertyChanged -= OnColumnPropertyChanged;
    }

    /// <summary>
    /// Hooks added columns and unhooks removed ones. When auto-generated columns are reset or
    /// cleared outside a rebind cycle, starts a rebind cycle so the saved profile is re-applied
    /// once the schema is back; otherwise schedules a debounced save.
    /// </summary>
    private void OnColumnsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems is not null)
            foreach (var item in e.OldItems)
                if (item is DataGridColumn col) UnhookColumn(col);
        if (e.NewItems is not null)
            foreach (var item in e.NewItems)
                if (item is DataGridColumn col) HookColumn(col);

        // Grids with fixed, declared columns never enter a rebind cycle from a column change; they
        // only save.
        if (!_rebinding && _grid.AutoGenerateColumns)
        {
            // A reset or an empty column set means the grid is regenerating its schema:
            // re-apply the saved profile once it recovers.
            if (e.Action == NotifyCollectionChangedAction.Reset || _grid.Columns.Count == 0)
            {
                StartRebindCycle(); // same reapply path as ItemsSource transitions
                return;
            }
            // Otherwise: a normal column add/remove — let the debounced ScheduleSave below persist the change.
        }

        ScheduleSave();
    }

    private void OnGridPropertyChanging(object? sender, Microsoft.Maui.Controls.PropertyChangingEventArgs e)
    {
        if (e.PropertyName != nameof(RadDataGrid.ItemsSource) || _disposed || !_initialLoadDone)
            return;

        // Flush any pending save with the CURRENT column state before the source changes,
        // so the save captures what the grid actually has right now.
        if (_savePending && !_rebinding && !_suspendCapture)
        {
            try
            {
                _debounceCts?.Cancel();
                _savePending = false;
                var snap = TelerikStateMapper.Capture(_grid);
                // The capture runs just before the source changes, and a snapshot with zero
                // columns is skipped so it cannot overwrite a real layout.
                if (snap.Columns.Count > 0)  // only save if grid has real columns
                    _ = SaveSnapshotAsync(snap);
            }
            catch { /* best effort */ }
        }

        // The generation is bumped here as well, so a reapply task still running from an earlier
        // cycle exits before the new source arrives.
        _rebinding = true;
        System.Threading.Interlocked.Increment(ref _rebindGeneration);
        _debounceCts?.Cancel();
    }

    private void OnGridPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(RadDataGrid.ItemsSource) || _disposed || !_initialLoadDone)
            return;

        StartRebindCycle();
    }

    /// <summary>
    /// Kicks off an apply-after-rebind cycle. Called from the ItemsSource change and from
    /// the Columns CollectionChanged handler when auto-generated columns are regenerated.
    ///
    /// Each call increments <see cref="_rebindGeneration"/> so any outstanding background
    /// ReapplyAfterRebindAsync bails when a newer cycle arrives; cancels the debounced save
    /// so a stale ScheduleSave callback doesn't fire; clears <see cref="_savePending"/> so
    /// OnGridUnloaded doesn't redundantly flush.
    /// </summary>
    private void StartRebindCycle()
    {
        _rebinding = true;
        _savePending = false;
        _debounceCts?.Cancel();
        // The generation value is captured so the background task can tell whether it is still the
        // latest cycle.
        var generation = System.Threading.Interlocked.Increment(ref _rebindGeneration);
        _ = ReapplyAfterRebindAsync(generation);
    }

    private async Task SaveSnapshotAsync(GridState snapshot)
    {
        if (GridPersistence.SuspendAutoSave)
            return;
        try { await _store.SaveAsync(_key, "__auto__", snapshot).ConfigureAwait(false); }
        catch { /* best effort */ }
    }

    private async Task ReapplyAfterRebindAsync(int generation)
    {
        try
        {
            // Poll for the grid to settle: columns present, the column count stable for
            // three consecutive ticks, and (for auto-generated columns) an ItemsSource set.
            int lastCount = -1, stableTicks = 0;
            bool ready = false;
            // Polls up to 200 × 25 ms ≈ 5 s. It counts as ready once the same non-zero column
            // count is seen on four consecutive polls (three stable ticks).
            for (int attempt = 0; attempt < 200; attempt++)
            {
                // Early-out: a newer cycle has taken over.
                if (generation != _rebindGeneration || _disposed)
                    return;

                var colsNow = _grid.Columns.Count;
                var noSchema = _grid.AutoGenerateColumns && _grid.ItemsSource is null;
                if (colsNow > 0 && !noSchema)
                {
                    stableTicks = colsNow == lastCount ? stableTicks + 1 : 0;
                    lastCount = colsNow;
                    if (stableTicks >= 3) { ready = true; break; }
                }
                else
                {
                    // Losing columns or the schema starts the stability count over.
                    lastCount = -1;
                    stableTicks = 0;
                }
                await Task.Delay(25).ConfigureAwait(false);
            }
            if (!ready)
            {
                // Grid never settled. Only clear _rebinding when THIS task still owns it.
                if (generation == _rebindGeneration && _grid.ItemsSource is not null)
                    _rebinding = false;
                return;
            }

            // Retakes the default when the first capture happened before any columns existed;
            // otherwise a reset would produce an empty layout.
            if (_factoryDefault is null || _factoryDefault.Columns.Count == 0)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    try { _factoryDefault = TelerikStateMapper.Capture(_grid); }
                    catch { /* best-effort */ }
                }).ConfigureAwait(false);
            }
            await ApplyProfileAsync("__auto__").ConfigureAwait(false);
            await Task.Delay(SettleAfterApply).ConfigureAwait(false);

            // Abort the second Apply if a newer cycle has arrived while we were settling.
            if (generation != _rebindGeneration || _disposed)
                return;

            await ApplyProfileAsync("__auto__").ConfigureAwait(false);
        }
        catch { /* best effort */ }
        finally
        {
            // Only release the rebind lock if this task is still the current cycle and
            // the source is in a stable (non-rebinding) state.
            if (generation == _rebindGeneration && !_disposed)
            {
                if (!_grid.AutoGenerateColumns || _grid.ItemsSource is not null)
                    _rebinding = false;
            }
        }
    }

    private void OnColumnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A null property name means "everything changed" and is treated as a layout change.
        if (e.PropertyName is nameof(DataGridColumn.Width)
            or nameof(DataGridColumn.IsVisible)
            or nameof(DataGridColumn.IsFrozen)
            or nameof(DataGridColumn.HeaderText)
            or null)
        {
            ScheduleSave();
        }
    }

    private void OnDescriptorChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_disposed || _suspendCapture || _rebinding || !_initialLoadDone)
            return;

        // Flag a pending save so OnGridUnloaded can piggyback it. We don't debounce here
        // because sort/filter/group changes are intentional and rare (compared to the
        // per-column Width changes that get coalesced), so a direct fire-and-forget save is
        // acceptable.
        _savePending = true;
        _debounceCts?.Cancel();
        // Runs on the thread pool, so the store write never blocks the UI event that triggered it.
        _ = Task.Run(async () =>
        {
            try { await SaveProfileAsync("__auto__").ConfigureAwait(false); }
            catch { /* never crash the UI thread over persistence */ }
        });
    }

    private void ScheduleSave()
    {
        if (_disposed || _suspendCapture || _rebinding || !_initialLoadDone)
            return;
        _savePending = true;

        _debounceCts?.Cancel();
        // A new token source is used for each schedule, so a cancelled earlier delay cannot cancel
        // this one; the replaced sources are not disposed.
        var cts = new System.Threading.CancellationTokenSource();
        _debounceCts = cts;

        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(DebounceDelay, cts.Token).ConfigureAwait(false);
                await SaveProfileAsync("__auto__", cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { }
            catch (Exception) { }
        });
    }

    private static bool IsAttachedToWindow(VisualElement v)
    {
        for (Microsoft.Maui.Controls.Element? e = v; e is not null; e = e.Parent)
        {
            if (e is Microsoft.Maui.Controls.Window)
                return true;
        }

        return false;
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;
        _debounceCts?.Cancel();
        _grid.Loaded -= OnGridLoaded;
        _grid.Unloaded -= OnGridUnloaded;

        // The change-tracking subscriptions exist only after the initial load; unsubscribing from
        // an event handler that was never added does nothing.
        if (_initialLoadDone)
            UnsubscribeAll();
    }
}
