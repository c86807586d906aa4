/*
 * Declares the Excel work the editor hands off. Exports write a whole workbook, or an eMASS
 * hardware sheet with its header, into a stream the caller supplies. Reads take a source stream
 * and list its worksheet names, pull host info from an optional named sheet, or read one sheet
 * with a given header row index.
 */
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.Services.Export;

/// <summary>Workbook export and the worksheet reads behind Excel import and compare.</summary>
public interface IBaselineExcelService
{
    Task ExportWorkbookAsync(BaselineDocument document, Stream destination, CancellationToken cancellationToken = default);
    Task ExportEmassHardwareAsync(BaselineDocument document, EmassHardwareHeader header, Stream destination, CancellationToken cancellationToken = default);
    Task<HostInfoImportData> ReadHostInfoAsync(Stream source, string? worksheetName = null, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<string>> ListWorksheetsAsync(Stream source, CancellationToken ct = default);
    Task<ExcelSheetData> ReadWorksheetAsync(Stream source, string worksheetName, int headerRowIndex, CancellationToken ct = default);
}
