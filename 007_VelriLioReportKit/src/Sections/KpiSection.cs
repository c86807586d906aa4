/*
 * Turns host-supplied, pre-formatted label/value figures and an optional narrative into a report
 * section. In the workbook they are written as key/value rows on their own sheet, and in the PDF
 * as a KPI band under a level-1 heading. The metrics delegate does not go through the context's
 * table cache. Availability, the summary and each writer invoke it afresh with the context's
 * scope, so each call sees whatever it returns at that moment.
 */
using System.Data;
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Writers;

namespace VelriLio.ReportKit.Sections;

/// <summary>
/// A headline-figures section: a handful of large measures, rendered as a key/value pair in
/// Excel and a KPI band in PDF. Figures are pre-formatted strings so a report shows
/// "99.38%" and "12,431" the way an operator reads them, not raw doubles.
/// </summary>
public sealed class KpiSection : IReportSection
{
    private readonly Func<ReportScope, IReadOnlyList<(string Label, string Value)>> _metrics;
    private readonly Func<ReportScope, string?>? _narrative;

    public KpiSection(
        string key,
        string title,
        string category,
        Func<ReportScope, IReadOnlyList<(string Label, string Value)>> metrics,
        Func<ReportScope, string?>? narrative = null,
        string? description = null)
    {
        Key = key;
        Title = title;
        Category = category;
        Description = description;
        _metrics = metrics ?? throw new ArgumentNullException(nameof(metrics));
        _narrative = narrative;
    }

    public string Key { get; }
    public string Title { get; }
    public string Category { get; }
    public string? Description { get; }

    /// <summary>
    /// An empty metrics list makes the section unavailable.
    /// </summary>
    public bool IsAvailable(ReportContext ctx) => _metrics(ctx.Scope).Count > 0;

    public ReportSectionSummary Summarize(ReportContext ctx)
    {
        var count = _metrics(ctx.Scope).Count;
        // Each metric is one row, and the two columns are label and value. For example, three
        // metrics summarize as 3 rows and 2 columns with no note, while none gives 0 rows and the
        // caveat.
        return new ReportSectionSummary(Key, Title, count, 2,
            count == 0 ? "No metrics available under the current scope." : null);
    }

    public void WriteExcel(IWorkbookWriter workbook, ReportContext ctx)
    {
        var sheet = workbook.AddSheet(Title);
        sheet.AddTitle(Title);

        var narrative = _narrative?.Invoke(ctx.Scope);
        if (!string.IsNullOrWhiteSpace(narrative))
        {
            sheet.AddNote(narrative);
            sheet.AddSpacer();
        }

        sheet.AddKeyValues(_metrics(ctx.Scope));
    }

    public void WritePdf(IDocumentWriter document, ReportContext ctx)
    {
        document.AddHeading(Title, 1);

        var narrative = _narrative?.Invoke(ctx.Scope);
        if (!string.IsNullOrWhiteSpace(narrative))
        {
            document.AddParagraph(narrative);
        }

        // Each label/value tuple becomes a KpiFigure in list order, so the band keeps the order of
        // the Excel key/value rows.
        document.AddKpiBand(_metrics(ctx.Scope)
            .Select(m => new KpiFigure(m.Label, m.Value))
            .ToList());
    }
}
