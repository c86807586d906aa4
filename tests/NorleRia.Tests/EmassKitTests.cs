/*
 * Tests that drive the eMASS kit's view models and services inside the one headless program shared
 * by the "app" collection. Most tests build a fresh container from the kit's registration around
 * three fixed checklist rows, write eMASS-style workbooks with ClosedXML into a new temp folder,
 * and run each command on the UI thread through On or app.Run. Dialogs are answered from
 * Host.Answers, so every answer is queued before the command that asks for it, in the order the
 * prompts come. The last tests call the static risk, correction and milestone rules directly. One
 * of them changes a static rule and restores it afterwards.
 */
using System.Globalization;
using ChatServer;
using ClosedXML.Excel;
using Microsoft.Extensions.DependencyInjection;
using VelriLio.Maui.EmassKit;
using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Ai;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.EmassKit.ViewModels;

namespace NorleRia.Tests;

/// <summary>
/// The eMASS kit's jobs through its registered view models and services. The program hands the kit
/// its loaded scan findings (ProgramKitsTests); the jobs here get checklist findings from a provider
/// the test hands to the kit's own registration.
/// </summary>
[Collection("app")]
public class EmassKitTests(AppHost app)
{
    /// <summary>
    /// Two of these rows are open: V-1001 and V-1004. V-1002 is NotAFinding. The POA&amp;M export
    /// lists V-1001, V-1002 and V-1003. So V-1004 is the one open finding without a POA&amp;M item,
    /// and V-1002 is an Ongoing item whose finding is no longer open. The tests below rely on both
    /// cases.
    /// </summary>
    static readonly ChecklistRuleRow[] Rows =
    [
        new() { VulnId = "V-1001", RuleId = "SV-1001r2_rule", StigId = "APP-001", Title = "Weak TLS ciphers", Status = "Open", Severity = "high",
                Ap = "SC-08a", Hostname = "HOST1", Discussion = "Weak ciphers let traffic be read.", Fix = "Disable the weak ciphers." },
        new() { VulnId = "V-1002", RuleId = "SV-1002r1_rule", StigId = "APP-002", Title = "Old agent", Status = "NotAFinding", Severity = "medium",
                Ap = "SI-02a", Hostname = "HOST1" },
        new() { VulnId = "V-1004", RuleId = "SV-1004r1_rule", StigId = "APP-004", Title = "Guest account enabled", Status = "Open", Severity = "medium",
                Ap = "AC-02a", Hostname = "HOST2", Discussion = "A guest account allows anonymous logons.", Fix = "Disable the guest account." },
    ];

    /// <summary>The findings a host hands the kit.</summary>
    sealed class Findings(IReadOnlyList<ChecklistRuleRow> rows) : IChecklistDataProvider
    {
        public bool IsAvailable => true;
        public bool CanEverBeAvailable => true;
        public bool CanShowChecklist => false;
        /// <summary>
        /// Handlers are dropped, so the kit never hears of a change and works from the rows it
        /// read.
        /// </summary>
        public event EventHandler? DataChanged { add { } remove { } }
        public Task<IReadOnlyList<ChecklistRuleRow>> GetRowsAsync(CancellationToken ct = default) => Task.FromResult(rows);
        public Task ShowChecklistAsync(IReadOnlyList<string> ruleIds) => Task.CompletedTask;
    }

    /// <summary>The kit as <c>UseStigEmassKit</c> registers it, with the test's findings.</summary>
    IServiceProvider Kit()
    {
        // The program's host is started first: it supplies the platform (preferences, dialogs).
        _ = app.Host;
        // The container is built from the kit's registrations without running their initializers,
        // so the program's EmassKitServices slot stays the program's.
        return MauiApp.CreateBuilder().UseStigEmassKit(o => o.ChecklistProvider = new Findings(Rows)).Services.BuildServiceProvider();
    }

    /// <summary>
    /// The cast makes Invoke take the whole async lambda as one Func&lt;Task&gt;. The returned task
    /// ends only after work has finished and result has been assigned. Blocking on GetResult
    /// rethrows any failure from the work. WaitIdle then lets follow-up work settle before the test
    /// reads state.
    /// </summary>
    T On<T>(Func<Task<T>> work)
    {
        T result = default!;
        app.Host.Ui.Invoke((Func<Task>)(async () => result = await work())).GetAwaiter().GetResult();
        app.Host.WaitIdle(50);
        return result;
    }

