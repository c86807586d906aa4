using VelriLio.Maui.EmassKit.Abstractions;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// A checklist rule found for a security check, by exact identifier or
/// CCI match. Kind tells the caller which path produced it.
/// </summary>
public readonly record struct SecurityCheckMatch(SecurityCheckMatchKind Kind, ChecklistRuleRow Row)
{
    /// <summary>
    /// True only for RuleId, VulnId or GroupId; every other kind, including a CCI match, reports
    /// false.
    /// </summary>
    public bool IsExactId => Kind is SecurityCheckMatchKind.RuleId
        or SecurityCheckMatchKind.VulnId
        or SecurityCheckMatchKind.GroupId;
}
