using System.Collections.Generic;

namespace VelriLio.ReportKit.Model;

/// <summary>
/// Presentation metadata for rendered reports.
///
/// Defaults keep library output identifiable when no host overrides are supplied.
/// </summary>
public sealed record ReportBranding
{
    /// <summary>
    /// Text that identifies the content banner — a classification, sensitivity, or handling
    /// label. Null leaves the banner off.
    /// </summary>
    public string? ClassificationText { get; init; }

    /// <summary>Hex color (#RRGGBB) for the banner background. Defaults to purple.</summary>
    public string? ClassificationColorHex { get; init; } = "#502B85";

    /// <summary>
    /// Whether the classification banner is drawn in page headers.
    /// </summary>
    public bool ShowBannerInHeader { get; init; } = true;

    /// <summary>
    /// Whether the classification banner is drawn in page footers.
    /// </summary>
    public bool ShowBannerInFooter { get; init; } = true;

    /// <summary>
    /// Report title placed in the header band and on printed pages / workbook sheet names.
    /// </summary>
    public string? Title { get; init; }

    /// <summary>System under evaluation.</summary>
    public string? SystemName { get; init; }

    /// <summary>Preparing organization.</summary>
    public string? Organization { get; init; }

    /// <summary>Preparer name.</summary>
    public string? PreparedBy { get; init; }

    /// <summary>Optional path to a logo image for the header.</summary>
    public string? LogoPath { get; init; }

    /// <summary>
    /// A paragraph printed beneath the system/organization details. Null omits it.
    /// </summary>
    public string? CoverNotice { get; init; }

    /// <summary>True when a banner should be drawn (text present).</summary>
    public bool HasBanner => !string.IsNullOrWhiteSpace(ClassificationText);

    /// <summary>
    /// The preparer block as ordered label/value pairs, so every output carries identical
    /// wording. Empty fields are omitted.
    /// </summary>
    public IEnumerable<(string Label, string Value)> Describe()
    {
        // Whitespace-only values count as empty and are skipped. Pairs come in a fixed order:
        // System, Organization, then Prepared by. If all three are empty the sequence is empty,
        // and because it is an iterator the fields are read when it is enumerated, not when it is
        // called.
        if (!string.IsNullOrWhiteSpace(SystemName))
            yield return ("System", SystemName);
        if (!string.IsNullOrWhiteSpace(Organization))
            yield return ("Organization", Organization);
        if (!string.IsNullOrWhiteSpace(PreparedBy))
            yield return ("Prepared by", PreparedBy);
    }
}
