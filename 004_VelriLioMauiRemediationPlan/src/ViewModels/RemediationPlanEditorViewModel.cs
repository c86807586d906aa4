using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using VelriLio.Maui.RemediationPlan.Abstractions;
using VelriLio.Maui.RemediationPlan.Models;
using VelriLio.Maui.RemediationPlan.Services;

namespace VelriLio.Maui.RemediationPlan.ViewModels;

public sealed partial class RemediationPlanEditorViewModel : ObservableObject
{
	private readonly IRemediationPlanFileService _fileService;
	private readonly IRemediationPlanDialogService _dialogs;
	private readonly IRemediationPlanSettings _settings;
	private readonly IVulnerabilityDataProvider _vulnProvider;
	private readonly RemediationPlanOptions _options;

	// The debounce and the single-writer gate are shared across every loaded file.
	private readonly SemaphoreSlim _saveGate = new(1, 1);
	private CancellationTokenSource? _saveCts;

	// Seeds for the Status options; the other option lists come from the loaded data only.
	private static readonly string[] StatusSeeds = ["Open", "In Progress", "Blocked", "Completed", "Risk Accepted", "False Positive"];

	/// <summary>
	/// Replaced with a new instance on every rebuild, never edited in place.
	/// </summary>
	[ObservableProperty] private ObservableCollection<RemediationItemRow>? _rows;

	/// <summary>
	/// File order sets row order and which file becomes the default save target.
	/// </summary>
	public ObservableCollection<PlanFileViewModel> Files { get; } = new();

	/// <summary>
	/// Selected rows of the grid.
	/// </summary>
	public ObservableCollection<object> SelectedRows { get; } = new();

