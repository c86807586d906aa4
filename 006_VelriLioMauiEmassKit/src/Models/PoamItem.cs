using CommunityToolkit.Mvvm.ComponentModel;

namespace VelriLio.Maui.EmassKit.Models;

/// <summary>
/// Represents a single POA&amp;M (Plan of Action and Milestones) entry used for
/// risk tracking and remediation reporting. Contains identification details,
/// scheduling information, severity ratings, and STIG test result matching.
/// </summary>
public partial class PoamItem : ObservableObject
{
    /// <summary>
    /// Default text for every test-result cross-check field until a matching test result is found,
    /// so an unmatched item shows this sentence instead of a blank cell.
    /// </summary>
    public const string NoTestResult = "No test result found with this vulnerability";

    // POA&M Item ID
    public string PoamItemId { get; set; }
    // Vuln ID
    public string Id { get; set; }

    // Control Vulnerability Description
    public string ControlVulnerabilityDescription { get; set; }
    // Security Control Number (NC/NA controls)
    public string Summary { get; set; }
    // Date Identified
    public DateTime? DateIdentified { get; set; }
    // Actual Cost
    public string ActualCost { get; set; }
    // Assessment Procedures (NC/NA controls)
    public string ControlsAps { get; set; }
    // Security Checks
    public string SecurityChecks { get; set; }
    // POA&M Status
    public string PoamStatus { get; set; }
    // Scheduled Completion Date
    public DateTime? ScheduledCompletionDate { get; set; }
    // Risk Accept Expiration Date
    public DateTime? RiskAcceptExpirationDate { get; set; }
    // Completion Date
    public DateTime? CompletionDate { get; set; }
    // Milestones with Completion/Scheduled Completion Dates
    public string MilestonesText { get; set; }
    // CAT 1 - Vulnerability Status Code (Fixed, Risk Accepted, False Positive, Not Applicable, Not Reviewed, Open)
    // CAT II (Medium) - Vulnerability Status (Completed, Ongoing, Risk Accepted, Extended, False Positive, Not Applicable)
    public string MilestoneChanges { get; set; }
    // Last Milestone With Target Date
    public DateTime? LastMilestoneDate { get; set; }
    // Latest Milestone
    public string LastMilestoneText { get; set; }
    // Identification of Weakness (Signature, SCAN, Audit, Assessment, DISN News, CTO,Log Review, PEN, Other)
    public string IdentificationSource { get; set; }
    //	Identification Source ID
    public string IdentificationSourceDetails { get; set; }
    // Office/Org
    public string OfficeOrg { get; set; }
    // Resources Required
    public string ResourcesRequired { get; set; }
    //    Comments
    public string EmassComments { get; set; }
    // Relevance of Weakness
    public string RawSeverity { get; set; }
    // Devices Affected
    public string DevicesAffected { get; set; }
    // Mitigations
    public string Mitigations { get; set; }
    // Predisposing Conditions
    public string PredisposingConditions { get; set; }
    // Security Control Severity
    public string Severity { get; set; }
    // Severity (Very Low, Low, Moderate)
    public string RelevanceOfThreat { get; set; }
    // Threat Description
    public string ThreatDescription { get; set; }
    // (Very Low, Low, Moderate, High)
    public string Likelihood { get; set; }
    // Severity Value (Very Low, Low, Moderate, High)
    public string Impact { get; set; }
    // Impact Description
    public string ImpactDescription { get; set; }
    // Residual Risk Level (Very Low, Low, Moderate, High)
    public string ResidualRiskLevel { get; set; }
    // Recommendations
    public string Recommendations { get; set; }
    // Resulting Residual Risk after Proposed Mitigations
    public string ResultingResidualRisk { get; set; }

    // Risk Check (Y or N) - ONLY CAT 1 and CAT 2. Not used for any other category
    [ObservableProperty]
    private string _riskCheck = "";
    // Risk Check Detail - ONLY CAT 1 and CAT 2. Not used for any other category

    [ObservableProperty]
    private string _riskCheckDetail = "";


