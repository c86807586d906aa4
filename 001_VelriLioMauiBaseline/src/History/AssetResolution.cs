namespace VelriLio.Maui.Baseline.History;

/// <param name="AssetKey">The resolved asset key.</param>
/// <param name="Created">Whether the asset was newly created.</param>
/// <param name="MergedKeys">
/// Older or duplicate keys absorbed when materialisation unified a stale
/// fallback keyspace into a confirmed one.
/// </param>
/// <param name="IsProvisional">
/// True when this resolution was materialised from saved STIGs rather than
/// an ACAS report.
/// </param>
public readonly record struct AssetResolution(
    string AssetKey,
    bool Created,
    IReadOnlyList<string> MergedKeys,
    bool IsProvisional);
