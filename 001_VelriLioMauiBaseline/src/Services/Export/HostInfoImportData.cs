/*
 * Holds the header texts and rows of one worksheet, with every worksheet name in the workbook.
 * Each row's values are keyed by header text.
 */
using VelriLio.Maui.Baseline.Services.Import;

namespace VelriLio.Maui.Baseline.Services.Export;

public sealed class HostInfoImportData
{
    public required IReadOnlyList<string> Headers { get; init; }
    public required IReadOnlyList<HostInfoImportRow> Rows { get; init; }
    public required IReadOnlyList<string> WorksheetNames { get; init; }
}
