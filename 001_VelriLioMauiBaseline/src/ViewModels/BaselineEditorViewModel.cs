using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Graphics;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// Master/detail editor for a single baseline (.tpln) file. Hosts live in the
/// left master list; StIGs of the selected host render as cards in the detail
/// pane. Each card bundles a StIG with its per-STIG workbook options
/// (DisaOptions) — what used to be the standalone Baseline Configuration view.
/// </summary>
public sealed partial class BaselineEditorViewModel : ObservableObject
{
    // -- Document state -------------------------------------------------------------

    [ObservableProperty, NotifyCanExecuteChangedFor(
         nameof(CloneHostCommand), nameof(RemoveSelectedStigsCommand), nameof(RemoveSelectedHostsCommand),
         nameof(ExportWorkbookCommand), nameof(ExportEmassHardwareCommand), nameof(ExportEmassSoftwareCommand),
         nameof(OpenScanAddCandidatesCommand), nameof(OpenAddHostCommand), nameof(SyncFromAcasCommand),
         nameof(OpenExcelImportCommand), nameof(AddSoftwareRowCommand), nameof(AddSoftwareFromScanCommand),
         nameof(RemoveSoftwareFromScanCommand), nameof(AddPortRowCommand), nameof(AddPortsFromScanCommand),
         nameof(RemovePortsFromScanCommand), nameof(OpenCompareCommand), nameof(ImportOscalCommand),
         nameof(OpenAddExceptionCommand))]
    public partial bool HasDocument { get; set; }

    [ObservableProperty] public partial string StatusMessage { get; set; } = "";

    // -- Sub-window editor state --------------------------------------------------

    [ObservableProperty] public partial SoftwareItemViewModel? SoftwareEditor { get; set; }
    [ObservableProperty] public partial PortItemViewModel? PortEditor { get; set; }
    [ObservableProperty] public partial AcasSyncViewModel? AcasSyncPopup { get; set; }

    // -- Import/Export flyout state ------------------------------------------------

    /// <summary>Whether the Import flyout is visible. Toggled by ToggleImportMenuCommand.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsMenuOpen))]
    public partial bool IsImportMenuOpen { get; set; }

    /// <summary>Whether the Export flyout is visible. Toggled by ToggleExportMenuCommand.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsMenuOpen))]
    public partial bool IsExportMenuOpen { get; set; }

    /// <summary>Either flyout open.</summary>
    public bool IsMenuOpen => IsImportMenuOpen || IsExportMenuOpen;

    [RelayCommand]
    private void ToggleImportMenu() { IsImportMenuOpen = !IsImportMenuOpen; IsExportMenuOpen = false; }

    [RelayCommand]
    private void ToggleExportMenu() { IsExportMenuOpen = !IsExportMenuOpen; IsImportMenuOpen = false; }

    [RelayCommand]
    private void CloseMenus() { IsImportMenuOpen = false; IsExportMenuOpen = false; }

    [ObservableProperty] public partial int HostCount { get; set; }
    [ObservableProperty] public partial int BatteryCount { get; set; }
    [ObservableProperty] public partial int StigCount { get; set; }
    [ObservableProperty] public partial int AcasCount { get; set; }
    [ObservableProperty] public partial int ExceptionCount { get; set; }

    [ObservableProperty] public partial string? SelectedRecentFile { get; set; }

    [ObservableProperty] public partial string SaveStatus { get; set; } = "";
    [ObservableProperty] public partial Color SaveStatusColor { get; set; } = Color.FromArgb("#FF7B9E89");
    [ObservableProperty] public partial UpdateSelectionViewModel? UpdateSelection { get; set; }

    [ObservableProperty] public partial CloneHostViewModel? CloneHost { get; set; }

    /// <summary>Selected host's resources, shown in a slim right-hand drawer.</summary>
    [ObservableProperty] public partial HostDrawerViewModel? HostDrawer { get; set; }

    /// <summary>
    /// Cloning needs exactly one selected host, so this flag re-evaluates CloneHostCommand along
    /// with HasDocument.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CloneHostCommand))]
    public partial bool SingleHostSelected { get; set; }

    public string FileName => !string.IsNullOrEmpty(CurrentFilePath)
        ? System.IO.Path.GetFileName(CurrentFilePath)
        : "";

    // -- Commands ------------------------------------------------------------------

    [RelayCommand]
    private async Task NewAsync()
    {
        // Unsaved changes are confirmed before any dialog, so declining leaves the current
        // document and path unchanged.
        if (!await ConfirmDiscardAsync())
        {
            return;
        }
        var document = new BaselineDocument();
        // Save-dialog first: if the user cancels, no unsaved document lingers.
        string? path = await PickSaveLocationAsync(document, "baseline.tpln");
        if (path is null)
        {
            return;
        }
        SetDocument(document, path, isLegacy: false);
        StatusMessage = $"Created {FileName}.";
    }

