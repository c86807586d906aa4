using System.Runtime.CompilerServices;
using Telerik.Maui.Controls;
using VelriLio.Maui.DataGridKit.Stores;

namespace VelriLio.Maui.DataGridKit;

/// <summary>
/// Saved grid layouts. Setting the attached <c>Key</c> on a <see cref="RadDataGrid"/> ties it to a
/// <see cref="GridStateTracker"/>: the layout saved under that key comes back when the grid
/// appears, and the user's changes are saved as they are made.
/// </summary>
public static class GridPersistence
{
    public static readonly BindableProperty KeyProperty = BindableProperty.CreateAttached(
        "Key", typeof(string), typeof(GridPersistence), null, propertyChanged: OnKeyChanged);

    private static readonly ConditionalWeakTable<RadDataGrid, GridStateTracker> Trackers = new();

    /// <summary>The store every tracker saves to; <see cref="UseStore"/> replaces it.</summary>
    public static IGridStateStore Store { get; private set; } = new JsonFileGridStateStore(null);

    /// <summary>While true, no grid saves its working layout.</summary>
    public static bool SuspendAutoSave { get; set; }

    /// <summary>While true, grids keep the layout they are built with instead of the saved one.</summary>
    public static bool SuspendRestore { get; set; }

    public static void UseStore(IGridStateStore store) => Store = store ?? throw new ArgumentNullException(nameof(store));

    public static string? GetKey(BindableObject view) => (string?)view.GetValue(KeyProperty);
    public static void SetKey(BindableObject view, string? value) => view.SetValue(KeyProperty, value);

    internal static GridStateTracker? GetTracker(RadDataGrid grid) => Trackers.TryGetValue(grid, out var tracker) ? tracker : null;

    private static void OnKeyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not RadDataGrid grid)
            return;
        if (Trackers.TryGetValue(grid, out var old))
        {
            old.Dispose();
            Trackers.Remove(grid);
        }
        if (newValue is string { Length: > 0 } key)
            Trackers.Add(grid, new GridStateTracker(grid, key, Store));
    }
}

/// <summary>Layout actions on a grid that has a <see cref="GridPersistence"/> key.</summary>
public static class GridPersistenceManager
{
    /// <summary>
    /// Puts the grid back to the layout it was built with and forgets its saved working layout.
    /// A grid with no key has nothing saved, so only its filters, sorts and groups are cleared.
    /// </summary>
    public static Task ResetToDefaultsAsync(RadDataGrid grid, CancellationToken ct = default)
    {
        if (GridPersistence.GetTracker(grid) is { } tracker)
            return tracker.ResetToFactoryDefaultAsync(ct);
        grid.FilterDescriptors.Clear();
        grid.SortDescriptors.Clear();
        grid.GroupDescriptors.Clear();
        return Task.CompletedTask;
    }
}
