using System.Collections.Specialized;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.DataGridKit.ToolTips;

/// <summary>
/// Shows a cell's full text as its tooltip in the named columns. <c>Columns</c> is a
/// comma-separated list of header texts or property names, matched without regard to case.
/// </summary>
public static class GridCellToolTips
{
    public static readonly BindableProperty ColumnsProperty = BindableProperty.CreateAttached(
        "Columns", typeof(string), typeof(GridCellToolTips), null, propertyChanged: OnColumnsChanged);

    public static string? GetColumns(BindableObject view) => (string?)view.GetValue(ColumnsProperty);
    public static void SetColumns(BindableObject view, string? value) => view.SetValue(ColumnsProperty, value);

    private static void OnColumnsChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not RadDataGrid grid)
            return;
        grid.Columns.CollectionChanged -= OnGridColumnsChanged;
        grid.Columns.CollectionChanged += OnGridColumnsChanged;
        Apply(grid, grid.Columns);

        // Generated columns arrive after the property is set.
        void OnGridColumnsChanged(object? sender, NotifyCollectionChangedEventArgs e) => Apply(grid, e.NewItems?.OfType<DataGridColumn>() ?? []);
    }

    private static void Apply(RadDataGrid grid, IEnumerable<DataGridColumn> columns)
    {
        var names = (GetColumns(grid) ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        foreach (var column in columns.OfType<DataGridTypedColumn>())
        {
            // A column with its own cell template keeps it.
            if (column.CellContentTemplate is not null || string.IsNullOrEmpty(column.PropertyName))
                continue;
            if (!names.Any(n => string.Equals(n, column.HeaderText, StringComparison.OrdinalIgnoreCase)
                             || string.Equals(n, column.PropertyName, StringComparison.OrdinalIgnoreCase)))
                continue;
            var property = column.PropertyName;
            column.CellContentTemplate = new DataTemplate(() =>
            {
                var label = new Label { LineBreakMode = LineBreakMode.TailTruncation, VerticalOptions = LayoutOptions.Center };
                label.SetBinding(Label.TextProperty, property);
                label.SetBinding(ToolTipProperties.TextProperty, property);
                return label;
            });
        }
    }
}
