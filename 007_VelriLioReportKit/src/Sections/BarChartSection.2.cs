/*
 * Renders one bar chart into an Excel worksheet of its own and into the PDF, from a bar delegate
 * evaluated against the context's scope. IsAvailable, Summarize and both writers each call that
 * delegate again instead of going through the context's table cache, so it should return the same
 * bars for the same scope. The optional narrative is likewise evaluated once per writer.
 */
using System;
using System.Collections.Generic;
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Writers;

namespace VelriLio.ReportKit.Sections;

/// <summary>
/// A headline bar chart, written as a chart both into its own Excel worksheet and into the PDF.
/// </summary>
public sealed class BarChartSection : IReportSection
{
    /// <summary>
    /// Called with ctx.Scope on every use; the constructor rejects null here so later calls can
    /// invoke it directly.
    /// </summary>
    private readonly Func<ReportScope, IReadOnlyList<ChartBar>> _bars;
    private readonly Func<ReportScope, string>? _narrative;

    public BarChartSection(
        string key,
        string title,
        string category,
        Func<ReportScope, IReadOnlyList<ChartBar>> bars,
        Func<ReportScope, string>? narrative = null,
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
    /// Zero bars means unavailable, matching the note Summarize gives when Count is 0.
    /// </summary>
    public bool IsAvailable(ReportContext ctx) => _bars(ctx.Scope).Count > 0;

    public ReportSectionSummary Summarize(ReportContext ctx)
    {
        var bars = _bars(ctx.Scope);
        return new ReportSectionSummary(Key, Title, RowCount: bars.Count, ColumnCount: 2,
            Note: bars.Count == 0 ? "No chart data under the current scope." : null);
    }

    public void WriteExcel(IWorkbookWriter workbook, ReportContext ctx)
    {
        IWorksheetWriter ws = workbook.AddSheet(Title);
        ws.AddTitle(Title);
        string? narrative = _narrative?.Invoke(ctx.Scope);
        // A missing delegate, a null result or whitespace-only text skips both the note and its
        // spacer.
        if (!string.IsNullOrWhiteSpace(narrative))
        {
            ws.AddNote(narrative);
            ws.AddSpacer();
        }
        ws.AddBarChart(null, _bars(ctx.Scope));
    }

    public void WritePdf(IDocumentWriter document, ReportContext ctx)
    {
        document.AddHeading(Title, 1);
        string? narrative = _narrative?.Invoke(ctx.Scope);
        if (!string.IsNullOrWhiteSpace(narrative))
            document.AddParagraph(narrative);
        document.AddBarChart(null, _bars(ctx.Scope));
    }
}
