/*
 * Drives the Files page of the running app through one shared host. Taps, selections and drops are
 * scripted as text commands, and file pickers and alerts are answered from a queue that the host
 * consumes in order. Results are read from the data store's files and findings tables on the UI
 * thread, keyed by each file's path. Each test writes its own temp scans from the shared sample
 * and polls while loading runs in the background. In finally it unloads them and puts back the
 * page it replaced, so later tests in the collection start from the same state.
 */
using System.Data;
using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.DataStores;
using NorleRia.Services;
using NorleRia.ViewModels;

namespace NorleRia.Tests;

/// <summary>The Files page: loading, unloading and dropping scans, the session restore and the FQDN rule.</summary>
[Collection("app")]
public class FilesPageTests(AppHost app)
{
    /// <summary>
    /// Resolved from the app's container on each access, so every test reads the one store the page
    /// fills.
    /// </summary>
    NessusDataStore Store => app.Host.Services.GetRequiredService<NessusDataStore>();
    ISettingsService Settings => app.Host.Services.GetRequiredService<ISettingsService>();

    /// <summary>
    /// Runs a text command against the live screen on the UI thread and returns its output; "show"
    /// returns the rendered text that the assertions search.
    /// </summary>
    string Screen(string command) => app.Run(() => MauiHost.Screen.Execute(app.Host, command));

    /// <summary>The loaded files' paths, read on the UI thread.</summary>
    string[] Loaded() => app.Run(() => Store._dtFilesNessus.AsEnumerable().Select(r => r.Field<string>("Filename/Path")!).ToArray());

    /// <summary>
    /// Counts finding rows tagged with the path. The sample scan yields 8, five on its first host
    /// and three on its second, and the count is 0 after unload.
    /// </summary>
    int Findings(string path) => app.Run(() => Store._dtVulns.AsEnumerable().Count(r => r.Field<string>("Filename/Path") == path));

    /// <summary>
    /// Loads and unloads finish in the background, so the tests poll instead of awaiting.
    /// </summary>
    static void WaitFor(Func<bool> condition)
    {
        var start = Environment.TickCount64;
        // Polls every 100 ms for up to 20 seconds. The condition is checked once more after the
        // loop, so a timeout fails the test instead of passing quietly.
        while (!condition() && Environment.TickCount64 - start < 20_000)
            Thread.Sleep(100);
        Assert.True(condition());
    }

    /// <summary>
    /// Makes each scan distinct by swapping the report name and the first host's hostname in the
    /// shared sample; the grid rows and the FQDN test read these back.
    /// </summary>
    static string Scan(string report, string hostname = "alpha") =>
        LoadingTests.Scan.Replace("Weekly", report).Replace(">alpha<", $">{hostname}<");

    /// <summary>
    /// Unloads through the same coordinator the page uses, awaited on the UI thread.
    /// </summary>
    void Unload(params string[] paths) =>
        LoadingTests.Ui(app, () => app.Host.Services.GetRequiredService<NorleRia.FileLoading.NessusLoaderCoordinator>().UnloadFilesAsync(paths));

    [Fact]
    public void Page_loads_unloads_and_takes_dropped_scans_and_refuses_other_files()
    {
        var first = LoadingTests.Write("first.nessus", Scan("First"));
        var second = LoadingTests.Write("second.nessus", Scan("Second"));
        var dropped = LoadingTests.Write("dropped.nessus", Scan("Dropped"));
        var notes = LoadingTests.Write("notes.txt", "not a scan");
        // Navigation replaces the detail page, so the current one is kept for finally to restore.
        var root = (FlyoutPage)app.Host.Window.Page!;
        var shown = root.Detail;
        try
        {
            Screen("go Files");
            // The file picker takes its answer from the queue as semicolon-separated paths, so one
            // tap loads both scans.
            app.Host.Answers.Enqueue(first + ";" + second);
            Screen("tap Load Files");
            WaitFor(() => Loaded().Contains(second));
            var screen = Screen("show");
            // Grid rows read as file name, then report name, which Scan set to First and Second.
            Assert.Contains("first.nessus | First", screen);
            Assert.Contains("second.nessus | Second", screen);
            Assert.Equal(8, Findings(first));
            Assert.Equal(8, Findings(second));

            // The grid row index follows the table's row order, so it is looked up rather than
            // assumed.
            var row = Array.IndexOf(Loaded(), second);
            Screen($"select filesGrid {row}");
            Screen("tap Unload Selected");
            WaitFor(() => !Loaded().Contains(second));
            Assert.Equal(0, Findings(second));
            Assert.Contains(first, Loaded());

            // A dropped scan goes through the same load as one picked with Load Files.
            Screen($"drop FileDropOverlay {dropped}");
            WaitFor(() => Loaded().Contains(dropped));
            Assert.Equal(8, Findings(dropped));

            // The refusal is an alert; the queued answer is what it takes.
            app.Host.Answers.Enqueue("OK");
            Screen($"drop FileDropOverlay {notes}");
            // The queue empties only once the alert has taken its "OK". That shows the .txt was
            // refused with an alert before the check that it was not loaded.
            WaitFor(() => app.Host.Answers.Count == 0);
            Assert.DoesNotContain(notes, Loaded());
        }
        finally
        {
            // second is already unloaded by this point; listing it still covers a run that failed
            // before the unload step.
            Unload(first, second, dropped);
            app.Run(() => root.Detail = shown);
        }
    }

