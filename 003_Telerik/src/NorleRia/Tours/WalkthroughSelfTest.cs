using System.Text;
using VelriLio.Tours;

namespace NorleRia.Tours;

/// <summary>
/// Runs walkthroughs on their own at startup, for checking a change to the tours without a person
/// clicking each one. It is off unless <see cref="Variable"/> names what to run, so a normal launch
/// never sees it.
///
/// Request one tour (<c>system-map</c>), several (<c>system-map, findings</c>), or all of them
/// (<c>all</c>). Use <c>chain:a,b,c</c> to start the first tour and follow each tour on to the next
/// one without stopping in between.
///
/// The app shuts down when the run is over; a log and a picture of every step are written to
/// <see cref="Folder"/>.
/// </summary>
public static class WalkthroughSelfTest
{
  public const string Variable = "NESSVIEWER_WALKTHROUGH_SELFTEST";

  public static string Folder => Path.Combine(Path.GetTempPath(), "nessviewer-walkthrough-selftest");

  /// <summary>
  /// What to run, as given by the environment variable; <c>null</c> when nothing was asked for.
  /// </summary>
  public static string? Request
  {
    get
    {
      // An empty variable counts as unset.
      return Environment.GetEnvironmentVariable(Variable) is { Length: > 0 } direct ? direct : null;
    }
  }

  public static async Task RunAsync(TourRunner runner, string request)
  {
    // What an earlier run left behind must not read as this one's result.
    Directory.CreateDirectory(Folder);
    foreach (var file in Directory.GetFiles(Folder)) File.Delete(file);

    // The whole log is rewritten after every line, so it is readable while the run goes on.
    var log = new StringBuilder();
    void Write() => File.WriteAllText(Path.Combine(Folder, "log.txt"), log.ToString());
    void Log(string line) { log.AppendLine($"{DateTime.Now:HH:mm:ss.fff} {line}"); Write(); }

    try
    {
      var chained = request.StartsWith("chain:", StringComparison.OrdinalIgnoreCase);
      // This strips the six characters of "chain:", so "chain:a,b" becomes "a,b".
      var asked = chained ? request[6..] : request;
      var ids = string.Equals(asked.Trim(), "all", StringComparison.OrdinalIgnoreCase)
        ? runner.Tours.Select(t => t.Id).ToList()
        : asked.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
      Log($"request '{request}' -> {string.Join(", ", ids)}{(chained ? " (chained)" : "")}");

      if (chained)
      {
        // Only the first id is started here; which tours follow comes from runner.NextTour. An
        // empty list throws, which the catch below logs.
        await runner.StartAsync(ids[0], autoPlay: false);
        while (runner.Active is not null)
        {
          await StepThroughAsync(runner, Log);
          if (runner.NextTour is null) break;
          Log($"-- Next walkthrough: {runner.NextTour.Id}");
          await runner.StartNextTourAsync();
        }
        await runner.StopAsync();
      }
      else foreach (var id in ids)
      {
        await runner.StartAsync(id, autoPlay: false);
        // A tour that fails to start is logged and skipped rather than ending the run.
        if (runner.Active is null) { Log($"!! {id} did not start"); continue; }
        await StepThroughAsync(runner, Log);
        await runner.StopAsync();
        // Let the stopped tour's teardown settle before the next tour starts.
        await WaitIdleAsync(runner);
      }
      Log($"done; page showing at the end: {Views.RootNavPage.ShownPageKey}");
    }
    catch (Exception e) { Log($"!! self-test failed: {e}"); }
    finally
    {
      // Give a pending UI update a moment to land before the app goes.
      await Task.Delay(500);
      // This sits in the finally, so a failed run still closes the app.
      Application.Current?.Quit();
    }
  }

  /// <summary>
  /// Walks the active tour to its end, logging where each step's target landed and capturing the
  /// window at every step. Stops at the last step or as soon as <see cref="TourRunner.Active"/> is no
  /// longer this tour.
  /// </summary>
  static async Task StepThroughAsync(TourRunner runner, Action<string> write)
  {
    var tour = runner.Active!;
    write($"== {tour.Id} ({tour.Steps.Count} steps)");
    // Comparing by reference ends the walk once the tour stops or another replaces it.
    while (ReferenceEquals(runner.Active, tour))
    {
      await WaitIdleAsync(runner);
      await Task.Delay(1500);
      var step = runner.Step!;
      // StepIndex is zero-based, so index 0 logs as "1/7".
      var n = runner.StepIndex + 1;
      var target = step.Targets.Count > 0 ? TourTarget.Find(step.Targets) : null;
      var where = target is null ? "-" : Describe(target);
      var targetName = target is null ? "-" : TourTarget.GetKey(target) ?? target.AutomationId ?? target.GetType().Name;
      write($"{tour.Id} {n}/{tour.Steps.Count} \"{step.Title}\" page={step.Page ?? "(same)"} showing={Views.RootNavPage.ShownPageKey} " +
            $"targetFound={runner.TargetFound} target={targetName} at {where}");
      // The two-digit padding keeps pictures sorted, for example findings-03.png before
      // findings-10.png.
      await CaptureAsync($"{tour.Id}-{n:00}.png", write);
      // The last step is left active for the caller's StopAsync or chain check.
      if (runner.IsLastStep) break;
      await runner.NextAsync();
    }
  }

  /// <summary>
  /// Waits while the runner is busy or restoring, so the next step does not read the page mid-change.
  /// Bounded, so work that never finishes cannot hang the run.
  /// </summary>
  static async Task WaitIdleAsync(TourRunner runner)
  {
    // About 300 checks of 100 ms each. The wait then returns silently, even if the runner is still
    // busy.
    for (var waited = 0; waited < 30000 && (runner.Busy || runner.Restoring); waited += 100)
      await Task.Delay(100);
  }

  /// <summary>
  /// This uses the same position sum as TourTarget.IsInWindow, so the OFF-SCREEN flag matches what
  /// Find judged.
  /// </summary>
  static string Describe(VisualElement element)
  {
    var x = 0d; var y = 0d;
    Element? e = element;
    while (e is VisualElement ve)
    {
      x += ve.X + ve.TranslationX;
      y += ve.Y + ve.TranslationY;
      if (ve.Parent is ScrollView sv) { x -= sv.ScrollX; y -= sv.ScrollY; }
      e = ve.Parent;
    }
    var window = element.Window;
    var inWindow = window is null || (x + element.Width > 0 && y + element.Height > 0 && x < window.Width && y < window.Height);
    return $"{x:0},{y:0} {element.Width:0}x{element.Height:0}{(inWindow ? "" : " OFF-SCREEN")}";
  }

  /// <summary>
  /// Writes a picture of the main window beside the log; a failure only adds a note to the log.
  /// </summary>
  static async Task CaptureAsync(string name, Action<string> write)
  {
    try
    {
      // Only the first window is captured. With no page, no picture is written and nothing is
      // logged.
      if (Application.Current?.Windows.FirstOrDefault()?.Page is not { } page) return;
      if (await page.CaptureAsync() is not { } image) return;

      Stream? source = null;
      try
      {
        source = await image.OpenReadAsync();
        await using var destination = File.Create(Path.Combine(Folder, name));
        // A failed copy is noted, and the partly written file is left in the folder.
        try { await source.CopyToAsync(destination); }
        catch (Exception e) { write($"   (no picture: {e.Message})"); return; }
      }
      finally { if (source is not null) await source.DisposeAsync(); }
    }
    catch (Exception e) { write($"   (no picture: {e.Message})"); }
  }
}
