/*
 * Runs guided tours by setting the user's loaded scans, Baseline, POA&M and POA&M update aside,
 * swapping in sample copies kept in a sandbox cache folder, and putting the user's work back when
 * the tour ends. LoadCatalogAsync reads the packaged index, which lists tour definitions and
 * sample file names. BeginSessionAsync suspends persistence and unloads the user's scans,
 * recording their paths in settings. The UseSample methods record what was open before through
 * swapped flags and paths, and EndSessionAsync reverses each swap, deletes the sandbox and reloads
 * the recorded scans. RecoverAsync reloads paths still recorded when a tour session did not end.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using NorleRia.DataStores;
using NorleRia.FileLoading;
using NorleRia.Messages;
using NorleRia.Services;
using NorleRia.ViewModels;
using VelriLio.Maui.Baseline;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.DataGridKit;
using VelriLio.Maui.EmassKit;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.EmassKit.ViewModels;
using VelriLio.Maui.EmassKit.Views;
using VelriLio.Tours;
using System.Data;
using System.Text.Json;

namespace NorleRia.Tours;

public sealed class NessviewerTourHost : ITourHost
{
    private const string IndexFile = "Tours/index.json";
    private const string SampleFolder = "Tours/sample/";
    private const string SetAsideKey = "TourSetAside";
    /// <summary>
    /// Column of the Nessus files table that holds each loaded scan's path; LoadedScanPaths returns
    /// an empty list when the table lacks it.
    /// </summary>
    private const string PathColumn = "Filename/Path";

    private readonly DataTableCoordinator _data;
    private readonly ISettingsService _settings;
    private readonly SessionRestoreService _session;
    private readonly NessusLoaderCoordinator _loader;
    /// <summary>
    /// First eight hex digits of a new GUID, fixed per host instance and put into sandbox copy
    /// names, e.g. tag 1a2b3c4d and sample a.nessus give TOUR_1a2b3c4d_a.nessus.
    /// </summary>
    private readonly string _tag = Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Filled by LoadCatalogAsync; until then UseSampleAsync finds no sample and only logs.
    /// </summary>
    private readonly List<string> _samples = [];
    /// <summary>
    /// Each swapped flag is set on the first sample use and cleared on restore; the matching Before
    /// field holds the user's path, or null when nothing or only a sandbox file was open, in which
    /// case restore closes or clears instead of reopening.
    /// </summary>
    private bool _baselineSwapped;
    private string? _baselineBefore;
    private string? _samplePath;
    private const string DefaultSamplePoam = "Kestrel_POAM_Export.xlsx";
    private bool _poamSwapped;
    private string? _poamBefore;
    private bool _updateSwapped;
    private string? _updateBefore;

    private sealed class TourIndex
    {
        public List<string> Tours { get; set; } = [];
        public List<string> Samples { get; set; } = [];
    }

    public NessviewerTourHost(
        DataTableCoordinator data,
        ISettingsService settings,
        SessionRestoreService session)
    {
        _data = data;
        _settings = settings;
        _session = session;
        _loader = new NessusLoaderCoordinator(data.Nessus, data);
    }

    public static string SandboxFolder =>
        Path.Combine(FileSystem.CacheDirectory, "TourSandbox");

    /// <summary>
    /// Case-insensitive prefix test against the sandbox folder; null gives false.
    /// </summary>
    public static bool IsSandboxPath(string? path) =>
        path != null && path.StartsWith(SandboxFolder, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Any exception while reading or parsing keeps the tours parsed so far and returns them; a
    /// definition that Parse turns into null is skipped. The sample list is replaced on each call.
    /// </summary>
    public async Task<TourCatalog> LoadCatalogAsync()
    {
        List<TourDefinition> tours = [];
        try
        {
            TourIndex? index = JsonSerializer.Deserialize<TourIndex>(
                await ReadPackageTextAsync(IndexFile),
                TourCatalog.JsonOptions);
            _samples.Clear();
            _samples.AddRange(index?.Samples ?? []);
            foreach (string file in index?.Tours ?? [])
            {
                TourDefinition? tour = TourCatalog.Parse(
                    await ReadPackageTextAsync($"Tours/{file}"),
                    file,
                    m => Log(m));
                if (tour != null) tours.Add(tour);
            }
        }
        catch (Exception ex)
        {
            Log("Tours could not be read", ex);
        }
        return new TourCatalog(tours);
    }

    private static async Task<string> ReadPackageTextAsync(string path)
    {
        await using Stream stream = await FileSystem.OpenAppPackageFileAsync(path);
        using StreamReader reader = new(stream);
        return await reader.ReadToEndAsync();
    }

    public Task DispatchAsync(Func<Task> work) => MainThread.InvokeOnMainThreadAsync(work);

    public async Task NavigateAsync(string page)
    {
        WeakReferenceMessenger.Default.Send(new NavigateToPageMessage(page));
        // The fixed 150 ms pause lets the navigation message be handled before the caller goes on;
        // nothing here confirms the page appeared.
        await Task.Delay(150);
    }

    /// <summary>
    /// Polls every 100 ms while the elapsed count is at most timeoutMs, so 1000 gives checks at 0
    /// through 1000 and 250 gives checks at 0, 100 and 200; a negative timeout returns false at
    /// once. At 0, 500, 1000 and so on it also tries to adopt automation ids and checks again if
    /// that succeeded.
    /// </summary>
    public async Task<bool> WaitForTargetAsync(IReadOnlyList<string> targets, int timeoutMs)
    {
        int waited = 0;
        while (waited <= timeoutMs)
        {
            if (TourTarget.Find(targets) != null) return true;
            if (waited % 500 == 0 && TourTarget.AdoptAutomationIds(targets))
            {
                if (TourTarget.Find(targets) != null) return true;
            }
            await Task.Delay(100);
            waited += 100;
        }
        return false;
    }

    public async Task BeginSessionAsync()
    {
        // Suspension is set before the unload below, so the user's scans leave while auto-save,
        // restore and session restore are off. Sandbox scans are not recorded, and the recorded
        // list is overwritten even when empty.
        GridPersistence.SuspendAutoSave = true;
        GridPersistence.SuspendRestore = true;
        _session.Suspended = true;
        List<string> loaded = LoadedScanPaths().Where(p => !IsSandboxPath(p)).ToList();
        _settings.SetSessionFiles(SetAsideKey, loaded);
        if (loaded.Count > 0)
            await BulkAsync(() => _loader.UnloadFilesAsync(loaded));
    }

    /// <summary>
    /// The first sample whose name contains the hint, ignoring case, wins; an unmatched or blank
    /// hint falls back to the first listed sample.
    /// </summary>
    public async Task UseSampleAsync(string? hint)
    {
        string? name = string.IsNullOrWhiteSpace(hint)
            ? null
            : _samples.FirstOrDefault(s => s.Contains(hint, StringComparison.OrdinalIgnoreCase));
        name ??= _samples.FirstOrDefault();
        if (name == null)
        {
            Log("No tour sample is listed in Tours/index.json");
            return;
        }
        if (_samplePath != null
            && LoadedScanPaths().Contains(_samplePath, StringComparer.OrdinalIgnoreCase))
        {
            // If the loaded copy already is this sample, e.g. path ending _a.nessus for name
            // a.nessus, nothing is reloaded.
            if (_samplePath.EndsWith("_" + name, StringComparison.OrdinalIgnoreCase))
                return;
            string previous = _samplePath;
            // Cleared before unloading, so a failed unload leaves no stale sample path.
            _samplePath = null;
            await BulkAsync(() => _loader.UnloadFilesAsync([previous]));
        }
        Directory.CreateDirectory(SandboxFolder);
        // File.Create overwrites an earlier copy with the same name.
        string copy = Path.Combine(SandboxFolder, "TOUR_" + _tag + "_" + name);
        await using (Stream source = await FileSystem.OpenAppPackageFileAsync(SampleFolder + name))
        await using (FileStream target = File.Create(copy))
            await source.CopyToAsync(target);
        _samplePath = copy;
        await BulkAsync(() => _loader.LoadFilesAsync([copy]));
    }

    /// <summary>
    /// The first three restores each have their own try, so one failure does not stop the rest;
    /// later steps are not caught here, but the finally still lifts all suspension. Restore flags
    /// are lifted before the set-aside scans reload, while auto-save stays off until the finally.
    /// </summary>
    public async Task EndSessionAsync()
    {
        try
        {
            try { TourServices.RaiseSessionEnding(); }
            catch (Exception ex) { Log("A page could not undo its tour changes", ex); }
            try { await RestoreBaselineAsync(); }
            catch (Exception ex) { Log("The user's Baseline could not be reopened", ex); }
            try { await RestorePoamAsync(); }
            catch (Exception ex)
            {
                Log("The user's POA&M or POA&M update could not be reopened", ex);
            }
            await TourServices.RunRestoresAsync((message, ex) => Log(message, ex));

            // Unloads every sandbox scan, not just the current sample.
            List<string> tourScans = LoadedScanPaths().Where(IsSandboxPath).ToList();
            if (tourScans.Count > 0)
                await BulkAsync(() => _loader.UnloadFilesAsync(tourScans));
            _samplePath = null;
            DeleteSandbox();
            _session.Suspended = false;
            GridPersistence.SuspendRestore = false;
            await RestoreSetAsideAsync(duringStartup: false);
        }
        finally
        {
            _session.Suspended = false;
            GridPersistence.SuspendRestore = false;
            GridPersistence.SuspendAutoSave = false;
        }
    }

    private static BaselineEditorViewModel? Baseline =>
        BaselineServices.GetService<BaselineEditorViewModel>();

    private static string SampleBaselinePath =>
        Path.Combine(SandboxFolder, "Walkthrough Baseline.tpln");

    /// <summary>
    /// On the first swap a dirty legacy Baseline is left in place and nothing happens. Only the
    /// first swap records the user's path and flushes pending saves; each call rebuilds a fresh
    /// sample file.
    /// </summary>
    public async Task UseSampleBaselineAsync()
    {
        BaselineEditorViewModel? baseline = Baseline;
        if (baseline == null) return;
        if (!_baselineSwapped && baseline.IsLegacyFile && baseline.IsDirty)
            return;

        if (!_baselineSwapped)
        {
            _baselineBefore = baseline.HasDocument && !IsSandboxPath(baseline.CurrentFilePath)
                ? baseline.CurrentFilePath : null;
            await baseline.FlushPendingSaveAsync();
            _baselineSwapped = true;
        }

        Directory.CreateDirectory(SandboxFolder);
        // Deleted first so CreateNewAsync starts from a new file each time.
        if (File.Exists(SampleBaselinePath)) File.Delete(SampleBaselinePath);
        await new BaselineFileService().CreateNewAsync(SampleBaselinePath);
        await baseline.LoadFromPathAsync(SampleBaselinePath);
        baseline.ForgetRecentFile(SampleBaselinePath);
    }

    public async Task ReviewScannedHostsAsync()
    {
        if (!_baselineSwapped || Baseline is not { } baseline) return;
        // Waits up to 5 seconds, 50 polls, for scanned hosts missing from the Baseline, then opens
        // the candidates popup unless one is open, even if the count is still zero.
        for (int waited = 0; waited < 5000 && baseline.ScannedNotInBaselineCount == 0; waited += 100)
            await Task.Delay(100);
        if (baseline.AcasSyncPopup == null)
            baseline.OpenScanAddCandidatesCommand.Execute(null);
    }

    public void AddReviewedHosts()
    {
        if (!_baselineSwapped) return;
        Baseline?.AcasSyncPopup?.ApplyCommand.Execute(null);
    }

    public void CloseHostReview()
    {
        if (!_baselineSwapped) return;
        Baseline?.AcasSyncPopup?.CancelCommand.Execute(null);
    }

    private async Task RestoreBaselineAsync()
    {
        if (!_baselineSwapped || Baseline is not { } baseline) return;
        // Cleared first so a repeat call returns early even if later steps throw.
        _baselineSwapped = false;
        baseline.AcasSyncPopup?.CancelCommand.Execute(null);

        await baseline.FlushPendingSaveAsync();
        string? path = _baselineBefore;
        if (path != null && File.Exists(path))
            await baseline.LoadFromPathAsync(path);
        else
            baseline.CloseDocument();

        // Opening it recents the sandbox file; take it back out.
        baseline.ForgetRecentFile(SampleBaselinePath);
        _baselineBefore = null;
    }

    public void Log(string message, Exception? error = null) => WriteLog(message, error);

    public static string LogPath => Path.Combine(Path.GetTempPath(), "nessviewer-walkthroughs.log");

    /// <summary>
    /// Once the log passes 512 KiB (524,288 bytes) it is deleted before the append, so it starts
    /// over; any failure while writing is swallowed.
    /// </summary>
    public static void WriteLog(string message, Exception? error = null)
    {
        string line = "[Tours] " + message + (error != null ? ": " + error : "");
        try
        {
            FileInfo log = new(LogPath);
            if (log.Exists && log.Length > 512 * 1024) log.Delete();
            File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}{Environment.NewLine}");
        }
        catch { }
    }

    public async Task RecoverAsync()
    {
        // Deletes leftovers from an earlier run before reloading recorded scans, which load off
        // the UI thread without bulk-load messages.
        DeleteSandbox();
        if (_settings.GetSessionFiles(SetAsideKey).Count > 0)
            await RestoreSetAsideAsync(duringStartup: true);
    }

    private async Task RestoreSetAsideAsync(bool duringStartup)
    {
        // Skips paths already loaded, ignoring case, and files that no longer exist; the record is
        // cleared afterwards either way, so missing files are dropped for good.
        HashSet<string> already = LoadedScanPaths().ToHashSet(StringComparer.OrdinalIgnoreCase);
        List<string> back = _settings.GetSessionFiles(SetAsideKey)
            .Where(p => !already.Contains(p) && File.Exists(p)).ToList();
        if (back.Count > 0)
        {
            if (duringStartup)
                await Task.Run(() => _loader.LoadFilesAsync(back));
            else
                await BulkAsync(() => _loader.LoadFilesAsync(back));
        }
        _settings.SetSessionFiles(SetAsideKey, []);
    }

    private List<string> LoadedScanPaths()
    {
        // Detached and deleted rows, and empty paths, are skipped; duplicates differing only in
        // case keep the first.
        DataTable table = _data.Nessus._dtFilesNessus;
        if (!table.Columns.Contains(PathColumn)) return [];
        return table.Rows.Cast<DataRow>()
            .Where(r => r.RowState != DataRowState.Detached
                        && r.RowState != DataRowState.Deleted)
            .Select(r => r[PathColumn]?.ToString())
            .Where(p => !string.IsNullOrEmpty(p))
            .Select(p => p!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Signals bulk loading on, runs the work on the thread pool and signals off in the finally, so
    /// the off message goes out even when the work throws.
    /// </summary>
    private static async Task BulkAsync(Func<Task> work)
    {
        WeakReferenceMessenger.Default.Send(new DataBulkLoadMessage(true));
        try { await Task.Run(work); }
        finally { WeakReferenceMessenger.Default.Send(new DataBulkLoadMessage(false)); }
    }

    private static void DeleteSandbox()
    {
        // A failure to delete leaves the folder and is ignored.
        try { if (Directory.Exists(SandboxFolder)) Directory.Delete(SandboxFolder, true); }
        catch { }
    }

    private static PoamDataService? Poam => EmassKitServices.GetService<PoamDataService>();

    private static PoamUpdateDataService? Update =>
        EmassKitServices.GetService<PoamUpdateDataService>();

    private static string SampleUpdatePath =>
        Path.Combine(SandboxFolder, "Walkthrough POAM Update.json");

    /// <summary>
    /// Unlike the other samples, the POA&amp;M copy is reused if it already exists; a failed import
    /// is only logged, and the swap stays recorded.
    /// </summary>
    public async Task UseSamplePoamAsync(string? name)
    {
        PoamDataService? poam = Poam;
        if (poam == null) return;
        if (!_poamSwapped)
        {
            _poamBefore = poam.HasData && !IsSandboxPath(poam.LoadedFilePath)
                ? poam.LoadedFilePath : null;
            _poamSwapped = true;
        }

        name = string.IsNullOrWhiteSpace(name) ? DefaultSamplePoam : name.Trim();
        Directory.CreateDirectory(SandboxFolder);
        string copy = Path.Combine(SandboxFolder, "TOUR_" + _tag + "_" + name);
        if (!File.Exists(copy))
        {
            await using Stream source = await FileSystem.OpenAppPackageFileAsync(SampleFolder + name);
            await using FileStream target = File.Create(copy);
            await source.CopyToAsync(target);
        }

        PoamDataService.ImportOutcome outcome = await poam.ImportFromExcelAsync(copy);
        if (!outcome.Success)
            Log("The sample POA&M did not load: " + outcome.Error);
    }

    public async Task UseSampleUpdateAsync()
    {
        PoamUpdateDataService? update = Update;
        if (update == null) return;
        if (!_updateSwapped)
        {
            _updateBefore = update.IsLoaded && !IsSandboxPath(update.FilePath) ? update.FilePath : null;
            // The user's update file is saved only when it had a non-sandbox path, before the
            // sample replaces it.
            if (_updateBefore != null)
                await update.SaveAsync();
            _updateSwapped = true;
        }

        Directory.CreateDirectory(SandboxFolder);
        if (File.Exists(SampleUpdatePath)) File.Delete(SampleUpdatePath);
        // Falls back to new defaults when no EmassKit settings service is registered.
        PoamUpdateDefaults defaults = EmassKitServices.GetService<IEmassKitSettings>()
            ?.LoadPoamUpdateDefaults() ?? new PoamUpdateDefaults();
        await update.CreateNewAsync(SampleUpdatePath, defaults);
    }

    private async Task RestorePoamAsync()
    {
        // The update is restored before the POA&M. Its pickers and corrections panel are closed
        // first, and the user's file is reopened only if it still exists.
        if (_updateSwapped && Update is { } update)
        {
            _updateSwapped = false;
            UpdateViewModel()?.CancelPoamPickerCommand.Execute(null);
            if (UpdateViewModel() is { } viewModel)
            {
                viewModel.CancelFindingPickerCommand.Execute(null);
                viewModel.CloseCorrectionsCommand.Execute(null);
            }
            string? path = _updateBefore;
            if (path != null && File.Exists(path)) await update.LoadAsync(path);
            else update.Close();
            _updateBefore = null;
        }
        if (_poamSwapped && Poam is { } poam)
        {
            _poamSwapped = false;
            // The drawer is closed and the card filter cleared before the data changes; a failed
            // re-import clears the data.
            PoamView()?.CloseDrawer();
            PoamViewModel()?.ClearCardFilterCommand.Execute(null);
            string? path = _poamBefore;
            if (path != null && File.Exists(path))
            {
                PoamDataService.ImportOutcome restored = await poam.ImportFromExcelAsync(path);
                if (!restored.Success) poam.Clear();
            }
            else poam.Clear();
            _poamBefore = null;
        }
    }

    public void FilterPoamByCard(string? key)
    {
        if (string.IsNullOrWhiteSpace(key) || PoamViewModel() is not { } viewModel) return;
        // Clears the previous filter first, so only the given card's filter applies.
        viewModel.ClearCardFilterCommand.Execute(null);
        viewModel.FilterByCardCommand.Execute(key);
    }

    public void ClearPoamCardFilter() => PoamViewModel()?.ClearCardFilterCommand.Execute(null);

    public void ShowPoamItem(string? arg)
    {
        if (string.IsNullOrWhiteSpace(arg) || PoamView() is not { } view
            || PoamViewModel() is not { } viewModel)
            return;
        // The argument is an id optionally followed by a bar and a second value, e.g. abc|xyz
        // splits into abc and xyz, trimmed; the id is matched ignoring case, and no match does
        // nothing.
        string[] parts = arg.Split('|', 2, StringSplitOptions.TrimEntries);
        if (viewModel.Items.FirstOrDefault(i => string.Equals(
            i.PoamItemId, parts[0], StringComparison.OrdinalIgnoreCase))
            is { } item)
            view.ShowItem(item, parts.Length > 1 ? parts[1] : null);
    }

    public void ClosePoamItem() => PoamView()?.CloseDrawer();

    public async Task OpenAddFindingsAsync(string? count)
    {
        if (UpdateViewModel() is not { } vm) return;
        await vm.OpenAddFindingsCommand.ExecuteAsync(null);
        // With no required findings to list, turn the filter off so the
        // picker shows the open findings.
        if (vm.FindingCandidates.Count == 0 && vm.ShowOnlyRequiredFindings)
            vm.ShowOnlyRequiredFindings = false;
        // A missing or non-numeric count selects three; zero or a negative count selects none,
        // since Take returns nothing.
        int wanted = int.TryParse(count, out int n) ? n : 3;
        vm.FindingSelection.Clear();
        foreach (PoamUpdateBuilder.OpenFinding row in vm.FindingCandidates.Take(wanted))
            vm.FindingSelection.Add(row);
    }

    public async Task ConfirmAddFindingsAsync()
    {
        // Confirms only while the findings picker is open.
        if (UpdateViewModel() is { IsFindingPickerOpen: true } vm)
            await vm.ConfirmAddFindingsCommand.ExecuteAsync(null);
    }

    public async Task OpenClosePickerAsync()
    {
        if (UpdateViewModel() is not { } vm) return;
        await vm.OpenClosePickerCommand.ExecuteAsync(null);
    }

    public void CancelPoamPicker() => UpdateViewModel()?.CancelPoamPickerCommand.Execute(null);

    public async Task OpenCorrectionsAsync()
    {
        // Does nothing unless there are corrections to show.
        if (UpdateViewModel() is not { HasCorrections: true } vm) return;
        await vm.OpenCorrectionsCommand.ExecuteAsync(null);
    }

    public void CloseCorrections() => UpdateViewModel()?.CloseCorrectionsCommand.Execute(null);

    private static EmassPoamView? PoamView() => FindView<EmassPoamView>();

    private static EmassPoamViewModel? PoamViewModel() =>
        PoamView()?.BindingContext as EmassPoamViewModel;

    private static PoamUpdateViewModel? UpdateViewModel() =>
        FindView<PoamUpdateView>()?.BindingContext as PoamUpdateViewModel;

    /// <summary>
    /// Searches the visual trees of all windows' pages and returns the first element of type T, or
    /// null when there is no application or no match.
    /// </summary>
    private static T? FindView<T>() where T : Element =>
        Application.Current?.Windows
            .Select(w => w.Page)
            .OfType<Microsoft.Maui.IVisualTreeElement>()
            .SelectMany(p => p.GetVisualTreeDescendants())
            .OfType<T>()
            .FirstOrDefault();
}