    /// <summary>
    /// Reuses On&lt;T&gt; with a dummy result of 0, so a task without a value gets the same
    /// UI-thread handling.
    /// </summary>
    void On(Func<Task> work) => On(async () => { await work(); return 0; });

    /// <summary>
    /// Dates are relative to the run date, so expiry checks give the same outcome on any day. For
    /// example, Day(-10) is ten days before today, written like 3/5/2025.
    /// </summary>
    static string Day(int offset) => DateTime.Today.AddDays(offset).ToString("M/d/yyyy", CultureInfo.InvariantCulture);

    /// <summary>
    /// Each test writes into its own new folder, so file names such as POAM_Update.json never clash
    /// between tests.
    /// </summary>
    static string TempDir() => Directory.CreateTempSubdirectory("emasskit-").FullName;

    /// <summary>An eMASS POA&amp;M export (Navy template): banner rows, header row 7, one row per item.</summary>
    internal static string WritePoamExport(string dir)
    {
        var path = Path.Combine(dir, "poam-export.xlsx");
        using var book = new XLWorkbook();
        var sheet = book.AddWorksheet("POA&M");
        sheet.Cell(4, 1).Value = "System / Project Name:";
        sheet.Cell(4, 6).Value = "Test System";
        // The export carries three items. Item 1001 is Ongoing with a milestone ten days past.
        // Item 1002 is Ongoing, with a blank Office/Org and a milestone 200 days ahead. Item 1003
        // is Completed, with a milestone 100 days past.
        string[] headers = ["POA&M Item ID", "Vulnerability Description", "Controls / APs", "Office/Org", "Security Checks", "Raw Severity",
            "Devices Affected", "Identification Source", "POA&M Status", "Milestone ID", "Milestone Description",
            "Milestone Scheduled Completion Date", "Mitigations (in-house and in conjunction with the Navy CSSP)"];
        string[][] rows =
        [
            ["1001", "Weak ciphers", "SC-08a", "ISSO", "V-1001", "High", "HOST1", "Vulnerability Management", "Ongoing", "11", "Disable ciphers", Day(-10), ""],
            ["1002", "Old agent", "SI-02a", "", "V-1002", "Moderate", "HOST1", "Vulnerability Management", "Ongoing", "12", "Upgrade the agent", Day(200), ""],
            ["1003", "Closed finding", "AC-02a", "ISSO", "V-1003", "Low", "HOST2", "Vulnerability Management", "Completed", "13", "Done", Day(-100), ""],
        ];
        // ClosedXML cells are 1-based, hence c + 1. Data starts on row 8, directly under the
        // header row 7.
        for (int c = 0; c < headers.Length; c++) sheet.Cell(7, c + 1).Value = headers[c];
        for (int r = 0; r < rows.Length; r++)
            for (int c = 0; c < rows[r].Length; c++) sheet.Cell(8 + r, c + 1).Value = rows[r][c];
        book.SaveAs(path);
        return path;
    }

    /// <summary>An eMASS Control Test Result export with current and previous result groups.</summary>
    internal static string WriteTrExport(string dir)
    {
        var path = Path.Combine(dir, "tr-export.xlsx");
        using var book = new XLWorkbook();
        var sheet = book.AddWorksheet("Test Results");
        string[] headers = ["Control Acronym", "Control Information", "AP Acronym", "CCI", "Inherited",
            "Compliance Status", "Date Tested", "Tested By", "Test Results",
            "Compliance Status", "Date Tested", "Tested By", "Test Results"];
        // Each row leaves the first result group empty and fills the second. The TR test reads the
        // second group back as the previous status, Compliant for SC-08a. Headers go on row 2 and
        // data from row 3.
        string[][] rows =
        [
            ["SC-8", "Transmission confidentiality", "SC-08a", "CCI-002418", "Local", "", "", "", "", "Compliant", Day(-300), "Ann", "TLS checked."],
            ["AC-2", "Account management", "AC-02a", "CCI-000015", "Local", "", "", "", "", "Non-Compliant", Day(-300), "Ann", "Guest enabled."],
        ];
        for (int c = 0; c < headers.Length; c++) sheet.Cell(2, c + 1).Value = headers[c];
        for (int r = 0; r < rows.Length; r++)
            for (int c = 0; c < rows[r].Length; c++) sheet.Cell(3 + r, c + 1).Value = rows[r][c];
        book.SaveAs(path);
        return path;
    }

