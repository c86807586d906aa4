using NorleRia.DataStores;

namespace NorleRia.FileLoading.Interfaces;

/// <summary>A loader that puts one kind of scan file into the Nessus tables and takes it out again.</summary>
public interface INessusFileLoader
{
    /// <summary>The store tables the loader writes.</summary>
    IEnumerable<string> GetAffectedTables();
    Task<bool> CanLoadAsync(string filePath);
    Task LoadAsync(string filePath, NessusDataStore store);
    Task UnloadAsync(IEnumerable<string> filePaths, NessusDataStore store);
}
