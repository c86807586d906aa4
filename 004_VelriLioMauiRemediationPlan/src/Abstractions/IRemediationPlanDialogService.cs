namespace VelriLio.Maui.RemediationPlan.Abstractions;

/// <summary>The dialogs the editor asks through; the host may supply its own.</summary>
public interface IRemediationPlanDialogService
{
    /// <summary>The chosen plan files; empty when cancelled.</summary>
    Task<IReadOnlyList<string>> PickPlanFilesAsync();

    Task AlertAsync(string title, string message);

    Task<bool> ConfirmAsync(string title, string message, string accept, string cancel);

    /// <summary>The text entered, or null when cancelled.</summary>
    Task<string?> PromptAsync(string title, string message, string initialValue);

    /// <summary>Asks where to save a new plan file and writes it; the path written, or null when cancelled.</summary>
    Task<string?> SaveNewPlanFileAsync(string suggestedName, string content);
}
