// Stand-in for CommunityToolkit.Maui: FolderPicker asks for a folder through the host's prompt.
namespace CommunityToolkit.Maui.Storage;

public interface IFolderPicker
{
    Task<FolderPickerResult> PickAsync(CancellationToken cancellationToken = default);
}

public sealed record Folder(string Path, string Name);

/// <summary>The outcome of a pick: the folder chosen, or why there is none.</summary>
public sealed record FolderPickerResult(Folder? Folder, Exception? Exception)
{
    public bool IsSuccessful => Exception is null;
}

public sealed class FolderPicker : IFolderPicker
{
    public static IFolderPicker Default { get; } = new FolderPicker();

    /// <summary>Asks for an existing folder; an empty answer takes the suggested one (Documents).</summary>
    public async Task<FolderPickerResult> PickAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            var answer = await HostDialog.AskPathAsync("Pick folder", "Folder", HostDialog.StartFolder(null));
            if (string.IsNullOrWhiteSpace(answer))
                return new FolderPickerResult(null, new OperationCanceledException("The folder pick was cancelled."));

            var path = Path.GetFullPath(answer.Trim());
            if (!Directory.Exists(path))
                return new FolderPickerResult(null, new DirectoryNotFoundException($"No folder {path}."));
            return new FolderPickerResult(new Folder(path, new DirectoryInfo(path).Name), null);
        }
        catch (Exception ex)
        {
            return new FolderPickerResult(null, ex);
        }
    }
}
