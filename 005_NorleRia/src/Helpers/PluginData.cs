/*
 * Turns each ReportItem of a .nessus host into one PluginData record that becomes a _dtVulns row.
 * AddRows reads the host-level tags once, then, for each item, reads its child elements and
 * attributes and runs repeated strings through the context's string pool. CVE and CWE values go to
 * the context for their cell texts, and the severity comes from RecomputeDodSeverity under the
 * context's severity options.
 */
using System.Globalization;
using System.Xml.Linq;
using NorleRia.DataStores;

namespace NorleRia.Helpers;

/// <summary>
/// One ReportItem of a .nessus host, flattened into the values of a _dtVulns row
/// (<see cref="NessusDataStore.LoadOrder"/>). Report name, scan info and port range are known only
/// after the whole file is read, so the reader stamps them on afterwards.
/// </summary>
public sealed class PluginData
{
    public string HostIP { get; init; } = "";
    public string Hostname { get; init; } = "";
    public string MacAddress { get; init; } = "";
    public string DNSName { get; init; } = "";
    public string NetBIOsName { get; init; } = "";
    public string OS { get; init; } = "";
    public string PluginID { get; init; } = "";
    /// <summary>The calculated severity (<see cref="RecomputeDodSeverity"/>).</summary>
    public string Severity { get; init; } = "";
    public string NessusSeverity { get; init; } = "";
    public string STIGSeverity { get; init; } = "";
    public string CVSSBaseScore { get; init; } = "";
    public string CVSS3BaseScore { get; init; } = "";
    public string CVSSVector { get; init; } = "";
    public string PluginName { get; init; } = "";
    public string Description { get; init; } = "";
    public string PluginOutput { get; init; } = "";
    public string Synopsis { get; init; } = "";
    public string Solution { get; init; } = "";
    public string XRef { get; init; } = "";
    public string PublicationDate { get; init; } = "";
    public int DaysPub { get; init; }
    public string ModificationDate { get; init; } = "";
    public int DaysMod { get; init; }
    public DateTime? ScanDate { get; init; }
    public string PatchDate { get; init; } = "";
    public string ReportName { get; set; } = "";
    public string Port { get; init; } = "";
    public string Service { get; init; } = "";
    public string Protocol { get; init; } = "";
    public string ExploitFramework { get; init; } = "";
    public string ExploitAvailable { get; init; } = "";
    public string ScanInfo { get; set; } = "";
    public string Credentialed { get; init; } = "";
    public string PortRange { get; set; } = "";
    public string CVE { get; init; } = "";
    public string CWE { get; init; } = "";
    /// <summary>
    /// Holds the same plugin id as PluginID.
    /// </summary>
    public string PluginIDNoURL { get; init; } = "";
    /// <summary>
    /// Holds the same framework list as ExploitFramework.
    /// </summary>
    public string ExploitNoURL { get; init; } = "";
    public string FilePath { get; init; } = "";
    public string CPE { get; init; } = "";
    public string ExploitabilityEase { get; init; } = "";
    public string UnsupportedByVendor { get; init; } = "";
    public string KevListed { get; init; } = "";
    public string KevDueDate { get; init; } = "";
    public string KevRansomware { get; init; } = "";
    public string Cvss3TemporalScore { get; init; } = "";
    public string VulnPublicationDate { get; init; } = "";
    public string SeeAlso { get; init; } = "";
    public string CweDetails { get; init; } = "";
    public string EpssScore { get; init; } = "";
    public string EpssPercentile { get; init; } = "";
    public string EpssDate { get; init; } = "";
    public string Cci { get; init; } = "";
    public string CciDetails { get; init; } = "";

    /// <summary>
    /// Indexed by the clamped severity attribute: 0 is Information and 4 is Critical.
    /// </summary>
    private static readonly string[] NessusLevels = ["Information", "Low", "Medium", "High", "Critical"];

    /// <summary>
    /// Pairs each exploit-framework element with the label listed for it. An item lists a label
    /// only when that element's text is exactly "true".
    /// </summary>
    private static readonly (string Element, string Name)[] Frameworks =
    [
        ("exploit_framework_metasploit", "Metasploit"), ("exploit_framework_core", "Core Impact"),
        ("exploit_framework_canvas", "CANVAS"), ("exploit_framework_d2_elliot", "D2 Elliot"),
        ("exploit_framework_exploithub", "ExploitHub"),
    ];

