using System.Linq;
using System.Text.Json;
using NorleRia.Models;
namespace NorleRia.Helpers;

/// <summary>Saved-slide JSON store (named slides, possibly several per plugin, shipped with the
/// app). Loading never throws.</summary>
public sealed class FindingSlideStore
{
	private readonly string _path;

	private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

	/// <summary>App-data filename for the shipped slide definitions.</summary>
	public const string FileName = "slide-definitions.json";

	/// <param name="path">Full path of the JSON file inside app data.</param>
	public FindingSlideStore(string path) => _path = path;

	/// <returns>All saved slides (empty when the file is missing or corrupt).</returns>
	public List<FindingSlideDefinition> Load()
	{
		try { return LoadForWrite(); }
		catch (Exception) { return new(); }
	}

	/// <summary>Reads the file for a rewrite: missing or corrupt gives an empty list, I/O errors propagate.</summary>
	private List<FindingSlideDefinition> LoadForWrite()
	{
		try
		{
			return File.Exists(_path)
				? JsonSerializer.Deserialize<List<FindingSlideDefinition>>(File.ReadAllText(_path), Json) ?? new()
				: new();
		}
		catch (JsonException) { return new(); }
	}

	/// <summary>Adds or replaces (by name) a saved slide and writes the file.</summary>
	/// <param name="definition">Slide to store.</param>
	/// <returns>The complete, updated list.</returns>
	public List<FindingSlideDefinition> Save(FindingSlideDefinition definition)
	{
		// Each write starts from the file as it is on disk, so a corrupt or missing file turns
		// into an empty list and the next write replaces it with only this slide.
		var all = LoadForWrite();
		// Names are matched case-insensitively, so "Summary" replaces "summary" rather than
		// sitting beside it.
		all.RemoveAll(d => string.Equals(d.Name, definition.Name, StringComparison.OrdinalIgnoreCase));
		// A copy is stored so later edits to the caller's object don't change the returned list.
		all.Add(definition.Clone());
		Write(all);
		return all;
	}

	/// <summary>Removes a saved slide by name and writes the file.</summary>
	/// <param name="name">Slide name.</param>
	/// <returns>The complete, updated list.</returns>
	public List<FindingSlideDefinition> Delete(string name)
	{
		var all = LoadForWrite();
		// A name with no match still rewrites the file, in sorted order.
		all.RemoveAll(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
		Write(all);
		return all;
	}

	/// <summary>
	/// Slides are written sorted by name, case-insensitively, so the file order stays stable
	/// whatever order they were added in.
	/// </summary>
	private void Write(List<FindingSlideDefinition> all)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
		// The fixed ".tmp" sibling is overwritten on each write and moved over the target
		// afterwards.
		var tmp = _path + ".tmp";
		File.WriteAllText(tmp, JsonSerializer.Serialize(
			all.OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase), Json));
		File.Move(tmp, _path, overwrite: true); // atomic replace, never a half-written file
	}
}
