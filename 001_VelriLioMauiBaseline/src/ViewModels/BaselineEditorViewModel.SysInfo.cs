/*
 * Mirrors the document's system-info record in bindable string properties, imports values into it
 * from an OSCAL JSON file, and converts a legacy file in place. LoadSystemInfoFields copies the
 * record into the properties while _loadingSystemInfo is set. While that flag is set,
 * SetSystemInfo ignores the writes the load itself causes. At other times SetSystemInfo applies an
 * edit to the document and marks it changed. ImportOscalAsync writes to the record directly and
 * then reloads the fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.Services.Import;
using System.IO;
using System.Text.Json;

namespace VelriLio.Maui.Baseline.ViewModels;

public partial class BaselineEditorViewModel
{
    // ---- system-info fields, bound two-way ---

    [ObservableProperty] public partial string SysInfoSystemName { get; set; }
    [ObservableProperty] public partial string SysInfoAcronym { get; set; }
    [ObservableProperty] public partial string SysInfoDescription { get; set; }
    [ObservableProperty] public partial string SysInfoEmassId { get; set; }
    [ObservableProperty] public partial string SysInfoDitprId { get; set; }
    [ObservableProperty] public partial string SysInfoDitprDonId { get; set; }
    [ObservableProperty] public partial string SysInfoVramId { get; set; }
    [ObservableProperty] public partial string SysInfoLocation { get; set; }

    private void LoadSystemInfoFields()
    {
        // While this flag is set, SetSystemInfo returns early, so a reload neither writes back nor
        // marks the document dirty.
        _loadingSystemInfo = true;
        var info = Document?.SystemInfo;
        // A missing document or a null field becomes an empty string, so the bound fields never
        // receive null.
        SysInfoSystemName = info?.SystemName ?? "";
        SysInfoAcronym = info?.Acronym ?? "";
        SysInfoDescription = info?.Description ?? "";
        SysInfoEmassId = info?.EmassId ?? "";
        SysInfoDitprId = info?.DitprId ?? "";
        SysInfoDitprDonId = info?.DitprDonId ?? "";
        SysInfoVramId = info?.VramId ?? "";
        SysInfoLocation = info?.Location ?? "";
        _loadingSystemInfo = false;
    }

    private void SetSystemInfo(Action<Models.SystemInfo> apply)
    {
        // A load in progress or a missing document each make this call do nothing.
        if (_loadingSystemInfo || Document == null) return;
        apply(Document.SystemInfo);
        MarkChanged();
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task ImportOscalAsync()
    {
        if (Document == null) return;
        var path = await _dialogs.PickOscalFileAsync();
        if (path == null) return;

        try
        {
            string json = await File.ReadAllTextAsync(path);
            // Apply changes Document.SystemInfo in place and reports the fields it set; for
            // example, two fields found give FieldsApplied 2 and a status that lists both names.
            var result = OscalSspImport.Apply(json, Document.SystemInfo);
            // The reload shows the imported values, and the load flag keeps these assignments from
            // marking changes themselves.
            LoadSystemInfoFields();
            StatusMessage = result.FieldsApplied == 0
                ? "No system-info fields were found in the OSCAL SSP."
                : $"Imported from OSCAL: {string.Join(", ", result.Applied)}.";
            if (result.FieldsApplied > 0) MarkChanged();
        }
        catch (JsonException)
        {
            // Malformed JSON gets its own message; any other failure, such as a read error, shows
            // the exception text.
            await _dialogs.ShowAlertAsync("Import Failed", "The file is not valid JSON.");
        }
        catch (Exception ex)
        {
            await _dialogs.ShowAlertAsync("Import Failed", ex.Message);
        }
    }

    // ---- legacy-format conversion ---------

    [RelayCommand(CanExecute = nameof(IsLegacyFile))]
    private async Task ConvertLegacyAsync()
    {
        if (Document == null || CurrentFilePath == null) return;
        string backupPath;
        try
        {
            // The file on disk is converted first; unsaved edits in memory are then saved over the
            // converted file at the same path.
            backupPath = await _files.ConvertLegacyInPlaceAsync(CurrentFilePath);
            if (IsDirty)
            {
                await _files.SaveAsync(Document, CurrentFilePath);
                IsDirty = false;
            }
        }
        catch (BaselineFileException ex)
        {
            // On this exception IsLegacyFile stays true, so the convert command stays enabled.
            await _dialogs.ShowAlertAsync("Conversion Failed", ex.Message);
            return;
        }

        IsLegacyFile = false;
        StatusMessage = $"Converted {FileName} to Baseline format.";
        await _dialogs.ShowAlertAsync("Conversion Complete",
            $"{FileName} is now in the Baseline format.\n\nOriginal backed up as {Path.GetFileName(backupPath)}.");
    }
}
