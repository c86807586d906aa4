/*
 * Wraps scanned add and update candidates in two observable lists of items, each carrying an
 * Include flag that the user toggles on the sheet. The concern counts, flags and screening summary
 * are recomputed from Adds on every read. The Exclude commands uncheck whole groups of adds by
 * concern. Apply writes every included add into the document and applies every included update,
 * reports both counts through _onApplied, and then closes through _onClosed.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// Backs the ACAS sync sheet: scanned hosts not in the baseline yet (Adds) and host
/// info that scans say should change (Updates).
/// </summary>
public sealed partial class AcasSyncViewModel : ObservableObject
{
    private readonly BaselineDocument _document;
    /// <summary>
    /// Receives the number of hosts added, then the number of updates applied; Apply calls it once,
    /// just before _onClosed.
    /// </summary>
    private readonly Action<int, int> _onApplied;
    private readonly Action _onClosed;

    public AcasSyncViewModel(BaselineDocument document,
        IReadOnlyList<AcasAddCandidate> adds,
        IReadOnlyList<AcasUpdateCandidate> updates,
        Action<int, int> onApplied,
        Action onClosed)
    {
        _document = document;
        _onApplied = onApplied;
        _onClosed = onClosed;
        // Apply reads each item's Include flag and its Candidate, so the items, not the raw
        // candidate lists, decide what gets applied.
        Adds = new ObservableCollection<AcasSyncAddItem>(adds.Select(a => new AcasSyncAddItem(a)));
        Updates = new ObservableCollection<AcasSyncUpdateItem>(updates.Select(u => new AcasSyncUpdateItem(u)));
    }

    public ObservableCollection<AcasSyncAddItem> Adds { get; }
    public ObservableCollection<AcasSyncUpdateItem> Updates { get; }

    /// <summary>
    /// An add with two concerns is counted under both, so the three counts can add up to more than
    /// Adds.Count.
    /// </summary>
    public int FqdnCount => CountWith(AddConcern.FqdnHostname);
    public int AddressingCount => CountWith(AddConcern.UntrustworthyAddressing);
    public int PoorlyScannedCount => CountWith(AddConcern.PoorlyScanned);
    public bool HasFqdn => FqdnCount > 0;
    public bool HasAddressing => AddressingCount > 0;
    public bool HasPoorlyScanned => PoorlyScannedCount > 0;
    public bool HasConcerns => HasFqdn || HasAddressing || HasPoorlyScanned;
    public bool HasAdds => Adds.Count > 0;
    public bool HasUpdates => Updates.Count > 0;

    public string ScreeningSummary
    {
        get
        {
            var parts = new List<string>();
            if (FqdnCount > 0) parts.Add($"{FqdnCount} with a fully-qualified hostname");
            if (AddressingCount > 0) parts.Add($"{AddressingCount} with questionable address or MAC");
            if (PoorlyScannedCount > 0) parts.Add($"{PoorlyScannedCount} not scanned credentialed or complete");
            // With FqdnCount 2, PoorlyScannedCount 1 and AddressingCount 0, this gives "Adding
            // these makes their identity permanent: 2 with a fully-qualified hostname, 1 not
            // scanned credentialed or complete."; with no concerns it gives an empty string.
            return parts.Count == 0
                ? ""
                : "Adding these makes their identity permanent: " + string.Join(", ", parts) + ".";
        }
    }

    public string AddsHeader => $"New hosts from scans ({Adds.Count}) — added with their ACAS battery";
    public string UpdatesHeader => $"Host info updates ({Updates.Count})";

    private int CountWith(AddConcern concern) =>
        Adds.Count(a => a.Concerns.Contains(concern));

    [RelayCommand] private void ExcludeFqdn() => Exclude(AddConcern.FqdnHostname);
    [RelayCommand] private void ExcludeAddressing() => Exclude(AddConcern.UntrustworthyAddressing);
    [RelayCommand] private void ExcludePoorlyScanned() => Exclude(AddConcern.PoorlyScanned);

    /// <summary>
    /// This only clears Include on matching items; it never re-includes anything, and adds without
    /// the concern keep their current choice.
    /// </summary>
    private void Exclude(AddConcern concern)
    {
        foreach (var item in Adds.Where(a => a.Concerns.Contains(concern)))
            item.Include = false;
    }

    [RelayCommand]
    private void Apply()
    {
        // updatedFields goes up by one for each included update item.
        int addedHosts = 0, updatedFields = 0;
        foreach (var item in Adds.Where(a => a.Include))
        {
            AcasSyncOps.ApplyAdd(_document, item.Candidate.Scan);
            addedHosts++;
        }
        foreach (var item in Updates.Where(u => u.Include))
        {
            AcasSyncOps.ApplyUpdate(item.Candidate);
            updatedFields++;
        }
        // The callback runs before the sheet closes, so the counts are reported while this view
        // model is still live.
        _onApplied(addedHosts, updatedFields);
        _onClosed();
    }

    /// <summary>
    /// Closes without touching the document and without calling _onApplied.
    /// </summary>
    [RelayCommand] private void Cancel() => _onClosed();
}
