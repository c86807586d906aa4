/*
 * Renders report content into one landscape Letter section of a Telerik RadFlowDocument, appending
 * blocks in the order callers invoke the IDocumentWriter methods. Every top-level body block goes
 * through NewParagraph or NewTable, and those are the only places that use the page break queued
 * by AddPageBreak, so a break always lands on the next block appended. The footer, and the header
 * when the banner goes there, are built once in the constructor for the single section. Shaded
 * table cells draw the rules, callouts, KPI cards and chart bars. AddCoverPage sets a flag so that
 * a following AddContents can cancel the cover's page break and share its page.
 */
using System.Data;
using System.Globalization;
using System.IO;
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Sections;
using Telerik.Documents.Common.Model;
using Telerik.Documents.Flow.Model;
using Telerik.Documents.Flow.Model.Collections;
using Telerik.Documents.Flow.Model.Editing;
using Telerik.Documents.Flow.Model.Styles;
using Telerik.Documents.Media;
using Telerik.Documents.Model;
using Telerik.Documents.Primitives;

namespace VelriLio.ReportKit.Writers;

/// <summary>
/// Builds a paginated report as a Telerik flow document. Body pages carry the classification banner
/// in their header and/or footer and a "Page x of y" number. The cover page carries the banner in
/// large type when the header does not, an optional logo, the title block, the scope, and any cover
/// notice.
/// </summary>
public sealed class PdfReportWriter : IDocumentWriter
{
    /// <summary>
    /// Fixed palette. Colours supplied as hex by branding or callers are converted by ParseColor
    /// instead.
    /// </summary>
    private static readonly ThemableColor HeaderShading = new ThemableColor(Color.FromRgb(31, 78, 121));
    private static readonly ThemableColor HeaderText = new ThemableColor(Color.FromRgb(255, 255, 255));
    private static readonly ThemableColor AlternateShading = new ThemableColor(Color.FromRgb(235, 245, 251));
    private static readonly ThemableColor MutedText = new ThemableColor(Color.FromRgb(90, 90, 90));
    private static readonly ThemableColor GridLine = new ThemableColor(Color.FromRgb(200, 200, 200));
    private static readonly ThemableColor Accent = new ThemableColor(Color.FromRgb(31, 78, 121));
    private static readonly ThemableColor HeadingText = new ThemableColor(Color.FromRgb(45, 45, 45));
    private static readonly ThemableColor CalloutShading = new ThemableColor(Color.FromRgb(249, 244, 227));
    private static readonly ThemableColor CalloutEdge = new ThemableColor(Color.FromRgb(191, 144, 0));
    private static readonly ThemableColor White = new ThemableColor(Color.FromRgb(255, 255, 255));

    private readonly RadFlowDocument _document;
    private readonly RadFlowDocumentEditor _editor;
    private readonly ReportBranding _branding;
    /// <summary>
    /// The section's block list. Every top-level paragraph and table is appended here, so document
    /// order follows call order.
    /// </summary>
    private readonly BlockCollection _body;
    /// <summary>
    /// Set by AddPageBreak and cleared by the next NewParagraph, so at most one break is queued.
    /// Several AddPageBreak calls with no content between them still give one break.
    /// </summary>
    private bool _pendingPageBreak;
    /// <summary>
    /// Set only at the end of AddCoverPage and cleared only by AddContents, which uses it to drop
    /// the break the cover queued.
    /// </summary>
    private bool _coverJustWritten;

    public PdfReportWriter(ReportBranding branding)
    {
        // Prepares the Telerik document environment before the document and editor are created.
        DocumentEnvironment.EnsureInitialized();
        _branding = branding;
        _document = new RadFlowDocument();
        _editor = new RadFlowDocumentEditor(_document);

        // This is the document's only section, and all later content goes into its Blocks.
        var section = _editor.InsertSection();
        _body = section.Blocks;

        // US Letter, laid out landscape.
        var letter = PaperTypeConverter.ToSize(PaperTypes.Letter);
        // Width takes the larger side and height the smaller, so the page comes out landscape
        // whichever way the converter reports Letter.
        section.PageSize = new Size(Math.Max(letter.Width, letter.Height), Math.Min(letter.Width, letter.Height));
        section.PageOrientation = PageOrientation.Landscape;
        section.PageMargins = new Padding(48, 54, 48, 54); // points

        // Header and footer are attached to the section before any body content exists.
        AddBannerAndPageNumbers(section);
    }

