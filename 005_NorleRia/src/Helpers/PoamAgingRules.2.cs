/*
 * Decides whether a finding has aged past its POA&M deadline: severity picks a day threshold from
 * the options and the age is parsed loosely. The verdict is "Yes" at or past the threshold and
 * "No" below it. It is empty when the rule is disabled, the severity is unrecognized or the age
 * cannot be read.
 */
namespace NorleRia.Helpers;

public static class PoamAgingRules
{
    public const string Required = "Yes";
    public const string NotRequired = "No";

    public static string Evaluate(string dodSeverity, object daysSincePublication, PoamAgingOptions options)
    {
        if (!options.Enabled) return "";
        int? threshold = ThresholdFor(dodSeverity, options);
        if (threshold is null) return "";
        int? days = ParseDays(daysSincePublication);
        if (days is null) return "";
        return days >= threshold ? Required : NotRequired;
    }

    public static int? ThresholdDays(string severity, PoamAgingOptions options) =>
        ThresholdFor(severity, options);

    private static int? ThresholdFor(string severity, PoamAgingOptions o) => (severity ?? "").Trim().ToLowerInvariant() switch
    {
        "very high" or "critical" => o.VeryHighDays,
        "high" or "cat i" => o.HighDays,
        "moderate" or "medium" or "cat ii" => o.ModerateDays,
        "low" or "cat iii" => o.LowDays,
        _ => null,
    };

    /// <summary>
    /// Doubles truncate toward zero, so 29.9 days counts as 29; any other type yields null.
    /// </summary>
    private static int? ParseDays(object value) => value switch
    {
        int i => i,
        long l => (int)l,
        double d => (int)d,
        string s when int.TryParse(s.Trim(), out var parsed) => parsed,
        _ => null,
    };
}
