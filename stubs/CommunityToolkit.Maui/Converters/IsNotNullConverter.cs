// Stand-in for CommunityToolkit.Maui: true when the value is not null.
using System.Globalization;

namespace CommunityToolkit.Maui.Converters;

public sealed class IsNotNullConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException("IsNotNullConverter converts one way.");
}
