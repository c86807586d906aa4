// Stand-in for Telerik Document Processing: a colour with alpha, red, green and blue parts.
namespace Telerik.Documents.Media;

public readonly struct Color
{
    private Color(byte a, byte r, byte g, byte b)
    {
        A = a;
        R = r;
        G = g;
        B = b;
    }

    internal byte A { get; }
    internal byte R { get; }
    internal byte G { get; }
    internal byte B { get; }

    public static Color FromArgb(byte a, byte r, byte g, byte b) => new(a, r, g, b);

    public static Color FromRgb(byte r, byte g, byte b) => new(0xFF, r, g, b);
}
