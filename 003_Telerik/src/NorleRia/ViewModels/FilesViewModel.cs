/*
 * Drives the Files page. The constructor wraps each kit editor in a ReferenceFileSlot built from
 * four delegates: current path, recent files, open and close. It also listens for updates to the
 * findings table and for hostname-option changes, fills the recent lists and slots, and starts a
 * session restore without awaiting it. Scans load through LoadScansAsync, which sorts the input
 * paths by kind. LoadScansAsync hands the scans to LoadPathsAsync, which wraps the loader in
 * DataBulkLoadMessage true and false, shortens FQDN host names and remembers the session. Start-up
 * restore failures are reported once, after the restore result is stored.
 */
using System.Collections.ObjectModel;
using System.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.DataStores;
using NorleRia.FileLoading;
using NorleRia.Messages;
using NorleRia.Services;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.EmassKit.ViewModels;
using VelriLio.Maui.RemediationPlan.ViewModels;

namespace NorleRia.ViewModels;

/// <summary>
/// The Files page: loads and unloads .nessus scans (picked, from the recent lists, dropped, or
/// restored from the last session) into the program's tables, and holds the reference-file
/// slots of the kits' editors.
/// </summary>
public sealed partial class FilesViewModel : ObservableObject
{
    /// <summary>
    /// Uses the same key as the session restore service, so both read and write one recent-files
    /// list.
    /// </summary>
    private const string RecentFilesKey = SessionRestoreService.SessionKey;
    private const string RecentFoldersKey = "Scan Folders";
    private const string PathColumn = "Filename/Path";

    private readonly DataTableCoordinator _data;
    private readonly ISettingsService _settings;
    private readonly IFileService _files;
    private readonly NessusLoaderCoordinator _loader;
    private readonly SessionRestoreService _session;
    private readonly HostnameFqdnShortener _fqdn;
    /// <summary>
    /// Null until the start-up restore finishes; _restoreReported then makes sure the failures are
    /// reported only once.
    /// </summary>
    private SessionRestoreResult? _restored;
    private bool _restoreReported;

    public FilesViewModel(DataTableCoordinator data, ISettingsService settings, IFileService files,
        NessusLoaderCoordinator loader, SessionRestoreService session, HostnameFqdnShortener fqdn,
        BaselineEditorViewModel baselineEditor, EmassPoamViewModel poamEditor,
        RemediationPlanEditorViewModel remediationEditor)
    {
        _data = data;
        _settings = settings;
        _files = files;
        _loader = loader;
        _session = session;
        _fqdn = fqdn;
        BaselineEditor = baselineEditor;
        PoamEditor = poamEditor;
        RemediationEditor = remediationEditor;

        // Each path getter returns null while its editor has nothing loaded.
        BaselineSlot = new ReferenceFileSlot("Baseline",
            () => baselineEditor.HasDocument ? baselineEditor.CurrentFilePath : null,
            () => baselineEditor.RecentFiles,
            baselineEditor.OpenFileAsync,
            () => { baselineEditor.CloseDocument(); return Task.CompletedTask; });
        PoamSlot = new ReferenceFileSlot("POA&M",
            () => poamEditor.HasData ? poamEditor.SelectedRecentFile : null,
            () => poamEditor.RecentFiles,
            poamEditor.LoadFromPathAsync,
            () => { poamEditor.UnloadCommand.Execute(null); return Task.CompletedTask; });
        // Prefers the file marked as save target, then the first file; gives null when there are
        // no files.
        RemediationSlot = new ReferenceFileSlot("Remediation Plan",
            () => (remediationEditor.Files.FirstOrDefault(f => f.IsSaveTarget) ?? remediationEditor.Files.FirstOrDefault())?.FilePath,
            () => remediationEditor.RecentFiles,
            remediationEditor.LoadRecentAsync,
            () => remediationEditor.RemoveAllCommand.ExecuteAsync(null));

        // Only updates to the findings table refresh the list. The (vm, m) form hands the
        // recipient to the handler, so the lambda does not capture this.
        WeakReferenceMessenger.Default.Register<FilesViewModel, TableUpdatedMessage>(this, (vm, m) =>
        {
            if (m.TableName == nameof(NessusDataStore._dtVulns))
                MainThread.BeginInvokeOnMainThread(vm.RefreshFiles);
        });
        WeakReferenceMessenger.Default.Register<FilesViewModel, HostnameFillOptionChangedMessage>(this, (vm, m) =>
            MainThread.BeginInvokeOnMainThread(vm.RefreshFqdnWarning));

        RefreshRecent();
        RefreshSlots();
        // Runs without being awaited; IsBusy stays true while the restore is loading.
        _ = RestoreSessionAsync();
    }

    public BaselineEditorViewModel BaselineEditor { get; }
    public EmassPoamViewModel PoamEditor { get; }
    public RemediationPlanEditorViewModel RemediationEditor { get; }

    public ReferenceFileSlot BaselineSlot { get; }
    public ReferenceFileSlot PoamSlot { get; }
    public ReferenceFileSlot RemediationSlot { get; }

    public ObservableCollection<string> RecentNessusFiles { get; } = new();
    public ObservableCollection<string> RecentFolders { get; } = new();

