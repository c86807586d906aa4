namespace VelriLio.Maui.Baseline.Views;

/// <summary>
/// Reusable shared editor view for baseline editor scenarios.
/// Drop this view anywhere by declaring
/// <c>xmlns:baseline="clr-namespace:VelriLio.Maui.Baseline.Views;assembly=VelriLio.Maui.Baseline"</c>
/// and writing <c>&lt;baseline:BaselineEditorView /&gt;</c>.
/// </summary>
public partial class BaselineEditorView : Microsoft.Maui.Controls.ContentView
{
}
