/*
 * Builds the DataTables shown when a dashboard tile is drilled into. FindingFilter turns a tile
 * key into a row predicate, and FindingRows runs the vulnerability table through it. FindingRows
 * projects each kept row through a fixed display-to-source column map, can collapse rows to one
 * per plugin, and orders them with Ordered. HostRows projects the scan-status table the same way.
 * OverdueRows and FixedRows instead read a finding history, keep only the four tracked severities,
 * and build rows with HistoryTable and HistoryValues, whose column orders must match. Apart from
 * constants and read-only maps, nothing is shared between calls.
 */
using System.Data;
using NorleRia.Services;

namespace NorleRia.Helpers;

/// <summary>
/// Builds the tables behind a dashboard Overview Stats drill-down: the source rows
/// for one tile (every finding for the severity tiles; the qualifying findings for
/// Exploitable / KEV / EOL, oldest first for the avg-age timeline).
/// </summary>
public static class DashboardDrillDown
{
    /// <summary>Drill-down tile keys.</summary>
    public const string Findings = "Findings";
    public const string Severity1 = "Severity1";
    public const string Severity2 = "Severity2";
    public const string Severity3 = "Severity3";
    public const string Severity4 = "Severity4";
    public const string Exploitable = "Exploitable";
    public const string Kev = "Kev";
    public const string LikelyExploited = "LikelyExploited";
    public const string Eol = "Eol";
    public const string AvgAge = "AvgAge";
    /// <summary>
    /// Besides being a tile key, this text is the name HostRows gives its table, including the
    /// empty one it returns for a null input.
    /// </summary>
    public const string Hosts = "Hosts";
    /// <summary>
    /// Besides being a tile key, this text equals the display name in HostColumns, which is how
    /// HostRows finds the column whose values it replaces with Yes/No.
    /// </summary>
    public const string Credentialed = "Credentialed";
    public const string Overdue = "Overdue";
    public const string MedianFix = "MedianFix";

    /// <summary>Column names the drill-down / cross-link rules refer to.</summary>
    public const string SeverityColumn = "Severity";
    public const string AffectedHostsColumn = "Affected Hosts";
    /// <summary>
    /// Has the same text as the Findings tile key; in a per-plugin table it is the last column and
    /// holds the raw row count for the plugin.
    /// </summary>
    public const string FindingsColumn = "Findings";
    /// <summary>
    /// Matches the "Plugin ID" display name in both column maps and the third column of
    /// HistoryTable, so cross-links can use one name across all drill-down tables.
    /// </summary>
    public const string PluginIdColumn = "Plugin ID";
    public const string PluginOutputColumn = "Plugin Output";
    /// <summary>
    /// Matches the display name in PluginColumns, because a per-plugin row shows the output of only
    /// its first row.
    /// </summary>
    public const string FirstHostPluginOutputColumn = "Plugin Output (first host)";

    /// <summary>Tiles whose numbers are findings — their drill-downs carry plugin output.</summary>
    public static bool ShowsPluginOutput(string key) => key is Findings or Severity1 or Severity2 or Severity3 or Severity4
        or Kev or Eol or LikelyExploited;

    /// <summary>
    /// The source-row predicate behind a finding tile, or null when the tile has no
    /// finding list. The severity tiles filter on <c>Nessus Severity</c>, or the DoD
    /// tier when DoD is on.
    /// </summary>
    public static Func<DataRow, bool>? FindingFilter(string key, bool useDod) => key switch
    {
        Findings => _ => true,
        Severity1 => SeverityFilter(1, useDod),
        Severity2 => SeverityFilter(2, useDod),
        Severity3 => SeverityFilter(3, useDod),
        Severity4 => SeverityFilter(4, useDod),
        Exploitable => DashboardAnalytics.IsExploitable,
        Kev => DashboardAnalytics.IsKev,
        LikelyExploited => DashboardAnalytics.IsLikelyExploited,
        Eol => DashboardAnalytics.IsEol,
        AvgAge => DashboardAnalytics.HasPubDate,
        _ => null,
    };

    /// <summary>
    /// Per-finding column map, as display name then source column. Its order is the output column
    /// order. FindingRows skips any source column the vulnerability table lacks, and it drops
    /// PluginOutput unless plugin output is requested.
    /// </summary>
    private static readonly (string Display, string Source)[] OccurrenceColumns = new[]
    {
        ("Hostname", "Hostname"),
        ("Host IP", "Host IP"),
        ("Plugin ID", "PluginIDNoURL"),
        ("Plugin Name", "Plugin Name"),
        ("Severity", "Nessus Severity"),
        ("Calculated Severity", "Calculated Severity"),
        ("Port", "Port"),
        ("Plugin Output", "PluginOutput"),
        ("Days Since Publication", "Days Since Publication"),
        ("Exploit Available", "Exploit Available"),
        ("CISA KEV", "CISA KEV"),
        ("EPSS Score", "EPSS Score"),
        ("Unsupported by Vendor", "Unsupported by Vendor"),
        ("Solution", "Solution"),
        ("Report Name", "Report Name"),
    };