    /// <summary>
    /// This test uses the program's own container, not Kit(). The program wires in
    /// NessusChecklistProvider rather than the test rows. The last assertion checks that the
    /// container and the static EmassKitServices slot hand out the same PoamDataService instance.
    /// </summary>
    [Fact]
    public void Program_start_registers_the_kit()
    {
        var services = app.Host.Services;
        Assert.IsType<NorleRia.Services.NessusChecklistProvider>(services.GetRequiredService<IChecklistDataProvider>());
        Assert.NotNull(services.GetRequiredService<EmassPoamViewModel>());
        Assert.NotNull(services.GetRequiredService<PoamUpdateViewModel>());
        Assert.NotNull(services.GetRequiredService<TrExportViewModel>());
        Assert.NotNull(services.GetRequiredService<CreateTrImportViewModel>());
        Assert.NotNull(services.GetRequiredService<PoamReportViewModel>());
        Assert.NotNull(services.GetRequiredService<AiSettingsViewModel>());
        Assert.Same(services.GetRequiredService<PoamDataService>(), EmassKitServices.GetService<PoamDataService>());
    }

    [Fact]
    public void Poam_export_loads_validates_filters_by_card_and_exports()
    {
        var dir = TempDir();
        var kit = Kit();
        var vm = kit.GetRequiredService<EmassPoamViewModel>();

        // LoadFromPathAsync reports success as true. The test treats false as a failed load.
        Assert.True(On(() => vm.LoadFromPathAsync(WritePoamExport(dir))));

        var poam = kit.GetRequiredService<PoamDataService>();
        Assert.Equal(PoamTemplate.Navy, poam.Template);
        Assert.Equal("Test System", poam.SystemName);
        Assert.Equal(["1001", "1002", "1003"], vm.Items.Select(i => i.PoamItemId));
        // Validated against the findings: V-1002 is no longer open.
        Assert.Equal(1, vm.OngoingNotInScanCount);
        Assert.Equal(1, vm.EmptyFieldsCount);
        // Item 1003's milestone is also past, but it is Completed. The expected count of 1 shows
        // that only Ongoing items count as expired, and filtering by that card leaves 1001 alone.
        Assert.Equal(1, vm.MilestoneExpiredCount);
        Assert.Equal(DashboardState.Bad, vm.MilestoneExpiredDashboard);

        // Card filters are executed on the UI thread because they replace the bound Items.
        // Clearing the card filter brings all three items back.
        app.Run(() => { vm.FilterByCardCommand.Execute(EmassPoamViewModel.CardMilestoneExpired); return 0; });
        Assert.Equal(["1001"], vm.Items.Select(i => i.PoamItemId));
        app.Run(() => { vm.FilterByCardCommand.Execute(EmassPoamViewModel.CardOngoingNotInScan); return 0; });
        Assert.Equal(["1002"], vm.Items.Select(i => i.PoamItemId));
        app.Run(() => { vm.ClearCardFilterCommand.Execute(null); return 0; });
        Assert.Equal(3, vm.Items.Count);
        Assert.Contains(poam.LoadedFilePath, vm.RecentFiles);

        vm.PopulateDrawer(vm.Items[0]);
        Assert.Contains(vm.ItemTab.Fields, f => f.Value == "1001");

        var saved = Path.Combine(dir, "POAM_Export.xlsx");
        // The save dialog takes this queued path. Reading the saved file back checks that the Navy
        // layout and all item IDs survive the export.
        app.Host.Answers.Enqueue(saved);
        On(() => vm.ExportCommand.ExecuteAsync(null));
        var reread = On(() => PoamExcelImporter.LoadAsync(saved));
        Assert.Equal(PoamTemplate.Navy, reread.Template);
        Assert.Equal(["1001", "1002", "1003"], reread.Items.Select(i => i.PoamItemId));
    }

