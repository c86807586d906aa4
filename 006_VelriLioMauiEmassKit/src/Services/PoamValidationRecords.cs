using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>How sure the app is that a fix is right.</summary>
public enum PoamFixConfidence
{
    /// <summary>Worked out from the loaded data.</summary>
    Derived,
    /// <summary>A likely value the user should check.</summary>
    Suggested,
}

/// <summary>What kind of inconsistency a row describes.</summary>
public enum CorrectionKind
{
    NotOpenInTestResults,
    AbsentFromTestResults,
    RawSeverity,
    DevicesAffected,
    DeviceScanQuality,
    MilestoneMissing,
    MilestoneExpired,
    MilestoneExpiring,
    MissingRequiredField,
}

/// <summary>Presentation grouping for the detail/settings views, least severe first.</summary>
public enum CorrectionSeverity
{
    /// <summary>Worth knowing.</summary>
    Info,

    /// <summary>A less important problem.</summary>
    Warning,

    /// <summary>An actionable problem.</summary>
    Error,
}

/// <summary>One concrete change the app can make for a fixable row - the field/value pair itself,
/// alongside the human-readable <see cref="PoamCorrection.Detail"/>.</summary>
/// <param name="Field">The <see cref="Models.PoamUpdateItem"/> property to change.</param>
/// <param name="CurrentValue">The value the field holds now.</param>
/// <param name="ProposedValue">The value the fix would set.</param>
/// <param name="Confidence">How sure the app is that the fix is right.</param>
public sealed record PoamCorrectionFix(
    string Field,
    string? CurrentValue,
    string? ProposedValue,
    PoamFixConfidence Confidence)
{
    /// <summary>
    /// Null, empty and whitespace-only values all display as "(blank)", so a fix that clears a
    /// field still shows readable text.
    /// </summary>
    public string CurrentDisplay => string.IsNullOrWhiteSpace(CurrentValue) ? "(blank)" : CurrentValue;
    public string ProposedDisplay => string.IsNullOrWhiteSpace(ProposedValue) ? "(blank)" : ProposedValue;
    /// <summary>
    /// Only the Suggested confidence counts as a suggestion; Deterministic fixes are never flagged.
    /// </summary>
    public bool IsSuggestion => Confidence == PoamFixConfidence.Suggested;
}

/// <summary>One reportable problem about a single POA&amp;M item. "Detail" is the per-row text;
/// a row with a non-null <see cref="Fix"/> is one the app can act on directly.</summary>
public sealed record PoamCorrection(
    PoamUpdateItem Item,
    CorrectionKind Kind,
    CorrectionSeverity Severity,
    string Detail,
    PoamCorrectionFix? Fix = null);
