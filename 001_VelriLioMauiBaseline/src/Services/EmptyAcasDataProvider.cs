namespace VelriLio.Maui.Baseline.Services;

/// <summary>
/// The provider until the host app wires one: ACAS is optional, so its absence
/// must read as "no scan imported", never as a failure.
/// </summary>
public sealed class EmptyAcasDataProvider : IAcasDataProvider
{
    /// <summary>
    /// A single shared empty list, so each call returns the same instance without allocating.
    /// </summary>
    private static readonly IReadOnlyList<AcasScannedHost> Empty = [];

    public Task<IReadOnlyList<AcasScannedHost>> GetScannedHostsAsync(
        CancellationToken cancellationToken = default) => Task.FromResult(Empty);
}
