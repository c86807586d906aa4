using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.Services;

/// <summary>
/// Compares a baseline with the loaded scans: which scanned hosts to add, which host-info
/// fields to backfill, and each host's scan status. Scanned hosts are added with their ACAS battery.
/// </summary>
public static class AcasSyncOps
{
    /// <summary>One host's scan status as the grids show it.</summary>
    public sealed record ScanDetail(bool InScans, string HostInfoMatch, string Summary);

    public static (IReadOnlyList<AcasAddCandidate> Adds, IReadOnlyList<AcasUpdateCandidate> Updates) BuildPlan(
        BaselineDocument document, IReadOnlyList<AcasScannedHost> scans)
    {
        var index = AcasScanIndex.Build(scans);
        var matched = new HashSet<AcasScannedHost>(ReferenceEqualityComparer.Instance);
        var updates = new List<AcasUpdateCandidate>();
        foreach (var host in document.Hosts)
        {
            var scan = index.Find(host);
            if (scan is null) continue;
            matched.Add(scan);
            updates.AddRange(Differences(host, scan));
        }

        var adds = scans.Where(s => !matched.Contains(s)).Select(s => new AcasAddCandidate(s)).ToList();
        return (adds, updates);
    }

    /// <summary>Whether the host is in the scans, and "Yes" / "No" for its host info agreeing ("" when not scanned).</summary>
    public static (bool inScans, string match) GetScanStatus(BaselineHost host, AcasScanIndex index)
    {
        var scan = index.Find(host);
        if (scan is null) return (false, "");
        return (true, Differences(host, scan).Any() ? "No" : "Yes");
    }

    public static ScanDetail GetScanDetail(BaselineHost host, AcasScanIndex index)
    {
        var scan = index.Find(host);
        if (scan is null) return new ScanDetail(false, "", "Not in the loaded scans");
        var diffs = Differences(host, scan).ToList();
        var summary = diffs.Count == 0
            ? $"In scans as {Label(scan)}"
            : $"In scans as {Label(scan)}; differs: " + string.Join(", ", diffs.Select(d => $"{d.Field} {d.NewValue}"));
        return new ScanDetail(true, diffs.Count == 0 ? "Yes" : "No", summary);
    }

    /// <summary>Adds the scanned host (named by its hostname, else its IP) with its host info and ACAS battery.</summary>
    public static BaselineHost ApplyAdd(BaselineDocument document, AcasScannedHost scan)
    {
        var name = string.IsNullOrWhiteSpace(scan.Hostname) ? scan.Ip : scan.Hostname;
        var host = document.GetOrAddHost(name);
        host.Info.Ip = scan.Ip.Trim();
        host.Info.Mac = scan.Mac.Trim();
        host.Info.Fqdn = scan.Fqdn.Trim();
        host.Info.Os = scan.Os.Trim();
        if (!host.HasAcas()) host.Stigs.Add(BaselineOperations.CreateAcasEntry());
        return host;
    }

    public static void ApplyUpdate(AcasUpdateCandidate candidate)
    {
        var info = candidate.Host.Info;
        switch (candidate.Field)
        {
            case "IP": info.Ip = candidate.NewValue; break;
            case "MAC": info.Mac = candidate.NewValue; break;
            case "FQDN": info.Fqdn = candidate.NewValue; break;
            case "OS": info.Os = candidate.NewValue; break;
        }
    }

    // Only fields the scan reports are compared; a blank scan value never overwrites the baseline.
    private static IEnumerable<AcasUpdateCandidate> Differences(BaselineHost host, AcasScannedHost scan)
    {
        var info = host.Info;
        if (scan.Ip.Trim().Length > 0 && !string.Equals(info.Ip.Trim(), scan.Ip.Trim(), StringComparison.OrdinalIgnoreCase))
            yield return new AcasUpdateCandidate(host, "IP", info.Ip, scan.Ip.Trim());
        var scanMacs = AcasScanIndex.SplitMacs(scan.Mac).Select(AcasScanIndex.NormalizeMac).ToList();
        if (scanMacs.Count > 0 && !scanMacs.Contains(AcasScanIndex.NormalizeMac(info.Mac)))
            yield return new AcasUpdateCandidate(host, "MAC", info.Mac, scan.Mac.Trim());
        if (scan.Fqdn.Trim().Length > 0 && !string.Equals(info.Fqdn.Trim(), scan.Fqdn.Trim(), StringComparison.OrdinalIgnoreCase))
            yield return new AcasUpdateCandidate(host, "FQDN", info.Fqdn, scan.Fqdn.Trim());
        if (scan.Os.Trim().Length > 0 && (info.Os.Trim().Length == 0 || !HostMatchRules.OsAgrees(info.Os, scan.Os)))
            yield return new AcasUpdateCandidate(host, "OS", info.Os, scan.Os.Trim());
    }

    private static string Label(AcasScannedHost scan) =>
        string.Join(" · ", new[] { scan.Hostname, scan.Ip }.Where(p => !string.IsNullOrWhiteSpace(p)));
}
