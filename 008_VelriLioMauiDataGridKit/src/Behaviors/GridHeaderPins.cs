using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.DataGridKit.Behaviors;

/// <summary>
/// A pin in each column header: tapping it freezes the column, or unfreezes it. The kit's
/// builder extension attaches it to every grid as the grid gets its handler.
/// </summary>
public static class GridHeaderPins
{
    private static readonly ConditionalWeakTable<RadDataGrid, object> Attached = new();

    /// <summary>When false, <see cref="AutoAttach"/> leaves grids alone.</summary>
    public static bool EnabledByDefault { get; set; } = true;

    /// <summary>Gives the grid's columns, and those it gets later, a header with a pin; once per grid.</summary>
    public static void AutoAttach(RadDataGrid grid)
    {
        if (!EnabledByDefault || Attached.TryGetValue(grid, out _))
            return;
        Attached.Add(grid, new object());
        foreach (var column in grid.Columns)
            Pin(column);
        grid.Columns.CollectionChanged += (_, e) =>
        {
            foreach (var column in e.NewItems?.OfType<DataGridColumn>() ?? [])
                Pin(column);
        };
    }

    // A column that brings its own header view keeps it; the selection column has no text to pin.
    private static void Pin(DataGridColumn column)
    {
        if (column.Header is not null || string.IsNullOrWhiteSpace(column.HeaderText))
            return;
        var pin = new Button { Text = "📌", Padding = 0, BackgroundColor = Colors.Transparent, Opacity = column.IsFrozen ? 1 : 0.4 };
        ToolTipProperties.SetText(pin, "Freeze or unfreeze this column");
        pin.Clicked += (_, _) =>
        {
            column.IsFrozen = !column.IsFrozen;
            pin.Opacity = column.IsFrozen ? 1 : 0.4;
        };
        column.Header = new HorizontalStackLayout { Spacing = 4, Children = { new Label { Text = column.HeaderText, VerticalOptions = LayoutOptions.Center }, pin } };
    }
}
