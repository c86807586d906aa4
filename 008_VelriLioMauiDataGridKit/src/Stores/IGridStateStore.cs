using VelriLio.Maui.DataGridKit.Models;

namespace VelriLio.Maui.DataGridKit.Stores;

/// <summary>
/// Where grid layouts are kept: one <see cref="GridState"/> per grid key and profile name
/// ("__auto__" is a grid's working layout; other names are layouts the user saved).
/// </summary>
public interface IGridStateStore
{
    Task SaveAsync(string key, string profile, GridState state, CancellationToken ct = default);

    /// <summary>The saved layout, or null when none is saved under that key and profile.</summary>
    Task<GridState?> LoadAsync(string key, string profile, CancellationToken ct = default);

    Task DeleteAsync(string key, string profile, CancellationToken ct = default);

    /// <summary>The profile names saved under <paramref name="key"/>, "__auto__" left out.</summary>
    Task<IReadOnlyList<string>> ListProfilesAsync(string key, CancellationToken ct = default);
}
