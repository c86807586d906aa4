using System.Data;

namespace NorleRia.Helpers;

/// <summary>
/// A host's scan status from the plugins the scan reported on it: authentication failures
/// (21745, 104410) make it Bad, local-check plugins (117887, 141118) make it Good with local
/// checks, and the scan-information plugin 19506 alone makes it Good with remote checks only.
/// </summary>
public static class ScanStatusRules
{
    public const string LocalChecks = "Good, Local Checks Enabled";
    public const string RemoteOnly = "Good, Remote Checks Only";
    public const string AuthFailure = "Bad, Authentication Failure";
    public const string NoScanInfo = "Unknown, No Scan Information";

    private static readonly string[] FailurePlugins = ["21745", "104410"];
    private static readonly string[] LocalCheckPlugins = ["117887", "141118"];

    public static string StatusFor(HashSet<string> pluginIds) =>
        FailurePlugins.Any(pluginIds.Contains) ? AuthFailure
        : LocalCheckPlugins.Any(pluginIds.Contains) ? LocalChecks
        : pluginIds.Contains("19506") ? RemoteOnly
        : NoScanInfo;

    /// <summary>Lower is better: local checks, other Good, Bad, then anything else.</summary>
    public static int Rank(string status) =>
        status == LocalChecks ? 0
        : status.StartsWith("Good", StringComparison.OrdinalIgnoreCase) ? 1
        : status.StartsWith("Bad", StringComparison.OrdinalIgnoreCase) ? 2
        : 3;

    /// <summary>Instance key → status, from each instance's plugin rows.</summary>
    public static Dictionary<string, string> ByInstance(DataTable vulns) =>
        vulns.AsEnumerable()
            .Where(r => r.RowState != DataRowState.Deleted)
            .GroupBy(r => HostIdentityRules.InstanceKey(r.Field<string>("Filename/Path"), r.Field<string>("Host IP")),
                StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key,
                g => StatusFor(g.Select(r => r.Field<string>("PluginIDNoURL") ?? "").ToHashSet(StringComparer.Ordinal)),
                StringComparer.OrdinalIgnoreCase);
}
