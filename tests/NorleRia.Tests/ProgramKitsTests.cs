/*
 * Drives the program's own service container on its UI thread to check that what the program loads
 * and stores reaches the kits it registers. Each test loads a scan, plan, POA&M export or baseline
 * through the program's loaders and view models, opens a kit's picker or drawer, and asserts what
 * it lists. A finally block then closes or unloads what the test opened, so the shared host in the
 * "app" collection is left as it was found. The settings tests write through the settings service
 * and read the kits' static rule properties back, then restore the cleared values.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using NorleRia.Services;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.EmassKit;
using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.EmassKit.ViewModels;
using VelriLio.Maui.RemediationPlan.Models;
using VelriLio.Maui.RemediationPlan.ViewModels;

namespace NorleRia.Tests;

/// <summary>
/// What the program hands its kits: the loaded findings, plan and POA&amp;M to the kits' pickers and
/// drawers, its settings to the kits' rules.
/// </summary>
[Collection("app")]
public class ProgramKitsTests(AppHost app)
{
    /// <summary>
    /// Resolves from the shared host's container rather than a fresh one, which is why each test
    /// closes or unloads what it opens before it ends.
    /// </summary>
    IServiceProvider Services => app.Host.Services;
    ISettingsService Settings => Services.GetRequiredService<ISettingsService>();

    /// <summary>
    /// Runs async work on the host's UI dispatcher and blocks the test thread until it finishes,
    /// then calls WaitIdle so follow-up UI work queued by the command has run before the test
    /// asserts.
    /// </summary>
    T On<T>(Func<Task<T>> work)
    {
        // The dispatched lambda assigns the result; default! only stands until the awaited work
        // sets it.
        T result = default!;
        // The explicit cast picks the Func<Task> overload, so the dispatcher gets a task to finish
        // instead of a fire-and-forget delegate.
        app.Host.Ui.Invoke((Func<Task>)(async () => result = await work())).GetAwaiter().GetResult();
        app.Host.WaitIdle(50);
        return result;
    }

    /// <summary>
    /// Adapts work that returns only a Task to the generic On by returning a dummy 0.
    /// </summary>
    void On(Func<Task> work) => On(async () => { await work(); return 0; });

    /// <summary>
    /// Property changes go through app.Run so setters and their change notifications run on the UI
    /// thread, as in the program.
    /// </summary>
    void Set(Action change) => app.Run(() => { change(); return 0; });

    [Fact]
    public void The_poam_update_offers_the_loaded_scan_findings()
    {
        var store = Services.GetRequiredService<NessusDataStore>();
        var loader = Services.GetRequiredService<NessusXmlLoader>();
        var path = LoadingTests.Write("weekly.nessus", LoadingTests.Scan);
        var checklist = Services.GetRequiredService<ChecklistDataAccess>();
        // Counts DataChanged raises so the test shows the checklist data access was told about the
        // scan load, not just that it now reports available.
        var changes = 0;
        checklist.DataChanged += (_, _) => changes++;
        LoadingTests.Ui(app, () => loader.LoadAsync(path, store));
        // Resolved before the try so the finally can close it whatever assertion fails.
        var update = Services.GetRequiredService<PoamUpdateDataService>();
        try
        {
            Assert.True(checklist.IsAvailable);
            Assert.True(changes > 0);
            var vm = Services.GetRequiredService<PoamUpdateViewModel>();
            // Queued answer for the file prompt NewCommand raises; the update file lands beside
            // the scan.
            app.Host.Answers.Enqueue(Path.Combine(Path.GetDirectoryName(path)!, "POAM_Update.json"));
            On(() => vm.NewCommand.ExecuteAsync(null));

            On(() => vm.OpenAddFindingsCommand.ExecuteAsync(null));
            // Informational plugins are no findings; the aging rule hides 42873, published too recently.
            Assert.True(vm.ShowOnlyRequiredFindings);
            Assert.Equal(["155999", "57608"], vm.FindingCandidates.Select(f => f.SecurityCheckId));
            // With the filter off, the hidden plugin returns, and the list stays sorted by ID as
            // strings.
            Set(() => vm.ShowOnlyRequiredFindings = false);
            Assert.Equal(["155999", "42873", "57608"], vm.FindingCandidates.Select(f => f.SecurityCheckId));

            // Index 0 is 155999, the first ID in the list just asserted.
            var log4j = vm.FindingCandidates[0];
            Assert.Equal(("Apache Log4j RCE", "Weekly", "Very High", (bool?)true), (log4j.Title, log4j.Source, log4j.TranslatedSeverity, log4j.PoamRequired));
            Assert.Equal(["alpha"], log4j.Hosts);

            // The kit reads scanned hosts through a delegate on its options that the program
            // supplies; here the host known only by address comes back as not trustworthy and the
            // named host as trustworthy. Ordinal ordering keeps the assertion independent of
            // enumeration order.
            var hosts = Services.GetRequiredService<EmassKitOptions>().ScannedHostsLookup!();
            Assert.Equal([("10.0.0.2", false), ("alpha", true)], hosts.Select(h => (h.Name, h.Trustworthy)).OrderBy(h => h.Name, StringComparer.Ordinal));
        }
        finally
        {
            // The update is closed before the scan is unloaded.
            update.Close();
            LoadingTests.Ui(app, () => loader.UnloadAsync([path], store));
        }
        // Outside the finally, this checks that unloading the only scan made the checklist
        // unavailable again.
        Assert.False(checklist.IsAvailable);
    }

    [Fact]
    public void The_kits_drawers_and_exception_picker_show_the_loaded_findings_plan_and_poam()
    {
        var (store, loader) = (Services.GetRequiredService<NessusDataStore>(), Services.GetRequiredService<NessusXmlLoader>());
        var (plans, poam, baseline) = (Services.GetRequiredService<RemediationPlanEditorViewModel>(),
            Services.GetRequiredService<EmassPoamViewModel>(), Services.GetRequiredService<BaselineEditorViewModel>());
        var scan = LoadingTests.Write("kits.nessus", LoadingTests.Scan);
        // One plan item matches a plugin in the scan, the other matches a POA&M item ID, so each
        // drawer tab has something to find.
        var plan = LoadingTests.Write("kits.json", JsonSerializer.Serialize(new RemediationPlanDocument
            { Items = [new RemediationItem { VulnId = "57608" }, new RemediationItem { VulnId = "V-1001", Status = "Risk Accepted" }] }));
        // An empty baseline, serialized with the kit's own JSON options so the editor can read it
        // back.
        var tpln = LoadingTests.Write("kits.tpln", JsonSerializer.Serialize(new BaselineDocument(), BaselineJson.Options));
        LoadingTests.Ui(app, () => loader.LoadAsync(scan, store));
        On(() => plans.LoadPathsAsync([plan]));
        On(() => poam.LoadFromPathAsync(EmassKitTests.WritePoamExport(Path.GetDirectoryName(plan)!)));
        On(() => baseline.LoadFromPathAsync(tpln));
        try
        {
            // The plan item drawer: the scan's finding, and the POA&M item whose Security Checks name the ID.
            Set(() => plans.OpenDrawer(plans.GetItemsForVulnId("57608")[0]));
            Assert.Contains(plans.Drawer!.VulnFields, f => f.Name == "Plugin Name" && f.Value == "SMB Signing not required");
            Set(() => plans.OpenDrawer(plans.GetItemsForVulnId("V-1001")[0]));
            Assert.Contains(plans.Drawer!.PoamFields, f => f.Name == "POA&M Item ID" && f.Value == "1001");

            // The POA&M drawer's Remediation Plan tab: the plan's entry.
            Set(() => poam.PopulateDrawer(poam.Items[0]));
            Assert.Contains(poam.RemediationTab.Fields, f => f.Name == "Status" && f.Value == "Risk Accepted");

            // The baseline's Add Exception picker lists the findings; the exception drawer shows one's details.
            Set(() => baseline.OpenAddExceptionCommand.Execute(null));
            // The baseline picker keeps 42873, which the POA&M picker hides by default, and this
            // order pins how the baseline picker sorts.
            Assert.Equal(["155999", "57608", "42873"], baseline.ExceptionCandidates.Select(c => c.Id));
            // The editor gets a bare entry holding only the ID; severity and plugin name are
            // looked up in the loaded scan.
            Set(() => baseline.OpenExceptionEditorCommand.Execute(new ExceptionEntry { Id = "155999" }));
            Assert.Equal(("Critical", "Apache Log4j RCE"), (baseline.ExceptionEditorSeverity, baseline.ExceptionEditorPluginName));
        }
        finally
        {
            // Every panel is closed before the data it shows is unloaded.
            Set(() =>
            {
                plans.CloseDrawerCommand.Execute(null);
                baseline.CloseAddExceptionCommand.Execute(null);
                baseline.CloseExceptionEditorCommand.Execute(null);
                baseline.CloseCommand.Execute(null);
                poam.UnloadCommand.Execute(null);
            });
            // Answers the confirmation RemoveAllCommand asks for before it closes every plan.
            app.Host.Answers.Enqueue("Yes");
            On(() => plans.RemoveAllCommand.ExecuteAsync(null));
            LoadingTests.Ui(app, () => loader.UnloadAsync([scan], store));
        }
    }

    [Fact]
    public void Settings_changes_reach_the_kits_rules()
    {
        // Cast to the concrete service for the setters called below.
        var settings = (SettingsService)Settings;
        try
        {
            Set(() => settings.PoamMilestoneWarningDays = 10);
            // The kits keep these rules in static properties, so a settings change shows there at
            // once and outlives the test unless the finally restores it.
            Assert.Equal(10, PoamMilestoneStatus.ExpiringWithinDays);
            Set(() => settings.SetPoamFieldRequired("Comments", false));
            Assert.False(PoamValidationRules.RequireComments);
            Set(() => settings.SetPoamCorrectionRule("PatchControls", false));
            Assert.False(PoamCorrectionRules.CheckPatchControls);
            Set(() => settings.SetHostMatchRule(nameof(HostMatchRules.RequireOsMatch), true));
            Assert.True(HostMatchRules.RequireOsMatch);
            Set(() => settings.SetPoamRuleValue("MinImpactDescriptionLength", "60"));
            Assert.Equal(60, PoamRiskRules.MinImpactDescriptionLength);
            // The comma-separated value is split and trimmed into separate keywords.
            Set(() => settings.SetPoamRuleValue("AdversarialKeywords", "hacker, insider"));
            Assert.Equal(["hacker", "insider"], PoamRiskRules.AdversarialKeywords);
        }
        finally
        {
            // Empty strings clear the stored rule values rather than setting them to empty.
            Set(() =>
            {
                settings.PoamMilestoneWarningDays = PoamMilestoneStatus.DefaultExpiringWithinDays;
                settings.SetPoamFieldRequired("Comments", true);
                settings.SetPoamCorrectionRule("PatchControls", true);
                settings.SetHostMatchRule(nameof(HostMatchRules.RequireOsMatch), false);
                settings.SetPoamRuleValue("MinImpactDescriptionLength", "");
                settings.SetPoamRuleValue("AdversarialKeywords", "");
            });
        }
        // Cleared values give the kit's defaults back.
        Assert.Equal(40, PoamRiskRules.MinImpactDescriptionLength);
        Assert.Equal(PoamRiskRules.DefaultAdversarialKeywords, PoamRiskRules.AdversarialKeywords);
    }

    /// <summary>A stored risk seed lands in the kit; a blank part keeps the default, a part naming no level is refused and dropped.</summary>
    [Theory]
    [InlineData("Moderate", "", "Low", "Moderate", "High", "Low", "Moderate|Low")]
    [InlineData("Very High", "High", "Moderate", "Very High", "High", "Moderate", "Very High|High|Moderate")]
    [InlineData("Severe", "", "", "High", "High", "High", "")]
    [InlineData("", "", "", "High", "High", "High", "")]
    public void Risk_seeds_reach_the_kit(string severity, string relevance, string impact,
        string seedSeverity, string seedRelevance, string seedImpact, string kept)
    {
        try
        {
            // The first row traced: severity Moderate and impact Low reach the kit, the blank
            // relevance keeps the default High, and storage keeps only Moderate|Low. In the third
            // row Severe names no level, so the kit keeps High for all three and nothing is
            // stored.
            Set(() => Settings.SetRiskSeed("High", severity, relevance, impact));
            Assert.Equal(new RiskSeed(seedSeverity, seedRelevance, seedImpact), PoamRiskRules.GetSeed("High"));
            var stored = Settings.GetRiskSeed("High");
            // Blank parts are dropped before joining, so the expected string lists only what was
            // actually stored.
            Assert.Equal(kept, string.Join("|", new[] { stored.Severity, stored.Relevance, stored.Impact }.Where(p => p.Length > 0)));
        }
        finally
        {
            // Clearing all three parts gives the kit its defaults back for the next case.
            Set(() => Settings.SetRiskSeed("High", "", "", ""));
        }
    }
}
