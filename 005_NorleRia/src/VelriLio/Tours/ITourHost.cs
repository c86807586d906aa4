namespace VelriLio.Tours;

/// <summary>
/// What a tour needs from the app — the navigation and UI-thread marshalling
/// (ARCHITECTURE.md §J.4). Lets the runner be exercised with a recording fake
/// instead of a live MAUI window.
/// </summary>
public interface ITourHost
{
    /// <summary>Runs <paramref name="work"/> on the app's UI thread and awaits it.
    /// Element text/rect reads come from the platform view tree, so they must happen
    /// on the thread that owns it.</summary>
    Task DispatchAsync(Func<Task> work);

    /// <summary>Switches to a section page ("ScanFiles", "Config", ...).</summary>
    Task NavigateAsync(string page);

    /// <summary>
    /// Waits until the first of <paramref name="targets"/> that <b>is displayed</b>
    /// resolves, or <paramref name="timeoutMs"/> passes.
    /// Requiring the match to be displayed matters: a section's root stays in the
    /// visual tree while that section sits layout-collapsed behind another tab, and a
    /// "present but hidden" anchor would draw its callout into empty space.
    /// </summary>
    Task<bool> WaitForTargetAsync(IReadOnlyList<string> targets, int timeoutMs);

    /// <summary>Called once before a run. A host with per-tour state should capture a
    /// snapshot here.</summary>
    Task BeginSessionAsync();

    /// <summary>Invoked when a mid-tour step's target never appeared — lets the host
    /// point the demo at the bundled sample instead of failing (J.7 #8). Declines
    /// (returns without doing anything) when there's no sample at all.</summary>
    Task UseSampleAsync(string hint);

    /// <summary>Called once after a run — cancelled, failed, or finished — so the host
    /// can restore whatever <see cref="BeginSessionAsync"/> snapshotted.</summary>
    Task EndSessionAsync();

    /// <summary>Diagnostics — the guided-tour panel's status log (J.7 #3).</summary>
    void Log(string message, Exception? error = null);
}
