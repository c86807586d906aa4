using VelriLio.Tours;


namespace VelriLio.Tours;

/// <summary>
/// Drives tours: it walks a tour's steps, keeps the optional auto-play timer, and reports
/// changes. The host supplies navigation and waiting.
/// </summary>
public sealed class TourRunner
{
    /// <summary>How long a step waits for its highlighted target to appear before giving up.</summary>
    public const int TargetWaitMs = 6000;

    /// <summary>How long a step action may wait for its view to register before it is skipped.</summary>
    public const int ActionWaitMs = 8000;

    /// <summary>
    /// Supplies navigation, target waits, session save and restore, logging, and dispatch to the UI
    /// thread.
    /// </summary>
    private readonly ITourHost _host;
    private System.Threading.CancellationTokenSource? _dwellCts;
    /// <summary>
    /// Bumped on every start and end; each async path captures it and quits once it no longer
    /// matches, so a stopped or restarted tour's late work never touches the new state.
    /// </summary>
    private int _generation;
    /// <summary>
    /// Set once the host has saved the user's session; only one save is taken per session, however
    /// many tours are chained.
    /// </summary>
    private bool _sessionActive;
    private bool _launcherOpen;
    /// <summary>
    /// Keys match case-insensitively, so a step may spell an action name with any casing.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, Func<string, System.Threading.Tasks.Task>> _actions =
        new(StringComparer.OrdinalIgnoreCase);

    public event Action? Changed;

    public TourRunner(ITourHost host, TourCatalog catalog) { _host = host; Catalog = catalog; }

    /// <summary>
    /// The live tour catalog. Kept mutable so a swap keeps the runner's host, its registered
    /// step actions, and its observers attached.
    /// </summary>
    public TourCatalog Catalog { get; private set; }

    public IReadOnlyList<TourDefinition> Tours { get { return Catalog.Tours; } }

    /// <summary>Swaps in another catalog.</summary>
    public void UseCatalog(TourCatalog catalog)
    {
        Catalog = catalog;
        Notify();
    }

    public TourDefinition? Active { get; private set; }
    public int StepIndex { get; private set; }

    /// <summary>
    /// Null when no tour runs or the index has run past the end.
    /// </summary>
    public TourStep? Step => Active is not null && StepIndex < Active.Steps.Count
        ? Active.Steps[StepIndex]
        : null;

    /// <summary>
    /// Is false when no tour is running, including for a tour with no steps.
    /// </summary>
    public bool IsLastStep => Active is not null && StepIndex == Active.Steps.Count - 1;

    /// <summary>True while a tour is running.</summary>
    public bool IsRunning => Active is not null;

    /// <summary>True when the current tour advances on its own.</summary>
    public bool AutoPlay { get; private set; }

    public bool Paused { get; private set; }

    /// <summary>True while the current step is loading; the visitor must wait, and input is locked.</summary>
    public bool Busy { get; private set; }

    /// <summary>True while the original session is being put back after a tour ends.</summary>
    public bool Restoring { get; private set; }

    /// <summary>True once the current step's highlighted target is on screen.</summary>
    public bool TargetFound { get; private set; }

    /// <summary>Length, in ms, of the running auto-play timer.</summary>
    public int DwellMs { get; private set; }

    /// <summary>
    /// Advances whenever the auto-play timer is (re)started, so a page can restart its
    /// countdown animation in step with it.
    /// </summary>
    public int DwellKey { get; private set; }

    /// <summary>True while the tour launcher is showing.</summary>
    public bool LauncherOpen
    {
        get => _launcherOpen;
        set
        {
            if (_launcherOpen == value) return;
            _launcherOpen = value;
            Notify();
        }
    }

    /// <summary>The tour chained after the current one, if any.</summary>
    public TourDefinition? NextTour => Catalog.Find(Active?.NextTourId);

    /// <summary>
    /// Registers a handler for a step action key. Disposing the returned registration removes
    /// the handler, unless another handler has replaced it since.
    /// </summary>
    public IDisposable RegisterAction(string name, Func<string, Task> handler)
    {
        // A later registration under the same key replaces the earlier handler.
        _actions[name] = handler;
        return new Registration(() =>
        {
            // The reference check keeps a stale registration from removing a newer handler
            // registered under the same key.
            if (_actions.TryGetValue(name, out var current) && current == handler)
                _actions.Remove(name);
        });
    }

