/*
 * Tests the eMASS kit's views, each placed by OnScreen on a new ContentPage in the root flyout's
 * Detail and driven through Screen commands. Dialogs are answered in advance from
 * app.Host.Answers. The tests fill shared services with a loaded scan, imported POAM and
 * test-result exports, AI settings, prompts and defaults. Each finally block resets what its test
 * changed, because those services outlive the test within the "app" collection.
 */
using ChatServer;
using Microsoft.Extensions.DependencyInjection;
using MauiHost;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using VelriLio.Maui.DataGridKit.Controls;
using VelriLio.Maui.EmassKit.Ai;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.EmassKit.ViewModels;
using VelriLio.Maui.EmassKit.Views;

namespace NorleRia.Tests;

/// <summary>
/// The eMASS kit's screens, each created the way its host creates it and driven through the
/// host's screen on the root page's Detail. EmassKitTests covers the view models' rules.
/// </summary>
[Collection("app")]
public class EmassViewsTests(AppHost app)
{
    IServiceProvider Services => app.Host.Services;

    string Do(string line) => app.Run(() => Screen.Execute(app.Host, line));

    /// <summary>
    /// Polls every 20 ms for up to 10 seconds and returns whether or not the condition came true;
    /// the asserts that follow are what fail on a timeout.
    /// </summary>
    static void WaitFor(Func<bool> done)
    {
        var start = Environment.TickCount64;
        while (!done() && Environment.TickCount64 - start < 10_000) Thread.Sleep(20);
    }

    /// <summary>Shows <paramref name="view"/> on a page of the root, runs the work, then puts the root's page back.</summary>
    void OnScreen(View view, Action work)
    {
        // The previous Detail is kept so it can be put back afterwards.
        var root = (FlyoutPage)app.Host.Window.Page!;
        var shown = root.Detail;
        // The view is wrapped in a new page that becomes the Detail.
        var page = app.Run(() => root.Detail = new ContentPage { Content = view });
        try
        {
            work();
        }
        finally
        {
            // Restores the earlier Detail and clears every element's BindingContext. When OnScreen
            // calls are nested, this puts the outer view's page back.
            app.Run(() => { root.Detail = shown; foreach (var e in Screen.Walk(page)) e.BindingContext = null; return page; });
            // An answer no dialog took is not left for the next test.
            app.Host.Answers.Clear();
        }
    }

    [Fact]
    public void Poam_update_view_from_the_reports_lazy_view_adds_a_scan_finding_and_closes_an_item()
    {
        var store = Services.GetRequiredService<NessusDataStore>();
        var loader = Services.GetRequiredService<NessusXmlLoader>();
        // The scan's directory also receives the POAM export and the update file.
        var scan = LoadingTests.Write("views.nessus", LoadingTests.Scan);
        var dir = Path.GetDirectoryName(scan)!;
        var poam = Services.GetRequiredService<PoamDataService>();
        var update = Services.GetRequiredService<PoamUpdateDataService>();
        LoadingTests.Ui(app, () => loader.LoadAsync(scan, store));
        // The export's milestones have a status that is not among the view's choices.
        var export = EmassKitTests.WritePoamExport(dir);
        using (var book = new ClosedXML.Excel.XLWorkbook(export))
        {
            // Row 7 of column 14 gets the header "Milestone Status", and rows 8 to 10 below it get
            // "Pending".
            book.Worksheet(1).Cell(7, 14).Value = "Milestone Status";
            book.Worksheet(1).Range(8, 14, 10, 14).Value = "Pending";
            book.Save();
        }
        // The import must succeed, so the view has POAM items to close and update.
        LoadingTests.Ui(app, async () => Assert.True((await poam.ImportFromExcelAsync(export)).Success));
        // The Reports page's tab holds it as a LazyView, which builds it once it is on screen.
        var lazy = new LazyView { ViewType = typeof(PoamUpdateView) };
        try
        {
            OnScreen(lazy, () =>
            {
                // Built returns the view the LazyView created, whose BindingContext must be a
                // PoamUpdateViewModel.
                var vm = Assert.IsType<PoamUpdateViewModel>(lazy.Built<PoamUpdateView>()?.BindingContext);
                // "New…" asks where to save the new update, and this queued path is the answer.
                app.Host.Answers.Enqueue(Path.Combine(dir, "views-update.json"));
                Do("tap New…");
                WaitFor(() => vm.IsLoaded);
                Assert.Contains("This update has no items yet", Do("show"));

                Do("tap addFindings");
                // The loaded scan's Log4j finding, plugin 155999, is offered as a row that can be
                // added.
                Assert.Contains("[0]  | 155999 | Apache Log4j RCE", Do("show"));
                Do("select findingGrid 0");
                Do("tap confirmAddFindings");
                Assert.DoesNotContain("This update has no items yet", Do("show"));

                Do("tap closeItems");
                Do("select poamGrid 0");
                // After one POAM row is selected, the confirm button's text counts it.
                Assert.Equal("Close 1 selected", vm.PoamPickerConfirmText);
                Do("tap confirmPoamPicker");

                // Items appear in the order they were added: the Add from the scan finding first,
                // then the Close of V-1001.
                Assert.Equal([(PoamUpdateAction.Add, "155999"), (PoamUpdateAction.Close, "V-1001")], vm.Items.Select(i => (i.Action, i.SecurityChecks)));
                // The closed item is shown with the status Completed.
                Assert.Contains("Completed", Do("show"));

                // An item taken in for update keeps that status once it is selected.
                Do("tap updateItems");
                Do("select poamGrid 0");
                Do("tap confirmPoamPicker");
                // Index 2 is the third item, the V-1002 taken in for update. Its milestone keeps
                // "Pending", set in the export, even though the view does not offer it.
                Do("select itemsGrid 2");
                Assert.Equal("V-1002", vm.SelectedItem!.SecurityChecks);
                Assert.Equal("Pending", vm.SelectedItem.Milestones[0].Status);
            });
        }
        finally
        {
            // The update, the imported POAM and the scan are all held by shared services, so each
            // is reset here.
            update.Close();
            poam.Clear();
            LoadingTests.Ui(app, () => loader.UnloadAsync([scan], store));
        }
    }

