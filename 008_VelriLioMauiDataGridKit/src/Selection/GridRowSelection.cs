/*
 * Two attached properties keep per-grid state in weak tables. IsEnabled adds or removes a single
 * check-box column at index 0. SelectedItems attaches a SelectionSync, which reconciles the grid's
 * SelectedItems with the bound list whenever either one raises a collection change. SelectAll and
 * InvertSelection act only on the rows GridDataViewReader reports as shown, so rows that are
 * filtered out keep their selection state.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.DataGridKit.Selection;

/// <summary>
/// Multi-row selection for a <see cref="RadDataGrid"/>: <c>IsEnabled</c> adds a check-box
/// selection column and multiple selection, and <c>SelectedItems</c> keeps a view model's list
/// in step with the grid's selected rows, both ways.
/// </summary>
public static class GridRowSelection
{
    public static readonly BindableProperty IsEnabledProperty = BindableProperty.CreateAttached(
        "IsEnabled", typeof(bool), typeof(GridRowSelection), false, propertyChanged: OnIsEnabledChanged);

    public static readonly BindableProperty SelectedItemsProperty = BindableProperty.CreateAttached(
        "SelectedItems", typeof(IList), typeof(GridRowSelection), null, propertyChanged: OnSelectedItemsChanged);

    // The selection column each grid got, so it is found again and never added twice.
    private static readonly ConditionalWeakTable<RadDataGrid, DataGridCheckBoxColumn> SelectionColumns = new();
    /// <summary>
    /// One sync per grid with a bound list; replacing or clearing the binding detaches the old one
    /// first.
    /// </summary>
    private static readonly ConditionalWeakTable<RadDataGrid, SelectionSync> Syncs = new();

    public static bool GetIsEnabled(BindableObject view) => (bool)view.GetValue(IsEnabledProperty);
    public static void SetIsEnabled(BindableObject view, bool value) => view.SetValue(IsEnabledProperty, value);
    public static IList? GetSelectedItems(BindableObject view) => (IList?)view.GetValue(SelectedItemsProperty);
    public static void SetSelectedItems(BindableObject view, IList? value) => view.SetValue(SelectedItemsProperty, value);

    /// <summary>True for the check-box column that <c>IsEnabled</c> added.</summary>
    public static bool IsSelectionColumn(DataGridColumn column)
    {
        // Scans every grid that has a selection column, comparing by reference.
        foreach (var (_, added) in SelectionColumns)
            if (ReferenceEquals(added, column))
                return true;
        return false;
    }

    /// <summary>Selects every row the grid shows.</summary>
    public static void SelectAll(RadDataGrid grid)
    {
        // The Contains check keeps a row from being added twice; selected rows that are not shown
        // stay selected.
        foreach (var row in ShownRows(grid))
            if (!grid.SelectedItems.Contains(row))
                grid.SelectedItems.Add(row);
    }

    public static void ClearSelection(RadDataGrid grid) => grid.SelectedItems.Clear();

    /// <summary>Selects the shown rows that were not selected and unselects those that were.</summary>
    public static void InvertSelection(RadDataGrid grid)
    {
        foreach (var row in ShownRows(grid))
        {
            // Remove returns false when the row was not selected, so it is added instead; with A,
            // B and C shown and A selected, the result is B and C.
            if (!grid.SelectedItems.Remove(row))
                grid.SelectedItems.Add(row);
        }
    }

    /// <summary>
    /// Items that are not of type T, nulls included, are left out.
    /// </summary>
    public static IReadOnlyList<T> GetSelectedRows<T>(RadDataGrid grid) => grid.SelectedItems.OfType<T>().ToList();

    /// <summary>
    /// A data view that cannot be read gives no rows, so SelectAll and InvertSelection then do
    /// nothing.
    /// </summary>
    private static List<object> ShownRows(RadDataGrid grid)
        => (GridDataViewReader.TryGetDataViewLeaves(grid) ?? new List<object?>()).OfType<object>().ToList();

    private static void OnIsEnabledChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not RadDataGrid grid)
            return;
        if ((bool)newValue)
        {
            // Turning IsEnabled off later removes the column but leaves SelectionMode as Multiple.
            grid.SelectionMode = DataGridSelectionMode.Multiple;
            if (!SelectionColumns.TryGetValue(grid, out _))
            {
                var column = new DataGridCheckBoxColumn();
                SelectionColumns.Add(grid, column);
                // Inserted at index 0 so the check boxes are the first column.
                grid.Columns.Insert(0, column);
            }
        }
        else if (SelectionColumns.TryGetValue(grid, out var column))
        {
            // Removed from the table before the column is removed, so IsSelectionColumn no longer
            // reports it.
            SelectionColumns.Remove(grid);
            grid.Columns.Remove(column);
        }
    }

    private static void OnSelectedItemsChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not RadDataGrid grid)
            return;
        if (Syncs.TryGetValue(grid, out var old))
        {
            old.Detach();
            Syncs.Remove(grid);
        }
        // A null list only detaches; no new sync is attached.
        if (newValue is IList target)
            Syncs.Add(grid, new SelectionSync(grid, target));
    }

    /// <summary>Copies the grid's selection into the bound list, and the list's clears and edits back.</summary>
    private sealed class SelectionSync
    {
        private readonly RadDataGrid _grid;
        private readonly IList _target;
        /// <summary>
        /// Set while Copy runs. Editing one list raises that list's change event, which would call
        /// Copy in the other direction; the flag makes that nested call return.
        /// </summary>
        private bool _copying;

        public SelectionSync(RadDataGrid grid, IList target)
        {
            _grid = grid;
            _target = target;
            _grid.SelectedItems.CollectionChanged += OnGridSelectionChanged;
            // A list without change notifications only receives the grid's selection; its own
            // edits never reach the grid.
            if (_target is INotifyCollectionChanged changes)
                changes.CollectionChanged += OnTargetChanged;
            // The bound list starts from what the grid has selected.
            Copy(_grid.SelectedItems, _target);
        }

        public void Detach()
        {
            _grid.SelectedItems.CollectionChanged -= OnGridSelectionChanged;
            if (_target is INotifyCollectionChanged changes)
                changes.CollectionChanged -= OnTargetChanged;
        }

        /// <summary>
        /// The event arguments are ignored; the whole list is reconciled on each change.
        /// </summary>
        private void OnGridSelectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Copy(_grid.SelectedItems, _target);

        private void OnTargetChanged(object? sender, NotifyCollectionChangedEventArgs e) => Copy(_target, _grid.SelectedItems);

        private void Copy(IList from, IList to)
        {
            if (_copying)
                return;
            _copying = true;
            try
            {
                // Items missing from the source are removed first, then missing ones are appended,
                // each over a snapshot so the list is not changed while it is enumerated. Order is
                // not mirrored: copying A, B into B, C gives B, A.
                foreach (var item in to.Cast<object>().Where(i => !from.Contains(i)).ToList())
                    to.Remove(item);
                foreach (var item in from.Cast<object>().Where(i => !to.Contains(i)).ToList())
                    to.Add(item);
            }
            finally
            {
                // Reset in finally so an exception thrown by either list does not leave syncing
                // switched off.
                _copying = false;
            }
        }
    }
}
