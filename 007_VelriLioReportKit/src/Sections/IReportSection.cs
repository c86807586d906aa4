using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Writers;

namespace VelriLio.ReportKit.Sections;

/// <summary>
/// The unit a report is assembled from — one headed block of content that every output format
/// can render. A PDF and a workbook are projections of the same section, which is what keeps
/// them from drifting apart the way separately written exports would.
///
/// Implementations are data blocks and prose. They do not query the database themselves: the
/// host hydrates a DataTable and hands it in. A section stays a pure function of its data so it
/// can be tested without a checklist store standing up behind it.
/// </summary>
public interface IReportSection
{
    /// <summary>
    /// Stable identity. Written into saved report definitions and the section catalogue — so it
    /// must never be renamed once released.
    /// </summary>
    string Key { get; }

    /// <summary>
    /// Used as the PDF heading and as the Excel sheet name. Two sections with the same title in one
    /// report ask the workbook for the same sheet name.
    /// </summary>
    string Title { get; }

    /// <summary>
    /// Grouping for the section catalogue — e.g. "Executive", "Endpoints", "Findings".
    /// Purely presentational; it carries no authorization meaning. Per-row access is enforced by
    /// the host query that builds the data, not by this label.
    /// </summary>
    string Category { get; }

    /// <summary>
    /// One line shown in the catalogue so a non-author can tell sections apart.
    /// </summary>
    string? Description { get; }

    /// <summary>
    /// Whether the section has meaningful content for this composition, so only sections that
    /// will render are offered rather than letting a user compose a report that comes out empty.
    /// </summary>
    bool IsAvailable(ReportContext ctx);

    /// <summary>
    /// Pre-flight shape of the section under the current scope — row/column counts and an
    /// optional caveat (e.g. "PDF shows the first 500 rows; the Excel export carries all of
    /// them"). Lets the preview report what an export will do before anyone clicks it.
    /// </summary>
    ReportSectionSummary Summarize(ReportContext ctx);

    /// <summary>Adds this section's blocks to the workbook.</summary>
    void WriteExcel(IWorkbookWriter workbook, ReportContext ctx);

    /// <summary>Adds this section's blocks to the PDF document.</summary>
    void WritePdf(IDocumentWriter document, ReportContext ctx);
}

/// <summary>
/// What a section contributes, computed under the current scope before anything is rendered.
/// </summary>
/// <param name="Key">The section identity — see <see cref="IReportSection.Key"/>.</param>
/// <param name="Title">The section title.</param>
/// <param name="RowCount">
/// Rows the Excel export will carry. Zero means the section has no content.
/// </param>
/// <param name="ColumnCount">
/// Columns the Excel export will carry. The PDF may be narrower — truncation is a PDF concern
/// and is stated in <paramref name="Note"/>, not hidden.
/// </param>
/// <param name="Note">
/// A caveat worth showing the reviewer before export, such as a row cap. <c>null</c> when there
/// is nothing to say.
/// </param>
public sealed record ReportSectionSummary(
    string Key,
    string Title,
    int RowCount,
    int ColumnCount,
    string? Note = null)
{
    /// <summary>True when the section contributes no rows.</summary>
    public bool IsEmpty => RowCount == 0;
}