    [Fact]
    public void Poam_update_view_edits_an_added_item_drafts_its_impact_fills_blanks_from_the_defaults_and_exports_the_edits()
    {
        // A local chat-completions server stands in for the AI endpoint and records each request.
        // It is disposed when the test ends.
        using var server = ChatCompletionsServer.Start();
        var store = Services.GetRequiredService<NessusDataStore>();
        var loader = Services.GetRequiredService<NessusXmlLoader>();
        var scan = LoadingTests.Write("editor.nessus", LoadingTests.Scan);
        var dir = Directory.CreateTempSubdirectory("emassviews-").FullName;
        var poam = Services.GetRequiredService<PoamDataService>();
        var update = Services.GetRequiredService<PoamUpdateDataService>();
        LoadingTests.Ui(app, () => loader.LoadAsync(scan, store));
        LoadingTests.Ui(app, async () => Assert.True((await poam.ImportFromExcelAsync(EmassKitTests.WritePoamExport(dir))).Success));
        var lazy = new LazyView { ViewType = typeof(PoamUpdateView) };
        try
        {
            // AI is turned on with the Ollama provider pointed at the local server. The test waits
            // until the settings view reports "Connected.".
            OnScreen(new AiSettingsView(), () =>
            {
                Do("set AiEnabled True");
                Do("set AiProvider Ollama");
                Do($"set AiEndpoint {server.Endpoint}");
                Do("set AiModelId llama3");
                Do("tap Connect & Save");
                WaitFor(() => Do("show").Contains("\"Connected.\""));
            });
            OnScreen(lazy, () =>
            {
                var vm = Assert.IsType<PoamUpdateViewModel>(lazy.Built<PoamUpdateView>()?.BindingContext);
                app.Host.Answers.Enqueue(Path.Combine(dir, "editor-update.json"));
                Do("tap New…");
                WaitFor(() => vm.IsLoaded);
                Do("tap addFindings");
                Do("select findingGrid 0");
                Do("tap confirmAddFindings");
                // The added item's blank required fields are problems, so "Fix problems…" is enabled at once.
                WaitFor(() => vm.HasCorrections);
                // Line endings are normalized so the match holds on any platform.
                Assert.Contains("Button #fixProblems \"Fix 1 problem(s)…\"\n", Do("show").ReplaceLineEndings("\n"));

                Do("select itemsGrid 0");
                var item = vm.SelectedItem!;
                // The drawer's fields write straight into the selected item, which the assert
                // reads back.
                Do("set itemOfficeOrg Cyber Ops");
                Do("set milestoneDescription Upgrade Log4j");
                Assert.Equal(("Cyber Ops", "Upgrade Log4j"), (item.OfficeOrg, item.Milestones[0].Description));

                // No prompt is bound to the impact description yet, so Draft only says so.
                var before = item.ImpactDescription;
                Do("tap draftImpactDescription");
                Assert.Equal(before, item.ImpactDescription);
                // No request reached the server, so nothing was drafted.
                Assert.Empty(server.Requests);
                // The AI tab binds the field to its built-in prompt; a prompt saved after that leaves the binding be.
                OnScreen(new AiSettingsView(), () =>
                {
                    // This nested OnScreen shows the AI settings and then puts the update view's
                    // page back in the Detail.
                    Do("set fieldPrompt Impact Description");
                    Do("tap newPrompt");
                    Do("set promptName Short impact");
                    Do("set promptTemplate Impact of {SecurityChecks}");
                    Do("tap savePrompt");
                });
                Do("tap draftImpactDescription");
                // Drafting is asynchronous; the test waits for exactly one request and a changed
                // description.
                WaitFor(() => server.Requests.Count == 1 && item.ImpactDescription != before);
                // The prompt is the first message's content in the request's JSON body. It
                // contains 155999, which the template's {SecurityChecks} filled in.
                var sent = System.Text.Json.JsonDocument.Parse(server.Requests[0].Body).RootElement
                    .GetProperty("messages")[0].GetProperty("content").GetString()!;
                Assert.Contains("155999", sent);
                // The server's reply, derived from the prompt by Draft, becomes the description
                // unchanged.
                Assert.Equal(ChatCompletionsServer.Draft(sent), item.ImpactDescription);

                Do("tap editDefaults");
                Do("set defaultResources Two admin hours");
                Do("tap saveDefaults");
                // Fill blanks applies the saved defaults to empty fields, so ResourcesRequired
                // takes the new default.
                Do("tap fillBlanks");
                Do("tap Apply");
                Assert.Equal("Two admin hours", item.ResourcesRequired);

                var saved = Path.Combine(dir, "editor-export.xlsx");
                // The export's dialogs take these answers in turn: "Export anyway", then the save
                // path, then "Done".
                foreach (var answer in new[] { "Export anyway", saved, "Done" })
                    app.Host.Answers.Enqueue(answer);
                Do("tap exportUpdate");
                WaitFor(() => File.Exists(saved));
                using var book = new ClosedXML.Excel.XLWorkbook(saved);
                var cells = book.Worksheet(1).CellsUsed().Select(c => c.GetString()).ToList();
                Assert.Contains("Cyber Ops", cells);
                Assert.Contains("Upgrade Log4j", cells);
                // The drafted description must also reach the exported workbook.
                Assert.Contains(item.ImpactDescription, cells);
                Assert.Contains("Two admin hours", cells);
            });
        }
        finally
        {
            update.Close();
            poam.Clear();
            // Turns AI off, unbinds the impact-description prompt, deletes the saved "Short
            // impact" prompts and resets the update defaults. The prompts are copied with ToList
            // before any are deleted.
            app.Run(() =>
            {
                Services.GetRequiredService<LlmService>().AiEnabled = false;
                Services.GetRequiredService<AiSettings>().SetFieldPromptId(AiFields.ImpactDescription, null);
                var prompts = Services.GetRequiredService<AiPromptStore>();
                foreach (var prompt in prompts.Prompts.Where(p => p.Name == "Short impact").ToList()) prompts.Delete(prompt.Id);
                Services.GetRequiredService<IEmassKitSettings>().SavePoamUpdateDefaults(new PoamUpdateDefaults());
                return 0;
            });
            LoadingTests.Ui(app, () => loader.UnloadAsync([scan], store));
        }
    }

