/*
 * Runs the guided tours end to end in the shared app. It starts, steps and stops tours through the
 * TourRunner, taps named elements through Screen, and reads which scan files the loader
 * coordinator holds. A tour sets the user's loaded scans aside for a sandbox sample and gives them
 * back when it ends. Each test restores the runner, catalog, loaded files and shown page in
 * finally, because later tests in the collection use the same app.
 */
using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.FileLoading;
using NorleRia.Services;
using NorleRia.Tours;
using NorleRia.Views;
using VelriLio.Tours;

namespace NorleRia.Tests;

[Collection("app")]
public class WalkthroughTests(AppHost app)
{
    /// <summary>
    /// Null when no host is set up; otherwise the runner held by TourServices.
    /// </summary>
    TourRunner Runner => app.Host is not null ? TourServices.Runner! : null!;

    /// <summary>
    /// Copies the coordinator's loaded paths into a list inside app.Run.
    /// </summary>
    List<string> Loaded() => app.Run(() => app.Host.Services.GetRequiredService<NessusLoaderCoordinator>().LoadedPaths().ToList());

    string Tap(string name) => app.Run(() => Screen.Execute(app.Host, "tap " + name));

    /// <summary>Waits until the runner has finished entering a step or ending the tour.</summary>
    void Settle()
    {
        // Waits until the runner is neither busy nor restoring. After 30 seconds it gives up
        // without failing, then waits 50 ms for the UI to go idle.
        SpinWait.SpinUntil(() => !Runner.Busy && !Runner.Restoring, 30_000);
        app.Host.WaitIdle(50);
    }

    [Fact]
    public void Launcher_lists_the_tours_and_a_tour_runs_on_its_sample_across_pages_and_gives_back_the_users_scan()
    {
        // Kept so finally can show the same page again.
        var shown = app.Run(() => RootNavPage.ShownPageKey!);
        var coordinator = app.Host.Services.GetRequiredService<NessusLoaderCoordinator>();
        var mine = LoadingTests.Write("mine.nessus", LoadingTests.Scan);
        LoadingTests.Ui(app, () => coordinator.LoadFilesAsync([mine]));
        try
        {
            // A tour stopped while its session is still being begun gives the user's scan back.
            LoadingTests.Ui(app, () => { _ = Runner.StartAsync("files", autoPlay: false); return Runner.StopAsync(); });
            Settle();
            Assert.Equal([mine], Loaded());

            // The launcher's entry follows the guided tours setting.
            var settings = app.Host.Services.GetRequiredService<ISettingsService>();
            app.Run(() => settings.ShowGuidedTours = false);
            // The text from Screen.Show is searched for the launcher entry's name and label.
            // Turning the setting off removes the entry.
            Assert.DoesNotContain("@NavTours", app.Run(() => Screen.Show(app.Host)));
            app.Run(() => settings.ShowGuidedTours = true);
            Assert.Contains("@NavTours \"Walkthroughs\"", app.Run(() => Screen.Show(app.Host)));

            Tap("NavTours");
            var screen = app.Run(() => Screen.Show(app.Host));
            Assert.Contains("\"Loading scans\"", screen);
            Assert.Contains("\"Options\"", screen);
            // The launcher states how many loaded scans a tour sets aside: here the one file
            // written above.
            Assert.Contains("Your 1 loaded scan is set aside", screen);

            Tap("Step through");
            Settle();
            Assert.Equal(("files", 0), (Runner.Active?.Id, Runner.StepIndex));
            Assert.False(Runner.LauncherOpen);
            // The user's scan is set aside and the sample's sandbox copy is loaded.
            Assert.True(Loaded() is [var sample] && NessviewerTourHost.IsSandboxPath(sample) && sample.EndsWith("Kestrel_Sample_Scan.nessus"));

            Tap("Next");
            Settle();
            Tap("Next");
            Settle();
            // Two Nexts move from step 0 to step 2, which shows Dashboard. The header counts from
            // one, so step index 2 reads 3 of 4.
            Assert.Equal((2, "Dashboard"), (Runner.StepIndex, RootNavPage.ShownPageKey));
            Assert.Contains("Loading scans · 3 of 4", app.Run(() => Screen.Show(app.Host)));
            Tap("Back");
            Settle();
            // Back returns to step 1 and shows its Files page again.
            Assert.Equal((1, "Files"), (Runner.StepIndex, RootNavPage.ShownPageKey));
            Tap("Next");
            Settle();
            Tap("Next");
            Settle();
            Assert.Equal((3, "Analyze"), (Runner.StepIndex, RootNavPage.ShownPageKey));

            Tap("Finish");
            Settle();
            // Finish ends the tour, reloads the user's scan and deletes the sandbox folder.
            Assert.Null(Runner.Active);
            Assert.Equal([mine], Loaded());
            Assert.False(Directory.Exists(NessviewerTourHost.SandboxFolder));
        }
        finally
        {
            LoadingTests.Ui(app, () => Runner.StopAsync());
            Settle();
            LoadingTests.Ui(app, () => coordinator.UnloadFilesAsync([mine]));
            // The tour's tab change is not undone when it ends; the Files page's first tab comes back.
            app.Run(() => Screen.Execute(app.Host, "go Files"));
            Tap("Nessus");
            app.Run(() => { ((RootNavPage)app.Host.Window.Page!).Show(shown); return 0; });
        }
    }

