/*
 * Keeps a checklist of a Telerik RadDataGrid's columns, one FreezeEntry per column mirroring its
 * IsFrozen flag. Assigning AssociatedDataGrid rebuilds the list and subscribes to the grid's
 * column collection, so later adds and removals keep entries in step. A checkbox change writes the
 * entry's state to its column and raises FrozenColumnsChanged. UnfreezeAll pushes the opposite
 * way, from the columns back to the entries.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.DataGridKit.Controls;

public partial class FreezeColumnChooser : ContentView
{
    public static readonly BindableProperty AssociatedDataGridProperty =
        BindableProperty.Create(
            nameof(AssociatedDataGrid),
            typeof(RadDataGrid),
            typeof(FreezeColumnChooser),
            propertyChanged: OnAssociatedDataGridChanged);

    /// <summary>
    /// Filled only by the grid-change and collection-change handlers; the view reads it through
    /// PART_Chooser.
    /// </summary>
    private readonly ObservableCollection<FreezeEntry> _entries = new();

    public FreezeColumnChooser()
    {
        // Must run before the next line, because PART_Chooser does not exist until the layout is
        // loaded.
        InitializeComponent();
        PART_Chooser.ItemsSource = _entries;
    }

    /// <summary>
    /// Raised by UnfreezeAll on every call, but by a checkbox only when a column's frozen state
    /// really changes.
    /// </summary>
    public event EventHandler? FrozenColumnsChanged;

    public RadDataGrid AssociatedDataGrid
    {
        get => (RadDataGrid)GetValue(AssociatedDataGridProperty);
        set => SetValue(AssociatedDataGridProperty, value);
    }

    private static void OnAssociatedDataGridChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is not FreezeColumnChooser self)
        {
            return;
        }

        // Detaching from the old grid stops a replaced grid from still adding entries to this
        // list.
        if (oldValue is RadDataGrid oldGrid)
        {
            oldGrid.Columns.CollectionChanged -= self.OnColumnsCollectionChanged;
        }

        // A null new grid leaves the list empty and unsubscribed.
        self._entries.Clear();

        if (newValue is RadDataGrid grid)
        {
            foreach (var column in grid.Columns)
            {
                self._entries.Add(new FreezeEntry(column));
            }

            grid.Columns.CollectionChanged += self.OnColumnsCollectionChanged;
        }
    }

    private void OnColumnsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            // A cleared column list carries no old items, so the list is rebuilt as for a new grid.
            OnAssociatedDataGridChanged(this, AssociatedDataGrid, AssociatedDataGrid);
            return;
        }

        // For Replace, old items are removed before new ones are added. New entries are always
        // appended, so a column inserted mid-grid appears at the end of the list.
        if (e.OldItems is not null)
        {
            foreach (var item in e.OldItems)
            {
                if (item is DataGridColumn column)
                {
                    // Walks backwards so RemoveAt does not skip the next entry. It drops every
                    // entry that references the column.
                    for (var i = _entries.Count - 1; i >= 0; i--)
                    {
                        if (ReferenceEquals(_entries[i].Column, column))
                        {
                            _entries.RemoveAt(i);
                        }
                    }
                }
            }
        }

        if (e.NewItems is not null)
        {
            foreach (var item in e.NewItems)
            {
                if (item is DataGridColumn column)
                {
                    _entries.Add(new FreezeEntry(column));
                }
            }
        }
    }

    public void UnfreezeAll()
    {
        foreach (var entry in _entries)
        {
            entry.Column.IsFrozen = false;
            // Refreshes the checkbox from the column. If that fires OnCheckedChanged, its equality
            // guard sees both as false and raises nothing extra.
            entry.SyncFromColumn();
        }

        FrozenColumnsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnCheckedChanged(object? sender, IsCheckedChangedEventArgs e)
    {
        // Ignores senders that are not checkboxes bound to an entry.
        if (sender is not RadCheckBox checkBox || checkBox.BindingContext is not FreezeEntry entry)
        {
            return;
        }

        // Reads entry.IsChecked, so it depends on the entry already holding the new value. For
        // example, checked true with IsFrozen already true writes nothing and raises no event.
        if (entry.Column.IsFrozen != entry.IsChecked)
        {
            entry.Column.IsFrozen = entry.IsChecked;
            FrozenColumnsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private sealed class FreezeEntry : INotifyPropertyChanged
    {
        private bool _isChecked;

        public FreezeEntry(DataGridColumn column)
        {
            Column = column;
            _isChecked = column.IsFrozen;
            // A blank or whitespace header such as " " shows "(unnamed column)" instead.
            Header = string.IsNullOrWhiteSpace(column.HeaderText) ? "(unnamed column)" : column.HeaderText;
        }

        public DataGridColumn Column { get; }

        public string? Header { get; }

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
        /// Copies the column's state into the entry without writing back, raising change only when
        /// the two differ.
        /// </summary>
        public void SyncFromColumn()
        {
            if (_isChecked == Column.IsFrozen)
            {
                return;
            }

            _isChecked = Column.IsFrozen;
            OnPropertyChanged(nameof(IsChecked));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
