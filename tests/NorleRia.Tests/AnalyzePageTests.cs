/*
 * Drives the running program through the shared headless host to test the Analyze page end to end.
 * Each fact writes small .nessus scans, loads them into the program's data store, then works the
 * page with text screen commands ("go", "tap", "set", "select", "show", "close") and checks view
 * models, saved settings and written files. Answers queued on the host are consumed by prompts in
 * the order they are asked. Every fact restores the shown page and unloads its scans in finally,
 * so the other tests in the "app" collection start from the same state. The theory calls
 * PluginCoverage.Evaluate directly on fixed host inputs, with no UI.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using MauiHost;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using NorleRia.Helpers;
using NorleRia.Services;
using NorleRia.ViewModels;
using NorleRia.Views;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.RemediationPlan.Models;
using VelriLio.Maui.RemediationPlan.ViewModels;

namespace NorleRia.Tests;

/// <summary>The Analyze page: findings views in tabs, presence checks, the row drawer and the pop-out window.</summary>
[Collection("app")]
public class AnalyzePageTests(AppHost app)
{
    /// <summary>One credentialed host; <paramref name="plugins"/> are its findings.</summary>
    static string Scan(string host, string ip, params string[] plugins) => $"""
        <?xml version="1.0" ?>
        <NessusClientData_v2><Report name="Analyze">
          <ReportHost name="{ip}"><HostProperties>
            <tag name="HOST_END">Thu Feb  2 10:34:49 2023</tag>
            <tag name="host-ip">{ip}</tag>
            <tag name="hostname">{host}</tag>
            <tag name="operating-system">Microsoft Windows Server 2019</tag>
            <tag name="Credentialed_Scan">true</tag>
          </HostProperties>
          {string.Concat(plugins.Select(id => $"""<ReportItem port="445" svc_name="cifs" protocol="tcp" severity="3" pluginID="{id}" pluginName="Plugin {id}"><cve>CVE-2021-44228</cve></ReportItem>"""))}
          </ReportHost>
        </Report></NessusClientData_v2>
        """;

    /// <summary>
    /// Runs one screen command through app.Run, so the text comes back only after the program has
    /// settled. The MauiHost qualifier is needed because this method's own name, Screen, would
    /// otherwise hide that type.
    /// </summary>
    string Screen(string line) => app.Run(() => MauiHost.Screen.Execute(app.Host, line));

    static void WaitFor(Func<bool> done)
    {
        // Polls every 50 ms and stops after about 10 seconds of sleeping; the count covers only
        // the sleeps, not the time spent in done. For example, a condition that turns true after
        // 120 ms costs three sleeps.
        for (var waited = 0; !done() && waited < 10_000; waited += 50) Thread.Sleep(50);
        // Checks done once more, so a timeout fails the test here instead of letting it continue
        // on stale state.
        Assert.True(done());
    }

    [Fact]
    public void Analyze_page_adds_renames_restores_checks_presence_opens_the_drawer_and_pops_out()
    {
        // Services come from the program's own container, so loads and settings changes reach what
        // the page is bound to.
        var services = app.Host.Services;
        var settings = services.GetRequiredService<ISettingsService>();
        var (store, loader) = (services.GetRequiredService<NessusDataStore>(), services.GetRequiredService<NessusXmlLoader>());
        // alpha carries plugins 155999 and 19506, beta only 19506, so 155999 is the one item that
        // tells the two hosts apart in the presence check below.
        string[] paths = [LoadingTests.Write("alpha.nessus", Scan("alpha", "10.9.0.1", "155999", "19506")), LoadingTests.Write("beta.nessus", Scan("beta", "10.9.0.2", "19506"))];
        foreach (var path in paths) LoadingTests.Ui(app, () => loader.LoadAsync(path, store));
        // Remembered so finally can navigate back to whatever page was shown before the test.
        var shown = RootNavPage.ShownPageKey;
        var vm = services.GetRequiredService<AnalyzeViewModel>();
        try
        {
            Screen("go Analyze");
            // Loading settles before the grid fills, so the test waits for the row text before
            // matching it.
            WaitFor(() => Screen("show").Contains("Plugin 155999"));
            // Each row is shown as a bracketed index, then IP, hostname, plugin ID and plugin
            // name, separated by pipes.
            Assert.Matches(@"\[\d\] 10\.9\.0\.1 \| alpha \| 155999 \| Plugin 155999", Screen("show"));

            // + Add view copies the view; Rename asks for the name; the open tabs are saved and come back.
            Screen("tap + Add view");
            WaitFor(() => vm.Panes.Count == 2);
            // Queued before the tap, because the Rename prompt takes the next answer from the
            // queue.
            app.Host.Answers.Enqueue("Mine");
            Screen("tap Rename");
            WaitFor(() => vm.Panes[1].DisplayName == "Mine");
            Assert.Contains("\"Mine\"", settings.AnalyzeTabsJson);
            // A new view model built with ActivatorUtilities reads the tabs back from settings,
            // which stands in for a restart.
            var restarted = app.Run(() => ActivatorUtilities.CreateInstance<AnalyzeViewModel>(services));
            Assert.Equal(["Analyze", "Mine"], restarted.Panes.Select(p => p.DisplayName));

            // A row opens the drawer once opening details on click is on (the shown tab's grid and switch).
            Screen("set drawerEnabledSwitch true");
            Screen("select findingsGrid 0");
            var pane = (AnalyzePaneViewModel)vm.SelectedPane!;
            Assert.True(pane.IsDrawerOpen);
            // The CVE field carries both the ID from the scan and a link built from that ID.
            Assert.Contains(pane.RiskTab.Fields, f => f.Name == "CVE" && f.Value == "CVE-2021-44228" && f.Url == "https://nvd.nist.gov/vuln/detail/CVE-2021-44228");

            // Presence check for a plugin only alpha has: alpha passes, beta fails; the filter narrows it.
            Screen("tap + Presence Check");
            // Adding a presence check selects the new coverage pane, which is cast below.
            WaitFor(() => vm.SelectedPane is CoveragePaneViewModel);
            var check = (CoveragePaneViewModel)vm.SelectedPane!;
            Screen("set PresenceItems 155999");
            // Rows can appear before evaluation finishes, so the wait also requires IsUpdating to
            // be false.
            WaitFor(() => check.Rows.Count == 2 && !check.IsUpdating);
            // Order() keeps the assertion independent of the order rows come out in.
            Assert.Equal(["alpha Present Pass", "beta Missing Fail"], check.Rows.Select(r => $"{r.Hostname} {r.Status} {r.HostStatus}").Order());
            // The Present filter leaves only hosts where the item was found, here alpha alone.
            Screen("tap PresencePresent");
            Assert.Equal("alpha", Assert.Single(check.Rows).Hostname);
            Screen("select PresenceRows 0");
            Assert.Equal("Plugin 155999", check.DrawerRow?.PluginName);
            Assert.Contains("[0] alpha | 10.9.0.1 |", Screen("show"));
            // Open coverage tabs are saved in the same settings JSON as the findings tabs.
            Assert.Contains("\"coverage\"", settings.AnalyzeTabsJson);

            // A picked saved check stays picked when checks are imported, so Delete removes it.
            var checks = LoadingTests.Write("checks.json", """[{"Name":"Log4j","Items":"155999"},{"Name":"Info","Items":"19506"}]""");
            // The same file is imported twice with Info picked in between; the second import must
            // keep that pick, or Delete would remove something else.
            app.Host.Answers.Enqueue(checks);
            Screen("tap Import");
            Screen("set SavedChecks Info");
            app.Host.Answers.Enqueue(checks);
            Screen("tap Import");
            Screen("tap Delete");
            Assert.Equal(["Log4j"], check.SavedCheckNames);

            // An empty item list checks nothing and says so.
            Screen("set PresenceItems  ");
            WaitFor(() => check.Rows.Count == 0 && !check.IsUpdating);
            // With no items there are no rows, and the summary reports that instead.
            Assert.StartsWith("No plugin ids set", check.DefinitionSummary);

            // Pop-out: the view leaves the tabs for its own window, and comes back when it closes.
            Screen("tap ⧉ Pop out");
            // Popping out removes this very pane instance from the tab list; it is the same
            // instance that returns on close.
            WaitFor(() => !vm.Panes.Contains(check));
            Assert.Contains("ContentPage \"Presence Check\"", Screen("show"));
            Screen("close Presence Check");
            WaitFor(() => vm.Panes.Contains(check));
        }
        finally
        {
            app.Run(() =>
            {
                // Closes only closable panes, by display name, on the UI thread; the 0 is returned
                // only because Run takes a Func with a result.
                foreach (var p in vm.Panes.Where(p => p.IsClosable).ToList()) vm.CloseByNameCommand.Execute(p.DisplayName);
                return 0;
            });
            // Clearing both settings keeps "Mine" and the saved checks from being restored by
            // later tests.
            settings.AnalyzeTabsJson = "";
            settings.CoverageChecksJson = "";
            Screen("go " + shown);
            foreach (var path in paths) LoadingTests.Ui(app, () => loader.UnloadAsync([path], store));
        }
    }

    [Fact]
    public void Row_drawer_adds_the_finding_to_the_open_plan_and_records_its_exception_in_the_open_baseline()
    {
        var services = app.Host.Services;
        var (store, loader) = (services.GetRequiredService<NessusDataStore>(), services.GetRequiredService<NessusXmlLoader>());
        var (plans, baseline) = (services.GetRequiredService<RemediationPlanEditorViewModel>(), services.GetRequiredService<BaselineEditorViewModel>());
        var scan = LoadingTests.Write("drawer.nessus", Scan("gamma", "10.9.0.3", "155999"));
        // A plan file with a name and no items, so the single item asserted below can only come
        // from Add to Plan.
        var plan = LoadingTests.Write("drawer.json", JsonSerializer.Serialize(new RemediationPlanDocument { PlanName = "Drawer" }));
        // An empty baseline written with the kit's JSON options, so the editor loads it as the
        // current format.
        var tpln = LoadingTests.Write("drawer.tpln", JsonSerializer.Serialize(new BaselineDocument(), BaselineJson.Options));
        LoadingTests.Ui(app, () => loader.LoadAsync(scan, store));
        // Plans left open by earlier tests would give the Remediation tab a plan; removing them,
        // with "Yes" to the confirmation, gives the no-plan state checked below.
        if (plans.HasFiles)
        {
            app.Host.Answers.Enqueue("Yes");
            LoadingTests.Ui(app, () => plans.RemoveAllCommand.ExecuteAsync(null));
        }
        var shown = RootNavPage.ShownPageKey;
        try
        {
            Screen("go Analyze");
            Screen("set drawerEnabledSwitch true");
            WaitFor(() => Screen("show").Contains("Plugin 155999"));
            Screen("select findingsGrid 0");
            Screen("tap Remediation");
            // With no plan open, the tab only says where to load one.
            Assert.Contains("Load or create a remediation plan", Screen("show"));
            Assert.DoesNotContain("Add to Plan", Screen("show"));

            // Add to Plan creates the entry in the open plan; an edited Status is saved by the kit.
            LoadingTests.Ui(app, () => plans.LoadPathsAsync([plan]));
            Screen("tap Add to Plan");
            Screen("set PlanStatus In Progress");
            // Flushing writes pending saves now, so the file can be read back at once.
            LoadingTests.Ui(app, plans.FlushSavesAsync);
            var item = JsonSerializer.Deserialize<RemediationPlanDocument>(File.ReadAllText(plan))!.Items.Single();
            // VulnId comes from the plugin ID and Title from the plugin name; Status is the value
            // set through the tab.
            Assert.Equal(("155999", "In Progress", "Plugin 155999"), (item.VulnId, item.Status, item.Title));

            // A second plan marked for new items gives its entry; a POC saved from the drawer reaches its POA&M tab.
            var second = LoadingTests.Write("drawer2.json", JsonSerializer.Serialize(new RemediationPlanDocument { Items = [new() { VulnId = "155999", Poc = "M. Chen" }] }));
            LoadingTests.Ui(app, () => plans.LoadPathsAsync([second]));
            // Marking the second file as the save target for new items makes the drawer show that
            // file's entry and its contact.
            app.Run(() => { plans.SetSaveTargetCommand.Execute(plans.Files[1]); return 0; });
            Assert.Contains("Entry \"M. Chen\"", Screen("show"));
            Screen("set POC Q. Hart");
            LoadingTests.Ui(app, plans.FlushSavesAsync);
            var pane = (AnalyzePaneViewModel)services.GetRequiredService<AnalyzeViewModel>().SelectedPane!;
            // The POA&M tab picks up the saved contact later, so the test waits for it, reading
            // the field on the UI thread.
            WaitFor(() => app.Run(() => pane.PoamTab.Fields.Single(f => f.Name == VulnColumns.RemediationPoc).Value) == "Q. Hart");

            // The exception starts from the row's plugin ID; its type and comment go to the open baseline.
            LoadingTests.Ui(app, async () =>
            {
                // Any pending save of the editor's current document is finished before a different
                // file is loaded over it.
                await baseline.FlushPendingSaveAsync();
                Assert.True(await baseline.LoadFromPathAsync(tpln));
            });
            Screen("tap Exceptions");
            // The new exception's ID is filled in from the selected row's plugin ID.
            Assert.Contains("RadEntry \"155999\"", Screen("show"));
            Screen("set ExceptionType False Positive");
            Screen("set ExceptionComment Patched out of band");
            LoadingTests.Ui(app, baseline.FlushPendingSaveAsync);
            var entry = JsonSerializer.Deserialize<BaselineDocument>(File.ReadAllText(tpln), BaselineJson.Options)!.Exceptions.Single();
            // The display name "False Positive" is stored in the file as "falsepositive".
            Assert.Equal(("155999", "falsepositive", "Patched out of band"), (entry.Id, entry.Type, entry.Comment));
        }
        finally
        {
            // The "Yes" answers the confirmation that RemoveAll asks before closing every plan.
            app.Host.Answers.Enqueue("Yes");
            LoadingTests.Ui(app, () => plans.RemoveAllCommand.ExecuteAsync(null));
            app.Run(() => { baseline.CloseCommand.Execute(null); return 0; });
            Screen("go " + shown);
            LoadingTests.Ui(app, () => loader.UnloadAsync([scan], store));
        }
    }

    /// <summary>
    /// Three hosts cover the cases: credentialed Windows Server with 155999 and Firefox,
    /// credentialed Linux with 22869, and uncredentialed Windows 7 with 19506.
    /// </summary>
    static readonly CoverageHostInput[] Hosts =
    [
        Host("win1", "Microsoft Windows Server 2019", true, ["20811", "155999"], new CoverageSoftware("Mozilla Firefox", "115.0")),
        Host("lin1", "Linux Kernel 5.4", true, ["22869"]),
        Host("old1", "Microsoft Windows 7", false, ["19506"]),
    ];

    /// <summary>
    /// The second argument is left empty; each plugin becomes both an entry in the present set and
    /// a High finding named "Plugin " plus its ID.
    /// </summary>
    static CoverageHostInput Host(string name, string os, bool credentialed, string[] plugins, params CoverageSoftware[] software) =>
        new(name, "", os, credentialed, plugins.ToHashSet(), plugins.ToDictionary(p => p, p => new CoverageFinding("High", "Plugin " + p, "")), software);

    /// <summary>
    /// Row 1: missing fails and is flagged, and the uncredentialed host is Unverifiable. Row 2:
    /// ShouldNotHave turns those results round. Row 3: with AnyItem, one found item passes the host
    /// and its other items become "Not needed"; credentialed-only drops old1. Row 4: Windows scope
    /// leaves win1 alone. Row 5: include "windows" and exclude "server" leave old1, whose found
    /// plugin is Present even though the host is uncredentialed. Row 6 matches software names. Row
    /// 7: items made of only separators give no rows.
    /// </summary>
    [Theory]
    [InlineData("155999", PluginCoverage.ShouldHave, PluginCoverage.EveryItem, PluginCoverage.AllHosts, "", "", false,
        "win1 155999 Present Pass|lin1 155999 Missing Fail!|old1 155999 Unverifiable Fail!")]
    [InlineData("155999", PluginCoverage.ShouldNotHave, PluginCoverage.EveryItem, PluginCoverage.AllHosts, "", "", false,
        "win1 155999 Present Fail!|lin1 155999 Missing Pass|old1 155999 Unverifiable Pass")]
    [InlineData("155999, 22869", PluginCoverage.ShouldHave, PluginCoverage.AnyItem, PluginCoverage.AllHosts, "", "", true,
        "win1 155999 Present Pass|win1 22869 Not needed Pass|lin1 155999 Not needed Pass|lin1 22869 Present Pass")]
    [InlineData("155999", PluginCoverage.ShouldHave, PluginCoverage.EveryItem, PluginCoverage.WindowsScope, "", "", false,
        "win1 155999 Present Pass")]
    [InlineData("19506", PluginCoverage.ShouldHave, PluginCoverage.EveryItem, PluginCoverage.AllHosts, "windows", "server", false,
        "old1 19506 Present Pass")]
    [InlineData("Firefox", PluginCoverage.ShouldHave, PluginCoverage.EveryItem, PluginCoverage.AllHosts, "", "", true,
        "win1 Firefox Present Pass|lin1 Firefox Missing Fail!", PluginCoverage.MatchSoftware)]
    [InlineData(" , ", PluginCoverage.ShouldHave, PluginCoverage.EveryItem, PluginCoverage.AllHosts, "", "", false, "")]
    public void Presence_check_rules(string items, string expectation, string passes, string scope, string osIncludes, string osExcludes,
        bool credentialedOnly, string expected, string match = PluginCoverage.MatchPlugins)
    {
        // The arguments after the name follow the order in the signature; the seventh is left
        // empty in every case.
        var check = new CoverageCheck("t", match, items, expectation, passes, scope, "", osIncludes, osExcludes, credentialedOnly);
        var rows = PluginCoverage.Evaluate(Hosts, check);
        // Each row becomes hostname, item, status and host status, with "!" appended when the row
        // is flagged, and rows are joined with pipes.
        Assert.Equal(expected, string.Join("|", rows.Select(r => $"{r.Hostname} {r.Item} {r.Status} {r.HostStatus}{(r.Flagged ? "!" : "")}")));
    }
}
