using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// What kind of change one field carries.
/// </summary>
public enum PoamChangeKind
{
    /// <summary>Added to an item the eMASS export did not have.</summary>
    Added,

    /// <summary>Changed to a different non-blank value.</summary>
    Modified,

    /// <summary>A non-blank value cleared to nothing.</summary>
    Cleared,

    /// <summary>A milestone added alongside the export's own.</summary>
    MilestoneAdded,

    /// <summary>A milestone row the export had is gone.</summary>
    MilestoneRemoved
}

/// <summary>
/// One field of one item that differs from its eMASS baseline.
/// </summary>
/// <param name="Field">The friendly field name for display.</param>
/// <param name="Before">The baseline value; blank for an added item.</param>
/// <param name="After">The current value.</param>
public sealed record PoamFieldChange(
    PoamUpdateItem Item,
    string Field,
    string? Before,
    string? After,
    PoamChangeKind Kind)
{
    /// <summary>
    /// Identifies the row: the API item ID once eMASS has assigned one,
    /// otherwise its security checks.
    /// </summary>
    public string ItemLabel => string.IsNullOrWhiteSpace(Item.PoamItemId)
        ? Item.SecurityChecks ?? "(new)"
        : Item.PoamItemId!;

    /// <summary>
    /// Modified, and any kind not listed, falls through to "Changed".
    /// </summary>
    public string KindDisplay => Kind switch
    {
        PoamChangeKind.Added => "Added",
        PoamChangeKind.Cleared => "Cleared",
        PoamChangeKind.MilestoneAdded => "Milestone added",
        PoamChangeKind.MilestoneRemoved => "Milestone removed",
        _ => "Changed"
    };
}

/// <summary>
/// Compares a working set against its baselines.
/// </summary>
public static class PoamUpdateDiff
{
    /// <summary>
    /// Every field where an item differs from its baseline, milestones
    /// included.  An item with no baseline was added locally, so every field
    /// that has any value at all counts.
    ///
    /// Comparison is on the canonical form, not the raw strings: CRLF against
    /// LF and trailing whitespace are not edits anyone made.
    /// </summary>
    public static IReadOnlyList<PoamFieldChange> Compare(PoamUpdateItem item)
    {
        ArgumentNullException.ThrowIfNull(item);

        var changes = new List<PoamFieldChange>();
        var baseline = item.Baseline;

        if (baseline is null)
        {
            foreach (var field in PoamUpdateFields.All)
            {
                var after = field.Get(item);
                if (!IsBlank(after))
                {
                    changes.Add(new PoamFieldChange(item, field.DisplayName, null, after, PoamChangeKind.Added));
                }
            }

            foreach (var milestone in item.Milestones)
            {
                changes.Add(MilestoneAdded(item, milestone));
            }

            return changes;
        }

        foreach (var field in PoamUpdateFields.All)
        {
            // A field missing from the baseline dictionary is never reported, even when the item
            // now has a value for it.
            if (!baseline.Fields.TryGetValue(field.Key, out var before))
            {
                continue;
            }

            var after = field.Get(item);
            if (Same(before, after))
            {
                continue;
            }

            // The host list is compared as a set, so an edit that changed
            // nothing but the order, spacing, or case of the same hosts is
            // not an edit at all.
            if (field.Key == nameof(PoamUpdateItem.DevicesAffected) && SameHosts(before, after))
            {
                continue;
            }

            // The raw before and after are reported, not their canonical forms, so the display
            // shows what was actually stored.
            changes.Add(new PoamFieldChange(item, field.DisplayName, before, after, KindOf(before, after)));
        }

        // Milestone changes always follow field changes, which keeps the form order that
        // DescribeChangedFields relies on.
        changes.AddRange(CompareMilestones(item, baseline));
        return changes;
    }

    /// <summary>Whether an item differs from its baseline in any way.</summary>
    public static bool HasChanges(PoamUpdateItem item) => Compare(item).Count > 0;

    /// <summary>
    /// A short status for a row: "New item", "No changes", or "3 changes".
    /// </summary>
    public static string Summarize(PoamUpdateItem item)
    {
        ArgumentNullException.ThrowIfNull(item);

        // An item without a baseline reports "New item" without running the comparison, so its
        // field count is never shown.
        if (item.Baseline is null)
        {
            return "New item";
        }

        var count = Compare(item).Count;
        return count switch
        {
            0 => "No changes",
            1 => "1 change",
            _ => $"{count} changes"
        };
    }

    /// <summary>
    /// Comma-separated friendly names of the changed fields, in form order.
    /// </summary>
    public static string DescribeChangedFields(PoamUpdateItem item)
    {
        ArgumentNullException.ThrowIfNull(item);

        // Added items get an empty description rather than a list of every filled field.
        if (item.Baseline is null)
        {
            return string.Empty;
        }

        // Distinct collapses repeated names, such as several changes to the same milestone field,
        // into one entry.
        var fields = Compare(item)
            .Select(change => change.Field)
            .Distinct();

        return string.Join(", ", fields);
    }

