/*
 * Holds the POA&M items loaded from an Excel workbook, along with the workbook's template, system
 * details and path, and keeps the items validated against checklist rows. An import replaces all
 * of that state only when the load succeeds and finds at least one item, then runs validation. Any
 * change in the checklist source queues another validation pass on the main thread, and every
 * refresh or clear raises this service's DataChanged.
 */
using System.Collections.ObjectModel;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

public sealed class PoamDataService
{
    public ObservableCollection<PoamItem> Items { get; } = new();
    public PoamTemplate Template { get; private set; }
    public string? LoadedFilePath { get; private set; }
    public bool HasData => Items.Count > 0;

    /// <summary>
    /// System Name and IT Registration Number taken from the loaded
    /// workbook. Null when not found.
    /// </summary>
    public string? SystemName { get; private set; }
    public string? ItRegistration { get; private set; }

    private readonly ChecklistDataAccess _checklist;

    public PoamDataService(ChecklistDataAccess checklist)
    {
        _checklist = checklist;
        // Each checklist change queues a validation pass on the main thread, and the returned task
        // is discarded.
        _checklist.DataChanged += (_, _) =>
            MainThread.BeginInvokeOnMainThread(() => _ = RefreshValidationAsync());
    }

    public sealed record ImportOutcome(
        bool Success, string? Error, WorkbookLoadFailure Failure);

    public async Task<ImportOutcome> ImportFromExcelAsync(
        string filePath, CancellationToken ct = default)
    {
        PoamImportResult result;
        // Cancellation reaches the caller as an exception. A WorkbookLoadException keeps its own
        // failure kind, and any other error is reported as Invalid.
        try { result = await PoamExcelImporter.LoadAsync(filePath, ct); }
        catch (OperationCanceledException) { throw; }
        catch (WorkbookLoadException ex)
        { return new ImportOutcome(false, ex.Message, ex.Failure); }
        catch (Exception ex)
        { return new ImportOutcome(false, ex.Message, WorkbookLoadFailure.Invalid); }

        // This check comes before any state is touched, so a workbook with no items leaves the
        // earlier data in place.
        if (result.Items.Count == 0)
            return new ImportOutcome(false, "No POA&M items were found in the file.",
                WorkbookLoadFailure.Invalid);

        Template = result.Template;
        SystemName = result.System?.SystemName;
        ItRegistration = result.System?.ItRegistration;
        Items.Clear();
        foreach (var item in result.Items) Items.Add(item);
        LoadedFilePath = filePath;
        await RefreshValidationAsync(ct);
        return new ImportOutcome(true, Error: null, WorkbookLoadFailure.None);
    }

    public event EventHandler? DataChanged;

    public void Clear()
    {
        Items.Clear();
        Template = PoamTemplate.Unknown;
        LoadedFilePath = null;
        SystemName = null;
        ItRegistration = null;
        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    public async Task RefreshValidationAsync(CancellationToken ct = default)
    {
        // Validation is skipped when the checklist is unavailable or nothing is loaded, but
        // listeners are still notified.
        if (_checklist.IsAvailable && Items.Count > 0)
        {
            var rows = await _checklist.GetRowsAsync(ct);
            PoamValidation.UpdateStigData(Items, rows, _checklist.UseRev5Ap);
            PoamValidation.UpdateDevicesAffectedMatch(Items, rows);
        }
        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    public IEnumerable<(string Ap, string Status)> EnumerateApStatuses()
    {
        foreach (var item in Items)
        {
            // A null status becomes an empty string. Pairs are produced lazily, one per AP, so an
            // item listing two APs yields two pairs with the same status.
            var status = item.PoamStatus ?? string.Empty;
            foreach (var ap in item.EnumerateAps())
                yield return (ap, status);
        }
    }
}
