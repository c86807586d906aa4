using System.Text.Json;
using VelriLio.Maui.DataGridKit.Models;

namespace VelriLio.Maui.DataGridKit.Stores;

/// <summary>
/// Keeps each layout as a JSON file, <c>&lt;folder&gt;/&lt;key&gt;/&lt;profile&gt;.json</c>. The
/// default folder is "GridLayouts" under the app's data directory.
/// </summary>
public sealed class JsonFileGridStateStore : IGridStateStore
{
    private const string AutoProfile = "__auto__";
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    private readonly string? _folder;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public JsonFileGridStateStore(string? folder) => _folder = folder;

    // Resolved on use, so the store can be made before the app's file system is set up.
    private string Folder => _folder ?? Path.Combine(FileSystem.AppDataDirectory, "GridLayouts");

    public async Task SaveAsync(string key, string profile, GridState state, CancellationToken ct = default)
    {
        var path = PathOf(key, profile);
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Written beside the file first, so a crash mid-write never leaves half a layout.
            var temp = path + ".tmp";
            await File.WriteAllTextAsync(temp, JsonSerializer.Serialize(state, Json), ct).ConfigureAwait(false);
            File.Move(temp, path, overwrite: true);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<GridState?> LoadAsync(string key, string profile, CancellationToken ct = default)
    {
        var path = PathOf(key, profile);
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (!File.Exists(path))
                return null;
            // A file that no longer reads as a layout counts as none saved.
            try { return JsonSerializer.Deserialize<GridState>(await File.ReadAllTextAsync(path, ct).ConfigureAwait(false), Json); }
            catch (JsonException) { return null; }
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task DeleteAsync(string key, string profile, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try { File.Delete(PathOf(key, profile)); }
        finally { _gate.Release(); }
    }

    public Task<IReadOnlyList<string>> ListProfilesAsync(string key, CancellationToken ct = default)
    {
        var folder = Path.Combine(Folder, Safe(key));
        IReadOnlyList<string> names = !Directory.Exists(folder)
            ? Array.Empty<string>()
            : Directory.GetFiles(folder, "*.json")
                .Select(f => Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(f)))
                .Where(n => n != AutoProfile)
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                .ToList();
        return Task.FromResult(names);
    }

    private string PathOf(string key, string profile) => Path.Combine(Folder, Safe(key), Safe(profile) + ".json");

    // Escaped rather than stripped, so two names never share a file and the name reads back.
    private static string Safe(string name) => Uri.EscapeDataString(name);
}
