using NorleRia.FileLoading;

namespace NorleRia.Services;

/// <summary>
/// Keeps the list of loaded scan files as the session, and at start-up, when
/// <see cref="ISettingsService.RestoreSessionOnStartup"/> is on, loads that list again.
/// </summary>
public sealed class SessionRestoreService
{
    /// <summary>The session list's key: the scans behind the Files page.</summary>
    public const string SessionKey = "Scan Files";

    private readonly ISettingsService _settings;
    private readonly NessusLoaderCoordinator _loader;

    public SessionRestoreService(ISettingsService settings, NessusLoaderCoordinator loader)
    {
        _settings = settings;
        _loader = loader;
    }

    /// <summary>
    /// While set (a walkthrough runs on sample scans), the session is neither saved nor restored,
    /// so the user's list survives.
    /// </summary>
    public bool Suspended { get; set; }

    /// <summary>Saves the scans loaded now as the session.</summary>
    public void Remember()
    {
        if (!Suspended)
            _settings.SetSessionFiles(SessionKey, _loader.LoadedPaths());
    }

    /// <summary>
    /// Loads the last session's scans when restore is on. Files no longer on disk or that fail to
    /// load are listed with their reason; the session then holds what did load.
    /// </summary>
    public async Task<SessionRestoreResult> RestoreAsync()
    {
        if (Suspended || !_settings.RestoreSessionOnStartup)
            return new SessionRestoreResult([], []);
        var saved = _settings.GetSessionFiles(SessionKey);
        var failed = saved.Where(p => !File.Exists(p)).Select(p => $"{p}: no longer on disk").ToList();
        var outcomes = await _loader.LoadFilesAsync(saved.Where(File.Exists));
        failed.AddRange(outcomes.Where(o => !o.Succeeded).Select(o => $"{o.FilePath}: {o.Error}"));
        Remember();
        return new SessionRestoreResult(outcomes.Where(o => o.Succeeded).Select(o => o.FilePath).ToList(), failed);
    }
}

/// <summary>The scans a session restore loaded, and those it could not, each with its reason.</summary>
public sealed record SessionRestoreResult(IReadOnlyList<string> Restored, IReadOnlyList<string> Failed)
{
    public string Summary => Restored.Count == 0 && Failed.Count == 0 ? ""
        : Failed.Count == 0 ? $"Restored {Restored.Count} scan(s) from the last session."
        : $"Restored {Restored.Count} of {Restored.Count + Failed.Count} scan(s) from the last session.";
}