    [Fact]
    public void Tr_export_view_loads_an_export_into_its_grid_and_opens_a_row_in_its_drawer()
    {
        var dir = Directory.CreateTempSubdirectory("emassviews-").FullName;
        // The view sets its own BindingContext, which the assert inside checks.
        var view = new TrExportView();
        OnScreen(view, () =>
        {
            var vm = Assert.IsType<TrExportViewModel>(view.BindingContext);
            // The import dialog takes the path of a freshly written TR export.
            app.Host.Answers.Enqueue(EmassKitTests.WriteTrExport(dir));
            Do("tap Import TR Export…");
            // The export yields two rows, SC-8 and AC-2.
            WaitFor(() => vm.Items.Count == 2);
            var screen = Do("show");
            Assert.Contains("[0] SC-8 | SC-08a | Local |", screen);
            Assert.Contains("[1] AC-2 | AC-02a | Local |", screen);

            // Selecting the second row opens its drawer, whose title names AC-02a.
            Do("select trGrid 1");
            Assert.Contains("AC-02a", vm.DrawerTitle);
            Assert.Contains("Button #closeDrawer", Do("show"));
            Do("tap closeDrawer");
            // Closing the drawer takes its close button off the screen.
            Assert.DoesNotContain("Button #closeDrawer", Do("show"));
            Do("tap Clear");
            Assert.Empty(vm.Items);
        });
    }

