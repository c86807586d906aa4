using VelriLio.Maui.DataGridKit.Selection;
using VelriLio.Maui.DataGridKit.Toolbar;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.Baseline.Views;

/// <summary>
/// Toolbar Eye-toggle drawer + row-click auto-open for the baseline
/// editor's right-side drawer hosting the create / edit form.
///
/// This drawer is concerned only with visibility + grid-selection routing;
/// opening and closing the form itself is delegated to the supplied callbacks.
/// </summary>
internal sealed class EditorGridDrawer
{
    // Class-level cache so the drawer pane keeps its last-used width across
    // open/close cycles within a session.
    private static double s_width = 420;

    private readonly RadDataGrid      _grid;
    private readonly DataGridToolbar  _toolbar;
    private readonly ColumnDefinition _column;
    private readonly VisualElement    _panel;
    private readonly Action<object>   _open;

    private bool _handlingSelection;

    public EditorGridDrawer(
        RadDataGrid      grid,
        DataGridToolbar  toolbar,
        ColumnDefinition column,
        VisualElement    panel,
        Action<object>   open,
        Action           close)
    {
        _grid    = grid;
        _toolbar = toolbar;
        _column  = column;
        _panel   = panel;
        _open    = open;

        // Eye-toggle off closes the drawer in one click.
        toolbar.DetailsOnRowClickChanged += (_, on) => { if (!on) close(); };
    }

    // The toolbar's "show details on row click" toggle decides whether a
    // row click auto-opens the drawer.

    public void Attach()
    {
        _grid.SelectionChanged += OnSelectionChanged;
    }

    public void Detach()
    {
        _grid.SelectionChanged -= OnSelectionChanged;
    }

    public void SetOpen(bool open)
    {
        if (open)
        {
            // Reopens at the width cached by the last close, or 420 before any close.
            _column.Width = new GridLength(s_width);
            _panel.IsVisible = true;
        }
        else
        {
            // Must read the width before it is set to zero below, or the drag-resized width would
            // be lost.
            RememberWidth(_column.Width);
            _column.Width = new GridLength(0);
            _panel.IsVisible = false;
            // Clearing the selection on close lets a later click on the same row raise a selection
            // change and reopen the form.
            ClearSelection();
        }
    }

    // ── Selection routing (row click) ──────────────────────────────────────

    private void OnSelectionChanged(object? sender, DataGridSelectionChangedEventArgs e)
    {
        // Set while this class opens the form or clears the grid selection itself, so selection
        // changes raised by those calls are ignored instead of reopening the form.
        if (_handlingSelection)
            return;

        // Selections made while Shift is held don't open the editor.
        if (GridInput.IsShiftPressed())
            return;

        if (!_toolbar.DetailsOnRowClick)
            return;

        // Only the first added item opens the form when several rows are added at once.
        var pickedRow = e.AddedItems?.OfType<object>().FirstOrDefault();
        if (pickedRow is null)
            return; // nothing added — clearing selection

        _handlingSelection = true;
        try
        {
            _open(pickedRow);
        }
        finally
        {
            _handlingSelection = false;
        }
    }

    private void ClearSelection()
    {
        // Skips the clear when nothing is selected, so no selection event is raised.
        if (_grid.SelectedItems?.Count > 0)
        {
            _handlingSelection = true;
            try   { _grid.SelectedItems.Clear(); }
            finally { _handlingSelection = false; }
        }
    }

    private static void RememberWidth(GridLength width)
    {
        // Only a fixed width of at least 280 replaces the cached one, so a collapsed, star or auto
        // column never becomes the reopen width; differences of half a unit or less are ignored.
        if (width.IsAbsolute && width.Value >= 280 && Math.Abs(width.Value - s_width) > 0.5)
            s_width = width.Value;
    }
}
