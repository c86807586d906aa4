using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// The POA&M working set for the <c>.poamUpdate</c> document.
/// </summary>
public sealed class PoamUpdateDataService
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// The individual changes to POA&M rows, milestones included.
    /// </summary>
    public ObservableCollection<PoamUpdateItem> Items { get; } = new();

    public PoamUpdateDocument? Document { get; private set; }

    public string? FilePath { get; private set; }

    public bool IsLoaded => Document is not null;

    public event EventHandler? DocumentChanged;

    /// <summary>
    /// Creates a brand-new, empty document at the given path.
    /// </summary>
    /// <param name="seedDefaults">
    /// The defaults the new document starts with.
    /// </param>
    public async Task CreateNewAsync(string filePath, PoamUpdateDefaults? seedDefaults)
    {
        // Any previously open document is replaced without being saved first.
        Document = new PoamUpdateDocument { Defaults = seedDefaults };
        FilePath = filePath;
        Items.Clear();

        // The new file is written before DocumentChanged fires, so listeners see a document that
        // already exists on disk.
        await SaveAsync();
        DocumentChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Restores a working set from a <c>.poamUpdate</c> file.
    /// </summary>
    public async Task LoadAsync(string filePath)
    {
        await using var stream = File.OpenRead(filePath);
        var document = await JsonSerializer.DeserializeAsync<PoamUpdateDocument>(stream, JsonOptions)
                       ?? throw new InvalidDataException("The file does not contain a POA&M update document.");

        Document = document;
        FilePath = filePath;
        // Items are copied one by one because the collection is get-only and bound; replacing it
        // would detach observers.
        Items.Clear();
        foreach (var item in document.Items)
        {
            Items.Add(item);
        }

        DocumentChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Writes the working set back to disk.
    /// </summary>
    public async Task SaveAsync()
    {
        // Saving with nothing open is a silent no-op rather than an error, which lets callers save
        // unconditionally.
        if (Document is null || FilePath is null)
        {
            return;
        }

        // Items is the live list the UI edits, so the document's own list is refreshed from it
        // before every write; without this the file would hold whatever was loaded.
        Document.Items = Items.ToList();

        // File.Create truncates an existing file, so a serializer failure part way leaves the
        // previous contents gone.
        await using var stream = File.Create(FilePath);
        await JsonSerializer.SerializeAsync(stream, Document, JsonOptions);
    }

    public void AddItem(PoamUpdateItem item) => Items.Add(item);

    public void RemoveItem(PoamUpdateItem item) => Items.Remove(item);

    public void Close()
    {
        // DocumentChanged also fires on close, with IsLoaded now false, so listeners must handle a
        // null Document.
        Document = null;
        FilePath = null;
        Items.Clear();
        DocumentChanged?.Invoke(this, EventArgs.Empty);
    }
}
