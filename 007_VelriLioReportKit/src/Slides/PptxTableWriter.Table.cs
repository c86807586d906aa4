using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Presentation;
using GraphicFrame = DocumentFormat.OpenXml.Presentation.GraphicFrame;
using NonVisualDrawingProperties = DocumentFormat.OpenXml.Presentation.NonVisualDrawingProperties;
using NonVisualGraphicFrameDrawingProperties = DocumentFormat.OpenXml.Presentation.NonVisualGraphicFrameDrawingProperties;
using NonVisualGraphicFrameProperties = DocumentFormat.OpenXml.Presentation.NonVisualGraphicFrameProperties;
using Table = DocumentFormat.OpenXml.Drawing.Table;

namespace VelriLio.ReportKit.Slides;

public static partial class PptxTableWriter
{
    /// <summary>
    /// One slide's table: a graphic frame at the table area holding the plan's columns, the header
    /// row repeated on every slide, then this page's rows. A cell style is looked up by the
    /// caller's own row index, so colours follow the rows whichever slide they land on.
    /// </summary>
    private static GraphicFrame Table(uint id, SlideTablePlan plan, SlideTablePage page, double x, double y, double width,
        string font, Func<int, int, SlideCellStyle?>? cellStyle)
    {
        Table table = new(
            new TableProperties(new TableStyleId(TableStyle)) { FirstRow = true, BandRow = true },
            new TableGrid(plan.ColumnWidths.Select(w => new GridColumn { Width = Emu(w) })));
        table.Append(Row(plan.HeaderLines, plan.HeaderHeight, plan.FontSize, font, true, _ => null));
        for (int i = 0; i < page.Cells.Count; i++)
        {
            int row = page.Rows[i];
            table.Append(Row(page.Cells[i], page.RowHeights[i], plan.FontSize, font, false, c => cellStyle?.Invoke(row, c)));
        }
        return new GraphicFrame(
            new NonVisualGraphicFrameProperties(new NonVisualDrawingProperties { Id = id, Name = "Table" },
                new NonVisualGraphicFrameDrawingProperties(new GraphicFrameLocks { NoGrouping = true }),
                new ApplicationNonVisualDrawingProperties()),
            new Transform(new Offset { X = Emu(x), Y = Emu(y) }, new Extents { Cx = Emu(width), Cy = Emu(page.TableHeight) }),
            new Graphic(new GraphicData(table) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/table" }));
    }
}
