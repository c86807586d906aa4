using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Builds TR candidate lists from each supported data source.
///
/// These are the source-specific candidate generators behind Build TR's add/merge
/// decision layer. They should stay focused on turning raw source data into candidate
/// rows that can then be compared against an existing results database.
/// </summary>
public static class TrCandidateBuilder
{
    /// <summary>
    /// Returns candidate findings whose AP-level status matches the selected value.
    /// When <paramref name="excludeInherited"/> is <c>true</c>, APs not found in
    /// <paramref name="loadedItems"/> are excluded (they have no s2ri/riai and
    /// cannot be submitted as local findings).
    /// </summary>
    public static List<TrCandidateItem> FromComplianceStatus(
        string status,
        IReadOnlyList<ApRuleStatus> ruleStatuses,
        IEnumerable<TestResultItem> loadedItems,
        bool excludeInherited)
    {
        // ComputeApStatuses receives the status too, yet its results are filtered again here, so
        // only APs whose computed status equals the selected value become candidates.
        IEnumerable<ApStatusComputer.ApStatus> matchedAps = ApStatusComputer
            .ComputeApStatuses(ruleStatuses, status)
            .Where(s => s.Status == status);

        Dictionary<string, TestResultItem> byAp = IndexByAp(loadedItems);

        List<TrCandidateItem> rows = [];
        foreach (ApStatusComputer.ApStatus ap in matchedAps)
        {
            // A miss leaves matched null; without the exclusion the AP is still emitted, with the
            // "No matching AP in TR Export" placeholders.
            byAp.TryGetValue(ap.Ap, out TestResultItem? matched);

            // A null match compares unequal to "Local", so APs absent from the loaded items are
            // dropped whenever inherited rows are excluded.
            if (excludeInherited && matched?.Inherited != "Local")
            {
                continue;
            }

            rows.Add(BuildCandidate(ap.Ap, matched, status, ap.Comment));
        }

        return rows;
    }

    /// <summary>
    /// Returns candidate findings derived from AP STIG offline entries.
    /// Frequency from the loaded item takes precedence over the offline entry value;
    /// falls back to the offline entry frequency when the AP is not in <paramref name="loadedItems"/>.
    /// </summary>
    public static List<TrCandidateItem> FromApOffline(
        IReadOnlyList<ApOfflineEntry> offlineEntries,
        IEnumerable<TestResultItem> loadedItems,
        bool excludeInherited)
    {
        Dictionary<string, TestResultItem> byAp = IndexByAp(loadedItems);

        List<TrCandidateItem> rows = [];
        foreach (ApOfflineEntry entry in offlineEntries)
        {
            // Blank AP keys cannot be matched or submitted, so they are skipped before lookup.
            if (string.IsNullOrWhiteSpace(entry.Ap))
                continue;

            byAp.TryGetValue(entry.Ap, out TestResultItem? matched);

            if (excludeInherited && matched?.Inherited != "Local")
            {
                continue;
            }

            TrCandidateItem candidate = BuildCandidate(entry.Ap, matched, entry.Status, entry.DefaultResult);
            // This overrides the frequency BuildCandidate copied, but DueForTest was already
            // computed from the loaded item's frequency only, so an offline-only frequency does
            // not affect it.
            candidate.Frequency = matched?.Frequency ?? entry.Frequency;
            rows.Add(candidate);
        }

        return rows;
    }

    /// <summary>
    /// Returns candidate findings derived from the TR Export's previous data.
    /// </summary>
    public static List<TrCandidateItem> FromPrevious(
        IEnumerable<TestResultItem> loadedItems,
        bool excludeInherited)
    {
        // Items without an AP acronym are skipped because the candidate is keyed by AP.
        return loadedItems
            .Where(item => item.ApAcronym is not null && (!excludeInherited || item.Inherited == "Local"))
            .Select(item =>
            {
                var candidate = BuildCandidate(
                    apAcronym: item.ApAcronym!,
                    item: item,
                    complianceStatus: item.PreviousComplianceStatus,
                    testResults: item.PreviousTestResults);

                // These overwrite nothing from BuildCandidate, which leaves DateTested and
                // TestedBy unset, so the previous test date and tester are carried forward.
                candidate.DateTested = item.PreviousDateTested;
                candidate.TestedBy = item.PreviousTestedBy;
                return candidate;
            })
            .ToList();
    }

