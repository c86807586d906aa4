using System.Data;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;

namespace NorleRia.FileLoading;

/// <summary>
/// Loads and unloads sets of scan files into the Nessus tables through <see cref="NessusXmlLoader"/>:
/// the files parse one after another, install into the store, and the tables are announced once for
/// the whole set.
/// </summary>
public sealed class NessusLoaderCoordinator
{
    private readonly NessusDataStore _store;
    private readonly DataTableCoordinator _data;
    private readonly NessusXmlLoader _loader;

    public NessusLoaderCoordinator(NessusDataStore store, DataTableCoordinator data)
    {
        _store = store;
        _data = data;
        _loader = new NessusXmlLoader(data);
    }

    /// <summary>
    /// Loads the .nessus files among <paramref name="paths"/>; a file already loaded is replaced.
    /// Returns one outcome per file, so callers can report those that did not load.
    /// </summary>
    public async Task<IReadOnlyList<NessusParseOutcome>> LoadFilesAsync(IEnumerable<string> paths)
    {
        var outcomes = new List<NessusParseOutcome>();
        foreach (var path in paths.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!await _loader.CanLoadAsync(path))
            {
                outcomes.Add(NessusParseOutcome.Failed(path, "Not a .nessus file."));
                continue;
            }
            var outcome = await _loader.ParseAsync(path, _data.Settings.Severity, _data.Settings.BusinessRules);
            if (outcome.File != null)
            {
                _loader.Write(outcome.File, _store);
                _store.SetContentHash(path, Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(path))));
            }
            outcomes.Add(outcome);
        }
        if (outcomes.Any(o => o.Succeeded))
            await _data.RaiseTableUpdatedAsync(nameof(NessusDataStore._dtVulns));
        return outcomes;
    }

    /// <summary>Removes every row of <paramref name="paths"/> from the tables.</summary>
    public Task UnloadFilesAsync(IEnumerable<string> paths) => _loader.UnloadAsync(paths, _store);

    /// <summary>The paths of the loaded scan files, in load order.</summary>
    public IReadOnlyList<string> LoadedPaths() =>
        _store._dtFilesNessus.AsEnumerable()
            .Select(r => r.Field<string>("Filename/Path"))
            .Where(p => !string.IsNullOrEmpty(p))
            .Select(p => p!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
}
