/*
 * Holds one short string key per report section as a public constant, and each key is a distinct
 * camelCase value.
 */
namespace NorleRia.Reporting;

/// <summary>Stable keys for the eMASS report sections — persisted with each save slot.</summary>
public static class ReportSectionKeys
{
    /// <summary>
    /// The keys are terse and do not follow the field names: KeyExecutiveSummary is "exec" and
    /// KeyScanInventory is "scans".
    /// </summary>
    public const string KeyExecutiveSummary = "exec";
    /// <summary>
    /// "findings" is a leading substring of "findingsByHost", so these two keys stay apart only
    /// under whole-string comparison.
    /// </summary>
    public const string KeyFindings = "findings";
    public const string KeyFindingsByHost = "findingsByHost";
    public const string KeyPatchSummary = "patch";
    public const string KeyScanInventory = "scans";
    public const string KeyIavm = "iavm";
    public const string KeyHardware = "hardware";
    public const string KeyHostInfo = "hostInfo";
    public const string KeySoftware = "software";
    public const string KeyPortsByHost = "portsByHost";
    public const string KeyPortsByPort = "portsByPort";
    public const string KeyPoam = "poam";
    public const string KeyRemediation = "remediation";
    public const string KeyMethodology = "methodology";
    public const string KeySeverityChart = "severityChart";
    public const string KeyTopHosts = "topHosts";
    public const string KeyTrend = "trend";
}
