using System;
using System.Data;
using System.Linq;
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Writers;

namespace VelriLio.ReportKit.Sections;

/// <summary>
/// A data table — where the checklists are, who is enrolled, which POA&amp;Ms are open.
///
/// The Excel export carries the full table, unbounded and as real columns. The PDF may carry a
/// narrower column set (<see cref="_pdfColumns"/>) and a row cap (<see cref="_pdfMaxRows"/>),
/// and then says so rather than silently shortening. For a methodology artifact that distinction
/// matters: a report that quietly drops the rows it could not print is worse than one that says
/// it could not.
/// </summary>
public sealed class TabularSection : IReportSection
{
    private readonly Func<ReportScope, DataTable> _factory;
    /// <summary>
    /// Zero or less means no PDF row cap. Summarize only reports a cap when the value is positive.
    /// </summary>
    private readonly int _pdfMaxRows;
    /// <summary>
    /// Null or empty means the PDF gets the full source table.
    /// </summary>
    private readonly string[]? _pdfColumns;
    private readonly CellShading? _shading;

    public TabularSection(
        string key,
        string title,
        string category,
        Func<ReportScope, DataTable> factory,
        string? description = null,
        int pdfMaxRows = 0,
        string[]? pdfColumns = null,
        CellShading? shading = null)
    {
        Key = key;
        Title = title;
        Category = category;
        Description = description;
        _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        _pdfMaxRows = pdfMaxRows;
        _pdfColumns = pdfColumns;
        _shading = shading;
    }

    /// <summary>
    /// The table the PDF renders: only the requested columns, in the requested order, as text.
    /// The Excel export always gets the full source table.
    ///
    /// A missing requested column is skipped rather than blanked, so one name list can serve
    /// tables that lack some of the requested fields.
    /// </summary>
    internal static DataTable ForPdf(DataTable source, string[]? columns)
    {
        // With no column list, the source table itself is returned, not a copy.
        if (columns is null || columns.Length == 0)
            return source;

        // Names are matched with DataColumnCollection.Contains. If none of the names match, the
        // full table is used rather than an empty projection.
        string[] present = columns.Where(source.Columns.Contains).ToArray();
        if (present.Length == 0)
            return source;

        // Every projected column is a string. For example, a column holding 42 shows "42", and
        // DBNull shows as an empty string.
        var projected = new DataTable();
        foreach (string c in present)
            projected.Columns.Add(c, typeof(string));
        foreach (DataRow row in source.Rows)
            projected.Rows.Add(present.Select(c => (object)(row[c]?.ToString() ?? "")).ToArray());

        return projected;
    }

    public string Key { get; }
    public string Title { get; }
    public string Category { get; }
    public string? Description { get; }

    /// <summary>
    /// The section Key is also the cache key, so the preview, availability check and both exports
    /// share one factory call.
    /// </summary>
    private DataTable Data(ReportContext ctx) => ctx.Table(Key, _factory);

    public bool IsAvailable(ReportContext ctx) => Data(ctx).Rows.Count > 0;

    public ReportSectionSummary Summarize(ReportContext ctx)
    {
        DataTable table = Data(ctx);
        string? note = null;
        // An empty table takes priority, so no row-cap note appears for it.
        if (table.Rows.Count == 0)
            note = "No rows under the current scope — this section will be skipped.";
        else if (_pdfMaxRows > 0 && table.Rows.Count > _pdfMaxRows)
            note = $"PDF shows the first {_pdfMaxRows:N0} of {table.Rows.Count:N0} rows; " +
                   "the Excel export carries all of them.";
        return new ReportSectionSummary(Key, Title, table.Rows.Count, table.Columns.Count, note);
    }

    public void WriteExcel(IWorkbookWriter workbook, ReportContext ctx)
    {
        DataTable table = Data(ctx);
        IWorksheetWriter ws = workbook.AddSheet(Title);
        ws.AddTitle(Title);
        // An empty table still gets a sheet with a title and a note. The sheet count does not
        // depend on the data.
        if (table.Rows.Count == 0)
        {
            ws.AddNote("No rows under the current report scope.");
            return;
        }
        ws.AddTable(table, null);
    }

    public void WritePdf(IDocumentWriter document, ReportContext ctx)
    {
        DataTable table = Data(ctx);
        document.AddHeading(Title, 1);
        if (!string.IsNullOrWhiteSpace(Description))
            document.AddParagraph(Description);
        if (table.Rows.Count == 0)
        {
            document.AddNote("No rows under the current report scope.");
            return;
        }
        // Projection happens after the empty check, so an empty source is never projected.
        DataTable pdfTable = ForPdf(table, _pdfColumns);
        document.AddTable(pdfTable, _pdfMaxRows, _shading);
        // The note appears only when the column set is narrower. The row cap is reported by
        // Summarize, not here.
        if (pdfTable.Columns.Count < table.Columns.Count)
            document.AddNote(
                $"Showing {pdfTable.Columns.Count} of {table.Columns.Count} columns. " +
                "The Excel export of this report carries all of them.");
    }
}
