namespace VelriLio.Maui.DataGridKit.Behaviors;

/// <summary>
/// Marks a grid whose group expand/collapse state is kept when its rows are regrouped or refreshed
/// (set by the app's NessusDataGridStyle).
/// </summary>
public static class GridGroupState
{
    public static readonly BindableProperty PreserveExpandedProperty =
        BindableProperty.CreateAttached("PreserveExpanded", typeof(bool), typeof(GridGroupState), false);

    public static bool GetPreserveExpanded(BindableObject grid) => (bool)grid.GetValue(PreserveExpandedProperty);
    public static void SetPreserveExpanded(BindableObject grid, bool value) => grid.SetValue(PreserveExpandedProperty, value);
}
