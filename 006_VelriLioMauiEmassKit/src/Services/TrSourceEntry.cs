namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// A single resolved test-result entry for one AP, after all hierarchical
/// source lookups have been evaluated.
/// </summary>
public sealed class TrSourceEntry
{
    /// <summary>
    /// Key of the entry; one entry is expected per AP after resolution.
    /// </summary>
    public required string ApAcronym { get; init; }

    /// <summary>
    /// Where the status value came from.
    /// </summary>
    public required string Source { get; init; }

    /// <summary>Resolved compliance status (e.g. "Not Reviewed", "Not A Finding", "Not Applicable").</summary>
    public string? Status { get; set; }

    /// <summary>Resolved test-result narrative paragraph for this AP.</summary>
    public string TestResult { get; set; } = string.Empty;
}
