namespace VelriLio.ReportKit.Model;

/// <summary>
/// Who a report is from and how it is marked. Deliberately small: the library owns the
/// layout (banner placement, page numbering, the system line), the host supplies only
/// content.
/// </summary>
/// <remarks>
/// <see cref="ClassificationText"/> is the banner text; null or whitespace disables the
/// banner entirely, which keeps classification language out of reports for systems where
/// it does not apply. <see cref="ShowBannerInHeader"/> and <see cref="ShowBannerInFooter"/>
/// place the band at the top and bottom of every page and default to true.
/// <see cref="Title"/> is the cover-page title, <see cref="SystemName"/> the reviewed
/// system, <see cref="Organization"/> the preparing organization, <see cref="PreparedBy"/>
/// the preparer line, <see cref="LogoPath"/> an optional cover logo and
/// <see cref="CoverNotice"/> a free-text cover paragraph.
/// </remarks>
public sealed record ReportBranding
{
    public string? ClassificationText { get; init; }

    /// <summary>
    /// Default band color as a #RRGGBB string; HasBanner looks only at the text, never at this
    /// color.
    /// </summary>
    public string ClassificationColorHex { get; init; } = "#502B85";

    public bool ShowBannerInHeader { get; init; } = true;

    public bool ShowBannerInFooter { get; init; } = true;

    public string? Title { get; init; }

    public string? SystemName { get; init; }

    public string? Organization { get; init; }

    public string? PreparedBy { get; init; }

    public string? LogoPath { get; init; }

    public string? CoverNotice { get; init; }

    /// <summary>True when a banner will be drawn anywhere.</summary>
    public bool HasBanner => !string.IsNullOrWhiteSpace(ClassificationText);

    /// <summary>
    /// The cover's attribution block as label/value pairs, in display order, skipping
    /// unset fields.
    /// </summary>
    public IEnumerable<(string Label, string Value)> Describe()
    {
        // Display order is fixed at System, Organization, Prepared by; Title, LogoPath and
        // CoverNotice are not part of this block.
        if (!string.IsNullOrWhiteSpace(SystemName))
        {
            // Whitespace-only values count as unset, the same test HasBanner applies to
            // ClassificationText; with all three unset the sequence is empty.
            yield return ("System", SystemName!);
        }

        if (!string.IsNullOrWhiteSpace(Organization))
        {
            yield return ("Organization", Organization!);
        }

        if (!string.IsNullOrWhiteSpace(PreparedBy))
        {
            yield return ("Prepared by", PreparedBy!);
        }
    }
}
