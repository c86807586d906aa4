/*
 * Code-behind for a ports page that pairs a data grid with a side drawer showing details of the
 * selected row. Selecting a row, while the view model's DrawerEnabled is true, has the view model
 * fill the drawer and then opens it by widening its grid column. The close button, a view-option
 * change, or DrawerEnabled turning false all go through HideDrawer. HideDrawer remembers a
 * user-resized width for the next opening and clears the grid selection.
 */
using CommunityToolkit.Mvvm.Input;
using System.Data;
using System.Diagnostics;

using NorleRia.ViewModels;
using VelriLio.Maui.DataGridKit.Behaviors;
using VelriLio.Maui.DataGridKit.Banding;
using VelriLio.Maui.DataGridKit.Commands;
using VelriLio.Maui.DataGridKit.ToolTips;
using Telerik.Maui.Controls.DataGrid;
using System.ComponentModel;

namespace NorleRia.Views;

public partial class PortsPage : ContentPage, INavigationSectionTarget
{
    /// <summary>
    /// Opening width for the drawer column. HideDrawer replaces it with the last absolute width of
    /// at least 300.
    /// </summary>
    private double _drawerWidth = 360;

    public PortsPage(PortsViewModel viewModel, PortsListViewModel listViewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        // The list tab binds to its own view model, separate from the page's.
        portsListView.BindingContext = listViewModel;
        viewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    /// <summary>Opens the tab whose header is <paramref name="section"/>, such as "Ports List".</summary>
    public void ShowSection(string section)
    {
        // Matches headers case-insensitively. With no match, the current tab stays selected.
        if (portsTabs.Items.FirstOrDefault(t => string.Equals(t.HeaderText, section, StringComparison.OrdinalIgnoreCase)) is { } tab)
            portsTabs.SelectedItem = tab;
    }

    // Picker / Switch handlers
    private void OnViewOptionChanged(object? sender, EventArgs e)
    {
        HideDrawer();
        GridCommands.ClearFilters(portsGrid);
    }

    // Grid selection → show drawer
    private void OnGridSelectionChanged(object? sender, DataGridSelectionChangedEventArgs e)
    {
        if (BindingContext is not PortsViewModel vm || !vm.DrawerEnabled)
        {
            return;
        }

        // Only the first newly added row is shown. A pure deselection adds no rows and returns
        // early.
        var row = e.AddedItems?.OfType<DataRowView>().FirstOrDefault();
        if (row is null)
        {
            return;
        }

        vm.PopulateDrawer(row);
        ShowDrawer();
    }

    // Close button
    private void OnCloseDrawerClicked(object sender, EventArgs e) => HideDrawer();

    // Re-hide if DrawerEnabled goes false externally
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PortsViewModel.DrawerEnabled)
            && BindingContext is PortsViewModel vm && !vm.DrawerEnabled)
        {
            HideDrawer();
        }
    }

    private void ShowDrawer()
    {
        // Skips reopening, so a new selection keeps the width the user dragged the drawer to.
        if (drawerPanel.IsVisible)
        {
            return;
        }

        drawerColumn.Width = new GridLength(_drawerWidth);
        drawerPanel.IsVisible = true;
    }

    private void HideDrawer()
    {
        // For example, a width of 420 is saved. A width of 0 or 250 keeps the previous value.
        if (drawerColumn.Width.IsAbsolute && drawerColumn.Width.Value >= 300)
        {
            _drawerWidth = drawerColumn.Width.Value;
        }
        drawerColumn.Width = new GridLength(0);
        drawerPanel.IsVisible = false;

        // The cleared selection adds no row, so it cannot reopen the drawer.
        if (portsGrid.SelectedItems.Count > 0)
        {
            portsGrid.SelectedItems.Clear();
        }
    }
}
