using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace VelriLio.Tours;

/// <summary>Drives a tour: which step is showing, whether it is auto-playing, and what a step asks the app to do. Portable and UI-agnostic; the host supplies <see cref="ITourHost"/>.</summary>
public sealed class TourRunner
{
    /// <summary>How long a step waits for its target to appear once its page has loaded.</summary>
    public const int TargetWaitMs = 6000;

    /// <summary>How long to wait for a named action to register before it is reported unknown.</summary>
    public const int ActionWaitMs = 8000;

    private readonly ITourHost _host;
    /// <summary>
    /// Holds at most one pending dwell timer. CancelDwell cancels it before another starts, so two
    /// timers never race to advance the same step.
    /// </summary>
    private CancellationTokenSource? _dwellCts;

    /// <summary>Bumped on every change of run, so a late awaiter from a superseded run can tell it no longer owns the tour and stand down.</summary>
    private int _generation;
    /// <summary>
    /// True from a successful BeginSessionAsync until a non-chaining end. Chaining leaves it set,
    /// so the next tour skips BeginSessionAsync and keeps the backdrop.
    /// </summary>
    private bool _sessionActive;
    private bool _launcherOpen;

    private readonly Dictionary<string, Func<string, Task>> _actions =
        new(StringComparer.OrdinalIgnoreCase);

    public TourRunner(ITourHost host, TourCatalog catalog)
    {
        _host = host;
        Catalog = catalog;
    }

    /// <summary>Fires whenever visible state changes. Always delivered on the UI thread.</summary>
    public event Action? Changed;

    public TourCatalog Catalog { get; private set; }
    public IReadOnlyList<TourDefinition> Tours => Catalog.Tours;

    /// <summary>A newer catalog has arrived from a pull. The running tour keeps the version it started with.</summary>
    public void UseCatalog(TourCatalog catalog)
    {
        Catalog = catalog;
        Notify();
    }

    public TourDefinition? Active { get; private set; }
    public int StepIndex { get; private set; }
    /// <summary>
    /// Null while no tour runs, or if StepIndex is past the end of the active tour's steps.
    /// </summary>
    public TourStep? Step => Active is { } t && StepIndex < t.Steps.Count ? t.Steps[StepIndex] : null;
    public bool IsLastStep => Active is { } t && StepIndex == t.Steps.Count - 1;
    public bool IsRunning => Active is not null;

    /// <summary>Whether this run advances on its own after each step.</summary>
    public bool AutoPlay { get; private set; }
    public bool Paused { get; private set; }
    public bool Busy { get; private set; }
    public bool Restoring { get; private set; }

    /// <summary>Whether the current step's target was found on its page. The caller uses this to decide whether to scroll it.</summary>
    public bool TargetFound { get; private set; }

    /// <summary>How long the current step is showing for. Longer copy stays longer.</summary>
    public int DwellMs { get; private set; }

    /// <summary>Bumps each time a new dwell period begins, so a caller can restart a timing indicator per step.</summary>
    public int DwellKey { get; private set; }

    public bool LauncherOpen
    {
        get => _launcherOpen;
        set
        {
            if (_launcherOpen == value)
            {
                return;
            }
            _launcherOpen = value;
            Notify();
        }
    }

    /// <summary>The tour that plays after this one finishes, if the active tour names one and it exists.</summary>
    public TourDefinition? NextTour => Catalog.Find(Active?.NextTourId);

    /// <summary>Lets the app supply handlers for named actions. Returns a handle whose dispose removes the registration.</summary>
    public IDisposable RegisterAction(string name, Func<string, Task> handler)
    {
        _actions[name] = handler;
        return new Registration(() =>
        {
            // Removes the entry only while it is still this handler. A newer registration under
            // the same name survives disposal of the older handle.
            if (_actions.TryGetValue(name, out var current) && current == handler)
            {
                _actions.Remove(name);
            }
        });
    }

