using System.ComponentModel;
using System.Data;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using NorleRia.ViewModels;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;
using VelriLio.Maui.DataGridKit.Toolbar;

namespace NorleRia.Views;

public partial class DashboardIavmTab : ContentView
{
    // Click-to-open side drawer (GridDetailDrawer).
    private readonly GridDetailDrawer _drawer;
    private DashboardViewModel _vm; // kept so the handler can be removed.

    public DashboardIavmTab()
    {
        InitializeComponent();
        // The drawer is given a width of 460.
        _drawer = new GridDetailDrawer(iavmDrawerColumn, iavmDrawer, iavmGrid, 460d);
        DashboardGrids.HookSeverityStyling(iavmGrid);
        // Turning the option off closes an open drawer at once.
        iavmToolbar.DetailsOnRowClickChanged += (_, on) => { if (!on) _drawer.Hide(); };
    }

    // Click a row in the grid to show that finding in the side drawer (when the toolbar's "details on row click"
    // option is on).
    void OnIavmSummarySelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
    {
        // Clicks do nothing while the toolbar option is off or no DashboardViewModel is bound.
        if (BindingContext is not DashboardViewModel vm || !iavmToolbar.DetailsOnRowClick) return;
        // Deselections or selections without a DataRowView leave the drawer unchanged.
        if (DashboardGrids.AddedRow(e) is not { } row) return;

        vm.PopulateIavmDrawer(row);
        _drawer.Show();
    }
    void OnCloseIavmDrawer(object sender, EventArgs e) => _drawer.Hide();
    async void OnCopyIavmDrawer(object sender, EventArgs e)
    {
        if (BindingContext is DashboardViewModel vm)
        {
            await Clipboard.Default.SetTextAsync(vm.BuildIavmDrawerText());
            await DashboardGrids.FlashCopied(sender);
        }
    }

    // Re-apply the card filter when the bound VM changes or its IavmFilter changes.
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Unsubscribing from the previous model first keeps an old view model from driving this
        // grid or holding the view.
        if (_vm != null) _vm.PropertyChanged -= OnViewModelPropertyChanged;
        _vm = BindingContext as DashboardViewModel;
        // Applying at once brings the grid in line with the new model's current filter.
        if (_vm != null) { _vm.PropertyChanged += OnViewModelPropertyChanged; ApplyCardFilter(); }
    }
    void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    { if (e.PropertyName == nameof(DashboardViewModel.IavmFilter)) ApplyCardFilter(); }

    // Filter the IAVM-summary grid by the clicked status card ("" = show all).
    void ApplyCardFilter() => DashboardGrids.ApplyCardFilter<IavmCardFilter>(
        iavmGrid, _vm?.IavmFilter, k => new IavmCardFilter(k));

    // Passes rows whose External Reference starts with the card's key.
    sealed class IavmCardFilter(string key) : Telerik.Maui.Controls.Data.IFilter
    {
        /// <summary>
        /// Items that are not DataRowView always pass. A table without an "External Reference"
        /// column compares "" against the key, so only an empty key would pass; the key is never
        /// empty here, since empty keys add no filter. Leading spaces are ignored; matching is
        /// case-insensitive.
        /// </summary>
        public bool PassesFilter(object item) =>
            item is not DataRowView row || (row.Row.Table.Columns.Contains("External Reference") ? row["External Reference"]?.ToString() ?? "" : "")
                .TrimStart().StartsWith(key, StringComparison.OrdinalIgnoreCase);
    }
}
