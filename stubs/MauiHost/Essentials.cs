// Stand-ins for the MAUI Essentials that the program calls: preferences and secure storage in
// JSON files under the data folder, and file picking, clipboard and launching through the host.
using System.Reflection;
using System.Text.Json;

namespace MauiHost;

static class Essentials
{
    public static void Install(HeadlessHost host)
    {
        Set(typeof(Preferences), "SetDefault", new JsonPreferences(Path.Combine(host.DataFolder, "preferences.json")));
        Set(typeof(SecureStorage), "SetDefault", new JsonSecureStorage(Path.Combine(host.DataFolder, "secure-storage.json")));
        Set(typeof(FilePicker), "SetDefault", new HostFilePicker(host));
        Set(typeof(Clipboard), "SetDefault", new HostClipboard(host));
        Set(typeof(Launcher), "SetDefault", new HostLauncher(host));
        Set(typeof(FileSystem), "SetCurrent", new HostFileSystem(host.DataFolder));
    }

    static void Set(Type type, string method, object implementation) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, [implementation]);

    /// <summary>A JSON file of named tables of key/value pairs, written on every change.</summary>
    class JsonFile(string path)
    {
        readonly Dictionary<string, Dictionary<string, JsonElement>> _tables =
            File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(path))! : new();

        protected Dictionary<string, JsonElement> Table(string? name)
        {
            lock (_tables)
            {
                name ??= "";
                if (!_tables.TryGetValue(name, out var table))
                    _tables[name] = table = new();
                return table;
            }
        }

        protected void Save()
        {
            lock (_tables)
                File.WriteAllText(path, JsonSerializer.Serialize(_tables, new JsonSerializerOptions { WriteIndented = true }));
        }

        protected void Clear(string? name)
        {
            lock (_tables) _tables.Remove(name ?? "");
            Save();
        }
    }

    sealed class JsonPreferences(string path) : JsonFile(path), IPreferences
    {
        public bool ContainsKey(string key, string? sharedName = null) => Table(sharedName).ContainsKey(key);

        public void Remove(string key, string? sharedName = null)
        {
            Table(sharedName).Remove(key);
            Save();
        }

        public void Clear(string? sharedName = null) => base.Clear(sharedName);

        /// <summary>
        /// Any type JSON can serialize is accepted here, unlike MAUI's Preferences, which throws
        /// NotSupportedException for a type it does not support.
        /// </summary>
        public void Set<T>(string key, T value, string? sharedName = null)
        {
            Table(sharedName)[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
            Table(sharedName).TryGetValue(key, out var value) ? value.Deserialize<T>()! : defaultValue;
    }

    /// <summary>
    /// Values go unencrypted into a JSON file, unlike MAUI's SecureStorage, which keeps them in the
    /// platform's secure key store.
    /// </summary>
    sealed class JsonSecureStorage(string path) : JsonFile(path), ISecureStorage
    {
        public Task<string?> GetAsync(string key) =>
            Task.FromResult(Table(null).TryGetValue(key, out var value) ? value.GetString() : null);

        public Task SetAsync(string key, string value)
        {
            Table(null)[key] = JsonSerializer.SerializeToElement(value);
            Save();
            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            var removed = Table(null).Remove(key);
            Save();
            return removed;
        }

        public void RemoveAll() => Clear(null);
    }

    sealed class HostFilePicker(HeadlessHost host) : IFilePicker
    {
        public async Task<FileResult?> PickAsync(PickOptions? options = null) =>
            (await PickMultipleAsync(options)).FirstOrDefault();

        public async Task<IEnumerable<FileResult?>> PickMultipleAsync(PickOptions? options = null)
        {
            // Only the picker's title is used: the options' file types filter nothing here, unlike
            // MAUI's picker.
            var answer = await host.AskAsync($"[open file] {options?.PickerTitle} (paths, separated by ';')", null);
            return (answer ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(File.Exists).Select(p => new FileResult(Path.GetFullPath(p))).ToList();
        }
    }

    sealed class HostClipboard(HeadlessHost host) : IClipboard
    {
        /// <summary>
        /// The text is held in memory only, not on the system clipboard as in MAUI.
        /// </summary>
        string? _text;

        public bool HasText => !string.IsNullOrEmpty(_text);

        public event EventHandler<EventArgs>? ClipboardContentChanged;

        public Task SetTextAsync(string? text)
        {
            _text = text;
            host.Out.WriteLine($"[clipboard] {text}");
            ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task<string?> GetTextAsync() => Task.FromResult(_text);
    }

    sealed class HostLauncher(HeadlessHost host) : ILauncher
    {
        /// <summary>
        /// Always true, and opening below only prints, unlike MAUI's Launcher, which asks the
        /// platform whether an app can handle the URI.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri) => Opened(uri.ToString());

        public Task<bool> OpenAsync(OpenFileRequest request) => Opened(request.File?.FullPath);

        public Task<bool> TryOpenAsync(Uri uri) => Opened(uri.ToString());

        Task<bool> Opened(string? what)
        {
            host.Out.WriteLine($"[open] {what}");
            return Task.FromResult(true);
        }
    }

    /// <summary>App data and cache under the data folder; packaged files beside the program.</summary>
    sealed class HostFileSystem(string dataFolder) : IFileSystem
    {
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;

        public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(dataFolder, "app")).FullName;

        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }
}
