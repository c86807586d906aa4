namespace VelriLio.ReportKit.Slides;

/// <summary>
/// One slide's share of a table's rows.
/// </summary>
public sealed class SlideTablePage
{
    /// <summary>The table's height on the slide, in points — the header plus the rows.</summary>
    public double TableHeight { get; set; }

    /// <summary>Each row on the slide as an index into the table's rows, in order.</summary>
    public List<int> Rows { get; } = [];

    /// <summary>Each row's wrapped, already-truncated cell text: per row, per column, that cell's lines.</summary>
    public List<string[][]> Cells { get; } = [];

    /// <summary>Each row's height, in points — fixed by its tallest cell.</summary>
    public List<double> RowHeights { get; } = [];
}

/// <summary>
/// How one table is fitted onto slides: the shared width and font every column uses, and each
/// slide's wrapped rows. Everything below is in points — <see cref="SlideTableLayout"/> is the
/// arithmetic of it.
/// </summary>
public sealed class SlideTablePlan
{
    /// <summary>The font size every cell was wrapped at, after any shrinking.</summary>
    public double FontSize { get; init; }

    /// <summary>Each column's width in points.</summary>
    public double[] ColumnWidths { get; init; } = [];

    /// <summary>The line height each row's rectangle is sized for, in points.</summary>
    public double LineHeight { get; init; }

    /// <summary>Each header cell's wrapped lines.</summary>
    public string[][] HeaderLines { get; init; } = [];

    /// <summary>The header rectangle's height in points, repeated on every slide.</summary>
    public double HeaderHeight { get; init; }

    /// <summary>The slides, in row order.</summary>
    public List<SlideTablePage> Pages { get; } = [];

    /// <summary>Cells dropped short to keep a row on one page.</summary>
    public int TruncatedCells { get; set; }

    /// <summary>True if the content was too wide even at the font floor, and broke a word.</summary>
    public bool BrokeLongWords { get; set; }
}

/// <summary>
/// Scales the table's columns to fit the slide, wraps every cell to the width it has been handed,
/// and splits the rows across slides.
/// </summary>
public static class SlideTableLayout
{
    /// <summary>The cell padding, used both here and by the writer.</summary>
    public const double PadX = 7.2;

    /// <summary>The cell padding, used both here and by the writer.</summary>
    public const double PadY = 3.6;

    /// <summary>Slack on each column's width, in points.</summary>
    const double WidthSlack = 2;

    /// <summary>
    /// A fraction below 1 that the usable height is scaled by before the rows are fitted, to cover
    /// the measurer's imprecisions.
    /// </summary>
    const double HeightSlack = 0.98;

    /// <summary>
    /// A single character, so trimming one character before retrying the width check loses one
    /// visible glyph.
    /// </summary>
    const string Ellipsis = "…";

