/*
 * Drives the Ports page, the Software page and the Software list's baseline link through the
 * host's screen commands, over two scans loaded with the app's loader. WithScans loads the weekly
 * scan and the Linux scan, runs a test and then restores the shown page and unloads both files,
 * even when the test fails. Each test also undoes in its own finally block the switches it set
 * (load on startup, grouping mode, listeners, baseline use). File prompts and confirmations are
 * answered by queuing values on app.Host.Answers before the tap that asks. Lists are saved to
 * files and then reopened by building a fresh view model, as a new start would.
 */
using System.Text.Json;
using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using NorleRia.Models;
using NorleRia.ViewModels;
using NorleRia.Views;
using Telerik.Maui.Controls;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;
using BaselineDocument = VelriLio.Maui.Baseline.Models.BaselineDocument;

namespace NorleRia.Tests;

/// <summary>
/// The Ports page (the ports grid and the Ports List) and the Software page, driven through the
/// host's screen over two scans loaded through the program's loader.
/// </summary>
[Collection("app")]
public class PortsSoftwarePageTests(AppHost app)
{
    /// <summary>A second scan: one Linux host with ssh open and its listener.</summary>
    const string Linux = """
        <?xml version="1.0" ?>
        <NessusClientData_v2>
          <Report name="Linux">
            <ReportHost name="10.0.0.3"><HostProperties>
              <tag name="HOST_END">Fri Feb  3 09:00:00 2023</tag>
              <tag name="host-ip">10.0.0.3</tag>
              <tag name="hostname">gamma</tag>
              <tag name="Credentialed_Scan">true</tag>
              <tag name="cpe-0">cpe:/a:openbsd:openssh:8.9</tag>
            </HostProperties>
              <ReportItem port="22" svc_name="ssh" protocol="tcp" severity="0" pluginID="14272" pluginName="Netstat Portscanner (SSH)"/>
              <ReportItem port="22" svc_name="ssh" protocol="tcp" severity="0" pluginID="25221" pluginName="Remote listeners enumeration (Linux / AIX)">
                <plugin_output>Process id   : 812
        Executable   : /usr/sbin/sshd</plugin_output>
              </ReportItem>
            </ReportHost>
          </Report>
        </NessusClientData_v2>
        """;

    /// <summary>
    /// Resolved from the host on each read, so every test uses the same app-wide store and loader.
    /// </summary>
    NessusDataStore Store => app.Host.Services.GetRequiredService<NessusDataStore>();
    NessusXmlLoader Loader => app.Host.Services.GetRequiredService<NessusXmlLoader>();
    /// <summary>
    /// The window's root is a flyout page; its Detail is the page the tests inspect and put back.
    /// </summary>
    FlyoutPage Root => (FlyoutPage)app.Host.Window.Page!;

    /// <summary>
    /// Runs one screen command on the UI thread and returns the screen's text reply.
    /// </summary>
    string Do(string line) => app.Run(() => Screen.Execute(app.Host, line));

    /// <summary>The shown page's element of type <typeparamref name="T"/> that <paramref name="match"/> picks.</summary>
    T On<T>(Func<T, bool> match) => Screen.Walk(Root.Detail).OfType<T>().First(match);

    /// <summary>
    /// Loads both scans, runs <paramref name="test"/> from the root page, then unloads them and
    /// puts the root page back as it was.
    /// </summary>
    void WithScans(Action test)
    {
        string[] paths = [LoadingTests.Write("weekly.nessus", ScanProvidersTests.Scan), LoadingTests.Write("linux.nessus", Linux)];
        foreach (var path in paths)
            LoadingTests.Ui(app, () => Loader.LoadAsync(path, Store));
        // Captured after loading and before the test, so the finally block can put back both the
        // navigation key and the exact detail page.
        var (shown, key) = (Root.Detail, RootNavPage.ShownPageKey);
        try { test(); }
        finally
        {
            app.Run(() =>
            {
                // Showing by key first brings the navigation state back; the saved Detail then
                // replaces whatever page Show set.
                if (key is not null) ((RootNavPage)Root).Show(key);
                return Root.Detail = shown;
            });
            // Unloads both files even when the test failed, so the shared store loses their rows
            // before the next test.
            LoadingTests.Ui(app, () => Loader.UnloadAsync(paths, Store));
        }
    }

