/*
 * Measures text with SkiaSharp for one font family, using regular and bold typefaces resolved
 * once. Fonts are cached by size and weight, and one lock guards both the cache and each
 * measurement. Line height scales 1.2 leading by the font's typographic height, read from its
 * OpenType tables.
 */
using SkiaSharp;

namespace VelriLio.ReportKit.Slides;

public sealed class SkiaTextMeasurer : ITextMeasurer, IDisposable
{
    private readonly SKTypeface _regular;
    private readonly SKTypeface _bold;
    private readonly double _typoHeightEm;
    private readonly Dictionary<(double, bool), SKFont> _fonts = new();
    private readonly object _lock = new();

    public SkiaTextMeasurer(string fontName)
    {
        _regular = SKTypeface.FromFamilyName(fontName, SKFontStyle.Normal) ?? SKTypeface.Default;
        // Bold falls back to the regular typeface, so Dispose compares the two before releasing
        // bold.
        _bold = SKTypeface.FromFamilyName(fontName, SKFontStyle.Bold) ?? _regular;
        _typoHeightEm = TypoHeightEm(_regular);
    }

    private SKFont Font(double sizePt, bool bold)
    {
        lock (_lock)
        {
            if (!_fonts.TryGetValue((sizePt, bold), out var font))
                _fonts[(sizePt, bold)] = font = new SKFont(bold ? _bold : _regular, (float)sizePt) { Subpixel = true };
            return font;
        }
    }

    public double Width(string text, double sizePt, bool bold)
    {
        if (string.IsNullOrEmpty(text))
            return 0;

        var font = Font(sizePt, bold);
        lock (_lock)
            return font.MeasureText(text);
    }

    public double LineHeight(double sizePt)
        => 1.2 * sizePt * Math.Max(1, _typoHeightEm);

    private static double TypoHeightEm(SKTypeface typeface)
    {
        static uint Tag(char f, char i, char l, char m) => (uint)f << 24 | (uint)i << 16 | (uint)l << 8 | m;
        static short Int16(byte[] data, int at) => (short)((data[at] << 8) | data[at + 1]);

        try
        {
            var os2 = typeface.GetTableData(Tag('O', 'S', '/', '2'));
            var head = typeface.GetTableData(Tag('h', 'e', 'a', 'd'));

            if (os2 is null || os2.Length < 72 || head is null || head.Length < 20)
                return 1;

            // Big-endian unitsPerEm from head, and OS/2 typographic ascender minus the negative
            // descender. Short or missing tables, errors or non-positive values give 1.
            var unitsPerEm = (ushort)Int16(head, 18);
            var typoHeight = Int16(os2, 68) - Int16(os2, 70);

            return unitsPerEm > 0 && typoHeight > 0 ? (double)typoHeight / unitsPerEm : 1;
        }
        catch
        {
            return 1;
        }
    }

    public void Dispose()
    {
        foreach (var font in _fonts.Values)
            font.Dispose();
        _regular.Dispose();
        if (_bold != _regular)
            _bold.Dispose();
    }
}
