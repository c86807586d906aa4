/*
 * Fills POA&M upload rows from a table of default-able fields, each carrying its default selector
 * plus functions that count or change blank and differing cells. Preview only counts per field,
 * while Apply mutates the rows for the selected keys and then, in a second pass, either
 * recalculates risk or fills blank derived risk cells. Both skip rows whose action is Close.
 * DefaultFor and TryFillBlank look fields up by display name for single-row use.
 */
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Fills POA&amp;M upload values from the user's default settings. Blank values are filled; selected fields
/// may also replace values that differ from the default.
/// </summary>
public static class PoamDefaultsFill
{
    /// <summary>
    /// Each function returns the number of cells it counted or changed, so milestone fields can
    /// report several per row. BlankCount and Fill act only on blank cells. DifferentCount and
    /// Replace act only on non-blank cells that differ from the default.
    /// </summary>
    private sealed record Target(
        string Key,
        string DisplayName,
        Func<PoamUpdateDefaults, string?> DefaultValue,
        Func<PoamUpdateItem, int> BlankCount,
        Func<PoamUpdateItem, string, int> Fill,
        Func<PoamUpdateItem, string, int> DifferentCount,
        Func<PoamUpdateItem, string, int> Replace);

    /// <summary>
    /// Replacing any of these fields on a row sends that row to PoamRiskRules.Recalculate instead
    /// of the blank-only derived risk fill.
    /// </summary>
    private static readonly HashSet<string> RiskInputKeys = new(["Severity", "RelevanceOfThreat", "Impact"], StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// ScheduledCompletionDate applies only to Add rows. The ControlsAps default passes through
    /// PoamControlFormat.KeepOnly, and a null result becomes an empty string, which counts as blank
    /// and is skipped.
    /// </summary>
    private static readonly Target[] Targets =
    [
        ItemField("OfficeOrg", "Office/Org", d => d.OfficeOrg, i => i.OfficeOrg, (i, v) => i.OfficeOrg = v),
        ItemField("ControlsAps", "Controls / APs", d => PoamControlFormat.KeepOnly(d.ControlsAps) ?? string.Empty, i => i.ControlsAps, (i, v) => i.ControlsAps = v),
        ItemField("ResourcesRequired", "Resources", d => d.ResourcesRequired, i => i.ResourcesRequired, (i, v) => i.ResourcesRequired = v),
        ItemField("Comments", "Comments", d => d.Comments, i => i.Comments, (i, v) => i.Comments = v),
        ItemField("PredisposingConditions", "Predisposing Conditions", d => d.PredisposingConditions, i => i.PredisposingConditions, (i, v) => i.PredisposingConditions = v),
        ItemField("ThreatDescription", "Threat Description", d => d.ThreatDescription, i => i.ThreatDescription, (i, v) => i.ThreatDescription = v),
        ItemField("IdentificationSource", "Identification Source", d => d.IdentificationSource, i => i.IdentificationSource, (i, v) => i.IdentificationSource = v),
        ItemField("ScheduledCompletionDate", "POA&M Scheduled Completion Date", d => d.ScheduledCompletionDate, i => i.ScheduledCompletionDate, (i, v) => i.ScheduledCompletionDate = v, item => item.Action == PoamUpdateAction.Add),
        ItemField("RelevanceOfThreat", "Relevance of Threat", d => d.RelevanceOfThreat, i => i.RelevanceOfThreat, (i, v) => i.RelevanceOfThreat = v),
        ItemField("Impact", "Impact", d => d.Impact, i => i.Impact, (i, v) => i.Impact = v),
        ItemField("Severity", "Severity", d => d.SeverityOverride, i => i.Severity, (i, v) => i.Severity = v),
        MilestoneField("MilestoneDescription", "Milestone Description", d => d.MilestoneDescriptionText, m => m.Description, (m, v) => m.Description = v),
        MilestoneField("MilestoneStatus", "Milestone Status", d => d.MilestoneStatus, m => m.Status, (m, v) => m.Status = v),
        MilestoneField("MilestoneScheduledDate", "Milestone Scheduled Date", d => d.MilestoneScheduledDate, m => m.ScheduledDate, (m, v) => m.ScheduledDate = v),
    ];

    /// <summary>The default fields that would fill blanks (or replace values) — for the UI to show (and confirm).</summary>
    public static IReadOnlyList<DefaultFillTarget> Preview(IEnumerable<PoamUpdateItem> items, PoamUpdateDefaults defaults)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(defaults);
        // Materialized once because the rows are enumerated again for every target.
        var eligible = Eligible(items);
        var result = new List<DefaultFillTarget>();
        foreach (var t in Targets)
        {
            var value = t.DefaultValue(defaults);
            // A blank default offers nothing to fill, so that field never appears in the preview.
            if (IsBlank(value)) continue;
            var blanks = eligible.Sum(t.BlankCount);
            var differs = eligible.Sum(item => t.DifferentCount(item, value!));
            // Fields that would change nothing are left out. For example, with three rows where
            // two have a blank Office/Org and one holds a different value, the entry reports 2
            // blanks and 1 differing.
            if (blanks > 0 || differs > 0) result.Add(new DefaultFillTarget(t.Key, t.DisplayName, value!, blanks, differs));
        }
        return result;
    }

