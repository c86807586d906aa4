// Stand-in for Telerik UI for MAUI's data grid: it keeps its items, columns, selection and
// descriptors, and gives back the rows its filter, sort and group descriptors leave; nothing is drawn.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using Telerik.Maui.Controls.Data;
using Telerik.Maui.Controls.DataGrid;
using Telerik.Maui.Data;

namespace Telerik.Maui.Controls;

public class RadDataGrid : View
{
    /// <summary>
    /// Only a change of source starts column generation here, and only a DataView source gets
    /// columns, all of them text columns; the library's grid also generates typed columns from the
    /// public properties of plain items.
    /// </summary>
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadDataGrid),
            propertyChanged: (b, _, _) => ((RadDataGrid)b).GenerateColumns());

    public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadDataGrid), null, BindingMode.TwoWay,
            propertyChanged: (b, _, n) => ((RadDataGrid)b).Select(n));

    /// <summary>The selected rows; a binding receives the grid's own list.</summary>
    public static readonly BindableProperty SelectedItemsProperty =
        BindableProperty.Create(nameof(SelectedItems), typeof(ObservableCollection<object>), typeof(RadDataGrid), null,
            BindingMode.OneWayToSource, defaultValueCreator: b => new Selection((RadDataGrid)b));

    public static readonly BindableProperty SelectionModeProperty =
        BindableProperty.Create(nameof(SelectionMode), typeof(DataGridSelectionMode), typeof(RadDataGrid), DataGridSelectionMode.Single);

    public static readonly BindableProperty SelectionUnitProperty =
        BindableProperty.Create(nameof(SelectionUnit), typeof(DataGridSelectionUnit), typeof(RadDataGrid), DataGridSelectionUnit.Row);

    public static readonly BindableProperty UserEditModeProperty =
        BindableProperty.Create(nameof(UserEditMode), typeof(DataGridUserEditMode), typeof(RadDataGrid), DataGridUserEditMode.Cell);

    public static readonly BindableProperty UserFilterModeProperty =
        BindableProperty.Create(nameof(UserFilterMode), typeof(DataGridUserFilterMode), typeof(RadDataGrid), DataGridUserFilterMode.Auto);

    public static readonly BindableProperty UserGroupModeProperty =
        BindableProperty.Create(nameof(UserGroupMode), typeof(DataGridUserGroupMode), typeof(RadDataGrid), DataGridUserGroupMode.Auto);

    public static readonly BindableProperty AutoGenerateColumnsProperty =
        BindableProperty.Create(nameof(AutoGenerateColumns), typeof(bool), typeof(RadDataGrid), true);

    public static readonly BindableProperty AutoExpandGroupsProperty =
        BindableProperty.Create(nameof(AutoExpandGroups), typeof(bool), typeof(RadDataGrid), true);

    public static readonly BindableProperty SearchSettingsProperty =
        BindableProperty.Create(nameof(SearchSettings), typeof(DataGridSearchSettings), typeof(RadDataGrid));

    public static readonly BindableProperty EmptyContentTemplateProperty =
        BindableProperty.Create(nameof(EmptyContentTemplate), typeof(DataTemplate), typeof(RadDataGrid));

    public static readonly BindableProperty RowHeightProperty =
        BindableProperty.Create(nameof(RowHeight), typeof(double), typeof(RadDataGrid), -1d);

    public static readonly BindableProperty ShowRowHeadersProperty =
        BindableProperty.Create(nameof(ShowRowHeaders), typeof(bool), typeof(RadDataGrid), false);

    public static readonly BindableProperty AllowGroupExpandProperty =
        BindableProperty.Create(nameof(AllowGroupExpand), typeof(bool), typeof(RadDataGrid), true);

    public static readonly BindableProperty IsSortingEnabledProperty =
        BindableProperty.Create(nameof(IsSortingEnabled), typeof(bool), typeof(RadDataGrid), true);

    public static readonly BindableProperty CellPaddingProperty =
        BindableProperty.Create(nameof(CellPadding), typeof(Thickness), typeof(RadDataGrid), default(Thickness));

    public static readonly BindableProperty AlternateRowBackgroundColorProperty =
        BindableProperty.Create(nameof(AlternateRowBackgroundColor), typeof(Color), typeof(RadDataGrid));

    public static readonly BindableProperty AlternateRowBackgroundStyleProperty =
        BindableProperty.Create(nameof(AlternateRowBackgroundStyle), typeof(Style), typeof(RadDataGrid));

    public static readonly BindableProperty RowBackgroundStyleProperty =
        BindableProperty.Create(nameof(RowBackgroundStyle), typeof(Style), typeof(RadDataGrid));

    public static readonly BindableProperty SelectionStyleProperty =
        BindableProperty.Create(nameof(SelectionStyle), typeof(Style), typeof(RadDataGrid));

    public static readonly BindableProperty GroupHeaderTemplateProperty =
        BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(RadDataGrid));

    public static readonly BindableProperty ShowGroupHeaderAggregatesProperty =
        BindableProperty.Create(nameof(ShowGroupHeaderAggregates), typeof(bool), typeof(RadDataGrid), false);

    public static readonly BindableProperty RowMenuTemplateProperty =
        BindableProperty.Create(nameof(RowMenuTemplate), typeof(DataTemplate), typeof(RadDataGrid));

    public static readonly BindableProperty KeyboardNavigationModeProperty =
        BindableProperty.Create(nameof(KeyboardNavigationMode), typeof(DataGridKeyboardNavigationMode), typeof(RadDataGrid), DataGridKeyboardNavigationMode.Cell);

    public static readonly BindableProperty ColumnWidthProperty =
        BindableProperty.Create(nameof(ColumnWidth), typeof(DataGridColumnWidth), typeof(RadDataGrid), DataGridColumnWidth.Auto);

    static readonly IComparer<object?> Order =
        Comparer<object?>.Create((a, b) => Comparer.Default.Compare(a is DBNull ? null : a, b is DBNull ? null : b));

    bool _syncing;

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public object? SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public DataGridSelectionMode SelectionMode { get => (DataGridSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
    public DataGridSelectionUnit SelectionUnit { get => (DataGridSelectionUnit)GetValue(SelectionUnitProperty); set => SetValue(SelectionUnitProperty, value); }
    public DataGridUserEditMode UserEditMode { get => (DataGridUserEditMode)GetValue(UserEditModeProperty); set => SetValue(UserEditModeProperty, value); }
    public DataGridUserFilterMode UserFilterMode { get => (DataGridUserFilterMode)GetValue(UserFilterModeProperty); set => SetValue(UserFilterModeProperty, value); }
    public DataGridUserGroupMode UserGroupMode { get => (DataGridUserGroupMode)GetValue(UserGroupModeProperty); set => SetValue(UserGroupModeProperty, value); }
    public bool AutoGenerateColumns { get => (bool)GetValue(AutoGenerateColumnsProperty); set => SetValue(AutoGenerateColumnsProperty, value); }
    public bool AutoExpandGroups { get => (bool)GetValue(AutoExpandGroupsProperty); set => SetValue(AutoExpandGroupsProperty, value); }
    public DataGridSearchSettings SearchSettings { get => (DataGridSearchSettings)GetValue(SearchSettingsProperty); set => SetValue(SearchSettingsProperty, value); }
    public DataTemplate EmptyContentTemplate { get => (DataTemplate)GetValue(EmptyContentTemplateProperty); set => SetValue(EmptyContentTemplateProperty, value); }
    public double RowHeight { get => (double)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
    public bool ShowRowHeaders { get => (bool)GetValue(ShowRowHeadersProperty); set => SetValue(ShowRowHeadersProperty, value); }
    public bool AllowGroupExpand { get => (bool)GetValue(AllowGroupExpandProperty); set => SetValue(AllowGroupExpandProperty, value); }
    public bool IsSortingEnabled { get => (bool)GetValue(IsSortingEnabledProperty); set => SetValue(IsSortingEnabledProperty, value); }
    public Thickness CellPadding { get => (Thickness)GetValue(CellPaddingProperty); set => SetValue(CellPaddingProperty, value); }
    public Color AlternateRowBackgroundColor { get => (Color)GetValue(AlternateRowBackgroundColorProperty); set => SetValue(AlternateRowBackgroundColorProperty, value); }
    public Style AlternateRowBackgroundStyle { get => (Style)GetValue(AlternateRowBackgroundStyleProperty); set => SetValue(AlternateRowBackgroundStyleProperty, value); }
    public Style RowBackgroundStyle { get => (Style)GetValue(RowBackgroundStyleProperty); set => SetValue(RowBackgroundStyleProperty, value); }
    public Style SelectionStyle { get => (Style)GetValue(SelectionStyleProperty); set => SetValue(SelectionStyleProperty, value); }
    public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
    public bool ShowGroupHeaderAggregates { get => (bool)GetValue(ShowGroupHeaderAggregatesProperty); set => SetValue(ShowGroupHeaderAggregatesProperty, value); }
    public DataTemplate RowMenuTemplate { get => (DataTemplate)GetValue(RowMenuTemplateProperty); set => SetValue(RowMenuTemplateProperty, value); }
    public DataGridKeyboardNavigationMode KeyboardNavigationMode { get => (DataGridKeyboardNavigationMode)GetValue(KeyboardNavigationModeProperty); set => SetValue(KeyboardNavigationModeProperty, value); }
    public DataGridColumnWidth ColumnWidth { get => (DataGridColumnWidth)GetValue(ColumnWidthProperty); set => SetValue(ColumnWidthProperty, value); }

    public ObservableCollection<DataGridColumn> Columns { get; } = new();
    public ObservableCollection<object> SelectedItems => (ObservableCollection<object>)GetValue(SelectedItemsProperty);
    public ObservableCollection<FilterDescriptorBase> FilterDescriptors { get; } = new();
    public ObservableCollection<SortDescriptorBase> SortDescriptors { get; } = new();
    public ObservableCollection<GroupDescriptorBase> GroupDescriptors { get; } = new();
    public DataGridCommandService CommandService { get; } = new();

    public event EventHandler<DataGridSelectionChangedEventArgs>? SelectionChanged;

    /// <summary>
    /// The rows as the grid shows them: the items its filters pass, in sort order, and grouped
    /// (as <see cref="IDataGroup"/>s) when it has group descriptors.
    /// </summary>
    public DataGridDataView GetDataView()
    {
        var rows = (ItemsSource?.Cast<object>() ?? []).Where(item => FilterDescriptors.All(f => f.PassesFilter(item)));
        IOrderedEnumerable<object>? sorted = null;
        foreach (var sort in SortDescriptors)
            sorted = sorted is null
                ? sort.SortOrder == SortOrder.Ascending ? rows.OrderBy(sort.KeyOf, Order) : rows.OrderByDescending(sort.KeyOf, Order)
                : sort.SortOrder == SortOrder.Ascending ? sorted.ThenBy(sort.KeyOf, Order) : sorted.ThenByDescending(sort.KeyOf, Order);
        return new DataGridDataView(Group((sorted ?? rows).ToList(), 0));
    }

    IReadOnlyList<object> Group(List<object> rows, int level) =>
        level >= GroupDescriptors.Count
            ? rows
            : rows.GroupBy(GroupDescriptors[level].KeyOf)
                .Select(g => (object)new DataGroup(g.Key, Group(g.ToList(), level + 1)))
                .ToList();

    readonly List<DataGridColumn> _generated = new();

    /// <summary>With <see cref="AutoGenerateColumns"/>, a text column for each field of a DataView's table, after the grid's own.</summary>
    void GenerateColumns()
    {
        foreach (var column in _generated)
            Columns.Remove(column);
        _generated.Clear();
        if (!AutoGenerateColumns || ItemsSource is not DataView { Table: { } table })
            return;
        foreach (DataColumn field in table.Columns)
        {
            var column = new DataGridTextColumn { PropertyName = field.ColumnName, HeaderText = field.ColumnName };
            _generated.Add(column);
            Columns.Add(column);
        }
    }

    public DataGridFilterTapContext CreateFilterTapContext(DataGridColumn column) => new(column);

    /// <summary>Reads a cell: a DataRowView column or an item property.</summary>
    public static object? ValueOf(object? item, string? property)
    {
        if (item is null || string.IsNullOrEmpty(property))
            return null;
        if (item is DataRowView row)
            return row.Row.Table.Columns.Contains(property) ? row[property] : null;
        return TypeDescriptor.GetProperties(item).Find(property, false)?.GetValue(item);
    }

    void Select(object? item)
    {
        if (_syncing) return;
        _syncing = true;
        try
        {
            var removed = SelectedItems.Where(i => !Equals(i, item)).ToList();
            SelectedItems.Clear();
            if (item is not null) SelectedItems.Add(item);
            SelectionChanged?.Invoke(this, new DataGridSelectionChangedEventArgs(item is null ? Array.Empty<object>() : new[] { item }, removed));
        }
        finally { _syncing = false; }
    }

    void OnSelectedItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_syncing) return;
        _syncing = true;
        try
        {
            SelectedItem = SelectedItems.LastOrDefault();
            SelectionChanged?.Invoke(this, new DataGridSelectionChangedEventArgs(
                e.NewItems?.Cast<object>().ToList() ?? [], e.OldItems?.Cast<object>().ToList() ?? []));
        }
        finally { _syncing = false; }
    }

    /// <summary>The selected rows: the grid hears of a change after every other subscriber of the list has.</summary>
    sealed class Selection(RadDataGrid grid) : ObservableCollection<object>
    {
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            grid.OnSelectedItemsChanged(this, e);
        }
    }

    sealed class DataGroup(object? key, IReadOnlyList<object> childItems) : IDataGroup
    {
        public object? Key { get; } = key;
        public IReadOnlyList<object> ChildItems { get; } = childItems;
        public override string ToString() => $"{Key} ({childItems.Count})";
    }
}
