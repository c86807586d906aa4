using System;

namespace VelriLio.Maui.Baseline;

/// <summary>
/// Static holder for the baseline editor's <see cref="IServiceProvider"/>.
/// Set by <see cref="MauiAppBuilderExtensions.UseBaseline"/> via
/// <c>IMauiInitializeService</c> when the app boots.
/// </summary>
public static class BaselineServices
{
    /// <summary>
    /// Null until the MAUI initializer runs; callers before app init get null from GetService.
    /// </summary>
    public static IServiceProvider? Provider { get; internal set; }

    /// <summary>
    /// Returns null both when Provider is unset and when T is not registered.
    /// </summary>
    public static T? GetService<T>() where T : class =>
        Provider?.GetService(typeof(T)) as T;
}
