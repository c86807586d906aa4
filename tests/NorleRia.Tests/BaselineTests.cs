/*
 * Tests the baseline kit's editor view model through its commands, on .tpln, .xlsx and .csv files
 * written into a temporary folder for each test. Most tests use the program's own editor; the scan
 * tests build a separate editor whose scan providers return fixed lists. Work runs on the UI
 * thread and then waits for the host to settle, and prompts such as file pickers, confirmations
 * and alerts take queued answers in the order they are asked. Because the program's editor holds
 * one document at a time, each open first flushes the pending save. The theories check the static
 * rules directly: format detection, legacy conversion, screening, scan matching and comparing.
 */
using System.Text.Json;
using System.Xml.Linq;
using ClosedXML.Excel;
using Microsoft.Extensions.DependencyInjection;
using VelriLio.Maui.Baseline;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.Services.Compare;
using VelriLio.Maui.Baseline.Services.Import;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.Baseline.Views;

namespace NorleRia.Tests;

/// <summary>
/// The baseline kit as the program registers it (UseBaseline in MauiProgram): its editor view
/// model, driven through its commands on files the tests write.
/// </summary>
[Collection("app")]
public class BaselineTests(AppHost app)
{
    /// <summary>
    /// xUnit builds a new class instance for each test case, so every test writes into its own
    /// folder.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("baseline-").FullName;

    BaselineEditorViewModel Vm => app.Host.Services.GetRequiredService<BaselineEditorViewModel>();

    void Ui(Func<Task> work)
    {
        // The task is awaited to the end and then the host settles, so effects started by the work
        // are visible afterwards.
        app.Host.Ui.Invoke(work).GetAwaiter().GetResult();
        app.Host.WaitIdle(50);
    }

    /// <summary>Waits for work the view model started off the UI thread (workbook reads).</summary>
    void Until(Func<bool> done)
    {
        // The condition is read on the UI thread because it reads view-model state. It gives up
        // after about 10 seconds without failing, so a timeout shows up at the next assertion.
        for (int waited = 0; !app.Host.Ui.Invoke(done).GetAwaiter().GetResult() && waited < 10_000; waited += 50)
            Thread.Sleep(50);
        app.Host.WaitIdle(50);
    }

    void Answer(params string[] answers)
    {
        // Each answer is consumed by the next prompt the program shows, so the order must match
        // the order of prompts.
        foreach (var a in answers) app.Host.Answers.Enqueue(a);
    }

    string Write(string name, string text)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    static BaselineHost Host(string name, string ip, string mac = "", string fqdn = "", params StigEntry[] stigs)
    {
        // Ip, Mac and Fqdn are set on the Info object that the host already has.
        var host = new BaselineHost { Name = name, Info = { Ip = ip, Mac = mac, Fqdn = fqdn } };
        host.Stigs.AddRange(stigs);
        return host;
    }

    /// <summary>
    /// Every test STIG is version 2, release 1, titled with its ID plus " STIG".
    /// </summary>
    static StigEntry Stig(string id) => new() { Id = id, Title = id + " STIG", Version = "2", Release = "1" };

    /// <summary>
    /// Written with the kit's JSON options, so the file is detected as the JSON format.
    /// </summary>
    string SaveTpln(BaselineDocument document, string name = "plan.tpln") =>
        Write(name, JsonSerializer.Serialize(document, BaselineJson.Options));

    /// <summary>Opens <paramref name="document"/> as a .tpln in <paramref name="vm"/>, the way a shell launch does.</summary>
    string Open(BaselineEditorViewModel vm, BaselineDocument document)
    {
        // Every document is saved as plan.tpln, so a later Open in the same test writes over it.
        var path = SaveTpln(document);
        Ui(async () =>
        {
            // The previous document's debounced save is flushed first, so it lands in its own file
            // before this load replaces the document.
            await vm.FlushPendingSaveAsync();
            Assert.True(await vm.LoadFromPathAsync(path));
        });
        return path;
    }

