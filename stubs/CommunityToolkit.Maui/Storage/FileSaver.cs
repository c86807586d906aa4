// Stand-in for CommunityToolkit.Maui: FileSaver asks where to save through the host's prompt and writes the file.
namespace CommunityToolkit.Maui.Storage;

public interface IFileSaver
{
    Task<FileSaverResult> SaveAsync(string initialPath, string fileName, Stream stream, CancellationToken cancellationToken = default);

    Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
}

/// <summary>The outcome of a save: the path written, or why nothing was.</summary>
public sealed record FileSaverResult(string? FilePath, Exception? Exception)
{
    public bool IsSuccessful => Exception is null;
}

public sealed class FileSaver : IFileSaver
{
    public static IFileSaver Default { get; } = new FileSaver();

    public Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default) =>
        SaveAsync(string.Empty, fileName, stream, cancellationToken);

    /// <summary>
    /// Asks for the file's path, suggesting <paramref name="fileName"/> in <paramref name="initialPath"/>
    /// (or Documents). An empty answer takes the suggestion, a cancelled one saves nothing, and an
    /// existing folder gets the file under its suggested name.
    /// </summary>
    public async Task<FileSaverResult> SaveAsync(string initialPath, string fileName, Stream stream, CancellationToken cancellationToken = default)
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            var suggested = Path.Combine(HostDialog.StartFolder(initialPath), fileName);
            var answer = await HostDialog.AskPathAsync("Save file", $"Save {fileName} as", suggested);
            if (string.IsNullOrWhiteSpace(answer))
                return new FileSaverResult(null, new OperationCanceledException("The save was cancelled."));

            var path = Path.GetFullPath(answer.Trim());
            if (Directory.Exists(path))
                path = Path.Combine(path, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Written beside it first, so the file appears whole.
            await using (var file = File.Create(path + ".part"))
                await stream.CopyToAsync(file, cancellationToken);
            File.Move(path + ".part", path, true);
            return new FileSaverResult(path, null);
        }
        catch (Exception ex)
        {
            return new FileSaverResult(null, ex);
        }
    }
}
