using System;
using System.Collections.Generic;
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Writers;

namespace VelriLio.ReportKit.Sections;

/// <summary>
/// Headed explanatory text — an executive summary, a caveat, a methodology note. Keeping
/// prose in a section (rather than hard-coded into one renderer) is what lets a template state
/// a caveat once and have every format carry it.
/// </summary>
public sealed class NarrativeSection : IReportSection
{
    /// <summary>
    /// Each entry is a subheading and its paragraph. The order of the list is the order of the
    /// output.
    /// </summary>
    private readonly Func<ReportScope, IReadOnlyList<(string Heading, string Text)>> _content;

    public NarrativeSection(
        string key,
        string title,
        string category,
        Func<ReportScope, IReadOnlyList<(string Heading, string Text)>> content,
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

    public bool IsAvailable(ReportContext ctx) => _content(ctx.Scope).Count > 0;

    /// <summary>
    /// RowCount is the number of headed entries. ColumnCount is zero because prose has no columns.
    /// </summary>
    public ReportSectionSummary Summarize(ReportContext ctx)
        => new(Key, Title, RowCount: _content(ctx.Scope).Count, ColumnCount: 0);

    public void WriteExcel(IWorkbookWriter workbook, ReportContext ctx)
    {
        IWorksheetWriter ws = workbook.AddSheet(Title);
        ws.AddTitle(Title);
        foreach ((string heading, string text) in _content(ctx.Scope))
            ws.AddKeyValues(new[] { (heading, text) });
    }

    public void WritePdf(IDocumentWriter document, ReportContext ctx)
    {
        document.AddHeading(Title, 1);
        foreach ((string heading, string text) in _content(ctx.Scope))
        {
            // Entry headings are level 3 under the level 1 section title.
            document.AddHeading(heading, 3);
            document.AddParagraph(text);
        }
    }
}
