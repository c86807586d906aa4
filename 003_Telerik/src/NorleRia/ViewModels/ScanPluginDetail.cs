using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace NorleRia.ViewModels;

/// <summary>
/// One plugin card in the Scan Status drawer: its name, a meta line, whether the scan holds it, and
/// its output, collapsed to a few lines until expanded.
/// </summary>
public partial class ScanPluginDetail : ObservableObject
{
    private const int CollapsedLines = 6;

    public string Name { get; init; } = "";
    public string Meta { get; init; } = "";
    public bool ShowInScan { get; init; }
    public bool InScan { get; init; }
    public string InScanLabel => InScan ? "In scan" : "Not in scan";
    public string Output { get; init; } = "";
    public bool HasOutput => !string.IsNullOrWhiteSpace(Output);
    public bool CanCollapse => Output.Split('\n').Length > CollapsedLines;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OutputMaxLines), nameof(ToggleText))]
    public partial bool IsExpanded { get; set; }

    public int OutputMaxLines => IsExpanded || !CanCollapse ? -1 : CollapsedLines;
    public string ToggleText => IsExpanded ? "Show less" : "Show more";

    [RelayCommand]
    private void ToggleExpanded() => IsExpanded = !IsExpanded;
}