    [RelayCommand]
    private async Task OpenAsync()
    {
        // Same discard check as NewAsync; a cancelled file picker afterwards also changes nothing.
        if (!await ConfirmDiscardAsync())
        {
            return;
        }
        string? path = await _dialogs.PickBaselineFileAsync();
        if (path is null)
        {
            return;
        }
        await OpenFileAsync(path);
    }

    /// <summary>
    /// Opens a .tpln file (or legacy testplan), replacing the current document.
    /// Called by the Open command, file shells, and the recent-files list.
    /// </summary>
    public async Task OpenFileAsync(string path)
    {
        BaselineLoadResult result;
        try
        {
            result = await _files.LoadAsync(path);
        }
        catch (BaselineFileException ex)
        {
            // Only BaselineFileException is turned into an alert; other load exceptions propagate
            // to the caller.
            await _dialogs.ShowAlertAsync("Unable to Open Baseline", ex.Message);
            return;
        }

        // The current document is replaced only after a successful load, so a failed open leaves
        // the previous one intact.
        SetDocument(result.Document, path, result.IsLegacyFormat);
        StatusMessage = result.IsLegacyFormat
            ? $"Opened {FileName} (legacy XML testplan)."
            : $"Opened {FileName}.";

        // Conversion is offered only after the legacy document is fully set, because
        // ConvertLegacyAsync works on the current document.
        if (result.IsLegacyFormat)
        {
            if (await _dialogs.ConfirmAsync("Legacy Testplan",
                    $"{FileName} is a legacy XML testplan. Convert it to the new Baseline format now?\n\nA backup of the original file will be saved alongside it.",
                    "Convert", "Not Now"))
            {
                await ConvertLegacyAsync();
            }
        }
    }

    /// <summary>
    /// Opens a baseline path from a shell launch (startup arg / double-click).
    /// Returns false when the path isn't a valid editable baseline, so the caller
    /// can decline cleanly.
    /// </summary>
    public async Task<bool> LoadFromPathAsync(string path)
    {
        // A shell launch must not raise alerts, so every failure here becomes a status message and
        // a false return.
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            StatusMessage = $"File not found: {path}";
            return false;
        }
        BaselineLoadResult result;
        try
        {
            result = await _files.LoadAsync(path);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to open {Path.GetFileName(path)}: {ex.Message}";
            return false;
        }
        // Unlike OpenFileAsync, no conversion prompt is shown for a legacy file; it opens in
        // legacy mode and stays unconverted.
        SetDocument(result.Document, path, result.IsLegacyFormat);
        StatusMessage = result.IsLegacyFormat
            ? $"Opened {FileName} (legacy XML testplan)."
            : $"Opened {FileName}.";
        return true;
    }

    /// <summary>
    /// Adds a service-created exception to this document's top-level Exceptions.
    /// Replaces an existing entry with the same ID. Returns true when a document
    /// is open to receive it.
    /// </summary>
    public bool AddException(ExceptionEntry entry)
    {
        // Without an open document there is nowhere to put the exception, so the caller gets false
        // and nothing changes.
        if (Document is null)
        {
            return false;
        }
        // Matching trims both IDs and ignores case, so " ex-1" and "EX-1" count as one exception;
        // two null IDs also match each other.
        var existing = Document.Exceptions.FirstOrDefault(e =>
            string.Equals(e.Id?.Trim(), entry.Id?.Trim(), StringComparison.OrdinalIgnoreCase));
        // Only Type and Comment are copied onto the existing entry; its ID and other fields stay
        // as they were, and the passed entry is not stored.
        if (existing is not null)
        {
            existing.Type = entry.Type;
            existing.Comment = entry.Comment;
            AfterStructuralChange($"Updated exception {entry.Id}.");
        }
        else
        {
            Document.Exceptions.Add(entry);
            AfterStructuralChange($"Added exception {entry.Id}.");
        }
        return true;
    }

    // -- Exception editor state --------------------------------------------------
    [ObservableProperty]
    public partial ExceptionEntry? ExceptionEditorItem { get; set; }

    [ObservableProperty]
    public partial string? ExceptionEditorTypeDisplay { get; set; }

    [ObservableProperty]
    public partial string? ExceptionEditorComment { get; set; }

    [ObservableProperty]
    public partial string? ExceptionEditorSeverity { get; set; }
}
