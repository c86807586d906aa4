// Stand-in for Telerik Document Processing: sizes and paddings, in device-independent pixels (1/96 inch).
namespace Telerik.Documents.Primitives;

public readonly struct Size
{
    public Size(double width, double height)
    {
        Width = width;
        Height = height;
    }

    public double Width { get; }

    public double Height { get; }
}

public sealed class Padding
{
    public Padding(double all)
        : this(all, all, all, all)
    {
    }

    public Padding(double left, double top, double right, double bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    /// <summary>
    /// Internal here; Telerik's Padding exposes these sides publicly.
    /// </summary>
    internal double Left { get; }
    internal double Top { get; }
    internal double Right { get; }
    internal double Bottom { get; }
}
