using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.Data;
using Telerik.Maui.Controls.DataGrid;
using VelriLio.Maui.DataGridKit.Commands;

namespace VelriLio.Maui.DataGridKit.Behaviors;

/// <summary>
/// Sorts a grid's columns the way people read them: numbers held as text by value, IP addresses
/// octet by octet, other text without regard to case. Each property sort the grid gets is
/// swapped for one with that comparer.
/// </summary>
public static class GridCustomSort
{
    public static readonly BindableProperty EnabledProperty = BindableProperty.CreateAttached(
        "Enabled", typeof(bool), typeof(GridCustomSort), false, propertyChanged: OnEnabledChanged);

    public static bool GetEnabled(BindableObject view) => (bool)view.GetValue(EnabledProperty);
    public static void SetEnabled(BindableObject view, bool value) => view.SetValue(EnabledProperty, value);

    private static void OnEnabledChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not RadDataGrid grid)
            return;
        grid.SortDescriptors.CollectionChanged -= OnSortsChanged;
        if ((bool)newValue)
        {
            grid.SortDescriptors.CollectionChanged += OnSortsChanged;
            Swap(grid);
        }

        // The collection can't change while it raises its change, so the swap runs right after.
        void OnSortsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems?.OfType<PropertySortDescriptor>().Any() == true)
                grid.Dispatcher.Dispatch(() => Swap(grid));
        }
    }

    private static void Swap(RadDataGrid grid)
    {
        for (var i = 0; i < grid.SortDescriptors.Count; i++)
        {
            if (grid.SortDescriptors[i] is PropertySortDescriptor { PropertyName: { Length: > 0 } name } sort)
                grid.SortDescriptors[i] = new DelegateSortDescriptor { KeyLookup = new PropertyKeyLookup(name), Comparer = NaturalComparer.Instance, SortOrder = sort.SortOrder };
        }
    }

    /// <summary>The key of a row: the value of one property, read as the exporters read it.</summary>
    public sealed class PropertyKeyLookup(string propertyName) : IKeyLookup
    {
        public string PropertyName { get; } = propertyName;

        public object? GetKey(object instance) => GridCellReader.GetCellValue(instance, instance.GetType(), PropertyName);
    }

    private sealed class NaturalComparer : IComparer
    {
        public static readonly NaturalComparer Instance = new();

        public int Compare(object? x, object? y)
        {
            // Empty cells sort first.
            if (x is null or DBNull) return y is null or DBNull ? 0 : -1;
            if (y is null or DBNull) return 1;
            var a = Convert.ToString(x, CultureInfo.CurrentCulture) ?? "";
            var b = Convert.ToString(y, CultureInfo.CurrentCulture) ?? "";
            if (double.TryParse(a, NumberStyles.Any, CultureInfo.CurrentCulture, out var da) && double.TryParse(b, NumberStyles.Any, CultureInfo.CurrentCulture, out var db))
                return da.CompareTo(db);
            if (a.Count(c => c == '.') == 3 && b.Count(c => c == '.') == 3 && IPAddress.TryParse(a, out var ia) && IPAddress.TryParse(b, out var ib))
                return ((IStructuralComparable)ia.GetAddressBytes()).CompareTo(ib.GetAddressBytes(), Comparer<byte>.Default);
            return StringComparer.CurrentCultureIgnoreCase.Compare(a, b);
        }
    }
}
