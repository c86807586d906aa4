/*
 * Turns a vulnerability table into three open-port reports: raw rows per asset and port, a rollup
 * per port, and a rollup per host. Each report keeps only rows from the open-port plugin set,
 * groups them, and writes one row per group, joining multi-valued cells with the grouping
 * separator. When listeners are requested, a separate (asset, port) map of banner text is built
 * from listener-plugin rows and looked up for each output row. A table without a Port column
 * yields just the empty schema.
 */
using System.Data;
using System.Text.RegularExpressions;

namespace NorleRia.Helpers;

/// <summary>
/// Builds the port inventory from the vulnerability rows plus the per-host listener-banner plugins.
/// </summary>
public static class PortAggregator
{
    /// <summary>
    /// Only rows whose PluginIDNoURL is in this set are counted as open ports.
    /// </summary>
    private static readonly string[] PortPlugins = ["14272", "34220", "34277", "11219", "10335", "14274", "10180"];
    /// <summary>
    /// Rows with these plugin IDs feed only the banner map used for the Listener columns.
    /// </summary>
    private static readonly string[] ListenerPlugins = ["25221", "34252", "99265"];
    /// <summary>
    /// Matches any run of whitespace, including line breaks, so Clean turns "a\n  b" into "a b".
    /// </summary>
    private static readonly Regex Whitespace = new(@"\s+", RegexOptions.Compiled);

    /// <summary>The raw OpenPorts rows (asset-merged), optionally with a Listener column.</summary>
    public static DataTable Raw(DataTable? vulns, bool includeListeners, GroupingOptions grouping)
    {
        var t = NewTable(("Host IP", typeof(string)), ("Hostname", typeof(string)), ("OS", typeof(string)),
                         ("Port", typeof(int)), ("Protocol", typeof(string)), ("Service", typeof(string)));
        // The column is added before the early return, so even empty input gets a schema that
        // matches includeListeners.
        if (includeListeners) t.Columns.Add("Listener", typeof(string));
        if (!Valid(vulns)) return t;

        var listeners = includeListeners ? BuildListenerMap(vulns!, grouping.Separator) : null;
        // Grouping by asset as well as IP keeps two assets that share an IP apart, while duplicate
        // plugin rows for the same asset and port collapse into one.
        var rows = OpenPorts(vulns!)
            .GroupBy(r => new { Asset = AssetScans.AssetOf(r), IP = Str(r, "Host IP"),
                                Port = r.Field<int>("Port"), Protocol = Str(r, "Protocol"), Service = Str(r, "Service") })
            .OrderBy(g => g.Key.IP).ThenBy(g => g.Key.Port).ThenBy(g => g.Key.Protocol);
        foreach (var g in rows)
        {
            // Hostname and OS are not part of the key, so they come from the group's first row.
            var first = g.First();
            var values = new List<object?> { g.Key.IP, Str(first, "Hostname"), Str(first, "OS"),
                                             g.Key.Port, g.Key.Protocol.Trim(), g.Key.Service.Trim() };
            if (includeListeners) values.Add(Lookup(listeners!, g.Key.Asset, g.Key.Port));
            t.Rows.Add(values.ToArray());
        }
        return t;
    }

    /// <summary>
    /// One row per distinct (Port, Protocol, Service) with distinct host count; optional Listeners column.
    /// </summary>
    public static DataTable ByPort(DataTable? vulns, bool includeListeners, GroupingOptions grouping)
    {
        var table = new DataTable();
        table.Columns.Add("Port", typeof(int));
        table.Columns.Add("Protocol", typeof(string));
        table.Columns.Add("Service", typeof(string));
        table.Columns.Add("Host Count", typeof(int));
        if (includeListeners) table.Columns.Add("Listeners", typeof(string));
        table.Columns.Add("Hostnames", typeof(string));
        table.Columns.Add("Host IPs", typeof(string));
        if (!Valid(vulns)) return table;

        var listeners = includeListeners ? BuildListenerMap(vulns!, grouping.Separator) : null;
        var rows = OpenPorts(vulns!)
            .GroupBy(r => new { Port = r.Field<int>("Port"), Protocol = Str(r, "Protocol"), Service = Str(r, "Service") })
            .OrderBy(g => g.Key.Port).ThenBy(g => g.Key.Protocol);
        foreach (var grp in rows)
        {
            var hostnames = Distinct(grp, "Hostname");
            var ips = Distinct(grp, "Host IP");
            // Host Count counts distinct assets ignoring case, so rows for assets "A" and "a"
            // count once even when their IPs differ.
            var assets = grp.Select(AssetScans.AssetOf).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var values = new List<object?> { grp.Key.Port, grp.Key.Protocol.Trim(), grp.Key.Service.Trim(), assets.Count };
            if (includeListeners)
                values.Add(JoinListeners(listeners!, assets.Select(a => (a, grp.Key.Port)), grouping.Separator));
            values.Add(string.Join(grouping.Separator, hostnames));
            values.Add(string.Join(grouping.Separator, ips));
            table.Rows.Add(values.ToArray());
        }
        return table;
    }

