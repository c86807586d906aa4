using System.Data;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using NESSviewer.Core.Services;
using NorleRia.DataStores;
using NorleRia.FileLoading;
using NorleRia.FileLoading.Loaders;
using NorleRia.Helpers;
using NorleRia.Messages;
using NorleRia.Services;
using NorleRia.ViewModels;
using NorleRia.Tours;
using NorleRia.Views;
using VelriLio.Maui.DragDrop;
using VelriLio.Maui.Baseline;
using VelriLio.Maui.DataGridKit;
using VelriLio.Maui.EmassKit;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.RemediationPlan;
using VelriLio.Maui.RemediationPlan.ViewModels;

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
        // Grid kit: saved layouts, header pins and the grid toolbar's Excel and CSV exports.
        builder.UseMelvitorDataGridKit(kit => kit.UseDefaultExcelExporter().UseDefaultCsvExporter());

        var services = builder.Services;
        services.AddSingleton<INavigationService, NavigationService>();
        // Both register with the messenger, which holds them weakly, so they live as singletons.
        services.AddSingleton<ViewActivity>();
        services.AddSingleton<MemoryTrimmer>();
        services.AddSingleton<IThemeService, ThemeService>();

        // The data layer: scan tables, their coordinator and loader, settings and platform services.
        services.AddSingleton<IPreferencesStore, PreferencesStore>();
        services.AddSingleton<IResourceLoader, ResourceLoader>();
        services.AddSingleton<IUiDispatcher, UiDispatcher>();
        services.AddSingleton<IFileService, FileService>();
        services.AddSingleton<ISettingsKitSync, SettingsKitSyncService>();
        services.AddSingleton<UserSettings>();
        services.AddSingleton<ISettingsService, SettingsService>();
        services.AddSingleton<NessusDataStore>();
        services.AddSingleton<ReportDataStore>();
        services.AddSingleton<DataTableCoordinator>();
        services.AddSingleton<NessusXmlLoader>();
        services.AddSingleton<IMauiInitializeService, DataStartup>();
        services.AddSingleton<NessusChecklistProvider>();
        services.AddSingleton<FindingHistoryService>();
        services.AddSingleton<ViewModels.DashboardViewModel>();
        services.AddTransient<Views.DashboardPage>();
        services.AddTransient<Views.OptionsPage>();
        services.AddTransient<ViewModels.OptionsViewModel>();

        // The Files page loads and unloads scans, restores the last session's and takes dropped files.
        services.AddSingleton<NessusLoaderCoordinator>();
        services.AddSingleton<SessionRestoreService>();
        services.AddSingleton<HostnameFqdnShortener>();
        services.AddSingleton<IDragDropHelper, DataPackageFileHelper>();
        services.AddSingleton<FilesViewModel>();
        services.AddTransient<FilesPage>();
        services.AddSingleton<NessviewerTourHost>();

        // Reports: the page's tables and the Report Builder.
        services.AddTransient<ReportsViewModel>();
        services.AddSingleton<ReportBuilderViewModel>();
        services.AddTransient<FindingHistoryViewModel>();
        // Analyze: tabbed findings views and presence checks.
        services.AddSingleton<ViewModels.AnalyzeViewModel>();
        services.AddSingleton<Views.AnalyzePage>();
        // The Reports page's PowerPoint tab takes a fresh slide builder each time it is made.
        services.AddTransient<ViewModels.SlideBuilderViewModel>();

        // The baseline editor's ACAS sync, software and ports lists and exceptions read the loaded scans.
        services.AddSingleton<NessusScanProvider>();
        builder.UseBaseline(o =>
        {
            o.AcasProviderFactory = sp => sp.GetRequiredService<NessusScanProvider>();
            o.InventoryScanProviderFactory = sp => sp.GetRequiredService<NessusScanProvider>();
            o.FindingCatalog = () => Services?.GetService<NessusScanProvider>()?.FindingCatalog() ?? [];
            o.FindingLookup = id => Services?.GetService<NessusScanProvider>()?.Finding(id);
        });
        // The Remediation Plan editor: routes remediationplan/editor to its page; its items are
        // filled in from the loaded scans, and its item drawer shows their findings and POA&M item.
        services.AddSingleton<NessusVulnerabilityProvider>();
        builder.UseStigRemediationPlanKit(o =>
        {
            o.VulnerabilityProviderFactory = sp => sp.GetRequiredService<NessusVulnerabilityProvider>();
            o.VulnerabilityDetailLookup = id => Services?.GetService<NessusVulnerabilityProvider>()?.Details(id);
            o.PoamDetailLookup = PoamDetails;
        });

        // eMASS kit: its findings are the loaded scans' findings, with the program's Rev 5 APs.
        builder.UseStigEmassKit(kit =>
        {
            kit.UseRev5Ap = true;
            kit.ChecklistProviderFactory = provider => provider.GetRequiredService<NessusChecklistProvider>();
            kit.ScannedHostsLookup = () => Services?.GetService<NessusChecklistProvider>()?.ScannedHosts() ?? [];
            // The POA&M drawer's Remediation Plan tab: the loaded plan's entry, or null for none.
            kit.RemediationLookup = id => PlanEntry(id)!;
            kit.OpenBusinessRules = () => WeakReferenceMessenger.Default.Send(new NavigateToPageMessage("Options", "Business Rules"));
        });

        // The Ports page with its Ports List, and the Software List (the root page's Software page).
        services.AddTransient<PortsViewModel>();
        services.AddTransient<PortsPage>();
        services.AddTransient<PortsListViewModel>();
        services.AddTransient<SoftwareListViewModel>();
        services.AddTransient<SoftwarePage>();

        return builder.Build();
    }

    static IServiceProvider? Services => IPlatformApplication.Current?.Services;

    /// <summary>The loaded eMASS POA&amp;M's item whose Security Checks name <paramref name="id"/>.</summary>
    static PoamItem? PoamItemFor(string id) =>
        Services?.GetService<PoamDataService>()?.Items.FirstOrDefault(i => (i.SecurityChecks ?? "")
                .Split(['\n', '\r', ';', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Contains(id.Trim(), StringComparer.OrdinalIgnoreCase));

    /// <summary>The fields of the loaded eMASS POA&amp;M's item whose Security Checks name <paramref name="id"/>.</summary>
    static IReadOnlyList<KeyValuePair<string, string>>? PoamDetails(string id) =>
        PoamItemFor(id) is { } item
            ? PoamColumnMap.Columns.Select(c => KeyValuePair.Create(c.Headers[0], c.Get(item) ?? "")).Where(f => f.Value.Length > 0).ToList()
            : null;

    /// <summary>
    /// Writes the findings' POA&amp;M and remediation columns from the POA&amp;M item and the plan entry for each
    /// one's plugin, or the loader's placeholders while no POA&amp;M or plan is loaded; true when a cell changed.
    /// </summary>
    internal static bool FillTracking(DataTable vulns)
    {
        var poamLoaded = Services?.GetService<PoamDataService>()?.HasData == true;
        var planOpen = Services?.GetService<RemediationPlanEditorViewModel>()?.HasFiles == true;
        // Looked up once a plugin: a plugin's findings on many hosts share its item and entry.
        var tracked = new Dictionary<string, (PoamItem? Item, RemediationPlanEntryInfo? Entry)>();
        var changed = false;
        foreach (DataRow row in vulns.Rows)
        {
            var id = row[VulnColumns.PluginIdNoUrl] as string ?? "";
            if (!tracked.TryGetValue(id, out var found))
                tracked[id] = found = (poamLoaded ? PoamItemFor(id) : null, PlanEntry(id));
            changed |= FillTracking(row, poamLoaded, found.Item, planOpen, found.Entry);
        }
        return changed;
    }

    /// <summary>Writes one finding's POA&amp;M and remediation columns; true when a cell changed.</summary>
    static bool FillTracking(DataRow row, bool poamLoaded, PoamItem? item, bool planOpen, RemediationPlanEntryInfo? entry)
    {
        object Plan(string? value) => planOpen ? value ?? "" : Reporting.ReportSectionCatalog.NoRemediationPlanLoaded;
        (string Column, object Value)[] cells =
        [
            (VulnColumns.EmassPoamStatus, poamLoaded
                ? PoamStatusText.Compose(item?.PoamStatus ?? PoamStatusText.NotOnPoam, row[VulnColumns.PoamRequired] as string)
                : PoamStatusText.NoPoamLoaded),
            (VulnColumns.EmassRawSeverity, (object?)item?.RawSeverity ?? DBNull.Value),
            (VulnColumns.EmassDevicesAffected, (object?)item?.DevicesAffected ?? DBNull.Value),
            (VulnColumns.EmassPoamItemId, (object?)item?.PoamItemId ?? DBNull.Value),
            (VulnColumns.EmassPoamLink, (object?)item?.Id ?? DBNull.Value),
            (VulnColumns.RemediationAction, Plan(entry?.Action)), (VulnColumns.RemediationCategory, Plan(entry?.Category)),
            (VulnColumns.RemediationEcd, Plan(entry?.Ecd)), (VulnColumns.RemediationPoc, Plan(entry?.Poc)),
            (VulnColumns.RemediationDetails, Plan(entry?.Details)), (VulnColumns.Mitigation, Plan(entry?.Mitigation)),
        ];
        var changed = false;
        foreach (var (column, value) in cells.Where(c => !Equals(row[c.Column], c.Value)))
        {
            row[column] = value;
            changed = true;
        }
        return changed;
    }

    /// <summary>The loaded remediation plan's entry for <paramref name="id"/>, the one in the plan marked for new items first.</summary>
    static RemediationPlanEntryInfo? PlanEntry(string id) =>
        Services?.GetService<RemediationPlanEditorViewModel>() is { } planKit && AnalyzePaneViewModel.PlanItemFor(planKit, id) is { } r
            ? new RemediationPlanEntryInfo(r.VulnId, r.Status, r.Action, r.Category, r.AssignedTo, r.Poc, r.Ecd, r.CompletedDate,
                r.Mitigation, r.Details, r.Comments, r.FileName)
            : null;
}
