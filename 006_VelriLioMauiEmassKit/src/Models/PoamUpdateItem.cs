using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.Models;

/// <summary>
/// One row of a POA&amp;M update: a new item (Add), a refreshed one (Update) or a closure (Close).
/// Field values are kept as the text eMASS takes; dates are strings (M/d/yyyy).
/// </summary>
public partial class PoamUpdateItem : ObservableObject
{
    /// <summary>The POA&amp;M Item Status values eMASS accepts.</summary>
    public static readonly IReadOnlyList<string> PoamStatusOptions =
        ["Ongoing", "Completed", "Risk Accepted", "Not Applicable", "Archived"];

    /// <summary>
    /// The result fields the view model writes after checking the item (flags and validation):
    /// a change to them is not an edit of the item.
    /// </summary>
    public static bool IsVerdict(string? propertyName) => propertyName is nameof(FlagSummary) or nameof(FlagDetail)
        or nameof(ValidationSummary) or nameof(ValidationDetail) or nameof(ValidationIsClean) or nameof(HasFlags);

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ActionDisplay))] private PoamUpdateAction _action;
    [ObservableProperty] private string? _poamItemId;
    [ObservableProperty] private string? _emassId;
    [ObservableProperty] private string? _securityChecks;
    [ObservableProperty] private string? _summary;
    [ObservableProperty] private string? _controlVulnerabilityDescription;
    [ObservableProperty] private string? _controlsAps;
    [ObservableProperty] private string? _poamStatus;
    [ObservableProperty] private string? _scheduledCompletionDate;
    [ObservableProperty] private string? _riskAcceptExpirationDate;
    [ObservableProperty] private string? _completionDate;
    [ObservableProperty] private string? _dateIdentified;
    [ObservableProperty] private string? _identificationSource;
    [ObservableProperty] private string? _identificationSourceDetails;
    [ObservableProperty] private string? _officeOrg;
    [ObservableProperty] private string? _resourcesRequired;
    [ObservableProperty] private string? _actualCost;
    [ObservableProperty] private string? _comments;
    [ObservableProperty] private string? _rawSeverity;
    [ObservableProperty] private string? _devicesAffected;
    [ObservableProperty] private string? _mitigations;
    [ObservableProperty] private string? _predisposingConditions;
    [ObservableProperty] private string? _severity;
    [ObservableProperty] private string? _relevanceOfThreat;
    [ObservableProperty] private string? _threatDescription;
    [ObservableProperty] private string? _likelihood;
    [ObservableProperty] private string? _impact;
    [ObservableProperty] private string? _impactDescription;
    [ObservableProperty] private string? _residualRiskLevel;
    [ObservableProperty] private string? _recommendations;
    [ObservableProperty] private string? _resultingResidualRisk;

    public List<PoamUpdateMilestone> Milestones { get; set; } = new();

    /// <summary>The values as exported from eMASS; null for an item added here.</summary>
    public PoamUpdateBaseline? Baseline { get; set; }

    [JsonIgnore] public string ActionDisplay => Action.ToString();

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasFlags))] [property: JsonIgnore] private string _flagSummary = "";
    [ObservableProperty] [property: JsonIgnore] private string _flagDetail = "";
    [JsonIgnore] public bool HasFlags => FlagSummary.Length > 0;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IssueSummary))] [property: JsonIgnore] private string _validationSummary = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IssueDetail))] [property: JsonIgnore] private string _validationDetail = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasIssues))] [property: JsonIgnore] private bool _validationIsClean = true;

    [JsonIgnore] public bool HasIssues => !ValidationIsClean;
    [JsonIgnore] public string IssueSummary => ValidationSummary;
    [JsonIgnore] public string IssueDetail => ValidationDetail;

    [JsonIgnore] public string ChangeSummary => PoamUpdateDiff.Summarize(this);
    [JsonIgnore] public string ChangedFields => PoamUpdateDiff.DescribeChangedFields(this);
}
