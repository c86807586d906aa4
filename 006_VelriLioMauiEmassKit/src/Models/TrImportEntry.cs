/*
 * Holds one inherited TRExport test-results row for the grid. Only ComplianceStatus, DateTested,
 * TestedBy, TestResults and CharacterCount raise change notifications through the toolkit's
 * generated properties. Bound cells refresh on edits to those five, while the plain columns do not
 * refresh if changed after binding.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelriLio.Maui.EmassKit.Models;

/// <summary>
/// One record from an inherited TRExport's test-results CSV, shown in the grid.
/// </summary>
public partial class TrImportEntry : ObservableObject
{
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
    public string Frequency { get; set; }

    public string DueForTest { get; set; }
    /// <summary>
    /// The toolkit generates a public ComplianceStatus property from this field. Set the property,
    /// not the field, or no change is raised.
    /// </summary>
    [ObservableProperty]
    private string _complianceStatus;

    [ObservableProperty]
    private System.DateTime? _dateTested;

    [ObservableProperty]
    private string _testedBy;
    /// <summary>
    /// LastDateTested is a plain property sitting among the observable ones, so changing it raises
    /// no notification.
    /// </summary>
    public System.DateTime? LastDateTested { get; set; }

    [ObservableProperty]
    private string _testResults;

    /// <summary>Character count shown alongside <see cref="TestResults"/>.</summary>
    [ObservableProperty]
    private int _characterCount;
}
