using System.Collections.Generic;
using System.Data;

namespace VelriLio.ReportKit.Writers;

/// <summary>
/// The output contract of the report engine. Composition code sees no spreadsheet type,
/// so writers are swappable without touching reports.
/// </summary>
public interface IWorkbookWriter
{
    /// <summary>
    /// The resulting sheet name can differ from the requested one, since it is cleaned and made
    /// unique.
    /// </summary>
    IWorksheetWriter AddSheet(string name);
}

/// <summary>
/// Blocks stack top to bottom in call order. No method takes a row position.
/// </summary>
public interface IWorksheetWriter
{
    void AddTitle(string text);

    void AddKeyValues(IEnumerable<(string Key, string Value)> pairs);

    void AddNote(string text);

    void AddSpacer();

    /// <summary>Category/count/share rows. Empty category list → no-op.</summary>
    void AddBarChart(string caption, IReadOnlyList<ChartBar> bars);

    /// <summary>KPI figures for a dashboard band.</summary>
    void AddKpiBand(IReadOnlyList<KpiFigure> figures);

    /// <summary>Header+rows grid.</summary>
    void AddTable(DataTable table, CellShading? shading = null);
}
