namespace VelriLio.Maui.DataGridKit.Selection;

/// <summary>Keyboard state a grid's click handlers consult.</summary>
public static class GridInput
{
    /// <summary>
    /// True while Shift is held, so a click extends the selection instead of opening a row. Only a
    /// desktop platform head reports keys; this build has none, so no key is ever down.
    /// </summary>
    public static bool IsShiftPressed() => false;
}
