using System;
using System.Data;
using System.Linq;

namespace NorleRia.Helpers;

public static class PluginHostCounts
{
    // Recompute each row's 'Total Hosts' from the full vulnerabilities table.
    // Rows must have 'PluginIDNoURL' and 'Filename/Path'/'Host IP' or 'Asset ID'; tables
    // without a 'Total Hosts' column are left untouched. Count is distinct hosts per
    // plugin across all rows (case-insensitive identity).
    public static void Fill(DataTable vulns)
    {
        if (!vulns.Columns.Contains("Total Hosts"))
        {
            return;
        }

        // Reading fields of deleted rows throws, so they are skipped.
        var rows = vulns.Rows.Cast<DataRow>()
            .Where(r => r.RowState != DataRowState.Deleted)
            .ToList();

        // Null or DBNull plugin IDs group under the empty key, matching the lookup below.
        var counts = rows
            .GroupBy(r => r["PluginIDNoURL"] as string ?? string.Empty,
                     StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                g => g.Key,
                g => g.Select(HostKey).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
                StringComparer.OrdinalIgnoreCase);

        foreach (DataRow row in rows)
        {
            var expected = counts[row["PluginIDNoURL"] as string ?? string.Empty];
            // Writing only on change keeps unchanged rows from turning Modified; DBNull or non-int
            // values are overwritten.
            if (row["Total Hosts"] is not int current || current != expected)
            {
                row["Total Hosts"] = expected;
            }
        }
    }

    /// <summary>
    /// An empty Asset ID falls back to path and IP.
    /// </summary>
    private static string HostKey(DataRow row) =>
        (row["Asset ID"] as string) is { Length: > 0 } assetKey
            ? assetKey
            : HostIdentityRules.InstanceKey(row["Filename/Path"] as string, row["Host IP"] as string);
}
