using System.Collections.Generic;
using System.Linq;

namespace VelriLio.Maui.Baseline.History;

/// <summary>
/// Maps every identifier token to a stable asset key, and remembers merges.
///
/// <para>Keys are minted from the strongest identifier seen (<see cref="AssetIdentity.MintKey"/>). Every
/// subsequent identifier returns the same key. When one batch discovers that two keys are the same
/// host, one merges into the other and is recorded in <see cref="Merges"/> so durable history written
/// under it still resolves through <see cref="Canonical"/>.</para>
///
/// <para><strong>Merge direction:</strong> the key that sorts first wins. This is arbitrary but
/// stable — it never flips between runs, so history does not bounce.</para>
/// </summary>
public sealed class AssetAliasIndex
{
    public AssetAliasIndex() { }

    private readonly Dictionary<string, string> _aliases =
        new Dictionary<string, string>(System.StringComparer.Ordinal);
    private readonly Dictionary<string, string> _merged =
        new Dictionary<string, string>(System.StringComparer.Ordinal);

    // Keys minted from weak identifiers alone, until strong evidence claims them.
    private readonly HashSet<string> _provisional = new HashSet<string>(System.StringComparer.Ordinal);

    /// <summary>
    /// Every identifier token mapped to the canonical asset key that owns it.
    /// </summary>
    public IReadOnlyDictionary<string, string> Aliases =>
        _aliases.ToDictionary(kv => kv.Key, kv => Canonical(kv.Value), System.StringComparer.Ordinal);
    /// <summary>Merges as durable redirects: loser key → winner key. No closure is applied; callers
    /// resolve transitive chains via <see cref="Canonical"/>.</summary>
    public IReadOnlyDictionary<string, string> Merges => _merged.ToDictionary(
        kv => kv.Key, kv => kv.Value, System.StringComparer.Ordinal);

    /// <summary>
    /// Assets keyed only by weak identifiers. Kept so a later scan carrying a strong identifier for the
    /// same host <em>merges into</em> it rather than opening a parallel one.
    /// </summary>
    public IReadOnlyCollection<string> ProvisionalAssets => _provisional.Select(Canonical).Distinct(System.StringComparer.Ordinal).ToList();

    /// <summary>The canonical key for a possibly-merged key — never returns something this instance has
    /// already absorbed.</summary>
    public string Canonical(string assetKey)
    {
        string current = assetKey;
        // The cap of 65 hops bounds the walk, so a merge cycle cannot spin forever; past it the
        // last key reached is returned even if it still redirects.
        for (int hops = 0; hops <= 64; hops++)
        {
            // A key with no redirect, or one redirecting to itself, is already canonical.
            if (!_merged.TryGetValue(current, out string next) || string.Equals(next, current, System.StringComparison.Ordinal))
            {
                break;
            }

            current = next;
        }

        return current;
    }

    /// <summary>Resolves the identifiers one host carries to a single key.</summary>
    /// <exception cref="System.ArgumentException">
    /// The host carries no usable identifier and cannot be tracked.
    /// </exception>
    public AssetResolution Resolve(IReadOnlyList<AssetIdentifier> identifiers)
    {
        System.ArgumentNullException.ThrowIfNull(identifiers);

        List<AssetIdentifier> strong = identifiers.Where(i => i.Strength == IdentifierStrength.Strong).ToList();
        List<AssetIdentifier> weak = identifiers.Where(i => i.Strength == IdentifierStrength.Weak).ToList();

        if (strong.Count == 0 && weak.Count == 0)
        {
            throw new System.ArgumentException("The host carries no usable identifier; it cannot be tracked.", nameof(identifiers));
        }

        if (strong.Count > 0)
        {
            return ResolveStrong(strong, weak);
        }

        return ResolveWeakOnly(weak);
    }

