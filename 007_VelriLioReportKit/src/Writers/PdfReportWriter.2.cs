/*
 * Builds a paginated report as a Telerik flow document with a single A4 portrait section, whose
 * header and footer hold a classification banner and "Page X of Y" fields. Public methods each
 * append blocks to the section body in call order; AddCoverPage, AddHeading, AddNote and AddTable
 * also call other public methods, such as AddHeading, AddKeyValues and AddNote. A page-break
 * request is only recorded in a flag, and the next paragraph or table created through NewParagraph
 * or NewTable consumes it, so a break requested after the last block never produces an empty page.
 * Tables, rules, callouts and bar charts are all drawn from shaded, borderless table cells, with
 * widths given as percentages.
 */
using System.Data;
using System.Globalization;
using Telerik.Documents.Common.Model;
using Telerik.Documents.Core.Fonts;
using Telerik.Documents.Flow.Model;
using Telerik.Documents.Flow.Model.Collections;
using Telerik.Documents.Flow.Model.Editing;
using Telerik.Documents.Flow.Model.Styles;
using Telerik.Documents.Primitives;
using Telerik.Documents.Media;
using Telerik.Documents.Model;
using PageOrientation = Telerik.Documents.Model.PageOrientation;
using BorderStyle = Telerik.Documents.Flow.Model.Styles.BorderStyle;
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Sections;

namespace VelriLio.ReportKit.Writers;

/// <summary>
/// Writes branded paginated reports on the Telerik flow document model
/// (<see cref="IDocumentWriter"/>): table headers repeated across pages, real page-number
/// fields and classification banners.
/// </summary>
public sealed partial class PdfReportWriter : IDocumentWriter
{
    private readonly RadFlowDocument _document;
    private readonly RadFlowDocumentEditor _editor;
    private readonly ReportBranding _branding;
    /// <summary>
    /// Blocks of the one section created in the constructor; every body paragraph and table is
    /// added here.
    /// </summary>
    private readonly BlockCollection _body;
    /// <summary>
    /// Set by AddPageBreak and cleared by the first NewParagraph call that follows, which turns it
    /// into PageBreakBefore on that paragraph.
    /// </summary>
    private bool _pendingPageBreak;

    public PdfReportWriter(ReportBranding branding)
    {
        DocumentEnvironment.EnsureInitialized();
        _branding = branding;
        _document = new RadFlowDocument();
        _editor = new RadFlowDocumentEditor(_document);
        // The editor inserts the section, and its Blocks collection is cached so later additions
        // need no editor positioning.
        var section = _editor.InsertSection();
        _body = section.Blocks;
        section.PageOrientation = PageOrientation.Portrait;
        section.PageSize = PaperTypeConverter.ToSize(PaperTypes.A4);
        section.PageMargins = new Padding(48, 54, 48, 54);
        // Header and footer are built once here, so every page of this section repeats the banner
        // and page numbers.
        AddBannerAndPageNumbers(section);
    }

    /// <summary>
    /// Exposes the model built so far; callers read it once all sections have been added.
    /// </summary>
    public RadFlowDocument Document => _document;

    // ------------------------------------------------------------------ low-level

    private Paragraph NewParagraph()
    {
        // Every body paragraph passes through here, so this is the only place a pending page break
        // becomes a paragraph property.
        var paragraph = _body.AddParagraph();
        if (_pendingPageBreak)
        {
            paragraph.PageBreakBefore = true;
            _pendingPageBreak = false;
        }
        return paragraph;
    }

    private Table NewTable(int rows, int columns)
    {
        // A table cannot carry a page break itself; emit it via an empty paragraph first.
        if (_pendingPageBreak) NewParagraph().Spacing.SpacingAfter = 0;
        // Each row gets exactly `columns` cells up front, so callers can index Rows[r].Cells[c]
        // right away.
        var table = _body.AddTable();
        for (var r = 0; r < rows; r++)
        {
            var row = table.Rows.AddTableRow();
            for (var c = 0; c < columns; c++) row.Cells.AddTableCell();
        }
        return table;
    }

