namespace VelriLio.Maui.EmassKit.Views;

/// <summary>
/// View for exporting Test Results reports.
/// </summary>
public partial class TrExportView : ContentView
{
    /// <summary>
    /// Nested private and sealed, so only TrExportView can see it.
    /// </summary>
    private sealed class du
    {
    }
}
