using CommunityToolkit.Mvvm.ComponentModel;

namespace VelriLio.Maui.EmassKit.Models;

/// <summary>One TR Export row (control test results) shown in the grid. The editable columns
/// are observable so the grid stays in sync as the user edits; the remaining columns are
/// plain properties.
/// </summary>
public partial class TestResultItem : ObservableObject
{
    /// <summary>
    /// Read-only columns: plain properties with no change notification, so the grid does not
    /// refresh them after later code assignments.
    /// </summary>
    public string ControlFamily { get; set; }
    public string ControlAcronym { get; set; }
    public string ControlInformation { get; set; }
    public string ControlImplementationStatus { get; set; }
    public string SecurityControlDesignation { get; set; }
    public string ControlImplementationNarrative { get; set; }
    public string ApAcronym { get; set; }
    public string Cci { get; set; }
    public string CciDefinition { get; set; }
    public string ImplementationGuidance { get; set; }
    public string AssessmentProcedures { get; set; }
    public string Inherited { get; set; }
    public string RemoteInheritanceInstance { get; set; }

    // Previous-value mirrors of the editable fields.
    public string PreviousComplianceStatus { get; set; }
    /// <summary>
    /// Nullable so a control never tested keeps no date rather than DateTime.MinValue.
    /// </summary>
    public System.DateTime? PreviousDateTested { get; set; }
    public string PreviousTestedBy { get; set; }
    public string PreviousTestResults { get; set; }

    /// <summary>
    /// The generator makes a public Frequency property from this field; "None" is shown until a
    /// value is loaded.
    /// </summary>
    [ObservableProperty]
    private string _frequency = "None";

    [ObservableProperty]
    private string _offlineStatus = "None";

    [ObservableProperty]
    private string _offlineDefaultTestResult = "None";

    /// <summary>
    /// Starts as "Unknown" rather than "None", so an unloaded due state reads differently from an
    /// empty one.
    /// </summary>
    [ObservableProperty]
    private string _dueForTest = "Unknown";

    [ObservableProperty]
    private string _offlineComments = "None";

    [ObservableProperty]
    private string _poamStatus = "None";

    /// <summary>
    /// Defaults to "Yes", so a new row counts as matching its previous compliance until set
    /// otherwise.
    /// </summary>
    [ObservableProperty]
    private string _complianceMatchesPrevious = "Yes";

    /// <summary>
    /// No default, so it stays null until loaded or edited, unlike the "None" defaults above.
    /// </summary>
    [ObservableProperty]
    private string _complianceStatus;

    /// <summary>
    /// Nullable so a row can show no test date.
    /// </summary>
    [ObservableProperty]
    private System.DateTime? _dateTested;

    [ObservableProperty]
    private string _testedBy;

    [ObservableProperty]
    private string _testResults;
}
