/*
 * Compares the open baseline with scanned hosts fetched from the _acas service. SyncFromAcasAsync
 * fetches scans on demand and builds an add/update plan with AcasSyncOps.BuildPlan. A non-empty
 * plan goes to an AcasSyncViewModel popup, which reports back through AfterStructuralChange.
 * WarmAcasStatusAsync caches scans in _acasScans, and ApplyScanStatus reads that cache to stamp
 * scan status on rows and host summaries and to fill three counters. The host drawer callbacks
 * choose between refreshing one host's rows and rebuilding the whole grid.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;

namespace VelriLio.Maui.Baseline.ViewModels;

public partial class BaselineEditorViewModel
{
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task SyncFromAcasAsync()
    {
        CloseMenus();
        // BuildPlan and the popup both need the document, so a null document ends the command
        // without any dialog.
        if (Document == null) return;

        IReadOnlyList<AcasScannedHost> scans;
        try
        {
            scans = await _acas.GetScannedHostsAsync();
        }
        catch (Exception ex)
        {
            // A failed fetch only shows the exception message; no plan is built.
            await _dialogs.ShowAlertAsync("Nessus Scan Data Unavailable", ex.Message);
            return;
        }

        if (scans.Count == 0)
        {
            await _dialogs.ShowAlertAsync("No Nessus Scan Data", "No scanned hosts are available. Load Nessus scans in the host application first.");
            return;
        }

        // A popup opens only when at least one list is non-empty; for example, 5 scans that all
        // match give 0 adds and 0 updates, so the up-to-date alert shows instead.
        var (adds, updates) = AcasSyncOps.BuildPlan(Document, scans);
        if (adds.Count == 0 && updates.Count == 0)
        {
            StatusMessage = "Baseline already up to date with the Nessus scans.";
            await _dialogs.ShowAlertAsync("Up to Date", $"All {scans.Count} scanned host(s) are already in the baseline with matching host info.");
            return;
        }

        // onApplied receives the count of added hosts and the count of updated fields for the
        // status text, and onClosed clears the popup property.
        AcasSyncPopup = new AcasSyncViewModel(
            Document, adds, updates,
            onApplied: (added, updated) =>
                AfterStructuralChange($"Added from Nessus scans: {added} host(s) added, {updated} field(s) updated."),
            onClosed: () => AcasSyncPopup = null);
    }

    // ---- scan-status surfacing --

    private async Task WarmAcasStatusAsync()
    {
        try
        {
            // Any failure is treated as an empty scan set, so the status pass below still runs.
            _acasScans = await _acas.GetScannedHostsAsync();
        }
        catch
        {
            // No Nessus data this session.
            _acasScans = Array.Empty<AcasScannedHost>();
        }
        // An empty but successful fetch also gives false, so this reflects whether any scans
        // exist, not whether the fetch worked.
        AcasConnected = _acasScans.Count > 0;
        ApplyScanStatus();
        BuildStatusChips();
    }

    private void ApplyScanStatus()
    {
        // Built from the cached _acasScans on each call; no new fetch happens here.
        var index = AcasScanIndex.Build(_acasScans);
        bool scansPresent = _acasScans.Count > 0;

        foreach (var row in Rows)
        {
            var d = AcasSyncOps.GetScanDetail(row.Host, index);
            row.InScans = d.InScans;
            row.HostInfoMatch = d.HostInfoMatch;
            row.ScanSummary = d.Summary;
            // This separates "not in scans" from "no scans loaded", because GetScanDetail still
            // runs against an empty index.
            row.ScanStatusKnown = scansPresent;
        }

        foreach (var s in HostSummaries)
        {
            var d = AcasSyncOps.GetScanDetail(s.Host, index);
            s.InScans = d.InScans;
            s.HostInfoMatch = d.HostInfoMatch;
            s.ScanSummary = d.Summary;
            s.ScanStatusKnown = scansPresent;
        }

        if (Document == null || !scansPresent)
        {
            // With no scans, every counter is zeroed instead of counting every host as missing.
            HostsNotInScansCount = HostInfoMismatchCount = ScannedNotInBaselineCount = 0;
            return;
        }

        int notInScans = 0;
        int mismatch = 0;
        foreach (var host in Document.Hosts)
        {
            var (inScans, match) = AcasSyncOps.GetScanStatus(host, index);
            // Each host counts at most once: a host missing from the scans counts as missing, and
            // only scanned hosts whose match is not exactly "Yes" count as mismatches.
            if (!inScans) notInScans++;
            else if (match != "Yes") mismatch++;
        }

        HostsNotInScansCount = notInScans;
        HostInfoMismatchCount = mismatch;
        // The size of the add list from the same plan SyncFromAcasAsync builds gives the number of
        // scanned hosts absent from the baseline.
        ScannedNotInBaselineCount = AcasSyncOps.BuildPlan(Document, _acasScans).Adds.Count;
    }

    // ---- host drawer

    [RelayCommand]
    private void OpenHostDrawer(BaselineRowViewModel row) => OpenDrawerForHost(row.Host);

    [RelayCommand]
    private void OpenHostSummaryDrawer(HostSummaryRow row) => OpenDrawerForHost(row.Host);

    private void OpenDrawerForHost(BaselineHost host)
    {
        if (Document == null) return;
        HostDrawer = new HostDrawerViewModel(Document, host, _dialogs,
            // Drawer edit: refresh this host's rows.
            onEdited: () => { RefreshHostRows(host); MarkChanged(); },
            // Structural edit: rebuild the grid, like other whole-document changes.
            onStructureChanged: () => { RebuildRows(); MarkChanged(); },
            onClosed: () => HostDrawer = null);
    }

    private void RefreshHostRows(BaselineHost host)
    {
        // Rows are matched by reference, so only rows that wrap this exact host instance are
        // refreshed.
        foreach (var r in Rows.Where(r => ReferenceEquals(r.Host, host)))
        {
            r.RefreshHostProperties();
            r.RefreshStigProperties();
        }

        foreach (var s in HostSummaries.Where(s => ReferenceEquals(s.Host, host)))
            s.Refresh();
    }
}
