/*
 * Loads the sample scan through the XML loader into the shared data store. It then checks the
 * tables that result: findings, loaded files, host CPEs, scan status and troubleshooting, along
 * with the host and observation lists and each file's content hash. Every load is keyed by the
 * file's path, so tests pick their rows by that path and unload it in finally, after which that
 * path's rows are gone. Other tests drive the rule classes directly: calculated severity, scan
 * status from the plugins a host reported, compliance rules and scan-time parsing.
 */
using System.Data;
using System.IO.Compression;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using NorleRia.Helpers;
using NorleRia.Messages;
using NorleRia.Services;

namespace NorleRia.Tests;

/// <summary>Loading .nessus scans into the program's tables, and the rules the load rests on.</summary>
[Collection("app")]
public class LoadingTests(AppHost app)
{
    /// <summary>Two hosts: 10.0.0.1 credentialed with local checks, 10.0.0.2 not credentialed.</summary>
    internal const string Scan = """
        <?xml version="1.0" ?>
        <NessusClientData_v2>
          <Policy><Preferences><ServerPreferences>
            <preference><name>port_range</name><value>all</value></preference>
          </ServerPreferences></Preferences></Policy>
          <Report name="Weekly">
            <ReportHost name="10.0.0.1"><HostProperties>
              <tag name="HOST_END">Thu Feb  2 10:34:49 2023</tag>
              <tag name="HOST_START">Thu Feb  2 10:01:02 2023</tag>
              <tag name="host-ip">10.0.0.1</tag>
              <tag name="hostname">alpha</tag>
              <tag name="mac-address">00:50:56:AA:BB:01</tag>
              <tag name="operating-system">Microsoft Windows Server 2019</tag>
              <tag name="Credentialed_Scan">true</tag>
              <tag name="cpe-0">cpe:/o:microsoft:windows_server_2019</tag>
            </HostProperties>
              <ReportItem port="0" svc_name="general" protocol="tcp" severity="0" pluginID="19506" pluginName="Nessus Scan Information">
                <plugin_output>Nessus version : 10.4.2
        Plugin feed version : 202302010000
        Credentialed checks : yes</plugin_output>
              </ReportItem>
              <ReportItem port="0" svc_name="general" protocol="tcp" severity="0" pluginID="117887" pluginName="OS Security Patch Assessment Available"/>
              <ReportItem port="3389" svc_name="msrdp" protocol="tcp" severity="0" pluginID="34220" pluginName="Netstat Portscanner (WMI)"/>
              <ReportItem port="445" svc_name="cifs" protocol="tcp" severity="4" pluginID="155999" pluginName="Apache Log4j RCE">
                <cvss3_base_score>10.0</cvss3_base_score>
                <cve>CVE-2021-44228</cve>
                <stig_severity>I</stig_severity>
                <exploit_available>true</exploit_available>
                <see_also>https://logging.apache.org/log4j/2.x/security.html</see_also>
                <plugin_publication_date>2021/12/10</plugin_publication_date>
                <synopsis>Remote code execution.</synopsis>
              </ReportItem>
              <ReportItem port="445" svc_name="cifs" protocol="tcp" severity="2" pluginID="57608" pluginName="SMB Signing not required">
                <cvss3_base_score>5.3</cvss3_base_score>
                <plugin_publication_date>2012/01/19</plugin_publication_date>
              </ReportItem>
            </ReportHost>
            <ReportHost name="10.0.0.2"><HostProperties>
              <tag name="HOST_END">Thu Feb  2 10:40:00 2023</tag>
              <tag name="host-ip">10.0.0.2</tag>
              <tag name="Credentialed_Scan">false</tag>
            </HostProperties>
              <ReportItem port="0" svc_name="general" protocol="tcp" severity="0" pluginID="19506" pluginName="Nessus Scan Information">
                <plugin_output>Plugin feed version : 202302010000</plugin_output>
              </ReportItem>
              <ReportItem port="80" svc_name="www" protocol="tcp" severity="0" pluginID="14272" pluginName="Netstat Portscanner (SSH)"/>
              <ReportItem port="80" svc_name="www" protocol="tcp" severity="3" pluginID="42873" pluginName="SSL Medium Strength Cipher Suites">
                <cvss3_base_score>7.5</cvss3_base_score>
                <cve>CVE-2016-2183</cve>
              </ReportItem>
            </ReportHost>
          </Report>
        </NessusClientData_v2>
        """;

