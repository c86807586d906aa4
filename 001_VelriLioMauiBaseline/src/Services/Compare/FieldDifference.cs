using VelriLio.Maui.Baseline.Services.Import;

namespace VelriLio.Maui.Baseline.Services.Compare;

/// <summary>
/// Represents a difference between baseline and source values for a specific field.
/// </summary>
public sealed record FieldDifference(
    ExcelHostField Field,
    string? BaselineValue,
    string? SourceValue,
    DifferenceKind Kind);