    /// <summary>Waits (a few seconds at most) until <paramref name="done"/> holds.</summary>
    void WaitFor(Func<bool> done)
    {
        // Polls up to 200 times at 25 ms, about five seconds, running the check on the UI thread;
        // it does not assert, so a timeout shows up in the assertions that follow.
        for (var i = 0; i < 200 && !app.Run(done); i++) Thread.Sleep(25);
    }

    /// <summary>
    /// Covers the three grouping modes, the row drawer and the Ports List tab; the finally block
    /// puts the list's startup switch, the mode and the listeners switch back to their defaults.
    /// </summary>
    [Fact]
    public void Ports_page_groups_the_ports_opens_a_row_and_keeps_a_ports_list() => WithScans(() =>
    {
        Do("go Ports");
        var vm = (PortsViewModel)Root.Detail.BindingContext;
        // The view fills in asynchronously after navigation; three rows means one open port on
        // each of the three hosts.
        WaitFor(() => vm.PortsView is { Count: 3 });
        string Grid()
        {
            // Keeps the lines after the grid's marker line and stops at the first line that is
            // neither an "[n]" row nor a " | " header line.
            var lines = Do("show").Split('\n').Select(l => l.Trim()).SkipWhile(l => l != "RadDataGrid #portsGrid").Skip(1);
            return string.Join("\n", lines.TakeWhile(l => l.StartsWith('[') || l.Contains(" | ")));
        }
        // Default mode has one row per host port, in host IP order; a host with no hostname shows
        // its IP, and the OS is blank where none is known.
        Assert.Equal("""
            Host IP | Hostname | OS | Port | Protocol | Service
            [0] 10.0.0.1 | alpha | Microsoft Windows Server 2019 | 3389 | tcp | msrdp
            [1] 10.0.0.2 | 10.0.0.2 |  | 80 | tcp | www
            [2] 10.0.0.3 | gamma |  | 22 | tcp | ssh
            """, Grid());

        // A row opens the drawer with its fields; changing the grouping closes it.
        Do("select portsGrid 2");
        var drawer = On<Border>(b => b.StyleId == "drawerPanel");
        Assert.True(drawer.IsVisible);
        Assert.Equal("gamma — 22/tcp", vm.DrawerTitle);
        Assert.Contains(vm.PortTab.Fields, f => f.Name == "Service" && f.Value == "ssh");

        // Mode 1 groups by port and adds Host Count; the wait keys on that column because the
        // table is rebuilt asynchronously.
        Do("set modePicker 1");
        WaitFor(() => vm.PortsView?.Table?.Columns.Contains("Host Count") == true);
        Assert.False(drawer.IsVisible);
        Assert.Equal("""
            Port | Protocol | Service | Host Count | Hostnames | Host IPs
            [0] 22 | tcp | ssh | 1 | gamma | 10.0.0.3
            [1] 80 | tcp | www | 1 | 10.0.0.2 | 10.0.0.2
            [2] 3389 | tcp | msrdp | 1 | alpha | 10.0.0.1
            """, Grid());
        // Mode 2 groups by host; the page's only Switch turns on listeners, which adds a Listeners
        // column holding the Linux listener output flattened onto one line.
        Do("set modePicker 2");
        WaitFor(() => vm.PortsView?.Table?.Columns.Contains("Port Count") == true);
        app.Run(() => On<Switch>(_ => true).IsToggled = true);
        WaitFor(() => vm.PortsView?.Table?.Columns.Contains("Listeners") == true);
        Assert.Equal("""
            Hostname | Host IP | OS | Port Count | Ports | Protocols | Services | Listeners
            [0] 10.0.0.2 | 10.0.0.2 |  | 1 | 80 | tcp | www |
            [1] alpha | 10.0.0.1 | Microsoft Windows Server 2019 | 1 | 3389 | tcp | msrdp |
            [2] gamma | 10.0.0.3 |  | 1 | 22 | tcp | ssh | Process id : 812 Executable : /usr/sbin/sshd
            """, Grid());

        // The Ports List tab: a new list takes the scans' ports, marks one removed and reopens as a new start would.
        Do("go Ports Ports List");
        var list = (PortsListViewModel)On<PortsListView>(_ => true).BindingContext;
        // A new temporary folder for each run keeps this list file apart from other runs.
        var file = Path.Combine(Directory.CreateTempSubdirectory("norleria-list-").FullName, "ports.json");
        try
        {
            // The queued path answers the New command's file prompt.
            app.Host.Answers.Enqueue(file);
            Do("tap New");
            // Turning load on startup on is what lets the fresh view model below reopen this file.
            app.Run(() => list.LoadOnStartup = true);
            Assert.Equal("3 new in scans", list.AddFlagText);
            // The queued "Add" answers the review prompt of Add from Scan.
            app.Host.Answers.Enqueue("Add");
            Do("tap Add from Scan");
            Assert.Equal(["22/tcp ssh", "3389/tcp msrdp", "80/tcp www"], list.Entries.Select(e => $"{e.Ports}/{e.Protocol} {e.Service}").Order());
            Assert.Equal("gamma", list.Entries.Single(e => e.Ports == "22").HostnamesDisplay);
            Assert.False(list.AddFlagVisible);

            Do("select RadDataGrid 0");
            Assert.Same(list.Entries[0], list.SelectedEntry);
            // Mark Removed stamps today's date on the selected first entry, as the check on the
            // reloaded list shows.
            Do("tap Mark Removed");
            // The toolbar's Update changes the checked entries.
            app.Run(() => { list.SelectedEntries.Add(list.Entries[1]); return 0; });
            Do("tap Update");
            app.Run(() => list.BulkUpdate!.Fields.Single(f => f.Key == "comments").TextValue = "Reviewed");
            Do("tap Apply");
            Assert.Equal(["Reviewed", "Reviewed", ""], list.Entries.Select(e => e.Comments));

            // A view model built from the same services reads the saved file, which shows that
            // each edit was written out.
            var reloaded = app.Run(() => ActivatorUtilities.CreateInstance<PortsListViewModel>(app.Host.Services));
            Assert.Equal(file, reloaded.CurrentFile);
            Assert.Equal(list.Entries.Select(e => $"{e.Ports}|{e.Comments}|{e.DateRemoved}"), reloaded.Entries.Select(e => $"{e.Ports}|{e.Comments}|{e.DateRemoved}"));
            Assert.Equal(DateTime.Today, reloaded.Entries[0].DateRemoved);
        }
        finally
        {
            // Resets all three values in one tuple assignment on the UI thread.
            app.Run(() => (list.LoadOnStartup, vm.ModeIndex, vm.ShowListener) = (false, 0, false));
        }
    });