    /// <summary>
    /// Both come from the running app, so loads here land in the same store the UI reads.
    /// </summary>
    NessusDataStore Store => app.Host.Services.GetRequiredService<NessusDataStore>();
    NessusXmlLoader Loader => app.Host.Services.GetRequiredService<NessusXmlLoader>();

    /// <summary>Writes <paramref name="text"/> to a new temp file named <paramref name="name"/>.</summary>
    internal static string Write(string name, string text)
    {
        // A new temp folder per call lets tests reuse names like "notes.txt" without clashing.
        var path = Path.Combine(Directory.CreateTempSubdirectory("norleria-scan-").FullName, name);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>Runs an async job of the program on its UI thread and waits for it.</summary>
    internal static void Ui(AppHost app, Func<Task> job) => app.Run(job).GetAwaiter().GetResult();

    /// <summary>
    /// Every table tags its rows with their source file under "Filename/Path".
    /// </summary>
    DataRow[] Rows(DataTable t, string path) =>
        t.AsEnumerable().Where(r => r.Field<string>("Filename/Path") == path).ToArray();

    [Fact]
    public void Loading_a_scan_fills_the_findings_file_and_status_tables()
    {
        var path = Write("weekly.nessus", Scan);
        // LoadAsync is started on the UI thread and waited for before the checks.
        Ui(app, () => Loader.LoadAsync(path, Store));
        try
        {
            var vulns = Rows(Store._dtVulns, path);
            // Every report item becomes a row, informational ones included: five for the first
            // host and three for the second.
            Assert.Equal(8, vulns.Length);
            var log4j = vulns.Single(r => r.Field<string>("PluginIDNoURL") == "155999");
            Assert.Equal("10.0.0.1", log4j["Host IP"]);
            Assert.Equal("alpha", log4j["Hostname"]);
            // Severity 4 maps to Critical. With DoD severity off, the calculated severity matches
            // it.
            Assert.Equal("Critical", log4j["Nessus Severity"]);
            Assert.Equal("Critical", log4j["Calculated Severity"]);
            Assert.Equal("CVE-2021-44228", log4j["CVE"]);
            Assert.Equal("10.0", log4j["CVSS3 Base Score"]);
            // Port is stored as a number, not as text.
            Assert.Equal(445, log4j["Port"]);
            Assert.Equal("cifs", log4j["Service"]);
            Assert.Equal("true", log4j["Exploit Available"]);
            Assert.Equal("Weekly", log4j["Report Name"]);
            // Port Range comes from the policy's port_range preference and Scan Date from the
            // host's HOST_END, so each finding carries its scan's context.
            Assert.Equal("all", log4j["Port Range"]);
            Assert.Equal(new DateTime(2023, 2, 2, 10, 34, 49), log4j["Scan Date"]);
            Assert.StartsWith("https://logging.apache.org", (string)log4j["See Also"]);
            // Scan Info is filled from the output of that host's scan information plugin.
            Assert.Contains("Plugin feed version", (string)log4j["Scan Info"]);
            // Apart from 117887, four informational rows remain: 19506 once per host, plus 14272
            // and 34220.
            Assert.Equal(new[] { "14272", "19506", "19506", "34220" },
                vulns.Where(r => r.Field<string>("Nessus Severity") == "Information" && r.Field<string>("PluginIDNoURL") != "117887")
                    .Select(r => r.Field<string>("PluginIDNoURL")!).Order());

            var file = Assert.Single(Rows(Store._dtFilesNessus, path));
            Assert.Equal("Weekly", file["Report Name"]);
            Assert.Equal(new DateTime(2023, 2, 1), file["Plugin Date"]);
            Assert.Equal(new DateTime(2023, 2, 2, 10, 34, 49), file["Scan Date"]);
            // The sample has one CPE tag on one host, giving one row.
            Assert.Single(Rows(Store._dtHostCpe, path));
            Assert.Equal(2, Store.Hosts.Count(h => h.FilePath == path));
            Assert.NotNull(Store.ContentHashOf(path));
            // A single observation covers both hosts of the file.
            Assert.Contains(Store.Observations, o => o.FilePath == path && o.Hosts.Count == 2);

            var status = Rows(Store._dtScanStatus, path).ToDictionary(r => (string)r["HostIP"]);
            // The first host reported both 19506 and 117887, so it has local checks. The second
            // reported only 19506, so it is remote only.
            Assert.Equal(("alpha", "true", ScanStatusRules.LocalChecks),
                ((string)status["10.0.0.1"]["Host"], (string)status["10.0.0.1"]["Credentialed Scan"], (string)status["10.0.0.1"]["Scan Status"]));
            Assert.Equal(("false", ScanStatusRules.RemoteOnly),
                ((string)status["10.0.0.2"]["Credentialed Scan"], (string)status["10.0.0.2"]["Scan Status"]));
            // The asset id is built from the MAC address, lower-cased and prefixed "mac:".
            Assert.Equal("mac:00:50:56:aa:bb:01", status["10.0.0.1"]["Asset ID"]);
            Assert.Contains(Store._dtScanTroubleshooting.AsEnumerable(), r => (string)r["id"] == "19506");
        }
        finally
        {
            Ui(app, () => Loader.UnloadAsync([path], Store));
        }

        // After the unload, every table, the host list and the hash lose this path.
        Assert.Empty(Rows(Store._dtVulns, path));
        Assert.Empty(Rows(Store._dtFilesNessus, path));
        Assert.Empty(Rows(Store._dtScanStatus, path));
        Assert.Empty(Rows(Store._dtHostInfo, path));
        Assert.DoesNotContain(Store.Hosts, h => h.FilePath == path);
        Assert.Null(Store.ContentHashOf(path));
    }

    [Fact]
    public void A_zip_of_the_scan_loads_the_same_rows()
    {
        var zip = Path.Combine(Directory.CreateTempSubdirectory("norleria-zip-").FullName, "scans.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            foreach (var name in new[] { "inner/weekly.nessus", "other/weekly.nessus" })
                using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                    writer.Write(Scan);

        // Classifying a zip extracts its scans to files of their own, which come back in the
        // Nessus list.
        var classified = app.Host.Services.GetRequiredService<IFileService>().ClassifyPaths([zip]);
        // Two scans of one name in different folders are both kept, each in its own file.
        Assert.Equal(2, classified.Nessus.Distinct().Count());
        // An extracted file loads like any scan: eight findings, one file row and two status rows.
        var path = classified.Nessus[0];
        Ui(app, () => Loader.LoadAsync(path, Store));
        try
        {
            Assert.Equal(8, Rows(Store._dtVulns, path).Length);
            Assert.Single(Rows(Store._dtFilesNessus, path));
            Assert.Equal(2, Rows(Store._dtScanStatus, path).Length);
        }
        finally
        {
            Ui(app, () => Loader.UnloadAsync([path], Store));
        }
    }

    [Fact]
    public void Turning_on_DoD_severity_recomputes_the_calculated_severity()
    {
        var settings = app.Host.Services.GetRequiredService<ISettingsService>();
        var path = Write("dod.nessus", Scan);
        Ui(app, () => Loader.LoadAsync(path, Store));
        try
        {
            string SeverityOf(string plugin) => (string)Rows(Store._dtVulns, path)
                .First(r => r.Field<string>("PluginIDNoURL") == plugin)["Calculated Severity"];
            Assert.Equal("Medium", SeverityOf("57608"));

            app.Run(() => settings.UseDodSeverity = true);
            // The change reaches the coordinator's settings and recomputes the loaded rows without
            // a reload.
            Assert.True(app.Host.Services.GetRequiredService<DataTableCoordinator>().Settings.Severity.UseDodSeverity);
            Assert.Equal("High", SeverityOf("155999"));   // STIG CAT I decides
            // Under DoD, Medium becomes Moderate and plugin 42873, at severity 3, stays High.
            Assert.Equal("Moderate", SeverityOf("57608"));
            Assert.Equal("High", SeverityOf("42873"));
        }
        finally
        {
            // Reset so later tests compute severity with DoD off.
            app.Run(() => settings.UseDodSeverity = false);
            Ui(app, () => Loader.UnloadAsync([path], Store));
        }
    }

    [Fact]
    public void Imported_reference_data_reaches_the_findings()
    {
        var resources = app.Host.Services.GetRequiredService<IResourceLoader>();
        // The EPSS file starts with a comment line carrying the model version and score date, then
        // the CSV header and rows.
        var epss = Write("epss.csv", "#model_version:v2025.03.14,score_date:2025-07-24T12:55:00Z\n" +
            "cve,epss,percentile\nCVE-2021-44228,0.94358,0.99957\n");
        var cwe = Write("cwec.xml", """
            <Weakness_Catalog xmlns="http://cwe.mitre.org/cwe-7"><Weaknesses>
              <Weakness ID="502" Name="Deserialization of Untrusted Data"><Description>Untrusted data is deserialized.</Description></Weakness>
            </Weaknesses></Weakness_Catalog>
            """);
        // Adds a CWE reference to finding 155999 so the imported catalog has something to label.
        var path = Write("ref.nessus", Scan.Replace("<cve>CVE-2021-44228</cve>", "<cve>CVE-2021-44228</cve><cwe>502</cwe>"));
        Ui(app, () => Loader.LoadAsync(path, Store));
        try
        {
            // The import writes an override file under the resource folder. The message makes the
            // store refresh the EPSS columns of loaded rows.
            Ui(app, () => EpssData.ImportAsync(resources, epss));
            Ui(app, () => CweData.ImportAsync(resources, cwe));
            app.Run(() => WeakReferenceMessenger.Default.Send(new EpssChangedMessage()));

            var log4j = Rows(Store._dtVulns, path).Single(r => r.Field<string>("PluginIDNoURL") == "155999");
            // The score 0.94358 is shown as a percentage with two decimals, 94.36%, and the date
            // is taken from the header's score_date.
            Assert.Equal("94.36%", log4j["EPSS Score"]);
            Assert.Equal("2025-07-24", log4j["EPSS Date"]);
            Assert.True(File.Exists(EpssData.OverridePath(resources)));
            Assert.Equal("CWE-502 Deserialization of Untrusted Data", CweData.Label("502"));
        }
        finally
        {
            Ui(app, () => Loader.UnloadAsync([path], Store));
        }
    }

    [Fact]
    public async Task A_file_that_is_not_Nessus_XML_is_reported_not_loaded()
    {
        var path = Write("notes.nessus", "these are notes, not a scan");
        var settings = app.Host.Services.GetRequiredService<DataTableCoordinator>().Settings;

        // ParseAsync reports the failure with an error message rather than throwing, and LoadAsync
        // on the same file adds nothing.
        var outcome = await Loader.ParseAsync(path, settings.Severity, settings.BusinessRules);
        Ui(app, () => Loader.LoadAsync(path, Store));

        Assert.False(outcome.Succeeded);
        Assert.False(string.IsNullOrEmpty(outcome.Error));
        Assert.Empty(Rows(Store._dtFilesNessus, path));
        Assert.Empty(Rows(Store._dtVulns, path));
    }

    [Fact]
    public void The_start_runs_the_column_rename_migration()
    {
        var prefs = app.Host.Services.GetRequiredService<IPreferencesStore>();
        // Start-up sets this flag once the migration has run.
        Assert.True(prefs.Get(ColumnRenameMigration.DoneFlag, false));
    }

    [Theory]
    [InlineData("Critical", "9.8", "", false, false, false, "Critical")]
    [InlineData("Medium", "9.8", "", false, true, false, "Critical")]
    [InlineData("Critical", "", "", true, false, false, "Very High")]
    [InlineData("Critical", "", "III", true, false, false, "Low")]
    [InlineData("Low", "", "", true, false, false, "Low")]
    [InlineData("Information", "", "", true, false, false, "Information")]
    [InlineData("Critical", "", "", true, false, true, "CAT I")]
    [InlineData("Medium", "", "", true, false, true, "CAT II")]
    public void Calculated_severity_rules(string nessus, string cvss3, string stig, bool dod, bool cvssOverrides,
        bool catLabels, string expected)
    {
        var options = new SeverityOptions(dod, cvssOverrides, false, SeverityStigUsage.SupportStig, catLabels);
        Assert.Equal(expected, PluginData.RecomputeDodSeverity(nessus, cvss3, stig, options));
    }

    [Fact]
    public void Very_high_folds_into_high_when_asked()
    {
        var options = new SeverityOptions(true, false, true, SeverityStigUsage.Ignore, false);
        // With STIG usage set to Ignore, the III is dropped, so Critical would be Very High, and
        // the fold turns that into High.
        Assert.Equal("High", PluginData.RecomputeDodSeverity("Critical", "", "III", options));
    }

    [Theory]
    [InlineData(new[] { "19506", "117887" }, ScanStatusRules.LocalChecks)]
    [InlineData(new[] { "19506" }, ScanStatusRules.RemoteOnly)]
    [InlineData(new[] { "19506", "117887", "21745" }, ScanStatusRules.AuthFailure)]
    [InlineData(new[] { "42873" }, ScanStatusRules.NoScanInfo)]
    public void Scan_status_from_the_reported_plugins(string[] plugins, string expected) =>
        Assert.Equal(expected, ScanStatusRules.StatusFor(plugins.ToHashSet()));

    [Theory]
    [InlineData("all", 10, false, false, "Compliant", "")]
    [InlineData("1-1024", 10, false, false, "Not Compliant", "Not all ports scanned (1-1024)")]
    [InlineData("all", 100, false, false, "Not Compliant", "Scan older than 90 days")]
    [InlineData("all", 10, true, false, "Not Compliant", "Uncredentialed hosts")]
    [InlineData("all", 10, false, true, "Compliant", "")]
    public void Business_rules_on_a_scan(string ports, int ageDays, bool uncredentialed, bool badStatus,
        string compliance, string issues)
    {
        // These options set a 90-day age limit. Ports not all scanned, an over-age scan and
        // uncredentialed hosts each make a scan Not Compliant with a reason. A bad scan status
        // alone leaves it Compliant.
        var rules = new BusinessRuleOptions(true, 90, null, true, false, false);
        // A fixed "now" keeps ages exact: 100 days is over the 90-day limit and 10 is not.
        var now = new DateTime(2024, 6, 1);
        Assert.Equal((compliance, issues),
            ScanComplianceRules.Evaluate(rules, ports, now.AddDays(-ageDays), null, now, uncredentialed, badStatus));
    }

    [Theory]
    [InlineData("Thu Feb  2 10:34:49 2023", true)]
    [InlineData("Mon Jan 15 08:00:00 2024", true)]
    [InlineData("", false)]
    [InlineData("soon", false)]
    public void Host_end_times_parse(string text, bool parses) =>
        Assert.Equal(parses, NessusScanTime.TryParse(text, out _));
}
