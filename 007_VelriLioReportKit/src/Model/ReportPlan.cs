using VelriLio.ReportKit.Sections;

namespace VelriLio.ReportKit.Model;

/// <summary>The preflight result shown before export: what each section will
/// contribute, how many rows, which sheets and how many PDF pages.</summary>
public sealed record ReportPlan(
    IReadOnlyList<ReportSectionSummary> Sections,
    int TotalRows,
    int SheetCount,
    int EstimatedPdfPages,
    IReadOnlyList<string> Warnings)
{
    /// <summary>
    /// IsEmpty depends on TotalRows only, so a plan can be empty while Sections still lists
    /// entries.
    /// </summary>
    public IEnumerable<ReportSectionSummary> NonEmpty => Sections.Where(s => !s.IsEmpty);

    public bool IsEmpty => TotalRows == 0;
}

/// <summary>Builds the preflight from the enabled sections. Fail-soft: a section
/// that cannot be summarised becomes an empty entry with a warning rather than
/// aborting the plan.</summary>
internal static class ReportPlanBuilder
{
    /// <summary>An estimate of printable rows per PDF page.</summary>
    private const int RowsPerPdfPage = 34;

    /// <summary>
    /// Page count is one summary page plus ceil(rows / 34) per non-empty section, minimum one each;
    /// for 70 rows and 10 rows that is 1 + 3 + 1 = 5.
    /// </summary>
    public static ReportPlan Build(IReadOnlyList<IReportSection> sections, ReportContext ctx)
    {
        var summaries = new List<ReportSectionSummary>();
        var warnings = new List<string>();
        foreach (var section in sections)
        {
            ReportSectionSummary summary;
            // A throwing section still gets a zero-row summary so the plan lists every selected
            // section.
            try { summary = section.Summarize(ctx); }
            catch (Exception ex)
            {
                summary = new ReportSectionSummary(section.Key, section.Title, 0, 0, "Could not be summarised: " + ex.Message);
                warnings.Add($"{section.Title}: {ex.Message}");
            }
            summaries.Add(summary);
        }

        // Empty sections are kept in Sections but excluded from rows, sheets and pages.
        var nonEmpty = summaries.Where(s => !s.IsEmpty).ToList();
        var totalRows = nonEmpty.Sum(s => s.RowCount);

        // Summary plus one sheet per non-empty section.
        var sheetCount = nonEmpty.Count + 1;

        // One summary page plus at least one page per non-empty section.
        var pdfPages = 1 + nonEmpty.Sum(s => Math.Max(1, (int)Math.Ceiling(s.RowCount / (double)RowsPerPdfPage)));

        // An empty selection still yields one sheet and one PDF page, the summary alone.
        if (summaries.Count == 0) warnings.Add("No sections selected.");
        else if (nonEmpty.Count == 0) warnings.Add("Every selected section is empty under the current scope.");

        return new ReportPlan(summaries, totalRows, sheetCount, pdfPages, warnings);
    }
}