    /// <summary>An editor from the kit's registration, with scans the test hands in through BaselineOptions.</summary>
    static BaselineEditorViewModel WithScans(TestScans scans)
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseBaseline(o =>
        {
            // Both factories ignore their argument and return the same fixed scans.
            o.AcasProviderFactory = _ => scans;
            o.InventoryScanProviderFactory = _ => scans;
        });
        // Its own provider, so the program's BaselineServices locator stays on the program.
        return builder.Services.BuildServiceProvider().GetRequiredService<BaselineEditorViewModel>();
    }

    [Fact]
    public void Legacy_testplan_opens_converts_saves_and_closes()
    {
        // A legacy XML testplan with system info, one host with one STIG, and one exception.
        var path = Write("legacy.tpln", """
            <testplan>
              <systeminfo><systemname>Alpha</systemname></systeminfo>
              <hosts><host name="web01"><hostinfo><ip>10.0.0.5</ip></hostinfo>
                <stig id="RHEL_9" version="2" release="1">RHEL 9 STIG</stig></host></hosts>
              <exceptions><exception id="V-1" type="documented"><comment>ok</comment></exception></exceptions>
            </testplan>
            """);
        var vm = Vm;
        Ui(() => vm.FlushPendingSaveAsync());

        // The file picker, then "Convert" to the legacy prompt, then the completion alert.
        Answer(path, "Convert", "");
        // Open asks for a path, offers to convert the legacy file, then shows an alert, using the
        // three answers above.
        Ui(() => vm.OpenCommand.ExecuteAsync(null));

        Assert.Equal("web01", vm.Document!.Hosts.Single().Name);
        Assert.Equal("Alpha", vm.SysInfoSystemName);
        // After conversion the file is saved as JSON, with the XML kept next to it as a .bak copy,
        // and it goes to the top of the recent list.
        Assert.False(vm.IsLegacyFile);
        Assert.Equal(BaselineFileFormat.Json, BaselineFormatDetector.Detect(path));
        Assert.True(File.Exists(path + ".bak"));
        Assert.Equal(path, vm.RecentFiles[0]);

        // An edit is saved by the debounced autosave.
        Ui(() => { vm.AddException(new ExceptionEntry { Id = "V-2", Type = "documented" }); return Task.CompletedTask; });
        Assert.True(vm.IsDirty);
        Thread.Sleep(1000);
        app.Host.WaitIdle(100);
        Assert.False(vm.IsDirty);
        Assert.Contains("V-2", File.ReadAllText(path));

        var created = Path.Combine(_dir, "new.tpln");
        // The picker's answer is the path that NewCommand creates, writes and makes current.
        Answer(created);
        Ui(() => vm.NewCommand.ExecuteAsync(null));
        Assert.Equal(created, vm.CurrentFilePath);
        Assert.Empty(vm.Document!.Hosts);
        Assert.True(File.Exists(created));

        // An edit closed before the autosave's delay is written, not lost.
        Ui(() => { vm.AddException(new ExceptionEntry { Id = "V-3", Type = "documented" }); vm.CloseCommand.Execute(null); return Task.CompletedTask; });
        Assert.False(vm.HasDocument);
        Assert.Null(vm.Document);
        Assert.Contains("V-3", File.ReadAllText(created));
    }

    [Fact]
    public void Hosts_are_added_cloned_updated_and_removed()
    {
        var vm = Vm;
        var doc = new BaselineDocument();
        // web01 has a STIG plus the ACAS entry, so its clone is expected to have two entries.
        doc.Hosts.Add(Host("web01", "10.0.0.5", stigs: [Stig("RHEL_9"), BaselineOperations.CreateAcasEntry()]));
        Open(vm, doc);

        Ui(() =>
        {
            vm.OpenAddHostCommand.Execute(null);
            vm.AddHostPopup!.Hostname = "db01";
            vm.AddHostPopup.Ip = "10.0.0.6";
            // The popup closes after a successful add, and the new host is given an ACAS entry.
            return vm.AddHostPopup.AddCommand.ExecuteAsync(null);
        });
        Assert.Null(vm.AddHostPopup);
        Assert.True(vm.Document!.FindHost("db01")!.HasAcas());

        Ui(async () =>
        {
            // CloneHost and OpenUpdate both act on the selected rows, so a row is selected first
            // each time.
            vm.SelectedRows.Add(vm.Rows.First(r => r.Host.Name == "web01"));
            await vm.CloneHostCommand.ExecuteAsync(null);
            vm.CloneHost!.Hostname = "web02";
            await vm.CloneHost.CloneCommand.ExecuteAsync(null);
        });
        Assert.Equal(2, vm.Document.FindHost("web02")!.Stigs.Count);

        Ui(async () =>
        {
            vm.SelectedRows.Add(vm.Rows.First(r => r.Host.Name == "web01"));
            await vm.OpenUpdateCommand.ExecuteAsync(null);
            // Only the OS field of the update dialog is edited before it is applied.
            var os = vm.UpdateSelection!.Fields.First(f => f.Field == BaselineField.Os);
            os.TextValue = "Linux";
            await vm.UpdateSelection.ApplyHostInfoCommand.ExecuteAsync(null);
        });
        Assert.Equal("Linux", vm.Document.FindHost("web01")!.Info.Os);

        Ui(() =>
        {
            // Opening the drawer from a host summary shows that host, and closing it clears
            // HostDrawer.
            vm.OpenHostSummaryDrawerCommand.Execute(vm.HostSummaries.First(s => s.Host.Name == "db01"));
            Assert.Equal("db01", vm.HostDrawer!.Host.Name);
            vm.HostDrawer.CloseCommand.Execute(null);
            return Task.CompletedTask;
        });
        Assert.Null(vm.HostDrawer);

        // "Yes" confirms the removal; web01 and db01 remain, giving a count of 2.
        Answer("Yes");
        Ui(() =>
        {
            vm.SelectedHostSummaries.Add(vm.HostSummaries.First(s => s.Host.Name == "web02"));
            return vm.RemoveSelectedHostListHostsCommand.ExecuteAsync(null);
        });
        Assert.Null(vm.Document.FindHost("web02"));
        Assert.Equal(2, vm.HostCount);
    }

    [Fact]
    public void Acas_sync_adds_scanned_hosts_and_backfills_host_info()
    {
        // web01 matches the baseline host but brings an FQDN and an OS the baseline lacks; app01
        // is not in the baseline at all.
        var scans = new TestScans
        {
            Hosts =
            [
                new AcasScannedHost { Hostname = "web01", Ip = "10.0.0.5", Fqdn = "web01.example.mil", Os = "Linux" },
                new AcasScannedHost { Hostname = "app01", Ip = "10.0.0.9", Mac = "00:50:56:aa:bb:cc", Credentialed = true },
            ],
        };
        var vm = WithScans(scans);
        var doc = new BaselineDocument();
        doc.Hosts.Add(Host("web01", "10.0.0.5", stigs: Stig("RHEL_9")));
        doc.Hosts.Add(Host("old01", "10.0.0.7"));
        Open(vm, doc);

        // Loading compares the document with the scans: app01 is scanned but not in the baseline,
        // web01 has mismatched info, and old01 has no scan.
        Assert.True(vm.AcasConnected);
        Assert.Equal(1, vm.ScannedNotInBaselineCount);
        Assert.Equal(1, vm.HostInfoMismatchCount);
        Assert.Equal(1, vm.HostsNotInScansCount);

        Ui(() => vm.OpenScanAddCandidatesCommand.ExecuteAsync(null));
        var popup = vm.AcasSyncPopup!;
        Assert.Equal("app01", popup.Adds.Single().Hostname);
        // The updates offered are web01's FQDN and OS, in that order.
        Assert.Equal(["FQDN", "OS"], popup.Updates.Select(u => u.Candidate.Field));

        // Applying adds app01 with its scanned MAC and an ACAS entry, fills in web01's FQDN, and
        // clears both counts.
        Ui(() => { popup.ApplyCommand.Execute(null); return Task.CompletedTask; });
        Assert.Null(vm.AcasSyncPopup);
        var added = vm.Document!.FindHost("app01")!;
        Assert.True(added.HasAcas());
        Assert.Equal("00:50:56:aa:bb:cc", added.Info.Mac);
        Assert.Equal("web01.example.mil", vm.Document.FindHost("web01")!.Info.Fqdn);
        Assert.Equal(0, vm.ScannedNotInBaselineCount);
        Assert.Equal(0, vm.HostInfoMismatchCount);
    }

    [Fact]
    public void Software_and_ports_follow_the_scans()
    {
        // Two scanned software items and one port, none of them yet in the document.
        var scans = new TestScans
        {
            Software = [new ScannedSoftwareItem("Notepad++", "8.6"), new ScannedSoftwareItem("7-Zip", "23.01")],
            Ports = [new ScannedPortItem("443", "TCP", "https")],
        };
        var vm = WithScans(scans);
        var doc = new BaselineDocument();
        // OldApp is marked as found by a scan but is absent from the scans, which raises the
        // remove flag.
        doc.SoftwareList.Add(new SoftwareListEntry { Software = "OldApp", IdentifiedByScan = true });
        Open(vm, doc);
        Assert.True(vm.ShowScanReviewButtons);
        Assert.Equal("2 new in scans", vm.SoftwareAddFlagText);
        Assert.True(vm.SoftwareRemoveFlagVisible);

        Ui(() =>
        {
            // Three review popups are applied in turn: add the two scanned programs, mark OldApp
            // removed, and add the port.
            vm.AddSoftwareFromScanCommand.Execute(null);
            Assert.Equal(2, vm.ScanReviewPopup.Items.Count);
            vm.ScanReviewPopup.ApplyCommand.Execute(null);
            vm.RemoveSoftwareFromScanCommand.Execute(null);
            vm.ScanReviewPopup.ApplyCommand.Execute(null);
            vm.AddPortsFromScanCommand.Execute(null);
            vm.ScanReviewPopup.ApplyCommand.Execute(null);
            return Task.CompletedTask;
        });
        // Three entries are left, not two: OldApp stays in the list with DateRemoved set instead
        // of being deleted.
        Assert.Equal(3, vm.Document!.SoftwareList.Count);
        Assert.NotNull(vm.Document.SoftwareList.Single(e => e.Software == "OldApp").DateRemoved);
        Assert.True(vm.SoftwareItems.Single(i => i.Entry.Software == "OldApp").IsRemoved);
        Assert.Equal("https", vm.Document.PortsList.Single().Service);
        Assert.False(vm.SoftwareAddFlagVisible || vm.PortAddFlagVisible);

        Ui(() =>
        {
            vm.SelectedSoftware.Add(vm.SoftwareItems.First(i => i.Entry.Software == "7-Zip"));
            vm.OpenSoftwareUpdateCommand.Execute(null);
            // The bulk update writes only fields whose Apply box is ticked, so both the value and
            // Apply are set.
            var purpose = vm.ListBulkUpdate!.Fields.First(f => f.Key == "purpose");
            purpose.TextValue = "Archives";
            purpose.Apply = true;
            vm.ListBulkUpdate.ApplyChangesCommand.Execute(null);
            // Toggling OldApp again clears its DateRemoved.
            vm.ToggleSoftwareRemovedCommand.Execute(vm.SoftwareItems.First(i => i.Entry.Software == "OldApp"));
            return Task.CompletedTask;
        });
        Assert.Equal("Archives", vm.Document.SoftwareList.Single(e => e.Software == "7-Zip").Purpose);
        Assert.Null(vm.Document.SoftwareList.Single(e => e.Software == "OldApp").DateRemoved);
    }

    [Fact]
    public void Exceptions_are_added_edited_and_deleted()
    {
        var vm = Vm;
        Open(vm, new BaselineDocument());

        Ui(() =>
        {
            vm.OpenAddExceptionCommand.Execute(null);
            // The IDs are split on commas and semicolons, with spaces trimmed, giving three
            // exceptions that share one type.
            vm.NewExceptionIds = "V-100, V-200;V-300";
            vm.NewExceptionTypeDisplay = "False Positive";
            vm.ConfirmAddExceptionCommand.Execute(null);
            vm.OpenExceptionEditorCommand.Execute(vm.Exceptions.First(e => e.Id == "V-100"));
            vm.ExceptionEditorComment = "Vendor confirmed";
            // Closing the editor keeps the comment typed into it.
            vm.CloseExceptionEditorCommand.Execute(null);
            return Task.CompletedTask;
        });
        Assert.Equal(3, vm.ExceptionCount);
        Assert.All(vm.Document!.Exceptions, e => Assert.Equal("falsepositive", e.Type));
        Assert.Equal("Vendor confirmed", vm.Document.FindException("V-100")!.Comment);

        // Each delete asks for confirmation, so a "Delete" answer is queued before each one: first
        // V-100 alone, then the remaining two together.
        Answer("Delete");
        Ui(() =>
        {
            vm.OpenExceptionEditorCommand.Execute(vm.Exceptions.First(e => e.Id == "V-100"));
            return vm.DeleteExceptionCommand.ExecuteAsync(null);
        });
        Answer("Delete");
        Ui(() =>
        {
            foreach (var e in vm.Exceptions) vm.SelectedExceptions.Add(e);
            return vm.DeleteSelectedExceptionsCommand.ExecuteAsync(null);
        });
        Assert.Empty(vm.Document.Exceptions);
    }

    [Fact]
    public void System_info_edits_reach_the_document_and_oscal_imports()
    {
        var vm = Vm;
        Open(vm, new BaselineDocument());
        // Setting the view-model property writes straight through to the document's system info.
        Ui(() => { vm.SysInfoAcronym = "ALP"; return Task.CompletedTask; });
        Assert.Equal("ALP", vm.Document!.SystemInfo.Acronym);

        // A minimal OSCAL system security plan JSON: the system name, a description, and a
        // DisplaySystemId prop.
        var ssp = Write("ssp.json", """
            {"system-security-plan":{"system-characteristics":{"system-name":"Beta","description":"Test system",
              "props":[{"name":"DisplaySystemId","value":"4321"}]}}}
            """);
        Answer(ssp);
        Ui(() => vm.ImportOscalCommand.ExecuteAsync(null));
        Assert.Equal("Beta", vm.Document.SystemInfo.SystemName);
        // The DisplaySystemId prop is imported as the eMASS ID, and the import leaves the document
        // dirty.
        Assert.Equal("4321", vm.Document.SystemInfo.EmassId);
        Assert.Equal("Beta", vm.SysInfoSystemName);
        Assert.True(vm.IsDirty);
    }

    [Fact]
    public void Workbooks_export_through_the_save_dialog()
    {
        var vm = Vm;
        var doc = new BaselineDocument { SystemInfo = { SystemName = "Alpha" } };
        doc.Hosts.Add(Host("web01", "10.0.0.5", stigs: Stig("RHEL_9")));
        doc.SoftwareList.Add(new SoftwareListEntry { Software = "7-Zip", Version = "23.01", OnSoftwareList = true });
        Open(vm, doc);

        // Three save dialogs, answered in the order the export commands below ask for them.
        string workbook = Path.Combine(_dir, "baseline.xlsx"), hardware = Path.Combine(_dir, "hw.xlsx"), software = Path.Combine(_dir, "sw.xlsx");
        Answer(workbook, hardware, software);
        Ui(async () =>
        {
            await vm.ExportWorkbookCommand.ExecuteAsync(null);
            await vm.ExportEmassHardwareCommand.ExecuteAsync(null);
            await vm.ExportEmassSoftwareCommand.ExecuteAsync(null);
        });

        using (var book = new XLWorkbook(workbook))
            Assert.Contains(book.Worksheet("Host List").CellsUsed(), c => c.GetString() == "web01");
        using (var book = new XLWorkbook(hardware))
            Assert.Contains(book.Worksheets.First().CellsUsed(), c => c.GetString() == "web01");
        using (var book = new XLWorkbook(software))
        {
            var sheet = book.Worksheet("Software");
            // The Software sheet's header is row 7 and data starts on row 8, with name in column 4
            // and version in column 5.
            Assert.Equal("Software Name", sheet.Cell(7, 4).GetString());
            // Every column of the header row has its template name, none a table's "ColumnN".
            Assert.DoesNotContain(sheet.Range(7, 1, 7, 34).Cells(), c => c.GetString().Length == 0 || c.GetString().StartsWith("Column"));
            Assert.Equal("7-Zip", sheet.Cell(8, 4).GetString());
            Assert.Equal("23.01", sheet.Cell(8, 5).GetString());
        }
    }

    [Fact]
    public void Hosts_import_from_excel_and_compare_with_a_csv()
    {
        var vm = Vm;
        var doc = new BaselineDocument();
        doc.Hosts.Add(Host("web01", "10.0.0.5"));
        Open(vm, doc);

        var xlsx = Path.Combine(_dir, "hosts.xlsx");
        using (var book = new XLWorkbook())
        {
            var sheet = book.AddWorksheet("Hosts");
            // Row 1 holds the header names; db02 has no OS cell.
            sheet.Cell(1, 1).Value = "Hostname"; sheet.Cell(1, 2).Value = "IP Address"; sheet.Cell(1, 3).Value = "OS";
            sheet.Cell(2, 1).Value = "db01"; sheet.Cell(2, 2).Value = "10.0.0.6"; sheet.Cell(2, 3).Value = "Windows";
            sheet.Cell(3, 1).Value = "db02"; sheet.Cell(3, 2).Value = "10.0.0.8";
            book.SaveAs(xlsx);
        }
        Answer(xlsx);
        Ui(() => vm.OpenExcelImportCommand.ExecuteAsync(null));
        // The workbook is read off the UI thread, so the test waits for the popup's status to
        // report data rows.
        Until(() => vm.ExcelImportPopup!.StatusMessage.Contains("data row"));
        Assert.Equal("Hosts", vm.ExcelImportPopup!.SelectedWorksheet);
        Ui(() => { vm.ExcelImportPopup.ImportCommand.Execute(null); return Task.CompletedTask; });
        Assert.Null(vm.ExcelImportPopup);
        Assert.Equal("Windows", vm.Document!.FindHost("db01")!.Info.Os);
        // Three hosts: web01 plus the two imported rows.
        Assert.Equal(3, vm.HostCount);

        // web01 differs in IP, db01 agrees, new01 exists only in the file, and db02 only in the
        // baseline.
        var csv = Write("compare.csv", "Hostname,IP\nweb01,10.0.0.99\ndb01,10.0.0.6\nnew01,10.1.1.1\n");
        Answer(csv);
        Ui(() => vm.OpenCompareCommand.ExecuteAsync(null));
        // Column mapping is filled in after the file is read; a first row with an index of 0 or
        // more shows the mapping is ready.
        Until(() => vm.ComparePopup.MappingRows[0].SelectedColumnIndex >= 0);
        Ui(() => { vm.ComparePopup.CompareCommand.Execute(null); return Task.CompletedTask; });
        var outcomes = vm.ComparePopup.Results.ToDictionary(r => r.DisplayName, r => r.Outcome);
        Assert.Equal("Differs", outcomes["web01"]);
        Assert.Equal("Agrees", outcomes["db01"]);
        Assert.Equal("Only in file", outcomes["new01"]);
        Assert.Equal("Only in baseline", outcomes["db02"]);
    }

    [Fact]
    public void Scan_history_is_kept_in_the_baseline()
    {
        var vm = Vm;
        // The handlers are detached in finally because the editor belongs to the program and
        // outlives this test.
        int documentChanged = 0, historyChanged = 0;
        EventHandler onDocument = (_, _) => documentChanged++, onHistory = (_, _) => historyChanged++;
        vm.DocumentChanged += onDocument;
        vm.ScanHistoryChanged += onHistory;
        try
        {
            var path = Open(vm, new BaselineDocument());
            // Opening a document raises DocumentChanged once.
            Assert.Equal(1, documentChanged);

            Ui(() =>
            {
                // A scan-history update raises ScanHistoryChanged, but not DocumentChanged (the
                // count stays 1), and the flushed save writes the scan into the file.
                Assert.True(vm.UpdateScanHistory(h => h.Scans.Add(new RecordedScan { Id = "scan-1", FileName = "a.nessus" })));
                return vm.FlushPendingSaveAsync();
            });
            Assert.Equal(1, historyChanged);
            Assert.Equal(1, documentChanged);
            Assert.Contains("scan-1", File.ReadAllText(path));
        }
        finally
        {
            vm.DocumentChanged -= onDocument;
            vm.ScanHistoryChanged -= onHistory;
        }
    }

    [Fact]
    public void Service_locator_serves_the_programs_editor()
    {
        // The static locator must hand out the same editor instance that the program's container
        // resolves.
        Assert.Same(Vm, BaselineServices.GetService<BaselineEditorViewModel>());
        Assert.IsType<BaselineFileService>(BaselineServices.GetService<IBaselineFileService>());
        // The route's page, bound to the same editor.
        var page = app.Run(() => app.Host.Services.GetRequiredService<BaselinePage>());
        Assert.Same(Vm, page.BindingContext);
    }

    // ---- rules ----

    [Theory]
    [InlineData("{ \"schemaVersion\": 4 }", BaselineFileFormat.Json)]
    [InlineData("\n  <testplan/>", BaselineFileFormat.LegacyXml)]
    [InlineData("\uFEFF<?xml version=\"1.0\"?><testplan/>", BaselineFileFormat.LegacyXml)]
    [InlineData("hosts: web01", BaselineFileFormat.Unknown)]
    [InlineData("   ", BaselineFileFormat.Unknown)]
    public void Format_is_told_by_the_first_character(string text, BaselineFileFormat expected) =>
        Assert.Equal(expected, BaselineFormatDetector.Detect(Write("f.tpln", text)));

    /// <summary>
    /// First case: every attribute is copied and "true" becomes True. Second case: the title is
    /// trimmed, missing attributes come out empty, and a webordb value that is not a boolean gives
    /// False.
    /// </summary>
    [Theory]
    [InlineData("<stig id=\"IIS\" version=\"2\" release=\"3\" webordb=\"true\" site=\"Default\" instance=\"1\">IIS 10</stig>", "IIS|IIS 10|2|3|True|Default|1")]
    [InlineData("<stig id=\"RHEL_9\" webordb=\"maybe\"> RHEL 9 </stig>", "RHEL_9|RHEL 9|||False||")]
    public void Legacy_stig_elements_convert_to_batteries(string stigXml, string expected)
    {
        // The STIG element is wrapped in the smallest testplan that has one host.
        var doc = TplnXmlConverter.Convert(XDocument.Parse($"<testplan><hosts><host name=\"h\">{stigXml}</host></hosts></testplan>"));
        var s = doc.Hosts.Single().Stigs.Single();
        Assert.Equal(expected, string.Join("|", s.Id, s.Title, s.Version, s.Release, s.WebOrDb, s.Site, s.Instance));
    }

    [Theory]
    [InlineData("<baseline/>")]
    [InlineData("<testplan")]
    public void Files_that_are_no_testplan_are_refused(string xml)
    {
        // Both a root other than testplan and XML that fails to parse must make LoadAsync throw
        // BaselineFileException.
        var path = Write("bad.tpln", xml);
        Assert.Throws<BaselineFileException>(() => new BaselineFileService().LoadAsync(path).GetAwaiter().GetResult());
    }

    /// <summary>
    /// An FQDN-style hostname, loopback and link-local addresses, and an all-zero MAC each raise
    /// one concern, and an uncredentialed scan is PoorlyScanned. A hostname equal to its IP with
    /// null scan flags raises none.
    /// </summary>
    [Theory]
    [InlineData("web01.example.mil", "10.0.0.5", "", true, true, "FqdnHostname")]
    [InlineData("web01", "127.0.0.1", "", true, true, "UntrustworthyAddressing")]
    [InlineData("web01", "169.254.10.1", "", true, true, "UntrustworthyAddressing")]
    [InlineData("web01", "10.0.0.5", "00:00:00:00:00:00", true, true, "UntrustworthyAddressing")]
    [InlineData("web01", "10.0.0.5", "00:50:56:aa:bb:cc", false, true, "PoorlyScanned")]
    [InlineData("10.0.0.5", "10.0.0.5", "00:50:56:aa:bb:cc", null, null, "")]
    public void Scanned_hosts_are_screened_before_adding(string hostname, string ip, string mac, bool? credentialed, bool? good, string expected)
    {
        // The concerns are joined with commas, so an empty string means no concerns.
        var concerns = AcasAddScreening.Screen(new AcasScannedHost { Hostname = hostname, Ip = ip, Mac = mac, Credentialed = credentialed, GoodStatus = good });
        Assert.Equal(expected, string.Join(",", concerns));
    }

    /// <summary>
    /// An empty expectation means no scan was found; otherwise it is the match value returned. Rows
    /// show a MAC matching in a different case and separator form, no match when MAC matching is
    /// off and the IP differs, a case-insensitive name match, and no match when the OS is required
    /// and differs.
    /// </summary>
    [Theory]
    [InlineData("aa-bb-cc-dd-ee-ff", "10.0.0.5", "other", "Windows Server 2019", true, true, false, "Yes")]
    [InlineData("aa-bb-cc-dd-ee-ff", "10.9.9.9", "other", "Windows Server 2019", false, true, false, "")]
    [InlineData("", "10.0.0.5", "other", "Windows 2019 Server", true, true, false, "No")]
    [InlineData("", "10.0.0.5", "other", "Windows Server 2019", true, false, false, "")]
    [InlineData("", "", "WEB01", "Windows Server 2019", true, true, false, "No")]
    [InlineData("AA:BB:CC:DD:EE:FF", "10.0.0.5", "web01", "RHEL 9", true, true, true, "")]
    public void Hosts_find_their_scan_by_the_match_rules(string mac, string ip, string name, string os, bool onMac, bool onIp, bool requireOs, string expected)
    {
        // The same single scan is used in every case; only the baseline host and the rules change.
        var scan = new AcasScannedHost { Hostname = "web01", Ip = "10.0.0.5", Mac = "AA:BB:CC:DD:EE:FF", Os = "Windows Server 2019" };
        var host = new BaselineHost { Name = name, Info = { Mac = mac, Ip = ip, Os = os } };
        try
        {
            // The match rules are static, so they are reset in finally to keep other tests on the
            // defaults.
            HostMatchRules.MatchOnMac = onMac;
            HostMatchRules.MatchOnIp = onIp;
            HostMatchRules.RequireOsMatch = requireOs;
            var (inScans, match) = AcasSyncOps.GetScanStatus(host, AcasScanIndex.Build([scan]));
            Assert.Equal(expected.Length > 0, inScans);
            Assert.Equal(expected, match);
        }
        finally
        {
            HostMatchRules.ResetToDefaults();
        }
    }

    /// <summary>
    /// An equal IP gives Match and a different one Differs; an empty IP on either side also gives
    /// Match, as the cases show.
    /// </summary>
    [Theory]
    [InlineData("10.0.0.5", "10.0.0.5", "Match")]
    [InlineData("10.0.0.5", "10.0.0.6", "Differs")]
    [InlineData("10.0.0.5", "", "Match")]
    [InlineData("", "10.0.0.6", "Match")]
    public void Compare_outcome_follows_changed_fields(string baselineIp, string sourceIp, string expected)
    {
        var doc = new BaselineDocument();
        doc.Hosts.Add(Host("web01", baselineIp));
        // One source row with Hostname in column 0 and IP in column 1, matched to baseline hosts
        // by hostname.
        var result = BaselineCompare.Compare(doc, [["web01", sourceIp]],
            new Dictionary<ExcelHostField, int> { [ExcelHostField.Hostname] = 0, [ExcelHostField.Ip] = 1 }, ExcelHostField.Hostname);
        Assert.Equal(expected, result.Rows.Single().Outcome.ToString());
    }

    /// <summary>The loaded scans, as the program's providers hand them to the kit.</summary>
    sealed class TestScans : IAcasDataProvider, IInventoryScanProvider
    {
        /// <summary>
        /// Fixed lists set by each test; the providers return them unchanged on every call.
        /// </summary>
        public IReadOnlyList<AcasScannedHost> Hosts { get; init; } = [];
        public IReadOnlyList<ScannedSoftwareItem> Software { get; init; } = [];
        public IReadOnlyList<ScannedPortItem> Ports { get; init; } = [];

        public Task<IReadOnlyList<AcasScannedHost>> GetScannedHostsAsync(CancellationToken cancellationToken = default) => Task.FromResult(Hosts);
        public IReadOnlyList<ScannedSoftwareItem> GetScannedSoftware() => Software;
        public IReadOnlyList<ScannedPortItem> GetScannedPorts() => Ports;
        /// <summary>
        /// The event accessors do nothing, so the kit never receives change notifications from
        /// these scans.
        /// </summary>
        public event EventHandler? Changed { add { } remove { } }
    }
}
