/*
 * Exercises the analytics, port, slide, finding-history and walkthrough code against the shared
 * application host of the "app" collection. The store, loader and coordinator are fetched from
 * that host's service provider. The scan fixtures are built from LoadingTests.Scan by text
 * substitution. WithScans loads them, runs a check and unloads them, so each check sees only its
 * own scans. The theories on severity, aging, POAM thresholds and recurrence call static rules
 * directly or build HistoryScan values by hand, and the tour test drives TourRunner against a fake
 * host that records every call as a string.
 */
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using NorleRia.Helpers;
using VelriLio.Tours;

namespace NorleRia.Tests;

/// <summary>Analytics, ports, slides, finding history and the walkthrough engine, on loaded scans.</summary>
[Collection("app")]
public class AnalyticsTests(AppHost app)
{
    /// <summary>The loading scan, with an IAVA reference on Log4j and a listener on host 2's port 80.</summary>
    static readonly string Scan = LoadingTests.Scan
        .Replace("<cve>CVE-2021-44228</cve>", "<cve>CVE-2021-44228</cve><xref>IAVA:2021-A-0573</xref>")
        .Replace("""pluginName="Netstat Portscanner (SSH)"/>""", """pluginName="Netstat Portscanner (SSH)"/>""" +
            """<ReportItem port="80" svc_name="www" protocol="tcp" severity="0" pluginID="25221" pluginName="Remote listeners enumeration">""" +
            "<plugin_output>Process id   : 812\n  Executable : /usr/sbin/nginx</plugin_output></ReportItem>");

    /// <summary>A month later: Log4j is fixed, the rest stays.</summary>
    static readonly string LaterScan = Regex.Replace(Scan.Replace("Feb  2", "Mar  2"),
        @"<ReportItem [^>]*pluginID=""155999"".*?</ReportItem>", "", RegexOptions.Singleline);

    /// <summary>
    /// These are resolved again on every access rather than held in fields, so the loader and the
    /// assertions use whatever instance the shared host's container returns.
    /// </summary>
    NessusDataStore Store => app.Host.Services.GetRequiredService<NessusDataStore>();
    NessusXmlLoader Loader => app.Host.Services.GetRequiredService<NessusXmlLoader>();
    DataTableCoordinator Coordinator => app.Host.Services.GetRequiredService<DataTableCoordinator>();

    /// <summary>Loads the scans, runs the check, and unloads them again.</summary>
    void WithScans(Action<string[]> check, params string[] scans)
    {
        // The index in Select names the files scan0.nessus, scan1.nessus and so on, and keeps
        // paths in the same order as scans: the history test relies on paths[0] being Scan and
        // paths[1] being LaterScan.
        var paths = scans.Select((s, i) => LoadingTests.Write($"scan{i}.nessus", s)).ToArray();
        // Each file is loaded in turn through LoadingTests.Ui, in the order given.
        foreach (var path in paths) LoadingTests.Ui(app, () => Loader.LoadAsync(path, Store));
        // Unloading sits in finally, so a failed assertion still removes every loaded path from
        // the store before the next test in the collection runs.
        try { check(paths); }
        finally { LoadingTests.Ui(app, () => Loader.UnloadAsync(paths, Store)); }
    }

