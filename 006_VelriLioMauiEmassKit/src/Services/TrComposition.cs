using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Accumulates staged AP entries (compliant and non-compliant per AP) and builds the final
/// post-prioritization entries for TR POA&amp;M Import.
/// </summary>
public sealed class TrComposition
{
    /// <summary>
    /// Fitting compares the sum of the staged Test Results text per AP against this value;
    /// prepend/append text added in BuildEntries is not part of that sum.
    /// </summary>
    public int CharacterLimit { get; set; } = 4000;

    private readonly List<TrSourceEntry> _staged = new();
    public IReadOnlyList<TrSourceEntry> StagedEntries => _staged;

    public void Clear() => _staged.Clear();

    /// <summary>
    /// Removes every staged source entry for the given AP.
    /// </summary>
    public void RemoveAp(string apAcronym) => _staged.RemoveAll(x => x.ApAcronym == apAcronym);

    /// <summary>
    /// Adds (or refreshes) the source list(s) produced for the AP by a generation pass, replacing any
    /// prior entry from the same source so a re-generation updates cleanly. Then fits each touched AP
    /// to the character limit.
    /// </summary>
    public void AddOrReplace(string source, IEnumerable<TrCandidateItem> records,
        IReadOnlyList<ApRuleStatus> ruleStatuses, PriorityConfig config)
    {
        var touched = new List<string>();
        foreach (var record in records)
        {
            if (string.IsNullOrWhiteSpace(record.ApAcronym)) continue;
            // Removing inside the loop means a later record for the same AP and source replaces an
            // earlier one from the same batch, so only the last is kept.
            _staged.RemoveAll(x => x.ApAcronym == record.ApAcronym && x.Source == source);
            _staged.Add(new TrSourceEntry
            {
                ApAcronym = record.ApAcronym,
                Source = source,
                Status = record.ComplianceStatus,
                TestResult = record.TestResults ?? string.Empty
            });
            touched.Add(record.ApAcronym);
        }

        // Each AP is fitted once per batch, after all its records are staged, so the fit sees the
        // final totals.
        foreach (var ap in touched.Distinct())
            FitToCharacterLimit(ap, ruleStatuses, config);
    }

    /// <summary>
    /// Re-fits every staged AP against the current rule statuses.
    /// When an AP is under the limit, its Non-Compliant and Compliant rows are regenerated with the
    /// full limit as budget; afterwards the AP is fitted to the limit, Compliant rows first and
    /// Non-Compliant rows only if still over.
    /// </summary>
    public void Recalculate(IReadOnlyList<ApRuleStatus> ruleStatuses, PriorityConfig config)
    {
        // ToList snapshots the AP list before any rows are rewritten.
        foreach (var ap in _staged.Select(x => x.ApAcronym).Distinct().ToList())
        {
            // Under the limit: regenerate the existing rows with the full budget.
            if (TotalLengthFor(ap) < CharacterLimit)
            {
                EditRowsToFit(ap, "Non-Compliant - Technical", CharacterLimit, ruleStatuses);
                EditRowsToFit(ap, "Compliant - Technical", CharacterLimit, ruleStatuses);
            }

            // Over the limit: shorten Compliant rows first, Non-Compliant only if still over.
            FitToCharacterLimit(ap, ruleStatuses, config);
        }
    }

    private int TotalLengthFor(string ap) =>
        _staged.Where(x => x.ApAcronym == ap).Sum(x => x.TestResult.Length);

    private void FitToCharacterLimit(string ap, IReadOnlyList<ApRuleStatus> ruleStatuses,
        PriorityConfig config)
    {
        if (TotalLengthFor(ap) <= CharacterLimit) return;
        // Compliant text is shortened first so Non-Compliant detail is kept whenever cutting the
        // Compliant rows is enough.
        EditRowsToFit(ap, "Compliant - Technical", AvailableBudgetFor(ap, "Compliant - Technical", config), ruleStatuses);
        if (TotalLengthFor(ap) > CharacterLimit)
            EditRowsToFit(ap, "Non-Compliant - Technical", AvailableBudgetFor(ap, "Non-Compliant - Technical", config), ruleStatuses);
    }

    /// <summary>
    /// The budget for this source group's Test Results text: the character limit less the text of
    /// the AP's other staged sources, plus the prepend/append text configured for this source.
    /// Never less than 1.
    /// </summary>
    private int AvailableBudgetFor(string ap, string source, PriorityConfig config)
    {
        var othersTotal = TotalLengthFor(ap);
        var mine = _staged.Where(x => x.ApAcronym == ap && x.Source == source)
            .Sum(x => x.TestResult.Length);
        var marks = config.PriorityItems.Where(p => p.Priority == source)
            .Sum(p => (p.PrependText?.Length ?? 0) + (p.AppendText?.Length ?? 0));
        // The AP total minus this source's own text gives the other sources' share. Example: limit
        // 4000, AP total 4600, this source 1000, marks 20 gives 4000 - 3600 + 20 = 420.
        var budget = CharacterLimit - (othersTotal - mine) + marks;
        // The floor of 1 keeps the budget positive even when other sources alone exceed the limit;
        // the sizing ladder then falls to the limit notice.
        return budget < 1 ? 1 : budget;
    }

