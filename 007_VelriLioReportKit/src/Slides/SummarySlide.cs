/*
 * Builds one summary slide as an OpenXML shape tree, in points (72 per inch), with a running y
 * cursor moving down the page. It places an optional title, muted scope lines and a row of stat
 * tiles. Then it adds a bar chart and a bulleted key-points list, which sit side by side when both
 * exist. Shape ids start at 2 and rise by one per shape, and the counter is passed by reference to
 * the page-number step so numbering continues. Rect draws filled rectangles, Box draws unfilled
 * text boxes without insets, and Para and Bullet build their paragraphs.
 */
using B = DocumentFormat.OpenXml.Drawing;
using S = DocumentFormat.OpenXml.Presentation;

namespace VelriLio.ReportKit.Slides;

internal static class SummarySlide
{
    private const double In = 72;
    private const string Muted = "595959";
    private const string TileFill = "F2F2F2";
    private const string BarOutline = "7F7F7F";

    public static S.Slide Build(SlideSummary s, int count, SlideTableOptions o)
    {
        var tree = PptxTableWriter.NewShapeTree();
        uint id = 2;
        var font = o.FontName;
        var (left, _, contentWidth, _) = o.TableArea;
        // Content ends at least 0.4 in above the slide's bottom edge and starts at least 1 in
        // below the top, whatever smaller margins the options give.
        var bottom = o.SlideHeightPt - Math.Max(o.MarginBottom, 0.4) * In;
        var top = Math.Max(o.MarginTop, 1.0) * In;

        // A slide-specific title wins, and a blank one falls back to the options title; if both
        // are blank no title shape is added.
        var title = string.IsNullOrWhiteSpace(s.Title) ? o.Title : s.Title;
        if (!string.IsNullOrWhiteSpace(title))
            tree.Append(PptxTableWriter.TextBox(id++, "Title", left, 0.15 * In, contentWidth, top - 0.25 * In, title.Trim(), o.TitleFontSize, font,
                B.TextAnchoringTypeValues.Bottom, B.TextAlignmentTypeValues.Left));

        // Content starts 3.6 pt above the top margin, just under the bottom-anchored title box,
        // which ends 18 pt above it.
        var y = top - 0.05 * In;

        if (s.ScopeLines.Count > 0)
        {
            // The box fits 14 pt lines at 1.2 spacing plus 6 pt; two lines give 2 × 16.8 + 6 =
            // 39.6 pt.
            var h = s.ScopeLines.Count * 14 * 1.2 + 6;
            tree.Append(Box(id++, "Scope", left, y, contentWidth, h, anchor: B.TextAnchoringTypeValues.Top,
                paragraphs: s.ScopeLines.Select(l => Para(l, size: 14, font: font, bold: false, color: Muted, align: B.TextAlignmentTypeValues.Left))));
            y += h + 0.2 * In;
        }

        if (s.Tiles.Count > 0)
        {
            var gap = 0.2 * In;
            // Tiles share the width after the gaps between them: 648 pt across three tiles gives
            // (648 − 28.8) / 3 = 206.4 pt each.
            var tileWidth = (contentWidth - gap * (s.Tiles.Count - 1)) / s.Tiles.Count;
            var tileHeight = 1.15 * In;

            for (var index = 0; index < s.Tiles.Count; index++)
            {
                var t = s.Tiles[index];
                var x = left + index * (tileWidth + gap);

                tree.Append(Rect(id++, $"Tile {index + 1}", x, y, tileWidth, tileHeight, fill: TileFill, outline: null));
                // A 5 pt accent stripe tops each grey tile, and the text box starts below it so
                // the value and label centre in the rest.
                tree.Append(Rect(id++, $"Tile {index + 1} stripe", x, y, tileWidth, 0.07 * In, fill: t.Accent, outline: null));
                tree.Append(Box(id++, $"Tile {index + 1} text", x, y + 0.07 * In, tileWidth, tileHeight - 0.07 * In, anchor: B.TextAnchoringTypeValues.Center,
                    paragraphs: new[]
                    {
                        Para(t.Value, 30, font, true, align: B.TextAlignmentTypeValues.Center),
                        Para(t.Label, 13, font, false, color: Muted, align: B.TextAlignmentTypeValues.Center),
                    }));
            }

            y += tileHeight + 0.35 * In;
        }

        var hasBars = s.Bars.Count > 0;
        var hasNotes = s.Notes.Count > 0;

        var sideBySide = hasBars && hasNotes;
        // Side by side, bars take 58 % of the width and notes start at 62 % with 38 %, leaving a 4
        // % gap. Both start at the same y.
        var width = sideBySide ? contentWidth * 0.58 : contentWidth;
        var right = sideBySide ? left + contentWidth * 0.62 : left;
        var notesWidth = sideBySide ? contentWidth * 0.38 : contentWidth;

        var heading = 27.2;

        if (hasBars)
        {
            var barTop = y;

            if (!string.IsNullOrWhiteSpace(s.BarsTitle))
            {
                tree.Append(Box(id++, "Chart title", left, barTop, width, heading, anchor: B.TextAnchoringTypeValues.Top,
                    paragraphs: new[] { Para(s.BarsTitle, 16, font, true) }));
                barTop += heading;
            }

            // Row height divides the space left by the bar count, clamped to 14.4–32.4 pt. For
            // example, 200 pt over five bars gives 40, which is cut to 32.4. Many bars hold the
            // 14.4 pt minimum and can run past the bottom.
            var rowHeight = Math.Min(0.45 * In, Math.Max(0.2 * In, (bottom - barTop) / s.Bars.Count));
            var labelWidth = Math.Min(1.7 * In, width * 0.3);
            var valueWidth = Math.Min(1.5 * In, width * 0.25);
            var barLeft = left + labelWidth + 0.12 * In;
            var barMax = Math.Max(0.5 * In, width - labelWidth - valueWidth - 0.24 * In);
            // Bars is non-empty here, so Max has values to compare; the largest value sets the
            // full bar length.
            var maxValue = s.Bars.Max(b => b.Value);

            for (var index = 0; index < s.Bars.Count; index++)
            {
                var b = s.Bars[index];
                var rowTop = barTop + index * rowHeight;

                tree.Append(Box(id++, $"Bar {index + 1} label", left, rowTop, labelWidth, rowHeight, anchor: B.TextAnchoringTypeValues.Center,
                    paragraphs: new[] { Para(b.Label, 13, font, false, align: B.TextAlignmentTypeValues.Right) }));

                // Bars scale linearly against the largest value: with barMax 300, a value of 50
                // out of 200 is 75 pt long. Any bar is at least 4.32 pt, and if no value is
                // positive every bar takes that minimum.
                var barWidth = maxValue > 0 ? Math.Max(0.06 * In, barMax * b.Value / maxValue) : 0.06 * In;
                var barHeight = rowHeight * 0.62;
                // Fills whose contrast against white is below 3 get a grey outline so they stay
                // visible.
                var white = SlideCellStyle.Contrast(b.Fill, "FFFFFF") < 3;

                tree.Append(Rect(id++, $"Bar {index + 1}", barLeft, rowTop + (rowHeight - barHeight) / 2, barWidth, barHeight,
                    fill: b.Fill, outline: white ? BarOutline : null));
                // The value label starts 7.2 pt after the bar's end, so it moves with each bar's
                // length.
                tree.Append(Box(id++, $"Bar {index + 1} value", barLeft + barWidth + 0.1 * In, rowTop, valueWidth, rowHeight,
                    anchor: B.TextAnchoringTypeValues.Center, paragraphs: new[] { Para(b.Display, 13, font, false, align: B.TextAlignmentTypeValues.Left) }));
            }
        }

        if (hasNotes)
        {
            var noteTop = y;

            if (!string.IsNullOrWhiteSpace(s.NotesTitle))
            {
                tree.Append(Box(id++, "Key points title", right, noteTop, notesWidth, heading, anchor: B.TextAnchoringTypeValues.Top,
                    paragraphs: new[] { Para(s.NotesTitle, 16, font, true) }));
                noteTop += heading;
            }

            // The notes box reaches down to the content bottom but is never shorter than 36 pt.
            tree.Append(Box(id++, "Key points", right, noteTop, notesWidth, Math.Max(0.5 * In, bottom - noteTop), anchor: B.TextAnchoringTypeValues.Top,
                paragraphs: s.Notes.Select(n => Bullet(n, 14, font))));
        }

        PptxTableWriter.AppendPageNumber(tree, ref id, 0, count, o);

        return PptxTableWriter.NewSlide(tree);
    }

