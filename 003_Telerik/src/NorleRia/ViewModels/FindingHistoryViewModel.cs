/*
 * Builds two grid views from the finding history that FindingHistoryService holds: one of
 * findings, with their open or remediated status and dates, and one of the scans recorded. Each
 * Changed event from the service, and construction itself, runs RebuildAsync. It copies plugin and
 * scan data on the calling thread, fills both DataTables inside Task.Run, then applies them only
 * if no newer rebuild has started since. The filter picker re-filters the current findings table
 * without a rebuild. The MatchOnIp toggle is passed back to the service, except while a rebuild is
 * loading it from the history.
 */
using System.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorleRia.Helpers;
using NorleRia.Services;
using VelriLio.Maui.Baseline.Models;

namespace NorleRia.ViewModels;

/// <summary>
/// Finding history: every finding recorded under the Baseline as first identified,
/// last seen and remediated, worked out from every scan on record. Reads the system's
/// Baseline through <see cref="FindingHistoryService"/>, so the scans loaded on any
/// screen, at any time, are what the history is built from.
/// </summary>
public sealed partial class FindingHistoryViewModel : ObservableObject
{
    /// <summary>
    /// The order must match the cases in ApplyFilter: index 0 shows Remediated rows, 1 shows Open
    /// rows, and any other index shows All.
    /// </summary>
    public static string[] Filters { get; } = ["Remediated", "Open", "All"];

    private readonly FindingHistoryService _history;
    /// <summary>
    /// True only while RebuildAsync copies MatchOnIp from the history, so OnMatchOnIpChanged
    /// doesn't send that same value back to the service.
    /// </summary>
    private bool _syncing;
    /// <summary>
    /// Generation counter. Say rebuild 3 is still running in Task.Run when rebuild 4 starts: 3 then
    /// finishes, finds _rebuild is 4, and drops its tables.
    /// </summary>
    private int _rebuild;

    [ObservableProperty] private string _statusTitle    = string.Empty;
    [ObservableProperty] private string _statusDetail   = string.Empty;
    [ObservableProperty] private bool   _hasHistory;
    [ObservableProperty] private bool   _matchOnIp;
    [ObservableProperty] private int    _filterIndex;
    /// <summary>
    /// Both views stay null until the first rebuild gets past its await.
    /// </summary>
    [ObservableProperty] private DataView _findingsView = null!;
    [ObservableProperty] private DataView _scansView    = null!;
    [ObservableProperty] private string _selectedScanId   = null!;
    [ObservableProperty] private string _selectedScanName = string.Empty;

    /// <summary>
    /// Replaced by each rebuild that completes; ApplyFilter wraps whichever table is current.
    /// </summary>
    private DataTable _findings = NewFindingsTable();

    public FindingHistoryViewModel(FindingHistoryService history)
    {
        _history = history;
        // Subscribed before the first rebuild, so any later change to the history starts a fresh
        // rebuild.
        _history.Changed += (_, _) => RebuildAsync();
        RebuildAsync();
    }

    private bool CanRemove => SelectedScanId != null;

    [RelayCommand(CanExecute = nameof(CanRemove))]
    private async Task RemoveSelectedScanAsync()
    {
        // Read before awaiting the dialog, because a rebuild that completes meanwhile can clear
        // the selection; the captured id is the one removed.
        var id = SelectedScanId;
        if (id == null) return;

        // With no window or page there is nothing to confirm on, so the command does nothing.
        var page = Application.Current?.Windows.FirstOrDefault()?.Page;
        if (page == null) return;

        if (!await page.DisplayAlertAsync("Remove scan from history",
                $"Take \"{SelectedScanName}\" out of this Baseline's finding history? Its findings stop counting toward " +
                "first-identified and remediated dates, and it won't be recorded again, even if you load it.",
                "Remove", "Cancel"))
            return;

        _history.RemoveScan(id);
        // Clearing the id also disables this command, through OnSelectedScanIdChanged.
        SelectedScanId   = null;
        SelectedScanName = string.Empty;
    }