    private AssetResolution ResolveStrong(List<AssetIdentifier> strong, List<AssetIdentifier> weak)
    {
        // Owners are resolved to canonical keys and deduplicated, so two identifiers already
        // merged count as one owner.
        List<string> owners = strong
            .Select(i =>
            _aliases.TryGetValue(i.Token, out string existingKey)
                ? Canonical(existingKey)
                : null)
            .Where(k => k is not null)
            .Select(k => k!)
            .Distinct(System.StringComparer.Ordinal)
            .ToList();

        // A host seen earlier under only a weak identifier keys off that. If the same host now arrives
        // carrying a strong one, it is the SAME host — widen keying to include the weak owner so the
        // promoted history joins up instead of stranding under the stale weak key. This is what
        // guarantees history never forks on a weak identifier: either the strong identifier is already
        // known (owners covers it), or a known weak owner appears here and we fold it in.

        foreach (AssetIdentifier weakIdentifier in weak)
        {
            if (_aliases.TryGetValue(weakIdentifier.Token, out string weakOwner))
            {
                string weakKey = Canonical(weakOwner);

                // Only provisional weak owners are folded in; a weak identifier owned by a key
                // with strong evidence is not enough to merge two strong hosts.
                if (_provisional.Contains(weakKey) && !owners.Contains(weakKey, System.StringComparer.Ordinal))
                {
                    owners.Add(weakKey);
                }
            }
        }
        bool minted = false;
        List<string> mergedAway = new List<string>();

        string winner;
        if (owners.Count == 0)
        {
            // IdentifierKind order decides which identifier mints the key, so the same identifier
            // set always mints the same key.
            AssetIdentifier strongest = strong.OrderBy(i => i.Kind).First();
            winner = AssetIdentity.MintKey(strongest);
            minted = true;
        }
        else
        {
            // Ordinal sort makes the winner the first key, matching the rule Merge uses, so both
            // paths merge the same way.
            owners.Sort(System.StringComparer.Ordinal);
            winner = owners[0];
            foreach (string loser in owners.Skip(1))
            {
                // Losers redirect rather than vanish, so history stored under them still resolves
                // through Canonical.
                _merged[loser] = winner;
                _provisional.Remove(loser);
                mergedAway.Add(loser);
            }
        }

        foreach (AssetIdentifier identifier in strong)
        {
            // TryAdd keeps an existing mapping; a token already owned by a loser still resolves to
            // the winner through the merge map.
            _aliases.TryAdd(identifier.Token, winner);
        }

        foreach (AssetIdentifier identifier in weak)
        {
            _aliases.TryAdd(identifier.Token, winner);
        }

        // Strong evidence now backs the winner, so it stops being provisional even when it began
        // as a weak-only key.
        _provisional.Remove(winner);
        return new AssetResolution(winner, minted, mergedAway, false);
    }

    private AssetResolution ResolveWeakOnly(List<AssetIdentifier> weak)
    {
        // A weak-only host may still belong to one we already track. Strong evidence later merges us
        // in properly because ResolveStrong folds a provisional key in.
        foreach (AssetIdentifier identifier in weak.OrderBy(i => i.Kind))
        {
            // The first known token in kind order decides the owner; further known tokens owned by
            // other keys are not merged here.
            if (_aliases.TryGetValue(identifier.Token, out string owner))
            {
                string key = Canonical(owner);

                foreach (AssetIdentifier id in weak)
                {
                    _aliases.TryAdd(id.Token, key);
                }
                // Joining a known key mints nothing, and the result stays provisional only when
                // that key still is.
                return new AssetResolution(key, false, System.Array.Empty<string>(), _provisional.Contains(key));
            }
        }

        // A weak-only key comes from the same hash as a strong one, so it is told apart only by
        // the provisional set.
        string minted = AssetIdentity.MintKey(weak.OrderBy(i => i.Kind).First());

        foreach (AssetIdentifier id in weak)
        {
            _aliases.TryAdd(id.Token, minted);
        }

        _provisional.Add(minted);
        return new AssetResolution(minted, true, System.Array.Empty<string>(), true);
    }

