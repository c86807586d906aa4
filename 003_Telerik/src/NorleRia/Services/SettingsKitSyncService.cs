using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.EmassKit.Services;

namespace NorleRia.Services;

/// <summary>
/// Lands the program's POA&amp;M and host-matching settings in the statics the kits read: the eMASS
/// kit's milestone, export, correction and risk rules, and the baseline kit's host matching.
/// </summary>
public sealed class SettingsKitSyncService : ISettingsKitSync
{
    public int DefaultPoamMilestoneWarningDays => PoamMilestoneStatus.DefaultExpiringWithinDays;

    public void ApplyPoamMilestone(bool warnBeforeDue, int expiringWithinDays)
    {
        PoamMilestoneStatus.WarnBeforeDue = warnBeforeDue;
        PoamMilestoneStatus.ExpiringWithinDays = expiringWithinDays;
    }

    public void ApplyPoamFieldRules(Func<string, bool> isRequired)
    {
        foreach (var rule in PoamValidationRules.All) rule.Set(isRequired(rule.Key));
    }

    public void ApplyPoamCorrectionRules(Func<string, bool> isEnabled)
    {
        foreach (var rule in PoamCorrectionRules.All) rule.Set(isEnabled(rule.Key));
    }

    public void ApplyHostMatchRules(Func<string, bool, bool> isEnabled)
    {
        // Each switch's fallback is its default, so a rule never stored keeps it.
        HostMatchRules.ResetToDefaults();
        foreach (var rule in HostMatchRules.All) rule.Set(isEnabled(rule.Key, rule.Get()));
    }

    public IReadOnlyList<string> RiskSeedSeverities => PoamRiskRules.RawSeverities;

    /// <summary>
    /// A blank part keeps the default seed's value. Refused, with nothing applied, when nothing is
    /// stored or a part names no risk level.
    /// </summary>
    public bool TryApplyRiskSeed(string rawSeverity, string severity, string relevance, string impact)
    {
        string[] parts = [severity, relevance, impact];
        if (parts.All(string.IsNullOrWhiteSpace)
            || parts.Any(p => !string.IsNullOrWhiteSpace(p) && PoamRiskRules.Level(p) is null))
            return false;
        ApplyDefaultRiskSeed(rawSeverity);
        PoamRiskRules.SetSeed(rawSeverity, new RiskSeed(severity, relevance, impact));
        return true;
    }

    public void ApplyDefaultRiskSeed(string rawSeverity) =>
        PoamRiskRules.SetSeed(rawSeverity, PoamRiskRules.DefaultSeed(rawSeverity));

    /// <summary>The kit has no switch for its risk checks: <see cref="PoamRiskRules.Check(string?,string?,string?,string?,string?,string?,string?)"/> always runs.</summary>
    public void ApplyPoamRiskRules(Func<string, bool> isEnabled)
    {
    }

    /// <summary>Each rule value as stored, or its default when none is stored or the kit refuses it.</summary>
    public void ApplyPoamRuleValues(Func<string, string?> stored)
    {
        foreach (var value in PoamRuleValues.All)
        {
            if (value.Apply is not { } apply) continue;
            var text = stored(value.Key);
            if (string.IsNullOrWhiteSpace(text) || !apply(text)) apply(value.Default);
        }
    }

    /// <summary>The kit holds no named risk matrix: its risk combine (<see cref="PoamRiskRules.Combine"/>) is fixed.</summary>
    public void ApplyRiskMatrices(Func<string, string?> stored)
    {
    }
}
