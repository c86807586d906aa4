using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>One problem found with an item's controls/APs, with an optional proposed replacement.</summary>
public sealed record ControlIssue(ControlRule Rule, string Message, string? ProposedControlsAps = null);

/// <summary>
/// The fields the control rules read, in one shape over POA&amp;M items and update items.
/// </summary>
public sealed record ControlRuleRow(string? SecurityChecks, string? ControlsAps, string? RawSeverity, bool IsOpen)
{
    public static ControlRuleRow From(PoamItem item) =>
        new(item.SecurityChecks, item.ControlsAps, item.RawSeverity, PoamItemStatus.IsOpen(item));

    public static ControlRuleRow From(PoamUpdateItem item) =>
        new(item.SecurityChecks, item.ControlsAps, item.RawSeverity, PoamItemStatus.IsOpen(item));
}

/// <summary>What the open checklist rows matching a finding's security checks say about it.</summary>
/// <remarks>
/// <list type="bullet">
/// <item>
///  a vendor patch exists when any open row says so, and does not when every open row says none exists
/// </item>
/// <item>
///  the product is unsupported when any open row says so, and supported when every open row says it is
/// </item>
/// <item>
///  extended support applies when any checklist row on one of those rows' hosts carries a
///  vulnerability id from the extended-support list
/// </item>
/// </list>
/// Anything else stays unknown.
/// </remarks>
public sealed record FindingFacts(bool? HasVendorPatch, bool? UnsupportedByVendor, bool ExtendedSupport)
{
    public static readonly FindingFacts Unknown = new(null, null, false);

    public static FindingFacts For(string? securityChecks, SecurityCheckIndex index,
        IReadOnlyList<ChecklistRuleRow> allRows)
    {
        if (string.IsNullOrWhiteSpace(securityChecks))
        {
            return Unknown;
        }

        // Only rows whose status is exactly "Open" count. Closed or differently cased statuses
        // leave the facts unknown.
        var rows = index.Match(securityChecks).Select(m => m.Row).Where(r => r.Status == "Open").ToList();
        if (rows.Count == 0)
        {
            return Unknown;
        }

        // Blank hostnames are dropped, so rows without a host never tie a finding to an
        // extended-support row.
        var hosts = rows.Select(r => (r.Hostname ?? string.Empty).Trim())
                        .Where(h => h.Length > 0).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The extended-support list is checked for emptiness first, so an empty list skips
        // scanning all checklist rows. A row counts only when its vulnerability id is on the list
        // and its host is one of the open matched rows' hosts, both compared ignoring case.
        var extended = PoamCorrectionRules.ExtendedSupportIds.Count > 0 && allRows.Any(r =>
            PoamCorrectionRules.ExtendedSupportIds.Contains((r.VulnId ?? string.Empty).Trim(), StringComparer.OrdinalIgnoreCase)
            && hosts.Contains((r.Hostname ?? string.Empty).Trim()));

        return new FindingFacts(
            Fold(rows.Select(r => r.HasVendorPatch)),
            Fold(rows.Select(r => r.UnsupportedByVendor)),
            extended);

        // A null from any row blocks a false result but not a true one. For example, (null, false)
        // folds to unknown, while (null, true) folds to true.
        static bool? Fold(IEnumerable<bool?> values)
        {
            var known = values.ToList();
            if (known.Any(v => v == true)) { return true; }
            return known.Count > 0 && known.All(v => v == false) ? false : null;
        }
    }
}

/// <summary>Checks the controls/APs listed on POA&amp;M items.</summary>
public static class PoamControlRules
{
    public static IReadOnlyList<ControlIssue> CheckRow(ControlRuleRow row)
    {
        ArgumentNullException.ThrowIfNull(row);
        var issues = new List<ControlIssue>();
        var entries = PoamControlFormat.Entries(row.ControlsAps);

        var invalid = entries.Where(e => !PoamControlFormat.IsControlOrAp(e)).ToList();
        if (invalid.Count > 0)
        {
            issues.Add(new ControlIssue(ControlRule.InvalidEntry,
                $"{Quoted(invalid)} {(invalid.Count == 1 ? "is" : "are")} not a control or AP"));
        }

        // Malformed entries are reported even on closed items. The AP check and all fact-based
        // checks run only on open items.
        if (!row.IsOpen)
        {
            return issues;
        }

        if (PoamCorrectionRules.CheckControlIsAp)
        {
            var mapped = PoamCorrectionRules.KnownAps.Count > 0;
            // With a CCI mapping loaded, every well-formed entry not in it is flagged. Without
            // one, only bare controls are flagged.
            var wrong = entries.Where(PoamControlFormat.IsControlOrAp)
                .Where(e => mapped ? !PoamCorrectionRules.IsKnownAp(e) : PoamControlFormat.IsBareControl(e)).ToList();
            if (wrong.Count > 0)
            {
                issues.Add(new ControlIssue(ControlRule.ControlIsAp, mapped
                    ? $"{string.Join(", ", wrong)} {(wrong.Count == 1 ? "is not an AP" : "are not APs")} in the CCI mapping (an AP reads like SI-02a)"
                    : $"{string.Join(", ", wrong)} {(wrong.Count == 1 ? "is a control" : "are controls")}, not an assessment procedure (e.g. SI-02a)"));
            }
        }

        return issues;
    }