    /// <summary>The underlying document, exposed so callers can read or further edit it directly.</summary>
    public RadFlowDocument Document => _document;

    // --- Block placement ---------------------------------------------------
    //
    // A rule is a one-cell table whose cell shading is the rule colour.

    /// A paragraph honouring a forced page break queued by <see cref="AddPageBreak"/>.
    private Paragraph NewParagraph()
    {
        // Because the flag is cleared as soon as it is applied, only the first block after
        // AddPageBreak starts the new page.
        var paragraph = _body.AddParagraph();
        if (_pendingPageBreak)
        {
            paragraph.PageBreakBefore = true;
            _pendingPageBreak = false;
        }
        return paragraph;
    }

    // A pending page break is carried by an empty paragraph placed ahead of the table.
    private Table NewTable(int rows, int columns)
    {
        // NewParagraph clears the flag as it applies the break, so the table below is added with
        // no break pending.
        if (_pendingPageBreak)
        {
            // Zero spacing, because this paragraph only carries the page break.
            NewParagraph().Spacing.SpacingAfter = 0;
        }

        // All rows and cells are created up front with the same cell count per row, so callers can
        // index Rows[r].Cells[c] directly.
        var table = _body.AddTable();
        for (var r = 0; r < rows; r++)
        {
            var row = table.Rows.AddTableRow();
            for (var c = 0; c < columns; c++)
            {
                row.Cells.AddTableCell();
            }
        }

        return table;
    }

    // --- Page furniture ----------------------------------------------------

    private void AddBannerAndPageNumbers(Section section)
    {
        // Body pages carry the banner up top when it has been asked for.
        if (_branding.HasBanner && _branding.ShowBannerInHeader)
        {
            // Headers.Add with no argument creates the default header, which serves every page of
            // this single section, cover included. AddCoverPage therefore skips its own banner
            // when this branch runs.
            var header = section.Headers.Add();
            BannerParagraph(header.Blocks.AddParagraph());
        }

        // A footer is always created, because it carries the page number even when no banner is
        // shown.
        var footer = section.Footers.Add();

        if (_branding.HasBanner && _branding.ShowBannerInFooter)
        {
            BannerParagraph(footer.Blocks.AddParagraph());
        }

        // "Page x of y" is what a printed multi-page classified report needs so that a detached page
        // can be reunited with its document.
        var pageNumber = footer.Blocks.AddParagraph();
        pageNumber.TextAlignment = Alignment.Center;
        // This second editor works only in the footer paragraph. The main _editor is later moved
        // into body paragraphs by AddLogo, and each editor keeps its own position.
        var pageNumberEditor = new RadFlowDocumentEditor(_document);
        pageNumberEditor.MoveToParagraphStart(pageNumber);
        pageNumberEditor.InsertText("Page ");
        // PAGE and NUMPAGES are fields filled in when the document is laid out. "1" is only the
        // result text shown until they are updated.
        pageNumberEditor.InsertField("PAGE", "1");
        pageNumberEditor.InsertText(" of ");
        pageNumberEditor.InsertField("NUMPAGES", "1");
        // Styling is applied after insertion by walking the runs, which covers the literal text
        // and the runs the fields produced.
        foreach (var run in pageNumber.Inlines.OfType<Run>())
        {
            run.FontSize = 8;
            run.ForegroundColor = MutedText;
        }
    }

    /// <summary>
    /// Banner text and colour come from branding. The 10-point size suits header and footer, while
    /// the cover writes its own 16-point copy.
    /// </summary>
    private void BannerParagraph(Paragraph paragraph)
    {
        paragraph.TextAlignment = Alignment.Center;
        var run = paragraph.Inlines.AddRun(_branding.ClassificationText);
        run.FontWeight = Telerik.Documents.Core.Fonts.FontWeights.Bold;
        run.FontSize = 10;
        run.ForegroundColor = ParseColor(_branding.ClassificationColorHex);
    }