    /// <summary>
    /// Every field that changed across the whole working set.
    /// </summary>
    public static IReadOnlyList<PoamFieldChange> CompareAll(IEnumerable<PoamUpdateItem> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        return items.SelectMany(Compare).ToList();
    }

    private static IEnumerable<PoamFieldChange> CompareMilestones(
        PoamUpdateItem item,
        PoamUpdateBaseline baseline)
    {
        var changes = new List<PoamFieldChange>();
        // Exported milestones without an ID cannot be matched, so they are left out and never
        // reported as removed. A duplicate ID, compared ignoring case, makes ToDictionary throw.
        var exported = baseline.Milestones
            .Where(m => !IsBlank(m.Id))
            .ToDictionary(m => m.Id!, StringComparer.OrdinalIgnoreCase);

        // A row sitting at the same position proves nothing about identity,
        // so the API ID is the only match.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var milestone in item.Milestones)
        {
            // A local milestone with no ID, or an ID the export lacks, counts as added even if it
            // copies an exported row.
            if (IsBlank(milestone.Id) || !exported.TryGetValue(milestone.Id!, out var snapshot))
            {
                changes.Add(MilestoneAdded(item, milestone));
                continue;
            }

            seen.Add(milestone.Id!);

            foreach (var field in PoamUpdateFields.MilestoneFields)
            {
                var before = field.GetSnapshot(snapshot);
                var after = field.Get(milestone);
                if (Same(before, after))
                {
                    continue;
                }

                changes.Add(new PoamFieldChange(
                    item,
                    $"Milestone {milestone.Id} · {field.DisplayName}",
                    before,
                    after,
                    KindOf(before, after)));
            }
        }

        // Whatever exported ID was not matched by a local milestone is reported as removed, with
        // its description as the before value.
        foreach (var (id, snapshot) in exported.Where(e => !seen.Contains(e.Key)))
        {
            changes.Add(new PoamFieldChange(
                item,
                $"Milestone {id}",
                snapshot.Description,
                null,
                PoamChangeKind.MilestoneRemoved));
        }

        return changes;
    }

    private static PoamFieldChange MilestoneAdded(PoamUpdateItem item, PoamUpdateMilestone milestone)
        => new(
            item,
            $"Milestone {(IsBlank(milestone.Id) ? "(new)" : milestone.Id)}",
            null,
            Describe(milestone),
            PoamChangeKind.MilestoneAdded);

    private static string Describe(PoamUpdateMilestone milestone)
    {
        var parts = new List<string>();

        if (!IsBlank(milestone.Description))
        {
            // Only the description is trimmed; status and date appear as stored. A milestone with
            // all three blank gives an empty string.
            parts.Add(milestone.Description!.Trim());
        }

        if (!IsBlank(milestone.Status))
        {
            parts.Add($"[{milestone.Status}]");
        }

        if (!IsBlank(milestone.ScheduledDate))
        {
            parts.Add($"due {milestone.ScheduledDate}");
        }

        return string.Join(" ", parts);
    }

    private static bool Same(string? before, string? after)
    {
        // Null, empty and whitespace-only count as equal, so clearing whitespace is not a change.
        if (IsBlank(before) && IsBlank(after))
        {
            return true;
        }

        // Ordinal comparison keeps case changes as real edits; only line endings and trailing
        // whitespace are forgiven. For example, "Fix\r\n" against "Fix" is the same, and "fix"
        // against "Fix" is not.
        return string.Equals(Canonical(before), Canonical(after), StringComparison.Ordinal);
    }

    /// <summary>
    /// Line endings folded to LF, trailing whitespace dropped, and the ends
    /// trimmed.  Interior blank lines are left alone, because a paragraph
    /// break is content and removing one is a real change.
    /// </summary>
    public static string Canonical(string? value)
        => string.Join("\n", (value ?? string.Empty)
            .Replace("\r\n", "\n")
            .Replace('\r', '\n')
            .Split('\n')
            .Select(line => line.TrimEnd()))
            .Trim();

    /// <summary>
    /// Whether two comma-separated host lists name the same hosts, ignoring
    /// order, spacing, and case.
    /// </summary>
    public static bool SameHosts(string? before, string? after)
        => Hosts(before).SetEquals(Hosts(after));

    /// <summary>
    /// Commas, semicolons and line breaks all separate hosts, and empty entries are dropped, so
    /// "a,,b;" yields two hosts.
    /// </summary>
    internal static HashSet<string> Hosts(string? value)
        => (value ?? string.Empty)
            .Split([',', ';', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Blank before means Added even for an existing item, and a non-blank to blank change means
    /// Cleared.
    /// </summary>
    private static PoamChangeKind KindOf(string? before, string? after)
        => IsBlank(before)
            ? PoamChangeKind.Added
            : IsBlank(after) ? PoamChangeKind.Cleared : PoamChangeKind.Modified;

    private static bool IsBlank(string? value) => string.IsNullOrWhiteSpace(value);
}
