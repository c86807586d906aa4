/*
 * Writes a table as a PowerPoint deck. Write rejects invalid options, builds a layout plan and
 * passes it to WritePlan. Write uses the supplied measurer, or else a Skia font measurer that it
 * disposes. WritePlan edits an in-memory copy of an embedded blank template: it sets the slide
 * size, then adds an optional summary slide and one slide per plan page. Each new slide reuses the
 * template's slide layout, and the template's own slide is then removed. The finished package is
 * copied to the output stream. Geometry is given in points and turned into EMU by Emu.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using GroupShapeProperties = DocumentFormat.OpenXml.Presentation.GroupShapeProperties;
using NonVisualDrawingProperties = DocumentFormat.OpenXml.Presentation.NonVisualDrawingProperties;
using NonVisualGroupShapeDrawingProperties = DocumentFormat.OpenXml.Presentation.NonVisualGroupShapeDrawingProperties;
using NonVisualGroupShapeProperties = DocumentFormat.OpenXml.Presentation.NonVisualGroupShapeProperties;
using NonVisualShapeDrawingProperties = DocumentFormat.OpenXml.Presentation.NonVisualShapeDrawingProperties;
using NonVisualShapeProperties = DocumentFormat.OpenXml.Presentation.NonVisualShapeProperties;
using Shape = DocumentFormat.OpenXml.Presentation.Shape;
using ShapeProperties = DocumentFormat.OpenXml.Presentation.ShapeProperties;
using Text = DocumentFormat.OpenXml.Drawing.Text;
using TextBody = DocumentFormat.OpenXml.Presentation.TextBody;

namespace VelriLio.ReportKit.Slides;

public static partial class PptxTableWriter
{
    /// <summary>
    /// One point is 12,700 EMU, so 10 pt becomes 127,000 EMU.
    /// </summary>
    private const long EmuPerPoint = 12_700;
    private const string TableStyle = "{5C22544A-7EE6-4342-B048-85BDC9FD1C3A}";
    private const string TemplateResource = "VelriLio.ReportKit.Slides.blank.pptx";

    /// <summary>Computes the layout - with a real font-metric measurer unless one is supplied - then writes it.</summary>
    public static SlideTablePlan Write(Stream output, IReadOnlyList<string> headers, IReadOnlyList<string[]> rows,
        SlideTableOptions options, ITextMeasurer? measurer = null, SlideSummary? summary = null,
        Func<int, int, SlideCellStyle?>? cellStyle = null)
    {
        // Problem yields null for valid options; any message aborts the call before layout runs or
        // output is touched.
        string? problem = options.Problem();
        if (problem is not null) throw new ArgumentException(problem, nameof(options));
        SlideTablePlan plan;
        // The measurer created here lives only until Compute returns, because the using
        // declaration disposes it at the end of this block.
        if (measurer is null)
        {
            using SkiaTextMeasurer fontMeasurer = new(options.FontName);
            plan = SlideTableLayout.Compute(headers, rows, options, fontMeasurer);
        }
        else plan = SlideTableLayout.Compute(headers, rows, options, measurer);
        WritePlan(output, plan, options, summary, cellStyle);
        return plan;
    }

    public static void WritePlan(Stream output, SlideTablePlan plan, SlideTableOptions options,
        SlideSummary? summary = null, Func<int, int, SlideCellStyle?>? cellStyle = null)
    {
        using MemoryStream template = new();
        // The resource is copied into a writable MemoryStream because the package is opened for
        // editing. The embedded copy itself is never changed.
        using (Stream embedded = typeof(PptxTableWriter).Assembly.GetManifestResourceStream(TemplateResource)
                                 ?? throw new InvalidOperationException("The blank slide template is missing from ReportKit."))
            embedded.CopyTo(template);
        using (PresentationDocument document = PresentationDocument.Open(template, true))
        {
            PresentationPart presentationPart = document.PresentationPart!;
            Presentation presentation = presentationPart.Presentation!;
            // Width and height are narrowed to int EMU. The 4:3 type is set only for the Standard
            // size and is left unset for any other size.
            presentation.SlideSize = new DocumentFormat.OpenXml.Presentation.SlideSize
            {
                Cx = (int)Emu(options.SlideWidthPt),
                Cy = (int)Emu(options.SlideHeightPt),
                Type = options.Size == SlideSize.Standard ? SlideSizeValues.Screen4x3 : null
            };
            SlideIdList? slideIds = presentation.SlideIdList;
            // Reuse the template's first slide so the theme, layout and master all resolve.
            SlideId seed = slideIds!.Elements<SlideId>().First();
            SlidePart basePart = (SlidePart)presentationPart.GetPartById(seed.RelationshipId!);
            SlideLayoutPart layout = basePart.SlideLayoutPart!;
            // New ids start one above the largest id in the template, so they never clash with the
            // seed slide while both are present. For example, a seed id of 256 gives 257 for the
            // first added slide.
            uint nextId = slideIds.Elements<SlideId>().Max(s => s.Id!.Value) + 1;

            // Each added slide links to the template's layout part and is appended to the id list,
            // so deck order follows call order.
            void Add(Slide slide)
            {
                SlidePart part = presentationPart.AddNewPart<SlidePart>();
                part.AddPart(layout);
                part.Slide = slide;
                slideIds.Append(new SlideId { Id = nextId++, RelationshipId = presentationPart.GetIdOfPart(part) });
            }
            // A summary takes the first slot, which shifts page slides by one. The total then
            // counts it too: 3 pages plus a summary give count 4, and the pages print "Page 2..4
            // of 4".
            int offset = summary is not null ? 1 : 0;
            int count = plan.Pages.Count + offset;
            if (summary is not null) Add(SummarySlide.Build(summary, count, options));
            for (int p = 0; p < plan.Pages.Count; p++)
                Add(BuildSlide(plan, plan.Pages[p], p, offset + p, count, options, cellStyle));
            // The seed is removed only after the generated slides exist, which leaves the deck
            // holding just those slides.
            seed.Remove();
            presentationPart.DeletePart(basePart);
            presentation.Save();
        }
        // The stream is rewound after the document is disposed, so the whole saved package is
        // copied out.
        template.Position = 0;
        template.CopyTo(output);
    }

    /// <summary>
    /// index is the page's position in the plan and drives the "(continued)" suffix; slide is its
    /// position in the deck and drives the page number.
    /// </summary>
    private static Slide BuildSlide(SlideTablePlan plan, SlideTablePage page, int index, int slide, int count, SlideTableOptions options, Func<int, int, SlideCellStyle?>? cellStyle)
    {
        ShapeTree tree = NewShapeTree();
        var (areaX, areaY, areaWidth, _) = options.TableArea;
        // Id 1 belongs to the shape tree's group properties, so shapes on the slide are numbered
        // from 2.
        uint id = 2;
        // The title is drawn only when it is non-blank and the top margin is at least half an
        // inch. It is anchored to the bottom of a box that ends 18 pt above the top margin's edge.
        if (!string.IsNullOrWhiteSpace(options.Title) && options.MarginTop >= .5)
        {
            string title = options.Title.Trim() + (index > 0 ? " (continued)" : "");
            tree.Append(TextBox(id++, "Title", areaX, .15 * SlideTableOptions.PointsPerInch, areaWidth,
                options.MarginTop * SlideTableOptions.PointsPerInch - 18, title, options.TitleFontSize, options.FontName, TextAnchoringTypeValues.Bottom, TextAlignmentTypeValues.Left));
        }
        tree.Append(Table(id++, plan, page, areaX, areaY, areaWidth, options.FontName, cellStyle));
        AppendPageNumber(tree, ref id, slide, count, options);
        return NewSlide(tree);
    }

    /// <summary>
    /// Zero offsets and extents on the group make child shape positions plain slide coordinates.
    /// </summary>
    internal static ShapeTree NewShapeTree() => new(
        new NonVisualGroupShapeProperties(new NonVisualDrawingProperties { Id = 1, Name = "" }, new NonVisualGroupShapeDrawingProperties(), new ApplicationNonVisualDrawingProperties()),
        new GroupShapeProperties(new TransformGroup(new Offset { X = 0, Y = 0 }, new Extents { Cx = 0, Cy = 0 }, new ChildOffset { X = 0, Y = 0 }, new ChildExtents { Cx = 0, Cy = 0 })));
    /// <summary>
    /// MasterColorMapping makes the slide use the master's colour map unchanged.
    /// </summary>
    internal static Slide NewSlide(ShapeTree tree) => new(
        new CommonSlideData(tree), new ColorMapOverride(new MasterColorMapping()));

    internal static void AppendPageNumber(ShapeTree tree, ref uint shapeId, int slide, int count, SlideTableOptions options)
    {
        // The page number is skipped when disabled, in a one-slide deck, or when the bottom margin
        // is under 0.3 inch.
        if (!options.ShowPageNumbers || count <= 1 || options.MarginBottom < .3) return;
        var (x, _, width, _) = options.TableArea;
        // The box starts 3.6 pt into the bottom margin and is 7.2 pt shorter than that margin,
        // which leaves 3.6 pt clear below it.
        double y = options.SlideHeightPt - options.MarginBottom * SlideTableOptions.PointsPerInch + 3.6;
        tree.Append(TextBox(shapeId++, "Page number", x, y, width, options.MarginBottom * SlideTableOptions.PointsPerInch - 7.2, $"Page {slide + 1} of {count}",
            10, options.FontName, TextAnchoringTypeValues.Top, TextAlignmentTypeValues.Right));
    }

    /// <summary>
    /// Each cell arrives as already-wrapped lines. styleOf maps a column index to an optional
    /// style.
    /// </summary>
    private static TableRow Row(string[][] cells, double height, double size, string font, bool bold, Func<int, SlideCellStyle?> styleOf)
    {
        TableRow row = new() { Height = Emu(height) };
        for (int c = 0; c < cells.Length; c++)
        {
            string[] lines = cells[c];
            SlideCellStyle? cell = styleOf(c);
            // Bold applies when the whole row asks for it or when the cell style does.
            bool textBold = bold || (cell?.Bold ?? false);
            string? textColor = cell?.Text;
            Paragraph paragraph = new();
            for (int i = 0; i < lines.Length; i++)
            {
                // Lines share one paragraph and are separated by breaks. An empty line adds only
                // its break, so blank lines survive without empty runs.
                if (i > 0) paragraph.Append(new Break(RunProps<RunProperties>(size, font, textBold, textColor)));
                if (lines[i].Length > 0)
                    paragraph.Append(new Run(RunProps<RunProperties>(size, font, textBold, textColor), new Text(lines[i])));
            }
            // The end-of-paragraph properties carry the same size and font, so a cell with no text
            // still has those properties.
            paragraph.Append(RunProps<EndParagraphRunProperties>(size, font, textBold, textColor));
            TableCellProperties cellProperties = new()
            { LeftMargin = (int)Emu(SlideTableLayout.PadX), RightMargin = (int)Emu(SlideTableLayout.PadX), TopMargin = (int)Emu(SlideTableLayout.PadY), BottomMargin = (int)Emu(SlideTableLayout.PadY) };
            if (cell is not null) cellProperties.Append(Solid(cell.Fill));
            row.Append(new TableCell(new DocumentFormat.OpenXml.Drawing.TextBody(new BodyProperties(), new ListStyle(), paragraph), cellProperties));
        }
        return row;
    }

    /// <summary>
    /// The text box has no fill, no side insets and square wrapping. Its height is clamped to at
    /// least 1 pt so a thin margin never yields a zero or negative extent.
    /// </summary>
    internal static Shape TextBox(uint id, string name, double x, double y, double width, double height, string text,
        double size, string font, TextAnchoringTypeValues anchor, TextAlignmentTypeValues align) => new(
        new NonVisualShapeProperties(new NonVisualDrawingProperties { Id = id, Name = name },
            new NonVisualShapeDrawingProperties(new ShapeLocks { NoGrouping = true }) { TextBox = true },
            new ApplicationNonVisualDrawingProperties()),
        new ShapeProperties(new Transform2D(new Offset { X = Emu(x), Y = Emu(y) }, new Extents { Cx = Emu(width), Cy = Emu(Math.Max(1, height)) }),
            new PresetGeometry(new AdjustValueList()) { Preset = ShapeTypeValues.Rectangle }, new NoFill()),
        new TextBody(new BodyProperties(new NormalAutoFit()) { Wrap = TextWrappingValues.Square, Anchor = anchor, LeftInset = 0, RightInset = 0 }, new ListStyle(),
            new Paragraph(new ParagraphProperties { Alignment = align }, new Run(RunProps<RunProperties>(size, font, false), new Text(text)),
                RunProps<EndParagraphRunProperties>(size, font, false))));

    /// <summary>
    /// sz is in hundredths of a point, so 10.5 pt becomes "1050". Setting raw attributes lets the
    /// same code serve both run and end-paragraph properties.
    /// </summary>
    internal static T RunProps<T>(double size, string font, bool bold, string? color = null) where T : OpenXmlCompositeElement, new()
    {
        T props = new();
        props.SetAttribute(new OpenXmlAttribute("lang", "", "en-US"));
        props.SetAttribute(new OpenXmlAttribute("sz", "", ((int)Math.Round(size * 100)).ToString()));
        if (bold) props.SetAttribute(new OpenXmlAttribute("b", "", "1"));
        props.SetAttribute(new OpenXmlAttribute("dirty", "", "0"));
        // The fill is appended before the font elements, which is the order the DrawingML schema
        // expects.
        if (color is not null) props.Append(Solid(color));
        props.Append(new LatinFont { Typeface = font }, new ComplexScriptFont { Typeface = font });
        return props;
    }

    /// <summary>
    /// A leading '#' is dropped and letters are upper-cased, so "#1f4e79" becomes "1F4E79".
    /// </summary>
    internal static SolidFill Solid(string hex) => new(new RgbColorModelHex { Val = hex.TrimStart('#').ToUpperInvariant() });
    /// <summary>
    /// Values round to the nearest EMU; for example, 0.5 pt becomes 6,350.
    /// </summary>
    internal static long Emu(double points) => (long)Math.Round(points * EmuPerPoint);
}
