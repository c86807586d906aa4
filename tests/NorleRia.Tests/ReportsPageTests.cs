/*
 * Drives the running app's Reports page through text screen commands and services from its
 * container, then checks the files it writes and the rows its report sections count. Most tests
 * load .nessus scans into the NessusDataStore with the program's loader and unload them in a
 * finally block, so later tests in the "app" collection see the same tables. Tests that navigate
 * record RootNavPage.ShownPageKey first and go back to it afterwards. File, folder and
 * confirmation prompts are answered by queueing replies on app.Host.Answers before the tap that
 * raises them. WaitFor polls for results that finish asynchronously.
 */
using System.Data;
using System.Text.Json;
using ClosedXML.Excel;
using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using NorleRia.Helpers;
using NorleRia.Reporting;
using NorleRia.ViewModels;
using NorleRia.Views;
using VelriLio.Maui.Baseline;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.EmassKit.ViewModels;
using VelriLio.Maui.RemediationPlan.Models;
using VelriLio.Maui.RemediationPlan.ViewModels;
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Sections;

namespace NorleRia.Tests;

/// <summary>The Reports page: the Report Builder, finding history, DVL, hardware and host information.</summary>
[Collection("app")]
public class ReportsPageTests(AppHost app)
{
    /// <summary>
    /// Resolved from the host's container on each use rather than cached in a field.
    /// </summary>
    NessusDataStore Store => app.Host.Services.GetRequiredService<NessusDataStore>();
    NessusXmlLoader Loader => app.Host.Services.GetRequiredService<NessusXmlLoader>();
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test writes into its own fresh
    /// temp folder.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("reports-").FullName;

    /// <summary>
    /// Runs one screen command through app.Run and returns its text result, which the "show" calls
    /// assert against.
    /// </summary>
    string Screen(string command) => app.Run(() => MauiHost.Screen.Execute(app.Host, command));

    static void WaitFor(Func<bool> condition)
    {
        // TickCount64 counts milliseconds, so this polls every 50 ms for up to 10 s. The final
        // Assert checks the condition once more, so a timeout fails the test instead of passing
        // silently.
        var start = Environment.TickCount64;
        while (!condition() && Environment.TickCount64 - start < 10_000)
            Thread.Sleep(50);
        Assert.True(condition());
    }

    string[] LoadTwoScans()
    {
        var first = LoadingTests.Write("weekly.nessus", LoadingTests.Scan);
        var second = LoadingTests.Write("monthly.nessus", LoadingTests.Scan.Replace("alpha", "gamma")
            .Replace("10.0.0.1", "10.0.0.3").Replace("10.0.0.2", "10.0.0.4").Replace("Weekly", "Monthly"));
        // LoadingTests.Ui waits for each asynchronous load, so both scans are in the store before
        // the paths are returned for the later unload.
        foreach (var path in new[] { first, second })
            LoadingTests.Ui(app, () => Loader.LoadAsync(path, Store));
        return [first, second];
    }

