namespace NorleRia.Views;

public partial class AnalyzeDrawerView : ContentView
{
    public AnalyzeDrawerView()
    {
        InitializeComponent();
    }

    /// <summary>Raised when the user clicks the drawer's close button.</summary>
    public event EventHandler? CloseRequested;

    /// <summary>
    /// Exposes the named tab control so callers can select or inspect tabs without reaching into
    /// the XAML.
    /// </summary>
    public Telerik.Maui.Controls.RadTabView Tabs => drawerTabs;

    /// <summary>
    /// Sends EventArgs.Empty with this view as sender; nothing fires if no handler is attached.
    /// </summary>
    private void OnCloseClicked(object? sender, EventArgs e) =>
        CloseRequested?.Invoke(this, EventArgs.Empty);
}