    /// <summary>
    /// A null fill uses the theme's Accent1 colour, and a null outline draws no line; otherwise a
    /// 0.75 pt outline is used. Extents are at least one point so zero sizes still give a valid
    /// shape.
    /// </summary>
    private static S.Shape Rect(uint id, string name, double x, double y, double width, double height, string? fill, string? outline)
    {
        var shape = new S.Shape(
            new S.NonVisualShapeProperties(
                new S.NonVisualDrawingProperties { Id = id, Name = name },
                new S.NonVisualShapeDrawingProperties(),
                new S.ApplicationNonVisualDrawingProperties()),
            new S.ShapeProperties(
                new B.Transform2D(new B.Offset { X = PptxTableWriter.Emu(x), Y = PptxTableWriter.Emu(y) },
                    new B.Extents { Cx = PptxTableWriter.Emu(Math.Max(1, width)), Cy = PptxTableWriter.Emu(Math.Max(1, height)) }),
                new B.PresetGeometry(new B.AdjustValueList()) { Preset = B.ShapeTypeValues.Rectangle },
                fill is null ? new B.SolidFill(new B.SchemeColor { Val = B.SchemeColorValues.Accent1 }) : PptxTableWriter.Solid(fill),
                outline is null ? new B.Outline(new B.NoFill()) : new B.Outline(PptxTableWriter.Solid(outline)) { Width = (int)PptxTableWriter.Emu(0.75) }),
            new S.TextBody(new B.BodyProperties(), new B.ListStyle(), new B.Paragraph()));

        return shape;
    }

