using System.Collections.ObjectModel;
using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Owns the loaded Test Results workbook (<see cref="Items"/>) and recomputes its
/// computed columns: Compliance Status / Test Results (from the checklist's AP statuses),
/// Compliance Matches Previous, PoamStatus (kept in sync with the POAM data via
/// <see cref="PoamDataService"/>'s change notifications) and the AP offline columns.
/// </summary>
public sealed class TestResultDataService
{
    readonly ChecklistDataAccess _checklist;
    readonly PoamDataService _poam;

    public TestResultDataService(ChecklistDataAccess checklist, PoamDataService poam)
    {
        _checklist = checklist;
        _poam = poam;
        // A POAM change before any workbook is loaded does nothing and raises no event; otherwise
        // only the POAM column is refreshed, not compliance.
        _poam.DataChanged += (_, _) =>
        {
            if (Items.Count == 0)
            {
                return;
            }
            UpdatePoamStatus();
            DataChanged?.Invoke(this, EventArgs.Empty);
        };
    }

    public ObservableCollection<TestResultItem> Items { get; } = new();

    public string? LoadedFilePath { get; private set; }

    /// <summary>Fires after Items is replaced or any computed column is refreshed.</summary>
    public event EventHandler? DataChanged;

    public async Task<ImportOutcome> ImportFromExcelAsync(string filePath, CancellationToken ct = default)
    {
        List<TestResultItem> loaded;
        try
        {
            loaded = await TrExcelImporter.LoadAsync(filePath, ct);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so callers can tell it apart from a bad file; every other
            // failure becomes a failed outcome.
            throw;
        }
        catch (WorkbookLoadException ex)
        {
            return new ImportOutcome(Success: false, ex.Message, ex.Failure);
        }
        catch (Exception ex)
        {
            return new ImportOutcome(Success: false, ex.Message, WorkbookLoadFailure.Invalid);
        }

        // An empty workbook is a failure and leaves the current Items and LoadedFilePath
        // untouched.
        if (loaded.Count == 0)
        {
            return new ImportOutcome(Success: false, "No assessment procedure rows were found in the file.", WorkbookLoadFailure.Invalid);
        }

        // Items are cleared and refilled in place rather than replaced, because the collection is
        // get-only and bound views keep observing this instance.
        Items.Clear();
        foreach (var item in loaded)
        {
            Items.Add(item);
        }
        LoadedFilePath = filePath;
        // Computed columns depend on the new rows, so they are refreshed before success is
        // returned; this also raises DataChanged.
        await RefreshComputedFieldsAsync(ct);
        return new ImportOutcome(Success: true, null, WorkbookLoadFailure.None);
    }

    /// <summary>Clears the loaded Test Results table.</summary>
    public void Unload()
    {
        Items.Clear();
        LoadedFilePath = null;
        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Recomputes Compliance Status / Test Results from the checklist, then the compliance-match
    /// and POAM status columns, then notifies. Safe to call anytime; the checklist part is skipped
    /// when no checklist is loaded.
    /// </summary>
    public async Task RefreshComputedFieldsAsync(CancellationToken ct = default)
    {
        if (_checklist.IsAvailable)
        {
            var apRuleStatuses = await _checklist.GetApRuleStatusesAsync(ct);
            // With no AP statuses, Compliance Status and Test Results keep whatever values the
            // rows already hold, including imported ones.
            if (apRuleStatuses.Count > 0)
            {
                // The key match is case-sensitive; ToDictionary throws if two statuses share an
                // AP.
                var byAp = ApStatusComputer.ComputeApStatuses(apRuleStatuses, "All").ToDictionary(s => s.Ap, StringComparer.Ordinal);
                foreach (var item in Items)
                {
                    if (item.ApAcronym is not null && byAp.TryGetValue(item.ApAcronym, out var status))
                    {
                        item.ComplianceStatus = status.Status;
                        item.TestResults = status.Comment;
                    }
                }
            }
        }

        // This must come after the checklist step, because it compares the freshly computed
        // Compliance Status.
        UpdateComplianceMatchStatus();
        UpdatePoamStatus();

        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Stamps the AP offline columns onto rows whose AP acronym matches an entry (first entry per AP wins); missing values show as "None".</summary>
    public void ApplyApOffline(IReadOnlyList<ApOfflineEntry> entries)
    {
        // Blank AP entries are dropped; when an AP repeats, the first entry in list order is used.
        var byAp = entries
            .Where(e => !string.IsNullOrWhiteSpace(e.Ap))
            .GroupBy(e => e.Ap, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);
        foreach (var item in Items)
        {
            if (item.ApAcronym is not null && byAp.TryGetValue(item.ApAcronym, out var entry))
            {
                item.Frequency = entry.Frequency ?? "None";
                item.OfflineStatus = entry.Status ?? "None";
                item.OfflineDefaultTestResult = entry.DefaultResult ?? "None";
                item.OfflineComments = entry.Comments ?? "None";
                // The raw Frequency, which may be null, is passed here rather than the "None"
                // display text.
                item.DueForTest = ApOfflineFileService.CalculateDueForTest(item.PreviousDateTested, entry.Frequency);
            }
        }

        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Sets the Compliance Matches Previous column: "Yes" when the current compliance status equals the previous one, or the previous was Non-Compliant and the current is a mixed Non-Compliant status; otherwise "No". Rows missing either status are left alone.</summary>
    void UpdateComplianceMatchStatus()
    {
        foreach (var item in Items)
        {
            var current = item.ComplianceStatus;
            var previous = item.PreviousComplianceStatus;
            if (!string.IsNullOrEmpty(previous) && !string.IsNullOrEmpty(current))
            {
                // A previous "Non-Compliant" also accepts these two mixed current values, for
                // example "Non-Compliant, Compliant". Comparison is ordinal and case-sensitive.
                var matches = string.Equals(current, previous)
                    || (previous == "Non-Compliant"
                        && current is "Non-Compliant, Compliant" or "Non-Compliant, Compliant, Not Applicable");
                item.ComplianceMatchesPrevious = matches ? "Yes" : "No";
            }
        }
    }

    /// <summary>
    /// Mirrors the POAM data's per-AP status onto every row whose <see cref="TestResultItem.ApAcronym"/>
    /// matches it, so the Test Results tab's "POAM Status" stays in sync (re-run on
    /// <see cref="PoamDataService.DataChanged"/>).
    /// </summary>
    void UpdatePoamStatus()
    {
        // Without POAM data, PoamStatus values are left as they were rather than cleared.
        if (!_poam.HasData)
        {
            return;
        }
        // A lookup is used because several rows can share an AP, and each of them receives that
        // AP's status. APs that POAM does not list keep their old status.
        var byAp = Items.Where(i => i.ApAcronym is not null).ToLookup(i => i.ApAcronym!, StringComparer.Ordinal);
        foreach (var (ap, status) in _poam.EnumerateApStatuses())
        {
            foreach (var item in byAp[ap])
            {
                item.PoamStatus = status;
            }
        }
    }

    public sealed record ImportOutcome(bool Success, string? Error, WorkbookLoadFailure Failure);
}
