namespace VelriLio.Maui.EmassKit.Models;

/// <summary>A dashboard card's state. The aliases name the same colours in the screens' words.</summary>
public enum DashboardState
{
    None,
    Good,
    Warning,
    Bad,
    Ok = Good,
    Compliant = Good,
    NotCompliant = Bad,
    Uploaded = Good,
    Generated = Warning,
}

/// <summary>Where a new item's Date Identified comes from; the order follows DateIdentifiedSources.</summary>
public enum DateIdentifiedSource
{
    /// <summary>Left blank ("Blank").</summary>
    StartDateTime,
    FirstIdentified,
    ScanDate,
}

/// <summary>What an update row does to the POA&amp;M.</summary>
public enum PoamUpdateAction
{
    Add,
    Update,
    Close,
    /// <summary>An existing item kept as it is.</summary>
    Keep,
    New = Add,
}
