using Microsoft.Maui.Controls;
using NorleRia.Tours;
using NorleRia.ViewModels;
using VelriLio.Maui.DataGridKit.Controls;
using Telerik.Maui.Controls;

namespace NorleRia.Views;

public partial class DashboardPage : ContentPage
{
    /// <summary>
    /// Each dashboard tab lives in a <see cref="LazyView"/>, so its content is built
    /// only when the tab is first visited. The drill-down overlay's content is created
    /// each time a drill-down opens.
    /// </summary>
    public DashboardPage(DashboardViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        DeferredTabs.Apply(dashTabs);
        RegisterTourActions();
        viewModel.DashboardTabRequested += ShowTab;
        viewModel.DrillDownOpening += () => drillDownOverlay.DialogContent = new DashboardDrillDownView();
        summaryCards.Content = BuildSummaryCards();
        OutlineCardsOnHover();
    }

    /// <summary>Outlines each KPI card while the pointer is over it by switching
    /// its Border.Stroke between the primary and the border color resources.</summary>
    private void OutlineCardsOnHover()
    {
        // Runs once, from the constructor, so only "kpi" cards already in the tree at that point
        // get the hover outline.
        foreach (var card in summaryCards.GetVisualTreeDescendants().OfType<Border>()
                     .Where(b => b.StyleClass?.Contains("kpi") == true))
        {
            var hover = new PointerGestureRecognizer();
            // A dynamic resource keeps the stroke following the resource if its value changes
            // later.
            hover.PointerEntered += (_, _) => card.SetDynamicResource(Border.StrokeProperty, "RadPrimaryColor");
            hover.PointerExited += (_, _) => card.SetDynamicResource(Border.StrokeProperty, "RadBorderColor");
            card.GestureRecognizers.Add(hover);
        }
    }

    private void ShowTab(string header)
    {
        var item = dashTabs.Items.FirstOrDefault(i =>
            string.Equals(i.HeaderText, header, StringComparison.OrdinalIgnoreCase));
        // An unknown header leaves the selection unchanged.
        if (item is not null) dashTabs.SelectedItem = item;
    }

    private void RegisterTourActions()
    {
        TourServices.RegisterAction("dashboard.showTab", header =>
        {
            var item = dashTabs.Items.FirstOrDefault(i =>
                string.Equals(i.HeaderText, header, StringComparison.OrdinalIgnoreCase));
            if (item is not null) dashTabs.SelectedItem = item;
        });
        TourServices.RegisterAction("dashboard.openHost", host =>
        {
            if (BindingContext is not DashboardViewModel vm || vm.ScanStatusView is not { } view) return;
            // Matches the host name case-insensitively; when no row matches, the first row is
            // used, so the step still opens a drawer whenever the view has any rows.
            var row = view.Cast<System.Data.DataRowView>()
                          .FirstOrDefault(r => string.Equals(r["Host"]?.ToString(), host,
                              StringComparison.OrdinalIgnoreCase))
                      ?? view.Cast<System.Data.DataRowView>().FirstOrDefault();
            // The Scan Status tab must be loaded to open its drawer.
            if (row is null || scanStatusTab.Realize() is not DashboardScanStatusTab scanStatus) return;
            // The view model's drawer data is filled before the row is opened, so the drawer shows
            // this row.
            vm.PopulateScanStatusDrawer(row);
            scanStatus.OpenRow(row);
        });
        TourServices.RegisterAction("dashboard.closeHost", _ => HideScanStatusDrawer());
        // Selects the matching Scan Status filter; it is cleared again when the
        // tour session ends.
        TourServices.RegisterAction("dashboard.scanStatusFilter", key =>
        {
            // A null or empty key leaves the current filter unchanged.
            if (BindingContext is DashboardViewModel vm && !string.IsNullOrEmpty(key))
                vm.ScanStatusFilter = key;
        });
        // Close the Host Details drawer and clear the filter when the tour session ends.
        TourServices.SessionEnding += HideScanStatusDrawer;
        TourServices.SessionEnding += () =>
        {
            if (BindingContext is DashboardViewModel vm) vm.ScanStatusFilter = null;
        };
    }

    /// <summary>
    /// Does nothing when the Scan Status tab's content has not been built.
    /// </summary>
    private void HideScanStatusDrawer() =>
        scanStatusTab.Built<DashboardScanStatusTab>()?.HideDrawer();
}