    /// <summary>
    /// Fits the table onto the slides the options describe.
    /// </summary>
    public static SlideTablePlan Compute(
        IReadOnlyList<string> headers,
        IReadOnlyList<string[]> rows,
        SlideTableOptions options,
        ITextMeasurer measurer)
    {
        // Every column's width is derived from its header, so zero columns leaves nothing to
        // divide the width between.
        if (headers.Count == 0)
        {
            throw new ArgumentException("A table needs at least one column.", nameof(headers));
        }

        var (_, _, tableWidth, slideUsable) = options.TableArea;
        var cols = headers.Count;
        var font = options.FontSize;
        var brokeWords = false;
        double[] widths;
        // Rows shorter than the header count are padded with empty cells instead of throwing.
        string Cell(int r, int c) => Clean(c < rows[r].Length ? rows[r][c] : null);
        double MaxLine(string l) => measurer.Width(l, font, true);

        // Shrinks the font half a point at a time until the columns' longest words fit, or the floor is reached.
        while (true)
        {
            var natural = new double[cols];
            var minimum = new double[cols];
            var wraps = new bool[cols];
            for (var c = 0; c < cols; c++)
            {
                var header = Clean(headers[c]);
                natural[c] = Lines(header).Max(MaxLine);
                // A header no wider than an eighth of the table is never broken. A wider one may
                // wrap at its longest word. For a widescreen slide with half-inch side margins,
                // the table is 888 points wide and the threshold is 111 points.
                minimum[c] = natural[c] <= tableWidth / 8 ? natural[c] : LongestWord(header, font, true, measurer);
                for (var r = 0; r < rows.Count; r++)
                {
                    var text = Cell(r, c);
                    if (text.Length == 0)
                    {
                        continue;
                    }

                    foreach (var line in Lines(text))
                    {
                        natural[c] = Math.Max(natural[c], measurer.Width(line, font, false));
                    }

                    minimum[c] = Math.Max(minimum[c], LongestWord(text, font, false, measurer));
                }

                // No single column may demand more than a quarter of the table (222 of 888
                // points), so one long word can't starve the rest.
                minimum[c] = Math.Min(minimum[c], tableWidth / 4);
                // Only columns whose text runs past half the table are marked as wrapping. Those
                // are the columns that later absorb the spare width.
                wraps[c] = natural[c] > tableWidth / 2;
                natural[c] = Math.Min(natural[c], tableWidth / 2);
                natural[c] = Math.Max(natural[c], minimum[c]);
                // Padding and slack are added after the caps, so the caps limit the text area and
                // not the whole cell.
                natural[c] += 2 * PadX + WidthSlack;
                minimum[c] += 2 * PadX + WidthSlack;
            }

            var sumMinimum = minimum.Sum();
            // This stops at the first size where the minimums fit, or when another half-point step
            // would drop below the floor. With defaults of 10 and 8, that allows at most four
            // shrinks.
            if (sumMinimum <= tableWidth || font - 0.5 < options.MinFontSize)
            {
                widths = Distribute(natural, minimum, tableWidth, wraps);
                // This is true only when the loop gave up at the floor. Distribute then scales the
                // minimums down, and Wrap breaks words character by character.
                brokeWords = sumMinimum > tableWidth;
                break;
            }

            font -= 0.5;
        }

        var lineHeight = measurer.LineHeight(font);
        string[][] Wrapped(Func<int, string> text, bool bold) =>
            Enumerable.Range(0, cols).Select(c => Wrap(text(c), widths[c] - 2 * PadX - WidthSlack, font, bold, measurer)).ToArray();
        // An all-empty row still takes one line, since Wrap returns a single empty string for
        // empty text.
        double HeightOf(string[][] cells) => Math.Max(1, cells.Max(l => l.Length)) * lineHeight + 2 * PadY;

        // The header, repeated on every slide.
        var headerCells = Wrapped(c => Clean(headers[c]), true);
        var headerHeight = HeightOf(headerCells);
        // The slack is applied to the whole usable height before the header is subtracted.
        var slideLimit = slideUsable * HeightSlack - headerHeight;
        // This is the most lines a single row can have and still fit under the header. For
        // example, 360 points less 7.2 of padding, at 12-point lines, gives 29. It is at least 1,
        // so truncation always keeps something.
        var maxLines = Math.Max(1, (int)Math.Floor((slideLimit - 2 * PadY) / lineHeight));

        var plan = new SlideTablePlan
        {
            FontSize = font,
            LineHeight = lineHeight,
            ColumnWidths = widths,
            HeaderLines = headerCells,
            HeaderHeight = headerHeight,
            BrokeLongWords = brokeWords,
        };
        var page = new SlideTablePage();
        var pageHeight = 0.0;

        for (var r = 0; r < rows.Count; r++)
        {
            var cells = Wrapped(c => Cell(r, c), false);
            for (var c = 0; c < cols; c++)
            {
                if (cells[c].Length <= maxLines)
                {
                    continue;
                }

                // A row that is taller than a slide anyway is dropped short, rather than overflowing.
                cells[c] = Truncate(cells[c], maxLines, widths[c] - 2 * PadX - WidthSlack, font, measurer);
                // This counts cells, not rows. A row can add several.
                plan.TruncatedCells++;
            }

            var height = HeightOf(cells);
            // The first row on a page is always placed, even if it alone exceeds the limit, so the
            // loop can't produce an empty page.
            if (page.Rows.Count > 0 && pageHeight + height > slideLimit)
            {
                Flush();
                page = new SlideTablePage();
                pageHeight = 0;
            }

            page.Rows.Add(r);
            page.Cells.Add(cells);
            page.RowHeights.Add(height);
            pageHeight += height;
        }

        // An empty table still yields one page holding just the header.
        if (page.Rows.Count > 0 || plan.Pages.Count == 0)
        {
            Flush();
        }

        return plan;

        void Flush()
        {
            page.TableHeight = headerHeight + page.RowHeights.Sum();
            plan.Pages.Add(page);
        }
    }