    /// <summary>Fills only the blank cells of the selected <paramref name="fieldKeys"/> from <paramref name="defaults"/>. Returns how many cells were filled.</summary>
    public static int Apply(IEnumerable<PoamUpdateItem> items, PoamUpdateDefaults defaults, IEnumerable<string> fieldKeys) =>
        Apply(items, defaults, fieldKeys, Array.Empty<string>()).Filled;

    /// <summary>
    /// Applies the selected default fields: <paramref name="fieldKeys"/> fills only blanks (never overwrites), while
    /// <paramref name="replaceKeys"/> also replaces existing values that differ. Rows whose risk inputs were replaced
    /// have their risk recalculated; other rows get blank derived risk values filled.
    /// </summary>
    public static DefaultFillResult Apply(IEnumerable<PoamUpdateItem> items, PoamUpdateDefaults defaults, IEnumerable<string> fieldKeys, IEnumerable<string> replaceKeys)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(defaults);
        ArgumentNullException.ThrowIfNull(fieldKeys);
        ArgumentNullException.ThrowIfNull(replaceKeys);
        // Keys match case-insensitively, like the rest of the key and display-name lookups.
        var replace = new HashSet<string>(replaceKeys, StringComparer.OrdinalIgnoreCase);
        var fill = new HashSet<string>(fieldKeys, StringComparer.OrdinalIgnoreCase);
        var eligible = Eligible(items);
        var filled = 0;
        var replaced = 0;
        var recomputeRisk = new HashSet<PoamUpdateItem>();
        foreach (var t in Targets)
        {
            if (!fill.Contains(t.Key) && !replace.Contains(t.Key)) continue;
            var value = t.DefaultValue(defaults);
            if (IsBlank(value)) continue;
            foreach (var item in eligible)
            {
                // When a key is in both sets, fill runs first, so cells it just filled already
                // equal the default and are not replaced or counted a second time.
                if (fill.Contains(t.Key)) filled += t.Fill(item, value!);
                if (replace.Contains(t.Key))
                {
                    var n = t.Replace(item, value!);
                    if (n != 0)
                    {
                        replaced += n;
                        // A row is marked only when a risk input actually changed.
                        if (RiskInputKeys.Contains(t.Key)) recomputeRisk.Add(item);
                    }
                }
            }
        }

