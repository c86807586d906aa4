using System.Collections.Specialized;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.DataGridKit.Behaviors;

/// <summary>Gives every column of a grid that has no width of its own the grid's <c>DefaultWidth</c>.</summary>
public static class GridColumnSizing
{
    public static readonly BindableProperty DefaultWidthProperty = BindableProperty.CreateAttached(
        "DefaultWidth", typeof(double), typeof(GridColumnSizing), -1d, propertyChanged: OnDefaultWidthChanged);

    public static double GetDefaultWidth(BindableObject view) => (double)view.GetValue(DefaultWidthProperty);
    public static void SetDefaultWidth(BindableObject view, double value) => view.SetValue(DefaultWidthProperty, value);

    private static void OnDefaultWidthChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not RadDataGrid grid)
            return;
        grid.Columns.CollectionChanged -= OnColumnsChanged;
        grid.Columns.CollectionChanged += OnColumnsChanged;
        Size(grid, grid.Columns);

        void OnColumnsChanged(object? sender, NotifyCollectionChangedEventArgs e) => Size(grid, e.NewItems?.Cast<DataGridColumn>() ?? []);
    }

    // Only auto-sized columns (no width yet) take the default; a width set in XAML is kept.
    private static void Size(RadDataGrid grid, IEnumerable<DataGridColumn> columns)
    {
        var width = GetDefaultWidth(grid);
        if (width <= 0)
            return;
        foreach (var column in columns)
            if (column.Width <= 0)
                column.Width = width;
    }
}
