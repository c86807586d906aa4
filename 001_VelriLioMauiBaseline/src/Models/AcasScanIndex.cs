using VelriLio.Maui.Baseline.Services;

namespace VelriLio.Maui.Baseline.Models;

/// <summary>
/// The loaded scans indexed by MAC, IP and hostname, so a baseline host finds its scan by
/// the <see cref="HostMatchRules"/> in force.
/// </summary>
public sealed class AcasScanIndex
{
    private readonly HostKeyIndex<AcasScannedHost> _index = new();

    public static AcasScanIndex Build(IReadOnlyList<AcasScannedHost> scans)
    {
        var result = new AcasScanIndex();
        foreach (var scan in scans)
        {
            // A scan may report several MACs in one field; each is indexed.
            var macs = SplitMacs(scan.Mac);
            if (macs.Count == 0) result._index.Add("", scan.Ip, scan.Hostname, scan);
            foreach (var mac in macs) result._index.Add(mac, scan.Ip, scan.Hostname, scan);
        }
        return result;
    }

    /// <summary>The scan of a baseline host, or null when none matches.</summary>
    public AcasScannedHost? Find(BaselineHost host)
    {
        var match = _index.Find(host.Info.Mac, host.Info.Ip, host.Name,
            s => (s.Mac, s.Ip, s.Hostname),
            HostMatchRules.MatchOnMac, HostMatchRules.MatchOnIp, HostMatchRules.MatchOnHostname,
            s => !HostMatchRules.RequireOsMatch || HostMatchRules.OsAgrees(host.Info.Os, s.Os));
        return match.Match ?? match.Ambiguous.FirstOrDefault();
    }

    /// <summary>Upper-case, colon-separated; a value that is not 12 hex digits is only trimmed and upper-cased.</summary>
    public static string NormalizeMac(string mac)
    {
        var trimmed = (mac ?? "").Trim().ToUpperInvariant();
        var hex = new string(trimmed.Where(Uri.IsHexDigit).ToArray());
        return hex.Length == 12 ? string.Join(':', hex.Chunk(2).Select(c => new string(c))) : trimmed;
    }

    internal static IReadOnlyList<string> SplitMacs(string mac) =>
        (mac ?? "").Split(['\n', '\r', ',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}

/// <summary>A scanned host the baseline lacks.</summary>
public sealed record AcasAddCandidate(AcasScannedHost Scan);

/// <summary>A host-info field whose scan value differs from the baseline's.</summary>
public sealed record AcasUpdateCandidate(BaselineHost Host, string Field, string CurrentValue, string NewValue);
