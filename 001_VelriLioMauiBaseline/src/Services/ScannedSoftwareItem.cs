namespace VelriLio.Maui.Baseline.Services;

/// <summary>
/// One software package as an ACAS scan reports it: its name and version.
/// </summary>
public sealed record ScannedSoftwareItem(string Name, string Version);
