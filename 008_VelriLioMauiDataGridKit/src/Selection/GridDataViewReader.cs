using System.Collections;
using Telerik.Maui.Controls;
using Telerik.Maui.Data;

namespace VelriLio.Maui.DataGridKit.Selection;

/// <summary>
/// Reads a grid's rows as it shows them, through its data view: after its filters and sorts,
/// with groups opened down to their records.
/// </summary>
internal static class GridDataViewReader
{
    /// <summary>
    /// The records of the grid's data view in the order shown, group by group; null when the
    /// grid has no data view to read.
    /// </summary>
    public static List<object?>? TryGetDataViewLeaves(RadDataGrid grid)
    {
        try
        {
            var items = grid.GetDataView()?.Items;
            return items is null ? null : EnumerateLeafItems(items).ToList();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>The records under <paramref name="items"/>: groups are opened, records kept as they are.</summary>
    public static IEnumerable<object?> EnumerateLeafItems(IEnumerable? items)
    {
        if (items is null)
            yield break;
        foreach (var item in items)
        {
            if (item is IDataGroup group)
            {
                foreach (var leaf in EnumerateLeafItems(group.ChildItems))
                    yield return leaf;
            }
            else
            {
                yield return item;
            }
        }
    }

    /// <summary>How many groups the data view shows at its top level; 0 when it is not grouped.</summary>
    public static int GetTopLevelGroupCount(RadDataGrid grid)
        => grid.GetDataView()?.Items.OfType<IDataGroup>().Count() ?? 0;
}
