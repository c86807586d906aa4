using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace VelriLio.Maui.EmassKit.Converters;

/// <summary>True when a string has visible content.</summary>
public sealed class StringNotEmptyConverter : IValueConverter
{
    /// <summary>
    /// Non-strings and whitespace-only strings both give false.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        !string.IsNullOrWhiteSpace(value as string);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>True when the value is non-null.</summary>
public sealed class NotNullConverter : IValueConverter
{
    /// <summary>
    /// Any non-null value, including an empty string or zero, gives true.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is not null;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>True when an integer is greater than zero.</summary>
public sealed class IntGreaterThanZeroConverter : IValueConverter
{
    /// <summary>
    /// Only a boxed int counts; a long or a string such as "3" gives false.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is int count && count > 0;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Maps an "is this board focused?" flag to a highlight color — <c>RadPrimaryColor</c>
/// when focused, transparent otherwise. ConverterParameter <c>"bg"</c> uses
/// <c>RadPrimarySubtleColor</c> instead. Reads the resource on each call so it always
/// reflects the current resource dictionary.
/// </summary>
public class FocusHighlightConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Anything other than a boxed true, including null, gives transparent.
        if (value is not true)
        {
            return Colors.Transparent;
        }

        // Only the exact string "bg" picks the subtle key.
        var key = parameter is string and "bg" ? "RadPrimarySubtleColor" : "RadPrimaryColor";
        // Transparent when there is no running Application, when the key is missing, or when the
        // resource is not a Color.
        return Application.Current?.Resources.TryGetValue(key, out var resourceValue) is true &&
               resourceValue is Color color
            ? color
            : Colors.Transparent;
    }

    /// <summary>
    /// One-way only; two-way binding throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