    /// <summary>Begins a tour. When one is already running it is replaced rather than raising the backdrop twice.</summary>
    public async Task StartAsync(string tourId, bool autoPlay)
    {
        var tour = Catalog.Find(tourId);
        if (tour is null)
        {
            return;
        }

        CancelDwell();
        // The run captures the bumped value. Every check after an await compares against it, so a
        // later Start, Stop or chain makes this run quit.
        var gen = ++_generation;

        LauncherOpen = false;
        Active = tour;
        StepIndex = 0;
        AutoPlay = autoPlay;
        Paused = false;

        if (!_sessionActive)
        {
            // The backdrop is still tweening in over the page, and the sample has not loaded yet. Touching either now
            // can leave the tour stranded once the fade lands or the load reports back.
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
                // _sessionActive is still false here, so EndAsync only clears state and bumps the
                // generation. It does not call EndSessionAsync for a session that never began.
                await EndAsync(chaining: false);
                return;
            }
            if (gen != _generation)
            {
                // A stop during the begin found no session to end, so the session begun here is
                // ended now.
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
                // A sample that fails to load is logged, and the tour still continues to its first
                // step.
                await _host.UseSampleAsync(tour.Sample!);
            }
            catch (Exception ex)
            {
                _host.Log($"Tour {tour.Id} could not load its sample", ex);
            }
            if (gen != _generation)
            {
                return;
            }
        }

