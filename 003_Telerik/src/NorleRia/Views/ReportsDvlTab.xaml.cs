using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using NorleRia.ViewModels;
using VelriLio.Maui.DataGridKit.Commands;

namespace NorleRia.Views;

/// <summary>
/// DVL tab body (toolbar + grid) bound to <see cref="ReportsViewModel.DvlView"/>.
/// Excel export writes the visible grid as a single workbook and, when the
/// "One file per scan" switch is on, exports one workbook per scan instead.
/// </summary>
public partial class ReportsDvlTab : ContentView
{
    public ReportsDvlTab()
    {
        InitializeComponent();

        // Override the toolbar's Excel export so the per-scan switch can take over.
        dvlToolbar.ExcelExportOverride = OnDvlExcelExportAsync;
    }

    private async Task OnDvlExcelExportAsync(Telerik.Maui.Controls.RadDataGrid grid, string fileName)
    {
        if (!dvlPerScanSwitch.IsToggled)
        {
            // Single workbook of the visible grid.
            await GridCommands.ExportToExcelAsync(grid, fileName);
            return;
        }

        // Without a ReportsViewModel context there is nothing to export per scan, so the export
        // ends silently.
        if (BindingContext is not ReportsViewModel vm) return;

        var folder = await PickExportFolderAsync();
        if (folder is null) return; // user cancelled

        try
        {
            // A count of zero means no scan had data, which gets its own message instead of
            // reporting zero files.
            var count = await vm.ExportDvlPerScanAsync(folder);
            await ShowAlertAsync("DVL export",
                count > 0 ? $"Exported {count} file(s) to:{System.Environment.NewLine}{folder}"
                          : "No scan data to export.", "OK");
        }
        catch (System.Exception ex)
        {
            await ShowAlertAsync("DVL export failed", ex.Message, "OK");
        }
    }

    private static Task ShowAlertAsync(string title, string message, string cancel)
    {
        // With no window or page open the alert is skipped rather than thrown.
        var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
        return page is not null ? page.DisplayAlertAsync(title, message, cancel) : Task.CompletedTask;
    }

    /// <summary>
    /// Pick a destination folder for the per-scan exports via .NET MAUI storage.
    /// <para><c>FolderPicker.PickAsync</c> is the preferred folder API; the
    /// <c>FileSaver.SaveAsync</c> fallback (save-file dialog) is used when the folder
    /// picker fails, and the folder of the chosen file is returned.</para></summary>
    private static async Task<string?> PickExportFolderAsync()
    {
        // 1) Preferred: shared folder picker.
        System.Exception? pickerFailure;
        try
        {
            var r = await FolderPicker.Default.PickAsync(System.Threading.CancellationToken.None);
            if (r.IsSuccessful)
            {
                var path = r.Folder?.Path;
                if (!string.IsNullOrEmpty(path)) return path; // success
                pickerFailure = r.Exception;
            }
            else
            {
                pickerFailure = r.Exception;
            }
        }
        catch (System.Exception ex)
        {
            pickerFailure = ex;
        }

        // A null failure with no folder means the picker returned nothing usable and reported no
        // error; that, an OperationCanceledException or a message mentioning "cancel" is treated
        // as the user backing out, so no save dialog follows.
        if (pickerFailure is null || pickerFailure is System.OperationCanceledException ||
            pickerFailure.Message.Contains("cancel", System.StringComparison.OrdinalIgnoreCase)) return null;

        // 2) Fallback: save dialog (any filename chosen in the picked directory).
        try
        {
            // The stream stays empty because only the chosen path is used, never the file
            // contents.
            using var placeholder = new MemoryStream();
            var save = await FileSaver.Default.SaveAsync("DVL (one file per scan).xlsx", placeholder, CancellationToken.None);
            if (!save.IsSuccessful || string.IsNullOrEmpty(save.FilePath)) return null;
            // The save dialog has already written the empty placeholder as a real file; deleting
            // it keeps a stray zero-byte workbook out of the export folder. A failed delete does
            // not stop the export.
            try { File.Delete(save.FilePath); } catch { /* ignore */ }
            return Path.GetDirectoryName(save.FilePath);
        }
        catch (System.Exception saveEx)
        {
            // Reached only when the folder picker also failed, so pickerFailure is non-null here
            // and both messages can be shown.
            await ShowAlertAsync("DVL export", $"Could not open a folder picker ({pickerFailure.Message}) or a save dialog ({saveEx.Message}).", "OK");
            return null;
        }
    }
}
