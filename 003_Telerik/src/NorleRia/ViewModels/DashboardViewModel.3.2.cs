/*
 * Holds the dashboard's chart and panel data as CommunityToolkit observable fields, each seeded
 * with fixed starting values. The toolkit's source generator turns every [ObservableProperty]
 * field into a public property that raises PropertyChanged when it is assigned. For example,
 * _nessusSeverityChart becomes NessusSeverityChart, and bound views update through these
 * notifications. The list fields are plain List<T>, so adding to or editing one in place raises no
 * notification; assign a new list to refresh the view. Totals and summary values are stored apart
 * from the rows they describe, and nothing here recomputes them when rows change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NorleRia.Helpers;
namespace NorleRia.ViewModels;
public partial class DashboardViewModel : BaseViewModel
{
    // Severity chart initial data
    [ObservableProperty] private List<ChartSegment> _nessusSeverityChart =
    [
        new() { Label = "Critical", Value = 120, Color = Color.FromArgb("#be3c3a") },
        new() { Label = "High", Value = 340, Color = Color.FromArgb("#ca5a59") },
        new() { Label = "Medium", Value = 410, Color = Color.FromArgb("#d67a79") },
        new() { Label = "Low", Value = 290, Color = Color.FromArgb("#e29998") },
        new() { Label = "Info", Value = 620, Color = Color.FromArgb("#eeb7b6") },
    ];
    /// <summary>
    /// Uses the same five labels, in the same order, with the same color per label as the Nessus
    /// chart, so the two charts read alike. Its values add up to 14 + 52 + 87 + 105 + 190 = 448,
    /// against 1780 for the Nessus chart.
    /// </summary>
    [ObservableProperty] private List<ChartSegment> _dodSeverityChart =
    [
        new() { Label = "Critical", Value = 14, Color = Color.FromArgb("#be3c3a") },
        new() { Label = "High", Value = 52, Color = Color.FromArgb("#ca5a59") },
        new() { Label = "Medium", Value = 87, Color = Color.FromArgb("#d67a79") },
        new() { Label = "Low", Value = 105, Color = Color.FromArgb("#e29998") },
        new() { Label = "Info", Value = 190, Color = Color.FromArgb("#eeb7b6") },
    ];
    // Aging rows — "By Critical", "By High", "By Medium", "By Low" each with their five-bucket distribution
    [ObservableProperty] private List<AgingRow> _agingRows =
    [
        new() { OpenCount = 2000, Label = "By Critical", D0_30 = 10, D31_60 = 14, D61_90 = 6, D91_120 = 5, Plus_120 = 85 },
        new() { OpenCount = 5000, Label = "By High", D0_30 = 6, D31_60 = 10, D61_90 = 5, D91_120 = 7, Plus_120 = 72 },
        new() { OpenCount = 7000, Label = "By Medium", D0_30 = 5, D31_60 = 8, D61_90 = 7, D91_120 = 4, Plus_120 = 76 },
        new() { OpenCount = 6000, Label = "By Low", D0_30 = 8, D31_60 = 14, D61_90 = 4, D91_120 = 3, Plus_120 = 71 },
    ];
    // Backlog bars: each row is a severity with its D0_30, D31_60, D61_90, D91_120, Plus_120 buckets
    [ObservableProperty] private List<AgingRow> _backlogRows =
    [
        new() { OpenCount = 2000, Label = "By Critical", D0_30 = 10, D31_60 = 14, D61_90 = 6, D91_120 = 5, Plus_120 = 85 },
        new() { OpenCount = 5000, Label = "By High", D0_30 = 6, D31_60 = 10, D61_90 = 5, D91_120 = 7, Plus_120 = 72 },
        new() { OpenCount = 7000, Label = "By Medium", D0_30 = 5, D31_60 = 8, D61_90 = 7, D91_120 = 4, Plus_120 = 76 },
        new() { OpenCount = 6000, Label = "By Low", D0_30 = 8, D31_60 = 14, D61_90 = 4, D91_120 = 3, Plus_120 = 71 },
    ];
    // Month rows
    [ObservableProperty]
    private List<MonthFlow> _monthRows =
    [
        new() { JudgmentDate = new DateTime(2026, 3, 1), Label = "by March 2026 Available", JudgmentCount = 733462, NewDetections = 137843, Remediated = 16623 },
        new() { JudgmentDate = new DateTime(2025, 9, 1), Label = "by September 2025 Available", JudgmentCount = 861442, NewDetections = 108375, Remediated = 16569 },
        new() { JudgmentDate = new DateTime(2023, 8, 1), Label = "by August 2023 Available", JudgmentCount = 768747, NewDetections = 97356, Remediated = 13562 },
        new() { JudgmentDate = new DateTime(2023, 7, 1), Label = "by July 2023 Available", JudgmentCount = 843978, NewDetections = 117504, Remediated = 13106 },
        new() { JudgmentDate = new DateTime(2023, 6, 1), Label = "by June 2023 Available", JudgmentCount = 826747, NewDetections = 82573, Remediated = 12249 },
        new() { JudgmentDate = new DateTime(2023, 5, 1), Label = "by May 2023 Available", JudgmentCount = 1198008, NewDetections = 79669, Remediated = 13088 },
        new() { JudgmentDate = new DateTime(2023, 4, 1), Label = "by April 2023 Available", JudgmentCount = 1164909, NewDetections = 104957, Remediated = 9145 },
        new() { JudgmentDate = new DateTime(2023, 3, 1), Label = "by March 2023 Available", JudgmentCount = 1103613, NewDetections = 80659, Remediated = 8397 },
        new() { JudgmentDate = new DateTime(2023, 1, 1), Label = "by January 2023 Available", JudgmentCount = 1032890, NewDetections = 45301, Remediated = 4579 },
    ];
    // Remediation summary panel (second page)
    [ObservableProperty] private List<RemediationSeverityRow> _remediationSeverityRows =
    [
        new() { Severity = "Critical", Open = 12, Closed = 18, Total = 30 },
        new() { Severity = "High",     Open = 48, Closed = 52, Total = 100 },
        new() { Severity = "Medium",   Open = 90, Closed = 54, Total = 144 },
        new() { Severity = "Low",      Open = 70, Closed = 35, Total = 105 },
        new() { Severity = "Info",     Open = 40, Closed = 55, Total = 95 },
    ];
    // Top findings
    [ObservableProperty]
    private List<TopFinding> _topFindings =
    [
        new() { Name = "Outdated SSL/TLS version", Count = 40 },
        new() { Name = "Default credentials detected", Count = 32 },
        new() { Name = "Missing patch: Windows Server 2016", Count = 27 },
        new() { Name = "SMBv1 enabled", Count = 23 },
        new() { Name = "Weak cipher suites", Count = 19 },
    ];
    // Top hosts (asset tracking snapshot)
    [ObservableProperty]
    private List<TopHost> _topHosts =
    [
        new() { Host = "example.site.local", Open = 120, Closed = 30 },
        new() { Host = "example.site.local2", Open = 99, Closed = 45 },
        new() { Host = "example.site.local3", Open = 88, Closed = 60 },
        new() { Host = "example.site.local4", Open = 80, Closed = 25 },
        new() { Host = "example.site.local5", Open = 75, Closed = 22 },
    ];
    // Asset tracking panel - summary values
    [ObservableProperty]
    private int _assetHostCount = 156;
    /// <summary>
    /// Counts hosts with a critical finding, out of the 156 in AssetHostCount. Both are plain
    /// stored numbers, so whoever assigns one has to keep the other consistent.
    /// </summary>
    [ObservableProperty]
    private int _assetHostsWithCritical = 5;
    /// <summary>
    /// Matches the first TopHosts entry, which has the highest Open count (120). It is a separate
    /// string, so replacing TopHosts does not change it.
    /// </summary>
    [ObservableProperty]
    private string _assetTopHost = "example.site.local";
    /// <summary>
    /// The four severity counts starting here make up AssetTotal only by convention: 22 + 48 + 90 +
    /// 70 = 230, the stored total. Changing one of them means assigning AssetTotal as well.
    /// </summary>
    [ObservableProperty]
    private int _assetVeryHigh = 22;
    [ObservableProperty]
    private int _assetHigh = 48;
    [ObservableProperty]
    private int _assetMedium = 90;
    [ObservableProperty]
    private int _assetLow = 70;
    /// <summary>
    /// Stored rather than summed, so this value only changes when it is assigned directly.
    /// </summary>
    [ObservableProperty]
    private int _assetTotal = 230;
    // Opened asset counts (first seen during selected scan)
    [ObservableProperty]
    private int _assetVeryHighUnique = 3;
    /// <summary>
    /// Follows the same pattern as the open counts: one field per severity for assets first seen in
    /// the selected scan.
    /// </summary>
    [ObservableProperty]
    private int _assetHighUnique = 8;
    [ObservableProperty]
    private int _assetMediumUnique = 12;
    [ObservableProperty]
    private int _assetLowUnique = 9;
    /// <summary>
    /// Equals the sum of the four unique counts above, 3 + 8 + 12 + 9 = 32. Nothing recomputes it
    /// when one of them is assigned.
    /// </summary>
    [ObservableProperty]
    private int _assetTotalUnique = 32;
    // Patch management panel
    [ObservableProperty]
    private int _patchUniquePlugins = 16;
    /// <summary>
    /// Counts distinct plugins, kept separate from the finding count in PatchTotalFindings.
    /// </summary>
    [ObservableProperty]
    private int _patchOldestDays = 28;
    /// <summary>
    /// A whole number of days, so any fractional age has to be rounded before it is assigned.
    /// </summary>
    [ObservableProperty]
    private int _patchTotalFindings = 75;
    /// <summary>
    /// PatchVeryHigh through PatchLow repeat the asset panel's 22, 48, 90 and 70 but are their own
    /// fields. Updating the asset counts leaves these unchanged.
    /// </summary>
    [ObservableProperty]
    private int _patchVeryHigh = 22;
    [ObservableProperty]
    private int _patchHigh = 48;
    [ObservableProperty]
    private int _patchMedium = 90;
    [ObservableProperty]
    private int _patchLow = 70;
    // Cyber Awareness Advisories panel
    [ObservableProperty]
    private int _iavmAdvisories = 2;
    /// <summary>
    /// Stands apart from the three type counts that follow, which add up to 18 + 12 + 8 = 38. No
    /// field stores that sum.
    /// </summary>
    [ObservableProperty]
    private int _iavaCount = 18;
    [ObservableProperty]
    private int _iavbCount = 12;
    [ObservableProperty]
    private int _iavtCount = 8;
    // ------------------- Additional Scan-Delta Metrics -------------------
    [ObservableProperty] private string _onTimeSub = "%";
    /// <summary>
    /// Kept as a preformatted string, so a new value must already be rounded and formatted, here to
    /// two decimals, before it is assigned. The unit lives in RegressionSub.
    /// </summary>
    [ObservableProperty] private string _regressionValue = "3.42";
    /// <summary>
    /// Holds only the unit suffix, as OnTimeSub does, so the unit can change without touching the
    /// value string.
    /// </summary>
    [ObservableProperty] private string _regressionSub   = "%";
}
