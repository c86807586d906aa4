/*
 * Holds one store's scan data as DataTables plus three per-file maps. The constructor builds the
 * findings table from the public fields of VulnColumns: the few columns listed in VulnTypes get
 * their own type and the rest are text. It also seeds the troubleshooting plugin table. The other
 * tables get fixed columns through Table. Host identities, observations and content hashes are
 * kept per file path. Each setter removes a file's entry when given an empty or null value, so a
 * cleared file leaves nothing behind in the Hosts and Observations views.
 */
using System.Data;
using NorleRia.Helpers;

namespace NorleRia.DataStores;

/// <summary>
/// The scan tables every page reads: findings (_dtVulns), one row per file (_dtFilesNessus),
/// scan status per asset (_dtScanStatus), host CPEs and host properties, plus the per-file host
/// identities, scan observations and content hashes.
/// </summary>
public class NessusDataStore
{
    /// <summary>The _dtVulns columns NessusXmlLoader fills, in the order it writes its values.</summary>
    private static readonly string[] VulnLoadOrder =
    [
        VulnColumns.HostIP, VulnColumns.Hostname, VulnColumns.HostDescription, VulnColumns.MacAddress,
        VulnColumns.DnsName, VulnColumns.NetBios, VulnColumns.OS, VulnColumns.PluginId, VulnColumns.DodSeverity,
        VulnColumns.NessusSeverity, VulnColumns.StigSeverity, VulnColumns.CvssBaseScore, VulnColumns.Cvss3BaseScore,
        VulnColumns.CvssVector, VulnColumns.PluginName, VulnColumns.Description, VulnColumns.PluginOutput,
        VulnColumns.Synopsis, VulnColumns.Solution, VulnColumns.ExternalReference, VulnColumns.PublicationDate,
        VulnColumns.DaysSincePublication, VulnColumns.ModificationDate, VulnColumns.DaysSinceModification,
        VulnColumns.ScanDate, VulnColumns.PatchPublicationDate, VulnColumns.ReportName, VulnColumns.Port,
        VulnColumns.Service, VulnColumns.Protocol, VulnColumns.ExploitFramework, VulnColumns.ExploitAvailable,
        VulnColumns.ScanInfo, VulnColumns.Credentialed, VulnColumns.PortRange, VulnColumns.Cve, VulnColumns.Cwe,
        VulnColumns.PluginIdNoUrl, VulnColumns.ExploitNoUrl, VulnColumns.FilenamePath, VulnColumns.EmassPoamStatus,
        VulnColumns.RemediationAction, VulnColumns.RemediationCategory, VulnColumns.RemediationEcd,
        VulnColumns.RemediationPoc, VulnColumns.RemediationDetails, VulnColumns.Mitigation, VulnColumns.Cpe,
        VulnColumns.ExploitabilityEase, VulnColumns.UnsupportedByVendor, VulnColumns.CisaKev,
        VulnColumns.CisaKevDueDate, VulnColumns.KevRansomware, VulnColumns.Cvss3TemporalScore,
        VulnColumns.VulnPublicationDate, VulnColumns.SeeAlso, VulnColumns.CweDetails, VulnColumns.EpssScore,
        VulnColumns.EpssPercentile, VulnColumns.EpssDate, VulnColumns.Cci, VulnColumns.CciDetails,
    ];

    /// <summary>The columns that hold numbers or dates; every other column is text.</summary>
    private static readonly Dictionary<string, Type> VulnTypes = new()
    {
        [VulnColumns.DaysSincePublication] = typeof(int), [VulnColumns.DaysSinceModification] = typeof(int),
        [VulnColumns.Port] = typeof(int), [VulnColumns.ScanDate] = typeof(DateTime),
        [VulnColumns.DaysSinceFirstIdentified] = typeof(int),
    };

    /// <summary>The plugins that tell why a scan went as it did, by category (Scan Status details).</summary>
    private static readonly (string Id, string Category)[] Troubleshooting =
    [
        ("19506", "Scan information"), ("117887", "Local checks"), ("141118", "Authentication"),
        ("21745", "Authentication"), ("104410", "Authentication"), ("110385", "Authentication"),
        ("110723", "Authentication"), ("117885", "Authentication"), ("10180", "Host discovery"),
        ("11936", "OS identification"),
    ];

