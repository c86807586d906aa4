/*
 * Renders a list of label/value metrics as labelled rows on an Excel sheet and as a figure band in
 * the PDF, both from one metrics delegate evaluated against the context's scope. IsAvailable,
 * Summarize and each writer call the delegate again rather than using the context's table cache,
 * so it should yield the same list for the same scope. A non-blank optional narrative precedes the
 * metrics in both outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Writers;

namespace VelriLio.ReportKit.Sections;

/// <summary>
/// A band of headline metrics — risk exposure, open POA&amp;Ms, coverage — rendered as a figure
/// band in the PDF and as labelled rows in the Excel export.
/// </summary>
public sealed class KpiSection : IReportSection
{
    /// <summary>
    /// Values may be null; the pairs reach both writers unchanged and in list order.
    /// </summary>
    private readonly Func<ReportScope, IReadOnlyList<(string Label, string? Value)>> _metrics;
    private readonly Func<ReportScope, string>? _narrative;

    public KpiSection(
        string key,
        string title,
        string category,
        Func<ReportScope, IReadOnlyList<(string Label, string? Value)>> metrics,
        Func<ReportScope, string>? narrative = null,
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

    public bool IsAvailable(ReportContext ctx) => _metrics(ctx.Scope).Count > 0;

    public ReportSectionSummary Summarize(ReportContext ctx)
    {
        // The metric count drives both RowCount and the empty-scope note; for example, three
        // metrics give RowCount 3 and no note.
        IReadOnlyList<(string Label, string? Value)> metrics = _metrics(ctx.Scope);
        return new ReportSectionSummary(Key, Title, RowCount: metrics.Count, ColumnCount: 2,
            Note: metrics.Count == 0 ? "No metrics available under the current scope." : null);
    }

    public void WriteExcel(IWorkbookWriter workbook, ReportContext ctx)
    {
        IWorksheetWriter ws = workbook.AddSheet(Title);
        ws.AddTitle(Title);
        string? narrative = _narrative?.Invoke(ctx.Scope);
        if (!string.IsNullOrWhiteSpace(narrative))
        {
            ws.AddNote(narrative);
            ws.AddSpacer();
        }
        ws.AddKeyValues(_metrics(ctx.Scope));
    }

    public void WritePdf(IDocumentWriter document, ReportContext ctx)
    {
        document.AddHeading(Title, 1);
        string? narrative = _narrative?.Invoke(ctx.Scope);
        if (!string.IsNullOrWhiteSpace(narrative))
            document.AddParagraph(narrative);
        // Each pair becomes a KpiFigure with the same label and value and null as its third
        // argument, keeping list order.
        document.AddKpiBand(_metrics(ctx.Scope).Select(m => new KpiFigure(m.Label, m.Value, null)).ToList());
    }
}
