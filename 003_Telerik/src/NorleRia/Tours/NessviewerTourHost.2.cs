using System.Data;
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using NorleRia.DataStores;
using NorleRia.FileLoading;
using NorleRia.Messages;
using NorleRia.Services;
using VelriLio.Maui.Baseline;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.DataGridKit;
using VelriLio.Tours;

namespace NorleRia.Tours;

/// <summary>
/// Everything a tour does on a user's machine is set aside first and given back afterwards.
///
/// A tour runs against deliberately prepared data: it loads a staged Nessus file and opens a
/// purpose-made Baseline.
/// This host makes the user's own scans and Baseline off-limits while that happens.
/// </summary>
public sealed class NessviewerTourHost : ITourHost
{
    private const string IndexFile = "Tours/index.json";
    private const string SampleFolder = "Tours/sample/";
    private const string SetAsideKey = "TourSetAside";
    private const string PathColumn = "Filename/Path";

    private sealed class TourIndex
    {
        public List<string> Tours { get; set; } = new();
        public List<string> Samples { get; set; } = new();
    }

    private readonly DataTableCoordinator _data;
    private readonly ISettingsService _settings;
    private readonly SessionRestoreService _session;
    private readonly NessusLoaderCoordinator _loader;

    private bool _baselineSwapped;
    private string? _baselineBefore;

    // Each run gets its own staged copy of the sample data.
    private string? _samplePath;
    private readonly string _tag = Guid.NewGuid().ToString("N")[..8];

    // Where the tour keeps what it needs, and the staged data it loads.
    public static string SandboxFolder =>
        Path.Combine(FileSystem.CacheDirectory, "TourSandbox");

    /// <summary>
    /// A prefix test that ignores case, so any path under the sandbox folder counts as tour data.
    /// </summary>
    public static bool IsSandboxPath(string? path)
        => path != null && path.StartsWith(SandboxFolder, StringComparison.OrdinalIgnoreCase);

    private readonly List<string> _samples = new();

    public NessviewerTourHost(DataTableCoordinator data, ISettingsService settings, SessionRestoreService session)
    {
        _data = data;
        _settings = settings;
        _session = session;
        _loader = new NessusLoaderCoordinator(data.Nessus, data);
    }

    // ---- Catalog ----

