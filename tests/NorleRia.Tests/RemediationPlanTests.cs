/*
 * Checks the remediation plan editor end to end through the shared app host. Plans are written as
 * JSON or XML into a temp folder, loaded through the editor's commands, edited on the UI thread,
 * and read back from disk with a fresh file service to see what autosave wrote. Prompts are
 * answered ahead of time through the host's answer queue, and WaitFor polls for saves that finish
 * later. Each test starts from Editor(), which closes any plans an earlier test left open in the
 * editor the host hands out.
 */
using System.Text.Json;
using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using VelriLio.Maui.RemediationPlan;
using VelriLio.Maui.RemediationPlan.Abstractions;
using VelriLio.Maui.RemediationPlan.Models;
using VelriLio.Maui.RemediationPlan.Services;
using VelriLio.Maui.RemediationPlan.ViewModels;

namespace NorleRia.Tests;

[Collection("app")]
public class RemediationPlanTests(AppHost app)
{
    /// <summary>
    /// xUnit creates one instance per test, so each test writes its plans into a folder of its own.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("remediation-plan-").FullName;

    /// <summary>The program's editor, with no plan open.</summary>
    RemediationPlanEditorViewModel Editor()
    {
        // Plans still open from an earlier test are closed, with Yes queued for the confirmation,
        // so the returned editor starts empty.
        var vm = app.Host.Services.GetRequiredService<RemediationPlanEditorViewModel>();
        if (vm.HasFiles)
        {
            app.Host.Answers.Enqueue("Yes");
            Await(() => vm.RemoveAllCommand.ExecuteAsync(null));
        }
        return vm;
    }

    /// <summary>
    /// Synchronous UI work, without the idle wait that Await adds.
    /// </summary>
    void Ui(Action work) => app.Host.Ui.Invoke(work).GetAwaiter().GetResult();

    void Await(Func<Task> work)
    {
        app.Host.Ui.Invoke(work).GetAwaiter().GetResult();
        app.Host.WaitIdle(50);
    }

