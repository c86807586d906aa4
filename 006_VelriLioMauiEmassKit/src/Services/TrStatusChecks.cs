using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Two checks run after a TR upload: (1) an AP where compliance flipped since last snapshot, and
/// (2) an AP whose POA&amp;M status disagrees with its compliance.
/// </summary>
public static class TrStatusChecks
{
    /// <summary>AP acronyms where the new compliance differs from the previous snapshot — zero API calls.</summary>
    public static List<string> ComplianceMismatches(IEnumerable<TestResultItem> items)
        => items.Where(item => !string.IsNullOrEmpty(item.ComplianceStatus)
                            && !string.IsNullOrEmpty(item.PreviousComplianceStatus)
                            && !string.Equals(item.ComplianceStatus, item.PreviousComplianceStatus, StringComparison.Ordinal))
                .Select(item => item.ApAcronym ?? string.Empty)
                .ToList();

    /// <summary>
    /// AP acronyms where the POA&amp;M disagrees with the previous compliance — "Ongoing" + Compliant
    /// or "Completed" + Non-Compliant. Silent no-op until the POA&amp;M has been loaded.
    /// </summary>
    public static List<string> PoamMismatches(IEnumerable<TestResultItem> items, PoamDataService poam)
    {
        // Without loaded POA&M data every item would look unmatched, so the check reports nothing
        // instead.
        if (!poam.HasData)
        {
            return [];
        }

        var poamByAp = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach ((string Acronym, string Status) in poam.EnumerateApStatuses())
        {
            // Only "Ongoing" (exact, case-insensitive) and anything starting with "Completed"
            // count; every other status is ignored.
            bool mismatched = string.Equals(Status, "Ongoing", StringComparison.OrdinalIgnoreCase);
            bool isCompleted = Status is not null && Status.StartsWith("Completed", StringComparison.OrdinalIgnoreCase);
            if (!mismatched && !isCompleted)
            {
                continue;
            }

            // Statuses are normalized so the later comparisons can use plain ordinal equality.
            string normalized = mismatched ? "Ongoing" : "Completed";
            // First occurrence wins, and Ongoing outranks Completed.
            if (!poamByAp.TryGetValue(Acronym, out string? existing) ||
                (normalized == "Ongoing" && existing != "Ongoing"))
            {
                poamByAp[Acronym] = normalized;
            }
        }

        // The comparison uses the previous compliance status, not the newly uploaded one, and
        // matches exact casing.
        return items.Where(item => item.ApAcronym is not null && poamByAp.TryGetValue(item.ApAcronym, out string? poamStatus)
                                    && ((item.PreviousComplianceStatus == "Compliant" && poamStatus == "Ongoing")
                                        || (item.PreviousComplianceStatus == "Non-Compliant" && poamStatus == "Completed")))
                    .Select(item => item.ApAcronym!)
                    .ToList();
    }
}
