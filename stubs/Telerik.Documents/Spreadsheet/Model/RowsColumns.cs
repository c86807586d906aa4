// Stand-in for Telerik Document Processing: whole rows and columns of a worksheet.
using System.Globalization;

namespace Telerik.Documents.Spreadsheet.Model;

public sealed class Columns
{
    private readonly Worksheet _sheet;

    internal Columns(Worksheet sheet) => _sheet = sheet;

    public ColumnSelection this[int columnIndex] => new(_sheet, columnIndex, columnIndex);

    public ColumnSelection this[int fromIndex, int toIndex] => new(_sheet, fromIndex, toIndex);
}

public sealed class ColumnSelection
{
    // Excel's widest column, in characters.
    private const double MaxWidth = 255;

    private readonly Worksheet _sheet;
    private readonly int _from;
    private readonly int _to;

    internal ColumnSelection(Worksheet sheet, int from, int to)
    {
        if (from < 0 || to < from)
            throw new ArgumentOutOfRangeException(nameof(from), "A column range runs from its first to its last column, at index 0 or more.");
        _sheet = sheet;
        _from = from;
        _to = to;
    }

    public void SetHidden(bool value)
    {
        for (var column = _from; column <= _to; column++)
            _sheet.GetOrAddColumn(column).IsHidden = value;
    }

    public void SetWidth(ColumnWidth value)
    {
        for (var column = _from; column <= _to; column++)
            _sheet.GetOrAddColumn(column).Width = value.Characters;
    }

    /// <summary>
    /// Fits each column to the longest text it shows now, estimated from the character count, the
    /// font size and bold. Cells merged across columns do not count, as in Excel; a column without
    /// values keeps its width.
    /// </summary>
    public void AutoFitWidth()
    {
        var widths = new Dictionary<int, double>();
        foreach (var ((row, column), cell) in _sheet.CellData)
        {
            if (column < _from || column > _to || cell.Value.Kind == CellValueKind.Empty || InWideMerge(row, column))
                continue;
            var longestLine = DisplayText(cell).Split('\n').Max(line => line.TrimEnd('\r').Length);
            var width = longestLine * (cell.FontSize ?? 11) / 11 * (cell.IsBold ? 1.1 : 1) + 1.5;
            widths[column] = Math.Max(widths.GetValueOrDefault(column), width);
        }
        foreach (var (column, width) in widths)
            _sheet.GetOrAddColumn(column).Width = Math.Min(Math.Round(width, 2), MaxWidth);
    }

    private bool InWideMerge(int row, int column) =>
        _sheet.MergedRanges.Any(r => r.FromIndex.ColumnIndex != r.ToIndex.ColumnIndex
            && row >= r.FromIndex.RowIndex && row <= r.ToIndex.RowIndex
            && column >= r.FromIndex.ColumnIndex && column <= r.ToIndex.ColumnIndex);

    // Close enough to what the cell shows to size its column: a date takes its format's length,
    // a percentage its number with a '%'.
    private static string DisplayText(CellData cell)
    {
        if (cell.Value.Kind != CellValueKind.Number || cell.Format.IsGeneral)
            return cell.Value.GeneralText;
        var format = cell.Format.FormatString;
        if (format.EndsWith('%'))
            return (cell.Value.Number * 100).ToString("G15", CultureInfo.CurrentCulture) + "%";
        if (format.Contains('y') || format.Contains('d'))
            return format;
        return cell.Value.GeneralText;
    }
}

public sealed class Rows
{
    private readonly Worksheet _sheet;

    internal Rows(Worksheet sheet) => _sheet = sheet;

    public RowColumnSelectionBase this[int fromIndex, int toIndex] => new RowSelection(_sheet, fromIndex, toIndex);
}

public abstract class RowColumnSelectionBase
{
    private protected RowColumnSelectionBase()
    {
    }

    /// <summary>Puts the rows or columns into an outline group one level deeper.</summary>
    public abstract void Group();
}

internal sealed class RowSelection : RowColumnSelectionBase
{
    private readonly Worksheet _sheet;
    private readonly int _from;
    private readonly int _to;

    internal RowSelection(Worksheet sheet, int from, int to)
    {
        if (from < 0 || to < from)
            throw new ArgumentOutOfRangeException(nameof(from), "A row range runs from its first to its last row, at index 0 or more.");
        _sheet = sheet;
        _from = from;
        _to = to;
    }

    public override void Group() => _sheet.RowGroups.Add((_from, _to));
}
