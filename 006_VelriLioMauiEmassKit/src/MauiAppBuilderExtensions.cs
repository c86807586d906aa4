using VelriLio.Maui.DataGridKit;
using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Ai;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.EmassKit.ViewModels;
using VelriLio.Maui.EmassKit.Views;
using Microsoft.Extensions.DependencyInjection;

namespace VelriLio.Maui.EmassKit;

/// <summary>Composition helpers — <c>builder.UseStigEmassKit(options =&gt; …)</c>.</summary>
public static class MauiAppBuilderExtensions
{
    /// <summary>Registers every service the kit needs using the default options.</summary>
    public static MauiAppBuilder UseStigEmassKit(this MauiAppBuilder builder) =>
        builder.UseStigEmassKit(_ => { });

    /// <summary>Registers every service the kit needs, letting the host configure it.</summary>
    public static MauiAppBuilder UseStigEmassKit(
        this MauiAppBuilder builder, Action<EmassKitOptions> configure)
    {
        // Only configure is checked here; builder is dereferenced below.
        ArgumentNullException.ThrowIfNull(configure);

        var options = new EmassKitOptions();
        // configure runs before any registration, so the branches below follow the options as the
        // host left them. Changing the options afterwards does not switch a registration.
        configure(options);

        // The unblock prompt is installed once, unless one is already set.
        if (ExcelWorkbookLoader.UnblockPromptAsync is null)
        {
            ExcelWorkbookLoader.UnblockPromptAsync = name => KitAlerts.ConfirmAsync(
                "Unblock file",
                $"This file has been downloaded from the internet and has been blocked.\n\n" +
                $"Would you like to unblock this file and continue loading?",
                "Yes",
                "No");
        }

        var services = builder.Services;

        // This exact instance is registered, so every consumer shares the object the host
        // configured.
        services.AddSingleton(options);                         // EmassKitOptions

        services.AddSingleton<IEmassKitSettings, EmassKitSettings>();

        // A host may override the kit's file dialog service via Options.FileDialogServiceFactory.
        if (options.FileDialogServiceFactory is not null)
            services.AddSingleton(options.FileDialogServiceFactory);
        else
            services.AddSingleton<IFileDialogService, FileDialogService>();

        // The factory form lets the host decide the provider when it is first resolved.
        if (options.ChecklistProviderFactory is not null)
            services.AddSingleton(options.ChecklistProviderFactory);
        else
            services.AddSingleton(options.ChecklistProvider ?? new NullChecklistDataProvider());

        services.AddSingleton<AiSettings>();
        services.AddSingleton<LlmService>();
        services.AddSingleton<AiPromptStore>();
        services.AddSingleton<PoamAiFill>();

        services.AddSingleton<ChecklistDataAccess>();
        services.AddSingleton<PoamDataService>();
        services.AddSingleton<PoamUpdateDataService>();
        services.AddSingleton<TestResultDataService>();
        services.AddSingleton<ApOfflineFileService>();

        // The POA&M workspace's view model is one, shared by its view and the host's POA&M tab.
        services.AddSingleton<EmassPoamViewModel>();
        // Each resolve builds a fresh view model, while the services above are one instance per
        // container.
        services.AddTransient<TrExportViewModel>();
        services.AddTransient<CreateTrImportViewModel>();
        services.AddTransient<PoamReportViewModel>();
        services.AddTransient<PoamUpdateViewModel>();
        services.AddTransient<AiSettingsViewModel>();

        // Sets EmassKitServices.Provider once the host's DI container is built and starts the
        // AI service's auto-connect.
        services.AddSingleton<IMauiInitializeService>(new EmassKitInitializer());

        return builder;
    }

    /// <summary>Fills the static <see cref="EmassKitServices"/> slot and starts the AI
    /// service's auto-connect without awaiting it.</summary>
    private sealed class EmassKitInitializer : IMauiInitializeService
    {
        public void Initialize(IServiceProvider services)
        {
            // The slot is filled before auto-connect starts.
            EmassKitServices.Provider = services;

            // Initialize is synchronous, so the auto-connect task is discarded rather than
            // awaited, and nothing here observes its failure. GetService yields null when
            // LlmService is not registered, and then nothing starts.
            if (services.GetService(typeof(LlmService)) is LlmService llm)
                _ = llm.TryAutoConnectAsync();
        }
    }
}