    [Fact]
    public void Reports_page_builds_reports_and_lists_history_dvl_hardware_and_host_info()
    {
        var scans = LoadTwoScans();
        // Captured before the try block so the finally block can always restore the shown page and
        // close any baseline the test opened.
        var root = (FlyoutPage)app.Host.Window.Page!;
        var shown = RootNavPage.ShownPageKey!;
        var baseline = BaselineServices.GetService<BaselineEditorViewModel>()!;
        try
        {
            Screen("go Reports");
            // The bracketed tab is the selected one, so Report Builder is the tab that opens
            // first.
            Assert.Contains("[Report Builder] | PowerPoint | POA&M Update | Finding History | Hardware | DVL | Host Info", Screen("show"));

            // Report Builder: two sections and a title, written as a workbook.
            var builder = app.Host.Services.GetRequiredService<ReportBuilderViewModel>();
            Screen("tap None");
            // Count is used only to force the lambda to run over every section. The assignment
            // inside it selects a section exactly when its key is findings or hardware.
            app.Run(() => builder.Sections.Count(s => s.IsSelected = s.Key is "findings" or "hardware"));
            Screen("set \"Vulnerability Assessment Report\" Quarterly");
            // Generate's save prompt takes the next queued answer, so the path must be queued
            // before the tap.
            app.Host.Answers.Enqueue(Path.Combine(_dir, "quarterly.xlsx"));
            Screen("tap Generate");
            // The report is written asynchronously; a status starting with "Saved" marks the file
            // as complete.
            WaitFor(() => builder.Status.StartsWith("Saved"));
            using (var workbook = new XLWorkbook(Path.Combine(_dir, "quarterly.xlsx")))
            {
                // One worksheet per selected section, in section order.
                Assert.Equal(["Findings", "Hardware"], workbook.Worksheets.Select(w => w.Name));
                var hosts = workbook.Worksheet("Hardware").CellsUsed().Select(c => c.GetString()).ToList();
                Assert.Contains("alpha", hosts);
                Assert.Contains("gamma", hosts);
            }

            // A blank title falls back to the writers' own title, and a PDF is a PDF.
            app.Run(() => { builder.ReportTitle = " "; builder.SelectedFormat = "PDF"; return 0; });
            app.Host.Answers.Enqueue(Path.Combine(_dir, "untitled.pdf"));
            Screen("tap Generate");
            WaitFor(() => builder.Status.EndsWith("untitled.pdf"));
            // Every PDF file begins with the four bytes "%PDF".
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(_dir, "untitled.pdf"))[..4]);

            // A saved template comes back in a new start's builder.
            app.Run(() => builder.TemplateName = "Quarterly set");
            Screen("tap Save");
            // Building a fresh view model with the same coordinator mimics a new start, which must
            // read the saved templates back.
            var next = app.Run(() => new ReportBuilderViewModel(app.Host.Services.GetRequiredService<DataTableCoordinator>()));
            var template = Assert.Single(next.Templates, t => t.Name == "Quarterly set");
            app.Run(() => next.SelectedTemplate = template);
            Assert.Equal(["findings", "hardware"], next.Sections.Where(s => s.IsSelected).Select(s => s.Key));
            app.Run(() => { builder.DeleteTemplateCommand.Execute(null); return 0; });

            // Finding history: the open baseline records the loaded scans; removing one updates it.
            app.Host.Answers.Enqueue(Path.Combine(_dir, "history.tpln"));
            // The new baseline's save prompt takes the queued history.tpln path. Finding History
            // needs this open baseline.
            LoadingTests.Ui(app, () => baseline.NewCommand.ExecuteAsync(null));
            Screen("tap Finding History");
            WaitFor(() => Screen("show").Contains("Remove scan from history"));
            // The history view model is reached through the grid's BindingContext, since the test
            // has no other handle on it.
            var history = (FindingHistoryViewModel)app.Run(() => MauiHost.Screen.Find(app.Host, "scansGrid").BindingContext);
            Screen("set Remediated All");
            // Two scans in ScansView shows that both loaded scans were recorded in the baseline.
            WaitFor(() => history.ScansView?.Count == 2 && history.FindingsView?.Count > 0);
            // First identified on the scans' own date.
            Assert.All(history.FindingsView!.Cast<DataRowView>(), r => Assert.Equal("2023-02-02", r["First Identified"]));
            Screen("select scansGrid 0");
            // Answers the confirmation that Remove scan from history asks for. It is queued before
            // the tap that raises it.
            app.Host.Answers.Enqueue("Remove");
            Screen("tap Remove scan from history");
            WaitFor(() => history.ScansView?.Count == 1);

