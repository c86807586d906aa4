using VelriLio.Maui.EmassKit.Abstractions;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// A checklist rule found for a security check, by exact identifier or
/// CCI match. Kind tells the caller which path produced it.
/// </summary>
public readonly record struct SecurityCheckMatch(SecurityCheckMatchKind Kind, ChecklistRuleRow Row)
{
    /// <summary>
    /// True for VulnId, StigId or the exact RuleId; a rule matched on an older revision reports
    /// false.
    /// </summary>
    public bool IsExactId => Kind is SecurityCheckMatchKind.RuleIdExact
        or SecurityCheckMatchKind.VulnId
        or SecurityCheckMatchKind.StigId;
}