    [Fact]
    public void Software_page_adds_from_scan_and_by_hand_updates_marks_removed_and_reloads() => WithScans(() =>
    {
        Do("go Software");
        // This page's view model is bound on its content, not on the page itself.
        var vm = (SoftwareListViewModel)((ContentPage)Root.Detail).Content.BindingContext;
        var file = Path.Combine(Directory.CreateTempSubdirectory("norleria-list-").FullName, "software.json");
        try
        {
            // A file that is not a list says so.
            app.Host.Answers.Enqueue(LoadingTests.Write("wrong.json", "not json"));
            // Loading a file that is not JSON leaves a message naming the file instead of
            // throwing.
            Do("tap Load");
            Assert.Contains("Could not read wrong.json", Do("show"));
            app.Host.Answers.Enqueue(file);
            Do("tap New List");
            Assert.Equal(file, vm.CurrentFile);
            app.Run(() => vm.LoadOnStartup = true);

            // The flag counts the scanned software the list lacks; tapping it reviews and adds them.
            app.Host.Answers.Enqueue("Add");
            // The flag's button text carries the count: two scanned programs are missing from the
            // new, empty list.
            Do("tap 2 new in scans");
            Assert.Equal(["7-Zip", "Openbsd OpenSSH"], vm.Entries.Select(e => e.Software).Order());
            Assert.All(vm.Entries, e => Assert.True(e.IdentifiedByScan));
            Assert.Equal(["alpha", "gamma"], vm.Entries.OrderBy(e => e.Software).Select(e => e.HostnamesDisplay));
            // Each row reads its software, version and vendor.
            Assert.Contains("Label \"7-Zip\"\nLabel \"23.01\"\nLabel", string.Join("\n", Do("show").Split('\n').Select(l => l.Trim())));

            // A row by hand opens in the drawer; its name is typed there, then it is marked removed.
            Do("tap Add Row");
            Assert.True(vm.DrawerOpen);
            // Setting the drawer entry's Text is what gives the new row its name.
            app.Run(() => On<Entry>(e => e.Placeholder == "Software").Text = "Notepad++");
            Do("tap Mark removed");
            Do("tap Close");
            var added = vm.Entries.Single(e => e.Software == "Notepad++");
            // A hand-added row is not marked as found by scan, and Mark removed stamped today's
            // date.
            Assert.Equal((false, DateTime.Today), (added.IdentifiedByScan, added.DateRemoved));

            // Bulk update on the checked entries sets the fields whose Apply is checked.
            app.Run(() => { foreach (var e in vm.Entries.Where(e => e.IdentifiedByScan)) vm.SelectedEntries.Add(e); return 0; });
            Do("tap Bulk Update");
            app.Run(() => vm.BulkUpdate!.Fields.Single(f => f.Key == "purpose").TextValue = "Admin tools");
            Do("tap Apply");
            // Apply closes the bulk update panel.
            Assert.False(vm.BulkUpdateOpen);

            // Every edit was saved; a new start opens the list again from the file.
            var reloaded = app.Run(() => ActivatorUtilities.CreateInstance<SoftwareListViewModel>(app.Host.Services));
            Assert.Equal(file, reloaded.CurrentFile);
            // Rows are compared as sorted strings with the date in short form, since only the day
            // is stamped.
            Assert.Equal(
                ["7-Zip|Admin tools|", "Notepad++||" + DateTime.Today.ToString("d"), "Openbsd OpenSSH|Admin tools|"],
                reloaded.Entries.Select(e => $"{e.Software}|{e.Purpose}|{e.DateRemoved?.ToString("d")}").Order());
            // With both scanned programs now listed, the flag is hidden.
            Assert.False(reloaded.AddFlagVisible);
        }
        finally
        {
            app.Run(() => vm.LoadOnStartup = false);
        }
    });

