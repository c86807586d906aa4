// Stand-in for Telerik UI for MAUI's data grid types: columns, descriptors, selection and search
// settings, as the project uses them.
using System.Collections;

namespace Telerik.Maui.Controls.DataGrid
{
    public enum DataGridSelectionMode { None, Single, Multiple }
    public enum DataGridSelectionUnit { Row, Cell }
    public enum DataGridUserEditMode { None, Cell }
    public enum DataGridUserFilterMode { Auto, Enabled, Disabled }
    public enum DataGridUserGroupMode { Auto, Enabled, Disabled }
    public enum DataGridKeyboardNavigationMode { None, Cell, Row }
    public enum DataGridColumnWidth { Auto, Fill }
    public enum DataGridSearchPanelVisibilityMode { Collapsed, AlwaysVisible, FiltersOnly }
    public enum DataGridSearchTrigger { TextChanged, Completed }
    public enum DataGridSearchTextMatchMode { Contains, StartsWith, Exact }
    public enum SortOrder { Ascending, Descending }

    /// <summary>The command ids of the grid's default commands; 16 is a column's filter tap.</summary>
    public enum DataGridCommandId { FilterTap = 16 }

    public class DataGridSelectionChangedEventArgs(IList addedItems, IList removedItems) : EventArgs
    {
        public IList AddedItems { get; } = addedItems;
        public IList RemovedItems { get; } = removedItems;
    }

    public class DataGridCellInfo(object item, DataGridColumn column)
    {
        public object Item { get; } = item;
        public DataGridColumn Column { get; } = column;
    }

    public class DataGridFilterTapContext(DataGridColumn column)
    {
        public DataGridColumn Column { get; } = column;
    }

    /// <summary>Runs the grid's default commands; with nothing drawn, a filter tap has no state to reset.</summary>
    public class DataGridCommandService
    {
        /// <summary>
        /// The body is empty, so no command id or parameter has any effect here, whereas the
        /// library's service carries out the grid's built-in handling of the command it is given.
        /// </summary>
        public void ExecuteDefaultCommand(DataGridCommandId id, object? parameter)
        {
        }
    }

    /// <summary>
    /// These settings are only stored here, and the stub grid's GetDataView never reads them, so
    /// search text narrows no rows; the library's search panel filters the rows when ApplyFilter is
    /// on.
    /// </summary>
    public class DataGridSearchSettings : BindableObject
    {
        public bool ApplyFilter { get; set; } = true;
        public DataGridSearchPanelVisibilityMode SearchPanelVisibilityMode { get; set; }
        public DataGridSearchTrigger SearchTrigger { get; set; }
        public DataGridSearchTextMatchMode TextMatchMode { get; set; }
    }

    /// <summary>The grid's rows after its descriptors.</summary>
    public sealed class DataGridDataView(IReadOnlyList<object> items)
    {
        public IReadOnlyList<object> Items { get; } = items;
    }

    public abstract class FilterDescriptorBase : BindableObject
    {
        public abstract bool PassesFilter(object item);
    }

    public class DelegateFilterDescriptor : FilterDescriptorBase
    {
        public Telerik.Maui.Controls.Data.IFilter? Filter { get; set; }

        public override bool PassesFilter(object item) => Filter?.PassesFilter(item) ?? true;
    }

    public abstract class SortDescriptorBase : BindableObject
    {
        public SortOrder SortOrder { get; set; }

        public abstract object? KeyOf(object item);
    }

    public class PropertySortDescriptor : SortDescriptorBase
    {
        public string? PropertyName { get; set; }

        public override object? KeyOf(object item) => RadDataGrid.ValueOf(item, PropertyName);
    }

    /// <summary>Sorts by the key its lookup gives, in the order its comparer gives.</summary>
    public class DelegateSortDescriptor : SortDescriptorBase
    {
        public Telerik.Maui.Controls.Data.IKeyLookup? KeyLookup { get; set; }
        public IComparer? Comparer { get; set; }

        public override object? KeyOf(object item) => new ComparedKey(KeyLookup?.GetKey(item), Comparer ?? System.Collections.Comparer.Default);

        sealed record ComparedKey(object? Value, IComparer Comparer) : IComparable
        {
            public int CompareTo(object? other) => Comparer.Compare(Value, (other as ComparedKey)?.Value);
        }
    }

    public abstract class GroupDescriptorBase : BindableObject
    {
        public abstract object? KeyOf(object item);
    }

    public class PropertyGroupDescriptor : GroupDescriptorBase
    {
        public string? PropertyName { get; set; }

        public override object? KeyOf(object item) => RadDataGrid.ValueOf(item, PropertyName);
    }

    public class DataGridColumn : BindableObject
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(DataGridColumn), true);

        public static readonly BindableProperty WidthProperty =
            BindableProperty.Create(nameof(Width), typeof(double), typeof(DataGridColumn), -1d);

        public static readonly BindableProperty IsFrozenProperty =
            BindableProperty.Create(nameof(IsFrozen), typeof(bool), typeof(DataGridColumn), false);

        public string? HeaderText { get; set; }
        public string? AutomationId { get; set; }
        public object? Header { get; set; }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsFrozen { get => (bool)GetValue(IsFrozenProperty); set => SetValue(IsFrozenProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public Style? HeaderCellStyle { get; set; }
        public Thickness Padding { get; set; }
        public DataTemplate? CellContentTemplate { get; set; }

        /// <summary>The header as shown: the header text, else the header.</summary>
        public override string ToString() => HeaderText ?? Header?.ToString() ?? "";
    }

    public class DataGridTypedColumn : DataGridColumn
    {
        public string? PropertyName { get; set; }
        public string? CellContentFormat { get; set; }
    }

    public class DataGridTextColumn : DataGridTypedColumn { }
    public class DataGridNumericalColumn : DataGridTypedColumn { }
    public class DataGridDateColumn : DataGridTypedColumn { }
    public class DataGridBooleanColumn : DataGridTypedColumn { }
    public class DataGridCheckBoxColumn : DataGridTypedColumn { }
    public class DataGridTemplateColumn : DataGridColumn { }

    public class DataGridColumnHeader : ContentView { }
    public class DataGridSearchPanel : ContentView { }

    public class DataGridRowBackgroundAppearance : BindableObject
    {
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(DataGridRowBackgroundAppearance));

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
    }

    public class DataGridSelectionAppearance : DataGridRowBackgroundAppearance
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(DataGridSelectionAppearance));

        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(DataGridSelectionAppearance), default(Thickness));

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
    }

    /// <summary>The binding context of a group header: the group's key and rows.</summary>
    public class GroupHeaderContext
    {
        public object? Group { get; set; }
        public bool IsExpanded { get; set; } = true;
        public int Level { get; set; }
    }
}

namespace Telerik.Maui.Controls.Data
{
    public interface IFilter
    {
        bool PassesFilter(object item);
    }

    public interface IKeyLookup
    {
        object? GetKey(object instance);
    }
}

namespace Telerik.Maui.Data
{
    /// <summary>A group in a grid's data view: its key and its rows or subgroups.</summary>
    public interface IDataGroup
    {
        object? Key { get; }
        IReadOnlyList<object> ChildItems { get; }
    }
}
