/*
 * Turns a list of test-result entries into an in-memory .xlsx. WriteAsync runs Build on a worker
 * thread, and Build writes the banner (rows 1–5) and the column headers (row 6), then one row per
 * entry from row 7, then borders and auto-fits the block. The Telerik xlsx provider exports the
 * result. The Columns table supplies both header text and per-entry values, so its order fixes the
 * column positions, while the banner's merged blocks assume the fixed 20-column width set by
 * LastColumnIndex.
 */
using VelriLio.Maui.EmassKit.Models;
using System.IO;
using Telerik.Documents.Common.Model;
using Telerik.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Documents.Spreadsheet.Model;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Builds the "Test Result Import" .xlsx — a banner block, a column header row, and one data row
/// per entry, using the Telerik spreadsheet model.
/// </summary>
public static class TrExportWriter
{
    // Fixed banner header cells.
    private const string BannerTitle = "*****CONTROLLED UNCLASSIFIED INFORMATION *****";
    /// <summary>
    /// The title goes in row 0 and these three texts in column A of rows 2–4; the two labels sit
    /// above the entry and tail blocks of row 4.
    /// </summary>
    private const string BannerRow3 = "Test Result Import Template: ";
    private const string BannerRow4 = "(System Type: )";
    private const string BannerRow5 = "Control / AP Information (read-only)";
    private const string BannerEntryLabel = "Enter Test Results Here";
    private const string BannerTailLabel = "Latest Test Results (read-only)";

    /// <summary>"Test Result Import" columns written from each entry.</summary>
    private static readonly (string Header, Func<TrImportEntry, object?> Get)[] Columns =
    [
        ("Control Acronym", e => e.ControlAcronym),
        ("Control Information", e => e.ControlInformation),
        ("Control Implementation Status", e => e.ControlImplementationStatus),
        ("Security Control Designation", e => e.SecurityControlDesignation),
        ("Control Implementation Narrative", e => e.ControlImplementationNarrative),
        ("AP Acronym", e => e.ApAcronym),
        ("CCI", e => e.Cci),
        ("CCI Definition", e => e.CciDefinition),
        ("Implementation Guidance", e => e.ImplementationGuidance),
        ("Assessment Procedures", e => e.AssessmentProcedures),
        ("Inherited", e => e.Inherited),
        ("Remote Inheritance Instance", e => e.RemoteInheritanceInstance),
        ("Compliance Status", e => e.ComplianceStatus),
        ("Date Tested", e => e.DateTested),
        ("Tested By", e => e.TestedBy),
        ("Test Results", e => e.TestResults),
    ];

    /// <summary>
    /// Index 19 makes the sheet 20 columns wide (A–T): Columns fills indices 0–15, and
    /// WriteColumnHeaders adds headers at 16–19 that receive no entry data.
    /// </summary>
    private const int LastColumnIndex = 19;   // Test Results
    private const int HeaderRowIndex = 5;     // column headers on row 6
    /// <summary>
    /// Zero-based, so entry r lands on row index 6 + r and the first entry is spreadsheet row 7.
    /// </summary>
    private const int DataRowStart = 6;

    /// <summary>
    /// Alpha is fixed at 0xFF, so every colour built here is fully opaque.
    /// </summary>
    private static ThemableColor Color(byte r, byte g, byte b) =>
        new ThemableColor(Telerik.Documents.Media.Color.FromArgb(0xFF, r, g, b));

    private static readonly ThemableColor Green = Color(0, 128, 0);
    private static readonly ThemableColor Gray = Color(128, 128, 128);
    private static readonly ThemableColor LightBlue = Color(173, 216, 230);
    private static readonly ThemableColor Black = Color(0, 0, 0);

    /// <summary>
    /// The caller owns the returned stream, which is rewound to position 0 so it can be read or
    /// saved at once. Cancellation before the task starts, or between rows inside Build, ends the
    /// task as canceled.
    /// </summary>
    public static Task<MemoryStream> WriteAsync(IReadOnlyList<TrImportEntry> entries, CancellationToken ct = default) => Task.Run(() =>
    {
        Workbook workbook = Build(entries, ct);
        var ms = new MemoryStream();
        var provider = new XlsxFormatProvider();
        provider.Export(workbook, ms);
        ms.Position = 0;
        return ms;
    }, ct);

