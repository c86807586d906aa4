/*
 * Column headers and rows of trimmed cell text read from one worksheet.
 */
namespace VelriLio.Maui.Baseline.Services.Export;

public sealed class ExcelSheetData
{
    public required IReadOnlyList<string> Headers { get; init; }
    public required IReadOnlyList<IReadOnlyList<string>> Rows { get; init; }
}
