namespace NorleRia.Helpers;

/// <summary>
/// Turns a finding's DoD-mapped severity + its age (days since the fix was published) into a POA&amp;M
/// <em>verdict</em>.
///
/// All pure-of-input: no I/O, no UI, no Environment; the thresholds arrive via <see cref="PoamAgingOptions"/> so
/// callers can use these without a session singleton. The day count is supplied by the caller rather than computed
/// here. This class only answers "given a DoD severity and N days elapsed, does the rule say Yes (too late) or
/// No (in time)".
/// </summary>
public static class PoamAgingRules
{
    /// <summary>
    /// Compose matches these exact, case-sensitive values after trimming, so changing them changes
    /// what it recognises.
    /// </summary>
    public const string Required = "Yes";
    public const string NotRequired = "No";

    /// <summary>
    /// The aging verdict for a row, or "" when no determination applies (disabled, non-aging severity,
    /// missing/unknown day count). "" = leave the cell blank — the rule simply does not apply to
    /// this finding, not "the rule said no".
    /// </summary>
    /// <param name="dodSeverity">The row's DoD severity label (Very High / High / Moderate / Low).</param>
    /// <param name="daysSincePublication">Days elapsed since the fix was published (caller-owned definition).
    /// Null / unparseable => "".</param>
    /// <param name="options">Enabled switch + per-DoD-severity day threshold. Disabled => "".</param>
    public static string Evaluate(string? dodSeverity, object? daysSincePublication, PoamAgingOptions options)
    {
        // Disabled returns "" before severity or days are examined.
        if (!options.Enabled) return "";
        int? threshold = ThresholdFor(dodSeverity, options);
        // An unrecognised severity gives "", not "No".
        if (threshold is null) return "";
        // Doubles are truncated, so 29.9 counts as 29. Strings must be whole integers, so "29.5"
        // or "30 days" give "".
        int? days = ParseDays(daysSincePublication);
        if (days is null) return "";
        // Reaching the threshold already counts: with a threshold of 30, day 30 is "Yes" and day
        // 29 is "No".
        return days >= threshold ? Required : NotRequired;
    }

    /// <summary>
    /// The configured day threshold for a DoD severity, for callers that want the raw number rather than the
    /// Yes/No verdict — or null when not an aging-bearing severity.
    /// </summary>
    public static int? ThresholdDays(string? severity, PoamAgingOptions options)
        => ThresholdFor(severity, options);

    // DoD label => configured threshold. Accepts the canonical tokens plus the CAT I–III aliases, tolerant of
    // case/whitespace. "Critical" is treated the same as Very High.
    private static int? ThresholdFor(string? severity, PoamAgingOptions o) => (severity ?? "").Trim().ToLowerInvariant() switch
    {
        "very high" or "critical" => o.VeryHighDays,
        "high" or "cat i"         => o.HighDays,
        "moderate" or "medium" or "cat ii" => o.ModerateDays,
        "low" or "cat iii"        => o.LowDays,
        _ => null,
    };

    /// <summary>The day count may arrive as a number or as its raw string — accept int, long, double and
    /// string rather than coupling this to one producer.</summary>
    private static int? ParseDays(object? value) => value switch
    {
        int i    => i,
        long l   => (int)l,
        double d => (int)d,
        string s when int.TryParse(s.Trim(), out int i) => i,
        _ => null,
    };
}
