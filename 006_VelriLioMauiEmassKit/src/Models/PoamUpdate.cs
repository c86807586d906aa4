using System.Collections.Generic;

namespace VelriLio.Maui.EmassKit.Models;

/// <summary>
/// A stored PO&amp;AM "Update From Stig Viewer" configuration linked to a project.
/// </summary>
public sealed class PoamUpdateDocument
{
    /// <summary>Schema version so the format can evolve without breaking older files.</summary>
    public string Version { get; set; } = "1";

    /// <summary>
    /// Left null by default, unlike Defaults and Items, so a document with no linked project
    /// carries no project block; readers must check it before use.
    /// </summary>
    public PoamUpdateProject Project { get; set; }

    public PoamUpdateDefaults Defaults { get; set; } = new();

    public List<PoamUpdateItem> Items { get; set; } = new();
}

/// <summary>
/// Identifies which system, registration and workbook the stored configuration was made for.
/// </summary>
public sealed class PoamUpdateProject
{
    /// <summary>The eMASS System this POA&amp;M Items list belongs to.</summary>
    public string SystemName { get; set; }

    /// <summary>The eMASS IT Registration of that System.</summary>
    public string ItRegistration { get; set; }

    /// <summary>Filename of the POA&amp;M items .xlsx the configuration was authored against.</summary>
    public string PoamFileName { get; set; }

    /// <summary>
    /// Nullable so an unlinked project has no time; the Utc suffix marks the clock as universal
    /// time rather than local.
    /// </summary>
    public System.DateTime? LinkedUtc { get; set; }
}

/// <summary>
/// Values applied to every new line and milestone row; null string properties mean no value was
/// given.
/// </summary>
public sealed class PoamUpdateDefaults
{
    /// <summary>The eMASS "Source Identified" values.</summary>
    public static readonly IReadOnlyList<string> IdentificationSources = new[]
    {
        "Access Control",
        "Audit Findings",
        "Compliance Gaps",
        "Configuration Management",
        "Data Protection and Privacy",
        "Decision Condition",
        "Disaster Recovery / Continuity Planning",
        "Incident Response",
        "Management",
        "Operational",
        "Other (Non-Technical)",
        "Other (Technical)",
        "Patch Management",
        "Risk Assessment Findings",
        "Security Control Deficiencies",
        "System and Network Monitoring",
        "Third-Party or Supplier Risk",
        "Training and Awareness",
        "Vulnerability Management"
    };

    /// <summary>The eMASS five-point risk scale used by Relevance of Threat and Impact.</summary>
    public static readonly IReadOnlyList<string> RiskValues = new[]
    {
        "Very Low", "Low", "Moderate", "High", "Very High"
    };

    /// <summary>Office/Org written on every new line.</summary>
    public string OfficeOrg { get; set; }

    /// <summary>Resources Required written on every new line.</summary>
    public string ResourcesRequired { get; set; }

    /// <summary>Comments written on every new line.</summary>
    public string Comments { get; set; }

    /// <summary>Predisposing Conditions written on every new line.</summary>
    public string PredisposingConditions { get; set; }

    /// <summary>Threat Description written on every new line.</summary>
    public string ThreatDescription { get; set; }

    /// <summary>Identification Source (one of eMASS's 19 values) on every new line, e.g. "Vulnerability Management".</summary>
    public string IdentificationSource { get; set; }

    /// <summary>Controls and/or APs written on every new line.</summary>
    public string ControlsAps { get; set; }

    /// <summary>Scheduled Completion Date (YYYY-MM-DD) on every new line.</summary>
    public string ScheduledCompletionDate { get; set; }

    /// <summary>Which CKL attribute — if any — each new line's Date Identified is parsed from.</summary>
    public DateIdentifiedSource DateIdentifiedSource { get; set; } = DateIdentifiedSource.StartDateTime;

    /// <summary>The CKL narrative fields selected in Step 2.</summary>
    public List<string> CvdFields { get; set; } = new();

    /// <summary>Which narrative field receives the "Security Checks Output" block.</summary>
    public string SecurityChecksField { get; set; }

    /// <summary>When on, the milestone row's Description is taken from the finding's fix text.</summary>
    public bool MilestoneDescriptionFromFix { get; set; }

    /// <summary>Description text for a milestone row.</summary>
    public string MilestoneDescriptionText { get; set; }

    /// <summary>Status written on every milestone row, e.g. "Pending" or "Ongoing".</summary>
    public string MilestoneStatus { get; set; }

    /// <summary>Scheduled Date (YYYY-MM-DD) on every milestone row.</summary>
    public string MilestoneScheduledDate { get; set; }

    /// <summary>Relevance of Threat on every new line (one of the eMASS five-point risk scale,
    /// "Very Low" through "Very High").</summary>
    public string RelevanceOfThreat { get; set; }

    /// <summary>Impact on every new line (same five-point scale as Relevance of Threat).</summary>
    public string Impact { get; set; }

    /// <summary>Overrides the CKL-derived Severity.</summary>
    public string SeverityOverride { get; set; }
}

/// <summary>
/// The last configuration given for an incremental run, recorded on the project so the
/// next run can pre-fill its fields from what was already given.
/// </summary>
public sealed class PoamUpdateBaseline
{
    /// <summary>
    /// Plain incremental-data field values, keyed by field name (e.g. "ResourcesRequired").
    /// </summary>
    public Dictionary<string, string> Fields { get; set; } = new();

    /// <summary>
    /// The milestone rows as filled in.
    /// </summary>
    public List<PoamUpdateMilestoneSnapshot> Milestones { get; set; } = new();
}

/// <summary>
/// Snapshot of one milestone row as entered, kept as plain strings so dates are stored exactly as
/// typed.
/// </summary>
public sealed class PoamUpdateMilestoneSnapshot
{
    /// <summary>
    /// Stored as text, not parsed, so whatever identifier the row carried is kept unchanged.
    /// </summary>
    public string Id { get; set; }
    public string Description { get; set; }
    public string Status { get; set; }
    public string StatusComments { get; set; }
    /// <summary>
    /// Kept as the text entered rather than a DateTime, so no culture or time-zone conversion
    /// happens when saved.
    /// </summary>
    public string ScheduledDate { get; set; }
    public string CompletionDate { get; set; }
}
