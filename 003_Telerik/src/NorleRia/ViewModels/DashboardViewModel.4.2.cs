/*
 * Holds the dashboard's bindable state as fields that the CommunityToolkit source generator turns
 * into public properties, each raising change notifications when set. The fields cover scan result
 * counts, a scan-info drawer, data-quality violations, a count-mode toggle, software and port list
 * status, and a patch detail drawer. Other code of the view model sets these values, and bound
 * views refresh from the notifications.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorleRia.Helpers;
using Microsoft.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;

namespace NorleRia.ViewModels;

/// <summary>
/// ViewModel for the Dashboard page, holding metrics and KPI data.
/// </summary>
public partial class DashboardViewModel : BaseViewModel
{
    /// <summary>
    /// These scan counters are ints, so they read zero until something assigns them.
    /// </summary>
    [ObservableProperty] private int _scanGood;
    [ObservableProperty] private int _scanBad;
    [ObservableProperty] private int _scanOther;
    [ObservableProperty] private int _scanCredentialed;
    [ObservableProperty] private int _scanNonCredentialed;
    [ObservableProperty] [NotNull] private string _scanDateRange;
    [ObservableProperty] private int _scanFindingsTotal;
    [ObservableProperty] private string? _scanInfoDrawerTitle;
    [ObservableProperty] private string? _scanInfoDrawerFile;

    [ObservableProperty] private int _siHosts;
    [ObservableProperty] private int _siFindings;
    [ObservableProperty] private int _siCritical;
    [ObservableProperty] private int _siHigh;
    /// <summary>
    /// Starts as an empty collection rather than null, so a bound list can render before any fields
    /// are loaded.
    /// </summary>
    [ObservableProperty] [NotNull] private IReadOnlyList<ScanInfoField> _scanInfoFields = [];
    /// <summary>
    /// Setting ScanInfoRaw also raises a change notification for HasScanInfoRaw, so anything bound
    /// to that flag refreshes along with the text.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasScanInfoRaw))] private string? _scanInfoRaw;
    [ObservableProperty] private bool _hasViolations;
    [ObservableProperty] private int _violatingScansCount;
    /// <summary>
    /// Starts with the passing message, matching HasViolations and ViolatingScansCount at their
    /// false and zero defaults.
    /// </summary>
    [ObservableProperty] [NotNull] private string _violationsSummary = "All scans pass data quality rules.";
    [ObservableProperty] [NotNull] private string _scanIssues = "";
    [ObservableProperty] private bool _scanHasIssues;
    [ObservableProperty] private bool _countByUniquePlugin;
    [ObservableProperty] [NotNull] private string _countModeLabel = "Total";
    /// <summary>
    /// Each list status starts as a dash with an empty detail, and both its issue and OK flags
    /// start false.
    /// </summary>
    [ObservableProperty] [NotNull] private string _softwareListValue = "—";
    [ObservableProperty] [NotNull] private string _softwareListDetail = "";
    [ObservableProperty] private bool _softwareListHasIssues;
    [ObservableProperty] private bool _softwareListOk;
    [ObservableProperty] [NotNull] private string _portsListValue = "—";
    [ObservableProperty] [NotNull] private string _portsListDetail = "";
    [ObservableProperty] private bool _portsListHasIssues;
    [ObservableProperty] private bool _portsListOk;
    [ObservableProperty] private string? _patchDrawerTitle;
    [ObservableProperty] private string? _patchDrawerPluginId;
    [ObservableProperty] private string? _patchDrawerSeverity;
    /// <summary>
    /// As with ScanInfoRaw, changing the description or output also notifies HasPatchDescription or
    /// HasPatchOutput.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasPatchDescription))] private string? _patchDrawerDescription;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasPatchOutput))] private string? _patchDrawerOutput;
}
