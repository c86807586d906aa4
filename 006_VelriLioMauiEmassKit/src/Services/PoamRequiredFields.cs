using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// One field an open POA&amp;M item must carry, and where to read it on both of the objects the grid
/// parses from - the raw loaded row and the shaped save candidate.
/// </summary>
/// <param name="Kind">The severity of a blank value, eMASS's own word for it: <see cref="PoamIssueKind.MissingRequired"/> is its
/// <c>Error - Must be filled</c>, <see cref="PoamIssueKind.Advisory"/> is its <c>Error - Should be filled</c>.</param>
public sealed record PoamRequiredField(
    string Field,
    Func<PoamItem, string?> ReadLoaded,
    Func<PoamUpdateItem, string?> ReadUpdate,
    Func<bool> Enabled,
    PoamIssueKind Kind = PoamIssueKind.MissingRequired)
{
    /// <summary>The label for a blank value - "is blank" on an advisory field, "is required" on a blocking one.</summary>
    public string BlankMessage => Kind is PoamIssueKind.Advisory ? $"{Field} is blank" : $"{Field} is required";
}

/// <summary>
/// Every eMASS-mandatory POA&amp;M field the toolkit surfaces as a validation error, in display order.
/// A field whose <see cref="PoamRequiredField.Enabled"/> check is off is not reported.
/// </summary>
public static class PoamRequiredFields
{
    /// <summary>
    /// This is passed as Enabled for fields that are checked whatever the validation rules say. The
    /// other Enabled checks read PoamValidationRules on every BlankOn call, so a rule switched off
    /// takes effect on the next check without rebuilding All. A value of only whitespace counts as
    /// blank, and BlankOn keeps All's display order. The two readers of a field need not name the
    /// same property. The loaded date goes through PoamColumnMap.FormatDate, and a null date counts
    /// as blank. Comments reads EmassComments on a loaded row but Comments on a save candidate.
    /// </summary>
    private static bool Always() => true;

    /// <summary>Every eMASS-mandatory field, in display order.</summary>
    public static IReadOnlyList<PoamRequiredField> All { get; } =
    [
        new("Security Checks", i => i.SecurityChecks, i => i.SecurityChecks, () => PoamValidationRules.RequireSecurityChecks),
        new("Vulnerability Description", i => i.ControlVulnerabilityDescription, i => i.ControlVulnerabilityDescription, Always),
        new("POA&M Status", i => i.PoamStatus, i => i.PoamStatus, Always),
        new("POA&M Scheduled Completion Date",
            i => i.ScheduledCompletionDate is { } date ? PoamColumnMap.FormatDate(date) : null,
            i => i.ScheduledCompletionDate,
            Always),
        new("Identification Source", i => i.IdentificationSource, i => i.IdentificationSource, Always),
        new("Identification Source Details", i => i.IdentificationSourceDetails, i => i.IdentificationSourceDetails, () => PoamValidationRules.RequireIdentificationSourceDetails),
        new("Office/Org", i => i.OfficeOrg, i => i.OfficeOrg, Always),
        new("Resources", i => i.ResourcesRequired, i => i.ResourcesRequired, Always),
        new("Raw Severity", i => i.RawSeverity, i => i.RawSeverity, Always),
        new("Devices Affected", i => i.DevicesAffected, i => i.DevicesAffected, () => PoamValidationRules.RequireDevicesAffected),
        new("Predisposing Conditions", i => i.PredisposingConditions, i => i.PredisposingConditions, () => PoamValidationRules.RequirePredisposingConditions),
        new("Severity", i => i.Severity, i => i.Severity, Always),
        new("Relevance of Threat", i => i.RelevanceOfThreat, i => i.RelevanceOfThreat, Always),
        new("Threat Description", i => i.ThreatDescription, i => i.ThreatDescription, () => PoamValidationRules.RequireThreatDescription),
        new("Likelihood", i => i.Likelihood, i => i.Likelihood, Always),
        new("Impact", i => i.Impact, i => i.Impact, Always),
        new("Impact Description", i => i.ImpactDescription, i => i.ImpactDescription, () => PoamValidationRules.RequireImpactDescription),
        new("Residual Risk Level", i => i.ResidualRiskLevel, i => i.ResidualRiskLevel, Always),
        new("Recommendations", i => i.Recommendations, i => i.Recommendations, () => PoamValidationRules.RequireRecommendations),
        new("Resulting Residual Risk", i => i.ResultingResidualRisk, i => i.ResultingResidualRisk, Always),
        new("Comments", i => i.EmassComments, i => i.Comments, () => PoamValidationRules.RequireComments),
        new("Controls / APs", i => i.ControlsAps, i => i.ControlsAps, () => PoamValidationRules.RequireControlsAps),
    ];

    /// <summary>The All fields <paramref name="item"/> leaves blank.</summary>
    public static IReadOnlyList<PoamRequiredField> BlankOn(PoamItem item) =>
        All.Where(f => f.Enabled() && string.IsNullOrWhiteSpace(f.ReadLoaded(item))).ToList();

    /// <summary>The All fields <paramref name="item"/> leaves blank.</summary>
    public static IReadOnlyList<PoamRequiredField> BlankOn(PoamUpdateItem item) =>
        All.Where(f => f.Enabled() && string.IsNullOrWhiteSpace(f.ReadUpdate(item))).ToList();
}
