/*
 * Manages the open baseline in the editor's view model. It covers opening and closing a document,
 * removing the selected hosts, tracking unsaved edits with a debounced auto-save, and rebuilding
 * every bound collection, count and status chip from the document. Row edits reach MarkChanged
 * through OnRowEdited, while structural edits first rebuild the rows through
 * AfterStructuralChange; either way IsDirty is set and a 600 ms auto-save timer is restarted. A
 * recent-files list is kept as one newline-joined Preferences string and is mirrored into
 * RecentFiles in place. _suppressRecentSelection stops a programmatic selection change from
 * reopening a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;

namespace VelriLio.Maui.Baseline.ViewModels;

public sealed partial class BaselineEditorViewModel : ObservableObject
{
    /// <summary>
    /// Runs only while HasHostListSelection allows it. After the user confirms, each selected host
    /// is removed from the document, and AfterStructuralChange then rebuilds the rows and schedules
    /// a save.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasHostListSelection))]
    private async Task RemoveSelectedHostListHostsAsync()
    {
        if (Document == null)
        {
            return;
        }

        // Items that are not HostSummaryRow are skipped. Distinct makes a host reached through
        // several rows count and be removed only once.
        List<BaselineHost> hosts = SelectedHostSummaries
            .OfType<HostSummaryRow>()
            .Select(s => s.Host)
            .Distinct()
            .ToList();
        if (hosts.Count == 0)
        {
            return;
        }

        // For example, two hosts holding 3 and 1 entries produce the prompt "Remove 2 hosts and
        // all 4 test batteries?" followed by their names.
        int stigCount = hosts.Sum(h => h.Stigs.Count);
        string message = $"Remove {Plural(hosts.Count, "host", "hosts")} and all {Plural(stigCount, "test battery", "test batteries")}?\n\n"
                         + FormatHostList(hosts.Select(h => h.Name).ToList());
        if (!await _dialogs.ConfirmAsync("Remove Hosts", message, "Yes", "No"))
        {
            return;
        }

        foreach (BaselineHost host in hosts)
        {
            BaselineOperations.RemoveHost(Document, host);
        }

        // RebuildRows clears SelectedRows but not this collection, so it is cleared here to stop
        // it holding removed hosts.
        SelectedHostSummaries.Clear();
        AfterStructuralChange("Removed " + Plural(hosts.Count, "host", "hosts") + ".");
    }

    /// <summary>
    /// Plural(1, "host", "hosts") gives "1 host", and both 0 and 2 take the plural form, for
    /// example "0 hosts".
    /// </summary>
    private static string Plural(int count, string singular, string plural) =>
        $"{count} {(count == 1 ? singular : plural)}";

    /// <summary>
    /// Shows at most ten names. With 13 names the text lists the first ten followed by ", and 3
    /// more".
    /// </summary>
    private static string FormatHostList(IReadOnlyList<string> names)
    {
        string listed = string.Join(", ", names.Take(10));
        return names.Count <= 10 ? listed : $"{listed}, and {names.Count - 10} more";
    }

    private void OnSelectedRowsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        RemoveSelectedStigsCommand.NotifyCanExecuteChanged();
        RemoveSelectedHostsCommand.NotifyCanExecuteChanged();
        OpenUpdateCommand.NotifyCanExecuteChanged();
        // True only when every selected row belongs to exactly one host; an empty selection gives
        // a count of 0 and therefore false.
        SingleHostSelected = SelectedRows.OfType<BaselineRowViewModel>().Select(r => r.Host).Distinct().Count() == 1;
    }

    /// <summary>
    /// Returns true when it is fine to drop the document: at once if nothing is unsaved, otherwise
    /// the user's answer.
    /// </summary>
    private async Task<bool> ConfirmDiscardAsync()
    {
        if (!IsDirty)
        {
            return true;
        }

        return await _dialogs.ConfirmAsync(
            "Unsaved Changes",
            FileName + " has unsaved changes that will be lost. Continue without saving?",
            "Discard Changes",
            "Cancel");
    }

    /// <summary>
    /// Serializes the document with BaselineJson.Options into memory and hands that stream to the
    /// save dialog, returning whatever path result the dialog gives.
    /// </summary>
    private async Task<string?> PickSaveLocationAsync(BaselineDocument document, string suggestedName)
    {
        using var stream = new MemoryStream();
        await JsonSerializer.SerializeAsync(stream, document, BaselineJson.Options);
        // Rewinds the stream after writing; otherwise the dialog would read from the end and
        // receive no bytes.
        stream.Position = 0;
        return await _dialogs.SaveFileAsync(suggestedName, stream);
    }

    [RelayCommand]
    private async Task CloseAsync()
    {
        // The flush runs first so that a successful write clears IsDirty and the discard prompt is
        // skipped. If the flush throws, the error is shown and the prompt decides instead.
        try
        {
            await FlushPendingSaveAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = "Save failed: " + ex.Message;
        }

        if (!await ConfirmDiscardAsync())
        {
            return;
        }

        CloseDocument();
    }

    /// <summary>
    /// Returns the view model to its no-document state. RebuildRows with a null Document empties
    /// all collections and zeroes every count.
    /// </summary>
    public void CloseDocument()
    {
        Document = null;
        CurrentFilePath = null;
        HasDocument = false;
        IsDirty = false;
        IsLegacyFile = false;
        SaveStatus = "";
        StatusMessage = "No baseline open.";
        UpdateSelection = null;
        CloneHost = null;
        AddHostPopup = null;
        ExcelImportPopup = null;
        ComparePopup = null;
        HostDrawer = null;
        SoftwareEditor = null;
        PortEditor = null;
        ExceptionEditorItem = null;
        AcasSyncPopup = null;
        ScanReviewPopup = null;
        ScanCardFilter = null;
        // Clears the recent-file selection without triggering OnSelectedRecentFileChanged, which
        // would otherwise try to open a file.
        SetSelectedRecentSuppressed(null);
        RebuildRows();
    }

    /// <summary>
    /// Installs a freshly loaded document as clean, closes every popup and editor, rebuilds the
    /// rows, and starts the library and ACAS loads without awaiting them.
    /// </summary>
    private void SetDocument(BaselineDocument document, string? path, bool isLegacy)
    {
        Document = document;
        CurrentFilePath = path;
        RecordRecentFile(path);
        IsLegacyFile = isLegacy;
        IsDirty = false;
        HasDocument = true;
        UpdateSelection = null;
        CloneHost = null;
        AddHostPopup = null;
        ExcelImportPopup = null;
        ComparePopup = null;
        HostDrawer = null;
        SoftwareEditor = null;
        PortEditor = null;
        ExceptionEditorItem = null;
        AcasSyncPopup = null;
        ScanReviewPopup = null;
        if (ScanCardFilter != null)
        {
            ScanCardFilter = null;
        }

        // Legacy files are never written by AutoSaveAsync or FlushPendingSaveAsync, so no saved
        // status is shown for them.
        SaveStatus = isLegacy ? "" : "✓ All changes saved automatically";
        SaveStatusColor = ResolveColor("RadSuccessColor", Color.FromArgb("#2E7D32"));
        RecordRecentFile(path);
        LoadSystemInfoFields();
        RebuildRows();
        LoadLibraryAsync();
        WarmAcasStatusAsync();
        DocumentChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Rebuilds before marking the change, so the collections already show the change when
    /// DocumentChanged is raised.
    /// </summary>
    private void AfterStructuralChange(string status)
    {
        RebuildRows();
        StatusMessage = status;
        MarkChanged();
    }

    /// <summary>
    /// Each call cancels the previous debounce token and starts a new one, so a burst of edits
    /// leads to one save 600 ms after the last edit. Passing false marks the document dirty without
    /// raising DocumentChanged.
    /// </summary>
    private void MarkChanged(bool raiseDocumentChanged = true)
    {
        IsDirty = true;
        _autoSaveCts?.Cancel();
        var cts = new CancellationTokenSource();
        _autoSaveCts = cts;
        _ = DebouncedAutoSaveAsync(cts.Token);
        if (raiseDocumentChanged)
        {
            DocumentChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private async Task DebouncedAutoSaveAsync(CancellationToken cancellationToken)
    {
        try
        {
            // A delay cancelled by a newer edit or by a flush throws TaskCanceledException, and
            // the method then returns without saving.
            await Task.Delay(600, cancellationToken);
        }
        catch (TaskCanceledException)
        {
            return;
        }

        await AutoSaveAsync();
        // Scan flags and scan status are recomputed after every save attempt, on the main thread
        // where the bound properties live.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            RecomputeScanFlags();
            ApplyScanStatus();
        });
    }

    /// <summary>Write any pending edit to disk immediately, cancelling the debounce timer.</summary>
    public async Task FlushPendingSaveAsync()
    {
        // Nothing is written when the document is clean, absent, has no path, or is legacy. Unlike
        // AutoSaveAsync, a save exception reaches the caller.
        if (!IsDirty || Document == null || string.IsNullOrEmpty(CurrentFilePath) || IsLegacyFile)
        {
            return;
        }

        // Cancels the pending debounce so the timer does not write a second time after this flush.
        _autoSaveCts?.Cancel();
        _autoSaveCts = null;
        await _files.SaveAsync(Document, CurrentFilePath);
        IsDirty = false;
    }

    /// <summary>
    /// Reports progress and the outcome through SaveStatus and its colour. On failure IsDirty stays
    /// true, so a later edit or flush tries again.
    /// </summary>
    private async Task AutoSaveAsync()
    {
        if (Document == null || CurrentFilePath == null || IsLegacyFile)
        {
            return;
        }

        SaveStatus = "Saving…";
        SaveStatusColor = ResolveColor("RadInfoColor", Color.FromArgb("#2B7DE9"));
        try
        {
            await _files.SaveAsync(Document, CurrentFilePath);
            IsDirty = false;
            SaveStatus = "✓ All changes saved automatically";
            SaveStatusColor = ResolveColor("RadSuccessColor", Color.FromArgb("#2E7D32"));
        }
        catch (Exception ex)
        {
            SaveStatus = "⚠ Save failed";
            SaveStatusColor = ResolveColor("RadErrorColor", Color.FromArgb("#C62828"));
            StatusMessage = "Auto-save failed: " + ex.Message;
        }
    }

    /// <summary>
    /// Looks up a theme resource and accepts either a brush, taking its colour, or a plain Color. A
    /// missing application, a missing key or any other resource type yields the fallback.
    /// </summary>
    private static Color ResolveColor(string themeKey, Color fallback)
    {
        if (Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue(themeKey, out object? resource) == true)
        {
            if (resource is Microsoft.Maui.Controls.SolidColorBrush brush)
            {
                return brush.Color;
            }

            if (resource is Color color)
            {
                return color;
            }
        }

        return fallback;
    }

    /// <summary>
    /// Clears and refills every bound collection from Document. Rows and host summaries respect the
    /// card filter, and AcasOnly trims rows but not host summaries. Test-plan rows, the exception,
    /// software and port lists, and the counts always cover the whole document.
    /// </summary>
    private void RebuildRows()
    {
        Rows.Clear();
        SelectedRows.Clear();
        HostSummaries.Clear();
        TestplanStigs.Clear();
        Exceptions.Clear();
        SoftwareItems.Clear();
        PortItems.Clear();
        RefreshMirrorToggles();
        if (Document == null)
        {
            AcasCount = ExceptionCount = StigCount = BatteryCount = HostCount = 0;
            ScannedNotInBaselineCount = HostInfoMismatchCount = 0;
            HostsNotInScansCount = 0;
            RecomputeScanFlags();
            return;
        }

        // The scan index is built once per rebuild and shared by every PassesCardFilter call.
        AcasScanIndex scans = AcasScanIndex.Build(_acasScans);
        foreach (BaselineHost host in Document.Hosts)
        {
            if (!PassesCardFilter(host, scans))
            {
                continue;
            }

            foreach (StigEntry stig in host.Stigs)
            {
                if (AcasOnly && stig.Id != "Assured Compliance Assessment Solution (ACAS)")
                {
                    continue;
                }

                Rows.Add(new BaselineRowViewModel(host, stig, OnRowEdited));
            }

            HostSummaries.Add(new HostSummaryRow(host));
        }

        // The same STIG at the same version and release on two hosts becomes one test-plan row
        // listing both; a different release gets its own row. The title comes from the first
        // entry, and rows sort by title ignoring case.
        var byBattery = from host in Document.Hosts
                        from stig in host.Stigs
                        group (host, stig) by (stig.Id, stig.Version, stig.Release);
        foreach (var battery in byBattery.OrderBy(g => g.First().stig.Title, StringComparer.OrdinalIgnoreCase))
        {
            List<string> hostNames = battery
                .Select(p => p.host.Name)
                .Distinct(StringComparer.Ordinal)
                .OrderBy(n => n)
                .ToList();
            TestplanStigs.Add(new TestplanStigRow(
                battery.Key.Id,
                battery.First().stig.Title,
                battery.Key.Version,
                battery.Key.Release,
                hostNames));
        }

        foreach (ExceptionEntry item in Document.Exceptions)
        {
            Exceptions.Add(item);
        }

        foreach (SoftwareListEntry entry in Document.SoftwareList)
        {
            SoftwareItems.Add(new SoftwareItemViewModel(entry, OnRowEdited));
        }

        foreach (PortsListEntry entry in Document.PortsList)
        {
            PortItems.Add(new PortItemViewModel(entry, OnRowEdited));
        }

        HostCount = Document.Hosts.Count;
        BatteryCount = Document.Hosts.Sum(h => h.Stigs.Count);
        // BatteryCount counts every entry on every host, including ACAS and repeated entries,
        // while StigCount counts distinct test-plan rows other than ACAS.
        StigCount = TestplanStigs.Count(r => r.StigId != "Assured Compliance Assessment Solution (ACAS)");
        AcasCount = Document.Hosts.Count(h => BaselineOperations.HasAcas(h));
        ExceptionCount = Document.Exceptions.Count;
        ApplyScanStatus();
        BuildStatusChips();
        RecomputeScanFlags();
    }

    /// <summary>Whether the host passes the card filter that is currently active.</summary>
    private bool PassesCardFilter(BaselineHost host, AcasScanIndex scans)
    {
        if (string.IsNullOrEmpty(ScanCardFilter))
        {
            return true;
        }

        if (ScanCardFilter == CardFilterIncomplete)
        {
            return IsHostInfoIncomplete(host);
        }

        (bool inAcas, string data) = AcasSyncOps.GetScanStatus(host, scans);
        // "Not in scans" keeps hosts absent from the ACAS scans. "Mismatch" keeps hosts that are
        // present but whose data status is not "Yes". Any other filter value lets every host
        // through.
        return ScanCardFilter switch
        {
            CardFilterNotInScans => !inAcas,
            CardFilterMismatch => inAcas && data != "Yes",
            _ => true
        };
    }

    /// <summary>
    /// Only "Computing" assets can be incomplete, and a single blank IP, MAC or FQDN is enough.
    /// Other asset types never count.
    /// </summary>
    private static bool IsHostInfoIncomplete(BaselineHost host) =>
        host.Info.AssetType == "Computing"
        && (string.IsNullOrWhiteSpace(host.Info.Ip)
            || string.IsNullOrWhiteSpace(host.Info.Mac)
            || string.IsNullOrWhiteSpace(host.Info.Fqdn));

    private void BuildStatusChips()
    {
        StatusChips.Clear();
        if (Document == null)
        {
            return;
        }

        Color success = ResolveColor("RadSuccessColor", Color.FromArgb("#2E7D32"));
        Color error = ResolveColor("RadErrorColor", Color.FromArgb("#C62828"));
        Color muted = ResolveColor("RadOnSurfaceLowColor", Colors.Gray);

        // Per host, every entry beyond the first sharing the same Id, Site and Instance counts as
        // a duplicate; three such entries add 2.
        int duplicates = Document.Hosts.Sum(h => h.Stigs.GroupBy(s => (s.Id, s.Site, s.Instance)).Sum(g => g.Count() - 1));
        StatusChips.Add(duplicates > 0
            ? new StatusChipViewModel($"Baseline · {duplicates} duplicate{(duplicates == 1 ? "" : "s")}", StatusChipState.Issue, error)
            : new StatusChipViewModel("Baseline", StatusChipState.Ok, success));

        int incomplete = Document.Hosts.Count(IsHostInfoIncomplete);
        // The incomplete chip carries the CardFilterIncomplete key and whether that filter is
        // active now; the OK chip carries neither.
        StatusChips.Add(incomplete > 0
            ? new StatusChipViewModel($"Host info · {incomplete} incomplete", StatusChipState.Issue, error, CardFilterIncomplete, ScanCardFilter == CardFilterIncomplete)
            : new StatusChipViewModel("Host info", StatusChipState.Ok, success));

        // Library, CKL and SCAP chips appear only when their feature flags are on. CKL and SCAP
        // are always shown as not connected.
        if (ShowStigLibraryFeatures)
        {
            StatusChips.Add(_allLibraryEntries != null && _allLibraryEntries.Count > 0
                ? new StatusChipViewModel("STIG library", StatusChipState.Ok, success)
                : new StatusChipViewModel("STIG library", StatusChipState.NotConnected, muted));
        }

        if (ShowCklFeatures)
        {
            StatusChips.Add(new StatusChipViewModel("CKL", StatusChipState.NotConnected, muted));
        }

        StatusChips.Add(AcasConnected
            ? new StatusChipViewModel("ACAS", StatusChipState.Ok, success)
            : new StatusChipViewModel("ACAS", StatusChipState.NotConnected, muted));

        if (ShowScapFeatures)
        {
            StatusChips.Add(new StatusChipViewModel("SCAP", StatusChipState.NotConnected, muted));
        }
    }

    private void OnRowEdited()
    {
        MarkChanged();
    }

    private void LoadRecentFiles()
    {
        SyncRecentFiles(ReadRecentFromStore());
    }

    /// <summary>
    /// Changes RecentFiles in place rather than replacing it. For example, [a,b,c] reconciled to
    /// [c,a] first drops b, then moves c to index 0, giving [c,a].
    /// </summary>
    private void SyncRecentFiles(IEnumerable<string> desired)
    {
        List<string> list = desired.ToList();
        for (int i = RecentFiles.Count - 1; i >= 0; i--)
        {
            // Removal compares paths ignoring case, whereas the IndexOf lookup below compares them
            // exactly.
            if (!list.Contains(RecentFiles[i], StringComparer.OrdinalIgnoreCase))
            {
                RecentFiles.RemoveAt(i);
            }
        }

        for (int i = 0; i < list.Count; i++)
        {
            int current = RecentFiles.IndexOf(list[i]);
            if (current < 0)
            {
                // Math.Min keeps the insert and move targets inside the collection while it is
                // still shorter than the desired list.
                RecentFiles.Insert(Math.Min(i, RecentFiles.Count), list[i]);
            }
            else if (current != i)
            {
                RecentFiles.Move(current, Math.Min(i, RecentFiles.Count - 1));
            }
        }
    }

    /// <summary>Drop a path from the recent-files list.</summary>
    public void ForgetRecentFile(string path)
    {
        List<string> paths = ReadRecentFromStore().ToList();
        // When no stored path matches ignoring case, nothing is written or synced.
        if (paths.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase)) == 0)
        {
            return;
        }

        WriteRecentToStore(paths);
        SyncRecentFiles(paths);
    }

    /// <summary>
    /// Moves the path to the front, dropping case-insensitive copies, and trims the list to
    /// MaxRecentFiles. It then persists the list, syncs the collection, and selects the path
    /// without reopening it.
    /// </summary>
    private void RecordRecentFile(string? path)
    {
        List<string> paths = ReadRecentFromStore().ToList();
        paths.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        paths.Insert(0, path!);
        if (paths.Count > MaxRecentFiles)
        {
            paths.RemoveRange(MaxRecentFiles, paths.Count - MaxRecentFiles);
        }

        WriteRecentToStore(paths);
        SyncRecentFiles(paths);
        SetSelectedRecentSuppressed(path);
    }

    private void SetSelectedRecentSuppressed(string? path)
    {
        // The flag is raised only for the duration of this assignment, so
        // OnSelectedRecentFileChanged ignores just this change.
        _suppressRecentSelection = true;
        SelectedRecentFile = path;
        _suppressRecentSelection = false;
    }

    private static IEnumerable<string> ReadRecentFromStore()
    {
        try
        {
            // Paths are stored as one newline-separated string, and empty segments are dropped.
            // Any exception while reading gives an empty list.
            string raw = Preferences.Default.Get(RecentFilesKey, "");
            return string.IsNullOrEmpty(raw)
                ? Array.Empty<string>()
                : raw.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }
        catch
        {
            return Array.Empty<string>();
        }
    }

    private static void WriteRecentToStore(IEnumerable<string> paths)
    {
        try
        {
            // A failed write is ignored, so the list simply isn't persisted that time.
            Preferences.Default.Set(RecentFilesKey, string.Join('\n', paths));
        }
        catch
        {
        }
    }

    /// <summary>
    /// While _suppressMirror is set the toggle is not forwarded; otherwise it goes to the host-list
    /// mirror callback under "software". The ports handler uses "ports".
    /// </summary>
    partial void OnMirrorSoftwareListChanged(bool value)
    {
        if (!_suppressMirror)
        {
            _options.HostListMirrorSet?.Invoke("software", value);
        }
    }

    partial void OnMirrorPortsListChanged(bool value)
    {
        if (!_suppressMirror)
        {
            _options.HostListMirrorSet?.Invoke("ports", value);
        }
    }

    /// <summary>
    /// The preference write may fail silently, but the rows are rebuilt either way because row
    /// filtering reads AcasOnly.
    /// </summary>
    partial void OnAcasOnlyChanged(bool value)
    {
        try
        {
            Preferences.Default.Set(AcasOnlyKey, value);
        }
        catch
        {
        }

        RebuildRows();
    }

    partial void OnScanCardFilterChanged(string? value)
    {
        RebuildRows();
    }

    partial void OnSelectedRecentFileChanged(string? value)
    {
        // Programmatic selections and cleared selections are ignored; only a real user pick opens
        // a file.
        if (_suppressRecentSelection || string.IsNullOrEmpty(value))
        {
            return;
        }

        string path = value;
        // If the user keeps the unsaved changes, the selection is put back to the current file
        // without triggering another open.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (!await ConfirmDiscardAsync())
            {
                SetSelectedRecentSuppressed(CurrentFilePath);
                return;
            }

            await OpenFileAsync(path);
        });
    }

    partial void OnExceptionEditorTypeDisplayChanged(string? value)
    {
        // Skipped while the editor is being filled, so loading an item doesn't mark the document
        // dirty. The comment handler below follows the same rule.
        if (_loadingExceptionEditor || ExceptionEditorItem == null)
        {
            return;
        }

        // Maps the display label to the stored type value; null or any other label becomes "Not
        // Defined".
        ExceptionEditorItem.Type = value switch
        {
            "Documented" => "documented",
            "False Positive" => "falsepositive",
            "Misleading" => "misleading",
            _ => "Not Defined"
        };
        _exceptionEditorDirty = true;
        MarkChanged();
    }

    partial void OnExceptionEditorCommentChanged(string? value)
    {
        if (_loadingExceptionEditor || ExceptionEditorItem == null)
        {
            return;
        }

        // A null comment is stored as an empty string.
        ExceptionEditorItem.Comment = value ?? "";
        _exceptionEditorDirty = true;
        MarkChanged();
    }

    partial void OnTestplanDrawerItemChanged(TestplanStigRow? value)
    {
        // TestplanDrawerHosts depends on the selected drawer item, so bindings are told to re-read
        // it.
        OnPropertyChanged(nameof(TestplanDrawerHosts));
    }
}
