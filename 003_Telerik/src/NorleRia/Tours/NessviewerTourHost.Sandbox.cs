namespace NorleRia.Tours;

// Bridge: FindingHistoryService needs the tour host's sandbox test before NessviewerTourHost.cs is
// built (another issue). Delete this file, and drop "partial", once NessviewerTourHost.cs is built.
public sealed partial class NessviewerTourHost
{
    public static string SandboxFolder =>
        Path.Combine(FileSystem.CacheDirectory, "TourSandbox");

    /// <summary>
    /// A case-insensitive text prefix test on the raw path. Null is never a sandbox path.
    /// </summary>
    public static bool IsSandboxPath(string? path) =>
        path != null && path.StartsWith(SandboxFolder, StringComparison.OrdinalIgnoreCase);
}
