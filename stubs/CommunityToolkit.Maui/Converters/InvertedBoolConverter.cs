// Stand-in for CommunityToolkit.Maui: turns true into false and back, both ways.
using System.Globalization;

namespace CommunityToolkit.Maui.Converters;

public sealed class InvertedBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => Invert(value);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Invert(value);

    // A value that is not a bool (no source yet) leaves the binding to its fallback.
    static object Invert(object? value) => value is bool b ? !b : BindableProperty.UnsetValue;
}
