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
    // Total rows that the current filter represents, label auto-updates with the title.
    public string FilterTotalLabel
        => DashboardFilterTitle is string t && !string.IsNullOrEmpty(t)
            ? $"{t} - Findings"
            : "Total Scan Findings";

    // Rebuild the filter title (appended to the generic labels) and the always-less-
    // specific fallback label when the format or active filter changes.
    private void RefreshFilterTitle()
    {
        // When _settings is null, both the open and close strings are empty.
        var open = _settings?.DashboardTitleOpen ?? "";
        var close = _settings?.DashboardTitleClose ?? "";
        var parts = new List<string>(3);
        if (!string.IsNullOrEmpty(DashboardFilterDescription)) parts.Add(DashboardFilterDescription!);
        if (!string.IsNullOrEmpty(DashboardSubfilterDescription)) parts.Add(DashboardSubfilterDescription!);
        // The generic total label is always the last part, after any filter and subfilter
        // descriptions.
        parts.Add(Strings.DashboardTotalLabel);
        // parts always ends with the total label, so the title is never empty once this has run.
        // That means FilterTotalLabel takes its "{title} - Findings" form from then on.
        DashboardFilterTitle = string.IsNullOrEmpty(open) && string.IsNullOrEmpty(close)
            ? string.Join(open, parts)
            : $"{open}{string.Join(open, parts)}{close}";

        // The poam/vulns label is the fallback for any unset full-label tiles - keep it
        // pointing at whatever the most-specific filter title currently says.
        OnPropertyChanged(nameof(FilterTotalLabel));
        // TotalScansDisplay and TotalHostsDisplay read IsFiltered, which follows
        // DashboardFilterDescription. Nothing generated raises them, so they are raised here with
        // the title.
        OnPropertyChanged(nameof(TotalScansDisplay));
        OnPropertyChanged(nameof(TotalHostsDisplay));
    }

    partial void OnDashboardFilterDescriptionChanged(string? value)
    {
        RefreshFilterTitle();
        // The active filter itself scopes what every tile shows, not just its label.
        if (_summary is not null) ApplyCountMode();
    }

    /// <summary>
    /// The subfilter only changes the title text, so unlike the main filter it does not re-apply
    /// the count mode.
    /// </summary>
    partial void OnDashboardSubfilterDescriptionChanged(string? value) => RefreshFilterTitle();

    /// <summary>
    /// These handlers persist each plugin-mode count to settings as it changes, so it does not have
    /// to be recomputed on startup. Nothing is persisted while _settings is null.
    /// </summary>
    partial void OnFilteredTotalCountByPluginChanged(string? value)
    {
        if (_settings is not null) _settings.DashboardFilteredTotalCountByPlugin = value;
    }

    partial void OnFilteredVeryHighCountByPluginChanged(string? value)
    {
        if (_settings is not null) _settings.DashboardFilteredVeryHighCountByPlugin = value;
    }

    partial void OnFilteredHighCountByPluginChanged(string? value)
    {
        if (_settings is not null) _settings.DashboardFilteredHighCountByPlugin = value;
    }

    partial void OnFilteredMediumCountByPluginChanged(string? value)
    {
        if (_settings is not null) _settings.DashboardFilteredMediumCountByPlugin = value;
    }

    partial void OnFilteredLowCountByPluginChanged(string? value)
    {
        if (_settings is not null) _settings.DashboardFilteredLowCountByPlugin = value;
    }

    // A tile's label: follows the settings format normally, or stands alone when the user
    // has given that tile its own full label above via the menu.
    static string TileLabel(string? overrideLabel, string fullLabel, string shortLabel)
        => string.IsNullOrEmpty(overrideLabel) ? fullLabel : $"{overrideLabel} {shortLabel}";

    /// <summary>
    /// These handlers are hand-written, not generated. Each one stores the title in settings, then
    /// raises the label that reads it.
    /// </summary>
    private void OnPoamDashboardTileTitleChanged(string value)
    {
        if (_settings is not null) _settings.DashboardPoamTileTitle = value;
        OnPropertyChanged(nameof(PoamLabelDisplay));
    }

    private void OnVulnsDashboardTileTitleChanged(string value)
    {
        if (_settings is not null) _settings.DashboardVulnsTileTitle = value;
        OnPropertyChanged(nameof(FilterTotalLabel));
    }

    private void OnFilteredTotalTileTitleChanged(string value)
    {
        if (_settings is not null) _settings.DashboardFilteredTotalTileTitle = value;
        OnPropertyChanged(nameof(FilteredTotalLabel));
    }

    private void OnFilteredVeryHighTileTitleChanged(string value)
    {
        if (_settings is not null) _settings.DashboardFilteredVeryHighTileTitle = value;
        OnPropertyChanged(nameof(FilteredVeryHighLabel));
    }

    private void OnFilteredHighTileTitleChanged(string value)
    {
        if (_settings is not null) _settings.DashboardFilteredHighTileTitle = value;
        OnPropertyChanged(nameof(FilteredHighLabel));
    }

    private void OnFilteredMediumTileTitleChanged(string value)
    {
        if (_settings is not null) _settings.DashboardFilteredMediumTileTitle = value;
        OnPropertyChanged(nameof(FilteredMediumLabel));
    }

    private void OnFilteredLowTileTitleChanged(string value)
    {
        if (_settings is not null) _settings.DashboardFilteredLowTileTitle = value;
        OnPropertyChanged(nameof(FilteredLowLabel));
    }

    /// <summary>
    /// The label-style properties feed computed display strings, which need their own change
    /// notification.
    /// </summary>
    partial void OnPoamLabelStyleChanged(NorleRia.Helpers.PoamLabelStyle value)
        => OnPropertyChanged(nameof(PoamLabelDisplay));

    partial void OnVulnsLabelStyleChanged(NorleRia.Helpers.PoamLabelStyle value)
        => OnPropertyChanged(nameof(FilterTotalLabel));

    partial void OnIavIavmTileLabelStyleChanged(NorleRia.Helpers.PoamLabelStyle value)
        => OnPropertyChanged(nameof(IavIavmTileLabel));

    /// <summary>
    /// The badge text is computed from the list state, so it is re-raised here.
    /// </summary>
    partial void OnSoftwareListStateChanged(PluginListState value)
        => OnPropertyChanged(nameof(SoftwareListBadgeText));

    partial void OnPortsListStateChanged(PluginListState value)
        => OnPropertyChanged(nameof(PortsListBadgeText));

    /// <summary>
    /// Either the count of hosts that actually have findings, or the total scanned host
    /// tally (which counts scanned-but-clean hosts too) - see the count-mode toggle.
    /// </summary>
    public int Filtered_TotalHosts => CountByUniquePlugin ? AssetHostCount : TotalHosts;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilterTotalLabel), nameof(FullOrShortLabel), nameof(IsFiltered), nameof(VulnsTableTitle), nameof(Filtered_TotalHosts))]
    public partial string? DashboardFilterDescription { get; set; }

    /// <summary>Set in addition to the main filter when a second tile is also drilling down
    /// (e.g. a Scan Information daily-severity chart) - appended to the combined dashboard title.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilterTotalLabel), nameof(FullOrShortLabel), nameof(IsFiltered), nameof(VulnsTableTitle))]
    public partial string? DashboardSubfilterDescription { get; set; }

    /// <summary>The combined title shown on the tile currently being filtered - the generic
    /// "Total Scan Findings" word(s) plus any active filter descriptions, built once here so
    /// the table label stays a plain binding rather than a code-behind assignment.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilterTotalLabel))]
    public partial string? DashboardFilterTitle { get; set; }

    [ObservableProperty] public partial int FilteredTotalCountByOccurrence { get; set; }

    /// <summary>Both the big always-on value and the small readout below it - see the toggle.</summary>
    public string FilteredTotalCount => CountByUniquePlugin ? FilteredTotalCountByPlugin : FilteredTotalCountByOccurrence.ToString();

    /// <summary>The current filter's own totals by occurrence - shown alongside the settings
    /// current filter's unique-plugin count (<see cref="FilteredTotalCountByPlugin"/>) as a smaller readout,
    /// every time the dashboard refreshes against a filter.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredTotalCount))]
    public partial string? FilteredTotalSettingsCountByOccurrence { get; set; }

    /// <summary>Always the current filter's unique-plugin count, regardless of the current count-mode setting,
    /// persisted so it doesn't have to be recomputed on every startup - see
    /// the FilteredTotalCount readout this sits beside.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredTotalCount))]
    public partial string? FilteredTotalCountByPlugin { get; set; }

    [ObservableProperty] public partial int FilteredVeryHighCountByOccurrence { get; set; }

    /// <summary>Both the big always-on value and the small readout below it - see the toggle.</summary>
    public string FilteredVeryHighCount => CountByUniquePlugin ? FilteredVeryHighCountByPlugin : FilteredVeryHighCountByOccurrence.ToString();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredVeryHighCount))]
    public partial string? FilteredVeryHighSettingsCountByOccurrence { get; set; }

    /// <summary>See <see cref="FilteredTotalCountByPlugin"/> - same exception.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredVeryHighCount))]
    public partial string? FilteredVeryHighCountByPlugin { get; set; }

    [ObservableProperty] public partial int FilteredHighCountByOccurrence { get; set; }

    /// <summary>Both the big always-on value and the small readout below it - see the toggle.</summary>
    public string FilteredHighCount => CountByUniquePlugin ? FilteredHighCountByPlugin : FilteredHighCountByOccurrence.ToString();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredHighCount))]
    public partial string? FilteredHighSettingsCountByOccurrence { get; set; }

    /// <summary>See <see cref="FilteredTotalCountByPlugin"/> - same exception.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredHighCount))]
    public partial string? FilteredHighCountByPlugin { get; set; }

    [ObservableProperty] public partial int FilteredMediumCountByOccurrence { get; set; }

    /// <summary>Both the big always-on value and the small readout below it - see the toggle.</summary>
    public string FilteredMediumCount => CountByUniquePlugin ? FilteredMediumCountByPlugin : FilteredMediumCountByOccurrence.ToString();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredMediumCount))]
    public partial string? FilteredMediumSettingsCountByOccurrence { get; set; }

    /// <summary>See <see cref="FilteredTotalCountByPlugin"/> - same exception.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredMediumCount))]
    public partial string? FilteredMediumCountByPlugin { get; set; }

    [ObservableProperty] public partial int FilteredLowCountByOccurrence { get; set; }

    /// <summary>Both the big always-on value and the small readout below it - see the toggle.</summary>
    public string FilteredLowCount => CountByUniquePlugin ? FilteredLowCountByPlugin : FilteredLowCountByOccurrence.ToString();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredLowCount))]
    public partial string? FilteredLowSettingsCountByOccurrence { get; set; }

    /// <summary>See <see cref="FilteredTotalCountByPlugin"/> - same exception.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredLowCount))]
    public partial string? FilteredLowCountByPlugin { get; set; }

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
    
    // --- IAViT Badges ---
    public Brush BadgeVulnerabilityAgeRiskBg => OldestScanAge.StartsWith("!") || OldestScanAge.Contains("Days") ? new SolidColorBrush(_critBg) : new SolidColorBrush(_greenBg);
    public Brush BadgeVulnerabilityAgeRiskBorder => OldestScanAge.StartsWith("!") || OldestScanAge.Contains("Days") ? new SolidColorBrush(_critBorder) : new SolidColorBrush(_greenBorder);
    public Brush BadgeVulnerabilityAgeRiskText => OldestScanAge.StartsWith("!") || OldestScanAge.Contains("Days") ? new SolidColorBrush(_critText) : new SolidColorBrush(_greenText);

    /// <summary>
    /// Only text containing "Verified" shows green. Any other text, including an empty string,
    /// shows the critical colours.
    /// </summary>
    public Brush BadgeSslViolationBg => SslViolationText.Contains("Verified") ? new SolidColorBrush(_greenBg) : new SolidColorBrush(_critBg);
    public Brush BadgeSslViolationBorder => SslViolationText.Contains("Verified") ? new SolidColorBrush(_greenBorder) : new SolidColorBrush(_critBorder);
    public Brush BadgeSslViolationText => SslViolationText.Contains("Verified") ? new SolidColorBrush(_greenText) : new SolidColorBrush(_critText);

    public Brush BadgeProtocolViolationBg => ProtocolViolationText.Contains("Verified") ? new SolidColorBrush(_greenBg) : new SolidColorBrush(_critBg);
    public Brush BadgeProtocolViolationBorder => ProtocolViolationText.Contains("Verified") ? new SolidColorBrush(_greenBorder) : new SolidColorBrush(_critBorder);
    public Brush BadgeProtocolViolationText => ProtocolViolationText.Contains("Verified") ? new SolidColorBrush(_greenText) : new SolidColorBrush(_critText);

    public Brush BadgeCvezFindingsBg => CvezFindingsText.Contains("Verified") ? new SolidColorBrush(_greenBg) : new SolidColorBrush(_critBg);
    public Brush BadgeCvezFindingsBorder => CvezFindingsText.Contains("Verified") ? new SolidColorBrush(_greenBorder) : new SolidColorBrush(_critBorder);
    public Brush BadgeCvezFindingsText => CvezFindingsText.Contains("Verified") ? new SolidColorBrush(_greenText) : new SolidColorBrush(_critText);
    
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
        // Re-anchor the aging window to whatever scans are loaded now.
        _dodCutoffAtLoad = DashboardAnalytics.Dod8500WindowStart();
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

        // The connectivity options only feed ScanInfoAnalytics. When the filter is off, null is
        // passed, and a null extra-IP list stays null rather than becoming an empty set.
        var bizRules = _settings.EnableConnectivityFilter
            ? new BusinessRuleOptions(_settings.IpifyPublicIp, _settings.AdditionalPublicIps?.ToHashSet())
            : null;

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

        var scans = scanStatus.Rows.Count;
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
            TotalScans = scans;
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

    /// <summary>The dialog commands the drawer's value-cell links use; owned by the host
    /// page (which resolves them) and wired in through <see cref="DashboardPage"/>.</summary>
    public HostInsightsViewModel? Insights { get; set; }

    /// <summary>
    /// Maps a software-panel cell to a release URL: R with GitHub/PyPI/GitLab, Python (tries PyPI).
    /// For R the enterprise/public switch picks the repository - a GitHub repo becomes the
    /// internal GitLab project, and GitLab links only appear when enterprise is on.
    /// Returns null when the cell is empty, unmappable, or that repository is disabled.
    /// </summary>
    private string? ResolveSoftwareLink(SoftwareRow row)
    {
        if (string.IsNullOrWhiteSpace(row.Name))
        {
            return null;
        }
        // Python rows are resolved before the language check, so they get a link whatever their
        // Language value is.
        if (row.Identification == SoftwareIdentification.Python)
        {
            return _packageLinks.TryResolve(PackageKind.Python, row.Name, row.Version, _settings);
        }
        // Past this point only R rows that carry a repository can produce a link.
        if (!string.Equals(row.Language, "R", StringComparison.OrdinalIgnoreCase)
            || string.IsNullOrWhiteSpace(row.Repository))
        {
            return null;
        }

        // The repository is trimmed once, and that trimmed value is used both for the tests and
        // for the lookup.
        string repositoryHeader = row.Repository.Trim();
        PackageKind kind;
        // GitHub is tested first, so a value matching both patterns is handled as GitHub.
        if (IsGitHubUrl(repositoryHeader))
        {
            kind = PackageKind.R;   // GitHub repo URL - format({package}/{version}/)
        }
        else if (repositoryHeader.Contains("gitlab.com", StringComparison.OrdinalIgnoreCase))
        {
            kind = PackageKind.RGitLab;            // gitlab.com repo URL
            // A gitlab.com address yields no link unless enterprise links are switched on.
            if (!_settings.DashboardOpenEnterpriseLinks)
            {
                return null;                       // GitLab links only with enterprise on
            }
        }
        else
        {
            kind = PackageKind.RGitLab;            // bare name - Enterprise GitLab project search
        }

        return _packageLinks.TryResolve(kind, repositoryHeader, row.Version, _settings);
    }

    /// <summary>
    /// The trailing slash is required, so a bare "github.com" with no path does not count as a
    /// GitHub URL.
    /// </summary>
    static bool IsGitHubUrl(string value) =>
        value.Contains("github.com/", StringComparison.OrdinalIgnoreCase)
        || value.Contains("raw.githubusercontent.com/", StringComparison.OrdinalIgnoreCase);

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

    [RelayCommand]
    private async Task OpenPatchDetailsAsync(string pluginIdStr)
    {
        // A non-numeric id returns without touching the drawer, so it keeps whatever it showed
        // last.
        if (!long.TryParse(pluginIdStr, out long pid))
        {
            return;
        }

        // One parameterized lookup for the whole store - MatchesPlugin normalizes the id
        // filter to digits-only, so "Match IDs that look like" is honored either way.
        var rwTag = PluginModelStore.PluginListsReadWriteTag();
        // Only the first matching row is shown when several plugins match the id.
        var row = (await PluginModelStore.RowsForPluginFilterAsync(pid, rwTag)).FirstOrDefault();
        if (row is not null)
        {
            PatchDrawerTitle = row.Name ?? "";
            PatchDrawerSeverity = row.Severity ?? "";
            PatchDrawerPluginId = row.PluginId ?? "";
            PatchDrawerDescription = row.Description ?? "";
            PatchDrawerOutput = row.PluginOutput ?? "";
        }
        else
        {
            PatchDrawerTitle = "Unknown Plugin";
            PatchDrawerSeverity = "";
            // The raw clicked id is kept so the drawer still shows what was asked for.
            PatchDrawerPluginId = pluginIdStr;
        }
    }

    [RelayCommand]
    private async Task OpenIavmDetailsAsync(string refStr)
    {
        System.Diagnostics.Debug.WriteLine($"[OpenIavmDetailsAsync] Fired with ref: '{refStr}'");

        // Only plugin rows whose Filename equals this tag are considered for the lookup.
        const string reTag = "Nessus_ReadWrite";

        // Lookup indexer: a reference id with several plugins behind it (or none) must not
        // throw out of the command.
        System.Collections.Generic.ILookup<string, PluginModel> models;
        // The rows are read fully and the lookup is built before the database handle is disposed.
        using (var db = await PluginModelStore.OpenReadOnlyAsync())
        {
            var rows = await PluginModelStore.AllRowsAsync(db);
            models = Nessus.LookupWhere(rows, r => r.Filename == reTag, r => r.RefId);
        }

        // The lookup indexer returns an empty sequence for an unknown key. FirstOrDefault then
        // gives null, and the command falls into the not-found branch instead of throwing.
        if (models[refStr].FirstOrDefault() is { } row)
        {
            IavmDrawerTitle = row.RefId ?? "";
            IavmDrawerRef = row.RefId ?? "";
            IavmDrawerPluginId = row.PluginId ?? "";
            IavmDrawerDescription = row.Name ?? "";
            // For example, a row with family "Windows" and base score 7.5 produces "Family:
            // Windows" and "CVSS: 7.5" on two lines.
            IavmDrawerOutput = $"Family: {row.Family}\nCVSS: {row.CvssBaseScore}";
            System.Diagnostics.Debug.WriteLine($"[OpenIavmDetailsAsync] Found row for ref '{refStr}'");
        }
        else
        {
            IavmDrawerTitle = "Unknown IAVM";
            IavmDrawerRef = refStr;
            IavmDrawerPluginId = "";
            IavmDrawerDescription = "Check diagnostics log: details not found.";
            IavmDrawerOutput = "";
            System.Diagnostics.Debug.WriteLine($"[OpenIavmDetailsAsync] NO MATCH for ref '{refStr}'");
        }
    }

    // --- IAViT filter bridge ---------------------------------------------------
    // Each badge below maps to a filterable table's filter field. They all route through
    // the host (page → shell) so the page's scope banner updates and the matching filter
    // editor is revealed, rather than flipping the local filter fields directly.

    /// <summary>Open the Assets filter; a non-empty severity prefills the base clause.</summary>
    [RelayCommand]
    private void FilterAssets(string severity)
    {
        // Quotes in the severity are doubled so the value stays one literal inside the filter
        // expression, as in "O'X" becoming "O''X". The match has a wildcard on both sides, so
        // "High" becomes "Severity LIKE '%High%'", which matches any severity text containing
        // High. An empty severity opens the filter with no prefill.
        RequestFilterEdit?.Invoke(IavitMenuItem.PluginIdTotals, string.IsNullOrEmpty(severity) ? null : $"Severity LIKE '%{severity.Replace("'", "''")}%'");
    }

    /// <summary>Scan-view badge (Scan Status / Credentialed / Not Credentialed): arm that
    /// scan group's type filter and bring Scan View up.</summary>
    [RelayCommand]
    private void FilterScan(string kind)
    {
        // This does nothing when no handler is attached.
        RequestScanView?.Invoke(kind);
    }

    /// <summary>PoAM badge (Open / Open Credentialed / Open Non-Credentialed): arm that
    /// severity type filter on the PoAMs grid and bring it up.</summary>
    [RelayCommand]
    private void FilterPatch(string severity)
    {
        // This does nothing when no handler is attached.
        RequestPatchView?.Invoke(severity);
    }

    /// <summary>IAVM Assessment badge (IAVM / Advisories / IAVA / IAVB / IAVT): open the
    /// IAVM Assessment filter, prefilled on the base External Reference clause.</summary>
    [RelayCommand]
    private void FilterIavm(string refKind)
    {
        // This is a prefix match only, so "IAVA" gives "[External Reference] LIKE 'IAVA%'". Quotes
        // are doubled as in FilterAssets, and an empty kind opens the filter unprefilled.
        RequestFilterEdit?.Invoke(IavitMenuItem.PluginIdAssessment, string.IsNullOrEmpty(refKind) ? null : $"[External Reference] LIKE '{refKind.Replace("'", "''")}%'");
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

    [NotifyPropertyChangedFor(nameof(Is1c))]
    [ObservableProperty]
    private int chartsMenu = 1;

    [NotifyPropertyChangedFor(nameof(IsIAViT))]
    [NotifyPropertyChangedFor(nameof(CurrentColumns))]
    [ObservableProperty]
    private bool isMaximized;

    [NotifyPropertyChangedFor(nameof(IsScanThreatMode), nameof(CurrentColumns))]
    [ObservableProperty]
    private ViewMode currentViewMode = ViewMode.ScanInformation;

    [ObservableProperty] public partial DataView? AssetTotalsView { get; set; }
    [ObservableProperty] public partial DataView? PatchSummaryView { get; set; }
    [ObservableProperty] private DataView? iavmSummaryView;
    [ObservableProperty] private DataView? scanStatusView;
    [ObservableProperty] private DataView? scanInfoView;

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

    /// <summary>Plugin drill-down name ("{pluginId} - {name}") bound to the label.</summary>
    public string? DrillDownPluginLabel => $"{FilteredPluginId} {MainPage.PgsLnChar1}{PluginNameLookup?.Invoke(FilteredPluginId ?? "")}{MainPage.PgsLnChar2}";

    /// <summary>Unit anchored to the scan window - the dashboard's own Dashboard_POAMs_Within_Dod_8500_days setting.</summary>
    public string VulnsAgingUnit => $"{DefaultDodGoalDays} look-back days";

    [ObservableProperty] public partial string? ServerPageTitle { get; set; }

    [ObservableProperty] private string? scanStatusFilter;
    [ObservableProperty] public partial string? IavmFilter { get; set; }
    [ObservableProperty] public partial string? PatchFilter { get; set; }

    [ObservableProperty] public partial int TotalScans { get; set; }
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

    [ObservableProperty] public partial IReadOnlyList<TopItem> TopFindings { get; set; } = [];

    /// <summary>Dashboard.aspx plugin-family diversity panel - tallied live from
    /// <see cref="Nessus_FAM_ID"/>; independent of the selected table's own data.</summary>
    [ObservableProperty] public partial List<FamilyTally>? PluginFamilies { get; set; }
    [ObservableProperty] public partial string? FamiliesSeeMoreText { get; set; }
    [ObservableProperty] public partial string? FamiliesTableTitle { get; set; }
    [ObservableProperty] public partial string? TopHostsTitle { get; set; }
    [ObservableProperty] public partial IReadOnlyList<TopItem> TopHosts { get; set; } = [];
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


    /// <summary>Full report returned by the most recent rule-pack evaluation. Null on
    /// a fresh VM until <c>EvaluateAsync</c> runs at least once.</summary>
    [ObservableProperty] private ScanInfoReport? scanInfoReport;

    /// <summary>Flattened, sortable single-file violation list - the data source for the
    /// "Scan Information" dashboard grid. One row per (scan file, violation).</summary>
    [ObservableProperty] public partial IReadOnlyList<ScanViolationRow> ScanViolationRows { get; set; } =
        Array.Empty<ScanViolationRow>();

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
    [ObservableProperty] public partial BadgeSetState BadgeScanned_OldestScanAge { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgeScanned_CvezFindings { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgeScanned_Protocols { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgeScanned_SslTls { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgePoam_Credentialed { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgePoam_NonCredentialed { get; set; } = BadgeSetState.Success;

    /// <summary>Status-bar <c>Assets</c> badges - fed by <see cref="ApplyBadges"/> from
    /// the page's <c>RestoreBadges</c> map (default / enumerated preset / custom).</summary>
    [ObservableProperty] public partial BadgeSetState BadgeAssets_VeryHigh { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgeAssets_High { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgeAssets_Medium { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgeAssets_Low { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgeAssets_Total { get; set; } = BadgeSetState.Success;

    /// <summary>Status-bar <c>Assets Unique</c> badges. See <see cref="BadgeAssets_VeryHigh"/>.</summary>
    [ObservableProperty] public partial BadgeSetState BadgeUnique_VeryHigh { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgeUnique_High { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgeUnique_Medium { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgeUnique_Low { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgeUnique_Total { get; set; } = BadgeSetState.Success;

    /// <summary>Status-bar <c>Patch Summary</c> badges. No <c>Total</c> variant - the
    /// patch summary grid total isn't a standalone badge. See <see cref="BadgeAssets_VeryHigh"/>.</summary>
    [ObservableProperty] public partial BadgeSetState BadgePatch_VeryHigh { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgePatch_High { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgePatch_Medium { get; set; } = BadgeSetState.Success;
    [ObservableProperty] public partial BadgeSetState BadgePatch_Low { get; set; } = BadgeSetState.Success;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPluginIDs))]
    public partial IavitMenuItem FilterTarget { get; set; } = IavitMenuItem.PluginIdTotals;

    public bool IsPluginIDs => FilterTarget == IavitMenuItem.PluginIdTotals;

    // Contextual title for the Vulnerabilities sheet
    [ObservableProperty] public partial string VulnsTableTitle { get; set; } = Strings.DashboardTotalLabel;

    // "PoAM View" LDAP chip text - each setter pushes that region's own syntax through
    // BuildIaViTClause.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DashboardFilterClause), nameof(IsFilterClauseActive))]
    public partial string? FilterAssetsClause { get; set; }

    /// <summary>
    /// A clause that fails validation stays in FilterAssetsClause and is not copied to another
    /// region's clause. The failure is recorded only in FilterTotalsErrorMessage.
    /// </summary>
    partial void OnFilterAssetsClauseChanged(string? value) // Re-validate the Filter Clause QueryFilterValidation
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                // The clause is validated against the PluginIdTotals table, whichever region is
                // active at the time.
                QueryFilterValidation.Validate(value, Data.FilterTable.PluginIdTotals);
                FilterTotalsErrorMessage = null;
            }
            else
            {
                FilterTotalsErrorMessage = null;
            }

            // Outside Scan Status, the clause is copied into the active region's own clause: PoAM
            // tables get PoamFilterClause, IAVM tables get IavmFilterClause. Any other table keeps
            // it only in FilterAssetsClause, and Scan Status never receives it.
            if (Is_PoAMs || Is_PoAMsCredentialed || Is_PoAMsNonCredentialed)
                PoamFilterClause = value;
            else if (Is_IAVM || Is_IAVMA || Is_IAVB || Is_IAVT)
                IavmFilterClause = value;

            // These are raised explicitly because the routed copies above do not come through
            // FilterAssetsClause's own notifications.
            OnPropertyChanged(nameof(DashboardFilterClause));
            OnPropertyChanged(nameof(IsFilterClauseActive));
        }
        catch (FormatException ex)
        {
            OnPropertyChanged(nameof(DashboardFilterClause));
            OnPropertyChanged(nameof(IsFilterClauseActive));
            FilterTotalsErrorMessage = ex.Message;
        }
    }
    
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DashboardFilterClause), nameof(IsFilterClauseActive))]
    public partial string? PoamFilterClause { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DashboardFilterClause), nameof(IsFilterClauseActive))]
    public partial string? IavmFilterClause { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DashboardFilterClause), nameof(IsFilterClauseActive))]
    public partial string? ScanFilterClause { get; set; }

    /// <summary>The IAViT LDAP chip for the dashboard's active region; null when that
    /// region's clause is empty, which is what leaves the chip hidden.</summary>
    public string? DashboardFilterClause => Is_ScanStatus
        ? ScanFilterClause
        : Is_PoAMs || Is_PoAMsCredentialed || Is_PoAMsNonCredentialed
            ? PoamFilterClause
            : Is_IAVM || Is_IAVMA || Is_IAVB || Is_IAVT
                ? IavmFilterClause
                : FilterAssetsClause;

    /// <summary>
    /// This resets every region's clause.
    /// </summary>
    public void ClearIaVitClauses()
    {
        // Clearing this first runs OnFilterAssetsClauseChanged, which clears the error message and
        // pushes null into the active region's clause. The lines below then clear every region's
        // clause regardless of which is active.
        FilterAssetsClause = null;
        PoamFilterClause = null;
        IavmFilterClause = null;
        ScanFilterClause = null;
    }
}
