// Stand-in for CommunityToolkit.Maui: true when the value is a non-empty string. Also a markup
// extension, so XAML can write {toolkit:IsStringNotNullOrEmptyConverter}.
using System.Globalization;

namespace CommunityToolkit.Maui.Converters;

[AcceptEmptyServiceProvider]
public sealed class IsStringNotNullOrEmptyConverter : IValueConverter, IMarkupExtension<IsStringNotNullOrEmptyConverter>
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string s && s.Length > 0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException("IsStringNotNullOrEmptyConverter converts one way.");

    public IsStringNotNullOrEmptyConverter ProvideValue(IServiceProvider serviceProvider) => this;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}
