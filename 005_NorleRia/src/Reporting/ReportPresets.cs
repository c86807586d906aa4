/*
 * Defines named report templates, each pairing a name and description with a list of section keys
 * to include, plus a fixed set of seeded templates. The keys are plain strings matched against a
 * section catalog, and several templates share keys such as "exec" and "methodology". The final
 * "Everything" template passes an empty key list, which the class comment gives as meaning every
 * section. None of the seeded templates passes IncludeInformational, so it stays false for all of
 * them.
 */
namespace NorleRia.Reporting;

/// <summary>A named 'template' — a catalog section selection.</summary>
public sealed record ReportPreset(
    string Name,
    string Description,
    IReadOnlyList<string> SectionKeys,
    bool IncludeInformational = false);

/// <summary>
/// The seeded templates — audience-driven selections over the report section catalog.
/// An empty selection means every section.
/// </summary>
public static class ReportPresets
{
    /// <summary>
    /// The get-only property is initialized once, so every read returns the same list.
    /// </summary>
    public static IReadOnlyList<ReportPreset> All { get; } =
    [
        new("Executive Summary",
            "For leadership: posture, scan coverage and data quality. No raw finding tables.",
            ["exec", "severityChart", "trend", "topHosts", "scans", "methodology"]),

        new("Technical Findings",
            "For analysts: every finding with detail, plus IAVM mapping and scan data quality.",
            ["exec", "scans", "findings", "iavm", "methodology"]),

        new("Remediation Worklist",
            "For system administrators: what to fix, deduplicated by patch, then broken out per host.",
            ["patch", "topHosts", "findingsByHost", "hardware", "methodology"]),

        new("Inventory",
            "Asset, software and port inventory across the scanned hosts.",
            ["hardware", "hostInfo", "software", "portsByHost", "portsByPort"]),

        new("Compliance Package",
            "POA&M and remediation-plan status alongside the findings they track.",
            ["exec", "poam", "remediation", "findings", "methodology"]),

        new("Everything", "Every section, in catalog order.", []),
    ];
}