    [Fact]
    public void Update_document_adds_updates_and_closes_round_trips_and_exports()
    {
        var dir = TempDir();
        var kit = Kit();
        Assert.True(On(() => kit.GetRequiredService<EmassPoamViewModel>().LoadFromPathAsync(WritePoamExport(dir))));
        var vm = kit.GetRequiredService<PoamUpdateViewModel>();
        var document = Path.Combine(dir, "POAM_Update.json");

        // NewCommand asks where to keep the update document. The queued path becomes the JSON file
        // that is reopened further down.
        app.Host.Answers.Enqueue(document);
        On(() => vm.NewCommand.ExecuteAsync(null));

        On(() => vm.OpenAddFindingsCommand.ExecuteAsync(null));
        // The add picker offers only V-1004. V-1001 already has item 1001, and V-1002 is not open.
        var finding = Assert.Single(vm.FindingCandidates);
        Assert.Equal("V-1004", finding.SecurityCheckId);
        app.Run(() => { vm.FindingSelection.Add(finding); return 0; });
        On(() => vm.ConfirmAddFindingsCommand.ExecuteAsync(null));

        On(() => vm.OpenUpdatePickerCommand.ExecuteAsync(null));
        app.Run(() => { vm.PoamSelection.Add(vm.PoamCandidates.Single(i => i.PoamItemId == "1001")); return 0; });
        On(() => vm.ConfirmPoamPickerCommand.ExecuteAsync(null));

        On(() => vm.OpenClosePickerCommand.ExecuteAsync(null));
        // V-1002 is no longer open in the findings, so the close picker offers it as fixed.
        var fixedItem = Assert.Single(vm.PoamCandidates);
        Assert.Equal("1002", fixedItem.PoamItemId);
        app.Run(() => { vm.PoamSelection.Add(fixedItem); return 0; });
        On(() => vm.ConfirmPoamPickerCommand.ExecuteAsync(null));

        // Items keep the order in which the pickers were confirmed: add, update, close. The added
        // item takes its Summary from the finding's Title and its devices from Hostname. It starts
        // with one milestone, and the closed item becomes Completed.
        Assert.Equal([PoamUpdateAction.Add, PoamUpdateAction.Update, PoamUpdateAction.Close], vm.Items.Select(i => i.Action));
        var added = vm.Items[0];
        Assert.Equal("Guest account enabled", added.Summary);
        Assert.Equal("HOST2", added.DevicesAffected);
        Assert.Single(added.Milestones);
        Assert.Equal("Completed", vm.Items[2].PoamStatus);

        // A separate PoamUpdateDataService reloads the JSON. This shows that the actions, checks
        // and statuses were written to the document, not only held in the view model.
        var reopened = new PoamUpdateDataService();
        On(() => reopened.LoadAsync(document));
        Assert.Equal(vm.Items.Select(i => (i.Action, i.SecurityChecks, i.PoamStatus)), reopened.Items.Select(i => (i.Action, i.SecurityChecks, i.PoamStatus)));
        Assert.Equal("V-1004", reopened.Items[0].SecurityChecks);

        On(() => vm.OpenChangeReviewCommand.ExecuteAsync(null));
        Assert.NotEmpty(vm.AllChanges);
        var changes = Path.Combine(dir, "POAM_Update_Changes.xlsx");
        app.Host.Answers.Enqueue(changes);
        On(() => vm.ExportChangesCommand.ExecuteAsync(null));
        // The change workbook must hold a row for item 1002 whose third column names POA&M Status,
        // the field the close changed.
        using (var book = new XLWorkbook(changes))
            Assert.Contains(book.Worksheet(1).RowsUsed(), r => r.Cell(1).GetString() == "1002" && r.Cell(3).GetString() == "POA&M Status");

        var import = Path.Combine(dir, "POAM_Update_eMASS_Import.xlsx");
        // "Export anyway" is queued only when an item has a non-advisory issue, because the test
        // expects the export to ask before going on. A missing or surplus answer would shift the
        // path and "Done" onto the wrong prompts.
        if (vm.Items.Any(i => PoamUpdateValidation.Validate(i).Any(x => x.Kind != PoamIssueKind.Advisory)))
            app.Host.Answers.Enqueue("Export anyway");
        app.Host.Answers.Enqueue(import);
        app.Host.Answers.Enqueue("Done");
        On(() => vm.ExportCommand.ExecuteAsync(null));
        var exported = On(() => PoamExcelImporter.LoadAsync(import));
        // The exported order matches Items: the added V-1004 first, then the updated V-1001 and
        // the closed V-1002.
        Assert.Equal(["V-1004", "V-1001", "V-1002"], exported.Items.Select(i => i.SecurityChecks));
    }

