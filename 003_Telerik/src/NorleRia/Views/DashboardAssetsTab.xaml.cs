/*
 * Loads the assets tab's XAML, then hands its grid to DashboardGrids.
 */
namespace NorleRia.Views;

public partial class DashboardAssetsTab : ContentView
{
    public DashboardAssetsTab()
    {
        InitializeComponent();
        // Must follow InitializeComponent, which assigns the assetGrid field.
        DashboardGrids.HookSeverityStyling(assetGrid);
    }
}
