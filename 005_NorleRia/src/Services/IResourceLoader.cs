namespace NorleRia.Services;

/// <summary>
/// Resolves the small set of bundled resources the app needs (CCI dictionary,
/// CVE→Port CSV, findings template). Wraps the v1 three-tier
/// find-next-to-exe / find-under-Resources/Data / read-embedded fallback.
/// </summary>
public interface IResourceLoader
{
    /// <summary>
    /// Directory data files are written to and read from at runtime. The
    /// platform-appropriate writable location — the process cwd is the (read-only)
    /// app bundle on macOS, /data/... on Android, and unwritable off-box on iOS.
    /// </summary>
    string AppDataDirectory { get; }

    /// <summary>
    /// Opens a packaged raw resource by name (Platforms/.../Resources/Raw/). Throws if missing.
    /// </summary>
    Task<Stream> OpenPackagedFileAsync(string fileName);
}
