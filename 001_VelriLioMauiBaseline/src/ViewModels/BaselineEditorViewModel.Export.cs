/*
 * Exports the open baseline as a general workbook, a hardware list or a software list. The
 * workbook and hardware commands pass a lambda over _excel to ExportViaExcelAsync. The software
 * command builds its stream through EmassSoftwareExport. It first checks that at least one entry
 * qualifies.
 */
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.Services.Export;

namespace VelriLio.Maui.Baseline.ViewModels;

public partial class BaselineEditorViewModel
{
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task ExportWorkbookAsync()
    {
        CloseMenus();
        if (Document == null) return;
        await ExportViaExcelAsync("baseline.xlsx", (doc, stream, ct) => _excel.ExportWorkbookAsync(doc, stream, ct),
            "Exported baseline workbook.");
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task ExportEmassHardwareAsync()
    {
        CloseMenus();
        if (Document == null) return;
        // The header carries only the system name, read from the document when the export runs.
        var header = new EmassHardwareHeader { SystemName = Document.SystemInfo.SystemName };
        await ExportViaExcelAsync("emass-hardware.xlsx",
            (doc, stream, ct) => _excel.ExportEmassHardwareAsync(doc, header, stream, ct),
            "Exported eMASS hardware list.");
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task ExportEmassSoftwareAsync()
    {
        CloseMenus();
        if (Document == null) return;

        // The count both blocks an empty export and fills the status message.
        int count = EmassSoftwareExport.SelectEntries(Document).Count;
        if (count == 0)
        {
            await _dialogs.ShowAlertAsync("Nothing to Export",
                "No software entries are marked \"On Software List\" (removed entries are excluded). " +
                "Tick that box on the entries you want in the eMASS list, then export again.");
            return;
        }

        try
        {
            using var stream = EmassSoftwareExport.Build(Document);
            var result = await _dialogs.SaveFileAsync("eMASS-Software-List.xlsx", stream);
            // The status changes only when the save returns a result; a cancelled dialog leaves it
            // unchanged.
            if (result != null) StatusMessage = $"Exported eMASS software list ({count} entries).";
        }
        catch (Exception ex)
        {
            await _dialogs.ShowAlertAsync("Export Failed", ex.Message);
        }
    }
}
