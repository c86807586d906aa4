/*
 * Carries one record read from a test-results CSV as plain settable properties that raise no
 * change notification.
 */
namespace VelriLio.Maui.EmassKit.Models;

/// <summary>
/// One record read from a test-results CSV.
/// </summary>
public sealed class TrCandidateItem
{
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
    /// <summary>
    /// Frequency and DueForTest stay raw strings here, with no defaults. TestResultItem starts its
    /// observable copies of them at "None" and "Unknown".
    /// </summary>
    public string Frequency { get; set; }
    public string DueForTest { get; set; }
    public string ComplianceStatus { get; set; }
    /// <summary>
    /// Nullable, so a record can carry no test date.
    /// </summary>
    public System.DateTime? DateTested { get; set; }
    public string TestedBy { get; set; }
    public string TestResults { get; set; }
    /// <summary>
    /// A second nullable date beside DateTested; either one can be unset without the other.
    /// </summary>
    public System.DateTime? LastDateTested { get; set; }
}
