namespace VelriLio.Maui.RemediationPlan.Services;

/// <summary>Settings kept in the app's preferences.</summary>
public sealed class RemediationPlanSettings : IRemediationPlanSettings
{
    private const string UpdatedByKey = "rp.updatedBy";
    private const string OpenDrawerKey = "rp.openDrawerOnRowClick";
    private const string RecentFilesKey = "rp.recentFiles";
    private const int MaxRecentFiles = 10;

    /// <summary>The stored name, or the signed-in user's name.</summary>
    public string GetUpdatedBy() => Preferences.Default.Get(UpdatedByKey, Environment.UserName);

    public bool GetOpenDrawerOnRowClick() => Preferences.Default.Get(OpenDrawerKey, true);

    /// <summary>Moves the path to the front of the list (once, ignoring case), keeping the last ten.</summary>
    public void AddRecentFile(string path)
    {
        var recent = GetRecentFiles().Where(p => !string.Equals(p, path, StringComparison.OrdinalIgnoreCase)).Prepend(path).Take(MaxRecentFiles);
        Preferences.Default.Set(RecentFilesKey, string.Join('\n', recent));
    }

    public IReadOnlyList<string> GetRecentFiles() =>
        Preferences.Default.Get(RecentFilesKey, "").Split('\n', StringSplitOptions.RemoveEmptyEntries);
}
