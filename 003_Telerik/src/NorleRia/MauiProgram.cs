using Microsoft.Extensions.DependencyInjection;
using NESSviewer.Core.Services;
using NorleRia.Services;
using VelriLio.Maui.EmassKit;

namespace NorleRia;

public static class MauiProgram
{
    /// <summary>
    /// The program's start: registers its services, pages and view models and the kits, and
    /// uses <see cref="App"/>.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        var services = builder.Services;
        services.AddSingleton<INavigationService, NavigationService>();
        // Both register with the messenger, which holds them weakly, so they live as singletons.
        services.AddSingleton<ViewActivity>();
        services.AddSingleton<MemoryTrimmer>();

        builder.UseStigEmassKit();

        return builder.Build();
    }
}
