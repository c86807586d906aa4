using System;
using System.Collections.Generic;
using System.Linq;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Encodes the POA&amp;M sheet's risk math as a table rather than a port of its
/// VLOOKUP chain, so the values can be edited instead of recompiled.
///
/// The spreadsheet derives these columns from a raw STIG severity:
///
///     Severity               = LOOKUP(raw severity, seed table, Severity column)
///     Relevance of Threat    = LOOKUP(raw severity, seed table, Relevance column)
///     Impact                 = LOOKUP(raw severity, seed table, Impact column)
///
///     Likelihood             = matrix (severity, relevance of threat)
///     Residual Risk Level    = matrix (likelihood, impact)
///     Resulting Residual Risk= Residual Risk Level
///
/// So the seed table is the only free input; every other cell is a function of it.
/// <see cref="Check(PoamUpdateItem)"/> reports the cells that disagree with these rules.
/// </summary>
public static class PoamRiskRules
{
    /// <summary>Risk bands, lowest first.</summary>
    public static IReadOnlyList<string> Levels { get; } =
    [
        "Very Low", "Low", "Moderate", "High", "Very High"
    ];

    /// <summary>Raw severities the seed table covers, most severe first.</summary>
    public static IReadOnlyList<string> RawSeverities { get; } =
    [
        "Very High", "High", "Moderate", "Low"
    ];

    private static readonly Dictionary<string, RiskSeed> Seeds =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The seed table is filled before any member runs, so GetSeed never sees an empty dictionary
    /// unless a caller clears it.
    /// </summary>
    static PoamRiskRules() => ResetToDefaults();

    /// <summary>Restores the default seed table.</summary>
    public static void ResetToDefaults()
    {
        // Clearing first also drops seeds stored by SetSeed under keys outside RawSeverities, not
        // just overrides of the four known ones.
        Seeds.Clear();
        foreach (var severity in RawSeverities)
            Seeds[severity] = DefaultSeed(severity);
    }

    /// <summary>The seed a raw severity maps to before any override.</summary>
    public static RiskSeed DefaultSeed(string rawSeverity) =>
        new(Severity: rawSeverity, RelevanceOfThreat: rawSeverity, Impact: rawSeverity);

    /// <summary>
    /// The (Severity, Relevance of Threat, Impact) seed for a raw severity, with each
    /// field normalised to an exact band. A field comes back empty only when no editable
    /// seed and no default exist for that severity, so <see cref="Apply"/> knows to leave
    /// the field alone.
    /// </summary>
    public static RiskSeed GetSeed(string? rawSeverity)
    {
        if (rawSeverity is null)
            return new RiskSeed(null, null, null);

        // Keys are trimmed here and in SetSeed, and the dictionary ignores case, so " high " and
        // "High" share one seed.
        var key = rawSeverity.Trim();
        if (!Seeds.TryGetValue(key, out var seed))
        {
            // A recognised severity with no stored seed falls back to the default.
            return IsKnownSeverity(key) ? DefaultSeed(key) : new RiskSeed(null, null, null);
        }

        // A stored field that is not an exact band falls back to the raw severity itself, so a
        // known severity always yields three non-null fields.
        return new RiskSeed(
            Severity: Level(seed.Severity) ?? key,
            RelevanceOfThreat: Level(seed.RelevanceOfThreat) ?? key,
            Impact: Level(seed.Impact) ?? key);
    }

    /// <summary>Stores a seed. Unparseable axes keep their current value.</summary>
    public static void SetSeed(string rawSeverity, RiskSeed seed)
    {
        ArgumentNullException.ThrowIfNull(seed);

        var key = rawSeverity.Trim();
        // Reading the current seed first is what lets an unparseable axis keep its value. For a
        // severity with no stored seed and no default, the kept value is null.
        var existing = GetSeed(key);
        Seeds[key] = new RiskSeed(
            Severity: Level(seed.Severity) ?? existing.Severity,
            RelevanceOfThreat: Level(seed.RelevanceOfThreat) ?? existing.RelevanceOfThreat,
            Impact: Level(seed.Impact) ?? existing.Impact);
    }

    public static bool IsKnownSeverity(string? value) =>
        value is not null
        && RawSeverities.Contains(value.Trim(), StringComparer.OrdinalIgnoreCase);

    /// <summary>The position of a level in <see cref="Levels"/> (0 = Very Low), or -1 when it is not one.</summary>
    public static int Rank(string? value) => Level(value) is { } level ? Levels.ToList().IndexOf(level) : -1;

    /// <summary>Text that counts as no mitigation or predisposing condition.</summary>
    public static IReadOnlyList<string> DefaultNoneValues { get; } = ["None", "N/A", "NA", "Not Applicable"];
    public static IReadOnlyList<string> NoneValues { get; set; } = DefaultNoneValues;

    /// <summary>Words that mark a threat description as adversarial.</summary>
    public static IReadOnlyList<string> DefaultAdversarialKeywords { get; } = ["adversary", "attacker", "malicious", "exploit", "threat actor"];
    public static IReadOnlyList<string> AdversarialKeywords { get; set; } = DefaultAdversarialKeywords;

    /// <summary>Phrases that contain a keyword but are not adversarial.</summary>
    public static IReadOnlyList<string> DefaultNonAdversarialPhrases { get; } = ["no known exploit", "not exploitable"];
    public static IReadOnlyList<string> NonAdversarialPhrases { get; set; } = DefaultNonAdversarialPhrases;

    /// <summary>The Relevance of Threat an adversarial threat needs at least.</summary>
    public static string AdversarialMinimum { get; set; } = "High";