    [Fact]
    public void Dashboard_analytics_and_drill_downs()
    {
        WithScans(_ =>
        {
            // With Scan loaded, nine occurrences are expected, one each of Critical, High and
            // Medium. Two hosts are expected, both good and one credentialed, so
            // CredentialedPercent is 1 of 2 = 50.
            var summary = DashboardAnalytics.Build(Store._dtVulns, Store._dtScanStatus);
            Assert.Equal((9, 1, 1, 1), (summary.ByOccurrence.Total, summary.ByOccurrence.Critical,
                summary.ByOccurrence.High, summary.ByOccurrence.Medium));
            Assert.Equal(1, summary.ByOccurrence.Exploitable);
            Assert.Equal((2, 2, 1), (summary.ScanHostCount, summary.ScanGood, summary.ScanCredentialed));
            Assert.Equal(50, summary.CredentialedPercent);
            Assert.Equal("155999", summary.TopFindings[0].PluginId);
            Assert.Contains(summary.ByOccurrence.Aging, a => a.Severity == "Critical" && a.DaysOver == 1);
            Assert.NotEmpty(summary.ByOccurrence.Epss);
            // The patch summary is expected to produce eight rows from the same nine occurrences.
            Assert.Equal(8, DashboardAnalytics.BuildPatchSummary(Store._dtVulns).Rows.Count);

            // FindingFilter returns a nullable filter. The Hosts drill-down yields null because
            // host rows come from the scan status table through HostRows.
            var critical = DashboardDrillDown.FindingFilter(DashboardDrillDown.Severity1, useDod: false)!;
            // With uniquePlugins set, rows collapse to one per plugin, so the single Critical
            // finding gives exactly one row.
            var rows = DashboardDrillDown.FindingRows(Store._dtVulns, critical, uniquePlugins: true);
            Assert.Equal("Apache Log4j RCE", Assert.Single(rows.AsEnumerable())["Plugin Name"]);
            Assert.Null(DashboardDrillDown.FindingFilter(DashboardDrillDown.Hosts, false));
            var hosts = DashboardDrillDown.HostRows(Store._dtScanStatus, uncredentialedFirst: true);
            Assert.Equal(2, hosts.Rows.Count);

            var iavs = IavmSummary.NewTable();
            // Fill returns the number of external references it added. The one IAVA reference
            // comes from the substitution in Scan, and ", " is passed as the separator argument.
            Assert.Equal(1, IavmSummary.Fill(iavs, Store._dtVulns.AsEnumerable(), ", "));
            Assert.Equal("IAVA:2021-A-0573", Assert.Single(iavs.AsEnumerable())["External Reference"]);

            // A copy is taken so that adding the Total Hosts column does not change the store's
            // own table. Plugin 19506 is expected on both hosts, so its count is 2.
            var counted = Store._dtVulns.Copy();
            counted.Columns.Add("Total Hosts", typeof(int));
            PluginHostCounts.Fill(counted);
            Assert.Equal(2, counted.AsEnumerable().First(r => (string)r["PluginIDNoURL"] == "19506")["Total Hosts"]);
        }, Scan);
    }

    /// <summary>
    /// Turning listeners on changes only the by-port column count, from 6 to 7; every row count
    /// stays at 2.
    /// </summary>
    [Theory]
    [InlineData(false, 2, 2, 2, 6)]
    [InlineData(true, 2, 2, 2, 7)]
    public void Port_tables_with_and_without_listeners(bool listeners, int raw, int byPort, int byHost, int byPortColumns)
    {
        WithScans(_ =>
        {
            var grouping = Coordinator.Settings.Grouping;
            var vulns = Store._dtVulns;
            Assert.Equal(raw, PortAggregator.Raw(vulns, listeners, grouping).Rows.Count);
            var ports = PortAggregator.ByPort(vulns, listeners, grouping);
            Assert.Equal((byPort, byPortColumns), (ports.Rows.Count, ports.Columns.Count));
            // Port 80 exists only because of the listener item added to Scan, and it sorts ahead
            // of 3389.
            Assert.Equal(new[] { 80, 3389 }, ports.AsEnumerable().Select(r => r.Field<int>("Port")));
            Assert.Equal(byHost, PortAggregator.ByHost(vulns, listeners, grouping).Rows.Count);
            // The row-count helpers work from a row sequence without building the tables, and they
            // must agree with the tables built above.
            Assert.Equal(byPort, PortAggregator.ByPortRowCount(vulns, vulns.AsEnumerable()));
            Assert.Equal(byHost, PortAggregator.ByHostRowCount(vulns, vulns.AsEnumerable()));
            if (listeners)
                Assert.Equal("Process id : 812 Executable : /usr/sbin/nginx", ports.Rows[0]["Listeners"]);
        }, Scan);
    }