    /// <summary>
    /// Returns candidate findings derived from a CSV result file.
    /// </summary>
    public static List<TrCandidateItem> FromCsv(
        IReadOnlyList<CsvResultRow> csvRows,
        IEnumerable<TestResultItem> loadedItems,
        bool excludeInherited)
    {
        Dictionary<string, TestResultItem> byAp = IndexByAp(loadedItems);

        List<TrCandidateItem> rows = [];
        foreach (CsvResultRow row in csvRows)
        {
            // Unlike the status and offline sources, CSV rows whose AP is not loaded are always
            // skipped, so matched is non-null below.
            if (!byAp.TryGetValue(row.ApAcronym, out TestResultItem? matched))
                continue;

            if (excludeInherited && matched.Inherited != "Local")
            {
                continue;
            }

            TrCandidateItem candidate = BuildCandidate(row.ApAcronym, matched, row.ComplianceStatus, row.TestResults);
            // A missing CSV date is stamped with the local time at build, so reruns give different
            // dates.
            candidate.DateTested = row.DateTested ?? DateTime.Now;
            candidate.TestedBy = row.TestedBy;
            rows.Add(candidate);
        }

        return rows;
    }

    /// <summary>
    /// One parsed CSV line; only the AP acronym is required.
    /// </summary>
    public sealed record CsvResultRow(
        string ApAcronym,
        string? ComplianceStatus,
        DateTime? DateTested,
        string? TestedBy,
        string? TestResults);

    // ------------------------------------------------------------------
    // Private helpers
    // ------------------------------------------------------------------

    private static Dictionary<string, TestResultItem> IndexByAp(IEnumerable<TestResultItem> items) =>
        items.Where(i => i.ApAcronym is not null)
             .GroupBy(i => i.ApAcronym!, StringComparer.Ordinal)
             .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

    /// <summary>
    /// Shared by all sources; control fields come from the loaded item, and status and results from
    /// the caller's source.
    /// </summary>
    private static TrCandidateItem BuildCandidate(
        string apAcronym,
        TestResultItem? item,
        string? complianceStatus,
        string? testResults)
    {
        // Due-for-test is always based on the loaded item's previous test date and frequency,
        // never on the new date from the source; with no item both are null.
        DateTime? lastTested = item?.PreviousDateTested;

        return new TrCandidateItem
        {
            ApAcronym = apAcronym,
            ControlFamily = item?.ControlFamily ?? "No matching AP in TR Export",
            ControlAcronym = item?.ControlAcronym ?? "No matching AP in TR Export",
            ControlInformation = item?.ControlInformation,
            ControlImplementationStatus = item?.ControlImplementationStatus,
            SecurityControlDesignation = item?.SecurityControlDesignation,
            ControlImplementationNarrative = item?.ControlImplementationNarrative,
            Cci = item?.Cci,
            CciDefinition = item?.CciDefinition,
            ImplementationGuidance = item?.ImplementationGuidance,
            AssessmentProcedures = item?.AssessmentProcedures,
            Inherited = item?.Inherited,
            RemoteInheritanceInstance = item?.RemoteInheritanceInstance,
            Frequency = item?.Frequency,
            ComplianceStatus = complianceStatus,
            TestResults = testResults,
            LastDateTested = lastTested,
            DueForTest = ApOfflineFileService.CalculateDueForTest(lastTested, item?.Frequency)
        };
    }
}
