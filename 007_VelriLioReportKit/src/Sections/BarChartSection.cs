/*
 * Turns a host-supplied bar series and an optional narrative into a report section: a sheet with a
 * note and chart in the workbook, or a heading, paragraph and chart in the PDF. The series
 * delegate is not cached. Availability, the summary and each writer call it again with the
 * context's scope, so both formats match only if it returns the same bars for that scope.
 */
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Writers;

namespace VelriLio.ReportKit.Sections;

/// <summary>
/// A chart section: a labeled bar series, drawn as a native chart in Excel and as a bar
/// chart in PDF, optionally preceded by a short narrative.
/// </summary>
public sealed class BarChartSection : IReportSection
{
    private readonly Func<ReportScope, IReadOnlyList<ChartBar>> _bars;
    private readonly Func<ReportScope, string?>? _narrative;

    public BarChartSection(
        string key,
        string title,
        string category,
        Func<ReportScope, IReadOnlyList<ChartBar>> bars,
        Func<ReportScope, string?>? narrative = null,
        string? description = null)
    {
        Key = key;
        Title = title;
        Category = category;
        Description = description;
        _bars = bars ?? throw new ArgumentNullException(nameof(bars));
        _narrative = narrative;
    }

    public string Key { get; }
    public string Title { get; }
    public string Category { get; }
    public string? Description { get; }

    /// <summary>
    /// An empty series makes the section unavailable.
    /// </summary>
    public bool IsAvailable(ReportContext ctx) => _bars(ctx.Scope).Count > 0;

    public ReportSectionSummary Summarize(ReportContext ctx)
    {
        var bars = _bars(ctx.Scope);
        // The column count is fixed at 2 whatever the data holds. Zero bars give RowCount 0, so
        // the summary's IsEmpty is true and the note explains why.
        return new ReportSectionSummary(Key, Title, bars.Count, 2,
            bars.Count == 0 ? "No chart data under the current scope." : null);
    }

    public void WriteExcel(IWorkbookWriter workbook, ReportContext ctx)
    {
        var sheet = workbook.AddSheet(Title);
        sheet.AddTitle(Title);

        // A null delegate or blank text skips both the note and the spacer after it.
        var narrative = _narrative?.Invoke(ctx.Scope);
        if (!string.IsNullOrWhiteSpace(narrative))
        {
            sheet.AddNote(narrative);
            sheet.AddSpacer();
        }

        sheet.AddBarChart(null, _bars(ctx.Scope));
    }

    public void WritePdf(IDocumentWriter document, ReportContext ctx)
    {
        document.AddHeading(Title, 1);

        var narrative = _narrative?.Invoke(ctx.Scope);
        if (!string.IsNullOrWhiteSpace(narrative))
        {
            document.AddParagraph(narrative);
        }

        document.AddBarChart(null, _bars(ctx.Scope));
    }
}
