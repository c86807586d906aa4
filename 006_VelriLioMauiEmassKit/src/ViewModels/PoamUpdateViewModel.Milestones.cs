using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>
/// One milestone plus what put it in the list: downloaded from eMASS (it has an ID) or new in this update.
/// </summary>
public sealed class MilestoneCard
{
    public MilestoneCard(int number, PoamUpdateMilestone milestone)
    {
        Milestone = milestone;
        // The number is supplied by the caller, so the title follows list position, not the
        // milestone's ID.
        Title = $"Milestone {number}";
        // A blank or whitespace-only ID counts as new, not as downloaded.
        Origin = string.IsNullOrWhiteSpace(milestone.Id) ? "New in this update" : $"In eMASS (ID {milestone.Id})";
    }

    public PoamUpdateMilestone Milestone { get; }
    public string Title { get; }
    public string Origin { get; }
}
