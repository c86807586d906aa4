using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorleRia.Helpers;
using NorleRia.Services;
using NorleRia.DataStores;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.DataGridKit;
using VelriLio.Maui.RemediationPlan.ViewModels;

namespace NorleRia.ViewModels;

public partial class AnalyzeViewModel : BaseViewModel
{
    private readonly DataTableCoordinator _coordinator;
    private readonly ISettingsService _settings;
    private readonly IFileService _files;
    private readonly RemediationPlanEditorViewModel _planKit;
    private readonly BaselineEditorViewModel _baseline;
    private bool _loading;

    /// <summary>The open analysis views. Holds the persistent view; the rest are closable copies.</summary>
    public ObservableCollection<IAnalyzeTab> Panes { get; } = new();

    [ObservableProperty] private IAnalyzeTab? selectedPane;

    /// <summary>Shared hostname/FQDN rule toggle bound by this screen's Settings page.</summary>
    private readonly HostnameFqdnShortener _fqdnShortener;

    /// <summary>Tracks whether this screen is visible, so reads only see loaded data.</summary>
    private readonly ViewActivity _activity;

    public AnalyzeViewModel(DataTableCoordinator coordinator, ISettingsService settings, IFileService files, HostnameFqdnShortener fqdnShortener, ViewActivity activity,
        RemediationPlanEditorViewModel planKit, BaselineEditorViewModel baseline)
    {
        Title = "Analyze";
        _coordinator = coordinator;
        _activity = activity;
        _settings = settings;
        _files = files;
        _fqdnShortener = fqdnShortener;
        _planKit = planKit;
        _baseline = baseline;

        // While this flag is set, SaveTabs does nothing. Restoring sets IsAggregated on panes that
        // already carry the property handler, and saving mid-restore would write a partial tab
        // list over the stored one.
        _loading = true;
        var first = CreatePane("AnalyzeGrid", "Analyze", closable: false);
        Panes.Add(first);
        RestoreSavedTabs();
        _loading = false;

        SelectedPane = first;
        // This is subscribed only after the restore, so adding the restored panes does not trigger
        // a save for each one.
        Panes.CollectionChanged += OnPanesChanged;
    }

    private AnalyzePaneViewModel CreatePane(string key, string name, bool closable)
    {
        var pane = new AnalyzePaneViewModel(_coordinator, _settings, key, name, _activity, closable, _fqdnShortener, _planKit, _baseline);
        pane.RequestClose = () => CloseTab(pane);
        pane.RequestRename = () => RenameTabAsync(pane);
        pane.PropertyChanged += OnPanePropertyChanged;
        return pane;
    }

    private CoveragePaneViewModel CreateCoveragePane(string key, string name, CoverageCheck? check)
    {
        var pane = new CoveragePaneViewModel(_coordinator, _settings, _files, key, name, _activity, check);
        pane.RequestClose = () => CloseTab(pane);
        pane.RequestRename = () => RenameTabAsync(pane);
        pane.PropertyChanged += OnPanePropertyChanged;
        // Re-save whenever the check's own configuration changes, even though the
        // tab itself is untouched.
        pane.CheckChanged += (_, _) => SaveTabs();
        return pane;
    }

