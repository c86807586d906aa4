/*
 * Rebuilds, for each asset and plugin, when a finding was open and when it was remediated across a
 * set of scans. Derive orders the scans in time and turns every host observation into a
 * HostIdentity. HostIdentityRules.ResolveAssets groups those identities into assets, and each
 * asset's hosts in one scan are merged into a single AssetScan. Each plugin is then replayed over
 * the asset's timeline into FindingOccurrence spans, with a grace window that joins short gaps
 * back together. The result keeps both maps, so For can find a finding from a scan id, an IP and a
 * plugin.
 */
namespace NorleRia.Helpers;

/// <summary>
/// Derive adds at least one occurrence, in time order, before it stores a record; FirstIdentified
/// and Current index into Occurrences and throw if the list is empty.
/// </summary>
public sealed class FindingRecord
{
    public string AssetId { get; init; } = string.Empty;
    public string PluginId { get; init; } = string.Empty;
    /// <summary>
    /// Derive fills HostName and HostIp from the asset's newest scan.
    /// </summary>
    public string HostName { get; internal set; } = string.Empty;
    public string HostIp { get; internal set; } = string.Empty;
    public List<FindingOccurrence> Occurrences { get; } = [];

    public DateTimeOffset FirstIdentified => this.Occurrences[0].Start;
    public FindingOccurrence Current => this.Occurrences[^1];
    public bool IsOpen => this.Current.Remediated is null;
    /// <summary>
    /// Recurred means the finding came back after the grace window and started a new occurrence;
    /// Intermittent means at least one gap within the grace window was folded back into an existing
    /// occurrence.
    /// </summary>
    public bool Recurred => this.Occurrences.Count > 1;
    public bool Intermittent { get; internal set; }
}

public sealed class FindingHistoryResult
{
    public static readonly FindingHistoryResult Empty = new();

    /// <summary>
    /// Keys hold the trimmed IP, and hosts without a ScanTime still get an entry even though they
    /// add nothing to any timeline.
    /// </summary>
    public Dictionary<(string ScanId, string Ip), string> AssetOf { get; } = [];
    public Dictionary<(string AssetId, string PluginId), FindingRecord> Findings { get; } = [];

    /// <summary>
    /// The IP is trimmed to match the stored keys; the result is null when the host or the asset's
    /// plugin is unknown.
    /// </summary>
    public FindingRecord? For(string scanId, string ip, string pluginId) =>
        this.AssetOf.TryGetValue((scanId, ip.Trim()), out var assetId)
        && this.Findings.TryGetValue((assetId, pluginId), out var record)
            ? record
            : null;
}

public static class FindingHistoryEngine
{
    private static readonly string[] LinkKinds = ["baseline", "ip"];

    public static FindingHistoryResult Derive(IEnumerable<HistoryScan> scans, FindingHistoryOptions options)
    {
        // A scan whose hosts all lack a ScanTime sorts last because it falls back to MaxValue, and
        // ties fall back to ordinal Id; hosts are reordered by trimmed IP, so the order in which
        // AssetScan.Add breaks ties does not depend on input order.
        var chronological = scans.OrderBy(s => s.Hosts.Select(h => h.ScanTime).Where(t => t.HasValue).Min() ?? DateTimeOffset.MaxValue)
                                 .ThenBy(s => s.Id, StringComparer.Ordinal)
                                 .Select(s => s with { Hosts = s.Hosts.OrderBy(h => h.Ip.Trim(), StringComparer.OrdinalIgnoreCase).ToList() })
                                 .ToList();
        var result = new FindingHistoryResult();

        var identities = new List<HostIdentity>();
        // Maps each identity's InstanceKey back to the scan and trimmed host that produced it.
        var provenance = new Dictionary<string, (HistoryScan Scan, HostObservation Host)>(StringComparer.OrdinalIgnoreCase);
        foreach (var scan in chronological)
        {
            var ipCounts = scan.Hosts.GroupBy(h => h.Ip.Trim(), StringComparer.OrdinalIgnoreCase)
                                     .ToDictionary(g => g.Key, g => g.Count(), StringComparer.OrdinalIgnoreCase);
            // A baseline or ip identifier carried by more than one host in the same scan cannot
            // tell those hosts apart, so it is gathered here and removed from every host below;
            // Distinct keeps one host that lists it twice from counting as two.
            var sharedLinks = scan.Hosts.SelectMany(h => h.Identifiers.Where(IsLink).Distinct(StringComparer.OrdinalIgnoreCase))
                                        .GroupBy(i => i, StringComparer.OrdinalIgnoreCase)
                                        .Where(g => g.Count() > 1).Select(g => g.Key)
                                        .ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var host in scan.Hosts.Select(h => h with { Ip = h.Ip.Trim() }))
            {
                var identifiers = host.Identifiers.Where(i => !sharedLinks.Contains(i)).ToList();
                // With MatchOnIp, a host left with no machine identifier gets a synthetic ip
                // identifier, but only if its IP is non-blank and unique in this scan; two hosts
                // sharing one address get none.
                if (options.MatchOnIp && !identifiers.Any(IsMachineIdentifier) && host.Ip.Length > 0 && ipCounts[host.Ip] == 1)
                    identifiers.Add($"ip:{host.Ip}");
                var identity = new HostIdentity(scan.Id, host.Ip, host.Name, host.Name.Length > 0, identifiers);
                identities.Add(identity);
                provenance[identity.InstanceKey] = (scan, host);
            }
        }

