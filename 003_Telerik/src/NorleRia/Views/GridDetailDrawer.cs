using Telerik.Maui.Controls;

namespace NorleRia.Views;

/// <summary>
/// Slides a detail panel into / out of a column of a Grid.
/// Column is set to 0 when hidden so the collapsed panel takes no space.
/// </summary>
internal sealed class GridDetailDrawer
{
    private readonly ColumnDefinition _column;
    private readonly View _drawer;
    private readonly RadDataGrid _grid;
    private double _width;

    public GridDetailDrawer(
        ColumnDefinition column,
        View drawer,
        RadDataGrid grid,
        double width = 460)
    {
        _column = column;
        _drawer = drawer;
        _grid   = grid;
        _width  = width;
    }

    public void Show()
    {
        // Calling Show while already visible leaves the current width untouched.
        if (_drawer.IsVisible) return;
        _column.Width = new GridLength(_width);
        _drawer.IsVisible = true;
    }

    public void Hide()
    {
        // Only an absolute width of at least 300 is remembered for the next Show. A narrower width
        // or a star width keeps the previous value.
        if (_column.Width.IsAbsolute && _column.Width.Value >= 300)
            _width = _column.Width.Value;
        _column.Width = new GridLength(0);
        _drawer.IsVisible = false;
        if (_grid.SelectedItems.Count > 0)
            _grid.SelectedItems.Clear();
    }
}