    /// <summary>The findings columns by theme, for column pickers.</summary>
    public static IReadOnlyList<(string Name, string[] Columns)> ColumnGroups { get; } =
    [
        ("Host", [VulnColumns.HostIP, VulnColumns.Hostname, VulnColumns.HostDescription, VulnColumns.MacAddress,
            VulnColumns.DnsName, VulnColumns.NetBios, VulnColumns.OS, VulnColumns.AssetId]),
        ("Plugin", [VulnColumns.PluginId, VulnColumns.PluginIdNoUrl, VulnColumns.PluginName, VulnColumns.Synopsis,
            VulnColumns.Description, VulnColumns.Solution, VulnColumns.PluginOutput, VulnColumns.SeeAlso,
            VulnColumns.ExternalReference, VulnColumns.Port, VulnColumns.Service, VulnColumns.Protocol]),
        ("Severity", [VulnColumns.DodSeverity, VulnColumns.NessusSeverity, VulnColumns.StigSeverity,
            VulnColumns.CvssBaseScore, VulnColumns.Cvss3BaseScore, VulnColumns.Cvss3TemporalScore, VulnColumns.CvssVector]),
        ("Dates", [VulnColumns.PublicationDate, VulnColumns.DaysSincePublication, VulnColumns.ModificationDate,
            VulnColumns.DaysSinceModification, VulnColumns.PatchPublicationDate, VulnColumns.VulnPublicationDate,
            VulnColumns.FirstIdentified, VulnColumns.DaysSinceFirstIdentified]),
        ("Threat", [VulnColumns.Cve, VulnColumns.ExploitAvailable, VulnColumns.ExploitFramework, VulnColumns.ExploitNoUrl,
            VulnColumns.ExploitabilityEase, VulnColumns.CisaKev, VulnColumns.CisaKevDueDate, VulnColumns.KevRansomware,
            VulnColumns.EpssScore, VulnColumns.EpssPercentile, VulnColumns.EpssDate, VulnColumns.UnsupportedByVendor]),
        ("Compliance", [VulnColumns.Cwe, VulnColumns.CweDetails, VulnColumns.Cci, VulnColumns.CciDetails, VulnColumns.Cpe]),
        ("POA&M and remediation", [VulnColumns.EmassPoamStatus, VulnColumns.EmassRawSeverity, VulnColumns.EmassDevicesAffected,
            VulnColumns.EmassPoamItemId, VulnColumns.EmassPoamLink, VulnColumns.PoamRequired, VulnColumns.RemediationAction,
            VulnColumns.RemediationCategory, VulnColumns.RemediationEcd, VulnColumns.RemediationPoc,
            VulnColumns.RemediationDetails, VulnColumns.Mitigation, VulnColumns.FindingHistory]),
    ];

    /// <summary>
    /// Starts with no columns; the constructor adds one column per public field of VulnColumns.
    /// </summary>
    public DataTable _dtVulns { get; } = new("Vulns");
    /// <summary>
    /// Scan Date and Plugin Date are DateTime columns here, while _dtScanStatus keeps its Scan Date
    /// as text.
    /// </summary>
    public DataTable _dtFilesNessus { get; } = Table("FilesNessus", ("Filename/Path", typeof(string)), ("File Name", typeof(string)),
        ("Report Name", typeof(string)), ("Scan Date", typeof(DateTime)), ("Plugin Date", typeof(DateTime)),
        ("Scan Type", typeof(string)), ("Port Range", typeof(string)), ("Compliance", typeof(string)), ("Issues", typeof(string)));
    /// <summary>
    /// Scans is this table's only integer column; every other column, Scan Date included, holds
    /// text.
    /// </summary>
    public DataTable _dtScanStatus { get; } = Table("ScanStatusData", ("Host", typeof(string)), ("HostIP", typeof(string)),
        ("MAC Address", typeof(string)), ("OS", typeof(string)), ("Host Description", typeof(string)),
        ("Credentialed Scan", typeof(string)), ("Scan Status", typeof(string)), ("Report Name", typeof(string)),
        ("Scan Date", typeof(string)), ("Scan Info", typeof(string)), ("Asset ID", typeof(string)), ("Scans", typeof(int)),
        ("Filename/Path", typeof(string)));
    /// <summary>
    /// Filled by the constructor from Troubleshooting with ten id and category rows; this class
    /// adds no more.
    /// </summary>
    public DataTable _dtScanTroubleshooting { get; } = Table("ScanTroubleshooting", ("id", typeof(string)), ("category", typeof(string)));
    public DataTable _dtHostCpe { get; } = Table("Host_CPE", ("Filename/Path", typeof(string)), ("Host IP", typeof(string)),
        ("Hostname", typeof(string)), ("Host Description", typeof(string)), ("OS", typeof(string)),
        ("CPE", typeof(string)), ("Enriched CPE", typeof(string)));
    /// <summary>
    /// Each host property is stored as its own row of Field and Value, tagged with its host and
    /// file.
    /// </summary>
    public DataTable _dtHostInfo { get; } = Table("Host_Properties", ("Hostname", typeof(string)), ("Field", typeof(string)),
        ("Value", typeof(string)), ("Filename/Path", typeof(string)), ("Host IP", typeof(string)));