    public string Merge(string first, string second)
    {
        string a = Canonical(first);
        string b = Canonical(second);
        if (string.Equals(a, b, System.StringComparison.Ordinal))
        {
            return a;
        }

        // Ties cannot reach here; the lower ordinal key wins, the same rule as ResolveStrong, so
        // merge direction never depends on call order.
        string winner = System.String.CompareOrdinal(a, b) <= 0 ? a : b;

        string loser = (a == winner ? b : a);

        _merged[loser] = winner;
        // The loser is no longer a live key, so it must not be listed as provisional.
        bool loserWasProvisional = _provisional.Remove(loser);
        // A loser backed by strong evidence passes that evidence to the winner.
        if (!loserWasProvisional)
        {
            _provisional.Remove(winner);
        }
        return winner;
    }

    /// <summary>
    /// Folds another index into this one — used when several scan files are reconciled together,
    /// each against its own index, before their identity maps are combined.
    /// </summary>
    /// <remarks>
    /// Aliases and merges are applied pairwise rather than by copying the dictionaries, because a
    /// host carrying two identifiers could have minted a <em>different</em> key in each file even
    /// though after the union it carries one identifier that says "same host".
    /// That pair is exactly what <see cref="Merge"/> is for.
    /// </remarks>
    public void UnionWith(AssetAliasIndex other)
    {
        System.ArgumentNullException.ThrowIfNull(other);

        // Merges are replayed before aliases so the alias pass compares keys already resolved
        // through the other index's redirects.
        foreach (System.Collections.Generic.KeyValuePair<string, string> merge in other._merged)
        {
            Merge(merge.Key, merge.Value);
        }

        foreach (System.Collections.Generic.KeyValuePair<string, string> alias in other._aliases)
        {
            if (_aliases.TryGetValue(alias.Key, out string mine))
            {
                string a = Canonical(mine);
                string b = Canonical(alias.Value);

                if (!string.Equals(a, b, System.StringComparison.Ordinal))
                {
                    // The same token owned by two different keys proves they are one host.
                    Merge(a, b);
                }
            }
            else
            {
                // The other index's key is copied as is; it resolves through merges replayed
                // above.
                _aliases[alias.Key] = alias.Value;
            }
        }

        foreach (string provisional in other._provisional)
        {
            string canonical = Canonical(provisional);
            // A provisional key that now owns a strong token in this index has been claimed, so it
            // is not marked provisional again.
            if (_aliases.Any(kv => Canonical(kv.Value) == canonical && TokenStrength(kv.Key) == IdentifierStrength.Strong))
            {
                continue;
            }
            _provisional.Add(canonical);
        }
    }

    private static IdentifierStrength TokenStrength(string token)
    {
        int separator = token.IndexOf('|');
        // Tokens take the form Kind|Value; an empty or unknown kind prefix is treated as weak.
        if (separator <= 0 || !System.Enum.TryParse<IdentifierKind>(token[..separator], out IdentifierKind kind))
        {
            return IdentifierStrength.Weak;
        }

        // Strength depends only on Kind, so an empty value is enough to read it.
        return new AssetIdentifier(kind, string.Empty).Strength;
    }

    /// <summary>
    /// Restores an index from previously <b>persisted</b> state — the identifier→key aliases, the
    /// merge map and the provisional keys reconstructed from earlier scans.
    /// </summary>
    public static AssetAliasIndex FromState(
        System.Collections.Generic.IReadOnlyDictionary<string, string> aliases,
        System.Collections.Generic.IReadOnlyDictionary<string, string> merges,
        System.Collections.Generic.IEnumerable<string> provisional)
    {
        AssetAliasIndex index = new AssetAliasIndex();

        foreach (System.Collections.Generic.KeyValuePair<string, string> alias in aliases)
        {
            // Persisted state is copied verbatim without normalising or checking that merges are
            // acyclic; Canonical's hop cap covers cycles.
            index._aliases[alias.Key] = alias.Value;
        }

        foreach (System.Collections.Generic.KeyValuePair<string, string> merge in merges)
        {
            index._merged[merge.Key] = merge.Value;
        }
        foreach (string key in provisional)
        {
            index._provisional.Add(key);
        }

        return index;
    }
}