    [Fact]
    public void Update_editor_checks_the_project_fills_defaults_finds_corrections_and_bulk_edits()
    {
        var dir = TempDir();
        var kit = Kit();
        Assert.True(On(() => kit.GetRequiredService<EmassPoamViewModel>().LoadFromPathAsync(WritePoamExport(dir))));
        var vm = kit.GetRequiredService<PoamUpdateViewModel>();
        app.Host.Answers.Enqueue(Path.Combine(dir, "POAM_Update.json"));
        On(() => vm.NewCommand.ExecuteAsync(null));
        On(() => vm.OpenUpdatePickerCommand.ExecuteAsync(null));
        app.Run(() => { foreach (var item in vm.PoamCandidates.ToList()) vm.PoamSelection.Add(item); return 0; });
        On(() => vm.ConfirmPoamPickerCommand.ExecuteAsync(null));
        // Completed item 1003 is not among the candidates, so selecting every candidate gives 1001
        // and 1002 only.
        Assert.Equal(["1001", "1002"], vm.Items.Select(i => i.PoamItemId));

        On(() => vm.RefreshProjectCheckAsync());
        Assert.Contains("System: Test System", vm.ProjectSummary);

        app.Run(() => { vm.Defaults!.ResourcesRequired = "Two admin hours"; return 0; });
        On(() => vm.OpenFillBlanksCommand.ExecuteAsync(null));
        // Setting a default before opening the dialog leaves its fill-blanks choice switched on.
        // Applying it then writes the value into every item's blank ResourcesRequired.
        Assert.True(vm.FillChoices.Single(c => c.Key == nameof(PoamUpdateItem.ResourcesRequired)).FillBlanks);
        On(() => vm.ApplyFillBlanksCommand.ExecuteAsync(null));
        Assert.All(vm.Items, i => Assert.Equal("Two admin hours", i.ResourcesRequired));
        // The value picker writes the chosen control into Defaults.ControlsAps, not into the
        // items.
        On(() => vm.PickDefaultCommand.ExecuteAsync("ControlsAps"));
        On(() => vm.ValuePickerSelectCommand.ExecuteAsync("SC-08a"));
        Assert.Equal("SC-08a", vm.Defaults!.ControlsAps);

        var first = vm.Items[0];
        var milestones = first.Milestones.Count;
        // AddMilestone acts on SelectedItem, so the item is selected in the same UI-thread call.
        app.Run(() => { vm.SelectedItem = first; vm.AddMilestoneCommand.Execute(null); return 0; });
        Assert.Equal(milestones + 1, first.Milestones.Count);

        On(() => vm.RefreshCorrectionsAsync());
        // V-1002 is Ongoing on the POA&M but no longer open in the findings.
        Assert.Contains(vm.Corrections, c => c.Item.PoamItemId == "1002" && c.Kind == CorrectionKind.NotOpenInTestResults);
        // Finding V-1001 is Open in Rows, so item 1001 must not be flagged as not open.
        Assert.DoesNotContain(vm.Corrections, c => c.Item.PoamItemId == "1001" && c.Kind == CorrectionKind.NotOpenInTestResults);

        // Bulk update applies to SelectedRows, so every item is selected before the editor opens.
        // The fields are then set by key in the next UI-thread call.
        app.Run(() => { foreach (var item in vm.Items) vm.SelectedRows.Add(item); vm.OpenBulkUpdateCommand.Execute(null); return 0; });
        app.Run(() =>
        {
            var fields = vm.BulkGroups.SelectMany(g => g.Fields).ToList();
            fields.Single(f => f.Key == nameof(PoamUpdateItem.OfficeOrg)).TextValue = "Cyber Ops";
            fields.Single(f => f.Key == nameof(PoamUpdateItem.Summary)).TextValue = "Weak TLS ciphers";
            return 0;
        });
        On(() => vm.ApplyBulkUpdateCommand.ExecuteAsync(null));
        Assert.All(vm.Items, i => Assert.Equal(("Cyber Ops", "Weak TLS ciphers"), (i.OfficeOrg, i.Summary)));
    }