    private static S.Shape Box(uint id, string name, double x, double y, double width, double height,
        B.TextAnchoringTypeValues anchor, IEnumerable<B.Paragraph> paragraphs)
    {
        // Zero insets align text exactly with the computed coordinates, and NormalAutoFit lets
        // text shrink to fit the box.
        var body = new B.BodyProperties(new B.NormalAutoFit())
        {
            Wrap = B.TextWrappingValues.Square,
            Anchor = anchor,
            LeftInset = 0,
            RightInset = 0,
            TopInset = 0,
            BottomInset = 0,
        };

        var text = new S.TextBody(body, new B.ListStyle());

        foreach (var paragraph in paragraphs)
            text.Append(paragraph);

        return new S.Shape(
            new S.NonVisualShapeProperties(
                new S.NonVisualDrawingProperties { Id = id, Name = name },
                new S.NonVisualShapeDrawingProperties(new B.ShapeLocks { NoGrouping = true }) { TextBox = true },
                new S.ApplicationNonVisualDrawingProperties()),
            new S.ShapeProperties(
                new B.Transform2D(new B.Offset { X = PptxTableWriter.Emu(x), Y = PptxTableWriter.Emu(y) },
                    new B.Extents { Cx = PptxTableWriter.Emu(Math.Max(1, width)), Cy = PptxTableWriter.Emu(Math.Max(1, height)) }),
                new B.PresetGeometry(new B.AdjustValueList()) { Preset = B.ShapeTypeValues.Rectangle },
                new B.NoFill()),
            text);
    }

    private static B.Paragraph Para(string text, double size, string font, bool bold, string? color = null,
        B.TextAlignmentTypeValues? align = null)
    {
        // The end-paragraph properties copy the run's so the paragraph mark matches the text's
        // size, font and colour.
        return new B.Paragraph(
            new B.ParagraphProperties { Alignment = align ?? B.TextAlignmentTypeValues.Left },
            new B.Run(PptxTableWriter.RunProps<B.RunProperties>(size, font, bold, color), new B.Text(text)),
            PptxTableWriter.RunProps<B.EndParagraphRunProperties>(size, font, bold, color));
    }

    private static B.Paragraph Bullet(string text, double size, string font)
    {
        var indent = (int)PptxTableWriter.Emu(0.22 * In);

        return new B.Paragraph(
            new B.ParagraphProperties(
                new B.SpaceAfter(new B.SpacingPoints { Val = 600 }),
                new B.BulletFont { Typeface = "Arial" },
                new B.CharacterBullet { Char = "•" })
            {
                LeftMargin = indent,
                Indent = -indent,
                Alignment = B.TextAlignmentTypeValues.Left,
            },
            new B.Run(PptxTableWriter.RunProps<B.RunProperties>(size, font, false, null), new B.Text(text)),
            PptxTableWriter.RunProps<B.EndParagraphRunProperties>(size, font, false, null));
    }
}