            // DVL: one workbook per scan into the folder picked.
            Screen("tap DVL");
            Screen("set dvlPerScanSwitch true");
            // Queued in the order the prompts appear: first the folder picker, then the completion
            // alert.
            app.Host.Answers.Enqueue(_dir);
            app.Host.Answers.Enqueue("OK");
            Screen("tap ExportExcel");
            // Files are named "<scan file name> DVL.xlsx", so quarterly.xlsx and untitled.pdf in
            // the same folder do not match this pattern.
            WaitFor(() => Directory.GetFiles(_dir, "* DVL.xlsx").Length == 2);
            using (var dvl = new XLWorkbook(Path.Combine(_dir, "weekly DVL.xlsx")))
                Assert.Contains(dvl.Worksheet("DVL").CellsUsed(), c => c.GetString() == "Apache Log4j RCE");

            // Hardware lists each host once; a host's info drawer copies its text.
            Screen("tap Hardware");
            // The Reports page view model is the binding context of the flyout's detail page.
            var reports = (ReportsViewModel)root.Detail.BindingContext;
            WaitFor(() => reports.HardwareView?.Count == 4);
            Screen("tap Host Info");
            var rows = reports.HostInfoView.Cast<DataRowView>().ToList();
            // The row index is looked up by hostname rather than assumed, because the grid's order
            // is not fixed. Selecting the row opens the host drawer.
            Screen($"select hostInfoGrid {rows.FindIndex(r => (string)r["Hostname"] == "alpha")}");
            Assert.Equal("alpha", reports.HostDrawerTitle);
            // The drawer's own Copy (the grid toolbar has one too).
            app.Run(() =>
            {
                // Walking only the drawer's subtree keeps the grid toolbar's own Copy button out
                // of the match.
                var copy = MauiHost.Screen.Walk(MauiHost.Screen.Find(app.Host, "hostInfoDrawer")).OfType<Button>().First(b => b.Text == "Copy");
                ((IButtonController)copy).SendClicked();
                return 0;
            });
            // The clipboard is read asynchronously, so it is polled. The copied text starts with
            // the hostname and holds "name: value" lines.
            WaitFor(() => Clipboard.Default.GetTextAsync().Result?.StartsWith("alpha") == true
                && Clipboard.Default.GetTextAsync().Result!.Contains("operating-system: Microsoft Windows Server 2019"));

