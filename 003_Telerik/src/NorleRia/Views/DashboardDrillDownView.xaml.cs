/*
 * Builds the drill-down content from its XAML and applies severity styling to its grid.
 */
using NorleRia.ViewModels;
using Microsoft.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;

namespace NorleRia.Views;

public partial class DashboardDrillDownView : ContentView
{
    public DashboardDrillDownView()
    {
        InitializeComponent();
        // Must follow InitializeComponent, which creates drillGrid.
        DashboardGrids.HookSeverityStyling(drillGrid);
    }
}
