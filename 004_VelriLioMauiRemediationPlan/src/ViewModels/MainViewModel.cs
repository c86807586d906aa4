namespace VelriLio.Maui.RemediationPlan.ViewModels;

/// <summary>
/// Event data for a change to the set of loaded plans.
/// </summary>
public sealed class PlansChangedEventArgs : EventArgs
{
    /// <summary>
    /// Pass false only when the change touches status alone.
    /// </summary>
    public PlansChangedEventArgs(bool structural) => Structural = structural;

    /// <summary>False when the change was status-only.</summary>
    public bool Structural { get; }
}

/// <summary>
/// Display-only row for the field-detail drawer: a column's name and its current value.
/// </summary>
public sealed class DrawerInfoField
{
    public DrawerInfoField(string name, string value)
    {
        Name = name;
        Value = value;
    }

    public string Name { get; }
    public string Value { get; }

    /// <summary>True when the value is long or spans several lines.</summary>
    public bool IsWide => Value.Length > 60 || Value.Contains('\n');
}
