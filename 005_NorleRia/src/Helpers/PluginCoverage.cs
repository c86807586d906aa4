using CommunityToolkit.Mvvm.ComponentModel;

namespace NorleRia.Helpers;

/// <summary>
/// One presence check as saved: what to look for (plugin IDs or software names), whether hosts
/// should or should not have it, and which hosts count.
/// </summary>
public sealed record CoverageCheck(
    string Name = "",
    string MatchType = PluginCoverage.MatchPlugins,
    string Items = "",
    string Expectation = PluginCoverage.ShouldHave,
    string HostPasses = PluginCoverage.EveryItem,
    string Scope = PluginCoverage.AllHosts,
    string AnchorPluginIds = "",
    string OsIncludes = "",
    string OsExcludes = "",
    bool CredentialedOnly = false);

/// <summary>
/// The presence check over the loaded hosts (<see cref="CoverageHostInput"/>): one row per host in
/// scope and item, with the item's status and the host's pass or fail.
/// </summary>
public static partial class PluginCoverage
{
    public const string MatchPlugins = "Plugin IDs";
    public const string MatchSoftware = "Software names";
    public const string ShouldHave = "Should be installed";
    public const string ShouldNotHave = "Should NOT be installed";
    public const string EveryItem = "Every item is found";
    public const string AnyItem = "Any one item is found";
    public const string AllHosts = "All hosts";
    public const string WindowsScope = "Credentialed Windows (plugin 20811)";
    public const string UnixScope = "Credentialed Linux/Unix (plugin 22869)";
    public const string CustomScope = "Hosts with anchor plugin IDs";

    public const string Present = "Present";
    public const string Missing = "Missing";
    public const string Unverifiable = "Unverifiable";
    public const string NotNeeded = "Not needed";
    public const string Pass = "Pass";
    public const string Fail = "Fail";

    /// <summary>One host and item of a check.</summary>
    public sealed partial class Row : ObservableObject
    {
        public string Hostname { get; init; } = "";
        public string Ip { get; init; } = "";
        public string Os { get; init; } = "";
        public string Item { get; init; } = "";
        /// <summary>Present, Missing, Unverifiable (not found on a host scanned without credentials) or Not needed.</summary>
        public string Status { get; init; } = "";
        /// <summary>The host's result: Pass or Fail.</summary>
        public string HostStatus { get; init; } = "";
        /// <summary>True when this item is why its host fails.</summary>
        public bool Flagged { get; init; }
        [ObservableProperty] private string _identifiedBy = "";
        [ObservableProperty] private string _severity = "";
        [ObservableProperty] private string _pluginName = "";
        [ObservableProperty] private string _pluginOutput = "";
    }

    /// <summary>The check's items: plugin IDs or software names, split at commas, semicolons and line breaks.</summary>
    public static List<string> Terms(string? items) =>
        (items ?? "").Split([',', ';', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>True when the host counts for the check: scope, OS includes and excludes, credentialed only.</summary>
    public static bool InScope(CoverageHostInput host, CoverageCheck check)
    {
        var anchors = check.Scope switch
        {
            WindowsScope => ["20811"],
            UnixScope => ["22869"],
            CustomScope => Terms(check.AnchorPluginIds),
            _ => null,
        };
        if (anchors is not null && !anchors.Any(host.PluginIds.Contains))
            return false;
        var includes = Terms(check.OsIncludes);
        if (includes.Count > 0 && !includes.Any(t => host.Os.Contains(t, StringComparison.OrdinalIgnoreCase)))
            return false;
        if (Terms(check.OsExcludes).Any(t => host.Os.Contains(t, StringComparison.OrdinalIgnoreCase)))
            return false;
        return !check.CredentialedOnly || host.Credentialed == true;
    }

    /// <summary>The rows of the check over <paramref name="hosts"/>; none while the check has no items.</summary>
    public static List<Row> Evaluate(IEnumerable<CoverageHostInput> hosts, CoverageCheck check)
    {
        var terms = Terms(check.Items);
        var rows = new List<Row>();
        if (terms.Count == 0)
            return rows;
        var software = check.MatchType == MatchSoftware;
        foreach (var host in hosts.Where(h => InScope(h, check)))
        {
            var found = terms.ToDictionary(t => t, t => software
                ? host.Software?.FirstOrDefault(s => s.Name.Contains(t, StringComparison.OrdinalIgnoreCase)) is { } s ? s.Name + (s.Version.Length > 0 ? " " + s.Version : "") : null
                : host.PluginIds.Contains(t) ? t : null);
            var anyFound = found.Values.Any(v => v is not null);
            var pass = check.Expectation == ShouldNotHave
                ? !anyFound
                : check.HostPasses == AnyItem ? anyFound : found.Values.All(v => v is not null);
            foreach (var term in terms)
            {
                var hit = found[term];
                var status = hit is not null ? Present
                    : check.Expectation != ShouldNotHave && check.HostPasses == AnyItem && anyFound ? NotNeeded
                    : host.Credentialed == true ? Missing : Unverifiable;
                var finding = !software && hit is not null && host.Findings.TryGetValue(term, out var f) ? f : null;
                rows.Add(new Row
                {
                    Hostname = host.Hostname, Ip = host.Ip, Os = host.Os, Item = term, Status = status,
                    HostStatus = pass ? Pass : Fail,
                    Flagged = !pass && (check.Expectation == ShouldNotHave ? hit is not null : hit is null),
                    IdentifiedBy = hit ?? "", Severity = finding?.Severity ?? "",
                    PluginName = finding?.PluginName ?? "", PluginOutput = finding?.PluginOutput ?? "",
                });
            }
        }
        return rows;
    }
}
