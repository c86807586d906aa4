using System.Text.Json.Serialization;

namespace VelriLio.Maui.RemediationPlan.Models;

/// <summary>
/// One plan entry: what is being done about one vulnerability ID.
/// </summary>
public sealed class RemediationItem
{
    public string VulnId { get; set; } = "";
    public string Status { get; set; } = "";
    public string Action { get; set; } = "";
    public string Category { get; set; } = "";
    public string AssignedTo { get; set; } = "";
    public string Poc { get; set; } = "";
    public string Ecd { get; set; } = "";
    public string CompletedDate { get; set; } = "";
    public string Resources { get; set; } = "";
    public string Details { get; set; } = "";
    public string Mitigation { get; set; } = "";
    public string Comments { get; set; } = "";
    public string Title { get; set; } = "";
    public string Severity { get; set; } = "";
    public string Source { get; set; } = "";
    public string UpdatedBy { get; set; } = "";
    public DateTimeOffset? LastUpdatedUtc { get; set; }

    /// <summary>True when a mitigation is recorded; such an item is cleared rather than deleted.</summary>
    [JsonIgnore]
    public bool HasMitigation => !string.IsNullOrWhiteSpace(Mitigation);

    /// <summary>
    /// Clears status, action, category, assigned to, POC, dates, resources, details and comments;
    /// the mitigation, title, severity and source are kept.
    /// </summary>
    public void ClearRemediationFields()
    {
        Status = Action = Category = AssignedTo = Poc = Ecd = CompletedDate = "";
        Resources = Details = Comments = "";
    }
}