        await EnterStepAsync(0, gen);
    }

    /// <summary>Runs the current step's action and moves on, or finishes when this was the last step.</summary>
    public async Task NextAsync()
    {
        // Busy blocks a second advance while one is in flight, such as a dwell timer firing during
        // a click.
        if (Active is null || Busy)
        {
            return;
        }
        CancelDwell();
        // This reads the generation without bumping it. A Stop or Start during the action's await
        // supersedes this advance.
        var gen = _generation;

        var act = Step?.Action;
        if (act is not null)
        {
            Busy = true;
            Notify();
            await RunActionAsync(act, gen);
            if (gen != _generation)
            {
                return;
            }
            // Let whatever the action changed - a panel sliding open, a row animating in - settle before we look for it.
            await Task.Delay(500);
        }

        if (gen != _generation)
        {
            return;
        }
        // Checked after the action, so the last step's action still runs before the tour ends.
        if (IsLastStep)
        {
            await EndAsync(chaining: false);
        }
        else
        {
            await EnterStepAsync(StepIndex + 1, gen);
        }
    }

    /// <summary>Steps back. An action already carried out is not undone.</summary>
    public async Task BackAsync()
    {
        if (Active is null || Busy || StepIndex == 0)
        {
            return;
        }
        CancelDwell();
        await EnterStepAsync(StepIndex - 1, _generation);
    }

    /// <summary>Play or pause. Paused, the current step stays until acted on either way.</summary>
    public void TogglePause()
    {
        if (Active is null || !AutoPlay)
        {
            return;
        }
        Paused = !Paused;
        if (Paused)
        {
            CancelDwell();
        }
        else if (!Busy)
        {
            StartDwell(_generation);
        }
        Notify();
    }

    public Task StopAsync() => EndAsync(chaining: false);

    /// <summary>
    /// Leaves the current tour and begins the one that follows it, without returning the app underneath.
    /// No UI plays in between a slide's outro and the next tour's intro.
    ///
    /// With nothing to chain to this simply ends, which is how a last-step Next behaves too.
    /// </summary>
    public async Task StartNextTourAsync()
    {
        // Both values are read before EndAsync, which clears Active. NextTour would be null
        // afterwards. A paused auto-play run chains as a manual one.
        var auto = AutoPlay && !Paused;
        var next = NextTour;
        if (next is null)
        {
            await EndAsync(chaining: false);
            return;
        }

        // chaining: true keeps _sessionActive set, so StartAsync goes straight to the sample and
        // first step.
        await EndAsync(chaining: true);
        await StartAsync(next.Id, auto);
    }

    // ---- Internals ---------------------------------------------------------

    private async Task EndAsync(bool chaining)
    {
        CancelDwell();
        // Any awaiter still holding the old generation stands down after its current await.
        _generation++;

        Active = null;
        Busy = false;
        TargetFound = false;
        Notify();

        // A second stop, or a stop after a failed session start, finds _sessionActive false and
        // does not restore twice.
        if (chaining || !_sessionActive)
        {
            return;
        }

        // Chaining keeps the backdrop and the page as they are. Only a real end restores the app.
        _sessionActive = false;
        Restoring = true;
        Notify();
        try
        {
            await _host.EndSessionAsync();
        }
        catch (Exception ex)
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
        var tour = Active;
        if (tour is null || index < 0 || index >= tour.Steps.Count)
        {
            return;
        }

        StepIndex = index;
        TargetFound = false;
        Busy = true;
        Notify();

        var step = tour.Steps[index];
        try
        {
            if (!string.IsNullOrWhiteSpace(step.Page))
            {
                await _host.NavigateAsync(step.Page!);
            }
            if (gen != _generation)
            {
                return;
            }

            if (step.Setup is not null)
            {
                await RunActionAsync(step.Setup, gen);
            }
            if (gen != _generation)
            {
                return;
            }

            if (step.Targets.Count > 0)
            {
                TargetFound = await _host.WaitForTargetAsync(step.Targets, TargetWaitMs);
            }
        }
        catch (Exception ex)
        {
            // A failed step is still shown. Busy is cleared below and TargetFound stays false.
            _host.Log($"Tour {Active?.Id} step {index + 1} failed to enter", ex);
        }

        if (gen != _generation)
        {
            return;
        }
        Busy = false;
        Notify();

        if (AutoPlay && !Paused)
        {
            StartDwell(gen);
        }
    }

    private async Task RunActionAsync(TourAction action, int gen)
    {
        try
        {
            // Built-in names are matched in lower case and never reach the registry. A missing or
            // non-numeric tour.wait argument waits 1000 ms.
            switch (action.Name.ToLowerInvariant())
            {
                case "tour.sample":
                    await _host.UseSampleAsync(action.Arg);
                    return;
                case "tour.wait":
                    await Task.Delay(int.TryParse(action.Arg, out var ms) ? ms : 1000);
                    return;
            }

            // The app's actions are registered when it comes up, which is not necessarily before the tour's first step.
            var waited = 0;
            Func<string, Task>? handler;
            // Polls every 100 ms, so at most 80 polls for ActionWaitMs. It stops early once the
            // run is superseded.
            while (!_actions.TryGetValue(action.Name, out handler) && waited < ActionWaitMs && gen == _generation)
            {
                await Task.Delay(100);
                waited += 100;
            }

            if (handler is null || gen != _generation)
            {
                // An unknown action is skipped rather than failing the step: the tour still reads true either way.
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

    /// <summary>How long a step stays showing. Scaled by how much there is to read, and within sane bounds either way.</summary>
    public static int DwellFor(TourStep step)
    {
        // A null separator array splits on any whitespace.
        var words = (step.Title + " " + step.Text).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;
        // An explicit DwellMs bypasses the clamp. Otherwise 5 words give 3900, raised to 4500; 20
        // give 8100; 50 give 16500, cut to 15000.
        return step.DwellMs ?? Math.Clamp(2500 + words * 280, 4500, 15000);
    }

    private void StartDwell(int gen)
    {
        var step = Step;
        if (step is null)
        {
            return;
        }
        CancelDwell();

        // The last step gets no timer. Auto-play halts there until the user acts.
        if (IsLastStep)
        {
            // End a tour guide's run here rather than closing the overlay from inside the run that is finishing it.
            return;
        }

        DwellMs = DwellFor(step);
        DwellKey++;
        var cts = _dwellCts = new CancellationTokenSource();
        Notify();

        // The timer runs off the UI thread and comes back through DispatchAsync. The generation
        // and token are checked again inside because state can change while the callback is
        // queued.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(DwellMs, cts.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            if (gen != _generation || cts.IsCancellationRequested)
            {
                return;
            }
            await _host.DispatchAsync(async () =>
            {
                if (gen != _generation || cts.IsCancellationRequested)
                {
                    return;
                }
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

    private sealed class Registration : IDisposable
    {
        private Action? _dispose;
        public Registration(Action dispose) => _dispose = dispose;
        public void Dispose()
        {
            // Clearing the delegate makes a second Dispose do nothing.
            _dispose?.Invoke();
            _dispose = null;
        }
    }
}