    /// <summary>Rebuilds both tables from the live History on a background thread.</summary>
    private async Task RebuildAsync()
    {
        // Taken before the first await, on the calling thread, so the newest call always holds the
        // highest number.
        int rebuild = ++_rebuild;

        // Plugin names, severities and per-scan host details are copied into a new dictionary and
        // new lists here, before the background work. If there is no history, both are empty.
        var result   = _history.Result;
        var history  = _history.History;
        var plugins  = history?.Plugins.ToDictionary(kv => kv.Key, kv => (kv.Value.Name, kv.Value.Severity))
                       ?? [];
        var scans    = history?.Scans.Select(s => (
                        s.Id, s.FileName, s.ReportName, s.RecordedAt,
                        Hosts: s.Hosts.Select(h => (h.ScanTime, h.Good, h.Credentialed)).ToList()))
                       .ToList()
                       ?? [];

        var (findings, scanInfo, open, remediated) = await Task.Run(() =>
        {
            var findings = NewFindingsTable();
            int open = 0, remediated = 0;

            findings.BeginLoadData();
            // Sorted by host name ignoring case, then by plugin id, so rows come in the same order
            // on every rebuild.
            foreach (var f in result.Findings.Values.OrderBy(r => r.HostName, StringComparer.OrdinalIgnoreCase)
                                                    .ThenBy(r => r.PluginId, StringComparer.Ordinal))
            {
                // A plugin missing from the dictionary leaves the default tuple, so its name and
                // severity cells become "".
                plugins.TryGetValue(f.PluginId, out var plugin);
                var occ = f.Current;

                // Each finding counts toward exactly one of these totals, and both feed the status
                // text.
                if (f.IsOpen) open++; else remediated++;

                findings.Rows.Add(
                    f.IsOpen ? "Open" : "Remediated",
                    f.HostName.Length > 0 ? f.HostName : f.HostIp,
                    f.HostIp,
                    f.PluginId,
                    plugin.Name ?? "",
                    plugin.Severity ?? "",
                    FindingHistoryService.Day(f.FirstIdentified),
                    FindingHistoryService.Day(occ.LastSeen),
                    occ.Remediated is { } r ? FindingHistoryService.Day(r) : "",
                    occ.RemediatedBy,
                    f.Occurrences.Count,
                    FindingHistoryService.Flag(f),
                    f.AssetId);
            }
            // BeginLoadData and EndLoadData bracket the bulk add so the table suspends
            // notifications and index upkeep while rows go in.
            findings.EndLoadData();

            var scansTable = new DataTable();
            scansTable.Columns.Add("File");
            scansTable.Columns.Add("Report");
            scansTable.Columns.Add("Scanned");
            scansTable.Columns.Add("Hosts",             typeof(int));
            scansTable.Columns.Add("Good Hosts",        typeof(int));
            scansTable.Columns.Add("Credentialed Hosts", typeof(int));
            scansTable.Columns.Add("Recorded");
            scansTable.Columns.Add("Scan ID");

            // Newest first; a scan's date is its newest recorded host's date.
            foreach (var s in scans.OrderByDescending(s => s.Hosts.Max(h => h.Item1) ?? DateTimeOffset.MinValue))
            {
                // Scans are ordered by their newest dated host; a scan with no dated hosts sorts
                // last because the Max of an empty or all-null set is null. The date cell compares
                // formatted days: hosts scanned twice on the same day give that one day, hosts on
                // two different days give "first to last", and no dated host gives "No date".
                var when = s.Hosts.Where(h => h.Item1 != null).Select(h => h.Item1!.Value).ToList();
                string date = when.Count == 0 ? "No date"
                              : FindingHistoryService.Day(when.Min()) == FindingHistoryService.Day(when.Max()) ? FindingHistoryService.Day(when.Min())
                              : FindingHistoryService.Day(when.Min()) + " to " + FindingHistoryService.Day(when.Max());

                scansTable.Rows.Add(
                    s.FileName, s.ReportName, date,
                    s.Hosts.Count,
                    s.Hosts.Count(h => h.Good),
                    s.Hosts.Count(h => h.Credentialed),
                    FindingHistoryService.Day(s.RecordedAt),
                    s.Id);
            }

            return (findings, scansTable, open, remediated);
        });

        if (rebuild != _rebuild) return; // superseded by a newer load - the view keeps its selections

        // The value comes from the history rather than from the user, so writing it back is
        // suppressed.
        _syncing    = true;
        MatchOnIp   = history?.MatchOnIp ?? false;
        _syncing    = false;

        _findings    = findings;
        ApplyFilter();
        ScansView    = new DataView(scanInfo);
        HasHistory   = scans.Count > 0;

        // A re-built table may no longer contain the row that was selected.
        var selected = SelectedScanId;
        // Item1 is the scan Id. Clearing a selection that no longer exists also disables the
        // remove command.
        if (selected != null && !scans.Any(s => s.Item1 == selected))
        {
            SelectedScanId   = null;
            SelectedScanName = string.Empty;
        }

        // Checked in order: no Baseline, then the legacy format, then no scans, then a summary.
        // For example, 1 scan with 1200 remediated findings reads "1 scan recorded in …" and
        // "1,200 findings remediated" (grouping follows the current culture).
        if (!_history.HasBaseline)
        {
            StatusTitle  = "No Baseline open";
            StatusDetail = "Finding history is kept in the system's Baseline. Open it on Files → Baseline: the scans " +
                           "loaded now are recorded as soon as it opens, and every scan loaded while it's open is recorded too.";
        }
        else if (_history.BaselineIsLegacy)
        {
            StatusTitle  = "This Baseline is an older XML file";
            StatusDetail = "Finding history can't be kept in the old format, so no scans are recorded. Convert it " +
                           "(the banner on Files → Baseline; the original is kept as a .bak) and the scans loaded now " +
                           "are recorded straight away.";
        }
        else if (scans.Count == 0)
        {
            StatusTitle  = $"No scans recorded yet in {_history.BaselineName}";
            StatusDetail = "Load scans while this Baseline is open and each one is recorded. Load your oldest scans once " +
                           "to build the history: First Identified can only go back as far as the oldest scan recorded.";
        }
        else
        {
            StatusTitle  = $"{scans.Count} scan{(scans.Count == 1 ? "" : "s")} recorded in {_history.BaselineName}";
            StatusDetail = $"{remediated:N0} finding{(remediated == 1 ? "" : "s")} remediated, {open:N0} open. " +
                           "Dates are worked out from every scan recorded, in whatever order they were loaded. " +
                           "Only a Good scan (credentialed, for a finding a credentialed scan found) proves a fix. " +
                           "Informational findings aren't tracked.";
        }
    }