    /// <summary>
    /// Rewrites the staged test results of one source/AP list with text generated to fit the budget.
    /// Stops as soon as the AP total fits.
    /// </summary>
    private void EditRowsToFit(string ap, string source, int budget, IReadOnlyList<ApRuleStatus> ruleStatuses)
    {
        var rows = _staged.Where(x => x.ApAcronym == ap && x.Source == source).ToList();
        if (rows.Count == 0) return;

        // Any source other than the Compliant one is matched against failing rules.
        var targetStatus = source == "Compliant - Technical"
            ? RuleComplianceStatus.Passes : RuleComplianceStatus.Fails;
        var stigGroups = ruleStatuses
            .Where(s => s.ApAcronym == ap && s.Status == targetStatus)
            .GroupBy(s => s.StigId)
            .ToList();

        foreach (var row in rows)
        {
            // Every row of the list gets the same generated text, built from all of the AP's rule
            // statuses with the matching status, not from that row's own earlier text.
            row.TestResult = GenerateTestResult(stigGroups, budget);
            // Stops at the first row that brings the AP within the limit; later rows keep their
            // earlier text.
            if (TotalLengthFor(ap) <= CharacterLimit) return;
        }
    }

    /// <summary>
    /// Sizing ladder, descending until the result fits the budget
    /// (full list with definitions → STIG-grouped rule IDs → STIG IDs only → limit notice). Pure.
    /// </summary>
    internal static string GenerateTestResult(
        IReadOnlyList<IGrouping<string, ApRuleStatus>> stigGroups, int budget)
    {
        // Tier 1: full format (rule IDs, STIG IDs, failures and definitions).
        var lines = stigGroups.SelectMany(g => g)
            .Select(r => $"{r.RuleId} ({r.StigId}) {r.FailureSummary} - {r.Title}").ToList();
        // With no groups the result is empty, which fits any budget.
        var result = string.Join("; ", lines);

        if (result.Length > budget)
        {
            // Tier 2: rule IDs only (definitions dropped), still grouped by STIG.
            lines = stigGroups.Select(g => g.Key + " - " + string.Join(", ", g.Select(r => r.RuleId).Distinct())).ToList();
            result = string.Join("; ", lines);
        }

        if (result.Length > budget)
        {
            // Tier 3: STIG IDs only.
            result = "STIGs: " + string.Join(", ", stigGroups.Select(g => g.Key).Distinct());
        }

        if (result.Length > budget)
        {
            // The list cannot fit.
            result = "Unable to list all items as this would exceed eMASS character limits.";
        }

        return result;
    }

    public List<TrImportEntry> BuildEntries(
        IEnumerable<TestResultItem> loadedItems,
        PriorityConfig config,
        string? testedBy,
        DateTime? dateTested)
    {
        // Only the first loaded item per AP supplies the control fields; the lookup is
        // case-sensitive.
        var ruleLookup = loadedItems
            .Where(i => i.ApAcronym != null)
            .GroupBy(i => i.ApAcronym!, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

        var result = new List<TrImportEntry>();

        foreach (var group in _staged.GroupBy(x => x.ApAcronym))
        {
            var entry = new TrImportEntry { ApAcronym = group.Key };

            // An AP with no loaded item still produces a row, with the control fields left unset.
            if (ruleLookup.TryGetValue(group.Key, out var rule))
            {
                entry.ControlAcronym = rule.ControlAcronym;
                entry.ControlInformation = rule.ControlInformation;
                entry.ControlImplementationStatus = rule.ControlImplementationStatus;
                entry.SecurityControlDesignation = rule.SecurityControlDesignation;
                entry.ControlImplementationNarrative = rule.ControlImplementationNarrative;
                entry.Cci = rule.Cci;
                entry.CciDefinition = rule.CciDefinition;
                entry.ImplementationGuidance = rule.ImplementationGuidance;
                entry.AssessmentProcedures = rule.AssessmentProcedures;
                entry.Inherited = rule.Inherited;
                entry.RemoteInheritanceInstance = rule.RemoteInheritanceInstance;
                entry.Frequency = rule.Frequency;
                entry.DueForTest = rule.DueForTest;
                // The export's previous test date becomes the last tested date on the import row.
                entry.LastDateTested = rule.PreviousDateTested;
            }

            var testResult = string.Empty;
            string compliance = "Compliant";
            bool isFirst = true;

            foreach (var priorityItem in config.PriorityItems)
            {
                foreach (var src in group.Where(x => x.Source == priorityItem.Priority))
                {
                    // Once any source has been appended, priority items flagged
                    // ExcludeWhenSecondary are skipped, so the order of PriorityItems decides
                    // which source comes first.
                    if (!isFirst && priorityItem.ExcludeWhenSecondary)
                        continue;

                    testResult += $"{priorityItem.PrependText} {src.TestResult} {priorityItem.AppendText} ";
                    if (priorityItem.AddLineBreak)
                        testResult += "\r\n";

                    // One appended Non-Compliant source makes the whole AP Non-Compliant; skipped
                    // sources do not affect the status.
                    if (src.Status == "Non-Compliant") compliance = "Non-Compliant";
                    isFirst = false;
                }
            }

            entry.TestedBy = testedBy;
            entry.DateTested = dateTested;
            // Trim drops the padding spaces and the trailing line break left by empty prepend or
            // append text.
            entry.TestResults = testResult.Trim();
            entry.ComplianceStatus = compliance;
            // The count covers the prepend and append text, so it can exceed the staged total used
            // for fitting.
            entry.CharacterCount = entry.TestResults.Length;

            result.Add(entry);
        }

        return result;
    }
}