    /// <summary>
    /// Links the Software list to a baseline file and checks that edits made on the list are saved
    /// into that file; the finally block unlinks it and closes the baseline.
    /// </summary>
    [Fact]
    public void Use_Baseline_edits_the_open_baselines_list_and_the_baseline_saves_it()
    {
        var baseline = app.Host.Services.GetRequiredService<BaselineEditorViewModel>();
        // Two entries, and only the second has a vendor, so the vendor picker has one choice to
        // offer.
        var doc = new BaselineDocument { SoftwareList = [new() { Software = "7-Zip", Version = "23.01" }, new() { Software = "7-Zip Extra", Version = "23.01", SoftwareVendor = "Igor Pavlov" }] };
        var path = LoadingTests.Write("list.tpln", JsonSerializer.Serialize(doc, BaselineJson.Options));
        var shown = Root.Detail;
        Do("go Software");
        var vm = (SoftwareListViewModel)((ContentPage)Root.Detail).Content.BindingContext;
        LoadingTests.Ui(app, async () =>
        {
            // Any pending save from earlier work is written before a new baseline is loaded over
            // it.
            await baseline.FlushPendingSaveAsync();
            Assert.True(await baseline.LoadFromPathAsync(path));
        });
        try
        {
            Do("set \"Use baseline\" true");
            // Turning Use baseline on replaces the shown entries with the baseline's list, in its
            // order.
            Assert.Equal(["7-Zip 23.01", "7-Zip Extra 23.01"], vm.Entries.Select(e => $"{e.Software} {e.Version}"));
            // The drawer's vendor picker offers the baseline's vendors; the one chosen is saved.
            Do("select CollectionView 0");
            Assert.Contains("[0] Igor Pavlov", Do("show"));
            Do("set \"Software Vendor\" \"Igor Pavlov\"");
            app.Run(() => vm.Entries[0].Purpose = "Archiving");
            // Flushing writes the pending save now, so the file can be read back at once.
            LoadingTests.Ui(app, baseline.FlushPendingSaveAsync);
            var saved = JsonSerializer.Deserialize<BaselineDocument>(File.ReadAllText(path), BaselineJson.Options)!;
            Assert.Equal(("Archiving", "Igor Pavlov"), (saved.SoftwareList[0].Purpose, saved.SoftwareList[0].SoftwareVendor));
        }
        finally
        {
            // Turns baseline use off, closes the baseline and restores the detail page in a single
            // UI-thread call.
            app.Run(() => { vm.UseBaseline = false; baseline.CloseCommand.Execute(null); return Root.Detail = shown; });
        }
    }

