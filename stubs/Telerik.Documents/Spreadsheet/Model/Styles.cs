// Stand-in for Telerik Document Processing: fills, borders, alignment and widths of cells and columns.
using Telerik.Documents.Common.Model;

namespace Telerik.Documents.Spreadsheet.Model;

public interface IFill
{
}

public enum PatternType
{
    Solid,
}

public sealed class PatternFill : IFill
{
    public PatternFill(PatternType patternType, ThemableColor patternColor, ThemableColor backgroundColor)
    {
        PatternType = patternType;
        PatternColor = patternColor;
        BackgroundColor = backgroundColor;
    }

    internal PatternType PatternType { get; }

    /// <summary>The colour a solid fill shows.</summary>
    internal ThemableColor PatternColor { get; }

    internal ThemableColor BackgroundColor { get; }

    public static PatternFill CreateSolidFill(ThemableColor color) => new(PatternType.Solid, color, color);
}

public enum CellBorderStyle
{
    Thin,
}

public sealed class CellBorder
{
    public CellBorder(CellBorderStyle style, ThemableColor color)
    {
        Style = style;
        Color = color;
    }

    internal CellBorderStyle Style { get; }
    internal ThemableColor Color { get; }
}

/// <summary>
/// Borders for a cell range: the outer edges, the lines between its cells, and the diagonals.
/// A null border leaves that edge as it was.
/// </summary>
public sealed class CellBorders
{
    public CellBorders(CellBorder? left, CellBorder? top, CellBorder? right, CellBorder? bottom,
        CellBorder? insideHorizontal, CellBorder? insideVertical, CellBorder? diagonalUp, CellBorder? diagonalDown)
    {
        if (diagonalUp is not null || diagonalDown is not null)
            throw new NotSupportedException("The stand-in draws no diagonal borders.");
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
        InsideHorizontal = insideHorizontal;
        InsideVertical = insideVertical;
    }

    internal CellBorder? Left { get; }
    internal CellBorder? Top { get; }
    internal CellBorder? Right { get; }
    internal CellBorder? Bottom { get; }
    internal CellBorder? InsideHorizontal { get; }
    internal CellBorder? InsideVertical { get; }
}

public enum RadHorizontalAlignment
{
    Center,
}

public enum SheetVisibility
{
    Visible,
    Hidden,
}

public enum ClearType
{
    All,
}

/// <summary>A column width in device-independent pixels (96 a inch).</summary>
public sealed class ColumnWidth
{
    /// <param name="value">The width in pixels.</param>
    /// <param name="isCustom">Whether the width was set by hand; a width set through this type is
    /// always written as a custom width.</param>
    public ColumnWidth(double value, bool isCustom)
    {
        Value = value;
    }

    internal double Value { get; }

    /// <summary>
    /// The width in Excel's unit, characters of the default font's widest digit: 7 pixels for
    /// Calibri 11, plus 5 pixels of margin. 64 pixels give Excel's default 8.43.
    /// </summary>
    internal double Characters => Math.Max(0, Math.Truncate((Value - 5) / 7 * 100 + 0.5) / 100);
}
