using Microsoft.Extensions.DependencyInjection;
using MauiHost;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using VelriLio.Maui.DataGridKit.Controls;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.EmassKit.ViewModels;
using VelriLio.Maui.EmassKit.Views;

namespace NorleRia.Tests;

/// <summary>
/// The eMASS kit's screens, each created the way its host creates it and driven through the
/// host's screen on the root page's Detail. EmassKitTests covers the view models' rules.
/// </summary>
[Collection("app")]
public class EmassViewsTests(AppHost app)
{
    IServiceProvider Services => app.Host.Services;

    string Do(string line) => app.Run(() => Screen.Execute(app.Host, line));

    static void WaitFor(Func<bool> done)
    {
        var start = Environment.TickCount64;
        while (!done() && Environment.TickCount64 - start < 10_000) Thread.Sleep(20);
    }

    /// <summary>Shows <paramref name="view"/> on a page of the root, runs the work, then puts the root's page back.</summary>
    void OnScreen(View view, Action work)
    {
        var root = (FlyoutPage)app.Host.Window.Page!;
        var shown = root.Detail;
        var page = app.Run(() => root.Detail = new ContentPage { Content = view });
        try
        {
            work();
        }
        finally
        {
            app.Run(() => { root.Detail = shown; foreach (var e in Screen.Walk(page)) e.BindingContext = null; return page; });
            // An answer no dialog took is not left for the next test.
            app.Host.Answers.Clear();
        }
    }

    [Fact]
    public void Poam_update_view_from_the_reports_lazy_view_adds_a_scan_finding_and_closes_an_item()
    {
        var store = Services.GetRequiredService<NessusDataStore>();
        var loader = Services.GetRequiredService<NessusXmlLoader>();
        var scan = LoadingTests.Write("views.nessus", LoadingTests.Scan);
        var dir = Path.GetDirectoryName(scan)!;
        var poam = Services.GetRequiredService<PoamDataService>();
        var update = Services.GetRequiredService<PoamUpdateDataService>();
        LoadingTests.Ui(app, () => loader.LoadAsync(scan, store));
        LoadingTests.Ui(app, async () => Assert.True((await poam.ImportFromExcelAsync(EmassKitTests.WritePoamExport(dir))).Success));
        // The Reports page's tab holds it as a LazyView, which builds it once it is on screen.
        var lazy = new LazyView { ViewType = typeof(PoamUpdateView) };
        try
        {
            OnScreen(lazy, () =>
            {
                var vm = Assert.IsType<PoamUpdateViewModel>(lazy.Built<PoamUpdateView>()?.BindingContext);
                app.Host.Answers.Enqueue(Path.Combine(dir, "views-update.json"));
                Do("tap New…");
                WaitFor(() => vm.IsLoaded);

                Do("tap addFindings");
                Assert.Contains("[0]  | 155999 | Apache Log4j RCE", Do("show"));
                Do("select findingGrid 0");
                Do("tap confirmAddFindings");

                Do("tap closeItems");
                Do("select poamGrid 0");
                Assert.Equal("Close 1 selected", vm.PoamPickerConfirmText);
                Do("tap confirmPoamPicker");

                Assert.Equal([(PoamUpdateAction.Add, "155999"), (PoamUpdateAction.Close, "V-1001")], vm.Items.Select(i => (i.Action, i.SecurityChecks)));
                Assert.Contains("Completed", Do("show"));
            });
        }
        finally
        {
            update.Close();
            poam.Clear();
            LoadingTests.Ui(app, () => loader.UnloadAsync([scan], store));
        }
    }

    [Fact]
    public void Tr_export_view_loads_an_export_into_its_grid_and_opens_a_row_in_its_drawer()
    {
        var dir = Directory.CreateTempSubdirectory("emassviews-").FullName;
        var view = new TrExportView();
        OnScreen(view, () =>
        {
            var vm = Assert.IsType<TrExportViewModel>(view.BindingContext);
            app.Host.Answers.Enqueue(EmassKitTests.WriteTrExport(dir));
            Do("tap Import TR Export…");
            WaitFor(() => vm.Items.Count == 2);
            var screen = Do("show");
            Assert.Contains("[0] SC-8 | SC-08a | Local |", screen);
            Assert.Contains("[1] AC-2 | AC-02a | Local |", screen);

            Do("select trGrid 1");
            Assert.Contains("AC-02a", vm.DrawerTitle);
            Assert.Contains("Button #closeDrawer", Do("show"));
            Do("tap closeDrawer");
            Assert.DoesNotContain("Button #closeDrawer", Do("show"));
            Do("tap Clear");
            Assert.Empty(vm.Items);
        });
    }

    [Fact]
    public void Create_tr_import_view_composes_previous_results_removes_one_and_exports()
    {
        var dir = Directory.CreateTempSubdirectory("emassviews-").FullName;
        var results = Services.GetRequiredService<TestResultDataService>();
        LoadingTests.Ui(app, async () => Assert.True((await results.ImportFromExcelAsync(EmassKitTests.WriteTrExport(dir))).Success));
        var view = new CreateTrImportView();
        try
        {
            OnScreen(view, () =>
            {
                var vm = Assert.IsType<CreateTrImportViewModel>(view.BindingContext);
                Do("tap Add Previous");
                Assert.Equal(2, vm.Candidates.Count);
                Do("tap Add All");
                Assert.Contains("TLS checked.", Do("show"));

                Do("select trImportGrid 1");
                Do("tap Remove Selected");
                Assert.Equal("SC-08a", Assert.Single(vm.Entries).ApAcronym);

                var saved = Path.Combine(dir, "TestResultImport.xlsx");
                app.Host.Answers.Enqueue(saved);
                Do("tap Export to Excel…");
                WaitFor(() => File.Exists(saved));
                using var book = new ClosedXML.Excel.XLWorkbook(saved);
                var cells = book.Worksheet("Test Result Import").CellsUsed().Select(c => c.GetString()).ToList();
                Assert.Contains("SC-08a", cells);
                Assert.DoesNotContain("AC-02a", cells);
            });
        }
        finally
        {
            app.Run(() => { results.Unload(); return 0; });
        }
    }

    [Fact]
    public void Poam_report_view_reports_the_loaded_scan_findings_and_exports_them()
    {
        var store = Services.GetRequiredService<NessusDataStore>();
        var loader = Services.GetRequiredService<NessusXmlLoader>();
        var scan = LoadingTests.Write("report.nessus", LoadingTests.Scan);
        LoadingTests.Ui(app, () => loader.LoadAsync(scan, store));
        var view = new PoamReportView();
        try
        {
            OnScreen(view, () =>
            {
                var vm = Assert.IsType<PoamReportViewModel>(view.BindingContext);
                // The report is rebuilt each time the loaded findings change, so the test waits for the rows.
                WaitFor(() => Do("show").Contains("] 155999 | No |  | Very High | alpha | Ongoing"));
                Assert.Equal(3, vm.Items.Count);

                var saved = Path.Combine(Path.GetDirectoryName(scan)!, "POAM.xlsx");
                app.Host.Answers.Enqueue(saved);
                Do("tap Export to Excel…");
                WaitFor(() => File.Exists(saved));
                using var book = new ClosedXML.Excel.XLWorkbook(saved);
                Assert.Contains(book.Worksheet(1).CellsUsed(), c => c.GetString() == "155999");
            });
        }
        finally
        {
            LoadingTests.Ui(app, () => loader.UnloadAsync([scan], store));
        }
    }
}
