// Stand-in for Telerik Document Processing: alignment, borders and widths in a flow document.
using Telerik.Documents.Common.Model;
using MediaColor = Telerik.Documents.Media.Color;

namespace Telerik.Documents.Flow.Model.Styles;

public enum Alignment
{
    Left,
    Center,
    Right,
}

public enum BorderStyle
{
    None,
    Single,
}

public sealed class Border
{
    public Border(BorderStyle style)
        : this(1, style, new ThemableColor(MediaColor.FromRgb(0, 0, 0)))
    {
    }

    public Border(double thickness, BorderStyle style, ThemableColor color)
    {
        Thickness = thickness;
        Style = style;
        Color = color;
    }

    internal double Thickness { get; }
    internal BorderStyle Style { get; }
    internal ThemableColor Color { get; }
}

/// <summary>A table's borders: the same border around it and between its cells.</summary>
public sealed class TableBorders
{
    public TableBorders(Border all) => All = all;

    internal Border All { get; }
}

public enum TableWidthUnitType
{
    /// <summary>Device-independent pixels (96 a inch).</summary>
    Fixed,
    Percent,
}

public sealed class TableWidthUnit
{
    /// <summary>A fixed width in device-independent pixels.</summary>
    public TableWidthUnit(double value)
        : this(TableWidthUnitType.Fixed, value)
    {
    }

    public TableWidthUnit(TableWidthUnitType type, double value)
    {
        Type = type;
        Value = value;
    }

    internal TableWidthUnitType Type { get; }
    internal double Value { get; }
}

public enum TableLayoutType
{
    AutoFit,
    FixedWidth,
}