    [Fact]
    public void Tr_export_loads_and_a_test_result_import_is_composed()
    {
        var dir = TempDir();
        var kit = Kit();
        var tr = kit.GetRequiredService<TrExportViewModel>();
        // The command takes the file path as its parameter, so no dialog answer is queued.
        On(() => tr.LoadTrFileCommand.ExecuteAsync(WriteTrExport(dir)));

        var data = kit.GetRequiredService<TestResultDataService>();
        Assert.Equal(["SC-08a", "AC-02a"], data.Items.Select(i => i.ApAcronym));
        // Computed from the findings: V-1001 is open under SC-08a, V-1004 under AC-02a.
        Assert.Equal(["Non-Compliant", "Non-Compliant"], data.Items.Select(i => i.ComplianceStatus));
        // Previous comes from the filled second result group, so SC-08a has gone from Compliant to
        // Non-Compliant.
        Assert.Equal("Compliant", data.Items[0].PreviousComplianceStatus);

        // The compliance dashboard compares the current status with the previous one.
        Assert.Equal(DashboardState.Warning, tr.StatusDashboard);
        // The Warning state and its detail point at SC-08a, the AP whose status dropped.
        Assert.Contains("SC-08a", tr.StatusDashboardDetail);

        var compose = kit.GetRequiredService<CreateTrImportViewModel>();
        On(() => compose.AddNonCompliantCommand.ExecuteAsync(null));
        // Both APs are Non-Compliant from the findings, so both are offered, and add-all moves
        // them into Entries.
        Assert.Equal(2, compose.Candidates.Count);
        On(() => compose.PickerAddAllCommand.ExecuteAsync(null));
        Assert.Equal(2, compose.Entries.Count);
        Assert.All(compose.Entries, e => Assert.Equal("Non-Compliant", e.ComplianceStatus));

        var csv = Path.Combine(dir, "results.csv");
        // The quoted field holds a comma and must stay one Test Results value. ZZ-99a is absent
        // from the export, and the single candidate shows that it is dropped.
        File.WriteAllText(csv, "AP Acronym,Compliance Status,Date Tested,Tested By,Test Results\r\nAC-02a,Compliant,1/2/2026,Bob,\"Guest disabled, checked\"\r\nZZ-99a,Compliant,1/2/2026,Bob,Not in the export\r\n");
        app.Host.Answers.Enqueue(csv);
        On(() => compose.AddCsvCommand.ExecuteAsync(null));
        Assert.Equal("AC-02a", Assert.Single(compose.Candidates).ApAcronym);
        On(() => compose.PickerAddAllCommand.ExecuteAsync(null));
        Assert.Contains("Guest disabled, checked", compose.Entries.Single(e => e.ApAcronym == "AC-02a").TestResults);

        var saved = Path.Combine(dir, "TestResultImport.xlsx");
        app.Host.Answers.Enqueue(saved);
        On(() => compose.ExportCommand.ExecuteAsync(null));
        using var book = new XLWorkbook(saved);
        var sheet = book.Worksheet("Test Result Import");
        Assert.Contains(sheet.CellsUsed(), c => c.GetString() == "SC-08a");
        // The import cell for SC-08a must carry SV-1001r2_rule, the rule ID of the open finding
        // under that AP.
        Assert.Contains(sheet.CellsUsed(), c => c.GetString().Contains("SV-1001r2_rule"));
    }

    [Fact]
    public void Ap_offline_file_is_created_edited_and_applied()
    {
        var dir = TempDir();
        var kit = Kit();
        var tr = kit.GetRequiredService<TrExportViewModel>();
        On(() => tr.LoadTrFileCommand.ExecuteAsync(WriteTrExport(dir)));

        var file = Path.Combine(dir, "APOffline.json");
        app.Host.Answers.Enqueue(file);
        On(() => tr.NewApOfflineFileCommand.ExecuteAsync(null));
        On(() => tr.OpenOfflineEditorCommand.ExecuteAsync(null));
        // The new offline file starts with no rows.
        Assert.Empty(tr.OfflineRows);

        app.Run(() => { tr.OpenAddApsCommand.Execute(null); tr.AddApSelection.Add(tr.AddApCandidates.Single(i => i.ApAcronym == "SC-08a")); return 0; });
        On(() => tr.ConfirmAddApsCommand.ExecuteAsync(null));
        var row = Assert.Single(tr.OfflineRows);
        app.Run(() => { row.Frequency = "Annually"; return 0; });
        // Closing the editor writes the file and applies it to the loaded results. Both are
        // checked below.
        On(() => tr.CloseOfflineEditorCommand.ExecuteAsync(null));

        var entry = Assert.Single(On(() => kit.GetRequiredService<ApOfflineFileService>().LoadAsync(file)));
        // The stored status is Compliant, the tested result from the export, not the Non-Compliant
        // computed from the findings.
        Assert.Equal(("SC-08a", "Annually", "Compliant"), (entry.Ap, entry.Frequency, entry.Status));
        var item = kit.GetRequiredService<TestResultDataService>().Items.Single(i => i.ApAcronym == "SC-08a");
        Assert.Equal("Annually", item.Frequency);
        // Annually means one year after Date Tested. With the test done 300 days ago, the item is
        // due about 65 days from today.
        Assert.Equal(DateTime.Today.AddDays(-300).AddYears(1).ToString("M/d/yyyy", CultureInfo.InvariantCulture), item.DueForTest);
    }

