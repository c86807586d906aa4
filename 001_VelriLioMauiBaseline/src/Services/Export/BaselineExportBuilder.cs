/*
 * Turns a BaselineDocument into five tabular sheets, each a name, a column header list and rows of
 * strings. Every builder reads hosts and their STIG entries through HostStigPairs; the test plan,
 * STIG list and matrix also share StigGroups, which merges entries with the same Id, Version and
 * Release and orders them by title. Hosts are sorted by name with ordinal comparison, and where a
 * name repeats, the first host's fields fill the row. The builders share no state, so each can be
 * called alone or through BuildAll.
 */
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.Services.Export;

/// <summary>
/// Assembles the export sheets: "Raw Data", "Test Plan", "Host List", "STIG Matrix", "STIG List".
/// </summary>
public static class BaselineExportBuilder
{
    /// <summary>
    /// Sheets come back in this fixed order, and each builder that needs STIG groups recomputes
    /// them from the document.
    /// </summary>
    public static IReadOnlyList<ExportSheet> BuildAll(BaselineDocument document) => new[]
    {
        BuildRawData(document),
        BuildTestPlan(document),
        BuildHostList(document),
        BuildStigMatrix(document),
        BuildStigList(document)
    };

    /// <summary>
    /// One row per host/STIG pair, so a host with three STIGs gives three rows and a host with no
    /// STIGs gives none; the first three columns are always left empty.
    /// </summary>
    public static ExportSheet BuildRawData(BaselineDocument document)
    {
        var rows = new List<IReadOnlyList<string>>();

        // ordered by hostname only; tie order = document order
        foreach (var (host, stig) in HostStigPairs(document).OrderBy(p => p.Host.Name, StringComparer.Ordinal))
        {
            // Values are matched to Columns by position, so both lists must change together.
            rows.Add(new[]
            {
                "",                 // Test Result Loaded
                "",                 // Updated Version Available
                "",                 // Host Info Mismatch
                host.Name, host.Info.Ip, host.Info.Mac, host.Info.Fqdn, host.Info.TargetComment,
                stig.Title, stig.Version, stig.Release, stig.Id,
                host.Info.Os, host.Info.Manufacturer, host.Info.Model, host.Info.Firmware,
                host.Info.IaEnabled, host.Info.Nsa, host.Info.Virtual
            });
        }

        return new ExportSheet
        {
            Name = "Raw Data",
            Columns = new[]
            {
                "Test Result Loaded", "Updated Version Available", "Host Info Mismatch",
                "Hostname", "HostIP", "HostMAC", "HostFQDN", "Target Comment",
                "Title", "Version", "Release", "STIGID",
                "OS", "Manufacturer", "Model Number", "Firmware Version",
                "IA or IA enabled?", "NSA Approved Process Status", "Virtual"
            },
            Rows = rows
        };
    }

    public static ExportSheet BuildTestPlan(BaselineDocument document)
    {
        var groups = StigGroups(document);
        var rows = new List<IReadOnlyList<string>>();
        // ACAS groups come first, then all others, each part keeping the title order from
        // StigGroups; ACAS rows use the bare title, others add a suffix, e.g. Title "Windows",
        // Version "2", Release "5" gives "Windows V2R5".
        foreach (var g in groups.Where(g => g.IsAcas))
            rows.Add(new[] { g.Title, g.Title, g.HostList });
        foreach (var g in groups.Where(g => !g.IsAcas))
            rows.Add(new[] { $"{g.Title} V{g.Version}R{g.Release}", g.Title, g.HostList });

        return new ExportSheet
        {
            Name = "Test Plan",
            Columns = new[] { "STIG (Version/Release)", "STIG", "Hosts" },
            Rows = rows
        };
    }

    /// <summary>
    /// The AssetType test is an exact, case-sensitive match on "Computing"; hosts with any other
    /// value are left out.
    /// </summary>
    public static ExportSheet BuildHostList(BaselineDocument document)
    {
        // computing assets only, deduped by hostname, ordered by hostname; only the first occurrence's fields kept
        var rows = document.Hosts
            .Where(h => h.Info.AssetType == "Computing")
            .GroupBy(h => h.Name)
            .OrderBy(g => g.Key, StringComparer.Ordinal)
            .Select(g => g.First())
            .Select(h => (IReadOnlyList<string>)new[]
            {
                h.Name, h.Info.Ip, h.Info.Mac, h.Info.Fqdn, h.Info.TargetComment,
                h.Info.Os, h.Info.Manufacturer, h.Info.Model, h.Info.Firmware,
                h.Info.IaEnabled, h.Info.Nsa, h.Info.Virtual
            })
            .ToList();

        return new ExportSheet
        {
            Name = "Host List",
            Columns = new[]
            {
                "Hostname", "HostIP", "HostMAC", "HostFQDN", "Target Comment",
                "OS", "Manufacturer", "Model Number", "Firmware Version",
                "IA or IA enabled?", "NSA Approved Process Status", "Virtual"
            },
            Rows = rows
        };
    }

