/*
 * Sets up the baseline editor on a MAUI app builder: it registers the editor's services, view
 * model, page and navigation route. UseBaseline runs the host's configure callback on new options,
 * then registers them. It also adds an initializer that copies the built service provider into
 * BaselineServices during MAUI startup.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.Services.Export;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.Baseline.Views;

namespace VelriLio.Maui.Baseline;

public static class MauiAppBuilderExtensions
{
    public const string BaselineEditorRoute = "baseline/editor";

    public static MauiAppBuilder UseBaseline(
        this MauiAppBuilder builder,
        Action<BaselineOptions>? configure = null)
    {
        var options = new BaselineOptions();
        configure?.Invoke(options);

        builder.Services.AddSingleton(options);
        builder.Services.AddSingleton<IBaselineFileService, BaselineFileService>();
        // TryAdd keeps any dialog service the host registered before this call, while the file
        // service above is always added.
        builder.Services.TryAddSingleton<IBaselineDialogService, MauiBaselineDialogService>();

        // Provider TryAdd defaults — neutral implementations the host can
        // override.
        builder.Services.TryAddSingleton<IStigLibraryProvider, EmptyStigLibraryProvider>();

        // Excel service defaults to the Telerik Spreadsheet implementation.
        builder.Services.TryAddSingleton<IBaselineExcelService, TelerikBaselineExcelService>();

        // The host factory is registered before the TryAdd below, so that TryAdd sees an existing
        // IAcasDataProvider and skips the empty default.
        if (options.AcasProviderFactory is not null)
            builder.Services.AddSingleton(sp => options.AcasProviderFactory(sp));
        builder.Services.TryAddSingleton<IAcasDataProvider, EmptyAcasDataProvider>();

        if (options.InventoryScanProviderFactory is not null)
            builder.Services.AddSingleton(sp => options.InventoryScanProviderFactory(sp));
        builder.Services.TryAddSingleton<IInventoryScanProvider, EmptyInventoryScanProvider>();

        // One view model instance lives for the app's lifetime, while each BaselinePage resolution
        // creates a new page.
        builder.Services.AddSingleton<BaselineEditorViewModel>();
        builder.Services.AddTransient<BaselinePage>();

        // Captures the service provider on Maui init for BaselineServices.
        builder.Services.AddSingleton<IMauiInitializeService>(new BaselineInitializer());

        Routing.RegisterRoute(BaselineEditorRoute, typeof(BaselinePage));

        return builder;
    }

    private sealed class BaselineInitializer : IMauiInitializeService
    {
        public void Initialize(IServiceProvider services)
        {
            BaselineServices.Provider = services;
        }
    }
}
