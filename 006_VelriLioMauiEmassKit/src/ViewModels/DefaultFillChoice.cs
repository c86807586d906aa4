using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>
/// One tick box on the Export dialog: a field I can fill before the export, whether it still has blanks,
/// and a snapshot of how much does not yet agree with the workbooks.
/// </summary>
public partial class DefaultFillChoice : ObservableObject
{
    private const int PreviewLength = 70;

    private readonly Action _changed;

    public DefaultFillChoice(DefaultFillTarget target, Action changed)
    {
        Key = target.Key;
        DisplayName = target.DisplayName;
        BlankCount = target.BlankCount;
        DifferentCount = target.DifferentCount;
        ValuePreview = Shorten(target.Value);
        // Filling is ticked by default only when the field has blanks; with none there is nothing
        // to fill.
        _fillBlanks = target.BlankCount > 0;
        _changed = changed;
    }

    public string Key { get; }
    public string DisplayName { get; }
    public int BlankCount { get; }
    public string ValuePreview { get; }
    public int DifferentCount { get; }

    public bool HasDifferent => DifferentCount > 0;
    public string BlankText => BlankCount == 0 ? "-" : BlankCount.ToString();
    public string DifferentText => DifferentCount == 0 ? "-" : DifferentCount.ToString();
    public bool HasBlanks => BlankCount > 0;

    /// <summary>One line, so a long solution does not make the column unreadable.</summary>
    private static string Shorten(string value)
    {
        var oneLine = value.ReplaceLineEndings(" ").Trim();
        // For example, a 100-character value shows its first 70 characters followed by an
        // ellipsis.
        return oneLine.Length <= PreviewLength ? oneLine : oneLine[..PreviewLength] + "…";
    }

    [ObservableProperty] private bool _fillBlanks;
    [ObservableProperty] private bool _replaceExisting;

    /// <summary>
    /// Either tick box changing reports to the owner, which can recompute the export without
    /// knowing which box moved.
    /// </summary>
    partial void OnFillBlanksChanged(bool value) => _changed();
    partial void OnReplaceExistingChanged(bool value) => _changed();
}