    /// <summary>
    /// Accepts six hex digits with an optional leading '#': "#1F4E79" gives 31, 78, 121. Null, any
    /// other length or non-hex digits fall back to black instead of throwing.
    /// </summary>
    private static ThemableColor ParseColor(string hex)
    {
        try
        {
            var clean = (hex ?? string.Empty).TrimStart('#');
            if (clean.Length == 6)
            {
                var r = Convert.ToByte(clean.Substring(0, 2), 16);
                var g = Convert.ToByte(clean.Substring(2, 2), 16);
                var b = Convert.ToByte(clean.Substring(4, 2), 16);
                return new ThemableColor(Color.FromRgb(r, g, b));
            }
        }
        catch (FormatException)
        {
        }
        catch (OverflowException)
        {
        }
        catch (ArgumentException)
        {
        }
        return new ThemableColor(Color.FromRgb(0, 0, 0));
    }

    // --- IDocumentWriter ---------------------------------------------------

    public void AddCoverPage(ReportContext ctx)
    {
        // Runs only when the header does not already carry the banner, so the cover never shows it
        // twice. As the cover's first block, it takes any pending page break.
        if (_branding.HasBanner && !_branding.ShowBannerInHeader)
        {
            var banner = NewParagraph();
            banner.TextAlignment = Alignment.Center;
            var r = banner.Inlines.AddRun(_branding.ClassificationText);
            r.FontWeight = Telerik.Documents.Core.Fonts.FontWeights.Bold;
            r.FontSize = 16;
            r.ForegroundColor = ParseColor(_branding.ClassificationColorHex);
        }

        // Skips itself quietly when there is no usable logo.
        AddLogo();

        // Title block: a full-width branded banner stands out as the cover hero.
        var coverTable = NewTable(1, 1);
        // With no borders and full width, the shaded cell reads as a solid band.
        coverTable.Borders = new TableBorders(new Border(BorderStyle.None));
        coverTable.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);

        var cell = coverTable.Rows[0].Cells[0];
        cell.Shading.BackgroundColor = Accent;
        cell.Padding = new Padding(24, 26, 24, 26);

        var titleParagraph = cell.Blocks.AddParagraph();
        titleParagraph.TextAlignment = Alignment.Center;
        titleParagraph.Spacing.SpacingAfter = 4;
        // Falls back to "Report" when branding has no title.
        var title = titleParagraph.Inlines.AddRun(_branding.Title ?? "Report");
        title.FontSize = 28;
        title.FontWeight = Telerik.Documents.Core.Fonts.FontWeights.Bold;
        title.ForegroundColor = White;

        if (!string.IsNullOrWhiteSpace(_branding.SystemName))
        {
            var systemParagraph = cell.Blocks.AddParagraph();
            systemParagraph.TextAlignment = Alignment.Center;
            systemParagraph.Spacing.SpacingAfter = 0;
            var system = systemParagraph.Inlines.AddRun(_branding.SystemName);
            system.FontSize = 13;
            system.ForegroundColor = White;
        }

        var generated = NewParagraph();
        generated.TextAlignment = Alignment.Center;
        generated.Spacing.SpacingBefore = 10;
        generated.Spacing.SpacingAfter = 26;
        // Invariant culture and a fixed pattern keep the timestamp identical across machine
        // locales. GeneratedUtc is printed as is, followed by a literal UTC.
        var gen = generated.Inlines.AddRun($"Generated {ctx.GeneratedUtc.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)} UTC");
        gen.FontSize = 10;
        gen.ForegroundColor = MutedText;

        // Branding pairs come first, then the scope's. The heading and table appear only when the
        // combined list is non-empty.
        var pairs = _branding.Describe().Concat(ctx.Scope.Describe()).ToList();
        if (pairs.Count > 0)
        {
            AddHeading("Report scope", level: 2);
            AddKeyValues(pairs);
        }

