using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.Storage;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>The kit's open and save dialogs; a host may hand in its own through EmassKitOptions.</summary>
public interface IFileDialogService
{
    Task<string?> PickExcelFileAsync(string title);
    Task<string?> PickJsonFileAsync(string title);
    Task<string?> PickCsvFileAsync(string title);

    /// <summary>Writes <paramref name="content"/> where the user chooses; null when cancelled.</summary>
    Task<string?> SaveFileAsync(string suggestedName, Stream content);
}

/// <summary>
/// File pickers through MAUI's <see cref="FilePicker"/> with the per-platform file types, saves
/// through the toolkit's <see cref="FileSaver"/>.
/// </summary>
public sealed class FileDialogService : IFileDialogService
{
    private static FilePickerFileType Types(string ext, string appleType, string mime) => new(new Dictionary<DevicePlatform, IEnumerable<string>>
    {
        [DevicePlatform.WinUI] = new[] { "." + ext },
        [DevicePlatform.MacCatalyst] = new[] { ext },
        [DevicePlatform.iOS] = new[] { appleType },
        [DevicePlatform.Android] = new[] { mime },
    });

    private static readonly FilePickerFileType ExcelFileType = Types("xlsx", "org.openxmlformats.spreadsheetml.sheet", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
    private static readonly FilePickerFileType JsonFileType = Types("json", "public.json", "application/json");
    private static readonly FilePickerFileType CsvFileType = Types("csv", "public.comma-separated-values-text", "text/csv");

    public Task<string?> PickExcelFileAsync(string title) => PickAsync(title, ExcelFileType);
    public Task<string?> PickJsonFileAsync(string title) => PickAsync(title, JsonFileType);
    public Task<string?> PickCsvFileAsync(string title) => PickAsync(title, CsvFileType);

    public async Task<string?> SaveFileAsync(string suggestedName, Stream content)
    {
        // An unsuccessful save, including the user backing out, returns null instead of a path.
        var result = await FileSaver.Default.SaveAsync(suggestedName, content, CancellationToken.None);
        return result.IsSuccessful ? result.FilePath : null;
    }

    private static async Task<string?> PickAsync(string title, FilePickerFileType types)
        => (await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = title, FileTypes = types }))?.FullPath;
}
