using Microsoft.Extensions.DependencyInjection;

namespace NorleRia;

public static class WindowExtensions
{
    /// <summary>
    /// Runs the start-up work that needs the window's page once the page is up. A failure is
    /// shown to the user in an alert rather than ending the program.
    /// </summary>
    public static async Task CreateModalPageOrShowErrorAsync(this Window window)
    {
        try
        {
            // Returns to the caller first, so the window is created before any of this runs.
            await Task.Yield();
            // The finding history's first derivation, now that the page is live.
            IPlatformApplication.Current?.Services.GetService<Services.FindingHistoryService>()?.Start();
        }
        catch (Exception ex)
        {
            if (window.Page is { } page)
                await page.DisplayAlert("NorleRia could not start", ex.Message, "OK");
        }
    }
}
