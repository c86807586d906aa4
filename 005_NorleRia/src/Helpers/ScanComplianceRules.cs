using System.Data;

namespace NorleRia.Helpers;

/// <summary>
/// Assesses a scan file against the business rules: all ports scanned, scan age, the gap between
/// the plugin feed and the scan, credentialed hosts, good status and plugin attributes.
/// </summary>
public static class ScanComplianceRules
{
    public const string Compliant = "Compliant";
    public const string NotCompliant = "Not Compliant";

    /// <summary>The plugin attributes a report keeps when the scan policy includes them.</summary>
    private static readonly string[] PluginAttributes = ["Synopsis", "Description", "Solution"];

    /// <summary>
    /// The verdict and the issues behind it ("; "-joined). Dates at DateTime.MinValue count as
    /// unknown. Reports saved from a database, AVRA exports and Nessus-by-Tenable files record no
    /// scan policy, so the all-ports rule is not applied to them.
    /// </summary>
    public static (string Compliance, string Issues) Evaluate(BusinessRuleOptions rules, string? portRange,
        DateTime? scanDate, DateTime? pluginDate, DateTime now,
        bool hasUncredentialedHosts = false, bool hasBadStatusHosts = false,
        IReadOnlyCollection<string>? missingPluginAttributes = null,
        bool wasSavedToDatabase = false, bool isAvraFormat = false, bool isNessusByTenable = false)
    {
        if (scanDate == DateTime.MinValue) scanDate = null;
        if (pluginDate == DateTime.MinValue) pluginDate = null;
        var issues = new List<string>();

        string range = (portRange ?? "").Trim();
        if (rules.RequireAllPorts && !wasSavedToDatabase && !isAvraFormat && !isNessusByTenable
            && !range.Equals("all", StringComparison.OrdinalIgnoreCase) && range != "1-65535" && range != "0-65535")
            issues.Add($"Not all ports scanned ({(range.Length > 0 ? range : "unknown")})");
        if (rules.MaxScanAgeDays is int maxAge && (scanDate is null || (now - scanDate.Value).Days > maxAge))
            issues.Add(scanDate is null ? "Scan date unknown" : $"Scan older than {maxAge} days");
        if (rules.MaxScanPluginGapDays is int maxGap && (scanDate is null || pluginDate is null || (scanDate.Value - pluginDate.Value).Days > maxGap))
            issues.Add(pluginDate is null ? "Plugin feed date unknown" : $"Plugins older than the scan by more than {maxGap} days");
        if (rules.RequireCredentialed && hasUncredentialedHosts)
            issues.Add("Uncredentialed hosts");
        if (rules.RequireGoodStatus && hasBadStatusHosts)
            issues.Add("Hosts without a good scan status");
        if (rules.RequirePluginAttributes && missingPluginAttributes is { Count: > 0 })
            issues.Add("Missing plugin attributes: " + string.Join(", ", missingPluginAttributes));

        return (issues.Count == 0 ? Compliant : NotCompliant, string.Join("; ", issues));
    }

    /// <summary>File → (any host not credentialed, any host without a Good status).</summary>
    public static Dictionary<string, (bool, bool)> ComputeHostFlags(DataTable vulns)
    {
        var statuses = ScanStatusRules.ByInstance(vulns);
        return Live(vulns)
            .GroupBy(r => r.Field<string>("Filename/Path") ?? "", StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => (
                g.Any(r => !string.Equals(r.Field<string>("Credentialed"), "true", StringComparison.OrdinalIgnoreCase)),
                g.Any(r => !(statuses.TryGetValue(HostIdentityRules.InstanceKey(g.Key, r.Field<string>("Host IP")), out var s)
                             && s.StartsWith("Good", StringComparison.OrdinalIgnoreCase)))),
                StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>File → the plugin attributes that no row of the file carries.</summary>
    public static Dictionary<string, List<string>> ComputeMissingPluginAttributes(DataTable vulns) =>
        Live(vulns)
            .GroupBy(r => r.Field<string>("Filename/Path") ?? "", StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key,
                g => PluginAttributes.Where(a => g.All(r => string.IsNullOrWhiteSpace(r.Field<string>(a)))).ToList(),
                StringComparer.OrdinalIgnoreCase);

    private static IEnumerable<DataRow> Live(DataTable t) =>
        t.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted);
}