    public async Task<TourCatalog> LoadCatalogAsync()
    {
        var tours = new List<TourDefinition>();
        try
        {
            var index = JsonSerializer.Deserialize<TourIndex>(await ReadPackageTextAsync(IndexFile), TourCatalog.JsonOptions);
            _samples.Clear();
            // Replaced on every catalog load, so the samples match the index that was just read.
            _samples.AddRange(index?.Samples ?? new List<string>());
            foreach (var file in index?.Tours ?? new List<string>())
            {
                // SampleFolder with "sample/" removed is "Tours/", so a listed tour file a.json is
                // read from Tours/a.json.
                var tour = TourCatalog.Parse(await ReadPackageTextAsync(SampleFolder.Replace("sample/", "") + file), file, m => Log(m));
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
        await using var stream = await FileSystem.OpenAppPackageFileAsync(path);
        using var reader = new StreamReader(stream);
        return await reader.ReadToEndAsync();
    }

    // ---- Page interaction ----

    public Task DispatchAsync(Func<Task> work) => MainThread.InvokeOnMainThreadAsync(work);

    public async Task NavigateAsync(string page)
    {
        WeakReferenceMessenger.Default.Send(new NavigateToPageMessage(page));

        // Give the page a moment to appear before the tour looks for its first target.
        await Task.Delay(150);
    }

    public async Task<bool> WaitForTargetAsync(IReadOnlyList<string> targets, int timeoutMs)
    {
        var waited = 0;
        // The target is checked once per 100 ms including at the limit, e.g. timeoutMs 1000 gives
        // 11 checks. A timeout of 0 still checks once.
        while (waited <= timeoutMs)
        {
            if (TourTarget.Find(targets) != null) return true;
            await Task.Delay(100);
            waited += 100;
        }
        return false;
    }

    // ---- Data ----

    public async Task BeginSessionAsync()
    {
        // Nothing the tour does may persist what the user's grids showed.
        // Restoring them puts the user's own columns, widths and order back afterwards.
        GridPersistence.SuspendAutoSave = true;
        _session.Suspended = true;

        // Staged tour copies left loaded are not recorded as the user's files, or they would be
        // reloaded after the sandbox is gone.
        var loaded = LoadedScanPaths().Where(p => !IsSandboxPath(p)).ToList();
        // Recorded in settings rather than only in memory, so RecoverAsync on the next launch can
        // reload them if the tour never reached EndSessionAsync.
        _settings.SetSessionFiles(SetAsideKey, loaded);
        if (loaded.Count > 0)
        {
            await BulkAsync(() => _loader.UnloadFilesAsync(loaded));
        }
    }

    public async Task UseSampleAsync(string? hint)
    {
        // A path matched against the loaded list, case-insensitively. A previously staged copy
        // that has since been unloaded is staged again.
        if (_samplePath is not null && LoadedScanPaths().Contains(_samplePath, StringComparer.OrdinalIgnoreCase))
        {
            return; // a second tour: the data that was staged is still loaded
        }

        // The host is responsible for staging: it picks a sample that is present and
        // hands back a copy the tour owns, so a tour never names a file it cannot be sure of.
        // The copy goes into the tour's own folder.
        var sampleName = string.IsNullOrWhiteSpace(hint)
            ? null
            : _samples.FirstOrDefault(s => s.Contains(hint, StringComparison.OrdinalIgnoreCase))
              ?? _samples.FirstOrDefault();
        // A blank hint, or one that matches no listed sample, falls back to the first listed
        // sample.
        sampleName ??= _samples.FirstOrDefault();
        if (sampleName is null)
        {
            Log("No tour sample is listed in Tours/index.json");
            return;
        }

        Directory.CreateDirectory(SandboxFolder);
        // The run tag keeps copies from different host instances apart, e.g.
        // TOUR_1a2b3c4d_scan.nessus for a sample named scan.nessus.
        var copy = Path.Combine(SandboxFolder, $"TOUR_{_tag}_{sampleName}");

        await using (var source = await FileSystem.OpenAppPackageFileAsync(SampleFolder + sampleName))
        await using (var target = File.Create(copy))
        {
            await source.CopyToAsync(target);
        }

        _samplePath = copy;
        await BulkAsync(() => _loader.LoadFilesAsync(new[] { copy }));
    }

    public async Task EndSessionAsync()
    {
        try
        {
            // Each undo step has its own try, so a page that fails to undo its changes does not
            // stop the Baseline from being restored or the sample scans from being removed.
            try { TourServices.RaiseSessionEnding(); } catch (Exception ex) { Log("A page could not undo its tour changes", ex); }
            try { await RestoreBaselineAsync(); } catch (Exception ex) { Log("The user's Baseline could not be reopened", ex); }
            // Tour scans are unloaded before DeleteSandbox removes the files they were loaded
            // from.
            var tourScans = LoadedScanPaths().Where(IsSandboxPath).ToList();
            if (tourScans.Count > 0)
            {
                await BulkAsync(() => _loader.UnloadFilesAsync(tourScans));
            }
            _samplePath = null;
            DeleteSandbox();
            // Cleared before the user's files are reloaded. The finally block clears it again in
            // case an earlier step throws.
            _session.Suspended = false;
            await RestoreSetAsideAsync(duringStartup: false);
        }
        finally
        {
            _session.Suspended = false;
            GridPersistence.SuspendAutoSave = false;
        }
    }

    // ---- Baseline ----

    private static BaselineEditorViewModel? Baseline => BaselineServices.GetService<BaselineEditorViewModel>();

    // The same file on every run, so a Baseline the user chose can be told apart from one
    // the tour itself opened - and stood down rather than rebuilt.
    private static string SampleBaselinePath => Path.Combine(SandboxFolder, "Walkthrough Baseline.tpln");

    public async Task UseSampleBaselineAsync()
    {
        var baseline = Baseline;
        if (baseline is null) return;
        // An unsaved legacy Baseline is left alone: the tour then never swaps it out, and the
        // later Baseline steps see _baselineSwapped false and do nothing.
        if (!_baselineSwapped && baseline.IsLegacyFile && baseline.IsDirty) return;

        if (!_baselineSwapped)
        {
            // Only a user's file is remembered. A sandbox path or no document records null, which
            // makes the restore close the tour Baseline instead of reopening anything.
            _baselineBefore = baseline.HasDocument && !IsSandboxPath(baseline.CurrentFilePath)
                ? baseline.CurrentFilePath
                : null;
            // Pending edits are written to the user's Baseline before it is replaced by the
            // sample.
            await baseline.FlushPendingSaveAsync();
            _baselineSwapped = true;
        }

        Directory.CreateDirectory(SandboxFolder);

        // Removed first so every call starts from a newly created, empty Baseline rather than one
        // the previous tour edited.
        if (File.Exists(SampleBaselinePath))
        {
            File.Delete(SampleBaselinePath);
        }
        await new BaselineFileService().CreateNewAsync(SampleBaselinePath);
        await baseline.LoadFromPathAsync(SampleBaselinePath);
        // Keeps the sandbox Baseline out of the user's recent files list.
        baseline.ForgetRecentFile(SampleBaselinePath);
    }

    public async Task ReviewScannedHostsAsync()
    {
        if (!_baselineSwapped) return;
        var baseline = Baseline;
        if (baseline is null) return;

        // Gives the Baseline up to 5 seconds to count scanned hosts that are not yet in it before
        // the review is opened.
        for (var waited = 0;
             waited < 5000 && baseline.ScannedNotInBaselineCount == 0;
             waited += 100)
        {
            await Task.Delay(100);
        }

        // An already open review is not opened a second time.
        if (baseline.AcasSyncPopup is null)
        {
            baseline.OpenScanAddCandidatesCommand.Execute(null);
        }
    }

    public void AddReviewedHosts()
    {
        // Hosts are only ever added to the tour's own Baseline, never to the user's.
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
        if (!_baselineSwapped) return;

        var baseline = Baseline;
        if (baseline is null) return;

        // Cleared before the work below, so a second call returns early even if reopening the
        // user's file throws part way.
        _baselineSwapped = false;
        baseline.AcasSyncPopup?.CancelCommand.Execute(null);
        await baseline.FlushPendingSaveAsync();

        var before = _baselineBefore;
        if (before is not null && File.Exists(before))
        {
            await baseline.LoadFromPathAsync(before);
        }
        else
        {
            baseline.CloseDocument();
        }

        baseline.ForgetRecentFile(SampleBaselinePath);
        _baselineBefore = null;
    }

    // ---- Logging, recovery and restore ----

    public void Log(string message, Exception? error = null)
    {
        // Deliberately a no-op.
        // A failure inside a step must be survivable: the tour shows what it can rather than
        // failing the whole run, and a modal popup on every hiccup would be its own hazard.
    }

    public async Task RecoverAsync()
    {
        // The working copy belongs to the tour alone, so it is safe to discard unconditionally.
        DeleteSandbox();

        // Startup restore runs only when a previous tour left files set aside.
        if (_settings.GetSessionFiles(SetAsideKey).Count > 0)
        {
            await RestoreSetAsideAsync(duringStartup: true);
        }
    }

    private async Task RestoreSetAsideAsync(bool duringStartup)
    {
        // Files already loaded are skipped and files that no longer exist are dropped. The
        // set-aside list is emptied afterwards either way, so a restore is never repeated.
        var already = LoadedScanPaths().ToHashSet(StringComparer.OrdinalIgnoreCase);
        var back = _settings.GetSessionFiles(SetAsideKey)
            .Where(p => !already.Contains(p) && File.Exists(p)).ToList();
        if (back.Count > 0)
        {
            if (duringStartup)
            {
                // Reloading the user's own scans at startup takes a while.
                // It must not hold the first page shut behind the loading popup.
                await Task.Run(() => _loader.LoadFilesAsync(back));
            }
            else
            {
                await BulkAsync(() => _loader.LoadFilesAsync(back));
            }
        }

        _settings.SetSessionFiles(SetAsideKey, Array.Empty<string>());
    }

    /// <summary>The Nessus files currently loaded, as recorded on the file-name table.</summary>
    private List<string> LoadedScanPaths()
    {
        DataTable? table = _data.Nessus._dtFilesNessus;
        if (!table.Columns.Contains(PathColumn))
        {
            return new List<string>();
        }

        // Rows that are deleted or detached are not counted as loaded, and a path listed twice is
        // returned once regardless of case.
        return table.Rows.Cast<DataRow>()
            .Where(r => r.RowState != DataRowState.Detached && r.RowState != DataRowState.Deleted)
            .Select(r => r[PathColumn]?.ToString())
            .Where(p => !string.IsNullOrEmpty(p))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList()!;
    }

    private static async Task BulkAsync(Func<Task> work)
    {
        // The end message is sent in finally, so the bulk-load state is closed even when the work
        // throws.
        WeakReferenceMessenger.Default.Send(new DataBulkLoadMessage(isStarting: true));
        try
        {
            await Task.Run(work);
        }
        finally
        {
            WeakReferenceMessenger.Default.Send(new DataBulkLoadMessage(isStarting: false));
        }
    }

    /// <summary>
    /// Removes the working folder, whatever its contents are called.
    /// Only ever called once the data it held has been unloaded, and the folder belongs solely
    /// to the tour - nothing the user owns is stored there.
    /// </summary>
    private static void DeleteSandbox()
    {
        try
        {
            if (Directory.Exists(SandboxFolder)) Directory.Delete(SandboxFolder, recursive: true);
        }
        catch
        {
            // best effort: a leftover folder is removed on the next launch
        }
    }
}
