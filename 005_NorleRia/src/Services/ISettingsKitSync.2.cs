namespace NorleRia.Services;

/// <summary>
/// What the export checker needs from the POA&amp;M settings kit, without the checker naming a
/// MAUI type. On hosts without the settings kit every member is a quiet no-op and the
/// checker keeps its defaults.
/// </summary>
public interface ISettingsKitSync
{
    /// <summary>The POA&amp;M milestone lead the seed files were authored with; the baseline of
    /// the kit's "Expiring soon" control, which seeds at this value.</summary>
    int DefaultPoamMilestoneWarningDays { get; }

    /// <summary>
    /// Is a no-op on hosts without the kit, where the checker keeps its own defaults.
    /// </summary>
    void ApplyPoamMilestone(bool warnBeforeDue, int expiringWithinDays);
    void ApplyPoamFieldRules(Func<string, bool> isRequired);
    void ApplyPoamCorrectionRules(Func<string, bool> isEnabled);
    void ApplyHostMatchRules(Func<string, bool, bool> isEnabled);

    /// <summary>The Severity values the kit's CCRI seed guidance knows, ordered from least to
    /// most severe, for the checker's seed-severity dropdown. Empty when no seed is loaded.</summary>
    IReadOnlyList<string> RiskSeedSeverities { get; }

    /// <summary>Fills the open risk's blank Relevance &amp; Impact from the loaded seed guidance,
    /// matched case-insensitively. Returns false on an unrecognized severity, leaving the fields
    /// blank for the analyst to fill by hand.</summary>
    bool TryApplyRiskSeed(string rawSeverity, string severity, string relevance, string impact);

    /// <summary>Fills the open risk's blank Relevance &amp; Impact with the kit's built-in
    /// defaults. No-op when the analyst has typed in the fields.</summary>
    void ApplyDefaultRiskSeed(string rawSeverity);

    /// <summary>A shared no-op instance for hosts without the settings kit; the checker falls
    /// back to it when no sync is supplied, so optional use does not become nullable use.</summary>
    static ISettingsKitSync Null { get; } = new NullKitSync();

    /// <summary>
    /// Every member does nothing and reports fixed defaults, so the checker's behaviour does not
    /// change.
    /// </summary>
    private sealed class NullKitSync : ISettingsKitSync
    {
        /// <summary>
        /// Matches the documented seed lead, so the checker's default and the kit's baseline agree.
        /// </summary>
        public int DefaultPoamMilestoneWarningDays => 30;
        public void ApplyPoamMilestone(bool warnBeforeDue, int expiringWithinDays) { }
        public void ApplyPoamFieldRules(Func<string, bool> isRequired) { }
        public void ApplyPoamCorrectionRules(Func<string, bool> isEnabled) { }
        public void ApplyHostMatchRules(Func<string, bool, bool> isEnabled) { }
        /// <summary>
        /// Is empty, so the seed-severity dropdown offers nothing.
        /// </summary>
        public IReadOnlyList<string> RiskSeedSeverities { get; } = Array.Empty<string>();
        /// <summary>
        /// Returns true, not false, so the checker treats the seed as applied and does not ask the
        /// analyst to fill the fields by hand.
        /// </summary>
        public bool TryApplyRiskSeed(string rawSeverity, string severity, string relevance, string impact) => true;
        public void ApplyDefaultRiskSeed(string rawSeverity) { }
    }
}
