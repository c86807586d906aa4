/*
 * Checks the Dashboard page against two Nessus scans loaded into the NessusDataStore through the
 * XML loader: LoadingTests.Scan and the Second scan below. It covers the empty state before
 * loading, the counts in both count modes, the rows of several tabs, the scan-status drawer and
 * its clipboard copy, the High card's drill-down and Excel export, the findings card's drill-down,
 * and the cards that switch pages. Each condition waited on is read through app.Run, and the
 * finally block unloads both files and returns to the page that was shown before.
 */
using ClosedXML.Excel;
using CommunityToolkit.Mvvm.Messaging;
using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using NorleRia.Messages;
using NorleRia.ViewModels;
using NorleRia.Views;

namespace NorleRia.Tests;

/// <summary>The Dashboard page: its cards, count mode, tabs, drill-down, row drawers and empty state.</summary>
[Collection("app")]
public class DashboardPageTests(AppHost app)
{
    /// <summary>One uncredentialed host: the High plugin of <see cref="LoadingTests.Scan"/> again, and a Low IAVA finding.</summary>
    const string Second = """
        <?xml version="1.0" ?>
        <NessusClientData_v2>
          <Report name="Monthly">
            <ReportHost name="10.0.0.3"><HostProperties>
              <tag name="HOST_END">Fri Mar  3 09:00:00 2023</tag>
              <tag name="host-ip">10.0.0.3</tag>
              <tag name="hostname">gamma</tag>
              <tag name="Credentialed_Scan">false</tag>
            </HostProperties>
              <ReportItem port="0" svc_name="general" protocol="tcp" severity="0" pluginID="19506" pluginName="Nessus Scan Information">
                <plugin_output>Plugin feed version : 202303010000</plugin_output>
              </ReportItem>
              <ReportItem port="443" svc_name="www" protocol="tcp" severity="3" pluginID="42873" pluginName="SSL Medium Strength Cipher Suites"/>
              <ReportItem port="22" svc_name="ssh" protocol="tcp" severity="1" pluginID="70658" pluginName="SSH Server CBC Mode Ciphers Enabled">
                <description>CBC ciphers are enabled.</description>
                <xref>IAVA:2023-A-0001</xref>
              </ReportItem>
            </ReportHost>
          </Report>
        </NessusClientData_v2>
        """;

    /// <summary>
    /// Resolved again on every use rather than held in a field.
    /// </summary>
    DashboardViewModel Vm => app.Host.Services.GetRequiredService<DashboardViewModel>();

    string Run(string command) => app.Run(() => Screen.Execute(app.Host, command));

    /// <summary>
    /// Up to 200 tries 50 ms apart, about 10 seconds, with every check run through app.Run so the
    /// view model is read on the app side.
    /// </summary>
    void WaitFor(Func<bool> done)
    {
        for (var i = 0; i < 200 && !app.Run(done); i++)
            Thread.Sleep(50);
        Assert.True(app.Run(done));
    }

