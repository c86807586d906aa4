/*
 * Implements the app's dialog service on top of MAUI pages, the MAUI file picker and the Community
 * Toolkit file saver. Alerts, confirmations and prompts go to the page that CurrentPage finds, and
 * each falls back to a fixed result when there is no page. The four picker methods differ only in
 * title and file-type filter, and each returns the chosen file's full path or null. SaveFileAsync
 * writes the caller's stream to a location the user chooses and returns that path.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.Storage;
namespace VelriLio.Maui.Baseline.Services;

/// <summary>One open port as a scan reports it, and the hosts that report it when the provider knows them.</summary>
public sealed record ScannedPortItem(string Ports, string Protocol, string Service, IReadOnlyList<string>? Hostnames = null);


/// <summary>
/// Cross-platform dialogs.  Alerts / prompts / confirms use the current
/// <see cref="Microsoft.Maui.Controls.Shell.Current"/> or the root page if no
/// Shell is installed; file pickers use <see cref="FilePickerFileType"/> per
/// the MAUI file-type dictionary.
/// </summary>
public sealed class MauiBaselineDialogService : IBaselineDialogService
{
    /// <summary>
    /// Each platform needs its own form: WinUI takes dotted extensions, Mac Catalyst bare
    /// extensions, iOS uniform type identifiers and Android MIME types. The iOS and Android entries
    /// here admit any file rather than only .tpln.
    /// </summary>
    private static readonly FilePickerFileType BaselineFileType = new(new Dictionary<DevicePlatform, IEnumerable<string>>
    {
        [DevicePlatform.WinUI] = new[] { ".tpln" },
        [DevicePlatform.MacCatalyst] = new[] { "tpln" },
        [DevicePlatform.iOS] = new[] { "public.data" },
        [DevicePlatform.Android] = new[] { "*/*" },
    });

    private static readonly FilePickerFileType ExcelFileType = new(new Dictionary<DevicePlatform, IEnumerable<string>>
    {
        [DevicePlatform.WinUI] = new[] { ".xlsx" },
        [DevicePlatform.MacCatalyst] = new[] { "xlsx" },
        [DevicePlatform.iOS] = new[] { "org.openxmlformats.spreadsheetml.sheet" },
        [DevicePlatform.Android] = new[] { "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
    });

    /// <summary>
    /// Covers .xlsx, .csv, .tsv and .txt on the desktop platforms. The iOS and Android lists have
    /// no separate tab-separated entry, so those files rely on the plain-text type.
    /// </summary>
    private static readonly FilePickerFileType TabularFileType = new(new Dictionary<DevicePlatform, IEnumerable<string>>
    {
        [DevicePlatform.WinUI] = new[] { ".xlsx", ".csv", ".tsv", ".txt" },
        [DevicePlatform.MacCatalyst] = new[] { "xlsx", "csv", "tsv", "txt" },
        [DevicePlatform.iOS] = new[] { "org.openxmlformats.spreadsheetml.sheet", "public.comma-separated-values-text", "public.plain-text" },
        [DevicePlatform.Android] = new[] { "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "text/csv", "text/plain" },
    });

    // OSCAL is JSON; UTType.json (public.json) on Apple, application/json on Android.
    private static readonly FilePickerFileType JsonFileType = new(new Dictionary<DevicePlatform, IEnumerable<string>>
    {
        [DevicePlatform.WinUI] = new[] { ".json" },
        [DevicePlatform.MacCatalyst] = new[] { "json" },
        [DevicePlatform.iOS] = new[] { "public.json" },
        [DevicePlatform.Android] = new[] { "application/json" },
    });

    /// <summary>
    /// With no page, the task completes at once and nothing is shown.
    /// </summary>
    public Task ShowAlertAsync(string title, string message)
        => CurrentPage?.DisplayAlertAsync(title, message, "OK") ?? Task.CompletedTask;

    /// <summary>
    /// With no page, the answer is false, the same as pressing cancel.
    /// </summary>
    public Task<bool> ConfirmAsync(string title, string message, string accept = "Yes", string cancel = "No")
        => CurrentPage?.DisplayAlertAsync(title, message, accept, cancel) ?? Task.FromResult(false);

    /// <summary>
    /// Returns null when no page is available.
    /// </summary>
    public Task<string?> PromptAsync(string title, string message, string initialValue = "")
        => CurrentPage?.DisplayPromptAsync(title, message, "OK", "Cancel", initialValue: initialValue) ?? Task.FromResult<string?>(null);

    /// <summary>
    /// PickAsync returns null when the user cancels, and the null-conditional turns that into a
    /// null path.
    /// </summary>
    public async Task<string?> PickBaselineFileAsync()
        => (await FilePicker.Default.PickAsync(new PickOptions
        {
            PickerTitle = "Open Baseline (.tpln)",
            FileTypes = BaselineFileType,
        }))?.FullPath;

    public async Task<string?> PickExcelFileAsync()
        => (await FilePicker.Default.PickAsync(new PickOptions
        {
            PickerTitle = "Import Host Information (.xlsx)",
            FileTypes = ExcelFileType,
        }))?.FullPath;

    public async Task<string?> PickTabularFileAsync()
        => (await FilePicker.Default.PickAsync(new PickOptions
        {
            PickerTitle = "Compare against (.xlsx, .csv, .tsv)",
            FileTypes = TabularFileType,
        }))?.FullPath;

    public async Task<string?> PickOscalFileAsync()
        => (await FilePicker.Default.PickAsync(new PickOptions
        {
            PickerTitle = "Import from OSCAL SSP (.json)",
            FileTypes = JsonFileType,
        }))?.FullPath;

    public async Task<string?> SaveFileAsync(string suggestedFileName, Stream content, CancellationToken cancellationToken = default)
    {
        var result = await FileSaver.Default.SaveAsync(suggestedFileName, content, cancellationToken);
        // A cancelled or failed save reports IsSuccessful false and comes back as null, so callers
        // cannot tell the two apart from this value.
        return result.IsSuccessful ? result.FilePath : null;
    }

    /// <summary>
    /// Prefers the active Shell. Otherwise it uses the page of the application's first window, or
    /// null when there is no application or window.
    /// </summary>
    private static Microsoft.Maui.Controls.Page? CurrentPage
        => Microsoft.Maui.Controls.Shell.Current
           ?? Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
}
