/*
 * Holds one POA&M milestone row as plain nullable strings, with dates kept as text and nothing
 * parsed or validated here.
 */
namespace VelriLio.Maui.EmassKit.Models;

/// <summary>One POA&amp;M milestone row.</summary>
public sealed class PoamMilestone
{
    public string? Id { get; set; }
    public string? Description { get; set; }
    public string? Status { get; set; }
    public string? StatusComments { get; set; }
    public string? ScheduledDate { get; set; }
    public string? CompletionDate { get; set; }
}