    [Fact]
    public void Load_Files_loads_the_scans_in_a_zip_and_a_file_that_failed_stays_off_the_recent_list()
    {
        // The zip holds one scan. The loader extracts it to a path of its own, so Zipped finds it
        // by file name, not by the zip's path.
        var zip = Path.Combine(Directory.CreateTempSubdirectory("files-zip-").FullName, "scans.zip");
        using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create))
        using (var writer = new StreamWriter(archive.CreateEntry("zipped.nessus").Open()))
            writer.Write(Scan("Zipped"));
        var broken = LoadingTests.Write("broken.nessus", "not a scan");
        var notes = LoadingTests.Write("notes.txt", "not a scan");
        var recent = SessionRestoreService.SessionKey;
        var root = (FlyoutPage)app.Host.Window.Page!;
        var shown = root.Detail;
        string[] Zipped() => Loaded().Where(p => Path.GetFileName(p) == "zipped.nessus").ToArray();
        try
        {
            Screen("go Files");
            // Three paths in one pick: a zip, a file with the scan extension but no scan inside,
            // and a .txt. Each OK queued below answers one of the two alerts.
            app.Host.Answers.Enqueue(zip + ";" + broken + ";" + notes);
            // The broken scan is named in an alert, and the .txt in another.
            app.Host.Answers.Enqueue("OK");
            app.Host.Answers.Enqueue("OK");
            Screen("tap Load Files");
            // Waits until the zip, not its extracted file, is on the recent list and both alerts
            // have been answered.
            WaitFor(() => Settings.GetRecentFiles(recent).Contains(zip) && app.Host.Answers.Count == 0);
            Assert.Equal(8, Findings(Assert.Single(Zipped())));
            // A file that failed to load stays off the recent list, while the zip that carried a
            // good scan is on it.
            Assert.DoesNotContain(broken, Settings.GetRecentFiles(recent));
        }
        finally
        {
            Unload(Zipped());
            // The recent list lives in settings that outlast the test, so the zip entry is removed
            // explicitly.
            Settings.RemoveRecentFile(recent, zip);
            app.Run(() => root.Detail = shown);
        }
    }

    [Fact]
    public void Session_restore_reloads_the_saved_scans_and_names_those_it_could_not()
    {
        var session = app.Host.Services.GetRequiredService<SessionRestoreService>();
        var kept = LoadingTests.Write("kept.nessus", Scan("Kept"));
        var gone = Path.Combine(Path.GetDirectoryName(kept)!, "gone.nessus");
        try
        {
            // The saved session names one file on disk and one path that was never written.
            Settings.SetSessionFiles(SessionRestoreService.SessionKey, [kept, gone]);
            // Off, nothing is restored.
            Assert.Empty(app.Run(session.RestoreAsync).GetAwaiter().GetResult().Restored);
            Settings.RestoreSessionOnStartup = true;

            // A walkthrough suspends it: nothing loads and the saved list stays.
            session.Suspended = true;
            Assert.Empty(app.Run(session.RestoreAsync).GetAwaiter().GetResult().Restored);
            session.Suspended = false;

            // With the setting on and not suspended, each saved path is tried. Existing ones load,
            // missing ones are reported with a reason, and the summary counts restored against
            // saved.
            var result = app.Run(session.RestoreAsync).GetAwaiter().GetResult();
            Assert.Equal([kept], result.Restored);
            Assert.Equal([gone + ": no longer on disk"], result.Failed);
            Assert.Equal("Restored 1 of 2 scan(s) from the last session.", result.Summary);
            Assert.Equal(8, Findings(kept));
            // The session now holds what is loaded.
            Assert.DoesNotContain(gone, Settings.GetSessionFiles(SessionRestoreService.SessionKey));
        }
        finally
        {
            Settings.RestoreSessionOnStartup = false;
            Unload(kept);
            // Settings persist across tests, so the flag and the session list are cleared.
            Settings.SetSessionFiles(SessionRestoreService.SessionKey, []);
        }
    }

    /// <summary>
    /// Only dotted names that are not addresses lose their domain. IPv4 and IPv6 literals stay
    /// whole, a trailing dot is ignored, a name that starts with a dot is kept as is, and null
    /// becomes "". For example, "WEB01.corp" gives "WEB01" with its case kept.
    /// </summary>
    [Theory]
    [InlineData("web01.corp.example.com", "web01")]
    [InlineData("WEB01.corp", "WEB01")]
    [InlineData("host.example.com.", "host")]
    [InlineData("10.0.0.1", "10.0.0.1")]
    [InlineData("fe80::1", "fe80::1")]
    [InlineData("alpha", "alpha")]
    [InlineData(".example.com", ".example.com")]
    [InlineData(null, "")]
    public void Fqdn_shortener_keeps_the_host_part_of_dotted_names_only(string? hostname, string expected) =>
        Assert.Equal(expected, HostnameFqdnShortener.Shorten(hostname));

    [Fact]
    public void Fqdn_notice_shortens_the_loaded_host_names_and_then_hides()
    {
        var vm = app.Host.Services.GetRequiredService<FilesViewModel>();
        // The scan's first host gets a fully qualified hostname, which should raise the notice
        // once loaded.
        var path = LoadingTests.Write("fqdn.nessus", Scan("Fqdn", "beta.corp.example.com"));
        var root = (FlyoutPage)app.Host.Window.Page!;
        var shown = root.Detail;
        try
        {
            Screen("go Files");
            app.Host.Answers.Enqueue(path);
            Screen("tap Load Files");
            WaitFor(() => Loaded().Contains(path));
            // The notice is raised after the load completes, so it is awaited on its own; its text
            // quotes an example name.
            WaitFor(() => vm.ShowFqdnHostnameWarning);
            Assert.Contains("e.g. beta.corp.example.com", vm.FqdnHostnameWarningText);

            // Shorten rewrites the hostnames already in the findings table and hides the notice.
            Screen("tap Shorten");
            WaitFor(() => !vm.ShowFqdnHostnameWarning);
            Assert.Contains("beta", app.Run(() => Store._dtVulns.AsEnumerable()
                .Where(r => r.Field<string>("Filename/Path") == path).Select(r => r.Field<string>("Hostname")).ToList()));
            // Checking the whole table, not just this file, shows that no row kept the full name.
            Assert.DoesNotContain("beta.corp.example.com", app.Run(() => Store._dtVulns.AsEnumerable()
                .Select(r => r.Field<string>("Hostname")).ToList()));
        }
        finally
        {
            // The shortening setting persists, so it is switched off here and later loads keep
            // full hostnames.
            Settings.ShortenFqdnHostnames = false;
            Unload(path);
            app.Run(() => root.Detail = shown);
        }
    }

    [Fact]
    public void Poam_tab_opens_an_export_into_the_workspace_filters_by_card_and_shows_an_item()
    {
        var export = EmassKitTests.WritePoamExport(Directory.CreateTempSubdirectory("files-poam-").FullName);
        var tours = app.Host.Services.GetRequiredService<NorleRia.Tours.NessviewerTourHost>();
        var root = (FlyoutPage)app.Host.Window.Page!;
        var shown = root.Detail;
        try
        {
            Screen("go Files");
            Screen("tap POA&M");
            app.Host.Answers.Enqueue(export);
            Screen("tap Browse");
            // Browse takes the export path from the queue; the grid lists the row index in
            // brackets, then the item number, so "[2] 1003" means the third row is in.
            WaitFor(() => Screen("show").Contains("[2] 1003"));

            // The card's label carries its count. Tapping it filters the grid to that card's
            // items: 1001 remains and completed 1003 goes.
            Screen("tap Milestone Expired: 1");
            var screen = Screen("show");
            Assert.Contains("[0] 1001 | Ongoing | V-1001", screen);
            Assert.DoesNotContain("1003 | Completed", screen);
            Screen("tap Clear card filter");

            // The tour host opens an item's drawer on a named tab, and closes it.
            app.Run(() => { tours.ShowPoamItem("1002 | Milestones"); return 0; });
            var tabs = (Telerik.Maui.Controls.RadTabView)app.Run(() => MauiHost.Screen.Find(app.Host, "drawerTabs"));
            Assert.Equal("Milestones", tabs.SelectedItem?.HeaderText);
            Assert.Contains("1002  (Ongoing)", Screen("show"));
            app.Run(() => { tours.ClosePoamItem(); return 0; });
            Assert.DoesNotContain("1002  (Ongoing)", Screen("show"));
        }
        finally
        {
            // The view model's unload command clears the POA&M workspace for later tests.
            app.Run(() => { app.Host.Services.GetRequiredService<VelriLio.Maui.EmassKit.ViewModels.EmassPoamViewModel>().UnloadCommand.Execute(null); return 0; });
            app.Run(() => root.Detail = shown);
        }
    }
}