    private void AddBannerAndPageNumbers(Section section)
    {
        // A header is only created when the banner is wanted there; the footer is always created
        // because it carries the page numbers.
        if (_branding.HasBanner && _branding.ShowBannerInHeader)
        {
            var header = section.Headers.Add();
            BannerParagraph(header.Blocks.AddParagraph());
        }
        var footer = section.Footers.Add();
        if (_branding.HasBanner && _branding.ShowBannerInFooter)
        {
            BannerParagraph(footer.Blocks.AddParagraph());
        }
        var pageNumbers = footer.Blocks.AddParagraph();
        pageNumbers.TextAlignment = Telerik.Documents.Flow.Model.Styles.Alignment.Center;
        // A second editor is positioned at the start of the new footer paragraph, so the text and
        // fields land in the footer and not at the main editor's position in the body.
        var positioned = new RadFlowDocumentEditor(_document);
        positioned.MoveToParagraphStart(pageNumbers);
        positioned.InsertText("Page ");
        // "1" is the result text the PAGE and NUMPAGES fields carry until a consumer updates them.
        positioned.InsertField("PAGE", "1");
        positioned.InsertText(" of ");
        positioned.InsertField("NUMPAGES", "1");
        // Styling runs after insertion so it reaches every Run the editor put in the paragraph,
        // both the literal text and the field runs.
        foreach (var run in pageNumbers.Inlines.OfType<Run>())
        {
            run.FontSize = 8;
            run.ForegroundColor = MutedText;
        }
    }

    private void BannerParagraph(Paragraph paragraph)
    {
        paragraph.TextAlignment = Telerik.Documents.Flow.Model.Styles.Alignment.Center;
        // Header and footer banners use 10 pt; the cover-page banner reuses the same text and
        // color at 16 pt.
        var run = paragraph.Inlines.AddRun(_branding.ClassificationText);
        run.FontWeight = FontWeights.Bold;
        run.FontSize = 10;
        run.ForegroundColor = ParseColor(_branding.ClassificationColorHex);
    }

    private static ThemableColor ParseColor(string hex)
    {
        try
        {
            // Null becomes empty and a leading '#' is dropped; only exactly six hex digits are
            // parsed, so "#1F4E79" gives RGB 31, 78, 121.
            var value = (hex ?? string.Empty).TrimStart('#');
            if (value.Length == 6)
                return new ThemableColor(Color.FromRgb(
                    Convert.ToByte(value[..2], 16),
                    Convert.ToByte(value.Substring(2, 2), 16),
                    Convert.ToByte(value.Substring(4, 2), 16)));
        }
        catch (Exception ex) when (ex is FormatException or OverflowException or ArgumentException) { }
        // Wrong length, such as "#FFF", null, or digits that fail to parse all end here as black.
        return new ThemableColor(Color.FromRgb(0, 0, 0));
    }

    // ------------------------------------------------------------------ IDocumentWriter

    public void AddCoverPage(ReportContext ctx)
    {
        // The cover banner is a body paragraph, so it also consumes any pending page break.
        if (_branding.HasBanner)
        {
            var banner = NewParagraph();
            banner.TextAlignment = Telerik.Documents.Flow.Model.Styles.Alignment.Center;
            var run = banner.Inlines.AddRun(_branding.ClassificationText);
            run.FontWeight = FontWeights.Bold;
            run.FontSize = 16;
            run.ForegroundColor = ParseColor(_branding.ClassificationColorHex);
        }

        AddLogo();

        // A full-width shaded band carries the title and system name.
        var band = NewTable(1, 1);
        // No borders and 100% width make the single cell read as a solid colored band, not as a
        // table.
        band.Borders = new TableBorders(new Border(BorderStyle.None));
        band.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);
        var cell = band.Rows[0].Cells[0];
        cell.Shading.BackgroundColor = Accent;
        cell.Padding = new Padding(24, 26, 24, 26);

        var title = cell.Blocks.AddParagraph();
        title.TextAlignment = Telerik.Documents.Flow.Model.Styles.Alignment.Center;
        title.Spacing.SpacingAfter = 4;
        // A null title falls back to "Report"; the system name line is skipped when blank.
        var titleRun = title.Inlines.AddRun(_branding.Title ?? "Report");
        titleRun.FontSize = 28;
        titleRun.FontWeight = FontWeights.Bold;
        titleRun.ForegroundColor = White;
        if (!string.IsNullOrWhiteSpace(_branding.SystemName))
        {
            var sub = cell.Blocks.AddParagraph();
            sub.TextAlignment = Telerik.Documents.Flow.Model.Styles.Alignment.Center;
            sub.Spacing.SpacingAfter = 0;
            var subRun = sub.Inlines.AddRun(_branding.SystemName);
            subRun.FontSize = 13;
            subRun.ForegroundColor = White;
        }

