// Stand-in for Telerik Document Processing: a worksheet, its cells and their formatting, kept in memory.
using Telerik.Documents.Common.Model;

namespace Telerik.Documents.Spreadsheet.Model;

public sealed class Worksheet
{
    internal Worksheet(string name)
    {
        Name = name;
        Cells = new Cells(this);
        Columns = new Columns(this);
        Rows = new Rows(this);
    }

    public string Name { get; set; }

    public Cells Cells { get; }

    public Columns Columns { get; }

    public Rows Rows { get; }

    public WorksheetViewState ViewState { get; } = new();

    public WorksheetGroupingProperties GroupingProperties { get; } = new();

    public SheetVisibility Visibility { get; set; }

    /// <summary>The smallest range holding every cell that has a value; null on a sheet without values.</summary>
    public CellRange? UsedCellRange
    {
        get
        {
            var used = CellData.Where(c => c.Value.Value.Kind != CellValueKind.Empty).Select(c => c.Key).ToList();
            if (used.Count == 0)
                return null;
            return new CellRange(used.Min(k => k.Row), used.Min(k => k.Column), used.Max(k => k.Row), used.Max(k => k.Column));
        }
    }

    /// <summary>
    /// Lifts the sheet's protection. The stand-in does not check the password: it keeps no
    /// password, and it never made the cells read-only.
    /// </summary>
    public void Unprotect(string password) => IsProtected = false;

    internal bool IsProtected { get; set; }

    internal Dictionary<(int Row, int Column), CellData> CellData { get; } = [];

    internal Dictionary<int, ColumnData> ColumnData { get; } = [];

    internal List<CellRange> MergedRanges { get; } = [];

    internal List<(int From, int To)> RowGroups { get; } = [];

    internal CellData GetOrAddCell(int row, int column)
    {
        if (!CellData.TryGetValue((row, column), out var data))
        {
            data = new CellData();
            CellData[(row, column)] = data;
        }
        return data;
    }

    internal ColumnData GetOrAddColumn(int column)
    {
        if (!ColumnData.TryGetValue(column, out var data))
        {
            data = new ColumnData();
            ColumnData[column] = data;
        }
        return data;
    }
}

public sealed class WorksheetViewState
{
    /// <summary>Freezes the rows above <paramref name="rowIndex"/> and the columns left of <paramref name="columnIndex"/>.</summary>
    public void FreezePanes(int rowIndex, int columnIndex)
    {
        FrozenRows = rowIndex;
        FrozenColumns = columnIndex;
    }

    internal int FrozenRows { get; private set; }
    internal int FrozenColumns { get; private set; }
}

public sealed class WorksheetGroupingProperties
{
    /// <summary>Whether a group's summary row sits below its rows (true, the default) or above them.</summary>
    public bool SummaryRowIsBelow { get; set; } = true;
}

/// <summary>A rectangle of cells, zero-based and inclusive.</summary>
public sealed class CellRange
{
    internal CellRange(int fromRow, int fromColumn, int toRow, int toColumn)
    {
        FromIndex = new CellIndex(fromRow, fromColumn);
        ToIndex = new CellIndex(toRow, toColumn);
    }

    public CellIndex FromIndex { get; }

    public CellIndex ToIndex { get; }

    internal bool Intersects(CellRange other) =>
        FromIndex.RowIndex <= other.ToIndex.RowIndex && other.FromIndex.RowIndex <= ToIndex.RowIndex
        && FromIndex.ColumnIndex <= other.ToIndex.ColumnIndex && other.FromIndex.ColumnIndex <= ToIndex.ColumnIndex;
}

public sealed class CellIndex
{
    internal CellIndex(int rowIndex, int columnIndex)
    {
        RowIndex = rowIndex;
        ColumnIndex = columnIndex;
    }

    public int RowIndex { get; }

    public int ColumnIndex { get; }
}

internal sealed class CellData
{
    public CellValue Value { get; set; } = CellValue.Empty;
    public CellValueFormat Format { get; set; } = CellValueFormat.GeneralFormat;
    public bool IsBold { get; set; }
    public bool IsItalic { get; set; }
    public double? FontSize { get; set; }
    public ThemableColor? ForeColor { get; set; }
    public PatternFill? Fill { get; set; }
    public RadHorizontalAlignment? HorizontalAlignment { get; set; }
    public CellBorder? LeftBorder { get; set; }
    public CellBorder? TopBorder { get; set; }
    public CellBorder? RightBorder { get; set; }
    public CellBorder? BottomBorder { get; set; }
}

internal sealed class ColumnData
{
    /// <summary>The width in Excel's character unit; null keeps the default width.</summary>
    public double? Width { get; set; }
    public bool IsHidden { get; set; }
}