    /// <summary>
    /// One row per distinct asset with its open-port rollup; optional Listeners column.
    /// </summary>
    public static DataTable ByHost(DataTable? vulns, bool includeListeners, GroupingOptions grouping)
    {
        var table = NewTable(("Hostname", typeof(string)), ("Host IP", typeof(string)), ("OS", typeof(string)),
                             ("Port Count", typeof(int)), ("Ports", typeof(string)),
                             ("Protocols", typeof(string)), ("Services", typeof(string)));
        if (includeListeners) table.Columns.Add("Listeners", typeof(string));
        if (!Valid(vulns)) return table;

        var listeners = includeListeners ? BuildListenerMap(vulns!, grouping.Separator) : null;
        // Groups by asset ignoring case; the hostname and IP shown, which also drive the sort,
        // come from the group's first row.
        var rows = OpenPorts(vulns!)
            .GroupBy(AssetScans.AssetOf, StringComparer.OrdinalIgnoreCase)
            .Select(g => new { Asset = g.Key, Hostname = Str(g.First(), "Hostname"),
                               IP = Str(g.First(), "Host IP"), Rows = g.ToList() })
            .OrderBy(a => a.Hostname).ThenBy(a => a.IP);
        foreach (var a in rows)
        {
            // Ports are de-duplicated and sorted numerically, so rows for 443, 22 and 443 give 22
            // then 443 and a Port Count of 2.
            var ports = a.Rows.Select(r => r.Field<int>("Port")).Distinct().OrderBy(p => p).ToList();
            var values = new List<object?> { a.Hostname, a.IP, Str(a.Rows[0], "OS"), ports.Count,
                string.Join(grouping.Separator, ports),
                string.Join(grouping.Separator, Distinct(a.Rows, "Protocol")),
                string.Join(grouping.Separator, Distinct(a.Rows, "Service")) };
            if (includeListeners)
                values.Add(JoinListeners(listeners!, ports.Select(p => (a.Asset, p)), grouping.Separator));
            table.Rows.Add(values.ToArray());
        }
        return table;
    }

    private static IEnumerable<DataRow> OpenPorts(DataTable vulns) =>
        vulns.AsEnumerable().Where(r => PortPlugins.Contains(r.Field<string>("PluginIDNoURL")));

    /// <summary>
    /// Without a Port column each report returns only its empty schema, since OpenPorts and the
    /// listener map read Port from every row.
    /// </summary>
    private static bool Valid(DataTable? vulns) => vulns != null && vulns.Columns.Contains("Port");

    /// <summary>
    /// Missing values read as empty strings, so grouping keys and text cells are never null.
    /// </summary>
    private static string Str(DataRow r, string col) => r.Field<string>(col) ?? string.Empty;

    private static DataTable NewTable(params (string Name, Type Type)[] cols)
    {
        var t = new DataTable();
        foreach (var (name, type) in cols) t.Columns.Add(name, type);
        return t;
    }

    /// <summary>
    /// Drops null and empty values and keeps first-seen order; comparison is case-sensitive.
    /// </summary>
    private static List<string> Distinct(IEnumerable<DataRow> rows, string column) =>
        rows.Select(r => r.Field<string>(column)).Where(v => !string.IsNullOrEmpty(v)).Distinct().ToList();

    /// <summary>(asset, port) → distinct, cleaned banner text across a report's listener-plugin rows.</summary>
    private static Dictionary<(string Asset, int Port), string> BuildListenerMap(DataTable vulns, string separator) =>
        vulns.AsEnumerable()
            .Where(r => ListenerPlugins.Contains(r.Field<string>("PluginIDNoURL")))
            .GroupBy(r => (Asset: AssetScans.AssetOf(r), Port: r.Field<int>("Port")))
            .ToDictionary(
                g => g.Key,
                g => string.Join(separator, g.Select(r => Clean(r.Field<string>("PluginOutput"))).Where(s => s.Length > 0).Distinct()));

    /// <summary>
    /// An (asset, port) pair with no listener row gives an empty string, which JoinListeners then
    /// filters out.
    /// </summary>
    private static string Lookup(Dictionary<(string Asset, int Port), string> map, string asset, int port) =>
        map.TryGetValue((asset, port), out var v) ? v : string.Empty;

    private static string JoinListeners(Dictionary<(string Asset, int Port), string> map,
                                        IEnumerable<(string Asset, int Port)> keys, string separator) =>
        string.Join(separator, keys.Select(k => Lookup(map, k.Asset, k.Port)).Where(s => s.Length > 0).Distinct());

    // Flatten a multi-line banner into one readable line.
    private static string Clean(string? s) => string.IsNullOrWhiteSpace(s) ? string.Empty : Whitespace.Replace(s.Trim(), " ");
}