    public static ExportSheet BuildStigList(BaselineDocument document)
    {
        var groups = StigGroups(document);
        var rows = new List<IReadOnlyList<string>>();
        // ACAS rows leave Version and Release blank, matching the bare title used for them in the
        // test plan.
        foreach (var g in groups.Where(g => g.IsAcas))
            rows.Add(new[] { g.Title, "", "", g.StigId });
        foreach (var g in groups.Where(g => !g.IsAcas))
            rows.Add(new[] { g.Title, g.Version, g.Release, g.StigId });

        return new ExportSheet
        {
            Name = "STIG List",
            Columns = new[] { "Title", "Version", "Release", "STIGID" },
            Rows = rows
        };
    }

    public static ExportSheet BuildStigMatrix(BaselineDocument document)
    {
        var groups = StigGroups(document);

        var headerAssets = new List<string>
        {
            "Hostname", "HostIP", "HostMAC", "HostFQDN", "Target Comment",
            "OS", "Manufacturer", "Model Number", "Firmware Version",
            "IA or IA enabled?", "NSA Approved Process Status", "Virtual"
        };

        var headerStigs = new List<string>();
        var stigCols = new List<StigGroup>();
        // Two groups that produce the same column label share one column, and only the first
        // group's Id, Version and Release decide its X marks; for instance, ACAS groups with
        // different versions all collapse to the single label "Assured Compliance Assessment
        // Solution (ACAS)".
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var g in groups)
        {
            string col = g.IsAcas ? g.Title : $"{g.Title} V{g.Version}R{g.Release}";
            if (seen.Add(col))
            {
                headerStigs.Add(col);
                stigCols.Add(g);
            }
        }

        var rows = new List<IReadOnlyList<string>>();
        // Unlike Host List, every asset type is included, and STIGs from all hosts sharing a name
        // are pooled into one row.
        foreach (var hostGroup in document.Hosts.GroupBy(h => h.Name).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            var host = hostGroup.First();
            // marker for a STIG column = host has that stig identified by Id+Version+Release
            var hostStigKeys = hostGroup.SelectMany(h => h.Stigs)
                .Select(s => (s.Id, s.Version, s.Release)).ToHashSet();

            var row = new List<string>
            {
                host.Name, host.Info.Ip, host.Info.Mac, host.Info.Fqdn, host.Info.TargetComment,
                host.Info.Os, host.Info.Manufacturer, host.Info.Model, host.Info.Firmware,
                host.Info.IaEnabled, host.Info.Nsa, host.Info.Virtual
            };
            foreach (var g in stigCols)
                row.Add(hostStigKeys.Contains((g.StigId, g.Version, g.Release)) ? "X" : "");
            rows.Add(row);
        }

        return new ExportSheet
        {
            Name = "STIG Matrix",
            Columns = headerAssets.Concat(headerStigs).ToArray(),
            Rows = rows
        };
    }

    // ---- shared stig grouping (distinct by Id + Version + Release, ordered by title) ---------------------

    private sealed record StigGroup(string StigId, string Version, string Release, string Title, string HostList)
    {
        /// <summary>
        /// ACAS results are identified by this literal StigId.
        /// </summary>
        public bool IsAcas => StigId == "Assured Compliance Assessment Solution (ACAS)";
    }

    /// <summary>
    /// Pairs are yielded lazily in document order; because OrderBy is stable, callers that sort by
    /// host name keep this order among equal names.
    /// </summary>
    private static IEnumerable<(BaselineHost Host, StigEntry Stig)> HostStigPairs(BaselineDocument document)
    {
        foreach (var host in document.Hosts)
            foreach (var stig in host.Stigs)
                yield return (host, stig);
    }

    /// <summary>
    /// The title of each group is taken from its first pair, so differing titles under one key
    /// resolve to the earliest, and a null title becomes "". HostList is the distinct host names in
    /// ordinal order joined by ", ", e.g. "alpha, beta"; ordinal title sorting puts uppercase
    /// before lowercase.
    /// </summary>
    private static List<StigGroup> StigGroups(BaselineDocument document)
    {
        return HostStigPairs(document)
            .GroupBy(p => (p.Stig.Id, p.Stig.Version, p.Stig.Release))
            .Select(g => new StigGroup(
                g.Key.Id,
                g.Key.Version,
                g.Key.Release,
                g.Select(p => p.Stig.Title).FirstOrDefault() ?? "",
                string.Join(", ", g.Select(p => p.Host.Name).Distinct().OrderBy(n => n, StringComparer.Ordinal))))
            .OrderBy(g => g.Title, StringComparer.Ordinal)
            .ToList();
    }
}
