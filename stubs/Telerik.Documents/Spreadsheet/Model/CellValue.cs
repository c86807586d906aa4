// Stand-in for Telerik Document Processing: cell values and number formats.
using System.Globalization;

namespace Telerik.Documents.Spreadsheet.Model;

public interface ICellValue
{
}

internal enum CellValueKind
{
    Empty,
    Number,
    Text,
    Boolean,
}

/// <summary>
/// A cell's value: empty, a number (dates are numbers with a date format, as in Excel), text or a
/// boolean. Formulas are not parsed: text that starts with '=' stays text.
/// </summary>
public sealed class CellValue : ICellValue
{
    internal static readonly CellValue Empty = new(CellValueKind.Empty, 0, string.Empty, false);

    private CellValue(CellValueKind kind, double number, string text, bool boolean)
    {
        Kind = kind;
        Number = number;
        Text = text;
        Boolean = boolean;
    }

    internal CellValueKind Kind { get; }
    internal double Number { get; }
    internal string Text { get; }
    internal bool Boolean { get; }

    internal static CellValue FromNumber(double value) => new(CellValueKind.Number, value, string.Empty, false);

    internal static CellValue FromText(string value) => new(CellValueKind.Text, 0, value, false);

    internal static CellValue FromBoolean(bool value) => new(CellValueKind.Boolean, 0, string.Empty, value);

    /// <summary>The value as text in the given format; the stand-in formats with General only.</summary>
    public string? GetResultValueAsString(CellValueFormat format)
    {
        if (!format.IsGeneral)
            throw new NotSupportedException("The stand-in formats cell values with the General format only.");
        return GeneralText;
    }

    internal string GeneralText => Kind switch
    {
        CellValueKind.Number => Number.ToString("G15", CultureInfo.CurrentCulture),
        CellValueKind.Text => Text,
        CellValueKind.Boolean => Boolean ? "TRUE" : "FALSE",
        _ => string.Empty,
    };
}

/// <summary>An Excel number format code, such as "0.0%" or "m/d/yyyy".</summary>
public sealed class CellValueFormat
{
    public CellValueFormat(string formatString) => FormatString = formatString;

    public static CellValueFormat GeneralFormat { get; } = new("General");

    internal string FormatString { get; }

    internal bool IsGeneral => FormatString.Length == 0 || FormatString.Equals("General", StringComparison.OrdinalIgnoreCase);

    internal bool IsText => FormatString == "@";

    public override bool Equals(object? obj) =>
        obj is CellValueFormat other && (IsGeneral ? other.IsGeneral : FormatString == other.FormatString);

    public override int GetHashCode() => IsGeneral ? 0 : FormatString.GetHashCode(StringComparison.Ordinal);
}

/// <summary>Thrown where cell text cannot be read as a value. The stand-in reads no formulas, the only
/// text that fails, so nothing throws it yet; callers catch it.</summary>
public class ParseException : Exception
{
}

/// <summary>Reads typed text the way a spreadsheet does: numbers, percentages, dates, booleans, else text.</summary>
public static class CellValueFactory
{
    // Date shapes read from text, each with the Excel format the cell then gets.
    private static readonly (string Pattern, string Format)[] IsoDates =
    [
        ("yyyy-MM-dd", "yyyy-mm-dd"),
        ("yyyy-MM-dd HH:mm", "yyyy-mm-dd hh:mm"),
        ("yyyy-MM-dd HH:mm:ss", "yyyy-mm-dd hh:mm:ss"),
        ("yyyy-MM-ddTHH:mm:ss", "yyyy-mm-dd hh:mm:ss"),
    ];

    /// <summary>
    /// The worksheet and cell position are where a formula would be read; the stand-in reads no
    /// formulas, so they are not used.
    /// </summary>
    public static void Create(string value, Worksheet worksheet, int rowIndex, int columnIndex, CellValueFormat currentFormat,
        out ICellValue cellValue, out CellValueFormat newFormat)
    {
        var (parsed, format) = Parse(value, currentFormat);
        cellValue = parsed;
        newFormat = format;
    }

    internal static (CellValue Value, CellValueFormat Format) Parse(string text, CellValueFormat currentFormat)
    {
        if (text.Length == 0)
            return (CellValue.Empty, currentFormat);
        if (currentFormat.IsText)
            return (CellValue.FromText(text), currentFormat);

        var culture = CultureInfo.CurrentCulture;
        var trimmed = text.Trim();

        if (trimmed.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
            return (CellValue.FromBoolean(true), currentFormat);
        if (trimmed.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
            return (CellValue.FromBoolean(false), currentFormat);

        if (TryParseNumber(trimmed, culture, out var number))
            return (CellValue.FromNumber(number), currentFormat);

        if (trimmed.Length > 1 && trimmed[^1] == '%' && TryParseNumber(trimmed[..^1].TrimEnd(), culture, out var percent))
        {
            var digits = trimmed[..^1].TrimEnd();
            var separator = digits.IndexOf(culture.NumberFormat.NumberDecimalSeparator, StringComparison.Ordinal);
            var decimals = separator < 0 ? 0 : digits.Length - separator - culture.NumberFormat.NumberDecimalSeparator.Length;
            var format = decimals > 0 ? "0." + new string('0', decimals) + "%" : "0%";
            return (CellValue.FromNumber(percent / 100), PickFormat(currentFormat, format));
        }

        foreach (var (pattern, format) in IsoDates)
        {
            if (DateTime.TryParseExact(trimmed, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return (CellValue.FromNumber(date.ToOADate()), PickFormat(currentFormat, format));
        }

        var shortDate = culture.DateTimeFormat.ShortDatePattern;
        if (DateTime.TryParseExact(trimmed, shortDate, culture, DateTimeStyles.None, out var localDate))
            return (CellValue.FromNumber(localDate.ToOADate()), PickFormat(currentFormat, shortDate.Replace('M', 'm')));

        return (CellValue.FromText(text), currentFormat);
    }

    // A number the way a person types one: digits with an optional sign, decimals and exponent.
    // "NaN" and "Infinity" parse as doubles in .NET but are not numbers in a cell.
    private static bool TryParseNumber(string text, CultureInfo culture, out double number) =>
        double.TryParse(text, NumberStyles.Float, culture, out number) && double.IsFinite(number);

    // An inferred format replaces General only; a format the cell already has is kept.
    private static CellValueFormat PickFormat(CellValueFormat current, string inferred) =>
        current.IsGeneral ? new CellValueFormat(inferred) : current;
}
