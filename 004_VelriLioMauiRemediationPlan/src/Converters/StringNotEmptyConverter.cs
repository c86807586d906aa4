/*
 * Binding converter that gives true only for a string with at least one non-whitespace character.
 * Null, non-strings, "" and "   " all give false, and ConvertBack always throws.
 */
using System.Globalization;

namespace VelriLio.Maui.RemediationPlan.Converters;

/// <summary>True when a string has visible content.</summary>
public sealed class StringNotEmptyConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        !string.IsNullOrWhiteSpace(value as string);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
