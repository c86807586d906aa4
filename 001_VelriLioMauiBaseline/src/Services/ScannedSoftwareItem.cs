namespace VelriLio.Maui.Baseline.Services;

/// <summary>
/// One software package as an ACAS scan reports it: its name and version, and the hosts that
/// report it when the provider knows them.
/// </summary>
public sealed record ScannedSoftwareItem(string Name, string Version, IReadOnlyList<string>? Hostnames = null);
