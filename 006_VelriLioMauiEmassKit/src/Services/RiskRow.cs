using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// The subset of a POA&amp;M row that the risk model needs: the cells it is computed from, the
/// text values it selects between, and the Controls/APs cell. Built from PoamItem and
/// PoamUpdateItem so both sync directions share one implementation.
///
/// Every property is nullable, since a blank cell of a loaded row reads back as null.
/// </summary>
public sealed record RiskRow(
    string? RawSeverity,
    string? Severity,
    string? RelevanceOfThreat,
    string? Impact,
    string? Likelihood,
    string? ResidualRiskLevel,
    string? ResultingResidualRisk,
    string? Mitigations = null,
    string? PredisposingConditions = null,
    string? ThreatDescription = null,
    string? ImpactDescription = null,
    string? ControlsAps = null)
{
    /// <summary>
    /// Arguments follow the record's positional order; the two overloads must stay identical so
    /// both sync directions read the same cells.
    /// </summary>
    public static RiskRow From(PoamItem item) => new(
        item.RawSeverity, item.Severity, item.RelevanceOfThreat, item.Impact, item.Likelihood,
        item.ResidualRiskLevel, item.ResultingResidualRisk,
        item.Mitigations, item.PredisposingConditions, item.ThreatDescription,
        item.ImpactDescription, item.ControlsAps);

    /// <summary>
    /// Keep this in step with the PoamItem overload whenever a parameter is added or reordered.
    /// </summary>
    public static RiskRow From(PoamUpdateItem item) => new(
        item.RawSeverity, item.Severity, item.RelevanceOfThreat, item.Impact, item.Likelihood,
        item.ResidualRiskLevel, item.ResultingResidualRisk,
        item.Mitigations, item.PredisposingConditions, item.ThreatDescription,
        item.ImpactDescription, item.ControlsAps);
}
