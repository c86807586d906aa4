using VelriLio.Tours;

namespace NorleRia.Tours;

/// <summary>
/// App-wide tour handle. Set once at startup; pages resolve the runner through this
/// instead of taking it via DI, because the runner lives above the page containers
/// that own DI subtrees.
/// </summary>
public static class TourServices
{
    /// <summary>
    /// Null until startup assigns it; the wrappers below then register nothing, so registration
    /// made before that point is silently dropped.
    /// </summary>
    public static TourRunner? Runner { get; internal set; }

    /// <summary>Raised just before the MAUI session is torn down, so a tour's main-thread
    /// resources (XamlRoot, native handlers, tooltips) are released while they are still safe
    /// to touch, rather than being found orphaned by WinRT's finalizer thread.</summary>
    public static event Action? SessionEnding;

    /// <summary>
    /// Handlers run synchronously on the caller's thread, so they should finish their main-thread
    /// cleanup before returning.
    /// </summary>
    internal static void RaiseSessionEnding() => SessionEnding?.Invoke();

    /// <summary>App-side convenience wrappers over the runner's RegisterAction.</summary>
    public static void RegisterAction(string name, Func<string, Task> handler) =>
        Runner?.RegisterAction(name, handler);

    /// <summary>
    /// Adapts a synchronous handler to the async signature; an exception it throws surfaces
    /// directly to the caller rather than as a faulted task.
    /// </summary>
    public static void RegisterAction(string name, Action<string> handler) =>
        Runner?.RegisterAction(name, _ => { handler(_); return Task.CompletedTask; });
}
