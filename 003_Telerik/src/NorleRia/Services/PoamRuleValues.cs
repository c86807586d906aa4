/*
 * Keeps the editable POAM rule values as a fixed list of entries. Each entry has a name, the rule
 * it belongs to, a label, a kind, default text and a setter that parses text into a static field
 * of PoamRiskRules or PoamCorrectionRules. Each setter returns false and leaves its field
 * unchanged when the text is rejected, so a caller can refuse the edit. ApplyApRules fills the
 * correction rules' AP lists from the CCI helpers and falls back to built-in defaults when nothing
 * is found.
 */
using VelriLio.Maui.EmassKit.Services;

namespace NorleRia.Services;

// The values the POAM rules look for, each settable from the screen's own rule list,
// so a change needs no code edit.
public static class PoamRuleValues
{
    /// <summary>
    /// Matches Rule exactly, and several entries can share one rule: "AdversarialThreat" yields
    /// three. An unknown rule yields an empty sequence.
    /// </summary>
    public static IEnumerable<PoamRuleValue> For(string rule) => All.Where(v => v.Rule == rule);

    public static void ApplyApRules()
    {
        // Each AP found becomes its own one-item group. An empty result keeps the default patch
        // controls rather than clearing them.
        var patch = Helpers.DefaultCcis.ApsOf(Helpers.DefaultCcis.PatchDate);
        PoamCorrectionRules.PatchControls = patch.Count > 0
            ? patch.Select(ap => (IReadOnlyList<string>)new[] { ap }).ToList()
            : PoamCorrectionRules.DefaultPatchControls;

        var unsupported = Helpers.DefaultCcis.ApsOf(Helpers.DefaultCcis.Unsupported);
        PoamCorrectionRules.UnsupportedControls = unsupported.Count > 0
            ? unsupported : PoamCorrectionRules.DefaultUnsupportedControls;

        // KnownAps is replaced with every AP in the CCI data each time this runs.
        PoamCorrectionRules.KnownAps = Helpers.CciData.AllAps();
    }

    public static IReadOnlyList<PoamRuleValue> All { get; } =
    [
        // Risk rules
        new("NoneValues", "SeverityJustification", "Text that counts as no mitigation or condition",
            PoamRuleValueKind.List, Join(PoamRiskRules.DefaultNoneValues),
            t => SetList(t, v => PoamRiskRules.NoneValues = v)),

        new("AdversarialKeywords", "AdversarialThreat", "Words that mark a threat as adversarial",
            PoamRuleValueKind.List, Join(PoamRiskRules.DefaultAdversarialKeywords),
            t => SetList(t, v => PoamRiskRules.AdversarialKeywords = v)),
        new("NonAdversarialPhrases", "AdversarialThreat", "Phrases that are NOT adversarial",
            PoamRuleValueKind.List, Join(PoamRiskRules.DefaultNonAdversarialPhrases),
            t => SetList(t, v => PoamRiskRules.NonAdversarialPhrases = v, allowEmpty: true)),
        new("AdversarialMinimum", "AdversarialThreat", "Relevance of Threat at least",
            PoamRuleValueKind.Rating, "High", t => SetRating(t, v => PoamRiskRules.AdversarialMinimum = v)),

        new("MinImpactDescriptionLength", "ImpactDescription", "Shorter than (characters) is thin",
            PoamRuleValueKind.Number, 40.ToString(),
            t => SetNumber(t, v => PoamRiskRules.MinImpactDescriptionLength = v)),
        new("InsufficientImpactPhrases", "ImpactDescription", "Phrases that make it thin at any length",
            PoamRuleValueKind.List, "", t => SetList(t, v => PoamRiskRules.InsufficientImpactPhrases = v, allowEmpty: true)),
        new("ThinImpactMinimum", "ImpactDescription", "Impact at least",
            PoamRuleValueKind.Rating, "High", t => SetRating(t, v => PoamRiskRules.ThinImpactMinimum = v)),

        // Correction rules
        new("ExtendedSupportIds", "UnsupportedControls", "Plugin ids that show extended support (ESU)",
            PoamRuleValueKind.List, Join(PoamCorrectionRules.DefaultExtendedSupportIds),
            t => SetList(t, v => PoamCorrectionRules.ExtendedSupportIds = v, allowEmpty: true)),
    ];

    /// <summary>
    /// Defaults are joined with ", " so that they pass back through SetList, which splits on commas
    /// and trims each piece.
    /// </summary>
    private static string Join(IEnumerable<string> values) => string.Join(", ", values);

    private static bool SetList(string text, Action<IReadOnlyList<string>> set, bool allowEmpty = false)
    {
        // Trimming and dropping empty pieces turn "a, , b " into ["a", "b"].
        var list = text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        // An empty list is allowed only where it means something;
        // otherwise an empty value is a mistake and is rejected.
        if (list.Count == 0 && !allowEmpty) return false;
        set(list);
        return true;
    }

    private static bool SetRating(string text, Action<string> set)
    {
        // Level returns null for text it doesn't accept. Otherwise the value Level returns is
        // stored, not the raw text.
        var level = PoamRiskRules.Level(text);
        if (level == null) return false;
        set(level);
        return true;
    }

    private static bool SetNumber(string text, Action<int> set)
    {
        // After trimming, only 0 through 10000 is accepted. "40" passes, while "-1" or "abc"
        // returns false and leaves the field unchanged.
        if (!int.TryParse(text.Trim(), out var value) || value < 0 || value > 10000) return false;
        set(value);
        return true;
    }
}
