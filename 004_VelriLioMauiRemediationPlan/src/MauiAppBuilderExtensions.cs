/*
 * Registers the editor kit's services on a MauiAppBuilder, uses caller options to pick the dialog
 * and vulnerability data implementations, and maps a Shell route to the editor page. An initialize
 * service stores the built provider in a static holder, so code without constructor injection can
 * resolve services after startup.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Controls;
using VelriLio.Maui.RemediationPlan.Abstractions;
using VelriLio.Maui.RemediationPlan.Services;
using VelriLio.Maui.RemediationPlan.ViewModels;
using VelriLio.Maui.RemediationPlan.Views;

namespace VelriLio.Maui.RemediationPlan;

/// <summary>
/// DI + routing wiring for the Remediation Plan editor kit.
/// </summary>
public static class MauiAppBuilderExtensions
{
    /// <summary>
    /// Shell route name registered for the Remediation Plan editor workspace.
    /// </summary>
    public const string RemediationPlanRoute = "remediationplan/editor";

    /// <summary>
    /// Registers Remediation Plan services and route registration using the
    /// kit's stable MauiAppBuilder entry point.
    /// </summary>
    public static Microsoft.Maui.Hosting.MauiAppBuilder UseStigRemediationPlanKit(
        this Microsoft.Maui.Hosting.MauiAppBuilder builder,
        Action<RemediationPlanOptions>? configure = null)
    {
        var options = new RemediationPlanOptions();
        // Configure runs before any registration so the option values decide which branches below
        // apply.
        configure?.Invoke(options);

        var services = builder.Services;

        services.AddSingleton(options);
        // TryAdd keeps any implementation registered before this call.
        services.TryAddSingleton<IRemediationPlanFileService, RemediationPlanFileService>();
        services.TryAddSingleton<IRemediationPlanSettings, RemediationPlanSettings>();

        if (options.DialogServiceFactory is not null)
        {
            // The factory runs lazily, on first resolve, and this registration makes the TryAdd
            // below a no-op.
            services.AddSingleton<IRemediationPlanDialogService>(
                sp => options.DialogServiceFactory(sp));
        }

        services.TryAddSingleton<IRemediationPlanDialogService, MauiRemediationPlanDialogService>();

        // A factory wins over an instance; with neither set, the empty provider below is
        // registered.
        if (options.VulnerabilityProviderFactory is not null)
        {
            services.AddSingleton<IVulnerabilityDataProvider>(
                sp => options.VulnerabilityProviderFactory(sp));
        }
        else if (options.VulnerabilityProvider is not null)
        {
            services.AddSingleton(options.VulnerabilityProvider);
        }

        services.TryAddSingleton<IVulnerabilityDataProvider, EmptyVulnerabilityDataProvider>();

        services.AddSingleton<RemediationPlanEditorViewModel>();
        // The view model is a singleton and the page is transient, so each new page shares one
        // view model's state.
        services.AddTransient<RemediationPlanPage>();
        services.AddSingleton<Microsoft.Maui.Hosting.IMauiInitializeService>(new RemediationPlanInitializer());

        Routing.RegisterRoute(RemediationPlanRoute, typeof(RemediationPlanPage));

        return builder;
    }

    private sealed class RemediationPlanInitializer :
        Microsoft.Maui.Hosting.IMauiInitializeService
    {
        /// <summary>
        /// Runs once the app is built, which makes the static provider usable.
        /// </summary>
        public void Initialize(IServiceProvider services) =>
            RemediationPlanServices.Provider = services;
    }
}

public static class RemediationPlanServices
{
    public static IServiceProvider? Provider { get; internal set; }

    /// <summary>
    /// Returns null before initialization or when the type is not registered.
    /// </summary>
    public static T? GetService<T>() where T : class =>
        Provider?.GetService(typeof(T)) as T;
}
