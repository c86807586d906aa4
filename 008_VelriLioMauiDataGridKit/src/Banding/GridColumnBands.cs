/*
 * Attached properties on a RadDataGrid drive one paint step that reads colours from the
 * application's resources. Setting any of the three properties registers the grid in a shared weak
 * list and repaints it. Later column additions repaint it again, and RefreshAll repaints every
 * registered grid still alive. Alternate-row shading and band header tints are applied
 * independently of each other.
 */
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.DataGridKit.Banding;

/// <summary>
/// Colours a grid from the theme: <c>AlternateRowsFromTheme</c> shades every other row, and
/// <c>Definition</c> ("A, B | C, D") groups columns into bands whose headers take the tints named
/// in <c>TintKeys</c>, one resource key per band, in turn. <see cref="RefreshAll"/> repaints every
/// banded grid after the theme changes.
/// </summary>
public static class GridColumnBands
{
    public static readonly BindableProperty AlternateRowsFromThemeProperty = BindableProperty.CreateAttached(
        "AlternateRowsFromTheme", typeof(bool), typeof(GridColumnBands), false, propertyChanged: OnChanged);

    public static readonly BindableProperty DefinitionProperty = BindableProperty.CreateAttached(
        "Definition", typeof(string), typeof(GridColumnBands), null, propertyChanged: OnChanged);

    public static readonly BindableProperty TintKeysProperty = BindableProperty.CreateAttached(
        "TintKeys", typeof(string), typeof(GridColumnBands), null, propertyChanged: OnChanged);

    /// <summary>
    /// Shared by OnChanged and RefreshAll, so each access locks the list itself; dead entries are
    /// pruned only by RefreshAll.
    /// </summary>
    private static readonly List<WeakReference<RadDataGrid>> Grids = new();

    public static bool GetAlternateRowsFromTheme(BindableObject view) => (bool)view.GetValue(AlternateRowsFromThemeProperty);
    public static void SetAlternateRowsFromTheme(BindableObject view, bool value) => view.SetValue(AlternateRowsFromThemeProperty, value);
    public static string? GetDefinition(BindableObject view) => (string?)view.GetValue(DefinitionProperty);
    public static void SetDefinition(BindableObject view, string? value) => view.SetValue(DefinitionProperty, value);
    public static string? GetTintKeys(BindableObject view) => (string?)view.GetValue(TintKeysProperty);
    public static void SetTintKeys(BindableObject view, string? value) => view.SetValue(TintKeysProperty, value);

    /// <summary>Repaints every banded grid still alive from the current resources.</summary>
    public static void RefreshAll()
    {
        lock (Grids)
        {
            Grids.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var weak in Grids.ToList())
                if (weak.TryGetTarget(out var grid))
                    Paint(grid);
        }
    }

    private static void OnChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not RadDataGrid grid)
            return;
        lock (Grids)
        {
            // A grid is registered and subscribed to column changes only once, however many of its
            // three properties are set.
            if (!Grids.Any(w => w.TryGetTarget(out var g) && ReferenceEquals(g, grid)))
            {
                Grids.Add(new WeakReference<RadDataGrid>(grid));
                // Generated columns arrive later and join their band then.
                grid.Columns.CollectionChanged += (_, _) => Paint(grid);
            }
        }
        Paint(grid);
    }

    private static void Paint(RadDataGrid grid)
    {
        // The alternate style is set only when the flag is on and RadSurfaceAltColor resolves to a
        // Color; otherwise the grid's current style is left as it is.
        if (GetAlternateRowsFromTheme(grid) && Resource("RadSurfaceAltColor") is { } alternate)
            grid.AlternateRowBackgroundStyle = new Style(typeof(DataGridRowBackgroundAppearance))
            {
                Setters = { new Setter { Property = DataGridRowBackgroundAppearance.BackgroundColorProperty, Value = alternate } }
            };

        var bands = (GetDefinition(grid) ?? "").Split('|', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        var tints = (GetTintKeys(grid) ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        // Without tint keys no band is painted, though alternate rows were already handled above.
        if (tints.Length == 0)
            return;
        for (var b = 0; b < bands.Length; b++)
        {
            // Tints cycle by band index: with Definition "A, B | C | D" and TintKeys "X, Y", band
            // 0 takes X, band 1 Y and band 2 X again; a key that isn't a Color leaves its band's
            // headers unchanged.
            if (Resource(tints[b % tints.Length]) is not { } tint)
                continue;
            var names = bands[b].Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            var style = new Style(typeof(DataGridColumnHeader))
            {
                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = tint.WithAlpha(0.18f) } }
            };
            // Columns match on header text ignoring case; a name matching no column does nothing,
            // and a column named in two bands keeps the later band's style.
            foreach (var column in grid.Columns.Where(c => names.Contains(c.HeaderText, StringComparer.OrdinalIgnoreCase)))
                column.HeaderCellStyle = style;
        }
    }

    /// <summary>
    /// No application, a missing key or a value that isn't a Color all give null.
    /// </summary>
    private static Color? Resource(string key)
        => Application.Current?.Resources.TryGetValue(key, out var value) == true ? value as Color : null;
}
