namespace VelriLio.ReportKit.Slides;

/// <summary>A tile across the top of a slide: one figure, what it measures, and an optional colour.</summary>
public sealed record SlideSummaryTile(string Value, string Label, string? Accent = null);

/// <summary>One bar on a slide's bar chart: the category, the number, how it is labelled, and its colour.</summary>
public sealed record SlideSummaryBar(string Label, double Value, string Display, string Fill);

/// <summary>A table cell's fill and text colours, as <c>RRGGBB</c> hex values.</summary>
public sealed record SlideCellStyle(string? Fill, string? Text, bool Bold = false)
{
    /// <summary>A style on <paramref name="fill"/> whose text is black or white, whichever reads better.</summary>
    public static SlideCellStyle On(string fill, bool bold = false) =>
        new(fill, Contrast(fill, "000000") >= Contrast(fill, "FFFFFF") ? "000000" : "FFFFFF", bold);

    /// <summary>The WCAG contrast ratio between two colours, 1 (none) to 21.</summary>
    public static double Contrast(string a, string b)
    {
        var x = Luminance(a);
        var y = Luminance(b);
        // Adding 0.05 to both sides keeps the ratio finite for black, whose luminance is 0. White
        // on black gives (1 + 0.05) / (0 + 0.05) = 21, and equal colours give 1.
        return (Math.Max(x, y) + 0.05) / (Math.Min(x, y) + 0.05);
    }

    static double Luminance(string hex)
    {
        // Only one leading '#' matters in practice. Any length other than six hex digits is
        // rejected, so three-digit shorthand throws.
        var h = hex.TrimStart('#');
        if (h.Length != 6)
        {
            throw new ArgumentException($"\"{hex}\" isn't an RRGGBB colour.", nameof(hex));
        }

        double Channel(int i)
        {
            var v = Convert.ToInt32(h.Substring(i, 2), 16) / 255.0;
            // This is the sRGB linearisation WCAG uses: a straight line below the threshold, a 2.4
            // power curve above it.
            return v <= 0.03928 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
        }

        // Green weighs most and blue least, so 00FF00 has a luminance of about 0.72 while 0000FF
        // has about 0.07.
        return 0.2126 * Channel(0) + 0.7152 * Channel(2) + 0.0722 * Channel(4);
    }
}
