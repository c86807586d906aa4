using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using NorleRia.ViewModels;
using NorleRia.Tours;
using Telerik.Maui.Controls;

namespace NorleRia.Views;

// The Analyze dashboard tab host: one RadTabView whose items are the panes the
// view model holds (+Add view clones the current one; Rename renames the current
// view). Switching tabs also sets the selected pane in the VM, and the selected
// pane can be popped out into its own window.
public partial class AnalyzePage : ContentPage
{
    public AnalyzePage(AnalyzeViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        RegisterPresenceActions(viewModel);
        viewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(AnalyzeViewModel.SelectedPane)) SyncSelectedTab();
        };
        // Covers a pane selected before the tab view had loaded.
        paneTabs.Loaded += (_, _) => SyncSelectedTab();
    }

    int _syncGeneration;

    // Selects the tab item whose binding context is the view model's selected pane.
    // A newer call supersedes an older one still waiting.
    async void SyncSelectedTab()
    {
        // Each call bumps the generation, so an older call still polling sees the mismatch on its
        // next pass and stops; only the newest request selects a tab.
        var generation = ++_syncGeneration;
        // The tab for the pane may not be built yet: poll until the item shows up.
        for (var waited = 0; waited <= 2000; waited += 50)
        {
            if (generation != _syncGeneration) return;
            if (BindingContext is not AnalyzeViewModel vm || vm.SelectedPane is not IAnalyzeTab pane) return;
            var item = paneTabs.Items.FirstOrDefault(i => ReferenceEquals(i.BindingContext, pane));
            if (item is not null)
            {
                if (!ReferenceEquals(paneTabs.SelectedItem, item)) paneTabs.SelectedItem = item;
                return;
            }
            await Task.Delay(50);
        }
    }

    // Tour actions for the Presence Check walkthrough. They are registered once and
    // always act on the most recent view model.
    static AnalyzeViewModel _presenceVm;

    static void RegisterPresenceActions(AnalyzeViewModel vm)
    {
        // Actions are registered only on the first page; later pages just replace the static view
        // model, so each action stays registered once and acts on the newest one.
        var firstOpen = _presenceVm is null;
        _presenceVm = vm;
        if (!firstOpen) return;
        TourServices.SessionEnding += () => _presenceVm?.CloseWalkthroughCheck();
        TourServices.RegisterAction("presence.open", async _ =>
        {
            if (_presenceVm is null) return;
            _presenceVm.OpenWalkthroughCheck();
            await Task.Delay(300);
        });
        TourServices.RegisterAction("presence.set", arg =>
            OnPresence(pane => SetFieldsAsync(pane, arg)));
        TourServices.RegisterAction("presence.filter", arg =>
            OnPresence(pane =>
            {
                // A blank argument clears the filter.
                var f = string.IsNullOrWhiteSpace(arg) ? null : arg.Trim();
                pane.StatusFilter = f;
                return Task.CompletedTask;
            }));
        TourServices.RegisterAction("presence.openRow", arg =>
            OnPresence(pane =>
            {
                pane.DrawerRow = FindRow(pane, arg);
                return Task.CompletedTask;
            }));
        TourServices.RegisterAction("presence.closeRow", _ =>
            OnPresence(pane =>
            {
                pane.DrawerRow = null;
                return Task.CompletedTask;
            }));
        TourServices.RegisterAction("presence.close", _ =>
        {
            _presenceVm?.CloseWalkthroughCheck();
            return Task.CompletedTask;
        });
    }

    // Runs the action on the walkthrough's presence check, if one is open.
    internal static Task OnPresence(Func<CoveragePaneViewModel, Task> act)
    {
        var pane = _presenceVm?.WalkthroughCheck;
        if (pane is null) return Task.CompletedTask;
        return act(pane);
    }

    // Applies "key=value;key=value" settings to the check's fields, then waits for its update to finish.
    static async Task SetFieldsAsync(CoveragePaneViewModel pane, string arg)
    {
        // A null arg counts as empty. Empty segments are dropped, segments without '=' are
        // skipped, unknown keys are ignored, and the value keeps any later '='.
        foreach (var w in (arg ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var kv = w.Split('=', 2, StringSplitOptions.TrimEntries);
            if (kv.Length != 2) continue;
            var v = kv[1];
            switch (kv[0].ToLowerInvariant())
            {
                case "name": pane.CheckName = v; break;
                // Values match by prefix and anything unrecognised takes the other option, so
                // "match=soft" gives software names and every other value gives plugin IDs.
                case "match": pane.MatchType = v.StartsWith("soft", StringComparison.OrdinalIgnoreCase) ? "Software names" : "Plugin IDs"; break;
                case "items": pane.PluginIds = v; break;
                case "expect": pane.Expectation = v.StartsWith("prohib", StringComparison.OrdinalIgnoreCase) || v.StartsWith("not", StringComparison.OrdinalIgnoreCase) ? "Should NOT be installed" : "Should be installed"; break;
                case "passes": pane.HostPasses = v.StartsWith("any", StringComparison.OrdinalIgnoreCase) ? "Any one item is found" : "Every item is found"; break;
                // For example, "scope=linux" and "scope=unix" give the Linux/Unix scope,
                // "scope=win" gives Windows, and anything else gives all hosts.
                case "scope": pane.Scope = v.StartsWith("win", StringComparison.OrdinalIgnoreCase) ? "Credentialed Windows (plugin 20811)" : (v.StartsWith("unix", StringComparison.OrdinalIgnoreCase) || v.StartsWith("linux", StringComparison.OrdinalIgnoreCase)) ? "Credentialed Linux/Unix (plugin 22869)" : "All hosts"; break;
                case "osincludes": pane.OsIncludes = v; break;
                case "osexcludes": pane.OsExcludes = v; break;
                // Only values starting with on, true or yes turn it on; any other value turns it
                // off.
                case "credentialed": pane.CredentialedOnly = v.StartsWith("on", StringComparison.OrdinalIgnoreCase) || v.StartsWith("true", StringComparison.OrdinalIgnoreCase) || v.StartsWith("yes", StringComparison.OrdinalIgnoreCase); break;
            }
        }
        // The 200 ms pause gives the update a chance to begin before IsUpdating is polled; the
        // wait then ends once updating stops, or after 8 seconds at most.
        await Task.Delay(200);  for (var waited = 0; waited < 8000 && pane.IsUpdating; waited += 100) await Task.Delay(100);
    }

    // Picks the row a tour step names: status=, result= or host=; anything else takes the first row.
    static NorleRia.Helpers.PluginCoverage.Row FindRow(CoveragePaneViewModel pane, string arg)
    {
        var kv = (arg ?? "").Split('=', 2, StringSplitOptions.TrimEntries);
        if (kv.Length != 2) return pane.Rows.FirstOrDefault();
        var want = kv[1];
        // Status and result must match exactly, ignoring case, while host matches any substring.
        // An unmatched value gives null.
        return kv[0].ToLowerInvariant() switch
        {
            "status" => pane.Rows.FirstOrDefault(r => string.Equals(r.Status, want, StringComparison.OrdinalIgnoreCase)),
            "result" => pane.Rows.FirstOrDefault(r => string.Equals(r.HostStatus, want, StringComparison.OrdinalIgnoreCase)),
            "host"   => pane.Rows.FirstOrDefault(r => r.Hostname.Contains(want, StringComparison.OrdinalIgnoreCase)),
            _ => pane.Rows.FirstOrDefault(),
        };
    }

    void OnTabSelectionChanged(object sender, EventArgs e)
    {
        if (BindingContext is not AnalyzeViewModel vm) return;
        // SelectedItem may be the pane itself or a TabViewItem wrapping it, so both forms are
        // handled.
        var pane = paneTabs.SelectedItem as IAnalyzeTab
                   ?? (paneTabs.SelectedItem as TabViewItem)?.BindingContext as IAnalyzeTab;
        // This guard keeps the tab→VM sync from setting the pane again when it already holds it.
        if (pane is not null && !ReferenceEquals(vm.SelectedPane, pane)) vm.SelectedPane = pane;
    }

    // Pop the selected pane into its own window: take it out of the tabs first, open the
    // window after, and move it back in when the window closes. A busy scrim shows meanwhile.
    async void OnPopOutClicked(object sender, EventArgs e)
    {
        if (BindingContext is not AnalyzeViewModel vm || vm.SelectedPane is not { } pane) return;
        popoutBusy.IsVisible = true;
        await Task.Delay(50);  // the scrim paints before the pane leaves
        // The pane leaves the tabs before the window opens, so it is never shown in two places.
        vm.MovePaneOut(pane);

        var childPage = new ContentPage
        {
            Title = pane.DisplayName,
        };
        childPage.Content = pane is CoveragePaneViewModel coveragePane
            ? new CoveragePane { BindingContext = coveragePane }
            : new AnalyzePane { BindingContext = pane };
        // The busy scrim stays until the page is loaded.
        childPage.Loaded += (_, _) => popoutBusy.IsVisible = false;
        var w = new Window(childPage)
        {
            Title = pane.DisplayName,
            Width = 1200, Height = 800,
        };
        // When the window is torn down, the pane returns to the tabs on the main thread.
        w.Destroying += (_, _) => MainThread.BeginInvokeOnMainThread(() => vm.MovePaneIn(pane));
        Application.Current?.OpenWindow(w);
        // Safety net: never stick the scrim if something never reports.
        Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(5), () => popoutBusy.IsVisible = false);
    }
}
