/*
 * Exposes a StigEntry's identifying, site and instance fields as read-only properties. Each getter
 * reads Source on every access, so values follow later changes to the entry, though no change
 * notifications are raised.
 */
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// Read-only view-model wrapper around a source <see cref="StigEntry"/>.
/// </summary>
public sealed class CloneBatteryViewModel
{
    public CloneBatteryViewModel(StigEntry source)
    {
        Source = source;
    }

    public StigEntry Source { get; }

    public string StigId => Source.Id;
    public string Title => Source.Title;
    public string Version => Source.Version;
    public string Release => Source.Release;
    public string Site => Source.Site;
    public string Instance => Source.Instance;
}