    /// <summary>
    /// The Nessus ranks run from Critical at 0 to Information at 4, and every other label gets 5.
    /// DoD tiers run from 4 (Critical, Very High) down to 0 (Information, empty); the lowercase
    /// "moderate" still gets tier 2.
    /// </summary>
    [Theory]
    [InlineData("Critical", 0, 4)]
    [InlineData("High", 1, 3)]
    [InlineData("Medium", 2, 2)]
    [InlineData("Low", 3, 1)]
    [InlineData("Information", 4, 0)]
    [InlineData("Very High", 5, 4)]     // DoD labels are no Nessus severity: ranked after Information
    [InlineData("CAT I", 5, 3)]
    [InlineData("moderate", 5, 2)]
    [InlineData("CAT III", 5, 1)]
    [InlineData("", 5, 0)]
    [InlineData("Severe", 5, -1)]       // unrecognised: counted in no DoD bar
    public void Severity_ranking(string label, int nessusRank, int dodTier)
    {
        Assert.Equal((nessusRank, dodTier), (DashboardAnalytics.SeverityRank(label), DashboardAnalytics.DodTier(label)));
        // For the five Nessus labels, NessusOrder indexed by the rank gives the label back, so
        // SeverityRank and NessusOrder stay in step.
        if (nessusRank < 5) Assert.Equal(label, DashboardAnalytics.NessusOrder[nessusRank]);
    }

    /// <summary>
    /// The bucket upper bounds 7, 14, 21, 30, 60, 90 and 180 are inclusive. Negative ages fall into
    /// bucket 0, and anything over 180 falls into bucket 7.
    /// </summary>
    [Theory]
    [InlineData(-3, 0)]
    [InlineData(7, 0)]
    [InlineData(8, 1)]
    [InlineData(14, 1)]
    [InlineData(15, 2)]
    [InlineData(21, 2)]
    [InlineData(22, 3)]
    [InlineData(30, 3)]
    [InlineData(31, 4)]
    [InlineData(60, 4)]
    [InlineData(61, 5)]
    [InlineData(90, 5)]
    [InlineData(91, 6)]
    [InlineData(180, 6)]
    [InlineData(181, 7)]
    public void Aging_bucket_edges(int days, int bucket) => Assert.Equal(bucket, DashboardAnalytics.BucketIndex(days));

    [Theory]
    [InlineData(true, "Very High", 15, "Yes")]
    [InlineData(true, "Critical", 14, "No")]
    [InlineData(true, " CAT I ", 30, "Yes")]
    [InlineData(true, "high", 29, "No")]
    [InlineData(true, "Medium", 89.9, "No")]          // doubles are truncated
    [InlineData(true, "CAT III", "180", "Yes")]
    [InlineData(true, "Low", "180 days", "")]        // not a whole number: no verdict
    [InlineData(true, "Information", 500, "")]
    [InlineData(true, "Low", null, "")]
    [InlineData(false, "Critical", 500, "")]
    public void Poam_aging_thresholds(bool enabled, string severity, object? days, string verdict) =>
        Assert.Equal(verdict, PoamAgingRules.Evaluate(severity, days, new PoamAgingOptions(enabled, 15, 30, 90, 180, false)));

