using System.Globalization;

namespace NorleRia.Converters;

/// <summary>
/// Shows a tab header's ✕ for every tab but the primary "Analyze" view, which never closes.
/// The value is the header text.
/// </summary>
public sealed class TabClosableConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string text && text != "Analyze";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
