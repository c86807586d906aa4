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
}
