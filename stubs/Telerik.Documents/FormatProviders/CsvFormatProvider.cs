// Stand-in for Telerik Document Processing: writes a worksheet as comma-separated text.
using System.Text;
using Telerik.Documents.Spreadsheet.Model;

namespace Telerik.Documents.FormatProviders.Csv;

public sealed class CsvFormatProvider
{
    private readonly Encoding _encoding;

    /// <summary>Writes UTF-8 without a byte-order mark.</summary>
    public CsvFormatProvider()
        : this(new UTF8Encoding(false))
    {
    }

    public CsvFormatProvider(Encoding encoding) => _encoding = encoding;

    /// <summary>
    /// Writes the active worksheet (else the first) from A1 to the last used cell: one line a row,
    /// values in the General format, quoted where they hold a comma, quote or line break.
    /// </summary>
    public void Export(Workbook workbook, Stream output)
    {
        using var writer = new StreamWriter(output, _encoding, bufferSize: 4096, leaveOpen: true);
        var sheet = workbook.ActiveWorksheet ?? workbook.Worksheets.FirstOrDefault();
        if (sheet?.UsedCellRange is not { } used)
            return;
        for (var row = 0; row <= used.ToIndex.RowIndex; row++)
        {
            var fields = new List<string>();
            for (var column = 0; column <= used.ToIndex.ColumnIndex; column++)
                fields.Add(Quote(sheet.Cells[row, column].GetValue().Value.GetResultValueAsString(CellValueFormat.GeneralFormat) ?? string.Empty));
            writer.Write(string.Join(',', fields));
            writer.Write("\r\n");
        }
    }

    private static string Quote(string field) =>
        field.IndexOfAny([',', '"', '\r', '\n']) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
}
