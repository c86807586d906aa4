using VelriLio.Maui.EmassKit.Models;
using Telerik.Documents.Common.Model;
using Telerik.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Documents.Spreadsheet.Model;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Builds the "POA&amp;M Update Changes" .xlsx: a header row and one row per changed field
/// (<see cref="PoamUpdateDiff.CompareAll"/>), so a reviewer can read what the update alters.
/// </summary>
public static class PoamChangeLogWriter
{
    private static readonly string[] Headers = ["POA&M Item", "Action", "Field", "Change", "Before", "After"];

    private static readonly ThemableColor LightGray = new(Telerik.Documents.Media.Color.FromArgb(0xFF, 211, 211, 211));

    /// <summary>The stream is rewound to 0 for the caller.</summary>
    public static Task<MemoryStream> WriteAsync(IEnumerable<PoamUpdateItem> items) => Task.Run(() =>
    {
        var workbook = new Workbook();
        Worksheet sheet = workbook.Worksheets.Add();
        sheet.Name = "Changes";

        for (int c = 0; c < Headers.Length; c++)
        {
            sheet.Cells[0, c].SetValue(Headers[c]);
            sheet.Cells[0, c].SetIsBold(true);
            sheet.Cells[0, c].SetFill(PatternFill.CreateSolidFill(LightGray));
        }

        int row = 1;
        foreach (PoamFieldChange change in PoamUpdateDiff.CompareAll(items))
        {
            string?[] values = [change.ItemLabel, change.Item.ActionDisplay, change.Field, change.KindDisplay, change.Before, change.After];
            for (int c = 0; c < values.Length; c++)
                if (!string.IsNullOrEmpty(values[c])) sheet.Cells[row, c].SetValueAsText(values[c]!);
            row++;
        }

        // Column width is cosmetic, so a failing auto-fit is ignored.
        try { sheet.Columns[0, Headers.Length - 1].AutoFitWidth(); } catch { }

        var ms = new MemoryStream();
        new XlsxFormatProvider().Export(workbook, ms);
        ms.Position = 0;
        return ms;
    });
}
