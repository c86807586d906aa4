/*
 * Holds the dashboard's panel state as fields that the CommunityToolkit source generator turns
 * into public properties with change notification, so a bound view updates when any of them is
 * assigned. Most panel figures are stored as preformatted strings with placeholder defaults, lists
 * start empty rather than null, and counts start at zero.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using NorleRia.Helpers;

namespace NorleRia.ViewModels;

public partial class DashboardViewModel : BaseViewModel
{
    /// <summary>
    /// Text values keep their placeholders, such as "0" or "--", until computed figures are
    /// assigned; assigning through the generated property rather than the field is what notifies
    /// the view.
    /// </summary>
    [ObservableProperty] private string _subLikelyExploited = "0";
    /// <summary>
    /// Replacing a list with a new instance raises notification, but adding items to the existing
    /// List&lt;T&gt; does not, because List&lt;T&gt; has no collection-change events.
    /// </summary>
    [ObservableProperty] private List<EpssRow> _epssRows = new();
    /// <summary>
    /// Starts false, which matches the default remediation title and the empty detail text.
    /// </summary>
    [ObservableProperty] private bool _hasRemediationHistory;
    [ObservableProperty] private string _remediationTitle = "No prior remediation";
    [ObservableProperty] private string _remediationDetail = "";
    [ObservableProperty] private string _overdueValue = "0";
    [ObservableProperty] private string _overdueSub = "open findings";
    [ObservableProperty] private string _medianFixValue = "\u2014";
    [ObservableProperty] private string _medianFixSub = ">180d";
    [ObservableProperty] private string _onTimeValue = "--";
    [ObservableProperty] private string _onTimeSub = "--";
    [ObservableProperty] private string _regressionValue = "0";
    [ObservableProperty] private string _regressionSub = "resurfaced findings";
    [ObservableProperty] private List<RemediationSeverityRow> _remediationSeverityRows = new();
    [ObservableProperty] private List<AgingRow> _backlogRows = new();
    [ObservableProperty] private List<MonthFlow> _monthRows = new();
    [ObservableProperty] private List<ChartSegment> _nessusSeverityChart = new();
    [ObservableProperty] private List<ChartSegment> _dodSeverityChart = new();
    [ObservableProperty] private List<AgingRow> _agingRows = new();
    [ObservableProperty] private List<TopFinding> _topFindings = new();
    [ObservableProperty] private List<TopHost> _topHosts = new();
    /// <summary>
    /// Integer counts default to zero; each severity count has a matching Unique counterpart, and
    /// the totals are separate fields rather than sums computed here.
    /// </summary>
    [ObservableProperty] private int _assetHostCount;
    [ObservableProperty] private int _assetHostsWithCritical;
    [ObservableProperty] private string _assetTopHost = "";
    [ObservableProperty] private int _assetVeryHigh;
    [ObservableProperty] private int _assetHigh;
    [ObservableProperty] private int _assetMedium;
    [ObservableProperty] private int _assetLow;
    [ObservableProperty] private int _assetTotal;
    [ObservableProperty] private int _assetVeryHighUnique;
    [ObservableProperty] private int _assetHighUnique;
    [ObservableProperty] private int _assetMediumUnique;
    [ObservableProperty] private int _assetLowUnique;
    [ObservableProperty] private int _assetTotalUnique;
}