    /// <summary>Adds one row per ReportItem of <paramref name="host"/> to <paramref name="into"/>.</summary>
    internal static void AddRows(XElement host, HostTags tags, PluginRowContext ctx, List<PluginData> into)
    {
        // Interning through the pool lets rows that repeat a value, such as a host's IP or a
        // plugin's description, share one string.
        StringPool pool = ctx.Pool;
        // The IP comes from the trimmed host-ip tag, else the ReportHost name attribute, else
        // empty. Every row of the host shares it.
        string ip = pool.Intern(tags.Trimmed("host-ip") ?? host.Attribute("name")?.Value ?? "");
        // Falls back to the IP when no hostname, host-fqdn or netbios-name tag is set, so Hostname
        // is never blank while an IP exists.
        string hostname = pool.Intern(HostIdentityRules.ResolvedName(tags.Raw) ?? ip);
        string mac = pool.Intern(tags.Trimmed("mac-address"));
        string dns = pool.Intern(tags.Trimmed("host-fqdn"));
        string netbios = pool.Intern(tags.Trimmed("netbios-name"));
        string os = pool.Intern(tags.Trimmed("operating-system"));
        // Lowercased so that tag values such as "TRUE" and "true" store the same text.
        string credentialed = pool.Intern(tags.Trimmed("Credentialed_Scan")?.ToLowerInvariant());
        // Read from HOST_END, else from HOST_END_TIMESTAMP. It stays null when neither parses, and
        // every item of the host gets the same value.
        DateTime? scanDate = NessusScanTime.Read(tags.Raw, "HOST_END");
        // Taken once per host, so all its rows measure DaysPub and DaysMod against the same day.
        DateTime today = DateTime.Today;

        foreach (XElement item in host.Elements("ReportItem"))
        {
            // Text takes the first element of that name, trimmed. A missing element gives empty.
            string Text(string name) => item.Element(name)?.Value.Trim() ?? "";
            // All joins every non-blank element of that name. For example, two cpe elements "a"
            // and "b" give "a, b".
            string All(string name) => string.Join(", ", item.Elements(name).Select(e => e.Value.Trim()).Where(v => v.Length > 0));
            string id = (string?)item.Attribute("pluginID") ?? "";
            // A severity of "7" clamps to 4 (Critical), and "-1" clamps to 0. A missing or
            // non-numeric attribute counts as 0 (Information).
            int level = int.TryParse((string?)item.Attribute("severity"), out int l) ? Math.Clamp(l, 0, 4) : 0;
            string nessusSeverity = NessusLevels[level];
            string cvss3 = Text("cvss3_base_score");
            string stig = Text("stig_severity");
            string patchDate = Text("patch_publication_date");
            string published = Text("plugin_publication_date");
            string modified = Text("plugin_modification_date");

            // CWE ids come from the cwe elements and from xref entries with a CWE: prefix, with
            // the prefix cut off. For example, "CWE:79" gives "79". Exact duplicates are dropped.
            var cwes = item.Elements("cwe").Select(e => e.Value.Trim())
                .Concat(item.Elements("xref").Select(e => e.Value.Trim())
                    .Where(x => x.StartsWith("CWE:", StringComparison.OrdinalIgnoreCase)).Select(x => x[4..]))
                .Where(v => v.Length > 0).Distinct().ToList();
            var cves = item.Elements("cve").Select(e => e.Value.Trim()).Where(v => v.Length > 0).Distinct().ToList();
            // The context turns the CWE ids and the patch date into the CWE label, the CWE details
            // and the CCI columns.
            var cwe = ctx.CweCells(cwes, patchDate);
            // The context turns the CVE list into the CVE text along with its KEV and EPSS
            // columns.
            var cve = ctx.CveCells(cves);
            // Keeps the order of the Frameworks table. For example, Metasploit and CANVAS both set
            // gives "Metasploit, CANVAS".
            string frameworks = string.Join(", ", Frameworks.Where(f => Text(f.Element) == "true").Select(f => f.Name));

            // PluginOutput and UnsupportedByVendor are stored without going through the pool. The
            // unsupported flag becomes "Yes" only for the text "true".
            into.Add(new PluginData
            {
                HostIP = ip, Hostname = hostname, MacAddress = mac, DNSName = dns, NetBIOsName = netbios, OS = os,
                PluginID = pool.Intern(id), PluginIDNoURL = pool.Intern(id),
                Severity = RecomputeDodSeverity(nessusSeverity, cvss3, stig, ctx.Severity),
                NessusSeverity = nessusSeverity, STIGSeverity = pool.Intern(stig),
                CVSSBaseScore = pool.Intern(Text("cvss_base_score")), CVSS3BaseScore = pool.Intern(cvss3),
                CVSSVector = pool.Intern(Text("cvss3_vector") is { Length: > 0 } v3 ? v3 : Text("cvss_vector")),
                PluginName = pool.Intern(Text("plugin_name") is { Length: > 0 } n ? n : (string?)item.Attribute("pluginName")),
                Description = pool.Intern(Text("description")), PluginOutput = Text("plugin_output"),
                Synopsis = pool.Intern(Text("synopsis")), Solution = pool.Intern(Text("solution")),
                XRef = pool.Intern(All("xref")),
                PublicationDate = pool.Intern(published), DaysPub = DaysSince(published, today),
                ModificationDate = pool.Intern(modified), DaysMod = DaysSince(modified, today),
                ScanDate = scanDate, PatchDate = pool.Intern(patchDate),
                Port = pool.Intern((string?)item.Attribute("port")), Service = pool.Intern((string?)item.Attribute("svc_name")),
                Protocol = pool.Intern((string?)item.Attribute("protocol")),
                ExploitFramework = pool.Intern(frameworks), ExploitNoURL = pool.Intern(frameworks),
                ExploitAvailable = pool.Intern(Text("exploit_available")),
                Credentialed = credentialed,
                CVE = cve.Cves, CWE = cwe.Label, CweDetails = cwe.Detail, Cci = cwe.Ccis, CciDetails = cwe.CciDetails,
                FilePath = ctx.FilePath,
                CPE = pool.Intern(All("cpe")), ExploitabilityEase = pool.Intern(Text("exploitability_ease")),
                UnsupportedByVendor = Text("unsupported_by_vendor") == "true" ? "Yes" : "",
                KevListed = cve.KevMatched ? "Yes" : "", KevDueDate = cve.KevDue, KevRansomware = cve.KevRansomware,
                Cvss3TemporalScore = pool.Intern(Text("cvss3_temporal_score")),
                VulnPublicationDate = pool.Intern(Text("vuln_publication_date")),
                SeeAlso = pool.Intern(Text("see_also")),
                EpssScore = cve.EpssScore, EpssPercentile = cve.EpssPercentile, EpssDate = cve.EpssDate,
            });
        }
    }

