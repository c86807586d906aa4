namespace VelriLio.Maui.DataGridKit.Models;

/// <summary>
/// A saved grid layout: its columns in display order with their width, visibility and freeze,
/// its sort and group descriptors, and free-form extras a page keeps with it.
/// </summary>
public sealed class GridState
{
    public List<GridColumnState> Columns { get; set; } = new();
    public List<GridSortState> Sorts { get; set; } = new();
    public List<string> Groups { get; set; } = new();
    public Dictionary<string, string> Extras { get; set; } = new();
}

/// <summary>One column, found again by its property name, else its header text.</summary>
public sealed class GridColumnState
{
    public string Key { get; set; } = "";
    public double Width { get; set; }
    public bool IsVisible { get; set; } = true;
    public bool IsFrozen { get; set; }
}

public sealed class GridSortState
{
    public string PropertyName { get; set; } = "";
    public bool Descending { get; set; }
}