    /// <summary>
    /// Per-plugin column map. It has no host columns, because one row stands for every host with
    /// that plugin; the host counts are appended separately.
    /// </summary>
    private static readonly (string Display, string Source)[] PluginColumns = new[]
    {
        ("Plugin ID", "PluginIDNoURL"),
        ("Plugin Name", "Plugin Name"),
        ("Severity", "Nessus Severity"),
        ("Calculated Severity", "Calculated Severity"),
        ("Plugin Output (first host)", "PluginOutput"),
        ("Days Since Publication", "Days Since Publication"),
        ("Exploit Available", "Exploit Available"),
        ("CISA KEV", "CISA KEV"),
        ("EPSS Score", "EPSS Score"),
        ("Unsupported by Vendor", "Unsupported by Vendor"),
        ("Solution", "Solution"),
    };

    /// <summary>
    /// Scan-status column map; HostRows replaces the source value of the "Credentialed" entry with
    /// a Yes/No string.
    /// </summary>
    private static readonly (string Display, string Source)[] HostColumns = new[]
    {
        ("Host", "Host"),
        ("Host IP", "HostIP"),
        ("OS", "OS"),
        ("Credentialed", "Credentialed Scan"),
        ("Scan Status", "Scan Status"),
        ("Report Name", "Report Name"),
        ("Scan Date", "Scan Date"),
        ("Scans", "Scans"),
    };

    /// <summary>
    /// Position runs from 1 to 4 in tile order, matching the Severity1 to Severity4 keys.
    /// </summary>
    private static Func<DataRow, bool> SeverityFilter(int position, bool useDod)
    {
        if (useDod)
        {
            var tier = 5 - position; // Item 1 Critical = 4 ... Item 4 Low = 1
            // A null Calculated Severity becomes an empty string and is trimmed before the DoD
            // tier is looked up.
            return r => DashboardAnalytics.DodTier((r.Field<string>("Calculated Severity") ?? "").Trim()) == tier;
        }

        // The list is zero-based, so position 2 reads NessusOrder[1]; a position outside the
        // list's range throws here, when the filter is built.
        var label = DashboardAnalytics.NessusOrder[position - 1];
        // This is an exact, case-sensitive match against the Nessus Severity text.
        return r => (r.Field<string>("Nessus Severity") ?? "") == label;
    }

    /// <summary>
    /// Only these four labels take part in the Overdue and Fixed drill-downs; array Contains
    /// compares case-sensitively, so a lowercase label is skipped.
    /// </summary>
    private static readonly string[] TrackedSeverities = { "Critical", "High", "Medium", "Low" };

    /// <summary>
    /// The drill-down table for one tile. With <paramref name="uniquePlugins" /> there is
    /// one row per plugin (its first row, so the first host's output) followed by
    /// "Affected Hosts" and "Findings" counts; otherwise one row per finding.
    /// <paramref name="pluginOutput" /> keeps the plugin output column.
    /// </summary>
    public static DataTable FindingRows(DataTable vulns, Func<DataRow, bool> filter, bool uniquePlugins, bool oldestFirst = false, bool pluginOutput = false)
    {
        ArgumentNullException.ThrowIfNull(vulns);
        ArgumentNullException.ThrowIfNull(filter);

        // Keeps only map entries whose source column exists, so tables built from partial data
        // still come out with a consistent subset of columns.
        var columns = (uniquePlugins ? PluginColumns : OccurrenceColumns)
            .Where(c => vulns.Columns.Contains(c.Source))
            .Where(c => pluginOutput || c.Source != "PluginOutput")
            .ToList();

        var table = new DataTable("Drill-down");
        foreach (var column in columns)
        {
            // Each output column takes the data type of its source column, so values copy across
            // unchanged.
            table.Columns.Add(column.Display, vulns.Columns[column.Source].DataType);
        }

        if (uniquePlugins)
        {
            // These two count columns come after every mapped column, which is why the loop below
            // writes them at indices columns.Count and columns.Count + 1.
            table.Columns.Add(AffectedHostsColumn, typeof(int));
            table.Columns.Add(FindingsColumn, typeof(int));
        }

        var rows = vulns.AsEnumerable();
        // In per-plugin mode, rows are grouped by PluginIDNoURL, and a null ID joins the group for
        // an empty ID. The filter is tested only on each group's first row, so that row decides
        // whether the whole plugin is kept. In per-finding mode, an empty list takes the place of
        // the group.
        IEnumerable<(DataRow Row, List<DataRow> Group)> selected = uniquePlugins
            ? rows.GroupBy(r => r.Field<string>("PluginIDNoURL") ?? "")
                .Select(g => (g.First(), g.ToList()))
                .Where(u => filter(u.Item1))
            : rows.Where(filter).Select(r => (r, new List<DataRow>()));

        // Sorting uses the representative row, so in per-plugin mode the first row's age and
        // severity decide where the plugin appears.
        foreach (var (row, group) in Ordered(selected, u => u.Row, oldestFirst))
        {
            // The array is sized to the table, so it also has room for the two count columns.
            var values = new object[table.Columns.Count];
            for (var i = 0; i < columns.Count; i++)
            {
                values[i] = row[columns[i].Source];
            }

            if (uniquePlugins)
            {
                // Assets are counted once each, ignoring case. For example, three rows on assets
                // A, a and B give Affected Hosts 2 and Findings 3.
                values[columns.Count] = group.Select(r => AssetScans.AssetOf(r)).Distinct(StringComparer.OrdinalIgnoreCase).Count();
                values[columns.Count + 1] = group.Count;
            }

            table.Rows.Add(values);
        }

        return table;
    }