    // True when a Risk Check value has been set.
    public bool HasRiskMismatch
    {
        // Only the length is tested, so any non-empty value, including "N", counts as a mismatch.
        // RiskCheck starts as "" rather than null so this getter never dereferences null on a
        // fresh item, but assigning null later would throw here. HasRiskMismatch is a plain
        // computed getter, so changing RiskCheck raises no change notification for it.
        get { return RiskCheck.Length > 0; }
    } // Identified in CFO Audit (YES,NO)
    /// <summary>
    /// Expected values are YES or NO, but nothing here enforces that; any string is stored as
    /// given.
    /// </summary>
    public string IdentifiedInCfoAudit { get; set; }

    // Service/component cost code for personnel costs (Resources Required)
    public string PersonnelCostCode { get; set; }

    // Funded base hours (Resources Required)
    public string PersonnelFundedBaseHours { get; set; }

    // Unfunded base hours (Resources Required)
    public string PersonnelUnfundedBaseHours { get; set; }

    // Personnel non-funding obstacle: N (Program/Project not identified), O (Cost estimate not supported), P (PBD not updated)
    public string PersonnelNonFundingObstacle { get; set; }

    // Personnel non-funding obstacle other reason
    public string PersonnelNonFundedObstacleOther { get; set; }

    // Service/component cost code for non-personnel costs (Resources Required)
    public string NonPersonnelCostCode { get; set; }

    // Funded dollar amount for other costs (Resources Required)
    public string NonPersonnelFundedAmount { get; set; }

    // Unfunded dollar amount for other costs (Resources Required)
    public string NonPersonnelUnfundedAmount { get; set; }

    // Non-personnel non-funding obstacle: A (Formal procurement process not started), B (No reason given)
    public string NonPersonnelNonFundingObstacle { get; set; }

    // Non-personnel non-funding obstacle other reason
    public string NonPersonnelNonFundingObstacleOther { get; set; }

    // Security Control Number
    public string DerivedControl { get; set; }

    // Security Control Number Family
    public string DerivedControlFamily { get; set; }

    /// <summary>
    /// MilestoneUrgency and LastMilestoneDisplay below read DateTime.Today on every get, so an item
    /// loaded yesterday can change category today without any property changing. Neither raises
    /// change notifications, so a bound view refreshes them only when it re-reads the item.
    /// </summary>
    public string SecId { get; set; }

    /// <summary>
    /// Urgency of the latest milestone, evaluated against today's date.
    /// </summary>
    public Services.MilestoneUrgency MilestoneUrgency
        => Services.PoamMilestoneStatus.Classify(this, DateTime.Today);

    /// <summary>
    /// Display text for the latest milestone, evaluated against today's date.
    /// </summary>
    public string LastMilestoneDisplay
        => Services.PoamMilestoneStatus.Describe(this, DateTime.Today);

    /// <summary>
    /// Display label for the milestone urgency; bind to this rather than the
    /// enum so DataGrid text filtering matches the visible value.
    /// </summary>
    public string MilestoneUrgencyDisplay => MilestoneUrgency switch
    {
        Services.MilestoneUrgency.Expired => "Expired",
        Services.MilestoneUrgency.Expiring => "Due soon",
        Services.MilestoneUrgency.NoDate => "No date",
        _ => string.Empty
    };

    /// <summary>
    /// Splits ControlsAps (';'-joined APs) for display, trimming whitespace.
    /// </summary>
    public IEnumerable<string> EnumerateAps()
        => (ControlsAps ?? string.Empty)
            .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    // Open In Test Results
    [ObservableProperty]
    private string _openInTestResults = NoTestResult;

    // Number of Devices Affected Match Test Results
    [ObservableProperty]
    private string _devicesAffectedMatchResults = NoTestResult;

    // Control from Test Results
    [ObservableProperty]
    private string _controlFromStigs = NoTestResult;

    // Cci
    [ObservableProperty]
    private string _cciFromStigs = NoTestResult;

    // Ap
    [ObservableProperty]
    private string _apFromStigs = NoTestResult;

    // Severity
    [ObservableProperty]
    private string _severityFromStigs = NoTestResult;

    // Security Check Dates are Incorrect
    [ObservableProperty]
    private string _securityCheckIdIncorrect = NoTestResult;

    // CFO Comments
    [ObservableProperty]
    private string _comments;

    /// <summary>Individual milestone entries for the Data Grid's Milestones tab.</summary>
    public List<PoamMilestone> Milestones { get; set; } = [];
}
