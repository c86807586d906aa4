namespace NorleRia.Services;

/// <summary>
/// The drawer's "Star as Settings Kit initial values" action, as one contract. Legacy MAUI binds to
/// <c>SettingsKitSyncService</c>; Pro binds to the same static registry the managed Settings panel reads, so a star
/// lands the value in both places without Core lower reaching up into the Pro app.
/// </summary>
public interface ISettingsKitSync
{
    /// <summary>
    /// The POA&M milestone warning window, in days, the Settings panel shows until a star writes one.
    /// 
    /// Pro already ships a 30-day default in its own options file and reads it back on launch. Reporting that default
    /// here lets <see cref="PoamSettingsStarService"/> refuse to star the field at all, since a starred value that
    /// already equals the default is indistinguishable from never having been customised.
    /// 
    /// The practical effect is that a fresh Pro install has no star affordance on this row until the user moves the
    /// field off 30: deliberately, because otherwise starring this id would silently write a whole
    /// <c>stig.options.json</c> whose milestone block only holds the default that ships anyway.
    /// 
    /// A legacy MAUI number field that starred its identity default would lose its Clear affordance, so MAUI keeps 0.
    /// </summary>
    int DefaultPoamMilestoneWarningDays { get; }

    /// <summary>Applies the POA&M milestone toggle and its expiring-within window.</summary>
    void ApplyPoamMilestone(bool warnBeforeDue, int expiringWithinDays);

    void ApplyPoamFieldRules(Func<string, bool> isRequired);

    void ApplyPoamCorrectionRules(Func<string, bool> isEnabled);

    /// <summary>Applies CSV and POA&M host-matching checkboxes through one accessor. Legacy MAUI has no matcher and ignores it.</summary>
    void ApplyHostMatchRules(Func<string, bool, bool> isEnabled);

    /// <summary>Seed severities supported by selectable approval context. MAUI and stale Pro runtimes return none.</summary>
    IReadOnlyList<string> RiskSeedSeverities { get; }

    /// <summary>Applies one seed and verifies context read-back atomically; false when any step failed.</summary>
    bool TryApplyRiskSeed(string rawSeverity, string severity, string relevance, string impact);

    /// <summary>Applies the table's default POA&M → Risk origin.</summary>
    void ApplyDefaultRiskSeed(string rawSeverity);

    void ApplyPoamRiskRules(Func<string, bool> isEnabled);

    /// <summary>Applies serialized POA&M rule-field starred values through one accessor. MAUI and stale Pro runtimes ignore it.</summary>
    void ApplyPoamRuleValues(Func<string, string?> stored);

    /// <summary>Applies serialized Risk matrix-field starred values. MAUI and stale Pro runtimes return nothing.</summary>
    void ApplyRiskMatrices(Func<string, string?> stored);

    /// <summary>
    /// Stands in where no host is bound. Every apply does nothing.
    /// </summary>
    static ISettingsKitSync Null { get; } = new NullKitSync();

    private sealed class NullKitSync : ISettingsKitSync
    {
        /// <summary>
        /// Matches Pro's 30-day default. With no binding, the milestone row offers no star until
        /// its value moves off 30.
        /// </summary>
        public int DefaultPoamMilestoneWarningDays => 30;

        public void ApplyPoamMilestone(bool warnBeforeDue, int expiringWithinDays)
        {
        }

        public void ApplyPoamFieldRules(Func<string, bool> isRequired)
        {
        }

        public void ApplyPoamCorrectionRules(Func<string, bool> isEnabled)
        {
        }

        public void ApplyHostMatchRules(Func<string, bool, bool> isEnabled)
        {
        }

        /// <summary>
        /// Empty, so no seed severities are offered.
        /// </summary>
        public IReadOnlyList<string> RiskSeedSeverities { get; } = Array.Empty<string>();

        /// <summary>
        /// Reports success although nothing is applied, so a caller treating false as failure never
        /// sees one here.
        /// </summary>
        public bool TryApplyRiskSeed(string rawSeverity, string severity, string relevance, string impact) => true;

        public void ApplyDefaultRiskSeed(string rawSeverity)
        {
        }

        public void ApplyPoamRiskRules(Func<string, bool> isEnabled)
        {
        }

        public void ApplyPoamRuleValues(Func<string, string?> stored)
        {
        }

        public void ApplyRiskMatrices(Func<string, string?> stored)
        {
        }
    }
}
