/*
 * Immutable per-host input bundling identity, OS, optional credentialed flag, plugin ids, keyed
 * findings and optional software.
 */
using System.Collections.Generic;

namespace NorleRia.Helpers
{
    public sealed record CoverageHostInput(string Hostname, string Ip, string Os, bool? Credentialed,
        IReadOnlySet<string> PluginIds,
        IReadOnlyDictionary<string, CoverageFinding> Findings,
        IReadOnlyList<CoverageSoftware>? Software = null);
}