    private void OnPanePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Rename and Aggregated/Own switches — drawer toggles are unsaved view state.
        if (e.PropertyName == nameof(IAnalyzeTab.DisplayName) || e.PropertyName == nameof(AnalyzePaneViewModel.IsAggregated))
            SaveTabs();
    }

    private void OnPanesChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => SaveTabs();

    [RelayCommand]
    private void AddCoverageTab()
    {
        // The "N" format gives 32 hex digits without hyphens, so every tab gets its own layout
        // key.
        var key = "CoverageGrid_" + Guid.NewGuid().ToString("N");
        var pane = CreateCoveragePane(key, NextUniqueName("Presence Check"), null);
        Panes.Add(pane);
        SelectedPane = pane;
    }

    // ── Coverage walkthrough pane ─────────────────────────────────────────────
    // One coverage pane used by the walkthrough. Reused while it still exists;
    // created lazily.

    private CoveragePaneViewModel? _walkthroughCheck;

    /// <summary>The walkthrough's coverage pane, or null if it has been closed. Live —
    /// re-checked against Panes so the walkthrough can follow a re-selected tab.</summary>
    public CoveragePaneViewModel? WalkthroughCheck
        => _walkthroughCheck is { } p && Panes.Contains(p) ? p : null;

    /// <summary>Returns the walkthrough's coverage pane, creating and selecting it on first use.</summary>
    public CoveragePaneViewModel OpenWalkthroughCheck()
    {
        if (WalkthroughCheck is { } existing)
        {
            SelectedPane = existing;
            return existing;
        }
        var pane = CreateCoveragePane("CoverageGrid_" + Guid.NewGuid().ToString("N"), NextUniqueName("Presence Check"), null);
        // This is set before Panes.Add so that the save fired by the add already leaves the
        // walkthrough pane out.
        _walkthroughCheck = pane;
        Panes.Add(pane);
        SelectedPane = pane;
        return pane;
    }

    /// <summary>Forgets the walkthrough's coverage pane and closes it if it is still open.</summary>
    public void CloseWalkthroughCheck()
    {
        if (_walkthroughCheck is not { } pane)
            return;
        _walkthroughCheck = null;
        if (Panes.Contains(pane))
            CloseTab(pane);
    }

    [RelayCommand]
    private async Task AddTab()
    {
        // When a presence-check tab is selected, the last grid view is used as the source.
        var source = SelectedPane as AnalyzePaneViewModel ?? Panes.OfType<AnalyzePaneViewModel>().LastOrDefault();
        if (source is null)
            return;

        // Settle any column edits not yet flushed (resizes pending debounce, etc.)
        if (source.FlushLayout is not null)
        {
            // A failed flush is ignored, and the copy takes whatever layout is already stored.
            try { await source.FlushLayout(default); } catch { /* best effort */ }
        }

        // Give the copy its own persistence keys so it can evolve independently
        var newKey = "AnalyzeGrid_" + Guid.NewGuid().ToString("N");
        // Only the "__auto__" layout slot is copied. If the source has none stored, the copy
        // starts with the default layout.
        var current = await GridPersistence.Store.LoadAsync(source.PersistenceKey, "__auto__");
        if (current is not null)
            await GridPersistence.Store.SaveAsync(newKey, "__auto__", current);

        // Starts as a copy of the source view.
        var pane = CreatePane(newKey, NextUniqueViewName(), closable: true);
        pane.IsAggregated = source.IsAggregated;
        pane.DrawerEnabled = source.DrawerEnabled;
        Panes.Add(pane);
        SelectedPane = pane;
    }

    [RelayCommand]
    private void CloseByName(string? name)
    {
        // This closes the first tab with exactly this name. CloseTab ignores the primary view.
        var target = Panes.FirstOrDefault(p => p.DisplayName == name);
        if (target is not null) CloseTab(target);
    }

    [RelayCommand]
    private void CloseCurrent()
    {
        if (SelectedPane is { } p)
            CloseTab(p);
    }

    [RelayCommand]
    private Task RenameCurrent() => SelectedPane is { } p ? RenameTabAsync(p) : Task.CompletedTask;

    private void CloseTab(IAnalyzeTab pane)
    {
        // The primary view is never closed, whatever calls this.
        if (!pane.IsClosable) return; // never close the primary view
        var wasIndex = Panes.IndexOf(pane);
        Panes.Remove(pane);
        pane.PropertyChanged -= OnPanePropertyChanged;
        pane.Cleanup();

        // Selection moves to the pane that now sits at the old index, or to the new last pane.
        // With 3 panes, closing index 2 leaves 2 panes, so Min(2, 1) selects index 1.
        if (ReferenceEquals(SelectedPane, pane) || SelectedPane is null)
            SelectedPane = Panes.Count > 0 ? Panes[Math.Min(wasIndex, Panes.Count - 1)] : null;
    }

    // ── Pop-out handling ──────────────────────────────────────────────────────
    // A popped-out pane leaves Panes, but stays in the tracking lists so restart
    // persistence keeps it.
    private readonly List<IAnalyzeTab> _poppedOut = new();

    /// <summary>Moves a pane out of the tab strip and marks it as popped out.</summary>
    public void MovePaneOut(IAnalyzeTab pane)
    {
        // Panes that are not in the strip are ignored. A popped-out pane is not cleaned up, so it
        // can be moved back in.
        if (!Panes.Contains(pane)) return;
        var wasIndex = Panes.IndexOf(pane);
        // The pane goes into _poppedOut before Panes.Remove. The removal raises CollectionChanged
        // and saves, and that save must already find the pane there or it would drop out of the
        // stored list.
        _poppedOut.Add(pane);
        pane.IsPoppedOut = true;
        Panes.Remove(pane);

        if (ReferenceEquals(SelectedPane, pane) || SelectedPane is null)
            SelectedPane = Panes.Count > 0 ? Panes[Math.Min(wasIndex, Panes.Count - 1)] : null;
    }

    /// <summary>Moves a popped-out pane back into the tab strip and selects it.</summary>
    public void MovePaneIn(IAnalyzeTab pane)
    {
        // The pane leaves _poppedOut before Panes.Add, so the save fired by the add sees it only
        // once. SaveTabs concatenates both lists.
        if (!_poppedOut.Remove(pane)) return;
        pane.IsPoppedOut = false;
        if (!Panes.Contains(pane))
            Panes.Add(pane);
        SelectedPane = pane;
    }

    private async Task RenameTabAsync(IAnalyzeTab pane)
    {
        var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
        if (page is null)
            return;

        var name = await page.DisplayPromptAsync("Rename view", "Tab name:", "OK", "Cancel", initialValue: pane.DisplayName);
        // Cancel or a blank entry leaves the name unchanged.
        if (string.IsNullOrWhiteSpace(name))
            return;

        name = name.Trim();

        // Keep tab names unique — clashes make tabs impossible to tell apart.
        if (Panes.Any(p => !ReferenceEquals(p, pane) && p.DisplayName == name))
        {
            // Numbering starts at 2. If "Scan" and "Scan (2)" are both taken, the result is "Scan
            // (3)".
            var n = 2;
            while (Panes.Any(p => !ReferenceEquals(p, pane) && p.DisplayName == $"{name} ({n})")) n++;
            name = $"{name} ({n})";
        }

        pane.DisplayName = name;
    }

    private int _nextViewNumber = 2;

    /// <summary>Picks the next unused "View N" name (View 2, View 3, ...).</summary>
    private string NextUniqueViewName() => NextUniqueName("View");

    /// <summary>Picks a name not already in use. "View" always gets a number; other
    /// prefixes are used bare the first time, then "prefix 3", "prefix 4", ...</summary>
    private string NextUniqueName(string prefix)
    {
        // "View" keeps the View N scheme with a running counter; other
        // prefixes are checked from 2 up, reusing freed numbers.
        string Candidate(int i) => prefix == "View"
            ? $"{prefix} {i}"
            : (i == 2 ? prefix : $"{prefix} {i}");
        // The View counter only increases, so numbers freed by closing views are not reused. If
        // the counter is 2 and "View 2" exists, this returns "View 3" and sets the counter to 4.
        int n = prefix == "View" ? _nextViewNumber : 2;
        if (prefix != "View" && Panes.All(p => p.DisplayName != prefix))
            return prefix;
        // For other prefixes Candidate(2) is the bare name, which is already known to be taken, so
        // the first numbered result is "prefix 3".
        while (Panes.Any(p => p.DisplayName == Candidate(n)))
            n++;
        if (prefix == "View")
            _nextViewNumber = n + 1;
        return Candidate(n);
    }

    // ── Persistence of which tabs are open ────────────────────────────────────

    private const string TabTypeCoverage = "coverage";

    /// <summary>One persisted open tab.</summary>
    private sealed record AnalyzeTabDto(
        string Key,
        string Name,
        bool IsAggregated,
        string? Type = null,
        CoverageCheck? Coverage = null);

    private void RestoreSavedTabs()
    {
        var json = _settings.AnalyzeTabsJson;
        if (string.IsNullOrEmpty(json))
            return;

        try
        {
            var saved = JsonSerializer.Deserialize<List<AnalyzeTabDto>>(json);
            if (saved is null)
                return;

            foreach (var tab in saved)
            {
                // Entries without a key are skipped, because the key is what ties a tab to its
                // stored layout.
                if (string.IsNullOrWhiteSpace(tab.Key))
                    continue;

                // A blank saved name gets a fresh View N name.
                var name = string.IsNullOrWhiteSpace(tab.Name) ? NextUniqueViewName() : tab.Name;
                if (tab.Type == TabTypeCoverage)
                {
                    Panes.Add(CreateCoveragePane(tab.Key, name, tab.Coverage));
                    continue;
                }
                var pane = CreatePane(tab.Key, name, closable: true);
                pane.IsAggregated = tab.IsAggregated;
                Panes.Add(pane);
            }
        }
        catch
        {
            // Corrupt or unreadable session data — start fresh with just the primary view.
        }
    }

    private void SaveTabs()
    {
        if (_loading)
            return;

        // The coverage walkthrough's pane is not persisted.
        var dtos = Panes.Concat(_poppedOut).Where(p => p.IsClosable && !ReferenceEquals(p, _walkthroughCheck)).Select(p => p switch
            {
                CoveragePaneViewModel cv => new AnalyzeTabDto(cv.PersistenceKey, cv.DisplayName, false, TabTypeCoverage, cv.ToCheck()),
                AnalyzePaneViewModel av => new AnalyzeTabDto(av.PersistenceKey, av.DisplayName, av.IsAggregated),
                _ => new AnalyzeTabDto(p.PersistenceKey, p.DisplayName, false),
            })
            .ToList();

        // Strip tabs are written first, then popped-out ones. Restore adds them all back into the
        // strip in that order, not popped out.
        _settings.AnalyzeTabsJson = JsonSerializer.Serialize(dtos);
    }
}
