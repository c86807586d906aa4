/*
 * Puts the platform file picker and the toolkit's folder picker and file saver behind
 * IFileService, and filters paths down to scan files. The pickers and the saver return an empty
 * string when nothing is chosen or saving does not succeed. The directory helpers read only a
 * folder's top level and compare names ignoring case.
 */
using CommunityToolkit.Maui.Storage;
using NorleRia.Helpers;

namespace NorleRia.Services;

/// <summary><see cref="IFileService"/> over the MAUI file picker and the toolkit's folder picker and file saver.</summary>
public sealed class FileService : IFileService
{
    /// <summary>
    /// .zip counts as a scan here, so ExpandPaths keeps archives; the check ignores case, so
    /// .NESSUS matches too.
    /// </summary>
    private static readonly string[] ScanExtensions = [".nessus", ".zip"];

    private static bool IsScan(string path) =>
        ScanExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);

    public async Task<IReadOnlyList<string>> PickNessusFilesAsync()
    {
        var picked = await FilePicker.Default.PickMultipleAsync(new PickOptions { PickerTitle = "Open Nessus scans" });
        // Null entries are dropped before their FullPath is read.
        return picked.Where(f => f is not null).Select(f => f!.FullPath).ToList();
    }

    public async Task<string> PickFolderAsync()
    {
        var result = await FolderPicker.Default.PickAsync();
        return result.IsSuccessful ? result.Folder?.Path ?? "" : "";
    }

    public Task<string> PickJsonFileAsync() => PickOneAsync("Open configuration", [".json"]);

    public Task<string> PickReferenceDataFileAsync(string title, string[] windowsExtensions) =>
        PickOneAsync(title, windowsExtensions);

    public async Task<string> SaveJsonAsync(string suggestedFileName, byte[] content)
    {
        using var stream = new MemoryStream(content);
        var result = await FileSaver.Default.SaveAsync(suggestedFileName, stream);
        return result.IsSuccessful ? result.FilePath ?? "" : "";
    }

    /// <summary>
    /// Top level only, skipping dot-prefixed names, sorted by file name ignoring case; unlike
    /// ExpandPaths it takes no .zip files.
    /// </summary>
    public IReadOnlyList<string> GetAllNessusFilesInDirectory(string folderPath) =>
        Directory.EnumerateFiles(folderPath, "*.nessus")
            .Where(f => !Path.GetFileName(f).StartsWith('.'))
            .OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase)
            .ToList();

    public IReadOnlyList<string> ExpandPaths(IEnumerable<string> paths)
    {
        var result = new List<string>();
        foreach (var path in paths)
        {
            // A folder contributes its top-level scan files. A file path is kept only when its
            // extension is a scan's, and any other path is dropped.
            if (Directory.Exists(path))
                result.AddRange(Directory.EnumerateFiles(path).Where(IsScan));
            else if (IsScan(path))
                result.Add(path);
        }
        // Duplicates differing only in case are removed with the first kept, so a file both listed
        // and inside a listed folder appears once.
        return result.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    public ClassifiedFiles ClassifyPaths(IEnumerable<string> paths) => FileClassifier.ClassifyPaths(paths);

    private static async Task<string> PickOneAsync(string title, string[] extensions)
    {
        // Only WinUI and Unknown get the extension filter.
        var options = new PickOptions
        {
            PickerTitle = title,
            FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                { [DevicePlatform.WinUI] = extensions, [DevicePlatform.Unknown] = extensions }),
        };
        return (await FilePicker.Default.PickAsync(options))?.FullPath ?? "";
    }
}