            Screen("tap POA&M Update");
            Assert.Contains("PoamUpdateView", Screen("show"));
        }
        finally
        {
            // The baseline is closed only if it was opened, because the try block can fail before
            // NewCommand runs.
            app.Run(() => { if (baseline.HasDocument) baseline.CloseCommand.Execute(null); return 0; });
            LoadingTests.Ui(app, () => Loader.UnloadAsync(scans, Store));
            Screen($"go {shown}");
        }
    }

    [Fact]
    public void The_Report_Builder_shows_its_preview_the_first_time_the_page_opens()
    {
        var builder = app.Host.Services.GetRequiredService<ReportBuilderViewModel>();
        var root = (RootNavPage)app.Host.Window.Page!;
        var shown = RootNavPage.ShownPageKey!;
        // The selected sections are recorded so the finally block can restore them by reference.
        var selected = builder.Sections.Where(s => s.IsSelected).ToList();
        try
        {
            // As at a start: the builder off screen with a choice it has not planned, and no Reports page made yet.
            app.Run(() => { builder.SetPreviewVisible(true); builder.SelectAllCommand.Execute(null); builder.SetPreviewVisible(false); return 0; });
            Screen("go Files");
            // Clearing the selection while the page is off screen must not refresh the preview by
            // itself.
            app.Run(() => { builder.SelectNoneCommand.Execute(null); return 0; });
            // Removes the cached Reports page from RootNavPage's private _pages dictionary, so the
            // next "go Reports" builds the page as if for the first time.
            var pages = (Dictionary<string, Page>)typeof(RootNavPage).GetField("_pages", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(root)!;
            app.Run(() => pages.Remove("Reports"));

            Screen("go Reports");
            // "0 of 0" reflects the empty selection. This shows the preview was computed when the
            // page opened, not left over from the select-all.
            Assert.Contains("Label \"0 of 0 sections with data", Screen("show"));
        }
        finally
        {
            app.Run(() => { foreach (var s in builder.Sections) s.IsSelected = selected.Contains(s); return 0; });
            Screen($"go {shown}");
        }
    }

    [Fact]
    public void A_cover_logo_chosen_on_the_builder_is_drawn_on_the_PDF_cover()
    {
        var scans = LoadTwoScans();
        var logo = Path.Combine(_dir, "logo.png");
        File.WriteAllBytes(logo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGM4IScHRAwQCgAfJgQRoo8irwAAAABJRU5ErkJggg=="));
        var builder = app.Host.Services.GetRequiredService<ReportBuilderViewModel>();
        var shown = RootNavPage.ShownPageKey!;
        try
        {
            Screen("go Reports");
            // Answers the file picker that "Choose…" opens.
            app.Host.Answers.Enqueue(logo);
            Screen("tap Choose…");
            WaitFor(() => builder.LogoDisplay == "logo.png");
            // The lambda returns the bool from the assignment because app.Run needs a result.
            app.Run(() => { builder.SelectedFormat = "PDF"; return builder.Sections.First(s => s.Key == "findings").IsSelected = true; });
            app.Host.Answers.Enqueue(Path.Combine(_dir, "cover.pdf"));
            Screen("tap Generate");
            WaitFor(() => builder.Status.EndsWith("cover.pdf"));
            // The logo is the report's only picture.
            Assert.Contains("/Subtype /Image", System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(_dir, "cover.pdf"))));
        }
        finally
        {
            // Clears the logo and status and sets the format back to Excel so later builder tests
            // start from these values.
            app.Run(() => { builder.ClearLogoCommand.Execute(null); builder.Status = ""; return builder.SelectedFormat = "Excel"; });
            LoadingTests.Ui(app, () => Loader.UnloadAsync(scans, Store));
            Screen($"go {shown}");
        }
    }

    [Fact]
    public void Inventory_sections_keep_every_scanned_host_and_the_compliance_sections_skip_the_loaders_placeholders()
    {
        // Findings name the first host by its FQDN, its host properties by its NetBIOS name.
        var path = LoadingTests.Write("netbios.nessus", LoadingTests.Scan.Replace("<tag name=\"hostname\">alpha</tag>",
            "<tag name=\"host-fqdn\">alpha.corp</tag><tag name=\"netbios-name\">ALPHA-NB</tag>"));
        LoadingTests.Ui(app, () => Loader.LoadAsync(path, Store));
        try
        {
            // The Inventory preset leaves informational findings out; the floor keeps only the Critical one.
            var ctx = new ReportContext(new ReportScope { ScanFiles = [path], SeverityFloor = "Critical" });
            var registry = ReportSectionCatalog.Build(app.Host.Services.GetRequiredService<DataTableCoordinator>());
            // Local helper that summarizes one section by key on the app's thread and returns its
            // row count.
            int Rows(string key) => app.Run(() => registry.ByKey(key)!.Summarize(ctx).RowCount);

            Assert.Equal(2, Rows("hardware"));
            // The port scanners' ports: 3389 on 10.0.0.1, 80 on 10.0.0.2.
            Assert.Equal(2, Rows("portsByHost"));
            Assert.Equal(2, Rows("portsByPort"));
            // Nine host properties of 10.0.0.1 and three of 10.0.0.2.
            Assert.Equal(12, Rows("hostInfo"));
            // The software (a CPE of 10.0.0.1) keeps the host filter's hosts too.
            Assert.Equal(1, Rows("software"));
            // A `with` copy of the scope that keeps the file and floor and adds a host filter for
            // 10.0.0.2.
            ctx = new ReportContext(ctx.Scope with { HostFilter = "10.0.0.2" });
            Assert.Equal(0, Rows("software"));
            Assert.Equal(0, Rows("poam"));
            Assert.Equal(0, Rows("remediation"));
        }
        finally
        {
            LoadingTests.Ui(app, () => Loader.UnloadAsync([path], Store));
        }
    }

    [Fact]
    public void The_findings_POAM_and_plan_columns_follow_the_loaded_POAM_and_plan_into_the_compliance_sections()
    {
        var (plans, poam) = (app.Host.Services.GetRequiredService<RemediationPlanEditorViewModel>(), app.Host.Services.GetRequiredService<EmassPoamViewModel>());
        var scan = LoadingTests.Write("tracked.nessus", LoadingTests.Scan);
        // The plan has one item, for plugin 57608.
        var plan = LoadingTests.Write("tracked.json", JsonSerializer.Serialize(new RemediationPlanDocument { Items = [new RemediationItem { VulnId = "57608", Action = "Require signing" }] }));
        LoadingTests.Ui(app, () => Loader.LoadAsync(scan, Store));
        LoadingTests.Ui(app, () => plans.LoadPathsAsync([plan]));
        // The POA&M workbook is read from the Tours/sample folder under the test's base directory.
        LoadingTests.Ui(app, () => poam.LoadFromPathAsync(Path.Combine(AppContext.BaseDirectory, "Tours", "sample", "Kestrel_POAM_Export.xlsx")));
        // Single requires exactly one finding row for the plugin. The three columns are joined
        // with "|" so a single string comparison checks all of them.
        string Cells(string id) => app.Run(() => Store._dtVulns.AsEnumerable().Where(r => r.Field<string>(VulnColumns.PluginIdNoUrl) == id)
            .Select(r => $"{r[VulnColumns.EmassPoamStatus]}|{r[VulnColumns.EmassPoamItemId]}|{r[VulnColumns.RemediationAction]}").Single());
        // Assigned in the finally block after the POA&M and plan are unloaded but before the scan
        // is, and asserted only after cleanup so a failure cannot skip the unloads.
        string unloaded;
        try
        {
            // The POA&M's item 2002 and the plan name 57608; nothing names 155999.
            Assert.Equal("Ongoing - POA&M required|2002|Require signing", Cells("57608"));
            Assert.Equal("Not on POA&M - POA&M required||", Cells("155999"));
            var ctx = new ReportContext(new ReportScope { ScanFiles = [scan] });
            var registry = ReportSectionCatalog.Build(app.Host.Services.GetRequiredService<DataTableCoordinator>());
            // The remediation section counts 1, matching the plan's single item.
            Assert.Equal((3, 1), app.Run(() => (registry.ByKey("poam")!.Summarize(ctx).RowCount, registry.ByKey("remediation")!.Summarize(ctx).RowCount)));
        }
        finally
        {
            app.Run(() => { poam.UnloadCommand.Execute(null); return 0; });
            LoadingTests.Ui(app, () => plans.RemoveFileCommand.ExecuteAsync(plans.Files[0]));
            unloaded = Cells("57608");
            LoadingTests.Ui(app, () => Loader.UnloadAsync([scan], Store));
        }
        // With the POA&M and plan gone, the columns fall back to placeholder text; the item ID
        // stays blank.
        Assert.Equal("No POA&M Loaded||No Remediation Plan Loaded", unloaded);
    }

    [Theory]
    [InlineData("All", true, null, 8)]
    [InlineData("All", false, null, 3)]
    [InlineData("High", false, null, 2)]
    [InlineData("Critical", false, null, 1)]
    [InlineData("All", true, "10.0.0.2", 3)]
    [InlineData("All", true, "ALPHA", 5)]
    public void The_report_scope_keeps_the_severity_floor_informational_choice_and_host_filter(
        string floor, bool informational, string? host, int findings)
    {
        var path = LoadingTests.Write("scope.nessus", LoadingTests.Scan);
        LoadingTests.Ui(app, () => Loader.LoadAsync(path, Store));
        try
        {
            var scope = new ReportScope { ScanFiles = [path], SeverityFloor = floor, IncludeInformational = informational, HostFilter = host };
            // Counts the scope's findings straight from the store, bypassing any section.
            Assert.Equal(findings, ReportSectionCatalog.Findings(Store, scope).Count());
        }
        finally
        {
            LoadingTests.Ui(app, () => Loader.UnloadAsync([path], Store));
        }
    }
}