    [Fact]
    public void Slides_build_summarize_and_persist()
    {
        WithScans(_ =>
        {
            // FindingsSummary already holds one filter, which is why Describe below reads
            // Filters[1]. The added CVE rule leaves two severity groups, and Critical comes first.
            var definition = FindingSlideDefinition.FindingsSummary("Nessus Severity");
            definition.Filters.Add(new FindingFilterRule { Column = "CVE", Operator = FindingFilterOperator.IsNotBlank });
            var table = FindingSlides.BuildTable(Store._dtVulns, definition);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Critical", table.Rows[0][0]);
            // The default slide gives one row per occurrence, nine in all, matching the total
            // above.
            var (headers, rows) = FindingSlides.Build(Store._dtVulns, FindingSlideDefinition.Default());
            Assert.Equal(9, rows.Count);
            Assert.Contains("Calculated Severity", headers.Concat(FindingSlideDefinition.Default().Columns));
            var summary = FindingSlides.Summarize(Store._dtVulns, definition);
            Assert.Equal((2, 2), (summary.Findings, summary.Hosts));
            Assert.Equal("CVE is not blank", FindingSlides.Describe(definition.Filters[1]));
        }, Scan);

        // A fresh temporary folder ensures that Load sees only the definition saved here. Delete
        // returns what remains, which is nothing.
        var store = new FindingSlideStore(Path.Combine(Directory.CreateTempSubdirectory("norleria-slides-").FullName, "slide-definitions.json"));
        var saved = FindingSlideDefinition.Default();
        saved.Name = "Mine";
        store.Save(saved);
        Assert.Equal("Mine", Assert.Single(store.Load()).Name);
        Assert.Empty(store.Delete("Mine"));
    }

    /// <summary>
    /// Is compares case-insensitively, since "high" matches High. AtLeast and AtMost compare
    /// severity ranks, not text: AtLeast High gives Critical and High. Plugin 19506 appears twice
    /// because it is present on both hosts.
    /// </summary>
    [Theory]
    [InlineData(FindingFilterOperator.Is, "high", new[] { "42873" })]
    [InlineData(FindingFilterOperator.IsNot, "Information", new[] { "155999", "42873", "57608" })]
    [InlineData(FindingFilterOperator.Contains, "cipher", new[] { "42873" })]
    [InlineData(FindingFilterOperator.StartsWith, "Crit", new[] { "155999" })]
    [InlineData(FindingFilterOperator.AtLeast, "High", new[] { "155999", "42873" })]
    [InlineData(FindingFilterOperator.AtMost, "Low", new[] { "117887", "14272", "19506", "19506", "25221", "34220" })]
    public void Filter_operators_on_severity(FindingFilterOperator op, string value, string[] plugins)
    {
        WithScans(_ =>
        {
            var column = op == FindingFilterOperator.Contains ? "Plugin Name" : "Nessus Severity";
            var rule = new FindingFilterRule { Column = column, Operator = op, Value = value };
            Assert.Equal(plugins, Store._dtVulns.AsEnumerable().Where(r => FindingSlides.Matches(r, rule))
                .Select(r => (string)r["PluginIDNoURL"]).Order());
        }, Scan);
    }

