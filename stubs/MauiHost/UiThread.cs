// Stand-in for the MAUI platform's UI thread: one thread that runs posted work in order.
using System.Collections.Concurrent;

namespace MauiHost;

public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> _queue = new();
    readonly Thread _thread;
    long _lastWork = Environment.TickCount64;
    int _running;
    // Async work started here (async void handlers, the MVVM Toolkit's async commands) that has not ended yet.
    int _operations;
    // Set by a repeating timer's tick: a tick that keeps a view up to date is not work anyone waits for.
    bool _tick;

    public UiThread()
    {
        _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var work in _queue.GetConsumingEnumerable())
        {
            Interlocked.Exchange(ref _running, 1);
            var before = Interlocked.Read(ref _lastWork);
            _tick = false;
            try { work(); }
            catch (Exception ex) { Console.Error.WriteLine($"[error] {ex}"); }
            Interlocked.Exchange(ref _lastWork, _tick ? before : Environment.TickCount64);
            Interlocked.Exchange(ref _running, 0);
        }
    }

    /// <summary>The async work started here that has not ended yet.</summary>
    public int Operations => Volatile.Read(ref _operations);

    /// <summary>True once nothing has been queued or run for <paramref name="quietMs"/>.</summary>
    public bool IsIdle(int quietMs) =>
        _queue.Count == 0 && Volatile.Read(ref _running) == 0 && Environment.TickCount64 - Interlocked.Read(ref _lastWork) >= quietMs;

    public override void OperationStarted() => Interlocked.Increment(ref _operations);

    public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

    public override void Post(SendOrPostCallback d, object? state) => _queue.Add(() => d(state));

    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => d(state)).GetAwaiter().GetResult();

    /// <summary>Runs <paramref name="work"/> on this thread and waits for the task it returns.</summary>
    public Task Invoke(Func<Task> work)
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _queue.Add(async () =>
        {
            try { await work(); done.SetResult(); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task;
    }

    public Task Invoke(Action work) => Invoke(() => { work(); return Task.CompletedTask; });

    public Task<T> Invoke<T>(Func<T> work)
    {
        T result = default!;
        return Invoke(() => { result = work(); }).ContinueWith(t => { t.GetAwaiter().GetResult(); return result; });
    }

    // IDispatcher and IDispatcherProvider: every thread dispatches to this one.
    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public bool Dispatch(Action action) { _queue.Add(action); return true; }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    public IDispatcher? GetForCurrentThread() => this;

    sealed class Timer(UiThread ui) : IDispatcherTimer
    {
        System.Threading.Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new System.Threading.Timer(_ => ui.Dispatch(() =>
            {
                ui._tick = IsRepeating;
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
