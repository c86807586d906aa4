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

    private static Page? CurrentPage => Shell.Current ?? Application.Current?.Windows.FirstOrDefault()?.Page;
}
