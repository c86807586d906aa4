/*
 * Keeps three derived columns of the vulnerability table in step with a scan history stored in the
 * open baseline document. Messages and baseline events all go through Schedule, which debounces on
 * the main thread and then calls RefreshAsync. RefreshAsync first stamps newly loaded scans into
 * the history, then snapshots that history and derives results on a worker thread. It then writes
 * the results into the live rows under the reports gate. An active bulk load, a refresh already
 * running, or a service not yet started defers the work by setting _refreshAgain, which
 * reschedules once the blocker clears.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using NorleRia.DataStores;
using NorleRia.Helpers;
using NorleRia.Messages;
using NorleRia.Tours;
using VelriLio.Maui.Baseline;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;
namespace NorleRia.Services;
/// <summary>
/// Keeps the Nessus Manager's _dtVulns "Finding History" columns (First Identified, Days Since
/// First Identified, Finding History) in step with the open baseline's scan history.
/// </summary>
public sealed class FindingHistoryService
{
    private readonly DataTableCoordinator _coordinator;
    private readonly ISettingsService _settings;
    /// <summary>
    /// True only while the service sends its own TableUpdatedMessage, so the constructor's handler
    /// ignores that one message.
    /// </summary>
    private bool _selfNotify;
    /// <summary>
    /// Nesting count of active bulk loads. An end message with no matching start cannot push it
    /// below zero.
    /// </summary>
    private int _bulkDepth;
    private bool _started;
    private bool _refreshing;
    /// <summary>
    /// Set when a refresh was requested but skipped or abandoned. It is checked in RefreshAsync's
    /// finally block and when the bulk depth returns to zero.
    /// </summary>
    private bool _refreshAgain;
    /// <summary>
    /// Bumped by each Schedule call, so only the latest call's delayed callback goes on to refresh.
    /// </summary>
    private int _generation;

    /// <summary>
    /// Replaced only by a refresh that gets past the bulk-load check. It stays Empty until then and
    /// keeps its previous value when a derivation throws.
    /// </summary>
    public FindingHistoryResult Result { get; private set; } = FindingHistoryResult.Empty;

    public FindingHistoryService(DataTableCoordinator coordinator, ISettingsService settings)
    {
        _coordinator = coordinator;
        _settings = settings;

        WeakReferenceMessenger.Default.Register<TableUpdatedMessage>(this, (_, m) =>
        {
            // Our own _dtVulns write would otherwise rebuild the baseline grid for nothing.
            if (m.TableName == "_dtVulns" && !_selfNotify)
                Schedule();
        });
        // A what-if toggle re-derives without any baseline write behind it.
        WeakReferenceMessenger.Default.Register<FindingHistoryOptionsChangedMessage>(this, (_, _) => Schedule());
        WeakReferenceMessenger.Default.Register<DataBulkLoadMessage>(this, (_, m) =>
        {
            // For example, two nested starts give depth 2, and two ends return it to 0. At that
            // point a refresh deferred during the load is rescheduled.
            _bulkDepth = m.IsActive ? _bulkDepth + 1 : Math.Max(0, _bulkDepth - 1);
            if (_bulkDepth == 0 && _refreshAgain)
                Schedule();
        });

        // The baseline is resolved only here. If none is available at construction, its document
        // events are never subscribed, and only messages and Start drive refreshes.
        var baseline = Baseline;
        if (baseline is not null)
        {
            baseline.DocumentChanged += (_, _) => Schedule();
            baseline.ScanHistoryChanged += (_, _) => Schedule();
            baseline.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName is nameof(BaselineEditorViewModel.HasDocument)
                    or nameof(BaselineEditorViewModel.CurrentFilePath)
                    or nameof(BaselineEditorViewModel.IsLegacyFile))
                    Schedule();
            };
        }
    }

    /// <summary>
    /// Looked up afresh on every access, so each property below reads whatever instance the service
    /// locator returns at that moment.
    /// </summary>
    private static BaselineEditorViewModel? Baseline => BaselineServices.GetService<BaselineEditorViewModel>();

    public ScanHistory? History => Baseline?.Document?.ScanHistory;
    public bool HasBaseline => Baseline?.HasDocument == true;
    public bool BaselineIsLegacy => Baseline?.IsLegacyFile == true;
    /// <summary>
    /// With no baseline or no path, this yields an empty name.
    /// </summary>
    public string BaselineName => Path.GetFileName(Baseline?.CurrentFilePath ?? "");

    public event EventHandler? Changed;

    /// <summary>
    /// First derivation after the page is live.
    /// </summary>
    public void Start()
    {
        _started = true;
        Schedule();
    }

    /// <summary>
    /// Besides dropping the scan, this marks its id as removed so that RecordLoadedScans will not
    /// stamp it back in while its file stays loaded. The id is added only once, even if the scan is
    /// removed twice.
    /// </summary>
    public void RemoveScan(string scanId)
    {
        Baseline?.UpdateScanHistory(h =>
        {
            h.Scans.RemoveAll(s => s.Id == scanId);
            if (!h.RemovedScanIds.Contains(scanId))
                h.RemovedScanIds.Add(scanId);
        });
    }

    /// <summary>
    /// Clears only the removal mark. The scan reappears on the next refresh if its file is still
    /// loaded.
    /// </summary>
    public void AllowScanAgain(string scanId) =>
        Baseline?.UpdateScanHistory(h => h.RemovedScanIds.Remove(scanId));

    public void SetMatchOnIp(bool on)
    {
        // Writes only when the value actually differs. With no history, null differs from either
        // value, so the update is still attempted.
        if (History?.MatchOnIp != on)
            Baseline?.UpdateScanHistory(h => h.MatchOnIp = on);
    }

    /// <summary>Coalesced: a bulk what-if recolour notifies per cell.</summary>
    private void Schedule()
    {
        // Each call increments the generation on the main thread and then waits 250 ms. If another
        // call arrives in the meantime, the generations no longer match and this call drops out,
        // so three calls within 250 ms produce one refresh.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var generation = ++_generation;
            await Task.Delay(250);
            if (generation == _generation)
                await RefreshAsync();
        });
    }

    private async Task RefreshAsync()
    {
        // A refresh that is blocked is remembered rather than lost. The finally block or the end
        // of a bulk load picks it up.
        if (_refreshing || _bulkDepth > 0 || !_started)
        {
            _refreshAgain = true;
            return;
        }

        // The flag is cleared here, so only requests that arrive during this run cause another
        // pass.
        _refreshing = true;
        _refreshAgain = false;
        try
        {
            // Catch-up for findings offered once, before any baseline was open: to that baseline
            // they are brand new and First Identified must be today, and record-once rules stop a
            // later rescan from fixing that on its own.
            RecordLoadedScans();

            var snapshot = Snapshot();
            // The snapshot is built on the main thread, and only the pure derivation runs on the
            // thread pool. A null snapshot yields Empty, which Join then uses to blank every row.
            var result = snapshot is null
                ? FindingHistoryResult.Empty
                : await Task.Run(() => FindingHistoryEngine.Derive(snapshot.Value.Scans, snapshot.Value.Options));
            // A bulk load that started during derivation discards this result without storing it,
            // and the finally block reschedules.
            if (_bulkDepth > 0)
            {
                _refreshAgain = true;
                return;
            }
            Result = result;

            // Under the gate the reports derivation serialises under: a concurrent re-mirror
            // clears and rewrites _dtVulns, which in-place edits would half-lose.
            bool joined;
            var gate = _coordinator.Reports.SoftwareGate;
            await gate.WaitAsync();
            try
            {
                // Checked again after acquiring the gate, because a bulk load may have begun while
                // this call was waiting.
                if (_bulkDepth > 0)
                {
                    _refreshAgain = true;
                    return;
                }
                joined = Join(result);
            }
            finally { gate.Release(); }

            // The table message is sent only when a cell really changed, which avoids needless
            // grid rebuilds.
            if (joined)
            {
                _selfNotify = true;
                try { WeakReferenceMessenger.Default.Send(new TableUpdatedMessage("_dtVulns")); }
                finally { _selfNotify = false; }
            }

            // Raised after every refresh that completes the join, even when no cell changed. It is
            // not raised on the early returns.
            Changed?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception)
        {
            // A rejected derivation leaves the previous result in place; the grids' plain columns
            // stay honest either way.
        }
        finally
        {
            // Because this sits in finally, a request deferred during this run is rescheduled even
            // after an early return or an exception.
            _refreshing = false;
            if (_refreshAgain)
                Schedule();
        }
    }

    /// <summary>
    /// Stamps the open baseline's loaded scans into History once, the first time each one
    /// is seen. Scans the user removed are not stamped again. Skipped on legacy files.
    /// </summary>
    private void RecordLoadedScans()
    {
        var baseline = Baseline;
        if (baseline is null || !baseline.HasDocument || baseline.Document is not { } doc
            || baseline.IsLegacyFile)
            return;

        var history = doc.ScanHistory;
        // Seeded with the ids already recorded. The have.Add call in the loop also ensures that
        // two loaded files with identical content are recorded as one scan.
        var have = new HashSet<string>(history?.Scans.Select(s => s.Id) ?? Array.Empty<string>(), StringComparer.Ordinal);
        var removed = new HashSet<string>(history?.RemovedScanIds ?? new List<string>(), StringComparer.Ordinal);

        var store = _coordinator.Nessus;
        var fresh = new List<(RecordedScan Scan, ScanObservation Source)>();
        foreach (var observation in store.Observations)
        {
            // Sandbox files from the tour are never recorded into a baseline.
            if (NessviewerTourHost.IsSandboxPath(observation.FilePath))
                continue;
            // The scan id is the file's content hash. Files with no hash are skipped.
            var id = store.ContentHashOf(observation.FilePath);
            if (id is not null && !have.Contains(id) && !removed.Contains(id) && have.Add(id))
                fresh.Add((new RecordedScan
                {
                    Id = id,
                    FileName = Path.GetFileName(observation.FilePath),
                    ReportName = observation.ReportName,
                    RecordedAt = DateTimeOffset.Now,
                    Hosts = observation.Hosts.Select(h => new RecordedHost
                    {
                        Ip = h.Ip,
                        Name = h.Name,
                        ScanTime = h.ScanTime,
                        Status = h.Status,
                        Good = h.Good,
                        Credentialed = h.Credentialed,
                        Identifiers = h.Identifiers.ToList(),
                        Plugins = string.Join(' ', h.Plugins),
                    }).ToList(),
                }, observation));
        }
        // Nothing new means no UpdateScanHistory call, so loading the same scans again raises no
        // history change.
        if (fresh.Count == 0)
            return;

        baseline.UpdateScanHistory(h =>
        {
            foreach (var (scan, source) in fresh)
            {
                h.Scans.Add(scan);
                // Plugin details are recorded on first sight only. An existing entry is never
                // overwritten by a later scan.
                foreach (var (id, detail) in source.Plugins)
                    if (!h.Plugins.ContainsKey(id))
                        h.Plugins[id] = new RecordedPlugin { Name = detail.Name, Severity = detail.Severity };
            }
        });
    }

    /// <summary>
    /// Everything the engine needs, read where the derivation may be off the UI thread. A baseline
    /// with no history has nothing to decide, so it reads as no input.
    /// </summary>
    private (List<HistoryScan> Scans, FindingHistoryOptions Options)? Snapshot()
    {
        if (Baseline is not { HasDocument: true, Document: { } doc } || doc.ScanHistory is not { } history)
            return null;

        // Every recorded host is tied back to the current baseline hosts on each snapshot, so
        // links follow edits to the baseline.
        var links = new BaselineLinks(doc.Hosts);
        var scans = history.Scans.Select(scan => new HistoryScan(
            scan.Id,
            scan.FileName,
            scan.Hosts.Select(h =>
            {
                var ids = h.Identifiers.ToList();
                var link = links.Find(h);
                // Hosts that resolve to the same baseline host share this identifier, which gives
                // the engine a common key for them.
                if (link is not null)
                    ids.Add("baseline:" + link);
                // Plugins are stored space-joined in the history. Empty entries are dropped, so an
                // empty string gives no plugins.
                return new HostObservation(h.Ip, h.Name, h.ScanTime, h.Status, h.Good, h.Credentialed,
                    ids, h.Plugins.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }).ToList())).ToList();

        return (scans, new FindingHistoryOptions(_settings.FindingHistoryGraceDays, history.MatchOnIp));
    }

    /// <summary>
    /// Writes the derived columns straight through the live rows. Returns whether anything changed.
    /// </summary>
    private bool Join(FindingHistoryResult result)
    {
        var table = _coordinator.Nessus._dtVulns;
        // An empty table reports no change, so the POA&M recompute below is skipped.
        if (table.Rows.Count == 0)
            return false;

        var store = _coordinator.Nessus;
        // Caches each file's content hash for this pass, null results included. File keys compare
        // case-insensitively.
        var hashes = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        var changed = false;

        void Set(DataRow row, string column, string value)
        {
            // A null cell counts as empty, so writing "" over a null value is not treated as a
            // change.
            if ((row[column] as string ?? "") == value)
                return;
            row[column] = value;
            changed = true;
        }
        void SetDays(DataRow row, int? days)
        {
            // A missing record stores DBNull rather than 0, which leaves the cell blank.
            object value = days is { } d ? d : DBNull.Value;
            if (!Equals(row["Days Since First Identified"], value))
            {
                row["Days Since First Identified"] = value;
                changed = true;
            }
        }

        // Local time, as of now, for the days-count column.
        var today = DateTime.Today;
        // BeginLoadData suspends notifications and index maintenance during the bulk edit.
        // EndLoadData in the finally block restores them even if a write throws.
        table.BeginLoadData();
        try
        {
        foreach (DataRow row in table.Rows)
        {
            var file = row["Filename/Path"] as string ?? "";
            if (!hashes.TryGetValue(file, out var hash))
                hashes[file] = hash = store.ContentHashOf(file);

            // Rows whose file has no hash get blank history columns. Host IP is trimmed before the
            // lookup.
            var record = hash is null
                ? null
                : result.For(hash, (row["Host IP"] as string ?? "").Trim(),
                    row["PluginIDNoURL"] as string ?? "");

            Set(row, "First Identified",
                record is null ? "" : Day(record.FirstIdentified));
            Set(row, "Finding History", record is null ? "" : Flag(record));
            // Counts calendar days in local time. For example, first identified at 23:00 yesterday
            // gives 1 day today. A future date is clamped to 0.
            var days = record is null
                ? (int?)null
                : Math.Max(0, (today - record.FirstIdentified.LocalDateTime.Date).Days);
            SetDays(row, days);
        }
        }
        finally { table.EndLoadData(); }

        // The POA&M requirement is recomputed only when a cell changed and aging counts from First
        // Identified. It runs without its own notification because this method's caller sends one.
        if (changed && _coordinator.Settings.PoamAging.FromFirstIdentified)
            _coordinator.RecomputePoamRequired(notify: false);
        return changed;
    }

    /// <summary>
    /// Formats the local calendar date with the invariant culture, so the text is the same under
    /// any UI culture.
    /// </summary>
    public static string Day(DateTimeOffset when) => when.LocalDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Recurred names which occurrence the finding is on and when that occurrence began.
    /// </summary>
    public static string Flag(FindingRecord record)
    {
        var parts = new List<string>();
        // For example, three occurrences give "Recurred (3rd occurrence, since …)", using the
        // start of the current occurrence.
        if (record.Recurred)
            parts.Add($"Recurred ({Ordinal(record.Occurrences.Count)} occurrence, since {Day(record.Current.Start)})");
        if (record.Intermittent)
            parts.Add("Intermittent");
        // A record that is neither recurred nor intermittent yields an empty string, which blanks
        // the column.
        return string.Join("; ", parts);
    }

    /// <summary>
    /// The teens are checked first: 11 gives 11th, 112 gives 112th, 22 gives 22nd, and 101 gives
    /// 101st.
    /// </summary>
    private static string Ordinal(int n) => n +
        (n % 100 is 11 or 12 or 13 ? "th" : (n % 10) switch { 1 => "st", 2 => "nd", 3 => "rd", _ => "th" });

    /// <summary>Ties a recorded host to a baseline host by MAC, then IP, then hostname.</summary>
    private sealed class BaselineLinks
    {
        /// <summary>
        /// A null value marks a key claimed by more than one baseline host.
        /// </summary>
        private readonly Dictionary<string, string?> _byMac = new(StringComparer.Ordinal);
        private readonly Dictionary<string, string?> _byIp = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string?> _byName = new(StringComparer.OrdinalIgnoreCase);

        public BaselineLinks(IEnumerable<BaselineHost> hosts)
        {
            foreach (var host in hosts)
            {
                // Hosts with blank names are skipped. The stored name is lowercased, so the same
                // name in differing case counts as one host and does not create a conflict.
                var trimmed = host.Name?.Trim() ?? "";
                if (trimmed.Length == 0)
                    continue;
                var name = trimmed.ToLowerInvariant();
                Add(_byMac, AcasScanIndex.NormalizeMac(host.Info.Mac), name);
                Add(_byIp, host.Info.Ip?.Trim() ?? "", name);
                Add(_byName, trimmed, name);
            }
        }

        // Two different hosts sharing a key claim nothing: the first writer must not win.
        private static void Add(Dictionary<string, string?> map, string key, string host)
        {
            // Conflict example: hosts a and b both listing one IP leave that IP mapped to null, so
            // neither host claims it.
            if (key.Length == 0)
                return;
            if (!map.TryGetValue(key, out var existing))
                map[key] = host;
            else if (existing != host)
                map[key] = null;
        }

        public string? Find(RecordedHost h)
        {
            // Takes the first identifier tagged "mac:" and strips the four-character prefix.
            var mac = h.Identifiers.FirstOrDefault(i => i.StartsWith("mac:", StringComparison.Ordinal))?[4..];
            // A key that is found but ambiguous returns null right away, so an ambiguous MAC ends
            // the search instead of falling back to IP or hostname.
            if (HostMatchRules.MatchOnMac && mac is { Length: > 0 } && _byMac.TryGetValue(mac, out var m))
                return m;
            if (HostMatchRules.MatchOnIp && h.Ip.Length > 0 && _byIp.TryGetValue(h.Ip, out var i))
                return i;
            if (HostMatchRules.MatchOnHostname && h.Name.Length > 0 && _byName.TryGetValue(h.Name, out var n))
                return n;
            return null;
        }
    }
}
