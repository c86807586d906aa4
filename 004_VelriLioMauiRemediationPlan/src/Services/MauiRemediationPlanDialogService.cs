/*
 * Shows the editor's dialogs on the page of the app's first window. When no such page exists, each
 * dialog falls back to a neutral result: alerts complete at once, confirm gives false and prompt
 * gives null. Plan files are picked through the platform file picker, and new plans are written
 * through the toolkit's file saver.
 */
using System.Text;
using CommunityToolkit.Maui.Storage;
using VelriLio.Maui.RemediationPlan.Abstractions;

namespace VelriLio.Maui.RemediationPlan.Services;

/// <summary>The editor's dialogs on the app's window: page alerts, the file picker and the file saver.</summary>
public sealed class MauiRemediationPlanDialogService : IRemediationPlanDialogService
{
    /// <summary>
    /// Looked up on every call, so a window opened or replaced after this service was created is
    /// still used.
    /// </summary>
    private static Page? Page => Application.Current?.Windows.FirstOrDefault()?.Page;

    public async Task<IReadOnlyList<string>> PickPlanFilesAsync()
    {
        var picked = await FilePicker.Default.PickMultipleAsync(new PickOptions { PickerTitle = "Open remediation plans" });
        // Drops null entries and keeps only each file's full path.
        return picked.Where(f => f is not null).Select(f => f!.FullPath).ToList();
    }

    public Task AlertAsync(string title, string message) =>
        Page?.DisplayAlertAsync(title, message, "OK") ?? Task.CompletedTask;

    public Task<bool> ConfirmAsync(string title, string message, string accept, string cancel) =>
        Page?.DisplayAlertAsync(title, message, accept, cancel) ?? Task.FromResult(false);

    public Task<string?> PromptAsync(string title, string message, string initialValue) =>
        Page?.DisplayPromptAsync(title, message, initialValue: initialValue) ?? Task.FromResult<string?>(null);

    public async Task<string?> SaveNewPlanFileAsync(string suggestedName, string content)
    {
        // The text is saved as UTF-8 bytes, and the stream is disposed once the save has finished.
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(content));
        var result = await FileSaver.Default.SaveAsync(suggestedName, stream);
        // Any unsuccessful result, whether cancelled or failed, comes back as null.
        return result.IsSuccessful ? result.FilePath : null;
    }
}
