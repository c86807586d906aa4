/*
 * Wraps one host comparison so a view can bind to its outcome label, difference flag and a
 * readable list of field differences.
 */
using VelriLio.Maui.Baseline.Services.Compare;

namespace VelriLio.Maui.Baseline.ViewModels;

public sealed class HostComparisonRow
{
    private readonly HostComparison _comparison;

    public HostComparisonRow(HostComparison comparison)
    {
        _comparison = comparison;
    }

    public string DisplayName => _comparison.DisplayName;

    /// <summary>
    /// Any outcome not listed here, including agreement, shows as "Agrees".
    /// </summary>
    public string Outcome => _comparison.Outcome switch
    {
        CompareOutcome.Differs => "Differs",
        CompareOutcome.OnlyInBaseline => "Only in baseline",
        CompareOutcome.OnlyInSource => "Only in file",
        _ => "Agrees",
    };

    /// <summary>
    /// Hosts found on only one side are not flagged.
    /// </summary>
    public bool IsDifference => _comparison.Outcome == CompareOutcome.Differs;

    public int SourceRow => _comparison.SourceRow;

    public IReadOnlyList<FieldDifference> Differences => _comparison.Differences;

    /// <summary>
    /// Gives one line per difference, so an empty list yields an empty string; any kind besides
    /// Changed and BlankInSource shows only the file's value.
    /// </summary>
    public string Detail => string.Join(Environment.NewLine,
        _comparison.Differences.Select(d => d.Kind switch
        {
            DifferenceKind.Changed => $"{d.Field}: baseline \"{d.BaselineValue}\" vs file \"{d.SourceValue}\"",
            DifferenceKind.BlankInSource => $"{d.Field}: only the baseline has a value (\"{d.BaselineValue}\")",
            _ => $"{d.Field}: only the file has a value (\"{d.SourceValue}\")",
        }));
}
