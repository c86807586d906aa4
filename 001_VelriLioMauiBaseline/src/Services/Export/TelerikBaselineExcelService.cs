/*
 * Reads and writes .xlsx workbooks with the Telerik spreadsheet API, running each public operation
 * inside Task.Run. The export methods build a new Workbook, then serialise it to the destination
 * stream in one step through Export. The full export writes one worksheet per ExportSheet from
 * BaselineExportBuilder.BuildAll. The eMASS export writes a single "Hardware" sheet placed by
 * EmassHardwareExport's coordinates. The read methods load the whole stream, pick a worksheet by
 * name or else the first one, and turn its used cell range into trimmed strings through
 * GetCellText. Both header-writing paths share the static HeaderFill.
 */
using Telerik.Documents.Spreadsheet.Model;
using Telerik.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services.Import;
using VelriLio.Maui.Baseline.Services.Export;

// ─── Telerik Spreadsheet Excel Import/Export Service ────────────────────────
// All import and export uses the Telerik Spreadsheet API.
// ─────────────────────────────────────────────────────────────────────────────

namespace VelriLio.Maui.Baseline.Services.Export;

public sealed class TelerikBaselineExcelService : IBaselineExcelService
{
    public Task ExportWorkbookAsync(
        BaselineDocument document,
        Stream destination,
        CancellationToken cancellationToken = default)
    {
        // The token is also passed to Task.Run, so a token that is already cancelled stops the
        // work before it starts.
        return Task.Run(() =>
        {
            var workbook = new Workbook();

            foreach (ExportSheet sheet in BaselineExportBuilder.BuildAll(document))
            {
                // Cancellation is checked only between sheets. Because Export runs after the loop,
                // cancelling here means nothing is written to destination.
                cancellationToken.ThrowIfCancellationRequested();
                WriteSheet(workbook, sheet);
            }

            Export(workbook, destination);
        }, cancellationToken);
    }

    public Task ExportEmassHardwareAsync(
        BaselineDocument document,
        EmassHardwareHeader header,
        Stream destination,
        CancellationToken cancellationToken = default)
    {
        return Task.Run(() =>
        {
            var workbook = new Workbook();
            CreateHardwareWorksheet(workbook, document, header, cancellationToken);
            Export(workbook, destination);
        }, cancellationToken);
    }

