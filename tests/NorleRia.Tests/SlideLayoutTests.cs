/*
 * Tests the slide table layout. Compute takes headers, rows, options and a text measurer. It
 * returns a plan of column widths, pages of row indices, wrapped cells and a truncation count.
 */
using VelriLio.ReportKit.Slides;

namespace NorleRia.Tests;

public class SlideLayoutTests
{
    [Fact]
    public void Compute_fills_the_slide_width_and_splits_rows_across_slides()
    {
        var options = new SlideTableOptions();
        using var measurer = new SkiaTextMeasurer(options.FontName);
        var rows = Enumerable.Range(1, 80)
            .Select(i => new[] { $"Plugin {i}", i % 3 == 0 ? "Critical" : "Medium", $"host-{i}.example.org" })
            .ToList();

        var plan = SlideTableLayout.Compute(["Finding", "Severity", "Host"], rows, options, measurer);

        // The third and fourth TableArea values are the width the columns must sum to, to six
        // decimals, and the height each page's table must stay within.
        var (_, _, width, usable) = options.TableArea;
        Assert.Equal(width, plan.ColumnWidths.Sum(), 6);
        Assert.True(plan.Pages.Count > 1);
        Assert.Equal(Enumerable.Range(0, 80), plan.Pages.SelectMany(p => p.Rows));
        Assert.All(plan.Pages, p => Assert.True(p.TableHeight <= usable));
        // Row index 2 holds i = 3, and 3 % 3 == 0, so its severity is Critical. Each cell is a
        // list of wrapped lines, joined back with spaces here.
        Assert.Equal(["Plugin 3", "Critical", "host-3.example.org"], plan.Pages[0].Cells[2].Select(c => string.Join(" ", c)));
        Assert.Equal(0, plan.TruncatedCells);
    }

    [Fact]
    public void Compute_truncates_a_cell_taller_than_a_slide()
    {
        var options = new SlideTableOptions();
        using var measurer = new SkiaTextMeasurer(options.FontName);
        // Two hundred lines in one cell cannot fit a page, so the cell is cut and ends with an
        // ellipsis.
        var tall = string.Join("\n", Enumerable.Range(1, 200).Select(i => $"line {i}"));

        var plan = SlideTableLayout.Compute(["Output"], [[tall]], options, measurer);

        Assert.Single(plan.Pages);
        Assert.Equal(1, plan.TruncatedCells);
        Assert.EndsWith("…", plan.Pages[0].Cells[0][0].Last());
    }
}