    /// <summary>An impact description shorter than this is thin.</summary>
    public static int MinImpactDescriptionLength { get; set; } = 40;

    /// <summary>Phrases that make an impact description thin at any length.</summary>
    public static IReadOnlyList<string> InsufficientImpactPhrases { get; set; } = [];

    /// <summary>The Impact a thin impact description needs at least.</summary>
    public static string ThinImpactMinimum { get; set; } = "High";

    /// <summary>Case-insensitive match against <see cref="Levels"/>, or null when none.</summary>
    public static string? Level(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // This returns the canonical spelling from Levels, so "very high" comes back as "Very
        // High".
        return Levels.FirstOrDefault(l =>
            string.Equals(l, value.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The two-axis risk matrix. Used for Likelihood = Combine(Severity, Relevance of Threat)
    /// and for Residual Risk Level = Combine(Likelihood, Impact). The first argument picks
    /// the row, so argument order matters. Returns null when the first value is not a band.
    /// </summary>
    public static string? Combine(string? first, string? second) => first switch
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
            _ => "Very High",
        },
        _ => null,
    };

    /// <summary>
    /// Fills Severity, Relevance of Threat and Impact from the seed, then runs
    /// <see cref="Recalculate"/>. Fields without a seed keep their current values.
    /// </summary>
    public static void Apply(PoamUpdateItem item)
    {
        ArgumentNullException.ThrowIfNull(item);

        var seed = GetSeed(item.RawSeverity);
        // Each field is overwritten only when the seed has a value, so an unknown raw severity
        // leaves all three axes as the user entered them.
        if (seed.Severity is not null) item.Severity = seed.Severity;
        if (seed.RelevanceOfThreat is not null) item.RelevanceOfThreat = seed.RelevanceOfThreat;
        if (seed.Impact is not null) item.Impact = seed.Impact;

        Recalculate(item);
    }

    /// <summary>
    /// Derives Likelihood, Residual Risk Level and Resulting Residual Risk from whatever
    /// Severity / Relevance of Threat / Impact the item currently holds. Call this after
    /// hand-editing a single axis.
    /// </summary>
    public static void Recalculate(PoamUpdateItem item)
    {
        ArgumentNullException.ThrowIfNull(item);

        // The order is fixed because Residual Risk Level reads the Likelihood just written. For
        // example, High and Moderate give a Likelihood of Moderate, and Moderate with a Very High
        // Impact gives a Residual Risk Level of Moderate.
        item.Likelihood = Combine(item.Severity, item.RelevanceOfThreat);
        item.ResidualRiskLevel = Combine(item.Likelihood, item.Impact);
        item.ResultingResidualRisk = item.ResidualRiskLevel;
    }

    /// <summary>
    /// Cells that disagree with the table. Empty cells are skipped: nothing was reported,
    /// so there is nothing to conflict with.
    /// </summary>
    public static IReadOnlyList<RiskMismatch> Check(
        string? rawSeverity,
        string? severity,
        string? relevanceOfThreat,
        string? impact,
        string? likelihood,
        string? residualRiskLevel,
        string? resultingResidualRisk)
    {
        var mismatches = new List<RiskMismatch>();

        var seed = GetSeed(rawSeverity);
        // GetSeed returns either all three fields or none, so testing Severity alone decides
        // whether the axis checks apply.
        if (seed.Severity is not null)
        {
            Compare("Severity", severity, seed.Severity, mismatches);
            Compare("Relevance of Threat", relevanceOfThreat, seed.RelevanceOfThreat, mismatches);
            Compare("Impact", impact, seed.Impact, mismatches);
        }

        // These checks are derived from the reported cells, not from the seed. A wrong Severity
        // can therefore be flagged once against the seed and again through Likelihood. A reported
        // value not spelled exactly as a band makes the expected value null, and the check is then
        // skipped.
        Compare("Likelihood", likelihood, Combine(severity, relevanceOfThreat), mismatches);
        Compare("Residual Risk Level", residualRiskLevel, Combine(likelihood, impact), mismatches);
        // Resulting Residual Risk is compared with the reported Residual Risk Level, not a
        // recomputed one, so each cell is checked only against its direct input.
        Compare("Resulting Residual Risk", resultingResidualRisk, residualRiskLevel, mismatches);

        return mismatches;
    }

    /// <inheritdoc cref="Check(string?,string?,string?,string?,string?,string?,string?)"/>
    public static IReadOnlyList<RiskMismatch> Check(PoamUpdateItem item)
    {
        ArgumentNullException.ThrowIfNull(item);
        return Check(
            item.RawSeverity, item.Severity, item.RelevanceOfThreat, item.Impact,
            item.Likelihood, item.ResidualRiskLevel, item.ResultingResidualRisk);
    }

    private static void Compare(string field, string? actual, string? expected, List<RiskMismatch> mismatches)
    {
        // A missing expected or reported value produces no mismatch in either direction.
        if (string.IsNullOrWhiteSpace(expected) || string.IsNullOrWhiteSpace(actual))
            return;

        // Both sides are trimmed before comparison and in the stored mismatch, so padding alone
        // never causes a flag.
        if (!string.Equals(actual.Trim(), expected.Trim(), StringComparison.OrdinalIgnoreCase))
            mismatches.Add(new RiskMismatch(field, actual.Trim(), expected.Trim()));
    }
}

/// <summary>
/// One row of the seed table: the three axis bands a raw severity stands for.
/// </summary>
public sealed record RiskSeed(string? Severity, string? RelevanceOfThreat, string? Impact);
