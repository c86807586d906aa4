using System.Collections.Generic;
using System.Linq;

namespace NorleRia.Helpers;

/// <summary>
/// One row of the per-severity breakdown: the severity it stands for, how many findings fall
/// at that severity, and how many hosts those findings span.
/// </summary>
public sealed record SeverityTally(string Label, int Level, int Findings, int Hosts);

/// <summary>
/// Everything the Findings executive-summary slide is built from — the headline figures, the
/// distinct scan scope, plain-prose notes, and the severity column head.
/// </summary>
public sealed class FindingSlideSummary
{
    /// <summary>
    /// Set independently of Tiers, so this headline total need not equal the sum of the tier
    /// findings.
    /// </summary>
    public int Findings { get; init; }
    /// <summary>
    /// Also set apart from the per-tier host counts.
    /// </summary>
    public int Hosts { get; init; }
    public int Plugins { get; init; }

    /// <summary>Heading for the tallied severity column.</summary>
    public string SeverityColumn { get; init; } = string.Empty;

    /// <summary>Findings tallied at level 3 and above.</summary>
    public int Serious => Tiers.Where(t => t.Level >= 3).Sum(t => t.Findings);

    /// <summary>Labels of the tiers at level 3 and above, joined to read in prose.</summary>
    public string SeriousLabel(string joiner) => string.Join(joiner,
        Tiers.Where(t => t.Level >= 3).Select(t => t.Label));

    /// <summary>
    /// Source for Serious and SeriousLabel. List order sets the order of labels in SeriousLabel,
    /// and an empty list yields 0 and an empty string. For example, tiers at levels 4 and 3 with 2
    /// and 5 findings give Serious = 7.
    /// </summary>
    public List<SeverityTally> Tiers { get; init; } = new();

    /// <summary>Distinct host scopes covered by the scan.</summary>
    public List<string> Scope { get; init; } = new();

    /// <summary>Plain narrative notes.</summary>
    public List<string> Notes { get; init; } = new();
}
