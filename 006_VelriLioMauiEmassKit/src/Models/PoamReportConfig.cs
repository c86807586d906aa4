/*
 * Holds the settings for a POA&M report export, serialized with System.Text.Json. SeverityValues
 * stores one string for each of four severity levels and is reused for completion dates, milestone
 * texts and dates, and risk ratings. The boolean flags choose between single values and
 * per-severity values. Template and SecurityCheckIdType start as "Navy" and "VulnID", and every
 * other string starts empty. OfficeOrgColumnValue builds one combined office column from the
 * office fields.
 */
using System.Text.Json.Serialization;

namespace VelriLio.Maui.EmassKit.Models;

public sealed class SeverityValues
{
    [JsonPropertyName("VeryHigh")]
    public string VeryHigh { get; set; } = string.Empty;

    [JsonPropertyName("High")]
    public string High { get; set; } = string.Empty;

    [JsonPropertyName("Moderate")]
    public string Moderate { get; set; } = string.Empty;

    [JsonPropertyName("Low")]
    public string Low { get; set; } = string.Empty;

    /// <summary>
    /// Matches the label with a space, such as "Very High", to the VeryHigh property, even though
    /// its JSON key has no space. The match is exact and case-sensitive, so "very high" or
    /// "Critical" returns an empty string, the same as a level that was never set.
    /// </summary>
    public string For(string severity) => severity switch
    {
        "Very High" => VeryHigh,
        "High" => High,
        "Moderate" => Moderate,
        "Low" => Low,
        _ => string.Empty
    };
}

public sealed class PoamReportConfig
{
    public string Template { get; set; } = "Navy";
    public string SecurityCheckIdType { get; set; } = "VulnID";

    public string ClassificationMark { get; set; } = string.Empty;
    public string DateExported { get; set; } = string.Empty;
    public string ExportedBy { get; set; } = string.Empty;
    public string DodComponent { get; set; } = string.Empty;
    public string SystemProject { get; set; } = string.Empty;
    public string DodItRegistration { get; set; } = string.Empty;
    public string SystemType { get; set; } = string.Empty;
    public string PocName { get; set; } = string.Empty;
    public string PocPhone { get; set; } = string.Empty;
    public string PocEmail { get; set; } = string.Empty;
    public string OmbProjectId { get; set; } = string.Empty;
    public string SecurityCosts { get; set; } = string.Empty;
    public string OfficeOrg { get; set; } = string.Empty;
    public string OfficePocFirstName { get; set; } = string.Empty;
    public string OfficePocLastName { get; set; } = string.Empty;
    public string OfficePocEmail { get; set; } = string.Empty;
    public string OfficePocPhone { get; set; } = string.Empty;
    public string ResourcesRequired { get; set; } = string.Empty;
    public string CompletionDate { get; set; } = string.Empty;

    /// <summary>
    /// Per-severity counterpart of the single CompletionDate above. Read it through
    /// SeverityValues.For with a severity label.
    /// </summary>
    public SeverityValues CompletionDates { get; set; } = new();

    public bool UseApValue { get; set; }
    public bool SplitControls { get; set; }
    public bool AddFindingDetails { get; set; }
    public bool AddFindingComments { get; set; }
    public bool UseRemediationPlanMitigation { get; set; }
    public bool UseSeverityCompletionDates { get; set; }
    public bool UseSeverityMilestones { get; set; }

    public string MilestoneText { get; set; } = string.Empty;
    public string MilestoneDate { get; set; } = string.Empty;
    public SeverityValues MilestoneTexts { get; set; } = new();
    public SeverityValues MilestoneDates { get; set; } = new();

    public SeverityValues RiskSeverity { get; set; } = new();
    public SeverityValues RiskRelevanceOfThreat { get; set; } = new();
    public SeverityValues RiskImpact { get; set; } = new();
    public SeverityValues RiskResultingResidual { get; set; } = new();

    /// <summary>
    /// JsonIgnore keeps this computed value out of the JSON. It is rebuilt from the office fields
    /// on every read.
    /// </summary>
    [JsonIgnore]
    public string OfficeOrgColumnValue
    {
        get
        {
            var value = OfficeOrg;
            // The contact part is added when at least one of the four POC fields is non-empty, and
            // blank parts keep their separators. For example, OfficeOrg "Ops" with only
            // OfficePocFirstName "Jo" set gives "Ops, Jo , , ".
            if (OfficePocFirstName.Length > 0 || OfficePocLastName.Length > 0 ||
                OfficePocEmail.Length > 0 || OfficePocPhone.Length > 0)
            {
                value += $", {OfficePocFirstName} {OfficePocLastName}, {OfficePocEmail}, {OfficePocPhone}";
            }
            return value;
        }
    }

    public string PredisposingConditions { get; set; } = string.Empty;
    public string ThreatDescription { get; set; } = string.Empty;
    public string Recommendations { get; set; } = string.Empty;
    public string IdentificationSource { get; set; } = string.Empty;
}