    /// <summary>
    /// The plan name is the file name, extension included.
    /// </summary>
    string WritePlan(string name, params RemediationItem[] items)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllText(path, JsonSerializer.Serialize(new RemediationPlanDocument { PlanName = name, Items = items.ToList() }));
        return path;
    }

    /// <summary>
    /// A new file service reads straight from disk, so asserts see what was saved rather than the
    /// editor's rows in memory.
    /// </summary>
    static RemediationPlanDocument Read(string path) =>
        new RemediationPlanFileService().LoadAsync(path).GetAwaiter().GetResult().Document;

    /// <summary>
    /// Polls every 50 ms for up to ten seconds, then asserts once more so a timeout fails with the
    /// condition still false.
    /// </summary>
    static void WaitFor(Func<bool> condition)
    {
        var start = Environment.TickCount64;
        while (!condition() && Environment.TickCount64 - start < 10_000)
            Thread.Sleep(50);
        Assert.True(condition());
    }

    [Fact]
    public void Open_loads_json_and_legacy_xml_plans_and_autoload_skips_missing_files()
    {
        var vm = Editor();
        var json = WritePlan("a.json", new RemediationItem { VulnId = "V-1", Status = "Open" });
        var xml = Path.Combine(_dir, "legacy.xml");
        File.WriteAllText(xml, """
            <RemediationPlan PlanName="Legacy">
              <Items>
                <Item><VulnId>V-2</VulnId><Status>Completed</Status><Mitigation>Patched</Mitigation></Item>
              </Items>
            </RemediationPlan>
            """);

        // The file prompt answer carries both paths joined by a semicolon.
        app.Host.Answers.Enqueue($"{json};{xml}");
        Await(() => vm.OpenFilesCommand.ExecuteAsync(null));

        // Rows from both files appear in the order the files were opened.
        Assert.Equal(["V-1", "V-2"], vm.Rows!.Select(r => r.VulnId));
        var legacy = vm.Files[1];
        Assert.True(legacy.IsLegacyXml);
        Assert.Equal("Legacy", legacy.DisplayName);
        // A legacy XML plan is saved beside it as .json, not written back as XML.
        Assert.Equal(Path.ChangeExtension(xml, ".json"), legacy.SavePath);
        Assert.Equal("Patched", vm.Rows![1].Mitigation);
        // The first opened file becomes the save target.
        Assert.True(vm.Files[0].IsSaveTarget);
        Assert.Contains(xml, vm.RecentFiles);

        app.Host.Answers.Enqueue("Yes");
        Await(() => vm.RemoveAllCommand.ExecuteAsync(null));
        // Autoload takes the same joined list, here with a space after the semicolon, and skips
        // the missing gone.json without failing.
        Await(() => vm.AutoLoadAsync($"{Path.Combine(_dir, "gone.json")}; {json}"));
        Assert.Equal([json], vm.Files.Select(f => f.FilePath));
    }

    [Fact]
    public void New_plan_remove_and_save_target_manage_the_open_files()
    {
        var vm = Editor();
        var first = WritePlan("first.json", new RemediationItem { VulnId = "V-1" });
        Await(() => vm.LoadPathsAsync([first]));

        var created = Path.Combine(_dir, "Quarterly.json");
        app.Host.Answers.Enqueue(created);
        // The new plan becomes the save target, takes its name from the file name without
        // extension, and is written to disk, which WaitFor waits for.
        Await(() => vm.NewPlanCommand.ExecuteAsync(null));

        Assert.Equal(2, vm.Files.Count);
        Assert.True(vm.Files.Single(f => f.FilePath == created).IsSaveTarget);
        Assert.False(vm.Files[0].IsSaveTarget);
        WaitFor(() => Read(created).PlanName == "Quarterly");

        // Moving the save target to the first file clears it on the other, so one file holds it.
        Ui(() => vm.SetSaveTargetCommand.Execute(vm.Files[0]));
        Assert.Equal([true, false], vm.Files.Select(f => f.IsSaveTarget));

        // Removing the save target passes the flag to the file that remains.
        Await(() => vm.RemoveFileCommand.ExecuteAsync(vm.Files[0]));
        Assert.True(vm.Files.Single().IsSaveTarget);

        // Cancel at the confirmation keeps every file open.
        app.Host.Answers.Enqueue("Cancel");
        Await(() => vm.RemoveAllCommand.ExecuteAsync(null));
        Assert.True(vm.HasFiles);
        app.Host.Answers.Enqueue("Yes");
        Await(() => vm.RemoveAllCommand.ExecuteAsync(null));
        Assert.True(vm.HasNoFiles);
        // Closing plans leaves their files on disk.
        Assert.True(File.Exists(created));
    }

    [Fact]
    public void Edit_is_stamped_and_autosaved_and_a_failed_save_is_retried()
    {
        var vm = Editor();
        var plan = WritePlan("edit.json", new RemediationItem { VulnId = "V-7" });
        Await(() => vm.LoadPathsAsync([plan]));

        // A single status edit triggers autosave, which stamps the item with the editor's
        // UpdatedBy and a UTC time.
        Ui(() => vm.Rows![0].Status = "In Progress");

        WaitFor(() => Read(plan).Items[0].Status == "In Progress");
        var saved = Read(plan).Items[0];
        Assert.Equal(vm.UpdatedBy, saved.UpdatedBy);
        Assert.NotNull(saved.LastUpdatedUtc);
        WaitFor(() => vm.SaveStatus == "✓ All changes saved automatically");

        // Reloading the plan at once, as from the recent list, first writes the edit.
        Ui(() => vm.Rows![0].Comments = "vendor patch due");
        Await(() => vm.LoadPathsAsync([plan]));
        Assert.Equal("vendor patch due", vm.Rows![0].Comments);

        // The plan's folder goes away: the save fails, the file stays dirty, and a retry writes it.
        var moved = _dir + "-away";
        Directory.Move(_dir, moved);
        Ui(() => vm.Rows![0].Comments = "waiting on vendor");
        // The save fails while the folder is gone, which the editor reports as a save error.
        WaitFor(() => vm.HasSaveError);
        Assert.True(vm.Files[0].IsDirty);

        Directory.Move(moved, _dir);
        // With the folder back, the retry writes the pending edit and clears the error.
        Await(() => vm.RetrySaveCommand.ExecuteAsync(null));
        Assert.False(vm.HasSaveError);
        Assert.Equal("waiting on vendor", Read(plan).Items[0].Comments);
    }

    [Fact]
    public void Add_items_picks_ids_from_the_provider_and_fills_them_in()
    {
        // Builds a separate host with only the plan kit and a stub provider, so this editor is not
        // the shared one and needs no Editor() reset.
        var provider = new ScanData();
        var services = MauiApp.CreateBuilder().UseStigRemediationPlanKit(o => o.VulnerabilityProvider = provider).Build().Services;
        var vm = services.GetRequiredService<RemediationPlanEditorViewModel>();
        var plan = WritePlan("add.json", new RemediationItem { VulnId = "V-1" });
        Await(() => vm.LoadPathsAsync([plan]));

        Await(() => vm.AddItemCommand.ExecuteAsync(null));
        var panel = vm.AddItems!;
        // The provider returns V-3, V-1, V-2 and the panel shows them sorted; V-1 is already in
        // the plan, so it cannot be added.
        Assert.Equal(["V-1", "V-2", "V-3"], panel.Shown.Select(c => c.Id));
        Assert.False(panel.Shown[0].CanAdd);
        // The search finds V-3 by its title despite the different letter case.
        panel.SearchText = "kernel";
        Assert.Equal("V-3", panel.Shown.Single().Id);
        panel.Shown[0].IsChecked = true;
        // A typed ID not known to the provider is added too: one checked plus one typed gives two
        // items.
        panel.TypedIds = "V-9";
        Assert.Equal("Add 2 items", panel.AddButtonText);
        Await(() => panel.AddCommand.ExecuteAsync(null));

        Assert.Null(vm.AddItems);
        var added = vm.Rows!.Single(r => r.VulnId == "V-3");
        // The new row is filled from the provider's details for V-3.
        Assert.Equal(("Kernel update", "High", "ACAS"), (added.Title, added.Severity, added.Source));
        Assert.Equal("RULE-3", added.RuleId);
        // V-1 plus V-3 and V-9 makes three items in the file.
        Assert.Equal(3, vm.Files[0].ItemCount);
        WaitFor(() => Read(plan).Items.Count == 3);
    }

    [Fact]
    public void Add_item_without_scan_data_asks_for_the_id()
    {
        var vm = Editor();
        var plan = WritePlan("prompt.json", new RemediationItem { VulnId = "V-1" });
        Await(() => vm.LoadPathsAsync([plan]));

        // This editor has no scan data, so adding prompts for the ID; the spaces around the answer
        // are trimmed.
        app.Host.Answers.Enqueue(" V-44 ");
        Await(() => vm.AddItemCommand.ExecuteAsync(null));

        Assert.Equal(["V-1", "V-44"], vm.Rows!.Select(r => r.VulnId));
        // The drawer opens on the row just added.
        Assert.Equal("V-44", vm.Drawer?.Row.VulnId);
    }

    [Fact]
    public void Remove_deletes_items_without_mitigation_and_clears_the_others()
    {
        var vm = Editor();
        var plan = WritePlan("remove.json",
            new RemediationItem { VulnId = "V-1", Status = "Open" },
            new RemediationItem { VulnId = "V-2", Status = "Open", Action = "Patch", Mitigation = "Firewalled", Title = "T" });
        Await(() => vm.LoadPathsAsync([plan]));

        Ui(() => { foreach (var row in vm.Rows!) vm.SelectedRows.Add(row); });
        // Answers the removal confirmation.
        app.Host.Answers.Enqueue("Remove");
        Await(() => vm.RemoveSelectedCommand.ExecuteAsync(null));

        var kept = vm.Rows!.Single();
        // V-1 had no mitigation and is deleted; V-2 keeps its Mitigation and Title while Status
        // and Action are cleared.
        Assert.Equal(("V-2", "", "", "Firewalled", "T"), (kept.VulnId, kept.Status, kept.Action, kept.Mitigation, kept.Title));
        WaitFor(() => Read(plan).Items.Count == 1);
        Assert.StartsWith("Deleted 1 item; cleared 1 item (mitigation kept)", vm.SaveStatus);
    }

    [Fact]
    public void Bulk_update_writes_the_checked_fields_to_every_selected_item()
    {
        var vm = Editor();
        var plan = WritePlan("bulk.json", new RemediationItem { VulnId = "V-1", Poc = "Ann" }, new RemediationItem { VulnId = "V-2", Poc = "Bob" });
        Await(() => vm.LoadPathsAsync([plan]));

        // Selecting every row and opening the panel happen in one UI call.
        Ui(() => { foreach (var row in vm.Rows!) vm.SelectedRows.Add(row); vm.OpenBulkUpdateCommand.Execute(null); });
        var bulk = vm.BulkUpdate!;
        Assert.Equal("Update 2 selected items", bulk.HeaderText);
        // The POC options are the values already on the selected rows.
        Assert.Equal(["Ann", "Bob"], bulk.Fields.Single(f => f.Label == "POC").Options);
        bulk.Fields.Single(f => f.Label == "Status").Value = "Risk Accepted";
        // Only Status was given a value, so POC keeps each row's own value.
        bulk.ApplyCommand.Execute(null);

        Assert.Null(vm.BulkUpdate);
        Assert.All(vm.Rows!, r => Assert.Equal("Risk Accepted", r.Status));
        Assert.Equal(["Ann", "Bob"], vm.Rows!.Select(r => r.Poc));
        WaitFor(() => Read(plan).Items.All(i => i.Status == "Risk Accepted"));
    }

    [Fact]
    public void Drawer_text_copies_the_filled_fields_and_closing_normalizes_dates()
    {
        var vm = Editor();
        // The slash-separated, unpadded ECD and the empty Comments set up the two checks below.
        var plan = WritePlan("drawer.json", new RemediationItem { VulnId = "V-5", Title = "Weak TLS", Ecd = "2025/1/5", Comments = "" });
        Await(() => vm.LoadPathsAsync([plan]));

        var row = vm.Rows![0];
        Ui(() => vm.OpenDrawer(row));
        var text = vm.Drawer!.BuildDrawerText();
        Assert.Contains("Vulnerability ID: V-5", text);
        Assert.Contains("Title: Weak TLS", text);
        // Blank fields are left out of the copied text.
        Assert.DoesNotContain("Comments:", text);

        Ui(() => vm.Drawer!.CloseCommand.Execute(null));
        Assert.Null(vm.Drawer);
        // Closing the drawer rewrites the ECD in year-month-day form with padded parts.
        Assert.Equal("2025-01-05", row.Ecd);
    }

    [Fact]
    public void Duplicates_filter_counts_ids_in_more_than_one_plan()
    {
        var vm = Editor();
        var a = WritePlan("dup-a.json", new RemediationItem { VulnId = "V-1" }, new RemediationItem { VulnId = "V-2" });
        // The lower-case id still counts as the same ID as V-1.
        var b = WritePlan("dup-b.json", new RemediationItem { VulnId = "v-1" });
        Await(() => vm.LoadPathsAsync([a, b]));

        // Three items, two distinct IDs (V-1 and V-2), one ID held in more than one plan.
        Assert.Equal((3, 2, 1), (vm.TotalItems, vm.DistinctIdCount, vm.DuplicateIdCount));
        // Both V-1 rows are flagged as duplicates, V-2 is not.
        Assert.Equal([true, false, true], vm.Rows!.Select(r => r.IsDuplicate));

        vm.ToggleDuplicatesFilterCommand.Execute(null);
        Assert.True(vm.DuplicatesFilterActive);

        // Closing the second plan leaves no duplicates, which drops the filter.
        Await(() => vm.RemoveFileCommand.ExecuteAsync(vm.Files[1]));
        Assert.Equal(0, vm.DuplicateIdCount);
        Assert.False(vm.ShowDuplicatesOnly);
    }

    [Fact]
    public void Get_or_create_item_returns_the_loaded_row_or_adds_one_to_the_save_target()
    {
        var vm = Editor();
        var a = WritePlan("api-a.json", new RemediationItem { VulnId = "V-1", Status = "Open" });
        var b = WritePlan("api-b.json", new RemediationItem { VulnId = "V-1", Status = "Completed" });
        Await(() => vm.LoadPathsAsync([a, b]));
        // Records the Structural flag of each PlansChanged raised after both plans are loaded.
        var changes = new List<bool>();
        vm.PlansChanged += (_, e) => changes.Add(e.Structural);

        // The lookup ignores case and finds the row in each plan.
        Assert.Equal(2, vm.GetItemsForVulnId("v-1").Count);
        Ui(() => vm.SetSaveTargetCommand.Execute(vm.Files[1]));
        // With V-1 in both plans, the row in the save target is returned.
        Assert.Equal("Completed", vm.GetOrCreateItem("V-1")!.Status);

        // The padded ID is trimmed and the new item goes to the save target, api-b.json.
        var created = app.Run(() => vm.GetOrCreateItem(" V-77 "));
        Assert.Equal(("V-77", "api-b.json"), (created!.VulnId, created.FileName));
        WaitFor(() => Read(b).FindItem("V-77") is not null);
        // The events so far must be exactly two structural changes followed by one that is not.
        WaitFor(() => changes.SequenceEqual([true, true, false]));
        // A blank ID creates nothing and returns null.
        Assert.Null(vm.GetOrCreateItem(" "));
    }

    [Theory]
    [InlineData("broken.json", "{ not json")]
    [InlineData("broken.xml", "<RemediationPlan><Item>")]
    public async Task A_plan_that_cannot_be_read_is_reported_and_the_rest_load(string name, string content)
    {
        var vm = Editor();
        var bad = Path.Combine(_dir, name);
        File.WriteAllText(bad, content);
        var good = WritePlan("good.json", new RemediationItem { VulnId = "V-1" });

        // Dismisses the alert that reports the unreadable file.
        app.Host.Answers.Enqueue("OK");
        Await(() => vm.LoadPathsAsync([bad, good]));

        Assert.Equal([good], vm.Files.Select(f => f.FilePath));
        // The unreadable path still goes into the recent list.
        Assert.Contains(bad, vm.RecentFiles);
        // The file service reports both bad JSON and bad XML with its own exception type.
        await Assert.ThrowsAsync<RemediationPlanFileException>(() => new RemediationPlanFileService().LoadAsync(bad));
    }

    [Fact]
    public void Page_from_its_route_opens_a_plan_into_its_grid()
    {
        var vm = Editor();
        var path = WritePlan("page.json", new RemediationItem { VulnId = "V-77", Title = "Routed", Status = "Open" });
        // The root is a flyout page; its detail is swapped for the routed plan page and restored
        // in the finally.
        var root = (FlyoutPage)app.Host.Window.Page!;
        var shown = root.Detail;
        var page = app.Run(() => root.Detail =
            (Page)Routing.GetOrCreateContent(MauiAppBuilderExtensions.RemediationPlanRoute, app.Host.Services));
        try
        {
            app.Host.Answers.Enqueue(path);
            // Taps the page's Open Plans button with the file prompt already answered.
            app.Run(() => Screen.Execute(app.Host, "tap Open Plans"));
            WaitFor(() => vm.Rows.Count == 1);

            var screen = app.Run(() => Screen.Execute(app.Host, "show"));
            // The grid row prints its columns separated by bars, the empty ones left blank.
            Assert.Contains("[0] V-77 |  |  |  | Routed |", screen);

            // Opening the row's drawer and closing it leaves the row's picked values as they were.
            app.Run(() => Screen.Execute(app.Host, "select grid 0"));
            Assert.NotNull(vm.Drawer);
            app.Run(() => { vm.CloseDrawerCommand.Execute(null); return 0; });
            Assert.Equal("Open", vm.Rows[0].Status);
        }
        finally
        {
            // The page lets go of the shared view model, so the other tests drive it alone.
            app.Run(() => { root.Detail = shown; foreach (var e in Screen.Walk(page)) e.BindingContext = null; return page; });
        }
    }

    /// <summary>
    /// Stub provider: it always reports data, returns its IDs unsorted, and gives V-3 full details
    /// while any other ID gets a generic Low entry.
    /// </summary>
    sealed class ScanData : IVulnerabilityDataProvider
    {
        /// <summary>
        /// The data never changes, so subscriptions are ignored.
        /// </summary>
        public event EventHandler? Changed { add { } remove { } }

        public bool HasData => true;

        public IReadOnlyList<string> GetAllVulnIds() => ["V-3", "V-1", "V-2"];

        public VulnerabilityInfo? GetVulnerability(string vulnId) => vulnId == "V-3"
            ? new VulnerabilityInfo("Kernel update", "High", "ACAS", "RULE-3", "STIG-3", "Open")
            : new VulnerabilityInfo("Finding " + vulnId, "Low", "ACAS", "", "", "");
    }
}