    private static IEnumerable<T> Ordered<T>(IEnumerable<T> items, Func<T, DataRow> rowOf, bool oldestFirst)
    {
        // Nulls last: rows without a "Days Since Publication" trail either way.
        int days(T x) => rowOf(x).Table.Columns.Contains("Days Since Publication")
                         && rowOf(x)["Days Since Publication"] is int d ? d : -1;
        // Gives an empty string when the column is missing or its value is not a string, such as
        // DBNull, so every sort key is defined.
        string field(T x, string column) => rowOf(x).Table.Columns.Contains(column)
            ? rowOf(x)[column] as string ?? ""
            : "";

        // Oldest-first sorts by days, highest first, then by severity rank. Otherwise the order is
        // severity rank, then DoD tier from highest, then days from highest. In both cases the -1
        // given to rows without days puts them after every real age.
        var ordered = oldestFirst
            ? items.OrderByDescending(days).ThenBy(x => DashboardAnalytics.SeverityRank(field(x, "Nessus Severity")))
            : items.OrderBy(x => DashboardAnalytics.SeverityRank(field(x, "Nessus Severity")))
                .ThenByDescending(x => DashboardAnalytics.DodTier(field(x, "Calculated Severity").Trim()))
                .ThenByDescending(days);

        // Final tie-breakers, ignoring case, keep the order stable among rows with equal ages and
        // severities.
        return ordered
            .ThenBy(x => field(x, "Plugin Name"), StringComparer.OrdinalIgnoreCase)
            .ThenBy(x => field(x, "Hostname"), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The "Hosts" tile's drill-down, by host name — or, with
    /// <paramref name="uncredentialedFirst" />, uncredentialed hosts first, then by
    /// host name — with a "Credentialed" Yes/No column.
    /// </summary>
    public static DataTable HostRows(DataTable scanStatus, bool uncredentialedFirst)
    {
        var table = new DataTable(Hosts);
        if (scanStatus is null)
        {
            return table;
        }

        var columns = HostColumns.Where(c => scanStatus.Columns.Contains(c.Source)).ToList();
        foreach (var column in columns)
        {
            // The Credentialed column is typed string because its values are always "Yes" or "No",
            // whatever the source column's type.
            table.Columns.Add(column.Display, column.Display == Credentialed ? typeof(string) : scanStatus.Columns[column.Source].DataType);
        }

        // When the Host column is missing, every row gets the same key, so only the credential
        // sort has any effect.
        static string Host(DataRow m) => m.Table.Columns.Contains("Host") ? m["Host"]?.ToString() ?? "" : "";
        // OrderBy on a bool puts false before true, so uncredentialed hosts come first.
        var ordered = uncredentialedFirst
            ? scanStatus.AsEnumerable().OrderBy(IsCredentialed).ThenBy(Host, StringComparer.OrdinalIgnoreCase)
            : scanStatus.AsEnumerable().OrderBy(Host, StringComparer.OrdinalIgnoreCase);

        foreach (var row in ordered)
        {
            var values = columns
                .Select(c => c.Display == Credentialed
                    ? (object)(IsCredentialed(row) ? "Yes" : "No")
                    : row[c.Source])
                .ToArray();
            table.Rows.Add(values);
        }

        return table;
    }

    /// <summary>
    /// Only the text "true", in any case, counts. A missing column, DBNull (whose text is empty) or
    /// any other value counts as not credentialed.
    /// </summary>
    internal static bool IsCredentialed(DataRow r) =>
        r.Table.Columns.Contains("Credentialed Scan")
        && string.Equals(r["Credentialed Scan"]?.ToString(), "true", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The "Overdue" drill-down: every still-open tracked finding whose age has
    /// reached its severity's deadline, most days overdue first.
    /// </summary>
    public static DataTable OverdueRows(
        FindingHistoryResult history,
        Func<string, string?> severityOf,
        Func<string, string> nameOf,
        PoamAgingOptions deadlines,
        DateTime today)
    {
        // These four columns follow the five common ones in the order HistoryValues fills them:
        // first seen, age, deadline, days overdue.
        var table = HistoryTable(
            ("First Identified", typeof(DateTime)),
            ("Age (days)", typeof(int)),
            ("Deadline (days)", typeof(int)),
            ("Days Overdue", typeof(int)));
        // Rows are collected first so they can be sorted by days overdue before any is added.
        var rows = new List<(int Overdue, object[] Values)>();

        foreach (var record in history.Findings.Values)
        {
            var severity = severityOf(record.PluginId) ?? "";
            if (!TrackedSeverities.Contains(severity) || !record.IsOpen)
            {
                continue;
            }

            // Severities for which PoamAgingRules returns no threshold have no deadline and are
            // left out.
            if (PoamAgingRules.ThresholdDays(severity, deadlines) is not { } deadline)
            {
                continue;
            }

            var actualFirstSeen = record.FirstIdentified.LocalDateTime.Date;
            // Age is clamped at zero, so a first-seen date after today cannot give a negative age.
            var age = Math.Max(0, (today - actualFirstSeen).Days);
            // A finding whose age equals its deadline is included, with 0 days overdue. For
            // example, a deadline of 30 and an age of 45 give 15 days overdue.
            if (age < deadline)
            {
                continue;
            }

            rows.Add((age - deadline, HistoryValues(record, severity, nameOf,
                actualFirstSeen, age, deadline, age - deadline)));
        }

        // Worst first: most days overdue.
        foreach (var row in rows.OrderByDescending(r => r.Overdue))
        {
            table.Rows.Add(row.Values);
        }

        return table;
    }

    /// <summary>
    /// The "Fixed" drill-down: every remediation event of a tracked finding inside
    /// the trailing 90-day window.
    /// </summary>
    public static DataTable FixedRows(
        FindingHistoryResult history,
        Func<string, string?> severityOf,
        Func<string, string> nameOf,
        DateTime today)
    {
        var table = HistoryTable(
            ("Identified", typeof(DateTime)),
            ("Fixed", typeof(DateTime)),
            ("Days to Fix", typeof(int)),
            ("Proved Fixed By", typeof(string)));
        // Fixes dated before today minus 90 days are dropped.
        var window = today.AddDays(-90);
        var rows = new List<(DateTime Fixed, object[] Values)>();

        foreach (var record in history.Findings.Values)
        {
            var severity = severityOf(record.PluginId) ?? "";
            if (!TrackedSeverities.Contains(severity))
            {
                continue;
            }

            // Each remediated occurrence gives its own row, so a finding that was fixed, reopened
            // and fixed again appears once per fix.
            foreach (var occurrence in record.Occurrences)
            {
                if (occurrence.Remediated is not { } fixedAt)
                {
                    continue;
                }

                var fixedDate = fixedAt.LocalDateTime.Date;
                if (fixedDate < window)
                {
                    continue;
                }

                var identified = occurrence.Start.LocalDateTime.Date;
                // Clamped at zero in case the fix date comes before the start date.
                var days = Math.Max(0, (fixedDate - identified).Days);
                rows.Add((fixedDate, HistoryValues(record, severity, nameOf,
                    identified, fixedDate, days, occurrence.RemediatedBy)));
            }
        }

        foreach (var row in rows.OrderByDescending(r => r.Fixed))   // most recent fix first
        {
            table.Rows.Add(row.Values);
        }

        return table;
    }

    /// <summary>
    /// Every history table starts with the same five columns and then adds the extra columns in
    /// order; HistoryValues must supply values in this same order.
    /// </summary>
    private static DataTable HistoryTable(params (string Name, Type Type)[] extra)
    {
        var table = new DataTable("History");
        table.Columns.Add("Hostname", typeof(string));
        table.Columns.Add("Host IP", typeof(string));
        table.Columns.Add(PluginIdColumn, typeof(string));
        table.Columns.Add("Plugin Name", typeof(string));
        table.Columns.Add(SeverityColumn, typeof(string));
        foreach (var (name, type) in extra)
        {
            table.Columns.Add(name, type);
        }
        return table;
    }

    private static object[] HistoryValues(FindingRecord record, string severity, Func<string, string> nameOf, params object[] extra)
    {
        var values = new List<object> { record.HostName, record.HostIp, record.PluginId };
        // A null name from the lookup becomes an empty string, so the Plugin Name cell is never
        // null.
        values.Add(nameOf(record.PluginId) ?? "");
        values.Add(severity);
        values.AddRange(extra);
        return values.ToArray();
    }
}
