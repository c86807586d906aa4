namespace NorleRia.Services;

/// <summary>
/// <see cref="IResourceLoader"/> over MAUI FileSystem: the app data folder, and the files packaged
/// with the program.
/// </summary>
public sealed class ResourceLoader : IResourceLoader
{
    public string AppDataDirectory => FileSystem.AppDataDirectory;

    public Task<Stream> OpenPackagedFileAsync(string fileName) => FileSystem.OpenAppPackageFileAsync(fileName);
}
