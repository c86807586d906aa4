// Stand-in for Telerik Document Processing: one cell or a range of cells, and what can be set on it.
using Telerik.Documents.Common.Model;

namespace Telerik.Documents.Spreadsheet.Model;

public sealed class Cells
{
    private readonly Worksheet _sheet;

    internal Cells(Worksheet sheet) => _sheet = sheet;

    public CellSelection this[int rowIndex, int columnIndex] =>
        new(_sheet, new CellRange(rowIndex, columnIndex, rowIndex, columnIndex));

    public CellSelection this[int fromRowIndex, int fromColumnIndex, int toRowIndex, int toColumnIndex] =>
        new(_sheet, new CellRange(fromRowIndex, fromColumnIndex, toRowIndex, toColumnIndex));
}

/// <summary>What <see cref="CellSelection.GetValue"/> returns: the value of the range's top-left cell.</summary>
public sealed class CellSelectionValue
{
    internal CellSelectionValue(CellValue value) => Value = value;

    public CellValue Value { get; }
}

public sealed class CellSelection
{
    private readonly Worksheet _sheet;
    private readonly CellRange _range;

    internal CellSelection(Worksheet sheet, CellRange range)
    {
        if (range.FromIndex.RowIndex < 0 || range.FromIndex.ColumnIndex < 0
            || range.ToIndex.RowIndex < range.FromIndex.RowIndex || range.ToIndex.ColumnIndex < range.FromIndex.ColumnIndex)
            throw new ArgumentOutOfRangeException(nameof(range), "A cell range runs from its top-left to its bottom-right cell, at index 0 or more.");
        _sheet = sheet;
        _range = range;
    }

    private int FromRow => _range.FromIndex.RowIndex;
    private int FromColumn => _range.FromIndex.ColumnIndex;
    private int ToRow => _range.ToIndex.RowIndex;
    private int ToColumn => _range.ToIndex.ColumnIndex;

    /// <summary>Sets typed text: a number, percentage, date or boolean where it reads as one, else text.</summary>
    public void SetValue(string value)
    {
        ForEachCell((_, _, cell) =>
        {
            var (parsed, format) = CellValueFactory.Parse(value ?? string.Empty, cell.Format);
            cell.Value = parsed;
            cell.Format = format;
        });
    }

    public void SetValue(double value) => ForEachCell((_, _, cell) => cell.Value = CellValue.FromNumber(value));

    public void SetValue(bool value) => ForEachCell((_, _, cell) => cell.Value = CellValue.FromBoolean(value));

    /// <summary>Sets a date as Excel stores one: a day number, shown with a date format if the cell has none.</summary>
    public void SetValue(DateTime value)
    {
        var dateFormat = new CellValueFormat(value.TimeOfDay == TimeSpan.Zero ? "m/d/yyyy" : "m/d/yyyy h:mm");
        ForEachCell((_, _, cell) =>
        {
            cell.Value = CellValue.FromNumber(value.ToOADate());
            if (cell.Format.IsGeneral)
                cell.Format = dateFormat;
        });
    }

    public void SetValue(ICellValue value)
    {
        var cellValue = value as CellValue ?? throw new ArgumentException("The value must come from this library.", nameof(value));
        ForEachCell((_, _, cell) => cell.Value = cellValue);
    }

    /// <summary>Sets the text as it is, without reading numbers or dates from it.</summary>
    public void SetValueAsText(string value)
    {
        var text = value ?? string.Empty;
        ForEachCell((_, _, cell) => cell.Value = text.Length == 0 ? CellValue.Empty : CellValue.FromText(text));
    }

    public CellSelectionValue GetValue() =>
        new(_sheet.CellData.TryGetValue((FromRow, FromColumn), out var cell) ? cell.Value : CellValue.Empty);

    public void SetFormat(CellValueFormat format) => ForEachCell((_, _, cell) => cell.Format = format);

    public void SetIsBold(bool value) => ForEachCell((_, _, cell) => cell.IsBold = value);

    public void SetIsItalic(bool value) => ForEachCell((_, _, cell) => cell.IsItalic = value);

    public void SetFontSize(double value) => ForEachCell((_, _, cell) => cell.FontSize = value);

    public void SetForeColor(ThemableColor value) => ForEachCell((_, _, cell) => cell.ForeColor = value);

    public void SetFill(IFill value)
    {
        var fill = value as PatternFill ?? throw new NotSupportedException("The stand-in fills cells with a PatternFill only.");
        ForEachCell((_, _, cell) => cell.Fill = fill);
    }

    public void SetHorizontalAlignment(RadHorizontalAlignment value) =>
        ForEachCell((_, _, cell) => cell.HorizontalAlignment = value);

    /// <summary>
    /// Sets the range's outer edges and the lines between its cells; a null border leaves that
    /// edge as it was.
    /// </summary>
    public void SetBorders(CellBorders borders)
    {
        ForEachCell((row, column, cell) =>
        {
            var left = column == FromColumn ? borders.Left : borders.InsideVertical;
            var right = column == ToColumn ? borders.Right : borders.InsideVertical;
            var top = row == FromRow ? borders.Top : borders.InsideHorizontal;
            var bottom = row == ToRow ? borders.Bottom : borders.InsideHorizontal;
            if (left is not null) cell.LeftBorder = left;
            if (right is not null) cell.RightBorder = right;
            if (top is not null) cell.TopBorder = top;
            if (bottom is not null) cell.BottomBorder = bottom;
        });
    }

    /// <summary>Merges the range into one cell; merged ranges it overlaps are undone first.</summary>
    public void Merge()
    {
        _sheet.MergedRanges.RemoveAll(r => r.Intersects(_range));
        if (FromRow != ToRow || FromColumn != ToColumn)
            _sheet.MergedRanges.Add(_range);
    }

    /// <summary>Removes the cells' values and formatting.</summary>
    public void Clear(ClearType type)
    {
        foreach (var key in _sheet.CellData.Keys.Where(InRange).ToList())
            _sheet.CellData.Remove(key);
    }

    private bool InRange((int Row, int Column) key) =>
        key.Row >= FromRow && key.Row <= ToRow && key.Column >= FromColumn && key.Column <= ToColumn;

    private void ForEachCell(Action<int, int, CellData> action)
    {
        for (var row = FromRow; row <= ToRow; row++)
            for (var column = FromColumn; column <= ToColumn; column++)
                action(row, column, _sheet.GetOrAddCell(row, column));
    }
}