	// Combo options, recomputed from the saved data on every save.
	public ObservableCollection<string> StatusOptions { get; } = new();
	public ObservableCollection<string> ActionOptions { get; } = new();
	public ObservableCollection<string> CategoryOptions { get; } = new();
	public ObservableCollection<string> AssignedToOptions { get; } = new();
	public ObservableCollection<string> PocOptions { get; } = new();
	public ObservableCollection<string> EcdOptions { get; } = new();
	public ObservableCollection<string> SeverityOptions { get; } = new();
	public ObservableCollection<string> RecentFiles { get; } = new();

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(HasSaveError))]
	private string _saveError = "";

	// Select-and-go: picking a recent path opens it immediately.
	[ObservableProperty]
	private string? _selectedRecentFile;

	[ObservableProperty] private ItemDrawerViewModel? _drawer;
	[ObservableProperty] private BulkUpdateViewModel? _bulkUpdate;
	[ObservableProperty] private AddItemsViewModel? _addItems;
	[ObservableProperty] private bool _isBusy;
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(DuplicatesFilterActive))]
	private bool _showDuplicatesOnly;

	// KPI strip (over the saved documents, recomputed on every rebuild).
	[ObservableProperty] private int _totalItems;
	[ObservableProperty] private int _distinctIdCount;
	[ObservableProperty] private int _duplicateIdCount;

	/// <summary>False unless the host set it; when false the editor never touches the vulnerability provider.</summary>
	public bool EnrichmentEnabled => _options.EnableVulnerabilityEnrichment;

	/// <summary>The configured user name, stamped into row edits and newly added items.</summary>
	public string UpdatedBy { get; }

	/// <summary>A short message from the last automatic save or row action.</summary>
	[ObservableProperty] private string _saveStatus = "";

	// Short note recorded by a row action (delete/clear, bulk update, new item) for the next status line.
	private string? _actionNote;


	public RemediationPlanEditorViewModel(
		IRemediationPlanFileService fileService,
		IRemediationPlanDialogService dialogs,
		IRemediationPlanSettings settings,
		IVulnerabilityDataProvider vulnProvider,
		RemediationPlanOptions options)
	{
		_fileService = fileService;
		_dialogs = dialogs;
		_settings = settings;
		_vulnProvider = vulnProvider;
		_options = options;

		// A host-supplied default takes precedence over the stored setting.
		UpdatedBy = options.DefaultUpdatedBy ?? settings.GetUpdatedBy();
		MigrateOpenDrawerPreference(settings);

		foreach (var status in StatusSeeds) StatusOptions.Add(status);
		SelectedRows.CollectionChanged += OnSelectionChanged;
		RefreshRecentFiles();

		// Refresh vulnerability enrichment (Title/Severity/source/RuleId/...) when a source finishes populating
		// after the editor was already showing.
		_vulnProvider.Changed += (_, _) => MainThread.BeginInvokeOnMainThread(ReEnrichAllRows);
	}

	/// <summary>True while at least one plan file is loaded.</summary>
	public bool HasFiles => Files.Count > 0;

	public bool HasNoFiles => Files.Count == 0;

	private void SetSelectedRecentSuppressed(string? path)
	{
		_suppressRecentSelection = true;
		SelectedRecentFile = path;
		_suppressRecentSelection = false;
	}

	public bool HasSaveError => !string.IsNullOrEmpty(SaveError);

	[RelayCommand]
	private async Task RetrySaveAsync()
	{
		try { await FlushSavesAsync(); }
		catch (Exception ex) { SaveFailed(ex.Message); }
	}

	private void SaveFailed(string reason)
	{
		SaveError = "Changes could not be saved: " + reason;
		SaveStatus = "";
	}

	private static void MigrateOpenDrawerPreference(IRemediationPlanSettings settings)
	{
		try
		{
			// Runs once: the flag is set after the value is copied. Any exception is swallowed,
			// and the copy repeats on the next start if the flag wasn't set.
			if (Preferences.Default.Get(OpenDrawerMigratedKey, false)) return;
			Preferences.Default.Set(OpenDrawerPreferenceKey, settings.GetOpenDrawerOnRowClick());
			Preferences.Default.Set(OpenDrawerMigratedKey, true);
		}
		catch { }
	}

	public bool DuplicatesFilterActive => ShowDuplicatesOnly;

	// Loading --------------------------------------------------------------------------------------------------

	[RelayCommand]
	private async Task OpenFilesAsync()
	{
		var picked = await _dialogs.PickPlanFilesAsync();
		if (picked.Count > 0) await LoadPathsAsync(picked);
	}

	/// <summary>Loads a recently opened path (select-and-go from the dropdown).</summary>
	public Task LoadRecentAsync(string path) => LoadPathsAsync(new[] { path });

	/// <summary>
	/// Loads plan files and merges them into the loaded set. A path already loaded refreshes that file in place
	/// (keeping its save-target marker). When no loaded file is the save target, the first one becomes it.
	/// </summary>
	public async Task LoadPathsAsync(IEnumerable<string> paths)
	{
		IsBusy = true;
		var errors = new List<string>();
		try
		{
			foreach (var path in paths)
			{
				if (string.IsNullOrWhiteSpace(path)) continue;
				// Recorded as recent before loading, so a path that fails to load still appears in
				// the list.
				_settings.AddRecentFile(path);
				// Unsaved edits of an already-loaded copy are written first, so the reload reads them back.
				if (Files.Any(f => f.IsDirty && string.Equals(f.FilePath, path, StringComparison.OrdinalIgnoreCase)))
					await FlushSavesAsync();

				RemediationPlanLoadResult result;
				try
				{
					// Loading runs off the UI thread; the collections built from the result are changed on the UI thread.
					result = await Task.Run(() => _fileService.LoadAsync(path));
				}
				catch (RemediationPlanFileException ex)
				{
					// Load errors are collected so one bad file doesn't stop the rest. They are
					// shown once, after IsBusy is cleared.
					errors.Add(ex.Message);
					continue;
				}

				// Reload in place: keep the save-target marker. The refreshed file is appended at the end.
				var existing = Files.FirstOrDefault(f => string.Equals(f.FilePath, path, StringComparison.OrdinalIgnoreCase));
				// The refreshed file is appended at the end, so reloading changes file and row
				// order.
				bool isSaveTarget = existing?.IsSaveTarget == true;
				if (existing is not null) Files.Remove(existing);

				var file = new PlanFileViewModel(result.Document, result.FilePath, result.SavePath, result.IsLegacyXml)
				{
					IsSaveTarget = isSaveTarget
				};
				file.RefreshItemCount();
				Files.Add(file);
			}

			// Guarantees a save target whenever at least one file is loaded. An existing target is
			// never moved here.
			if (Files.Count > 0 && !Files.Any(f => f.IsSaveTarget)) Files[0].IsSaveTarget = true;

			RefreshRecentFiles();
			// Suppressed so that reflecting the last loaded path in the combo doesn't start
			// another load.
			SetSelectedRecentSuppressed(Files.LastOrDefault()?.FilePath);
			RebuildRows();
		}
		finally { IsBusy = false; }

		if (errors.Count > 0)
			await _dialogs.AlertAsync("Some files could not be loaded", string.Join("\n\n", errors));
	}

	// File menu ------------------------------------------------------------------------------------------------

	[RelayCommand]
	private async Task NewPlanAsync()
	{
		var path = await _dialogs.SaveNewPlanFileAsync("Remediation Plan.json", _fileService.SerializeNew("Remediation Plan"));
		if (path is null) return;

		// The new plan becomes the save target (it's what gets new items); the others stay loaded.
		foreach (var f in Files) f.IsSaveTarget = false;
		await LoadPathsAsync([path]);
		var added = Files.FirstOrDefault(f => string.Equals(f.FilePath, path, StringComparison.OrdinalIgnoreCase));
		if (added is not null)
		{
			// The plan name comes from the chosen file name and is marked dirty, so the first
			// autosave writes it.
			added.Document.PlanName = Path.GetFileNameWithoutExtension(path);
			added.IsDirty = true;
			ScheduleSave();
			SetSaveTarget(added);
		}
	}

	[RelayCommand]
	private async Task RemoveFileAsync(PlanFileViewModel file)
	{
		// Flushed first because SaveDirtyAsync only walks Files. Unsaved edits of a file removed
		// from Files would never be written.
		await FlushSavesAsync();
		Files.Remove(file);
		// Keeps exactly one save target while any file is loaded.
		if (file.IsSaveTarget && Files.Count > 0) Files[0].IsSaveTarget = true;
		RebuildRows();
	}

	[RelayCommand]
	private async Task RemoveAllAsync()
	{
		if (Files.Count == 0) return;
		if (!await _dialogs.ConfirmAsync("Close all plans", "Close all remediation plan files? The files on disk are kept.",
				"Yes", "Cancel"))
			return;

		await FlushSavesAsync();
		Files.Clear();
		SetSelectedRecentSuppressed(null);
		RebuildRows();
	}

	[RelayCommand]
	private void SetSaveTarget(PlanFileViewModel? file)
	{
		foreach (var f in Files) f.IsSaveTarget = ReferenceEquals(f, file);
		PlansChanged?.Invoke(this, new PlansChangedEventArgs(structural: true));
	}

	/// <summary>Startup: auto-load the files a previous session left open; absent ones are skipped.</summary>
	public async Task AutoLoadAsync(string joinedPaths)
	{
		if (HasFiles) return;
		// Paths are semicolon-separated. Empty entries and paths no longer on disk are dropped
		// before loading.
		var paths = joinedPaths.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
			.Where(File.Exists).ToList();
		if (paths.Count > 0) await LoadPathsAsync(paths);
	}

	// Row actions ----------------------------------------------------------------------------------------------

	[RelayCommand(CanExecute = nameof(HasFiles))]
	private async Task AddItemAsync()
	{
		var target = Files.FirstOrDefault(f => f.IsSaveTarget);
		if (target is null)
		{
			await _dialogs.AlertAsync("No target plan", "Mark one of the loaded plan files as the target for new items first.");
			return;
		}

		// Pick from the loaded scan results so the chosen item is already enriched (Title/Severity/source). Without
		// scan data, or with enrichment switched off by the host, fall back to a small free-entry prompt.
		var catalog = EnrichmentEnabled && _vulnProvider.HasData ? _vulnProvider.GetAllVulnIds() : Array.Empty<string>();
		if (catalog.Count > 0)
		{
			var candidates = catalog.OrderBy(i => i, StringComparer.OrdinalIgnoreCase).Select(id =>
			{
				var v = _vulnProvider.GetVulnerability(id);
				// The last flag marks candidates already present in the target plan.
				return new AddItemCandidate(id, v?.Title ?? "", v?.Severity ?? "", target.Document.FindItem(id) is not null);
			}).ToList();

			// The callback captures this target. AddIdsAsync checks the target is still loaded
			// before writing to it.
			AddItems = new AddItemsViewModel(candidates, target.FileName, ids => AddIdsAsync(target, ids), () => AddItems = null);
			return;
		}

		var vulnId = await _dialogs.PromptAsync("Add Item", "Vulnerability ID (a STIG ID like V-225223, or a plugin ID like 155999). The item is added to \"" +
		                                        target.FileName + "\".", "");
		vulnId = vulnId?.Trim();
		if (string.IsNullOrEmpty(vulnId)) return;

		var existing = target.Document.FindItem(vulnId);
		if (existing is not null)
		{
			// Already tracked -> open it rather than creating a duplicate.
			await _dialogs.AlertAsync("Already present", $"\"{vulnId}\" already has an entry in {target.FileName}. Opening it instead.");
			// Opens the drawer only if the existing item has a row; Rows covers loaded files only.
			if (Rows?.FirstOrDefault(r => ReferenceEquals(r.Item, existing)) is { } existingRow) OpenDrawer(existingRow);
			return;
		}

		var item = new RemediationItem { VulnId = vulnId, LastUpdatedUtc = DateTimeOffset.UtcNow, UpdatedBy = UpdatedBy };
		if (EnrichmentEnabled && _vulnProvider.HasData && _vulnProvider.GetVulnerability(vulnId) is { } vuln)
		{
			item.Title = vuln.Title;
			item.Severity = vuln.Severity;
			item.Source = vuln.Source;
		}

		target.Document.Items.Add(item);
		target.RefreshItemCount();
		target.IsDirty = true;
		ScheduleSave();
		RebuildRows();
		if (Rows?.FirstOrDefault(r => ReferenceEquals(r.Item, item)) is { } row) OpenDrawer(row);
	}

	private async Task AddIdsAsync(PlanFileViewModel target, IReadOnlyList<string> ids)
	{
		if (!Files.Contains(target)) return; // the file was closed while the picker was open

		var added = new List<RemediationItem>();
		int alreadyPresent = 0;
		foreach (var raw in ids)
		{
			var vulnId = raw.Trim();
			if (vulnId.Length == 0) continue;

			// Also counts an ID repeated within ids: the first copy is already in the document
			// when the second is checked.
			if (target.Document.FindItem(vulnId) is not null)
			{
				alreadyPresent++;
				continue;
			}

			var item = new RemediationItem { VulnId = vulnId, LastUpdatedUtc = DateTimeOffset.UtcNow, UpdatedBy = UpdatedBy };
			if (EnrichmentEnabled && _vulnProvider.HasData && _vulnProvider.GetVulnerability(vulnId) is { } vuln)
			{
				item.Title = vuln.Title;
				item.Severity = vuln.Severity;
				item.Source = vuln.Source;
			}

			target.Document.Items.Add(item);
			added.Add(item);
		}

		if (added.Count > 0)
		{
			target.RefreshItemCount();
			target.IsDirty = true;
			RebuildRows();
		}

		var note = $"Added {Plural(added.Count, "item")} to {target.FileName}";
		if (alreadyPresent > 0) note += $"; {Plural(alreadyPresent, "ID")} already in it";
		NoteAction(note);

		if (added.Count > 0) ScheduleSave();
		// The drawer opens only when exactly one item was added.
		if (added.Count == 1 && Rows?.FirstOrDefault(r => ReferenceEquals(r.Item, added[0])) is { } row) OpenDrawer(row);

		await Task.CompletedTask;
	}

	[RelayCommand(CanExecute = nameof(HasSelection))]
	private async Task RemoveSelectedAsync()
	{
		var rows = SelectedRows.OfType<RemediationItemRow>().ToList();
		if (rows.Count == 0) return;

		// Rule: an item with no mitigation is removed entirely; one with a mitigation keeps the mitigation (and the
		// metadata tied to it) and only loses its remediation status, so recorded mitigation work isn't lost.
		int toDelete = rows.Count(r => !r.Item.HasMitigation);
		int toClear = rows.Count - toDelete;

		var message = new List<string>();
		if (toDelete > 0) message.Add($"{Plural(toDelete, "item")} with no mitigation will be deleted from {(toDelete == 1 ? "its plan file." : "their plan files.")}");
		if (toClear > 0) message.Add($"{Plural(toClear, "item")} with a mitigation will stay in the plan: the mitigation, title, severity and source are kept, and status, action, category, assigned to, POC, dates, resources, details and comments are cleared.");

		if (!await _dialogs.ConfirmAsync(toDelete == 0 ? "Clear selected items" : "Remove selected items",
				string.Join("\n\n", message), toDelete == 0 ? "Clear fields" : "Remove", "Cancel"))
			return;

		foreach (var row in rows)
		{
			if (row.Item.HasMitigation)
			{
				row.Item.ClearRemediationFields();
				row.Item.LastUpdatedUtc = DateTimeOffset.UtcNow;
				row.Item.UpdatedBy = UpdatedBy;
			}
			else
			{
				row.File.Document.Items.Remove(row.Item);
			}
			// Cleared rows are marked dirty too, since their fields changed.
			row.File.RefreshItemCount();
			row.File.IsDirty = true;
		}

		// "Deleted 1 item; cleared 2 items (mitigation kept)" style: only mention the parts that happened.
		var parts = new List<string>();
		if (toDelete > 0) parts.Add($"Deleted {Plural(toDelete, "item")}");
		if (toClear > 0) parts.Add($"cleared {Plural(toClear, "item")} (mitigation kept)");
		var note = string.Join("; ", parts);
		// rows is non-empty, so at least one part exists and note[0] is in range. Example:
		// "cleared 2 items (mitigation kept)" becomes "Cleared 2 items (mitigation kept)".
		NoteAction(char.ToUpperInvariant(note[0]) + note[1..]);
		ScheduleSave();
		RebuildRows();
	}

	// Host integration ------------------------------------------------------------------------------------------

	public event EventHandler<PlansChangedEventArgs>? PlansChanged;

	/// <summary>All loaded rows whose vulnerability matches, across every loaded file (case-insensitive).</summary>
	public IReadOnlyList<RemediationItemRow> GetItemsForVulnId(string? vulnId)
	{
		if (Rows is null || string.IsNullOrWhiteSpace(vulnId)) return Array.Empty<RemediationItemRow>();
		return Rows.Where(r => string.Equals(r.VulnId, vulnId, StringComparison.OrdinalIgnoreCase)).ToList();
	}

	/// <summary>
	/// Returns the existing loaded item for this vulnerability (preferring one in the save-target plan), or, when
	/// none is loaded yet, creates a fresh item in the save target, saves it, and returns its row so the host can
	/// open it. Returns null when there's no loaded plan to add to.
	/// </summary>
	public RemediationItemRow? GetOrCreateItem(string? vulnId)
	{
		// Null or blank input yields "" and returns null.
		vulnId = vulnId?.Trim() ?? "";
		if (vulnId.Length == 0) return null;

		var existing = GetItemsForVulnId(vulnId);
		// A row in the save target wins over an earlier row in another file.
		if (existing.Count > 0) return existing.FirstOrDefault(r => r.File.IsSaveTarget) ?? existing[0];

		var target = Files.FirstOrDefault(f => f.IsSaveTarget);
		if (target is null) return null;

		var item = new RemediationItem { VulnId = vulnId, LastUpdatedUtc = DateTimeOffset.UtcNow, UpdatedBy = UpdatedBy };
		if (EnrichmentEnabled && _vulnProvider.HasData && _vulnProvider.GetVulnerability(vulnId) is { } vuln)
		{
			item.Title = vuln.Title;
			item.Severity = vuln.Severity;
			item.Source = vuln.Source;
		}

		target.Document.Items.Add(item);
		target.RefreshItemCount();
		target.IsDirty = true;
		ScheduleSave();
		RebuildRows();
		return Rows?.FirstOrDefault(r => ReferenceEquals(r.Item, item));
	}

	public bool HasSelection => SelectedRows.Count > 0;

	private void OnSelectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		// HasSelection is computed, so its change and the dependent commands are raised by hand.
		OnPropertyChanged(nameof(HasSelection));
		RemoveSelectedCommand.NotifyCanExecuteChanged();
		OpenBulkUpdateCommand.NotifyCanExecuteChanged();
	}

	// Detail drawer / bulk actions -------------------------------------------------------------------------------

	public void OpenDrawer(RemediationItemRow row)
	{
		// The dates of the previously open row are normalized to yyyy-MM-dd before switching.
		NormalizeDates(Drawer?.Row);
		// onClosed normalizes the dates of the row being closed, before the drawer is cleared.
		Drawer = new ItemDrawerViewModel(row, this,
			onClosed: () => { NormalizeDates(row); Drawer = null; },
			_options.VulnerabilityDetailLookup,
			_options.PoamDetailLookup);
	}

	[RelayCommand]
	private void CloseDrawer()
	{
		NormalizeDates(Drawer?.Row);
		Drawer = null;
	}

	private static void NormalizeDates(RemediationItemRow? row)
	{
		if (row is null) return;
		// Mutate only when the converted value differs, so no spurious dirty/save happens.
		var ecd = NormalizeDate(row.Ecd);
		if (ecd != row.Ecd) row.Ecd = ecd;
		var completed = NormalizeDate(row.CompletedDate);
		if (completed != row.CompletedDate) row.CompletedDate = completed;
	}

	internal static string NormalizeDate(string? text)
	{
		// Only text shaped like three numeric groups is parsed. Free text, or null (returned as
		// ""), passes through unchanged.
		if (string.IsNullOrWhiteSpace(text) || !NumericDate.IsMatch(text)) return text ?? "";

		// Year-first forms are tried exactly, with the invariant culture, so they never depend on
		// the user's locale. Single-digit month and day gain leading zeros in yyyy-MM-dd.
		string[] formats = ["yyyy-M-d", "yyyy/M/d", "yyyy.M.d"];
		var trimmed = text.Trim();
		if (DateTime.TryParseExact(trimmed, formats, System.Globalization.CultureInfo.InvariantCulture,
				System.Globalization.DateTimeStyles.None, out var exact))
		{
			return exact.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
		}

		// Tolerate broader numeric input (e.g. mm/dd/yyyy) using the user's culture, then reserialize to canonical
		// ISO. Unparseable input is returned unchanged.
		if (DateTime.TryParse(trimmed, System.Globalization.CultureInfo.CurrentCulture,
				System.Globalization.DateTimeStyles.None, out var parsed))
		{
			return parsed.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
		}

		return text;
	}

	[RelayCommand(CanExecute = nameof(HasSelection))]
	private void OpenBulkUpdate()
	{
		var rows = SelectedRows.OfType<RemediationItemRow>().ToList();
		if (rows.Count == 0) return;

		BulkUpdate = new BulkUpdateViewModel(rows, this,
			(fields, items) => NoteAction($"Updated {Plural(fields, "field")} on {Plural(items, "item")}"),
			() => BulkUpdate = null);
	}

	/// <summary>Flips the duplicates-only filter.</summary>
	[RelayCommand]
	private void ToggleDuplicatesFilter() => ShowDuplicatesOnly = !ShowDuplicatesOnly;

	// Editing / autosave ---------------------------------------------------------------------------------------

	internal void OnRowEdited(RemediationItemRow row)
	{
	    // Every edit just marks its file dirty and schedules the debounced save.
	    row.File.IsDirty = true;
	    ScheduleSave();
	}

	// Rebuild --------------------------------------------------------------------------------------------------

	private bool _suppressRecentSelection;

	private void RebuildRows()
	{
		var rows = new ObservableCollection<RemediationItemRow>();
		// Duplicates span every loaded file; each row carries an IsDuplicate flag for its conditional rule.
		var idCounts = Files.SelectMany(f => f.Document.Items)
			.GroupBy(i => i.VulnId, StringComparer.OrdinalIgnoreCase)
			.ToDictionary(g => g.Key, g => g.Count(), StringComparer.OrdinalIgnoreCase);

		foreach (var file in Files)
		{
			foreach (var item in file.Document.Items)
			{
				// Duplicate counting is case-insensitive and spans all files, so "V-1" in one file
				// and "v-1" in another are both flagged.
				var row = new RemediationItemRow(item, file, OnRowEdited) { UpdatedByStamp = UpdatedBy, IsDuplicate = idCounts.TryGetValue(item.VulnId, out var count) && count > 1 };
				EnrichRow(row);
				rows.Add(row);
			}
		}

		Rows = rows;
		// Cleared too, or the new collection instance never re-marks rows selected and HasSelection goes stale.
		SelectedRows.Clear();
		// The drawer is closed because its row belongs to the replaced collection. It closes
		// without date normalization.
		Drawer = null;

		RebuildComboOptions();
		UpdateKpis(idCounts);

		OnPropertyChanged(nameof(HasFiles));
		OnPropertyChanged(nameof(HasNoFiles));
		AddItemCommand.NotifyCanExecuteChanged();

		// A rebuild means the loaded document set just changed (after a load, close, or add), so notify hosts.
		PlansChanged?.Invoke(this, new PlansChangedEventArgs(structural: true));
	}

	/// <summary>Fills the editor-only enrichment fields from the vulnerability lookup, when enrichment is enabled and
	/// scan data is loaded (otherwise leaves them blank).</summary>
	private void EnrichRow(RemediationItemRow row)
	{
		// Clears the meta fields, so rows never keep values from a source that is no longer
		// enabled or loaded.
		if (!EnrichmentEnabled || !_vulnProvider.HasData)
		{
			// No scan data (or enrichment switched off by the host): leave the editor-only meta fields blank.
			row.RuleId = row.StigId = row.ScanStatus = "";
			return;
		}

		var vuln = _vulnProvider.GetVulnerability(row.VulnId);
		row.RuleId = vuln?.RuleId ?? "";
		row.StigId = vuln?.StigId ?? "";
		row.ScanStatus = vuln?.Status ?? "";
	}

	/// <summary>
	/// Re-stamps every loaded row's vulnerability enrichment from the provider (called when a source finishes
	/// populating after startup). Row-bound properties raise their own change notifications, so the grid updates in
	/// place without a rebuild.
	/// </summary>
	private void ReEnrichAllRows()
	{
		if (Rows is null) return;
		foreach (var row in Rows) EnrichRow(row);
	}

	private void UpdateKpis(Dictionary<string, int> idCounts)
	{
		// Each item counts once in its VulnId group, so the sum equals the total item count across
		// files.
		TotalItems = idCounts.Values.Sum();
		DistinctIdCount = idCounts.Count;
		DuplicateIdCount = idCounts.Count(kv => kv.Value > 1);
		// A stale filter over a plan set with no duplicates would show an empty sheet; drop it when there's nothing to filter.
		if (DuplicateIdCount == 0) ShowDuplicatesOnly = false;
	}

	private void RebuildComboOptions()
	{
		var items = Files.SelectMany(f => f.Document.Items).ToList();

		// Each option list is the seeds plus the present values, one sorted (OrdinalIgnoreCase) list.
		ReconcileOptions(StatusOptions, items.Select(i => i.Status), StatusSeeds);
		ReconcileOptions(ActionOptions, items.Select(i => i.Action));
		ReconcileOptions(CategoryOptions, items.Select(i => i.Category));
		ReconcileOptions(AssignedToOptions, items.Select(i => i.AssignedTo));
		ReconcileOptions(PocOptions, items.Select(i => i.Poc));
		ReconcileOptions(EcdOptions, items.Select(i => i.Ecd));
		ReconcileOptions(SeverityOptions, items.Select(i => i.Severity));
	}

	/// <summary>
	/// Updates an option source in place so the collection instance doesn't change. Items are inserted, removed or
	/// moved as needed to reach the desired sorted order.
	/// </summary>
	private static void ReconcileOptions(ObservableCollection<string> target, IEnumerable<string?> values, IEnumerable<string>? seeds = null)
	{
		// Seeds come first, so Distinct keeps the seed spelling when the data holds the same value
		// in another case. A value already in the target matches case-insensitively and keeps its
		// current spelling.
		var desired = (seeds ?? Enumerable.Empty<string>()).Concat(values)
			.Where(v => !string.IsNullOrWhiteSpace(v))
			.Select(v => v!.Trim())
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.OrderBy(v => v, StringComparer.OrdinalIgnoreCase)
			.ToList();

		// 1) Remove anything that's no longer in the desired set.
		for (int i = target.Count - 1; i >= 0; i--)
			if (!desired.Contains(target[i], StringComparer.OrdinalIgnoreCase))
				target.RemoveAt(i);

		// 2) Walk the desired list and ensure each position holds the matching value.
		for (int want = 0; want < desired.Count; want++)
		{
			int found = -1;
			for (int have = 0; have < target.Count; have++)
			{
				if (string.Equals(target[have], desired[want], StringComparison.OrdinalIgnoreCase)) { found = have; break; }
			}

			if (found < 0)
				target.Insert(Math.Min(want, target.Count), desired[want]);
			else if (found != want && want < target.Count)
				target.Move(found, want);
		}
	}

	private void NoteAction(string note)
	{
		_actionNote = note;
		SaveStatus = note;
	}

	/// <summary>
	/// Example: 1 gives "1 item", 0 gives "0 items".
	/// </summary>
	private static string Plural(int count, string noun) => count == 1 ? $"1 {noun}" : $"{count} {noun}s";

	private void ScheduleSave()
	{
		// Debounce: each call cancels the previous pending save, so a burst of edits less than 700
		// ms apart produces one write, 700 ms after the last edit.
		_saveCts?.Cancel();
		// The token source is captured in a local, so each delayed task waits on its own token and
		// not on one a later call has already replaced. A save already past the delay is not
		// cancelled by a newer call; the gate in SaveDirtyAsync makes the newer one wait for it.
		var cts = _saveCts = new CancellationTokenSource();

		_ = Task.Run(async () =>
		{
			try
			{
				await Task.Delay(700, cts.Token);
				await MainThread.InvokeOnMainThreadAsync(SaveDirtyAsync);
			}
			catch (OperationCanceledException) { /* superseded by a newer edit */ }
			catch (Exception ex)
			{
				// Any other exception is reported on the UI thread, since SaveError is bound.
				await MainThread.InvokeOnMainThreadAsync(() => SaveFailed(ex.Message));
			}
		});
	}

	/// <summary>Cancels the pending debounced save and writes every dirty file now.</summary>
	public async Task FlushSavesAsync()
	{
		// Cancelling stops only a save still waiting in its delay. SaveDirtyAsync then waits on
		// the gate for any save in progress.
		_saveCts?.Cancel();
		await SaveDirtyAsync();
	}

	private async Task SaveDirtyAsync()
	{
		// One save at a time.
		await _saveGate.WaitAsync();
		try
		{
			var dirty = Files.Where(f => f.IsDirty).ToList();
			if (dirty.Count == 0) return;

			var failures = new List<string>();
			foreach (var file in dirty)
			{
				try
				{
					// Stamped before the write, so a failed write still leaves the new modified
					// time in memory.
					file.Document.ModifiedUtc = DateTimeOffset.UtcNow;
					// The dirty flag is cleared before the write, so an edit made during the write
					// marks it dirty again. A file that failed is marked dirty again, and the next
					// save or retry writes it again.
					await MainThread.InvokeOnMainThreadAsync(() => file.IsDirty = false);
					await _fileService.SaveAsync(file.Document, file.SavePath);
				}
				catch (Exception ex)
				{
					await MainThread.InvokeOnMainThreadAsync(() => file.IsDirty = true);
					if (ex is not RemediationPlanFileException) throw;
					failures.Add(ex.Message);
				}
			}

			// The action note is consumed by exactly one status line. A note recorded after this
			// point waits for the next save.
			var action = _actionNote;
			_actionNote = null;
			// Example: "Deleted 1 item · ✓ Saved".
			string status = action is null ? "✓ All changes saved automatically" : $"{action} · ✓ Saved";

			// Post-save UI work on the UI thread.
			await MainThread.InvokeOnMainThreadAsync(() =>
			{
				// Only the first failure message is shown. The rest are not reported.
				if (failures.Count > 0) SaveFailed(failures[0]);
				else { SaveError = ""; SaveStatus = status; }
				// Option sources are rebuilt in place; the rows themselves are not rebuilt here.
				RebuildComboOptions();
				PlansChanged?.Invoke(this, new PlansChangedEventArgs(structural: false));
			});
		}
		finally { _saveGate.Release(); }
	}

	// Misc -----------------------------------------------------------------------------------------------------

	private void RefreshRecentFiles()
	{
		var recents = _settings.GetRecentFiles();
		// Reverse iteration so RemoveAt doesn't skip entries. Removing first keeps the collection
		// instance bound while it follows the settings order.
		for (int i = RecentFiles.Count - 1; i >= 0; i--)
			if (!recents.Contains(RecentFiles[i], StringComparer.OrdinalIgnoreCase)) RecentFiles.RemoveAt(i);

		for (int i = 0; i < recents.Count; i++)
		{
			if (!RecentFiles.Contains(recents[i], StringComparer.OrdinalIgnoreCase))
				RecentFiles.Insert(Math.Min(i, RecentFiles.Count), recents[i]);
		}
	}

	partial void OnSelectedRecentFileChanged(string? value)
	{
		// Ignores programmatic selections made through SetSelectedRecentSuppressed, and blank
		// values.
		if (_suppressRecentSelection || string.IsNullOrWhiteSpace(value)) return;
		var path = value;
		// Let the combo box selection finish before the load refreshes the bound recent-files source.
		Dispatcher.GetForCurrentThread()?.Dispatch(() => _ = LoadRecentAsync(path));
	}

	private const string OpenDrawerPreferenceKey = "dgk.view.RemediationPlanEditorGrid.detailsOnClick";
	private const string OpenDrawerMigratedKey = "rp.openDrawerOnRowClick.migrated";

	private static readonly Regex NumericDate = new(@"^\s*\d{1,4}[-/.]\d{1,2}[-/.]\d{1,4}\s*$");
}
