using Microsoft.Maui.Graphics;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// One count pill in the summary header (e.g. "1 Open",
/// "5 NotAFinding"). A non-null <see cref="FilterKey"/> makes the chip
/// read as a toggleable filter.
/// </summary>
public sealed class StatusChipViewModel
{
    /// <summary>
    /// Immutable; changing IsActive means building a new chip.
    /// </summary>
    public StatusChipViewModel(
        string text,
        StatusChipState state,
        Color dotColor,
        string filterKey = null,
        bool isActive = false)
    {
        Text = text;
        State = state;
        DotColor = dotColor;
        // Null means the chip is a plain count; any non-null key, even an empty string, makes it a
        // filter.
        FilterKey = filterKey;
        IsActive = isActive;
    }

    public string Text { get; }
    public StatusChipState State { get; }
    public Color DotColor { get; }
    public string FilterKey { get; }
    public bool IsActive { get; }
}
