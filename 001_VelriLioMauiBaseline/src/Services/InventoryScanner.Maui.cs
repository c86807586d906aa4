/*
 * Provides no-op implementations of the library and inventory-scan provider interfaces: every list
 * they return is empty, and the scan provider never raises Changed.
 */
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.Services;

public sealed class EmptyStigLibraryProvider : IStigLibraryProvider
{
    private static readonly IReadOnlyList<StigLibraryEntry> Empty = Array.Empty<StigLibraryEntry>();
    public Task<IReadOnlyList<StigLibraryEntry>> GetStigLibraryAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(Empty);
    public Task<IReadOnlyList<StigLibraryEntry>> GetScapLibraryAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(Empty);
}

public sealed class EmptyInventoryScanProvider : IInventoryScanProvider
{
    public IReadOnlyList<ScannedSoftwareItem> GetScannedSoftware() => Array.Empty<ScannedSoftwareItem>();
    public IReadOnlyList<ScannedPortItem> GetScannedPorts() => Array.Empty<ScannedPortItem>();
    /// <summary>
    /// The accessors discard handlers, so subscribing and unsubscribing have no effect.
    /// </summary>
    public event EventHandler? Changed
    {
        add { }
        remove { }
    }
}
