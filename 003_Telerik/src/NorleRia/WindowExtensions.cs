using Microsoft.Extensions.DependencyInjection;
using NorleRia.DataStores;
using NorleRia.Tours;
using NorleRia.Views;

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
            // The walkthroughs: their overlay over the root page, the user's scans back from a tour
            // that never ended, and the self-test when one is asked for.
            if (TourServices.Runner is { } runner && window.Page is RootNavPage root && IPlatformApplication.Current?.Services is { } services)
            {
                root.AddOverlay(new TourOverlay(runner, services.GetRequiredService<DataTableCoordinator>()));
                await services.GetRequiredService<NessviewerTourHost>().RecoverAsync();
                if (WalkthroughSelfTest.Request is { } request)
                    _ = WalkthroughSelfTest.RunAsync(runner, request);
            }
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
