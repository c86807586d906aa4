/*
 * Holds the editor's list commands: adding, cloning and updating hosts through popup view models,
 * removing test batteries and hosts after a confirm dialog, editing the software and ports lists,
 * and reconciling those lists with loaded inventory scans. Each popup gets two callbacks. One
 * applies the result, usually by rebuilding rows or calling AfterStructuralChange and marking the
 * document changed. The other sets the popup property back to null so the popup closes. Commands
 * are gated by CanExecute predicates on the document and the current selections. Library entries
 * are fetched once and cached in _allLibraryEntries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;

namespace VelriLio.Maui.Baseline.ViewModels;

public sealed partial class BaselineEditorViewModel : ObservableObject
{
    /// <summary>
    /// CanExecute for the battery removal, host removal and update commands; false without a
    /// document or with no grid rows selected.
    /// </summary>
    private bool HasSelection() => HasDocument && SelectedRows.Count > 0;

    /// <summary>
    /// Same gate for the host-list commands, but it reads the host summary selection instead of the
    /// grid rows.
    /// </summary>
    private bool HasHostListSelection() => HasDocument && SelectedHostSummaries.Count > 0;

    /// <summary>
    /// The host-list commands depend on SelectedHostSummaries.Count, so their enabled state is only
    /// re-evaluated when this handler raises NotifyCanExecuteChanged on a selection change.
    /// </summary>
    private void OnSelectedHostSummariesChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        OpenHostListUpdateCommand.NotifyCanExecuteChanged();
        RemoveSelectedHostListHostsCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Non-null while the add-host popup is open; its close callback resets it to null.
    /// </summary>
    [ObservableProperty] private AddHostViewModel? addHostPopup;
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void OpenAddHost()
    {
        if (Document is null) return;

        AddHostPopup = new AddHostViewModel(Document, _dialogs,
            name =>
            {
                // The popup passes back the added host's name, so the status message and the
                // structural refresh both happen in one call.
                AfterStructuralChange($"Added host {name}.");
            },
            () =>
            {
                AddHostPopup = null;
            });
    }

        [RelayCommand(CanExecute = nameof(SingleHostSelected))]
    private async Task CloneHostAsync()
    {
        if (Document is null) return;

        // Picks the host of the first selected row; SingleHostSelected is expected to ensure that
        // only one distinct host is in the selection.
        var host = SelectedRows.OfType<BaselineRowViewModel>().Select(r => r.Host).Distinct().FirstOrDefault();
        if (host is null) return;

        CloneHost = new CloneHostViewModel(Document, host, _dialogs,
            () =>
            {
                // Rows are rebuilt before the status and change flag are set, so the grid already
                // shows the cloned host.
                RebuildRows();
                StatusMessage = $"Cloned from {host.Name}.";
                MarkChanged(true);
            },
            () =>
            {
                CloneHost = null;
            });

        // Nothing in the method awaits real work, so this only keeps the async Task signature; the
        // command completes synchronously.
        await Task.CompletedTask;
    }

        [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task OpenUpdateAsync()
    {
        if (Document is null) return;
        // The selection is copied to a list before the await below, so later selection changes
        // cannot alter what the update popup receives.
        var selected = SelectedRows.OfType<BaselineRowViewModel>().ToList();
        if (selected.Count == 0) return;

        var libraryEntries = await LoadLibraryAsync();

        UpdateSelection = new UpdateSelectionViewModel(Document, selected, libraryEntries, _dialogs,
            () =>
            {
                RebuildRows();
                MarkChanged(true);
            },
            () =>
            {
                UpdateSelection = null;
            });
    }

    /// <summary>
    /// Returns the cached list when present. Otherwise it awaits the STIG list, then the SCAP list,
    /// and concatenates them with STIGs first, e.g. 40 STIGs and 12 SCAPs give 52 entries with the
    /// capacity preset. It caches the result and builds the status chips.
    /// </summary>
    private async Task<IReadOnlyList<StigLibraryEntry>> LoadLibraryAsync()
    {
        if (_allLibraryEntries is not null) return _allLibraryEntries;

        var stigs = await _stigLibrary.GetStigLibraryAsync();
        var scaps = await _stigLibrary.GetScapLibraryAsync();
        var all = new List<StigLibraryEntry>(stigs.Count + scaps.Count);
        all.AddRange(stigs);
        all.AddRange(scaps);
        _allLibraryEntries = all;

        // Runs only on the first successful load, because later calls return before reaching this
        // line.
        BuildStatusChips();

        return _allLibraryEntries;
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task RemoveSelectedStigsAsync()
    {
        if (Document is null) return;
        var selected = SelectedRows.OfType<BaselineRowViewModel>().ToList();
        if (selected.Count == 0) return;

        // Anything selected that would empty its host is called out in the prompt, since that host is removed too.
        var emptyingHosts = selected
            .GroupBy(r => r.Host)
            .Where(g => g.Key.Stigs.Count == g.Select(r => r.Stig).Distinct().Count())
            .Select(g => g.Key.Name)
            .ToList();

        // A host counts as emptying when its distinct selected batteries equal its battery count,
        // e.g. all 3 of 3 selected lists it, while 2 of 3 does not. Distinct keeps a battery shown
        // in two rows from being counted twice.
        var message = $"Remove {Plural(selected.Count, "test battery", "test batteries")}?";
        if (emptyingHosts.Count > 0)
            message += $"\n\n{Plural(emptyingHosts.Count, "host", "hosts")} will have no batteries left and will be removed too: {FormatHostList(emptyingHosts)}.";

        var confirmed = await _dialogs.ConfirmAsync("Remove Test Batteries", message, "Yes", "No");
        if (!confirmed) return;

        // Removal happens only after confirmation, one battery at a time, and the structural
        // refresh runs once after the loop.
        foreach (var row in selected)
            BaselineOperations.RemoveStig(Document, row.Host, row.Stig);

        AfterStructuralChange($"Removed {Plural(selected.Count, "test battery", "test batteries")}.");
    }

        // Removes whole hosts; every battery a host has goes with it, not just the ones selected.
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task RemoveSelectedHostsAsync()
    {
        if (Document is null) return;

        // Distinct collapses several selected rows on the same host, so each host is counted,
        // listed and removed once.
        var hosts = SelectedRows.OfType<BaselineRowViewModel>().Select(r => r.Host).Distinct().ToList();
        if (hosts.Count == 0) return;

        // The count covers every battery on the hosts, not just the selected rows, e.g. hosts with
        // 3 and 4 batteries give "7 test batteries".
        var batteryTotal = hosts.Sum(h => h.Stigs.Count);
        var message = $"Remove {Plural(hosts.Count, "host", "hosts")} and all {Plural(batteryTotal, "test battery", "test batteries")}?" +
                      $"\n\n{FormatHostList(hosts.Select(h => h.Name).ToList())}";
        if (hosts.Count == 1)
            message += "\n\nEvery battery on this host will be removed, not just the selected rows.";
        else
            message += "\n\nEvery battery on these hosts will be removed, not just the selected rows.";

        var confirmed = await _dialogs.ConfirmAsync("Remove Hosts", message, "Yes", "No");
        if (!confirmed) return;

        foreach (var host in hosts)
            BaselineOperations.RemoveHost(Document, host);

        AfterStructuralChange($"Removed {Plural(hosts.Count, "host", "hosts")}.");
    }

            [RelayCommand]
    private async Task DeleteSoftwareItemAsync(SoftwareItemViewModel item)
    {
        if (Document is null) return;

        // A blank name falls back to "this entry" so the prompt never shows an empty label.
        var label = string.IsNullOrWhiteSpace(item.Software) ? "this entry" : item.Software;
        var confirmed = await _dialogs.ConfirmAsync("Delete Entry", $"Permanently delete {label} from the software list?", "Yes", "No");
        if (!confirmed) return;

        // The entry is removed from both the document list and the bound view list so they stay in
        // step. The editor is cleared because it may have been showing this item.
        Document.SoftwareList.Remove(item.Entry);
        SoftwareItems.Remove(item);
        SoftwareEditor = null;
        MarkChanged(true);
    }

    [RelayCommand]
    private async Task DeletePortItemAsync(PortItemViewModel item)
    {
        if (Document is null) return;

        // For example, Protocol "TCP" and Ports "443" give "TCP 443". Trim drops the leading space
        // when Protocol is empty.
        var label = string.IsNullOrWhiteSpace(item.Ports) ? "this entry" : $"{item.Protocol} {item.Ports}".Trim();
        var confirmed = await _dialogs.ConfirmAsync("Delete Entry", $"Permanently delete {label} from the ports list?", "Yes", "No");
        if (!confirmed) return;

        // Mirrors the software delete: both the model list and the view list lose the item, and
        // the port editor is closed.
        Document.PortsList.Remove(item.Entry);
        PortItems.Remove(item);
        PortEditor = null;
        MarkChanged(true);
    }

        [RelayCommand]
    private void ToggleSoftwareRemoved(SoftwareItemViewModel item) => item.SetRemoved(!item.IsRemoved);

    [RelayCommand]
    private void TogglePortRemoved(PortItemViewModel item) => item.SetRemoved(!item.IsRemoved);

        /// <summary>
        /// Builds a comparison key by trimming each part, joining the parts with "|" and
        /// lower-casing the result. For example, (" TCP", "443 ", "HTTPS") gives "tcp|443|https",
        /// and nulls become empty parts, so (null, "22", null) gives "|22|".
        /// </summary>
        private static string PortKey(string? protocol, string? ports, string? service)
            => $"{protocol?.Trim()}|{ports?.Trim()}|{service?.Trim()}".ToLowerInvariant();

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void AddSoftwareFromScan()
    {
        if (Document is null) return;

        var scanned = _inventoryScans.GetScannedSoftware();
        if (scanned.Count == 0)
        {
            StatusMessage = "No software enumerated from the loaded scans.";
            return;
        }

        // Matching uses only the trimmed name, ignoring case. Version is ignored, and entries
        // already marked removed still count as present, so neither case is offered again.
        var existing = new HashSet<string>(Document.SoftwareList.Select(e => e.Software.Trim()), StringComparer.OrdinalIgnoreCase);
        var candidates = scanned.Where(s => !existing.Contains(s.Name.Trim())).Select(s => new ScanReviewItem
        {
            Primary = s.Name,
            Secondary = s.Version,
            Payload = s
        }).ToList();

        if (candidates.Count == 0)
        {
            StatusMessage = "Everything scanned is already on the software list.";
            return;
        }

        // Payload carries the scanned item through the review popup, and the apply callback casts
        // it back and receives only the items the user checked.
        ScanReviewPopup = new ScanReviewViewModel("Add Software from Scan",
            $"{candidates.Count} scanned item(s) are not on the list. Check the ones to add.",
            candidates,
            selected =>
            {
                // One date is read before the loop, so every entry added in this batch shares the
                // same DateAdded.
                var today = DateTime.Today;
                foreach (var item in selected)
                {
                    var sw = (ScannedSoftwareItem)item.Payload;
                    Document.SoftwareList.Add(new SoftwareListEntry
                    {
                        Software = sw.Name, DisplayName = sw.Name, Version = sw.Version,
                        IdentifiedByScan = true, DateAdded = today
                    });
                }
                AfterStructuralChange($"Added {selected.Count} software item(s) from scans.");
            },
            () => ScanReviewPopup = null);
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void RemoveSoftwareFromScan()
    {
        if (Document is null) return;

        var scanned = _inventoryScans.GetScannedSoftware();
        if (scanned.Count == 0)
        {
            StatusMessage = "No software enumerated from the loaded scans.";
            return;
        }

        // Only scan-identified entries that are not yet removed and whose trimmed name is missing
        // from the scans qualify. Manually added entries are never proposed.
        var scannedSet = new HashSet<string>(scanned.Select(s => s.Name.Trim()), StringComparer.OrdinalIgnoreCase);
        var candidates = Document.SoftwareList
            .Where(e => e.IdentifiedByScan && !e.DateRemoved.HasValue && !scannedSet.Contains(e.Software.Trim()))
            .Select(e => new ScanReviewItem { Primary = e.Software, Secondary = e.Version, Payload = e })
            .ToList();

        if (candidates.Count == 0)
        {
            StatusMessage = "Nothing to remove — all scan-identified software is still present.";
            return;
        }

        ScanReviewPopup = new ScanReviewViewModel("Remove Software from Scan",
            $"{candidates.Count} scan-identified item(s) are no longer in the loaded scans. Check the ones to mark removed.",
            candidates,
            selected =>
            {
                var today = DateTime.Today;
                foreach (var item in selected)
                    ((SoftwareListEntry)item.Payload).DateRemoved = today;
                AfterStructuralChange($"Marked {selected.Count} software item(s) removed.");
            },
            () => ScanReviewPopup = null);
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void AddPortsFromScan()
    {
        if (Document is null) return;

        var scanned = _inventoryScans.GetScannedPorts();
        if (scanned.Count == 0)
        {
            StatusMessage = "No ports enumerated from the loaded scans.";
            return;
        }

        // No comparer is needed here because PortKey already lower-cases the key. Protocol, ports
        // and service must all match for a scanned port to count as listed.
        var existing = new HashSet<string>(Document.PortsList.Select(e => PortKey(e.Protocol, e.Ports, e.Service)));
        var candidates = scanned.Where(p => !existing.Contains(PortKey(p.Protocol, p.Ports, p.Service)))
            .Select(p => new ScanReviewItem
            {
                Primary = $"{p.Ports}/{p.Protocol}",
                Secondary = p.Service,
                Payload = p
            }).ToList();

        if (candidates.Count == 0)
        {
            StatusMessage = "Everything scanned is already on the ports list.";
            return;
        }

        ScanReviewPopup = new ScanReviewViewModel("Add Ports from Scan",
            $"{candidates.Count} scanned port(s) are not on the list. Check the ones to add.",
            candidates,
            selected =>
            {
                var today = DateTime.Today;
                foreach (var item in selected)
                {
                    var port = (ScannedPortItem)item.Payload;
                    Document.PortsList.Add(new PortsListEntry
                    {
                        Ports = port.Ports, Protocol = port.Protocol, Service = port.Service,
                        IdentifiedByScan = true, DateAdded = today
                    });
                }
                AfterStructuralChange($"Added {selected.Count} port(s) from scans.");
            },
            () => ScanReviewPopup = null);
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void RemovePortsFromScan()
    {
        if (Document is null) return;

        var scanned = _inventoryScans.GetScannedPorts();
        if (scanned.Count == 0)
        {
            StatusMessage = "No ports enumerated from the loaded scans.";
            return;
        }

        // Missing ports are found with the same normalized key, so a changed service name alone
        // makes an entry a removal candidate.
        var scannedSet = new HashSet<string>(scanned.Select(p => PortKey(p.Protocol, p.Ports, p.Service)));
        var candidates = Document.PortsList
            .Where(e => e.IdentifiedByScan && !e.DateRemoved.HasValue && !scannedSet.Contains(PortKey(e.Protocol, e.Ports, e.Service)))
            .Select(e => new ScanReviewItem
            {
                Primary = $"{e.Ports}/{e.Protocol}",
                Secondary = e.Service,
                Payload = e
            }).ToList();

        if (candidates.Count == 0)
        {
            StatusMessage = "Nothing to remove — all scan-identified ports are still present.";
            return;
        }

        ScanReviewPopup = new ScanReviewViewModel("Remove Ports from Scan",
            $"{candidates.Count} scan-identified port(s) are no longer in the loaded scans. Check the ones to mark removed.",
            candidates,
            selected =>
            {
                var today = DateTime.Today;
                foreach (var item in selected)
                    ((PortsListEntry)item.Payload).DateRemoved = today;
                AfterStructuralChange($"Marked {selected.Count} port(s) removed.");
            },
            () => ScanReviewPopup = null);
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void AddSoftwareRow()
    {
        if (Document is null) return;

        // New manual rows start blank and dated today. The view model is wired to OnRowEdited and
        // opened in the editor straight away.
        var entry = new SoftwareListEntry { IdentifiedByScan = false, DateAdded = DateTime.Today };
        Document.SoftwareList.Add(entry);
        var vm = new SoftwareItemViewModel(entry, OnRowEdited);
        SoftwareItems.Add(vm);
        SoftwareEditor = vm;
        MarkChanged(true);
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void AddPortRow()
    {
        if (Document is null) return;

        // Same pattern as the software row: the entry goes into the document and the view list,
        // and then into the port editor.
        var entry = new PortsListEntry { IdentifiedByScan = false, DateAdded = DateTime.Today };
        Document.PortsList.Add(entry);
        var vm = new PortItemViewModel(entry, OnRowEdited);
        PortItems.Add(vm);
        PortEditor = vm;
        MarkChanged(true);
    }

    [RelayCommand(CanExecute = nameof(HasHostListSelection))]
    private async Task OpenHostListUpdateAsync()
    {
        if (Document is null) return;

        var hosts = SelectedHostSummaries.OfType<HostSummaryRow>().Select(s => s.Host).Distinct().ToList();
        if (hosts.Count == 0) return;

        // Builds one representative row per host from its first battery, skipping hosts with none.
        // For example, 3 selected hosts with one empty give 2 rows for the update popup.
        var rows = hosts.Where(h => h.Stigs.Count > 0)
            .Select(h => new BaselineRowViewModel(h, h.Stigs[0], OnRowEdited))
            .ToList();
        if (rows.Count == 0)
        {
            StatusMessage = "Selected hosts have no test batteries to update.";
            return;
        }

        // The library is loaded only after the empty check, so nothing is fetched when no host can
        // be updated.
        var libraryEntries = await LoadLibraryAsync();

        UpdateSelection = new UpdateSelectionViewModel(Document, rows, libraryEntries, _dialogs,
            () =>
            {
                // Rows are rebuilt from the document after the update, because the representative
                // rows built above are not the grid's own rows.
                RebuildRows();
                MarkChanged(true);
            },
            () =>
            {
                UpdateSelection = null;
            });
    }
}
