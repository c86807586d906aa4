/*
 * One named sheet for a workbook export: its header labels and string rows.
 */
namespace VelriLio.Maui.Baseline.Services.Export;

public sealed class ExportSheet
{
    public required string Name { get; init; }
    public required IReadOnlyList<string> Columns { get; init; }
    public required IReadOnlyList<IReadOnlyList<string>> Rows { get; init; }
}
