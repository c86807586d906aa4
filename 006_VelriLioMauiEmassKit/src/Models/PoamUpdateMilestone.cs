/*
 * Holds one POA&M milestone. Id is a plain property, and the other fields become change-notifying
 * properties through the toolkit generator.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelriLio.Maui.EmassKit.Models;

public partial class PoamUpdateMilestone : ObservableObject
{
    public string Id { get; set; }

    [ObservableProperty]
    private string _description;

    [ObservableProperty]
    private string _status;

    [ObservableProperty]
    private string _statusComments;

    [ObservableProperty]
    private string _scheduledDate;

    [ObservableProperty]
    private string _completionDate;

    /// <summary>
    /// A shared, fixed list of five status labels. Nothing here limits Status to these values.
    /// </summary>
    public static readonly IReadOnlyList<string> StatusOptions =
        ["Open", "In Progress", "Delayed", "Completed", "Archived"];
}
