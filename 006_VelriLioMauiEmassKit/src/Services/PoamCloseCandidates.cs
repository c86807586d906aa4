namespace VelriLio.Maui.EmassKit.Services;

using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Models;

/// <summary>
/// Finds POAM items whose underlying finding is remediated in a loaded checklist: matching
/// checks none of which is still "Open", or a complete absence from the scan when the item's
/// identification source is one that was loaded. Only "Ongoing" items (the export default)
/// are candidates. Absence depends on which checklists were loaded, so the candidate set must
/// be recomputed whenever those change, never cached from an earlier load.
/// </summary>
public static class PoamCloseCandidates {
  public static IReadOnlyList<PoamItem> Find(
    IEnumerable<PoamItem> poamItems,
    IReadOnlyList<ChecklistRuleRow> rows)
  {
    ArgumentNullException.ThrowIfNull(poamItems);
    // With no rows loaded every item would look absent, so nothing is returned.
    if (rows.Count == 0) return Array.Empty<PoamItem>();

    var index = new SecurityCheckIndex(rows);
    // Computed once per call and shared across items.
    var sources = ScanSources(rows);
    return poamItems.Where(i => IsFixed(i, index, sources)).ToList();
  }

  /// <summary>Distinct non-empty Source values present in the loaded rows: the set of
  /// scans currently available for absence comparison.</summary>
  public static HashSet<string> ScanSources(IReadOnlyList<ChecklistRuleRow> rows)
    => rows.Select(r => (r.Source ?? string.Empty).Trim())
      .Where(v => v.Length > 0)
      .ToHashSet(StringComparer.OrdinalIgnoreCase);

  public static bool IsFixed(PoamItem item, SecurityCheckIndex index, HashSet<string> scanSources) {
    // A null or blank status is not "Ongoing", so such items are skipped.
    if (!string.Equals(item.PoamStatus?.Trim(), "Ongoing", StringComparison.OrdinalIgnoreCase)) return false;
    if (string.IsNullOrWhiteSpace(item.SecurityChecks)) return false;

    var matches = index.Match(item.SecurityChecks);
    if (matches.Count > 0) {
      // Any matched row still "Open" blocks closing; the comparison is exact and case-sensitive,
      // unlike the status and source checks.
      return PoamCorrectionRules.CheckNotOpenInTestResults &&
             !matches.Any(m => m.Row.Status == "Open");
    }

    // No check-level match: absence only counts when the item's source was loaded.
    var source = (item.IdentificationSourceDetails ?? string.Empty).Trim();
    // The source must match a loaded Source value ignoring case; an empty source never counts, so
    // unsourced items are never closed by absence.
    return PoamCorrectionRules.CheckAbsentFromTestResults && source.Length > 0 && scanSources.Contains(source);
  }
}
