namespace NorleRia.Helpers;

/// <summary>
/// Per-host slice of a parsed Nessus scan consumed by the upload coverage analysis.
///
/// PluginIds is the set of all plugin IDs seen on the host.
///
/// Findings is keyed by plugin id and carries the severity, plugin name and
/// plugin output of each captured finding.
///
/// Software carries one row per discovered installed application, or null when
/// none was supplied.
/// </summary>
public sealed record CoverageHostInput(
    string Hostname,
    string Ip,
    string Os,
    bool? Credentialed,
    IReadOnlySet<string> PluginIds,
    IReadOnlyDictionary<string, CoverageFinding> Findings,
    IReadOnlyList<CoverageSoftware>? Software = null);

/// <summary>
/// Single finding captured for a host.
/// </summary>
public sealed record CoverageFinding(string Severity, string PluginName, string PluginOutput);

/// <summary>
/// One installed-software row for a host: name, version and the id of the scanner
/// plugin that reported it. <see cref="PluginId"/> defaults to empty.
/// </summary>
public sealed record CoverageSoftware(string Name, string Version, string PluginId = "");
