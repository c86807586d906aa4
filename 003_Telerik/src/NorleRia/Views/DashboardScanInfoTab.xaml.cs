using System.Data;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using NorleRia.ViewModels;
using Telerik.Maui.Controls.DataGrid;

namespace NorleRia.Views;

/// <summary>
/// Code-behind for <see cref="DashboardScanInfoTab"/>. Owns the <see cref="GridDetailDrawer"/> for the
/// scan-info grid, which shows the selected scan's full details beside the grid's condensed columns.
/// </summary>
public partial class DashboardScanInfoTab : ContentView
{
    private readonly GridDetailDrawer _drawer;

    public DashboardScanInfoTab()
    {
        InitializeComponent();

        // The drawer starts hidden in a zero-width column; 460 is its width once shown.
        _drawer = new GridDetailDrawer(scanInfoDrawerColumn, scanInfoDrawer, scanInfoGrid, 460);
        DashboardGrids.HookSeverityStyling(scanInfoGrid);

        // Turning the toolbar's details switch off closes the pane.
        scanInfoToolbar.DetailsOnRowClickChanged += (_, on) => { if (!on) _drawer.Hide(); };
    }

    private void OnScanInfoSelectionChanged(object? sender, DataGridSelectionChangedEventArgs e)
    {
        // The pane opens only while the toolbar's details switch is on; with no view model bound
        // there is nothing to populate.
        if (BindingContext is not DashboardViewModel vm || !scanInfoToolbar.DetailsOnRowClick)
            return;

        DataRowView? row = DashboardGrids.AddedRow(e);
        // A null row means nothing was added to the selection, as when a row is deselected, so the
        // pane stays as it is.
        if (row == null)
            return;

        // Populate before showing so the pane never opens with the previous scan's details.
        vm.PopulateScanInfoDrawer(row);
        _drawer.Show();
    }

    private void OnCloseScanInfoDrawer(object? sender, EventArgs e) => _drawer.Hide();

    private async void OnCopyScanInfoDrawer(object? sender, EventArgs e)
    {
        if (BindingContext is DashboardViewModel vm)
        {
            await Clipboard.Default.SetTextAsync(vm.BuildScanInfoDrawerText());
            await DashboardGrids.FlashCopied(sender);
        }
    }
}