    [Fact]
    public void Poam_report_is_generated_in_each_template_and_exported()
    {
        var dir = TempDir();
        var kit = Kit();
        Assert.True(On(() => kit.GetRequiredService<EmassPoamViewModel>().LoadFromPathAsync(WritePoamExport(dir))));
        var vm = kit.GetRequiredService<PoamReportViewModel>();

        // Every template must list the same open findings. Order() makes the comparison
        // independent of row order. V-1001 is marked with a "Yes" answer because POA&M item 1001
        // covers it.
        foreach (var template in PoamReportTemplates.All)
        {
            vm.Config.Template = template;
            On(() => vm.GenerateAsync());
            Assert.Equal(["V-1001", "V-1004"], vm.Items.Select(i => i.SecurityChecks).Order());
            Assert.StartsWith("Yes", vm.Items.Single(i => i.SecurityChecks == "V-1001").InEmassPoam);

            var saved = Path.Combine(dir, $"POAM-{template}.xlsx");
            app.Host.Answers.Enqueue(saved);
            On(() => vm.ExportCommand.ExecuteAsync(null));
            using var book = new XLWorkbook(saved);
            Assert.Contains(book.Worksheet(1).CellsUsed(), c => c.GetString() == "V-1004");
        }
    }

    [Fact]
    public void Ai_fill_drafts_through_the_chat_server()
    {
        // The local chat server records each request. Disposing it at the end of the test stops
        // it.
        using var server = ChatCompletionsServer.Start();
        var dir = TempDir();
        var kit = Kit();
        Assert.True(On(() => kit.GetRequiredService<EmassPoamViewModel>().LoadFromPathAsync(WritePoamExport(dir))));

        var settings = kit.GetRequiredService<AiSettingsViewModel>();
        app.Run(() =>
        {
            settings.AiEnabled = true;
            // The provider is chosen by its enum value used as an index.
            settings.SelectedProviderIndex = (int)LlmProvider.Ollama;
            settings.Endpoint = server.Endpoint;
            settings.ModelId = "llama3";
            return 0;
        });
        var prompts = kit.GetRequiredService<AiPromptStore>();
        app.Run(() =>
        {
            // The impact field gets the impact prompt and every other field the milestone prompt.
            // This gives the two fills different prompts.
            foreach (var binding in settings.FieldPrompts)
                binding.PromptName = prompts.FindById(binding.FieldKey == AiFields.ImpactDescription
                    ? AiPromptStore.ImpactDescriptionId : AiPromptStore.MilestoneDescriptionId)!.Name;
            return 0;
        });
        On(() => settings.ConnectCommand.ExecuteAsync(null));
        Assert.True(settings.IsConnected);

        var vm = kit.GetRequiredService<PoamUpdateViewModel>();
        app.Host.Answers.Enqueue(Path.Combine(dir, "POAM_Update.json"));
        On(() => vm.NewCommand.ExecuteAsync(null));
        On(() => vm.OpenUpdatePickerCommand.ExecuteAsync(null));
        app.Run(() => { vm.PoamSelection.Add(vm.PoamCandidates.Single(i => i.PoamItemId == "1001")); return 0; });
        On(() => vm.ConfirmPoamPickerCommand.ExecuteAsync(null));
        var item = Assert.Single(vm.Items);
        app.Run(() => { vm.SelectedItem = item; return 0; });

        On(() => vm.FillImpactDescriptionCommand.ExecuteAsync(null));
        var milestone = item.Milestones[0];
        On(() => vm.FillMilestoneDescriptionCommand.ExecuteAsync(milestone));

        // One request for each fill, both on the chat-completions path.
        Assert.Equal(2, server.Requests.Count);
        Assert.All(server.Requests, r => Assert.Equal("/v1/chat/completions", r.Path));
        var sent = server.Requests.Select(r => System.Text.Json.JsonDocument.Parse(r.Body).RootElement
            .GetProperty("messages")[0].GetProperty("content").GetString()!).ToList();
        Assert.Contains("V-1001", sent[0]);
        // Draft turns a prompt into a fixed reply. Matching each field to Draft of its own prompt
        // shows that each fill kept the answer to its own request. The inequality shows the two
        // prompts differed.
        Assert.Equal(ChatCompletionsServer.Draft(sent[0]), item.ImpactDescription);
        Assert.Equal(ChatCompletionsServer.Draft(sent[1]), milestone.Description);
        Assert.NotEqual(item.ImpactDescription, milestone.Description);
    }

