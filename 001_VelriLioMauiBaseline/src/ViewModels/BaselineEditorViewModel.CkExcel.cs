/*
 * Opens the workbook-import and compare popups and provides the shared save path for spreadsheet
 * exports. Each popup command closes menus and asks for a file. It returns quietly if the pick is
 * cancelled, and the popup later clears its own property through onClosed. ExportViaExcelAsync
 * writes an export into memory and hands the stream to the save dialog. Any exception it meets
 * becomes an alert.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services.Export;
using VelriLio.Maui.Baseline.Services.Import;

namespace VelriLio.Maui.Baseline.ViewModels;

public partial class BaselineEditorViewModel
{
    [ObservablePropertyAttribute] // stored value exposed as a partial `ExcelImportPopup`, like the other popups
    public partial ExcelImportViewModel ExcelImportPopup { get; set; }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task OpenExcelImportAsync()
    {
        CloseMenus();
        // Checked again inside the body because the document is passed straight into the popup.
        if (Document == null) return;
        var path = await _dialogs.PickExcelFileAsync();
        if (path == null) return;

        // No CKL/STIG data lists in these modes, so the dialog is workbook-only.
        ExcelImportPopup = new ExcelImportViewModel(
            Document, _excel, path,
            forceBattery: !ShowCklFeatures && !ShowStigLibraryFeatures,
            onApplied: status => AfterStructuralChange(status),
            onClosed: () => ExcelImportPopup = null);
    }

    [ObservableProperty] // stored value exposed as a partial `ComparePopup`, like the other popups
    public partial BaselineCompareViewModel ComparePopup { get; set; }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task OpenCompareAsync()
    {
        CloseMenus();
        if (Document == null) return;
        var path = await _dialogs.PickTabularFileAsync();
        if (path == null) return;
        ComparePopup = new BaselineCompareViewModel(Document, _excel, _dialogs, path, onClosed: () => ComparePopup = null);
    }

    /// <summary>
    /// Document is assumed non-null here; every caller checks it before calling.
    /// </summary>
    private async Task ExportViaExcelAsync(string fileName, Func<BaselineDocument, Stream, CancellationToken, Task> export, string successStatus)
    {
        try
        {
            using var stream = new MemoryStream();
            await export(Document!, stream, CancellationToken.None);
            // The stream is rewound after the export writes it, so the save reads the written
            // bytes from the start.
            stream.Position = 0;
            var result = await _dialogs.SaveFileAsync(fileName, stream);
            // A null result means no file was saved, so the status is left as it was.
            if (result != null) StatusMessage = successStatus;
        }
        catch (Exception ex)
        {
            await _dialogs.ShowAlertAsync("Export Failed", ex.Message);
        }
    }

    [RelayCommand]
    private async Task ImportUpdatePlaceholderAsync()
    {
        CloseMenus();
        // Shows an alert only; the document is not changed.
        await _dialogs.ShowAlertAsync("Not Yet Available",
            "Import and update from CKL results, ACAS/Nessus scans, and STIG libraries becomes available " +
            "when the host application connects those data sources.");
    }
}
