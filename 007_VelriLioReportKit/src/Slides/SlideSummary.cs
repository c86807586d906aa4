/*
 * Holds the content of the optional opening slide that the table writer places before the page
 * slides.
 */
namespace VelriLio.ReportKit.Slides;

/// <summary>Content for the optional first slide.</summary>
public sealed class SlideSummary
{
    public string? Title { get; set; }
    public string? BarsTitle { get; set; }
    public string NotesTitle { get; set; } = "Key points";
    /// <summary>
    /// The list properties are get-only and start empty, so callers add items in place.
    /// </summary>
    public List<string> ScopeLines { get; } = [];
    public List<SlideSummaryTile> Tiles { get; } = [];
    public List<SlideSummaryBar> Bars { get; } = [];
    public List<string> Notes { get; } = [];
}
