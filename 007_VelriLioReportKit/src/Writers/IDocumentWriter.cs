using System.Collections.Generic;
using System.Data;

namespace VelriLio.ReportKit.Writers;

/// <summary>
/// The paginated-document side of the output contract; sections add blocks top to bottom.
/// </summary>
public interface IDocumentWriter
{
    void AddHeading(string text, int level = 1);

    void AddParagraph(string text);

    void AddNote(string text);

    void AddKpiBand(IReadOnlyList<KpiFigure> figures);

    void AddBarChart(string? caption, IReadOnlyList<ChartBar> bars);

    void AddTable(DataTable table, int maxRows = 0, CellShading? shading = null);
}

/// <summary>
/// Gets a column name and a cell's display text; a non-null result is the cell's hex fill colour.
/// </summary>
public delegate string? CellShading(string column, string value);
