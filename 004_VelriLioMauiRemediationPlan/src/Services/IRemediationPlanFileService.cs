using VelriLio.Maui.RemediationPlan.Models;

namespace VelriLio.Maui.RemediationPlan.Services;

/// <summary>Reads plan files (JSON, or legacy XML) and writes them as JSON.</summary>
public interface IRemediationPlanFileService
{
    Task<RemediationPlanLoadResult> LoadAsync(string path);

    Task SaveAsync(RemediationPlanDocument document, string savePath);

    /// <summary>The text of a new, empty plan file.</summary>
    string SerializeNew(string planName);
}