    /// <summary>The loaded scan files, one row each.</summary>
    public DataView FilesView => _data.Nessus._dtFilesNessus.DefaultView;

    /// <summary>The grid's selected rows (the grid hands over its own list).</summary>
    public IList<object> SelectedFiles { get; set; } = new ObservableCollection<object>();

    public bool HasNoFiles => _data.Nessus._dtFilesNessus.Rows.Count == 0;

    [ObservableProperty] private bool _isBusy;

    [ObservableProperty] private string _restoreSessionSummary = "";

    [ObservableProperty] private bool _showFqdnHostnameWarning;

    [ObservableProperty] private string _fqdnHostnameWarningText = "";

    public bool RestoreSessionOnStartup
    {
        get => _settings.RestoreSessionOnStartup;
        set { _settings.RestoreSessionOnStartup = value; OnPropertyChanged(); }
    }

    public bool FillHostnamesFromBaseline
    {
        get => _settings.FillHostnamesFromBaseline;
        set { _settings.FillHostnamesFromBaseline = value; OnPropertyChanged(); }
    }

    public bool FillHostDescriptionsFromBaseline
    {
        get => _settings.FillHostDescriptionsFromBaseline;
        set { _settings.FillHostDescriptionsFromBaseline = value; OnPropertyChanged(); }
    }

    [RelayCommand]
    private async Task LoadFilesAsync()
    {
        var picked = await _files.PickNessusFilesAsync();
        // An empty selection means the picker was cancelled.
        if (picked.Count == 0) return;
        await LoadScansAsync(picked);
    }

    [RelayCommand]
    private async Task LoadFolderAsync()
    {
        var folder = await _files.PickFolderAsync();
        if (string.IsNullOrEmpty(folder)) return;
        // The folder joins the recent list before loading, even if none of its scans load.
        _settings.AddRecentFile(RecentFoldersKey, folder);
        await LoadPathsAsync(_files.GetAllNessusFilesInDirectory(folder));
    }

    /// <summary>Loads a file or folder picked from a recent list; a path gone from disk leaves the list.</summary>
    public async Task LoadRecentAsync(string path)
    {
        // Folders are checked before files. A path that is neither is removed from both lists,
        // since a recent entry may sit in either one.
        if (Directory.Exists(path))
        {
            _settings.AddRecentFile(RecentFoldersKey, path);
            await LoadPathsAsync(_files.GetAllNessusFilesInDirectory(path));
        }
        else if (File.Exists(path))
        {
            await LoadScansAsync([path]);
        }
        else
        {
            _settings.RemoveRecentFile(RecentFilesKey, path);
            _settings.RemoveRecentFile(RecentFoldersKey, path);
            RefreshRecent();
            await AlertAsync("File not found", $"{path} is no longer on disk.");
        }
    }

    /// <summary>Loads the dropped scans the way <see cref="LoadScansAsync"/> does.</summary>
    public Task LoadDroppedFilesAsync(IReadOnlyList<string> paths) => LoadScansAsync(paths);

    /// <summary>
    /// Loads the scans among <paramref name="paths"/> (.nessus, and the scans inside .zip files and
    /// folders); any other file is refused and named. A file joins the recent list once a scan of it loaded.
    /// </summary>
    private async Task LoadScansAsync(IReadOnlyList<string> paths)
    {
        // Each input path is classified on its own so its scans can be traced back to it. For
        // example, if one of the two scans inside a dropped a.zip loads, a.zip joins the recent
        // list.
        var classified = paths.Select(p => (Path: p, Files: _files.ClassifyPaths([p]))).ToList();
        // Everything that is not a Nessus scan is refused: test plans, remediation plans, POA&Ms,
        // unsupported files and missing files.
        var refused = classified.SelectMany(c => c.Files.TestPlans.Concat(c.Files.Remediations).Concat(c.Files.Poams)
            .Concat(c.Files.Unsupported).Concat(c.Files.Missing)).ToList();
        var scans = classified.SelectMany(c => c.Files.Nessus).ToList();
        // The loader is skipped when there are no scans, and the loaded list is then empty.
        var loaded = scans.Count > 0 ? await LoadPathsAsync(scans) : [];
        // File.Exists is false for folders, so a folder passed here is not added to the recent
        // files list.
        foreach (var (path, _) in classified.Where(c => File.Exists(c.Path) && c.Files.Nessus.Any(loaded.Contains)))
            _settings.AddRecentFile(RecentFilesKey, path);
        RefreshRecent();
        if (refused.Count > 0)
            await AlertAsync("Files not loaded",
                "Only Nessus scans (.nessus, or .zip files of them) load here. Not loaded:\n" + string.Join("\n", refused.Select(Path.GetFileName)));
    }

