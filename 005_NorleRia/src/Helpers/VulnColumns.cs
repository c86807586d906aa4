/*
 * Defines the vulnerability-row column names as public string constants, so code can refer to a
 * column by a named field instead of retyping its text. Because these are const fields, C# copies
 * each value into the code that uses it at compile time, so a changed value only reaches callers
 * that are rebuilt.
 */
namespace NorleRia.Helpers;

/// <summary>Canonical vulnerability-row column names shared by the findings grids, charts, and report.</summary>
public static class VulnColumns
{
    /// <summary>
    /// "Host IP" has a space while the identifier has none; the value, not the field name, is the
    /// column text that has to match.
    /// </summary>
    public const string HostIP = "Host IP";
    public const string Hostname = "Hostname";
    public const string HostDescription = "Host Description";
    public const string MacAddress = "MAC Address";
    public const string DnsName = "DNS Name";
    public const string NetBios = "NetBIOS";
    public const string OS = "OS";
    /// <summary>
    /// "PluginID" has no space, while PluginName below is "Plugin Name"; spacing is not consistent
    /// across these values, so copy a value rather than deriving it from its identifier.
    /// </summary>
    public const string PluginId = "PluginID";
    /// <summary>
    /// The value "Calculated Severity" shares no word with the identifier, so search for the value
    /// text when tracing where this column shows up.
    /// </summary>
    public const string DodSeverity = "Calculated Severity";
    public const string NessusSeverity = "Nessus Severity";
    public const string StigSeverity = "STIG Severity";
    public const string CvssBaseScore = "CVSS Base Score";
    public const string Cvss3BaseScore = "CVSS3 Base Score";
    public const string CvssVector = "CVSS Vector";
    public const string PluginName = "Plugin Name";
    public const string Description = "Description";
    /// <summary>
    /// Also written without a space, unlike most multi-word values here.
    /// </summary>
    public const string PluginOutput = "PluginOutput";
    public const string Synopsis = "Synopsis";
    public const string Solution = "Solution";
    public const string ExternalReference = "External Reference";
    public const string PublicationDate = "Publication Date";
    /// <summary>
    /// Each "Days Since" column is its own name, separate from the matching date column.
    /// </summary>
    public const string DaysSincePublication = "Days Since Publication";
    public const string ModificationDate = "Modification Date";
    public const string DaysSinceModification = "Days Since Modification";
    public const string ScanDate = "Scan Date";
    /// <summary>
    /// This value, "Publication Date" and "Vuln Publication Date" are three distinct column names
    /// that should not be swapped for one another.
    /// </summary>
    public const string PatchPublicationDate = "Patch Publication Date";
    public const string ReportName = "Report Name";
    public const string Port = "Port";
    public const string Service = "Service";
    public const string Protocol = "Protocol";
    public const string ExploitFramework = "Exploit Framework";
    public const string ExploitAvailable = "Exploit Available";
    public const string ScanInfo = "Scan Info";
    public const string Credentialed = "Credentialed";
    public const string PortRange = "Port Range";
    public const string Cve = "CVE";
    public const string Cwe = "CWE";
    public const string PluginIdNoUrl = "PluginIDNoURL";
    public const string ExploitNoUrl = "ExploitNoURL";
    /// <summary>
    /// The slash is part of the column name.
    /// </summary>
    public const string FilenamePath = "Filename/Path";
    /// <summary>
    /// The ampersand and the parentheses are part of the column text.
    /// </summary>
    public const string EmassPoamStatus = "POA&M Status (eMASS)";
    public const string EmassRawSeverity = "POA&M Raw Severity";
    public const string EmassDevicesAffected = "POA&M Devices Affected";
    public const string EmassPoamItemId = "POA&M Item ID";
    public const string EmassPoamLink = "POA&M eMASS Link ID";
    public const string RemediationAction = "Remediation Action";
    public const string RemediationCategory = "Remediation Category";
    public const string RemediationEcd = "Remediation ECD";
    public const string RemediationPoc = "Remediation POC";
    public const string RemediationDetails = "Remediation Details";
    public const string Mitigation = "Mitigation";
    public const string Cpe = "CPE";
    public const string ExploitabilityEase = "Exploitability Ease";
    public const string UnsupportedByVendor = "Unsupported by Vendor";
    public const string CisaKev = "CISA KEV";
    public const string CisaKevDueDate = "CISA KEV Due Date";
    public const string KevRansomware = "KEV Ransomware";
    public const string EpssScore = "EPSS Score";
    public const string EpssPercentile = "EPSS Percentile";
    public const string EpssDate = "EPSS Date";
    public const string Cci = "CCI";
    public const string CciDetails = "CCI Details";
    public const string FirstIdentified = "First Identified";
    public const string DaysSinceFirstIdentified = "Days Since First Identified";
    public const string FindingHistory = "Finding History";
    public const string Cvss3TemporalScore = "CVSS3 Temporal Score";
    public const string VulnPublicationDate = "Vuln Publication Date";
    public const string SeeAlso = "See Also";
    public const string CweDetails = "CWE Details";
    public const string PoamRequired = "POA&M Required";
    /// <summary>
    /// Every value in this class is distinct, even when case is ignored, so each constant maps to
    /// exactly one column.
    /// </summary>
    public const string AssetId = "Asset ID";
}
