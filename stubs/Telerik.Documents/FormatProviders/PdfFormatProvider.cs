// Stand-in for Telerik Document Processing: writes a flow document as PDF pages through PdfSharpCore.
using PdfSharpCore.Drawing;
using PdfSharpCore.Drawing.Layout;
using PdfSharpCore.Pdf;
using Telerik.Documents.Core.Fonts;
using Telerik.Documents.Flow.Model;
using Telerik.Documents.Flow.Model.Styles;

namespace Telerik.Documents.Flow.FormatProviders.Pdf;

public sealed class PdfFormatProvider
{
    /// <summary>Document units are device-independent pixels (96 an inch); PDF units are points (72 an inch).</summary>
    private const double Points = 0.75;
    /// <summary>
    /// Every run is drawn in this one family, whereas Telerik's exporter uses each run's own font
    /// family.
    /// </summary>
    private const string Family = "DejaVu Sans";

    public void Export(RadFlowDocument document, Stream output)
    {
        using var pdf = new PdfDocument();
        foreach (var section in document.Sections)
            new SectionWriter(pdf, section).Write();
        pdf.Save(output, false);
    }

    private static XFont Font(Run? run) => new(Family, (run?.FontSize ?? 11) * Points,
        (run?.FontWeight == FontWeight.Bold ? XFontStyle.Bold : XFontStyle.Regular) | (run?.FontStyle == FontStyle.Italic ? XFontStyle.Italic : 0));

    private static XBrush Brush(Common.Model.ThemableColor? color, XBrush fallback) =>
        color is null ? fallback : new XSolidBrush(XColor.FromArgb(color.Color.A, color.Color.R, color.Color.G, color.Color.B));

    /// <summary>Lays one section's blocks top to bottom onto as many pages as they need.</summary>
    private sealed class SectionWriter(PdfDocument pdf, Section section)
    {
        private readonly List<PdfPage> _pages = [];
        private XGraphics? _graphics;
        private double _y;

        private double Left => section.PageMargins.Left * Points;
        private double Top => section.PageMargins.Top * Points;
        private double Width => section.PageSize.Width * Points - Left - section.PageMargins.Right * Points;
        private double Bottom => section.PageSize.Height * Points - section.PageMargins.Bottom * Points;

        public void Write()
        {
            NewPage();
            foreach (var block in section.Blocks)
                WriteBlock(block, Left, Width);
            _graphics?.Dispose();
            for (var i = 0; i < _pages.Count; i++)
            {
                using var g = XGraphics.FromPdfPage(_pages[i]);
                if (section.Headers.Default is { } header)
                    WriteFixed(g, header.Blocks, Top / 3, i, _pages.Count);
                if (section.Footers.Default is { } footer)
                    WriteFixed(g, footer.Blocks, Bottom + section.PageMargins.Bottom * Points / 3, i, _pages.Count);
            }
        }

        private void NewPage()
        {
            _graphics?.Dispose();
            var page = pdf.AddPage();
            page.Width = section.PageSize.Width * Points;
            page.Height = section.PageSize.Height * Points;
            _pages.Add(page);
            _graphics = XGraphics.FromPdfPage(page);
            _y = Top;
        }

        private void WriteBlock(BlockBase block, double x, double width)
        {
            switch (block)
            {
                case Paragraph p:
                    if (p.PageBreakBefore && _y > Top) NewPage();
                    var height = Measure(p, width);
                    if (_y + height > Bottom && _y > Top) NewPage();
                    Draw(_graphics!, p, x, _y, width, null);
                    _y += height;
                    break;
                case Table t:
                    WriteTable(t, x, width);
                    break;
            }
        }

        private void WriteTable(Table table, double x, double width)
        {
            var rows = table.Rows.ToList();
            var columns = rows.Count == 0 ? 0 : rows.Max(r => r.Cells.Count());
            if (columns == 0) return;
            if (table.PreferredWidth is { Type: TableWidthUnitType.Percent } percent) width *= percent.Value / 100;
            var pen = table.Borders?.All is { Style: BorderStyle.Single } border
                ? new XPen(XColor.FromArgb(border.Color.Color.R, border.Color.Color.G, border.Color.Color.B), border.Thickness * Points)
                : null;
            var repeat = rows.TakeWhile(r => r.RepeatOnEveryPage).ToList();
            foreach (var row in rows)
            {
                var cells = row.Cells.ToList();
                // Columns share the width equally and cells' preferred widths are ignored in this
                // stub, whereas Telerik lays columns out from the table's and cells' widths.
                var cellWidth = width / columns;
                var height = cells.Max(c => c.Blocks.OfType<Paragraph>().Sum(p => Measure(p, cellWidth - 4)) + 4);
                if (_y + height > Bottom && _y > Top)
                {
                    NewPage();
                    if (!repeat.Contains(row))
                        foreach (var head in repeat) DrawRow(head.Cells.ToList(), x, cellWidth, head.Cells.Max(c => c.Blocks.OfType<Paragraph>().Sum(p => Measure(p, cellWidth - 4)) + 4), pen);
                }
                DrawRow(cells, x, cellWidth, height, pen);
            }
        }