    /// <summary>
    /// Starts a tour from its first step. On the first start of a session the host saves the
    /// user's current session before the tour's sample is loaded; when the tour ends, or the
    /// visitor stops, the original session is put back.
    /// </summary>
    /// <param name="tourId">The tour to start.</param>
    /// <param name="autoPlay">True to advance on its own.</param>
    public async Task StartAsync(string tourId, bool autoPlay)
    {
        var tour = Catalog.Find(tourId);
        if (tour is null) return;

        // A dwell timer left over from an earlier tour would otherwise advance the new one.
        CancelDwell();
        // Captured after the increment, so anything still in flight from an earlier start fails
        // its generation check.
        int gen = ++_generation;
        LauncherOpen = false;
        Active = tour;
        StepIndex = 0;
        AutoPlay = autoPlay;
        Paused = false;

        if (!_sessionActive)
        {
            // Show the busy state before the session is saved, so there is immediate feedback.
            Busy = true;
            TargetFound = false;
            Notify();
            try
            {
                await _host.BeginSessionAsync();
                _sessionActive = true;
            }
            catch (Exception ex)
            {
                _host.Log("Tour session could not start", ex);
                // Not chaining, and the session flag is still false, so nothing is restored for a
                // save that never happened.
                await EndAsync(chaining: false);
                return;
            }
            // EndAsync bumps the generation. A stop during the save found no session to end, so
            // the session saved here is ended now.
            if (gen != _generation)
            {
                if (Active is null) await EndAsync(chaining: false);
                return;
            }
        }

        if (!string.IsNullOrWhiteSpace(tour.Sample))
        {
            Busy = true;
            Notify();
            try
            {
                // A failed sample load is logged and the tour carries on with whatever data is
                // loaded.
                await _host.UseSampleAsync(tour.Sample);
            }
            catch (Exception ex) // sample files can be missing on an unusual install
            {
                _host.Log($"Tour {tour.Id} could not load its sample", ex);
            }
            if (gen != _generation) return; // the visitor stopped while the sample was loading
        }

        await EnterStepAsync(0, gen);
    }

    /// <summary>Runs the current step's action, then moves on.</summary>
    public async Task NextAsync()
    {
        // A step that is still loading cannot be skipped; this also stops a dwell timer firing in
        // the middle of an action.
        if (Active is null || Busy) return;

        CancelDwell();
        int gen = _generation;

        var step = Step;
        if (step?.Action is not null)
        {
            Busy = true;
            Notify();
            await RunActionAsync(step.Action, gen);
            if (gen != _generation) return; // the tour was restarted while the action was running
            // The delay runs before the next generation check, so a stop during it is still
            // caught.
            await Task.Delay(500); // let the change settle before the next highlight
        }
        if (gen != _generation) return;

        if (IsLastStep) await EndAsync(chaining: false);
        else await EnterStepAsync(StepIndex + 1, gen);
    }

    /// <summary>Returns to the previous step, without re-running the current step's action.</summary>
    public async Task BackAsync()
    {
        // The first step has no previous step, so Back does nothing there.
        if (Active is null || Busy || StepIndex == 0) return;
        CancelDwell();
        await EnterStepAsync(StepIndex - 1, _generation);
    }

    public void TogglePause()
    {
        // Pausing only means something when the tour advances on its own.
        if (Active is null || !AutoPlay) return;
        Paused = !Paused;
        if (Paused) CancelDwell();
        else if (!Busy) StartDwell(_generation);
        Notify();
    }

    public Task StopAsync() => EndAsync(chaining: false);

    public async Task StartNextTourAsync()
    {
        // Chaining carries the visitor's pacing preference forward.
        bool auto = AutoPlay && !Paused;
        var next = NextTour;
        if (next is null) { await EndAsync(chaining: false); return; }

        // Switching tours inside a session keeps the saved originals, so the session is not
        // restored between chained tours.
        await EndAsync(chaining: true);
        await StartAsync(next.Id, auto);
    }

    private async Task EndAsync(bool chaining)
    {
        CancelDwell();
        _generation++;
        Active = null;
        Busy = false;
        TargetFound = false;
        Notify();

        // When chaining, or when no session was saved, there is nothing to restore.
        if (chaining || !_sessionActive) return;
        // Cleared before the await, so a new start during the restore saves a fresh session.
        _sessionActive = false;
        Restoring = true;
        Notify();
        try
        {
            await _host.EndSessionAsync();
        }
        catch (Exception ex) // best-effort restore; the user's app is still fully usable
        {
            _host.Log("Tour session did not end cleanly", ex);
        }
        finally
        {
            Restoring = false;
            Notify();
        }
    }

