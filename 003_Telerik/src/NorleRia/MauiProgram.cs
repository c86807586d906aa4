using Microsoft.Extensions.DependencyInjection;
using NESSviewer.Core.Services;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using NorleRia.Helpers;
using NorleRia.Services;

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

        // The data layer: scan tables, their coordinator and loader, settings and platform services.
        services.AddSingleton<IPreferencesStore, PreferencesStore>();
        services.AddSingleton<IResourceLoader, ResourceLoader>();
        services.AddSingleton<IUiDispatcher, UiDispatcher>();
        services.AddSingleton<IFileService, FileService>();
        services.AddSingleton(ISettingsKitSync.Null);
        services.AddSingleton<UserSettings>();
        services.AddSingleton<ISettingsService, SettingsService>();
        services.AddSingleton<NessusDataStore>();
        services.AddSingleton<ReportDataStore>();
        services.AddSingleton<DataTableCoordinator>();
        services.AddSingleton<NessusXmlLoader>();
        services.AddSingleton<IMauiInitializeService, DataStartup>();

        return builder.Build();
    }
}
