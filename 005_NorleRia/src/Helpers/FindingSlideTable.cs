namespace NorleRia.Helpers;

/// <summary>
/// One slide's worth of findings. Every cell is already text.
/// </summary>
public sealed record FindingSlideTable(
    List<string> Headers,
    List<string> Columns,
    List<string[]> Rows,
    int FindingCount);
