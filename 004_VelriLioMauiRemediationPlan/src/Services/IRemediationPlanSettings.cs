namespace VelriLio.Maui.RemediationPlan.Services;

/// <summary>The editor's stored settings: the audit name, the drawer default and the recent files.</summary>
public interface IRemediationPlanSettings
{
    string GetUpdatedBy();

    bool GetOpenDrawerOnRowClick();

    void AddRecentFile(string path);

    /// <summary>Most recent first.</summary>
    IReadOnlyList<string> GetRecentFiles();
}
