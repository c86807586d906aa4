/*
 * Turns vulnerability-scan rows into three open-port reports. Raw gives one row per asset, IP,
 * port, protocol and service; ByPort gives one row per port, protocol and service with host
 * counts; ByHost gives one row per asset scan with its ports. Each report first keeps only rows
 * whose PluginIDNoURL is in PortPlugins. When listeners are requested, each report builds a map
 * from (asset, port) to cleaned PluginOutput text and adds the looked-up or joined messages as an
 * extra column. The two row-count helpers reuse the ByPort and ByHost grouping keys, so displayed
 * counts match the built tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace NorleRia.Helpers;

public static class PortAggregator
{
    // Nessus “Open Port” rollup plugins and host-listener plugins.
    private static readonly string[] PortPlugins = { "14272", "34220", "34277", "11219", "10335", "14274", "10180" };
    /// <summary>
    /// Rows from these plugins only supply the text for the Listener and Listeners columns; they
    /// never produce port rows themselves.
    /// </summary>
    private static readonly string[] ListenerPlugins = { "25221", "34252", "99265" };
    private static readonly Regex Whitespace = new(@"\s+", RegexOptions.Compiled);
    /// <summary>
    /// Case-insensitive asset comparison, used wherever ByPort, ByHost and ByHostRowCount group or
    /// count assets.
    /// </summary>
    private static readonly StringComparer HostKeyComparer = StringComparer.OrdinalIgnoreCase;

    // ---- Raw: one row per open port occurrence -----------------------------
    public static DataTable Raw(DataTable? vulns, bool includeListeners, GroupingOptions grouping)
    {
        var t = NewTable(("Host IP", typeof(string)), ("Hostname", typeof(string)), ("OS", typeof(string)),
            ("Port", typeof(int)), ("Protocol", typeof(string)), ("Service", typeof(string)));
        if (includeListeners) t.Columns.Add("Listener", typeof(string));
        // Without a Port column the table is returned with its full schema and no rows, so callers
        // still get consistent columns.
        if (!Valid(vulns)) return t!;

        var listeners = includeListeners ? BuildListenerMap(vulns!, grouping.Separator) : null;
        var rows = from r in OpenPorts(vulns!)
                   let asset = AssetScans.AssetOf(r)
                   let ip = Str(r, "Host IP")
                   let port = r.Field<int>("Port")
                   let protocol = Str(r, "Protocol")
                   let service = Str(r, "Service")
                   group r by (asset, ip, port, protocol, service) into g
                   orderby g.Key.ip ascending, g.Key.port ascending, g.Key.protocol ascending
                   select g;

        foreach (var g in rows)
        {
            var first = g.First();
            // Hostname and OS come from the group's first row; the other rows' values are not
            // compared.
            var cells = new List<object> { g.Key.ip, Str(first, "Hostname"), Str(first, "OS"), g.Key.port, g.Key.protocol.Trim(), g.Key.service.Trim() };
            // Listener text is keyed only by asset and port, so rows that differ only by protocol
            // or service show the same listener text.
            if (includeListeners) cells.Add(Lookup(listeners!, g.Key.asset, g.Key.port));
            t!.Rows.Add(cells.ToArray());
        }
        return t!;
    }

    // ---- by Port: one row per port/protocol/service, with host counts ------
    public static DataTable ByPort(DataTable? vulns, bool includeListeners, GroupingOptions grouping)
    {
        var t = new DataTable();
        t.Columns.Add("Port", typeof(int));
        t.Columns.Add("Protocol", typeof(string));
        t.Columns.Add("Service", typeof(string));
        t.Columns.Add("Host Count", typeof(int));
        if (includeListeners) t.Columns.Add("Listeners", typeof(string));
        t.Columns.Add("Hostnames", typeof(string));
        t.Columns.Add("Host IPs", typeof(string));
        if (!Valid(vulns)) return t;

        var listeners = includeListeners ? BuildListenerMap(vulns!, grouping.Separator) : null;
        var groups = OpenPorts(vulns!)
            .GroupBy(PortKey)
            .OrderBy(g => g.Key.Port)
            .ThenBy(g => g.Key.Protocol, StableOrder.Values)
            .ThenBy(g => g.Key.Service, StableOrder.Values);

        foreach (var g in groups)
        {
            var hosts = Distinct(g, "Hostname");
            var ips = Distinct(g, "Host IP");
            // Host Count is the number of distinct assets compared case-insensitively, not IPs or
            // hostnames, so one IP kept as two asset scans counts 2.
            var assets = StableOrder.SortedDistinct(g.Select(AssetScans.AssetOf)).Distinct(HostKeyComparer).ToList();
            var cells = new List<object> { g.Key.Port, g.Key.Protocol.Trim(), g.Key.Service.Trim(), assets.Count };
            // Each asset's listener text for this port is looked up, blanks are dropped and
            // duplicates are removed before joining.
            if (includeListeners) cells.Add(JoinListeners(listeners!, assets.Select(a => (a, g.Key.Port)), grouping.Separator));
            cells.Add(string.Join(grouping.Separator, hosts));
            cells.Add(string.Join(grouping.Separator, ips));
            t.Rows.Add(cells.ToArray());
        }
        return t;
    }

    // ---- by Host: one row per host with its open ports ---------------------
    public static DataTable ByHost(DataTable? vulns, bool includeListeners, GroupingOptions grouping)
    {
        var t = NewTable(("Hostname", typeof(string)), ("Host IP", typeof(string)), ("OS", typeof(string)), ("Port Count", typeof(int)),
            ("Ports", typeof(string)), ("Protocols", typeof(string)), ("Services", typeof(string)));
        if (includeListeners) t.Columns.Add("Listeners", typeof(string));
        if (!Valid(vulns)) return t;

        var listeners = includeListeners ? BuildListenerMap(vulns!, grouping.Separator) : null;
        // Group by kept scan, not IP: two retained scans of one appliance are two hosts.
        var hosts = OpenPorts(vulns!)
            .GroupBy(AssetScans.AssetOf, HostKeyComparer)
            .Select(g => new { Asset = g.Key, Hostname = Str(g.First(), "Hostname"), IP = Str(g.First(), "Host IP"), Rows = g.ToList() });

        // Hosts are ordered by hostname, then by IP, using the default string comparer.
        foreach (var g in hosts.OrderBy(h => h.Hostname).ThenBy(h => h.IP))
        {
            // Ports are deduplicated and sorted numerically, e.g. rows for 443, 22 and 443 give
            // "22", "443" and a Port Count of 2.
            var ports = g.Rows.Select(r => r.Field<int>("Port")).Distinct().OrderBy(p => p).ToList();
            var cells = new List<object>
            {
                g.Hostname, g.IP, Str(g.Rows[0], "OS"), ports.Count,
                string.Join(grouping.Separator, ports),
                string.Join(grouping.Separator, Distinct(g.Rows, "Protocol")),
                string.Join(grouping.Separator, Distinct(g.Rows, "Service"))
            };
            // Listener text follows the sorted port order; ports without a map entry add nothing.
            if (includeListeners) cells.Add(JoinListeners(listeners!, ports.Select(p => (g.Asset, p)), grouping.Separator));
            t.Rows.Add(cells.ToArray());
        }
        return t;
    }

    // Display helpers: distinct groups over already-loaded rows (no rebuild).
    public static int ByPortRowCount(DataTable? vulns, IEnumerable<DataRow> rows)
    {
        // vulns is only checked for a Port column. The count runs over the given rows with the
        // same key ByPort groups by, so it equals that table's row count for those rows.
        if (!Valid(vulns)) return 0;
        return OpenPorts(rows).Select(PortKey).Distinct().Count();
    }

    public static int ByHostRowCount(DataTable? vulns, IEnumerable<DataRow> rows)
    {
        if (!Valid(vulns)) return 0;
        // Uses the same case-insensitive asset key as ByHost's grouping.
        return OpenPorts(rows).Select(AssetScans.AssetOf).Distinct(HostKeyComparer).Count();
    }

    /// <summary>
    /// Port is read with Field&lt;int&gt;, which throws on DBNull, so every port and listener row
    /// needs a Port value.
    /// </summary>
    private static (int Port, string Protocol, string Service) PortKey(DataRow r) =>
        (r.Field<int>("Port"), Str(r, "Protocol"), Str(r, "Service"));

    private static IEnumerable<DataRow> OpenPorts(DataTable vulns) => OpenPorts(vulns.AsEnumerable());

    /// <summary>
    /// Membership is an exact, case-sensitive string match on PluginIDNoURL.
    /// </summary>
    private static IEnumerable<DataRow> OpenPorts(IEnumerable<DataRow> rows) =>
        rows.Where(r => Array.IndexOf(PortPlugins, r.Field<string>("PluginIDNoURL")) >= 0);

    private static bool Valid(DataTable? vulns) => vulns != null && vulns.Columns.Contains("Port");

    /// <summary>
    /// Null string cells become empty strings, so grouping keys and joined text never contain null.
    /// </summary>
    private static string Str(DataRow r, string col) => r.Field<string>(col) ?? string.Empty;

    private static DataTable NewTable(params (string Name, Type Type)[] cols)
    {
        var t = new DataTable();
        foreach (var (name, type) in cols) t.Columns.Add(name, type);
        return t;
    }

    private static List<string> Distinct(IEnumerable<DataRow> rows, string column) =>
        StableOrder.SortedDistinct(rows.Select(r => r.Field<string>(column)));

    // Listener message per (asset scan, port).
    private static Dictionary<(string Asset, int Port), string> BuildListenerMap(DataTable vulns, string separator) =>
        vulns.AsEnumerable()
            .Where(r => Array.IndexOf(ListenerPlugins, r.Field<string>("PluginIDNoURL")) >= 0)
            .GroupBy(r => (Asset: AssetScans.AssetOf(r), Port: r.Field<int>("Port")))
            .ToDictionary(g => g.Key, g => string.Join(separator, g.Select(r => Clean(r.Field<string>("PluginOutput"))).Where(s => s.Length > 0).Distinct()));

    private static string Lookup(Dictionary<(string Asset, int Port), string> map, string asset, int port) =>
        map.TryGetValue((asset, port), out var v) ? v : string.Empty;

    private static string JoinListeners(Dictionary<(string Asset, int Port), string> map, IEnumerable<(string Asset, int Port)> keys, string separator) =>
        string.Join(separator, keys.Select(k => Lookup(map, k.Asset, k.Port)).Where(s => s.Length > 0).Distinct());

    /// <summary>
    /// Trims the text and collapses each whitespace run to one space, e.g. "  udp\t\t53 \n" becomes
    /// "udp 53". Null or blank input gives an empty string, which callers then filter out.
    /// </summary>
    private static string Clean(string? s) => string.IsNullOrWhiteSpace(s) ? string.Empty : Whitespace.Replace(s.Trim(), " ");
}
