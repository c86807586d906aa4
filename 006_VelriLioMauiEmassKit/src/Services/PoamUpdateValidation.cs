/*
 * Checks one POA&M update item and returns each problem found as a PoamUpdateIssue tagged with a
 * kind. Validate works through fixed tables in turn: required item fields, then item dates, then
 * Controls / APs, then each milestone, then the extra rules for an item being completed. The
 * issues come out in that order. Optional requirements are read from PoamValidationRules on every
 * call, so changing those switches takes effect on the next Validate. IsValid, Summarize and
 * Describe each run Validate again, and the type keeps no mutable state between calls.
 */
using System.Linq;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

public static class PoamUpdateValidation
{
    public const string CompletedStatus = "Completed";

    private const string NotApplicable = "N/A";

    /// <summary>
    /// Counts as completing when the action is Close or the trimmed status matches "Completed"
    /// ignoring case, so " completed " qualifies; a null item gives false.
    /// </summary>
    public static bool IsCompleting(PoamUpdateItem item) =>
        item != null &&
        (item.Action == PoamUpdateAction.Close ||
         string.Equals(item.PoamStatus?.Trim(), CompletedStatus, System.StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Each requirement is a function, not a bool, so it is evaluated during each Validate call
    /// rather than fixed when the type is first used. Array order sets the order of the
    /// missing-field issues.
    /// </summary>
    private static readonly (string Name, System.Func<PoamUpdateItem, string> Get, System.Func<bool> Required)[] RequiredFields =
    [
        ("Security Checks", i => i.SecurityChecks, () => PoamValidationRules.RequireSecurityChecks),
        ("Vulnerability Description", i => i.ControlVulnerabilityDescription, Always),
        ("POA&M Status", i => i.PoamStatus, Always),
        ("POA&M Scheduled Completion Date", i => i.ScheduledCompletionDate, Always),
        ("Identification Source", i => i.IdentificationSource, Always),
        ("Identification Source Details", i => i.IdentificationSourceDetails, () => PoamValidationRules.RequireIdentificationSourceDetails),
        ("Office/Org", i => i.OfficeOrg, Always),
        ("Resources", i => i.ResourcesRequired, Always),
        ("Raw Severity", i => i.RawSeverity, Always),
        ("Devices Affected", i => i.DevicesAffected, () => PoamValidationRules.RequireDevicesAffected),
        ("Predisposing Conditions", i => i.PredisposingConditions, () => PoamValidationRules.RequirePredisposingConditions),
        ("Severity", i => i.Severity, Always),
        ("Relevance of Threat", i => i.RelevanceOfThreat, Always),
        ("Threat Description", i => i.ThreatDescription, () => PoamValidationRules.RequireThreatDescription),
        ("Likelihood", i => i.Likelihood, Always),
        ("Impact", i => i.Impact, Always),
        ("Impact Description", i => i.ImpactDescription, () => PoamValidationRules.RequireImpactDescription),
        ("Residual Risk Level", i => i.ResidualRiskLevel, Always),
        ("Recommendations", i => i.Recommendations, () => PoamValidationRules.RequireRecommendations),
        ("Resulting Residual Risk", i => i.ResultingResidualRisk, Always),
        ("Comments", i => i.Comments, () => PoamValidationRules.RequireComments)
    ];

    /// <summary>
    /// A name listed here is required only when Action is New; the match is ordinal, so the text
    /// must equal the RequiredFields name exactly.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> ExistingItemsExempt =
        new(["POA&M Scheduled Completion Date"], System.StringComparer.Ordinal);

    private static readonly (string Name, System.Func<PoamUpdateMilestone, string> Get, System.Func<bool> Required)[] RequiredMilestoneFields =
    [
        ("Description", m => m.Description, Always),
        ("Status", m => m.Status, Always),
        ("Scheduled Date", m => m.ScheduledDate, Always),
        ("Status Comments", m => m.StatusComments, () => PoamValidationRules.RequireMilestoneStatusComments)
    ];

    /// <summary>
    /// Blank dates pass this table; only whether a non-blank value can be read is checked here.
    /// </summary>
    private static readonly (string Name, System.Func<PoamUpdateItem, string> Get)[] DateFields =
    [
        ("POA&M Scheduled Completion Date", i => i.ScheduledCompletionDate),
        ("POA&M Completion Date", i => i.CompletionDate),
        ("Date Identified", i => i.DateIdentified),
        ("Risk Accepted Expiration Date", i => i.RiskAcceptExpirationDate)
    ];

    private static bool Always() => true;

    public static System.Collections.Generic.IReadOnlyList<PoamUpdateIssue> Validate(PoamUpdateItem item)
    {
        // A null item throws instead of producing issues.
        System.ArgumentNullException.ThrowIfNull(item);
        var issues = new System.Collections.Generic.List<PoamUpdateIssue>();

        foreach (var (name, get, required) in RequiredFields)
        {
            if (required() && IsBlank(get(item)))
            {
                // For example, a Close item with a blank scheduled completion date is skipped,
                // while a New item with the same blank date gets an issue.
                if (ExistingItemsExempt.Contains(name) && item.Action != PoamUpdateAction.New) continue;
                issues.Add(new PoamUpdateIssue(name, $"{name} is required", PoamIssueKind.MissingRequired));
            }
        }

        foreach (var (name, get) in DateFields)
        {
            // "N/A" also passes, because IsReadableDate accepts it.
            if (IsBlank(get(item)) || IsReadableDate(get(item))) continue;
            issues.Add(new PoamUpdateIssue(name, UnreadableDate(name, get(item)), PoamIssueKind.InvalidValue));
        }

        if (PoamValidationRules.RequireControlsAps)
        {
            if (IsBlank(item.ControlsAps))
            {
                // A blank value is only Advisory, but it still counts, so IsValid returns false
                // for it.
                issues.Add(new PoamUpdateIssue("Controls / APs", "Controls / APs is blank", PoamIssueKind.Advisory));
            }
            else
            {
                // Each entry that fails the format check gets its own issue, so "AC-1, bogus"
                // yields one issue, for "bogus".
                foreach (var entry in SplitControls(item.ControlsAps))
                {
                    if (!PoamControlFormat.IsControlOrAp(entry))
                        issues.Add(new PoamUpdateIssue("Controls / APs", $"\"{entry}\" is not a control or AP", PoamIssueKind.InvalidValue));
                }
            }
        }

        // A null or empty milestone list gives the single "at least one milestone" issue in the
        // else branch.
        if (item.Milestones is { Count: > 0 })
        {
            for (var i = 0; i < item.Milestones.Count; i++)
            {
                var milestone = item.Milestones[i];
                // Labels are 1-based: index 0 becomes "Milestone 1".
                var label = $"Milestone {i + 1}";
                foreach (var (name, get, required) in RequiredMilestoneFields)
                {
                    if (required() && IsBlank(get(milestone)))
                        issues.Add(new PoamUpdateIssue($"{label} {name}", $"{label}: {name} is required", PoamIssueKind.MissingRequired));
                }
                // A blank scheduled date is reported only as missing above, never also as
                // unreadable.
                if (!IsBlank(milestone.ScheduledDate) && !IsReadableDate(milestone.ScheduledDate))
                    issues.Add(new PoamUpdateIssue($"{label} Scheduled Date", $"{label}: {UnreadableDate("Scheduled Date", milestone.ScheduledDate)}", PoamIssueKind.InvalidValue));
                if (!IsBlank(milestone.CompletionDate) && !IsReadableDate(milestone.CompletionDate))
                    issues.Add(new PoamUpdateIssue($"{label} Completion Date", $"{label}: {UnreadableDate("Completion Date", milestone.CompletionDate)}", PoamIssueKind.InvalidValue));
                // This rule applies to any milestone marked Completed, whether or not the item
                // itself is completing.
                if (IsBlank(milestone.CompletionDate) &&
                    string.Equals(milestone.Status?.Trim(), CompletedStatus, System.StringComparison.OrdinalIgnoreCase))
                {
                    issues.Add(new PoamUpdateIssue($"{label} Completion Date", $"{label} is marked {CompletedStatus} but names no completion date", PoamIssueKind.CompletionRequired));
                }
            }
        }
        else
        {
            issues.Add(new PoamUpdateIssue("Milestones", "At least one milestone is required", PoamIssueKind.MissingRequired));
        }

        if (IsCompleting(item))
        {
            if (IsBlank(item.CompletionDate))
                issues.Add(new PoamUpdateIssue("POA&M Completion Date", "Completing an item requires a POA&M completion date", PoamIssueKind.CompletionRequired));
            // Skipped when there are no milestones, since that case is already reported as a
            // missing milestone.
            if (item.Milestones is { Count: > 0 } && item.Milestones.All(m => IsBlank(m.CompletionDate)))
                issues.Add(new PoamUpdateIssue("Milestone Completion Date", "Completing an item requires a Milestone Completion Date on at least one milestone", PoamIssueKind.CompletionRequired));
        }

        return issues;
    }

    /// <summary>
    /// Advisory issues count too, so any issue at all makes the item invalid.
    /// </summary>
    public static bool IsValid(PoamUpdateItem item) => Validate(item).Count == 0;

    public static string Summarize(PoamUpdateItem item)
    {
        var count = Validate(item).Count;
        // Gives "" for zero issues, "1 issue" for one, and for example "3 issues" for three.
        return count == 0 ? "" : count == 1 ? "1 issue" : $"{count} issues";
    }

    /// <summary>
    /// Yields an empty string when there are no issues.
    /// </summary>
    public static string Describe(PoamUpdateItem item) =>
        string.Join(System.Environment.NewLine, Validate(item).Select(issue => issue.Message));

    /// <summary>
    /// A null value yields an empty sequence; whitespace-only pieces are trimmed to empty and
    /// dropped.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<string> SplitControls(string value) =>
        (value ?? "")
        .Split(PoamControlFormat.EntrySeparators, System.StringSplitOptions.RemoveEmptyEntries)
        .Select(t => t.Trim())
        .Where(t => t.Length > 0);

    private static bool IsBlank(string value) => string.IsNullOrWhiteSpace(value);

    /// <summary>
    /// Returns true for blank or "N/A", so callers that need a real date must check for blank
    /// first. Otherwise the parsed year must fall within 1990 to 2099: 1989 fails, and so does an
    /// unparsable value, since a null result does not match the pattern.
    /// </summary>
    public static bool IsReadableDate(string text)
    {
        if (IsBlank(text)) return true;
        if (text.Trim().Equals(NotApplicable, System.StringComparison.OrdinalIgnoreCase)) return true;
        var date = PoamColumnMap.ParseDate(text.Trim());
        return date is { Year: >= 1990 and <= 2099 };
    }

    /// <summary>
    /// Blank, "N/A" and unreadable text come back unchanged and untrimmed; only readable dates are
    /// reformatted.
    /// </summary>
    public static string NormalizeDate(string text)
    {
        if (IsBlank(text) || text.Trim().Equals(NotApplicable, System.StringComparison.OrdinalIgnoreCase))
            return text;
        // This check ensures that ParseDate below returns a date within range before FormatDate is
        // called.
        if (!IsReadableDate(text)) return text;
        return PoamColumnMap.FormatDate(PoamColumnMap.ParseDate(text.Trim()));
    }

    /// <summary>
    /// The quoted text is trimmed, and a null value shows as empty quotes.
    /// </summary>
    private static string UnreadableDate(string field, string text) =>
        $"{field} \"{text?.Trim()}\" is not a date eMASS can read. Use M/d/yyyy, for example 12/31/2026.";
}
