/*
 * Checks that scans loaded with the program's NessusXmlLoader reach the baseline editor's ACAS
 * sync and its software and port offers, and the IDs that the remediation plan editor's Add Items
 * panel offers. WithScan writes Scan, loads it, runs a test and unloads it in a finally block.
 * Scan adds a cpe-1 application CPE, which the software offer reads. Ui runs an action on the
 * host's UI dispatcher, blocks until it completes, and then waits for the host to go idle before
 * the test asserts.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.RemediationPlan.Abstractions;
using VelriLio.Maui.RemediationPlan.Models;
using VelriLio.Maui.RemediationPlan.ViewModels;

namespace NorleRia.Tests;

/// <summary>
/// The program hands its loaded scans to the baseline kit (ACAS sync, software and ports) and to
/// the Remediation Plan kit (the IDs offered in Add Items).
/// </summary>
[Collection("app")]
public class ScanProvidersTests(AppHost app)
{
    /// <summary>The loading tests' scan, with an application CPE on 10.0.0.1.</summary>
    internal static readonly string Scan = LoadingTests.Scan.Replace(
        "<tag name=\"cpe-0\">cpe:/o:microsoft:windows_server_2019</tag>",
        "<tag name=\"cpe-0\">cpe:/o:microsoft:windows_server_2019</tag><tag name=\"cpe-1\">cpe:/a:7-zip:7-zip:23.01</tag>");

    NessusDataStore Store => app.Host.Services.GetRequiredService<NessusDataStore>();
    NessusXmlLoader Loader => app.Host.Services.GetRequiredService<NessusXmlLoader>();

    void Ui(Action work)
    {
        app.Host.Ui.Invoke(work).GetAwaiter().GetResult();
        app.Host.WaitIdle(50);
    }

    /// <summary>Loads the scan through the program's loader, runs <paramref name="test"/>, then unloads it.</summary>
    void WithScan(Action test)
    {
        // Each run rewrites the same file name with the same content.
        var path = LoadingTests.Write("scan.nessus", Scan);
        LoadingTests.Ui(app, () => Loader.LoadAsync(path, Store));
        try { test(); }
        finally { LoadingTests.Ui(app, () => Loader.UnloadAsync([path], Store)); }
    }

    [Fact]
    public void Baseline_editor_syncs_hosts_and_offers_software_and_ports_from_the_loaded_scans() => WithScan(() =>
    {
        var vm = app.Host.Services.GetRequiredService<BaselineEditorViewModel>();
        var doc = new BaselineDocument();
        doc.Hosts.Add(new BaselineHost { Name = "alpha", Info = { Ip = "10.0.0.1" } });
        // The baseline already lists alpha, so the sync should offer only the other scanned host
        // as an add.
        var path = LoadingTests.Write("plan.tpln", JsonSerializer.Serialize(doc, BaselineJson.Options));
        LoadingTests.Ui(app, async () =>
        {
            // Flushes any pending save of the current document before another document is loaded.
            await vm.FlushPendingSaveAsync();
            Assert.True(await vm.LoadFromPathAsync(path));
        });
        // The connection comes from the scan loaded by WithScan.
        Assert.True(vm.AcasConnected);

        LoadingTests.Ui(app, () => vm.SyncFromAcasCommand.ExecuteAsync(null));
        var popup = vm.AcasSyncPopup!;
        // The unnamed, uncredentialed host is offered by its IP and flagged as poorly scanned.
        var add = popup.Adds.Single();
        // The add has no hostname, only the scanned IP.
        Assert.Equal(("", "10.0.0.2"), (add.Hostname, add.Candidate.Scan.Ip));
        Assert.Contains(AddConcern.PoorlyScanned, add.Concerns);
        // Alpha already exists in the baseline, so the scanned MAC address comes back as an update
        // to that host.
        Assert.Contains(popup.Updates, u => u.Candidate.Field == "MAC" && u.Candidate.NewValue == "00:50:56:AA:BB:01");
        Ui(() => popup.CancelCommand.Execute(null));

        Ui(() => vm.AddSoftwareFromScanCommand.Execute(null));
        // Taken from the cpe-1 tag "cpe:/a:7-zip:7-zip:23.01".
        Assert.Equal([("7-Zip", "23.01")], vm.ScanReviewPopup.Items.Select(i => (i.Primary, i.Secondary)));
        Ui(() => vm.ScanReviewPopup.CancelCommand.Execute(null));
        Ui(() => vm.AddPortsFromScanCommand.Execute(null));
        Assert.Equal(["80/tcp www", "3389/tcp msrdp"], vm.ScanReviewPopup.Items.Select(i => $"{i.Primary} {i.Secondary}"));
        Ui(() =>
        {
            vm.ScanReviewPopup.CancelCommand.Execute(null);
            vm.CloseCommand.Execute(null);
        });
    });

    [Fact]
    public void Remediation_plan_add_items_offers_the_scanned_findings_and_none_once_unloaded()
    {
        var vm = app.Host.Services.GetRequiredService<RemediationPlanEditorViewModel>();
        var plan = LoadingTests.Write("plan.json", JsonSerializer.Serialize(
            new RemediationPlanDocument { PlanName = "Scans", Items = [new RemediationItem { VulnId = "57608" }] }));
        // The plan loads inside WithScan so Add Items sees the scanned findings.
        WithScan(() =>
        {
            LoadingTests.Ui(app, () => vm.LoadPathsAsync([plan]));
            LoadingTests.Ui(app, () => vm.AddItemCommand.ExecuteAsync(null));
            var panel = vm.AddItems!;
            // Informational plugins are not offered; the one already in the plan cannot be added.
            Assert.Equal(["155999", "42873", "57608"], panel.Shown.Select(c => c.Id));
            Assert.Equal(("Apache Log4j RCE", "Critical"), (panel.Shown[0].Title, panel.Shown[0].Severity));
            Assert.True(panel.Shown[2].AlreadyInPlan);
            Ui(() => panel.CancelCommand.Execute(null));
        });
        // WithScan has unloaded the scan by now, so the provider reports no data.
        Assert.False(app.Host.Services.GetRequiredService<IVulnerabilityDataProvider>().HasData);
        // Answers the confirmation that RemoveAll asks before it clears the plan.
        app.Host.Answers.Enqueue("Yes");
        LoadingTests.Ui(app, () => vm.RemoveAllCommand.ExecuteAsync(null));
    }
}