        // Generated timestamp sits just under the band.
        var generated = NewParagraph();
        generated.TextAlignment = Telerik.Documents.Flow.Model.Styles.Alignment.Center;
        generated.Spacing.SpacingBefore = 10;
        generated.Spacing.SpacingAfter = 26;
        // Formatted with the invariant culture so the timestamp looks the same whatever the
        // machine's locale.
        var generatedRun = generated.Inlines.AddRun(
            "Generated " + ctx.GeneratedUtc.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " UTC");
        generatedRun.FontSize = 10;
        generatedRun.ForegroundColor = MutedText;

        // A key/value block carries the branding and scope details.
        var pairs = _branding.Describe().Concat(ctx.Scope.Describe()).ToList();
        if (pairs.Count > 0)
        {
            AddHeading("Report scope", 2);
            AddKeyValues(pairs);
        }

        if (!string.IsNullOrWhiteSpace(_branding.CoverNotice))
        {
            var notice = NewParagraph();
            notice.Spacing.SpacingBefore = 20;
            var noticeRun = notice.Inlines.AddRun(_branding.CoverNotice);
            noticeRun.FontSize = 9;
            noticeRun.FontStyle = FontStyles.Italic;
        }

        // Only sets the flag; the block added after the cover starts on a new page.
        AddPageBreak();
    }

    public void AddHeading(string text, int level = 1)
    {
        var paragraph = NewParagraph();
        // Level 1 gets 14 pt before and 2 pt after because the accent rule follows directly; other
        // levels get 10 and 6.
        paragraph.Spacing.SpacingBefore = level == 1 ? 14 : 10;
        paragraph.Spacing.SpacingAfter = level == 1 ? 2 : 6;
        paragraph.KeepWithNextParagraph = true;   // a heading must not end a page with orphaned rows beneath it
        var run = paragraph.Inlines.AddRun(text);
        // Level 1 is 18 pt in Accent, level 2 is 14 pt, and any other level, including 3 from
        // AddBarChart, is 11 pt; every level but 1 uses HeadingText.
        run.FontSize = level == 1 ? 18 : level == 2 ? 14 : 11;
        run.FontWeight = FontWeights.Bold;
        run.ForegroundColor = level == 1 ? Accent : HeadingText;
        if (level == 1) AddRule(Accent, 2);
    }

    /// <summary>
    /// A horizontal rule drawn as a borderless one-cell table with a shaded background;
    /// the height follows the font size of the single space it holds.
    /// </summary>
    private void AddRule(ThemableColor color, double thickness)
    {
        var band = NewTable(1, 1);
        band.Borders = new TableBorders(new Border(BorderStyle.None));
        band.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);
        var cell = band.Rows[0].Cells[0];
        cell.Shading.BackgroundColor = color;
        // Zero padding and zero spacing after leave the space run's font size as the only source
        // of the band's height.
        cell.Padding = new Padding(0);
        var paragraph = cell.Blocks.AddParagraph();
        paragraph.Spacing.SpacingAfter = 0;
        paragraph.Inlines.AddRun(" ").FontSize = thickness;
    }

    public void AddParagraph(string text)
    {
        var paragraph = NewParagraph();
        paragraph.Spacing.SpacingAfter = 8;
        var run = paragraph.Inlines.AddRun(text);
        run.FontSize = 10;
    }

    public void AddNote(string text)
    {
        // Two cells form a callout: a narrow left stripe in CalloutEdge and a body in
        // CalloutShading.
        var band = NewTable(1, 2);
        band.Borders = new TableBorders(new Border(BorderStyle.None));
        band.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);
        // Fixed layout keeps the 0.6% and 99.4% preferred widths instead of letting content resize
        // the stripe.
        band.LayoutType = TableLayoutType.FixedWidth;
        var rule = band.Rows[0].Cells[0];
        rule.Shading.BackgroundColor = CalloutEdge;
        rule.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 0.6);
        rule.Padding = new Padding(0);
        // The stripe cell needs a run to have height; its 9 pt space is the same size as the note
        // text.
        rule.Blocks.AddParagraph().Inlines.AddRun(" ").FontSize = 9;
        var body = band.Rows[0].Cells[1];
        body.Shading.BackgroundColor = CalloutShading;
        body.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 99.4);
        body.Padding = new Padding(8, 5, 8, 5);
        var paragraph = body.Blocks.AddParagraph();
        paragraph.Spacing.SpacingAfter = 0;
        var run = paragraph.Inlines.AddRun(text);
        run.FontSize = 9;
        run.ForegroundColor = HeadingText;
        // A spacer paragraph keeps the next block apart from the note.
        NewParagraph().Spacing.SpacingAfter = 6;
    }

    public void AddKpiBand(IReadOnlyList<KpiFigure> figures)
    {
        // A null or empty list adds nothing, not even a spacer.
        if (figures is not { Count: > 0 }) return;
        // Figures are laid out four per row: ten figures give bands of 4, 4 and 2, with cells at
        // 25% and then 50% width.
        foreach (var band in figures.Chunk(4))
        {
            var table = NewTable(1, band.Length);
            table.Borders = new TableBorders(new Border(BorderStyle.None));
            table.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);
            table.LayoutType = TableLayoutType.FixedWidth;
            for (var i = 0; i < band.Length; i++)
            {
                var cell = table.Rows[0].Cells[i];
                cell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100.0 / band.Length);
                cell.Shading.BackgroundColor = AlternateShading;
                cell.Padding = new Padding(10, 8, 10, 8);
                var value = cell.Blocks.AddParagraph();
                value.TextAlignment = Telerik.Documents.Flow.Model.Styles.Alignment.Center;
                value.Spacing.SpacingAfter = 0;
                var valueRun = value.Inlines.AddRun(band[i].Value);
                valueRun.FontSize = 22;
                valueRun.FontWeight = FontWeights.Bold;
                // A figure's own color wins; without one the value uses Accent. A color that fails
                // to parse comes out black through ParseColor.
                valueRun.ForegroundColor = band[i].ColorHex is { } hex ? ParseColor(hex) : Accent;
                var label = cell.Blocks.AddParagraph();
                label.TextAlignment = Telerik.Documents.Flow.Model.Styles.Alignment.Center;
                label.Spacing.SpacingAfter = 0;
                var labelRun = label.Inlines.AddRun(band[i].Label);
                labelRun.FontSize = 8;
                labelRun.ForegroundColor = MutedText;
            }
            // A spacer paragraph separates consecutive bands.
            NewParagraph().Spacing.SpacingAfter = 4;
        }
    }

    public void AddContents(IReadOnlyList<string> sectionTitles)
    {
        if (sectionTitles is not { Count: > 0 }) return;
        AddHeading("Contents", 1);
        for (var i = 0; i < sectionTitles.Count; i++)
        {
            // Entries are numbered from 1 in list order and carry no page numbers.
            var paragraph = NewParagraph();
            paragraph.Spacing.SpacingAfter = 3;
            paragraph.Inlines.AddRun($"{i + 1}.   {sectionTitles[i]}").FontSize = 11;
        }
        AddPageBreak();
    }

    public void AddKeyValues(IEnumerable<(string Key, string Value)> pairs)
    {
        // Materialized once so the count sizes the table and the sequence is not enumerated again.
        var items = pairs.ToList();
        if (items.Count == 0) return;
        var table = NewTable(items.Count, 2);
        table.Borders = new TableBorders(new Border(BorderStyle.None));
        for (var i = 0; i < items.Count; i++)
        {
            FillCell(table.Rows[i].Cells[0], items[i].Key, bold: true, size: 10);
            FillCell(table.Rows[i].Cells[1], items[i].Value, bold: false, size: 10);
            // Fixed width for the key column.
            table.Rows[i].Cells[0].PreferredWidth = new TableWidthUnit(180);
        }
    }

    public void AddTable(DataTable table, int maxRows = 0, CellShading? shading = null)
    {
        if (table.Columns.Count == 0) return;
        var total = table.Rows.Count;
        // maxRows of 0 or less means no cap. With 1,200 rows and maxRows 500, count is 500 and the
        // document table has 501 rows including the header.
        var count = maxRows > 0 && total > maxRows ? maxRows : total;

        var doc = NewTable(count + 1, table.Columns.Count);
        // 0.5 pt grid lines. Column widths are content-weighted: each column gets a
        // PreferredWidth proportional to the average length of its sampled cell text (or its
        // header, clamped), so long text wraps instead of overflowing the page.
        doc.Borders = new TableBorders(new Border(0.5, BorderStyle.Single, GridLine));
        doc.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);
        // Fixed layout makes the percentage widths from ColumnWeights hold instead of being
        // resized by content.
        doc.LayoutType = TableLayoutType.FixedWidth;
        var weights = ColumnWeights(table);

        var header = doc.Rows[0];
        header.RepeatOnEveryPage = true;   // the property that makes this worth using
        for (var c = 0; c < table.Columns.Count; c++)
        {
            var cell = header.Cells[c];
            cell.Shading.BackgroundColor = HeaderShading;
            cell.Padding = new Padding(5, 4, 5, 4);
            cell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, weights[c]);
            // Header cells use white 8 pt bold text on HeaderShading.
            FillCell(cell, table.Columns[c].ColumnName, bold: true, size: 8, color: HeaderText);
        }

        for (var r = 0; r < count; r++)
        {
            var row = table.Rows[r];
            for (var c = 0; c < table.Columns.Count; c++)
            {
                var cell = doc.Rows[r + 1].Cells[c];
                cell.Padding = new Padding(5, 3, 5, 3);
                var text = row[c]?.ToString() ?? string.Empty;
                // The callback gets the column name and the full untruncated text; a non-null
                // result is parsed as a hex color and the cell text is shown bold.
                var rule = shading?.Invoke(table.Columns[c].ColumnName, text);
                if (rule is not null) cell.Shading.BackgroundColor = ParseColor(rule);
                else if (r % 2 == 1) cell.Shading.BackgroundColor = AlternateShading;
                // Line breaks are flattened and text is cut at 400 characters so one long value
                // cannot stretch a row over pages.
                FillCell(cell, Truncate(text, 400), bold: rule is not null, size: 8);
            }
        }

        // A note is only added when rows were cut, stating how many of the total are shown.
        if (count < total)
            AddNote($"Showing {count:N0} of {total:N0} rows. " +
                    "The Excel export of this report carries every row.");
    }

    public void AddBarChart(string caption, IReadOnlyList<ChartBar> bars)
    {
        // A null or empty list adds nothing, not even the caption heading.
        if (bars is not { Count: > 0 }) return;
        if (!string.IsNullOrWhiteSpace(caption)) AddHeading(caption, 3);

        var max = bars.Max(b => b.Value);
        // A maximum of zero or below is replaced by 1, so the division below never divides by zero
        // and every bar clamps to 0 width.
        if (max <= 0) max = 1;
        // Bars are drawn as shaded table cells: relative sizing carries the comparison, and the
        // value column shows each figure with its share of the total.
        var total = bars.Sum(b => b.Value);
        var table = NewTable(bars.Count, 3);
        table.Borders = new TableBorders(new Border(BorderStyle.None));
        table.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);
        table.LayoutType = TableLayoutType.FixedWidth;
        for (var i = 0; i < bars.Count; i++)
        {
            var bar = bars[i];
            var row = table.Rows[i];
            FillCell(row.Cells[0], bar.Label, bold: false, size: 9);
            row.Cells[0].PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 26);
            var track = row.Cells[1];
            track.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 60);
            var fraction = Math.Clamp(bar.Value / max, 0, 1);
            // A non-zero bar keeps a 1.5% sliver to stay visible.
            var width = bar.Value > 0 ? Math.Max(fraction * 100, 1.5) : 0;
            var inner = track.Blocks.AddTable();
            inner.Borders = new TableBorders(new Border(BorderStyle.None));
            inner.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);
            inner.LayoutType = TableLayoutType.FixedWidth;
            var innerRow = inner.Rows.AddTableRow();
            // A bar at 100% gets no gap cell and a bar at 0 gets only the gap cell, so the inner
            // row never holds a zero-width cell.
            if (width > 0)
            {
                var barCell = innerRow.Cells.AddTableCell();
                barCell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, width);
                // Bars without their own color use a fixed fallback hex value.
                barCell.Shading.BackgroundColor = ParseColor(bar.ColorHex ?? "#4E79A7");
                barCell.Padding = new Padding(0);
                FillCell(barCell, " ", false, 9);
            }
            if (width < 100)
            {
                var gapCell = innerRow.Cells.AddTableCell();
                gapCell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100 - width);
                gapCell.Shading.BackgroundColor = AlternateShading;
                gapCell.Padding = new Padding(0);
                FillCell(gapCell, " ", false, 9);
            }
            // Share is of the sum of all values: 50 out of 252 shows as 19.8%. A sum of zero or
            // below shows 0.0%.
            var share = total > 0 ? bar.Value / total * 100 : 0;
            FillCell(row.Cells[2], $"{bar.Value:N0}  ({share:F1}%)", bold: true, size: 9);
            row.Cells[2].PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 14);
        }
    }

    /// <summary>
    /// Deferred so the break attaches to whatever block comes next; see NewParagraph and NewTable.
    /// </summary>
    public void AddPageBreak() => _pendingPageBreak = true;

    // ------------------------------------------------------------------ helpers

    private static readonly ThemableColor HeaderShading = new(Color.FromRgb(31, 78, 121));
    private static readonly ThemableColor HeaderText = new(Color.FromRgb(255, 255, 255));
    private static readonly ThemableColor AlternateShading = new(Color.FromRgb(235, 245, 251));
    private static readonly ThemableColor MutedText = new(Color.FromRgb(90, 90, 90));
    private static readonly ThemableColor GridLine = new(Color.FromRgb(200, 200, 200));
    /// <summary>
    /// Same RGB as HeaderShading, so headings, rules and cover band match the table header color.
    /// </summary>
    private static readonly ThemableColor Accent = new(Color.FromRgb(31, 78, 121));
    private static readonly ThemableColor HeadingText = new(Color.FromRgb(45, 45, 45));
    private static readonly ThemableColor CalloutShading = new(Color.FromRgb(249, 244, 227));
    private static readonly ThemableColor CalloutEdge = new(Color.FromRgb(191, 144, 0));
    private static readonly ThemableColor White = new(Color.FromRgb(255, 255, 255));

    /// <summary>
    /// Relative column widths (percentages) derived from the average length of sampled cell
    /// text or the header length, whichever is larger, each clamped to [6, 45] chars so even
    /// an empty column keeps a sliver and no column eats the page on its own.
    /// </summary>
    internal static double[] ColumnWeights(DataTable table, int sampleRows = 40)
    {
        // Each column's text is measured by string length of ToString(), over at most sampleRows
        // rows from the top.
        var cols = table.Columns.Count;
        if (cols == 0) return [];
        var widths = new double[cols];
        var sampleCount = Math.Min(sampleRows, table.Rows.Count);
        for (var c = 0; c < cols; c++)
        {
            long total = 0;
            for (var r = 0; r < sampleCount; r++)
                total += (table.Rows[r][c]?.ToString() ?? string.Empty).Length;
            // An empty table gives an average of 0, so the header length and the lower clamp
            // decide the weight.
            var average = sampleCount > 0 ? (double)total / sampleCount : 0.0;
            var header = table.Columns[c].ColumnName.Length;
            // Averages or header lengths of 3, 20 and 60 clamp to 6, 20 and 45; dividing by their
            // sum of 71 gives about 8.45%, 28.17% and 63.38%.
            widths[c] = Math.Clamp(Math.Max(average, header), 6.0, 45.0);
        }
        var sum = widths.Sum();
        if (sum <= 0) return Enumerable.Repeat(100.0 / cols, cols).ToArray();
        return widths.Select(w => w / sum * 100.0).ToArray();
    }

    private static void FillCell(TableCell cell, string text, bool bold, double size, ThemableColor? color = null)
    {
        // Each call adds a new paragraph to the cell, with no spacing after so rows stay tight.
        var paragraph = cell.Blocks.AddParagraph();
        paragraph.Spacing.SpacingAfter = 0;
        var run = paragraph.Inlines.AddRun(text ?? string.Empty);
        run.FontSize = size;
        if (bold) run.FontWeight = FontWeights.Bold;
        // Without a color the run keeps its default foreground.
        if (color is not null) run.ForegroundColor = color;
    }

    private static string Truncate(string value, int max)
    {
        if (string.IsNullOrEmpty(value)) return string.Empty;
        // CR and LF each become a space before trimming, so multi-line values print on one line.
        var single = value.Replace("\r", " ").Replace("\n", " ").Trim();
        // The cut keeps the first max characters and adds an ellipsis, so a 500-character value
        // comes back as 401 characters.
        return single.Length <= max ? single : single[..max] + "…";
    }
}
