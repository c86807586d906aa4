/*
 * Runs the baseline editor page: it creates or opens a baseline document, converts legacy files,
 * imports OSCAL, workbook and ACAS data, exports workbooks, and edits system info, software,
 * ports, exceptions and scan filters. `Document` is the single shared model, and `HasDocument` is
 * the switch that enables most commands through the toolkit's CanExecute notifications. Commands
 * that change the document follow a common order: mutate `Document`, rebuild the row view-models
 * with `RebuildDocumentRowsAsync`, call `SetDirty`, then show a toast. Row-level edits write into
 * the live document row found by STIG id, so the grid view-models only mirror it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Linq;
using ClosedXML.Excel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.DataGridKit.FilterModel;
using VelriLio.Maui.DataGridKit.Models;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// View-model for the unified STIG Node Baseline editor page.
/// </summary>
public sealed partial class BaselineEditorViewModel : ObservableObject
{
    /// <summary>
    /// Changing this flag re-queries CanExecute on every listed command and refreshes both
    /// connectivity properties, so it must be set after `Document` is assigned for those properties
    /// to read the new document.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsConnectivitySet), nameof(IsConnectivityNotSet))]
    [NotifyCanExecuteChangedFor(nameof(OpenScanAddCandidatesCommand), nameof(OpenAddExceptionCommand), nameof(ImportOscalCommand), nameof(ExportWorkbookCommand), nameof(ExportEmassHardwareCommand), nameof(ExportEmassSoftwareCommand), nameof(OpenExcelImportCommand), nameof(OpenCompareCommand))]
    [NotifyCanExecuteChangedFor(nameof(AddSoftwareFromScanCommand), nameof(RemoveSoftwareFromScanCommand), nameof(AddPortsFromScanCommand), nameof(RemovePortsFromScanCommand), nameof(AddSoftwareRowCommand), nameof(SyncFromAcasCommand))]
    private bool hasDocument;

    /// <summary>
    /// Gates `ConvertLegacyCommand` and also refreshes `CanConvertToCurrentSchema` whenever a file
    /// is opened as legacy or converted.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConvertToCurrentSchema))]
    [NotifyCanExecuteChangedFor(nameof(ConvertLegacyCommand))]
    private bool isLegacyFile;

    [ObservableProperty]
    private string? filePath;

    [ObservableProperty]
    private string title = "STIG Node Baseline Editor";

    [ObservableProperty]
    private bool isWorkspaceMenuOpen;

    [ObservableProperty]
    private bool isBaselineMenuOpen;

    [ObservableProperty]
    private bool isExportMenuOpen;

    [ObservableProperty]
    private bool isSystemInfoOpen;

    [ObservableProperty]
    private bool isSoftwareOpen;

    [ObservableProperty]
    private bool isPortsOpen;

    /// <summary>
    /// Each generated change hook forwards the edited field into the document's system info through
    /// `SetSystemInfo`, turning null into an empty string so the model never stores null for these
    /// fields.
    /// </summary>
    partial void OnSysInfoSystemNameChanged(string value)
        => SetSystemInfo(i => i.SystemName = value ?? "");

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

    /// <summary>The currently loaded document. Null until one is created or opened.</summary>
    public BaselineDocument? Document { get; private set; }

    /// <summary>
    /// Both properties are false without a document; a null document counts as NotSet, but the
    /// `HasDocument` check already makes both false in that case. With a document whose status is
    /// Set, IsConnectivitySet is true and IsConnectivityNotSet is false.
    /// </summary>
    public bool IsConnectivitySet   => HasDocument && (Document?.ConnectivityStatus ?? ConnectivityStatus.NotSet) == ConnectivityStatus.Set;
    public bool IsConnectivityNotSet => HasDocument && (Document?.ConnectivityStatus ?? ConnectivityStatus.NotSet) == ConnectivityStatus.NotSet;

    /// <summary>True when every populated row is supported, so the current
    /// STIG library may be applied to the whole document.</summary>
    public bool CanConvertToCurrentSchema
        => Document is not null && BaselineConverter.AllRowsSupported(Document);

    private BaselineRowViewModel? importTargetRow;

    [ObservableProperty]
    private ObservableCollection<BaselineRowViewModel> documentRows = [];

    [ObservableProperty]
    private ObservableCollection<SoftwareItemViewModel> softwareItems = [];

    [ObservableProperty]
    private SoftwareItemViewModel? selectedSoftwareItem;

    /// <summary>
    /// The list must be replaced, not mutated, for the count and the update/remove commands to
    /// refresh, because the notifications fire only from the setter.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedSoftwareCount))]
    [NotifyCanExecuteChangedFor(nameof(OpenSoftwareUpdateCommand), nameof(RemoveSelectedSoftwareCommand))]
    private IReadOnlyList<SoftwareItemViewModel> selectedSoftwareItems = [];

    public int SelectedSoftwareCount => SelectedSoftwareItems.Count;

    [ObservableProperty]
    private ObservableCollection<PortItemViewModel> portItems = [];

    [ObservableProperty]
    private PortItemViewModel? selectedPortItem;

    /// <summary>
    /// Same replace-to-notify rule as the software selection: assigning a new list refreshes
    /// `SelectedPortCount` and the port update/remove commands.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedPortCount))]
    [NotifyCanExecuteChangedFor(nameof(OpenPortsUpdateCommand), nameof(RemoveSelectedPortsCommand))]
    private IReadOnlyList<PortItemViewModel> selectedPortItems = [];

    public int SelectedPortCount => SelectedPortItems.Count;

    /// <summary>
    /// Changing the selected host scan id also raises a change for `SelectedHostScanStig`.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedHostScanStig))]
    private string? selectedHostScanId;

    /// <summary>The Scans tab keeps ONE shared filter per column. Storing it here makes
    /// toolbar-style filtering consistent across all STIGs selected—matching the toolbar
    /// behavior where one applied filter applies to the displayed selected-STIG scope.</summary>
    [ObservableProperty]
    private DataGridColumnFilterDescriptor? scanFilterStig;

    /// <summary>
    /// A blank property name is ignored; otherwise the card's filter is flipped between active and
    /// inactive.
    /// </summary>
    [RelayCommand]
    private void ToggleScanCardFilter(string? propertyName)
    {
        if (string.IsNullOrWhiteSpace(propertyName))
        {
            return;
        }

        SetScanCardFilter(propertyName, !IsScanCardFilterActive(propertyName));
        // After the filter changes, the filtered host list is rebuilt, the host selection and its
        // detail rows are cleared because the old host may no longer be in the filtered set, and
        // the summary is recomputed from the filtered rows only.
        FilteredHostSummaryRows.ReplaceAll(GetFilteredHostSummarySource());
        SelectedHostScanStig = null;
        FilteredHostScanRows.ReplaceAll(Array.Empty<HostSummaryRow>());
        ScansSummary = ScansViewModel.BuildUnifiedSummary(FilteredHostSummaryRows.Source);
    }

    [RelayCommand]
    private void ClearScanCardFilter()
    {
        // Uses the same refresh sequence as the toggle, but starts by dropping the shared
        // per-column filter entirely.
        ClearSharedScanFilter();
        FilteredHostSummaryRows.ReplaceAll(GetFilteredHostSummarySource());
        SelectedHostScanStig = null;
        FilteredHostScanRows.ReplaceAll(Array.Empty<HostSummaryRow>());
        ScansSummary = ScansViewModel.BuildUnifiedSummary(FilteredHostSummaryRows.Source);
    }

    [ObservableProperty]
    private ScanAnnotation? selectedScanAnnotation;

    [RelayCommand]
    private async Task UseScanValuesAsync(object? parameter = null)
    {
        // Each guard short-circuits, so the confirmation dialog appears only when the parameter is
        // a row view-model, the live document row exists and a scan is loaded.
        if (parameter is not BaselineRowViewModel row
            || Document?.Row(row.StigId) is not { } liveRow
            || LoadedScanId is not { } scanId
            || !await ConfirmUseScanValuesAsync(row.StigId))
        {
            return;
        }

        // `StampRow` runs before the copy, so anything it reads from the row still has the
        // pre-scan values.
        StampRow(liveRow, false);

        // Copies every pending scan value into the live row, including the three baseline-bundle
        // fields, so the row matches what the scan proposed.
        liveRow.B = liveRow.PendingScanB;
        liveRow.CMethod = liveRow.PendingScanCMethod;
        liveRow.OMethod = liveRow.PendingScanOMethod;
        liveRow.RA = liveRow.PendingScanRA;
        liveRow.RE = liveRow.PendingScanRE;
        liveRow.BaselineBundle.BaselineDecision = liveRow.PendingScanBaselineDecision;
        liveRow.BaselineBundle.SupportingEvidence = liveRow.PendingScanSupportingEvidence;
        liveRow.BaselineBundle.ConsolidatedBy = liveRow.PendingScanConsolidatedBy;

        // The annotation is tied to the loaded scan id before the document is marked dirty.
        await StampScanAnnotationAsync(scanId, liveRow);
        SetDirty();
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void OpenScanAddCandidates()
    {
        // Candidates come from the loaded ACAS document compared against the file entries. An
        // empty result only shows an info toast and does not open the modal.
        var candidates = ScansViewModel.ComputeMergeCandidates(AcasDocument, FileEntries);
        if (candidates.Count == 0)
        {
            Toast.Show(ToastPlacement.Bottom, ToastKind.Info, "All host IPv4 and port values already exist in the current baseline.");
            return;
        }

        // The search text is cleared before the new candidates are shown, so an old query cannot
        // hide them.
        ScanMergeAddCandidateSearchText = "";
        ScanMergeAddCandidates = candidates;
        IsScanMergeAddModalOpen = true;
    }

    [RelayCommand]
    private void ToggleImportMenu() => IsImportMenuOpen = !IsImportMenuOpen;

    [RelayCommand]
    private void ToggleExportMenu() => IsExportMenuOpen = !IsExportMenuOpen;

    [RelayCommand]
    private void CloseMenus()
    {
        // Only the import and export menus are closed here; the workspace and baseline menus keep
        // their state.
        IsImportMenuOpen = false;
        IsExportMenuOpen = false;
    }

    [RelayCommand]
    private async Task NewAsync()
    {
        // `Document` is assigned before `HasDocument` so the connectivity notifications raised by
        // that flag see the new empty document. A null `FilePath` marks it as never saved.
        Document = BaselineDocument.CreateEmpty();
        FilePath = null;
        HasDocument = true;
        IsLegacyFile = false;
        Title = "STIG Node Baseline Editor — New Baseline";
        // The rows are rebuilt before the annotation scope is set up, so the scope works over the
        // new rows.
        await RebuildDocumentRowsAsync();
        SetupAnnotationScope();
    }

    [RelayCommand]
    private async Task OpenAsync()
    {
        var member = await DesktopDialog.PickOpenAsync("Open Baseline",
            FileDialogFilters.Baseline, allowMultiple: false);
        // A cancelled picker returns null and leaves the current document untouched.
        if (member is null) return;

        try
        {
            // The opener returns the document together with a legacy flag. Any exception from it,
            // or from the steps below, ends in an error toast.
            var (document, legacy) = BaselineOpener.Open(member.GetFullName());
            Document = document;
            FilePath = member.GetFullName();
            IsLegacyFile = legacy;
            HasDocument = true;
            // Raised by hand because `HasDocument` may already be true when a second file is
            // opened; its setter then fires nothing, and these properties depend on `Document`,
            // which has no notification of its own.
            OnPropertyChanged(nameof(IsConnectivitySet));
            OnPropertyChanged(nameof(IsConnectivityNotSet));
            OnPropertyChanged(nameof(CanConvertToCurrentSchema));
            Title = $"STIG Node Baseline Editor — {Path.GetFileName(member.GetFileName())}";
            await RebuildDocumentRowsAsync();
            SetupAnnotationScope();
        }
        catch (Exception ex)
        {
            Toast.Show(ToastPlacement.Top, ToastKind.Error, $"Could not open baseline: {ex.Message}");
        }
    }

    [RelayCommand]
    private void OpenExceptionEditor(ExceptionEntry? exception)
    {
        // Ignored without a document. The exceptions list is created when null, so the editor can
        // always add to it.
        if (!HasDocument) return;
        Document!.Exceptions ??= [];
        ExceptionDraft draft;
        if (exception is null)
        {
            // A null entry means a new exception and gets a blank draft.
            draft = new ExceptionDraft();
        }
        else
        {
            // Keys are built from each non-blank group-OS STIG id as if it were an exception's
            // title and compared case-insensitively. An edited exception counts as applying to
            // group OS when its own key is in this set.
            HashSet<string> groupOsExceptionKeys = new(
                StigSelectionService.GroupOsStigIds
                    .Where(zId => !string.IsNullOrWhiteSpace(zId))
                    .Select(stigId => ExceptionService.CreateKey(new ExceptionEntry { StigTitle = stigId })),
                StringComparer.OrdinalIgnoreCase);
            var exceptionKey = ExceptionService.CreateKey(exception);
            // An edited exception with a non-blank title starts in select-existing mode. Null
            // fields become empty strings, except the host reason, which defaults to "System
            // Owner".
            draft = new ExceptionDraft
            {
                IsEditing = true,
                SelectedKey = exceptionKey,
                AppliesToGroupOs = groupOsExceptionKeys.Contains(exceptionKey),
                SelectExistingOverArbitrary = !string.IsNullOrWhiteSpace(exception.StigTitle),
                SelectedStigId = exception.StigTitle ?? "",
                StigId = exception.StigTitle ?? "",
                HostReason = exception.HostReason ?? "System Owner",
                Supporting = exception.Supporting ?? "",
                Description = exception.Description ?? "",
                Excepted = exception.Excepted ?? "",
                Requirement = exception.Requirement ?? "",
                CRel = exception.CRel ?? "",
                ORel = exception.ORel ?? "",
                RA = exception.RA ?? "",
                RE = exception.RE ?? ""
            };
        }

        ExceptionDraft = draft;
        IsExceptionEditorOpen = true;
    }

    [RelayCommand]
    private void CloseExceptionEditor()
    {
        ExceptionDraft = new ExceptionDraft();
        IsExceptionEditorOpen = false;
    }

    [RelayCommand(CanExecute = nameof(HasExceptionSelection))]
    private void OpenExceptionsUpdate()
    {
        // A bulk-edit draft starts blank, and the edit applies to the current exception selection.
        ExceptionDraft = new ExceptionDraft { IsBulkEditing = true };
        IsExceptionEditorOpen = true;
    }

    [RelayCommand(CanExecute = nameof(HasExceptionSelection))]
    private async Task DeleteSelectedExceptionsAsync()
    {
        // The selection is copied first so the count and removal use one snapshot. Nothing happens
        // when the snapshot is empty or the user declines.
        var rows = SelectedExceptionRows.ToList();
        if (rows.Count == 0)
            return;

        if (!await PageDialogs.DeleteExceptionsAsync(rows.Count))
            return;

        // Removal scope is the exception categories plus the exception-selection category name,
        // matched case-insensitively.
        var categories = new HashSet<string>(StigSelectionService.ExceptionsCategories, StringComparer.OrdinalIgnoreCase);
        categories.Add(ExceptionStigSelectionService.CategoryName);
        ExceptionService.RemoveSelected(
            Document!,
            rows.Select(vm => vm.Row).ToList(),
            categories);

        // The selection is cleared before the rebuild so no row view-model stays selected after
        // its row is gone. The toast drops the plural s for one row: "Removed 1 exception." versus
        // "Removed 3 exceptions."
        SelectedExceptionRows = [];
        await RebuildDocumentRowsAsync();
        SetDirty();
        Toast.Show(ToastPlacement.Top, ToastKind.Info, $"Removed {rows.Count} exception{(rows.Count == 1 ? "" : "s")}.");
    }

    [RelayCommand(CanExecute = nameof(HasPortsSelection))]
    private void OpenPortsUpdate()
    {
        // The bulk port update starts from Inbound, TCP and not containerized.
        PortsDraft = new PortsDraft
        {
            Direction = "Inbound",
            Protocol = "TCP",
            Container = "No"
        };
        IsPortsUpdateOpen = true;
    }

    [RelayCommand(CanExecute = nameof(HasPortsSelection))]
    private async Task RemoveSelectedPortsAsync()
    {
        var rows = SelectedPortItems.ToList();
        if (rows.Count == 0)
            return;

        if (!await PageDialogs.DeletePortsAsync(rows.Count))
            return;

        // Ports are removed by name, ignoring case, so a remaining port whose name matches a
        // selected one (for example "HTTPS" and "https") is removed too.
        HashSet<string> selectedNames = new(rows.Select(r => r.PortName), StringComparer.OrdinalIgnoreCase);
        // A new collection is assigned so the bound grid is replaced as a whole. The single
        // selection then moves to the first remaining port, or null when none remain.
        PortItems = new ObservableCollection<PortItemViewModel>(
            PortItems.Where(p => !selectedNames.Contains(p.PortName)));
        SelectedPortItems = [];
        SelectedPortItem = PortItems.FirstOrDefault();
        // The filtered port list is written back into the document before it is marked dirty.
        SyncPortsToDocument();
        SetDirty();
    }

    [RelayCommand]
    private void OpenTestplanDrawer(TestplanStigRow? row)
    {
        // A null row leaves the drawer closed.
        if (row is null) return;
        SelectedTestplanRow = row;
        IsTestplanDrawerOpen = true;
    }

    [RelayCommand]
    private void CloseTestplanDrawer() => IsTestplanDrawerOpen = false;

    [RelayCommand]
    private async Task CopyTestplanDrawerAsync()
    {
        if (SelectedTestplanRow is null) return;

        var lines = new StringBuilder();
        // The heading is the drawer title, or the row title when that is blank. Each field becomes
        // a "Label: Value" line, and a Finding line is added only when a finding exists.
        lines.AppendLine(string.IsNullOrWhiteSpace(TestplanDrawerTitle)
            ? SelectedTestplanRow.Title
            : TestplanDrawerTitle);
        foreach (var field in TestplanDrawerFields)
            lines.AppendLine($"{field.Label}: {field.Value}");
        if (!string.IsNullOrWhiteSpace(TestplanDrawerFinding))
            lines.AppendLine($"Finding: {TestplanDrawerFinding}");

        // The trailing newline is trimmed, and an all-blank result copies nothing and shows no
        // toast.
        var text = lines.ToString().TrimEnd();
        if (string.IsNullOrWhiteSpace(text))
            return;

        await PageDialogs.SetClipboardTextAsync(text);
        Toast.Show(ToastPlacement.Top, ToastKind.Info, "Copied to clipboard.");
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void OpenAddException()
    {
        // Opens the exception editor with a bulk-editing draft rather than the add modal.
        ExceptionDraft = new ExceptionDraft { IsBulkEditing = true };
        IsExceptionEditorOpen = true;
    }

    [RelayCommand]
    private void CloseAddException() => IsAddExceptionOpen = false;

    [RelayCommand]
    private void ConfirmAddException()
    {
        // At least one STIG must be selected, or only an info toast is shown.
        if (SelectedExceptionStigCount == 0)
        {
            Toast.Show(ToastPlacement.Top, ToastKind.Info, "Select a STIG to add exceptions.");
            return;
        }

        Document!.Exceptions ??= [];
        // The chosen scope, group-OS ids, STIG ids and categories resolve to one set, to which the
        // exception-selection category name is added.
        var categories = StigSelectionService.ApplyScope(
            ExceptionSelectionScope, SelectedExceptionGroupOsStigIds, SelectedExceptionStigIds,
            SelectedExceptionCategories, StigSelectionService.ExceptionsCategories);
        categories.Add(ExceptionStigSelectionService.CategoryName);

        // A scope item is marked selected when its category matches the set or its STIG id is
        // itself in the set.
        foreach (var item in StigSelectionService.BuildExceptionScope(Document))
        {
            item.IsSelected = StigSelectionService.CategoryMatches(item.Category, categories)
                              || categories.Contains(item.StigId);
        }

        // The replacement draft copies only the host fields of the nested draft; the other draft
        // fields keep their defaults.
        ExceptionDraft replacementDraft = new()
        {
            StigId = NestedHostDraft.StigId,
            HostReason = NestedHostDraft.HostReason,
            Supporting = NestedHostDraft.Supporting,
            Description = NestedHostDraft.Description,
            Excepted = NestedHostDraft.Excepted,
            RA = NestedHostDraft.RA,
            RE = NestedHostDraft.RE
        };

        // When returning to the exception editor the nested values replace the draft; otherwise
        // the current draft is kept as a copy.
        ExceptionDraft = ReturnToExceptionEditor ? replacementDraft : ExceptionDraft with { };
        // The return flag stays set only when it was already set and the replacement draft is in
        // bulk-editing mode.
        ReturnToExceptionEditor = ReturnToExceptionEditor && replacementDraft.IsBulkEditing;
        IsAddExceptionOpen = false;
    }

    [RelayCommand]
    private async Task DeleteExceptionAsync()
    {
        // Follows the same snapshot, confirm, scoped removal, rebuild and toast steps as
        // `DeleteSelectedExceptionsAsync`, but its command has no CanExecute guard.
        var rows = SelectedExceptionRows.ToList();
        if (rows.Count == 0)
            return;

        if (!await PageDialogs.DeleteExceptionsAsync(rows.Count))
            return;

        var categories = new HashSet<string>(StigSelectionService.ExceptionsCategories, StringComparer.OrdinalIgnoreCase);
        categories.Add(ExceptionStigSelectionService.CategoryName);
        ExceptionService.RemoveSelected(
            Document!,
            rows.Select(vm => vm.Row).ToList(),
            categories);

        SelectedExceptionRows = [];
        await RebuildDocumentRowsAsync();
        SetDirty();
        Toast.Show(ToastPlacement.Top, ToastKind.Info, $"Removed {rows.Count} exception{(rows.Count == 1 ? "" : "s")}.");
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task ImportOscalAsync()
    {
        var member = await DesktopDialog.PickOpenAsync("Import OSCAL", FileDialogFilters.Oscal);
        if (member is null) return;

        try
        {
            // When the document has no import delegate nothing is imported, yet the rows are still
            // rebuilt, the document is marked dirty and the success toast is shown.
            Document!.ImportIfMissing?.Invoke(member.GetFullName());
            await RebuildDocumentRowsAsync();
            SetDirty();
            Toast.Show(ToastPlacement.Top, ToastKind.Info, $"Imported {Path.GetFileName(member.GetFileName())}.");
        }
        catch (Exception ex)
        {
            Toast.Show(ToastPlacement.Top, ToastKind.Error, $"OSCAL import failed: {ex.Message}");
        }
    }

    [RelayCommand(CanExecute = nameof(IsLegacyFile))]
    private async Task ConvertLegacyAsync()
    {
        // Guarded explicitly because the command's CanExecute checks only the legacy flag, not the
        // document.
        if (Document is null)
        {
            Toast.Show(ToastPlacement.Top, ToastKind.Error, "Open or create a baseline before converting.");
            return;
        }

        // RN/PE-sourced peer STIGs MAY be referenced as additional information, but matching
        // rows don't retain a reference to any RN/PE peer STIG after conversion.
        var needs = BaselineConverter.ComputeNeeds(Document);
        // Stays empty when no row needs a statement, so conversion then goes straight to
        // `ConvertSafely`.
        var statementActions = new List<(BaselineRow Row, BaselineConverter.StatementResolution.Action Action)>();
        if (needs.StatementCount > 0)
        {
            // Up to 5 example rows are picked, each still unresolved with the same title as the
            // needs report, and shown beside the supplemental showcase for the STIG.
            var showcase = StigRegistry.GetPostRemediationTestSupplemental(needs.StigId);
            var examples = BaselineConverter.BuildExamples(
                Document.Rows,
                r => BaselineConverter.ClassifyStatement(r) is BaselineConverter.StatementResolution.Unresolved u
                     && u.Title == needs.Title,
                5);

            statementActions = await BaselineConverter.ResolveStatementsAsync(needs.StigId, needs.Title, needs.StatementCount, examples, showcase);
            // A null result means the user cancelled the resolution step, and the document is left
            // as it was.
            if (statementActions is null) return;

            // Only rows the user chose to Remove leave the document; kept rows must carry a
            // statement so the export's Additional Information column is never blank.
            var removedIds = statementActions
                .Where(a => a.Action.Kind == BaselineConverter.StatementResolution.Kind.Remove)
                .Select(a => a.Row.StigId)
                .ToHashSet();

            // With 3 statements and 2 peers the prompt ends "(3 row(s) need one; 2 RN/PE peer
            // STIG(s) found (matching rows won't retain a reference))". With no peers the detail
            // part is empty.
            var detail = needs.PeerCount > 0
                ? $"; {needs.PeerCount} RN/PE peer STIG(s) found (matching rows won't retain a reference)"
                : "";
            if (!await PageDialogs.StatementsDialogAsync("Convert Legacy", "Convert",
                    $"Converting keeps every row's content and moves each row's Impact rationale and link into the Additional Information statement "
                    + $"({needs.StatementCount} row(s) need one{detail}).")) return;

            // Move impact decisions and references into the statements before overwriting.
            BaselineConverter.ApplyStatementActions(Document, statementActions);
            // Removed ids are dropped only after the statements are applied, so every resolution
            // is written before its row may leave the list.
            if (removedIds.Count > 0)
            {
                Document.Rows = Document.Rows.Where(r => !removedIds.Contains(r.StigId)).ToList();
            }
        }

        try
        {
            // Returning the same reference is the failure signal. The document is then rehydrated
            // to throw away the partial mutation, and no dirty flag is set.
            var converted = BaselineConverter.ConvertSafely(Document);
            // ConvertSafely mutates the document and falls back to it when conversion throws;
            // if this entry never got set the mutation must be discarded, not left dirty.
            if (converted == Document)
            {
                await RehydrateDocumentAsync();
                Toast.Show(ToastPlacement.Top, ToastKind.Error, "Conversion failed; the original baseline was left unchanged.");
                return;
            }

            // On success the converted document replaces the old one, the rows are rebuilt, and
            // the legacy flag is cleared, which disables this command.
            Document = converted;
            await RebuildDocumentRowsAsync();
            IsLegacyFile = false;
            SetDirty();
            Toast.Show(ToastPlacement.Top, ToastKind.Info, "Converted to the current baseline format.");
        }
        catch (Exception ex)
        {
            await RehydrateDocumentAsync();
            Toast.Show(ToastPlacement.Top, ToastKind.Error, $"Conversion failed: {ex.Message}");
        }
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task ExportWorkbookAsync()
    {
        if (Document is null)
        {
            Toast.Show(ToastPlacement.Top, ToastKind.Error, "Open or create a baseline before exporting.");
            return;
        }

        try
        {
            // The toast names the workbook path, or "baseline.xlsx" when `XlsxPath` is null.
            Document.SaveXlsx();
            SetDirty();
            Toast.Show(ToastPlacement.Top, ToastKind.Info, $"Exported {Path.GetFileName(Document.XlsxPath ?? "baseline.xlsx")}.");
        }
        catch (Exception ex)
        {
            Toast.Show(ToastPlacement.Top, ToastKind.Error, $"Export failed: {ex.Message}");
        }
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task ExportEmassHardwareAsync()
    {
        try
        {
            // Without an export delegate an empty workbook is saved. The file stem is the cleaned
            // computed system name plus "_hardware".
            XLWorkbook workbook = Document!.ExportEmassHardware != null ? Document.ExportEmassHardware() : new XLWorkbook();
            await DesktopDialog.SaveXlsxAsync(
                $"{SafeExportFileStem(Document.SystemInfo.ComputedName)}_hardware", workbook);
            SetDirty();
            Toast.Show(ToastPlacement.Top, ToastKind.Info, "Exported eMASS hardware workbook.");
        }
        catch (Exception ex)
        {
            Toast.Show(ToastPlacement.Top, ToastKind.Error, $"eMASS hardware export failed: {ex.Message}");
        }
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task ExportEmassSoftwareAsync()
    {
        try
        {
            // Same as the hardware export, with the software delegate and a "_software" suffix.
            XLWorkbook workbook = Document!.ExportEmassSoftware != null ? Document.ExportEmassSoftware() : new XLWorkbook();
            await DesktopDialog.SaveXlsxAsync(
                $"{SafeExportFileStem(Document.SystemInfo.ComputedName)}_software", workbook);
            SetDirty();
            Toast.Show(ToastPlacement.Top, ToastKind.Info, "Exported eMASS software workbook.");
        }
        catch (Exception ex)
        {
            Toast.Show(ToastPlacement.Top, ToastKind.Error, $"eMASS software export failed: {ex.Message}");
        }
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task OpenExcelImportAsync()
    {
        // The filter pattern differs per platform: "*.xlsx" on Windows and the bare extension on
        // Mac Catalyst.
        var member = await DesktopDialog.PickOpenAsync("Import .xlsx",
            new FilePickerFileType(new Dictionary<Microsoft.Maui.Devices.DevicePlatform, IEnumerable<string>>
            {
                [Microsoft.Maui.Devices.DevicePlatform.WinUI] = ["*.xlsx"],
                [Microsoft.Maui.Devices.DevicePlatform.MacCatalyst] = ["xlsx"]
            }));
        if (member is null) return;

        try
        {
            // Populated rows keep their identity and resolved content on the same line; blank
            // cells in the workbook keep the document's existing value.
            var replace = !Document!.HasSupportedRows;
            Document.ImportIfMissing?.Invoke(member.GetFullName());
            await RebuildDocumentRowsAsync();
            var mode = replace ? "loaded" : "updated";
            Toast.Show(ToastPlacement.Top, ToastKind.Info, $"{mode} {Document.Rows.Count} STIG row(s) from workbook.");
            SetDirty();
        }
        catch (Exception ex)
        {
            Toast.Show(ToastPlacement.Top, ToastKind.Error, $"Workbook import failed: {ex.Message}");
        }
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task OpenCompareAsync()
    {
        var member = await DesktopDialog.PickOpenAsync("Open Baseline to Compare", FileDialogFilters.Baseline);
        if (member is null) return;

        try
        {
            // A legacy compare file is rejected with an error toast rather than converted. For a
            // valid file the summary is the document's string form.
            var (other, legacy) = BaselineOpener.Open(member.GetFullName());
            if (legacy)
            {
                Toast.Show(ToastPlacement.Top, ToastKind.Error, $"{member.GetFileName()} is a legacy file and was not valid.");
                return;
            }

            CompareDocument = other;
            IsCompareOpen = true;
            CompareSummary = $"{other}";
        }
        catch (Exception ex)
        {
            Toast.Show(ToastPlacement.Top, ToastKind.Error, $"Could not open compare file: {ex.Message}");
        }
    }

    [RelayCommand]
    private static Task ImportUpdatePlaceholderAsync() => Task.CompletedTask;

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task SyncFromAcasAsync()
    {
        var member = await DesktopDialog.PickOpenAsync("Select ACAS output workbook (.xlsx)", [FileDialogFilters.ScansXlsx]);
        // A cancelled picker gives a null content type, so cancelling shows the same prompt as
        // picking a file that is not .xlsx.
        if (member?.ContentType != "xlsx")
        {
            Toast.Show(ToastPlacement.Top, ToastKind.Info, "Select an ACAS .xlsx output workbook.");
            return;
        }

        // Exceptions from loading the workbook are shown as an error toast.
        CsvDocument source;
        try
        {
            // Only load failures are caught here; exceptions from `ApplyAcasSyncAsync` pass on to
            // the caller.
            source = AcasSyncService.LoadFromXlsx(member.GetFullName());
        }
        catch (Exception ex)
        {
            Toast.Show(ToastPlacement.Top, ToastKind.Error, $"Could not load ACAS workbook: {ex.Message}");
            return;
        }

        await ApplyAcasSyncAsync(source);
    }
}
