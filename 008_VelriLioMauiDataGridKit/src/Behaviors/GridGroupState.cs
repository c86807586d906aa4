namespace VelriLio.Maui.DataGridKit.Behaviors;

/// <summary>
/// Asks a grid to keep each group's expanded or collapsed state when its rows are refreshed. The
/// grid keeps that state itself; the flag is read by the grid's group headers.
/// </summary>
public static class GridGroupState
{
    public static readonly BindableProperty PreserveExpandedProperty = BindableProperty.CreateAttached(
        "PreserveExpanded", typeof(bool), typeof(GridGroupState), false);

    public static bool GetPreserveExpanded(BindableObject view) => (bool)view.GetValue(PreserveExpandedProperty);
    public static void SetPreserveExpanded(BindableObject view, bool value) => view.SetValue(PreserveExpandedProperty, value);
}
