using System.Reflection;
using ClosedXML.Excel;
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.Services;

/// <summary>
/// Turns a baseline's software list into a workbook the eMASS portal will accept:
/// an .xlsx built from the embedded template, with a <c>SoftwareList</c> table on
/// the <c>Software</c> sheet starting at A7, written cell by cell.
/// </summary>
public static class EmassSoftwareExport
{
    private const string SheetName = "Software";
    private const string TableName = "SoftwareList";
    private const string TemplateSuffix = "eMASS_HWSWList_Template.xlsx";

    // The template's fixed layout: 34 columns, headers on row 7, data from row 8.
    private const int HeaderRow = 7;
    private const int FirstDataRow = 8;
    private const int LastColumn = 34;

    public static List<SoftwareListEntry> SelectEntries(BaselineDocument document)
    {
        // Only current approved entries are exported: anything off the list or with a removal date
        // is left out. They are sorted by the same name written in column 4.
        return document.SoftwareList
            .Where(e => e.OnSoftwareList && e.DateRemoved is null)
            .OrderBy(e => Display(e), StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public static MemoryStream Build(BaselineDocument document)
    {
        var entries = SelectEntries(document);

        using var template = OpenTemplate();
        using var workbook = new XLWorkbook(template);

        // Keep only the Software sheet the template ships.
        foreach (var extra in workbook.Worksheets.Where(w => w.Name != SheetName).ToList())
        {
            // ToList first because deleting while enumerating the worksheet collection would
            // change it underneath the loop.
            extra.Delete();
        }

        var ws = workbook.Worksheet(SheetName);

        // Drop every data validation the template carries on this sheet.
        ws.DataValidations.Delete(_ => true);

        for (int i = 0; i < entries.Count; i++)
        {
            // The row for entry i is 8 + i and its "No." is i + 1, so the third entry goes on row
            // 10 numbered 3.
            WriteRow(ws, FirstDataRow + i, i + 1, entries[i]);
        }

        AddSoftwareListTable(ws, entries.Count);
        StyleGrid(ws, entries.Count);

        var stream = new MemoryStream();
        workbook.SaveAs(stream);
        stream.Position = 0;
        return stream;
    }

    private static void WriteRow(IXLWorksheet ws, int row, int ordinal, SoftwareListEntry e)
    {
        ws.Cell(row, 1).Value = ordinal;                        // No.
        SetText(ws, row, 2, e.SoftwareType);                    // Software Type
        SetText(ws, row, 3, e.SoftwareVendor);                  // Developer
        SetText(ws, row, 4, Display(e));                        // Software Name
        SetText(ws, row, 5, e.Version);                         // Version

        // License count columns get "0"; the columns beside them (19 / 21) stay blank.
        ws.Cell(row, 18).Value = "0";
        ws.Cell(row, 20).Value = "0";

        SetText(ws, row, 25, e.ApprovalStatus);                 // Approval Status
        // The EOL cell is left empty when there is no date, rather than written blank.
        if (e.EndOfLifeDate is { } eol)
        {
            ws.Cell(row, 30).Value = eol;                       // EOL / EOSL date
        }
        ws.Cell(row, 32).Value = e.Critical ? "Yes" : "No";     // Critical
        SetText(ws, row, 33, e.Location);                       // Location
        SetText(ws, row, LastColumn, e.Purpose);                // Purpose
    }

    private static void SetText(IXLWorksheet ws, int row, int column, string? value)
    {
        // Blank values leave the template cell untouched; other values are trimmed before writing.
        if (!string.IsNullOrWhiteSpace(value))
        {
            ws.Cell(row, column).Value = value.Trim();
        }
    }

    /// <summary>The display name, falling back to the Software field when no
    /// display name is set.</summary>
    private static string Display(SoftwareListEntry e) =>
        string.IsNullOrWhiteSpace(e.DisplayName) ? (e.Software ?? string.Empty).Trim() : e.DisplayName.Trim();

    private static void AddSoftwareListTable(IXLWorksheet ws, int dataRows)
    {
        // The table must have a body row, so with no entries it still spans rows 7–8; with 5
        // entries it spans 7–12.
        var lastRow = HeaderRow + Math.Max(dataRows, 1);
        // The range covers the full 34 columns so the table matches the template's header width.
        var table = ws.Range(HeaderRow, 1, lastRow, LastColumn).CreateTable(TableName);

        // No table theme: StyleGrid sets the header fill, the grid and the row striping.
        table.Theme = XLTableTheme.None;
    }

    /// <summary>
    /// Bold, light-blue header row, a thin grid around header and data, and a
    /// pale fill on every other data row starting with the first.
    /// </summary>
    private static void StyleGrid(IXLWorksheet ws, int dataRows)
    {
        var border = XLBorderStyleValues.Thin;

        var header = ws.Range(HeaderRow, 1, HeaderRow, LastColumn);
        header.Style.Font.Bold = true;
        header.Style.Fill.BackgroundColor = XLColor.FromHtml("#ADD8E6");
        header.Style.Border.OutsideBorder = border;
        header.Style.Border.InsideBorder = border;

        // With no data only the header is styled; the empty body row of the table gets no grid.
        if (dataRows <= 0)
        {
            return;
        }

        var block = ws.Range(FirstDataRow, 1, FirstDataRow + dataRows - 1, LastColumn);
        block.Style.Border.OutsideBorder = border;
        block.Style.Border.InsideBorder = border;

        // Step of 2 from 0 shades data rows 8, 10, 12 and so on.
        for (int row = 0; row < dataRows; row += 2)
        {
            ws.Range(FirstDataRow + row, 1, FirstDataRow + row, LastColumn)
                .Style.Fill.BackgroundColor = XLColor.FromHtml("#EBF5FB");
        }
    }

    private static Stream OpenTemplate()
    {
        // Matched by suffix because the manifest name carries the assembly's namespace prefix.
        var assembly = typeof(EmassSoftwareExport).GetTypeInfo().Assembly;
        var name = assembly.GetManifestResourceNames()
                           .FirstOrDefault(n => n.EndsWith(TemplateSuffix, StringComparison.OrdinalIgnoreCase))
                   ?? throw new InvalidOperationException($"Embedded template '{TemplateSuffix}' not found in {assembly.GetName().Name}.");

        return assembly.GetManifestResourceStream(name)
               ?? throw new InvalidOperationException($"Embedded template '{name}' could not be opened.");
    }
}
