/*
 * Backs a POA&M update screen: CommunityToolkit source generation turns the attributed fields into
 * bindable properties and commands for a menu and several drawers, among them corrections, bulk
 * update, value, finding and POA&M pickers, fill blanks and change review. The constructor
 * subscribes to the update service's document and item events and to data-change events on the
 * POA&M and checklist services. Any item-collection change runs issue-state refresh, draft save,
 * problem recheck and project check, in that order. The three selection collections turn their
 * changes into notifications for the properties derived from their counts.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using VelriLio.Maui.EmassKit.Ai;


namespace VelriLio.Maui.EmassKit.ViewModels;

public partial class PoamUpdateViewModel : ObservableObject
{
    /// <summary>
    /// Owns the item collection that Items exposes and raises DocumentChanged; the constructor
    /// subscribes to both.
    /// </summary>
    private readonly PoamUpdateDataService _update;
    private readonly PoamDataService _poam;
    private readonly ChecklistDataAccess _checklist;
    private readonly IEmassKitSettings _settings;
    private readonly IFileDialogService _dialogs;
    private readonly EmassKitOptions _options;
    /// <summary>
    /// Raises ReadyChanged, which the constructor turns into an IsAiReady notification.
    /// </summary>
    private readonly PoamAiFill _ai;
    private bool _initialized;

    /// <summary>True while selection is driven by code, not a tap.</summary>
    private bool _suppressRecentSelection;
    private bool _suppressAutoSave;
    private bool _recomputingRisk;

    /// <summary>"MilestoneDate" or "item:{PackageId}" while the value drawer is open.</summary>
    private string? _valuePickerTarget;

    /// <summary>Bumped per save so a rebuild never overwrites a newer edit.</summary>
    private int _saveGeneration;
    /// <summary>How long an autosave waits for more edits.</summary>
    private static readonly TimeSpan _saveDebounce = TimeSpan.FromMilliseconds(400);

    // ---- Corrections drawer -------------------------------------------

    [ObservableProperty] private bool _isCorrectionsOpen;

    /// <summary>
    /// Each change to the count also raises change notifications for HasCorrections,
    /// HasCorrectionErrors and CorrectionsButtonText, so bindings on those computed values refresh
    /// together.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasCorrections))]
    [NotifyPropertyChangedFor(nameof(HasCorrectionErrors))]
    [NotifyPropertyChangedFor(nameof(CorrectionsButtonText))]
    private int _correctionCount;

    /// <summary>How many rows aren't checked off.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasCorrectionErrors))]
    private int _correctionErrorCount;

    public ObservableCollection<PoamCorrection> Corrections { get; } = new();

    [ObservableProperty] private string _correctionsSummary = "";

    /// <summary>Packages that don't have an update package yet — the only ones re-pointable.</summary>
    public ObservableCollection<PoamUpdateItem> CorrectionCandidates { get; } = new();

    /// <summary>Suggested fixes, one per Issue or Source row.</summary>
    public ObservableCollection<CorrectionProposal> Proposals { get; } = new();

    [ObservableProperty] private bool _isBulkUpdateOpen;

    public ObservableCollection<PoamBulkGroup> BulkGroups { get; } = new();

    /// <summary>
    /// Setting the warning also notifies HasBulkWarning.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasBulkWarning))]
    private string? _bulkWarning;

    // ---- Menu ----------------------------------------------------------

    public ObservableCollection<string> RecentFiles { get; } = new();

    [ObservableProperty] private string? _selectedRecentFile;

    /// <summary>
    /// Setting this re-queries CanExecute for the six menu commands listed, so they enable or
    /// disable with the load state, and refreshes EmptyMessage.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(EmptyMessage))]
    [NotifyCanExecuteChangedFor(nameof(OpenAddFindingsCommand), nameof(OpenUpdatePickerCommand),
        nameof(OpenClosePickerCommand), nameof(OpenChangeReviewCommand), nameof(ExportCommand), nameof(OpenFillBlanksCommand))]
    private bool _isLoaded;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _statusMessage = "";
    [ObservableProperty] private string _drawerTitle = string.Empty;
    [ObservableProperty] private PoamUpdateDefaults? _defaults;

    // Per-selection, not a default — it applies to the add being made now.
    [ObservableProperty] private PoamUpdateItem? _selectedItem;
    [ObservableProperty] private bool _addMilestoneOnUpdate;

    // ---- CVD field picker ----------------------------------------------

    public ObservableCollection<CvdFieldChoice> CvdFieldChoices { get; } = new();

    /// <summary>
    /// One constant serves as both the first export option and the initial selection, so the
    /// default selection is guaranteed to be an entry of the list.
    /// </summary>
    private const string TemplateMatchLoaded = "Match loaded POA&M";

    public IReadOnlyList<string> ExportTemplateOptions { get; } = new[]
    {
        TemplateMatchLoaded, "Navy", "Air Force", "Army"
    };

    [ObservableProperty] private string _selectedExportTemplate = TemplateMatchLoaded;

    // ---- Value picker ---------------------------------------------------

    [ObservableProperty] private bool _isValuePickerOpen;
    [ObservableProperty] private string _valuePickerTitle = string.Empty;
    public ObservableCollection<string> ValuePickerValues { get; } = new();

    // ---- Finding picker ---------------------------------------------------

    [ObservableProperty] private bool _isFindingPickerOpen;
    public ObservableCollection<PoamUpdateBuilder.OpenFinding> FindingCandidates { get; } = new();
    [ObservableProperty] private string _findingPickerSummary = "";
    /// <summary>
    /// Changing the warning also notifies FindingPickerHasWarning.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(FindingPickerHasWarning))]
    private string _findingPickerWarning = "";
    /// <summary>
    /// Typed as object; only its Count is read here, driving AddFindingsText and the add-findings
    /// confirm command.
    /// </summary>
    public ObservableCollection<object> FindingSelection { get; } = new();
    /// <summary>
    /// Full candidate list, held apart from the bound FindingCandidates collection; starts as an
    /// empty array rather than null.
    /// </summary>
    private IReadOnlyList<PoamUpdateBuilder.OpenFinding> _allFindingCandidates = Array.Empty<PoamUpdateBuilder.OpenFinding>();
    [ObservableProperty] private bool _isPoamPickerOpen;
    [ObservableProperty] private bool _isUpdatePicker;
    [ObservableProperty] private string _poamPickerTitle = string.Empty;

    /// <summary>
    /// Read by PoamPickerConfirmText to choose between "Close" and "Update" wording; starts as
    /// Update.
    /// </summary>
    private PoamUpdateAction _poamPickerAction = PoamUpdateAction.Update;

    public ObservableCollection<PoamItem> PoamCandidates { get; } = new();
    public ObservableCollection<object> PoamSelection { get; } = new();
    public ObservableCollection<CorrectionProposal> SelectedProblems { get; } = new();
    private List<PoamItem> _allPoamCandidates = new();
    [ObservableProperty] private bool _onlyOngoingPoamItems = true;
    [ObservableProperty] private string _poamPickerSummary = string.Empty;
    [ObservableProperty] private bool _onlyFixedPoamItems;
    [ObservableProperty] private bool _hasFixedPoamCandidates;
    /// <summary>
    /// Changing the count also notifies CloseButtonText.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CloseButtonText))] private int _closeCandidateCount;
    private HashSet<PoamItem> _fixedPoamCandidates = new();
    private bool _suppressPoamFilter;
    private List<string> _allValuePickerValues = new();
    [ObservableProperty] private string _valuePickerFilter = "";

    // ---- Project join ---------------------------------------------------

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ProjectIsError), nameof(ProjectIsWarning))]
    private ProjectCheckLevel _projectLevel;
    [ObservableProperty] private bool _canLinkProject;
    /// <summary>
    /// Holds the cancellation source for a pending project check, if any; null when none has been
    /// created.
    /// </summary>
    private CancellationTokenSource? _projectCheckCts;

    public ObservableCollection<ProjectCheckLine> ProjectLines { get; } = new();
    [ObservableProperty] private string _projectSummary = string.Empty;

    // ---- Draft save ------------------------------------------------------

    private int _defaultsGeneration;
    private string? _savedDefaults;

    /// <summary>
    /// Prefix of the "item:{PackageId}" form that _valuePickerTarget can hold.
    /// </summary>
    private const string ItemTargetPrefix = "item:";

    // ---- Fill blanks ----------------------------------------------------

    [ObservableProperty] private bool _isFillBlanksOpen;
    /// <summary>
    /// Also notifies IsAiNotFilling, so bindings on the inverse flag stay in step.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsAiNotFilling))] private bool _isAiFilling;
    public ObservableCollection<DefaultFillChoice> FillChoices { get; } = new();
    [ObservableProperty] private string _fillBlanksSummary = string.Empty;
    [ObservableProperty] private string _aiProgressText = string.Empty;

    // ---- Add POA&Ms -----------------------------------------------------

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasAddCandidates))]
    [NotifyPropertyChangedFor(nameof(AddButtonText))]
    private int _addCandidateCount;

    /// <summary>
    /// HasAddCandidates is notified from both this flag and AddCandidateCount, so it refreshes when
    /// either changes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasAddCandidates))]
    private bool _agingRuleApplies;

    [ObservableProperty] private bool _showOnlyRequiredFindings;

    [ObservableProperty] private bool _isDefaultsExpanded;

    // ---- Recomputation ---------------------------------------------------

    private int _batchDepth;
    private int _recheckGeneration;

    // ---- Change review -----------------------------------------------------

    [ObservableProperty] private bool _isChangeReviewOpen;
    public ObservableCollection<MilestoneCard> SelectedMilestones { get; } = new();
    public ObservableCollection<PoamFieldChange> SelectedChanges { get; } = new();
    public ObservableCollection<PoamFieldChange> AllChanges { get; } = new();
    [ObservableProperty] private string _changeReviewSummary = string.Empty;
    /// <summary>
    /// Also notifies SelectedChangesSummary.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SelectedChangesSummary))] private int _selectedChangeCount;
    /// <summary>
    /// Also notifies HasSelectedProblems and SelectedProblemsSummary.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSelectedProblems), nameof(SelectedProblemsSummary))]
    private int _selectedProblemCount;
    /// <summary>
    /// Starts at FieldMessages.Empty, so bindings read a value instead of null before anything is
    /// selected.
    /// </summary>
    [ObservableProperty] private FieldMessages _selectedFieldMessages = FieldMessages.Empty;

    [ObservableProperty] private string _selectedMilestoneMessages = "";


    // --------------------------------------------------------------------

    public PoamUpdateViewModel(
        PoamUpdateDataService update, PoamDataService poam, ChecklistDataAccess checklist,
        IEmassKitSettings settings, IFileDialogService dialogs, EmassKitOptions options,
        PoamAiFill ai)
    {
        _update = update;
        _poam = poam;
        _checklist = checklist;
        _settings = settings;
        _dialogs = dialogs;
        _options = options;
        _ai= ai;
        // BeginInvokeOnMainThread raises the IsAiReady notification on the main thread whichever
        // thread raised ReadyChanged, and returns without waiting for it.
        _ai.ReadyChanged += (_, _) => MainThread.BeginInvokeOnMainThread(() => OnPropertyChanged(nameof(IsAiReady)));
        // Written to the backing field, not the generated Defaults property, so loading saved
        // defaults raises no change notification during construction.
        _defaults = settings.LoadPoamUpdateDefaults();

        // Lambda discards sender and args; OnDocumentChanged runs for each document change.
        _update.DocumentChanged += (_, _) => OnDocumentChanged();
        _update.Items.CollectionChanged += (_, e) =>
        {
            // NewItems is null for Reset and Remove, so only actual additions are wired; issue
            // state, draft save, problem recheck and project check run on every kind of change.
            if (e.NewItems is not null)
                foreach (PoamUpdateItem item in e.NewItems) WireItem(item);
            // These four run for Add, Remove, Replace, Move and Reset alike, after any new items
            // have been wired.
            RefreshIssueState();
            SaveSoon();
            RecheckSoon();
            ScheduleProjectCheck();
        };
        _poam.DataChanged += (_, _) => ScheduleProjectCheck();    // join inputs changed
        _checklist.DataChanged += (_, _) => ScheduleProjectCheck();  // defects feed the source

        // Selection changes of any kind go through OnSelectionChanged to refresh HasSelection and
        // SelectionSummary.
        SelectedRows.CollectionChanged += OnSelectionChanged;
        FindingSelection.CollectionChanged += (_, _) =>
        {
            // The label and the confirm command both depend on FindingSelection.Count, so each
            // change refreshes both.
            OnPropertyChanged(nameof(AddFindingsText));
            ConfirmAddFindingsCommand.NotifyCanExecuteChanged();
        };
        PoamSelection.CollectionChanged += (_, _) =>
        {
            // The confirm label and command both read PoamSelection.Count, so each change
            // refreshes both.
            OnPropertyChanged(nameof(PoamPickerConfirmText));
            ConfirmPoamPickerCommand.NotifyCanExecuteChanged();
        };
    }

    /// <summary>
    /// Changing the warning also notifies HasFindingPickerDefaultsWarning.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasFindingPickerDefaultsWarning))]
    private string _findingPickerDefaultsWarning = "";

    /// <summary>
    /// With nothing chosen the count is dropped from the text: 0 gives "Add selected", 3 gives "Add
    /// 3 selected".
    /// </summary>
    public string AddFindingsText => FindingSelection.Count == 0
        ? "Add selected" : $"Add {FindingSelection.Count} selected";

    /// <summary>
    /// Verb comes from the picker action and the count is omitted at zero: Close with 2 selected
    /// gives "Close 2 selected"; Update with 0 gives "Update selected".
    /// </summary>
    public string PoamPickerConfirmText =>
        $"{(_poamPickerAction == PoamUpdateAction.Close ? "Close" : "Update")}" +
        $"{(PoamSelection.Count == 0 ? " selected" : $" {PoamSelection.Count} selected")}";


    /// <summary>
    /// Forwards to the service collection, so this is the same instance whose CollectionChanged the
    /// constructor subscribes to.
    /// </summary>
    public ObservableCollection<PoamUpdateItem> Items => _update.Items;
    public ObservableCollection<object> SelectedRows { get; } = new();

    /// <summary>
    /// Adding findings is allowed only once at least one finding is selected.
    /// </summary>
    private bool CanConfirmAddFindings() => FindingSelection.Count > 0;

    /// <summary>
    /// Confirming the POA&amp;M picker needs at least one selected entry.
    /// </summary>
    private bool CanConfirmPoamPicker() => PoamSelection.Count > 0;

    /// <summary>
    /// Ignores the event details; both derived properties depend only on SelectedRows.Count.
    /// </summary>
    private void OnSelectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(SelectionSummary));
    }

    public bool HasSelection => SelectedRows.Count > 0;

    /// <summary>
    /// Returns early when already empty so no events are raised; otherwise Clear raises a Reset
    /// change, which reaches OnSelectionChanged before the explicit HasSelection notification
    /// below.
    /// </summary>
    private void ClearSelection()
    {
        if (SelectedRows.Count == 0) return;
        SelectedRows.Clear();
        OnPropertyChanged(nameof(HasSelection));
    }

    /// <summary>
    /// Singular only for exactly one: 1 gives "1 item selected", 0 gives "0 items selected", 5
    /// gives "5 items selected".
    /// </summary>
    public string SelectionSummary =>
        SelectedRows.Count == 1 ? "1 item selected" : $"{SelectedRows.Count} items selected";
}
