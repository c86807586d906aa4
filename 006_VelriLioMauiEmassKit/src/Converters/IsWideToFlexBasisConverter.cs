using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace VelriLio.Maui.EmassKit.Converters;

/// <summary>
/// Bool to <see cref="FlexBasis"/>. True (wide/two-column) gives a full, relative basis so
/// every card in the parent's FlexLayout takes an equal slice of a shared row; False
/// (compact/single-column) gives FlexBasis.Auto.
/// </summary>
public sealed class IsWideToFlexBasisConverter : IValueConverter
{
    /// <summary>
    /// Only a boxed true gives the relative basis of 1, a full share of the row; false, null and
    /// non-bool values all give Auto.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is true ? new FlexBasis(1f, isRelative: true) : FlexBasis.Auto;

    /// <summary>
    /// One-way only; two-way binding throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
