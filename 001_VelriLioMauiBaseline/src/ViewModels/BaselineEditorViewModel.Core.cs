/*
 * Holds the baseline editor's injected services, the loaded document and its file state, the
 * observable collections the grids bind to, and the scan-derived badge flags. The constructor
 * stores the services and hooks the selection-collection handlers. It also re-runs
 * RecomputeScanFlags on the main thread whenever the inventory scan provider reports a change,
 * restores the ACAS-only switch from preferences and loads the recent files. RecomputeScanFlags
 * compares the document's software and ports lists with the scanned ones to set the add/remove
 * badge texts and visibility. UseScanValues rebuilds the ACAS sync plan from _acasScans and
 * applies only one host's IP, MAC and FQDN differences.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.Services.Export;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// The editor's core: its services, document state, collections and the scan flags.
/// </summary>
public sealed partial class BaselineEditorViewModel
{
    public const int MaxRecentFiles = 10;
    public const string RecentFilesKey = "Baseline.RecentFiles";
    /// <summary>
    /// Preferences key read in the constructor to restore the AcasOnly switch, with false when
    /// nothing is stored.
    /// </summary>
    public const string AcasOnlyKey = "Baseline.AcasOnly";
    public const string CardFilterIncomplete = "incomplete";
    public const string CardFilterNotInScans = "notInScans";
    public const string CardFilterMismatch = "mismatch";

    private readonly IBaselineDialogService _dialogs;
    private readonly IBaselineFileService _files;
    private readonly IBaselineExcelService _excel;
    private readonly IAcasDataProvider _acas;
    private readonly IInventoryScanProvider _inventoryScans;
    private readonly IStigLibraryProvider _stigLibrary;
    private readonly BaselineOptions _options;

    /// <summary>
    /// Starts empty, so until scans are loaded BuildPlan matches no host and UseScanValues finds
    /// nothing to apply.
    /// </summary>
    private IReadOnlyList<AcasScannedHost> _acasScans = [];
    private IReadOnlyList<StigLibraryEntry>? _allLibraryEntries;
    private CancellationTokenSource? _autoSaveCts;
    private List<ExceptionCandidateRow> _allExceptionCandidates = [];
    private bool _loadingExceptionEditor;
    private bool _exceptionEditorDirty;
    private bool _suppressRecentSelection;
    private bool _loadingSystemInfo;
    /// <summary>
    /// True only while RefreshMirrorToggles assigns the two mirror properties from the host, then
    /// reset to false.
    /// </summary>
    private bool _suppressMirror;

    public BaselineEditorViewModel(
        IBaselineFileService files,
        IBaselineDialogService dialogs,
        IBaselineExcelService excel,
        IAcasDataProvider acas,
        IInventoryScanProvider inventoryScans,
        IStigLibraryProvider stigLibrary,
        BaselineOptions options)
    {
        _files = files;
        _dialogs = dialogs;
        _excel = excel;
        _acas = acas;
        _inventoryScans = inventoryScans;
        _stigLibrary = stigLibrary;
        _options = options;

        // Each selection collection gets its own handler, so a change in one grid's selection is
        // handled apart from the others.
        SelectedRows.CollectionChanged += OnSelectedRowsChanged;
        SelectedHostSummaries.CollectionChanged += OnSelectedHostSummariesChanged;
        SelectedExceptions.CollectionChanged += OnSelectedExceptionsChanged;
        SelectedSoftware.CollectionChanged += OnSelectedSoftwareChanged;
        SelectedPorts.CollectionChanged += OnSelectedPortsChanged;
        // New scans change what the software and ports lists would gain or lose.
        _inventoryScans.Changed += (_, _) => MainThread.BeginInvokeOnMainThread(RecomputeScanFlags);

        try
        {
            // If reading preferences throws, the empty catch keeps AcasOnly at its default false
            // and construction carries on.
            AcasOnly = Preferences.Default.Get(AcasOnlyKey, false);
        }
        catch
        {
        }

        LoadRecentFiles();
    }

    /// <summary>Raised when a document is set, or its content changes.</summary>
    public event EventHandler? DocumentChanged;

    /// <summary>The currently loaded document. Null until one is created or opened.</summary>
    public BaselineDocument? Document { get; private set; }

    /// <summary>
    /// Changing the path also raises a change for FileName, so bindings to the shown name refresh
    /// with it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(FileName))]
    public partial string? CurrentFilePath { get; set; }

    [ObservableProperty] public partial bool IsDirty { get; set; }

    /// <summary>
    /// Flipping this re-queries ConvertLegacyCommand's CanExecute, so the convert action enables
    /// and disables with the legacy state.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ConvertLegacyCommand))]
    public partial bool IsLegacyFile { get; set; }

    /// <summary>Shows only the ACAS battery rows in the master grid.</summary>
    [ObservableProperty] public partial bool AcasOnly { get; set; }

    /// <summary>The status card whose hosts the grids are filtered to; null for all.</summary>
    [ObservableProperty] public partial string? ScanCardFilter { get; set; }

    [ObservableProperty] public partial bool MirrorSoftwareList { get; set; }
    [ObservableProperty] public partial bool MirrorPortsList { get; set; }

    [ObservableProperty] public partial bool AcasConnected { get; set; }
    [ObservableProperty] public partial int ScannedNotInBaselineCount { get; set; }
    [ObservableProperty] public partial int HostsNotInScansCount { get; set; }
    [ObservableProperty] public partial int HostInfoMismatchCount { get; set; }

    /// <summary>
    /// Written by RecomputeScanFlags, which sets each Visible flag to true only when the matching
    /// count is above zero.
    /// </summary>
    [ObservableProperty] public partial string SoftwareAddFlagText { get; set; } = "";
    [ObservableProperty] public partial bool SoftwareAddFlagVisible { get; set; }
    [ObservableProperty] public partial string SoftwareRemoveFlagText { get; set; } = "";
    [ObservableProperty] public partial bool SoftwareRemoveFlagVisible { get; set; }
    [ObservableProperty] public partial string PortAddFlagText { get; set; } = "";
    [ObservableProperty] public partial bool PortAddFlagVisible { get; set; }
    [ObservableProperty] public partial string PortRemoveFlagText { get; set; } = "";
    [ObservableProperty] public partial bool PortRemoveFlagVisible { get; set; }

    public ObservableCollection<BaselineRowViewModel> Rows { get; } = [];
    public ObservableCollection<object> SelectedRows { get; } = [];
    public ObservableCollection<HostSummaryRow> HostSummaries { get; } = [];
    public ObservableCollection<object> SelectedHostSummaries { get; } = [];
    public ObservableCollection<TestplanStigRow> TestplanStigs { get; } = [];
    public ObservableCollection<ExceptionEntry> Exceptions { get; } = [];
    public ObservableCollection<object> SelectedExceptions { get; } = [];
    public ObservableCollection<SoftwareItemViewModel> SoftwareItems { get; } = [];
    public ObservableCollection<object> SelectedSoftware { get; } = [];
    public ObservableCollection<PortItemViewModel> PortItems { get; } = [];
    public ObservableCollection<object> SelectedPorts { get; } = [];
    public ObservableCollection<StatusChipViewModel> StatusChips { get; } = [];
    public ObservableCollection<string> RecentFiles { get; } = [];
    public ObservableCollection<object> ExceptionPickerSelected { get; } = [];

    public bool ShowCklFeatures => _options.EnableCklFeatures;
    public bool ShowStigLibraryFeatures => _options.EnableStigLibraryFeatures;
    public bool ShowScapFeatures => _options.EnableScapFeatures;

    /// <summary>Scan review needs a host that supplies scanned software and ports.</summary>
    public bool ShowScanReviewButtons => _inventoryScans is not EmptyInventoryScanProvider;

    /// <summary>The "Use Baseline" switches show only when the host mirrors its lists.</summary>
    public bool ShowHostMirrorToggle => _options.HostListMirrorGet is not null;

    public static string[] SoftwareTypeSeeds { get; } = ["Application", "Operating System", "Firmware", "Driver", "Utility"];
    public static string[] ApprovalStatusSeeds { get; } = ["Approved", "Pending", "Not Approved"];
    public string[] ExceptionTypeDisplayOptions { get; } = ["Documented", "False Positive", "Misleading", "Not Defined"];

    /// <summary>The 003 tour's name for reviewing scanned hosts the baseline lacks: the ACAS sync.</summary>
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private Task OpenScanAddCandidatesAsync() => SyncFromAcasAsync();

    /// <summary>Overwrites this host's IP / MAC / FQDN with the scan's values.</summary>
    [RelayCommand]
    private void UseScanValues(HostSummaryRow? row)
    {
        if (Document is null || row is null) return;
        var updates = AcasSyncOps.BuildPlan(Document, _acasScans).Updates
            .Where(u => ReferenceEquals(u.Host, row.Host) && u.Field is "IP" or "MAC" or "FQDN")
            .ToList();
        // With no differing field, AfterStructuralChange is skipped, so no status message is
        // shown.
        if (updates.Count == 0) return;
        // ApplyUpdate writes the scan's value. For MAC that is the scan's whole trimmed field,
        // which may hold several addresses separated by commas, semicolons or line breaks.
        foreach (var update in updates) AcasSyncOps.ApplyUpdate(update);
        AfterStructuralChange($"Updated {row.Host.Name} from the scans.");
    }

    /// <summary>Sets the flags that tell how many scanned items the lists lack or no longer see.</summary>
    private void RecomputeScanFlags()
    {
        // With no document every count stays zero, so all four badges hide and read "0 … in
        // scans".
        int swAdd = 0, swRemove = 0, portAdd = 0, portRemove = 0;
        if (Document is not null)
        {
            var software = _inventoryScans.GetScannedSoftware();
            var ports = _inventoryScans.GetScannedPorts();
            // Names are trimmed and compared ignoring case, so duplicates collapse. For example,
            // listed {"Chrome"} against scanned {"chrome", "Zoom"} gives swAdd = 1.
            var listed = new HashSet<string>(Document.SoftwareList.Select(e => e.Software.Trim()), StringComparer.OrdinalIgnoreCase);
            var scanned = new HashSet<string>(software.Select(s => s.Name.Trim()), StringComparer.OrdinalIgnoreCase);
            swAdd = scanned.Count(n => !listed.Contains(n));
            // Returns zero when the scans report no software, so an empty scan does not flag every
            // entry. Otherwise it counts document entries that a scan identified, that have no
            // removal date and whose name is missing from the scans. Duplicate entries are each
            // counted.
            swRemove = software.Count == 0 ? 0 : Document.SoftwareList.Count(e =>
                e.IdentifiedByScan && !e.DateRemoved.HasValue && !scanned.Contains(e.Software.Trim()));
            // Port sets use the default string comparer on PortKey's output, so unlike software
            // names these keys match case-sensitively.
            var listedPorts = new HashSet<string>(Document.PortsList.Select(e => PortKey(e.Protocol, e.Ports, e.Service)));
            var scannedPorts = new HashSet<string>(ports.Select(p => PortKey(p.Protocol, p.Ports, p.Service)));
            portAdd = scannedPorts.Count(k => !listedPorts.Contains(k));
            // Same guard as for software: no scanned ports means nothing is reported as gone.
            portRemove = ports.Count == 0 ? 0 : Document.PortsList.Count(e =>
                e.IdentifiedByScan && !e.DateRemoved.HasValue && !scannedPorts.Contains(PortKey(e.Protocol, e.Ports, e.Service)));
        }

        // The texts are set even when the count is zero; the Visible flags alone decide whether
        // the badges show.
        SoftwareAddFlagText = $"{swAdd} new in scans";
        SoftwareAddFlagVisible = swAdd > 0;
        SoftwareRemoveFlagText = $"{swRemove} gone from scans";
        SoftwareRemoveFlagVisible = swRemove > 0;
        PortAddFlagText = $"{portAdd} new in scans";
        PortAddFlagVisible = portAdd > 0;
        PortRemoveFlagText = $"{portRemove} gone from scans";
        PortRemoveFlagVisible = portRemove > 0;
    }

    /// <summary>Reads the host's mirror switches without writing them back.</summary>
    private void RefreshMirrorToggles()
    {
        _suppressMirror = true;
        // Without a HostListMirrorGet delegate both switches read false.
        MirrorSoftwareList = _options.HostListMirrorGet?.Invoke("software") ?? false;
        MirrorPortsList = _options.HostListMirrorGet?.Invoke("ports") ?? false;
        _suppressMirror = false;
    }

    // System-info edits write back into the document (taken from the other version's file).
    partial void OnSysInfoSystemNameChanged(string value)
        => SetSystemInfo(i => i.SystemName = value ?? "");

    /// <summary>
    /// Each hook stores a null value as an empty string, so the document's system-info fields stay
    /// non-null.
    /// </summary>
    partial void OnSysInfoAcronymChanged(string value)
        => SetSystemInfo(i => i.Acronym = value ?? "");

    partial void OnSysInfoDescriptionChanged(string value)
        => SetSystemInfo(i => i.Description = value ?? "");

    partial void OnSysInfoEmassIdChanged(string value)
        => SetSystemInfo(i => i.EmassId = value ?? "");

    partial void OnSysInfoDitprIdChanged(string value)
        => SetSystemInfo(i => i.DitprId = value ?? "");

    partial void OnSysInfoDitprDonIdChanged(string value)
        => SetSystemInfo(i => i.DitprDonId = value ?? "");

    partial void OnSysInfoVramIdChanged(string value)
        => SetSystemInfo(i => i.VramId = value ?? "");

    partial void OnSysInfoLocationChanged(string value)
        => SetSystemInfo(i => i.Location = value ?? "");
}
