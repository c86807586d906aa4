using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorleRia.Helpers;
using NorleRia.Localization;
using VelriLio.Maui.Baseline.Services;

namespace NorleRia.ViewModels;

/// <summary>
/// Backs the Dashboard page: surfaces the imported .nessus dataset as high-level
/// summaries (totals, severity breakdown, most prevalent findings, top hosts) ready
/// to bind to charts and KPI cards.
/// The aggregations are computed in <see cref="DashboardAnalytics"/>; this object just
/// holds them and resets when a new session is imported.
/// </summary>
public partial class DashboardViewModel : BaseViewModel
{
    /// <summary>
    /// Either the count of hosts that actually have findings, or the total scanned host
    /// tally (which counts scanned-but-clean hosts too) - see the count-mode toggle.
    /// </summary>
    public int Filtered_TotalHosts => CountByUniquePlugin ? AssetHostCount : TotalHosts;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFiltered), nameof(Filtered_TotalHosts))]
    public partial string? DashboardFilterDescription { get; set; }

    /// <summary>The dashboard's overall filter flag - true once anything's been drilled into,
    /// either tile - the one flag the shared fields and generic labels below all bind to.</summary>
    public bool IsFiltered => !string.IsNullOrEmpty(DashboardFilterDescription);

    // Cortex styling constants
    private static readonly Color _critColor = Color.FromArgb("#ff3b3b");
    private static readonly Color _critText = Colors.White;
    private static readonly Color _critBg = Color.FromArgb("#1a1a1a");
    private static readonly Color _critBorder = Color.FromArgb("#ff3b3b");

    private static readonly Color _warningColor = Color.FromArgb("#ffd600");
    private static readonly Color _warningText = Color.FromArgb("#1a1a1a");
    private static readonly Color _warningBg = Color.FromArgb("#1a1a1a");
    private static readonly Color _warningBorder = Color.FromArgb("#ffd600");

    private static readonly Color _greenColor = Color.FromArgb("#00ff00");
    private static readonly Color _greenText = Color.FromArgb("#1a1a1a");
    private static readonly Color _greenBg = Color.FromArgb("#1a1a1a");
    private static readonly Color _greenBorder = Color.FromArgb("#00ff00");

    // Nuclear / VeryHigh
    public Brush AssetNuclearBadgeBg => new SolidColorBrush(_critBg);
    public Brush AssetNuclearBadgeBorder => new SolidColorBrush(_critBorder);
    public Brush AssetNuclearBadgeText => new SolidColorBrush(_critText);

    public Brush AssetCriticalBadgeBg => new SolidColorBrush(_critBg);
    public Brush AssetCriticalBadgeBorder => new SolidColorBrush(_critBorder);
    public Brush AssetCriticalBadgeText => new SolidColorBrush(_critText);

    // High / ConsistentWarning
    public Brush AssetConsistentWarningBadgeBg => new SolidColorBrush(_warningBg);
    public Brush AssetConsistentWarningBadgeBorder => new SolidColorBrush(_warningBorder);
    public Brush AssetConsistentWarningBadgeText => new SolidColorBrush(_warningText);

    public Brush AssetHighBadgeBg => new SolidColorBrush(_warningBg);
    public Brush AssetHighBadgeBorder => new SolidColorBrush(_warningBorder);
    public Brush AssetHighBadgeText => new SolidColorBrush(_warningText);

    // Medium / AllIsWell
    public Brush AssetAllIsWellBadgeBg => new SolidColorBrush(_greenBg);
    public Brush AssetAllIsWellBadgeBorder => new SolidColorBrush(_greenBorder);
    public Brush AssetAllIsWellBadgeText => new SolidColorBrush(_greenText);

    public Brush AssetMediumBadgeBg => new SolidColorBrush(_greenBg);
    public Brush AssetMediumBadgeBorder => new SolidColorBrush(_greenBorder);
    public Brush AssetMediumBadgeText => new SolidColorBrush(_greenText);

    public Brush AssetLowBadgeBg => new SolidColorBrush(_greenBg);
    public Brush AssetLowBadgeBorder => new SolidColorBrush(_greenBorder);
    public Brush AssetLowBadgeText => new SolidColorBrush(_greenText);

    // Unique Asset Theming
    public Brush AssetNuclearBadgeUniqueBg => new SolidColorBrush(_critBg);
    public Brush AssetNuclearBadgeUniqueBorder => new SolidColorBrush(_critBorder);
    public Brush AssetNuclearBadgeUniqueText => new SolidColorBrush(_critText);

    public Brush AssetCriticalBadgeUniqueBg => new SolidColorBrush(_critBg);
    public Brush AssetCriticalBadgeUniqueBorder => new SolidColorBrush(_critBorder);
    public Brush AssetCriticalBadgeUniqueText => new SolidColorBrush(_critText);

    public Brush AssetConsistentWarningBadgeUniqueBg => new SolidColorBrush(_warningBg);
    public Brush AssetConsistentWarningBadgeUniqueBorder => new SolidColorBrush(_warningBorder);
    public Brush AssetConsistentWarningBadgeUniqueText => new SolidColorBrush(_warningText);

    public Brush AssetHighBadgeUniqueBg => new SolidColorBrush(_warningBg);
    public Brush AssetHighBadgeUniqueBorder => new SolidColorBrush(_warningBorder);
    public Brush AssetHighBadgeUniqueText => new SolidColorBrush(_warningText);

    public Brush AssetAllIsWellBadgeUniqueBg => new SolidColorBrush(_greenBg);
    public Brush AssetAllIsWellBadgeUniqueBorder => new SolidColorBrush(_greenBorder);
    public Brush AssetAllIsWellBadgeUniqueText => new SolidColorBrush(_greenText);

    public Brush AssetMediumBadgeUniqueBg => new SolidColorBrush(_greenBg);
    public Brush AssetMediumBadgeUniqueBorder => new SolidColorBrush(_greenBorder);
    public Brush AssetMediumBadgeUniqueText => new SolidColorBrush(_greenText);

    public Brush AssetLowBadgeUniqueBg => new SolidColorBrush(_greenBg);
    public Brush AssetLowBadgeUniqueBorder => new SolidColorBrush(_greenBorder);
    public Brush AssetLowBadgeUniqueText => new SolidColorBrush(_greenText);

    // Total Restored Badge Colors
    public Brush BadgeTotalBg => AssetTotal > 0 ? new SolidColorBrush(_critBg) : new SolidColorBrush(_greenBg);
    /// <summary>
    /// Any finding at all turns the total badge to the critical colours, and zero shows green.
    /// </summary>
    public Brush BadgeTotalBorder => AssetTotal > 0 ? new SolidColorBrush(_critBorder) : new SolidColorBrush(_greenBorder);
    public Brush BadgeTotalText => AssetTotal > 0 ? new SolidColorBrush(_critText) : new SolidColorBrush(_greenText);

    public Brush BadgeTotalUniqueBg => AssetTotalUnique > 0 ? new SolidColorBrush(_critBg) : new SolidColorBrush(_greenBg);
    public Brush BadgeTotalUniqueBorder => AssetTotalUnique > 0 ? new SolidColorBrush(_critBorder) : new SolidColorBrush(_greenBorder);
    public Brush BadgeTotalUniqueText => AssetTotalUnique > 0 ? new SolidColorBrush(_critText) : new SolidColorBrush(_greenText);

    // Patch Summary Theming
    public Brush PatchCriticalBadgeBg => PatchVeryHigh > 0 ? new SolidColorBrush(_critBg) : new SolidColorBrush(_greenBg);
    public Brush PatchCriticalBadgeBorder => PatchVeryHigh > 0 ? new SolidColorBrush(_critBorder) : new SolidColorBrush(_greenBorder);
    public Brush PatchCriticalBadgeText => PatchVeryHigh > 0 ? new SolidColorBrush(_critText) : new SolidColorBrush(_greenText);

    /// <summary>
    /// Patch High shows the warning colours when above 0 and green at 0.
    /// </summary>
    public Brush PatchHighBadgeBg => PatchHigh > 0 ? new SolidColorBrush(_warningBg) : new SolidColorBrush(_greenBg);
    public Brush PatchHighBadgeBorder => PatchHigh > 0 ? new SolidColorBrush(_warningBorder) : new SolidColorBrush(_greenBorder);
    public Brush PatchHighBadgeText => PatchHigh > 0 ? new SolidColorBrush(_warningText) : new SolidColorBrush(_greenText);

    public Brush PatchMediumBadgeBg => PatchMedium > 0 ? new SolidColorBrush(_greenBg) : new SolidColorBrush(_greenBg);
    public Brush PatchMediumBadgeBorder => PatchMedium > 0 ? new SolidColorBrush(_greenBorder) : new SolidColorBrush(_greenBorder);
    public Brush PatchMediumBadgeText => PatchMedium > 0 ? new SolidColorBrush(_greenText) : new SolidColorBrush(_greenText);

    public Brush PatchLowBadgeBg => PatchLow > 0 ? new SolidColorBrush(_greenBg) : new SolidColorBrush(_greenBg);
    public Brush PatchLowBadgeBorder => PatchLow > 0 ? new SolidColorBrush(_greenBorder) : new SolidColorBrush(_greenBorder);
    public Brush PatchLowBadgeText => PatchLow > 0 ? new SolidColorBrush(_greenText) : new SolidColorBrush(_greenText);


    // Adopted / Scanner Badges
    public Brush BadgeScannedBg => TotalScans > 0 ? new SolidColorBrush(_greenBg) : new SolidColorBrush(_warningBg);
    public Brush BadgeScannedBorder => TotalScans > 0 ? new SolidColorBrush(_greenBorder) : new SolidColorBrush(_warningBorder);
    public Brush BadgeScannedText => TotalScans > 0 ? new SolidColorBrush(_greenText) : new SolidColorBrush(_warningText);
    
    /// <summary>
    /// This badge shows the critical colours when either count is above 0 and the warning colours
    /// otherwise; it never shows green.
    /// </summary>
    public Brush BadgeIavmBg => (TotalIAVMs > 0 || IavmAffectedHosts > 0) ? new SolidColorBrush(_critBg) : new SolidColorBrush(_warningBg);
    public Brush BadgeIavmBorder => (TotalIAVMs > 0 || IavmAffectedHosts > 0) ? new SolidColorBrush(_critBorder) : new SolidColorBrush(_warningBorder);
    public Brush BadgeIavmText => (TotalIAVMs > 0 || IavmAffectedHosts > 0) ? new SolidColorBrush(_critText) : new SolidColorBrush(_warningText);
    
    // --- IAVM Summary Badges ---
    public Brush BadgeTotalIavmsBg => TotalIAVMs > 0 ? new SolidColorBrush(_critBg) : new SolidColorBrush(_greenBg);
    public Brush BadgeTotalIavmsBorder => TotalIAVMs > 0 ? new SolidColorBrush(_critBorder) : new SolidColorBrush(_greenBorder);
    public Brush BadgeTotalIavmsText => TotalIAVMs > 0 ? new SolidColorBrush(_critText) : new SolidColorBrush(_greenText);

    public Brush BadgeIavmAdvisoriesBg => IavmAdvisories > 0 ? new SolidColorBrush(_critBg) : new SolidColorBrush(_greenBg);
    public Brush BadgeIavmAdvisoriesBorder => IavmAdvisories > 0 ? new SolidColorBrush(_critBorder) : new SolidColorBrush(_greenBorder);
    public Brush BadgeIavmAdvisoriesText => IavmAdvisories > 0 ? new SolidColorBrush(_critText) : new SolidColorBrush(_greenText);

    public Brush BadgeIavmAffectedHostsBg => IavmAffectedHosts > 0 ? new SolidColorBrush(_critBg) : new SolidColorBrush(_greenBg);
    public Brush BadgeIavmAffectedHostsBorder => IavmAffectedHosts > 0 ? new SolidColorBrush(_critBorder) : new SolidColorBrush(_greenBorder);
    public Brush BadgeIavmAffectedHostsText => IavmAffectedHosts > 0 ? new SolidColorBrush(_critText) : new SolidColorBrush(_greenText);

    public Brush BadgeIavaBg => IavaCount > 0 ? new SolidColorBrush(_critBg) : new SolidColorBrush(_greenBg);
    public Brush BadgeIavaBorder => IavaCount > 0 ? new SolidColorBrush(_critBorder) : new SolidColorBrush(_greenBorder);
    public Brush BadgeIavaText => IavaCount > 0 ? new SolidColorBrush(_critText) : new SolidColorBrush(_greenText);

    public Brush BadgeIavbBg => IavbCount > 0 ? new SolidColorBrush(_critBg) : new SolidColorBrush(_greenBg);
    public Brush BadgeIavbBorder => IavbCount > 0 ? new SolidColorBrush(_critBorder) : new SolidColorBrush(_greenBorder);
    public Brush BadgeIavbText => IavbCount > 0 ? new SolidColorBrush(_critText) : new SolidColorBrush(_greenText);

    public Brush BadgeIavtBg => IavtCount > 0 ? new SolidColorBrush(_critBg) : new SolidColorBrush(_greenBg);
    public Brush BadgeIavtBorder => IavtCount > 0 ? new SolidColorBrush(_critBorder) : new SolidColorBrush(_greenBorder);
    public Brush BadgeIavtText => IavtCount > 0 ? new SolidColorBrush(_critText) : new SolidColorBrush(_greenText);

    /// <summary>
    /// Re-projects the Dashboard summary from the SAME derivation the report uses
    /// (<c>DashboardAnalytics.Build</c> over the live connectivity-filtered store), so the
    /// charts/badges always match the PoAM report. Called by the coordinator's
    /// <c>PoamProcessingStarted</c> seam - both the file-import and Remediation-Plan-restore
    /// paths fire it once the store is ready.
    /// </summary>
    public void RefreshFromStore()
    {
        var nessus = _coordinator.Nessus;
        // This is not awaited, so the call returns before any tile changes. The new values land
        // later from the main-thread block in PopulateSummary.
        _ = PopulateSummary(nessus._dtVulns, nessus._dtScanStatus);
    }

    /// <summary>
    /// Aging buckets come from the report's own rule (<c>Scan Date &lt; today - DoD days</c>),
    /// CVE/CVEZ counts from its own span KPIs - so a new configurable rule flows through
    /// here. IAVM numbers are still recomputed (they don't depend on the inactive rule set).
    /// </summary>
    internal async Task PopulateSummary(DataTable vulns, DataTable scanStatus)
    {
        // Rebinds every card count, resetting any drill-down - covers a fresh dataset load
        // (LoadFromFile / mid-session + RefreshFromStore) same as the case above.
        ClearConfig();

        // These are raised straight after ClearConfig so their tiles re-read at once. The fresh
        // numbers are raised again by their own setters further down.
        OnPropertyChanged(nameof(TotalScans));
        OnPropertyChanged(nameof(TotalHosts));
        OnPropertyChanged(nameof(CredentialedPercent));
        OnPropertyChanged(nameof(TotalIAVMs));
        OnPropertyChanged(nameof(IavmAffectedHosts));

        // The business rules only feed ScanInfoAnalytics.
        var bizRules = _coordinator.Settings.BusinessRules;

        // All four builders run one after another on a single thread-pool task and only read the
        // tables. Nothing in this lambda may set a bindable property, because results are applied
        // in the main-thread block below.
        var (assetTotals, patchSummary, s, scanInfo) = await Task.Run(
                () => (CreateAssetTotals(vulns, scanStatus),
                       CreatePatchSummary(vulns),
                       DashboardAnalytics.Build(vulns, scanStatus),
                       ScanInfoAnalytics.Build(vulns, bizRules)));

        // This is read on the calling thread, not inside the Task.Run. When the table is null,
        // every IAV count below comes out 0.
        var iavTable = _coordinator.Reports._dtIAVs;

        // Distinct external references in the IAV table, optionally limited to one prefix.
        int CountReferences(string? prefix)
        {
            // A missing table or a missing column counts as zero references instead of throwing.
            if (iavTable != null && iavTable.Columns.Contains("External Reference"))
            {
                // Blank references are dropped, and both the prefix test and the de-duplication
                // ignore case. For example, "IAVA-1", "iava-1" and "IAVB-2" give 2 with no prefix,
                // 1 for "IAVA" and 1 for "IAVB".
                return iavTable.AsEnumerable()
                    .Select(r => r["External Reference"]?.ToString())
                    .Where(x => !string.IsNullOrWhiteSpace(x)
                                && (prefix == null || x!.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Count();
            }
            return 0;
        }


        // iavms counts rows, not distinct references, so it can exceed the advisory count. For
        // example, one reference on three hosts gives iavms 3, iavmAdvisories 1 and iavmHosts 3.
        var iavms = iavTable?.Rows.Count ?? 0;
        // Distinct host addresses are counted ignoring case, and blank cells are skipped.
        var iavmHosts = iavTable != null && iavTable.Columns.Contains("Host IP")
            ? iavTable.AsEnumerable()
                .Select(r => r["Host IP"]?.ToString())
                .Where(h => !string.IsNullOrWhiteSpace(h))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Count()
            : 0;
        var iavmAdvisories = CountReferences(null);
        var iava = CountReferences("IAVA");
        var iavb = CountReferences("IAVB");
        var iavt = CountReferences("IAVT");

        // Every bindable assignment from the summary happens inside this block so bindings update
        // on the UI thread.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // The column name is bracketed because the localized Total name may contain spaces.
            AssetTotalsView = new DataView(assetTotals)
            {
                Sort = $"[{Localization.ColumnNames.Total}] DESC"
            };
            PatchSummaryView = new DataView(patchSummary)
            {
                Sort = $"[Severity] DESC, [{Localization.ColumnNames.AffectedHosts}] DESC"
            };
            // Each new view is paired with a cleared filter so that a filter string from the
            // previous dataset is not applied to the new rows.
            PatchFilter = null;

            ScanStatusView = new DataView(_coordinator.Nessus._dtScanStatus);
            ScanStatusFilter = null;

            ScanInfoView = new DataView(scanInfo.Table)
            {
                Sort = "[Scan Date] DESC"
            };
            ScanDateRange = scanInfo.DateRange;

            // Compliance is already computed per row by ScanInfoAnalytics - count it directly
            // rather than re-evaluating the rules with a second "HasViolation" column.
            var issues = scanInfo.Table.AsEnumerable()
                .Count(r => r["Compliance"] as string == "Issues");
            var totalScans = scanInfo.Table.Rows.Count;
            ViolatingScansCount = issues;
            HasViolations = issues > 0;
            // For example, 1 issue out of 1 scan reads "1 of 1 scan", and 2 out of 5 reads "2 of 5
            // scans". With no issues the summary is empty.
            ViolationsSummary = issues > 0
                ? $"{issues} of {totalScans} scan{(totalScans == 1 ? "" : "s")} violate scan policy — see the Scan Information tab."
                : "";
            RecomputeListHealth();

            // Dashboard "Scan Findings" counts Critical through Low and excludes Info - count
            // finding occurrences (one per scan row), not assets.
            ScanFindingsTotal = s.ByOccurrence.Total;
            IavmSummaryView = new DataView(_coordinator.Reports._dtIAVs);
            IavmFilter = null;
            TotalScans = totalScans;
            TotalHosts = s.TotalHosts;
            CredentialedPercent = s.CredentialedPercent;
            TotalIAVMs = iavms;
            IavmAffectedHosts = iavmHosts;
            TopFindings = s.TopFindings;
            TopHosts = s.TopHosts;
            // _summary must be assigned before ApplyCountMode is called, which matches the guard
            // in OnDashboardFilterDescriptionChanged.
            _summary = s;
            ApplyCountMode();

            // IAViT asset-management tally: every vulnerability by severity.
            AssetHostCount = s.AssetHostCount;
            AssetHostsWithCritical = s.AssetHostsWithCritical;
            AssetTopHost = s.AssetTopHost;
            // The VeryHigh tiles are fed from the Critical severity bucket.
            AssetVeryHigh = s.ByOccurrence.Critical;
            AssetHigh = s.ByOccurrence.High;
            AssetMedium = s.ByOccurrence.Medium;
            AssetLow = s.ByOccurrence.Low;
            // The total is the sum of the four severities, and Info is never included. For
            // example, 3 + 5 + 10 + 2 gives 20, and any value above 0 turns the Total badges to
            // the critical colours.
            AssetTotal = AssetVeryHigh + AssetHigh + AssetMedium + AssetLow;

            AssetVeryHighUnique = s.ByPlugin.Critical;
            AssetHighUnique = s.ByPlugin.High;
            AssetMediumUnique = s.ByPlugin.Medium;
            AssetLowUnique = s.ByPlugin.Low;
            // This is the same sum over the unique-plugin buckets, for example 1 + 2 + 4 + 1 = 8.
            // It drives the BadgeTotalUnique colours.
            AssetTotalUnique = AssetVeryHighUnique + AssetHighUnique + AssetMediumUnique + AssetLowUnique;

            // IAViT patch-summary tallies.
            PatchUniquePlugins = s.PatchUniquePlugins;
            PatchOldestDays = s.PatchOldestDays;
            PatchTotalFindings = s.PatchTotalFindings;
            PatchVeryHigh = s.PatchCritical;
            PatchHigh = s.PatchHigh;
            PatchMedium = s.PatchMedium;
            PatchLow = s.PatchLow;

            // IAViT IAVM tallies.
            IavmAdvisories = iavmAdvisories;
            IavaCount = iava;
            IavbCount = iavb;
            IavtCount = iavt;

            // IAViT Scans tallies.
            ScanGood = s.ScanGood;
            ScanBad = s.ScanBad;
            ScanOther = s.ScanOther;
            ScanCredentialed = s.ScanCredentialed;
            ScanNonCredentialed = s.ScanNonCredentialed;
        });
    }
    
    // --- Generic Action Menu (Dashboard Drawers) ---
    [ObservableProperty] public partial bool SoftwareListOk { get; set; }

    [ObservableProperty]
    public partial string PortsListValue { get; set; }

    [ObservableProperty]
    public partial string? PortsListDetail { get; set; }

    [ObservableProperty]
    public partial bool PortsListHasIssues { get; set; }

    [ObservableProperty]
    public partial bool PortsListOk { get; set; }

    [ObservableProperty] public partial string PatchDrawerTitle { get; set; }
    [ObservableProperty] public partial string PatchDrawerPluginId { get; set; }
    [ObservableProperty] public partial string PatchDrawerSeverity { get; set; }
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPatchDescription))]
    public partial string PatchDrawerDescription { get; set; }
    /// <summary>
    /// Each Has* flag is false for an empty string, which lets the drawer hide that section.
    /// </summary>
    public bool HasPatchDescription => !string.IsNullOrEmpty(PatchDrawerDescription);
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPatchOutput))]
    public partial string PatchDrawerOutput { get; set; }
    public bool HasPatchOutput => !string.IsNullOrEmpty(PatchDrawerOutput);

    [ObservableProperty] public partial string IavmDrawerTitle { get; set; }
    [ObservableProperty] public partial string IavmDrawerRef { get; set; }
    [ObservableProperty] public partial string IavmDrawerPluginId { get; set; }
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasIavmDescription))]
    public partial string IavmDrawerDescription { get; set; }
    public bool HasIavmDescription => !string.IsNullOrEmpty(IavmDrawerDescription);
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasIavmOutput))]
    public partial string IavmDrawerOutput { get; set; }
    public bool HasIavmOutput => !string.IsNullOrEmpty(IavmDrawerOutput);

    /// <summary>
    /// This reads the saved setting directly, not CountByUniquePlugin, and no change notification
    /// is raised for it here.
    /// </summary>
    public bool IsUniquePluginCountMode => _settings?.DashboardCountByUniquePlugin ?? false;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOccurrenceCountMode))]
    public partial bool CountByUniquePlugin { get; set; }

    public bool IsOccurrenceCountMode => !CountByUniquePlugin;

    partial void OnCountByUniquePluginChanged(bool value)
    {
        // The mode is persisted before the tiles are re-applied, so a restart comes back in the
        // same mode.
        _settings.DashboardCountByUniquePlugin = value;
        ApplyCountMode();
    }

    /// <summary>Sets the ports badge; an optional single-line <paramref name="detail"/> (e.g.
    /// the configured browser path) is kept off the badge and shown after the value, dimmer.</summary>
    public void SetDashboardPortsList(string value, bool hasIssues, string? detail = null)
    {
        // This sets PortsListValue, PortsListDetail and PortsListHasIssues only; PortsListOk is
        // not touched.
        PortsListValue = value;
        PortsListDetail = detail;
        PortsListHasIssues = hasIssues;
    }


    // Active drill-down criteria behind the Dashboard "Vulnerabilities" table. Bound to
    // the page by a DataTrigger, and cleared by ClearConfig (status bar reset) so the
    // table reverts to the full Assets totals.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDrilledDown))]
    public partial string? FilteredSeverity { get; set; }

    // Plugin-family drill-down (set by the host-page "Ports" card's "View All" link), the
    // counterpart to FilteredSeverity above - drives DashboardPage's DataTrigger, not the
    // Details association. Mutually exclusive with itself and with FilteredSeverity: each
    // setter clears the other, mirroring OnDrillDownPluginChanged/OnDrillDownSeverityChanged.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDrilledDown))]
    public partial string? FilteredFamily { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDrilledDown))]
    public partial string? FilteredHost { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDrilledDown))]
    public partial string? FilteredAssessmentObjective { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDrilledDown))]
    public partial string? FilteredPluginId { get; set; }

    /// <summary>True while the VulnerabilitiesTable total label is drilled into a
    /// severity or plugin - the title switches to "vulnerability by occurrence" then.</summary>
    public bool IsDrilledDown => !string.IsNullOrWhiteSpace(FilteredSeverity) || !string.IsNullOrWhiteSpace(FilteredFamily) || !string.IsNullOrWhiteSpace(FilteredHost) || !string.IsNullOrWhiteSpace(FilteredAssessmentObjective) || !string.IsNullOrWhiteSpace(FilteredPluginId);

    [ObservableProperty] public partial string? ServerPageTitle { get; set; }

    /// <summary>
    /// While a filter is active and it matches no findings, this tile shows blank rather than 0 or
    /// the unfiltered count.
    /// </summary>
    public string TotalScansDisplay => AssetTotal == 0 && IsFiltered ? "" : TotalScans.ToString();
    [ObservableProperty] public partial int TotalHosts { get; set; }
    public string TotalHostsDisplay => AssetTotal == 0 && IsFiltered ? "" : Filtered_TotalHosts.ToString();
    [ObservableProperty] public partial double CredentialedPercent { get; set; }
    [ObservableProperty] public partial int TotalIAVMs { get; set; }
    [ObservableProperty] public partial int IavmAffectedHosts { get; set; }
    [ObservableProperty] private IReadOnlyList<KeyValuePair<string, int>> severityBreakdown = [];

    [ObservableProperty] public partial string? FamiliesSeeMoreText { get; set; }
    [ObservableProperty] public partial string? FamiliesTableTitle { get; set; }
    [ObservableProperty] public partial string? TopHostsTitle { get; set; }
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Is_AssetTotals), nameof(Is_ScanStatus), nameof(Is_Scanned), nameof(Is_Vulnerabilities), nameof(Is_PoAMs), nameof(Is_PoAMsCredentialed), nameof(Is_PoAMsNonCredentialed), nameof(Is_IAVM), nameof(Is_IAVMA), nameof(Is_IAVB), nameof(Is_IAVT))]
    public partial int DashboardTables { get; set; } = 1;

    /// <summary>
    /// The default value of 1 sets none of these flags, and codes 11 and 12 select none of them
    /// either.
    /// </summary>
    public bool Is_AssetTotals => DashboardTables == 2;
    public bool Is_ScanStatus => DashboardTables == 13;
    public bool Is_Scanned => DashboardTables == 14;
    public bool Is_Vulnerabilities => DashboardTables == 3;
    public bool Is_PoAMs => DashboardTables == 4;
    public bool Is_PoAMsCredentialed => DashboardTables == 5;
    public bool Is_PoAMsNonCredentialed => DashboardTables == 6;
    public bool Is_IAVM => DashboardTables == 7;
    public bool Is_IAVMA => DashboardTables == 8;
    public bool Is_IAVB => DashboardTables == 9;
    public bool Is_IAVT => DashboardTables == 10;


    // Status-bar filter (Careful, Nuclear, etc)
    // Severity-label drill-down: snaps the three dashboard charts, Vulnerabilities,
    // Assets, Patch Summary, and Scan Status tables to the chart's span so the label
    // doubles as a filter - the page's filtered data tables and charts will follow.
    [ObservableProperty] public partial DateTime SelectedChartSpanStart { get; set; }
    [ObservableProperty] public partial DateTime SelectedChartSpanEnd { get; set; }
    /// <summary>
    /// The 30-day span starts as the active chart span, and the 45-day and 60-day spans start off.
    /// </summary>
    [ObservableProperty] public partial bool IsChart30DayActive { get; set; } = true;
    [ObservableProperty] public partial bool IsChart45DayActive { get; set; } = false;
    [ObservableProperty] public partial bool IsChart60DayActive { get; set; } = false;
}
