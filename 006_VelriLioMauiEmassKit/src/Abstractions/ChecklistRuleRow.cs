namespace VelriLio.Maui.EmassKit.Abstractions;

/// <summary>
/// A rule's assessment data plus its cAT decision, as the Add Assets
/// checklist importer emits it.
/// </summary>
public sealed record ChecklistRuleRow
{
    /// <summary>The checklist's V-#### identifier.</summary>
    public string? VulnId { get; init; }

    /// <summary>The rule's identifier.</summary>
    public string? RuleId { get; init; }

    /// <summary>The checklist's legacy vulnerability identifier.</summary>
    public string? LegacyVulnId { get; init; }

    /// <summary>The checklist's legacy rule identifier.</summary>
    public string? LegacyRuleId { get; init; }

    /// <summary>The STIG ID.</summary>
    public string? StigId { get; init; }

    /// <summary>Who supplied the row.</summary>
    public string? Source { get; init; }

    /// <summary>The rule's title.</summary>
    public string? Title { get; init; }

    /// <summary>The checklist status exactly as stored, such as "Open", "NotAFinding", or "Not_Applicable".</summary>
    public string? Status { get; init; }

    /// <summary>high, medium, or low.</summary>
    public string? Severity { get; init; }

    /// <summary>The assigned NIST 800-53 control.</summary>
    public string? Control { get; init; }

    /// <summary>The rule's CCI, when the checklist carries one.</summary>
    public string? Cci { get; init; }

    /// <summary>The 800-53 Rev. 4 AP number.</summary>
    public string? Ap { get; init; }

    /// <summary>The 800-53 Rev. 5 AP number.</summary>
    public string? Rev5Ap { get; init; }

    /// <summary>The checklist's asset name.</summary>
    public string? Hostname { get; init; }

    /// <summary>The checklist's host IP address.</summary>
    public string? HostIp { get; init; }

    /// <summary>The STIG rule discussion.</summary>
    public string? Discussion { get; init; }

    /// <summary>Checklist finding details.</summary>
    public string? FindingDetails { get; init; }

    /// <summary>Checklist comments.</summary>
    public string? FindingComments { get; init; }

    /// <summary>Mitigation text.</summary>
    public string? Mitigation { get; init; }

    /// <summary>The fix text.</summary>
    public string? Fix { get; init; }

    /// <summary>The cAT decision for this row.</summary>
    public bool? PoamRequired { get; init; }

    /// <summary>Day count since the benchmark publication date.</summary>
    public int? DaysSincePublication { get; init; }

    /// <summary>The benchmark release date.</summary>
    public DateTime? PublicationDate { get; init; }

    /// <summary>The date the finding was first identified.</summary>
    public DateTime? FirstIdentified { get; init; }

    /// <summary>The scan date.</summary>
    public DateTime? ScanDate { get; init; }

    /// <summary>The POA&amp;M status.</summary>
    public string? PoamStatus { get; init; }

    /// <summary>Whether the vendor has a patch for the finding; null when the row does not say.</summary>
    public bool? HasVendorPatch { get; init; }

    /// <summary>Whether the product is no longer supported by its vendor; null when the row does not say.</summary>
    public bool? UnsupportedByVendor { get; init; }
}
