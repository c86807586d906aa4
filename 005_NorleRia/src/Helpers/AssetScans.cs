using System.Data;

namespace NorleRia.Helpers;

/// <summary>Which asset a finding row belongs to, and which of an asset's scans counts.</summary>
public static class AssetScans
{
    /// <summary>The row's Asset ID, or its own scan instance ("scan:" + instance key) before IDs are assigned.</summary>
    public static string AssetOf(DataRow row)
    {
        string? id = row.Table.Columns.Contains("Asset ID") ? row["Asset ID"] as string : null;
        return string.IsNullOrEmpty(id)
            ? "scan:" + HostIdentityRules.InstanceKey(row["Filename/Path"] as string, row["Host IP"] as string)
            : id;
    }

    /// <summary>
    /// The rows of each asset's representative scan, the one its _dtScanStatus row names
    /// (Filename/Path + HostIP). Assets the status table doesn't list keep all their rows.
    /// </summary>
    public static List<DataRow> BestScanRows(List<DataRow> rows, DataTable? scanStatus)
    {
        if (scanStatus is null || scanStatus.Rows.Count == 0) return rows;
        var best = scanStatus.AsEnumerable()
            .Where(r => r.RowState != DataRowState.Deleted)
            .GroupBy(r => r["Asset ID"] as string ?? "", StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key,
                g => HostIdentityRules.InstanceKey(g.First()["Filename/Path"] as string, g.First()["HostIP"] as string),
                StringComparer.OrdinalIgnoreCase);
        return rows.Where(r => !best.TryGetValue(AssetOf(r), out var key)
                || string.Equals(key, HostIdentityRules.InstanceKey(r["Filename/Path"] as string, r["Host IP"] as string),
                    StringComparison.OrdinalIgnoreCase))
            .ToList();
    }
}
