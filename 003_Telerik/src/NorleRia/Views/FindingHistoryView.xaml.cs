using CommunityToolkit.Mvvm.Input;
using System.Data;
using System.Linq;
using NorleRia.ViewModels;
using Telerik.Maui.Controls.DataGrid;

namespace NorleRia.Views;
using Microsoft.Extensions.DependencyInjection; // GetService
using Microsoft.Maui.Controls;                   // ContentView, RowDefinition, ColumnDefinition, BindableProperty
using Telerik.Maui.Controls;

public partial class FindingHistoryView : ContentView
{
    public FindingHistoryView()
    {
        InitializeComponent();
        Loaded += OnViewLoaded;
    }

    private void OnViewLoaded(object? sender, EventArgs e)
    {
        // A binding context already set by a parent is kept; the service container is consulted
        // only when none is present.
        if (BindingContext is FindingHistoryViewModel) return;
        // The handler's services exist only once the view is loaded, which is why this runs here
        // rather than in the constructor.
        if (Handler?.MauiContext?.Services?.GetService<FindingHistoryViewModel>() is { } vm)
        {
            BindingContext = vm;
        }
    }

    private void OnScanSelectionChanged(object? sender, DataGridSelectionChangedEventArgs e)
    {
        if (BindingContext is not FindingHistoryViewModel vm)
            return;

        // Only the first selected row counts; with no selection the id becomes null and the name
        // empty.
        var row = scansGrid.SelectedItems
            .OfType<DataRowView>()
            .FirstOrDefault();

        vm.SelectedScanId = row?["Scan ID"] as string;
        vm.SelectedScanName = row?["File"] as string ?? string.Empty;
    }
}

/// <summary>
/// Slides a detail panel into / out of a column of a Grid.
/// Column is set to 0 when hidden so the collapsed panel takes no space.
/// </summary>
internal sealed class GridDetailDrawer
{
    private readonly ColumnDefinition _column;
    private readonly View _drawer;
    private readonly RadDataGrid _grid;
    private double _width;

    public GridDetailDrawer(
        ColumnDefinition column,
        View drawer,
        RadDataGrid grid,
        double width = 460)
    {
        _column = column;
        _drawer = drawer;
        _grid   = grid;
        _width  = width;
    }

    public void Show()
    {
        // Calling Show while already visible leaves the current width untouched.
        if (_drawer.IsVisible) return;
        _column.Width = new GridLength(_width);
        _drawer.IsVisible = true;
    }

    public void Hide()
    {
        // Only an absolute width of at least 300 is remembered for the next Show. A narrower width
        // or a star width keeps the previous value.
        if (_column.Width.IsAbsolute && _column.Width.Value >= 300)
            _width = _column.Width.Value;
        _column.Width = new GridLength(0);
        _drawer.IsVisible = false;
        if (_grid.SelectedItems.Count > 0)
            _grid.SelectedItems.Clear();
    }
}