    [Theory]
    [InlineData("Very High", "Very Low", "Low")]
    [InlineData("Very High", "Moderate", "High")]
    [InlineData("High", "Moderate", "Moderate")]
    [InlineData("Moderate", "Very High", "Moderate")]
    [InlineData("Low", "Very Low", "Very Low")]
    [InlineData("Severe", "High", null)]
    public void Risk_combine_reads_the_first_level_as_the_row(string first, string second, string? expected)
    {
        // Order matters: ("Very High", "Moderate") gives High but ("Moderate", "Very High") gives
        // Moderate. An unknown level such as "Severe" gives null, and Rank of null is -1. Any
        // other Rank is the level's index in Levels.
        Assert.Equal(expected, PoamRiskRules.Combine(first, second));
        Assert.Equal(expected is null ? -1 : PoamRiskRules.Levels.ToList().IndexOf(expected), PoamRiskRules.Rank(expected));
    }

    [Theory]
    [InlineData("High", "High", "High", "High", "High")]
    [InlineData("Very High", "Low", "Moderate", "Moderate", "Moderate")]
    public void Risk_chain_fills_likelihood_and_residual_risk(string severity, string relevance, string impact, string likelihood, string residual)
    {
        var item = new PoamUpdateItem { Severity = severity, RelevanceOfThreat = relevance, Impact = impact };
        // Likelihood and ResidualRiskLevel start empty and are filled from Severity,
        // RelevanceOfThreat and Impact. For example, Very High with Low relevance and Moderate
        // impact gives Moderate for both.
        PoamUpdateBuilder.ApplyRiskChain(item);
        Assert.Equal(likelihood, item.Likelihood);
        Assert.Equal(residual, item.ResidualRiskLevel);
    }

    [Theory]
    [InlineData(-5, CorrectionKind.MilestoneExpired)]
    [InlineData(3, CorrectionKind.MilestoneExpiring)]
    [InlineData(null, CorrectionKind.MilestoneMissing)]
    public void Corrections_flag_the_last_milestone(int? dueInDays, CorrectionKind expected)
    {
        // The item is Ongoing and its V-1001 is Open in Rows, so only its milestones decide the
        // kind. Contains allows other corrections alongside.
        var item = new PoamUpdateItem { Action = PoamUpdateAction.Update, PoamStatus = "Ongoing", SecurityChecks = "V-1001", DevicesAffected = "HOST1", RawSeverity = "High" };
        if (dueInDays is { } days) item.Milestones.Add(new PoamUpdateMilestone { Id = "1", Description = "Fix", ScheduledDate = Day(days) });

        var kinds = PoamCorrections.Evaluate([item], Rows, DateTime.Today).Select(c => c.Kind).ToList();
        Assert.Contains(expected, kinds);
    }

    [Fact]
    public void Corrections_are_switched_off_by_their_rule()
    {
        var item = new PoamUpdateItem { Action = PoamUpdateAction.Update, PoamStatus = "Ongoing", SecurityChecks = "V-1001", DevicesAffected = "HOST1", RawSeverity = "High" };
        // The rule is static and shared with the other tests. The finally block restores the
        // defaults even if the assertion fails. The xUnit collection runs these tests one after
        // another, so no other test sees the switched-off rule.
        PoamCorrectionRules.CheckMilestonesPresent = false;
        try { Assert.DoesNotContain(PoamCorrections.Evaluate([item], Rows, DateTime.Today), c => c.Kind == CorrectionKind.MilestoneMissing); }
        finally { PoamCorrectionRules.ResetToDefaults(); }
        Assert.Contains(PoamCorrections.Evaluate([item], Rows, DateTime.Today), c => c.Kind == CorrectionKind.MilestoneMissing);
    }

    [Theory]
    [InlineData("Ongoing", -1, MilestoneUrgency.Expired)]
    [InlineData("Ongoing", 0, MilestoneUrgency.Expiring)]
    [InlineData("Ongoing", 400, MilestoneUrgency.None)]
    [InlineData("Ongoing", null, MilestoneUrgency.NoDate)]
    [InlineData("Completed", -1, MilestoneUrgency.None)]
    public void Milestone_status_classifies_the_last_milestone(string status, int? dueInDays, MilestoneUrgency expected)
    {
        // The initializer needs a date, so null falls back to today. The next line clears it when
        // no date is wanted. A Completed item overdue by a day still gives None.
        var item = new PoamItem { PoamStatus = status, LastMilestoneDate = DateTime.Today.AddDays(dueInDays ?? 0) };
        if (dueInDays is null) item.LastMilestoneDate = null;
        Assert.Equal(expected, PoamMilestoneStatus.Classify(item, DateTime.Today));
    }
}
