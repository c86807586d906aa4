using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace VelriLio.Maui.DataGridKit.Controls;

internal sealed partial class WrapLayoutManager
{
    // Rows break where the measure pass broke them; a different arrange width is measured again first.
    public Size ArrangeChildren(Rect bounds)
    {
        var padding = _layout.Padding;
        var available = System.Math.Max(0, bounds.Width - padding.HorizontalThickness);

        if (bounds.Width != _measuredWidth && bounds.Width != _remeasuredFor)
        {
            _remeasuredFor = bounds.Width;
            Measure(bounds.Width, bounds.Height);
        }

        var (used, height) = Flow(available, arrange: true, bounds.X + padding.Left, bounds.Y + padding.Top);
        return new Size(used + padding.HorizontalThickness, height + padding.VerticalThickness);
    }
}
