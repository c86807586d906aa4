using VelriLio.Maui.EmassKit.Abstractions;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>Rolls rule statuses up to one compliance status per AP, as eMASS writes it.</summary>
public static class ApStatusComputer
{
    /// <summary>An AP's compliance status and the test-result text that explains it.</summary>
    public sealed record ApStatus(string Ap, string Status, string Comment);

    /// <summary>
    /// An AP with any failing rule is Non-Compliant, one whose rules all pass is Compliant, and
    /// the rest are Not Reviewed. <paramref name="filter"/> "All" keeps every AP, otherwise only
    /// those with that status.
    /// </summary>
    public static IEnumerable<ApStatus> ComputeApStatuses(IReadOnlyList<ApRuleStatus> rules, string filter)
    {
        foreach (var group in rules.GroupBy(r => r.ApAcronym, StringComparer.Ordinal).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            var failing = group.Where(r => r.Status == RuleComplianceStatus.Fails).ToList();
            var status = failing.Count > 0 ? "Non-Compliant"
                : group.All(r => r.Status == RuleComplianceStatus.Passes) ? "Compliant"
                : "Not Reviewed";
            var comment = failing.Count > 0
                ? $"{failing.Count} of {group.Count()} rules fail: " + string.Join("; ", failing.Select(r => $"{r.RuleId} ({r.StigId}) {r.FailureSummary}"))
                : status == "Compliant" ? $"All {group.Count()} rules pass."
                : $"{group.Count(r => r.Status == RuleComplianceStatus.NotReviewed)} of {group.Count()} rules not reviewed.";
            if (filter == "All" || filter == status)
                yield return new ApStatus(group.Key, status, comment);
        }
    }
}
