using System.Xml.Linq;

namespace NorleRia.Helpers;

/// <summary>
/// The keys hosts are grouped by. An instance is one host in one scan file; an asset is every
/// instance that shares a linking identifier ("kind:value", e.g. "mac:00:50:56:aa:bb:cc").
/// </summary>
public static class HostIdentityRules
{
    /// <summary>One host in one file: the file path and the trimmed IP.</summary>
    public static string InstanceKey(string? filePath, string? ip) => $"{filePath}|{ip?.Trim()}";

    /// <summary>The host's name from its tags, first of hostname, host-fqdn and netbios-name; null when none is set.</summary>
    public static string? ResolvedName(Func<string, string?> tag) =>
        new[] { "hostname", "host-fqdn", "netbios-name" }.Select(n => tag(n)?.Trim())
            .FirstOrDefault(v => !string.IsNullOrEmpty(v));

    /// <summary>True when the name is blank or only repeats the IP.</summary>
    public static bool IsUnresolvedName(string? name, string? ip) =>
        string.IsNullOrWhiteSpace(name) || string.Equals(name.Trim(), ip?.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Instance key → asset id for every host. Hosts sharing an identifier join one asset, named by
    /// its first identifier in ordinal order; a host with none is an asset of its own ("scan:" + key).
    /// Identifiers of a kind outside <paramref name="linkKinds"/> still link when they name the
    /// machine itself (any kind but "ip" and "baseline"); a null list lets every kind link.
    /// </summary>
    public static Dictionary<string, string> ResolveAssets(IEnumerable<HostIdentity> hosts, string[]? linkKinds)
    {
        var list = hosts.ToList();
        var parent = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string Find(string k)
        {
            while (parent[k] != k) k = parent[k] = parent[parent[k]];
            return k;
        }
        bool Links(string id)
        {
            string kind = id.Split(':', 2)[0];
            return linkKinds is null || linkKinds.Contains(kind, StringComparer.OrdinalIgnoreCase)
                || (kind != "ip" && kind != "baseline");
        }

        foreach (var h in list)
        {
            parent.TryAdd(h.InstanceKey, h.InstanceKey);
            foreach (var id in h.Identifiers.Where(Links))
            {
                parent.TryAdd(id, id);
                string a = Find(h.InstanceKey), b = Find(id);
                if (a != b) parent[a] = b;
            }
        }

        var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var h in list)
            foreach (var id in h.Identifiers.Where(Links))
                if (!names.TryGetValue(Find(id), out var held) || string.CompareOrdinal(id, held) < 0)
                    names[Find(id)] = id;

        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var h in list)
            result[h.InstanceKey] = names.TryGetValue(Find(h.InstanceKey), out var name) ? name : "scan:" + h.InstanceKey;
        return result;
    }

    /// <summary>Gathers one <see cref="HostIdentity"/> per ReportHost while a file is read.</summary>
    internal sealed class Collector
    {
        private readonly List<(string? Ip, string? Name, List<string> Ids)> _hosts = new();

        public void Add(XElement host, HostTags tags)
        {
            string? ip = tags.Trimmed("host-ip") ?? host.Attribute("name")?.Value.Trim();
            var ids = new List<string>();
            // mac-address may list several addresses, one a line.
            foreach (var mac in (tags.Raw("mac-address") ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
                ids.Add("mac:" + mac.ToLowerInvariant());
            if (tags.Trimmed("bios-uuid") is { Length: > 0 } uuid)
                ids.Add("uuid:" + uuid.ToLowerInvariant());
            _hosts.Add((ip, ResolvedName(tags.Raw), ids.Distinct().ToList()));
        }

        public List<HostIdentity> Build(string filePath) =>
            _hosts.Select(h => new HostIdentity(filePath, h.Ip, h.Name ?? h.Ip, h.Name != null, h.Ids)).ToList();
    }
}
