/*
 * Turns checklist rows into POA&M report items. BuildVulns groups open findings into one
 * vulnerability per ID, or per ID and control in split mode, and BuildPoamStatus records which IDs
 * already appear in existing POA&M items. Build merges the two into numbered items, then
 * ApplyDefaults copies config values and per-severity lookups onto each item. RecalculateRisk then
 * derives Likelihood before ResidualRiskLevel, because the second pass reads the first's output.
 */
using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>Builds the POA&amp;M Items sheet: one record per open vulnerability.</summary>
public static class PoamReportBuilder
{
    public static List<PoamReportItem> Build(PoamReportConfig config,
        IReadOnlyList<ChecklistRuleRow> checklistRows,
        IEnumerable<PoamItem> poamItems, bool useRev5Ap)
    {
        var vulns = BuildVulns(config, checklistRows, useRev5Ap);
        var poamStatus = BuildPoamStatus(checklistRows, poamItems);

        var result = new List<PoamReportItem>();
        var index = 0;
        foreach (var v in vulns)
        {
            index++;
            // VulnId holds whichever ID IdOf chose, and BuildPoamStatus keys both rule and vuln
            // IDs, so either setting finds a match, giving text of the form "Yes
            // (types)-statuses".
            var inEmass = poamStatus.TryGetValue(v.VulnId ?? string.Empty, out var match)
                ? $"Yes ({match.Types})-{match.Statuses}"
                : "No";

            // The marker appended after a cut is 51 characters, so a 6000-character title becomes
            // 4940 + 51 = 4991, still under the 5000 limit; the 2000/1940 pair below likewise
            // yields 1991.
            var summary = Truncate(v.Title, 5000, 4940);
            var description = Truncate(v.Discussion, 5000, 4940);
            var mitigation = Truncate(v.Mitigation, 5000, 4940);
            // Whitespace-only text, as well as null or empty, is replaced with "None".
            if (string.IsNullOrWhiteSpace(mitigation)) mitigation = "None";

            result.Add(new PoamReportItem
            {
                InEmassPoam = inEmass,
                PoamItemId = index.ToString(),
                Summary = summary,
                ControlVulnerabilityDescription = description,
                ControlsAps = v.Control,
                SecurityChecks = v.VulnId,
                PoamStatus = "Ongoing",
                IdentificationSourceDetails = v.Source,
                RawSeverity = v.TranslatedSeverity,
                DevicesAffected = Truncate(v.Hostnames, 2000, 1940),
                Mitigations = mitigation,
                ImpactDescription = v.Discussion
            });
        }

        // Runs after all items exist, overwriting the config-driven fields and computing risk
        // levels.
        ApplyDefaults(result, config);
        return result;
    }

