using NorleRia.i18n;
using Microsoft.Maui.Controls;
using Microsoft.UI.Xaml.Data;
using NorleRia.ViewModels;
using NorleRia.Windows;
using VelriLio.Maui.DataGridKit.Controls;
using System.Data;
using Telerik.Maui.Controls;
#if WINDOWS
using NorleRia.Platforms.Windows;
#endif
namespace NorleRia.Views;

/// <summary>Code-behind for DashboardPage.xaml.</summary>
public partial class DashboardPage : ContentPage
{
    public DashboardPage(DashboardViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        DeferredTabs.Apply(dashTabs);
        RegisterTourActions();
    }

    /// <summary>Walkthrough hooks: switch/open panes and collapse the session drawer on
    /// the action's teardown. Drawers are overlays (not tabs), so OpenHost realizes the
    /// scan-status tab and shows it; CloseHost always collapses the session drawer so a
    /// pane never outlives its step.</summary>
    void RegisterTourActions()
    {
        Tours.TourServices.RegisterAction("dashboard.showTab", header =>
        {
            var tab = dashTabs.Items.FirstOrDefault(i =>
                string.Equals(i.HeaderText, header, StringComparison.OrdinalIgnoreCase));
            if (tab != null) dashTabs.SelectedItem = tab;
        });
        Tours.TourServices.RegisterAction("dashboard.openHost", host =>
        {
            if (BindingContext is not DashboardViewModel vm || vm.ScanStatusView is not { } view) return;
            var row = view.Cast<DataRowView>()
                .FirstOrDefault(r => string.Equals(r["Host"]?.ToString(), host, StringComparison.OrdinalIgnoreCase))
                    ?? view.Cast<DataRowView>().FirstOrDefault();
            if (row is null) return;
            if (scanStatusTab.Realize() is not DashboardScanStatusTab tab) return;
            vm.PopulateScanStatusDrawer(row);
            tab.OpenRow(row);
        });
        Tours.TourServices.RegisterAction("dashboard.closeHost", _ => HideScanStatusDrawer());
        Tours.TourServices.SessionEnding += HideScanStatusDrawer;
    }

    // Hides the drawer without realizing the tab — a never-built tab has no drawer.
    void HideScanStatusDrawer() => scanStatusTab.Built<DashboardScanStatusTab>()?.HideDrawer();
}
