/*
 * Turns a parsed .nessus XML document into one ScanObservation. FromDocument feeds each ReportHost
 * element to a Collector, which keeps per-host scan time, status, credential flag and actionable
 * plugin ids, plus a single name and severity label per plugin id. Build then joins those hosts to
 * the known host identities by address. The collector holds state across Add calls, so Build
 * belongs after every Add.
 */
using System.Globalization;
using System.Xml.Linq;

namespace NorleRia.Helpers;

/// <summary>
/// Derives <see cref="ScanObservation"/>s from an already-parsed .nessus document.
/// </summary>
public static class ScanObservations
{
    public static ScanObservation FromDocument(XDocument xdoc, string filePath,
        IReadOnlyList<HostIdentity> hosts)
    {
        // A null pool means names and ids are kept as read, without interning.
        Collector c = new(null);
        foreach (XElement eReportHost in xdoc.Descendants("ReportHost"))
            c.Add(eReportHost, new(eReportHost));
        return c.Build(filePath, xdoc.Root?.Element("Report")?.Attribute("name")?.Value ?? "", hosts);
    }

    static DateTimeOffset? ScanTime(Func<string, string> tag)
    {
        // The Unix form is preferred; HOST_END is only read when it is missing or out of range.
        if (long.TryParse(tag("HOST_END_TIMESTAMP"), NumberStyles.Integer, CultureInfo.InvariantCulture, out long unixSeconds))
            try { return DateTimeOffset.FromUnixTimeSeconds(unixSeconds); }
            catch (ArgumentOutOfRangeException) { }
        // Yields null when neither tag gives a usable time.
        return NessusScanTime.TryParse(tag("HOST_END"), out DateTime parsed)
            // The parsed value is taken in the machine's own zone.
            ? new DateTimeOffset(parsed) : null;
    }

    /// <summary>
    /// Add skips severities below 1, so this only sees 1 and up; 4 or anything higher becomes
    /// Critical.
    /// </summary>
    static string SeverityLabel(int level) => level switch
    {
        1 => "Low",
        2 => "Medium",
        3 => "High",
        _ => "Critical",
    };

    /// <remarks>Each plugin is recorded once per collector, however many hosts report it.</remarks>
    internal sealed class Collector(StringPool pool)
    {
        /// <summary>
        /// Keyed by plugin id; the first reporting item fixes the name and label, so later, higher
        /// severities for the same id do not change it.
        /// </summary>
        readonly Dictionary<string, ObservedPlugin> _plugins = new(StringComparer.Ordinal);
        readonly List<(string Ip, DateTimeOffset? Scanned, string Status, bool Credentialed, List<string> Actionable)> _hosts = new();
        readonly HashSet<string> _seenIps = new(StringComparer.OrdinalIgnoreCase);

        public void Add(XElement host, HostTags tags)
        {
            string? Tag(string name) => tags.Trimmed(name);
            // Falls back to the ReportHost name attribute, then to an empty string, so hosts
            // lacking both collapse into one entry.
            string? ip = Tag("host-ip") ?? host.Attribute("name")?.Value ?? "";
            // The first occurrence wins when the same address appears more than once in a single file.
            if (!_seenIps.Add(ip)) return;

            // seen takes every non-empty id, severity 0 included, for the status rules; actionable
            // keeps only severity 1 and up, once each, in first-seen order. Items 19506 at 0, 1234
            // at 2 and 1234 at 3 give seen {19506, 1234}, actionable [1234] and label Medium.
            HashSet<string> seen = new(StringComparer.Ordinal);
            List<string> actionable = [];
            HashSet<string> actionableSeen = new(StringComparer.Ordinal);

            foreach (XElement? item in host.Elements("ReportItem"))
            {
                string? pluginId = (string?)item.Attribute("pluginID");
                if (string.IsNullOrEmpty(pluginId)) continue;
                seen.Add(pluginId);
                // A missing or non-numeric severity is skipped just like 0.
                if (!int.TryParse((string?)item.Attribute("severity"), out int severity) || severity < 1) continue;
                if (actionableSeen.Add(pluginId)) actionable.Add(pool?.Intern(pluginId) ?? pluginId);
                if (!_plugins.ContainsKey(pluginId))
                {
                    string name = item.Element("plugin_name")?.Value ?? (string?)item.Attribute("pluginName") ?? "";
                    _plugins[pluginId] = new(pool?.Intern(name) ?? name, SeverityLabel(severity));
                }
            }

            // Credentialed only when the tag reads true, in any letter case.
            _hosts.Add((ip, ScanTime(Tag),
                ScanStatusRules.StatusFor(seen),
                string.Equals(Tag("Credentialed_Scan"), "true", StringComparison.OrdinalIgnoreCase), actionable));
        }

        public ScanObservation Build(string filePath, string reportName, IReadOnlyList<HostIdentity> hosts)
        {
            // First-seen wins when the same address appears more than once among the known hosts.
            Dictionary<string, HostIdentity> byIp = new(StringComparer.OrdinalIgnoreCase);
            foreach (HostIdentity h in hosts)
                byIp.TryAdd(h.Ip, h);

            List<HostObservation> observedHosts = new(_hosts.Count);
            foreach ((string? ip, DateTimeOffset? scanned, string? status, bool credentialed, List<string>? actionable) in _hosts)
            {
                // An address not among the known hosts leaves identity null, giving an empty
                // hostname and no identifiers.
                byIp.TryGetValue(ip, out HostIdentity? identity);
                observedHosts.Add(new(ip,
                    identity is { NameResolved: true } ? identity.Hostname : "",
                    scanned, status,
                    status.StartsWith("Good", StringComparison.OrdinalIgnoreCase), credentialed,
                    identity?.Identifiers ?? [],
                    actionable));
            }

            return new(filePath, reportName, observedHosts, _plugins);
        }
    }
}
