namespace NorleRia.Services;

/// <summary>
/// Collects callbacks that must publish crash-recovery state before the app is terminated,
/// and runs them all when termination is imminent. Handlers should stay short, since the
/// operating system may end the process soon after signalling it.
/// </summary>
public static class ExitFlush
{
    private static readonly List<Func<Task>> Handlers = new();
    private static readonly object Gate = new();

    public static void Register(Func<Task> flush)
    {
        ArgumentNullException.ThrowIfNull(flush);
        lock (Gate) Handlers.Add(flush);
    }

    public static async Task RunAsync()
    {
        Func<Task>[] snapshot;
        // Handlers run from a copy, so a registration made while they run cannot break the
        // enumeration.
        lock (Gate) snapshot = Handlers.ToArray();

        foreach (var flush in snapshot)
        {
            // Handlers run one after another, so a slow one delays all those registered after it.
            try { await flush().ConfigureAwait(false); }
            catch (Exception)
            {
                // A failing handler must not keep the others from running.
            }
        }
    }
}