    /// <summary>
    /// The three maps below are keyed by file path ignoring case, so C:\Scans\a.nessus and
    /// c:\scans\A.nessus share one entry, and the later call replaces the earlier one.
    /// </summary>
    private readonly Dictionary<string, List<HostIdentity>> _hosts = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, ScanObservation> _observations = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _hashes = new(StringComparer.OrdinalIgnoreCase);

    public NessusDataStore()
    {
        // Each field is read as static with GetValue(null) and cast to string, so every public
        // field of VulnColumns must be a static string. Its value must also be a column name not
        // already used, because the column collection rejects duplicate names.
        foreach (var field in typeof(VulnColumns).GetFields())
        {
            var name = (string)field.GetValue(null)!;
            // Example: DaysSincePublication gets int from VulnTypes, and Hostname falls back to
            // string.
            _dtVulns.Columns.Add(name, VulnTypes.GetValueOrDefault(name, typeof(string)));
        }
        // Added in the order listed in Troubleshooting.
        foreach (var (id, category) in Troubleshooting)
            _dtScanTroubleshooting.Rows.Add(id, category);
    }

    /// <summary>
    /// Returns the shared static array itself, not a copy, so a write into it changes the load
    /// order for every store.
    /// </summary>
    public string[] LoadOrder => VulnLoadOrder;

    /// <summary>Every loaded file's hosts.</summary>
    public IEnumerable<HostIdentity> Hosts => _hosts.Values.SelectMany(h => h);

    /// <summary>Every loaded file's scan observation.</summary>
    public IEnumerable<ScanObservation> Observations => _observations.Values;

    /// <summary>
    /// An empty list removes the file's entry instead of storing it, so a reload that finds no
    /// hosts clears the old ones. The list is kept by reference, so later changes the caller makes
    /// to it show through Hosts.
    /// </summary>
    public void SetHosts(string filePath, List<HostIdentity> hosts)
    {
        if (hosts.Count == 0) _hosts.Remove(filePath);
        else _hosts[filePath] = hosts;
    }

    /// <summary>
    /// Null removes the file's observation, so Observations lists only files that still have one.
    /// </summary>
    public void SetObservation(string filePath, ScanObservation? observation)
    {
        if (observation is null) _observations.Remove(filePath);
        else _observations[filePath] = observation;
    }

    /// <summary>The hash of the file's content as loaded; null clears it.</summary>
    public void SetContentHash(string filePath, string? hash)
    {
        if (hash is null) _hashes.Remove(filePath);
        else _hashes[filePath] = hash;
    }

    /// <summary>
    /// Null when no hash was set for the path or it has been cleared.
    /// </summary>
    public string? ContentHashOf(string filePath) => _hashes.GetValueOrDefault(filePath);

    /// <summary>
    /// Builds a table with the given columns, in the order given. The property initialisers above
    /// call it, and they run before the constructor body, so the tables already exist when the
    /// constructor adds rows.
    /// </summary>
    private static DataTable Table(string name, params (string Name, Type Type)[] columns)
    {
        var table = new DataTable(name);
        foreach (var (column, type) in columns) table.Columns.Add(column, type);
        return table;
    }
}
