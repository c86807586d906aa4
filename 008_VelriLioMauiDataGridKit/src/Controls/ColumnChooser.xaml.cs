/*
 * Mirrors the attached grid's columns, except the selection column, as a list of checkbox entries,
 * and turns checkbox changes into column visibility changes. Attaching a grid unhooks the previous
 * grid's column-change handler, clears the list, builds entries and subscribes to the new grid's
 * column collection. Later additions and removals update the list one entry at a time, and a reset
 * rebuilds it. Checkbox toggles go through OnCheckedChanged, while ShowAll and HideAll set the
 * columns first and then refresh the entries. Both paths raise ColumnsChanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using VelriLio.Maui.DataGridKit.Selection;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.DataGridKit.Controls;

/// <summary>
/// A checkbox list of an associated <see cref="RadDataGrid"/>'s columns. Each entry is a small observable
/// wrapper around a column's <c>IsVisible</c>; toggling a checkbox sets the column's <c>IsVisible</c>.
/// The selection column is excluded.
/// </summary>
public partial class ColumnChooser : ContentView
{
    public static readonly BindableProperty AssociatedDataGridProperty = BindableProperty.Create(
        nameof(AssociatedDataGrid), typeof(RadDataGrid), typeof(ColumnChooser), default(RadDataGrid),
        propertyChanged: OnAssociatedDataGridChanged);

    /// <summary>
    /// Holds one entry per listed column. Entries are built in grid order when a grid is attached,
    /// and columns added later go to the end whatever their grid position. The constructor sets
    /// this as the chooser's items source.
    /// </summary>
    private readonly ObservableCollection<ColumnEntry> _entries = new ();

    public ColumnChooser()
    {
        InitializeComponent();
        this.PART_Chooser.ItemsSource = _entries;
    }

    public event EventHandler? ColumnsChanged;

    public RadDataGrid? AssociatedDataGrid
    {
        get => (RadDataGrid?)this.GetValue(AssociatedDataGridProperty);
        set => this.SetValue(AssociatedDataGridProperty, value);
    }

    /// <summary>
    /// Also called with the same grid as old and new value to rebuild after a reset, so the handler
    /// is removed before being added again rather than attached twice.
    /// </summary>
    private static void OnAssociatedDataGridChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is not ColumnChooser chooser)
        {
            return;
        }

        if (oldValue is RadDataGrid old)
        {
            old.Columns.CollectionChanged -= chooser.OnColumnsCollectionChanged;
        }

        // Cleared even when the new value is null, so detaching a grid leaves an empty list.
        chooser._entries.Clear();

        if (newValue is RadDataGrid grid)
        {
            foreach (var column in grid.Columns)
            {
                if (!GridRowSelection.IsSelectionColumn(column))
                {
                    chooser._entries.Add(new ColumnEntry(column));
                }
            }

            grid.Columns.CollectionChanged += chooser.OnColumnsCollectionChanged;
        }
    }

    private void OnColumnsCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
        {
            // A cleared column list carries no old items, so the list is rebuilt as for a new grid.
            OnAssociatedDataGridChanged(this, AssociatedDataGrid, AssociatedDataGrid);
            return;
        }

        if (e.OldItems is not null)
        {
            foreach (var oldItem in e.OldItems)
            {
                if (oldItem is DataGridColumn column)
                {
                    // Walks backwards so RemoveAt does not shift indexes still to be checked, and
                    // removes every entry that refers to that same column instance.
                    for (int i = _entries.Count - 1; i >= 0; i--)
                    {
                        if (ReferenceEquals(_entries[i].Column, column))
                        {
                            _entries.RemoveAt(i);
                        }
                    }
                }
            }
        }

        // A Replace action carries both old and new items, so it becomes a removal followed by an
        // append at the end.
        if (e.NewItems is not null)
        {
            foreach (var newItem in e.NewItems)
            {
                if (newItem is DataGridColumn column && !GridRowSelection.IsSelectionColumn(column))
                {
                    _entries.Add(new ColumnEntry(column));
                }
            }
        }
    }

    public void ShowAll() => SetAll(true);

    public void HideAll() => SetAll(false);

    private void SetAll(bool visible)
    {
        foreach (var entry in _entries)
        {
            entry.Column.IsVisible = visible;
            entry.SyncFromColumn();
        }

        // Raised once after the loop, even when the list is empty or no column changed.
        ColumnsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnCheckedChanged(object? sender, IsCheckedChangedEventArgs e)
    {
        if (sender is not RadCheckBox checkBox || checkBox.BindingContext is not ColumnEntry entry)
        {
            return;
        }

        // Skips the write and the event when the column already matches, for example after
        // SyncFromColumn has refreshed this entry.
        if (entry.Column.IsVisible != entry.IsChecked)
        {
            entry.Column.IsVisible = entry.IsChecked;
            ColumnsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Keeps its own checked flag alongside the column's IsVisible, so the two can differ until one
    /// side is synced.
    /// </summary>
    private sealed class ColumnEntry : INotifyPropertyChanged
    {
        private bool _isChecked;

        public ColumnEntry(DataGridColumn column)
        {
            Column = column;
            _isChecked = column.IsVisible;
            // Blank or whitespace header text falls back to a fixed label.
            Header = string.IsNullOrWhiteSpace(column.HeaderText) ? "(unnamed column)" : column.HeaderText!;
        }

        public DataGridColumn Column { get; }

        public string Header { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Refreshes the checkbox state from the column's <c>IsVisible</c>.
        /// </summary>
        public void SyncFromColumn()
        {
            // Writes the field directly and names IsChecked explicitly, because CallerMemberName
            // here would report SyncFromColumn.
            if (_isChecked == Column.IsVisible)
            {
                return;
            }

            _isChecked = Column.IsVisible;
            OnPropertyChanged(nameof(IsChecked));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
