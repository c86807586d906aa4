using NorleRia.Data;
using NorleRia.DataStores;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.Helpers;
using NorleRia.Messages;
using VelriLio.Maui.EmassKit;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.RemediationPlan.ViewModels;

namespace NorleRia.Services;

/// <summary>
/// The data layer's start: saved layouts follow renamed columns, the settings reach the runtime
/// options and the eMASS kit, the coordinator starts listening, and the reference data (CCI, EPSS, CWE, KEV) loads.
/// Pending writes are flushed when the process exits.
/// </summary>
public sealed class DataStartup : IMauiInitializeService
{
    public void Initialize(IServiceProvider services)
    {
        var resources = services.GetRequiredService<IResourceLoader>();
        ColumnRenameMigration.RunOnce(resources.AppDataDirectory, services.GetRequiredService<IPreferencesStore>());
        var settings = services.GetRequiredService<ISettingsService>();
        // The eMASS kit's links open the eMASS instance the program's setting names.
        services.GetRequiredService<EmassKitOptions>().EmassBaseUrl = settings.EmassBaseUrl;
        var data = services.GetRequiredService<DataTableCoordinator>();
        // The findings' POA&M and remediation columns follow the loaded POA&M and the open plans, written on the UI thread.
        data.FillTracking = MauiProgram.FillTracking;
        var ui = services.GetRequiredService<IUiDispatcher>();
        services.GetRequiredService<PoamDataService>().DataChanged += (_, _) => ui.BeginInvoke(data.RecomputeTracking);
        services.GetRequiredService<RemediationPlanEditorViewModel>().PlansChanged += (_, _) => ui.BeginInvoke(data.RecomputeTracking);
        // Off the UI thread, so the loads' continuations don't wait on the thread that waits for them.
        Task.Run(() => Task.WhenAll(CciData.LoadAsync(resources), EpssData.LoadAsync(resources),
            CweData.LoadAsync(resources), CisaKevData.LoadAsync(resources))).GetAwaiter().GetResult();
        // The POA&M AP rules follow the CCI catalogue, now and whenever the default CCIs change.
        PoamRuleValues.ApplyApRules();
        WeakReferenceMessenger.Default.Register<DataStartup, DefaultCcisChangedMessage>(this, (_, _) => PoamRuleValues.ApplyApRules());
        // The walkthroughs' runner, over the tour host's catalog; set before the root page builds
        // the pages, which register their tour actions with it.
        var tours = services.GetRequiredService<NorleRia.Tours.NessviewerTourHost>();
        NorleRia.Tours.TourServices.Runner = new VelriLio.Tours.TourRunner(tours, Task.Run(tours.LoadCatalogAsync).GetAwaiter().GetResult());
        AppDomain.CurrentDomain.ProcessExit += (_, _) => ExitFlush.RunAsync().GetAwaiter().GetResult();
    }
}
