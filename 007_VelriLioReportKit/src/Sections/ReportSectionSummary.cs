namespace VelriLio.ReportKit.Sections;

/// <summary>
/// One row of the "what does this package contain" table the host shows the user before
/// they generate — *before* anything is written, so a miscount surfaces a moment earlier
/// and for far less cost than a bad PDF.
/// </summary>
/// <param name="Key">Stable section key.</param>
/// <param name="Title">Display title.</param>
/// <param name="RowCount">
/// Rows the section will carry (data rows, not counting a header). Zero means the section
/// contributes nothing and should be skipped.
/// </param>
/// <param name="ColumnCount">Columns the section will carry; 0 for non-tabular sections.</param>
/// <param name="Note">
/// Optional caveat shown next to the row — e.g. "PDF shows the first 5,000 of 12,431 rows".
/// </param>
public sealed record ReportSectionSummary(
    string Key,
    string Title,
    int RowCount,
    int ColumnCount,
    string? Note = null)
{
    /// <summary>True when generating this section would produce nothing.</summary>
    public bool IsEmpty => RowCount == 0;
}
