/*
 * Builds and fills a DataTable that summarises vulnerability rows per IAVA, IAVB or IAVT
 * reference. Pairs splits each row's External Reference text into trimmed, case-insensitively
 * distinct references and keeps only those with the accepted prefixes. Fill groups those pairs
 * case-insensitively and writes one row per reference: asset count, highest severities, earliest
 * patch date, plugin ids and names, and OS and path lists. Fill adds values by position, so the
 * target must have NewTable's column order.
 */
namespace NorleRia.Helpers;

using System.Data;

/// <summary>STIG IAVM Summary (V2) — one row per IAVM/IAVA/IAVB/IAVT identifier. Pure build/parse/derive; no I/O.</summary>
public static class IavmSummary
{
    /// <summary>
    /// Name of the integer column that holds each reference's distinct asset count.
    /// </summary>
    public const string AffectedHosts = "Affected Hosts";

    /// <summary>
    /// Columns are in the same order in which Fill adds values; with includeFiles false the path
    /// column is left out.
    /// </summary>
    public static DataTable NewTable(bool includeFiles = true)
    {
        var t = new DataTable();
        t.Columns.Add("External Reference", typeof(string));
        t.Columns.Add(AffectedHosts, typeof(int));
        t.Columns.Add("Calculated Severity", typeof(string));
        t.Columns.Add("STIG Severity", typeof(string));
        t.Columns.Add("Patch Publication Date", typeof(string));
        t.Columns.Add("PluginID", typeof(string));
        t.Columns.Add("Plugin Name", typeof(string));
        t.Columns.Add("OS", typeof(string));
        if (includeFiles)
        {
            t.Columns.Add("Filename/Path", typeof(string));
        }

        return t;
    }

    /// <summary>
    /// Group by external reference (case-insensitive). Returns the DISTINCT-ASSET
    /// count across all expanded references. Null/blank severities are excluded — never default them to
    /// none/info or invent data to fill cells.
    /// </summary>
    public static int Fill(DataTable target, IEnumerable<DataRow> vulns, string separator)
    {
        var pairs = Pairs(vulns);
        // The path list is written only if the target already has that column, so this must agree
        // with the NewTable call.
        var withFiles = target.Columns.Contains("Filename/Path");
        // GroupBy keys a group by its first-seen spelling, so "IAVA-1" followed by "iava-1" forms
        // one group keyed "IAVA-1".
        foreach (var g in pairs.GroupBy(p => p.Ref, StringComparer.OrdinalIgnoreCase).OrderBy(g => g.Key, StableOrder.Values))
        {
            var rows = g.Select(p => p.Row).ToList();
            // Joins sorted distinct text for a column; a column the row lacks contributes an empty
            // string.
            string List(string column) => string.Join(separator, StableOrder.SortedDistinct(rows.Select(r => Text(r, column))));
            // Affected plugins: deduplicated by plugin id, in plugin-number order
            var affected = rows.Select(r => (Id: Text(r, "PluginID"), Name: Text(r, "Plugin Name")))
                .Where(x => x.Id.Length > 0)
                .DistinctBy(x => x.Id)
                .OrderBy(x => StableOrder.PluginNumber(x.Id))
                .ThenBy(x => x.Id, StableOrder.Values)
                .ToList();
            // Value order must match NewTable's columns: reference, count, two severities, date,
            // plugin ids, names, OS, then optional path.
            var values = new List<object?>
            {
                g.Key,
                // distinct assets (AssetScans.AssetOf)
                g.Select(p => AssetScans.AssetOf(p.Row)).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
                Highest(rows, "Calculated Severity"),
                Highest(rows, "STIG Severity"),
                (rows.Select(r => Text(r, "Patch Publication Date")).Where(d => d.Length > 0)
                    .OrderBy(d => d, StringComparer.Ordinal).FirstOrDefault()) ?? "",
                string.Join(separator, affected.Select(x => x.Id)),
                // de-duplicate names in the same deterministic derived order
                string.Join(separator, affected.Select(x => x.Name).Where(n => n.Length > 0).Distinct()),
                List("OS"),
            };
            if (withFiles) values.Add(List("Filename/Path"));
            target.Rows.Add(values.ToArray());
        }

        // Counted over all pairs, so a host that appears under both IAVA-1 and IAVB-2 adds 1 to
        // each group but only 1 to the total.
        return pairs.Select(p => AssetScans.AssetOf(p.Row)).Distinct(StringComparer.OrdinalIgnoreCase).Count();
    }

    /// <summary>Distinct advisory count across rows.</summary>
    public static int AdvisoryCount(IEnumerable<DataRow> vulns) =>
        Pairs(vulns).Select(p => p.Ref).Distinct(StringComparer.OrdinalIgnoreCase).Count();

    /// <summary>
    /// Case-insensitive prefix test; other identifiers, such as CVE ids, are dropped.
    /// </summary>
    public static bool IsIavmRef(string r) => r.StartsWith("IAVA", StringComparison.OrdinalIgnoreCase) ||
                                             r.StartsWith("IAVB", StringComparison.OrdinalIgnoreCase) ||
                                             r.StartsWith("IAVT", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// One pair per distinct reference per row: "IAVA-1, iava-1\nIAVB-2" yields two pairs, IAVA-1
    /// and IAVB-2.
    /// </summary>
    private static List<(string Ref, DataRow Row)> Pairs(IEnumerable<DataRow> vulns)
    {
        var pairs = new List<(string Ref, DataRow Row)>();
        foreach (var v in vulns)
        {
            var r = Text(v, "External Reference");
            if (r.Length == 0) continue;
            foreach (var i in r.Split(new[] { ",", "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(i => i.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Where(IsIavmRef))
                pairs.Add((i, v));
        }

        return pairs;
    }

    /// <summary>
    /// Ranks trimmed non-blank values by DashboardAnalytics.DodTier, highest first, breaks ties
    /// with StableOrder.Values, and returns an empty string when no value is present.
    /// </summary>
    private static string Highest(IEnumerable<DataRow> rows, string column) => rows.Select(r => Text(r, column).Trim())
        .Where(v => v.Length > 0).OrderByDescending(DashboardAnalytics.DodTier).ThenBy(v => v, StableOrder.Values).FirstOrDefault() ?? "";

    /// <summary>
    /// A missing column or a non-string value such as DBNull gives "", so callers never receive
    /// null.
    /// </summary>
    private static string Text(DataRow row, string column) => row.Table.Columns.Contains(column) ? row[column] as string ?? "" : "";
}
