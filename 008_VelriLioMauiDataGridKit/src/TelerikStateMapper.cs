using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;
using VelriLio.Maui.DataGridKit.Commands;
using VelriLio.Maui.DataGridKit.Models;

namespace VelriLio.Maui.DataGridKit;

/// <summary>Copies a <see cref="RadDataGrid"/>'s layout into a <see cref="GridState"/> and back.</summary>
internal static class TelerikStateMapper
{
    public static GridState Capture(RadDataGrid grid)
    {
        var state = new GridState();
        foreach (var column in grid.Columns)
        {
            // Columns with no name to find them by (the selection column) are not kept.
            if (KeyOf(column) is not { } key)
                continue;
            state.Columns.Add(new GridColumnState { Key = key, Width = column.Width, IsVisible = column.IsVisible, IsFrozen = column.IsFrozen });
        }
        foreach (var sort in grid.SortDescriptors)
        {
            // A custom sort (GridCustomSort) is kept as the property sort it stands for.
            var property = sort switch
            {
                PropertySortDescriptor p => p.PropertyName,
                DelegateSortDescriptor { KeyLookup: Behaviors.GridCustomSort.PropertyKeyLookup k } => k.PropertyName,
                _ => null
            };
            if (!string.IsNullOrEmpty(property))
                state.Sorts.Add(new GridSortState { PropertyName = property, Descending = sort.SortOrder == SortOrder.Descending });
        }
        foreach (var group in grid.GroupDescriptors.OfType<PropertyGroupDescriptor>())
            if (!string.IsNullOrEmpty(group.PropertyName))
                state.Groups.Add(group.PropertyName);
        return state;
    }

    /// <summary>
    /// Puts the saved columns back in their saved order with their width, visibility and freeze;
    /// columns the state doesn't name keep their place after them. The sort and group
    /// descriptors become the saved ones.
    /// </summary>
    public static void Apply(RadDataGrid grid, GridState state)
    {
        var position = 0;
        foreach (var saved in state.Columns)
        {
            var column = grid.Columns.FirstOrDefault(c => KeyOf(c) == saved.Key);
            if (column is null)
                continue;
            column.Width = saved.Width;
            column.IsVisible = saved.IsVisible;
            column.IsFrozen = saved.IsFrozen;
            // Unnamed columns (the selection column) stay in front.
            while (position < grid.Columns.Count && KeyOf(grid.Columns[position]) is null)
                position++;
            var index = grid.Columns.IndexOf(column);
            if (index != position)
                grid.Columns.Move(index, position);
            position++;
        }

        grid.SortDescriptors.Clear();
        foreach (var sort in state.Sorts)
            grid.SortDescriptors.Add(new PropertySortDescriptor { PropertyName = sort.PropertyName, SortOrder = sort.Descending ? SortOrder.Descending : SortOrder.Ascending });
        grid.GroupDescriptors.Clear();
        foreach (var group in state.Groups)
            grid.GroupDescriptors.Add(new PropertyGroupDescriptor { PropertyName = group });
    }

    private static string? KeyOf(DataGridColumn column)
        => GridCellReader.GetPropertyName(column) ?? (string.IsNullOrWhiteSpace(column.HeaderText) ? null : column.HeaderText);
}