        // Runs after every target so derived risk sees the final inputs. Blank derived cells are
        // filled for every eligible row even when no keys were selected, and those cells are added
        // to the filled count.
        foreach (var item in eligible)
        {
            if (recomputeRisk.Contains(item)) PoamRiskRules.Recalculate(item);
            else filled += FillDerivedRisk(item);
        }
        return new DefaultFillResult(filled, replaced);
    }

    /// <summary>
    /// A blank current value never counts as different, so replace never writes into blanks. Both
    /// sides are trimmed but compared case-sensitively, so " High" matches "High" while "high" does
    /// not.
    /// </summary>
    private static bool Differs(string? current, string value) =>
        !IsBlank(current) && !string.Equals(current!.Trim(), value.Trim(), StringComparison.Ordinal);

    /// <summary>
    /// The order matters because each step reads the one before it. Likelihood comes from Severity
    /// and Relevance of Threat, the residual level comes from that Likelihood (possibly just
    /// filled) and Impact, and the resulting residual risk copies the residual level.
    /// </summary>
    private static int FillDerivedRisk(PoamUpdateItem item)
    {
        var filled = 0;
        if (IsBlank(item.Likelihood))
        {
            var l = PoamReportBuilder.RiskMatrix(item.Severity, item.RelevanceOfThreat);
            // An empty matrix result leaves the cell blank and uncounted, which also leaves the
            // next step without a likelihood.
            if (!string.IsNullOrEmpty(l))
            {
                item.Likelihood = l;
                filled++;
            }
        }

        if (IsBlank(item.ResidualRiskLevel))
        {
            var r = PoamReportBuilder.RiskMatrix(item.Likelihood, item.Impact);
            if (!string.IsNullOrEmpty(r))
            {
                item.ResidualRiskLevel = r;
                filled++;
            }
        }

        if (IsBlank(item.ResultingResidualRisk) && !IsBlank(item.ResidualRiskLevel))
        {
            item.ResultingResidualRisk = item.ResidualRiskLevel;
            filled++;
        }

        return filled;
    }

    /// <summary>
    /// Close rows are never counted or changed by any public method here.
    /// </summary>
    private static List<PoamUpdateItem> Eligible(IEnumerable<PoamUpdateItem> items) => items.Where(i => i.Action != PoamUpdateAction.Close).ToList();

    private static bool IsBlank(string? value) => string.IsNullOrWhiteSpace(value);

    /// <summary>The configured default for a default-settings row (null when unset) — for seeding a per-row field.</summary>
    public static string? DefaultFor(PoamUpdateDefaults defaults, string displayName)
    {
        ArgumentNullException.ThrowIfNull(defaults);
        // Matches on display name, not key. An unknown name gives a null target and therefore a
        // null result.
        var target = Targets.FirstOrDefault(t => string.Equals(t.DisplayName, displayName, StringComparison.OrdinalIgnoreCase));
        var value = target?.DefaultValue(defaults);
        return IsBlank(value) ? null : value;
    }

    /// <summary>Fills a single row's cell with a value only if it's blank; reports whether it filled.</summary>
    public static bool TryFillBlank(PoamUpdateItem item, string displayName, string? value)
    {
        ArgumentNullException.ThrowIfNull(item);
        var target = Targets.FirstOrDefault(t => string.Equals(t.DisplayName, displayName, StringComparison.OrdinalIgnoreCase));
        // Returns false for an unknown display name or a cell that is already filled. For
        // ScheduledCompletionDate it fills only Add rows. For a milestone field it fills every
        // blank milestone and returns true if any was filled.
        return target is not null && target.Fill(item, value!) > 0;
    }

    private static Target ItemField(string key, string displayName, Func<PoamUpdateDefaults, string?> defaultValue, Func<PoamUpdateItem, string?> get, Action<PoamUpdateItem, string> set, Func<PoamUpdateItem, bool>? appliesTo = null)
    {
        // With no predicate, the field applies to every row.
        bool Applies(PoamUpdateItem item) => appliesTo?.Invoke(item) ?? true;

        // Each function re-checks Applies, so a row the field does not apply to counts and changes
        // nothing in both the blank and differing paths.
        return new(key, displayName, defaultValue,
            item => Applies(item) && IsBlank(get(item)) ? 1 : 0,
            (item, value) =>
            {
                if (!Applies(item) || !IsBlank(get(item))) return 0;
                set(item, value);
                return 1;
            },
            (item, value) => Applies(item) && Differs(get(item), value) ? 1 : 0,
            (item, value) =>
            {
                if (!Applies(item) || !Differs(get(item), value)) return 0;
                set(item, value);
                return 1;
            });
    }

    /// <summary>
    /// Filling covers every milestone whose value is blank, but counting and replacing differing
    /// values covers only milestones with a blank Id. For example, with milestones A (Id "5", blank
    /// Status) and B (blank Id, Status "Ongoing") and a default of "Completed", the blank count is
    /// 1 (A) and the differing count is 1 (B).
    /// </summary>
    private static Target MilestoneField(string key, string displayName, Func<PoamUpdateDefaults, string?> defaultValue, Func<PoamUpdateMilestone, string?> get, Action<PoamUpdateMilestone, string> set) =>
        new(key, displayName, defaultValue,
            item => item.Milestones.Count(m => IsBlank(get(m))),
            (item, value) =>
            {
                var filled = 0;
                foreach (var m in item.Milestones)
                {
                    if (!IsBlank(get(m))) continue;
                    set(m, value);
                    filled++;
                }
                return filled;
            },
            (item, value) => item.Milestones.Count(m => IsBlank(m.Id) && Differs(get(m), value)),
            (item, value) =>
            {
                var changed = 0;
                foreach (var m in item.Milestones)
                {
                    // A milestone with a non-blank Id is skipped here even when its value differs.
                    if (!IsBlank(m.Id) || !Differs(get(m), value)) continue;
                    set(m, value);
                    changed++;
                }
                return changed;
            });
}
