/*
 * Represents one row of a POA&M report. Plain auto-properties raise no change events. Each
 * [ObservableProperty] field is turned by the CommunityToolkit.Mvvm source generator into a public
 * property that raises PropertyChanged, so bound views update when those values change. The class
 * must stay partial for the generator to work.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelriLio.Maui.EmassKit.Models;

public partial class PoamReportItem : ObservableObject
{
    public string InEmassPoam { get; set; }
    public string PoamItemId { get; set; }
    public string Summary { get; set; }
    public string ControlVulnerabilityDescription { get; set; }
    public string ControlsAps { get; set; }
    public string SecurityChecks { get; set; }
    public string RawSeverity { get; set; }
    public string DevicesAffected { get; set; }
    public string Mitigations { get; set; }
    public string IdentificationSourceDetails { get; set; }
    public string ImpactDescription { get; set; }

    /// <summary>
    /// Produces a generated ScheduledCompletionDate property. Code should set the property and not
    /// this field, because writing the field directly skips the change notification.
    /// </summary>
    [ObservableProperty]
    private string _scheduledCompletionDate;

    [ObservableProperty]
    private string _riskAcceptExpirationDate;

    [ObservableProperty]
    private string _completionDate;

    [ObservableProperty]
    private string _milestoneId;

    [ObservableProperty]
    private string _milestoneDescription;

    [ObservableProperty]
    private string _milestoneStatus;

    [ObservableProperty]
    private string _milestoneStatusComments;

    [ObservableProperty]
    private string _milestoneScheduledCompletionDate;

    [ObservableProperty]
    private string _milestoneCompletionDate;

    [ObservableProperty]
    private string _identificationSource;

    /// <summary>
    /// OfficeOrg and ResourcesRequired start as "None", while the other observable strings start
    /// null until something assigns them.
    /// </summary>
    [ObservableProperty]
    private string _officeOrg = "None";

    [ObservableProperty]
    private string _resourcesRequired = "None";

    [ObservableProperty]
    private string _predisposingConditions;

    [ObservableProperty]
    private string _severity;

    [ObservableProperty]
    private string _relevanceOfThreat;

    [ObservableProperty]
    private string _threatDescription;

    [ObservableProperty]
    private string _likelihood;

    [ObservableProperty]
    private string _impact;

    [ObservableProperty]
    private string _residualRiskLevel;

    [ObservableProperty]
    private string _recommendations;

    [ObservableProperty]
    private string _resultingResidualRisk;

    /// <summary>
    /// PoamStatus and Comments default to "Ongoing" and "None". As plain properties, changes to
    /// them do not notify bound views.
    /// </summary>
    public string PoamStatus { get; set; } = "Ongoing";
    public string Comments { get; set; } = "None";
}
