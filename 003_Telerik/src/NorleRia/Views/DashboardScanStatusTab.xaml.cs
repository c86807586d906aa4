/*
 * A dashboard tab that shows scan status in a grid with a side detail drawer and summary-card
 * filtering. When a row is selected and the toolbar's details-on-row-click option is on, the view
 * model fills the drawer data and the drawer opens. Switching that option off hides the drawer.
 * The tab tracks its bound view model and re-applies the card filter whenever ScanStatusFilter
 * changes.
 */
using System.ComponentModel;
using System.Data;
using NorleRia.ViewModels;
using Telerik.Maui.Controls.DataGrid;

namespace NorleRia.Views;

/// <summary>
/// Scan Status tab of the dashboard.
/// </summary>
public partial class DashboardScanStatusTab : ContentView
{
    // Click-to-open side drawer for the host's scan status.
    private readonly GridDetailDrawer _drawer;
    /// <summary>
    /// The view model currently subscribed to, kept so its PropertyChanged handler can be detached
    /// when the binding context changes.
    /// </summary>
    private DashboardViewModel? _vm;

    public DashboardScanStatusTab()
    {
        InitializeComponent();
        _drawer = new GridDetailDrawer(scanStatusDrawerColumn, scanStatusDrawer, scanStatusGrid, 460d);
        DashboardGrids.HookSeverityStyling(scanStatusGrid);
        scanStatusToolbar.DetailsOnRowClickChanged += (_, on) => { if (!on) _drawer.Hide(); };
    }

    /// <summary>Shows the drawer for <paramref name="row"/>; the view model's drawer data is filled first by the caller.</summary>
    public void OpenRow(DataRowView row) => _drawer.Show();

    public void HideDrawer() => _drawer.Hide();

    private void OnScanStatusSelectionChanged(object? sender, DataGridSelectionChangedEventArgs e)
    {
        // Selection does nothing without a bound dashboard view model or with the toolbar's
        // details option off.
        if (BindingContext is not DashboardViewModel vm || !scanStatusToolbar.DetailsOnRowClick) return;
        if (DashboardGrids.AddedRow(e) is not { } row) return;
        // Drawer data must be filled before OpenRow, because OpenRow only shows the drawer.
        vm.PopulateScanStatusDrawer(row);
        OpenRow(row);
    }

    private void OnCloseScanStatusDrawer(object? sender, EventArgs e) => HideDrawer();

    private async void OnCopyScanStatusDrawer(object? sender, EventArgs e)
    {
        if (BindingContext is DashboardViewModel vm)
        {
            await Clipboard.Default.SetTextAsync(vm.BuildScanStatusDrawerText());
            await DashboardGrids.FlashCopied(sender!);
        }
    }

    // Re-apply the card filter when the bound VM changes or its ScanStatusFilter changes.
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Detaching from the previous view model stops a replaced view model from still
        // re-filtering this grid.
        if (_vm != null) _vm.PropertyChanged -= OnViewModelPropertyChanged;
        _vm = BindingContext as DashboardViewModel;
        // Filtering at once applies the new view model's current ScanStatusFilter without waiting
        // for a change.
        if (_vm != null) { _vm.PropertyChanged += OnViewModelPropertyChanged; ApplyCardFilter(); }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    { if (e.PropertyName == nameof(DashboardViewModel.ScanStatusFilter)) ApplyCardFilter(); }

    /// <summary>
    /// With no bound view model, an empty key is passed.
    /// </summary>
    private void ApplyCardFilter() => DashboardGrids.ApplyCardFilter<ScanStatusCardFilter>(
        scanStatusGrid, _vm?.ScanStatusFilter ?? "", k => new ScanStatusCardFilter(k));

    /// <summary>
    /// Card-tap filter predicate.
    /// </summary>
    private sealed class ScanStatusCardFilter : global::Telerik.Maui.Controls.Data.IFilter
    {
        string _key;
        
        public ScanStatusCardFilter(string key) => _key = key;
        
        public bool PassesFilter(object item)
        {
            // Items that are not DataRowView always pass.
            if (item is not global::System.Data.DataRowView drv) return true;
            var table = drv.Row.Table;
            // A missing column reads as empty, so the row counts as NonCredentialed and, for
            // status, as Other.
            var credField = table.Columns.Contains("Credentialed Scan") ? (drv["Credentialed Scan"]?.ToString() ?? string.Empty) : string.Empty;
            var statusField = (table.Columns.Contains("Scan Status") ? (drv["Scan Status"]?.ToString() ?? string.Empty) : string.Empty).TrimStart();
            // Only "true" in any case, with surrounding spaces allowed, counts: " TRUE " gives
            // true, while "yes" gives false.
            bool isTrue = string.Equals(credField.Trim(), "true", global::System.StringComparison.OrdinalIgnoreCase);
            bool isGood = statusField.StartsWith("Good", global::System.StringComparison.OrdinalIgnoreCase);
            bool isBad = statusField.StartsWith("Bad", global::System.StringComparison.OrdinalIgnoreCase);
            // Any unrecognised key, including the empty one, lets every row through.
            return _key switch
            {
                "Credentialed" => isTrue,
                "NonCredentialed" => !isTrue,
                "Good" => isGood,
                "Bad" => isBad,
                "Other" => !isGood && !isBad,
                _ => true,
            };
        }
    }
}
