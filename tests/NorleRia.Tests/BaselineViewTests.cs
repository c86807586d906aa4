/*
 * Drives the baseline editor page the way a user would. It writes a one-host baseline as JSON to a
 * temp file and shows the page built from the editor route in the root flyout's Detail. It then
 * opens the file by answering the Open dialog in advance and checks the host and ports tabs, a
 * host-drawer edit reaching disk, an exception type change and the refusal of an unnamed host. The
 * finally block clears the view model's popups, drawer and document and puts back the earlier
 * Detail, so later tests in the "app" collection find the root as it was.
 */
using System.Text.Json;
using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using VelriLio.Maui.Baseline;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;

namespace NorleRia.Tests;

/// <summary>The baseline editor's screens, driven through the host's screen as a user would.</summary>
[Collection("app")]
public class BaselineViewTests(AppHost app)
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test writes into its own temp directory.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("baseline-view-").FullName;

    /// <summary>
    /// Runs one screen command inside app.Run and returns the text the screen gives back, which
    /// "show" uses for the assertions.
    /// </summary>
    string Do(string command) => app.Run(() => Screen.Execute(app.Host, command));

    /// <summary>
    /// Polls every 50 ms for up to 10 seconds, evaluating the condition on the calling thread. The
    /// final assert re-checks it, so a timeout fails the test instead of passing silently.
    /// </summary>
    static void WaitFor(Func<bool> condition)
    {
        for (var start = Environment.TickCount64; !condition() && Environment.TickCount64 - start < 10_000;)
            Thread.Sleep(50);
        Assert.True(condition());
    }

    [Fact]
    public void Page_from_its_route_opens_a_baseline_edits_a_host_and_refuses_an_empty_host_name()
    {
        var vm = app.Host.Services.GetRequiredService<BaselineEditorViewModel>();
        var doc = new BaselineDocument();
        doc.Hosts.Add(new BaselineHost { Name = "web01", Info = { Ip = "10.0.0.5", AssetType = "Computing", IaEnabled = "Yes", Nsa = "No", Virtual = "Yes" }, Stigs = { BaselineOperations.CreateAcasEntry() } });
        doc.PortsList.Add(new PortsListEntry { Application = "sshd", Protocol = "TCP", Service = "ssh", Ports = "22" });
        doc.Exceptions.Add(new ExceptionEntry { Id = "V-1", Type = ExceptionTypes.Documented });
        var path = Path.Combine(_dir, "site.tpln");
        // Serialized with BaselineJson.Options, so the editor reads the file in the same JSON
        // shape it writes.
        File.WriteAllText(path, JsonSerializer.Serialize(doc, BaselineJson.Options));

        // The current Detail is kept so the finally block can restore it.
        var root = (FlyoutPage)app.Host.Window.Page!;
        var shown = root.Detail;
        var page = app.Run(() => root.Detail =
            (Page)Routing.GetOrCreateContent(MauiAppBuilderExtensions.BaselineEditorRoute, app.Host.Services));
        try
        {
            // Any save still held by the view model is written out before Open replaces its
            // document.
            app.Run(() => vm.FlushPendingSaveAsync());
            // The Open command's file dialog takes this queued path instead of asking.
            app.Host.Answers.Enqueue(path);
            Do("tap Open");
            // Opening is asynchronous, so the test waits until the view model reports the new
            // path.
            WaitFor(() => vm.CurrentFilePath == path);

            Do("tap hostListTab");
            Assert.Contains("web01 | 1 | 10.0.0.5", Do("show"));
            Do("tap portsTab");
            Assert.Contains("sshd | TCP | ssh | 22", Do("show"));

            // A row click opens the host's drawer; an edit there is saved to the file.
            Do("tap hostListTab");
            Do("select hostListGrid 0");
            Assert.NotNull(vm.HostDrawer);
            Do("set drawerIp 10.0.0.9");
            // Edits are saved with a delay; flushing forces the write so the file can be read at
            // once.
            app.Run(() => vm.FlushPendingSaveAsync());
            Assert.Contains("10.0.0.9", File.ReadAllText(path));
            // Closing the drawer leaves the host's picked values as they were.
            Do("tap ✕");
            Assert.Null(vm.HostDrawer);
            var info = vm.Document!.Hosts[0].Info;
            // All four values must match those seeded in the document, so closing the drawer wrote
            // nothing back over them.
            Assert.Equal(("Computing", "Yes", "No", "Yes"), (info.AssetType, info.IaEnabled, info.Nsa, info.Virtual));

            // An exception's drawer offers the exception types; the one picked is saved.
            Do("tap exceptionsTab");
            Do("select exceptionsGrid 0");
            // The exception's type is changed from Documented to False Positive, which the saved
            // JSON holds as "falsepositive".
            Do("set Documented False Positive");
            app.Run(() => vm.FlushPendingSaveAsync());
            Assert.Contains("falsepositive", File.ReadAllText(path));

            // Add Host with no name is refused with an alert, and the popup stays open.
            Do("tap Add Host");
            // The alert shown for the missing name takes this "OK". The empty queue afterwards
            // proves an alert did appear.
            app.Host.Answers.Enqueue("OK");
            Do("tap addHostAdd");
            Assert.Empty(app.Host.Answers);
            Assert.NotNull(vm.AddHostPopup);
            Assert.Single(vm.Document!.Hosts);
        }
        finally
        {
            // Teardown runs on the app side and returns the page only because app.Run expects a
            // result. Clearing every element's BindingContext detaches the page's views from the
            // view model taken from the services.
            app.Run(() =>
            {
                vm.AddHostPopup?.CancelCommand.Execute(null);
                vm.HostDrawer = null;
                vm.CloseExceptionEditorCommand.Execute(null);
                vm.CloseCommand.Execute(null);
                root.Detail = shown;
                foreach (var e in Screen.Walk(page)) e.BindingContext = null;
                return page;
            });
        }
    }
}
