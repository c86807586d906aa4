namespace VelriLio.Maui.EmassKit.Services;

/// <summary>The kit's alerts, shown on the host's current page.</summary>
public static class KitAlerts
{
    /// <summary>With no page the alert is skipped.</summary>
    public static Task ShowAsync(string title, string message)
        => CurrentPage?.DisplayAlertAsync(title, message, "OK") ?? Task.CompletedTask;

    /// <summary>No page counts as a refusal.</summary>
    public static Task<bool> ConfirmAsync(string title, string message, string accept, string cancel)
        => CurrentPage?.DisplayAlertAsync(title, message, accept, cancel) ?? Task.FromResult(false);

    // Shell.Current throws while a second window is open, so the Shell is looked up among the windows.
    private static Page? CurrentPage => Application.Current?.Windows.Select(w => w.Page).OfType<Shell>().FirstOrDefault()
        ?? Application.Current?.Windows.FirstOrDefault()?.Page;
}