    /// <summary>
    /// One vulnerability per distinct ID (rule or vuln), with its comments/details
    /// folded into the mitigation text.
    /// </summary>
    private static List<ReportVuln> BuildVulns(PoamReportConfig config,
        IReadOnlyList<ChecklistRuleRow> rows, bool useRev5Ap)
    {
        // A separator is added only when both neighbouring parts are enabled. With comments on and
        // details off, mitigation and comments are still separated by a break.
        var mitigationSeparator = config.UseRemediationPlanMitigation && (config.AddFindingDetails || config.AddFindingComments) ? "\r\n" : string.Empty;
        // With remediation-plan mitigation off, the mitigation part is empty and no break precedes
        // details or comments.
        var detailsSeparator = config.AddFindingComments && config.AddFindingDetails ? "\r\n" : string.Empty;

        // Only a case-insensitive "RuleID" selects RuleId; any other value falls back to VulnId.
        string? IdOf(ChecklistRuleRow row) => config.SecurityCheckIdType.Equals("RuleID", StringComparison.OrdinalIgnoreCase)
            ? row.RuleId
            : row.VulnId;

        // Without UseApValue the row's Control is used; otherwise the Rev5 or older AP value, as
        // chosen by the caller.
        string? ApOf(ChecklistRuleRow row)
        {
            if (!config.UseApValue) return row.Control;
            return useRev5Ap ? row.Rev5Ap : row.Ap;
        }

        // Only rows whose status is exactly "Open" count, compared case-sensitively. Sorting first
        // means hostnames are listed in ordinal order, and GroupBy keeps that order, so each
        // group's first row has the lowest hostname.
        return rows
            .Where(r => r.Status == "Open")
            .OrderBy(r => r.Hostname, StringComparer.Ordinal)
            .GroupBy(r => new
            {
                Id = IdOf(r),
                // In split mode, also group by control/AP so each control
                // gets its own POA&M item row.
                Control = config.SplitControls ? ApOf(r) : null
            })
            .Select(g =>
            {
                // Title, discussion, source and severity all come from this lowest-hostname row,
                // even if other hosts differ.
                var first = g.First();
                // Non-split mode joins distinct AP values, so values "A", "A", "B" become "A; B";
                // in split mode each group has a single AP and null becomes empty.
                var control = config.SplitControls
                    ? ApOf(first) ?? string.Empty
                    : string.Join("; ", g.Select(ApOf).Distinct());

                // Distinct collapses text repeated across hosts, so identical details on three
                // hosts appear once.
                var details = config.AddFindingDetails
                    ? string.Join(", ", g.Select(r => r.FindingDetails).Distinct())
                    : string.Empty;

                var comments = config.AddFindingComments
                    ? string.Join(", ", g.Select(r => r.FindingComments).Distinct())
                    : string.Empty;

                var mitigation = config.UseRemediationPlanMitigation
                    ? string.Join(", ", g.Select(r => r.Mitigation).Distinct())
                    : string.Empty;

                // With all three parts on, mitigation "M", details "D" and comments "C" give
                // "M\r\nD\r\nC"; with details off this becomes "M\r\nC".
                return new ReportVuln(
                    g.Key.Id,
                    first.Title,
                    first.Discussion,
                    string.Join(", ", g.Select(r => r.Hostname).Distinct()),
                    first.Source,
                    control,
                    PoamValidation.TranslateSeverity(first.Severity),
                    mitigation + mitigationSeparator + details + detailsSeparator + comments);
            })
            .ToList();
    }

    /// <summary>
    /// VulnId carries the ID chosen by IdOf, which may be a rule ID.
    /// </summary>
    private sealed record ReportVuln(string? VulnId, string? Title, string? Discussion,
        string Hostnames, string? Source, string Control, string TranslatedSeverity, string Mitigation);

    /// <summary>
    /// Reconciles findings with the existing POA&amp;M items by
    /// their Security Checks: one finding's check can feed several items.
    /// </summary>
    private static Dictionary<string, PoamMatch> BuildPoamStatus(
        IReadOnlyList<ChecklistRuleRow> rows, IEnumerable<PoamItem> poamItems)
    {
        var matches = new List<(string Id, string Type, string Status)>();
        var poamItemList = poamItems.ToList();
        // With no POA&M items the index is never built and the map is empty, so every report item
        // reads "No".
        if (poamItemList.Count > 0)
        {
            var index = new SecurityCheckIndex(rows);
            foreach (var item in poamItemList)
            {
                var found = index.Match(item.SecurityChecks);
                if (found.Count == 0) continue;

                // The type label comes from the first match only and is applied to every match for
                // this item.
                var type = SecurityCheckIndex.KindLabel(found[0].Kind);
                foreach (var match in found)
                {
                    // Both IDs are recorded so the lookup in Build succeeds whichever ID type is
                    // configured; a null status is stored as empty.
                    if (match.Row.VulnId is { } vulnId)
                        matches.Add((vulnId, type, item.PoamStatus ?? string.Empty));
                    if (match.Row.RuleId is { } ruleId)
                        matches.Add((ruleId, type, item.PoamStatus ?? string.Empty));
                }
            }
        }

        // Per ID, distinct types are comma-joined, and statuses are sorted descending before
        // removing duplicates; the resulting keys are compared ordinally.
        return matches
            .GroupBy(m => m.Id)
            .ToDictionary(g => g.Key,
                g => new PoamMatch(string.Join(", ", g.Select(m => m.Type).Distinct()),
                                   string.Join(", ", g.OrderByDescending(m => m.Status).Select(m => m.Status).Distinct())),
                StringComparer.Ordinal);
    }