    /// <summary>Days from a Nessus "yyyy/MM/dd" date to today; 0 when the date is absent or unreadable.</summary>
    private static int DaysSince(string date, DateTime today) =>
        DateTime.TryParseExact(date, ["yyyy/MM/dd", "yyyy-MM-dd"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? Math.Max(0, (today - d).Days) : 0;

    /// <summary>
    /// The calculated severity. Starts from the Nessus severity (or, when CVSS overrides Nessus,
    /// the band of the CVSS3 score). With DoD severity on it maps Critical/High/Medium/Low to
    /// Very High/High/Moderate/Low, a STIG category (I/II/III) decides where STIG use is on,
    /// Very High may fold into High, and CAT labels may replace the names.
    /// </summary>
    public static string RecomputeDodSeverity(string? nessusSeverity, string? cvss3BaseScore, string? stigSeverity,
        SeverityOptions options)
    {
        // A null Nessus severity becomes empty. Empty then maps to Information under DoD severity.
        string nessus = (nessusSeverity ?? "").Trim();
        // With the override on, the CVSS3 score picks the band: 9.8 gives Critical, 7.0 gives
        // High, 4.0 gives Medium, 0.1 gives Low and 0 gives Information. A missing or unparseable
        // score keeps the Nessus name.
        if (options.CvssOverridesNessus
            && double.TryParse(cvss3BaseScore, NumberStyles.Float, CultureInfo.InvariantCulture, out double score))
            nessus = score >= 9 ? "Critical" : score >= 7 ? "High" : score >= 4 ? "Medium" : score > 0 ? "Low" : "Information";
        // Without DoD severity the result is the Nessus-style name, possibly replaced by the CVSS
        // band.
        if (!options.UseDodSeverity) return nessus;

        // Only under SupportStig does a STIG category I, II or III give a level. Any other value,
        // or any other setting, leaves it null, so the mapping from the Nessus name applies.
        string? stig = options.StigUsage == SeverityStigUsage.SupportStig
            ? (stigSeverity ?? "").Trim().ToUpperInvariant() switch { "I" => "High", "II" => "Moderate", "III" => "Low", _ => null }
            : null;
        // A STIG category outranks the Nessus name. For example, a Critical finding with STIG
        // category III gives Low, not Very High.
        string dod = stig ?? nessus switch
        {
            "Critical" => "Very High", "High" => "High", "Medium" => "Moderate", "Low" => "Low", _ => "Information",
        };
        // Folding happens before the CAT labels, but both Very High and High become CAT I, so the
        // fold changes only the non-CAT name.
        if (options.TreatVeryHighAsHigh && dod == "Very High") dod = "High";
        // Information and any unmapped level keep their name. For example, "Information" stays
        // "Information".
        if (options.UseCatLabels)
            dod = dod switch { "Very High" or "High" => "CAT I", "Moderate" => "CAT II", "Low" => "CAT III", _ => dod };
        return dod;
    }
}
