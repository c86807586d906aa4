/*
 * Static helpers that size and place a dialog inside a host area. Sizes and the maximized
 * rectangle keep an Edge margin from the host sides. Dragged positions keep at least KeepVisible
 * units of the dialog inside the host.
 */
using System;

namespace VelriLio.Maui.DataGridKit.Controls;

public static class DialogGeometry
{
    public const double Edge = 12;
    public const double KeepVisible = 80;

    public static (double Width, double Height) ClampSize(
        double width, double height,
        double minWidth, double minHeight,
        double hostWidth, double hostHeight) =>
        (ClampLength(width, minWidth, hostWidth - Edge * 2),
         ClampLength(height, minHeight, hostHeight - Edge * 2));

    public static (double Width, double Height) ClampSizeAt(
        double x, double y,
        double width, double height,
        double minWidth, double minHeight,
        double hostWidth, double hostHeight) =>
        (ClampLength(width, minWidth, hostWidth - x - Edge),
         ClampLength(height, minHeight, hostHeight - y - Edge));

    public static (double X, double Y) Center(
        double width, double height,
        double hostWidth, double hostHeight) =>
        (Math.Max(0, (hostWidth - width) / 2),
         Math.Max(0, (hostHeight - height) / 2));

    public static (double X, double Y) ClampPosition(
        double x, double y, double width, double headerHeight,
        double hostWidth, double hostHeight)
    {
        // Example: a width of 300 gives left -220, so up to 220 units may slide off the left and
        // 80 stay visible. A host 1000 wide gives right 920.
        var left = Math.Min(0, KeepVisible - width);
        var right = Math.Max(0, hostWidth - KeepVisible);
        // The header, taken as at least 1 unit tall, stays above the host bottom, and y is never
        // below 0.
        var top = Math.Max(0, hostHeight - Math.Max(headerHeight, 1));
        return (Math.Clamp(x, left, right), Math.Clamp(y, 0, top));
    }

    public static (double X, double Y, double Width, double Height) Maximized(
        double hostWidth, double hostHeight) =>
        (Edge, Edge, Math.Max(0, hostWidth - Edge * 2), Math.Max(0, hostHeight - Edge * 2));

    private static double ClampLength(double value, double min, double available)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
            value = min;
        available = Math.Max(0, available);
        // When the space is no larger than min, the space wins: value 500, min 300 and available
        // 200 return 200. A NaN or infinite value falls back to min first.
        return available <= min ? available : Math.Clamp(value, min, available);
    }
}
