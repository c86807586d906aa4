using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using NorleRia.DataStores;
using NorleRia.Helpers;

namespace NorleRia.FileLoading.Loaders;

/// <summary>
/// Derives the "ScanStatusData" rows from the current _dtVulns rows.
/// Vuln rows are grouped per scan instance (Filename/Path + Host IP), and
/// the instances are then grouped by Asset ID, one row per asset.
/// _dtVulns stays the source of truth; _dtScanStatus is a derived cache
/// (clear + reload).
///
/// Within an asset, the representative instance is the one whose status
/// ranks first via ScanStatusRules, with the newest Scan Date breaking ties.
/// </summary>
internal static class ScanStatusLoader
{
    /// <summary>
    /// Synchronous despite the Task return type; the work is done by the time the completed task
    /// comes back.
    /// </summary>
    public static Task GenerateScanStatusFromVulns(DataTableCoordinator coordinator)
    {
        var src = coordinator.Nessus._dtVulns;
        if (src is null || src.Rows.Count == 0)
        {
            // With no vuln rows the status table is emptied rather than left holding rows for data
            // that no longer exists.
            coordinator.Nessus._dtScanStatus?.Clear();
            return Task.CompletedTask;
        }

        // Clear and reload the target under BeginLoadData.
        var target = coordinator.Nessus._dtScanStatus;
        // Loading mode suspends notifications, index maintenance and constraints while the whole
        // table is replaced; EndLoadData in the finally restores them even if loading throws.
        target.BeginLoadData();
        try
        {
            target.Clear();
            LoadScanStatusTable(src, target);
        }
        finally
        {
            target.EndLoadData();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Keep _dtScanStatus host names in step with the current _dtVulns
    /// values. The status table is rebuilt into a scratch copy, and each
    /// existing row takes "Host" and "Host Description" from the scratch
    /// row with the same Asset ID.
    /// </summary>
    public static void RefreshHostNames(DataTableCoordinator coordinator)
    {
        var scanStatus = coordinator.Nessus._dtScanStatus;
        // An empty status table has no rows to update, so the rebuild is skipped.
        if (scanStatus.Rows.Count == 0) return;

        // Clone copies the schema only, so the rebuild never touches the rows the user sees.
        var scratch = scanStatus.Clone();
        LoadScanStatusTable(coordinator.Nessus._dtVulns, scratch);

        // Asset IDs are matched case-insensitively to agree with the grouping in
        // LoadScanStatusTable; First picks one row if keys differ only by case.
        var byAsset = scratch.AsEnumerable()
            .GroupBy(r => r.Field<string>("Asset ID") ?? "",
                StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        foreach (DataRow row in scanStatus.Rows)
        {
            // Deleted rows throw on field access, so they are skipped.
            if (row.RowState == DataRowState.Deleted) continue;
            if (!byAsset.TryGetValue(row["Asset ID"] as string ?? "", out var fresh)) continue;
            foreach (var col in new[] { "Host", "Host Description" })
            {
                // Assigning only on a real change avoids marking unchanged rows as Modified.
                if (!Equals(row[col], fresh[col]))
                    row[col] = fresh[col];
            }
        }
    }

    private static void LoadScanStatusTable(DataTable vulns, DataTable target)
    {
        // Statuses are keyed by instance key, the same key the grouping below produces.
        var statuses = ScanStatusRules.ByInstance(vulns);
        // Deleted rows are excluded because reading their fields would throw.
        var instances = vulns.AsEnumerable()
            .Where(r => r.RowState != DataRowState.Deleted)
            .GroupBy(r => HostIdentityRules.InstanceKey(
                    r.Field<string>("Filename/Path"), r.Field<string>("Host IP")),
                StringComparer.OrdinalIgnoreCase)
            .Select(g =>
            {
                var first = g.First();
                var assetId = first.Field<string>("Asset ID");
                return new
                {
                    Row = first,
                    Asset = string.IsNullOrEmpty(assetId) ? "scan:" + g.Key : assetId,
                    Status = statuses.TryGetValue(g.Key, out var s) ? s : "",
                    ScanDate = g.Select(r => r.Field<DateTime>("Scan Date")).FirstOrDefault()
                };
            })
            .ToList();

        foreach (var group in instances.GroupBy(i => i.Asset, StringComparer.OrdinalIgnoreCase))
        {
            // Lowest rank wins, then the newest date; with an empty status string, Rank decides
            // where the instance falls.
            var best = group
                .OrderBy(i => ScanStatusRules.Rank(i.Status))
                .ThenByDescending(i => i.ScanDate)
                .First();
            var first = best.Row;

            // Fall back to the newest resolved name across the asset's
            // instances when the representative's name is unresolved.
            var hostName = Text(first, "Hostname");
            if (HostIdentityRules.IsUnresolvedName(hostName, Text(first, "Host IP")))
            {
                // Newest first, so the most recent resolved name wins; if none resolves, the
                // representative's name stays.
                hostName = group
                    .OrderByDescending(i => i.ScanDate)
                    .Where(i => !HostIdentityRules.IsUnresolvedName(
                        Text(i.Row, "Hostname"), Text(i.Row, "Host IP")))
                    .Select(i => Text(i.Row, "Hostname"))
                    .FirstOrDefault() ?? hostName;
            }

            var row = target.NewRow();
            row["Host"] = hostName;
            row["HostIP"] = Text(first, "Host IP");
            row["MAC Address"] = Text(first, "MAC Address");
            row["OS"] = Text(first, "OS");
            row["Host Description"] = Text(first, "Host Description");
            row["Credentialed Scan"] = Text(first, "Credentialed");
            row["Scan Status"] = best.Status;
            row["Report Name"] = Text(first, "Report Name");
            // Stored as text in the current culture's format, not as a DateTime.
            row["Scan Date"] = best.ScanDate.ToString();
            row["Scan Info"] = Text(first, "Scan Info");
            row["Asset ID"] = group.Key;
            // Number of scan instances merged into this asset row.
            row["Scans"] = group.Count();
            row["Filename/Path"] = Text(first, "Filename/Path");
            target.Rows.Add(row);
        }
    }

    /// <summary>
    /// Null-safe string read off the vuln row:
    /// `row.Field&lt;string&gt;(col) ?? ""`, raw value preserved.
    /// </summary>
    internal static string Text(DataRow row, string col) => row.Field<string>(col) ?? "";
}
