namespace VelriLio.Maui.DragDrop;

/// <summary>
/// The <see cref="IDragDropHelper"/> for the platforms other than Windows: the dropped files arrive as
/// the drag's text, one path or <c>file://</c> URI a line. Folders contribute the files under them.
/// </summary>
public sealed class DataPackageFileHelper : IDragDropHelper
{
    public bool IsFileDrag(DragEventArgs e) => ReadPaths(e.Data?.Text).Any();

    public async Task<IReadOnlyList<string>> GetDroppedPathsAsync(DropEventArgs e, IReadOnlySet<string> allowedExtensions)
    {
        // As on Windows, any failure yields an empty list rather than an exception.
        try
        {
            var paths = new List<string>();
            foreach (var path in ReadPaths(await e.Data.GetTextAsync()))
            {
                if (Directory.Exists(path))
                    paths.AddRange(Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories)
                        .Where(f => Allowed(f, allowedExtensions)).Order(StringComparer.OrdinalIgnoreCase));
                else if (File.Exists(path) && Allowed(path, allowedExtensions))
                    paths.Add(path);
            }
            return paths;
        }
        catch { return Array.Empty<string>(); }
    }

    // An empty set accepts every file; entries look like ".txt".
    private static bool Allowed(string path, IReadOnlySet<string> allowedExtensions) =>
        allowedExtensions.Count == 0 || allowedExtensions.Contains(Path.GetExtension(path));

    /// <summary>The lines of the text that are rooted paths or file URIs, as local paths.</summary>
    private static IEnumerable<string> ReadPaths(string? text) =>
        (text ?? "").Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(line => Uri.TryCreate(line, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : line)
            .Where(Path.IsPathRooted);
}
