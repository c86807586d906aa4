using System.Globalization;
using VelriLio.ReportKit.Sections;

namespace NorleRia.Converters
{
    /// <summary>A report section's row label in the builder: its title, then its category.</summary>
    public class SectionLabelConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            value is IReportSection section ? $"{section.Title} ({section.Category})" : value?.ToString();

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