    public Task<HostInfoImportData> ReadHostInfoAsync(
        Stream source,
        string? worksheetName = null,
        CancellationToken cancellationToken = default)
    {
        return Task.Run(() =>
        {
            Workbook workbook = new XlsxFormatProvider().Import(source);
            var allSheetNames = workbook.Worksheets.Select(w => w.Name).ToList();

            // A null name selects the first sheet. A name that matches no sheet also falls back to
            // the first sheet, with no error.
            Worksheet worksheet = worksheetName is null
                ? workbook.Worksheets.First()
                : workbook.Worksheets.FirstOrDefault(w => w.Name == worksheetName)
                  ?? workbook.Worksheets.First();
            // An empty sheet has no used range, so an empty result is returned that still lists
            // every worksheet name.
            CellRange? used = worksheet.UsedCellRange;

            var headers = new List<string>();
            var rows = new List<HostInfoImportRow>();

            if (used is null)
            {
                return new HostInfoImportData
                {
                    Headers = headers,
                    Rows = rows,
                    WorksheetNames = allSheetNames
                };
            }

            // The used range need not start at A1, and its top row is treated as the header row.
            // Example: data in B3:D10 gives headers from row index 2 and columns 1–3, with data
            // rows at indexes 3–9.
            int top = used.FromIndex.RowIndex;
            int bottom = used.ToIndex.RowIndex;
            int left = used.FromIndex.ColumnIndex;
            int right = used.ToIndex.ColumnIndex;

            for (int c = left; c <= right; c++)
                headers.Add(GetCellText(worksheet, top, c));

            for (int r = top + 1; r <= bottom; r++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Keys ignore case. Columns with blank headers are skipped, and when header texts
                // repeat, the leftmost column's value is kept. Every row in the range is added,
                // including blank ones.
                var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int c = left; c <= right; c++)
                {
                    string header = headers[c - left];
                    if (string.IsNullOrEmpty(header))
                        continue;
                    if (!dict.ContainsKey(header))
                        dict[header] = GetCellText(worksheet, r, c);
                }

                rows.Add(new HostInfoImportRow { Values = dict });
            }

            return new HostInfoImportData { Headers = headers, Rows = rows, WorksheetNames = allSheetNames };
        }, cancellationToken);
    }

    public Task<IReadOnlyList<string>> ListWorksheetsAsync(Stream source, CancellationToken ct = default)
    {
        // The explicit type argument lets the List be returned as IReadOnlyList<string>.
        return Task.Run<IReadOnlyList<string>>(() =>
        {
            Workbook workbook = new XlsxFormatProvider().Import(source);
            return workbook.Worksheets.Select(w => w.Name).ToList();
        }, ct);
    }

    public Task<ExcelSheetData> ReadWorksheetAsync(
        Stream source,
        string worksheetName,
        int headerRowIndex,
        CancellationToken ct = default)
    {
        return Task.Run(() =>
        {
            Workbook workbook = new XlsxFormatProvider().Import(source);
            Worksheet worksheet = workbook.Worksheets.FirstOrDefault(w => w.Name == worksheetName)
                                  ?? workbook.Worksheets.First();
            var headers = new List<string>();
            var rows = new List<IReadOnlyList<string>>();

            CellRange? used = worksheet.UsedCellRange;
            if (used is null)
                return new ExcelSheetData { Headers = headers, Rows = rows };

            // headerRowIndex is 1-based, and values below 1 clamp to the first row. Example: 0 or
            // 1 gives hRow 0, and 3 gives hRow 2. Rows above the header are ignored, but the
            // column span still comes from the used range.
            int hRow = Math.Max(1, headerRowIndex) - 1;
            int bottom = used.ToIndex.RowIndex;
            int left = used.FromIndex.ColumnIndex;
            int right = used.ToIndex.ColumnIndex;

            for (int c = left; c <= right; c++)
            {
                string header = GetCellText(worksheet, hRow, c);
                // Placeholder numbers count from the used range's left edge. If the range starts
                // at column C and its first header is blank, that header becomes "Column 1".
                headers.Add(string.IsNullOrEmpty(header) ? $"Column {c - left + 1}" : header);
            }

            // Every row has the same width as headers. If the header row lies below the last used
            // row, no rows are returned.
            for (int r = hRow + 1; r <= bottom; r++)
            {
                ct.ThrowIfCancellationRequested();
                var row = new List<string>(right - left + 1);
                for (int c = left; c <= right; c++)
                    row.Add(GetCellText(worksheet, r, c));
                rows.Add(row);
            }

            return new ExcelSheetData { Headers = headers, Rows = rows };
        }, ct);
    }

    private static void WriteSheet(Workbook workbook, ExportSheet sheet)
    {
        Worksheet worksheet = workbook.Worksheets.Add();
        worksheet.Name = SafeSheetName(sheet.Name);

        for (int c = 0; c < sheet.Columns.Count; c++)
        {
            CellSelection cell = worksheet.Cells[0, c];
            cell.SetValue(sheet.Columns[c]);
            cell.SetIsBold(true);
        }

        // With zero columns the range would end at index -1, so the fill is skipped.
        if (sheet.Columns.Count > 0)
            worksheet.Cells[0, 0, 0, sheet.Columns.Count - 1].SetFill(HeaderFill);

        // Data starts at row index 1, under the header. Empty strings are skipped so those cells
        // stay blank, and cells beyond Columns.Count are still written.
        for (int r = 0; r < sheet.Rows.Count; r++)
        {
            IReadOnlyList<string> row = sheet.Rows[r];
            for (int c = 0; c < row.Count; c++)
            {
                if (string.IsNullOrEmpty(row[c]))
                    continue;
                worksheet.Cells[r + 1, c].SetValue(row[c]);
            }
        }

        TryAutoFit(worksheet, sheet.Columns.Count);
    }

    private static void CreateHardwareWorksheet(
        Workbook workbook,
        BaselineDocument document,
        EmassHardwareHeader header,
        CancellationToken cancellationToken)
    {
        Worksheet ws = workbook.Worksheets.Add();
        ws.Name = "Hardware";

        foreach ((int row, int col, string label) in EmassHardwareExport.HeaderLabels)
        {
            ws.Cells[row, col].SetValue(label);
            ws.Cells[row, col].SetIsBold(true);
        }

        // Empty header values are skipped so the value cells stay blank.
        foreach ((int row, int col, string value) in EmassHardwareExport.BuildHeaderValues(header))
            if (!string.IsNullOrEmpty(value))
                ws.Cells[row, col].SetValue(value);

        IReadOnlyList<string> headers = EmassHardwareExport.ColumnHeaders;
        for (int col = 0; col < headers.Count; col++)
        {
            CellSelection cell = ws.Cells[EmassHardwareExport.ColumnHeaderRow, col];
            cell.SetValue(headers[col]);
            cell.SetIsBold(true);
        }

        // The fill covers row index 6 from column 0 to the last header column (A–U for 21
        // headers).
        ws.Cells[EmassHardwareExport.ColumnHeaderRow, 0, EmassHardwareExport.ColumnHeaderRow, headers.Count - 1]
          .SetFill(HeaderFill);

        IReadOnlyList<IReadOnlyList<string>> rows = EmassHardwareExport.BuildRows(document);
        for (int r = 0; r < rows.Count; r++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The first host lands on 0-based row 7, just below the column headers.
            int targetRow = EmassHardwareExport.DataStartRow + r;
            IReadOnlyList<string> cells = rows[r];
            for (int col = 0; col < cells.Count; col++)
            {
                if (string.IsNullOrEmpty(cells[col]))
                    continue;
                ws.Cells[targetRow, col].SetValue(cells[col]);
            }
        }

        TryAutoFit(ws, headers.Count);
    }

    private static string GetCellText(Worksheet worksheet, int row, int col)
    {
        // The cell's value is rendered as a string in the general format and trimmed. A null
        // result becomes an empty string, so callers never see null.
        CellValue cellValue = worksheet.Cells[row, col].GetValue().Value;
        return cellValue.GetResultValueAsString(CellValueFormat.GeneralFormat)?.Trim() ?? "";
    }

    private static void Export(Workbook workbook, Stream destination)
    {
        new XlsxFormatProvider().Export(workbook, destination);
    }

    private static void TryAutoFit(Worksheet worksheet, int columnCount)
    {
        // Auto-fit on a zero-column range would end at index -1, so it is skipped.
        if (columnCount <= 0)
            return;

        try
        {
            // The bare catch swallows any auto-fit failure so that the sheet data still exports.
            worksheet.Columns[0, columnCount - 1].AutoFitWidth();
        }
        catch
        {
            // Data is more important than auto-fit, so treat this as cosmetic.
        }
    }

    private static string SafeSheetName(string name)
    {
        // Each of \ / ? * [ ] : becomes a space, then the name is cut to 31 characters, Excel's
        // sheet-name limit. Example: "Hosts: A/B" becomes "Hosts  A B".
        string cleaned = new(name.Select(ch => "\\/?*[]:".Contains(ch) ? ' ' : ch).ToArray());
        return cleaned.Length <= 31 ? cleaned : cleaned[..31];
    }

    /// <summary>
    /// One shared, read-only solid fill for both header paths, using the same colour for foreground
    /// and background.
    /// </summary>
    private static readonly PatternFill HeaderFill = new(
        PatternType.Solid,
        new Telerik.Documents.Common.Model.ThemableColor(Telerik.Documents.Media.Color.FromArgb(255, 173, 216, 230)),
        new Telerik.Documents.Common.Model.ThemableColor(Telerik.Documents.Media.Color.FromArgb(255, 173, 216, 230)));
}
