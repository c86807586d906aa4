namespace VelriLio.Maui.Baseline.Models;

/// <summary>
/// Indexes items by MAC, IP and hostname so every "which items match a
/// computer" question is a dictionary lookup.
/// </summary>
public sealed class HostKeyIndex<T> where T : class
{
    /// <summary>
    /// Only MAC is case-sensitive, so AcasScanIndex.NormalizeMac must already produce a canonical
    /// form.
    /// </summary>
    private readonly Dictionary<string, List<T>> _byMac = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<T>> _byIp = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, List<T>> _byName = new(StringComparer.OrdinalIgnoreCase);

    public void Add(string mac, string ip, string name, T item)
    {
        void Put(Dictionary<string, List<T>> map, string key)
        {
            // Blank keys are never indexed, so an empty MAC, IP or name can't link unrelated
            // items.
            if (key.Length == 0) return;
            if (!map.TryGetValue(key, out var list)) map[key] = list = [];
            // Adding the same item again under the same key does not duplicate it in that bucket.
            if (!list.Contains(item)) list.Add(item);
        }
        Put(_byMac, AcasScanIndex.NormalizeMac(mac));
        Put(_byIp, (ip ?? "").Trim());
        Put(_byName, (name ?? "").Trim());
    }

    /// <summary>
    /// Any key other than "MAC" or "IP", including "hostname", falls back to the name lookup.
    /// </summary>
    public IReadOnlyList<T> Holders(string key, string value) => key switch
    {
        "MAC" => _byMac.TryGetValue(AcasScanIndex.NormalizeMac(value), out var m) ? m : [],
        "IP" => _byIp.TryGetValue((value ?? "").Trim(), out var i) ? i : [],
        _ => _byName.TryGetValue((value ?? "").Trim(), out var n) ? n : [],
    };

    /// <summary>
    /// Finds the holder(s) for one observation. Identifier keys are tried in the
    /// order MAC, IP, then hostname. A key with a single admitted candidate wins;
    /// among several, a single candidate that another enabled key also agrees with
    /// wins. Otherwise the first ambiguous candidate set is kept and the next key
    /// is tried.
    ///
    /// <paramref name="accept"/> filters the candidates that may be matched at all.
    /// </summary>
    public HostKeyMatch<T> Find(
        string mac,
        string ip,
        string name,
        Func<T, (string Mac, string Ip, string Name)> keysOf,
        bool useMac,
        bool useIp,
        bool useName,
        Func<T, bool> accept)
    {
        var observed = (Mac: AcasScanIndex.NormalizeMac(mac), Ip: (ip ?? "").Trim(), Name: (name ?? "").Trim());
        HostKeyMatch<T>? weakest = null;

        (string Label, bool Enabled, Dictionary<string, List<T>> Map, string Value)[] keys =
        {
            ("MAC", useMac, _byMac, observed.Mac),
            ("IP", useIp, _byIp, observed.Ip),
            ("hostname", useName, _byName, observed.Name),
        };

        foreach (var (label, enabled, map, value) in keys)
        {
            // Disabled keys, blank observed values and unknown values are skipped without ending
            // the search.
            if (!enabled || value.Length == 0 || !map.TryGetValue(value, out var bucket)) continue;

            bool Corroborates(T candidate)
            {
                var c = keysOf(candidate);
                // True when another enabled key of the candidate also agrees
                // with the observation.
                if (useMac && label != "MAC" && observed.Mac.Length > 0 &&
                    AcasScanIndex.NormalizeMac(c.Mac) == observed.Mac) return true;
                if (useIp && label != "IP" && observed.Ip.Length > 0 &&
                    string.Equals((c.Ip ?? "").Trim(), observed.Ip, StringComparison.OrdinalIgnoreCase))
                    return true;
                // The hostname check is last, so its result stands as the final answer of this
                // check.
                if (useName && label != "hostname" && observed.Name.Length > 0)
                    return string.Equals((c.Name ?? "").Trim(), observed.Name, StringComparison.OrdinalIgnoreCase);
                return false;
            }

            var admitted = bucket.Where(accept).ToList();
            if (admitted.Count == 0) continue;
            if (admitted.Count == 1) return new HostKeyMatch<T>(admitted[0], [], label);

            // Corroboration uses keysOf, not the index, so it reflects the candidate's current
            // keys.
            var decisive = admitted.Where(c => Corroborates(c)).ToList();
            if (decisive.Count == 1) return new HostKeyMatch<T>(decisive[0], [], label);

            // An ambiguous key only provides a candidate set; a later key may
            // still establish one definitive holder.
            weakest ??= new HostKeyMatch<T>(null, admitted, label);
        }

        return weakest ?? HostKeyMatch<T>.None;
    }
}
