namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Which rule decided a Controls/APs value.
/// </summary>
public enum ControlRule
{
    /// <summary>
    /// As member zero, this is the value of an unset ControlRule.
    /// </summary>
    InvalidEntry,

    ControlIsAp,

    PatchControls,

    UnsupportedControls,

    ExtendedSupport,
}