    private void ApplyFilter()
    {
        var view = new DataView(_findings);
        // These strings must match the Status values written by RebuildAsync; an empty filter
        // shows every row.
        view.RowFilter = FilterIndex switch
        {
            0 => "[Status] = 'Remediated'",
            1 => "[Status] = 'Open'",
            _ => "",
        };
        // A new view is assigned each time, so the property always raises a change notice.
        FindingsView = view;
    }

    /// <summary>
    /// Column order must match the order of values passed to Rows.Add in RebuildAsync. Columns
    /// given no type hold strings.
    /// </summary>
    private static DataTable NewFindingsTable()
    {
        var t = new DataTable();
        t.Columns.Add("Status");
        t.Columns.Add("Hostname");
        t.Columns.Add("Host IP");
        t.Columns.Add("Plugin ID");
        t.Columns.Add("Plugin Name");
        t.Columns.Add("Nessus Severity");
        t.Columns.Add("First Identified");
        t.Columns.Add("Last Seen");
        t.Columns.Add("Remediated");
        t.Columns.Add("Proved Fixed By");
        t.Columns.Add("Occurrences", typeof(int));
        t.Columns.Add("Finding History");
        t.Columns.Add("Asset ID");
        return t;
    }

    partial void OnMatchOnIpChanged(bool value)
    {
        // Only a change the user makes reaches the service, which may then raise Changed and
        // trigger a rebuild.
        if (!_syncing) _history.SetMatchOnIp(value);
    }

    /// <summary>
    /// Re-filters the current table; no rebuild runs.
    /// </summary>
    partial void OnFilterIndexChanged(int value) => ApplyFilter();

    /// <summary>
    /// Re-evaluates CanRemove whenever the selection changes.
    /// </summary>
    partial void OnSelectedScanIdChanged(string value) => RemoveSelectedScanCommand.NotifyCanExecuteChanged();
}
