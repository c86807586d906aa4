using CommunityToolkit.Mvvm.Messaging;
using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using NorleRia.Messages;
using NorleRia.Services;
using NorleRia.ViewModels;
using NorleRia.Views;
using System.Data;

namespace NorleRia.Tests;

[Collection("app")]
public class ProgramStartTests(AppHost app)
{
    [Fact]
    public void Navigate_message_switches_the_shown_page()
    {
        var shown = app.Run(() =>
        {
            WeakReferenceMessenger.Default.Send(new NavigateToPageMessage("Config"));
            return app.Host.ShownPage?.Title;
        });

        Assert.Equal("Options", shown);
        Assert.Equal("Options", RootNavPage.ShownPageKey);
        Assert.Equal("Options", app.Host.Services.GetService(typeof(ViewActivity)) is ViewActivity a ? a.ShownPage : null);

        app.Run(() => Screen.Execute(app.Host, "tap NavDashboard"));
        Assert.Equal("Dashboard", RootNavPage.ShownPageKey);
    }

    [Fact]
    public void Unknown_page_key_keeps_the_shown_page()
    {
        var before = app.Run(() => Screen.Execute(app.Host, "go Files"));
        var after = app.Run(() => Screen.Execute(app.Host, "go Nowhere"));

        Assert.Equal("page: Files", before);
        Assert.Equal("page: Files", after);
    }

    /// <summary>
    /// The start command's screen reaches controls with no name of their own (by the Label beside
    /// them, the path their value is bound to, or their type), a tab header's ✕, several grid rows,
    /// and returns from a command only once the export it started has written its file.
    /// </summary>
    [Fact]
    public void The_screen_drives_unnamed_controls_and_a_command_returns_once_its_work_is_done()
    {
        string Do(string line) => app.Run(() => Screen.Execute(app.Host, line));
        var (store, loader) = (app.Host.Services.GetRequiredService<NessusDataStore>(), app.Host.Services.GetRequiredService<NessusXmlLoader>());
        var settings = app.Host.Services.GetRequiredService<ISettingsService>();
        var scan = LoadingTests.Write("start.nessus", LoadingTests.Scan);
        var second = LoadingTests.Write("start-2.nessus", LoadingTests.Scan.Replace("Weekly", "Second"));
        var folder = Directory.CreateTempSubdirectory("start-").FullName;
        LoadingTests.Ui(app, () => loader.LoadAsync(scan, store));
        try
        {
            Do("go Reports");
            Do("set \"Prepared by\" Ann Analyst");
            Assert.Equal("Ann Analyst", ((ReportBuilderViewModel)Screen.Find(app.Host, "reportBuilder").BindingContext).PreparedBy);
            Do("go Options");
            Do("set ShowGuidedTours true");
            Assert.True(settings.ShowGuidedTours);

            Do("go Ports");
            app.Host.Answers.Enqueue(Path.Combine(folder, "ports.xlsx"));
            Do("tap ExportExcel");
            Assert.True(File.Exists(Path.Combine(folder, "ports.xlsx")));

            // Both scans are unloaded at once.
            LoadingTests.Ui(app, () => loader.LoadAsync(second, store));
            Do("go Files");
            string[] Loaded() => app.Run(() => store._dtFilesNessus.AsEnumerable().Select(r => r.Field<string>("Filename/Path")!).ToArray());
            Do($"select filesGrid {Array.IndexOf(Loaded(), scan)} {Array.IndexOf(Loaded(), second)}");
            Do("tap Unload Selected");
            Assert.DoesNotContain(scan, Loaded());
            Assert.DoesNotContain(second, Loaded());

            Do("go Analyze");
            var analyze = app.Host.Services.GetRequiredService<AnalyzeViewModel>();
            var tabs = analyze.Panes.Count;
            Do("tap + Add view");
            Assert.Contains("TabViewHeaderItem \"" + analyze.Panes[^1].DisplayName + "\"", Do("show"));
            Do("tap ✕");
            Assert.Equal(tabs, analyze.Panes.Count);
        }
        finally
        {
            settings.ShowGuidedTours = false;
            LoadingTests.Ui(app, () => loader.UnloadAsync([scan, second], store));
        }
    }
}