    /// <summary>
    /// Types and Statuses are the comma-joined lists shown inside the "Yes (...)-..." text.
    /// </summary>
    private sealed record PoamMatch(string Types, string Statuses);

    /// <summary>Applies the configured defaults to every item and recalculates risk.</summary>
    public static void ApplyDefaults(IReadOnlyList<PoamReportItem> items, PoamReportConfig config)
    {
        foreach (var item in items)
        {
            item.OfficeOrg = config.OfficeOrgColumnValue;
            item.ResourcesRequired = config.ResourcesRequired;
            item.PredisposingConditions = config.PredisposingConditions;
            item.ThreatDescription = config.ThreatDescription;
            item.Recommendations = config.Recommendations;
            item.IdentificationSource = config.IdentificationSource;
            // Severity-based dates are looked up by RawSeverity; otherwise every item gets the
            // single configured date.
            item.ScheduledCompletionDate = config.UseSeverityCompletionDates
                ? config.CompletionDates.For(item.RawSeverity)
                : config.CompletionDate;

            if (config.UseSeverityMilestones)
            {
                var description = config.MilestoneTexts.For(item.RawSeverity);
                // When no text exists for a severity, the milestone fields are left as they were.
                if (!string.IsNullOrEmpty(description))
                {
                    item.MilestoneDescription = description;
                    item.MilestoneStatus = "Open";
                    item.MilestoneScheduledCompletionDate = config.MilestoneDates.For(item.RawSeverity);
                }
            }
            else
            {
                // This branch always overwrites description and date, but sets the status only
                // when text is present, so an earlier status otherwise remains.
                item.MilestoneDescription = config.MilestoneText;
                if (!string.IsNullOrEmpty(config.MilestoneText)) item.MilestoneStatus = "Open";
                item.MilestoneScheduledCompletionDate = config.MilestoneDate;
            }

            // All four risk inputs are looked up from the item's RawSeverity.
            item.Severity = config.RiskSeverity.For(item.RawSeverity);
            item.RelevanceOfThreat = config.RiskRelevanceOfThreat.For(item.RawSeverity);
            item.Impact = config.RiskImpact.For(item.RawSeverity);
            item.ResultingResidualRisk = config.RiskResultingResidual.For(item.RawSeverity);
        }

        RecalculateRisk(items);
    }

    /// <summary>
    /// Public so edited Severity, RelevanceOfThreat or Impact values can be recomputed without
    /// reapplying defaults.
    /// </summary>
    public static void RecalculateRisk(IReadOnlyList<PoamReportItem> items)
    {
        foreach (var item in items)
            item.Likelihood = RiskMatrix(item.Severity, item.RelevanceOfThreat);
        foreach (var item in items)
            item.ResidualRiskLevel = RiskMatrix(item.Likelihood, item.Impact);
    }

    /// <summary>
    /// The result never exceeds the first input: ("High", "Moderate") gives "Moderate" and ("Very
    /// High", "Low") gives "Moderate". An unrecognised or null first value yields null, so a null
    /// Likelihood leads to a null residual level.
    /// </summary>
    internal static string? RiskMatrix(string first, string second) => first switch
    {
        "Very Low" => "Very Low",
        "Low" => second == "Very Low" ? "Very Low" : "Low",
        "Moderate" => second is "Low" or "Very Low" ? "Low" : "Moderate",
        "High" => second is "Low" or "Very Low" ? "Low" : second == "Moderate" ? "Moderate" : "High",
        "Very High" => second switch
        {
            "Very Low" => "Low",
            "Low" => "Moderate",
            "Moderate" => "High",
            _ => "Very High"
        },
        _ => null
    };

    /// <summary>
    /// Null passes through unchanged, and values at or under the limit are returned untouched.
    /// </summary>
    private static string? Truncate(string? value, int limit, int keep)
        => value is not null && value.Length > limit
            ? value[..keep] + " *** Truncated due to character length restrictions"
            : value;
}
