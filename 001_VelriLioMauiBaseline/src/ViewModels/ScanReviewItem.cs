#nullable disable
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// One row in the post-scan review checklist. <see cref="Payload"/> is the
/// host-defined identity object echoed back to <c>onApply</c> so the host
/// can resolve the original row(s).
/// </summary>
public sealed partial class ScanReviewItem : ObservableObject
{
    public required string Primary { get; init; }
    public string Secondary { get; init; } = "";
    /// <summary>
    /// Rows start included, so Apply with no changes passes back every item.
    /// </summary>
    [ObservableProperty] private bool include = true;

    /// <summary>
    /// Host-owned opaque key.
    /// </summary>
    public object Payload { get; init; }
}
