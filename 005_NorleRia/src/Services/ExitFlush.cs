namespace NorleRia.Services;

/// <summary>Lets classes that hold writes back finish them before the app process goes away.</summary>
public static class ExitFlush
{
    private static readonly List<Func<Task>> Handlers = new();
    private static readonly object Gate = new();

    /// <summary>Add a flush to run on exit.</summary>
    public static void Register(Func<Task> flush)
    {
        ArgumentNullException.ThrowIfNull(flush);
        lock (Gate)
        {
            Handlers.Add(flush);
        }
    }

    /// <summary>Run every flush in turn; one that fails does not stop the rest.</summary>
    public static async Task RunAsync()
    {
        Func<Task>[] snapshot;
        lock (Gate)
        {
            // The loop runs over a copy. A flush registered during the run does not disturb it and
            // runs only on a later call.
            snapshot = Handlers.ToArray();
        }

        foreach (var flush in snapshot)
        {
            try
            {
                // Flushes run one after another, in registration order.
                await flush().ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Exiting must not fail because one store is missing or locked.
            }
        }
    }
}
