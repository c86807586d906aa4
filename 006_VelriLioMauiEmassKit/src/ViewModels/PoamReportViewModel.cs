/*
 * Drives the POA&M report screen: it loads the saved report config, builds report rows from
 * checklist rows plus the current POA&M items, flags rows whose text carries a truncation marker,
 * and exports the rows to an Excel file. GenerateAsync is the central path, run by its command,
 * after settings are saved, and on every checklist data change. Items is rebuilt on each run and
 * feeds both the truncation summary and the export.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.ViewModels;

public partial class PoamReportViewModel : ObservableObject
{
	private readonly ChecklistDataAccess _checklist;
	private readonly PoamDataService _poam;
	private readonly IEmassKitSettings _settings;
	private readonly IFileDialogService _dialogs;

	public ObservableCollection<PoamReportItem> Items { get; } = [];

	public IReadOnlyList<string> SecurityCheckIdTypes { get; } = ["VulnID", "RuleID"];
	public IReadOnlyList<string> RiskValues { get; } = ["", "Very Low", "Low", "Moderate", "High", "Very High"];

	[ObservableProperty]
	private PoamReportConfig _config = null!;

	[ObservableProperty]
	private bool _isBusy;

	[ObservableProperty]
	private DashboardState _truncatedDashboard;

	[ObservableProperty]
	private string _truncatedDetail = "Generate a report to check for truncated fields.";

	[ObservableProperty]
	private int _truncatedCount;

	[ObservableProperty]
	private PoamReportItem? _selectedItem;

	public bool ChecklistAvailable => _checklist.IsAvailable;
	public IReadOnlyList<string> Templates => PoamReportTemplates.All;

	public PoamReportViewModel(
		ChecklistDataAccess checklist,
		PoamDataService poam,
		IEmassKitSettings settings,
		IFileDialogService dialogs)
	{
		_checklist = checklist;
		_poam = poam;
		_settings = settings;
		_dialogs = dialogs;
		// Config is assigned here, before any command can run, which is why its field is declared
		// null-forgiving.
		Config = settings.LoadPoamReportConfig();

		// Any checklist data change starts a full regeneration.
		_checklist.DataChanged += (_, _) => GenerateAsync();
	}

	[RelayCommand]
	private async Task ApplySettingsAsync()
	{
		// Saving first means the stored config matches the one the next report is built from.
		_settings.SavePoamReportConfig(Config);
		await GenerateAsync();
	}

	[RelayCommand]
	public async Task GenerateAsync()
	{
		// Without checklist data there is nothing to build from, so the old rows and counts are
		// cleared and the reason is shown instead.
		if (!_checklist.IsAvailable)
		{
			Items.Clear();
			TruncatedDashboard = DashboardState.None;
			TruncatedCount = 0;
			TruncatedDetail = "Checklist data is not available in this application — the POA&M report " +
				"is generated from open checklist findings.";
			return;
		}

		IsBusy = true;
		try
		{
			var rows = await _checklist.GetRowsAsync();

			// The builder runs on a pool thread via Task.Run, working on the fetched rows and a
			// list copy of the POA&M items.
			var built = await Task.Run(() =>
				PoamReportBuilder.Build(Config, rows, _poam.Items.ToList(), _checklist.UseRev5Ap));

			// Items is replaced only after the build succeeds; if fetching or building throws, the
			// old rows stay and the finally block still clears IsBusy.
			Items.Clear();
			foreach (var item in built) Items.Add(item);

			UpdateTruncatedDashboard();
		}
		finally
		{
			IsBusy = false;
		}
	}

	private void UpdateTruncatedDashboard()
	{
		if (Items.Count == 0)
		{
			TruncatedDashboard = DashboardState.None;
			TruncatedDetail = "No open findings to report.";
			TruncatedCount = 0;
			return;
		}

		// A row counts as truncated when any of three fields contains the marker text; its
		// PoamItemId is collected for the message.
		var lines = Items
			.Where(i => (i.ControlVulnerabilityDescription?.Contains("*** Truncated") ?? false)
				|| (i.DevicesAffected?.Contains("*** Truncated") ?? false)
				|| (i.Mitigations?.Contains("*** Truncated") ?? false))
			.Select(i => i.PoamItemId)
			.ToList();

		TruncatedDashboard = lines.Count == 0 ? DashboardState.Uploaded : DashboardState.Generated;
		TruncatedCount = lines.Count;
		// Only the first 25 ids are listed: with 30 truncated rows the message reads 30 but the
		// list stops at the 25th id.
		TruncatedDetail = lines.Count == 0
			? "No fields were truncated."
			: $"{lines.Count} row(s) have truncated fields (lines {string.Join(", ", lines.Take(25))})." +
			  " Review before submitting to eMASS.";
	}

	[RelayCommand]
	private Task ShowTruncatedDetailAsync() => KitAlerts.ShowAsync("Truncated Fields", TruncatedDetail);

	[RelayCommand]
	private async Task ExportAsync()
	{
		if (Items.Count == 0)
		{
			await KitAlerts.ShowAsync("Nothing to export", "Generate the report first.");
			return;
		}

		IsBusy = true;
		try
		{
			// The rows are copied and Config captured up front, so the writer works from fixed
			// values even if a regeneration replaces them during the await.
			var snapshot = Items.ToList();
			var config = Config;
			using var stream = await PoamReportExcelWriter.WriteAsync(snapshot, config);
			await _dialogs.SaveFileAsync("POAM.xlsx", stream);
		}
		catch (Exception ex)
		{
			await KitAlerts.ShowAsync("Export failed", ex.Message);
		}
		finally
		{
			IsBusy = false;
		}
	}
}
