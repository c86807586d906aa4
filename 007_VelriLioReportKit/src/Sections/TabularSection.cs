using System.Data;
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Writers;

namespace VelriLio.ReportKit.Sections;

/// <summary>
/// A section backed by a <see cref="DataTable"/> pulled fresh per export — the shape most
/// report rows take (findings, declines, scans, logs). One registration covers both
/// formats: Excel gets the whole table, the PDF gets a row-capped, column-trimmed slice.
/// </summary>
public sealed class TabularSection : IReportSection
{
    private readonly Func<ReportScope, DataTable> _factory;
    private readonly int _pdfMaxRows;
    private readonly string[]? _pdfColumns;
    private readonly CellShading? _shading;
    private readonly Func<ReportScope, (int Rows, int Columns)>? _count;

    public TabularSection(
        string key,
        string title,
        string category,
        Func<ReportScope, DataTable> factory,
        string? description = null,
        int pdfMaxRows = 0,
        string[]? pdfColumns = null,
        CellShading? shading = null,
        Func<ReportScope, (int Rows, int Columns)>? count = null)
    {
        Key = key;
        Title = title;
        Category = category;
        Description = description;
        _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        _pdfMaxRows = pdfMaxRows;
        _pdfColumns = pdfColumns;
        _shading = shading;
        _count = count;
    }

    /// <summary>
    /// Projects a table down to the named columns for PDF. Missing column names are
    /// skipped silently; an empty/unknown selection keeps every column.
    /// </summary>
    internal static DataTable ForPdf(DataTable source, string[]? columns)
    {
        if (columns is null || columns.Length == 0)
        {
            return source;
        }

        // Example: pdfColumns { "Host", "Port" } over a table that holds Host but not Port keeps
        // one column.
        var keep = columns.Where(source.Columns.Contains).ToArray();
        if (keep.Length == 0)
        {
            return source;
        }

        var projected = new DataTable();
        foreach (var column in keep)
        {
            // Every projected column is typed string, so values lose their original types in the
            // PDF slice.
            projected.Columns.Add(column, typeof(string));
        }

        foreach (DataRow row in source.Rows)
        {
            // Empty cells come back as DBNull, whose ToString is empty text.
            projected.Rows.Add(keep.Select(c => (object)(row[c]?.ToString() ?? "")).ToArray());
        }

        return projected;
    }

    public string Key { get; }
    public string Title { get; }
    public string Category { get; }
    public string? Description { get; }

    private DataTable Data(ReportContext ctx) => ctx.Table(Key, _factory);

    /// <summary>
    /// Without a counter the table is pulled and cached just to count it; the second Data call hits
    /// the cache. With a counter, summaries skip the pull.
    /// </summary>
    private (int Rows, int Columns) Shape(ReportContext ctx)
        => _count is null
            ? (Data(ctx).Rows.Count, Data(ctx).Columns.Count)
            : ctx.Count(Key, _count);

    public bool IsAvailable(ReportContext ctx) => Shape(ctx).Rows > 0;

    public ReportSectionSummary Summarize(ReportContext ctx)
    {
        var (rows, columns) = Shape(ctx);
        string? note = null;
        if (rows == 0)
        {
            note = "No rows under the current scope — this section will be skipped.";
        }
        else if (_pdfMaxRows > 0 && rows > _pdfMaxRows)
        {
            note = $"PDF shows the first {_pdfMaxRows:N0} of {rows:N0} rows; the Excel export carries all of them.";
        }

        return new ReportSectionSummary(Key, Title, rows, columns, note);
    }

    public void WriteExcel(IWorkbookWriter workbook, ReportContext ctx)
    {
        var table = Data(ctx);
        var sheet = workbook.AddSheet(Title);
        sheet.AddTitle(Title);
        // An empty table still adds a sheet carrying the title and a note.
        if (table.Rows.Count == 0)
        {
            sheet.AddNote("No rows under the current report scope.");
            return;
        }

        // Excel never caps and never trims: the whole point of the spreadsheet
        // deliverable is the complete record, not a presentation slice.
        sheet.AddTable(table, null);
    }

    public void WritePdf(IDocumentWriter document, ReportContext ctx)
    {
        var table = Data(ctx);
        document.AddHeading(Title, 1);
        if (!string.IsNullOrWhiteSpace(Description))
        {
            document.AddParagraph(Description!);
        }

        if (table.Rows.Count == 0)
        {
            document.AddNote("No rows under the current report scope.");
            return;
        }

        var pdfTable = ForPdf(table, _pdfColumns);
        document.AddTable(pdfTable, _pdfMaxRows, _shading);

        // Compares against the full table, giving a note such as "Showing 4 of 9 columns".
        if (pdfTable.Columns.Count < table.Columns.Count)
        {
            document.AddNote(
                $"Showing {pdfTable.Columns.Count} of {table.Columns.Count} columns. " +
                $"The Excel export of this report carries all of them.");
        }
    }
}
