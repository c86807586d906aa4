/*
 * Holds eleven settable text fields for the eMass Hardware export header, each starting as an
 * empty string rather than null.
 */
namespace VelriLio.Maui.Baseline.Services.Export;

/// <summary>
/// Header inputs for the eMass Hardware export.
/// </summary>
public sealed class EmassHardwareHeader
{
    /// <summary>
    /// Dates are stored as plain strings, so no date format is checked or applied here.
    /// </summary>
    public string DateExported { get; set; } = "";
    public string ExportedBy { get; set; } = "";
    public string InformationSystemOwner { get; set; } = "";
    public string SystemName { get; set; } = "";
    public string DitprId { get; set; } = "";
    public string OfficeOrg { get; set; } = "";
    public string PocName { get; set; } = "";
    public string PocPhone { get; set; } = "";
    public string PocEmail { get; set; } = "";
    public string DateReviewed { get; set; } = "";
    public string ReviewedBy { get; set; } = "";
}