    [Fact]
    public void Dashboard_shows_the_loaded_scans_counts_tabs_drill_down_and_drawers()
    {
        var store = app.Host.Services.GetRequiredService<NessusDataStore>();
        var loader = app.Host.Services.GetRequiredService<NessusXmlLoader>();
        var root = (FlyoutPage)app.Host.Window.Page!;
        // Kept so the finally block can navigate back to the page shown before the test.
        var shown = RootNavPage.ShownPageKey!;
        string[] paths = [LoadingTests.Write("weekly.nessus", LoadingTests.Scan), LoadingTests.Write("monthly.nessus", Second)];
        try
        {
            Run("go Dashboard");
            // The empty state is only seen if no other test has left scans loaded.
            WaitFor(() => Vm.HasNoScans);
            Assert.Contains("No scans loaded", Run("show"));

            foreach (var path in paths)
                LoadingTests.Ui(app, () => loader.LoadAsync(path, store));
            WaitFor(() => Vm.TotalScans == 2);
            // False counts every occurrence; true counts each plugin once.
            Run("set CountMode false");
            var screen = Run("show");
            Assert.DoesNotContain("No scans loaded", screen);
            // Every occurrence: 11 rows (6 informational), Critical 1, High 2 (42873 on two hosts), Medium 1, Low 1.
            Assert.Equal((11, 1, 2, 1, 1), (Vm.PrimaryFindings, Vm.PrimaryCritical, Vm.PrimaryHigh, Vm.PrimaryMedium, Vm.PrimaryLow));
            // In occurrence mode the label gives the other measure, the unique-plugin count.
            Assert.Contains("Label \"8 unique plugins\"", screen);
            Run("set CountMode true");
            // Counted once per plugin, the 11 occurrences become 8 plugins. High drops from 2 to 1
            // because plugin 42873 appears on two hosts, and three hosts were scanned.
            Assert.Equal((8, 1, 3), (Vm.PrimaryFindings, Vm.PrimaryHigh, Vm.TotalHosts));
            Assert.Contains("Label \"11 occurrences\"", Run("show"));

            // Tabs list their rows: hosts with their counts, the IAVM advisory, the two scans.
            Assert.Contains("alpha | 10.0.0.1 | Microsoft Windows Server 2019 | 1 | 0 | 1 | 0 | 2", screen);
            Run("tap IAVM Summary");
            // Only the Second scan's Low finding carries an IAVA xref, so the advisory has a count
            // of 1.
            Assert.Contains("[0] IAVA:2023-A-0001 | 1", Run("show"));
            Run("tap Scan Information");
            screen = Run("show");
            // The report names come from the scans' Report elements, listed Monthly first and then
            // Weekly.
            Assert.Contains("[0] Monthly |", screen);
            Assert.Contains("[1] Weekly |", screen);

            // A row's drawer shows the host's scan status and copies it.
            Run("tap Scan Status");
            Run("select scanStatusGrid 0");
            // Selecting the row fills the drawer, so the title is no longer empty.
            Assert.NotEqual("", Vm.ScanStatusDrawerTitle);
            // Every host here has a known status, and the plugin that gave it is found in its own scan.
            Assert.Contains(Vm.ScanStatusPlugins, p => p.InScan && p.Output != "Plugin was not in scan");
            var page = root.Detail;
            var statusTab = app.Run(() => Screen.Walk(page).OfType<DashboardScanStatusTab>().Single());
            // The Copy button is clicked through IButtonController.SendClicked, found as the first
            // Button with that text inside the status tab.
            app.Run(() => { ((IButtonController)Screen.Walk(statusTab).OfType<Button>().First(b => b.Text == "Copy")).SendClicked(); return 0; });
            // The clipboard is filled asynchronously, so the test polls until it holds the drawer
            // title followed by the status line.
            WaitFor(() => Clipboard.Default.GetTextAsync().GetAwaiter().GetResult() is { } text
                && text.StartsWith(Vm.ScanStatusDrawerTitle) && text.Contains("Scan Status: " + Vm.ScanStatusName));

            // The High card opens its drill-down; its Excel export reads back.
            Run("tap CardSeverity2");
            // CountMode is still true, so the High card's drill-down lists plugin 42873 once,
            // which gives a single row and the title "High: 1 plugins".
            WaitFor(() => Vm.DrillDownView?.Count == 1);
            Assert.Equal("High: 1 plugins", Vm.DrillDownTitle);
            var xlsx = Path.Combine(Path.GetDirectoryName(paths[0])!, "high.xlsx");
            // The export's save dialog takes this path in the scans' temp directory.
            app.Host.Answers.Enqueue(xlsx);
            var drill = app.Run(() => Screen.Walk(page).OfType<DashboardDrillDownView>().Single());
            // The toolbar item's command is executed directly, found by its AutomationId.
            app.Run(() => { Screen.Walk(drill).OfType<Telerik.Maui.Controls.ButtonToolbarItem>().First(b => b.AutomationId == "ExportExcel").Command.Execute(null); return 0; });
            WaitFor(() => File.Exists(xlsx));
            using (var book = new XLWorkbook(xlsx))
                Assert.Contains(book.Worksheets.First().CellsUsed(), c => c.GetString() == "SSL Medium Strength Cipher Suites");
            Vm.CloseDrillDownCommand.Execute(null);

            // Overall Vulnerabilities lists what its card counts, informational findings too.
            Run("tap CardFindings");
            // The findings drill-down must list as many rows as the card shows, 8 in unique mode.
            WaitFor(() => Vm.DrillDownView?.Count == Vm.PrimaryFindings);
            Assert.StartsWith("Every finding, informational ones included.", Vm.DrillDownDetail);
            Vm.CloseDrillDownCommand.Execute(null);

            // The Software and Ports cards switch pages.
            Run("tap CardPortsList");
            // Each card navigates, which is seen through RootNavPage.ShownPageKey.
            Assert.Equal("Ports", RootNavPage.ShownPageKey);
            Run("go Dashboard");
            Run("tap CardSoftwareList");
            Assert.Equal("Software", RootNavPage.ShownPageKey);
        }
        finally
        {
            // Unloads both scans from the shared store so later tests start without them.
            LoadingTests.Ui(app, () => loader.UnloadAsync(paths, store));
            Run("go " + shown);
        }
    }
}
