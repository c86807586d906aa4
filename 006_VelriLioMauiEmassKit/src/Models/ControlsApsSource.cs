namespace VelriLio.Maui.EmassKit.Models;

/// <summary>
/// Where Export's ControlsAps cell comes from.
/// </summary>
public enum ControlsApsSource
{
    /// <summary>
    /// As member zero, this is the value of an unset ControlsApsSource.
    /// </summary>
    DefaultAps,
    Traceability,
}
