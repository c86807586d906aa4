using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Writers;

namespace VelriLio.ReportKit.Sections;

/// <summary>
/// A prose section: ordered heading/paragraph pairs (methodology, scope explanation,
/// signature blocks, disclaimers).
///
/// Unlike the banner/cover text, these paragraphs are <i>content</i> — they stay when a
/// scope has no classification label, because omitting a methodology statement to protect
/// an empty banner would be backwards.
/// </summary>
public sealed class NarrativeSection : IReportSection
{
    private readonly Func<ReportScope, IReadOnlyList<(string? Heading, string Paragraph)>> _content;

    public NarrativeSection(
        string key,
        string title,
        string category,
        Func<ReportScope, IReadOnlyList<(string? Heading, string Paragraph)>> content,
        string? description = null)
    {
        Key = key;
        Title = title;
        Category = category;
        Description = description;
        _content = content ?? throw new ArgumentNullException(nameof(content));
    }

    public string Key { get; }
    public string Title { get; }
    public string Category { get; }
    public string? Description { get; }

    /// <summary>
    /// Available only when the delegate returns at least one heading/paragraph pair.
    /// </summary>
    public bool IsAvailable(ReportContext ctx) => _content(ctx.Scope).Count > 0;

    /// <summary>
    /// Row count is the number of heading/paragraph pairs; column count 0 marks the section as
    /// non-tabular.
    /// </summary>
    public ReportSectionSummary Summarize(ReportContext ctx)
        => new(Key, Title, _content(ctx.Scope).Count, 0);

    public void WriteExcel(IWorkbookWriter workbook, ReportContext ctx)
    {
        var sheet = workbook.AddSheet(Title);
        sheet.AddTitle(Title);

        // Narrative places as title + key/value rows so a copy can be pasted elsewhere
        // intact; no fake tabular grid for prose.
        foreach (var (heading, paragraph) in _content(ctx.Scope))
        {
            // Each pair becomes its own single-entry key/value block, in the delegate's order.
            sheet.AddKeyValues(new[] { (heading!, paragraph) });
        }
    }

    public void WritePdf(IDocumentWriter document, ReportContext ctx)
    {
        document.AddHeading(Title, 1);
        foreach (var (heading, paragraph) in _content(ctx.Scope))
        {
            // Headings sit at level 3 under the level-1 section title, one heading per paragraph.
            document.AddHeading(heading!, 3);
            document.AddParagraph(paragraph);
        }
    }
}