    private static string Quoted(IEnumerable<string> values) => string.Join(", ", values.Select(v => $"\"{v}\""));

    /// <summary>
    /// Runs the row checks, then, for an open row, the checks that depend on the finding's facts.
    /// Other open rows of the same finding count toward covering an unsupported product.
    /// </summary>
    public static IReadOnlyList<ControlIssue> Check(ControlRuleRow row, FindingFacts facts,
        IEnumerable<ControlRuleRow> sameFinding)
    {
        ArgumentNullException.ThrowIfNull(row);
        ArgumentNullException.ThrowIfNull(facts);

        var issues = new List<ControlIssue>(CheckRow(row));
        if (!row.IsOpen)
        {
            return issues;
        }

        if (PoamCorrectionRules.CheckPatchControls && facts.HasVendorPatch == true)
        {
            var missing = PoamCorrectionRules.PatchControls
                .Where(group => !PoamControlFormat.ListsAny(row.ControlsAps, group))
                .Select(group => group[0]).ToList();
            if (missing.Count > 0)
            {
                var options = string.Join(" and ", PoamCorrectionRules.PatchControls.Select(g => g[0]));
                // The proposal keeps the existing list, trimmed, and appends the missing entries
                // with "; ". For example, "AC-02a" plus a missing P becomes "AC-02a; P". A blank
                // list yields just the missing entries.
                var proposed = string.Join("; ", new[] { row.ControlsAps?.Trim() }.Concat(missing)
                    .Where(v => !string.IsNullOrWhiteSpace(v)));
                issues.Add(new ControlIssue(ControlRule.PatchControls,
                    $"A missing patch maps to {options}; this item lacks {string.Join(", ", missing)}", proposed));
            }
        }

        if (PoamCorrectionRules.CheckUnsupportedControls && facts.UnsupportedByVendor == true
            && PoamCorrectionRules.UnsupportedControls.Count > 0)
        {
            var unsupported = PoamCorrectionRules.UnsupportedControls;
            // Extended support replaces the coverage check with a manual-review note, so a covered
            // item still gets the note.
            if (facts.ExtendedSupport)
            {
                issues.Add(new ControlIssue(ControlRule.ExtendedSupport,
                    "Unsupported, but the host reports extended support (ESU). "
                    + "How extended support should appear on the POA&M is your program's call; review by hand"));
            }
            else
            {
                // The item itself counts toward coverage. Closed items of the same finding never
                // do.
                var covered = sameFinding.Where(r => r.IsOpen)
                    .Prepend(row)
                    .Any(r => PoamControlFormat.ListsAny(r.ControlsAps, unsupported));
                if (!covered)
                {
                    issues.Add(new ControlIssue(ControlRule.UnsupportedControls,
                        $"Unsupported software or hardware needs an open entry against {unsupported[0]}"));
                }
            }
        }

        return issues;
    }

    public static string Describe(IEnumerable<ControlIssue> issues) =>
        string.Join(Environment.NewLine, issues.Select(i => i.Message));

    /// <summary>
    /// Checks every item. Without checklist rows only the row checks run; otherwise each item is
    /// checked against its finding's facts, with the other items here and in
    /// <paramref name="alsoOnPoam"/> that share its finding.
    /// </summary>
    public static Dictionary<T, IReadOnlyList<ControlIssue>> CheckAll<T>(IReadOnlyList<T> items,
        Func<T, ControlRuleRow> toRow, IReadOnlyList<ChecklistRuleRow> checklistRows,
        IEnumerable<ControlRuleRow>? alsoOnPoam = null)
    {
        var result = new Dictionary<T, IReadOnlyList<ControlIssue>>();
        // Without checklist rows no index is built, and every item gets only the row checks.
        var index = checklistRows.Count > 0 ? new SecurityCheckIndex(checklistRows) : null;
        var rows = items.Select(toRow).ToList();
        var others = (alsoOnPoam ?? Array.Empty<ControlRuleRow>()).ToList();
        for (var i = 0; i < items.Count; i++)
        {
            var row = rows[i];
            if (index is null)
            {
                result[items[i]] = CheckRow(row);
                continue;
            }

            var facts = FindingFacts.For(row.SecurityChecks, index, checklistRows);
            var key = FindingKey(row.SecurityChecks, index);
            // An item whose checks match nothing has no finding key and is checked without
            // siblings.
            var sameFinding = (key is null
                ? Array.Empty<ControlRuleRow>()
                : rows.Where((r, j) => j != i && FindingKey(r.SecurityChecks, index) == key)
                    .Concat(others.Where(r => FindingKey(r.SecurityChecks, index) == key)))
                .ToList();
            result[items[i]] = Check(row, facts, sameFinding);
        }
        return result;
    }

    /// <summary>
    /// The first matched checklist row's vulnerability id (else its rule id, else the security checks),
    /// upper-cased; null when nothing matches.
    /// </summary>
    private static string? FindingKey(string? securityChecks, SecurityCheckIndex index)
    {
        if (string.IsNullOrWhiteSpace(securityChecks))
        {
            return null;
        }
        var matches = index.Match(securityChecks);
        if (matches.Count == 0)
        {
            return null;
        }

        var row = matches[0].Row;
        // Upper-casing lets keys that differ only in case group together. When both ids are
        // missing, the raw security checks string becomes the key.
        return (row.VulnId ?? row.RuleId ?? securityChecks).Trim().ToUpperInvariant();
    }
}