    /// <summary>
    /// Splits the slide's width between the columns: each column's natural width plus a share of
    /// the spare width while everything fits, the minimums scaled down when even they don't, and
    /// each minimum plus a share of the rest otherwise. <paramref name="wraps"/> marks the columns
    /// that will wrap, which take the spare width when there are any.
    /// </summary>
    internal static double[] Distribute(double[] natural, double[] minimum, double total, bool[]? wraps = null)
    {
        var sumNatural = natural.Sum();
        if (sumNatural <= total)
        {
            // With no wrapping columns, every column shares the spare width in proportion to its
            // natural width.
            var takers = wraps is null || !wraps.Any(w => w) ? natural.Select(_ => true).ToArray() : wraps;
            var sumTakers = natural.Where((_, i) => takers[i]).Sum();
            return natural.Select((n, i) => takers[i] ? n + ((total - sumNatural) * n) / sumTakers : n).ToArray();
        }

        var sumMin = minimum.Sum();
        if (sumMin >= total)
        {
            // When even the minimums overflow, every column is scaled by the same factor and the
            // total comes out exact.
            return minimum.Select(m => (total * m) / sumMin).ToArray();
        }

        // Here the naturals exceed the total but the minimums don't, so at least one want is
        // positive and sumWants is not zero.
        var wants = natural.Select((n, i) => n - minimum[i]).ToArray();
        var sumWants = wants.Sum();
        return minimum.Select((m, i) => m + ((total - sumMin) * wants[i]) / sumWants).ToArray();
    }

    /// <summary>
    /// Breaks text into lines no wider than <paramref name="width"/> — on its own lines first
    /// (a report's own line breaks always survive), then word by word, then character by character
    /// as a last resort.
    /// </summary>
    internal static string[] Wrap(string text, double width, double size, bool bold, ITextMeasurer m)
    {
        if (text.Length == 0)
        {
            return [""];
        }

        var lines = new List<string>();
        var space = m.Width(" ", size, bold);
        foreach (var paragraph in Lines(text))
        {
            var line = "";
            var lineWidth = 0.0;
            // Consecutive spaces give empty words, which still add a space's width.
            foreach (var word in paragraph.Split(' '))
            {
                var wordWidth = m.Width(word, size, bold);
                var joined = line.Length == 0 ? wordWidth : lineWidth + space + wordWidth;
                if (joined <= width)
                {
                    line = line.Length == 0 ? word : line + " " + word;
                    lineWidth = joined;
                    continue;
                }

                if (line.Length > 0)
                {
                    lines.Add(line);
                }

                line = word;
                lineWidth = wordWidth;
                // This stops at one character even if that character is wider than the column, so
                // the loop always ends.
                while (line.Length > 1 && lineWidth > width)
                {
                    var n = FitPrefix(line, width, size, bold, m);
                    lines.Add(line[..n]);
                    line = line[n..];
                    lineWidth = m.Width(line, size, bold);
                }
            }

            // Each paragraph adds at least one line, so blank paragraphs inside a cell survive as
            // empty lines.
            lines.Add(line);
        }

        return [.. lines];
    }

    /// <summary>
    /// Keeps the first <paramref name="maxLines"/> lines and ends the last of them with an ellipsis.
    /// </summary>
    static string[] Truncate(string[] lines, int maxLines, double width, double size, ITextMeasurer m)
    {
        var kept = lines.Take(maxLines).ToArray();
        var last = kept[^1].TrimEnd();
        // If nothing fits beside the ellipsis, the text trims to empty and the ellipsis stands
        // alone.
        while (last.Length > 0 && m.Width(last + Ellipsis, size, false) > width)
        {
            last = last[..^1].TrimEnd();
        }

        kept[^1] = last + Ellipsis;
        return kept;
    }

    /// <summary>
    /// The longest prefix of <paramref name="text"/> that fits — always at least one character, so
    /// a breaking column still moves forward.
    /// </summary>
    static int FitPrefix(string text, double width, double size, bool bold, ITextMeasurer m)
    {
        var lo = 1;
        var hi = text.Length;
        while (lo < hi)
        {
            // Rounding mid up keeps lo = mid from repeating forever when hi = lo + 1.
            var mid = (lo + hi + 1) / 2;
            if (m.Width(text[..mid], size, bold) <= width)
            {
                lo = mid;
            }
            else
            {
                hi = mid - 1;
            }
        }

        return lo;
    }

    static double LongestWord(string text, double size, bool bold, ITextMeasurer m) =>
        text.Split([' ', '\n'], StringSplitOptions.RemoveEmptyEntries).Select(w => m.Width(w, size, bold)).DefaultIfEmpty(0).Max();

    static IEnumerable<string> Lines(string text) => text.Split('\n');

    /// <summary>Cell line endings un-mixed; tabs to spaces; other control characters dropped; trailing spaces trimmed.</summary>
    internal static string Clean(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return "";
        }

        var normalised = text.Replace("\r\n", "\n").Replace('\r', '\n').Replace('\t', ' ');
        normalised = new string([.. normalised.Where(ch => ch == '\n' || !char.IsControl(ch))]);
        // Outer newlines are trimmed, so leading or trailing blank lines don't add height.
        return string.Join('\n', normalised.Split('\n').Select(l => l.TrimEnd())).Trim('\n');
    }
}