    private async Task EnterStepAsync(int index, int gen)
    {
        // Out-of-range indexes are ignored.
        if (Active is null || index < 0 || index >= Active.Steps.Count) return;

        StepIndex = index;
        TargetFound = false;
        Busy = true;
        Notify();

        var step = Active.Steps[index];
        try
        {
            // Navigation, setup and target wait failures are logged, and the step still shows.
            if (!string.IsNullOrWhiteSpace(step.Page)) await _host.NavigateAsync(step.Page!);
            if (gen != _generation) return;
            if (step.Setup is not null) await RunActionAsync(step.Setup, gen);
            if (gen != _generation) return;
            // Steps without targets leave TargetFound false.
            if (step.Targets.Count > 0)
                TargetFound = await _host.WaitForTargetAsync(step.Targets, TargetWaitMs);
        }
        catch (Exception ex)
        {
            _host.Log($"Tour {Active?.Id} step {index + 1} failed to enter", ex);
        }

        if (gen != _generation) return;
        Busy = false;
        Notify();

        // The timer starts only after the step has finished loading, so the countdown covers
        // visible content.
        if (AutoPlay && !Paused) StartDwell(gen);
    }

    private async Task RunActionAsync(TourAction action, int gen)
    {
        try
        {
            // The built-in "tour." names are checked first and never reach the registered
            // handlers.
            switch (action.Name.ToLowerInvariant())
            {
                case "tour.sample":
                    await _host.UseSampleAsync(action.Arg);
                    return;
                case "tour.wait":
                    // A missing or non-numeric Arg waits 1000 ms.
                    await Task.Delay(int.TryParse(action.Arg, out var ms) ? ms : 1000);
                    return;
            }

            // A registered handler may live on a page the step has not reached yet, so wait
            // briefly for it rather than silently skipping the action.
            int waited = 0;
            // Polls every 100 ms, for at most ActionWaitMs (80 polls), and gives up early when the
            // tour is stopped.
            while (!_actions.TryGetValue(action.Name, out _) && waited < ActionWaitMs && gen == _generation)
            {
                await Task.Delay(100);
                waited += 100;
            }
            if (!_actions.TryGetValue(action.Name, out var handler) || gen != _generation)
            {
                _host.Log($"Tour action {action.Name} is not available", null);
                return;
            }
            await handler(action.Arg);
        }
        catch (Exception ex)
        {
            _host.Log($"Tour action {action.Name} failed", ex);
        }
    }

    /// <summary>
    /// Auto-advance timer for a step: derived from its reading length so a longer explanation is
    /// not cut short, unless the step sets DwellMs.
    /// </summary>
    public static int DwellFor(TourStep step)
    {
        // A null separator array splits on any whitespace; empty entries are dropped, so runs of
        // spaces count once.
        int words = (step.Title + " " + step.Text).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
        // Example: 20 words gives 2500 + 5600 = 8100 ms; 5 words gives 3900, raised to 4500; 60
        // words is capped at 15000. An explicit DwellMs skips the clamp.
        return step.DwellMs ?? Math.Clamp(2500 + words * 280, 4500, 15000);
    }

    private void StartDwell(int gen)
    {
        var step = Step;
        if (step is null) return;

        CancelDwell();
        if (IsLastStep) return; // the last step waits for the visitor; it never ends the tour

        DwellMs = DwellFor(step);
        DwellKey++;
        var cts = new System.Threading.CancellationTokenSource();
        // Only the latest timer is kept, so CancelDwell reaches the one that is running.
        _dwellCts = cts;
        Notify();

        _ = Task.Run(async () =>
        {
            try
            {
                // Reads the property when the task starts; a later StartDwell cancels this timer
                // anyway.
                await Task.Delay(DwellMs, cts.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            // Checked again after the delay and once more on the UI thread, because a stop can
            // land between the two.
            if (gen != _generation || cts.IsCancellationRequested) return;
            await _host.DispatchAsync(async () =>
            {
                if (gen != _generation || cts.IsCancellationRequested) return;
                // NextAsync runs the step's action before moving, just like a manual Next.
                await NextAsync();
            });
        });
    }

    private void CancelDwell()
    {
        _dwellCts?.Cancel();
        _dwellCts = null;
    }

    private void Notify() => Changed?.Invoke();

    private sealed class Registration(Action dispose) : IDisposable
    {
        private Action? _dispose = dispose;
        /// <summary>
        /// Further calls after the first do nothing.
        /// </summary>
        public void Dispose() { _dispose?.Invoke(); _dispose = null; }
    }
}
