namespace VelriLio.Maui.EmassKit;

/// <summary>
/// Shared service-provider reference for EmassKit.
/// </summary>
public static class EmassKitServices
{
    public static IServiceProvider? Provider { get; internal set; }

    /// <summary>
    /// Returns null when Provider is unset or the service is unregistered.
    /// </summary>
    public static T? GetService<T>() where T : class
        => Provider?.GetService(typeof(T)) as T;
}
