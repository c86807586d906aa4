// Stand-in for CommunityToolkit.Maui: the OS file dialogs are asked through the app's page, so the
// host answers them the way it answers every prompt.
namespace CommunityToolkit.Maui.Storage;

static class HostDialog
{
    /// <summary>Asks for a path on the first window's page; null when the question was cancelled.</summary>
    public static Task<string?> AskPathAsync(string title, string message, string suggested) =>
        MainThread.InvokeOnMainThreadAsync(() =>
        {
            var page = Application.Current?.Windows.FirstOrDefault()?.Page
                ?? throw new InvalidOperationException("No window is open to show the dialog on.");
            return page.DisplayPromptAsync(title, message, initialValue: suggested);
        });

    /// <summary>The folder a dialog starts in: the given one, else Documents, else the current directory.</summary>
    public static string StartFolder(string? initialPath)
    {
        if (!string.IsNullOrWhiteSpace(initialPath))
            return initialPath;
        var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        return string.IsNullOrEmpty(documents) ? Directory.GetCurrentDirectory() : documents;
    }
}
