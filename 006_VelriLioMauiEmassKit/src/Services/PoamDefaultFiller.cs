namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// A candidate target column offered by Change Default.
/// </summary>
public sealed record DefaultFillTarget(
    string Key,
    string DisplayName,
    string Value,
    int BlankCount,
    int DifferentCount = 0);

/// <summary>Outcome of applying a default value.</summary>
public sealed record DefaultFillResult(int Filled, int Replaced);
