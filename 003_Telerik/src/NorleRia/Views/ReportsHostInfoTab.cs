using NorleRia.ViewModels;
using Telerik.Maui.Controls.DataGrid;

namespace NorleRia.Views;

/// <summary>Reports Host information tab — a data grid of the Nessus host details (hostname,
/// field and value per row), with the shared click-to-detail drawer.</summary>
public partial class ReportsHostInfoTab : ContentView
{
    /// <summary>Slides the host-info drawer.</summary>
    private readonly GridDetailDrawer _drawer;

    public ReportsHostInfoTab()
    {
        InitializeComponent();
        // Takes the drawer column, the drawer border and the grid from the XAML, so it must run
        // after InitializeComponent. 400 is the drawer width in device units.
        _drawer = new GridDetailDrawer(hostInfoDrawerColumn, hostInfoDrawer, hostInfoGrid, 400);
        // Toggling Details on click off dismisses the panel if it is showing.
        hostInfoToolbar.DetailsOnRowClickChanged += (_, on) => { if (!on) _drawer.Hide(); };
    }

    /// <summary>Single-click selection (when Details on Click is on) shows the host-info drawer.</summary>
    private void OnHostInfoSelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
    {
        // Selection still changes while Details on Click is off; only the panel stays shut.
        if (BindingContext is not ReportsViewModel vm || !hostInfoToolbar.DetailsOnRowClick) return;
        // A deselection adds no row, so there is nothing to show and the panel keeps its contents.
        if (DashboardGrids.AddedRow(e) is not { } row) return;
        vm.PopulateHostInfoDrawer(row);
        _drawer.Show();
    }

    private void OnCloseHostInfoDrawer(object sender, EventArgs e) => _drawer.Hide();

    /// <summary>
    /// async void because it is an event handler.
    /// </summary>
    private async void OnCopyHostInfoDrawer(object sender, EventArgs e)
    {
        if (BindingContext is ReportsViewModel vm)
        {
            await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(vm.BuildHostInfoDrawerText());
            await DashboardGrids.FlashCopied(sender);
        }
    }
}