        if (!string.IsNullOrWhiteSpace(_branding.CoverNotice))
        {
            var notice = NewParagraph();
            notice.Spacing.SpacingBefore = 20;
            var r = notice.Inlines.AddRun(_branding.CoverNotice);
            r.FontSize = 9;
            r.FontStyle = Telerik.Documents.Core.Fonts.FontStyles.Italic;
        }

        // The break is only queued, so the next block starts the new page unless AddContents
        // cancels it to share the cover's page.
        AddPageBreak();
        _coverJustWritten = true;
    }

    private void AddLogo()
    {
        // A missing path or a file that does not exist gives no logo and no error.
        var path = _branding.LogoPath;
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            return;
        }

        try
        {
            // The extension is normalised, so "Logo.PNG" becomes "png". That same string is passed
            // to InsertImageInline as the format.
            var extension = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            var supported = extension is "png" or "jpg" or "jpeg" or "bmp" or "gif";
            if (!supported)
            {
                // Flow's image support covers the raster formats; anything else is skipped rather
                // than failing the whole cover page.
                return;
            }

            var paragraph = NewParagraph();
            paragraph.TextAlignment = Alignment.Center;
            paragraph.Spacing.SpacingBefore = 18;
            paragraph.Spacing.SpacingAfter = 14;

            // Inserting at the start of the freshly added paragraph places the image inside it.
            // This moves the shared editor's position.
            _editor.MoveToParagraphStart(paragraph);
            // The stream is disposed when the try block exits, including when an exception is
            // caught.
            using var stream = File.OpenRead(path);
            var inline = _editor.InsertImageInline(stream, extension);
            var size = inline.Image.Size;
            const double maxHeight = 90;
            // Only taller images shrink, and they keep their aspect ratio: 300 by 180 scales by
            // 0.5 to 150 by 90. Smaller images keep their size.
            if (size.Height > maxHeight)
            {
                var scale = maxHeight / size.Height;
                inline.Image.Size = new Size(size.Width * scale, maxHeight);
            }
        }
        catch (IOException)
        {
            // A logo that cannot be read (locked, moved, unsupported) must not take the report down.
        }
        catch (UnauthorizedAccessException)
        {
        }
        catch (NotSupportedException)
        {
        }
    }

    /// <summary>
    /// Level 1 is 18 pt in the accent colour with a rule beneath it, level 2 is 14 pt, and any
    /// other level, 3 included, is 11 pt. KeepWithNextParagraph asks layout not to strand the
    /// heading at a page bottom.
    /// </summary>
    public void AddHeading(string text, int level = 1)
    {
        var paragraph = NewParagraph();
        paragraph.Spacing.SpacingBefore = level == 1 ? 14 : 10;
        paragraph.Spacing.SpacingAfter = level == 1 ? 2 : 6;
        paragraph.KeepWithNextParagraph = true;

        var run = paragraph.Inlines.AddRun(text);
        run.FontSize = level switch { 1 => 18, 2 => 14, _ => 11 };
        run.FontWeight = Telerik.Documents.Core.Fonts.FontWeights.Bold;
        run.ForegroundColor = level == 1 ? Accent : HeadingText;

        if (level == 1)
        {
            AddRule(Accent, thickness: 2);
        }
    }

    /// <summary>
    /// The band's height comes from the font size of a single space, plus its line spacing.
    /// AddHeading passes 2.
    /// </summary>
    private void AddRule(ThemableColor color, double thickness)
    {
        var table = NewTable(1, 1);
        table.Borders = new TableBorders(new Border(BorderStyle.None));
        table.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);

        var cell = table.Rows[0].Cells[0];
        cell.Shading.BackgroundColor = color;
        // Zero padding leaves the run's line height as the only thing setting the band's height.
        cell.Padding = new Padding(0);

        var paragraph = cell.Blocks.AddParagraph();
        paragraph.Spacing.SpacingAfter = 0;
        paragraph.Inlines.AddRun(" ").FontSize = thickness;
    }

    public void AddParagraph(string text)
    {
        // Plain 10-point body text. NewParagraph applies any queued page break.
        var paragraph = NewParagraph();
        paragraph.Spacing.SpacingAfter = 8;
        paragraph.Inlines.AddRun(text).FontSize = 10;
    }

    public void AddNote(string text)
    {
        // Percent widths 0.6 and 99.4 add up to 100, so under fixed layout the first cell is a
        // thin coloured strip beside the text.
        var table = NewTable(1, 2);
        table.Borders = new TableBorders(new Border(BorderStyle.None));
        table.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);
        table.LayoutType = TableLayoutType.FixedWidth; // honour the fixed widths below

        // A narrow amber accent on the left.
        var edge = table.Rows[0].Cells[0];
        edge.Shading.BackgroundColor = CalloutEdge;
        edge.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 0.6);
        edge.Padding = new Padding(0);
        // The space run gives the edge cell a line of height so it does not collapse.
        edge.Blocks.AddParagraph().Inlines.AddRun(" ").FontSize = 9;

        var body = table.Rows[0].Cells[1];
        body.Shading.BackgroundColor = CalloutShading;
        body.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 99.4);
        body.Padding = new Padding(8, 5, 8, 5);
        var paragraph = body.Blocks.AddParagraph();
        paragraph.Spacing.SpacingAfter = 0;
        var run = paragraph.Inlines.AddRun(text);
        run.FontSize = 9;
        run.ForegroundColor = HeadingText;

        // A small trailing paragraph keeps the note apart from whatever follows it.
        NewParagraph().Spacing.SpacingAfter = 6;
    }

    /// <summary>
    /// Figures are split into groups of four, each group its own table. Six figures give a row of 4
    /// and then a row of 2, each cell taking 100 divided by the group size percent, so a short last
    /// row still fills the width.
    /// </summary>
    public void AddKpiBand(IReadOnlyList<KpiFigure> figures)
    {
        if (figures is null || figures.Count == 0)
        {
            return;
        }

        // Up to four figures sit side by side in one row.
        foreach (var chunk in figures.Chunk(4))
        {
            var table = NewTable(1, chunk.Length);
            table.Borders = new TableBorders(new Border(BorderStyle.None));
            table.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);
            table.LayoutType = TableLayoutType.FixedWidth;

            for (var c = 0; c < chunk.Length; c++)
            {
                var cell = table.Rows[0].Cells[c];
                cell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100.0 / chunk.Length);
                cell.Shading.BackgroundColor = AlternateShading;
                cell.Padding = new Padding(10, 8, 10, 8);

                var numberParagraph = cell.Blocks.AddParagraph();
                numberParagraph.TextAlignment = Alignment.Center;
                numberParagraph.Spacing.SpacingAfter = 0;
                var number = numberParagraph.Inlines.AddRun(chunk[c].Value);
                number.FontSize = 22;
                number.FontWeight = Telerik.Documents.Core.Fonts.FontWeights.Bold;
                // A figure without its own colour uses Accent. A supplied one goes through
                // ParseColor, so an unreadable value turns black.
                number.ForegroundColor = chunk[c].ColorHex is null ? Accent : ParseColor(chunk[c].ColorHex!);

                var labelParagraph = cell.Blocks.AddParagraph();
                labelParagraph.TextAlignment = Alignment.Center;
                labelParagraph.Spacing.SpacingAfter = 0;
                var label = labelParagraph.Inlines.AddRun(chunk[c].Label);
                label.FontSize = 8;
                label.ForegroundColor = MutedText;
            }

            // A table is a leaf block here: restore the gap below it (see AddNote).
            NewParagraph().Spacing.SpacingAfter = 4;
        }
    }

    public void AddContents(IReadOnlyList<string> sectionTitles)
    {
        if (sectionTitles is null || sectionTitles.Count == 0)
        {
            return;
        }

        // Dropping the queued break lets the contents continue on the cover's page. Clearing the
        // flag means this happens at most once per cover.
        if (_coverJustWritten)
        {
            _pendingPageBreak = false; // the contents share the cover's page
            _coverJustWritten = false;
        }

        AddHeading("Contents", level: 2);

        // Two columns above eight entries, so a long report's contents does not run the page out.
        var columns = sectionTitles.Count > 8 ? 2 : 1;
        // Ceiling division: 11 titles in 2 columns give 6 rows. Entries fill down the first
        // column, then the second, so index 6 (entry 7) lands at row 0 of column 1.
        var rowCount = (sectionTitles.Count + columns - 1) / columns;

        // Each visible column is a number cell plus a title cell, hence columns * 2 cells per row.
        var table = NewTable(rowCount, columns * 2);
        table.Borders = new TableBorders(new Border(BorderStyle.None));
        // A single column spans only half the page width.
        table.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, columns == 2 ? 100 : 50);
        table.LayoutType = TableLayoutType.FixedWidth;

        for (var column = 0; column < columns; column++)
        {
            for (var row = 0; row < rowCount; row++)
            {
                var index = (column * rowCount) + row;

                var numberCell = table.Rows[row].Cells[column * 2];
                var titleCell = table.Rows[row].Cells[(column * 2) + 1];
                // Each number/title pair shares its column's 100%/columns of the width.
                var numberWidth = columns == 2 ? 4.0 : 8.0;
                numberCell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, numberWidth);
                // With two columns each pair is 4 + 46, and twice that is 100. With one column it
                // is 8 + 92 percent of the half-width table.
                titleCell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, (100.0 / columns) - numberWidth);
                numberCell.Padding = new Padding(0, 1, 4, 1);
                titleCell.Padding = new Padding(0, 1, 12, 1);

                // In two-column mode the second column can be one short. Its leftover cells keep
                // padding and width but no paragraph.
                if (index < sectionTitles.Count)
                {
                    FillCell(numberCell, $"{index + 1}.", bold: false, size: 10, color: MutedText);
                    // FillCell has just added the cell's only paragraph, so First() is the number
                    // text.
                    numberCell.Blocks.OfType<Paragraph>().First().TextAlignment = Alignment.Right;
                    FillCell(titleCell, sectionTitles[index], bold: false, size: 10, color: null);
                }
            }
        }

        // The contents always end with a queued break, so the next block starts a fresh page.
        AddPageBreak();
    }

    public void AddKeyValues(IEnumerable<(string Label, string Value)> pairs)
    {
        // The sequence is enumerated once into a list, so its count is known before the table is
        // built.
        var rows = pairs.ToList();
        if (rows.Count == 0)
        {
            return;
        }

        var table = NewTable(rows.Count, 2);
        table.Borders = new TableBorders(new Border(BorderStyle.None));

        for (var i = 0; i < rows.Count; i++)
        {
            FillCell(table.Rows[i].Cells[0], rows[i].Label, bold: true, size: 10, color: null);
            FillCell(table.Rows[i].Cells[1], rows[i].Value, bold: false, size: 10, color: null);
            // Only the label column gets a preferred width. The value column is left to take the
            // rest.
            table.Rows[i].Cells[0].PreferredWidth = new TableWidthUnit(180);
        }
    }

    /// <summary>
    /// A maxRows of 0 or less means no limit. With maxRows 50 and 120 source rows, 50 data rows
    /// render, plus the header row at index 0, and a note reports the cut.
    /// </summary>
    public void AddTable(DataTable table, int maxRows = 0, CellShading? shading = null)
    {
        if (table.Columns.Count == 0)
        {
            return;
        }

        var totalRows = table.Rows.Count;
        var rowCount = maxRows > 0 && totalRows > maxRows ? maxRows : totalRows;

        var pdfTable = NewTable(rowCount + 1, table.Columns.Count);
        pdfTable.Borders = new TableBorders(new Border(0.5, BorderStyle.Single, GridLine));
        pdfTable.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);
        // Auto layout would recompute every cell's width from its own content, which would push the
        // narrow columns back to nothing even after an explicit proportion had been set.
        pdfTable.LayoutType = TableLayoutType.FixedWidth;

        // Proportional widths, so a long evidence comment does not force an unreadable sliver for the
        // short scalar columns beside it.
        var weights = ColumnWeights(table);

        var headerRow = pdfTable.Rows[0];
        // Repeat the header row on every page the table spans.
        headerRow.RepeatOnEveryPage = true;

        for (var c = 0; c < table.Columns.Count; c++)
        {
            var cell = headerRow.Cells[c];
            cell.Shading.BackgroundColor = HeaderShading;
            cell.Padding = new Padding(5, 4, 5, 4);
            // Column widths are set on the header cells only, from the weights computed over the
            // sampled data.
            cell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, weights[c]);
            FillCell(cell, table.Columns[c].ColumnName, bold: true, size: 8, color: HeaderText);
        }

        for (var r = 0; r < rowCount; r++)
        {
            var source = table.Rows[r];
            for (var c = 0; c < table.Columns.Count; c++)
            {
                var cell = pdfTable.Rows[r + 1].Cells[c];
                cell.Padding = new Padding(5, 3, 5, 3);

                // A null field becomes empty text, and so does DBNull, whose ToString returns an
                // empty string.
                var text = source[c]?.ToString() ?? string.Empty;
                // The callback sees the column name and the full untruncated text. A non-null
                // result is treated as a hex colour that replaces the zebra stripe and bolds the
                // text.
                var fill = shading?.Invoke(table.Columns[c].ColumnName, text);
                if (fill is not null)
                {
                    cell.Shading.BackgroundColor = ParseColor(fill);
                }
                else if (r % 2 == 1)
                {
                    cell.Shading.BackgroundColor = AlternateShading;
                }

                // Newlines are flattened and the text capped at 400 characters plus an ellipsis,
                // so a single cell cannot run on for pages.
                FillCell(cell, Truncate(text, 400), bold: fill is not null, size: 8, color: null);
            }
        }

        // The note appears only when rows were actually cut.
        if (rowCount < totalRows)
        {
            AddNote($"Showing {rowCount:N0} of {totalRows:N0} rows. " +
                    "The Excel export of this report carries every row.");
        }
    }

    public void AddBarChart(string caption, IReadOnlyList<ChartBar> bars)
    {
        if (bars is null || bars.Count == 0)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(caption))
        {
            AddHeading(caption, level: 3);
        }

        // Bars scale to the largest value, not the total. If every value is zero or negative, max
        // becomes 1, which avoids dividing by zero and leaves every bar empty.
        var max = bars.Max(b => b.Value);
        if (max <= 0)
        {
            max = 1;
        }

        // The total feeds only the percentage label, and any negative values count toward it.
        var total = bars.Sum(b => b.Value);
        var table = NewTable(bars.Count, 3);
        table.Borders = new TableBorders(new Border(BorderStyle.None));
        table.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);
        table.LayoutType = TableLayoutType.FixedWidth; // honour the fixed column widths below

        for (var i = 0; i < bars.Count; i++)
        {
            var bar = bars[i];
            var row = table.Rows[i];

            FillCell(row.Cells[0], bar.Label, bold: false, size: 9, color: null);
            row.Cells[0].PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 26);

            var barCell = row.Cells[1];
            barCell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 60);
            // The largest bar fills its whole track. Clamping keeps negative values at 0 and
            // anything else within the track.
            var fraction = Math.Clamp(bar.Value / max, 0, 1);
            // Any positive value gets at least a sliver of bar so it stays visible.
            var filled = bar.Value > 0 ? Math.Max(fraction * 100, 1.5) : 0;
            // The filled portion is a one-cell inner table whose cell shading is the bar colour;
            // the unfilled remainder is a second inner cell on the card shading.
            var track = barCell.Blocks.AddTable();
            track.Borders = new TableBorders(new Border(BorderStyle.None));
            track.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100);
            track.LayoutType = TableLayoutType.FixedWidth;
            var trackRow = track.Rows.AddTableRow();
            // A full bar gets no remainder cell and an empty bar no filled cell, so the track row
            // holds one or two cells whose widths add up to 100 percent.
            if (filled > 0)
            {
                var filledCell = trackRow.Cells.AddTableCell();
                filledCell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, filled);
                // A bar without its own colour uses a fixed default fill.
                filledCell.Shading.BackgroundColor = ParseColor(bar.ColorHex ?? "#4E79A7");
                filledCell.Padding = new Padding(0);
                FillCell(filledCell, " ", false, 9, null);
            }
            if (filled < 100)
            {
                var remainingCell = trackRow.Cells.AddTableCell();
                remainingCell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100 - filled);
                remainingCell.Shading.BackgroundColor = AlternateShading;
                remainingCell.Padding = new Padding(0);
                FillCell(remainingCell, " ", false, 9, null);
            }

            // The bar's share of the total, shown with one decimal. It is 0 when the total is not
            // positive.
            var value = total > 0 ? bar.Value / total * 100 : 0;
            FillCell(row.Cells[2], $"{bar.Value:N0}  ({value:F1}%)", bold: true, size: 9, color: null);
            row.Cells[2].PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 14);
        }
    }

    public void AddPageBreak()
    {
        // The break is only queued. If nothing is added afterwards, no blank page is produced.
        _pendingPageBreak = true;
    }

    /// <summary>
    /// Proportional width weights for a table's columns, as percentages that sum to 100, scaled to
    /// each column's content and clamped between 6 and 45 before normalising so one long cell cannot
    /// starve the rest. Exposed internally for tests.
    /// </summary>
    internal static double[] ColumnWeights(DataTable table, int sampleRows = 40)
    {
        var columns = table.Columns.Count;
        if (columns == 0)
        {
            return Array.Empty<double>();
        }

        var weights = new double[columns];
        // Only the first sampleRows rows (40 by default) are measured, which bounds the cost on
        // large tables.
        var sample = Math.Min(sampleRows, table.Rows.Count);
        for (var c = 0; c < columns; c++)
        {
            var average = 0.0;
            var longest = 0;
            for (var r = 0; r < sample; r++)
            {
                var text = table.Rows[r][c]?.ToString() ?? string.Empty;
                average += text.Length;
                longest = Math.Max(longest, LongestToken(text));
            }

            average = sample > 0 ? average / sample : 0;
            // A long unbreakable token (a family string, a URL) forces a column wide even at a low
            // average, or the table balloons off the printable width.
            var headerNeed = LongestToken(table.Columns[c].ColumnName) + 2;
            // The raw weight is the largest of the average length, the header's longest word plus
            // 2, and the longest token capped at 18. It is then clamped to 6..45 and given 2.5
            // extra. A short "Id" column gets max(avg 3, 4, 3) = 4, clamped to 6, making 8.5. A
            // comment column averaging 120 becomes 47.5. Normalised, they get about 15.2 and 84.8
            // percent.
            weights[c] = Math.Clamp(Math.Max(average, Math.Max(headerNeed, Math.Min((double)longest, 18))), 6, 45);
            weights[c] += 2.5;
        }

        var total = weights.Sum();
        if (total <= 0)
        {
            return Enumerable.Repeat(100.0 / columns, columns).ToArray();
        }

        return weights.Select(w => w / total * 100).ToArray();
    }

    /// <summary>
    /// Length of the longest run of non-whitespace characters: "a bb ccc" gives 3, and empty text
    /// gives 0.
    /// </summary>
    private static int LongestToken(string text)
    {
        var longest = 0;
        var current = 0;
        foreach (var ch in text)
        {
            current = char.IsWhiteSpace(ch) ? 0 : current + 1;
            longest = Math.Max(longest, current);
        }
        return longest;
    }

    // --- Cell helpers ------------------------------------------------------

    private static void FillCell(TableCell cell, string text, bool bold, double size, ThemableColor? color = null)
    {
        // Each call appends a new paragraph, so two calls on one cell stack two lines. A null
        // colour leaves the run's default colour.
        var paragraph = cell.Blocks.AddParagraph();
        paragraph.Spacing.SpacingAfter = 0;
        var run = paragraph.Inlines.AddRun(text ?? string.Empty);
        run.FontSize = size;
        if (bold)
        {
            run.FontWeight = Telerik.Documents.Core.Fonts.FontWeights.Bold;
        }
        if (color is not null)
        {
            run.ForegroundColor = color;
        }
    }

    private static string Truncate(string value, int max)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        // Flattening happens before the cut, and "\r\n" becomes two spaces. A 500-character value
        // returns its first 400 characters plus the ellipsis, 401 in all.
        var flat = value.Replace("\r", " ").Replace("\n", " ").Trim();
        return flat.Length <= max ? flat : flat.Substring(0, max) + "…";
    }
}
