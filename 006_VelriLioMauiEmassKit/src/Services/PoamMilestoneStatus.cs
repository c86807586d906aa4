using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// The milestone-date urgency rule.
///
/// An open item counts as expiring when its last milestone falls due within
/// the threshold (<see cref="ExpiringWithinDays"/>, 30 by default) and as
/// expired once its last milestone's date has passed.
/// </summary>
public static class PoamMilestoneStatus
{
    /// <summary>
    /// The default number of days before the last milestone at which an item
    /// counts as expiring.
    /// </summary>
    public const int DefaultExpiringWithinDays = 30;

    /// <summary>
    /// How close the last milestone must be before its item counts as
    /// expiring; settable at runtime.
    /// </summary>
    public static int ExpiringWithinDays { get; set; } = DefaultExpiringWithinDays;

    /// <summary>
    /// Whether an item with an upcoming due milestone counts as expiring at
    /// all (on by default). Off, open items are only classified as expired
    /// once their last milestone's date has passed.
    /// </summary>
    public static bool WarnBeforeDue { get; set; } = true;

    /// <summary>True when the item carries the open-status value.</summary>
    public static bool IsOpen(PoamItem? item)
        => string.Equals(item?.PoamStatus, "Ongoing", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Classifies an open item by its last milestone date: expired once the
    /// date has passed, expiring when it falls within
    /// <see cref="ExpiringWithinDays"/>, no-date when none is scheduled.
    /// Items that are not open are never urgent.
    /// </summary>
    public static MilestoneUrgency Classify(PoamItem? item, DateTime today)
    {
        // The parameter is nullable, but a null item throws ArgumentNullException.
        ArgumentNullException.ThrowIfNull(item);
        // Only a status of "Ongoing", in any letter case, counts as open. A null status is not
        // open.
        if (!IsOpen(item))
        {
            return MilestoneUrgency.None;
        }
        if (item.LastMilestoneDate is not { } last)
        {
            return MilestoneUrgency.NoDate;
        }
        // Time of day is dropped on both sides. For example, a last milestone at 08:00 on 3/10 and
        // today at 23:00 on 3/1 give 9.
        int days = (last.Date - today.Date).Days;
        if (days < 0)
        {
            return MilestoneUrgency.Expired;
        }
        // Due today (0) counts as expiring, not expired. The threshold is inclusive: with 30, an
        // item 30 days out is expiring and one 31 days out is not.
        return WarnBeforeDue && days <= ExpiringWithinDays ? MilestoneUrgency.Expiring : MilestoneUrgency.None;
    }

    /// <summary>
    /// The last scheduled milestone's date together with when it falls due or
    /// fell past, for a details sheet or a tooltip. Describes the missing
    /// milestones or dates when the item carries none.
    /// </summary>
    public static string Describe(PoamItem? item, DateTime today)
    {
        ArgumentNullException.ThrowIfNull(item);
        if (item.LastMilestoneDate is not { } last)
        {
            return item.Milestones.Count == 0 ? "No milestones" : "No milestone has a scheduled date";
        }
        // In a custom format "/" becomes the current culture's date separator.
        string dated = last.ToString("M/d/yyyy");
        if (!IsOpen(item))
        {
            // Closed items still show their date, with the status text as stored.
            return dated + " (item is " + item.PoamStatus + ")";
        }
        int days = (last.Date - today.Date).Days;
        // This wording ignores WarnBeforeDue and ExpiringWithinDays, so it can describe a distance
        // that Classify reports as None.
        return days switch
        {
            < 0 => dated + " — expired " + Plural(-days) + " ago",
            0 => dated + " — due today",
            _ => dated + " — " + Plural(days) + " away",
        };
    }

    private static string Plural(int days) => days == 1 ? "1 day" : $"{days} days";

    /// <summary>
    /// The open items whose last milestone falls due within
    /// <see cref="ExpiringWithinDays"/>, in load order.
    /// </summary>
    public static IReadOnlyList<PoamItem> Expiring(IEnumerable<PoamItem> items, DateTime today)
        => Where(items, today, MilestoneUrgency.Expiring);

    /// <summary>
    /// The open items whose last milestone has already passed, in load order.
    /// </summary>
    public static IReadOnlyList<PoamItem> Expired(IEnumerable<PoamItem> items, DateTime today)
        => Where(items, today, MilestoneUrgency.Expired);

    private static IReadOnlyList<PoamItem> Where(IEnumerable<PoamItem> items, DateTime today, MilestoneUrgency urgency)
    {
        ArgumentNullException.ThrowIfNull(items);
        // The result is a snapshot list. A null element makes Classify throw.
        return items.Where(i => Classify(i, today) == urgency).ToList();
    }
}
