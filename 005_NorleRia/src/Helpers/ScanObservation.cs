namespace NorleRia.Helpers;

/// <summary>One scan file as observed: its report name, the hosts it covers and the plugins that
/// reported findings in it. Immutable.</summary>
public sealed record ScanObservation(
    string FilePath,
    string ReportName,
    IReadOnlyList<HostObservation> Hosts,
    IReadOnlyDictionary<string, ObservedPlugin> Plugins);