        private void DrawRow(List<TableCell> cells, double x, double cellWidth, double height, XPen? pen)
        {
            for (var i = 0; i < cells.Count; i++)
            {
                var left = x + i * cellWidth;
                if (cells[i].Shading.BackgroundColor is { } fill)
                    _graphics!.DrawRectangle(Brush(fill, XBrushes.White), left, _y, cellWidth, height);
                if (pen is not null)
                    _graphics!.DrawRectangle(pen, left, _y, cellWidth, height);
                var y = _y + 2;
                foreach (var p in cells[i].Blocks.OfType<Paragraph>())
                {
                    Draw(_graphics!, p, left + 2, y, cellWidth - 4, null);
                    y += Measure(p, cellWidth - 4);
                }
            }
            _y += height;
        }

        private void WriteFixed(XGraphics g, IEnumerable<BlockBase> blocks, double y, int page, int pages)
        {
            foreach (var p in blocks.OfType<Paragraph>())
            {
                Draw(g, p, Left, y, Width, (page, pages));
                y += Measure(p, Width);
            }
        }

        private static string Text(Paragraph p, (int Page, int Pages)? numbers) => string.Concat(p.Inlines.OfType<Run>().Select(r =>
            numbers is { } n && r.FieldCode == "PAGE" ? (n.Page + 1).ToString()
            : numbers is { } m && r.FieldCode == "NUMPAGES" ? m.Pages.ToString()
            : r.Text));

        private double Measure(Paragraph p, double width)
        {
            var image = p.Inlines.OfType<ImageInline>().Sum(i => i.Image.Size.Height * Points);
            var text = Text(p, null);
            var font = Font(p.Inlines.OfType<Run>().FirstOrDefault());
            var lineHeight = font.GetHeight();
            var lines = text.Length == 0 ? (image > 0 ? 0 : 1) : Lines(_graphics!, text, font, width);
            return p.Spacing.SpacingBefore * Points + image + lines * lineHeight + p.Spacing.SpacingAfter * Points;
        }

        /// <summary>
        /// Line counts are an estimate here: each line's measured width is divided by the available
        /// width and widened by 1.15, whereas Telerik breaks lines through its own layout.
        /// </summary>
        private static int Lines(XGraphics g, string text, XFont font, double width) =>
            text.Split('\n').Sum(line => Math.Max(1, (int)Math.Ceiling(g.MeasureString(line, font).Width / Math.Max(1, width) * 1.15)));

        /// <summary>
        /// The whole paragraph takes the first run's size, weight, style and colour, and pictures
        /// are stacked above its text, whereas Telerik keeps each run's own formatting and places
        /// pictures inline where they sit.
        /// </summary>
        private static void Draw(XGraphics g, Paragraph p, double x, double y, double width, (int, int)? numbers)
        {
            y += p.Spacing.SpacingBefore * Points;
            foreach (var image in p.Inlines.OfType<ImageInline>())
            {
                using var picture = XImage.FromStream(() => new MemoryStream(image.Image.Data));
                g.DrawImage(picture, x, y, image.Image.Size.Width * Points, image.Image.Size.Height * Points);
                y += image.Image.Size.Height * Points;
            }
            var text = Text(p, numbers);
            if (text.Length == 0) return;
            var run = p.Inlines.OfType<Run>().FirstOrDefault();
            var formatter = new XTextFormatter(g)
            {
                Alignment = p.TextAlignment switch { Alignment.Center => XParagraphAlignment.Center, Alignment.Right => XParagraphAlignment.Right, _ => XParagraphAlignment.Left },
            };
            formatter.DrawString(text, Font(run), Brush(run?.ForegroundColor, XBrushes.Black), new XRect(x, y, width, 10_000));
        }
    }
}