        // Every InstanceKey must appear in the returned map, or the indexer below throws.
        var assetOf = HostIdentityRules.ResolveAssets(identities, LinkKinds);
        var assetScans = new Dictionary<string, Dictionary<string, AssetScan>>(StringComparer.OrdinalIgnoreCase);
        foreach (var identity in identities)
        {
            var assetId = assetOf[identity.InstanceKey];
            var (scan, host) = provenance[identity.InstanceKey];
            result.AssetOf[(scan.Id, host.Ip)] = assetId;
            if (host.ScanTime is not { } time) continue;
            // All hosts of one asset in one scan are merged into a single AssetScan keyed by scan
            // id.
            if (!assetScans.TryGetValue(assetId, out var byScan)) assetScans[assetId] = byScan = new Dictionary<string, AssetScan>(StringComparer.Ordinal);
            if (!byScan.TryGetValue(scan.Id, out var assetScan)) byScan[scan.Id] = assetScan = new AssetScan(scan.FileName);
            assetScan.Add(time, host);
        }

        // Negative GraceDays is clamped to zero, and zero merges nothing, because detecting scans
        // at the same time are walked before the scan that would close the occurrence.
        var grace = TimeSpan.FromDays(Math.Max(0, options.GraceDays));
        foreach (var (assetId, byScan) in assetScans)
        {
            var timeline = byScan.Values.OrderBy(s => s.Time).ThenBy(s => s.FileName, StringComparer.Ordinal).ToList();
            var newest = timeline[^1];
            // Each plugin reported in any of the asset's scans gets a record, so every stored
            // record opens at least one occurrence.
            foreach (var plugin in timeline.SelectMany(s => s.Plugins).Distinct(StringComparer.Ordinal))
            {
                var record = new FindingRecord { AssetId = assetId, PluginId = plugin, HostName = newest.Name, HostIp = newest.Ip };
                FindingOccurrence? open = null;
                // At equal times, scans containing the plugin come first, so a detection extends
                // LastSeen before a same-time absence fails the Time > LastSeen test.
                foreach (var scan in timeline.OrderBy(s => s.Time).ThenByDescending(s => s.Plugins.Contains(plugin)))
                {
                    if (scan.Plugins.Contains(plugin))
                    {
                        if (open is null)
                        {
                            var last = record.Occurrences.Count > 0 ? record.Occurrences[^1] : null;
                            // With 7 grace days, a finding remediated on day 10 and seen again on
                            // day 15 (5 ≤ 7) is reopened and marked Intermittent; seen on day 20
                            // instead, it starts a new occurrence and Recurred becomes true.
                            if (last?.Remediated is { } ended && scan.Time - ended <= grace)
                            {
                                last.Remediated = null;
                                last.RemediatedBy = string.Empty;
                                record.Intermittent = true;
                                open = last;
                            }
                            else
                            {
                                open = new FindingOccurrence { Start = scan.Time };
                                record.Occurrences.Add(open);
                            }
                        }
                        open.LastSeen = scan.Time;
                        // Required keeps the highest detect level seen, which is 2 once any
                        // credentialed host has reported the plugin.
                        open.Required = Math.Max(open.Required, scan.DetectLevelFor(plugin));
                    }
                    else if (open is not null && scan.ProveLevel >= open.Required && scan.Time > open.LastSeen)
                    {
                        open.Remediated = scan.Time;
                        open.RemediatedBy = scan.FileName;
                        open = null;
                    }
                }
                result.Findings[(assetId, plugin)] = record;
            }
        }
        return result;
    }

    private static bool IsLink(string id) => id.StartsWith("baseline:", StringComparison.Ordinal)
                                          || id.StartsWith("ip:", StringComparison.Ordinal);
    private static bool IsMachineIdentifier(string id) => !IsLink(id);

    private sealed class AssetScan(string fileName)
    {
        /// <summary>
        /// For each plugin, the highest detect level among the hosts that reported it.
        /// </summary>
        private readonly Dictionary<string, int> _detectLevels = new(StringComparer.Ordinal);

        public string FileName { get; } = fileName;
        public DateTimeOffset Time { get; private set; } = DateTimeOffset.MinValue;
        public string Name { get; private set; } = string.Empty;
        public string Ip { get; private set; } = string.Empty;
        public HashSet<string> Plugins { get; } = new(StringComparer.Ordinal);

        /// <summary>
        /// A plugin with no recorded level counts as level 1.
        /// </summary>
        public int DetectLevelFor(string plugin) => this._detectLevels.TryGetValue(plugin, out var level) ? level : 1;
        public int ProveLevel { get; private set; }

        public void Add(DateTimeOffset time, HostObservation host)
        {
            // The latest host sets Time and Ip, with ties going to the later Add, and an empty
            // name never replaces a known one.
            if (time >= this.Time)
            {
                this.Time = time;
                if (host.Name.Length > 0 || this.Name.Length == 0) this.Name = host.Name;
                this.Ip = host.Ip;
            }
            this.Plugins.UnionWith(host.Plugins);

            var detectLevel = host.Credentialed ? 2 : 1;
            foreach (var plugin in host.Plugins)
                this._detectLevels[plugin] = Math.Max(this.DetectLevelFor(plugin), detectLevel);

            // A host that is not Good proves 0, a credentialed host whose status matches that text
            // (ignoring case) proves 2, and any other host proves 1; the scan keeps its strongest
            // host.
            var proveLevel = !host.Good ? 0 :
                host.Credentialed && host.Status.Equals("Good, Local Checks Enabled", StringComparison.OrdinalIgnoreCase) ? 2 : 1;
            this.ProveLevel = Math.Max(this.ProveLevel, proveLevel);
        }
    }
}