    private static Workbook Build(IReadOnlyList<TrImportEntry> entries, CancellationToken ct)
    {
        var workbook = new Workbook();
        Worksheet sheet = workbook.Worksheets.Add();
        sheet.Name = "Test Result Import";

        WriteBanner(sheet);
        WriteColumnHeaders(sheet);

        for (int r = 0; r < entries.Count; r++)
        {
            ct.ThrowIfCancellationRequested();
            TrImportEntry entry = entries[r];
            int destRow = DataRowStart + r;

            for (int c = 0; c < Columns.Length; c++)
            {
                // A null value leaves the cell blank instead of writing an empty string.
                object? value = Columns[c].Get(entry);
                if (value is null)
                {
                    continue;
                }

                CellSelection cell = sheet.Cells[destRow, c];
                switch (value)
                {
                    // DateTime keeps its date type in the sheet, and every other value goes
                    // through ToString and is stored as literal text.
                    case DateTime dt:
                        cell.SetValue(dt);
                        break;
                    default:
                        cell.SetValueAsText(value.ToString() ?? string.Empty);
                        break;
                }
            }
        }

        // With 3 entries the bordered block ends at row index 8. With none, Math.Max keeps it at
        // 6, so an empty export still borders one blank row under the headers.
        int lastDataRow = DataRowStart + Math.Max(entries.Count - 1, 0);
        var bodyBorder = new CellBorder(CellBorderStyle.Thin, Black);
        sheet.Cells[0, 0, lastDataRow, LastColumnIndex]
             .SetBorders(new CellBorders(
                 left: bodyBorder, right: bodyBorder, top: bodyBorder, bottom: bodyBorder,
                 insideHorizontal: bodyBorder, insideVertical: bodyBorder,
                 diagonalUp: null, diagonalDown: null));

        // Any exception from auto-fitting is swallowed, because it only affects column widths.
        try { sheet.Columns[0, LastColumnIndex].AutoFitWidth(); } catch { /* layout only — never fail the write */ }

        return workbook;
    }

    private static void WriteBanner(Worksheet sheet)
    {
        sheet.Cells[0, 0].SetValue(BannerTitle);
        sheet.Cells[2, 0].SetValue(BannerRow3);
        sheet.Cells[3, 0].SetValue(BannerRow4);
        sheet.Cells[4, 0].SetValue(BannerRow5);
        sheet.Cells[4, 12].SetValue(BannerEntryLabel);
        sheet.Cells[4, 16].SetValue(BannerTailLabel);

        IFill titleFill = PatternFill.CreateSolidFill(Green);
        IFill grayFill = PatternFill.CreateSolidFill(Gray);
        IFill blueFill = PatternFill.CreateSolidFill(LightBlue);

        // Rows 0–3 each span all 20 columns, with the fill set on each merged block's top-left
        // cell; row 1 holds no text.
        sheet.Cells[0, 0, 0, LastColumnIndex].Merge();
        sheet.Cells[0, 0].SetFill(titleFill);

        for (int r = 1; r <= 3; r++)
        {
            sheet.Cells[r, 0, r, LastColumnIndex].Merge();
            sheet.Cells[r, 0].SetFill(grayFill);
        }

        // Row 4 splits into three merged blocks: 0–10 for control/AP information, 12–15 (blue)
        // over the Compliance Status through Test Results entry columns, and 16–19 over the tail
        // headers. Column 11 stays unmerged.
        sheet.Cells[4, 0, 4, 10].Merge();
        sheet.Cells[4, 0].SetHorizontalAlignment(RadHorizontalAlignment.Center);
        sheet.Cells[4, 12, 4, 15].Merge();
        sheet.Cells[4, 12].SetHorizontalAlignment(RadHorizontalAlignment.Center);
        sheet.Cells[4, 12].SetFill(blueFill);
        sheet.Cells[4, 16, 4, LastColumnIndex].Merge();
        sheet.Cells[4, 16].SetHorizontalAlignment(RadHorizontalAlignment.Center);
    }

    private static void WriteColumnHeaders(Worksheet sheet)
    {
        // Header c goes to column c, matching the per-entry loop in Build.
        for (int c = 0; c < Columns.Length; c++)
        {
            sheet.Cells[HeaderRowIndex, c].SetValue(Columns[c].Header);
        }

        // Tail columns are read-only snapshot columns.
        sheet.Cells[HeaderRowIndex, 16].SetValue("Compliance Status");
        sheet.Cells[HeaderRowIndex, 17].SetValue("Date Tested");
        sheet.Cells[HeaderRowIndex, 18].SetValue("Tested By");
        sheet.Cells[HeaderRowIndex, 19].SetValue("Test Results");
    }
}
