using NorleRia.Helpers;

namespace NorleRia.Services;

/// Service that wraps platform file pickers + filesystem helpers.
/// iOS, macOS, and Windows have no native folder picker, so PickFolderAsync
/// uses the "save dialog -> take parent directory" trick (we want a directory
/// path, but the save dialog is the closest thing Apple/MS expose).
public interface IFileService
{
    /// Multi-select picker filtered to .nessus / .zip.
    Task<IReadOnlyList<string>> PickNessusFilesAsync();

    /// Returns the directory containing a path the user "selects". On Mac and Win
    /// this opens a save dialog and returns its parent. On Android this opens the
    /// system folder picker. Returns empty string if the user cancels.
    Task<string> PickFolderAsync();

    /// Single-file open filtered to .json — used to import a saved configuration.
    Task<string> PickJsonFileAsync();

    /// Single-file open with caller-specified filters for a reference data file
    /// (ATCTask / PPS CMPS / scan baseline). Returns empty string if the user cancels.
    Task<string> PickReferenceDataFileAsync(string title, string[] windowsExtensions);

    /// Save dialog for JSON export. Returns the chosen full path, or empty string if cancelled.
    Task<string> SaveJsonAsync(string suggestedFileName, byte[] content);

    /// Returns .nessus paths directly inside <paramref name="folderPath"/>, sorted
    /// case-insensitively by filename. Hidden files (starting with '.') are skipped.
    IReadOnlyList<string> GetAllNessusFilesInDirectory(string folderPath);

    /// Given a mixed list of picked paths, expand any folders into the .nessus / .zip
    /// files inside them (one level deep) and return the combined list, deduplicated,
    /// in the order paths are encountered. Files that aren't .nessus / .zip are skipped.
    IReadOnlyList<string> ExpandPaths(IEnumerable<string> paths);

    /// Classify a mixed list of paths into the three buckets the app cares about:
    /// - Nessus: .nessus / .zip / .json (expanding folders 1 level)
    ///   — a .json here is NessusJsonExport, not configuration, so it's ingested as a scan.
    /// - Config: .json folder export (only ever came from this app)
    /// - Eye:    .eye (Tenable Removal Analysis export)
    ClassifiedFiles ClassifyPaths(IEnumerable<string> paths);
}
