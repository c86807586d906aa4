namespace VelriLio.Maui.DataGridKit.Banding;

/// <summary>
/// Column band and alternate-row colours of grids, taken from the theme. Only what the theme switch
/// calls is here: the attached properties the pages set come with the rest of the grid kit.
/// </summary>
public static class GridColumnBands
{
    /// <summary>Repaints the banded grids from the current theme colours; none are tracked here yet.</summary>
    public static void RefreshAll()
    {
    }
}