    [Fact]
    public void Finding_history_over_two_scans_and_its_dashboard_rows()
    {
        WithScans(paths =>
        {
            // Each path was loaded once, so Single finds its observation. The content hash becomes
            // the scan id, and the file name becomes the label that RemediatedBy reports.
            var scans = paths.Select(p => Store.Observations.Single(o => o.FilePath == p))
                .Select(o => new HistoryScan(Store.ContentHashOf(o.FilePath)!, Path.GetFileName(o.FilePath), o.Hosts));
            var history = FindingHistoryEngine.Derive(scans, new FindingHistoryOptions());
            var scanA = Store.ContentHashOf(paths[0])!;

            // Records are keyed by the first scan's hash, host and plugin. Log4j is missing from
            // LaterScan, so it is closed by that file, while 57608 is present in both and stays
            // open.
            var log4j = history.For(scanA, "10.0.0.1", "155999")!;
            Assert.False(log4j.IsOpen);
            Assert.Equal(Path.GetFileName(paths[1]), log4j.Current.RemediatedBy);
            Assert.True(history.For(scanA, "10.0.0.1", "57608")!.IsOpen);
            Assert.Equal("mac:00:50:56:aa:bb:01", history.AssetOf[(scanA, "10.0.0.1")]);

            // Log4j is rated Critical and every other plugin Medium, which is enough for the aging
            // thresholds below.
            string Severity(string plugin) => plugin == "155999" ? "Critical" : "Medium";
            var today = DateTime.Today;
            var fixedRows = DashboardDrillDown.FixedRows(history, Severity, p => p, today);
            var remediation = RemediationAnalytics.Build(history, Severity,
                new PoamAgingOptions(true, 15, 30, 90, 180, true), today);
            Assert.True(remediation.HasHistory);
            Assert.Equal(0, fixedRows.Rows.Count);   // fixed in 2023, outside the last 90 days
            var overdue = DashboardDrillDown.OverdueRows(history, Severity, p => p,
                new PoamAgingOptions(true, 15, 30, 90, 180, true), today);
            // Measured from today, findings that are still open from these scans are expected to
            // be past at least one aging threshold.
            Assert.NotEmpty(overdue.Rows);
        }, Scan, LaterScan);

        // A finding that came back within the grace days and later recurred counts once in the
        // regression rate.
        var start = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);
        // Each call builds a scan with the id "s" plus the day, holding one host seen on start
        // plus that day with the listed plugins.
        HistoryScan At(int day, params string[] plugins) => new("s" + day, day + ".nessus",
            [new HostObservation("10.0.0.1", "alpha", start.AddDays(day), ScanStatusRules.LocalChecks, true, true,
                ["mac:00:50:56:aa:bb:01"], plugins)]);
        // Plugin 1 is present on day 0, gone on day 30 and back on day 40, which is 10 days after
        // the fix and within 30 grace days, so it is intermittent. It is gone again on day 70 and
        // back on day 130, which is 60 days later, so it has recurred. Plugin 2 never leaves, so
        // plugin 1 is the only regression candidate: one of one gives 100.
        var both = FindingHistoryEngine.Derive([At(0, "1", "2"), At(30, "2"), At(40, "1", "2"), At(70, "2"), At(130, "1", "2")],
            new FindingHistoryOptions(30));
        Assert.True(both.For("s0", "10.0.0.1", "1") is { Recurred: true, Intermittent: true });
        Assert.Equal(100, RemediationAnalytics.Build(both, _ => "Medium",
            new PoamAgingOptions(true, 15, 30, 90, 180, true), DateTime.Today).RegressionPercent);
    }

    [Theory]
    [InlineData(10, 30, false, true)]    // back 10 days after the fix, within 30 grace days: intermittent
    [InlineData(60, 30, true, false)]    // back 60 days after the fix: recurred
    [InlineData(60, 90, false, true)]
    public void Recurred_versus_intermittent(int backAfterDays, int graceDays, bool recurred, bool intermittent)
    {
        var start = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);
        HistoryScan Scan(string id, int day, params string[] plugins) => new(id, id + ".nessus",
            [new HostObservation("10.0.0.1", "alpha", start.AddDays(day), ScanStatusRules.LocalChecks, true, true,
                ["mac:00:50:56:aa:bb:01"], plugins)]);

        // Plugin 1 is fixed by scan b on day 30 and reappears backAfterDays later. For example, 60
        // days against 30 grace days is a recurrence, while against 90 grace days it is
        // intermittent. In every case the finding ends open.
        var history = FindingHistoryEngine.Derive(
            [Scan("a", 0, "1", "2"), Scan("b", 30, "2"), Scan("c", 30 + backAfterDays, "1", "2")],
            new FindingHistoryOptions(graceDays));
        var record = history.For("a", "10.0.0.1", "1")!;

        Assert.Equal((recurred, intermittent, true), (record.Recurred, record.Intermittent, record.IsOpen));
        // Plugin 2 is present in every scan, so it is never counted as recurred.
        Assert.False(history.For("a", "10.0.0.1", "2")!.Recurred);
    }

    /// <summary>
    /// The parser must accept comments and trailing commas. The first step carries a page, targets,
    /// a setup action and a 60-second dwell; the second has no page and an action; the third
    /// navigates to Dashboard.
    /// </summary>
    const string TourFile = """
        {
          // comments and trailing commas are allowed
          "id": "ports", "title": "Open ports", "summary": "Where the listeners are", "category": "Basics",
          "nextTourId": "none",
          "steps": [
            { "page": "Ports", "title": "The ports", "text": "One row per port.", "targets": ["PortsGrid"],
              "setup": { "name": "ports.byPort", "arg": "80" }, "dwellMs": 60000 },
            { "title": "Listeners", "text": "What answers.", "action": { "name": "ports.listeners", "arg": "on" } },
            { "page": "Dashboard", "title": "Done", "text": "That's all.", },
          ],
        }
        """;

    /// <summary>
    /// DispatchAsync runs the work inline, and WaitForTargetAsync always reports the target found,
    /// which is why TargetFound is true after start. Every other member appends a string to Calls.
    /// </summary>
    sealed class FakeTourHost : ITourHost
    {
        public List<string> Calls { get; } = [];
        public Task DispatchAsync(Func<Task> work) => work();
        public Task NavigateAsync(string page) { Calls.Add("go " + page); return Task.CompletedTask; }
        public Task<bool> WaitForTargetAsync(IReadOnlyList<string> targets, int timeoutMs) => Task.FromResult(true);
        public Task BeginSessionAsync() { Calls.Add("begin"); return Task.CompletedTask; }
        public Task UseSampleAsync(string hint) { Calls.Add("sample " + hint); return Task.CompletedTask; }
        public Task EndSessionAsync() { Calls.Add("end"); return Task.CompletedTask; }
        public void Log(string message, Exception? error = null) => Calls.Add("log " + message);
    }

    [Fact]
    public async Task Walkthrough_runs_a_parsed_tour()
    {
        var file = LoadingTests.Write("ports.json", TourFile);
        var logged = new List<string>();
        // Parse returns null and reports through the callback when a tour is invalid. A tour with
        // only an id is rejected with exactly one message, which also shows the valid tour logged
        // nothing.
        var tour = TourCatalog.Parse(File.ReadAllText(file), "ports.json", logged.Add)!;
        var catalog = new TourCatalog([tour]);
        Assert.Equal(["Basics"], TourCatalog.CategoriesOf(catalog.Tours));
        // The search matches "listen" against the tour's text, such as the summary "Where the
        // listeners are".
        Assert.True(TourCatalog.Matches(tour, "listen"));
        Assert.False(TourCatalog.Matches(tour, "emass"));
        Assert.Null(TourCatalog.Parse("{ \"id\": \"x\" }", "empty.json", logged.Add));
        Assert.Single(logged);

        var host = new FakeTourHost();
        var runner = new TourRunner(host, catalog);
        // The registrations are disposed at the end of the test. The runner invokes each action by
        // name with the step's arg string.
        using var setup = runner.RegisterAction("ports.byPort", arg => { host.Calls.Add("byPort " + arg); return Task.CompletedTask; });
        using var action = runner.RegisterAction("ports.listeners", arg => { host.Calls.Add("listeners " + arg); return Task.CompletedTask; });

        // Starting runs begin, navigation to Ports and the setup action with "80". The 60-second
        // dwell keeps autoplay on step 0 while the test pauses it.
        await runner.StartAsync("ports", autoPlay: true);
        Assert.Equal((0, true), (runner.StepIndex, runner.TargetFound));
        runner.TogglePause();
        Assert.True(runner.Paused);
        // Step 1 has no page, so it only runs "listeners on"; step 2 then navigates to Dashboard.
        await runner.NextAsync();
        await runner.NextAsync();
        Assert.Equal(2, runner.StepIndex);
        // Going back to step 1 adds no call, because the expected list shows no navigation and no
        // second "listeners on".
        await runner.BackAsync();
        Assert.Equal(1, runner.StepIndex);
        await runner.StopAsync();

        Assert.Null(runner.Active);
        // No "sample" or "log" entries are expected, so the run never asked for sample data and
        // never logged through the host.
        Assert.Equal(["begin", "go Ports", "byPort 80", "listeners on", "go Dashboard", "end"], host.Calls);
    }
}
