using System.Text.Json;
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.Services;

public sealed class BaselineFileService : IBaselineFileService
{
    public async Task<BaselineLoadResult> LoadAsync(
        string filePath,
        CancellationToken cancellationToken = default)
    {
        // Checked up front so a missing file gives a baseline message rather than a raw IO
        // exception from the detector.
        if (!File.Exists(filePath))
        {
            throw new BaselineFileException($"Baseline file not found: {filePath}");
        }

        var format = BaselineFormatDetector.Detect(filePath);

        var rawDocument = format switch
        {
            BaselineFileFormat.Json => await LoadJsonAsync(filePath, cancellationToken),
            BaselineFileFormat.LegacyXml => TplnXmlConverter.ConvertFile(filePath),
            _ => throw new BaselineFileException(
                $"Unrecognized file content — not Baseline JSON or a legacy XML testplan: {filePath}")
        };

        return new BaselineLoadResult
        {
            Document = rawDocument,
            SourceFormat = format,
            FilePath = filePath
        };
    }

    public async Task SaveAsync(
        BaselineDocument document,
        string filePath,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(document);

        // GetFullPath first so a bare file name still yields a directory instead of null.
        var directory = Path.GetDirectoryName(Path.GetFullPath(filePath))!;
        Directory.CreateDirectory(directory);

        // Write to a sibling temp file first, then swap it into place as a single
        // rename. Every call site saves while the file's FileStream is still open
        // (held only for the sharing lock), so overwriting the file in place —
        // File.WriteAllText, or a second FileStream without FileShare.Delete —
        // dies with ERROR_SHARING_VIOLATION. Renaming past the handle is what
        // FileShare.Delete exists to allow in the first place.
        var tempPath = Path.Combine(directory, Path.GetRandomFileName());

        try
        {
            await using (var stream = File.Create(tempPath))
            {
                await JsonSerializer.SerializeAsync(stream, document, BaselineJson.Options, cancellationToken);
            }

            File.Move(tempPath, filePath, overwrite: true);
        }
        catch
        {
            // On any failure, including cancellation, the original file is left untouched and the
            // partial temp file is removed.
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }

            // The original exception goes out unchanged; no BaselineFileException wrapping happens
            // here.
            throw;
        }
    }

    public async Task<BaselineDocument> CreateNewAsync(
        string filePath,
        CancellationToken cancellationToken = default)
    {
        var document = new BaselineDocument();
        await SaveAsync(document, filePath, cancellationToken);
        return document;
    }

    /// <summary>
    /// Backs the legacy file up to <c>testPlan.tpln.bak</c> — the extension
    /// deliberately stays <c>.bak</c> so the PowerShell VelriLio library
    /// keeps reading it and this conversion stays non-breaking — then rewrites
    /// the original path as Baseline JSON.
    /// </summary>
    public async Task<string> ConvertLegacyInPlaceAsync(
        string filePath,
        CancellationToken cancellationToken = default)
    {
        if (!File.Exists(filePath))
        {
            throw new BaselineFileException($"Baseline file not found: {filePath}");
        }

        // This refuses JSON or unknown files, so a second run cannot overwrite an existing backup
        // with JSON content.
        if (BaselineFormatDetector.Detect(filePath) != BaselineFileFormat.LegacyXml)
        {
            throw new BaselineFileException($"File is not a legacy XML testplan, nothing to convert: {filePath}");
        }

        var document = TplnXmlConverter.ConvertFile(filePath);

        var backupPath = GetAvailableBackupPath(filePath);
        // The backup is written before the save, so the XML survives if the save then fails.
        File.Copy(filePath, backupPath);

        // The source path is write-locked by the open FileStream; SaveAsync's
        // temp-file rename is what makes this save land anyway.
        await SaveAsync(document, filePath, cancellationToken);

        return backupPath;
    }

    private static string GetAvailableBackupPath(string filePath)
    {
        // The first backup gets "<path>.bak"; later ones get a timestamp, e.g.
        // "<path>.20240101-120000.bak", so none is overwritten. Two within one second would
        // collide and File.Copy would throw.
        var basePath = $"{filePath}.bak";
        if (!File.Exists(basePath))
        {
            return basePath;
        }

        return $"{filePath}.{DateTime.Now:yyyyMMdd-HHmmss}.bak";
    }

    private static async Task<BaselineDocument> LoadJsonAsync(string filePath, CancellationToken cancellationToken)
    {
        try
        {
            await using var stream = File.OpenRead(filePath);
            var document = await JsonSerializer.DeserializeAsync<BaselineDocument>(
                stream, BaselineJson.Options, cancellationToken);
            // A file holding the JSON literal null deserializes to null and is reported as empty.
            return document ?? throw new BaselineFileException($"Baseline file is empty: {filePath}");
        }
        catch (JsonException ex)
        {
            // Only JSON syntax errors are wrapped; IO errors pass through as they are.
            throw new BaselineFileException($"Unable to parse Baseline JSON: {filePath}", ex);
        }
    }
}
