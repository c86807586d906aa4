namespace VelriLio.ReportKit.Slides;

/// <summary>How a table is laid out on slides: the slide's size, margins, fonts and title.</summary>
public sealed class SlideTableOptions
{
    /// <summary>Points per inch.</summary>
    public const double PointsPerInch = 72;

    /// <summary>Where the table sits on the page, inches from the edge of the slide.</summary>
    public double MarginTop { get; set; } = 1.0;

    /// <summary>Where the table sits on the page, inches from the edge of the slide.</summary>
    public double MarginBottom { get; set; } = 0.5;

    /// <summary>Where the table sits on the page, inches from the edge of the slide.</summary>
    public double MarginLeft { get; set; } = 0.5;

    /// <summary>Where the table sits on the page, inches from the edge of the slide.</summary>
    public double MarginRight { get; set; } = 0.5;

    /// <summary>The typeface.</summary>
    public string FontName { get; set; } = "Calibri";

    /// <summary>The font size the layout starts at; columns shrink from here.</summary>
    public double FontSize { get; set; } = 10;

    /// <summary>The font size the layout will not shrink below.</summary>
    public double MinFontSize { get; set; } = 8;

    /// <summary>The title's font size.</summary>
    public double TitleFontSize { get; set; } = 24;

    /// <summary>The slide's size; figures and margins are in inches either way.</summary>
    public SlideSize Size { get; set; }

    /// <summary>The heading at the top of every page; blank for none.</summary>
    public string? Title { get; set; }

    /// <summary>Whether a footer carries the page number.</summary>
    public bool ShowPageNumbers { get; set; } = true;

    /// <summary>The slide's width in points.</summary>
    public double SlideWidthPt => (Size == SlideSize.Widescreen ? 13.333333 : 10) * PointsPerInch;

    /// <summary>The slide's height in points.</summary>
    public double SlideHeightPt => 7.5 * PointsPerInch;

    /// <summary>
    /// The rectangle the table may occupy, in points, as (left, top, width, height) — the slide
    /// less its margins.
    /// </summary>
    public (double Left, double Top, double Width, double Height) TableArea =>
        (MarginLeft * PointsPerInch,
            MarginTop * PointsPerInch,
            SlideWidthPt - (MarginLeft + MarginRight) * PointsPerInch,
            SlideHeightPt - (MarginTop + MarginBottom) * PointsPerInch);

    /// <summary>
    /// Why these options are unusable, or null — non-negative margins that leave the table room,
    /// and font sizes within range.
    /// </summary>
    public string? Problem()
    {
        if (MarginTop < 0 || MarginBottom < 0 || MarginLeft < 0 || MarginRight < 0)
        {
            return "Margins can't be negative.";
        }

        // Only width and height are checked here. The origin doesn't limit the room.
        var (_, _, width, usable) = TableArea;
        if (width < 2 * PointsPerInch)
        {
            return "The left and right margins leave less than 2 inches for the table.";
        }

        // The 1-inch floor keeps room for a header and at least one row in most cases. It is not a
        // guarantee.
        if (usable < PointsPerInch)
        {
            return "The top and bottom margins leave less than 1 inch for the table.";
        }

        // These bounds are inclusive: 4 and 40 are both accepted.
        if (FontSize is < 4 or > 40)
        {
            return "The font size must be between 4 and 40 points.";
        }

        // A floor equal to the font size is allowed, which turns shrinking off.
        return MinFontSize is < 4 || MinFontSize > FontSize ? "The smallest font size must be between 4 points and the font size." : null;
    }
}
