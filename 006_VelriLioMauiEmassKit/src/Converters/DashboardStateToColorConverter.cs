using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.Converters;

/// <summary>
/// Maps a <see cref="DashboardState"/> to its semantic color, resolved from the theme's
/// <c>RadSuccessColor</c>/<c>RadWarningColor</c>/<c>RadErrorColor</c>/<c>RadSubtleColor</c>
/// resources. <c>ConverterParameter</c>: leave empty for the solid color itself; pass <c>"bg"</c> for
/// the same color at <see cref="BackgroundAlpha"/> opacity as a subtle background.
/// </summary>
public sealed class DashboardStateToColorConverter : IValueConverter
{
    /// <summary>
    /// Opacity 0.18 gives the "bg" tint, e.g. the Good green at 18% behind content.
    /// </summary>
    private const float BackgroundAlpha = 0.18f;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Each state reads its theme resource by key and falls back to a fixed color when the key
        // is missing; non-state values and unknown states get the subtle gray.
        Color themeColor = value is DashboardState state
            ? state switch
            {
                DashboardState.Good => EmassKitTheme.Get("RadSuccessColor", Color.FromArgb("#37B400")),
                DashboardState.Warning => EmassKitTheme.Get("RadWarningColor", Color.FromArgb("#FFC000")),
                DashboardState.Bad => EmassKitTheme.Get("RadErrorColor", Color.FromArgb("#F31700")),
                _ => EmassKitTheme.Get("RadSubtleColor", Colors.Gray),
            }
            : EmassKitTheme.Get("RadSubtleColor", Colors.Gray);

        // Only the exact string "bg" selects the tint; any other parameter, including null, gives
        // the solid color.
        return parameter is string and "bg" ? themeColor.WithAlpha(BackgroundAlpha) : themeColor;
    }

    /// <summary>
    /// One-way only; a two-way binding would throw here.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