    [RelayCommand]
    private async Task UnloadSelectedAsync()
    {
        // Rows whose path cell is empty or not a string are skipped.
        var paths = SelectedFiles.OfType<DataRowView>().Select(r => r[PathColumn] as string)
            .Where(p => !string.IsNullOrEmpty(p)).Select(p => p!).ToList();
        if (paths.Count == 0) return;
        IsBusy = true;
        try
        {
            await _loader.UnloadFilesAsync(paths);
            // The session is remembered after the unload so that the next start-up restore leaves
            // out the unloaded scans.
            _session.Remember();
        }
        finally { IsBusy = false; }
        // Reached only if the unload did not throw; the finally block has already cleared IsBusy
        // either way.
        SelectedFiles.Clear();
        RefreshFiles();
    }

    [RelayCommand]
    private async Task ShortenFqdnHostnamesAsync()
    {
        // Enabling the shortener also hides the warning, because RefreshFqdnWarning lists no names
        // while it is enabled.
        _fqdn.IsEnabled = true;
        await _fqdn.ApplyAsync();
        RefreshFqdnWarning();
    }

    [RelayCommand]
    private void DismissFqdnWarning()
    {
        // The dismissal is saved in settings, so the warning stays hidden.
        _settings.FqdnHostnameNoticeDismissed = true;
        RefreshFqdnWarning();
    }

    /// <summary>Brings the reference-file slots in step with the kits' editors.</summary>
    public void RefreshSlots()
    {
        BaselineSlot.Refresh();
        PoamSlot.Refresh();
        RemediationSlot.Refresh();
    }

    /// <summary>Once the start-up restore is done, tells the user once which scans it could not load.</summary>
    public async Task ReportRestoreFailuresOnceAsync()
    {
        // Returns early until the restore result is stored. The flag is set before the alert is
        // awaited, so a second call made meanwhile shows nothing.
        if (_restored is not { } restored || _restoreReported) return;
        _restoreReported = true;
        var failed = restored.Failed;
        if (failed.Count > 0)
            await AlertAsync("Session not fully restored", "These scans could not be loaded:\n" + string.Join("\n", failed));
    }

    private async Task RestoreSessionAsync()
    {
        var result = new SessionRestoreResult([], []);
        IsBusy = true;
        try { result = await _session.RestoreAsync(); }
        finally { IsBusy = false; }
        RestoreSessionSummary = result.Summary;
        // Host names are shortened on the restored data before the file list is refreshed.
        await _fqdn.ApplyAsync();
        RefreshFiles();
        // Set only after the restore, so any earlier call to ReportRestoreFailuresOnceAsync
        // returns early.
        _restored = result;
        await ReportRestoreFailuresOnceAsync();
    }

    /// <summary>Loads the scan files and returns those that loaded; the others are named in an alert.</summary>
    private async Task<IReadOnlyList<string>> LoadPathsAsync(IReadOnlyList<string> paths)
    {
        IsBusy = true;
        // Sent with true here and with false in the finally block, so the pair is always completed
        // even when loading throws.
        WeakReferenceMessenger.Default.Send(new DataBulkLoadMessage(true));
        IReadOnlyList<NessusParseOutcome> outcomes;
        try
        {
            outcomes = await _loader.LoadFilesAsync(paths);
            await _fqdn.ApplyAsync();
            _session.Remember();
        }
        finally
        {
            WeakReferenceMessenger.Default.Send(new DataBulkLoadMessage(false));
            IsBusy = false;
        }
        RefreshRecent();
        RefreshFiles();
        // Each failure is named by its file name and its error, one per line.
        var failed = outcomes.Where(o => !o.Succeeded).ToList();
        if (failed.Count > 0)
            await AlertAsync("Scans not loaded", string.Join("\n", failed.Select(o => $"{Path.GetFileName(o.FilePath)}: {o.Error}")));
        // Returns the paths that loaded; LoadScansAsync uses them to decide which inputs join the
        // recent list.
        return outcomes.Where(o => o.Succeeded).Select(o => o.FilePath).ToList();
    }

    private void RefreshRecent()
    {
        Sync(RecentNessusFiles, _settings.GetRecentFiles(RecentFilesKey));
        Sync(RecentFolders, _settings.GetRecentFiles(RecentFoldersKey));

        // Clears and refills the list so it matches the stored order exactly.
        static void Sync(ObservableCollection<string> list, IReadOnlyList<string> paths)
        {
            list.Clear();
            foreach (var path in paths) list.Add(path);
        }
    }

    private void RefreshFiles()
    {
        OnPropertyChanged(nameof(FilesView));
        OnPropertyChanged(nameof(HasNoFiles));
        RefreshFqdnWarning();
    }

    private void RefreshFqdnWarning()
    {
        // No names are listed while shortening is enabled or the notice has been dismissed.
        // Otherwise the text shows the count and the first name, for example "3 host name(s) are
        // fully qualified".
        var names = _fqdn.IsEnabled || _settings.FqdnHostnameNoticeDismissed ? [] : _fqdn.FqdnHostnames();
        ShowFqdnHostnameWarning = names.Count > 0;
        FqdnHostnameWarningText = names.Count == 0 ? ""
            : $"{names.Count} host name(s) are fully qualified (e.g. {names[0]}). Shorten them to the host name?";
    }

    private static Task AlertAsync(string title, string message) =>
        Application.Current?.Windows.FirstOrDefault()?.Page?.DisplayAlertAsync(title, message, "OK") ?? Task.CompletedTask;
}
