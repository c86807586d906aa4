using System.Collections;
using System.Globalization;

namespace NorleRia.Converters
{
    /// <summary>
    /// Colours a grid cell from its text. The parameter picks the role: "bg" gives a light tint of the
    /// colour, "border" a stronger one, and no parameter the colour itself (for the text). Colours come
    /// from the application's theme keys where there is one, so they follow a theme switch.
    /// </summary>
    public abstract class CellColorConverter : IValueConverter
    {
        protected abstract (string Key, Color Fallback)? Pick(string text);

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var pick = Pick((value?.ToString() ?? "").Trim());
            if (pick is null) return parameter is null ? Colors.Gray : Colors.Transparent;
            var (key, fallback) = pick.Value;
            var color = Application.Current?.Resources.TryGetValue(key, out var v) == true && v is Color c ? c : fallback;
            return (parameter as string) switch
            {
                "bg" => color.WithAlpha(0.15f),
                "border" => color.WithAlpha(0.6f),
                _ => color,
            };
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();

        protected static bool Has(string text, params string[] words) =>
            words.Any(w => text.Contains(w, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>STIG severity (CAT I/II/III) or Nessus risk (Critical/High/Medium/Low).</summary>
    public class SeverityToColorConverter : CellColorConverter
    {
        protected override (string Key, Color Fallback)? Pick(string text) => text.ToUpperInvariant() switch
        {
            "CRITICAL" => ("Severity_Critical_Color", Color.FromArgb("#8B0000")),
            "CAT I" or "I" or "HIGH" => ("Severity_CAT_I_Color", Color.FromArgb("#D32F2F")),
            "CAT II" or "II" or "MEDIUM" => ("Severity_CAT_II_Color", Color.FromArgb("#F57C00")),
            "CAT III" or "III" or "LOW" => ("Severity_CAT_III_Color", Color.FromArgb("#FBC02D")),
            _ => null,
        };
    }

    public class RiskLevelToColorConverter : SeverityToColorConverter
    {
    }

    /// <summary>Compliant green, not compliant red, anything else (unknown, N/A) gray.</summary>
    public class ComplianceToColorConverter : CellColorConverter
    {
        protected override (string Key, Color Fallback)? Pick(string text) =>
            text.Length == 0 ? null
            : Has(text, "non", "not", "fail") ? ("RadErrorColor", Color.FromArgb("#D32F2F"))
            : Has(text, "compliant", "pass") ? ("RadSuccessColor", Color.FromArgb("#388E3C"))
            : ("RadSubtleColor", Colors.Gray);
    }

    /// <summary>Scan status: completed green, failed/aborted red, running or partial amber.</summary>
    public class ScanStatusToColorConverter : CellColorConverter
    {
        protected override (string Key, Color Fallback)? Pick(string text) =>
            text.Length == 0 ? null
            : Has(text, "fail", "abort", "error", "cancel") ? ("RadErrorColor", Color.FromArgb("#D32F2F"))
            : Has(text, "complete", "success", "done") ? ("RadSuccessColor", Color.FromArgb("#388E3C"))
            : ("RadWarningColor", Color.FromArgb("#F57C00"));
    }

    /// <summary>Credentialed scan (yes/true) green, uncredentialed red.</summary>
    public class CredentialedToColorConverter : CellColorConverter
    {
        protected override (string Key, Color Fallback)? Pick(string text) => text.ToLowerInvariant() switch
        {
            "yes" or "true" or "credentialed" => ("RadSuccessColor", Color.FromArgb("#388E3C")),
            "no" or "false" or "uncredentialed" => ("RadErrorColor", Color.FromArgb("#D32F2F")),
            _ => null,
        };
    }

    /// <summary>The number of rows in a grid group, from its ChildItems.</summary>
    public class GroupItemCountConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
        {
            ICollection c => c.Count,
            IEnumerable e => e.Cast<object>().Count(),
            _ => 0,
        };

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
