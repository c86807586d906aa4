using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace VelriLio.Maui.DataGridKit.Controls;

// Flows children left-to-right, wrapping onto a new row when the width runs out. A width constraint is
// what makes it wrap; without one it lays out in a single row.
public class WrapLayout : Layout
{
    /// <summary>
    /// Any spacing change invalidates measure, since the gaps change where rows break.
    /// </summary>
    public static readonly BindableProperty HorizontalSpacingProperty = BindableProperty.Create(
        nameof(HorizontalSpacing), typeof(double), typeof(WrapLayout), default(double),
        propertyChanged: (b, _, _) => ((WrapLayout)b).InvalidateMeasure());

    public static readonly BindableProperty VerticalSpacingProperty = BindableProperty.Create(
        nameof(VerticalSpacing), typeof(double), typeof(WrapLayout), default(double),
        propertyChanged: (b, _, _) => ((WrapLayout)b).InvalidateMeasure());

    public double HorizontalSpacing
    {
        get => (double)GetValue(HorizontalSpacingProperty);
        set => SetValue(HorizontalSpacingProperty, value);
    }

    public double VerticalSpacing
    {
        get => (double)GetValue(VerticalSpacingProperty);
        set => SetValue(VerticalSpacingProperty, value);
    }

    protected override ILayoutManager CreateLayoutManager() => new WrapLayoutManager(this);
}

internal sealed partial class WrapLayoutManager : ILayoutManager
{
    private readonly WrapLayout _layout;

    // The flow depends on the width it was measured with, so remember it.
    private double _measuredWidth = double.PositiveInfinity;
    private double _remeasuredFor = -1;

    public WrapLayoutManager(WrapLayout layout) => _layout = layout;

    // Every visible child is measured with an explicit constraint and its request read from DesiredSize.
    public Size Measure(double widthConstraint, double heightConstraint)
    {
        var padding = _layout.Padding;
        // Padding is taken off the constraint, clamped so a narrow constraint never gives a
        // negative width.
        var available = System.Math.Max(0, widthConstraint - padding.HorizontalThickness);

        foreach (var child in Visible())
        {
            // Height is unbounded here, so only the width limits a child.
            child.Measure(available, double.PositiveInfinity);

            // A filling child with a maximum width takes that width (capped at what one row can hold),
            // so measure it again at that width.
            var width = WidthOf(child, available);

            // The 0.5 tolerance skips a second measure for rounding-level differences. With a
            // desired width of 80, MaximumWidth 200, no margin and 150 available, the child is
            // measured again at 150.
            if (width > child.DesiredSize.Width + 0.5)
                child.Measure(width, double.PositiveInfinity);
        }

        // This is the same flow run without arranging, so measure and arrange break rows in the
        // same places.
        var (used, height) = Flow(available, arrange: false, 0, 0);

        _measuredWidth = widthConstraint;

        IView iview = _layout;

        return new Size(
            LayoutManager.ResolveConstraints(widthConstraint, iview.Width, used + padding.HorizontalThickness, iview.MinimumWidth, iview.MaximumWidth),
            LayoutManager.ResolveConstraints(heightConstraint, iview.Height, height + padding.VerticalThickness, iview.MinimumHeight, iview.MaximumHeight));
    }

    /// <summary>
    /// Collapsed children take no space and no gap, while hidden ones still do.
    /// </summary>
    private IEnumerable<IView> Visible() => _layout.Where(c => c.Visibility != Visibility.Collapsed);

    private static double WidthOf(IView child, double available)
    {
        var width = child.DesiredSize.Width;

        if (child.HorizontalLayoutAlignment == Microsoft.Maui.Primitives.LayoutAlignment.Fill && !double.IsInfinity(child.MaximumWidth) && !double.IsInfinity(available))
        {
            // Margin is added so the fill width is on the same footing as DesiredSize, which
            // includes margin.
            var fill = System.Math.Min(child.MaximumWidth + child.Margin.HorizontalThickness, available);

            width = System.Math.Max(width, fill);
        }

        return width;
    }

    // Places children left to right, wrapping as it goes. Returns the widest row used and the total height.
    private (double Width, double Height) Flow(double available, bool arrange, double left, double top)
    {
        var hGap = _layout.HorizontalSpacing;
        var vGap = _layout.VerticalSpacing;

        double x = 0, y = 0, rowHeight = 0, widest = 0;
        var anyRow = false;
        var row = new List<(IView View, double X, double Width)>();

        void EndRow()
        {
            // The vertical gap goes only between rows, never above the first.
            if (anyRow) y += vGap;

            if (arrange)
                foreach (var (v, lx, width) in row)
                    v.Arrange(new Rect(left + lx, top + y, width, rowHeight));

            widest = System.Math.Max(widest, x);
            y += rowHeight;
            anyRow = true;
            x = 0;
            rowHeight = 0;
            row.Clear();
        }

        foreach (var child in Visible())
        {
            var width = WidthOf(child, available);
            // The horizontal gap goes only between children in a row.
            var cx = row.Count == 0 ? 0 : x + hGap;

            // A row always takes at least one child, so a child wider than the space gets its own
            // row and overflows instead of producing an empty row.
            if (row.Count > 0 && cx + width > available)
            {
                EndRow();
                cx = 0;
            }

            row.Add((child, cx, width));
            x = cx + width;
            rowHeight = System.Math.Max(rowHeight, child.DesiredSize.Height);
        }

        // Flushes the last, unfinished row.
        if (row.Count > 0)
            EndRow();

        return (widest, y);
    }
}