    /// <summary>An entry with a blank name is asked about as "this entry", and deleted on Yes.</summary>
    [Theory]
    [InlineData("Notepad++", "Permanently delete Notepad++ from the list?")]
    [InlineData("", "Permanently delete this entry from the list?")]
    [InlineData(null, "Permanently delete this entry from the list?")]
    public void Deleting_an_entry_names_it_or_falls_back_for_a_blank_name(string? name, string question)
    {
        var dialogs = new Dialogs();
        // The view model is built with this Dialogs, which answers Yes and records the question it
        // was asked.
        var vm = app.Run(() => ActivatorUtilities.CreateInstance<SoftwareListViewModel>(app.Host.Services, dialogs));
        // The null-forgiving name lets the null case reach the saved list file.
        var file = LoadingTests.Write("list.json", JsonSerializer.Serialize(new[] { new SoftwareListEntry { Software = name! } }));
        app.Run(() =>
        {
            vm.LoadFile(file);
            // Opening the entry makes it the selected one that delete acts on.
            return vm.OpenItem(vm.Entries[0]);
        });
        LoadingTests.Ui(app, () => vm.DeleteSelectedCommand.ExecuteAsync(null));
        Assert.Equal(question, dialogs.Asked);
        Assert.Empty(vm.Entries);
        // The deletion is written at once: the file now holds an empty JSON array.
        Assert.Equal("[]", File.ReadAllText(file));
    }

    /// <summary>Answers every confirmation Yes and keeps the last question.</summary>
    sealed class Dialogs : IBaselineDialogService
    {
        /// <summary>
        /// The last confirmation message, or null if nothing has been asked.
        /// </summary>
        public string? Asked { get; private set; }

        /// <summary>
        /// Every confirmation is answered Yes, so the delete always goes ahead.
        /// </summary>
        public Task<bool> ConfirmAsync(string title, string message, string accept = "Yes", string cancel = "No")
        {
            Asked = message;
            return Task.FromResult(true);
        }

        /// <summary>
        /// The remaining prompts return null or complete with nothing, so no file is ever picked or
        /// saved through this class.
        /// </summary>
        public Task ShowAlertAsync(string title, string message) => Task.CompletedTask;
        public Task<string?> PromptAsync(string title, string message, string initialValue = "") => Task.FromResult<string?>(null);
        public Task<string?> PickBaselineFileAsync() => Task.FromResult<string?>(null);
        public Task<string?> PickExcelFileAsync() => Task.FromResult<string?>(null);
        public Task<string?> PickTabularFileAsync() => Task.FromResult<string?>(null);
        public Task<string?> PickOscalFileAsync() => Task.FromResult<string?>(null);
        public Task<string?> SaveFileAsync(string suggestedFileName, Stream content, CancellationToken cancellationToken = default) =>
            Task.FromResult<string?>(null);
    }
}