    [Fact]
    public void A_step_naming_an_unknown_action_is_reported_in_the_tours_log_and_the_tour_goes_on()
    {
        var errors = new List<string>();
        // Parse reports problems through the callback. A step with an unknown setup action still
        // parses, while a tour with no steps returns null and logs one message.
        var tour = TourCatalog.Parse("""
            { "id": "broken", "steps": [
              { "title": "One", "setup": { "name": "nosuch.action" } },
              { "title": "Two" } ] }
            """, "broken.json", errors.Add)!;
        Assert.Null(TourCatalog.Parse("""{ "id": "empty", "steps": [] }""", "empty.json", errors.Add));
        Assert.Equal(["Tour empty.json has no id or no steps"], errors);

        var catalog = Runner.Catalog;
        var before = File.Exists(NessviewerTourHost.LogPath) ? File.ReadAllText(NessviewerTourHost.LogPath) : "";
        // The runner uses a catalog holding only the broken tour; finally puts the original
        // catalog back.
        app.Run(() => { Runner.UseCatalog(new TourCatalog([tour])); return 0; });
        try
        {
            app.Run(() => Runner.StartAsync("broken", autoPlay: false));
            Settle();
            // Slicing off the earlier length checks only what this run appended to the log.
            var log = File.ReadAllText(NessviewerTourHost.LogPath)[before.Length..];
            Assert.Contains("[Tours] Tour action nosuch.action is not available", log);
            Tap("Next");
            Settle();
            // The unknown action is only logged; Next still moves to the second step.
            Assert.Equal(1, Runner.StepIndex);
        }
        finally
        {
            LoadingTests.Ui(app, () => Runner.StopAsync());
            Settle();
            app.Run(() => { Runner.UseCatalog(catalog); return 0; });
        }
    }

    [Fact]
    public void The_sample_POAM_loads_into_the_kit_and_the_session_end_takes_it_out_again()
    {
        var host = app.Host.Services.GetRequiredService<NessviewerTourHost>();
        var poam = VelriLio.Maui.EmassKit.EmassKitServices.GetService<VelriLio.Maui.EmassKit.Services.PoamDataService>()!;
        // The sample fills the kit's data service with four items and a system name, and ending
        // the session empties it again.
        LoadingTests.Ui(app, () => host.UseSamplePoamAsync(null));
        Assert.Equal(["2001", "2002", "2003", "2004"], poam.Items.Select(i => i.PoamItemId));
        Assert.Equal("Kestrel", poam.SystemName);
        LoadingTests.Ui(app, host.EndSessionAsync);
        Assert.Empty(poam.Items);
    }

    [Fact]
    public void Self_test_steps_through_the_tours_asked_for_and_writes_its_log()
    {
        var shown = app.Run(() => RootNavPage.ShownPageKey!);
        try
        {
            // The self test runs only the options tour and writes a log of each step's title, page
            // and shown page under its folder.
            LoadingTests.Ui(app, () => WalkthroughSelfTest.RunAsync(Runner, "options"));
            var log = File.ReadAllText(Path.Combine(WalkthroughSelfTest.Folder, "log.txt"));
            Assert.Contains("== options (3 steps)", log);
            Assert.Contains("options 3/3 \"AI\" page=Options showing=Options", log);
            Assert.Contains("done; page showing at the end: Options", log);
            Assert.Null(Runner.Active);
        }
        finally
        {
            // Tapping General resets the tab on the Options page; then the page that was open
            // before the test is shown.
            Tap("General");
            app.Run(() => { ((RootNavPage)app.Host.Window.Page!).Show(shown); return 0; });
        }
    }
}
