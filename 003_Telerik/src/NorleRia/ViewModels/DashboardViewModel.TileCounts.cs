/*
 * Holds the numbers and text shown on the dashboard tiles as observable fields. The MVVM toolkit
 * source generator turns each [ObservableProperty] field into a public property that raises change
 * notifications when assigned, so bound views refresh. This part declares state only.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorleRia.Helpers;

namespace NorleRia.ViewModels
{
    public partial class DashboardViewModel : BaseViewModel
    {
        /// <summary>
        /// Patch tile counters start at zero until assigned.
        /// </summary>
        [ObservableProperty] int _patchUniquePlugins;
        [ObservableProperty] int _patchOldestDays;
        [ObservableProperty] int _patchTotalFindings;
        [ObservableProperty] int _patchVeryHigh;
        [ObservableProperty] int _patchHigh;
        [ObservableProperty] int _patchMedium;
        [ObservableProperty] int _patchLow;

        [ObservableProperty] int _iavmAdvisories;
        [ObservableProperty] int _iavaCount;
        [ObservableProperty] int _iavbCount;
        [ObservableProperty] int _iavtCount;

        [ObservableProperty] int _scanGood;
        [ObservableProperty] int _scanBad;
        [ObservableProperty] int _scanOther;
        [ObservableProperty] int _scanCredentialed;
        [ObservableProperty] int _scanNonCredentialed;
        /// <summary>
        /// String fields start as empty strings rather than null, so bindings have a value before
        /// any data is loaded.
        /// </summary>
        [ObservableProperty] string _scanDateRange = "";
        [ObservableProperty] int _scanFindingsTotal;
        [ObservableProperty] string _scanInfoDrawerTitle = "";
        [ObservableProperty] string _scanInfoDrawerFile = "";

        [ObservableProperty] int _siHosts;
        [ObservableProperty] int _siFindings;
        [ObservableProperty] int _siCritical;
        [ObservableProperty] int _siHigh;

        /// <summary>
        /// Starts as the shared empty array, not null, so it can be enumerated before any fields
        /// are assigned.
        /// </summary>
        [ObservableProperty] IReadOnlyList<ScanInfoField> _scanInfoFields = Array.Empty<ScanInfoField>();
        /// <summary>
        /// Assigning ScanInfoRaw also raises a change notification for HasScanInfoRaw, so bindings
        /// to that flag are re-evaluated.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasScanInfoRaw))]
        string _scanInfoRaw = "";
        [ObservableProperty] bool _hasViolations;
        [ObservableProperty] int _violatingScansCount;
        [ObservableProperty] string _violationsSummary = "";
        [ObservableProperty] string _scanIssues = "";
        [ObservableProperty] bool _scanHasIssues;
        /// <summary>
        /// These defaults are shown until replaced.
        /// </summary>
        [ObservableProperty] string _countModeLabel = "Counting by unique plugins";
        [ObservableProperty] string _softwareListValue = "—";
        [ObservableProperty] string _softwareListDetail = "";
        [ObservableProperty] bool _softwareListHasIssues;
    }
}