    [Fact]
    public void Create_tr_import_view_composes_previous_results_removes_one_and_exports()
    {
        var dir = Directory.CreateTempSubdirectory("emassviews-").FullName;
        var results = Services.GetRequiredService<TestResultDataService>();
        // Earlier test results are imported first, so "Add Previous" has candidates to offer.
        LoadingTests.Ui(app, async () => Assert.True((await results.ImportFromExcelAsync(EmassKitTests.WriteTrExport(dir))).Success));
        var view = new CreateTrImportView();
        try
        {
            OnScreen(view, () =>
            {
                var vm = Assert.IsType<CreateTrImportViewModel>(view.BindingContext);
                Do("tap Add Previous");
                // Both imported results are offered.
                Assert.Equal(2, vm.Candidates.Count);
                Do("tap Add All");
                Assert.Contains("TLS checked.", Do("show"));

                Do("select trImportGrid 1");
                Do("tap Remove Selected");
                // Removing the second row, AC-02a, leaves only SC-08a.
                Assert.Equal("SC-08a", Assert.Single(vm.Entries).ApAcronym);

                var saved = Path.Combine(dir, "TestResultImport.xlsx");
                app.Host.Answers.Enqueue(saved);
                Do("tap Export to Excel…");
                WaitFor(() => File.Exists(saved));
                using var book = new ClosedXML.Excel.XLWorkbook(saved);
                // Only the exported "Test Result Import" sheet is searched, which must hold SC-08a
                // and not the removed AC-02a.
                var cells = book.Worksheet("Test Result Import").CellsUsed().Select(c => c.GetString()).ToList();
                Assert.Contains("SC-08a", cells);
                Assert.DoesNotContain("AC-02a", cells);
            });
        }
        finally
        {
            // Unloads the imported results from the shared service.
            app.Run(() => { results.Unload(); return 0; });
        }
    }

    [Fact]
    public void Poam_report_view_reports_the_loaded_scan_findings_and_exports_them()
    {
        var store = Services.GetRequiredService<NessusDataStore>();
        var loader = Services.GetRequiredService<NessusXmlLoader>();
        var scan = LoadingTests.Write("report.nessus", LoadingTests.Scan);
        LoadingTests.Ui(app, () => loader.LoadAsync(scan, store));
        var view = new PoamReportView();
        try
        {
            OnScreen(view, () =>
            {
                var vm = Assert.IsType<PoamReportViewModel>(view.BindingContext);
                // The report is rebuilt each time the loaded findings change, so the test waits for the rows.
                WaitFor(() => Do("show").Contains("] 155999 | No |  | Very High | alpha | Ongoing"));
                // The report holds three items.
                Assert.Equal(3, vm.Items.Count);

                var saved = Path.Combine(Path.GetDirectoryName(scan)!, "POAM.xlsx");
                app.Host.Answers.Enqueue(saved);
                Do("tap Export to Excel…");
                WaitFor(() => File.Exists(saved));
                using var book = new ClosedXML.Excel.XLWorkbook(saved);
                // The exported workbook must contain plugin 155999.
                Assert.Contains(book.Worksheet(1).CellsUsed(), c => c.GetString() == "155999");
            });
        }
        finally
        {
            LoadingTests.Ui(app, () => loader.UnloadAsync([scan], store));
        }
    }
}
