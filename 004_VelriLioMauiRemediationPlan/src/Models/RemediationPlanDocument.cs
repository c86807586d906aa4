namespace VelriLio.Maui.RemediationPlan.Models;

/// <summary>
/// One remediation plan file: its name, when it was last saved, and its items.
/// </summary>
public sealed class RemediationPlanDocument
{
    public string PlanName { get; set; } = "";
    public DateTimeOffset? ModifiedUtc { get; set; }
    public List<RemediationItem> Items { get; set; } = new();

    /// <summary>The item for this vulnerability ID, matched ignoring case, or null.</summary>
    public RemediationItem? FindItem(string vulnId) =>
        Items.FirstOrDefault(i => string.Equals(i.VulnId, vulnId, StringComparison.OrdinalIgnoreCase));
}
