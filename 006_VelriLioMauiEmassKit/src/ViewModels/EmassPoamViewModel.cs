/*
 * Backs a POA&M workspace page. It loads a spreadsheet export through PoamDataService, builds the
 * visible row list and a set of dashboard cards from the service's items, and fills a four-tab
 * detail drawer for one chosen item. Loading goes through LoadFileCoreAsync, which also updates
 * the saved path and the recent-file picker. The service's DataChanged event drives OnDataChanged,
 * which re-filters the rows and recomputes the cards. ApplyFilterAsync stacks the dropdown filter,
 * the search text and the active card filter, and reruns whenever any of the three changes. Other
 * commands open an item's web page or its checklist findings, or export the loaded items back to
 * Excel.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>
/// The POA&amp;M workspace view model: loads an eMASS export, filters it, feeds the
/// dashboard cards, and drives the item detail drawer.
/// </summary>
public partial class EmassPoamViewModel : ObservableObject
{
    /// <summary>
    /// Dropdown filter labels, listed in FilterOptions. The FilterOngoing value also serves as the
    /// exact PoamStatus text that ApplyFilterAsync compares against, so changing its wording
    /// changes which rows count as Ongoing.
    /// </summary>
    public const string FilterAll = "All";
    public const string FilterOngoing = "Ongoing";
    public const string FilterWrongControl = "Ongoing - Wrong Control";
    public const string FilterWrongSeverity = "Ongoing - Wrong Severity";
    public const string FilterDuplicates = "Ongoing - Duplicates";
    public const string FilterNotOpen = "Ongoing - Not Open in Scans";

    // Dashboard card filter keys.
    public const string CardSecurityCheck = "SecurityCheck";
    /// <summary>
    /// Each card key is passed as the FilterByCard command parameter. It is matched by
    /// ApplyFilterAsync, FriendlyCardLabel and the *CardActive flags, so all four must use the same
    /// strings.
    /// </summary>
    public const string CardEmptyFields = "EmptyFields";
    public const string CardDevicesAffected = "DevicesAffected";
    public const string CardWrongControl = "WrongControl";
    public const string CardWrongSeverity = "WrongSeverity";
    public const string CardOngoingNotInScan = "OngoingNotInScan";
    public const string CardMilestoneExpiring = "MilestoneExpiring";
    public const string CardMilestoneExpired = "MilestoneExpired";

    private readonly PoamDataService _poam;
    private readonly ChecklistDataAccess _checklist;
    private readonly IEmassKitSettings _settings;
    private readonly IFileDialogService _dialogs;
    private readonly EmassKitOptions _options;
    /// <summary>
    /// Set on the first InitializeAsync call so that later calls on the same instance do nothing.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// While true, OnSelectedRecentFileChanged ignores picker changes. This lets code show a path
    /// in the picker without starting another load of that file.
    /// </summary>
    private bool _suppressRecentSelection;

    public EmassPoamViewModel(PoamDataService poam, ChecklistDataAccess checklist, IEmassKitSettings settings,
        IFileDialogService dialogs, EmassKitOptions options)
    {
        // The service's DataChanged event is subscribed last, after every tab exists, because
        // OnDataChanged reads and fills state that the earlier lines set up.
        _poam = poam;
        _checklist = checklist;
        _settings = settings;
        _dialogs = dialogs;
        _options = options;
        // Assigns the backing field directly rather than the generated property. This way
        // OnDetailExpandedChanged does not fire and write the same value straight back to settings
        // during construction.
        _detailExpanded = settings.PoamDetailExpanded;
        // Each drawer tab gets its own settings key prefix, so per-tab state stored through
        // settings stays separate.
        ItemTab = new DrawerFieldsViewModel(settings, "poam.item");
        RiskTab = new DrawerFieldsViewModel(settings, "poam.risk");
        ValidationTab = new DrawerFieldsViewModel(settings, "poam.validation");
        RemediationTab = new DrawerFieldsViewModel(settings, "poam.remediation");
        ItemTab.HeaderActionText = "Edit in eMASS";
        // The Item tab's header button runs the same command as the per-row Edit action.
        // PopulateDrawer later supplies the item as its parameter and decides whether the button
        // is visible.
        ItemTab.HeaderActionCommand = EditInEmassCommand;
        _poam.DataChanged += (_, _) => OnDataChanged();
    }

    /// <summary>
    /// The rows the grid shows. ApplyFilterAsync clears and refills this same instance rather than
    /// replacing it, so existing bindings stay attached.
    /// </summary>
    public ObservableCollection<PoamItem> Items { get; } = new();

    /// <summary>
    /// A bound mirror of the recent-file list kept in settings. RefreshRecentFiles keeps it in
    /// sync.
    /// </summary>
    public ObservableCollection<string> RecentFiles { get; } = new();

    /// <summary>The CollectionView's SelectedItems target — the rows currently selected.</summary>
    public ObservableCollection<object> SelectedItems { get; } = new();

    /// <summary>
    /// The order here is the order the dropdown shows. FilterAll is the default and applies no
    /// status restriction.
    /// </summary>
    public IReadOnlyList<string> FilterOptions { get; } = new[]
    {
        FilterAll, FilterOngoing, FilterWrongControl, FilterWrongSeverity, FilterDuplicates, FilterNotOpen,
    };

    [ObservableProperty] private string _drawerTitle = string.Empty;

    [ObservableProperty] private string _selectedFilter = FilterAll;

    [ObservableProperty] private string _searchText = string.Empty;

    [ObservableProperty] private bool _isBusy;

    [ObservableProperty] private bool _hasData;

    [ObservableProperty] private string _templateDisplay = string.Empty;

    /// <summary>
    /// Changing the selected row also raises change notifications for the two milestone tab
    /// properties that depend on it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MilestoneTabState))]
    [NotifyPropertyChangedFor(nameof(MilestoneTabHeader))]
    private PoamItem? _selectedItem;

    [ObservableProperty] private bool _detailExpanded;

    /// <summary>Item tab of the detail drawer.</summary>
    public DrawerFieldsViewModel ItemTab { get; }

    /// <summary>Risk tab of the detail drawer.</summary>
    public DrawerFieldsViewModel RiskTab { get; }

    /// <summary>Validation tab of the detail drawer.</summary>
    public DrawerFieldsViewModel ValidationTab { get; }

    /// <summary>Remediation Plan tab of the detail drawer.</summary>
    public DrawerFieldsViewModel RemediationTab { get; }

    /// <summary>
    /// Selecting a path in the recent-file picker loads that file, unless
    /// SetSelectedRecentSuppressed set it.
    /// </summary>
    [ObservableProperty] private string? _selectedRecentFile;

    /// <summary>
    /// Every card has a state, a detail text and a count. RefreshDashboards writes all three
    /// together, so each card's colour, tooltip text and number always come from the same pass.
    /// </summary>
    [ObservableProperty] private DashboardState _securityCheckDashboard;
    [ObservableProperty] private string _securityCheckDetail = string.Empty;
    [ObservableProperty] private int _securityCheckCount;

    [ObservableProperty] private DashboardState _emptyFieldsDashboard;
    [ObservableProperty] private string _emptyFieldsDetail = string.Empty;
    [ObservableProperty] private int _emptyFieldsCount;

    [ObservableProperty] private DashboardState _devicesAffectedDashboard;
    [ObservableProperty] private string _devicesAffectedDetail = string.Empty;
    [ObservableProperty] private int _devicesAffectedCount;

    [ObservableProperty] private DashboardState _wrongControlDashboard;
    [ObservableProperty] private string _wrongControlDetail = string.Empty;
    [ObservableProperty] private int _wrongControlCount;

    [ObservableProperty] private DashboardState _wrongSeverityDashboard;
    [ObservableProperty] private string _wrongSeverityDetail = string.Empty;
    [ObservableProperty] private int _wrongSeverityCount;

    [ObservableProperty] private DashboardState _ongoingNotInScanDashboard;
    [ObservableProperty] private string _ongoingNotInScanDetail = string.Empty;
    [ObservableProperty] private int _ongoingNotInScanCount;

    [ObservableProperty] private DashboardState _milestoneExpiringDashboard;
    [ObservableProperty] private string _milestoneExpiringDetail = string.Empty;
    [ObservableProperty] private int _milestoneExpiringCount;

    [ObservableProperty] private DashboardState _milestoneExpiredDashboard;
    [ObservableProperty] private string _milestoneExpiredDetail = string.Empty;
    [ObservableProperty] private int _milestoneExpiredCount;

    /// <summary>
    /// The scan-gap card is filled only by RefreshScanGapCard from a host-supplied lookup. It has
    /// no card filter key, so clicking it cannot narrow the rows.
    /// </summary>
    [ObservableProperty] private DashboardState _scanGapDashboard;
    [ObservableProperty] private string _scanGapDetail = string.Empty;
    [ObservableProperty] private int _scanGapCount;

    /// <summary>True when the host's scan-gap lookup reports that the card applies.</summary>
    [ObservableProperty] private bool _showScanGapCard;

    /// <summary>Active dashboard-card filter key, or null for no card filter.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CardFilterActive))]
    [NotifyPropertyChangedFor(nameof(CardFilterText))]
    [NotifyPropertyChangedFor(nameof(ShowCardFilterHint))]
    [NotifyPropertyChangedFor(nameof(SecurityCheckCardActive))]
    [NotifyPropertyChangedFor(nameof(EmptyFieldsCardActive))]
    [NotifyPropertyChangedFor(nameof(DevicesAffectedCardActive))]
    [NotifyPropertyChangedFor(nameof(WrongControlCardActive))]
    [NotifyPropertyChangedFor(nameof(WrongSeverityCardActive))]
    [NotifyPropertyChangedFor(nameof(OngoingNotInScanCardActive))]
    [NotifyPropertyChangedFor(nameof(MilestoneExpiringCardActive))]
    [NotifyPropertyChangedFor(nameof(MilestoneExpiredCardActive))]
    private string? _cardFilter;

    /// <summary>
    /// Null and empty both count as no card filter. FilterByCard ignores empty keys, so an empty
    /// filter can only come from outside that command.
    /// </summary>
    public bool CardFilterActive => !string.IsNullOrEmpty(CardFilter);

    public bool ShowCardFilterHint => !CardFilterActive;

    /// <summary>
    /// For example, a CardFilter of "WrongControl" yields "Filtered by card: Controls". A key with
    /// no friendly label is shown as the raw key.
    /// </summary>
    public string CardFilterText => CardFilterActive ? "Filtered by card: " + FriendlyCardLabel(CardFilter!) : string.Empty;

    /// <summary>
    /// Each flag is true only for its own card, so the view can highlight the active card. The
    /// CardFilter attributes raise a notification for each of these properties whenever the filter
    /// changes.
    /// </summary>
    public bool SecurityCheckCardActive => CardFilter == CardSecurityCheck;
    public bool EmptyFieldsCardActive => CardFilter == CardEmptyFields;
    public bool DevicesAffectedCardActive => CardFilter == CardDevicesAffected;
    public bool WrongControlCardActive => CardFilter == CardWrongControl;
    public bool WrongSeverityCardActive => CardFilter == CardWrongSeverity;
    public bool OngoingNotInScanCardActive => CardFilter == CardOngoingNotInScan;
    public bool MilestoneExpiringCardActive => CardFilter == CardMilestoneExpiring;
    public bool MilestoneExpiredCardActive => CardFilter == CardMilestoneExpired;

    /// <summary>Milestones tab header state token: "None" | "Expiring" | "Expired".</summary>
    public string MilestoneTabState => SelectedItem?.MilestoneUrgency.ToString() ?? "None";

    /// <summary>Milestones tab label — warns with a warning glyph (due soon) or a no-entry glyph (already expired).</summary>
    public string MilestoneTabHeader => SelectedItem?.MilestoneUrgency switch
    {
        MilestoneUrgency.Expiring => "⚠ Milestones — due soon",
        MilestoneUrgency.Expired => "⛔ Milestones — expired",
        _ => "Milestones",
    };

    [RelayCommand]
    private void FilterByCard(string key)
    {
        // A null or empty key leaves the current card filter untouched.
        if (string.IsNullOrEmpty(key)) return;

        // Clicking the card that is already active clears the filter; clicking any other card
        // switches to it. For example, with "EmptyFields" active, key "EmptyFields" gives null and
        // key "WrongSeverity" gives "WrongSeverity". OnCardFilterChanged then re-filters the rows.
        CardFilter = string.Equals(CardFilter, key, StringComparison.Ordinal) ? null : key;
    }

    [RelayCommand]
    private void ClearCardFilter() => CardFilter = null;

    private static string FriendlyCardLabel(string key) => key switch
    {
        CardSecurityCheck => "Security Check IDs",
        CardEmptyFields => "Blank Fields",
        CardDevicesAffected => "Devices Affected",
        CardWrongControl => "Controls",
        CardWrongSeverity => "Severity",
        CardOngoingNotInScan => "Ongoing, Not in Scan",
        CardMilestoneExpiring => "Milestone Due Soon",
        CardMilestoneExpired => "Milestone Expired",
        _ => key,
    };

    /// <summary>
    /// The web links are offered only when a base URL is configured. OpenEmassUrlAsync checks the
    /// same setting again before building a link.
    /// </summary>
    public bool ShowEmassLinks => !string.IsNullOrEmpty(_options.EmassBaseUrl);

    public bool CanShowChecklist => _checklist.CanShowChecklist;

    /// <summary>Sets the path selection without re-triggering a load (picker <c>SelectedItem</c> binding).</summary>
    private void SetSelectedRecentSuppressed(string? path)
    {
        // The generated setter calls OnSelectedRecentFileChanged synchronously, so the flag covers
        // that whole call and is cleared right after. If the path is unchanged, no handler runs at
        // all.
        _suppressRecentSelection = true;
        SelectedRecentFile = path;
        _suppressRecentSelection = false;
    }

    public async Task InitializeAsync()
    {
        // The flag is set before anything is awaited, so a second call made while auto-load is
        // still running also returns at once.
        if (_initialized) return;
        _initialized = true;

        RefreshRecentFiles();

        // Data is already loaded — show it rather than reloading from disk.
        if (_poam.HasData)
        {
            // The service may already hold data when this page first opens. In that case the
            // picker and the rows are rebuilt from the loaded state, and nothing is read from
            // disk.
            SetSelectedRecentSuppressed(_poam.LoadedFilePath);
            OnDataChanged();
            return;
        }

        var saved = _settings.PoamPath;
        // Auto-load needs three things: the setting must be on, a path must be saved, and that
        // file must still exist. If the file is gone, the page simply stays empty and shows no
        // error.
        if (_settings.PoamAutoLoad && !string.IsNullOrEmpty(saved) && File.Exists(saved))
        {
            await LoadFileAsync(saved);
        }
    }

    private void OnDataChanged()
    {
        // Handles every data change, whether from the service event or from InitializeAsync. It
        // syncs the data flag, the template label, the recent files and the picker, then
        // re-filters the rows and recomputes the dashboards.
        HasData = _poam.HasData;
        // Any template value other than these three, including the default, shows no label.
        TemplateDisplay = _poam.Template switch
        {
            PoamTemplate.Navy => "Navy template",
            PoamTemplate.Army => "Army template",
            PoamTemplate.AirForce => "Air Force template",
            _ => string.Empty,
        };
        RefreshRecentFiles();
        SetSelectedRecentSuppressed(_poam.LoadedFilePath);
        // The filter task is started without awaiting, so the dashboards are recomputed right away
        // rather than after the rows are refilled.
        _ = ApplyFilterAsync();
        RefreshDashboards();
    }

    [RelayCommand]
    private async Task BrowseAsync()
    {
        var path = await _dialogs.PickExcelFileAsync("Import POA&M eMASS export");
        // A null path means the user cancelled the picker, and nothing changes.
        if (path == null) return;
        await LoadFileAsync(path);
    }

    [RelayCommand]
    private Task LoadFileAsync(string path) => LoadFileCoreAsync(path);

    [RelayCommand]
    private void Unload()
    {
        // Clearing the saved path stops InitializeAsync from auto-loading this file next time. The
        // file stays in the recent list.
        _poam.Clear();
        _settings.PoamPath = string.Empty;
        SetSelectedRecentSuppressed(null);
    }

    private async Task<bool> LoadFileCoreAsync(string path)
    {
        // IsBusy is reset in the finally block, so the busy state ends on every path, including
        // when the import or an alert throws.
        IsBusy = true;
        try
        {
            if (!File.Exists(path))
            {
                // A missing file is dropped from the recents. The picker then goes back to
                // whatever is still loaded, so it does not keep showing the dead path.
                _settings.RemovePoamRecentFile(path);
                RefreshRecentFiles();
                SetSelectedRecentSuppressed(_poam.LoadedFilePath);
                await KitAlerts.ShowAsync("Error Loading Excel eMASS POA&M", $"The file no longer exists:\n{path}");
                return false;
            }

            var outcome = await _poam.ImportFromExcelAsync(path);
            if (!outcome.Success)
            {
                // A failed import clears the saved path and drops the file from the recents, so it
                // will neither auto-load nor be offered again. Data that was loaded before is left
                // to the service.
                _settings.PoamPath = string.Empty;
                _settings.RemovePoamRecentFile(path);
                RefreshRecentFiles();
                SetSelectedRecentSuppressed(null);
                await KitAlerts.ShowAsync(
                    "Error Loading Excel eMASS POA&M",
                    outcome.Error ?? "Failed to load the Excel file. Please check the file and try again.");
                return false;
            }

            // Setting CardFilter to null also re-filters the rows through OnCardFilterChanged.
            CardFilter = null;
            SelectedItems.Clear(); // a different item set — the old checks mean nothing.
            // Only a successful load is saved as the auto-load path and added to the recents.
            _settings.PoamPath = path;
            _settings.AddPoamRecentFile(path);
            RefreshRecentFiles();
            SetSelectedRecentSuppressed(path);
            return true;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Loads an eMASS POA&amp;M export from a path and returns whether it succeeded.
    /// </summary>
    public Task<bool> LoadFromPathAsync(string path) =>
        string.IsNullOrWhiteSpace(path) ? Task.FromResult(false) : LoadFileCoreAsync(path);

    [RelayCommand]
    private async Task ExportAsync()
    {
        // With no data loaded, the user gets an alert and no file is written.
        if (!_poam.HasData) { await KitAlerts.ShowAsync("Nothing to export", "Load a POA&M first."); return; }

        IsBusy = true;
        try
        {
            // Writes the Excel template file and hands it to the save dialog.
            var banner = new PoamExcelWriter.BannerInfo(
                "***** CONTROLLED UNCLASSIFIED INFORMATION *****",
                DateTime.Now.ToString("M/d/yyyy"),
                null, null, _options.SystemName, null, null, null, null, null, null, null);
            try
            {
                // Takes a snapshot of the service's items, so the export includes every loaded
                // item regardless of the current filters.
                var items = _poam.Items.ToList();
                // The stream is disposed once the save dialog has finished with it. Any failure
                // while writing or saving becomes an alert instead of escaping the command.
                using var stream = await PoamExcelWriter.WriteAsync(items, _poam.Template, banner);
                await _dialogs.SaveFileAsync("POAM_Export.xlsx", stream);
            }
            catch (Exception ex)
            {
                await KitAlerts.ShowAsync("Export failed", ex.Message);
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Which drawer tab (index) and field label a grid column belongs to.
    /// </summary>
    private static readonly Dictionary<string, (int TabIndex, string TopStrip)> DrawerColumnMap =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["PoamItemId"] = (0, "POA&M Item ID"),
            ["PoamStatus"] = (0, "POA&M Status"),
            ["Summary"] = (0, "Summary"),
            ["DateIdentified"] = (0, "Date Identified"),
            ["ActualCost"] = (0, "Actual Cost"),
            ["ControlsAps"] = (0, "Controls / APs"),
            ["SecurityChecks"] = (0, "Security Checks"),
            ["RawSeverity"] = (0, "Raw Severity"),
            ["ScheduledCompletionDate"] = (0, "Scheduled Completion"),
            ["RiskAcceptExpirationDate"] = (0, "Risk Accepted Expiration"),
            ["CompletionDate"] = (0, "Completion Date"),
            ["IdentificationSource"] = (0, "Identification Source"),
            ["OfficeOrg"] = (0, "Office/Org"),
            ["ResourcesRequired"] = (0, "Resources"),
            ["ControlVulnerabilityDescription"] = (0, "Vulnerability Description"),
            ["DevicesAffected"] = (0, "Devices Affected"),
            ["Severity"] = (1, "Severity"),
            ["RelevanceOfThreat"] = (1, "Relevance of Threat"),
            ["Likelihood"] = (1, "Likelihood"),
            ["Impact"] = (1, "Impact"),
            ["ResidualRiskLevel"] = (1, "Residual Risk Level"),
            ["OpenInTestResults"] = (3, "Open in Test Results?"),
            ["SecurityCheckIdIncorrect"] = (3, "Security Check ID Incorrect?"),
            ["ControlFromStigs"] = (3, "Control from STIGs"),
            ["CciFromStigs"] = (3, "CCI from STIGs"),
            ["ApFromStigs"] = (3, "Assessment Procedure from STIGs"),
            ["SeverityFromStigs"] = (3, "Severity from Test Results"),
            ["DevicesAffectedMatchResults"] = (3, "Devices Affected Match Results"),
            ["DerivedControl"] = (3, "Derived Control"),
            ["DerivedControlFamily"] = (3, "Derived Control Family"),
        };

    /// <summary>
    /// Focuses the drawer field a grid column belongs to. Returns the tab index involved,
    /// or null if the column isn't one the drawer shows or the field could not be focused.
    /// </summary>
    public int? FocusDrawerColumn(string? columnName)
    {
        // Focus is cleared on these three tabs before anything else, so even an unknown column
        // leaves no earlier field highlighted.
        ItemTab.ClearFocus();
        RiskTab.ClearFocus();
        ValidationTab.ClearFocus();

        if (string.IsNullOrEmpty(columnName) || !DrawerColumnMap.TryGetValue(columnName, out var target))
        {
            return null;
        }

        // Index 0 maps to the Item tab, 1 to Risk and 3 to Validation. Any other index gives null,
        // and the method then returns null.
        DrawerFieldsViewModel? vm =
            target.TabIndex == 0 ? ItemTab :
            target.TabIndex == 1 ? RiskTab :
            target.TabIndex == 3 ? ValidationTab : null;

        // The method also returns null when the tab cannot focus the label, for example when the
        // label text no longer matches a field it holds.
        if (vm is null || !vm.FocusField(target.TopStrip))
        {
            return null;
        }

        return target.TabIndex;
    }

    public void PopulateDrawer(PoamItem item)
    {
        // The title is the item ID with its status, such as "42  (Ongoing)". Without an ID it
        // falls back to the security checks text, then to a generic title.
        DrawerTitle = !string.IsNullOrEmpty(item.PoamItemId)
            ? $"{item.PoamItemId}  ({item.PoamStatus})"
            : item.SecurityChecks ?? "POA&M Item";

        // The labels here are also the targets in DrawerColumnMap, so renaming one means updating
        // that map too. Status values get a status chip and severity-type values get a level chip.
        ItemTab.SetFields(new[]
        {
            ("POA&M Item ID", item.PoamItemId, DrawerChipKind.None),
            ("POA&M Status", item.PoamStatus, DrawerChipKind.Status),
            ("Controls / APs", item.ControlsAps, DrawerChipKind.None),
            ("Security Checks", item.SecurityChecks, DrawerChipKind.None),
            ("Raw Severity", item.RawSeverity, DrawerChipKind.Level),
            ("Scheduled Completion", PoamColumnMap.FormatDate(item.ScheduledCompletionDate), DrawerChipKind.None),
            ("Risk Accepted Expiration", PoamColumnMap.FormatDate(item.RiskAcceptExpirationDate), DrawerChipKind.None),
            ("Completion Date", PoamColumnMap.FormatDate(item.CompletionDate), DrawerChipKind.None),
            ("Date Identified", PoamColumnMap.FormatDate(item.DateIdentified), DrawerChipKind.None),
            ("Identification Source", item.IdentificationSource, DrawerChipKind.None),
            ("Identification Source Details", item.IdentificationSourceDetails, DrawerChipKind.None),
            ("Office/Org", item.OfficeOrg, DrawerChipKind.None),
            ("Resources", item.ResourcesRequired, DrawerChipKind.None),
            ("Actual Cost", item.ActualCost, DrawerChipKind.None),
            ("Comments", item.EmassComments, DrawerChipKind.None),
            ("Summary", item.Summary, DrawerChipKind.None),
            ("Vulnerability Description", item.ControlVulnerabilityDescription, DrawerChipKind.None),
            ("Devices Affected", item.DevicesAffected, DrawerChipKind.None),
            ("Mitigations", item.Mitigations, DrawerChipKind.None),
        });

        RiskTab.SetFields(new[]
        {
            ("Severity", item.Severity, DrawerChipKind.Level),
            ("Relevance of Threat", item.RelevanceOfThreat, DrawerChipKind.Level),
            ("Likelihood", item.Likelihood, DrawerChipKind.Level),
            ("Impact", item.Impact, DrawerChipKind.Level),
            ("Residual Risk Level", item.ResidualRiskLevel, DrawerChipKind.Level),
            ("Resulting Residual Risk", item.ResultingResidualRisk, DrawerChipKind.Level),
            ("Predisposing Conditions", item.PredisposingConditions, DrawerChipKind.None),
            ("Threat Description", item.ThreatDescription, DrawerChipKind.None),
            ("Impact Description", item.ImpactDescription, DrawerChipKind.None),
            ("Recommendations", item.Recommendations, DrawerChipKind.None),
        });

        ValidationTab.SetFields(new[]
        {
            ("Open in Test Results?", item.OpenInTestResults, DrawerChipKind.None),
            ("Security Check ID Incorrect?", item.SecurityCheckIdIncorrect, DrawerChipKind.None),
            ("Control from STIGs", item.ControlFromStigs, DrawerChipKind.None),
            ("CCI from STIGs", item.CciFromStigs, DrawerChipKind.None),
            ("Assessment Procedure from STIGs", item.ApFromStigs, DrawerChipKind.None),
            ("Severity from Test Results", item.SeverityFromStigs, DrawerChipKind.Level),
            ("Devices Affected Match Results", item.DevicesAffectedMatchResults, DrawerChipKind.None),
            ("Derived Control", item.DerivedControl, DrawerChipKind.None),
            ("Derived Control Family", item.DerivedControlFamily, DrawerChipKind.None),
            ("Risk Check", item.RiskCheck, DrawerChipKind.None),
            ("Risk Check Detail", item.RiskCheckDetail, DrawerChipKind.None),
        });

        // Hands this item to the header command, so the Edit button acts on the row shown in the
        // drawer.
        ItemTab.HeaderActionParameter = item;
        ItemTab.HeaderActionVisible = ShowEmassLinks;
        PopulateRemediationTab(item);
    }

    /// <summary>
    /// Populates the Remediation Plan tab by looking the selected POA&amp;M item's security checks
    /// up in <see cref="EmassKitOptions.RemediationLookup"/>; shows a "no data" message when the
    /// application has no remediation-plan data at all or no entry matches this item.
    /// </summary>
    private void PopulateRemediationTab(PoamItem item)
    {
        RemediationPlanEntryInfo? entry = null;
        if (_options.RemediationLookup is { } lookup)
        {
            // Security checks can hold several IDs separated by newlines, semicolons or commas.
            // Each trimmed token is looked up in order, and the first match wins. For example, "A;
            // B" tries "A" and then "B" only if "A" has no entry.
            var ids = (item.SecurityChecks ?? string.Empty)
                .Split(new[] { '\n', '\r', ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var token in ids)
            {
                entry = lookup(token.Trim());
                if (entry != null) break;
            }
        }

        // The fallback message tells apart two cases: the host supplied no lookup at all, or the
        // lookup found nothing for this item.
        if (entry == null)
        {
            RemediationTab.SetFields(new[]
            {
                ("Remediation Plan", _options.RemediationLookup == null
                    ? "Remediation plan data is not available in this application."
                    : "No remediation plan entry for this item's security checks.", DrawerChipKind.None),
            });
            return;
        }

        // When an entry is found, its fields replace the Remediation tab's contents. Statuses get
        // a status chip; every other field is shown as plain text.
        RemediationTab.SetFields(new[]
        {
            ("Vuln ID", entry.VulnId, DrawerChipKind.None),
            ("Status", entry.Status, DrawerChipKind.Status),
            ("Action", entry.Action, DrawerChipKind.None),
            ("Category", entry.Category, DrawerChipKind.None),
            ("Assigned To", entry.AssignedTo, DrawerChipKind.None),
            ("POC", entry.Poc, DrawerChipKind.None),
            ("ECD", entry.Ecd, DrawerChipKind.None),
            ("Completed", entry.CompletedDate, DrawerChipKind.None),
            ("Mitigation", entry.Mitigation, DrawerChipKind.None),
            ("Details", entry.Details, DrawerChipKind.None),
            ("Comments", entry.Comments, DrawerChipKind.None),
            ("Plan File", entry.FileName, DrawerChipKind.None),
        });
    }

    private async Task ApplyFilterAsync()
    {
        // Step one is the dropdown filter. The Duplicates option is the only one that awaits
        // checklist rows, and it gets an empty list when no checklist data is available.
        IEnumerable<PoamItem> result = SelectedFilter switch
        {
            FilterOngoing => _poam.Items.Where(i => i.PoamStatus == FilterOngoing),
            FilterWrongControl => PoamValidation.ItemsWrongControl(_poam.Items),
            FilterWrongSeverity => PoamValidation.ItemsWrongSeverity(_poam.Items),
            FilterDuplicates => PoamValidation.ItemsDuplicate(_poam.Items, await GetChecklistRowsAsync()),
            FilterNotOpen => _poam.Items.Where(i =>
                i.PoamStatus == FilterOngoing &&
                i.OpenInTestResults is "No" or "No test result found with this vulnerability" &&
                HasNessusPluginId(i.SecurityChecks)),
            _ => _poam.Items,
        };

        // Step two is the search text. It is trimmed, and it matches any of six text fields
        // ignoring case. A blank search applies no narrowing.
        var search = SearchText?.Trim();
        if (!string.IsNullOrEmpty(search))
        {
            result = result.Where(i =>
                Contains(i.ControlVulnerabilityDescription, search) ||
                Contains(i.Comments, search) ||
                Contains(i.EmassComments, search) ||
                Contains(i.Mitigations, search) ||
                Contains(i.SecurityChecks, search) ||
                Contains(i.PoamItemId, search));
        }

        // A dashboard card narrows the rows to the items that card counts.
        result = CardFilter switch
        {
            CardSecurityCheck => result.Intersect(PoamValidation.ItemsSecurityCheckIncorrect(_poam.Items)),
            CardEmptyFields => result.Where(PoamValidation.HasEmptyRequiredField),
            CardDevicesAffected => result.Intersect(PoamValidation.ItemsWrongDevicesAffected(_poam.Items)),
            CardWrongControl => result.Intersect(PoamValidation.ItemsWrongControl(_poam.Items)),
            CardWrongSeverity => result.Intersect(PoamValidation.ItemsWrongSeverity(_poam.Items)),
            CardOngoingNotInScan => result.Intersect(PoamValidation.ItemsOngoingNotInScan(_poam.Items)),
            CardMilestoneExpiring => result.Intersect(PoamMilestoneStatus.Expiring(_poam.Items, DateTime.Today)),
            CardMilestoneExpired => result.Intersect(PoamMilestoneStatus.Expired(_poam.Items, DateTime.Today)),
            _ => result,
        };

        // The whole query runs into a list before Items is cleared, so the grid is only touched
        // once the results are ready. Each Add raises its own collection notification.
        var filtered = result.ToList();
        Items.Clear();
        foreach (var item in filtered)
        {
            Items.Add(item);
        }
    }

    /// <summary>
    /// Returns an empty list when no checklist data is available, so callers can always enumerate
    /// the result.
    /// </summary>
    private async Task<IReadOnlyList<Abstractions.ChecklistRuleRow>> GetChecklistRowsAsync() =>
        _checklist.IsAvailable
            ? await _checklist.GetRowsAsync()
            : Array.Empty<Abstractions.ChecklistRuleRow>();

    /// <summary>
    /// True when any separated, trimmed token is made only of digits. For example, "12345" and
    /// "V-1, 12345" give true, while "V-1" and null give false.
    /// </summary>
    private static bool HasNessusPluginId(string? securityChecks) =>
        (securityChecks ?? string.Empty)
        .Split(new[] { '\n', '\r', ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
        .Select(t => t.Trim())
        .Any(t => t.Length > 0 && t.All(char.IsDigit));

    /// <summary>
    /// Feeds the Scan Gap card from <see cref="EmassKitOptions.ScanGapLookup"/>. The
    /// card hides itself whenever the host doesn't supply a lookup or the lookup
    /// reports that the card does not apply.
    /// </summary>
    private void RefreshScanGapCard()
    {
        PoamScanGap? gap = null;
        // If the host's lookup throws, that is treated the same as having no lookup, and the card
        // is hidden.
        try { gap = _options.ScanGapLookup?.Invoke(); }
        catch { /* never let the host's lookup break the page */ }

        // A hidden card is also zeroed, so no stale count or detail is left behind when the card
        // shows again.
        if (gap is null || !gap.Applicable)
        {
            ShowScanGapCard = false;
            ScanGapDashboard = DashboardState.None;
            ScanGapCount = 0;
            ScanGapDetail = string.Empty;
            return;
        }

        ShowScanGapCard = true;
        ScanGapCount = gap.Count;
        // Any gap counts as Bad; a count of zero shows as Good.
        ScanGapDashboard = gap.Count == 0 ? DashboardState.Good : DashboardState.Bad;
        ScanGapDetail = gap.Detail;
    }

    /// <summary>
    /// Fills the two milestone cards (due soon / past due) from
    /// <see cref="PoamMilestoneStatus"/>, with counts and the first item labels.
    /// </summary>
    private void RefreshMilestoneCards()
    {
        // The item ID labels the item when it has one; otherwise its security checks are used,
        // then a fixed placeholder.
        static string Label(PoamItem item) =>
            item.PoamItemId ?? item.SecurityChecks ?? "(no id)";

        // Both cards are measured against the same local date, so they agree even if this runs
        // across midnight.
        var today = DateTime.Today;

        var expiring = PoamMilestoneStatus.Expiring(_poam.Items, today);
        MilestoneExpiringCount = expiring.Count;
        // Milestones that are due soon show as Warning; milestones already past due, below, show
        // as Bad.
        MilestoneExpiringDashboard = expiring.Count == 0 ? DashboardState.Good : DashboardState.Warning;
        MilestoneExpiringDetail = expiring.Count > 0
            ? $"{expiring.Count} Ongoing item(s) have a last milestone due within {PoamMilestoneStatus.ExpiringWithinDays} days: " +
               string.Join(", ", expiring.Select(Label).Take(25))
            : $"No Ongoing item's last milestone falls due in the next {PoamMilestoneStatus.ExpiringWithinDays} days.";

        var expired = PoamMilestoneStatus.Expired(_poam.Items, today);
        MilestoneExpiredCount = expired.Count;
        MilestoneExpiredDashboard = expired.Count == 0 ? DashboardState.Good : DashboardState.Bad;
        MilestoneExpiredDetail = expired.Count > 0
            ? $"{expired.Count} Ongoing item(s) are past their last milestone date: " +
               string.Join(", ", expired.Select(Label).Take(25))
            : "No Ongoing item has a last milestone past its due date.";
    }

    private void RefreshDashboards()
    {
        // The scan-gap card comes from the host rather than from the loaded items, so it is
        // refreshed even when no data is loaded.
        RefreshScanGapCard();

        if (!_poam.HasData)
        {
            // With no data, every item-based card is reset to None with a zero count. The detail
            // texts are left as they were.
            SecurityCheckDashboard = EmptyFieldsDashboard = DevicesAffectedDashboard = WrongControlDashboard = WrongSeverityDashboard = OngoingNotInScanDashboard = MilestoneExpiringDashboard = MilestoneExpiredDashboard = DashboardState.None;
            SecurityCheckCount = EmptyFieldsCount = DevicesAffectedCount = WrongControlCount = WrongSeverityCount = OngoingNotInScanCount = MilestoneExpiringCount = MilestoneExpiredCount = 0;
            return;
        }

        // The blank-field and milestone cards use only the loaded items, so they are filled before
        // the checklist check below.
        var empty = PoamValidation.CountEmptyColumns(_poam.Items);
        EmptyFieldsDashboard = empty.Total == 0 ? DashboardState.Good : DashboardState.Bad;
        EmptyFieldsCount = empty.Total;
        EmptyFieldsDetail = empty.Total == 0
            ? "No required fields are blank on Ongoing items."
            : $"Blank fields on Ongoing items — Security Checks: {empty.SecurityChecks}, " +
              $"Vulnerability Description: {empty.VulnerabilityDescription}, Raw Severity: {empty.RawSeverity}, " +
              $"Controls/APs: {empty.ControlsAps}, Office/Org: {empty.OfficeOrg}, " +
              $"Identification Source: {empty.IdentificationSource}";

        RefreshMilestoneCards();

        // The remaining five cards compare items against checklist data. Without it, they show
        // None, a zero count and a message that depends on whether checklist data could ever
        // become available.
        if (!_checklist.IsAvailable)
        {
            SecurityCheckDashboard = DevicesAffectedDashboard = WrongControlDashboard = WrongSeverityDashboard = OngoingNotInScanDashboard = DashboardState.None;
            SecurityCheckDetail = DevicesAffectedDetail = WrongControlDetail = WrongSeverityDetail = OngoingNotInScanDetail =
                _checklist.CanEverBeAvailable
                    ? "No scan data is loaded yet, so nothing has been cross-referenced. Load the scans and these recheck themselves."
                    : "Checklist data is not available in this application.";
            SecurityCheckCount = DevicesAffectedCount = WrongControlCount = WrongSeverityCount = OngoingNotInScanCount = 0;
            return;
        }

        // Each of these cards follows the same pattern: zero matches shows Good, any match shows
        // Bad, and the detail lists up to 25 item IDs, or the security checks when an item has no
        // ID. The same item sets back the card filters in ApplyFilterAsync.
        var notInScan = PoamValidation.ItemsOngoingNotInScan(_poam.Items);
        OngoingNotInScanDashboard = notInScan.Count == 0 ? DashboardState.Good : DashboardState.Bad;
        OngoingNotInScanCount = notInScan.Count;
        OngoingNotInScanDetail = notInScan.Count == 0
            ? "Every Ongoing item is still open in the scan data."
            : $"{notInScan.Count} Ongoing item(s) are not open findings in the scan — review for " +
              "closure: " + string.Join(", ", notInScan.Select(i => i.PoamItemId ?? i.SecurityChecks).Take(25));

        var secCheck = PoamValidation.ItemsSecurityCheckIncorrect(_poam.Items);
        SecurityCheckDashboard = secCheck.Count == 0 ? DashboardState.Good : DashboardState.Bad;
        SecurityCheckCount = secCheck.Count;
        SecurityCheckDetail = secCheck.Count == 0
            ? "All matched security check IDs are current."
            : $"{secCheck.Count} item(s) use legacy or stale security check IDs: " +
              string.Join(", ", secCheck.Select(i => i.PoamItemId ?? i.SecurityChecks).Take(25));

        var devices = PoamValidation.ItemsWrongDevicesAffected(_poam.Items);
        DevicesAffectedDashboard = devices.Count == 0 ? DashboardState.Good : DashboardState.Bad;
        DevicesAffectedCount = devices.Count;
        DevicesAffectedDetail = devices.Count == 0
            ? "Devices Affected matches the open findings."
            : $"{devices.Count} item(s) have Devices Affected mismatches: " +
              string.Join(", ", devices.Select(i => i.PoamItemId ?? i.SecurityChecks).Take(25));

        var control = PoamValidation.ItemsWrongControl(_poam.Items);
        WrongControlDashboard = control.Count == 0 ? DashboardState.Good : DashboardState.Bad;
        WrongControlCount = control.Count;
        WrongControlDetail = control.Count == 0
            ? "Listed controls/APs match the checklist data."
            : $"{control.Count} item(s) list a control/AP that disagrees with the checklists: " +
              string.Join(", ", control.Select(i => i.PoamItemId ?? i.SecurityChecks).Take(25));

        var severity = PoamValidation.ItemsWrongSeverity(_poam.Items);
        WrongSeverityDashboard = severity.Count == 0 ? DashboardState.Good : DashboardState.Bad;
        WrongSeverityCount = severity.Count;
        WrongSeverityDetail = severity.Count == 0
            ? "Raw Severity matches the checklist severity."
            : $"{severity.Count} item(s) have a Raw Severity that disagrees with the checklists: " +
              string.Join(", ", severity.Select(i => i.PoamItemId ?? i.SecurityChecks).Take(25));
    }

    [RelayCommand]
    private Task ViewInEmassAsync(PoamItem item) => OpenEmassUrlAsync(item, "/App/CA/ViewVulnerability/");

    [RelayCommand]
    private Task EditInEmassAsync(PoamItem item) => OpenEmassUrlAsync(item, "/App/CA/ManageWeakness/");

    /// <summary>
    /// Opens the ManageWeakness page for every row in <see cref="SelectedItems"/>.
    /// </summary>
    [RelayCommand]
    private async Task EditSelectedInEmassAsync()
    {
        // Only PoamItem entries from the selection are used. An empty selection does nothing and
        // shows no alert.
        var targets = SelectedItems.OfType<PoamItem>().ToList();
        if (targets.Count == 0) return;

        // The URL is checked once here, so a missing setting shows a single alert rather than one
        // alert per selected row.
        if (string.IsNullOrEmpty(_options.EmassBaseUrl))
        {
            await KitAlerts.ShowAsync("No eMASS URL Defined", "No eMASS POA&M URL is configured for this application.");
            return;
        }

        // Pages are opened one at a time, in selection order.
        foreach (var item in targets)
        {
            await OpenEmassUrlAsync(item, "/App/CA/ManageWeakness/");
        }
    }

    private async Task OpenEmassUrlAsync(PoamItem item, string linkType)
    {
        var configured = _options.EmassBaseUrl;
        // A URL is built only when a base URL is configured.
        if (string.IsNullOrEmpty(configured))
        {
            await KitAlerts.ShowAsync("No eMASS URL Defined", "No eMASS POA&M URL is configured for this application.");
            return;
        }

        // An item without an Id is skipped with no alert.
        if (string.IsNullOrEmpty(item.Id))
        {
            return;
        }

        // Trailing slashes are trimmed from the base before the path and Id are added. For
        // example, base "X/", path "/App/CA/ManageWeakness/" and Id "42" give
        // "X/App/CA/ManageWeakness/42".
        var url = configured.TrimEnd('/') + linkType + item.Id;
        try
        {
            await Launcher.Default.OpenAsync(url);
        }
        catch
        {
            // If the launch fails, the alert shows the URL that could not be opened.
            await KitAlerts.ShowAsync("Unable to open", url);
        }
    }

    [RelayCommand]
    private async Task ViewChecklistAsync(PoamItem item)
    {
        // Nothing happens when the checklist view cannot be shown or the item has no security
        // checks.
        if (!_checklist.CanShowChecklist || string.IsNullOrEmpty(item.SecurityChecks))
        {
            return;
        }

        var rows = await GetChecklistRowsAsync();

        var shortId = PoamExcelImporter.StripRevisionSuffix(item.SecurityChecks);
        // A checklist row matches when the item's security-checks text equals its vuln, rule or
        // STIG ID, or when both rule IDs agree once their revision suffix is stripped. Only
        // distinct, non-empty rule IDs are passed on.
        var ruleIds = rows
            .Where(r => r.VulnId == item.SecurityChecks
                     || r.RuleId == item.SecurityChecks
                     || r.StigId == item.SecurityChecks
                     || PoamExcelImporter.StripRevisionSuffix(r.RuleId) == shortId)
            .Select(r => r.RuleId)
            .Where(id => !string.IsNullOrEmpty(id))
            .Distinct()
            .ToList();

        // When no row matches, an alert explains why instead of opening an empty checklist view.
        if (ruleIds.Count == 0)
        {
            await KitAlerts.ShowAsync("No checklist match", $"No loaded checklist finding matches '{item.SecurityChecks}'.");
            return;
        }

        await _checklist.ShowChecklistAsync(ruleIds);
    }

    /// <summary>
    /// Syncs <see cref="RecentFiles"/> with the recent POA&amp;M files held in settings:
    /// drops entries no longer listed and appends new ones.
    /// </summary>
    private void RefreshRecentFiles()
    {
        // The list is copied from settings once, so both passes below compare against the same
        // data.
        var paths = _settings.PoamRecentFiles.ToList();
        // The loop runs backward so that RemoveAt never shifts an entry that has not been checked
        // yet.
        for (var i = RecentFiles.Count - 1; i >= 0; i--)
        {
            if (!paths.Contains(RecentFiles[i]))
            {
                RecentFiles.RemoveAt(i);
            }
        }

        // New paths are added at the end, so entries already shown keep their places even if the
        // order in settings has changed.
        foreach (var path in paths)
        {
            if (!RecentFiles.Contains(path))
            {
                RecentFiles.Add(path);
            }
        }
    }

    /// <summary>
    /// A null field never matches. The comparison ignores case, so "abc" finds "ABC".
    /// </summary>
    internal static bool Contains(string? haystack, string needle) =>
        haystack?.Contains(needle, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// These three handlers re-filter the rows without awaiting, so the setter returns before the
    /// grid is refilled.
    /// </summary>
    partial void OnSelectedFilterChanged(string value) => _ = ApplyFilterAsync();

    partial void OnSearchTextChanged(string value) => _ = ApplyFilterAsync();

    partial void OnCardFilterChanged(string? value) => _ = ApplyFilterAsync();

    /// <summary>
    /// Stores the drawer's expanded state so the next instance starts with it through the
    /// constructor.
    /// </summary>
    partial void OnDetailExpandedChanged(bool value) => _settings.PoamDetailExpanded = value;

    partial void OnSelectedRecentFileChanged(string? value)
    {
        // Suppressed changes and cleared selections do not trigger a load.
        if (_suppressRecentSelection || string.IsNullOrEmpty(value))
        {
            return;
        }

        var path = value!;
        // The load is posted to the main thread rather than run inside the property setter, so the
        // picker's change finishes before loading begins.
        MainThread.BeginInvokeOnMainThread(async () => await LoadFileAsync(path));
    }
}
